using Oqtane.Models;

namespace JalneTro.Module.HallOfFame.Models
{
    /// <summary>
    /// A report of one entry with its reason; the reporter is the audit field CreatedBy.
    /// </summary>
    public class HallOfFameReport : ModelBase
    {
        public int HallOfFameReportId { get; set; }
        public int HallOfFameId { get; set; }
        public string Reason { get; set; }
    }
}
