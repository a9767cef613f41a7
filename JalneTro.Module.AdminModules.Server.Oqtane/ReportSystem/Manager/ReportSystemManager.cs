/*
 * Module lifecycle hooks for the report system. Install and uninstall run the migrations bound to
 * ReportingContext up or down for a tenant. Export serializes to JSON every reporting the
 * repository returns, and import deserializes such JSON and adds each record again. Search
 * indexing always yields an empty list.
 */
using Oqtane.Infrastructure; 
using Oqtane.Interfaces; 
using Oqtane.Migrations; 
using Oqtane.Modules; 
using Oqtane.Models; 
using Oqtane.Enums;
using System.Collections.Generic; 
using Oqtane.Migrations.Tenant;
using Oqtane.Repository;
using JalneTro.Module.AdminModules.Repository;
using JalneTro.Module.ReportSystem.Models;
using JalneTro.Module.ReportSystem.Repository;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System;

namespace JalneTro.Module.ReportSystem.Manager
{
    public class ReportSystemManager : MigratableModuleBase, IInstallable, IPortable, ISearchable
    {
        private readonly IReportingRepository _reportSystemRepository;
        private readonly IDBContextDependencies _DBContextDependencies;

        public ReportSystemManager(IReportingRepository reportSystemRepository, IDBContextDependencies DBContextDependencies)
        {
            _reportSystemRepository = reportSystemRepository;
            _DBContextDependencies = DBContextDependencies;
        }

        public bool Install(Tenant tenant, string version)
        {
            Console.WriteLine("Installing ReportSystem module for tenant {TenantId}");
            // A fresh ReportingContext is built from the injected dependencies for each migration
            // run.
            return Migrate(new ReportingContext(_DBContextDependencies), tenant, MigrationType.Up);
        }

        public bool Uninstall(Tenant tenant)
        {
            return Migrate(new ReportingContext(_DBContextDependencies), tenant, MigrationType.Down);
        }

        public string ExportModule(Oqtane.Models.Module module)
        {
            // Content stays an empty string unless the list can be serialized.
            string content = "";
            List<Reporting> Reportings = _reportSystemRepository.GetReportings().ToList();
            if (Reportings != null)
            {
                content = JsonSerializer.Serialize(Reportings);
            }
            return content;
        }

        public void ImportModule(Oqtane.Models.Module module, string content, string version)
        {
            List<Reporting> Reportings = null;
            // Null or empty content leaves the list null, so the import adds nothing.
            if (!string.IsNullOrEmpty(content))
            {
                Reportings = JsonSerializer.Deserialize<List<Reporting>>(content);
            }
            if (Reportings != null)
            {
                foreach(var Reporting in Reportings)
                {
                    // The key is reset to 0 so the database assigns a new id on insert instead of
                    // reusing the exported one.
                    Reporting.ReportingID = 0;
                    _reportSystemRepository.AddReporting(Reporting);
                }
            }
        }

        public Task<List<SearchContent>> GetSearchContentsAsync(PageModule pageModule, System.DateTime lastIndexedOn)
        {
            // No report content is offered to the site search.
            return Task.FromResult(new List<SearchContent>());
        }
    }
}
