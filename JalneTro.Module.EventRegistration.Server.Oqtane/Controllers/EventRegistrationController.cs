/*
 * Exposes events and their responses over HTTP under api/EventRegistration, passing each call to
 * the injected service. Every action follows one pattern: check the input, confirm the module id
 * is authorized for the request, then call the service. On failure it logs a security error, sets
 * status 403 and returns null, or nothing at all for Delete. Reading events and posting or
 * updating responses need view permission on the module, while changing events and listing all
 * responses need edit permission. Where an event is loaded by id, the module id stored on that
 * event is checked rather than the route value.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Oqtane.Infrastructure;
using Oqtane.Controllers;
using Oqtane.Enums;
using Oqtane.Repository;
using Oqtane.Services;
using Oqtane.Shared;
using Oqtane.Models;
using JalneTro.Module.EventRegistration.Models;
using JalneTro.Module.EventRegistration.Repository;
using JalneTro.Module.EventRegistration.Services;

namespace JalneTro.Module.EventRegistration.Controllers
{
    [Route("api/[controller]")]
    public class EventRegistrationController : ModuleControllerBase
    {
        /// <summary>
        /// Single service that every action hands its work to; the controller keeps no other state
        /// of its own.
        /// </summary>
        private readonly IEventRegistrationService _EventRegistrationService;

        /// <summary>
        /// Logger and HTTP context accessor go to the base class, which provides the _logger field
        /// and the IsAuthorizedEntityId check used by every action.
        /// </summary>
        public EventRegistrationController(IEventRegistrationService EventRegistrationService, ILogManager logger, IHttpContextAccessor accessor) : base(logger, accessor)
        {
            _EventRegistrationService = EventRegistrationService;
        }

        // GET: api/<controller>?moduleid=x
        [HttpGet]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<IEnumerable<Event>> Get(string moduleid)
        {
            // moduleid arrives as query text, so a missing or non-numeric value such as "abc"
            // fails TryParse and takes the forbidden branch, as does a number for a module the
            // request is not authorized for.
            if (int.TryParse(moduleid, out int module) && IsAuthorizedEntityId(EntityNames.Module, module))
            {
                return await _EventRegistrationService.GetEventsAsync(module);
            }
            else
            {
                // The raw query value is logged, so a value that failed to parse still shows up in
                // the security log.
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Get Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        // GET api/<controller>/x/y
        [HttpGet("{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Event> Get(int id, int moduleid)
        {
            // The event is loaded before checking, so authorization uses the module id stored on
            // the event; a missing event takes the same branch as an unauthorized one and gives
            // 403, not 404.
            Event Event = await _EventRegistrationService.GetEventAsync(id, moduleid);
            if (Event != null && IsAuthorizedEntityId(EntityNames.Module, Event.ModuleId))
            {
                return Event;
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Get Attempt {EventRegistrationId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        // POST api/<controller>
        [HttpPost]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Event> Post([FromBody] Event EventRegistration)
        {
            // Authorization uses the ModuleId inside the posted body, so the caller needs edit
            // rights on the module the new event names; an invalid model also ends in 403.
            if (ModelState.IsValid && IsAuthorizedEntityId(EntityNames.Module, EventRegistration.ModuleId))
            {
                // The posted object is replaced by what the service returns, and that is what goes
                // back to the caller.
                EventRegistration = await _EventRegistrationService.AddEventAsync(EventRegistration);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Post Attempt {EventRegistration}", EventRegistration);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                EventRegistration = null;
            }
            return EventRegistration;
        }

        // PUT api/<controller>/5
        [HttpPut("{id}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Event> Put(int id, [FromBody] Event EventRegistration) 
        {
            // Route id must equal the body's EventId; for example PUT api/EventRegistration/5 with
            // EventId 6 is refused with 403 before the service is called.
            if (ModelState.IsValid && EventRegistration.EventId == id && IsAuthorizedEntityId(EntityNames.Module, EventRegistration.ModuleId))
            {
                EventRegistration = await _EventRegistrationService.UpdateEventAsync(EventRegistration);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Put Attempt {EventRegistration}", EventRegistration);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                EventRegistration = null;
            }
            return EventRegistration;
        }

        // DELETE api/<controller>/5
        [HttpDelete("{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task Delete(int id, int moduleid)
        {
            // Lookup uses both route values, and the delete then passes the module id from the
            // loaded event, which is the one just authorized.
            var Event = await _EventRegistrationService.GetEventAsync(id, moduleid);
            if (Event != null && IsAuthorizedEntityId(EntityNames.Module, Event.ModuleId))
            {
                await _EventRegistrationService.DeleteEventAsync(id, Event.ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Delete Attempt {EventRegistrationId} {ModuleId}", id, moduleid);
                // No body is returned either way, so failure shows only as the 403 status.
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            }
        }
        
        // GET api/<controller>/details/x/y
        [HttpGet("details/{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<(Event, Response)> GetDetails(int id, int moduleid)
        {
            // The service returns the event and a response together as one tuple; only the event
            // is checked, against its own stored module id.
            var (Event, Response) = await _EventRegistrationService.GetEventDetails(id, moduleid);
            // The response is null while the member has not yet answered; the event alone is enough.
            if (Event != null && IsAuthorizedEntityId(EntityNames.Module, Event.ModuleId))
            {
                return (Event, Response);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Get Attempt {EventRegistrationId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                // Both tuple parts are null on failure, matching the null bodies of the other
                // actions.
                return (null, null);
            }
        }

        // GET api/<controller>/responses/x/y
        [HttpGet("responses/{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<IEnumerable<Response>> GetResponses(int id, int moduleid)
        {
            // Listing responses needs edit permission, and with no event loaded first the route
            // moduleid itself is the value checked.
            if (IsAuthorizedEntityId(EntityNames.Module, moduleid))
            {
                return await _EventRegistrationService.GetEventResponses(id, moduleid);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Response Get Attempt {EventRegistrationId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        // POST api/<controller>/response/x/y
        [HttpPost("response/{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Response> PostResponse(int id, int moduleid, [FromBody] Response Response)
        {
            // The event id in the route must equal the one in the body, as in Put.
            if (ModelState.IsValid && Response.EventRegistrationId == id && IsAuthorizedEntityId(EntityNames.Module, Response.ModuleId))
            {
                // Reached with only view permission on the body's ModuleId, so a viewer of the
                // module can record a response through the service.
                Response = await _EventRegistrationService.AddResponseAsync(Response);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Response Post Attempt {Response}", Response);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                Response = null;
            }
            return Response;
        }

        // PUT api/<controller>/response/x/y
        [HttpPut("response/{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Response> PutResponse(int id, int moduleid, [FromBody] Response Response)
        {
            // Same checks as PostResponse: a valid model, a route id equal to the body's
            // EventRegistrationId, and view permission on the body's ModuleId.
            if (ModelState.IsValid && Response.EventRegistrationId == id && IsAuthorizedEntityId(EntityNames.Module, Response.ModuleId))
            {
                Response = await _EventRegistrationService.UpdateResponseAsync(Response);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized EventRegistration Response Put Attempt {Response}", Response);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                Response = null;
            }
            return Response;
        }
    }
}
