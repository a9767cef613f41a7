/*
 * Implements the module's service on the server. Each call checks the current user's rights on the
 * module, then uses the event, response, user and notification repositories, and logs either the
 * action or a security error. Edit permission governs event changes and the full response list,
 * while View lets a user read events and add or change only their own response. Adding a response
 * and reading, updating or deleting an event also check that the stored event belongs to the given
 * module. The work runs synchronously and is wrapped in completed tasks; refusals return null, and
 * delete returns the same completed task either way.
 */
using Oqtane.Infrastructure;
using Oqtane.Repository;
using Oqtane.Security;
using JalneTro.Module.EventRegistration.Models;
using JalneTro.Module.EventRegistration.Repository;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Oqtane.Models;
using Oqtane.Extensions;
using Oqtane.Enums;
using Oqtane.Shared;

namespace JalneTro.Module.EventRegistration.Services
{
    public class ServerEventRegistrationService : IEventRegistrationService
    {
        private readonly IEventRepository _EventRepository;
        private readonly IResponseRepository _ResponseRepository;
        private readonly INotificationRepository _NotificationRepository;
        private readonly IUserRepository _UserRepository;
        private readonly IUserPermissions _userPermissions;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        private readonly Alias _alias;

        public ServerEventRegistrationService(IEventRepository EventRepository, IResponseRepository ResponseRepository, INotificationRepository NotificationRepository, IUserRepository UserRepository, IUserPermissions userPermissions, ITenantManager tenantManager, ILogManager logger, IHttpContextAccessor accessor)
        {
            _EventRepository = EventRepository;
            _ResponseRepository = ResponseRepository;
            _NotificationRepository = NotificationRepository;
            _UserRepository = UserRepository;
            _userPermissions = userPermissions;
            _logger = logger;
            _accessor = accessor;
            // The alias, and with it the site id used in every check, is resolved once when the
            // service is constructed.
            _alias = tenantManager.GetAlias();
        }

        public Task<Models.Event> AddEventAsync(Models.Event NewEvent)
        {
            // Edit is checked against the ModuleId that the incoming event itself carries.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, NewEvent.ModuleId, PermissionNames.Edit))
            {
                NewEvent = _EventRepository.AddEvent(NewEvent);
                _logger.Log(LogLevel.Information, this, LogFunction.Create, "EventRegistration Added {NewEvent}", NewEvent);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Add Attempt {NewEvent}", NewEvent);
                NewEvent = null;
            }
            return Task.FromResult(NewEvent);
        }

        public Task<Response> AddResponseAsync(Response Response)
        {
            // Three conditions apply: View on the module, the response must belong to the calling
            // user, and the event it points to must exist in the same module. A missing event
            // gives null, which never equals an int, so the add is refused.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, Response.ModuleId, PermissionNames.View)
                && Response.OwnerId == _accessor.HttpContext.User.UserId() && _EventRepository.GetEvent(Response.EventRegistrationId, false)?.ModuleId == Response.ModuleId)
            {
                Response = _ResponseRepository.AddResponse(Response);
                // Reloads the event after the insert so its name can go into the notification
                // subject.
                var evnt = _EventRepository.GetEvent(Response.EventRegistrationId);
                // A ResponseType of true is worded as a registration and false as a cancellation.
                string notificationSubject = Response.ResponseType ? $"Du bist erfolgreich für '{evnt.Name}' Registriert worden." : $"Du hast erfolgreich für '{evnt.Name}' abgesagt.";
                string notificationBody = "Hier kann man die Infos des Events hineinpacken (HTML ist erlaubt)";
                // The notification goes to the current user, whom the check above makes the
                // response owner.
                SendEventResponseNotification(notificationSubject, notificationBody);
                _logger.Log(LogLevel.Information, this, LogFunction.Create, "EventRegistration Added {NewEvent}", Response);
                
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Add Attempt {NewEvent}", Response);
                Response = null;
            }
            return Task.FromResult(Response);
        }

