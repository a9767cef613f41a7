/*
 * A client proxy for finding users and messaging one of them within a module. SearchUsersAsync
 * reads a list of Oqtane User objects from a search route. SendMessageAsync posts with every value
 * in the query string and no body. Both calls carry the module's authorization policy.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Json;
using Oqtane.Services;
using Oqtane.Shared;
using Oqtane.Models;

namespace JalneTro.Module.PremiumArea.Services
{
    public interface IUserContactService
    {
        Task<List<User>> SearchUsersAsync(string query, int moduleId);
        Task SendMessageAsync(int recipientUserId, string message, int moduleId);
    }

    public class UserContactService : ServiceBase, IUserContactService
    {
        public UserContactService(HttpClient http, SiteState siteState) : base(http, siteState) { }

        private string Apiurl => CreateApiUrl("UserContact");

        /// <summary>
        /// query is escaped into the path, so '/', '?' or '#' in a search term cannot change the
        /// route or cut off the module id.
        /// </summary>
        public async Task<List<User>> SearchUsersAsync(string query, int moduleId)
        {
            return await GetJsonAsync<List<User>>(CreateAuthorizationPolicyUrl($"{Apiurl}/search/{System.Uri.EscapeDataString(query)}?moduleid={moduleId}", EntityNames.Module, moduleId));
        }

        public async Task SendMessageAsync(int recipientUserId, string message, int moduleId)
        {
            // The message is encoded by WebUtility.UrlEncode so that '&' or '=' cannot add
            // parameters. For example, "hi & bye" is sent as "hi+%26+bye".
            await PostAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/send?recipientId={recipientUserId}&moduleid={moduleId}&message={System.Net.WebUtility.UrlEncode(message)}", EntityNames.Module, moduleId));
        }
    }
}
