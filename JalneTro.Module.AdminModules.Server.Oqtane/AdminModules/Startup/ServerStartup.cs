/*
 * Registers the admin and report modules' server services, a repository and two EF Core context
 * factories, and sets how long Identity data-protection tokens stay valid. The token lifespan is
 * configured twice: first with a two-day default, then with the day count from the loaded admin
 * settings. Because the options delegates run in registration order, the later value wins whenever
 * settings load. If loading throws, the exception is written to the console and the two-day
 * default stays in effect.
 */
using Microsoft.AspNetCore.Builder; 
using Microsoft.AspNetCore.Hosting; 
using Microsoft.Extensions.Configuration; 
using Microsoft.Extensions.DependencyInjection; 
using Oqtane.Infrastructure; 
using JalneTro.Module.ReportSystem.Services;
using JalneTro.Module.ReportSystem.Repository;
using Interfaces;
using System;
using JalneTro.Module.ReportSystem.Models;
using JalneTro.Module.AdminModules.Models;
using JalneTro.Module.AdminModules.Repository;
using JalneTro.Module.AdminModules.Services;
using JalneTro.Module.AdminSettings.Services;
using Microsoft.AspNetCore.Identity;

namespace JalneTro.Module.AdminModules.Startup
{
    public class ServerStartup : IServerStartup
    {
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
        }

        public void ConfigureMvc(IMvcBuilder mvcBuilder)
        {
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<IAdminModulesService, ServerAdminModulesService>();
            services.AddTransient<IReportSystemReportingService, ServerReportSystemReportingService>();
            // The same concrete service is registered under two interfaces; as a transient, each
            // resolution creates a separate instance.
            services.AddTransient<IReportingHandler, ServerReportSystemReportingService>();
            services.AddTransient<IAdminSettingsService, ServerAdminSettingsService>();
            services.AddTransient<IAdminSettingsRepository, AdminSettingsRepository>();
            // Both context factories are transient, so a new factory, and the contexts it creates,
            // comes with each resolution.
            services.AddDbContextFactory<AdminModulesContext>(opt => {}, ServiceLifetime.Transient);
            services.AddDbContextFactory<ReportingContext>(opt => {}, ServiceLifetime.Transient);
            services.Configure<DataProtectionTokenProviderOptions>(options => options.TokenLifespan = TimeSpan.FromDays(2));

            try
            {
                // Settings are read once, here, while services are being configured; the delegate
                // below captures this object, so it uses the value read at this point.
                AdminSetting settings = AdminSettingsExtensions.LoadSettings();
                services.Configure<DataProtectionTokenProviderOptions>(options => options.TokenLifespan = TimeSpan.FromDays(settings.TokenLifetime));
                Console.WriteLine("Saving token lifetime: " + settings.TokenLifetime.ToString() + " days");
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
            }

        }
    }
}
