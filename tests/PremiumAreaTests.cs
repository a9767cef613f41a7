/*
 * Tests PremiumArea through its engineer application, premium area and user contact client
 * services, plus raw HTTP for uploads and status codes. Submit first uploads a small PDF body,
 * reads the file id from the JSON reply, and then adds an application that points at it. Approval
 * grants premium time, which is read back from the repository. Other tests check who may list,
 * reject, report, search and message, and that the manager round-trips its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using JalneTro.Module.PremiumArea.Manager;
using JalneTro.Module.PremiumArea.Models;
using JalneTro.Module.PremiumArea.Repository;
using JalneTro.Module.PremiumArea.Services;
using JalneTro.Tests;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Infrastructure;
using Xunit;

/// <summary>
/// PremiumArea's jobs through its client services against the host: controller, server service,
/// repository and SQLite in one path.
/// </summary>
public class PremiumAreaTests : IClassFixture<HostFixture>
{
    private readonly HostFixture _host;
    private readonly int _moduleId;

    public PremiumAreaTests(HostFixture host)
    {
        _host = host;
        // The first module whose definition is named "PremiumArea".
        _moduleId = host.ModuleId("PremiumArea");
    }

    private EngineerApplicationService Apps(string user) => new EngineerApplicationService(_host.Client(user), _host.SiteState);

    private int UserId(string name) => _host.WithScope(sp => sp.GetRequiredService<Oqtane.Repository.IUserRepository>().GetUsers().First(u => u.Username == name).UserId);

    private T Host<T>(Func<HostContext, T> query) => _host.WithScope(sp =>
    {
        using var db = sp.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
        return query(db);
    });

    /// <summary>Posts a file to the module's upload endpoint.</summary>
    private async Task<HttpResponseMessage> Upload(string user, string contentType, string fileName)
    {
        // The body is only a minimal PDF header and end marker. The same upload with text/plain
        // and a .txt name is refused in UploadRefusesNonPdf.
        var file = new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n"));
        file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        // The part is named "file", and the file name travels with it.
        var form = new MultipartFormDataContent { { file, "file", fileName } };
        return await _host.Client(user).PostAsync($"api/EngineerApplication/upload?moduleid={_moduleId}&authmoduleid={_moduleId}", form);
    }

    private async Task<EngineerApplication> Submit(string user, string title)
    {
        var upload = await Upload(user, "application/pdf", "antrag.pdf");
        // The upload reply is JSON with the stored file's id under "id".
        var fileId = (await upload.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
        // Status and title are set by the caller; UserId and SubmittedOn are left to the server.
        return await Apps(user).AddApplicationAsync(new EngineerApplication { ModuleId = _moduleId, FileId = fileId, Title = title, ShortDescription = "Kurz", Status = "Published" });
    }

    [Fact]
    public async Task ApplySubmitUpdateDelete()
    {
        var app = await Submit("member", "Brücke");
        // UserId was never sent, yet it comes back as the caller's id.
        Assert.Equal(("Published", UserId("member")), (app.Status, app.UserId));
        // The id and the submission time are both filled in by the server.
        Assert.True(app.ApplicationId > 0 && app.SubmittedOn != null);
        app.Title = "Brücke 2";
        await Apps("member").UpdateApplicationAsync(app);
        Assert.Equal("Brücke 2", (await Apps("member").GetApplicationAsync(app.ApplicationId, _moduleId)).Title);
        await Apps("member").DeleteApplicationAsync(app.ApplicationId, _moduleId);
        Assert.DoesNotContain(await Apps("admin").GetApplicationsAsync(_moduleId), a => a.ApplicationId == app.ApplicationId);
    }

    [Fact]
    public async Task ListByStatusForPremiumAndAdmin()
    {
        var app = await Submit("premium", "Turm");
        Assert.Contains(await Apps("premium").GetApplicationsAsync(_moduleId, "Published"), a => a.ApplicationId == app.ApplicationId);
        Assert.Contains(await Apps("admin").GetApplicationsAsync(_moduleId, "Published"), a => a.ApplicationId == app.ApplicationId);
        // A visitor's list of published applications is empty, not an error.
        Assert.Empty(await Apps(null).GetApplicationsAsync(_moduleId, "Published"));
        var pdf = await _host.Client("admin").GetAsync($"api/file/download/{app.FileId}/attach");
        // Downloading the attached file returns the bytes that were uploaded, starting with the
        // PDF header.
        Assert.Equal("%PDF-1.4", (await pdf.Content.ReadAsStringAsync()).Substring(0, 8));
    }

    [Fact]
    public async Task ApproveGrantsTwelveMonthsOfPremium()
    {
        var app = await Submit("member", "Kran");
        // The member is not yet premium, so the published list is empty even though the member's
        // own application is in it.
        Assert.Empty(await Apps("member").GetApplicationsAsync(_moduleId, "Published"));
        await Apps("admin").ApproveApplicationAsync(app.ApplicationId, _moduleId);
        await Apps("admin").ApproveApplicationAsync(app.ApplicationId, _moduleId); // a second click grants nothing more
        Assert.Equal("Approved", (await Apps("admin").GetApplicationAsync(app.ApplicationId, _moduleId)).Status);
        var until = _host.WithScope(sp => sp.GetRequiredService<IUserPremiumRepository>().GetUserPremium(UserId("member")).PremiumUntil.Value);
        // About twelve months from now, allowing a day either way for clock and month-length
        // differences.
        Assert.InRange(until, DateTime.UtcNow.AddMonths(12).AddDays(-1), DateTime.UtcNow.AddMonths(12).AddDays(1));
        // The premium service now counts the member as premium from that date.
        Assert.True(_host.WithScope(sp => sp.GetRequiredService<IPremiumService>().IsPremium(UserId("member"))));
        // Premium without the role: the member now sees approved applications.
        Assert.Contains(await Apps("member").GetApplicationsAsync(_moduleId, "Approved"), a => a.ApplicationId == app.ApplicationId);
    }

    [Fact]
    public async Task RejectIsForEditorsOnly()
    {
        var app = await Submit("premium", "Damm");
        // The premium user's reject is ignored, so the status stays Published.
        await Apps("premium").RejectApplicationAsync(app.ApplicationId, _moduleId, "Nein");
        Assert.Equal("Published", (await Apps("admin").GetApplicationAsync(app.ApplicationId, _moduleId)).Status);
        await Apps("admin").RejectApplicationAsync(app.ApplicationId, _moduleId, "Unvollständig");
        Assert.Equal("Rejected", (await Apps("admin").GetApplicationAsync(app.ApplicationId, _moduleId)).Status);
    }

    [Fact]
    public async Task PremiumMemberReportsApplication()
    {
        var app = await Submit("premium", "Tunnel");
        await Apps("premium").ReportApplicationAsync(app.ApplicationId, _moduleId, "Falsche Datei");
        // Reporting leaves a log entry whose message names the application id.
        Assert.True(Host(db => db.Log.Any(l => l.Message == $"Application Reported {app.ApplicationId}")));
    }

    [Fact]
    public async Task PremiumAreaEntriesCrud()
    {
        var service = new PremiumAreaService(_host.Client("admin"), _host.SiteState);
        var area = await service.AddPremiumAreaAsync(new PremiumArea { ModuleId = _moduleId, Name = "Werkstatt" });
        area.Name = "Labor";
        await service.UpdatePremiumAreaAsync(area);
        Assert.Equal("Labor", (await service.GetPremiumAreaAsync(area.PremiumAreaId, _moduleId)).Name);
        Assert.Contains(await service.GetPremiumAreasAsync(_moduleId), a => a.PremiumAreaId == area.PremiumAreaId);
        // The update names another module, but the stored area keeps its name under this module.
        area.ModuleId = _host.ModuleId("BlackBoard");
        area.Name = "Fremd";
        await service.UpdatePremiumAreaAsync(area);
        Assert.Equal("Labor", (await service.GetPremiumAreaAsync(area.PremiumAreaId, _moduleId)).Name);
        await service.DeletePremiumAreaAsync(area.PremiumAreaId, _moduleId);
        Assert.DoesNotContain(await service.GetPremiumAreasAsync(_moduleId), a => a.PremiumAreaId == area.PremiumAreaId);
        // A member's add is refused, and the service returns null.
        Assert.Null(await new PremiumAreaService(_host.Client("member"), _host.SiteState).AddPremiumAreaAsync(new PremiumArea { ModuleId = _moduleId, Name = "Member" }));
    }

    [Fact]
    public async Task UploadRefusesNonPdf()
    {
        var reply = await Upload("member", "text/plain", "notiz.txt");
        // The non-PDF upload is refused with 400, and the reply text names the reason.
        Assert.Equal(HttpStatusCode.BadRequest, reply.StatusCode);
        Assert.Contains("Only PDF files are allowed", await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ColumnsLogListsColumnsAfterAllMigrations()
    {
        // A visitor cannot read the column list.
        Assert.False((await _host.Client().GetAsync("api/EngineerApplication/log")).IsSuccessStatusCode);
        // Each entry starts with the column name followed by a space. Both sides are sorted, so
        // column order does not matter.
        var columns = (await _host.Client("admin").GetFromJsonAsync<List<string>>("api/EngineerApplication/log")).Select(c => c.Split(' ')[0]).Order();
        Assert.Equal(new[] { "ApplicationId", "UserId", "ModuleId", "FileId", "Title", "ShortDescription", "Status", "SubmittedOn", "ApprovedOn", "CreatedBy", "CreatedOn", "ModifiedBy", "ModifiedOn" }.Order(), columns);
    }

    [Fact]
    public async Task UserSearchNeedsThreeCharacters()
    {
        var service = new UserContactService(_host.Client("premium"), _host.SiteState);
        // Three characters are enough to find the member account.
        Assert.Contains(await service.SearchUsersAsync("mia", _moduleId), u => u.Username == "member");
        // Two characters return an empty list rather than an error.
        Assert.Empty(await service.SearchUsersAsync("mi", _moduleId));
        // The server service itself answers only for a module the caller may view.
        var premium = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, UserId("premium").ToString()), new Claim(ClaimTypes.Role, "Registered Users") }, "Test"));
        // A hand-made accessor with the premium user's claims lets the server service be called
        // without HTTP.
        var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext { User = premium } };
        Task<List<Oqtane.Models.User>> Search(int module) => _host.WithScope(sp => ActivatorUtilities.CreateInstance<ServerUserContactService>(sp, (IHttpContextAccessor)accessor).SearchUsersAsync("mia", module));
        Assert.NotEmpty(await Search(_moduleId));
        // A module id 1000 away is one the caller cannot view, so the search returns nothing.
        Assert.Empty(await Search(_moduleId + 1000));
    }

    [Fact]
    public async Task SendMessageStoresTwoNotifications()
    {
        var member = UserId("member");
        // The count before sending lets the new notifications be picked out by skipping the older
        // ones.
        var before = Host(db => db.Notification.Count(n => n.ToUserId == member));
        await new UserContactService(_host.Client("premium"), _host.SiteState).SendMessageAsync(member, "Hallo <b>Mia</b>", _moduleId);
        // Ordered by NotificationId, so Skip(before) leaves only those added by this send.
        var sent = Host(db => db.Notification.Where(n => n.ToUserId == member).OrderBy(n => n.NotificationId).ToList()).Skip(before).ToList();
        // One message sends two notifications, in this order.
        Assert.Equal(new[] { "New Message from premium", "New Connection Request from premium" }, sent.Select(n => n.Subject));
        // The first has an empty ToEmail; only the second carries the member's email address.
        Assert.Equal(("", "member@example.com"), (sent[0].ToEmail, sent[1].ToEmail));
        // The message text is HTML-encoded in the second notification's body.
        Assert.Contains("Hallo &lt;b&gt;Mia&lt;/b&gt;", sent[1].Body);
    }

    [Fact]
    public async Task ManagerInstallsExportsImportsAndSearches()
    {
        await new PremiumAreaService(_host.Client("admin"), _host.SiteState).AddPremiumAreaAsync(new PremiumArea { ModuleId = _moduleId, Name = "Export" });
        var module = new Oqtane.Models.Module { ModuleId = _moduleId };
        var (installed, content, found) = await _host.WithScope(async sp =>
        {
            var manager = ActivatorUtilities.CreateInstance<PremiumAreaManager>(sp);
            // Install is run again after start and must still return true.
            var installed = manager.Install(sp.GetRequiredService<ITenantManager>().GetTenant(), "1.0.4");
            var content = manager.ExportModule(module);
            // Importing into the same module adds a copy, so two areas named "Export" exist
            // afterwards.
            manager.ImportModule(module, content, "1.0.4");
            return (installed, content, await manager.GetSearchContentsAsync(new Oqtane.Models.PageModule { ModuleId = _moduleId }, DateTime.MinValue));
        });
        Assert.True(installed);
        Assert.Contains("\"Name\":\"Export\"", content);
        Assert.Equal(2, (await new PremiumAreaService(_host.Client("admin"), _host.SiteState).GetPremiumAreasAsync(_moduleId)).Count(a => a.Name == "Export"));
        Assert.Contains(found, s => s.Title == "Export");
    }
}
