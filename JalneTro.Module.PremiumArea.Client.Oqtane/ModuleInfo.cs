/*
 * Describes the module to Oqtane through IModule, supplying its name, version, dependencies,
 * permission names and server-side manager type.
 */
using Oqtane.Models;
using Oqtane.Modules;

namespace JalneTro.Module.PremiumArea;

public class ModuleInfo : IModule
{
    /// <summary>
    /// Expression-bodied, so every read builds a fresh ModuleDefinition; ServerManagerType is an
    /// assembly-qualified "Type, Assembly" name, and ReleaseVersions ends with the current Version.
    /// </summary>
    public ModuleDefinition ModuleDefinition => new()
    {
        Name = "PremiumArea",
        Description =
            "This module adds a premium member system to Octane. Users receive premium status after completing a payment. Premium members get access to exclusive features and content.",
        Version = "1.0.4",
        ServerManagerType = "JalneTro.Module.PremiumArea.Manager.PremiumAreaManager, JalneTro.Module.PremiumArea.Server.Oqtane",
        ReleaseVersions = "1.0.0,1.0.1,1.0.2,1.0.3,1.0.4",
        Dependencies = "JalneTro.Module.PremiumArea.Shared.Oqtane",
        PackageName = "JalneTro.Module.PremiumArea",
        PermissionNames = "View,Edit,Browse"
    };
}
