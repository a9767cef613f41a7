/*
 * Exercises the BlackBoard module end to end: each test adds an entry as "admin" through the
 * client service, then reads, changes, deletes or reports it as "admin", "member" or no one and
 * checks replies, rendered pages or stored values. The tests share one HostFixture, so entries are
 * told apart by name and mostly checked with Contains. Reporting goes through ReportSystem's
 * client service and polls for the row, and the export test runs BlackBoardManager directly in a
 * host scope.
 */
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using JalneTro.Module.BlackBoard.Manager;
using JalneTro.Module.BlackBoard.Services;
using JalneTro.Module.ReportSystem.Models;
using JalneTro.Module.ReportSystem.Services;
using Microsoft.Extensions.DependencyInjection;
using JalneTro.Tests;
using Interfaces;
using Xunit;
using Entry = JalneTro.Module.BlackBoard.Models.BlackBoard;

/// <summary>
/// BlackBoard's jobs through its client service against the host: controller, server service,
/// repository and SQLite in one path.
/// </summary>
public class BlackBoardTests : IClassFixture<HostFixture>
{
    private readonly HostFixture _host;
    private readonly int _moduleId;

    public BlackBoardTests(HostFixture host)
    {
        _host = host;
        // All calls are authorised against the BlackBoard module instance found by name on the
        // host.
        _moduleId = host.ModuleId("BlackBoard");
    }

    private BlackBoardService Service(string user) => new BlackBoardService(_host.Client(user), _host.SiteState);

    /// <summary>
    /// Description is HTML and ImageID 0, so the tests can check the markup comes back unchanged.
    /// </summary>
    private Task<Entry> Add(string name) =>
        Service("admin").AddBlackBoardAsync(new Entry { ModuleId = _moduleId, Name = name, Description = "<p>rich <b>text</b></p>", ImageID = 0 });

    [Fact]
    public async Task AddStoresEntryWithAudit()
    {
        var added = await Add("Add");
        var read = await Service("member").GetBlackBoardAsync(added.BlackBoardId, _moduleId);
        // The HTML is stored and returned as sent, tags included.
        Assert.Equal("<p>rich <b>text</b></p>", read.Description);
        // CreatedBy is filled in by the server from the signed-in admin, not from the request
        // body.
        Assert.Equal("admin", read.CreatedBy);
        // The screens' back links render as links to the list.
        var admin = _host.Client("admin");
        Assert.Contains("<a href=\"/blackboard\"", await admin.GetStringAsync($"blackboard/*/{_moduleId}/Details?id={added.BlackBoardId}"));
        Assert.Contains("<a href=\"/blackboard\"", await admin.GetStringAsync($"blackboard/*/{_moduleId}/Edit?id={added.BlackBoardId}"));
    }

    [Fact]
    public async Task ListReturnsModuleEntries()
    {
        await Add("List");
        var items = await Service("member").GetBlackBoardsAsync(_moduleId);
        Assert.Contains(items, i => i.Name == "List");
    }

    [Fact]
    public async Task UpdateChangesEntry()
    {
        var added = await Add("Before");
        added.Name = "After";
        await Service("admin").UpdateBlackBoardAsync(added);
        Assert.Equal("After", (await Service("admin").GetBlackBoardAsync(added.BlackBoardId, _moduleId)).Name);
    }

    [Fact]
    public async Task DeleteRemovesEntry()
    {
        var added = await Add("Delete");
        await Service("admin").DeleteBlackBoardAsync(added.BlackBoardId, _moduleId);
        Assert.DoesNotContain(await Service("admin").GetBlackBoardsAsync(_moduleId), i => i.BlackBoardId == added.BlackBoardId);
    }

    [Fact]
    public async Task MemberCannotAddOrDelete()
    {
        var added = await Add("Kept");
        // A member's add is refused and comes back as null.
        Assert.Null(await Service("member").AddBlackBoardAsync(new Entry { ModuleId = _moduleId, Name = "Member" }));
        // A member's delete is ignored without error; the list below still holds "Kept".
        await Service("member").DeleteBlackBoardAsync(added.BlackBoardId, _moduleId);
        var names = (await Service("admin").GetBlackBoardsAsync(_moduleId)).Select(i => i.Name).ToList();
        Assert.Contains("Kept", names);
        Assert.DoesNotContain("Member", names);
    }

    [Fact]
    public async Task PutWithOtherIdIsRefused()
    {
        var added = await Add("Put");
        added.Name = "Changed";
        // The route id is 1000 above the body's id, so the server refuses it with 403.
        var reply = await _host.Client("admin").PutAsJsonAsync($"api/BlackBoard/{added.BlackBoardId + 1000}?authmoduleid={_moduleId}", added);
        Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
        // The stored name is still "Put", so the refused request changed nothing.
        Assert.Equal("Put", (await Service("admin").GetBlackBoardAsync(added.BlackBoardId, _moduleId)).Name);
    }

    [Fact]
    public async Task MemberReportsEntryThroughReportButtonHandler()
    {
        var added = await Add("Reported");
        // The report button shows for a signed-in user's entry only: not on Add, not to a visitor.
        const string button = "Report</button>";
        Assert.Contains(button, await _host.Client("member").GetStringAsync($"blackboard/*/{_moduleId}/Details?id={added.BlackBoardId}"));
        // Client() with no user name requests the page as a visitor, who gets no report button.
        Assert.DoesNotContain(button, await _host.Client().GetStringAsync($"blackboard/*/{_moduleId}/Details?id={added.BlackBoardId}"));
        Assert.DoesNotContain(button, await _host.Client("admin").GetStringAsync($"blackboard/*/{_moduleId}/Add"));
        IReportingHandler handler = new ReportSystemReportingService(_host.Client("member"), _host.SiteState);
        // Report is sent as the member and does not wait for its request, hence the polling below.
        handler.Report(added, "spam");
        // Report does not wait for its request, so the row is looked for a few times.
        var admin = new ReportSystemReportingService(_host.Client("admin"), _host.SiteState);
        Reporting row = null;
        // Up to 50 tries 100 ms apart, about five seconds, before the final check fails on a null
        // row.
        for (int i = 0; i < 50 && row == null; i++)
        {
            row = (await admin.GetReportsAsync(_moduleId)).FirstOrDefault(r => r.EntityId == added.BlackBoardId && r.Note == "spam");
            if (row == null) await Task.Delay(100);
        }
        // UserName is "admin", the entry's creator, and the row belongs to this module.
        Assert.Equal((_moduleId, "admin"), (row.ModuleId, row.UserName));
    }

    [Fact]
    public async Task ExportThenImportCopiesEntries()
    {
        await Add("Exported");
        // Export and import only need the module's id here.
        var module = new Oqtane.Models.Module { ModuleId = _moduleId };
        _host.WithScope(sp =>
        {
            // ActivatorUtilities builds the manager and fills its constructor arguments from this
            // scope's services.
            var manager = ActivatorUtilities.CreateInstance<BlackBoardManager>(sp);
            // Imports the exported content back into the same module, which adds a copy of each
            // entry.
            manager.ImportModule(module, manager.ExportModule(module), "1.0.0");
            return 0;
        });
        var copies = (await Service("admin").GetBlackBoardsAsync(_moduleId)).Where(i => i.Name == "Exported").ToList();
        // The original entry and its imported copy, both keeping the HTML description.
        Assert.Equal(2, copies.Count);
        Assert.All(copies, c => Assert.Equal("<p>rich <b>text</b></p>", c.Description));
    }
}
