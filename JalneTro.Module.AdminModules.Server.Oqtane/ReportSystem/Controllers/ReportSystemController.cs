/*
 * Exposes report records over HTTP and forwards each request to the reporting service after a
 * module-level authorization check. Listing, reading and creating need view permission on the
 * module; updating and deleting need edit permission. A failed check logs a security error, sets
 * 403 and returns null or nothing. The service repeats its own permission checks, so a null body
 * can also come back with the default status when the service rejects the call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;
using Oqtane.Controllers;
using Oqtane.Infrastructure;
using Oqtane.Enums;
using Oqtane.Shared;
using System.Net;
using JalneTro.Module.ReportSystem.Models;
using JalneTro.Module.ReportSystem.Services;

namespace JalneTro.Module.ReportSystem.Controllers
{
    [Route(ControllerRoutes.ApiRoute)]
    public class ReportSystemController : ModuleControllerBase
    {
        private readonly IReportSystemReportingService _reportSystemReportingService;

        public ReportSystemController(IReportSystemReportingService reportSystemReportingService, ILogManager logger, IHttpContextAccessor accessor) : base(logger, accessor)
        {
            _reportSystemReportingService = reportSystemReportingService;
        }

        // GET: api/<controller>?moduleid=x
        [HttpGet]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<IEnumerable<Reporting>> Get(string moduleid)
        {
            // The module id arrives as a string: a non-numeric value such as "abc" fails TryParse
            // and takes the forbidden branch without reaching the service.
            if (int.TryParse(moduleid, out int moduleId) && IsAuthorizedEntityId(EntityNames.Module, moduleId))
            {
                return await _reportSystemReportingService.GetReportsAsync(moduleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Get Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                // Returning null after setting the status sends a 403 with no list.
                return null;
            }
        }

        // GET api/<controller>/get/5/x
        [HttpGet("get/{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Reporting> Get(int id, int moduleid)
        {
            // The report id is not checked here; the service returns null when the report's stored
            // module differs from this module id.
            if (IsAuthorizedEntityId(EntityNames.Module, moduleid))
            {
                return await _reportSystemReportingService.GetReportAsync(id, moduleid);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Get Attempt {Reporting} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        // POST api/<controller>
        [HttpPost]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Reporting> Post([FromBody] Reporting Reporting)
        {
            // An invalid body is logged and rejected with 403 in the same way as a failed
            // authorization. Creating needs only view permission at this layer.
            if (ModelState.IsValid && IsAuthorizedEntityId(EntityNames.Module, Reporting.ModuleId))
            {
                Reporting = await _reportSystemReportingService.CreateReportAsync(Reporting);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Post Attempt {Reporting}", Reporting);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                Reporting = null;
            }
            return Reporting;
        }

        // PUT api/<controller>/5
        [HttpPut("{id}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Reporting> Put(int id, [FromBody] Reporting Reporting)
        {
            // The route id must equal the body's ReportingID, so PUT /5 with ReportingID 6 is
            // rejected with 403 before the service is called.
            if (ModelState.IsValid && Reporting.ReportingID == id && IsAuthorizedEntityId(EntityNames.Module, Reporting.ModuleId))
            {
                Reporting = await _reportSystemReportingService.UpdateReport(Reporting);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Put Attempt {Reporting}", Reporting);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                Reporting = null;
            }
            return Reporting;
        }

        // DELETE api/<controller>/5/x
        [HttpDelete("{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task Delete(int id, int moduleid)
        {
            // The report is loaded before the authorization check so that the check uses its
            // stored ModuleId. A missing report, or one stored under a different module, comes
            // back null and falls into the 403 branch.
            Reporting Reporting = await _reportSystemReportingService.GetReportAsync(id, moduleid);
            if (Reporting != null && IsAuthorizedEntityId(EntityNames.Module, Reporting.ModuleId))
            {
                // The stored ModuleId is passed, not the route value; the two are equal here
                // because the lookup above already required them to match.
                await _reportSystemReportingService.DeleteReportingAsync(id, Reporting.ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Reporting Delete Attempt {ReportingID} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            }
        }
    }
}
