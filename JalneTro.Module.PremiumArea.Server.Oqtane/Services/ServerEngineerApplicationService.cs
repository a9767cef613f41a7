/*
 * Controls who may read, create, change and moderate engineer applications for a module, and ties
 * approval to premium membership. Every call reads the current request's principal from the HTTP
 * context. Module Edit permission marks an editor, and the caller's numeric id comes from
 * GetUserId, where -1 means anonymous. Applications in Approved or Published status are open to
 * premium users, whom IsUserPremium detects by role or by a stored expiry through IPremiumService.
 * Approving an application grants its author twelve months of premium, so moderation and
 * membership run through one path.
 */
using JalneTro.Module.PremiumArea.Models;
using JalneTro.Module.PremiumArea.Repository;
using Oqtane.Enums;
using Oqtane.Infrastructure;
using Oqtane.Security;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Oqtane.Shared;
using Oqtane.Models;
using System;
using System.Security.Claims;

namespace JalneTro.Module.PremiumArea.Services
{
    public static class HttpContextExtensions
    {
        /// <summary>
        /// Returns the integer in the NameIdentifier claim (the URI equals
        /// ClaimTypes.NameIdentifier) for an authenticated user. It returns -1 when the context,
        /// user or claim is missing or the claim value isn't an integer, and callers treat -1 as
        /// anonymous.
        /// </summary>
        public static int GetUserId(this HttpContext context)
        {
            if (context?.User?.Identity?.IsAuthenticated == true)
            {
                var nameId = context.User.Claims.FirstOrDefault(item => item.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
                if (nameId != null && int.TryParse(nameId.Value, out int id))
                {
                    return id;
                }
            }
            return -1;
        }
    }

    public class ServerEngineerApplicationService : IEngineerApplicationService
    {
        private readonly IEngineerApplicationRepository _repository;
        private readonly IPremiumService _premiumService;
        private readonly IUserPermissions _userPermissions;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        /// <summary>
        /// Resolved once when the service is constructed; its SiteId scopes every permission check
        /// in the class.
        /// </summary>
        private readonly Alias _alias;

        public ServerEngineerApplicationService(IEngineerApplicationRepository repository, IPremiumService premiumService, IUserPermissions userPermissions, ITenantManager tenantManager, ILogManager logger, IHttpContextAccessor accessor)
        {
            _repository = repository;
            _premiumService = premiumService;
            _userPermissions = userPermissions;
            _logger = logger;
            _accessor = accessor;
            _alias = tenantManager.GetAlias();
        }

        /// <summary>
        /// Editors get every application in the module. Anyone else gets their own applications,
        /// plus all Approved and Published ones if they are premium. An anonymous caller who isn't
        /// premium gets an empty list.
        /// </summary>
        public Task<List<EngineerApplication>> GetApplicationsAsync(int ModuleId)
        {
            var user = _accessor.HttpContext.User;
            if (_userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit))
            {
                return Task.FromResult(_repository.GetEngineerApplications(ModuleId).ToList());
            }
            else
            {
                var currentUserId = _accessor.HttpContext.GetUserId();
                var list = new List<EngineerApplication>();
                if (currentUserId != -1)
                {
                    var userApps = _repository.GetEngineerApplications(ModuleId).Where(a => a.UserId == currentUserId).ToList();
                    list.AddRange(userApps);
                }

                if (IsUserPremium(user))
                {
                    var approved = _repository.GetEngineerApplications(ModuleId, "Approved");
                    var published = _repository.GetEngineerApplications(ModuleId, "Published");
                    list.AddRange(approved.Union(published));
                    // Removes repeats by ApplicationId and keeps the first copy. The caller's own
                    // rows were added first, so a user's own Approved application appears only
                    // once.
                    list = list.GroupBy(a => a.ApplicationId).Select(g => g.First()).ToList();
                }
                return Task.FromResult(list);
            }
        }

        /// <summary>
        /// For non-editors, results come back only for Approved or Published and only when the
        /// caller is premium. Any other status, including the caller's own drafts, yields an empty
        /// list rather than null.
        /// </summary>
        public Task<List<EngineerApplication>> GetApplicationsAsync(int ModuleId, string status)
        {
            var user = _accessor.HttpContext.User;
            if (_userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit))
            {
                return Task.FromResult(_repository.GetEngineerApplications(ModuleId, status).ToList());
            }
            else
            {
                if (status == "Approved" || status == "Published")
                {
                    if (IsUserPremium(user))
                    {
                        return Task.FromResult(_repository.GetEngineerApplications(ModuleId, status).ToList());
                    }
                }
                return Task.FromResult(new List<EngineerApplication>());
            }
        }

