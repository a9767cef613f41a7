using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Services;
using JalneTro.Module.HallOfFame.Services;

namespace JalneTro.Module.HallOfFame.Startup
{
    /// <summary>
    /// Registers the client-side hall-of-fame service unless the server already registered one.
    /// </summary>
    public class ClientStartup : IClientStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            if (!services.Any(s => s.ServiceType == typeof(IHallOfFameService)))
            {
                services.AddScoped<IHallOfFameService, HallOfFameService>();
            }
        }
    }
}
