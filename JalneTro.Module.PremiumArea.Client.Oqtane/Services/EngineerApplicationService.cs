/*
 * A client-side HTTP proxy for engineer applications. Each method builds a URL under the
 * EngineerApplication API path and wraps it with CreateAuthorizationPolicyUrl, tagged with the
 * Module entity and a module id. It then sends the request through a ServiceBase helper:
 * GetJsonAsync, PostJsonAsync, PutJsonAsync, DeleteAsync or PostAsync. Besides CRUD, the interface
 * has approve, reject and report actions, which differ in where they carry their data. The class
 * keeps no state of its own beyond what the base holds from the injected HttpClient and SiteState.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Json;
using Oqtane.Services;
using Oqtane.Shared;
using JalneTro.Module.PremiumArea.Models;

namespace JalneTro.Module.PremiumArea.Services
{
    public interface IEngineerApplicationService
    {
        Task<List<EngineerApplication>> GetApplicationsAsync(int ModuleId);
        Task<List<EngineerApplication>> GetApplicationsAsync(int ModuleId, string status);
        Task<EngineerApplication> GetApplicationAsync(int ApplicationId, int ModuleId);
        Task<EngineerApplication> AddApplicationAsync(EngineerApplication Application);
        Task<EngineerApplication> UpdateApplicationAsync(EngineerApplication Application);
        Task DeleteApplicationAsync(int ApplicationId, int ModuleId);
        Task ApproveApplicationAsync(int ApplicationId, int ModuleId);
        Task RejectApplicationAsync(int ApplicationId, int ModuleId, string Reason);
        Task ReportApplicationAsync(int ApplicationId, int ModuleId, string Reason);
    }

    public class EngineerApplicationService : ServiceBase, IEngineerApplicationService
    {
        public EngineerApplicationService(HttpClient http, SiteState siteState) : base(http, siteState) { }

        /// <summary>
        /// Expression-bodied, so CreateApiUrl runs again on every access rather than once at
        /// construction.
        /// </summary>
        private string Apiurl => CreateApiUrl("EngineerApplication");

        public async Task<List<EngineerApplication>> GetApplicationsAsync(int ModuleId)
        {
            return await GetJsonAsync<List<EngineerApplication>>(CreateAuthorizationPolicyUrl($"{Apiurl}?moduleid={ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<List<EngineerApplication>> GetApplicationsAsync(int ModuleId, string status)
        {
            // The status becomes a path segment. For example, status "Pending" with module 5 gives
            // .../status/Pending?moduleid=5.
            return await GetJsonAsync<List<EngineerApplication>>(CreateAuthorizationPolicyUrl($"{Apiurl}/status/{status}?moduleid={ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<EngineerApplication?> GetApplicationAsync(int ApplicationId, int ModuleId)
        {
            // The module id is sent twice: in the query string and in the authorization policy
            // wrapper.
            return await GetJsonAsync<EngineerApplication>(CreateAuthorizationPolicyUrl($"{Apiurl}/{ApplicationId}?moduleid={ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<EngineerApplication> AddApplicationAsync(EngineerApplication Application)
        {
            // The policy module id is read from the object itself, so Application.ModuleId must be
            // set before calling.
            return await PostJsonAsync(CreateAuthorizationPolicyUrl(Apiurl, EntityNames.Module,  Application.ModuleId), Application);
        }

        public async Task<EngineerApplication> UpdateApplicationAsync(EngineerApplication Application)
        {
            // The application id goes in the path, with no moduleid query parameter; the policy
            // still takes Application.ModuleId.
            return await PutJsonAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{Application.ApplicationId}", EntityNames.Module,  Application.ModuleId), Application);
        }

        public async Task DeleteApplicationAsync(int ApplicationId, int ModuleId)
        {
            await DeleteAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{ApplicationId}?moduleid={ModuleId}", EntityNames.Module, ModuleId));
        }
        
        public async Task ApproveApplicationAsync(int ApplicationId, int ModuleId)
        {
            // A POST with no body: the identifiers in the URL are all the server receives.
            await PostAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/approve/{ApplicationId}?moduleid={ModuleId}", EntityNames.Module, ModuleId));
        }
        
        public async Task RejectApplicationAsync(int ApplicationId, int ModuleId, string Reason)
        {
            // The reason is URL-encoded into the query so that '&' or '=' in it cannot start a new
            // parameter. For example, "too short & vague" becomes "too+short+%26+vague".
            await PostAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/reject/{ApplicationId}?moduleid={ModuleId}&reason={System.Net.WebUtility.UrlEncode(Reason)}", EntityNames.Module, ModuleId));
        }

        public async Task ReportApplicationAsync(int ApplicationId, int ModuleId, string Reason)
        {
            // Unlike reject, the reason travels as a JSON string in the request body. The value
            // that PostJsonAsync returns is discarded.
            await PostJsonAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/report/{ApplicationId}?moduleid={ModuleId}", EntityNames.Module, ModuleId), Reason);
        }
    }
}
