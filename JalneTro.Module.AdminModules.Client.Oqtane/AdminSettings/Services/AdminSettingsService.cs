/*
 * Reads and saves a module's admin settings over HTTP through the AdminSettings endpoint, and both
 * calls tag the request URL with the module id for module-level authorization.
 */
using Oqtane.Infrastructure;
using Oqtane.Services;
using Oqtane.Shared;
using System.Net.Http.Json;
using JalneTro.Module.AdminModules.Models;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalneTro.Module.AdminSettings.Services
{
    public class AdminSettingsService : ServiceBase, IAdminSettingsService
    {
        public AdminSettingsService(HttpClient http, SiteState siteState) : base(http, siteState) { }

        private string Apiurl => CreateApiUrl("AdminSettings");

        public async Task<AdminSetting> GetAdminSettingsAsync(int ModuleId)
        {
             // The module id serves as both the query filter and the entity id for the
             // authorization policy.
             return await GetJsonAsync<AdminSetting>(CreateAuthorizationPolicyUrl($"{Apiurl}?moduleid={ModuleId}", EntityNames.Module, ModuleId), null);
        }

        public async Task<AdminSetting> SetAdminSettingsAsync(AdminSetting AdminSettings)
        {
            // Authorization uses the posted object's own ModuleId, so set it before calling.
            return await PostJsonAsync<AdminSetting>(CreateAuthorizationPolicyUrl(Apiurl, EntityNames.Module, AdminSettings.ModuleId), AdminSettings);
        }
    }
}
