using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using JalneTro.Module.EventRegistration.Manager;
using JalneTro.Module.EventRegistration.Models;
using JalneTro.Module.EventRegistration.Services;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Services;
using Xunit;

/// <summary>
/// EventRegistration's jobs through its client service against the host: controller, server
/// service, repository and SQLite in one path.
/// </summary>
public class EventRegistrationTests : IClassFixture<HostFixture>
{
    private readonly HostFixture _host;
    private readonly int _moduleId;

    public EventRegistrationTests(HostFixture host)
    {
        _host = host;
        _moduleId = host.ModuleId("EventRegistration");
    }

    private EventRegistrationService Service(string user) => new EventRegistrationService(_host.Client(user), _host.SiteState);

    private Task<Event> Add(string name) =>
        Service("admin").AddEventAsync(new Event { ModuleId = _moduleId, Name = name, Description = "<p>Apéro</p>", EventDate = new DateTime(2030, 5, 1, 18, 0, 0, DateTimeKind.Utc), Location = "Aula" });

    [Fact]
    public async Task ListIsSortedByName()
    {
        await Add("Sort Z");
        await Add("Sort A");
        var names = (await Service("member").GetEventsAsync(_moduleId)).Select(e => e.Name).ToList();
        Assert.Equal(names.OrderBy(n => n).ToList(), names);
        Assert.Contains("Sort A", names);
    }

    [Fact]
    public async Task AddEditDelete()
    {
        var added = await Add("Before");
        added.Name = "After";
        added.Location = "Mensa";
        await Service("admin").UpdateEventAsync(added);
        var read = await Service("admin").GetEventAsync(added.EventId, _moduleId);
        Assert.Equal(("After", "Mensa", "<p>Apéro</p>", added.EventDate), (read.Name, read.Location, read.Description, read.EventDate));
        await Service("admin").DeleteEventAsync(added.EventId, _moduleId);
        Assert.DoesNotContain(await Service("admin").GetEventsAsync(_moduleId), e => e.EventId == added.EventId);
    }

    [Fact]
    public async Task DetailsOverHttpCarryEventAndCallersResponse()
    {
        var added = await Add("Details");
        var (first, none) = await Service("member").GetEventDetails(added.EventId, _moduleId);
        Assert.Equal("Details", first.Name);
        Assert.Null(none);
        await Service("member").AddResponseAsync(new Response { EventRegistrationId = added.EventId, ModuleId = _moduleId, OwnerId = MemberId(), ResponseType = true });
        var (evt, response) = await Service("member").GetEventDetails(added.EventId, _moduleId);
        Assert.Equal(("Details", true), (evt.Name, response.ResponseType));
    }

    [Fact]
    public async Task AcceptThenDeclineUpdatesOneResponseAndNotifies()
    {
        var added = await Add("Answer");
        var member = Service("member");
        var notifications = Notifications();
        var response = await member.AddResponseAsync(new Response { EventRegistrationId = added.EventId, ModuleId = _moduleId, OwnerId = MemberId(), ResponseType = true });
        response.ResponseType = false;
        await member.UpdateResponseAsync(response);
        var responses = await Service("admin").GetEventResponses(added.EventId, _moduleId);
        Assert.False(Assert.Single(responses).ResponseType);
        Assert.Equal(notifications + 2, Notifications());
    }

    [Fact]
    public async Task ResponsesAreForEditorsOnly()
    {
        var added = await Add("Responses");
        Assert.Empty(await Service("member").GetEventResponses(added.EventId, _moduleId));
        var reply = await _host.Client("member").GetAsync($"api/EventRegistration/responses/{added.EventId}/{_moduleId}?authmoduleid={_moduleId}");
        Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
    }

    [Fact]
    public async Task MemberCannotAddEvent()
    {
        Assert.Null(await Service("member").AddEventAsync(new Event { ModuleId = _moduleId, Name = "Member", Description = "", Location = "" }));
        Assert.DoesNotContain(await Service("admin").GetEventsAsync(_moduleId), e => e.Name == "Member");
    }

    [Fact]
    public async Task PutWithOtherIdIsRefused()
    {
        var added = await Add("Put");
        added.Name = "Changed";
        var reply = await _host.Client("admin").PutAsJsonAsync($"api/EventRegistration/{added.EventId + 1000}?authmoduleid={_moduleId}", added);
        Assert.Equal(HttpStatusCode.Forbidden, reply.StatusCode);
        Assert.Equal("Put", (await Service("admin").GetEventAsync(added.EventId, _moduleId)).Name);
    }

    [Fact]
    public async Task SettingsSaveAndReload()
    {
        await _host.WithScope(async sp =>
        {
            var settings = sp.GetRequiredService<ISettingService>();
            var values = await settings.GetModuleSettingsAsync(_moduleId);
            await settings.UpdateModuleSettingsAsync(settings.SetSetting(values, "SettingName", "Sommerfest"), _moduleId);
            return 0;
        });
        var reloaded = await _host.WithScope(sp => sp.GetRequiredService<ISettingService>().GetModuleSettingsAsync(_moduleId));
        Assert.Equal("Sommerfest", reloaded["SettingName"]);
    }

    [Fact]
    public async Task ManagerExportsImportsAndSearches()
    {
        var added = await Add("Exported");
        await Service("member").AddResponseAsync(new Response { EventRegistrationId = added.EventId, ModuleId = _moduleId, OwnerId = MemberId(), ResponseType = true });
        var module = new Oqtane.Models.Module { ModuleId = _moduleId };
        var (content, found) = await _host.WithScope(async sp =>
        {
            var manager = ActivatorUtilities.CreateInstance<EventRegistrationManager>(sp);
            var content = manager.ExportModule(module);
            manager.ImportModule(module, content, "1.0.17");
            var found = await manager.GetSearchContentsAsync(new Oqtane.Models.PageModule { ModuleId = _moduleId }, DateTime.MinValue);
            return (content, found);
        });
        Assert.Contains("\"ResponseType\":true", content);
        var copies = (await Service("admin").GetEventsAsync(_moduleId)).Where(e => e.Name == "Exported").ToList();
        Assert.Equal(2, copies.Count);
        Assert.All(copies, c => Assert.Equal(("Aula", added.EventDate), (c.Location, c.EventDate)));
        Assert.Contains(found, s => s.Title == "Exported");
    }
}
