/*
 * Implements IBlackBoardService on the server, between the controller and IBlackBoardRepository.
 * Each method asks IUserPermissions whether the current request's user holds View (for reads) or
 * Edit (for changes) on the module within the current site. It then calls the repository
 * synchronously and wraps the result in a completed task. Successful changes are logged as
 * information.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Models;
using Oqtane.Security;
using Oqtane.Shared;
using JalneTro.Module.BlackBoard.Repository;

namespace JalneTro.Module.BlackBoard.Services
{
    /// <summary>
    /// Reads need View and changes need Edit on the module; a denied call is logged and answers
    /// null.
    /// </summary>
    public class ServerBlackBoardService : IBlackBoardService
    {
        private readonly IBlackBoardRepository _BlackBoardRepository;
        private readonly IUserPermissions _userPermissions;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        private readonly Alias _alias;

        public ServerBlackBoardService(IBlackBoardRepository BlackBoardRepository, IUserPermissions userPermissions, ITenantManager tenantManager, ILogManager logger, IHttpContextAccessor accessor)
        {
            _BlackBoardRepository = BlackBoardRepository;
            _userPermissions = userPermissions;
            _logger = logger;
            _accessor = accessor;
            // The alias, and with it the site id used in every check, is read once when the
            // service is built; the service is registered as transient, so each instance gets the
            // alias of the request that created it.
            _alias = tenantManager.GetAlias();
        }

        public Task<List<Models.BlackBoard>> GetBlackBoardsAsync(int ModuleId)
        {
            // The user checked is the one on the current HTTP request.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                return Task.FromResult(_BlackBoardRepository.GetBlackBoards(ModuleId).ToList());
            }
            _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Get Attempt {ModuleId}", ModuleId);
            return Task.FromResult<List<Models.BlackBoard>>(null);
        }

        public Task<Models.BlackBoard> GetBlackBoardAsync(int BlackBoardId, int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                // The check is on the ModuleId argument, not on the entry's own module; the
                // controller compares the entry's ModuleId afterwards.
                return Task.FromResult(_BlackBoardRepository.GetBlackBoard(BlackBoardId));
            }
            _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Get Attempt {BlackBoardId} {ModuleId}", BlackBoardId, ModuleId);
            return Task.FromResult<Models.BlackBoard>(null);
        }

        public Task<Models.BlackBoard> AddBlackBoardAsync(Models.BlackBoard BlackBoard)
        {
            // The module checked is the one named on the incoming entry.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, BlackBoard.ModuleId, PermissionNames.Edit))
            {
                BlackBoard = _BlackBoardRepository.AddBlackBoard(BlackBoard);
                _logger.Log(LogLevel.Information, this, LogFunction.Create, "BlackBoard Added {BlackBoard}", BlackBoard);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Add Attempt {BlackBoard}", BlackBoard);
                BlackBoard = null;
            }
            return Task.FromResult(BlackBoard);
        }

        public Task<Models.BlackBoard> UpdateBlackBoardAsync(Models.BlackBoard BlackBoard)
        {
            // Checked against the ModuleId in the body; the repository then writes the whole row
            // as given.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, BlackBoard.ModuleId, PermissionNames.Edit))
            {
                BlackBoard = _BlackBoardRepository.UpdateBlackBoard(BlackBoard);
                _logger.Log(LogLevel.Information, this, LogFunction.Update, "BlackBoard Updated {BlackBoard}", BlackBoard);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Update Attempt {BlackBoard}", BlackBoard);
                BlackBoard = null;
            }
            return Task.FromResult(BlackBoard);
        }

        public Task DeleteBlackBoardAsync(int BlackBoardId, int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit))
            {
                // Deletes by id alone; the controller passes the stored module id so that the
                // check matches the entry.
                _BlackBoardRepository.DeleteBlackBoard(BlackBoardId);
                _logger.Log(LogLevel.Information, this, LogFunction.Delete, "BlackBoard Deleted {BlackBoardId}", BlackBoardId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized BlackBoard Delete Attempt {BlackBoardId} {ModuleId}", BlackBoardId, ModuleId);
            }
            // The caller cannot tell whether the delete was allowed; it only gets a completed
            // task.
            return Task.CompletedTask;
        }
    }
}
