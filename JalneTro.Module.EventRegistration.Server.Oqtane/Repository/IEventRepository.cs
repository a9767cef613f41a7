/*
 * Declares the event store's operations: listing a module's events, fetching one by id with an
 * optional tracking flag, and adding, updating and deleting.
 */
using System.Collections.Generic;
using JalneTro.Module.EventRegistration.Models;

namespace JalneTro.Module.EventRegistration.Repository
{
    public interface IEventRepository
    {
        IEnumerable<Event> GetEvents(int ModuleId);
        Event GetEvent(int EventRegistrationId);
        Event GetEvent(int EventRegistrationId, bool tracking);
        Event AddEvent(Event EventRegistration);
        Event UpdateEvent(Event EventRegistration);
        void DeleteEvent(int EventRegistrationId);
    }
}
