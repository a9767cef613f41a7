/*
 * Describes the HallOfFame module to Oqtane through a ModuleDefinition built anew on each read; it
 * names the server manager by assembly-qualified type name and the shared package it depends on.
 */
using Oqtane.Models;
using Oqtane.Modules;

namespace JalneTro.Module.HallOfFame
{
    /// <summary>
    /// Implementing IModule is what exposes this definition to Oqtane.
    /// </summary>
    public class ModuleInfo : IModule
    {
        /// <summary>
        /// Registers the module with Oqtane; ReleaseVersions lists every version up to Version.
        /// </summary>
        public ModuleDefinition ModuleDefinition => new ModuleDefinition
        {
            Name = "HallOfFame",
            Description = "Hall of Fame",
            Version = "1.0.3",
            ServerManagerType = "JalneTro.Module.HallOfFame.Manager.HallOfFameManager, JalneTro.Module.HallOfFame.Server.Oqtane",
            ReleaseVersions = "1.0.0,1.0.1,1.0.2,1.0.3",
            Dependencies = "JalneTro.Module.HallOfFame.Shared.Oqtane",
            PackageName = "JalneTro.Module.HallOfFame"
        };
    }
}
