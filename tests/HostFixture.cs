using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Infrastructure;
using Oqtane.Shared;

namespace JalneTro.Tests
{
    /// <summary>
    /// The host program as its start command runs it, on a fresh data folder: seeded site, users and
    /// pages, every module installed.
    /// </summary>
    public class HostFixture : WebApplicationFactory<Program>
    {
        private static readonly object Gate = new object();
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "oqtane-tests-" + Guid.NewGuid().ToString("N"));

        public HostFixture()
        {
            // The host reads its data folder from the environment when it starts, so starts run one at a time.
            lock (Gate)
            {
                Environment.SetEnvironmentVariable("DataFolder", DataFolder);
                _ = Server;
                Environment.SetEnvironmentVariable("DataFolder", null);
            }
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseContentRoot(DataFolder);
        }

        /// <summary>A client signed in as one of the seeded users, or a visitor's.</summary>
        public HttpClient Client(string user = null)
        {
            var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });
            if (user != null)
            {
                var password = ModuleLoader.Users.First(u => u.Name == user).Password;
                var response = client.PostAsync("/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = user, ["password"] = password })).Result;
                if ((int)response.StatusCode != 302) throw new InvalidOperationException("Login failed for " + user);
            }
            return client;
        }

        public int ModuleId(string moduleDefinitionName) => WithScope(provider =>
        {
            using var db = provider.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
            var definition = db.ModuleDefinition.First(d => d.Name == moduleDefinitionName);
            return db.Module.First(m => m.ModuleDefinitionName == definition.ModuleDefinitionName).ModuleId;
        });

        public SiteState SiteState => new SiteState { Alias = new Oqtane.Models.Alias { Name = "localhost", SiteId = 1, TenantId = 1 } };

        public T WithScope<T>(Func<IServiceProvider, T> action)
        {
            using var scope = Services.CreateScope();
            return action(scope.ServiceProvider);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
