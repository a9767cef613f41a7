using Oqtane.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalneTro.Module.PremiumArea.Models
{
    /// <summary>
    /// Maps to the JalneTroPremiumArea table; renaming the attribute changes which table Entity
    /// Framework reads.
    /// </summary>
    [Table("JalneTroPremiumArea")]
    public class PremiumArea : ModelBase
    {
        public int PremiumAreaId { get; set; }
        public int ModuleId { get; set; }
        public string Name { get; set; }
    }
}
