/*
 * Client for the BlackBoard web API. Each method builds a route under the API base url, tags it
 * with the module id through CreateAuthorizationPolicyUrl for the server's permission check, and
 * sends JSON with the ServiceBase helpers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Oqtane.Services;
using Oqtane.Shared;

namespace JalneTro.Module.BlackBoard.Services
{
    public class BlackBoardService : ServiceBase, IBlackBoardService
    {
        public BlackBoardService(HttpClient http, SiteState siteState) : base(http, siteState) { }

        private string Apiurl => CreateApiUrl("BlackBoard");

        public async Task<List<Models.BlackBoard>> GetBlackBoardsAsync(int ModuleId)
        {
            var items = await GetJsonAsync<List<Models.BlackBoard>>(CreateAuthorizationPolicyUrl($"{Apiurl}?moduleid={ModuleId}", EntityNames.Module, ModuleId), new List<Models.BlackBoard>());
            // The list is sorted by Name here on the client, so the server's order does not
            // matter; because OrderBy is stable, equal names keep the order they came in.
            return items.OrderBy(item => item.Name).ToList();
        }

        public async Task<Models.BlackBoard> GetBlackBoardAsync(int BlackBoardId, int ModuleId)
        {
            return await GetJsonAsync<Models.BlackBoard>(CreateAuthorizationPolicyUrl($"{Apiurl}/{BlackBoardId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<Models.BlackBoard> AddBlackBoardAsync(Models.BlackBoard BlackBoard)
        {
            // The body's ModuleId decides which module the request is authorized for.
            return await PostJsonAsync(CreateAuthorizationPolicyUrl($"{Apiurl}", EntityNames.Module, BlackBoard.ModuleId), BlackBoard);
        }

        public async Task<Models.BlackBoard> UpdateBlackBoardAsync(Models.BlackBoard BlackBoard)
        {
            // The route id is taken from the entry, and the server's Put refuses the request
            // unless it matches the body's BlackBoardId.
            return await PutJsonAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{BlackBoard.BlackBoardId}", EntityNames.Module, BlackBoard.ModuleId), BlackBoard);
        }

        public async Task DeleteBlackBoardAsync(int BlackBoardId, int ModuleId)
        {
            // Both ids go in the route; the server deletes under the module id stored with the
            // entry.
            await DeleteAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{BlackBoardId}/{ModuleId}", EntityNames.Module, ModuleId));
        }
    }
}
