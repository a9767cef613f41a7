/*
 * Provides create, read, update and delete for premium area records, each guarded by module
 * permissions taken from the current request. Reads need View and writes need Edit on the module.
 * Every call that works on an existing record also checks that its ModuleId matches the module
 * being authorized against. A refused call is logged as a security error and returns null or, for
 * delete, completes without change.
 */
using Microsoft.AspNetCore.Http;
using Oqtane.Infrastructure;
using Oqtane.Modules;
using Oqtane.Models;
using Oqtane.Repository;
using Oqtane.Security;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalneTro.Module.PremiumArea.Repository;
using JalneTro.Module.PremiumArea.Models;
using Oqtane.Enums;
using Oqtane.Shared;

namespace JalneTro.Module.PremiumArea.Services
{
    public class ServerPremiumAreaService : IPremiumAreaService
    {
        private readonly IPremiumAreaRepository _PremiumAreaRepository;
        private readonly IUserPermissions _userPermissions;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        /// <summary>
        /// Taken from the tenant manager at construction; its SiteId is the site that every
        /// permission check uses.
        /// </summary>
        private readonly Alias _alias;

        public ServerPremiumAreaService(IPremiumAreaRepository PremiumAreaRepository, IUserPermissions userPermissions, ITenantManager tenantManager, ILogManager logger, IHttpContextAccessor accessor)
        {
            _PremiumAreaRepository = PremiumAreaRepository;
            _userPermissions = userPermissions;
            _logger = logger;
            _accessor = accessor;
            _alias = tenantManager.GetAlias();
        }

        /// <summary>
        /// Unauthorized callers get null, not an empty list, so clients must handle both results.
        /// </summary>
        public Task<List<PremiumArea.Models.PremiumArea>> GetPremiumAreasAsync(int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                return Task.FromResult(_PremiumAreaRepository.GetPremiumAreas(ModuleId).ToList());
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<List<PremiumArea.Models.PremiumArea>>(null);
            }
        }

        /// <summary>
        /// A missing record also fails the ModuleId comparison, so an unknown id is logged as an
        /// unauthorized attempt and returns null.
        /// </summary>
        public Task<PremiumArea.Models.PremiumArea> GetPremiumAreaAsync(int PremiumAreaId, int ModuleId)
        {
            var PremiumArea = _PremiumAreaRepository.GetPremiumArea(PremiumAreaId);
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View) && PremiumArea?.ModuleId == ModuleId)
            {
                return Task.FromResult(PremiumArea);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Get Attempt {PremiumAreaId} {ModuleId}", PremiumAreaId, ModuleId);
                return Task.FromResult<PremiumArea.Models.PremiumArea>(null);
            }
        }

        /// <summary>
        /// Permission is checked against the ModuleId carried by the incoming object, because
        /// nothing has been stored yet.
        /// </summary>
        public Task<PremiumArea.Models.PremiumArea> AddPremiumAreaAsync(PremiumArea.Models.PremiumArea PremiumArea)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, PremiumArea.ModuleId, PermissionNames.Edit))
            {
                // The entity the repository returns replaces the argument, so the caller receives
                // the stored version.
                PremiumArea = _PremiumAreaRepository.AddPremiumArea(PremiumArea);
                _logger.Log(LogLevel.Information, this, LogFunction.Create, "PremiumArea Added {PremiumArea}", PremiumArea);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Add Attempt {PremiumArea}", PremiumArea);
                PremiumArea = null;
            }
            return Task.FromResult(PremiumArea);
        }

        /// <summary>
        /// Edit is checked for the incoming ModuleId, and the stored record must already belong to
        /// that module. This stops a record in one module from being rewritten through permissions
        /// held on another. A missing record also fails the check.
        /// </summary>
        public Task<PremiumArea.Models.PremiumArea> UpdatePremiumAreaAsync(PremiumArea.Models.PremiumArea PremiumArea)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, PremiumArea.ModuleId, PermissionNames.Edit) && _PremiumAreaRepository.GetPremiumArea(PremiumArea.PremiumAreaId, false)?.ModuleId == PremiumArea.ModuleId)
            {
                PremiumArea = _PremiumAreaRepository.UpdatePremiumArea(PremiumArea);
                _logger.Log(LogLevel.Information, this, LogFunction.Update, "PremiumArea Updated {PremiumArea}", PremiumArea);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Update Attempt {PremiumArea}", PremiumArea);
                PremiumArea = null;
            }
            return Task.FromResult(PremiumArea);
        }

        /// <summary>
        /// Follows the same rule as update: the caller needs Edit on ModuleId and the stored record
        /// must be in that module. Otherwise nothing is deleted and the attempt is logged.
        /// </summary>
        public Task DeletePremiumAreaAsync(int PremiumAreaId, int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit) && _PremiumAreaRepository.GetPremiumArea(PremiumAreaId, false)?.ModuleId == ModuleId)
            {
                _PremiumAreaRepository.DeletePremiumArea(PremiumAreaId);
                _logger.Log(LogLevel.Information, this, LogFunction.Delete, "PremiumArea Deleted {PremiumAreaId}", PremiumAreaId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized PremiumArea Delete Attempt {PremiumAreaId} {ModuleId}", PremiumAreaId, ModuleId);
            }
            return Task.CompletedTask;
        }
    }
}
