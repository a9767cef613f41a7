/*
 * Connects the module to Oqtane's lifecycle hooks. Install and Uninstall run the module's
 * migrations up or down against the tenant database through HallOfFameContext. Export and import
 * move a module's entries as a JSON array. Search indexing yields the entries changed since the
 * last run. All entry data goes through IHallOfFameRepository.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System;
using System.Threading.Tasks;
using Oqtane.Infrastructure;
using Oqtane.Interfaces;
using Oqtane.Models;
using Oqtane.Modules;
using Oqtane.Repository;
using JalneTro.Module.HallOfFame.Models;
using JalneTro.Module.HallOfFame.Repository;

namespace JalneTro.Module.HallOfFame.Manager
{
    public class HallOfFameManager : MigratableModuleBase, IInstallable, IPortable, ISearchable
    {
        private readonly IHallOfFameRepository _HallOfFameRepository;
        private readonly IDBContextDependencies _DBContextDependencies;

        public HallOfFameManager(IHallOfFameRepository HallOfFameRepository, IDBContextDependencies DBContextDependencies)
        {
            _HallOfFameRepository = HallOfFameRepository;
            _DBContextDependencies = DBContextDependencies;
        }

        public bool Install(Tenant tenant, string version)
        {
            // Migrate applies the migrations of the given context for this tenant, and its result
            // is returned as the install result.
            return Migrate(new HallOfFameContext(_DBContextDependencies), tenant, Oqtane.Enums.MigrationType.Up);
        }

        public bool Uninstall(Tenant tenant)
        {
            return Migrate(new HallOfFameContext(_DBContextDependencies), tenant, Oqtane.Enums.MigrationType.Down);
        }

        // interface methods for import and export of module content
        public string ExportModule(Oqtane.Models.Module module)
        {
            string content = "";
            // A module with no entries serializes to "[]" rather than an empty string.
            List<Models.HallOfFame> HallOfFameList = _HallOfFameRepository.GetHallOfFames(module.ModuleId).ToList();
            if (HallOfFameList != null)
            {
                content = JsonSerializer.Serialize(HallOfFameList);
            }
            return content;
        }

        public void ImportModule(Oqtane.Models.Module module, string content, string version)
        {
            List<Models.HallOfFame> HallOfFameList = null;
            if (!string.IsNullOrEmpty(content))
            {
                // Null or empty content leaves the list null, so nothing is imported.
                HallOfFameList = JsonSerializer.Deserialize<List<Models.HallOfFame>>(content);
            }

            if (HallOfFameList != null)
            {
                foreach (Models.HallOfFame HallOfFame in HallOfFameList)
                {
                    // A new entity is built for each item with the target module's ModuleId.
                    // HallOfFameId and audit fields are not copied, so the repository stores each
                    // one as a fresh row. UserId is carried over as is.
                    _HallOfFameRepository.AddHallOfFame(new Models.HallOfFame { ModuleId = module.ModuleId, Name = HallOfFame.Name, Year = HallOfFame.Year, Description = HallOfFame.Description, Image = HallOfFame.Image, Link = HallOfFame.Link, Status = HallOfFame.Status, UserId = HallOfFame.UserId });
                }
            }
        }

        // interface for search indexing

        public Task<List<SearchContent>> GetSearchContentsAsync(PageModule pageModule, DateTime lastIndexedOn)
        {
            var searchContentList = new List<SearchContent>();

            foreach (var HallOfFame in _HallOfFameRepository.GetHallOfFames(pageModule.ModuleId))
            {
                // The comparison uses >=, so an entry modified at exactly lastIndexedOn is indexed
                // again.
                if (HallOfFame.ModifiedOn >= lastIndexedOn)
                {
                    // The entry name is used as both Title and Body; no other fields are indexed.
                    searchContentList.Add(new SearchContent
                    {
                        EntityName = "JalneTroHallOfFame",
                        EntityId = HallOfFame.HallOfFameId.ToString(),
                        Title = HallOfFame.Name,
                        Body = HallOfFame.Name,
                        ContentModifiedBy = HallOfFame.ModifiedBy,
                        ContentModifiedOn = HallOfFame.ModifiedOn
                    });
                }
            }

            // The work is synchronous, so the list is wrapped in a completed task.
            return Task.FromResult(searchContentList);
        }
    }
}
