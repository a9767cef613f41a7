/*
 * Serves a module's admin settings over HTTP. GET reads them for a module id given in the query,
 * and POST saves a posted AdminSetting. Both routes first pass the framework's View or Edit
 * policy, then check that the module id is the one the request was authorized for. On a failed
 * check they log a security error, set status 403 and return null.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Oqtane.Controllers;
using Oqtane.Infrastructure;
using Oqtane.Enums;
using Oqtane.Shared;
using JalneTro.Module.AdminModules.Models;
using JalneTro.Module.AdminSettings.Services;

namespace JalneTro.Module.AdminModules.Controllers
{
    /// <summary>
    /// Reads and saves the admin settings (TokenLifetime), checked against the given module id.
    /// </summary>
    [Route("api/[controller]")]
    public class AdminSettingsController : ModuleControllerBase
    {
        private readonly IAdminSettingsService _AdminSettingsService;

        public AdminSettingsController(IAdminSettingsService AdminSettingsService, ILogManager logger, IHttpContextAccessor accessor) : base(logger, accessor)
        {
            _AdminSettingsService = AdminSettingsService;
        }

        // GET api/<controller>?moduleid=x
        [HttpGet]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<AdminSetting> Get(string moduleid)
        {
            int ModuleId;
            // A non-numeric moduleid fails TryParse and takes the same 403 path as a denied
            // module; for example, ?moduleid=abc gets 403.
            if (int.TryParse(moduleid, out ModuleId) && IsAuthorizedEntityId(EntityNames.Module, ModuleId))
            {
                return await _AdminSettingsService.GetAdminSettingsAsync(ModuleId);
            }
            else
            {
                // Logs the raw query value, since a parsed id may not exist.
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminSettings Get Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        // POST api/<controller>
        [HttpPost]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<AdminSetting> Post([FromBody] AdminSetting AdminSetting)
        {
            // The id checked is the one inside the posted body, so a body that names another
            // module is refused.
            if (ModelState.IsValid && IsAuthorizedEntityId(EntityNames.Module, AdminSetting.ModuleId))
            {
                // Returns what the service saved, not the object that was posted.
                AdminSetting = await _AdminSettingsService.SetAdminSettingsAsync(AdminSetting);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized AdminSettings Post Attempt {AdminSetting}", AdminSetting);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                AdminSetting = null;
            }
            return AdminSetting;
        }
    }
}
