/*
 * A client-side HTTP proxy for premium areas, built on ServiceBase in the same way as the other
 * module services. Every call targets the PremiumArea API path, wrapped by
 * CreateAuthorizationPolicyUrl with the Module entity and a module id. The list call passes an
 * empty list as the fallback result and sorts by Name on the client. Get and delete put the module
 * id in the path instead of a query string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Json;
using Oqtane.Services;
using Oqtane.Shared;
using JalneTro.Module.PremiumArea.Models;

namespace JalneTro.Module.PremiumArea.Services
{
    public interface IPremiumAreaService
    {
        /// <summary>
        /// Returns the areas in Name order, as sorted on the client.
        /// </summary>
        Task<List<JalneTro.Module.PremiumArea.Models.PremiumArea>> GetPremiumAreasAsync(int ModuleId);

        Task<JalneTro.Module.PremiumArea.Models.PremiumArea?> GetPremiumAreaAsync(int PremiumAreaId, int ModuleId);

        Task<JalneTro.Module.PremiumArea.Models.PremiumArea> AddPremiumAreaAsync(JalneTro.Module.PremiumArea.Models.PremiumArea PremiumArea);

        Task<JalneTro.Module.PremiumArea.Models.PremiumArea> UpdatePremiumAreaAsync(JalneTro.Module.PremiumArea.Models.PremiumArea PremiumArea);

        Task DeletePremiumAreaAsync(int PremiumAreaId, int ModuleId);
    }

    public class PremiumAreaService : ServiceBase, IPremiumAreaService
    {
        public PremiumAreaService(HttpClient http, SiteState siteState) : base(http, siteState) { }

        private string Apiurl => CreateApiUrl("PremiumArea");

        public async Task<List<JalneTro.Module.PremiumArea.Models.PremiumArea>> GetPremiumAreasAsync(int ModuleId)
        {
            // The empty list passed here is the fallback that GetJsonAsync is given in place of a
            // response result.
            List<JalneTro.Module.PremiumArea.Models.PremiumArea> PremiumAreas =
                await GetJsonAsync<List<JalneTro.Module.PremiumArea.Models.PremiumArea>>(
                    CreateAuthorizationPolicyUrl($"{Apiurl}?moduleid={ModuleId}", EntityNames.Module, ModuleId), new List<JalneTro.Module.PremiumArea.Models.PremiumArea>());

            // Sorting uses the default string comparer, and OrderBy keeps the server's order for
            // equal names. For example, names "Beta", "Alpha", "Beta" come back as "Alpha",
            // "Beta", "Beta".
            return PremiumAreas.OrderBy(item => item.Name).ToList();
        }

        public async Task<JalneTro.Module.PremiumArea.Models.PremiumArea?> GetPremiumAreaAsync(int PremiumAreaId, int ModuleId)
        {
            // Both ids are path segments. For example, area 12 in module 3 requests
            // PremiumArea/12/3.
            return await GetJsonAsync<JalneTro.Module.PremiumArea.Models.PremiumArea>(CreateAuthorizationPolicyUrl($"{Apiurl}/{PremiumAreaId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<JalneTro.Module.PremiumArea.Models.PremiumArea> AddPremiumAreaAsync(JalneTro.Module.PremiumArea.Models.PremiumArea PremiumArea)
        {
            // The policy module id comes from PremiumArea.ModuleId, so it must be filled in before
            // adding.
            return await PostJsonAsync(CreateAuthorizationPolicyUrl(Apiurl, EntityNames.Module,  PremiumArea.ModuleId), PremiumArea);
        }

        public async Task<JalneTro.Module.PremiumArea.Models.PremiumArea> UpdatePremiumAreaAsync(JalneTro.Module.PremiumArea.Models.PremiumArea PremiumArea)
        {
            // Only the area id is in the path; the module id reaches the policy from the object.
            return await PutJsonAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{PremiumArea.PremiumAreaId}", EntityNames.Module,  PremiumArea.ModuleId), PremiumArea);
        }

        public async Task DeletePremiumAreaAsync(int PremiumAreaId, int ModuleId)
        {
            // Uses the same id/moduleid path shape as GetPremiumAreaAsync.
            await DeleteAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{PremiumAreaId}/{ModuleId}", EntityNames.Module, ModuleId));
        }
    }
}
