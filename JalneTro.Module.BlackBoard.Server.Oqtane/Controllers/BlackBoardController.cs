/*
 * Exposes board entries over HTTP for one module instance: list, single read, create, update and
 * delete. Each action first passes the framework's View or Edit policy, then checks that the
 * module id it acts on is the one the request was authorized for, and only then calls
 * IBlackBoardService, which checks permissions again on the server. A failed check is logged as a
 * security error and answered with status 403 and a null body.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Oqtane.Controllers;
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Shared;
using JalneTro.Module.BlackBoard.Services;

namespace JalneTro.Module.BlackBoard.Controllers
{
    [Route("api/[controller]")]
    public class BlackBoardController : ModuleControllerBase
    {
        private readonly IBlackBoardService _BlackBoardService;

        public BlackBoardController(IBlackBoardService BlackBoardService, ILogManager logger, IHttpContextAccessor accessor) : base(logger, accessor)
        {
            _BlackBoardService = BlackBoardService;
        }

        // GET: api/<controller>?moduleid=x
        [HttpGet]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<IEnumerable<Models.BlackBoard>> Get(string moduleid)
        {
            // A non-numeric moduleid fails TryParse and gets 403, the same as a denied module.
            if (int.TryParse(moduleid, out int moduleId) && IsAuthorizedEntityId(EntityNames.Module, moduleId))
            {
                // The service may itself return null if it refuses the read.
                return await _BlackBoardService.GetBlackBoardsAsync(moduleId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Get Attempt {ModuleId}", moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        // GET api/<controller>/x/y
        [HttpGet("{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<Models.BlackBoard> Get(int id, int moduleid)
        {
            // The check uses the module id stored with the entry, not the one the caller sent.
            Models.BlackBoard BlackBoard = await _BlackBoardService.GetBlackBoardAsync(id, moduleid);
            // A null entry, whether it is missing or was refused by the service, gets 403 rather
            // than 404.
            if (BlackBoard != null && IsAuthorizedEntityId(EntityNames.Module, BlackBoard.ModuleId))
            {
                return BlackBoard;
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Get Attempt {BlackBoardId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                return null;
            }
        }

        // POST api/<controller>
        [HttpPost]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Models.BlackBoard> Post([FromBody] Models.BlackBoard BlackBoard)
        {
            // The module id comes from the posted body, so it must name the module the request was
            // authorized for.
            if (ModelState.IsValid && IsAuthorizedEntityId(EntityNames.Module, BlackBoard.ModuleId))
            {
                // The returned entry is the one the repository saved, with the new BlackBoardId
                // that Entity Framework filled in.
                BlackBoard = await _BlackBoardService.AddBlackBoardAsync(BlackBoard);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Post Attempt {BlackBoard}", BlackBoard);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                BlackBoard = null;
            }
            return BlackBoard;
        }

        // PUT api/<controller>/5
        [HttpPut("{id}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task<Models.BlackBoard> Put(int id, [FromBody] Models.BlackBoard BlackBoard)
        {
            // The route id must equal the body's BlackBoardId; for example, PUT /5 with
            // BlackBoardId 6 is refused with 403 before anything is saved.
            if (ModelState.IsValid && BlackBoard.BlackBoardId == id && IsAuthorizedEntityId(EntityNames.Module, BlackBoard.ModuleId))
            {
                BlackBoard = await _BlackBoardService.UpdateBlackBoardAsync(BlackBoard);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Put Attempt {BlackBoard}", BlackBoard);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                BlackBoard = null;
            }
            return BlackBoard;
        }

        // DELETE api/<controller>/x/y
        [HttpDelete("{id}/{moduleid}")]
        [Authorize(Policy = PolicyNames.EditModule)]
        public async Task Delete(int id, int moduleid)
        {
            // Loads the entry first so a missing entry and a denied module give the same 403.
            var BlackBoard = await _BlackBoardService.GetBlackBoardAsync(id, moduleid);
            if (BlackBoard != null && IsAuthorizedEntityId(EntityNames.Module, BlackBoard.ModuleId))
            {
                // Deletes under the stored module id, so the service's Edit check runs against the
                // entry's own module and not the one given in the route.
                await _BlackBoardService.DeleteBlackBoardAsync(id, BlackBoard.ModuleId);
            }
            else
            {
                // Logs both route values as they were sent, since the entry may not exist.
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Delete Attempt {BlackBoardId} {ModuleId}", id, moduleid);
                HttpContext.Response.StatusCode = (int)HttpStatusCode.Forbidden;
            }
        }
    }
}
