/*
 * Server-side implementation of the module's service. Every call checks the current user's module
 * permissions through IUserPermissions, using the site from the tenant alias, and then forwards to
 * the repository. Reads and reporting need View. Deleting entries, listing reports and deleting
 * reports need Edit. Adding or updating needs View plus either ownership of the entry or Edit.
 * Refused calls log a security error and return null or a completed task instead of throwing.
 * Reporting and report deletion keep the entry's IsReported flag in step with whether any reports
 * exist, and image uploads are written under the web root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Oqtane.Enums;
using Oqtane.Extensions;
using Oqtane.Infrastructure;
using Oqtane.Modules;
using Oqtane.Repository;
using Oqtane.Security;
using Oqtane.Shared;
using JalneTro.Module.HallOfFame;
using JalneTro.Module.HallOfFame.Models;
using JalneTro.Module.HallOfFame.Repository;
using Microsoft.AspNetCore.Hosting;
using System.IO;
using System;

namespace JalneTro.Module.HallOfFame.Services
{
    public class ServerHallOfFameService : IHallOfFameService
    {
        private readonly IHallOfFameRepository _HallOfFameRepository;
        private readonly IUserPermissions _userPermissions;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        /// <summary>
        /// The alias is resolved once, when the service is constructed; its SiteId feeds every
        /// permission check.
        /// </summary>
        private readonly Oqtane.Models.Alias _alias;
        private readonly IWebHostEnvironment _environment;

        public ServerHallOfFameService(IHallOfFameRepository HallOfFameRepository, IUserPermissions userPermissions, ITenantManager tenantManager, ILogManager logger, IHttpContextAccessor accessor, IWebHostEnvironment environment)
        {
            _HallOfFameRepository = HallOfFameRepository;
            _userPermissions = userPermissions;
            _logger = logger;
            _accessor = accessor;
            _alias = tenantManager.GetAlias();
            _environment = environment;
        }

        public Task<List<Models.HallOfFame>> GetHallOfFamesAsync(int ModuleId)
        {
            // Unauthorized callers get null rather than an empty list, so callers must handle
            // null.
            if(_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                return Task.FromResult(_HallOfFameRepository.GetHallOfFames(ModuleId).ToList());
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<List<Models.HallOfFame>>(null);
            }
        }

        public Task<Models.HallOfFame> GetHallOfFameAsync(int HallOfFameId, int ModuleId)
        {
            // The entry is loaded first so its ModuleId can be compared. An id belonging to
            // another module yields null even for a user with View on the requested module, and an
            // unknown id yields null as well.
            var HallOfFame = _HallOfFameRepository.GetHallOfFame(HallOfFameId);
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View) && HallOfFame?.ModuleId == ModuleId)
            {
                return Task.FromResult(HallOfFame);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Get Attempt {HallOfFameId} {ModuleId}", HallOfFameId, ModuleId);
                return Task.FromResult<Models.HallOfFame>(null);
            }
        }

        public Task<Models.HallOfFame> GetHallOfFameByUserIdAsync(int UserId, int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                // GetHallOfFames orders newest first, so a user with several entries gets the most
                // recent one; the result is null when the user has none.
                return Task.FromResult(_HallOfFameRepository.GetHallOfFames(ModuleId).FirstOrDefault(item => item.UserId == UserId));
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame GetByUserId Attempt {UserId} {ModuleId}", UserId, ModuleId);
                return Task.FromResult<Models.HallOfFame>(null);
            }
        }

        public Task<Models.HallOfFame> AddHallOfFameAsync(Models.HallOfFame HallOfFame)
        {
            // Requires View plus either the entry naming the current user as owner or Edit. For
            // example, a View-only user may add an entry whose UserId is their own but not one for
            // another user.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, HallOfFame.ModuleId, PermissionNames.View) && (HallOfFame.UserId == _accessor.HttpContext.User.UserId() || _userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, HallOfFame.ModuleId, PermissionNames.Edit)))
            {
                HallOfFame = _HallOfFameRepository.AddHallOfFame(HallOfFame);
                _logger.Log(LogLevel.Information, this, LogFunction.Create, "HallOfFame Added {HallOfFame}", HallOfFame);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Add Attempt {HallOfFame}", HallOfFame);
                HallOfFame = null;
            }
            return Task.FromResult(HallOfFame);
        }

        public Task<Models.HallOfFame> UpdateHallOfFameAsync(Models.HallOfFame HallOfFame)
        {
            // The stored row is read without tracking. Module membership and ownership are judged
            // from its stored ModuleId and UserId, not from the incoming object's UserId.
            var stored = _HallOfFameRepository.GetHallOfFame(HallOfFame.HallOfFameId, false);
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, HallOfFame.ModuleId, PermissionNames.View) && stored?.ModuleId == HallOfFame.ModuleId && (stored.UserId == _accessor.HttpContext.User.UserId() || _userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, HallOfFame.ModuleId, PermissionNames.Edit)))
            {
                HallOfFame = _HallOfFameRepository.UpdateHallOfFame(HallOfFame);
                _logger.Log(LogLevel.Information, this, LogFunction.Update, "HallOfFame Updated {HallOfFame}", HallOfFame);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Update Attempt {HallOfFame}", HallOfFame);
                HallOfFame = null;
            }
            return Task.FromResult(HallOfFame);
        }

        public Task DeleteHallOfFameAsync(int HallOfFameId, int ModuleId)
        {
            // Requires Edit, and the entry must belong to the given module. An unknown id fails
            // the module check and is logged as unauthorized.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit) && _HallOfFameRepository.GetHallOfFame(HallOfFameId)?.ModuleId == ModuleId)
            {
                _HallOfFameRepository.DeleteHallOfFame(HallOfFameId);
                _logger.Log(LogLevel.Information, this, LogFunction.Delete, "HallOfFame Deleted {HallOfFameId}", HallOfFameId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Delete Attempt {HallOfFameId} {ModuleId}", HallOfFameId, ModuleId);
            }
            return Task.CompletedTask;
        }

        public Task ReportAsync(int HallOfFameId, int ModuleId, string reason)
        {
            // Any user with View may report an entry of this module.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View) && _HallOfFameRepository.GetHallOfFame(HallOfFameId)?.ModuleId == ModuleId)
            {
                // Each call stores a new report row, so reporting the same entry twice gives two
                // reports.
                var report = new HallOfFameReport
                {
                    HallOfFameId = HallOfFameId,
                    Reason = reason
                };
                _HallOfFameRepository.AddHallOfFameReport(report);
                
                // The entry is reloaded after the report is saved. The flag is written only when
                // it is not already set, so a second report causes no entry update.
                var item = _HallOfFameRepository.GetHallOfFame(HallOfFameId);
                if (item != null && !item.IsReported)
                {
                    item.IsReported = true;
                    // UpdateHallOfFame writes the whole entry back, including Description with
                    // tabs already replaced by GetHallOfFame.
                    _HallOfFameRepository.UpdateHallOfFame(item);
                }

                _logger.Log(LogLevel.Information, this, LogFunction.Update, "HallOfFame Reported {HallOfFameId}", HallOfFameId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Report Attempt {HallOfFameId} {ModuleId}", HallOfFameId, ModuleId);
            }
            return Task.CompletedTask;
        }

        public Task<List<HallOfFameReport>> GetHallOfFameReportsAsync(int HallOfFameId, int ModuleId)
        {
            // Reports are visible only with Edit and only for an entry of the given module; the
            // result is newest first.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit) && _HallOfFameRepository.GetHallOfFame(HallOfFameId)?.ModuleId == ModuleId)
            {
                return Task.FromResult(_HallOfFameRepository.GetHallOfFameReports(HallOfFameId).ToList());
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Get Reports Attempt {HallOfFameId} {ModuleId}", HallOfFameId, ModuleId);
                return Task.FromResult<List<HallOfFameReport>>(null);
            }
        }

        public Task DeleteHallOfFameReportAsync(int HallOfFameReportId, int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit))
            {
                // The report is read before deletion to learn which entry it belongs to, since
                // that entry's flag must be rechecked afterwards.
                var report = _HallOfFameRepository.GetHallOfFameReport(HallOfFameReportId);
                if (report != null)
                {
                    int itemId = report.HallOfFameId;
                    _HallOfFameRepository.DeleteHallOfFameReport(HallOfFameReportId);

                    // Check if any reports remain
                    var remaining = _HallOfFameRepository.GetHallOfFameReports(itemId).Any();
                    // IsReported is cleared only when the last report goes. With two reports,
                    // deleting one leaves the flag set and deleting the second clears it.
                    if (!remaining)
                    {
                        var item = _HallOfFameRepository.GetHallOfFame(itemId);
                        if (item != null)
                        {
                            item.IsReported = false;
                            _HallOfFameRepository.UpdateHallOfFame(item);
                        }
                    }
                }

                _logger.Log(LogLevel.Information, this, LogFunction.Delete, "HallOfFame Report Deleted {HallOfFameReportId}", HallOfFameReportId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized HallOfFame Delete Report Attempt {HallOfFameReportId} {ModuleId}", HallOfFameReportId, ModuleId);
            }
            return Task.CompletedTask;
        }

        public async Task<string> UploadFileAsync(Stream stream, string fileName, int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                // The extension check ignores case: "Photo.PNG" gives ".png" and is accepted,
                // while ".gif" or a name without an extension returns null and nothing is written.
                var ext = Path.GetExtension(fileName).ToLower();
                if (ext != ".jpg" && ext != ".jpeg" && ext != ".png")
                {
                    return null;
                }

                // Files go to Content/HallOfFame under the web root, and the folder is created on
                // first upload.
                string dir = Path.Combine(_environment.WebRootPath, "Content", "HallOfFame");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // A new GUID name with the checked extension keeps the client's file name out of
                // the disk path and makes collisions between uploads practically impossible.
                string newFileName = Guid.NewGuid().ToString() + ext;
                string path = Path.Combine(dir, newFileName);

                // FileMode.Create overwrites an existing file of that name. The using block closes
                // the file before the URL is returned.
                using (var fileStream = new FileStream(path, FileMode.Create))
                {
                    await stream.CopyToAsync(fileStream);
                }

                // Site-relative URL matching the folder above, e.g.
                // /Content/HallOfFame/<guid>.png.
                return "/Content/HallOfFame/" + newFileName;
            }
            // Unauthorized uploads also return null, the same as a rejected extension, and are not
            // logged.
            return null;
        }
    }
}
