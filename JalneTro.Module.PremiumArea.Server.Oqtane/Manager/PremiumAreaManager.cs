/*
 * Connects the premium area data to the Oqtane module lifecycle. Install and Uninstall run the
 * module's database migrations up or down for a tenant through a PremiumAreaContext. Export and
 * import move a module's premium areas as a JSON list, and search indexing turns recently modified
 * areas into search entries. After installation, all data access goes through the injected
 * repository. The context dependencies are kept only to build a context for migrations.
 */
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Interfaces;
using Oqtane.Models;
using Oqtane.Modules;
using Oqtane.Repository;
using JalneTro.Module.PremiumArea.Models;
using JalneTro.Module.PremiumArea.Repository;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace JalneTro.Module.PremiumArea.Manager
{
	public class PremiumAreaManager : MigratableModuleBase, IInstallable, IPortable, ISearchable
	{
		private readonly IPremiumAreaRepository _PremiumAreaRepository;
		private readonly IDBContextDependencies _DBContextDependencies;

		public PremiumAreaManager(IPremiumAreaRepository PremiumAreaRepository, IDBContextDependencies DBContextDependencies)
		{
			_PremiumAreaRepository = PremiumAreaRepository;
			_DBContextDependencies = DBContextDependencies;
		}

		public bool Install(Tenant tenant, string version)
		{
			return Migrate(new PremiumAreaContext(_DBContextDependencies), tenant, MigrationType.Up);
		}

		public bool Uninstall(Tenant tenant)
		{
			return Migrate(new PremiumAreaContext(_DBContextDependencies), tenant, MigrationType.Down);
		}

		public string ExportModule(Oqtane.Models.Module module)
		{
			string content = "";
			List<Models.PremiumArea> PremiumAreas = _PremiumAreaRepository.GetPremiumAreas(module.ModuleId).ToList();
			if (PremiumAreas != null)
			{
				// Serializes with the default System.Text.Json options, so a module with no areas
				// exports as "[]".
				content = JsonSerializer.Serialize(PremiumAreas);
			}
			return content;
		}

		public void ImportModule(Oqtane.Models.Module module, string content, string version)
		{
			List<Models.PremiumArea> PremiumAreas = null;
			if (!string.IsNullOrEmpty(content))
			{
				PremiumAreas = JsonSerializer.Deserialize<List<Models.PremiumArea>>(content);
			}
			if (PremiumAreas != null)
			{
				foreach(var PremiumArea in PremiumAreas)
				{
					// Only Name is copied: ModuleId is set to the target module and PremiumAreaId
					// keeps its default. Importing two exported areas into module 9 therefore adds
					// two new rows there, and this method removes nothing.
					_PremiumAreaRepository.AddPremiumArea(new Models.PremiumArea { ModuleId = module.ModuleId, Name = PremiumArea.Name } );
				}
			}
		}

		public Task<List<SearchContent>> GetSearchContentsAsync(PageModule pageModule, System.DateTime lastIndexedOn)
        {
            var searchContentList = new List<SearchContent>();
            foreach (var PremiumArea in _PremiumAreaRepository.GetPremiumAreas(pageModule.ModuleId))
            {
                // Because the test is >=, an area modified exactly at lastIndexedOn is indexed
                // again.
                if (PremiumArea.ModifiedOn >= lastIndexedOn)
                {
                    searchContentList.Add(new SearchContent
                    {
                        EntityName = "JalneTroPremiumArea",
                        EntityId = PremiumArea.PremiumAreaId.ToString(),
                        Title = PremiumArea.Name,
                        Body = PremiumArea.Name,
                        ContentModifiedBy = PremiumArea.ModifiedBy,
                        ContentModifiedOn = PremiumArea.ModifiedOn
                    });
                }
            }
            return Task.FromResult(searchContentList);
        }
	}
}
