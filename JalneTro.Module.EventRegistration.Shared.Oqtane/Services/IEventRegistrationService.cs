/*
 * Declares the asynchronous contract for event registration: module-scoped reading, adding,
 * updating and deleting of events, adding and updating responses, and fetching an event's details
 * or its responses.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Oqtane.Modules;
using JalneTro.Module.EventRegistration.Models;

namespace JalneTro.Module.EventRegistration.Services
{
    public interface IEventRegistrationService 
    {
        // Event Operations
        Task<List<Event>> GetEventsAsync(int ModuleId);
        Task<Event> GetEventAsync(int EventId, int ModuleId);
        Task<Event> AddEventAsync(Event NewEvent);
        Task<Event> UpdateEventAsync(Event NewEvent);
        Task DeleteEventAsync(int EventId, int ModuleId);
        
        // Response Operations
        Task<Response> AddResponseAsync(Response Response);
        Task<Response> UpdateResponseAsync(Response Response);

        // Utility Functions
        Task<(Event Event, Response? Response)> GetEventDetails(int EventId, int ModuleId);
        Task<List<Response>> GetEventResponses(int EventId, int ModuleId);
    }
}
