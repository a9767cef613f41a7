/*
 * Provides data access for events, filtered by module. Each method opens its own context from the
 * factory and disposes it before returning, so returned entities are not tracked and an update has
 * to reattach the object it is given. No permission checks happen here; the service does them
 * before calling in.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Modules;
using System.Collections.Generic;
using System.Linq;
using JalneTro.Module.EventRegistration.Models;

namespace JalneTro.Module.EventRegistration.Repository
{
    public class EventRepository : IEventRepository, ITransientService
    {
        private readonly IDbContextFactory<EventRegistrationContext> _factory;

        public EventRepository(IDbContextFactory<EventRegistrationContext> factory)
        {
            _factory = factory;
        }

        public IEnumerable<Models.Event> GetEvents(int ModuleId)
        {
            // ToList materializes the query before the context is disposed at method exit.
            using var db = _factory.CreateDbContext();
            return db.Event.Where(item => item.ModuleId == ModuleId).ToList();
        }

        public Models.Event GetEvent(int EventRegistrationId)
        {
            return GetEvent(EventRegistrationId, true);
        }

        public Models.Event GetEvent(int EventRegistrationId, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            if (tracking)
            {
                // Find returns null when no row has this key. Because the context is new, both
                // branches read from the database.
                return db.Event.Find(EventRegistrationId);
            }
            else
            {
                return db.Event.AsNoTracking().FirstOrDefault(item => item.EventId == EventRegistrationId);
            }
        }

        public Models.Event AddEvent(Models.Event EventRegistration)
        {
            using var db = _factory.CreateDbContext();
            db.Event.Add(EventRegistration);
            db.SaveChanges();
            return EventRegistration;
        }

        public Models.Event UpdateEvent(Models.Event EventRegistration)
        {
            using var db = _factory.CreateDbContext();
            // Marking the whole entity Modified makes SaveChanges write every mapped column of the
            // row with this key, so fields left unset on the passed object overwrite the stored
            // values.
            db.Entry(EventRegistration).State = EntityState.Modified;
            db.SaveChanges();
            return EventRegistration;
        }


        public void DeleteEvent(int EventRegistrationId)
        {
            using var db = _factory.CreateDbContext();
            Models.Event EventRegistration = db.Event.Find(EventRegistrationId);
            // An unknown id is ignored rather than treated as an error.
            if (EventRegistration != null)
            {
                db.Event.Remove(EventRegistration);
                db.SaveChanges();
            }
        }

    }
}
