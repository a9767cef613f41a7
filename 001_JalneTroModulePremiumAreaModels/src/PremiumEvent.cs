using Oqtane.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalneTro.Module.PremiumArea.Models
{
    /// <summary>
    /// Bound to JalneTroPremiumEvents by the attribute; inherited ModelBase audit fields are its
    /// only mapped properties.
    /// </summary>
    [Table("JalneTroPremiumEvents")]
    public class PremiumEvent : ModelBase
    {
        
    }
}
