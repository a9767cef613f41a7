using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using JalneTro.Module.AdminModules.Manager;
using JalneTro.Module.AdminModules.Repository;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Infrastructure;
using Oqtane.Modules.Controls;
using Oqtane.Repository;
using Xunit;

namespace JalneTro.Tests
{
    /// <summary>The host's part that the modules rest on: install at start, the module policies, the file download, the screens.</summary>
    public class HostTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _host;

        public HostTests(HostFixture host)
        {
            _host = host;
        }

        private int Count(string sql) => _host.WithScope(provider =>
        {
            using var db = provider.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
            var connection = db.Database.GetDbConnection();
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
                Assert.Equal(1, Count($"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = '{table}'"));
            }
            var moduleId = _host.ModuleId("AdminMassMailing");
            _host.WithScope(provider =>
            {
                var manager = ActivatorUtilities.CreateInstance<AdminModulesManager>(provider);
                Assert.True(manager.Install(provider.GetRequiredService<ITenantManager>().GetTenant(), "1.0.8"));
                provider.GetRequiredService<IAdminModulesRepository>().AddAdminModules(new JalneTro.Module.AdminModules.Models.AdminModules { ModuleId = moduleId, Name = "Welcome", Content = "Hello" });
                return 0;
            });
            Assert.Equal(1, Count($"SELECT COUNT(*) FROM JalneTroAdminModules WHERE Name = 'Welcome' AND ModuleId = {moduleId}"));
        }

        [Fact]
        public void UninstallEntry_RunsEveryMigrationDown_ForAnAdministrator()
        {
            var url = $"api/host/uninstall?moduleid={_host.ModuleId("PremiumArea")}";
            Assert.Equal(HttpStatusCode.Forbidden, _host.Client("member").PostAsync(url, null).Result.StatusCode);
            Assert.Equal("true", _host.Client("admin").PostAsync(url, null).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM sqlite_master WHERE name IN ('JalneTroPremiumArea', 'JalneTroEngineerApplications', 'JalneTroUserPremium', 'JalneTroPremiumEvents')"));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM __EFMigrationsHistory WHERE MigrationId LIKE 'JalneTro.Module.PremiumArea.%'"));
            // Installed again, as the next start would, for the other tests of this host.
            _host.WithScope(provider =>
            {
                var definition = ModuleLoader.ModuleDefinitions().First(d => d.Name == "PremiumArea");
                return ((Oqtane.Interfaces.IInstallable)ModuleLoader.CreateManager(provider, definition)).Install(provider.GetRequiredService<ITenantManager>().GetTenant(), definition.Version);
            });
        }

        [Fact]
        public void Policies_CheckTheModuleNamedByAuthModuleId()
        {
            var moduleId = _host.ModuleId("EventRegistration");
            var member = _host.Client("member");
            Assert.Equal(HttpStatusCode.OK, member.GetAsync($"api/EventRegistration?moduleid={moduleId}&authmoduleid={moduleId}").Result.StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, member.GetAsync($"api/EventRegistration?moduleid={moduleId}&authmoduleid=999").Result.StatusCode);
            // The policy passed for the module in authmoduleid, but the action's IsAuthorizedEntityId compares it with moduleid.
            var other = _host.ModuleId("HallOfFame");
            Assert.Equal(HttpStatusCode.Forbidden, member.GetAsync($"api/EventRegistration?moduleid={moduleId}&authmoduleid={other}").Result.StatusCode);
            var post = new StringContent("{}", System.Text.Encoding.UTF8, "application/json");
            Assert.Equal(HttpStatusCode.Forbidden, member.PostAsync($"api/EventRegistration?authmoduleid={moduleId}", post).Result.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Client().PostAsync($"api/EventRegistration?authmoduleid={moduleId}", post).Result.StatusCode);
        }

        [Fact]
        public void FileDownload_NeedsViewOnTheFolder_AndAttachNamesTheFile()
        {
            var fileId = _host.WithScope(provider =>
            {
                var folder = provider.GetRequiredService<IFolderRepository>().GetFolder(1, FileManager.UploadFolder);
                var files = provider.GetRequiredService<IFileRepository>();
                var file = files.AddFile(new Oqtane.Models.File { FolderId = folder.FolderId, Name = "note.txt", Extension = "txt", Size = 5 });
                Directory.CreateDirectory(Path.GetDirectoryName(files.GetFilePath(file)));
                File.WriteAllText(files.GetFilePath(file), "hello");
                return file.FileId;
            });
            Assert.Equal(HttpStatusCode.Forbidden, _host.Client().GetAsync($"api/file/download/{fileId}").Result.StatusCode);
            var member = _host.Client("member");
            Assert.Equal("hello", member.GetStringAsync($"api/file/download/{fileId}").Result);
            var attached = member.GetAsync($"api/file/download/{fileId}/attach").Result;
            Assert.Equal("note.txt", attached.Content.Headers.ContentDisposition.FileName);
            Assert.Equal(HttpStatusCode.NotFound, member.GetAsync("api/file/download/9999").Result.StatusCode);
        }

        [Fact]
        public void Screens_HonourTheControlsAccessLevel()
        {
            var moduleId = _host.ModuleId("EventRegistration");
            Assert.Contains("Add Event", _host.Client("admin").GetStringAsync("eventregistration").Result);
            var member = _host.Client("member");
            Assert.DoesNotContain("Add Event", member.GetStringAsync("eventregistration").Result);
            Assert.Contains("not authorized", member.GetStringAsync($"eventregistration/*/{moduleId}/Add").Result);
            Assert.Contains("not authorized", member.GetStringAsync($"eventregistration/*/{moduleId}/Settings").Result);
        }
    }
}
