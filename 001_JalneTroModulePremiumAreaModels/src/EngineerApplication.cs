using Oqtane.Models;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalneTro.Module.PremiumArea.Models
{
    /// <summary>
    /// Columns come only from ModelBase's audit fields; the table name must match the
    /// JalneTroEngineerApplications table.
    /// </summary>
    [Table("JalneTroEngineerApplications")]
    public class EngineerApplication : ModelBase
    {
        
    }
}
