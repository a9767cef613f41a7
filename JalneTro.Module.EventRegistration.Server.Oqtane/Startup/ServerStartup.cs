/*
 * Registers the module's server services: the event registration service as transient, and a
 * context factory for EventRegistrationContext that the repositories use to create a context per
 * call. Configure and ConfigureMvc add nothing.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using JalneTro.Module.EventRegistration.Repository;
using JalneTro.Module.EventRegistration.Services;
using Oqtane.Infrastructure;

namespace JalneTro.Module.EventRegistration.Startup
{
    public class ServerStartup : IServerStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<IEventRegistrationService, ServerEventRegistrationService>();
            // The options callback sets nothing here, and the factory itself is registered with a
            // transient lifetime.
            services.AddDbContextFactory<EventRegistrationContext>(opt => {
        

            }, ServiceLifetime.Transient);
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
        }

        public void ConfigureMvc(IMvcBuilder mvcBuilder)
        {
        }
    }
}
