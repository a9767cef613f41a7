/*
 * Describes the BlackBoard module to Oqtane through IModule, naming its server manager type and
 * the shared package it depends on.
 */
using Oqtane.Modules;
using Oqtane.Models;

namespace JalneTro.Module.BlackBoard
{
    public class ModuleInfo : IModule
    {
        /// <summary>
        /// Expression-bodied, so each read builds a new ModuleDefinition instance.
        /// </summary>
        public ModuleDefinition ModuleDefinition => new ModuleDefinition
        {
            Name = "BlackBoard",
            Description = "Kommunikationsplatform",
            Version = "1.0.0",
            ServerManagerType = "JalneTro.Module.BlackBoard.Manager.BlackBoardManager, JalneTro.Module.BlackBoard.Server.Oqtane",
            ReleaseVersions = "1.0.0",
            Dependencies = "JalneTro.Module.BlackBoard.Shared.Oqtane",
            PackageName = "JalneTro.Module.BlackBoard"
        };
    }
}