        public Task<Response> UpdateResponseAsync(Response Response)
        {
            // A null result here means either that the permission or owner check failed or that
            // the repository refused a change of owner or module. Both cases end in the same
            // security log entry.
            var updated = _userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, Response.ModuleId, PermissionNames.View)
                && Response.OwnerId == _accessor.HttpContext.User.UserId()
                ? _ResponseRepository.UpdateResponse(Response)
                : null;
            if (updated != null)
            {
                Response = updated;
                var evnt = _EventRepository.GetEvent(Response.EventRegistrationId);
                string notificationSubject = Response.ResponseType ? $"Du bist erfolgreich für '{evnt.Name}' registriert." : $"Du hast erfolgreich für '{evnt.Name}' abgesagt.";
                // Unlike the add path, this notification body carries the event's description.
                string notificationBody = evnt.Description;
                SendEventResponseNotification(notificationSubject, notificationBody);
                _logger.Log(LogLevel.Information, this, LogFunction.Create, "EventRegistration Added {NewEvent}", Response);

            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Add Attempt {NewEvent}", Response);
                Response = null;
            }
            return Task.FromResult(Response);
        }

        public Task DeleteEventAsync(int EventId, int ModuleId)
        {
            // The stored event must sit under the module the caller has Edit on, so Edit on one
            // module cannot delete another module's event.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit) && _EventRepository.GetEvent(EventId, false)?.ModuleId == ModuleId)
            {
                _EventRepository.DeleteEvent(EventId);
                _logger.Log(LogLevel.Information, this, LogFunction.Delete, "Event Deleted {EventId}", EventId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Event Delete Attempt {EventId} {ModuleId}", EventId, ModuleId);
            }
            return Task.CompletedTask;
        }

        public Task<Models.Event> GetEventAsync(int EventId, int ModuleId)
        {
            // The event is loaded before the check. A missing event makes evnt null and the
            // comparison false, so the caller gets null just as for a refusal.
            var evnt = _EventRepository.GetEvent(EventId, true);
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View) && evnt?.ModuleId == ModuleId)
            {
                return Task.FromResult(evnt);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Event Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<Models.Event>(null);
            }
        }

        public Task<(Models.Event Event, Models.Response? Response)> GetEventDetails(int EventId, int ModuleId)
        {
            // The response in the result is null when the current user has not yet answered this
            // event.
            var evnt = _EventRepository.GetEvent(EventId);
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View) && evnt?.ModuleId == ModuleId)
            {
                var response = _ResponseRepository.GetResponse(EventId, _accessor.HttpContext.User.UserId());
                return Task.FromResult((evnt, response));
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Event Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<(Models.Event, Models.Response)>((null, null));
            }
        }

        public Task<List<Response>> GetEventResponses(int EventId, int ModuleId)
        {
            // Only Edit is checked here, but the repository's ModuleId filter still keeps out
            // responses of other modules.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit))
            {
                return Task.FromResult(_ResponseRepository.GetResponses(EventId,  ModuleId).ToList());
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Event Response Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<List<Response>>(null);
            }
        }

        public Task<List<Models.Event>> GetEventsAsync(int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                // Events are returned sorted by name.
                return Task.FromResult(_EventRepository.GetEvents(ModuleId).OrderBy(item => item.Name).ToList());
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Events Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<List<Models.Event>>(null);
            }
        }

        public Task<Models.Event> UpdateEventAsync(Models.Event NewEvent)
        {
            // The module check runs against the stored event, not the incoming one. For example,
            // event 10 stored in module 3 and sent with ModuleId 4 by an editor of module 4
            // compares 3 with 4 and is refused.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, NewEvent.ModuleId, PermissionNames.Edit) && _EventRepository.GetEvent(NewEvent.EventId, false)?.ModuleId == NewEvent.ModuleId)
            {
                NewEvent = _EventRepository.UpdateEvent(NewEvent);
                _logger.Log(LogLevel.Information, this, LogFunction.Update, "Event Updated {NewEvent}", NewEvent);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Event Update Attempt {NewEvent}", NewEvent);
                NewEvent = null;
            }
            return Task.FromResult(NewEvent);
        }

        private void SendEventResponseNotification(string subject, string body)
        {
            // Looks up the current user by id and stores a site notification for that user through
            // the notification repository.
            User user = _UserRepository.GetUser(_accessor.HttpContext.User.UserId());
            var notification = new Notification(_alias.SiteId, user, subject, body);
            _NotificationRepository.AddNotification(notification);
        }
    }
}
