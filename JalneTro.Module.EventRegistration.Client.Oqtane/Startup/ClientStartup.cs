/*
 * Registers the event-registration client service with dependency injection as scoped, once per
 * container.
 */
using System.Linq;
using Oqtane.Services;
using Oqtane.Shared;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Modules;
using JalneTro.Module.EventRegistration.Services;

namespace JalneTro.Module.EventRegistration.Startup
{
    public class ClientStartup : IClientStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // Skips registration when the interface is already present, keeping any existing
            // mapping instead of adding a duplicate.
            if (!services.Any(s => s.ServiceType == typeof(IEventRegistrationService)))
            {
                services.AddScoped<IEventRegistrationService, EventRegistrationService>();
            }
        }
    }
}
