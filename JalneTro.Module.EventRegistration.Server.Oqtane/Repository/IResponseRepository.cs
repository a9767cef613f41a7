using System.Collections.Generic;
using JalneTro.Module.EventRegistration.Models;

namespace JalneTro.Module.EventRegistration.Repository
{
    /// <summary>
    /// Data access for responses; a response can be found by its own id or by event and owner.
    /// </summary>
    public interface IResponseRepository
    {
        IEnumerable<Response> GetResponses(int ModuleId);
        IEnumerable<Response> GetResponses(int EventId, int ModuleId);
        Response GetResponse(int EventResponseId);
        Response GetResponse(int EventResponseId, bool tracking);
        /// <summary>
        /// This overload and the single-id overload with a tracking flag both take two arguments; calls
        /// bind by argument type, not by parameter name.
        /// </summary>
        Response GetResponse(int EventId, int OwnerId);
        Response GetResponse(int EventId, int OwnerId, bool tracking);
        Response AddResponse(Response EventResponse);
        Response UpdateResponse(Response EventResponse);
        void DeleteResponse(int EventResponseId);
    }
}
