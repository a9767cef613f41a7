/*
 * Registers the client-side services for this module and related ones in dependency injection.
 * Each registration is made only if nothing is yet registered for that interface, so a
 * registration added earlier stays in place and is never duplicated.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Services;
using JalneTro.Module.AdminModules.Services;
using Interfaces;
using JalneTro.Module.AdminModules.Client.Components;
using JalneTro.Module.ReportSystem.Services;
using JalneTro.Module.AdminSettings.Services;

namespace JalneTro.Module.AdminModules.Startup
{
    public class ClientStartup : IClientStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            if (!services.Any(s => s.ServiceType == typeof(IAdminModulesService)))
            {
                services.AddScoped<IAdminModulesService, AdminModulesService>();
            }

            if (!services.Any(s => s.ServiceType == typeof(IReportingHandler)))
            {
                // ReportSystemReportingService is registered here and again for
                // IReportSystemReportingService as a separate scoped entry. Each interface
                // therefore gets its own instance within a scope.
                services.AddScoped<IReportingHandler, ReportSystemReportingService>();
            }

            if (!services.Any(s => s.ServiceType == typeof(IReportSystemReportingService)))
            {
                services.AddScoped<IReportSystemReportingService, ReportSystemReportingService>();
            }

            if (!services.Any(s => s.ServiceType == typeof(IReportUI)))
            {
                // ReportComponent is registered as a scoped service behind IReportUI.
                services.AddScoped<IReportUI, ReportComponent>();
            }

            // Register AdminSettings services so that IAdminSettingsService is resolvable in the client
            if (!services.Any(s => s.ServiceType == typeof(IAdminSettingsService)))
            {
                services.AddScoped<IAdminSettingsService, AdminSettingsService>();
            }
        }
    }
}
