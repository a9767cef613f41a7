/*
 * Guards reading and writing the shared admin settings with Oqtane module permissions: View to
 * read and Edit to write. Both are checked for the current HTTP user on the site of the alias
 * captured at construction. Permitted calls go to IAdminSettingsRepository, which reads or writes
 * the settings file. Denied calls log a security error and return null.
 */
using JalneTro.Module.AdminModules.Repository;
using JalneTro.Module.AdminModules.Models;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Oqtane.Repository;
using Oqtane.Infrastructure;
using Oqtane.Security;
using Oqtane.Shared;
using Microsoft.AspNetCore.Http;
using Oqtane.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Components.Forms;
using System.Web;
using System.Reflection;
using Oqtane.Enums;
using JalneTro.Module.AdminSettings.Services;

namespace JalneTro.Module.AdminModules.Services
{
    public class ServerAdminSettingsService : IAdminSettingsService
    {
        private readonly IAdminSettingsRepository _AdminSettingsRepository;
        private readonly UserManager<IdentityUser> _identityUserManager;
        private readonly IUserPermissions _userPermissions;
        private readonly IRoleRepository _roleRepository;
        private readonly IUserRepository _userRepository;
        private readonly IUserRoleRepository _userRoleRepository;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        /// <summary>
        /// Resolved once from the tenant manager when the service is built. Its SiteId feeds every
        /// permission check.
        /// </summary>
        private readonly Alias _alias;
        private readonly INotificationRepository _notifications;
        public ServerAdminSettingsService(IAdminSettingsRepository AdminSettingsRepository, UserManager<IdentityUser> identityUserManager, INotificationRepository notifications, IUserPermissions userPermissions, IRoleRepository roleRepository, IUserRepository userRepository, IUserRoleRepository userRoleRepository, ITenantManager tenantManager, ILogManager logger, IHttpContextAccessor accessor)
        {
            _AdminSettingsRepository = AdminSettingsRepository;
            _identityUserManager = identityUserManager;
            _userPermissions = userPermissions;
            _roleRepository = roleRepository;
            _userRepository = userRepository;
            _userRoleRepository = userRoleRepository;
            _logger = logger;
            _accessor = accessor;
            _alias = tenantManager.GetAlias();
            _notifications = notifications;
        }

        // Kind of a filler method to "get" settings.
        public Task<AdminSetting> GetAdminSettingsAsync(int ModuleId)
        {
            // ModuleId only selects which permission to check. The settings returned do not depend
            // on it, because the repository reads a single fixed file.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                // When no settings file exists yet, the repository returns defaults with
                // TokenLifetime set to 2.
                return Task.FromResult(_AdminSettingsRepository.GetAdminSetting());
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<AdminSetting>(null);
            }
        }

        //Sets the Admin settings.
        public Task<AdminSetting> SetAdminSettingsAsync(AdminSetting AdminSettings)
        {
            // The check uses the ModuleId inside the settings object, so callers must set it
            // before saving.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, AdminSettings.ModuleId, PermissionNames.Edit))
            {
                // A permitted save is logged at Critical level before the file is written.
                _logger.Log(LogLevel.Critical, this, LogFunction.Update, "Set AdminSettings");
                // Returns the same object that was written to the file.
                return Task.FromResult(_AdminSettingsRepository.SetAdminSettings(AdminSettings));
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Get Attempt {ModuleId}", AdminSettings.ModuleId);
                return Task.FromResult<AdminSetting>(null);
            }
        }

        
    }
}
