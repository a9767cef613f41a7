/*
 * Describes the report-system module to the Oqtane framework: its name, version, the server
 * manager type to load, the release versions up to the current one, and the shared package it
 * depends on.
 */
using Oqtane.Modules;
using Oqtane.Models;

namespace JalneTro.Module.ReportSystem
{
    /// <summary>
    /// The report system's module definition; reporting needs its "Utilize" permission.
    /// </summary>
    public class ModuleInfo : IModule
    {
        /// <summary>
        /// Built anew on every read, so changes made to the returned object are not kept.
        /// </summary>
        public ModuleDefinition ModuleDefinition => new ModuleDefinition
        {
            Name = "ReportSystem",
            Description = "Reports of entries of any module",
            Version = "1.0.1",
            ServerManagerType = "JalneTro.Module.ReportSystem.Manager.ReportSystemManager, JalneTro.Module.AdminModules.Server.Oqtane",
            ReleaseVersions = "1.0.0,1.0.1",
            Dependencies = "JalneTro.Module.AdminModules.Shared.Oqtane",
            PackageName = "JalneTro.Module.ReportSystem"
        };
    }
}
