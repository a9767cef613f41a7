/*
 * Exposes the module's records over HTTP under api/AdminModules, plus endpoints that list roles,
 * post a user-count request and send mass notifications. Every action uses the same guard: it
 * checks that the request may act on the module the data belongs to, and only then hands the work
 * to the injected IAdminModulesService. When the guard fails, the action logs a security error,
 * sets the response status to 403 and returns null (or nothing, for Delete), so callers get a
 * forbidden reply rather than an exception. Reads need the ViewModule policy and writes need the
 * EditModule policy.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Oqtane.Controllers;
using Oqtane.Infrastructure;
using Oqtane.Models;
using Oqtane.Enums;
using Oqtane.Shared;
using JalneTro.Module.AdminModules.Models;
using JalneTro.Module.AdminModules.Services;

namespace JalneTro.Module.AdminModules.Controllers
{
    [Route("api/[controller]")]
    public class AdminModulesController : ModuleControllerBase
    {
        /// <summary>
        /// Service that does all data and mail work; the controller only validates and authorizes
        /// before delegating to it.
        /// </summary>
        private readonly IAdminModulesService _AdminModulesService;

        public AdminModulesController(IAdminModulesService AdminModulesService, ILogManager logger, IHttpContextAccessor accessor) : base(logger, accessor)
        {
            _AdminModulesService = AdminModulesService;
        }

        // GET api/<controller>?moduleid=x
        [HttpGet]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<IEnumerable<Models.AdminModules>> Get(string moduleid)
        {
            int ModuleId;
            // A moduleid that is not an integer, e.g. "abc", fails TryParse and takes the same 403
            // path as an unauthorized module.
            if (int.TryParse(moduleid, out ModuleId) && IsAuthorizedEntityId(EntityNames.Module, ModuleId))
            {
                return await _AdminModulesService.GetAdminModulessAsync(ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminModules Get Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }


        // GET api/<controller>/get/5/x
        [HttpGet("get/{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Models.AdminModules> Get(int id, int moduleid)
        {
            // The record is loaded first so that authorization uses the ModuleId stored with it;
            // the moduleid from the route is only passed to the service and logged.
            Models.AdminModules AdminModules = await _AdminModulesService.GetAdminModulesAsync(id, moduleid);
            // A missing record also ends in 403, not 404.
            if (AdminModules != null && IsAuthorizedEntityId(EntityNames.Module, AdminModules.ModuleId))
            {
                return AdminModules;
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminModules Get Attempt {AdminModulesId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        // POST api/<controller>
        [HttpPost]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Models.AdminModules> Post([FromBody] Models.AdminModules AdminModules)
        {
            // The ModuleId checked comes from the posted body, so the caller must be authorized
            // for the module the new record names.
            if (ModelState.IsValid && IsAuthorizedEntityId(EntityNames.Module, AdminModules.ModuleId))
            {
                AdminModules = await _AdminModulesService.AddAdminModulesAsync(AdminModules);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminModules Post Attempt {AdminModules}", AdminModules);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                AdminModules = null;
            }
            return AdminModules;
        }


        // PUT api/<controller>/5
        [HttpPut("{id}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Models.AdminModules> Put(int id, [FromBody] Models.AdminModules AdminModules)
        {
            // The id in the body must equal the route id; for example, PUT /5 with AdminModulesId
            // 6 is refused with 403 even when the module is authorized.
            if (ModelState.IsValid && AdminModules.AdminModulesId == id && IsAuthorizedEntityId(EntityNames.Module, AdminModules.ModuleId))
            {
                AdminModules = await _AdminModulesService.UpdateAdminModulesAsync(AdminModules);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminModules Put Attempt {AdminModules}", AdminModules);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                AdminModules = null;
            }
            return AdminModules;
        }

        // DELETE api/<controller>/5/x
        [HttpDelete("{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task Delete(int id, int moduleid)
        {
            // Delete looks the record up first so it can authorize against the stored module
            // rather than the route value.
            Models.AdminModules AdminModules = await _AdminModulesService.GetAdminModulesAsync(id, moduleid);
            if (AdminModules != null && IsAuthorizedEntityId(EntityNames.Module, AdminModules.ModuleId))
            {
                // The stored ModuleId is passed to the service, not the moduleid from the route.
                await _AdminModulesService.DeleteAdminModulesAsync(id, AdminModules.ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminModules Delete Attempt {AdminModulesId} {ModuleId}", id, moduleid);
                // No body is returned in either branch; only the status code tells the caller the
                // delete was refused.
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            }
        }


        /// <summary>
        /// The moduleid arrives as a query string value and goes through the same
        /// parse-and-authorize guard as the list Get.
        /// </summary>
        [HttpGet("roles")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<List<Role>> GetRoles(string moduleid)
        {
            int ModuleId;
            if (int.TryParse(moduleid, out ModuleId) && IsAuthorizedEntityId(EntityNames.Module, ModuleId))
            {
                return await _AdminModulesService.GetRoles(ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminModules Get Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        [HttpPost("roles/{id}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Models.EmailFields> PostUserCount(int id, [FromBody] Models.EmailFields EmailFields)
        {
            // Same three-part guard as Put: a valid model, a body AdminModulesId matching the
            // route id, and authorization for the body's ModuleId. The EmailFields returned by the
            // service becomes the response.
            if (ModelState.IsValid && EmailFields.AdminModulesId == id && IsAuthorizedEntityId(EntityNames.Module, EmailFields.ModuleId))
            {
                return await _AdminModulesService.PostUsercountInRole(EmailFields);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminModules Put Attempt {AdminModules}", EmailFields);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        [HttpPut("send/{id}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Models.EmailFields> PutSendMails(int id, [FromBody] Models.EmailFields EmailFields)
        {
            // Sending is gated exactly like PostUserCount, so mails go out only after all three
            // checks pass; the reply is whatever SendMassNotification returns.
            if (ModelState.IsValid && EmailFields.AdminModulesId == id && IsAuthorizedEntityId(EntityNames.Module, EmailFields.ModuleId))
            {
                return await _AdminModulesService.SendMassNotification(EmailFields);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminModules Put Attempt {AdminModules}", EmailFields);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }
    }
}
