/*
 * Checks module setup against the shared host. The module tables must exist after start, the admin
 * modules manager must install again and its repository must write, and the uninstall endpoint
 * must drop the PremiumArea tables and migration history for an admin only. Count runs raw SQL on
 * the context's SQLite connection and returns one integer.
 */
using System.Linq;
using System.Net;
using JalneTro.Module.AdminModules.Manager;
using JalneTro.Module.AdminModules.Repository;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Infrastructure;
using Xunit;

namespace JalneTro.Tests
{
    /// <summary>The modules' install at start and uninstall through the host.</summary>
    public class HostTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _host;

        public HostTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row. SQLite gives COUNT as a long,
        /// so it is converted to int.
        /// </summary>
        private int Count(string sql) => _host.WithScope(provider =>
        {
            using var db = provider.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
            var connection = db.Database.GetDbConnection();
            // Raw commands need an open connection; it is opened by hand because the context has
            // not opened it.
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return System.Convert.ToInt32(command.ExecuteScalar());
        });

        [Fact]
        public void InstallAtStart_CreatesTheModuleTables_AndTheModuleTableTakesARow()
        {
            foreach (var table in new[] { "JalneTroAdminModules", "JalneTroReportings", "JalneTroEvent", "JalneTroEventResponse", "JalneTroHallOfFame", "JalneTroHallOfFameReport", "JalneTroBlackBoard", "JalneTroPremiumArea", "JalneTroEngineerApplications", "JalneTroUserPremium", "JalneTroPremiumEvents" })
            {
                // sqlite_master lists schema objects; each table name must match exactly one row.
                Assert.Equal(1, Count($"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = '{table}'"));
            }
            var moduleId = _host.ModuleId("AdminMassMailing");
            _host.WithScope(provider =>
            {
                var manager = ActivatorUtilities.CreateInstance<AdminModulesManager>(provider);
                // Install runs again on a database the start already installed, and must still
                // return true.
                Assert.True(manager.Install(provider.GetRequiredService<ITenantManager>().GetTenant(), "1.0.8"));
                provider.GetRequiredService<IAdminModulesRepository>().AddAdminModules(new JalneTro.Module.AdminModules.Models.AdminModules { ModuleId = moduleId, Name = "Welcome", Content = "Hello" });
                return 0;
            });
            // The row written through the repository is found by raw SQL with its name and module
            // id.
            Assert.Equal(1, Count($"SELECT COUNT(*) FROM JalneTroAdminModules WHERE Name = 'Welcome' AND ModuleId = {moduleId}"));
        }

        [Fact]
        public void UninstallEntry_RunsEveryMigrationDown_ForAnAdministrator()
        {
            var url = $"api/host/uninstall?moduleid={_host.ModuleId("PremiumArea")}";
            // A member is refused with 403 before anything is removed.
            Assert.Equal(HttpStatusCode.Forbidden, _host.Client("member").PostAsync(url, null).Result.StatusCode);
            // The admin's reply body is the literal text true.
            Assert.Equal("true", _host.Client("admin").PostAsync(url, null).Result.Content.ReadAsStringAsync().Result);
            // Counts by name over all schema objects, so neither the tables nor anything else with
            // those names may remain.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM sqlite_master WHERE name IN ('JalneTroPremiumArea', 'JalneTroEngineerApplications', 'JalneTroUserPremium', 'JalneTroPremiumEvents')"));
            // The history rows of migrations in the module's namespace are gone, so the next
            // install runs them all again.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM __EFMigrationsHistory WHERE MigrationId LIKE 'JalneTro.Module.PremiumArea.%'"));
            // Installed again, as the next start would, for the other tests of this host.
            _host.WithScope(provider =>
            {
                // The module is reinstalled with its definition's version so other tests on this
                // host still find its tables.
                var definition = ModuleLoader.ModuleDefinitions().First(d => d.Name == "PremiumArea");
                return ((Oqtane.Interfaces.IInstallable)ModuleLoader.CreateManager(provider, definition)).Install(provider.GetRequiredService<ITenantManager>().GetTenant(), definition.Version);
            });
        }
    }
}