        /// <summary>
        /// Returns null for an unknown id or one that belongs to another module. Otherwise the
        /// application is visible to editors, to its owner, or to premium users when its status is
        /// Approved or Published.
        /// </summary>
        public Task<EngineerApplication> GetApplicationAsync(int ApplicationId, int ModuleId)
        {
            var app = _repository.GetEngineerApplication(ApplicationId);
            if (app == null || app.ModuleId != ModuleId) return Task.FromResult<EngineerApplication>(null);

            var user = _accessor.HttpContext.User;
            var currentUserId = _accessor.HttpContext.GetUserId();
            bool isAdmin = _userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit);
            bool isOwner = currentUserId != -1 && app.UserId == currentUserId;
            bool isPublicVisible = (app.Status == "Approved" || app.Status == "Published") && IsUserPremium(user);

            if (isAdmin || isOwner || isPublicVisible)
            {
                return Task.FromResult(app);
            }
            return Task.FromResult<EngineerApplication>(null);
        }

        /// <summary>
        /// Requires a signed-in caller with View permission on the target module, and sets the
        /// author to the caller's id whatever the client sent. Anonymous attempts are logged and
        /// return null, while a missing View permission returns null without a log entry.
        /// </summary>
        public Task<EngineerApplication> AddApplicationAsync(EngineerApplication Application)
        {
            var user = _accessor.HttpContext.User;
            int userId = _accessor.HttpContext.GetUserId();
            if (userId == -1)
            {
                _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Add Attempt (Anonymous)");
                return Task.FromResult<EngineerApplication>(null);
            }

            if (_userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, Application.ModuleId, PermissionNames.View))
            {
                Application.UserId = userId;
                if (string.IsNullOrEmpty(Application.Status))
                    Application.Status = "Draft";
                    
                // Set submitted date if published
                if (Application.Status == "Published")
                {
                    // Self-publishing is stamped as submitted and approved at the same moment,
                    // with no editor step in this path.
                    Application.SubmittedOn = DateTime.UtcNow;
                    Application.ApprovedOn = DateTime.UtcNow;
                }

                Application = _repository.AddEngineerApplication(Application);
                _logger.Log(LogLevel.Information, this, LogFunction.Create, "Application Added {Application}", Application);
                return Task.FromResult(Application);
            }
            return Task.FromResult<EngineerApplication>(null);
        }

        /// <summary>
        /// Only an editor of the stored application's module or its owner may update it. ModuleId
        /// and UserId are copied from the stored record, so an update can't move the application to
        /// another module or reassign its author.
        /// </summary>
        public Task<EngineerApplication> UpdateApplicationAsync(EngineerApplication Application)
        {
            var existing = _repository.GetEngineerApplication(Application.ApplicationId);
            if (existing == null) return Task.FromResult<EngineerApplication>(null);

            var user = _accessor.HttpContext.User;
            var currentUserId = _accessor.HttpContext.GetUserId();
            bool isAdmin = _userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, existing.ModuleId, PermissionNames.Edit);
            bool isOwner = currentUserId != -1 && existing.UserId == currentUserId;
            
            if (isAdmin || isOwner)
            {
                Application.ModuleId = existing.ModuleId;
                Application.UserId = existing.UserId;

                // Owners who aren't editors may only change the status to Published; any other
                // requested status is replaced by the stored one. For example, an owner who sends
                // Approved keeps whatever status was stored, while an editor can set any status.
                if (!isAdmin)
                {
                   if (Application.Status == "Published") {
                       // ??= keeps timestamps that already exist, so republishing doesn't reset
                       // when the application was first submitted or approved.
                       Application.SubmittedOn ??= DateTime.UtcNow;
                       Application.ApprovedOn ??= DateTime.UtcNow;
                   }
                   else {
                       Application.Status = existing.Status; 
                   }
                }

                Application = _repository.UpdateEngineerApplication(Application);
                _logger.Log(LogLevel.Information, this, LogFunction.Update, "Application Updated {Application}", Application);
                return Task.FromResult(Application);
            }
            // Logs the caller id, the owner id and the editor flag for a refused update; the
            // caller receives null.
            _logger.Log(LogLevel.Error, this, LogFunction.Security, "Unauthorized Update Attempt. UserId: {UserId}, AppOwner: {OwnerId}, IsAdmin: {IsAdmin}", currentUserId, existing.UserId, isAdmin);
            return Task.FromResult<EngineerApplication>(null);
        }

        /// <summary>
        /// Deletes only when the record exists in the given module and the caller either edits that
        /// module or owns the record. In every other case it does nothing and completes without an
        /// error or a log entry.
        /// </summary>
        public Task DeleteApplicationAsync(int ApplicationId, int ModuleId)
        {
             var existing = _repository.GetEngineerApplication(ApplicationId);
             var user = _accessor.HttpContext.User;
             var currentUserId = _accessor.HttpContext.GetUserId();
             bool isAdmin = _userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit);
             
             if (existing != null && existing.ModuleId == ModuleId && (isAdmin || existing.UserId == currentUserId))
             {
                 _repository.DeleteEngineerApplication(ApplicationId);
                 _logger.Log(LogLevel.Information, this, LogFunction.Delete, "Application Deleted {Id}", ApplicationId);
             }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Editors only. The status check skips applications that are already Approved, so
        /// repeating the call doesn't grant premium a second time.
        /// </summary>
        public Task ApproveApplicationAsync(int ApplicationId, int ModuleId)
        {
            var user = _accessor.HttpContext.User;
            if (_userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit)) 
            {
                var app = _repository.GetEngineerApplication(ApplicationId);
                if (app != null && app.ModuleId == ModuleId && app.Status != "Approved")
                {
                    app.Status = "Approved";
                    app.ApprovedOn = DateTime.UtcNow;
                    // The application is saved before the grant. GrantPremium then adds 12 months
                    // to the author's membership, counted from the current expiry if it is still
                    // active, and records the application id as the event reference.
                    _repository.UpdateEngineerApplication(app);

                    // Grant Premium (12 Months)
                    _premiumService.GrantPremium(app.UserId, 12, "engineer_application", $"AppId:{app.ApplicationId}");
                    
                    _logger.Log(LogLevel.Information, this, LogFunction.Update, "Application Approved {Id}", ApplicationId);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Editors only. Sets the status to Rejected and saves, leaving ApprovedOn and any premium
        /// already granted unchanged.
        /// </summary>
        public Task RejectApplicationAsync(int ApplicationId, int ModuleId, string Reason)
        {
            var user = _accessor.HttpContext.User;
            if (_userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit)) 
            {
                var app = _repository.GetEngineerApplication(ApplicationId);
                if (app != null && app.ModuleId == ModuleId)
                {
                    app.Status = "Rejected";
                    _repository.UpdateEngineerApplication(app);
                    _logger.Log(LogLevel.Information, this, LogFunction.Update, "Application Rejected {Id}", ApplicationId);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Allowed for editors, or for premium users when the application is Approved or Published.
        /// The record is written back as it was loaded and the report is logged. An unknown id or a
        /// module mismatch ends the call with no effect.
        /// </summary>
        public Task ReportApplicationAsync(int ApplicationId, int ModuleId, string Reason)
        {
            var app = _repository.GetEngineerApplication(ApplicationId);
            if (app == null || app.ModuleId != ModuleId) return Task.CompletedTask;

            var user = _accessor.HttpContext.User;
            bool authorized = false;

            if (_userPermissions.IsAuthorized(user, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit))
            {
                authorized = true;
            }
            else if (IsUserPremium(user))
            {
                if (app.Status == "Approved" || app.Status == "Published")
                {
                    authorized = true;
                }
            }

            if (authorized)
            {
                _repository.UpdateEngineerApplication(app);
                _logger.Log(LogLevel.Information, this, LogFunction.Update, "Application Reported {Id}", ApplicationId);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Anonymous users are never premium. Membership in the Premium Member role answers without
        /// a database read; otherwise the id in the NameIdentifier claim is checked against the
        /// stored expiry.
        /// </summary>
        private bool IsUserPremium(System.Security.Claims.ClaimsPrincipal user)
        {
            if (!user.Identity.IsAuthenticated) return false;
            if (user.IsInRole("Premium Member")) return true;
            
            // Check DB
            int userId = -1;
            var claim = user.Claims.FirstOrDefault(item => item.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
            if (claim != null) int.TryParse(claim.Value, out userId);
            
            return userId != -1 && _premiumService.IsPremium(userId);
        }
    }
}
