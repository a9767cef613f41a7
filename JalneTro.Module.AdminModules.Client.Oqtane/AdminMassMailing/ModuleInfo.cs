/*
 * Describes the mass mailing module to Oqtane through an IModule whose one property gives its
 * name, version, release list, shared-package dependency and the server manager type as an
 * assembly-qualified name.
 */
using Oqtane.Modules;
using Oqtane.Models;

namespace JalneTro.Module.AdminMassMailing
{
    public class ModuleInfo : IModule
    {
        /// <summary>
        /// The property is expression-bodied, so each read builds a new definition.
        /// </summary>
        public ModuleDefinition ModuleDefinition => new ModuleDefinition
        {
            Name = "AdminMassMailing", 
            Description = "Mass Mailing Tool", 
            Version = "1.0.8",
            ServerManagerType = "JalneTro.Module.AdminModules.Manager.AdminModulesManager, JalneTro.Module.AdminModules.Server.Oqtane",
            ReleaseVersions = "1.0.0,1.0.1,1.0.2,1.0.3,1.0.4,1.0.5,1.0.6,1.0.7,1.0.8",
            Dependencies = "JalneTro.Module.AdminModules.Shared.Oqtane",
            PackageName = "JalneTro.Module.AdminMassMailing"
        };
    }
}
