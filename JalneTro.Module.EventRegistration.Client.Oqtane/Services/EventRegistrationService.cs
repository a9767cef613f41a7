/*
 * Client-side access to the module's event-registration web API, covering events and user
 * responses. Every method builds a URL from the shared base address plus path segments, then wraps
 * it with CreateAuthorizationPolicyUrl so the request is scoped to a module id the server can
 * authorize against. Results travel as JSON through the ServiceBase helpers. The two list calls
 * pass an empty list as their fallback value, while the single-item calls pass none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Oqtane.Models;
using Oqtane.Services;
using Oqtane.Shared;
using JalneTro.Module.EventRegistration.Models;

namespace JalneTro.Module.EventRegistration.Services
{
    public class EventRegistrationService : ServiceBase, IEventRegistrationService
    {
        public EventRegistrationService(HttpClient http, SiteState siteState) : base(http, siteState) { }

        /// <summary>
        /// Shared root for every request path below; the event, response and detail routes all
        /// extend it.
        /// </summary>
        private string Apiurl => CreateApiUrl("EventRegistration");

        public async Task<List<Event>> GetEventsAsync(int ModuleId)
        {
            var items = await GetJsonAsync<List<Event>>(CreateAuthorizationPolicyUrl($"{Apiurl}?moduleid={ModuleId}", EntityNames.Module, ModuleId), new List<Event>());
            // Sorting happens on the client, so the order depends on Name and not on how the
            // server returns rows.
            return items.OrderBy(item => item.Name).ToList();
        }

        public async Task<Event> GetEventAsync(int EventId, int ModuleId)
        {
            return await GetJsonAsync<Event>(CreateAuthorizationPolicyUrl($"{Apiurl}/{EventId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<Event> AddEventAsync(Event NewEvent)
        {
            return await PostJsonAsync(CreateAuthorizationPolicyUrl($"{Apiurl}", EntityNames.Module, NewEvent.ModuleId), NewEvent);
        }

        public async Task<Event> UpdateEventAsync(Event NewEvent)
        {
            // Unlike get and delete, the update path carries only the event id; the module id
            // travels solely in the authorization wrapper and the body.
            return await PutJsonAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{NewEvent.EventId}", EntityNames.Module, NewEvent.ModuleId), NewEvent);
        }

        public async Task DeleteEventAsync(int EventId, int ModuleId)
        {
            await DeleteAsync(CreateAuthorizationPolicyUrl($"{Apiurl}/{EventId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<Response> AddResponseAsync(Response response)
        {
            // The route is keyed by the response's own EventRegistrationId and ModuleId, so both
            // must be set before calling.
            return await PostJsonAsync<Response>(CreateAuthorizationPolicyUrl($"{Apiurl}/response/{response.EventRegistrationId}/{response.ModuleId}", EntityNames.Module, response.ModuleId), response);
        }

        public async Task<Response> UpdateResponseAsync(Response response)
        {
            return await PutJsonAsync<Response>(CreateAuthorizationPolicyUrl($"{Apiurl}/response/{response.EventRegistrationId}/{response.ModuleId}", EntityNames.Module, response.ModuleId), response);
        }

        public async Task<(Event Event, Response? Response)> GetEventDetails(int EventId, int ModuleId)
        {
            // One request returns the event together with the current response; the declared
            // return type marks Response as nullable.
            return await GetJsonAsync<(Event Event, Response Response)>(CreateAuthorizationPolicyUrl($"{Apiurl}/details/{EventId}/{ModuleId}", EntityNames.Module, ModuleId));
        }

        public async Task<List<Response>> GetEventResponses(int EventId, int ModuleId)
        {
            return await GetJsonAsync<List<Response>>(CreateAuthorizationPolicyUrl($"{Apiurl}/responses/{EventId}/{ModuleId}", EntityNames.Module, ModuleId), new List<Response>());
        }
    }
}
