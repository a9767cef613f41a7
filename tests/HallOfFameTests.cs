/*
 * Tests the HallOfFame module through its client service, its PDF endpoint and its rendered pages
 * against the shared host. Entries are mostly written straight through the repository, each owned
 * by a fresh user id from a static counter, so no account is needed. Visitor, member, premium and
 * admin clients then list, open, report, update or delete them. Results are checked through the
 * service, raw status codes, page HTML or the repository. PDF replies are opened with PdfPig to
 * check page count, width and extracted text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using JalneTro.Module.HallOfFame.Manager;
using JalneTro.Module.HallOfFame.Repository;
using JalneTro.Module.HallOfFame.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Repository;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using Xunit;
using Entry = JalneTro.Module.HallOfFame.Models.HallOfFame;

namespace JalneTro.Tests
{
    /// <summary>
    /// HallOfFame's jobs through its client service and PDF route against the host: controller,
    /// server service, repository and SQLite in one path.
    /// </summary>
    public class HallOfFameTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _host;
        private readonly int _moduleId;
        /// <summary>
        /// Static, so it keeps counting across the new instance xUnit makes per test. Pre-increment
        /// gives 1001, 1002 and so on, so no two seeded entries share a UserId.
        /// </summary>
        private static int _nextUserId = 1000;

        public HallOfFameTests(HostFixture host)
        {
            _host = host;
            _moduleId = host.ModuleId("HallOfFame");
        }

        /// <summary>
        /// A null user means a visitor's client without login.
        /// </summary>
        private HallOfFameService Service(string user = null) => new HallOfFameService(_host.Client(user), _host.SiteState);

        /// <summary>An entry of a user without an account, written through the module's repository.</summary>
        private Entry Seed(string name, string status = "Published", string description = "<p>Text</p>") =>
            _host.WithScope(sp => sp.GetRequiredService<IHallOfFameRepository>().AddHallOfFame(new Entry { ModuleId = _moduleId, Name = name, Year = 2001, Description = description, Status = status, UserId = ++_nextUserId }));

        /// <summary>
        /// Goes through the user repository; First throws if the name is not a seeded user.
        /// </summary>
        private int UserId(string name) => _host.WithScope(sp => sp.GetRequiredService<IUserRepository>().GetUsers().First(u => u.Username == name).UserId);

        /// <summary>
        /// Always a visitor's request for this module. The query argument is appended as is, so it
        /// must start with '&amp;' or be empty.
        /// </summary>
        private Task<HttpResponseMessage> Pdf(string query) => _host.Client().GetAsync($"api/HallOfFamePdf?moduleid={_moduleId}&authmoduleid={_moduleId}{query}");

        [Fact]
        public async Task VisitorsListPublishedEntriesAndOpenOne()
        {
            var published = Seed("Listed");
            var draft = Seed("Draft", "Draft");
            // The visitor's list holds the published entry but not the draft.
            var listed = await Service().GetHallOfFamesAsync(_moduleId);
            Assert.Contains(listed, e => e.HallOfFameId == published.HallOfFameId);
            Assert.DoesNotContain(listed, e => e.HallOfFameId == draft.HallOfFameId);
            // The admin's list includes drafts.
            Assert.Contains(await Service("admin").GetHallOfFamesAsync(_moduleId), e => e.HallOfFameId == draft.HallOfFameId);
            Assert.Equal("Listed", (await Service().GetHallOfFameAsync(published.HallOfFameId, _moduleId)).Name);
            // The default screen lists the same: Published entries to visitors and members, all to admins.
            foreach (var (user, seesDraft) in new[] { ((string)null, false), ("member", false), ("admin", true) })
            {
                // The default screen rendered on the server for this user; entries show up as h5
                // card titles.
                var page = await _host.Client(user).GetStringAsync("halloffame");
                Assert.Contains("<h5 class=\"card-title\">Listed</h5>", page);
                // Comparing the bool with Contains checks both ways: admins must see the draft,
                // others must not.
                Assert.Equal(seesDraft, page.Contains("<h5 class=\"card-title\">Draft</h5>"));
            }
            // The details screen opens this module's entry, not another module's.
            var foreign = _host.WithScope(sp => sp.GetRequiredService<IHallOfFameRepository>().AddHallOfFame(new Entry { ModuleId = _host.ModuleId("BlackBoard"), Name = "Fremdes Modul", Year = 2001, Status = "Published", UserId = ++_nextUserId }));
            Assert.Contains(">Listed</h1>", await _host.Client().GetStringAsync($"halloffame/*/{_moduleId}/Details?id={published.HallOfFameId}"));
            Assert.DoesNotContain("Fremdes Modul", await _host.Client().GetStringAsync($"halloffame/*/{_moduleId}/Details?id={foreign.HallOfFameId}"));
        }

        [Fact]
        public async Task LookUpByUser()
        {
            var seeded = Seed("ByUser");
            // Looks the entry up by the UserId it was seeded with.
            Assert.Equal(seeded.HallOfFameId, (await Service("member").GetHallOfFameByUserIdAsync(seeded.UserId, _moduleId)).HallOfFameId);
            // An id no entry has yields null rather than an error.
            Assert.Null(await Service("member").GetHallOfFameByUserIdAsync(-5, _moduleId));
        }

        [Fact]
        public async Task PdfOfOneEntryHoldsNameYearAndNumberedAndBulletedLines()
        {
            // The description mixes a paragraph, an ordered list and an unordered list, which the
            // PDF must render as numbered and bulleted lines.
            var entry = Seed("Ada Lovelace", description: "<p>Mathematikerin</p><ol><li>Erste</li><li>Zweite</li></ol><ul><li>Punkt</li></ul>");
            var preview = await Pdf($"&id={entry.HallOfFameId}");
            Assert.Equal("application/pdf", preview.Content.Headers.ContentType.MediaType);
            using var pdf = PdfDocument.Open(await preview.Content.ReadAsByteArrayAsync());
            // One entry gives exactly one page.
            var page = Assert.Single(pdf.GetPages());
            var text = ContentOrderTextExtractor.GetText(page);
            // The cast to int drops any fraction of the page width before comparing.
            Assert.Equal(595, (int)page.Width);
            // The name appears upper-cased and the year after "Jahrgang". List items become "1.",
            // "2." and "•" lines.
            foreach (var line in new[] { "ADA LOVELACE", "Jahrgang 2001", "Mathematikerin", "1. Erste", "2. Zweite", "• Punkt" })
            {
                Assert.Contains(line, text);
            }
            var download = await Pdf($"&id={entry.HallOfFameId}&download=true");
            // With download=true the reply is sent as an attachment.
            Assert.Equal("attachment", download.Content.Headers.ContentDisposition.DispositionType);
        }

        [Fact]
        public async Task PdfOfAllEntriesHasOnePagePerPublishedEntry()
        {
            Seed("All");
            Seed("Not in PDF", "Draft");
            // The expected page count comes from the visitor's live list, so published entries
            // left by other tests count too and the draft does not.
            var published = (await Service().GetHallOfFamesAsync(_moduleId)).Count;
            using var pdf = PdfDocument.Open(await (await Pdf("")).Content.ReadAsByteArrayAsync());
            Assert.Equal(published, pdf.NumberOfPages);
        }

        [Fact]
        public async Task PdfOfUnpublishedOrUnknownEntryIsNotFound()
        {
            var draft = Seed("Hidden", "Draft");
            Assert.Equal(HttpStatusCode.NotFound, (await Pdf($"&id={draft.HallOfFameId}")).StatusCode);
            // An id assumed absent behaves like a draft: both give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Pdf("&id=999999")).StatusCode);
        }

        [Fact]
        public async Task ReportsFlagTheEntryUntilAdminDeletesTheLast()
        {
            var id = Seed("Reported").HallOfFameId;
            // Two reports from two different users on the same entry.
            await Service("member").ReportAsync(id, _moduleId, "Falsches Jahr");
            await Service("premium").ReportAsync(id, _moduleId, "Spam");
            var admin = Service("admin");
            Assert.True((await admin.GetHallOfFameAsync(id, _moduleId)).IsReported);
            // A member may not read reports; the service returns null.
            Assert.Null(await Service("member").GetHallOfFameReportsAsync(id, _moduleId));
            var reports = await admin.GetHallOfFameReportsAsync(id, _moduleId);
            // Reasons are sorted before comparing, so the order the server returns them in does
            // not matter.
            Assert.Equal(new[] { "Falsches Jahr", "Spam" }, reports.Select(r => r.Reason).OrderBy(r => r));

            await admin.DeleteHallOfFameReportAsync(reports[0].HallOfFameReportId, _moduleId);
            // One report remains, so the entry stays flagged.
            Assert.True((await admin.GetHallOfFameAsync(id, _moduleId)).IsReported);
            await admin.DeleteHallOfFameReportAsync(reports[1].HallOfFameReportId, _moduleId);
            // Deleting the last report clears the flag.
            Assert.False((await admin.GetHallOfFameAsync(id, _moduleId)).IsReported);
        }

        [Fact]
        public async Task AdminDeletesEntryWithItsReports()
        {
            var id = Seed("Deleted").HallOfFameId;
            await Service("member").ReportAsync(id, _moduleId, "weg damit");
            // The member's delete is ignored, and the admin still lists the entry.
            await Service("member").DeleteHallOfFameAsync(id, _moduleId);
            Assert.Contains(await Service("admin").GetHallOfFamesAsync(_moduleId), e => e.HallOfFameId == id);

            await Service("admin").DeleteHallOfFameAsync(id, _moduleId);
            Assert.DoesNotContain(await Service("admin").GetHallOfFamesAsync(_moduleId), e => e.HallOfFameId == id);
            // The reports are read from the repository directly and are gone with the entry.
            Assert.Empty(_host.WithScope(sp => sp.GetRequiredService<IHallOfFameRepository>().GetHallOfFameReports(id).ToList()));
        }

        [Fact]
        public async Task MemberAddsOwnEntryOnlyOnce()
        {
            // UserId is the caller's own, so the first add is accepted and gets an id.
            var own = new Entry { ModuleId = _moduleId, Name = "Eigener Eintrag", Year = 2015, Description = "", Status = "Published", UserId = UserId("premium") };
            Assert.True((await Service("premium").AddHallOfFameAsync(own)).HallOfFameId > 0);
            // Posting the same owner's entry again gives 400.
            var second = await _host.Client("premium").PostAsJsonAsync($"api/HallOfFame?authmoduleid={_moduleId}", own);
            Assert.Equal(HttpStatusCode.BadRequest, second.StatusCode);
            // A member posting an entry for another user's id gets 403.
            var forOther = await _host.Client("member").PostAsJsonAsync($"api/HallOfFame?authmoduleid={_moduleId}", new Entry { ModuleId = _moduleId, Name = "Fremd", Year = 2015, Status = "Published", UserId = ++_nextUserId });
            Assert.Equal(HttpStatusCode.Forbidden, forOther.StatusCode);
        }

        [Fact]
        public async Task OwnerUpdatesEntryAnotherMemberIsRefused()
        {
            // Written through the repository, owned by the member, so the member's update below
            // passes the owner check.
            var entry = _host.WithScope(sp => sp.GetRequiredService<IHallOfFameRepository>().AddHallOfFame(new Entry { ModuleId = _moduleId, Name = "Alt", Year = 2010, Status = "Published", UserId = UserId("member") }));
            entry.Name = "Neu";
            Assert.Equal("Neu", (await Service("member").UpdateHallOfFameAsync(entry)).Name);

            entry.Name = "Fremd";
            // The premium user is not the owner and gets 403.
            var other = await _host.Client("premium").PutAsJsonAsync($"api/HallOfFame/{entry.HallOfFameId}?authmoduleid={_moduleId}", entry);
            Assert.Equal(HttpStatusCode.Forbidden, other.StatusCode);
            // A visitor's update through the server service, as a screen calls it, is refused too.
            Assert.Null(_host.WithScope(sp =>
            {
                // An empty DefaultHttpContext has no signed-in user, so the server service sees a
                // visitor.
                sp.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext();
                // WithScope takes a synchronous lambda here, so the task is waited on with Result
                // inside the scope.
                return sp.GetRequiredService<IHallOfFameService>().UpdateHallOfFameAsync(entry).Result;
            }));
            // Neither refused update changed the stored name.
            Assert.Equal("Neu", (await Service().GetHallOfFameAsync(entry.HallOfFameId, _moduleId)).Name);
        }

        [Fact]
        public async Task UploadTakesJpgAndRefusesGif()
        {
            var url = await Service("member").UploadFileAsync(new MemoryStream(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }), "foto.jpg", _moduleId);
            // The returned URL points under /Content/HallOfFame/.
            Assert.StartsWith("/Content/HallOfFame/", url);
            var webRoot = _host.WithScope(sp => sp.GetRequiredService<IWebHostEnvironment>().WebRootPath);
            // TrimStart keeps the URL from being treated as a rooted path, which Path.Combine
            // would use in place of the web root. The stored file must hold exactly the uploaded
            // bytes.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, File.ReadAllBytes(Path.Combine(webRoot, url.TrimStart('/'))));
            // The .gif upload is refused, and the service returns null.
            Assert.Null(await Service("member").UploadFileAsync(new MemoryStream(new byte[] { 0x47, 0x49, 0x46 }), "bild.gif", _moduleId));
        }

        [Fact]
        public async Task ManagerInstallsExportsImportsAndSearches()
        {
            // Every field is filled so the tuple check below covers each exported and imported
            // column.
            var seeded = _host.WithScope(sp => sp.GetRequiredService<IHallOfFameRepository>().AddHallOfFame(new Entry { ModuleId = _moduleId, Name = "Portable", Year = 1999, Description = "<p>Text</p>", Image = "/Content/HallOfFame/p.jpg", Link = "https://example.org", Status = "Published", UserId = ++_nextUserId }));
            var module = new Oqtane.Models.Module { ModuleId = _moduleId };
            var (installed, content, found) = _host.WithScope(sp =>
            {
                var manager = ActivatorUtilities.CreateInstance<HallOfFameManager>(sp);
                // Install is run on a new Tenant object after start and must still return true.
                var installed = manager.Install(new Oqtane.Models.Tenant(), "1.0.3");
                var content = manager.ExportModule(module);
                // Importing into the same module adds a copy, so "Portable" appears twice.
                manager.ImportModule(module, content, "1.0.3");
                return (installed, content, manager.GetSearchContentsAsync(new Oqtane.Models.PageModule { ModuleId = _moduleId }, DateTime.MinValue).Result);
            });
            Assert.True(installed);
            Assert.Contains("\"Name\":\"Portable\"", content);
            var copies = (await Service("admin").GetHallOfFamesAsync(_moduleId)).Where(e => e.Name == "Portable").ToList();
            Assert.Equal(2, copies.Count);
            // Both rows match in every field, including the seeded UserId.
            Assert.All(copies, c => Assert.Equal((1999, "<p>Text</p>", "/Content/HallOfFame/p.jpg", "https://example.org", "Published", seeded.UserId), (c.Year, c.Description, c.Image, c.Link, c.Status, c.UserId)));
            Assert.Contains(found, s => s.Title == "Portable");
        }
    }
}
