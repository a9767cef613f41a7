/*
 * Wraps the ReportSystem web API for the client. Each call builds a route under the API base url
 * and tags it with the module id through CreateAuthorizationPolicyUrl, so the server can check
 * permissions on that module. Report turns any IReportable entry plus a note into a Reporting
 * record and posts it through CreateReportAsync.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Oqtane.Services;
using Oqtane.Shared;
using Interfaces;
using JalneTro.Module.ReportSystem.Models;

namespace JalneTro.Module.ReportSystem.Services
{
    /// <summary>
    /// Client for the "ReportSystem" API; also the report handler the report button calls.
    /// </summary>
    public class ReportSystemReportingService : ServiceBase, IReportSystemReportingService, IReportingHandler
    {
        public ReportSystemReportingService(HttpClient http, SiteState siteState) : base(http, siteState)
        {
        }

        private string Apiurl => CreateApiUrl("ReportSystem");

        public async Task<Reporting> CreateReportAsync(Reporting reporting)
        {
            return await PostJsonAsync<Reporting>(CreateAuthorizationPolicyUrl(Apiurl, EntityNames.Module, reporting.ModuleId), reporting);
        }

        public async Task<List<Reporting>> GetReportsAsync(int ModuleId)
        {
            // The empty list is the default GetJsonAsync hands back when the request yields no
            // result, so callers get an empty list rather than null.
            return await GetJsonAsync<List<Reporting>>(CreateAuthorizationPolicyUrl($"{Apiurl}?moduleid={ModuleId}", EntityNames.Module, ModuleId), new List<Reporting>());
        }

        public async Task<Reporting> GetReportAsync(int ReportingId, int ModuleId)
        {
            // Unlike the other routes, the single-report read sits under a "get" segment.
            return await GetJsonAsync<Reporting>(CreateAuthorizationPolicyUrl($"{Apiurl}/get/{ReportingId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<Reporting> UpdateReport(Reporting reporting)
        {
            // The route id comes from the record itself, so ReportingID must already be set.
            return await PutJsonAsync<Reporting>(CreateAuthorizationPolicyUrl($"{Apiurl}/{reporting.ReportingID}", EntityNames.Module, reporting.ModuleId), reporting);
        }

        public async Task DeleteReportingAsync(int ReportingId, int ModuleId)
        {
            await DeleteAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{ReportingId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        /// <summary>
        /// Declared void to fit IReportingHandler, so the caller gets no task to wait on and the
        /// post runs on its own.
        /// </summary>
        public async void Report(IReportable reportable, string note)
        {
            // Every report gets the fixed reason "Default Reason"; only the note comes from the
            // reporter.
            await CreateReportAsync(new Reporting
            {
                ModuleId = reportable.ModuleID,
                EntityId = reportable.EntityID,
                UserName = reportable.UserName,
                Note = note,
                Reason = "Default Reason"
            });
        }
    }
}
