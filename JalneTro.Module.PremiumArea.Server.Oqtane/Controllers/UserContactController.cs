/*
 * Lets a module's viewers search users and send a message to one of them. Both calls go to
 * IUserContactService after the moduleid is parsed and authorized, and a refusal sets 403 without
 * writing a log entry.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Oqtane.Controllers;
using Oqtane.Infrastructure;
using Oqtane.Models;
using Oqtane.Shared;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalneTro.Module.PremiumArea.Services;

namespace JalneTro.Module.PremiumArea.Controllers
{
    [Route("api/[controller]")]
    public class UserContactController : ModuleControllerBase
    {
        private readonly IUserContactService _service;

        public UserContactController(IUserContactService service, ILogManager logger, IHttpContextAccessor accessor) : base(logger, accessor)
        {
            _service = service;
        }

        /// <summary>
        /// The search text comes from the route segment; when refused, the action returns null with
        /// 403, and otherwise the service's result is passed back unchanged.
        /// </summary>
        [HttpGet("search/{query}")]
        [Authorize(Policy = "ViewModule")]
        public async Task<IEnumerable<User>> Search(string query, string moduleid)
        {
            if (int.TryParse(moduleid, out int moduleId) && IsAuthorizedEntityId(EntityNames.Module, moduleId))
            {
                return await _service.SearchUsersAsync(query, moduleId);
            }
            else
            {
                HttpContext.Response.StatusCode = 403;
                return null;
            }
        }

        /// <summary>
        /// None of the parameters is marked FromBody, so recipientId, message and moduleid are
        /// bound from request values rather than a JSON body.
        /// </summary>
        [HttpPost("send")]
        [Authorize(Policy = "ViewModule")]
        public async Task Send(int recipientId, string message, string moduleid)
        {
            // An unparseable or unauthorized moduleid stops the request before the message reaches
            // the service.
            if (int.TryParse(moduleid, out int moduleId) && IsAuthorizedEntityId(EntityNames.Module, moduleId))
            {
                await _service.SendMessageAsync(recipientId, message, moduleId);
            }
            else
            {
                HttpContext.Response.StatusCode = 403;
            }
        }
    }
}
