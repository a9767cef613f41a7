/*
 * Provides data access for event responses, looked up by response id or by event and owner. Like
 * the event repository, each call uses its own short-lived context. The update path has its own
 * guard: it refuses to change who owns a response or which module the response belongs to.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Modules;
using System.Collections.Generic;
using System.Linq;
using JalneTro.Module.EventRegistration.Models;

namespace JalneTro.Module.EventRegistration.Repository
{
    public class ResponseRepository : IResponseRepository, ITransientService
    {
        private readonly IDbContextFactory<EventRegistrationContext> _factory;

        public ResponseRepository(IDbContextFactory<EventRegistrationContext> factory)
        {
            _factory = factory;
        }

        public IEnumerable<Response> GetResponses(int ModuleId)
        {
            using var db = _factory.CreateDbContext();
            return db.Response.Where(item => item.ModuleId == ModuleId).ToList();
        }

        /// <summary>
        /// EventId is compared with the response's EventRegistrationId. The ModuleId filter also
        /// keeps out responses stored under other modules.
        /// </summary>
        public IEnumerable<Response> GetResponses(int EventId, int ModuleId)
        {
            using var db = _factory.CreateDbContext();
            return db.Response.Where(item => item.ModuleId == ModuleId && item.EventRegistrationId == EventId).ToList();
        }


        public Response GetResponse(int EventResponseId)
        {
            return GetResponse(EventResponseId, true);
        }

        public Response GetResponse(int EventResponseId, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            if (tracking)
            {
                return db.Response.Find(EventResponseId);
            }
            else
            {
                return db.Response.AsNoTracking().FirstOrDefault(item => item.EventResponseId == EventResponseId);
            }
        }

        public Response GetResponse(int EventId, int OwnerId)
        {
            return GetResponse(EventId, OwnerId, true);
        }
        /// <summary>
        /// Returns the first match if an owner has more than one response to the event, and null if
        /// there is none.
        /// </summary>
        public Response GetResponse(int EventId, int OwnerId, bool tracking)
        {
            using var db = _factory.CreateDbContext();
            if (tracking)
            {
                return db.Response.FirstOrDefault(item => item.EventRegistrationId == EventId && item.OwnerId == OwnerId);
            }
            else
            {
                return db.Response.AsNoTracking().FirstOrDefault(item => item.EventRegistrationId == EventId && item.OwnerId == OwnerId);
            }

        }



        public Response AddResponse(Response EventResponse)
        {
            using var db = _factory.CreateDbContext();
            db.Response.Add(EventResponse);
            db.SaveChanges();
            return EventResponse;
        }

        public Response UpdateResponse(Response EventResponse)
        {
            using var db = _factory.CreateDbContext();
            // GetDatabaseValues reads the stored row by the entity's key, or yields null when no
            // such row exists; in that case the guard below is skipped.
            var stored = db.Entry(EventResponse).GetDatabaseValues();
            // Equals compares the stored boxed value with the incoming one. For example, a stored
            // OwnerId of 5 against an incoming 7 returns null and saves nothing, and the service
            // treats that null as a refusal.
            if (stored != null && (!Equals(stored[nameof(Response.OwnerId)], EventResponse.OwnerId) || !Equals(stored[nameof(Response.ModuleId)], EventResponse.ModuleId)))
            {
                return null;
            }
            db.Entry(EventResponse).State = EntityState.Modified;
            db.SaveChanges();
            return EventResponse;
        }


        public void DeleteResponse(int EventResponseId)
        {
            using var db = _factory.CreateDbContext();
            Response EventResponse = db.Response.Find(EventResponseId);
            db.Response.Remove(EventResponse);
            db.SaveChanges();
        }

    }
}
