/*
 * Makes the client's HTTP calls to the module's "AdminModules" API: basic record operations, role
 * listing, the user count for a role, and sending a mass notification. Each URL is passed through
 * CreateAuthorizationPolicyUrl with the Module entity and a module id, so that the server's policy
 * check is tied to that module. The record methods take the module id as a parameter or read it
 * from the model. The role, count and send methods take it from ModuleId on the argument, and
 * AdminModulesId sets the route segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using Oqtane.Services;
using Oqtane.Shared;
using JalneTro.Module.AdminModules.Models;
using Oqtane.Models;

namespace JalneTro.Module.AdminModules.Services
{
    public class AdminModulesService : ServiceBase, IAdminModulesService
    {
        public AdminModulesService(HttpClient http, SiteState siteState) : base(http, siteState)
        {
        }

        /// <summary>
        /// Built through CreateApiUrl, so the site's API base path comes before "AdminModules".
        /// </summary>
        private string Apiurl => CreateApiUrl("AdminModules");

        public async Task<List<Models.AdminModules>> GetAdminModulessAsync(int ModuleId)
        {
            // An empty list is supplied as the fallback value for GetJsonAsync, and the result is
            // then sorted by Name.
            List<Models.AdminModules> AdminModuless = await GetJsonAsync<List<Models.AdminModules>>(CreateAuthorizationPolicyUrl($"{Apiurl}?moduleid={ModuleId}", EntityNames.Module, ModuleId), Enumerable.Empty<Models.AdminModules>().ToList());
            return AdminModuless.OrderBy(item => item.Name).ToList();
        }

        public async Task<Models.AdminModules> GetAdminModulesAsync(int AdminModulesId, int ModuleId)
        {
            return await GetJsonAsync<Models.AdminModules>(CreateAuthorizationPolicyUrl($"{Apiurl}/get/{AdminModulesId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<Models.AdminModules> AddAdminModulesAsync(Models.AdminModules AdminModules)
        {
            return await PostJsonAsync<Models.AdminModules>(CreateAuthorizationPolicyUrl(Apiurl, EntityNames.Module, AdminModules.ModuleId), AdminModules);
        }

        public async Task<Models.AdminModules> UpdateAdminModulesAsync(Models.AdminModules AdminModules)
        {
            return await PutJsonAsync<Models.AdminModules>(CreateAuthorizationPolicyUrl($"{Apiurl}/{AdminModules.AdminModulesId}", EntityNames.Module, AdminModules.ModuleId), AdminModules);
        }

        public async Task DeleteAdminModulesAsync(int AdminModulesId, int ModuleId)
        {
            await DeleteAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{AdminModulesId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<List<Role>> GetRoles(int ModuleId)
        {
            var url = CreateAuthorizationPolicyUrl($"{Apiurl}/roles?moduleid={ModuleId}", EntityNames.Module, ModuleId);
            return await GetJsonAsync<List<Role>>(url);
        }

        public async Task<EmailFields> PostUsercountInRole(EmailFields EmailFields)
        {
            // POST to roles/{AdminModulesId} with the Role in the body; the reply is the same
            // shape with UserCount filled in.
            return await PostJsonAsync<EmailFields>(CreateAuthorizationPolicyUrl($"{Apiurl}/roles/{EmailFields.AdminModulesId}", EntityNames.Module, EmailFields.ModuleId), EmailFields);
        }

        public async Task<EmailFields> SendMassNotification(EmailFields EmailFields)
        {
            // Uses PUT to send/{AdminModulesId}. The Role and ModuleId on EmailFields choose who
            // receives the messages and which module is checked.
            return await PutJsonAsync<EmailFields>(CreateAuthorizationPolicyUrl($"{Apiurl}/send/{EmailFields.AdminModulesId}", EntityNames.Module, EmailFields.ModuleId), EmailFields);
        }


    }
}
