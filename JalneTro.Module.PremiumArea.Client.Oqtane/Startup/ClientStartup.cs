/*
 * Registers the module's three client services as scoped. Each one is added only if no
 * registration for its interface already exists. Running this more than once, or after another
 * registration, therefore leaves a single entry per interface.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components;
using System.Reflection;
using System.Linq;
using Oqtane.Services;
using Oqtane.Models;
using Oqtane.Shared;
using JalneTro.Module.PremiumArea.Services;
namespace JalneTro.Module.PremiumArea.Startup
{
    public class ClientStartup : IClientStartup
    {
        public void ConfigureServices(IServiceCollection services) {
            // register PremiumAreaService
            if (!services.Any(s => s.ServiceType == typeof(IPremiumAreaService))) {
                services.AddScoped<IPremiumAreaService, PremiumAreaService>();
            }
            // The same guard is applied to the engineer-application and user-contact services.
            if (!services.Any(s => s.ServiceType == typeof(IEngineerApplicationService))) {
                services.AddScoped<IEngineerApplicationService, EngineerApplicationService>();
            }
            if (!services.Any(s => s.ServiceType == typeof(IUserContactService))) {
                services.AddScoped<IUserContactService, UserContactService>();
            }
        }
    }
}
