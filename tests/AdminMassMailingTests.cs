/*
 * Exercises the AdminMassMailing templates, the admin settings and the ReportSystem reports end to
 * end: each test builds a client service on an HTTP client signed in as "admin", "member" or no
 * one, calls it, and checks the reply, the rendered pages or rows read straight from the database.
 * All tests in the class share one HostFixture and its data, so most add items under their own
 * names and assert with Contains. Some go past HTTP: they render a component with HtmlRenderer,
 * call server services under a hand-built HttpContext, start a second host, or run the module
 * managers' uninstall and install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using JalneTro.Module.AdminModules.Models;
using JalneTro.Module.AdminModules.Services;
using JalneTro.Module.AdminSettings.Services;
using JalneTro.Module.ReportSystem.Models;
using JalneTro.Module.ReportSystem.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Oqtane.Infrastructure;
using Oqtane.Interfaces;
using Xunit;
using Template = JalneTro.Module.AdminModules.Models.AdminModules;

namespace JalneTro.Tests
{
    /// <summary>
    /// AdminMassMailing's and the ReportSystem's jobs through their client services against the host:
    /// controller, server service, repository and SQLite in one path.
    /// </summary>
    public class AdminMassMailingTests : IClassFixture<HostFixture>
    {
        /// <summary>
        /// The host is shared by every test in this class, so rows added by one test stay visible
        /// to the others.
        /// </summary>
        private readonly HostFixture _host;
        private readonly int _moduleId;

        public AdminMassMailingTests(HostFixture host)
        {
            _host = host;
            // Module ids are looked up by module name on the host, so every call below is
            // authorised against the AdminMassMailing instance.
            _moduleId = host.ModuleId("AdminMassMailing");
        }

        /// <summary>
        /// Defaults to "admin", who may edit; tests pass "member" to check what a user without edit
        /// rights can do.
        /// </summary>
        private AdminModulesService Service(string user = "admin") => new AdminModulesService(_host.Client(user), _host.SiteState);

        /// <summary>
        /// Reports(null) is used to send a request with no signed-in user.
        /// </summary>
        private ReportSystemReportingService Reports(string user) => new ReportSystemReportingService(_host.Client(user), _host.SiteState);

        /// <summary>
        /// The content holds [UserDisplayName] and [URL], which the send test expects to be
        /// replaced by each recipient's display name and a password reset link.
        /// </summary>
        private Task<Template> Add(string name) =>
            Service().AddAdminModulesAsync(new Template { ModuleId = _moduleId, Name = name, Content = "Hello [UserDisplayName]: [URL]" });

        /// <summary>
        /// Reads notifications from the database rather than an API; the send test finds its
        /// notifications by a subject equal to the template's name.
        /// </summary>
        private List<Oqtane.Models.Notification> Notifications(string subject) => _host.WithScope(sp =>
        {
            using var db = sp.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
            return db.Notification.Where(n => n.Subject == subject).ToList();
        });

        /// <summary>
        /// Runs raw scalar SQL on the context's own connection, which GetDbConnection hands back
        /// unopened, hence the explicit Open; Convert.ToInt32 accepts whichever numeric type the
        /// provider returns for COUNT.
        /// </summary>
        private int Count(string sql) => _host.WithScope(sp =>
        {
            using var db = sp.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
            var connection = db.Database.GetDbConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return Convert.ToInt32(command.ExecuteScalar());
        });

        [Fact]
        public async Task TemplatesAddEditListDelete()
        {
            var added = await Add("Crud");
            added.Content = "Changed [URL]";
            await Service().UpdateAdminModulesAsync(added);
            Assert.Equal("Changed [URL]", (await Service().GetAdminModulesAsync(added.AdminModulesId, _moduleId)).Content);
            // Listing needs no edit rights, so a member sees the template too.
            Assert.Contains(await Service("member").GetAdminModulessAsync(_moduleId), t => t.Name == "Crud");
            await Service().DeleteAdminModulesAsync(added.AdminModulesId, _moduleId);
            Assert.DoesNotContain(await Service().GetAdminModulessAsync(_moduleId), t => t.AdminModulesId == added.AdminModulesId);
        }

        [Fact]
        public async Task TemplateChangesAreRefusedOnIdMismatchOrWithoutEdit()
        {
            var added = await Add("Kept");
            // The id in the route is 1000 above the body's id; the server refuses the mismatch
            // with 403 rather than updating either row.
            var reply = await _host.Client("admin").PutAsJsonAsync($"api/AdminModules/{added.AdminModulesId + 1000}?authmoduleid={_moduleId}", added);
            Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
            // A refused add comes back from the client service as null, not as an exception.
            Assert.Null(await Service("member").AddAdminModulesAsync(new Template { ModuleId = _moduleId, Name = "Member", Content = "x" }));
            // A member's delete is ignored without error; the name list below shows "Kept" is
            // still there.
            await Service("member").DeleteAdminModulesAsync(added.AdminModulesId, _moduleId);
            var names = (await Service().GetAdminModulessAsync(_moduleId)).Select(t => t.Name).ToList();
            Assert.Contains("Kept", names);
            Assert.DoesNotContain("Member", names);
        }

        [Fact]
        public async Task ScreensListTemplatesWithActionsForAdminsOnly()
        {
            var added = await Add("Screen");
            var admin = _host.Client("admin");
            var index = await admin.GetStringAsync("adminmassmailing");
            Assert.Contains("Add Template", index);
            Assert.Contains($"/adminmassmailing/*/{_moduleId}/Send?id={added.AdminModulesId}", index);
            Assert.Contains("Hello [UserDisplayName]: [URL]", await admin.GetStringAsync($"adminmassmailing/*/{_moduleId}/Edit?id={added.AdminModulesId}"));
            var member = _host.Client("member");
            Assert.DoesNotContain("Add Template", await member.GetStringAsync("adminmassmailing"));
            // A member opening the Send screen directly gets a "not authorized" page instead of
            // the form.
            Assert.Contains("not authorized", await member.GetStringAsync($"adminmassmailing/*/{_moduleId}/Send?id={added.AdminModulesId}"));
        }

        [Fact]
        public async Task RolesAndTheirUserCount()
        {
            var roles = await Service().GetRoles(_moduleId);
            var count = await Service().PostUsercountInRole(new EmailFields { ModuleId = _moduleId, Role = roles.First(r => r.Name == "Registered Users") });
            // Registered Users holds the fixture's three users; the send test below sends to these
            // same three.
            Assert.Equal(3, count.UserCount);
            count = await Service().PostUsercountInRole(new EmailFields { ModuleId = _moduleId, Role = roles.First(r => r.Name == "Premium Member") });
            // Only one of the three is also in Premium Member.
            Assert.Equal(1, count.UserCount);
        }

        [Fact]
        public async Task SendCreatesOneNotificationPerUserWithAWorkingResetLink()
        {
            var template = await Add("Send");
            var role = (await Service().GetRoles(_moduleId)).First(r => r.Name == "Registered Users");
            var fields = new EmailFields { ModuleId = _moduleId, AdminModulesId = template.AdminModulesId, Role = role };
            // Sending as a member returns null and sends nothing, so the admin send below is the
            // only one counted for this subject.
            Assert.Null(await Service("member").SendMassNotification(fields));
            Assert.Equal(3, (await Service().SendMassNotification(fields)).UserCount);
            var sent = Notifications("Send");
            // One notification per user in the role, addressed by display name; sorting makes the
            // check independent of send order.
            Assert.Equal(new[] { "Administrator", "Mia Member", "Paul Premium" }, sent.Select(n => n.ToDisplayName).OrderBy(n => n));
            foreach (var notification in sent)
            {
                // Both placeholders are replaced: the display name, then a reset URL that starts
                // with the user name.
                Assert.StartsWith($"Hello {notification.ToDisplayName}: http://localhost/reset?name=", notification.Body);
                // Splits the query after '?' into name and value pairs and URL-decodes each value;
                // for example "name=admin&token=a%2Bb" gives name "admin" and token "a+b".
                var query = notification.Body.Substring(notification.Body.IndexOf('?') + 1).Split('&').ToDictionary(p => p.Split('=')[0], p => WebUtility.UrlDecode(p.Split('=')[1]));
                // Checks each link's token with Identity's own password reset provider and
                // purpose, so a token made for another user or purpose fails.
                Assert.True(await _host.WithScope(sp =>
                {
                    var identity = sp.GetRequiredService<UserManager<IdentityUser>>();
                    var user = identity.FindByNameAsync(query["name"]).Result;
                    return identity.VerifyUserTokenAsync(user, identity.Options.Tokens.PasswordResetTokenProvider, UserManager<IdentityUser>.ResetPasswordTokenPurpose, query["token"]);
                }));
            }
        }

        [Fact]
        public async Task AdminSettingsSaveReadBackAndSetTheTokenLifespanAtNextStart()
        {
            // AdminSettings.json lives in the working directory; it is put back as it was.
            var before = File.Exists("AdminSettings.json") ? File.ReadAllText("AdminSettings.json") : null;
            try
            {
                var service = new AdminSettingsService(_host.Client("admin"), _host.SiteState);
                // A member's save is refused and comes back as null; the admin's value 7 is then
                // the one read back.
                Assert.Null(await new AdminSettingsService(_host.Client("member"), _host.SiteState).SetAdminSettingsAsync(new AdminSetting { ModuleId = _moduleId, TokenLifetime = 9 }));
                await service.SetAdminSettingsAsync(new AdminSetting { ModuleId = _moduleId, TokenLifetime = 7 });
                Assert.Equal(7, (await service.GetAdminSettingsAsync(_moduleId)).TokenLifetime);
                // A second host reads AdminSettings.json at start-up, so the saved lifetime of 7
                // days must show up as the reset token lifespan there; using disposes that host at
                // the end of the try.
                using var next = new HostFixture();
                Assert.Equal(TimeSpan.FromDays(7), next.WithScope(sp => sp.GetRequiredService<IOptions<DataProtectionTokenProviderOptions>>().Value.TokenLifespan));
            }
            finally
            {
                // Deletes the file if the test created it, else writes the earlier contents back,
                // so later runs and other tests see the same settings.
                if (before == null) File.Delete("AdminSettings.json");
                else File.WriteAllText("AdminSettings.json", before);
            }
        }

        [Fact]
        public async Task SettingsScreenSavesAndReloadsSettingName()
        {
            // Saves as the host's settings frame does: the field's value, then UpdateSettings().
            await _host.WithScope(async sp =>
            {
                // HtmlRenderer renders components outside a browser, taking their services from
                // this scope.
                await using var renderer = new HtmlRenderer(sp, sp.GetRequiredService<ILoggerFactory>());
                // Component calls must run on the renderer's dispatcher, so the render, the field
                // change and the save all happen inside it.
                await renderer.Dispatcher.InvokeAsync(async () =>
                {
                    JalneTro.Module.AdminMassMailing.Settings screen = null;
                    RenderFragment content = b =>
                    {
                        b.OpenComponent<JalneTro.Module.AdminMassMailing.Settings>(0);
                        // Captures the rendered Settings instance so its private field can be set
                        // and its save method called below.
                        b.AddComponentReferenceCapture(1, c => screen = (JalneTro.Module.AdminMassMailing.Settings)c);
                        b.CloseComponent();
                    };
                    // Settings gets its module from a cascading value, so the root component is a
                    // CascadingValue<Module> carrying this module's id, with the Settings screen
                    // as its child.
                    await renderer.RenderComponentAsync<CascadingValue<Oqtane.Models.Module>>(ParameterView.FromDictionary(new Dictionary<string, object>
                    {
                        ["Value"] = new Oqtane.Models.Module { ModuleId = _moduleId },
                        ["ChildContent"] = content
                    }));
                    // Sets the private field that backs the input, as typing into it would.
                    typeof(JalneTro.Module.AdminMassMailing.Settings).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, "Newsletter");
                    await screen.UpdateSettings();
                });
                // WithScope needs a result, so the lambda returns a dummy 0.
                return 0;
            });
            // Another request renders the Settings screen afresh; the saved name in the input's
            // value shows the save reached storage.
            Assert.Contains("value=\"Newsletter\"", await _host.Client("admin").GetStringAsync($"adminmassmailing/*/{_moduleId}/Settings"));
        }

        [Fact]
        public async Task ReportButtonHandlerStoresAReportOnlyWithUtilize()
        {
            var template = await Add("Reported");
            // A request with no signed-in user is refused: the create returns null and the later
            // check finds no "anonymous" report.
            Assert.Null(await Reports(null).CreateReportAsync(new Reporting { ModuleId = _moduleId, EntityId = template.AdminModulesId, Note = "anonymous", Reason = "r", UserName = "admin" }));
            // The handler is used through the interface the modules' report buttons call.
            Interfaces.IReportingHandler handler = Reports("member");
            handler.Report(template, "member note");
            // Report does not wait for its request, so the row is looked for a few times.
            Reporting row = null;
            // Polls up to 50 times with 100 ms pauses, about five seconds, before the assertion
            // below fails on a null row.
            for (int i = 0; i < 50 && row == null; i++)
            {
                row = (await Reports("admin").GetReportsAsync(_moduleId)).FirstOrDefault(r => r.Note == "member note");
                if (row == null) await Task.Delay(100);
            }
            // UserName comes out as "admin", who added the template, while CreatedBy records the
            // member who reported it.
            Assert.Equal((_moduleId, template.AdminModulesId, "admin", "member"), (row.ModuleId, row.EntityId, row.UserName, row.CreatedBy));
            Assert.DoesNotContain(await Reports("admin").GetReportsAsync(_moduleId), r => r.Note == "anonymous");
        }

        [Fact]
        public async Task ReportsApiListsGetsUpdatesAndDeletes()
        {
            var report = await Reports("admin").CreateReportAsync(new Reporting { ModuleId = _moduleId, EntityId = 1, Note = "api", Reason = "r", UserName = "admin" });
            // Reading reports needs no edit rights, so a member finds the admin's report.
            Assert.Contains(await Reports("member").GetReportsAsync(_moduleId), r => r.ReportingID == report.ReportingID);
            report.Reason = "checked";
            await Reports("admin").UpdateReport(report);
            Assert.Equal("checked", (await Reports("member").GetReportAsync(report.ReportingID, _moduleId)).Reason);
            // A PUT whose route id differs from the body's id is refused with 403, as for
            // templates.
            var reply = await _host.Client("admin").PutAsJsonAsync($"api/ReportSystem/{report.ReportingID + 1000}?authmoduleid={_moduleId}", report);
            Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
            await Reports("member").DeleteReportingAsync(report.ReportingID, _moduleId);
            // The member's delete above was ignored, so the report is still there.
            Assert.NotNull(await Reports("admin").GetReportAsync(report.ReportingID, _moduleId));
            await Reports("admin").DeleteReportingAsync(report.ReportingID, _moduleId);
            Assert.Null(await Reports("admin").GetReportAsync(report.ReportingID, _moduleId));
        }

        [Fact]
        public async Task ItemsOfAnotherModuleAreNotReadOrChangedUnderThisModule()
        {
            // The BlackBoard module's id serves as a module this test's items do not belong to.
            int other = _host.ModuleId("BlackBoard");
            var template = await Service().AddAdminModulesAsync(new Template { ModuleId = other, Name = "Other", Content = "Text of the other module" });
            var report = await Reports("admin").CreateReportAsync(new Reporting { ModuleId = other, EntityId = 1, Note = "other", Reason = "r", UserName = "admin" });
            // The Edit screen under this module must not show a template stored under the other
            // module, even with its id in the query.
            Assert.DoesNotContain("Text of the other module", await _host.Client("admin").GetStringAsync($"adminmassmailing/*/{_moduleId}/Edit?id={template.AdminModulesId}"));
            Assert.DoesNotContain(await Reports("member").GetReportsAsync(_moduleId), r => r.ReportingID == report.ReportingID);
            // Reading by id with the wrong module id gives null, not the other module's report.
            Assert.Null(await Reports("member").GetReportAsync(report.ReportingID, _moduleId));
            // Rewrites both items to claim this module; the updates below are sent under this
            // module and the last two checks show nothing changed.
            template.ModuleId = report.ModuleId = _moduleId;
            template.Content = report.Note = "moved";
            await Service().UpdateAdminModulesAsync(template);
            await Reports("admin").UpdateReport(report);
            // The screens call the server services directly, under the circuit's user.
            _host.WithScope(sp =>
            {
                var accessor = sp.GetRequiredService<IHttpContextAccessor>();
                // A signed-in administrator built from claims, so the server services see an admin
                // without any HTTP request.
                accessor.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "1"), new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.Role, "Administrators") }, "test")) };
                // Deletes under this module's id; the items belong to the other module, so both
                // must survive, as the checks after the scope show.
                sp.GetRequiredService<IAdminModulesService>().DeleteAdminModulesAsync(template.AdminModulesId, _moduleId);
                sp.GetRequiredService<IReportSystemReportingService>().DeleteReportingAsync(report.ReportingID, _moduleId);
                // An empty HttpContext has no signed-in user, so setting and reading admin
                // settings must both give null.
                accessor.HttpContext = new DefaultHttpContext();
                var settings = sp.GetRequiredService<IAdminSettingsService>();
                Assert.Null(settings.SetAdminSettingsAsync(new AdminSetting { ModuleId = _moduleId, TokenLifetime = 9 }).Result);
                Assert.Null(settings.GetAdminSettingsAsync(0).Result);
                // Clears the context again so the hand-built users do not reach later calls.
                accessor.HttpContext = null;
                return 0;
            });
            Assert.Equal("Text of the other module", (await Service().GetAdminModulesAsync(template.AdminModulesId, other)).Content);
            Assert.Equal("other", (await Reports("admin").GetReportAsync(report.ReportingID, other)).Note);
        }

        [Fact]
        public async Task ManagersExportImportAndSearchThroughTheHost()
        {
            var template = await Add("Exported");
            await Reports("admin").CreateReportAsync(new Reporting { ModuleId = _moduleId, EntityId = template.AdminModulesId, Note = "exported", Reason = "r", UserName = "admin" });
            var admin = _host.Client("admin");
            // Exports each of the two modules through the host API and imports the result back
            // into the same module, which adds a copy of every item.
            foreach (var moduleId in new[] { _moduleId, _host.ModuleId("ReportSystem") })
            {
                var content = await admin.GetStringAsync($"api/host/export?moduleid={moduleId}");
                (await admin.PostAsync($"api/host/import?moduleid={moduleId}", new StringContent(content))).EnsureSuccessStatusCode();
            }
            var copies = (await Service().GetAdminModulessAsync(_moduleId)).Where(t => t.Name == "Exported").ToList();
            // The original plus the imported copy, both with the same content.
            Assert.Equal(2, copies.Count);
            Assert.All(copies, c => Assert.Equal("Hello [UserDisplayName]: [URL]", c.Content));
            // The report of this module comes back twice after the ReportSystem round trip.
            Assert.Equal(2, (await Reports("admin").GetReportsAsync(_moduleId)).Count(r => r.Note == "exported"));
            // The host's search output for this module lists the template by its name as title.
            Assert.Contains("\"title\":\"Exported\"", await admin.GetStringAsync($"api/host/search?moduleid={_moduleId}"));
            // Exporting needs admin rights; a member gets 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await _host.Client("member").GetAsync($"api/host/export?moduleid={_moduleId}")).StatusCode);
        }

        [Fact]
        public void ManagersUninstallAndInstallAgain()
        {
            // Counts how many of the two module tables exist in SQLite's schema table: 0 after
            // uninstall, 2 after install.
            const string tables = "SELECT COUNT(*) FROM sqlite_master WHERE name IN ('JalneTroAdminModules', 'JalneTroReportings')";
            _host.WithScope(sp =>
            {
                var tenant = sp.GetRequiredService<ITenantManager>().GetTenant();
                var definitions = ModuleLoader.ModuleDefinitions().Where(d => d.Name == "AdminMassMailing" || d.Name == "ReportSystem").ToList();
                // The managers are created through the module loader and used through
                // IInstallable; both Uninstall and Install must report true.
                Assert.All(definitions, d => Assert.True(((IInstallable)ModuleLoader.CreateManager(sp, d)).Uninstall(tenant)));
                Assert.Equal(0, Count(tables));
                // Installs each module again at the version its definition declares.
                Assert.All(definitions, d => Assert.True(((IInstallable)ModuleLoader.CreateManager(sp, d)).Install(tenant, d.Version)));
                return 0;
            });
            Assert.Equal(2, Count(tables));
            // The reinstalled reports table has a UserName column, as the report tests above rely
            // on.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM pragma_table_info('JalneTroReportings') WHERE name = 'UserName'"));
        }
    }
}
