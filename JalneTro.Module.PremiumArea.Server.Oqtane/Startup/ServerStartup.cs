/*
 * Registers the module's server services and its database context factory with dependency
 * injection at startup. The MVC and pipeline hooks add nothing.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Infrastructure;
using JalneTro.Module.PremiumArea.Repository;
using JalneTro.Module.PremiumArea.Services;

namespace JalneTro.Module.PremiumArea.Startup
{
    public class ServerStartup : IServerStartup
    {
        public void ConfigureMvc(IMvcBuilder mvcBuilder)
        {
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // Transient lifetime creates a new service on each resolution, and each new service
            // reads the tenant alias in its constructor.
            services.AddTransient<IPremiumAreaService, ServerPremiumAreaService>();
            services.AddTransient<IEngineerApplicationService, ServerEngineerApplicationService>();
            services.AddTransient<IUserContactService, ServerUserContactService>();
            // PremiumAreaContext instances come from a factory registered as transient; the
            // options delegate sets no options here.
            services.AddDbContextFactory<PremiumAreaContext>(opt => { },
                ServiceLifetime.Transient);
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
        }
    }
}
