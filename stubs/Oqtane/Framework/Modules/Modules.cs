// Stand-in for Oqtane: the module contracts and the base class of every module control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Models;
using Oqtane.Shared;
using Oqtane.UI;

namespace Oqtane.Modules
{
    public interface IModule
    {
        ModuleDefinition ModuleDefinition { get; }
    }

    /// <summary>Classes marked with it are registered as transient services against their interfaces.</summary>
    public interface ITransientService
    {
    }

    public enum MessageType { Success, Info, Warning, Error }

    /// <summary>Runs a module context's migrations up to the newest or down to none.</summary>
    public abstract class MigratableModuleBase
    {
        public bool Migrate(DbContext context, Tenant tenant, MigrationType migrationType)
        {
            try
            {
                using (context)
                {
                    var migrator = context.GetService<IMigrator>();
                    migrator.Migrate(migrationType == MigrationType.Up ? null : Migration.InitialDatabase);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Migration {migrationType} of {context.GetType().Name} failed: {ex}");
                return false;
            }
        }
    }

    /// <summary>Base of every module control: page and module state, URLs, messages and logging.</summary>
    public abstract class ModuleBase : ComponentBase
    {
        [Inject] protected IJSRuntime JSRuntime { get; set; }
        [Inject] protected NavigationManager NavigationManagerBase { get; set; }
        [Inject] protected IServiceProvider ServiceProvider { get; set; }

        [CascadingParameter] protected PageState PageState { get; set; }
        [CascadingParameter] protected Module ModuleState { get; set; }
        [CascadingParameter] protected RenderModeBoundary RenderModeBoundary { get; set; }

        public virtual SecurityAccessLevel SecurityAccessLevel => SecurityAccessLevel.View;
        public virtual string Title => "";
        public virtual string Actions => "";
        public virtual string RenderMode => "Interactive";
        public virtual List<Resource> Resources => null;

        private ModuleLogger _logger;
        protected ModuleLogger logger => _logger ??= new ModuleLogger(this, ServiceProvider?.GetService<ILogManager>());

        /// <summary>The page's URL, or another site path when one is given.</summary>
        public string NavigateUrl() => NavigateUrl(PageState?.Page?.Path ?? "");

        public string NavigateUrl(string path) => "/" + (string.IsNullOrEmpty(PageState?.Alias?.Path) ? "" : PageState.Alias.Path + "/") + path;

        public string EditUrl(string action) => EditUrl(ModuleState.ModuleId, action, "");

        public string EditUrl(string action, string parameters) => EditUrl(ModuleState.ModuleId, action, parameters);

        public string EditUrl(int moduleId, string action, string parameters)
        {
            var url = NavigateUrl() + $"/*/{moduleId}/{action}";
            return string.IsNullOrEmpty(parameters) ? url : url + "?" + parameters;
        }

        public string ModulePath() => $"Modules/{GetType().Namespace}/";

        public string ImageUrl(int fileId, int width, int height) => NavigateUrl($"api/file/image/{fileId}/{width}/{height}");

        public void AddModuleMessage(string message, MessageType type) => RenderModeBoundary?.AddModuleMessage(message, type);
    }

    /// <summary>The log calls of a module control, written through the host's log.</summary>
    public class ModuleLogger
    {
        private readonly object _control;
        private readonly ILogManager _logManager;

        public ModuleLogger(object control, ILogManager logManager)
        {
            _control = control;
            _logManager = logManager;
        }

        public Task LogInformation(string message, params object[] args)
        {
            _logManager?.Log(LogLevel.Information, _control, LogFunction.Other, message, args);
            return Task.CompletedTask;
        }

        public Task LogError(Exception exception, string message, params object[] args)
        {
            _logManager?.Log(LogLevel.Error, _control, LogFunction.Other, exception, message, args);
            return Task.CompletedTask;
        }
    }
}

namespace Oqtane.Interfaces
{
    public interface IInstallable
    {
        bool Install(Tenant tenant, string version);
        bool Uninstall(Tenant tenant);
    }

    public interface IPortable
    {
        string ExportModule(Module module);
        void ImportModule(Module module, string content, string version);
    }

    public interface ISearchable
    {
        Task<List<SearchContent>> GetSearchContentsAsync(PageModule pageModule, DateTime lastIndexedOn);
    }
}
