using Oqtane.Models;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalneTro.Module.PremiumArea.Models
{
    /// <summary>
    /// Stored in JalneTroUserPremium; the class name is not used as the table name.
    /// </summary>
    [Table("JalneTroUserPremium")]
    public class UserPremium : ModelBase
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// The user counts as premium until this UTC time.
        /// </summary>
        public DateTime? PremiumUntil { get; set; }
        public string Source { get; set; }
    }
}
