using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Services;
using JalneTro.Module.BlackBoard.Services;

namespace JalneTro.Module.BlackBoard.Startup
{
    /// <summary>
    /// Registers the client-side board service when the module loads, unless the server part
    /// already registered its own.
    /// </summary>
    public class ClientStartup : IClientStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            if (!services.Any(s => s.ServiceType == typeof(IBlackBoardService)))
            {
                services.AddScoped<IBlackBoardService, BlackBoardService>();
            }
        }
    }
}
