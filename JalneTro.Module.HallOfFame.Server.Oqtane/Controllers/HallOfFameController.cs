/*
 * Serves the REST endpoints for hall-of-fame entries of a module: listing, single lookup, lookup
 * by user, create, update, reporting, report review, delete and image upload. Most data endpoints
 * first confirm that the caller is authorized for the module id in the request and then delegate
 * to IHallOfFameService. When that check fails, they log a security event, set status 403 and
 * return null. Create and update also require the caller to own the entry unless they are an admin
 * or host. Upload does not use the service and writes straight to the web root.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Oqtane.Controllers;
using Oqtane.Enums;
using Oqtane.Extensions;
using Oqtane.Infrastructure;
using Oqtane.Shared;
using JalneTro.Module.HallOfFame.Models;
using JalneTro.Module.HallOfFame.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace JalneTro.Module.HallOfFame.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its "Controller" suffix, giving
    /// the route api/HallOfFame.
    /// </summary>
    [Route("api/[controller]")]
    public class HallOfFameController : ModuleControllerBase
    {
        /// <summary>
        /// Every data endpoint reads and writes entries and reports through this service.
        /// </summary>
        private readonly IHallOfFameService _HallOfFameService;
        /// <summary>
        /// Only Upload uses this, to find WebRootPath.
        /// </summary>
        private readonly IWebHostEnvironment _environment;

        public HallOfFameController(IHallOfFameService HallOfFameService, ILogManager logger, IHttpContextAccessor accessor, IWebHostEnvironment environment) : base(logger, accessor)
        {
            _HallOfFameService = HallOfFameService;
            _environment = environment;
        }

        [HttpGet]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<IEnumerable<Models.HallOfFame>> Get(string moduleid)
        {
            // moduleid arrives as a string, so a non-numeric value fails TryParse and takes the
            // same 403 branch as an unauthorized module.
            if (int.TryParse(moduleid, out int ModuleId) && IsAuthorizedEntityId(EntityNames.Module, ModuleId))
            {
                var list = await _HallOfFameService.GetHallOfFamesAsync(ModuleId);
                // Admins and hosts receive every entry; everyone else gets only entries whose
                // Status is exactly "Published". For example, from entries marked "Published" and
                // "Draft", a plain viewer sees one.
                if (User.IsInRole(RoleNames.Admin) || User.IsInRole(RoleNames.Host))
                {
                    return list;
                }
                else
                {
                    return list.Where(item => item.Status == "Published");
                }
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Get Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        [HttpGet("{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Models.HallOfFame> Get(int id, int moduleid)
        {
            // The entry is loaded first and authorization is checked against its stored ModuleId
            // rather than the route value. A missing entry therefore also gets 403, not 404.
            var HallOfFame = await _HallOfFameService.GetHallOfFameAsync(id, moduleid);
            if (HallOfFame != null && IsAuthorizedEntityId(EntityNames.Module, HallOfFame.ModuleId))
            {
                return HallOfFame;
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Get Attempt {HallOfFameId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        [HttpGet("user/{userid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Models.HallOfFame> GetByUserId(int userid, string moduleid)
        {
            if (int.TryParse(moduleid, out int ModuleId) && IsAuthorizedEntityId(EntityNames.Module, ModuleId))
            {
                var list = await _HallOfFameService.GetHallOfFamesAsync(ModuleId);
                // Returns the first entry for this user in the module, or null if there is none.
                // Unlike the list endpoint, this one does not filter by Status.
                return list.FirstOrDefault(item => item.UserId == userid);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame GetByUserId Attempt {UserId} {ModuleId}", userid, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        [HttpPost]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Models.HallOfFame> Post([FromBody] Models.HallOfFame HallOfFame)
        {
            // Access requires a valid model and authorization for the entry's module. The entry's
            // UserId must also match the caller, unless the caller is an admin or host, who may
            // create entries for other users.
            if (ModelState.IsValid && IsAuthorizedEntityId(EntityNames.Module, HallOfFame.ModuleId) && (HallOfFame.UserId == User.UserId() || User.IsInRole(RoleNames.Admin) || User.IsInRole(RoleNames.Host)))
            {
                // Check if user already has an entry
                var existing = await _HallOfFameService.GetHallOfFamesAsync(HallOfFame.ModuleId);
                // Each user is limited to one entry per module. This is checked by scanning all of
                // the module's entries, and a duplicate is rejected with 400.
                if (existing.Any(e => e.UserId == HallOfFame.UserId))
                {
                    _logger.Log(LogLevel.Error, this, LogFunction.Security, "User {UserId} already has a Hall of Fame entry.", HallOfFame.UserId);
                    HttpContext.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                    return null;
                }

                // The service's return value replaces the posted object, so the caller gets back
                // what was stored.
                HallOfFame = await _HallOfFameService.AddHallOfFameAsync(HallOfFame);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Post Attempt {HallOfFame}", HallOfFame);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                HallOfFame = null;
            }
            return HallOfFame;
        }

        [HttpPut("{id}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Models.HallOfFame> Put(int id, [FromBody] Models.HallOfFame HallOfFame)
        {
            // The route id must equal the id in the body, so one entry's URL cannot be used to
            // write another.
            if (ModelState.IsValid && HallOfFame.HallOfFameId == id && IsAuthorizedEntityId(EntityNames.Module, HallOfFame.ModuleId))
            {
                var existing = await _HallOfFameService.GetHallOfFameAsync(id, HallOfFame.ModuleId);
                // The stored entry must exist in the module and keep the same UserId, so ownership
                // cannot be moved through an update. The caller must also be that owner, an admin
                // or a host.
                if (existing != null && existing.UserId == HallOfFame.UserId && (existing.UserId == User.UserId() || User.IsInRole(RoleNames.Admin) || User.IsInRole(RoleNames.Host)))
                {
                    HallOfFame = await _HallOfFameService.UpdateHallOfFameAsync(HallOfFame);
                }
                else
                {
                    _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Put Attempt by User {UserId} for Entry {HallOfFameId}", HallOfFame.UserId, id);
                    HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                    HallOfFame = null;
                }
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Put Attempt {HallOfFame}", HallOfFame);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                HallOfFame = null;
            }
            return HallOfFame;
        }

        [HttpPut("report/{id}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task Report(int id, [FromQuery] string reason)
        {
            // The module id comes from the request's authorization context (AuthEntityId), not
            // from a parameter.
            var entry = await _HallOfFameService.GetHallOfFameAsync(id, AuthEntityId[EntityNames.Module]);
            if (entry != null && IsAuthorizedEntityId(EntityNames.Module, entry.ModuleId))
            {
                // The reason is passed on as received. If the entry is missing or unauthorized,
                // the method returns without logging or changing the status.
                await _HallOfFameService.ReportAsync(id, entry.ModuleId, reason);
            }
        }

        [HttpGet("reports/{id}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<IEnumerable<HallOfFameReport>> GetReports(int id, string moduleid)
        {
            // Reading reports needs the EditModule policy, unlike filing one, which needs only
            // ViewModule.
            if (int.TryParse(moduleid, out int ModuleId) && IsAuthorizedEntityId(EntityNames.Module, ModuleId))
            {
                return await _HallOfFameService.GetHallOfFameReportsAsync(id, ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame GetReports Attempt {HallOfFameId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        [HttpDelete("report/{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task DeleteReport(int id, int moduleid)
        {
            // Only the module is checked here; the report id is passed to the service with that
            // module id.
            if (IsAuthorizedEntityId(EntityNames.Module, moduleid))
            {
                await _HallOfFameService.DeleteHallOfFameReportAsync(id, moduleid);
            }
        }

        [HttpDelete("{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task Delete(int id, int moduleid)
        {
            // As in Get, the stored entry's ModuleId is checked, and a missing entry is answered
            // with 403.
            var HallOfFame = await _HallOfFameService.GetHallOfFameAsync(id, moduleid);
            if (HallOfFame != null && IsAuthorizedEntityId(EntityNames.Module, HallOfFame.ModuleId))
            {
                await _HallOfFameService.DeleteHallOfFameAsync(id, HallOfFame.ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Delete Attempt {HallOfFameId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            }
        }

        [HttpPost("upload")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<IActionResult> Upload(IFormFile file)
        {
            // Only the ViewModule policy applies here; no module id is checked.
            if (file == null || file.Length == 0)
                return BadRequest("Keine Datei ausgewählt.");

            // The extension is lowercased before comparison, so "Photo.JPEG" yields ".jpeg" and is
            // accepted.
            var extension = Path.GetExtension(file.FileName).ToLower();
            if (extension != ".jpg" && extension != ".jpeg" && extension != ".png")
                return BadRequest("Nur JPG und PNG Dateien sind erlaubt.");

            // The target folder is created on first use.
            var uploadsFolder = Path.Combine(_environment.WebRootPath, "Content", "HallOfFame");
            if (!Directory.Exists(uploadsFolder))
            {
                Directory.CreateDirectory(uploadsFolder);
            }

            // A new GUID replaces the client's file name and keeps only the extension, so two
            // uploads named "a.png" do not collide.
            var fileName = Guid.NewGuid().ToString() + extension;
            var filePath = Path.Combine(uploadsFolder, fileName);

            // FileMode.Create overwrites any existing file at that path.
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            // The URL is built with forward slashes and is relative to the site root, matching the
            // folder under WebRootPath.
            return Ok(new { Url = "/Content/HallOfFame/" + fileName });
        }
    }
}
