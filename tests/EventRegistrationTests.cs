/*
 * Tests the EventRegistration module end to end by driving its client service with HTTP clients
 * signed in as seeded users, then reading the results back through the service or straight from
 * the host database. Helpers build a service per user, add an event as admin, answer it as member,
 * and run database queries in a fresh scope. xUnit shares one HostFixture across the class, so
 * every test sees rows the others left behind. For that reason assertions look for their own names
 * or ids rather than counting the whole list. Authorization is checked by comparing what a member
 * and an admin get back for the same call, or by reading raw status codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using JalneTro.Module.EventRegistration;
using JalneTro.Module.EventRegistration.Manager;
using JalneTro.Module.EventRegistration.Models;
using JalneTro.Module.EventRegistration.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oqtane.Infrastructure;
using Oqtane.Repository;
using Oqtane.Services;
using Oqtane.Shared;
using Oqtane.UI;
using Xunit;

/// <summary>
/// EventRegistration's jobs through its client service against the host: controller, server
/// service, repository and SQLite in one path.
/// </summary>
public class EventRegistrationTests : IClassFixture<HostFixture>
{
    private readonly HostFixture _host;
    /// <summary>
    /// Looked up once per test instance: the first module whose definition is named
    /// "EventRegistration".
    /// </summary>
    private readonly int _moduleId;

    public EventRegistrationTests(HostFixture host)
    {
        _host = host;
        _moduleId = host.ModuleId("EventRegistration");
    }

    /// <summary>
    /// Each call makes a new HttpClient, and for a named user Client logs in with a POST first. No
    /// cookies or service state carry over from one call to the next.
    /// </summary>
    private EventRegistrationService Service(string user) => new EventRegistrationService(_host.Client(user), _host.SiteState);

    /// <summary>
    /// Always adds as admin with a fixed description, date and location. AddEditDelete and the
    /// manager test compare those values back, so changing them here means changing the expected
    /// tuples too.
    /// </summary>
    private Task<Event> Add(string name) =>
        Service("admin").AddEventAsync(new Event { ModuleId = _moduleId, Name = name, Description = "<p>Apéro</p>", EventDate = new DateTime(2030, 5, 1, 18, 0, 0, DateTimeKind.Utc), Location = "Aula" });

    /// <summary>
    /// OwnerId is the member's own id. OtherModulesEventOrOtherOwnerIsRefused shows that another
    /// user's id makes the service return null.
    /// </summary>
    private Task<Response> Answer(Event evt, bool accepted) =>
        Service("member").AddResponseAsync(new Response { EventRegistrationId = evt.EventId, ModuleId = _moduleId, OwnerId = UserId("member"), ResponseType = accepted });

    /// <summary>
    /// The context is disposed as soon as the query returns, so the query must materialize its
    /// result (First, ToList, Count) before it leaves the lambda.
    /// </summary>
    private T Host<T>(Func<HostContext, T> query) => _host.WithScope(sp =>
    {
        using var db = sp.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
        return query(db);
    });

    /// <summary>
    /// First throws if no user has that name, so only the fixture's seeded usernames work here.
    /// </summary>
    private int UserId(string name) => Host(db => db.User.First(u => u.Username == name).UserId);

    [Fact]
    public async Task ListIsSortedByName()
    {
        // "Sort Z" goes in before "Sort A", so insertion order differs from name order and only a
        // server-side sort makes the check pass.
        await Add("Sort Z");
        await Add("Sort A");
        var names = (await Service("member").GetEventsAsync(_moduleId)).Select(e => e.Name).ToList();
        // Proves the member sees the new events, so the order check below is not made on an empty
        // or stale list.
        Assert.Contains("Sort A", names);
        // Compares the list with its own OrderBy copy under the default string comparer. Names
        // left by other tests must also fall into that order.
        Assert.Equal(names.OrderBy(n => n).ToList(), names);
    }

    [Fact]
    public async Task AddEditDelete()
    {
        var added = await Add("Before");
        added.Name = "After";
        added.Location = "Mensa";
        await Service("admin").UpdateEventAsync(added);
        var read = await Service("admin").GetEventAsync(added.EventId, _moduleId);
        // Description and EventDate are not touched by the edit. The tuple check shows they
        // survive the update unchanged alongside the two edited fields.
        Assert.Equal(("After", "Mensa", "<p>Apéro</p>", added.EventDate), (read.Name, read.Location, read.Description, read.EventDate));
        await Service("admin").DeleteEventAsync(added.EventId, _moduleId);
        // Deletion is checked through the list, which no longer holds the id.
        Assert.DoesNotContain(await Service("admin").GetEventsAsync(_moduleId), e => e.EventId == added.EventId);
    }

    [Fact]
    public async Task DetailsOverHttpCarryEventAndCallersResponse()
    {
        var added = await Add("Details");
        // Before the member answers, the details call yields the event together with a null
        // response.
        var (first, none) = await Service("member").GetEventDetails(added.EventId, _moduleId);
        Assert.Equal("Details", first.Name);
        Assert.Null(none);
        await Answer(added, true);
        // The same call after Answer(true) now carries the caller's own response.
        var (evt, response) = await Service("member").GetEventDetails(added.EventId, _moduleId);
        Assert.Equal(("Details", true), (evt.Name, response.ResponseType));
    }

    [Fact]
    public async Task AcceptThenDeclineUpdatesOneResponseAndNotifies()
    {
        var added = await Add("Answer");
        var member = UserId("member");
        // The returned response carries its stored id, so the update below changes that row.
        // Assert.Single shows no second row was added.
        var response = await Answer(added, true);
        response.ResponseType = false;
        await Service("member").UpdateResponseAsync(response);
        Assert.False(Assert.Single(await Service("admin").GetEventResponses(added.EventId, _moduleId)).ResponseType);
        // Selects notifications to the member whose subject names this event in quotes. Each
        // answer produces one, so accept then decline gives two.
        var subjects = Host(db => db.Notification.Where(n => n.ToUserId == member && n.Subject.Contains("'Answer'")).Select(n => n.Subject).ToList());
        Assert.Equal(2, subjects.Count);
        // The decline's notification subject ends with this text, which tells it apart from the
        // accept's.
        Assert.Contains(subjects, s => s.EndsWith("abgesagt."));
    }

    [Fact]
    public async Task IncompleteProfileGetsTheWarningInsteadOfAnAnswer()
    {
        // The check lives in the Details screen: it is rendered for the premium member (required
        // profile field empty) in the host's boundary, and its answer handler is run.
        var added = await Add("Profile");
        // Everything runs in one scope so the renderer, the NavigationManager and the DbContext
        // factory share the same scoped services.
        var html = await _host.WithScope(async sp =>
        {
            var factory = sp.GetRequiredService<IDbContextFactory<HostContext>>();
            using var db = factory.CreateDbContext();
            var module = db.Module.Find(_moduleId);
            // Find returns the module without its permissions. They are attached from the
            // Permission table so the rendered component sees this module's permission list.
            module.PermissionList = db.Permission.Where(p => p.EntityName == "Module" && p.EntityId == _moduleId).ToList();
            var url = $"http://localhost/eventregistration/*/{_moduleId}/Details?id={added.EventId}";
            ((IHostEnvironmentNavigationManager)sp.GetRequiredService<NavigationManager>()).Initialize("http://localhost/", url);
            // The user is the premium account, whose required profile field is empty. QueryString
            // carries the id as a string, and Action "Details" selects the screen.
            var state = new PageState { Alias = _host.SiteState.Alias, Site = db.Site.First(), User = new UserRepository(factory).GetUser(UserId("premium"), 1), Uri = new Uri(url), QueryString = new Dictionary<string, string> { ["id"] = added.EventId.ToString() }, ModuleId = _moduleId, Action = "Details" };
            // HtmlRenderer renders components to static HTML without a browser; await using
            // disposes it when the lambda ends.
            await using var renderer = new HtmlRenderer(sp, sp.GetRequiredService<ILoggerFactory>());
            // Rendering and component calls must run on the renderer's dispatcher, so both the
            // render and the handler call go through InvokeAsync.
            return await renderer.Dispatcher.InvokeAsync(async () =>
            {
                // ModuleType is the probe subclass, so the boundary creates a DetailsProbe, and
                // its OnInitializedAsync records the instance in Last.
                var root = await renderer.RenderComponentAsync<RenderModeBoundary>(ParameterView.FromDictionary(new Dictionary<string, object> { ["PageState"] = state, ["ModuleState"] = module, ["ModuleType"] = typeof(DetailsProbe) }));
                // SendResponse is non-public on Details, so it is found by reflection and invoked
                // on the recorded instance with true, meaning accept. If the method is renamed,
                // GetMethod returns null and this line throws.
                await (Task)typeof(Details).GetMethod("SendResponse", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(DetailsProbe.Last, new object[] { true });
                // The HTML is read after the handler ran, so it includes the warning the handler
                // left on the screen.
                return root.ToHtmlString();
            });
        });
        Assert.Contains("alert-warning", html);
        Assert.Contains("/profile?tab=Profile", html);
        // The refused answer stored nothing for the event.
        Assert.Empty(await Service("admin").GetEventResponses(added.EventId, _moduleId));
    }

    /// <summary>The Details screen, remembering its last instance so its handler can be run.</summary>
    public class DetailsProbe : Details
    {
        /// <summary>
        /// Static and overwritten by each new instance, so it is read right after the render that
        /// created the probe.
        /// </summary>
        public static DetailsProbe Last;

        protected override Task OnInitializedAsync()
        {
            // Set before the base call, so the instance is recorded whatever base initialization
            // does.
            Last = this;
            return base.OnInitializedAsync();
        }
    }

    [Fact]
    public async Task ResponsesAreForEditorsOnly()
    {
        var added = await Add("Responses");
        await Answer(added, true);
        // The admin can read the one response the member gave.
        Assert.Single(await Service("admin").GetEventResponses(added.EventId, _moduleId));
        // A raw request, so the status code can be read directly. authmoduleid names the module
        // the policy checks.
        var reply = await _host.Client("member").GetAsync($"api/EventRegistration/responses/{added.EventId}/{_moduleId}?authmoduleid={_moduleId}");
        // The same route refuses the member with 403.
        Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
    }

    [Fact]
    public async Task MemberCannotAddEvent()
    {
        // The service returns null for the member's refused add, and the admin's list confirms
        // nothing was stored.
        Assert.Null(await Service("member").AddEventAsync(new Event { ModuleId = _moduleId, Name = "Member", Description = "", Location = "" }));
        Assert.DoesNotContain(await Service("admin").GetEventsAsync(_moduleId), e => e.Name == "Member");
        // Opening the Add screen as member renders a "not authorized" text instead of the form.
        Assert.Contains("not authorized", await _host.Client("member").GetStringAsync($"eventregistration/*/{_moduleId}/Add"));
    }

    [Fact]
    public async Task ListOrPutWithOtherIdIsRefused()
    {
        // The policy passes for the module in authmoduleid; the list compares it with moduleid.
        var other = _host.ModuleId("HallOfFame");
        // authmoduleid names HallOfFame while moduleid names this module; the mismatch yields 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.Client("member").GetAsync($"api/EventRegistration?moduleid={_moduleId}&authmoduleid={other}")).StatusCode);
        var added = await Add("Put");
        added.Name = "Changed";
        // The path id is 1000 above the id in the body. The mismatch is refused, and the stored
        // name stays "Put".
        var reply = await _host.Client("admin").PutAsJsonAsync($"api/EventRegistration/{added.EventId + 1000}?authmoduleid={_moduleId}", added);
        Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
        Assert.Equal("Put", (await Service("admin").GetEventAsync(added.EventId, _moduleId)).Name);
        var response = await Answer(added, true);
        // Same mismatch on the response route: the path id differs from the answered event's id.
        reply = await _host.Client("member").PutAsJsonAsync($"api/EventRegistration/response/{added.EventId + 1000}/{_moduleId}?authmoduleid={_moduleId}", response);
        Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
    }

    [Fact]
    public async Task OtherModulesEventOrOtherOwnerIsRefused()
    {
        // The admin edits every module: naming another one must neither move nor delete this module's event.
        var other = _host.ModuleId("HallOfFame");
        var added = await Add("Stays");
        // The event is sent with another module's id. Read back under this module it keeps its
        // name, so it was neither moved nor renamed.
        await Service("admin").UpdateEventAsync(new Event { EventId = added.EventId, ModuleId = other, Name = "Moved", Description = "", Location = "" });
        Assert.Equal("Stays", (await Service("admin").GetEventAsync(added.EventId, _moduleId))?.Name);
        // The controller deletes by the stored module, so the server service is called as the screens do.
        await _host.WithScope(async sp =>
        {
            // The principal carries the admin's user id and the Admin role. Setting it on the
            // accessor makes the server service see an admin caller without any HTTP request.
            var claims = new[] { new Claim(ClaimTypes.NameIdentifier, UserId("admin").ToString()), new Claim(ClaimTypes.Role, RoleNames.Admin) };
            sp.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(claims, "Test")) };
            // The delete names the other module, and the event survives it (checked below).
            await sp.GetRequiredService<IEventRegistrationService>().DeleteEventAsync(added.EventId, other);
        });
        Assert.Contains(await Service("admin").GetEventsAsync(_moduleId), e => e.EventId == added.EventId);
        // A member answers in their own name only.
        Assert.Null(await Service("member").AddResponseAsync(new Response { EventRegistrationId = added.EventId, ModuleId = _moduleId, OwnerId = UserId("premium"), ResponseType = true }));
        Assert.Empty(await Service("admin").GetEventResponses(added.EventId, _moduleId));
    }

    [Fact]
    public async Task SettingsSaveAndReload()
    {
        // WithScope needs a result, so the lambda returns a dummy 0.
        await _host.WithScope(async sp =>
        {
            var settings = sp.GetRequiredService<ISettingService>();
            var values = await settings.GetModuleSettingsAsync(_moduleId);
            // SetSetting puts the value into the loaded dictionary, and the whole dictionary is
            // saved for this module.
            await settings.UpdateModuleSettingsAsync(settings.SetSetting(values, "SettingName", "Sommerfest"), _moduleId);
            return 0;
        });
        // Reloading in a new scope reads from storage rather than from the instance that wrote the
        // value.
        var reloaded = await _host.WithScope(sp => sp.GetRequiredService<ISettingService>().GetModuleSettingsAsync(_moduleId));
        Assert.Equal("Sommerfest", reloaded["SettingName"]);
    }

    [Fact]
    public async Task ManagerExportsImportsAndSearches()
    {
        var added = await Add("Exported");
        await Answer(added, true);
        var module = new Oqtane.Models.Module { ModuleId = _moduleId };
        var (content, found) = await _host.WithScope(async sp =>
        {
            // ActivatorUtilities builds the manager, filling its constructor from the scope's
            // services.
            var manager = ActivatorUtilities.CreateInstance<EventRegistrationManager>(sp);
            var content = manager.ExportModule(module);
            // Importing the export back into the same module adds copies rather than replacing
            // rows, so "Exported" appears twice afterwards.
            manager.ImportModule(module, content, "1.0.17");
            // DateTime.MinValue as the since-date makes the search cover every event of the
            // module.
            return (content, await manager.GetSearchContentsAsync(new Oqtane.Models.PageModule { ModuleId = _moduleId }, DateTime.MinValue));
        });
        // The exported JSON includes the answered response, not only the event fields.
        Assert.Contains("\"ResponseType\":true", content);
        var copies = (await Service("admin").GetEventsAsync(_moduleId)).Where(e => e.Name == "Exported").ToList();
        Assert.Equal(2, copies.Count);
        // Both the original and the copy keep location, description and date exactly.
        Assert.All(copies, c => Assert.Equal(("Aula", "<p>Apéro</p>", added.EventDate), (c.Location, c.Description, c.EventDate)));
        Assert.Contains(found, s => s.Title == "Exported");
    }
}
