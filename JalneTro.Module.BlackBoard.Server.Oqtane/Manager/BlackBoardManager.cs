/*
 * Handles the board module's life-cycle hooks for the framework. Install and uninstall run the
 * module's migrations up or down on a new BlackBoardContext. Export and import move entries as
 * JSON, and search indexing turns entries into SearchContent. All of these read and write through
 * IBlackBoardRepository directly, with no permission checks of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Interfaces;
using Oqtane.Models;
using Oqtane.Modules;
using Oqtane.Repository;
using JalneTro.Module.BlackBoard.Repository;

namespace JalneTro.Module.BlackBoard.Manager
{
    public class BlackBoardManager : MigratableModuleBase, IInstallable, IPortable, ISearchable
    {
        private readonly IBlackBoardRepository _BlackBoardRepository;
        private readonly IDBContextDependencies _DBContextDependencies;

        public BlackBoardManager(IBlackBoardRepository BlackBoardRepository, IDBContextDependencies DBContextDependencies)
        {
            _BlackBoardRepository = BlackBoardRepository;
            _DBContextDependencies = DBContextDependencies;
        }

        public bool Install(Tenant tenant, string version)
        {
            // The version argument is not used; Up runs the module's migrations on a fresh
            // context.
            return Migrate(new BlackBoardContext(_DBContextDependencies), tenant, MigrationType.Up);
        }

        public bool Uninstall(Tenant tenant)
        {
            // Down reverses them, which for InitializeModule drops the JalneTroBlackBoard table.
            return Migrate(new BlackBoardContext(_DBContextDependencies), tenant, MigrationType.Down);
        }

        /// <summary>
        /// Export writes the module's entries as a JSON array; import adds each one to the target
        /// module under a new id.
        /// </summary>
        public string ExportModule(Oqtane.Models.Module module)
        {
            // Exported objects keep their BlackBoardId, ModuleId and audit fields, but
            // ImportModule ignores these.
            return JsonSerializer.Serialize(_BlackBoardRepository.GetBlackBoards(module.ModuleId).ToList());
        }

        public void ImportModule(Oqtane.Models.Module module, string content, string version)
        {
            // Empty or null content imports nothing, while content that is not valid JSON makes
            // Deserialize throw.
            if (!string.IsNullOrEmpty(content))
            {
                foreach (var item in JsonSerializer.Deserialize<List<Models.BlackBoard>>(content))
                {
                    // Only Name, Description and ImageID are copied. Importing the same content
                    // twice adds every entry twice, because nothing checks for existing entries.
                    _BlackBoardRepository.AddBlackBoard(new Models.BlackBoard { ModuleId = module.ModuleId, Name = item.Name, Description = item.Description, ImageID = item.ImageID });
                }
            }
        }

        /// <summary>
        /// Returns only entries changed at or after the last index time.
        /// </summary>
        public Task<List<SearchContent>> GetSearchContentsAsync(PageModule pageModule, DateTime lastIndexedOn)
        {
            var searchContentList = new List<SearchContent>();
            foreach (var item in _BlackBoardRepository.GetBlackBoards(pageModule.ModuleId))
            {
                // An entry changed exactly at lastIndexedOn is included. For example, with
                // lastIndexedOn at 10:00, entries changed at 10:00 and 10:05 are indexed but one
                // changed at 09:59 is not.
                if (item.ModifiedOn >= lastIndexedOn)
                {
                    // EntityName "JalneTroBlackBoard" together with the entry id as a string
                    // identifies the hit, and Description becomes the searchable body.
                    searchContentList.Add(new SearchContent
                    {
                        EntityName = "JalneTroBlackBoard",
                        EntityId = item.BlackBoardId.ToString(),
                        Title = item.Name,
                        Body = item.Description,
                        ContentModifiedBy = item.ModifiedBy,
                        ContentModifiedOn = item.ModifiedOn
                    });
                }
            }
            // The work is done synchronously; the list is just wrapped in a completed task.
            return Task.FromResult(searchContentList);
        }
    }
}
