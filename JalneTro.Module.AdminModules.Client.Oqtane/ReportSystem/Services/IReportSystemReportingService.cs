using System.Collections.Generic;
using System.Threading.Tasks;
using JalneTro.Module.ReportSystem.Models;

namespace JalneTro.Module.ReportSystem.Services
{
    public interface IReportSystemReportingService
    {
        Task<Reporting> CreateReportAsync(Reporting reporting);
        Task<List<Models.Reporting>> GetReportsAsync(int ModuleId);

        /// <summary>
        /// Looks up one report by its ReportingId; the server answers null unless it belongs to ModuleId.
        /// </summary>
        Task<Models.Reporting> GetReportAsync(int ReportingId, int ModuleId);

        /// <summary>
        /// Unlike its siblings, this name has no Async suffix, though it still returns a Task.
        /// </summary>
        Task<Models.Reporting> UpdateReport(Reporting reporting);

        Task DeleteReportingAsync(int ReportingId, int ModuleId);
    }
}
