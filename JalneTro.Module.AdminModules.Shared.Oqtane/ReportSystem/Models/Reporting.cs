/*
 * Data model for one report, stored in the JalneTroReportings table with the ModelBase audit
 * fields; ModuleId and EntityId point at the reported entry.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Oqtane.Models;

namespace JalneTro.Module.ReportSystem.Models
{
    [Table("JalneTroReportings")]
    public class Reporting : ModelBase
    {
        [Key]
        public int ReportingID { get; set; }
        public int ModuleId { get; set; }
        public int EntityId { get; set; }
        public string Note { get; set; }
        public string Reason { get; set; }
        public string UserName { get; set; }
    }
}
