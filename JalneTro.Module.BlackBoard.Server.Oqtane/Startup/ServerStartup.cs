/*
 * Registers the server's IBlackBoardService and a transient BlackBoardContext factory when the
 * module loads; once this service is present, ClientStartup skips registering its HTTP client.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using JalneTro.Module.BlackBoard.Repository;
using JalneTro.Module.BlackBoard.Services;
using Oqtane.Infrastructure;

namespace JalneTro.Module.BlackBoard.Startup
{
    public class ServerStartup : IServerStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddTransient<IBlackBoardService, ServerBlackBoardService>();
            services.AddDbContextFactory<BlackBoardContext>(opt => { }, ServiceLifetime.Transient);
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
        }

        public void ConfigureMvc(IMvcBuilder mvcBuilder)
        {
        }
    }
}
