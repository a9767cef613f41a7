/*
 * Connects the module to the framework's lifecycle hooks: install and uninstall run the module's
 * database migrations, export and import move its records as JSON, and search indexing turns
 * changed records into search entries. All record access goes through the injected
 * IAdminModulesRepository. Install and Uninstall each build a new AdminModulesContext from the
 * shared DB dependencies and run migrations up or down for the given tenant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Interfaces;
using Oqtane.Modules;
using Oqtane.Models;
using Oqtane.Migrations;
using Oqtane.Repository;
using JalneTro.Module.AdminModules.Models;
using JalneTro.Module.AdminModules.Repository;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;

namespace JalneTro.Module.AdminModules.Manager
{
    public class AdminModulesManager : MigratableModuleBase, IInstallable, IPortable, ISearchable
    {
        private readonly IAdminModulesRepository _AdminModulesRepository;
        private readonly IAdminSettingsRepository _AdminSettingsRepository;
        private readonly IDBContextDependencies _DBContextDependencies;

        public AdminModulesManager(IAdminModulesRepository AdminModulesRepository, IAdminSettingsRepository AdminSettingsRepository, IDBContextDependencies DBContextDependencies)
        {
            _AdminModulesRepository = AdminModulesRepository;
            _AdminSettingsRepository = AdminSettingsRepository;
            _DBContextDependencies = DBContextDependencies;
        }

        /// <summary>
        /// The version argument is not read here.
        /// </summary>
        public bool Install(Tenant tenant, string version)
        {
            return Migrate(new AdminModulesContext(_DBContextDependencies), tenant, MigrationType.Up);
        }

        public bool Uninstall(Tenant tenant)
        {
            return Migrate(new AdminModulesContext(_DBContextDependencies), tenant, MigrationType.Down);
        }

        public string ExportModule(Oqtane.Models.Module module)
        {
            string content = "";
            List<Models.AdminModules> AdminModuless = _AdminModulesRepository.GetAdminModuless(module.ModuleId).ToList();
            if (AdminModuless != null)
            {
                // The output is a JSON array of all the module's records; with no records it is
                // "[]".
                content = JsonSerializer.Serialize(AdminModuless);
            }
            return content;
        }

        public void ImportModule(Oqtane.Models.Module module, string content, string version)
        {
            List<Models.AdminModules> AdminModuless = null;
            // Null or empty content adds nothing, and a JSON array with no items adds nothing
            // either.
            if (!string.IsNullOrEmpty(content))
            {
                // Each element is read as an AdminModules, but only Name and Content are kept
                // below, so ids and audit fields in the file are dropped.
                AdminModuless = JsonSerializer.Deserialize<List<Models.AdminModules>>(content);
            }
            if (AdminModuless != null)
            {
                foreach(var AdminModules in AdminModuless)
                {
                    // Name and Content are copied. ModuleId is replaced with the importing module's
                    // id, so entries attach here and not to the module they came from.
                    _AdminModulesRepository.AddAdminModules(new Models.AdminModules { ModuleId = module.ModuleId, Name = AdminModules.Name, Content = AdminModules.Content });
                }
            }
        }

        public Task<List<SearchContent>> GetSearchContentsAsync(PageModule pageModule, DateTime lastIndexedOn)
        {
            List<SearchContent> searchContents = new List<SearchContent>();

            var AdminModuless = _AdminModulesRepository.GetAdminModuless(pageModule.ModuleId);
            foreach (var AdminModules in AdminModuless)
            {
                // Only records changed at or after the last index run are returned; e.g. with
                // lastIndexedOn at 10:00, a record modified at 10:00 is included and one modified
                // at 09:59 is not.
                if (AdminModules.ModifiedOn >= lastIndexedOn)
                {
                    // Title and Body both hold the Name, so Content is not indexed; EntityId
                    // carries the record id as a string.
                    searchContents.Add(new SearchContent
                    {
                        EntityName = "JalneTroAdminModules",
                        EntityId = AdminModules.AdminModulesId.ToString(),
                        Title = AdminModules.Name,
                        Body = AdminModules.Name,
                        ContentModifiedBy = AdminModules.ModifiedBy,
                        ContentModifiedOn = AdminModules.ModifiedOn
                    });
                }
            }

            // Nothing is awaited; the list is wrapped in an already completed Task.
            return Task.FromResult(searchContents);
        }
    }
}
