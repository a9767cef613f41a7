using Oqtane.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalneTro.Module.PremiumArea.Models
{
    /// <summary>
    /// Bound to JalneTroPremiumEvents by the attribute; maps its columns plus the inherited ModelBase
    /// audit fields.
    /// </summary>
    [Table("JalneTroPremiumEvents")]
    public class PremiumEvent : ModelBase
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Signed day count: positive when time is granted, negative when removed.
        /// </summary>
        public int DeltaDays { get; set; }
        public string Source { get; set; }
        public string ReferenceId { get; set; }
    }
}
