/*
 * Client for the hall-of-fame API: entries, lookup by user, reports against an entry, and image
 * upload. JSON calls go through the ServiceBase helpers, while the report and upload calls use the
 * injected HttpClient directly and handle the raw response themselves.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Oqtane.Services;
using Oqtane.Shared;
using JalneTro.Module.HallOfFame.Models;

namespace JalneTro.Module.HallOfFame.Services
{
    /// <summary>
    /// The hall-of-fame API over HttpClient; each route is scoped to its module for the
    /// authorization check.
    /// </summary>
    public class HallOfFameService : ServiceBase, IHallOfFameService
    {
        /// <summary>
        /// Held for the two calls that skip the JSON helpers: a PUT with no body and a multipart
        /// upload.
        /// </summary>
        private readonly HttpClient _http;

        public HallOfFameService(HttpClient http, SiteState siteState) : base(http, siteState)
        {
            _http = http;
        }

        private string Apiurl => CreateApiUrl("HallOfFame");

        public async Task<List<Models.HallOfFame>> GetHallOfFamesAsync(int ModuleId)
        {
            // The empty list is the helper's fallback when no result comes back.
            return await GetJsonAsync<List<Models.HallOfFame>>(CreateAuthorizationPolicyUrl($"{Apiurl}?moduleid={ModuleId}", EntityNames.Module, ModuleId), new List<Models.HallOfFame>());
        }

        public async Task<Models.HallOfFame> GetHallOfFameAsync(int HallOfFameId, int ModuleId)
        {
            return await GetJsonAsync<Models.HallOfFame>(CreateAuthorizationPolicyUrl($"{Apiurl}/{HallOfFameId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<Models.HallOfFame> GetHallOfFameByUserIdAsync(int UserId, int ModuleId)
        {
            // Looks up an entry by user id; the module id goes in the query string instead of the
            // path.
            return await GetJsonAsync<Models.HallOfFame>(CreateAuthorizationPolicyUrl($"{Apiurl}/user/{UserId}?moduleid={ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<Models.HallOfFame> AddHallOfFameAsync(Models.HallOfFame HallOfFame)
        {
            return await PostJsonAsync(CreateAuthorizationPolicyUrl(Apiurl, EntityNames.Module, HallOfFame.ModuleId), HallOfFame);
        }

        public async Task<Models.HallOfFame> UpdateHallOfFameAsync(Models.HallOfFame HallOfFame)
        {
            return await PutJsonAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{HallOfFame.HallOfFameId}", EntityNames.Module, HallOfFame.ModuleId), HallOfFame);
        }

        public async Task DeleteHallOfFameAsync(int HallOfFameId, int ModuleId)
        {
            await DeleteAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{HallOfFameId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        /// <summary>
        /// The response is not read, so the method completes whatever status the server returns.
        /// </summary>
        public async Task ReportAsync(int HallOfFameId, int ModuleId, string reason)
        {
            // The reason travels URL-encoded in the query; the route takes no body.
            await _http.PutAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/report/{HallOfFameId}?reason={System.Net.WebUtility.UrlEncode(reason)}", EntityNames.Module, ModuleId), null);
        }

        public async Task<List<HallOfFameReport>> GetHallOfFameReportsAsync(int HallOfFameId, int ModuleId)
        {
            // No fallback is given, so a failed request yields the helper's default, null, rather
            // than an empty list.
            return await GetJsonAsync<List<HallOfFameReport>>(CreateAuthorizationPolicyUrl($"{Apiurl}/reports/{HallOfFameId}?moduleid={ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task DeleteHallOfFameReportAsync(int HallOfFameReportId, int ModuleId)
        {
            // Shares the report/ prefix with ReportAsync but uses DELETE, with the report id and
            // module id in the route.
            await DeleteAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/report/{HallOfFameReportId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        /// <summary>
        /// Disposing the multipart content when the method ends also disposes the given stream, so
        /// the caller cannot reuse it afterwards.
        /// </summary>
        public async Task<string> UploadFileAsync(Stream stream, string fileName, int ModuleId)
        {
            // A refused file (not JPG or PNG) answers 400, which gives null here.
            using var content = new MultipartFormDataContent { { new StreamContent(stream), "file", fileName } };
            var response = await _http.PostAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/upload", EntityNames.Module, ModuleId), content);
            // On success the body is read as JSON and only its Url property is returned.
            return response.IsSuccessStatusCode ? (await response.Content.ReadFromJsonAsync<UploadResult>()).Url : null;
        }

        /// <summary>
        /// The shape of the upload response; only Url is read.
        /// </summary>
        private class UploadResult
        {
            public string Url { get; set; }
        }
    }
}
