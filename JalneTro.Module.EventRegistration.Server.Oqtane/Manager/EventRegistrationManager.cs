/*
 * Installs, removes, exports, imports and indexes the module's event data for Oqtane. Install and
 * uninstall run the module's database migrations up or down on a context built for that call.
 * Export walks the module's events, pairs each with its responses and writes the list as JSON;
 * import reads that shape back but recreates only the events, under the target module. Search
 * indexing turns each event changed since the last run into a search entry.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Models;
using System.Threading.Tasks;
using Oqtane.Enums;
using Oqtane.Migrations;
using Oqtane.Modules;
using Oqtane.Infrastructure;
using Oqtane.Repository;
using System.Collections.Generic;
using System;
using Oqtane.Interfaces;
using System.Linq;
using System.Text.Json;
using JalneTro.Module.EventRegistration.Models;
using JalneTro.Module.EventRegistration.Repository;

namespace JalneTro.Module.EventRegistration.Manager
{
    public class EventRegistrationManager : MigratableModuleBase, IInstallable, IPortable, ISearchable
    {
        private readonly IEventRepository _EventRepository;
        private readonly IResponseRepository _ResponseRepository;
        /// <summary>
        /// Handed to each new EventRegistrationContext so the migrations run with the framework's
        /// database setup.
        /// </summary>
        private readonly IDBContextDependencies _DBContextDependencies;

        public EventRegistrationManager(IEventRepository EventRepository, IResponseRepository ResponseRepository, IDBContextDependencies DBContextDependencies)
        {
            _EventRepository = EventRepository;
            _ResponseRepository = ResponseRepository;
            _DBContextDependencies = DBContextDependencies;
        }
        
        public bool Install(Tenant tenant, string version)
        {
            // Migrate's boolean result is returned unchanged to the caller.
            return Migrate(new EventRegistrationContext(_DBContextDependencies), tenant, MigrationType.Up);
        }

        public bool Uninstall(Tenant tenant)
        {
            return Migrate(new EventRegistrationContext(_DBContextDependencies), tenant, MigrationType.Down);
        }

        public string ExportModule(Oqtane.Models.Module module)
        {
            string content = "";
            var exportEvents = new List<object>();
            // Responses are fetched per event, one repository call for each event of the module.
            foreach (var Event in _EventRepository.GetEvents(module.ModuleId))
            {
                var responses = _ResponseRepository.GetResponses(Event.EventId, module.ModuleId);

                // Each item is an anonymous object with Event and Responses properties;
                // ImportModule relies on the Event name in this shape.
                exportEvents.Add(new
                {
                    Event = Event,

                    // Copy Event Registration Responses
                    Responses = responses.ToList()
                });
            }
            if (exportEvents != null)
            {
                // With no events this yields the JSON text of an empty array, not an empty string.
                content = JsonSerializer.Serialize(exportEvents);
            }

            return content;
        }

        public void ImportModule(Oqtane.Models.Module module, string content, string version)
        {
            List<Event> Events = null;
            // Null or empty content leaves Events null, so nothing is imported.
            if (!string.IsNullOrEmpty(content))
            {
                // Import reads the wrapped shape that export writes and takes the event of each item.
                Events = JsonSerializer.Deserialize<List<JsonElement>>(content).Select(item => item.GetProperty("Event").Deserialize<Event>()).ToList();
            }

            if (Events != null)
            {
                foreach(var e in Events)
                {
                    // The event's fields are copied and the module id is taken from the target module,
                    // so imported events get new ids and no responses.
                    _EventRepository.AddEvent(new Event { ModuleId = module.ModuleId, Name = e.Name, Description = e.Description, EventDate = e.EventDate, Location = e.Location });
                }
            }
        }

        public Task<List<SearchContent>> GetSearchContentsAsync(PageModule pageModule, DateTime lastIndexedOn)
        {
            var searchContentList = new List<SearchContent>();
            foreach (var Event in _EventRepository.GetEvents(pageModule.ModuleId))
            {
                // Only events modified at or after the last index time are included; for example
                // with lastIndexedOn at noon, an event last modified at 11:00 is skipped.
                if (Event.ModifiedOn >= lastIndexedOn)
                {
                    // Title and Body both take the event name, so the description and location are
                    // not indexed.
                    searchContentList.Add(new SearchContent
                    {
                        EntityName = "JalneTroEventRegistration",
                        EntityId = Event.EventId.ToString(),
                        Title = Event.Name,
                        Body = Event.Name,
                        ContentModifiedBy = Event.ModifiedBy,
                        ContentModifiedOn = Event.ModifiedOn
                    });
                }
            }
            // All work runs synchronously and is wrapped in a completed task.
            return Task.FromResult(searchContentList);
        }
    }
}
