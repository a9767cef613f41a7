/*
 * Serves create, read, update and delete endpoints for a module's PremiumArea items, passing each
 * call to IPremiumAreaService. Fetching or deleting by id loads the item first and authorizes
 * against the ModuleId stored on it. Listing authorizes against the moduleid parameter, and
 * creating or updating against the ModuleId in the posted body. Writes require the EditModule
 * policy and reads ViewModule. Every refusal logs a security error and answers 403, with a null
 * body where a value is expected.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Oqtane.Controllers;
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Models;
using Oqtane.Shared;
using JalneTro.Module.PremiumArea.Services;
using JalneTro.Module.PremiumArea.Models;

namespace JalneTro.Module.PremiumArea.Controllers
{
    [Route("api/[controller]")]
    public class PremiumAreaController : ModuleControllerBase
    {
        private readonly IPremiumAreaService _PremiumAreaService;

        public PremiumAreaController(IPremiumAreaService PremiumAreaService, ILogManager logger, IHttpContextAccessor accessor) : base(logger, accessor)
        {
            _PremiumAreaService = PremiumAreaService;
        }

        // GET: api/<controller>?moduleid=x
        [HttpGet]
        [Authorize(Policy = "ViewModule")]
        public async Task<IEnumerable<Models.PremiumArea>> Get(string moduleid)
        {
            int ModuleId;
            // A non-numeric moduleid fails TryParse and lands in the 403 branch before any
            // permission check.
            if (int.TryParse(moduleid, out ModuleId) && IsAuthorizedEntityId(EntityNames.Module, ModuleId))
            {
                return await _PremiumAreaService.GetPremiumAreasAsync(ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Get Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = 403;
                return null;
            }
        }

        // GET api/<controller>/5/x
        [HttpGet("{id}/{moduleid}")]
        [Authorize(Policy = "ViewModule")]
        public async Task<Models.PremiumArea> Get(int id, int moduleid)
        {
            // The fetch runs before authorization, and the check uses the ModuleId stored on the
            // item rather than the route's moduleid. A missing item also yields 403 rather than
            // 404.
            Models.PremiumArea PremiumArea = await _PremiumAreaService.GetPremiumAreaAsync(id, moduleid);
            if (PremiumArea != null && IsAuthorizedEntityId(EntityNames.Module, PremiumArea.ModuleId))
            {
                return PremiumArea;
            }
            else
            {
                // Logs the requested ids even when no item exists for them.
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Get Attempt {PremiumAreaId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = 403;
                return null;
            }
        }

        // POST api/<controller>
        [HttpPost]
        [Authorize(Policy = "EditModule")]
        public async Task<Models.PremiumArea> Post([FromBody] Models.PremiumArea PremiumArea)
        {
            // An invalid model is refused with 403 just like an unauthorized one, and the body's
            // ModuleId decides which module's permission is checked.
            if (ModelState.IsValid && IsAuthorizedEntityId(EntityNames.Module, PremiumArea.ModuleId))
            {
                // The parameter variable is reused to hold the service's result, so the single
                // return below serves both branches.
                PremiumArea = await _PremiumAreaService.AddPremiumAreaAsync(PremiumArea);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Post Attempt {PremiumArea}", PremiumArea);
                HttpContext.Response.StatusCode = 403;
                PremiumArea = null;
            }
            return PremiumArea;
        }

        // PUT api/<controller>/5
        [HttpPut("{id}")]
        [Authorize(Policy = "EditModule")]
        public async Task<Models.PremiumArea> Put(int id, [FromBody] Models.PremiumArea PremiumArea)
        {
            // The route id must match the body's PremiumAreaId; PUT /3 with PremiumAreaId 4
            // returns 403 and null.
            if (ModelState.IsValid && PremiumArea.PremiumAreaId == id && IsAuthorizedEntityId(EntityNames.Module, PremiumArea.ModuleId))
            {
                PremiumArea = await _PremiumAreaService.UpdatePremiumAreaAsync(PremiumArea);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Put Attempt {PremiumArea}", PremiumArea);
                HttpContext.Response.StatusCode = 403;
                PremiumArea = null;
            }
            return PremiumArea;
        }

        // DELETE api/<controller>/5/x
        [HttpDelete("{id}/{moduleid}")]
        [Authorize(Policy = "EditModule")]
        public async Task Delete(int id, int moduleid)
        {
            // Uses the same fetch-then-check order as Get: the stored ModuleId, not the route's
            // moduleid, is both authorized and passed to the delete.
            Models.PremiumArea PremiumArea = await _PremiumAreaService.GetPremiumAreaAsync(id, moduleid);
            if (PremiumArea != null && IsAuthorizedEntityId(EntityNames.Module, PremiumArea.ModuleId))
            {
                await _PremiumAreaService.DeletePremiumAreaAsync(id, PremiumArea.ModuleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Delete Attempt {PremiumAreaId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = 403;
            }
        }
    }
}
