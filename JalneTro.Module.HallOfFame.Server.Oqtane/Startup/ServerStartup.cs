/*
 * Hooks the module into Oqtane's server startup by registering the server service and a context
 * factory. Both are transient, so each resolution gets a new instance. ConfigureMvc and Configure
 * add nothing.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Infrastructure;
using JalneTro.Module.HallOfFame.Repository;
using JalneTro.Module.HallOfFame.Services;
using QuestPDF.Infrastructure;

namespace JalneTro.Module.HallOfFame.Startup
{
    public class ServerStartup : IServerStartup
    {
        public void ConfigureMvc(IMvcBuilder mvcBuilder)
        {
        }

        /// <summary>
        /// Sets the QuestPDF licence before the services are registered, so it is in place before
        /// any PDF is generated.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            // Licence for PDF Generation
            QuestPDF.Settings.License = LicenseType.Community;

            services.AddTransient<IHallOfFameService, ServerHallOfFameService>();
            // The options callback is empty; the repository relies on this factory to open one
            // context per call.
            services.AddDbContextFactory<HallOfFameContext>(opt => { }, ServiceLifetime.Transient);
            
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
        }
    }
}
