/*
 * Describes the module to Oqtane: its name, current version, the list of all released versions,
 * the server manager type loaded by its assembly-qualified name, the shared assembly it depends on
 * and its package name.
 */
using Oqtane.Models;
using Oqtane.Modules;

namespace JalneTro.Module.EventRegistration
{
    public class ModuleInfo : IModule
    {
        public ModuleDefinition ModuleDefinition => new ModuleDefinition
        {
            Name = "EventRegistration",
            Description = "A module to manage registration for events",
            Version = "1.0.17",
            ServerManagerType = "JalneTro.Module.EventRegistration.Manager.EventRegistrationManager, JalneTro.Module.EventRegistration.Server.Oqtane",
            ReleaseVersions = "1.0.0,1.0.1,1.0.2,1.0.3,1.0.4,1.0.5,1.0.6,1.0.7,1.0.8,1.0.9,1.0.10,1.0.11,1.0.12,1.0.13,1.0.14,1.0.15,1.0.16,1.0.17",
            Dependencies = "JalneTro.Module.EventRegistration.Shared.Oqtane",
            PackageName = "JalneTro.Module.EventRegistration"
        };
    }
}
