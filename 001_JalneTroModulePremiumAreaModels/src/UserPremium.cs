using Oqtane.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalneTro.Module.PremiumArea.Models
{
    /// <summary>
    /// Stored in JalneTroUserPremium; the class name is not used as the table name.
    /// </summary>
    [Table("JalneTroUserPremium")]
    public class UserPremium : ModelBase
    {
        
    }
}
