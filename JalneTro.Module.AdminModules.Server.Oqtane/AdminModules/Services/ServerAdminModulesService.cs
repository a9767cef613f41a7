/*
 * Server-side service for mass-mailing templates and role-based notifications. Each public method
 * first checks the current HTTP user against an Oqtane module permission on the alias's site: View
 * for reads and Edit for writes. When the check fails, the method logs a security error and
 * returns null or does nothing. Template calls go to the repository, and role and user data come
 * from Oqtane's repositories. SendMassNotification loads the template through
 * GetAdminModulesAsync, then queues one notification per distinct user in the chosen role, each
 * carrying its own password reset link.
 */
using JalneTro.Module.AdminModules.Repository;
using JalneTro.Module.AdminModules.Models;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Oqtane.Repository;
using Oqtane.Infrastructure;
using Oqtane.Security;
using Oqtane.Shared;
using Microsoft.AspNetCore.Http;
using Oqtane.Models;
using System.Linq;
using System;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Components.Forms;
using System.Web;
using System.Reflection;
using Oqtane.Enums;

namespace JalneTro.Module.AdminModules.Services
{
    public class ServerAdminModulesService : IAdminModulesService
    {
        private readonly IAdminModulesRepository _AdminModulesRepository;
        private readonly UserManager<IdentityUser> _identityUserManager;
        private readonly IUserPermissions _userPermissions;
        private readonly IRoleRepository _roleRepository;
        private readonly IUserRepository _userRepository;
        private readonly IUserRoleRepository _userRoleRepository;
        private readonly ILogManager _logger;
        private readonly IHttpContextAccessor _accessor;
        /// <summary>
        /// Resolved once in the constructor, so SiteId, Protocol and Name come from the alias that
        /// was current when this service was created.
        /// </summary>
        private readonly Alias _alias;
        private readonly INotificationRepository _notifications;
        public ServerAdminModulesService(IAdminModulesRepository AdminModulesRepository, UserManager<IdentityUser> identityUserManager, INotificationRepository notifications, IUserPermissions userPermissions, IRoleRepository roleRepository, IUserRepository userRepository, IUserRoleRepository userRoleRepository, ITenantManager tenantManager, ILogManager logger, IHttpContextAccessor accessor)
        {
            _AdminModulesRepository = AdminModulesRepository;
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

        public Task<List<JalneTro.Module.AdminModules.Models.AdminModules>> GetAdminModulessAsync(int ModuleId)
        {
            // View permission on the module gates the listing. A denied caller gets a null list,
            // not an empty one.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                return Task.FromResult(_AdminModulesRepository.GetAdminModuless(ModuleId).ToList());
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Get Attempt {ModuleId}", ModuleId);
                return Task.FromResult<List<JalneTro.Module.AdminModules.Models.AdminModules>>(null);
            }
        }

        public Task<JalneTro.Module.AdminModules.Models.AdminModules> GetAdminModulesAsync(int AdminModulesId, int ModuleId)
        {
            // The record is loaded before the check so that its ModuleId can be compared. A
            // missing id, or a record that belongs to another module, fails the same way as
            // missing permission and returns null.
            var AdminModules = _AdminModulesRepository.GetAdminModules(AdminModulesId);
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View) && AdminModules?.ModuleId == ModuleId)
            {
                return Task.FromResult(AdminModules);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Get Attempt {AdminModulesId} {ModuleId}", AdminModulesId, ModuleId);
                return Task.FromResult<JalneTro.Module.AdminModules.Models.AdminModules>(null);
            }
        }

        public Task<JalneTro.Module.AdminModules.Models.AdminModules> AddAdminModulesAsync(JalneTro.Module.AdminModules.Models.AdminModules AdminModules)
        {
            // Edit permission is checked against the ModuleId carried by the incoming object.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, AdminModules.ModuleId, PermissionNames.Edit))
            {
                AdminModules = _AdminModulesRepository.AddAdminModules(AdminModules);
                _logger.Log(LogLevel.Information, this, Oqtane.Enums.LogFunction.Create, "AdminModules Added {AdminModules}", AdminModules);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Add Attempt {AdminModules}", AdminModules);
                AdminModules = null;
            }
            return Task.FromResult(AdminModules);
        }

        public Task<JalneTro.Module.AdminModules.Models.AdminModules> UpdateAdminModulesAsync(JalneTro.Module.AdminModules.Models.AdminModules AdminModules)
        {
            // Besides Edit permission, the stored row must already belong to the same ModuleId as
            // the incoming one. An unknown id or a changed ModuleId is treated as unauthorized and
            // returns null.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, AdminModules.ModuleId, PermissionNames.Edit) && _AdminModulesRepository.GetAdminModules(AdminModules.AdminModulesId)?.ModuleId == AdminModules.ModuleId)
            {
                AdminModules = _AdminModulesRepository.UpdateAdminModules(AdminModules);
                _logger.Log(LogLevel.Information, this, Oqtane.Enums.LogFunction.Update, "AdminModules Updated {AdminModules}", AdminModules);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Update Attempt {AdminModules}", AdminModules);
                AdminModules = null;
            }
            return Task.FromResult(AdminModules);
        }

        public Task DeleteAdminModulesAsync(int AdminModulesId, int ModuleId)
        {
            // Uses the same two checks as the update, so a delete can only reach a row of a module
            // the caller can edit. A failed check only logs.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.Edit) && _AdminModulesRepository.GetAdminModules(AdminModulesId)?.ModuleId == ModuleId)
            {
                _AdminModulesRepository.DeleteAdminModules(AdminModulesId);
                _logger.Log(LogLevel.Information, this, Oqtane.Enums.LogFunction.Delete, "AdminModules Deleted {AdminModulesId}", AdminModulesId);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Delete Attempt {AdminModulesId} {ModuleId}", AdminModulesId, ModuleId);
            }
            return Task.CompletedTask;
        }


        public Task<List<Oqtane.Models.Role>> GetRoles(int ModuleId)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, ModuleId, PermissionNames.View))
            {
                List<Oqtane.Models.Role> roles = new List<Oqtane.Models.Role>();
                // Roles are fetched for the alias's site; ModuleId only drives the permission
                // check above.
                roles.AddRange(_roleRepository.GetRoles(_alias.SiteId));
                return Task.FromResult(roles);
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Get Roles Attempt {ModuleId}", ModuleId);
                return Task.FromResult<List<Oqtane.Models.Role>>(null);
            }
        }

        public Task<EmailFields> PostUsercountInRole(EmailFields EmailFields)
        {
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, EmailFields.ModuleId, PermissionNames.View))
            {
                // Only UserCount is set on the returned object. Counting distinct user ids means a
                // user who holds the role through several rows counts once; for example, rows for
                // users 4, 4 and 7 give 2.
                return Task.FromResult(new EmailFields
                {
                    UserCount = _userRoleRepository.GetUserRoles(EmailFields.Role.Name, _alias.SiteId).Select(ur => ur.UserId).Distinct().Count()
                });
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Get Roles Attempt {AdminModulesId} {ModuleId}", EmailFields.AdminModulesId, EmailFields.ModuleId);
                return Task.FromResult<EmailFields>(null);
            }
        }

        public async Task<EmailFields> SendMassNotification(EmailFields EmailFields)
        {
            // Sending needs Edit permission. The template lookup below additionally needs View
            // permission and a template that belongs to EmailFields.ModuleId.
            if (_userPermissions.IsAuthorized(_accessor.HttpContext.User, _alias.SiteId, EntityNames.Module, EmailFields.ModuleId, PermissionNames.Edit))
            {
                var template =  await GetAdminModulesAsync(EmailFields.AdminModulesId, EmailFields.ModuleId);

                int emailsSent = 0;

                // The same distinct-user query as PostUsercountInRole, so the queued count equals
                // the preview count if role membership has not changed in between.
                var users = _userRoleRepository.GetUserRoles(EmailFields.Role.Name, _alias.SiteId).Select(ur => ur.UserId).Distinct().AsEnumerable();

                // Count enumerates the deferred query, and the foreach below runs it a second
                // time.
                Console.WriteLine("Should send emails to: " + users.Count());

                foreach (var userId in users)
                {
                    Console.WriteLine("Sending email to: " + userId);
                    // Incremented before the send date is computed, so the first user is handled
                    // with emailsSent equal to 1.
                    emailsSent += 1;
                    var user = _userRepository.GetUser(userId);
                    // The Identity account is looked up by username, because the reset token is
                    // generated for the Identity user rather than for the Oqtane user record.
                    var identityUser = await _identityUserManager.FindByNameAsync(user.Username);
                    var body = template.Content;
                    // A fresh reset token is made for each user. It and the username are
                    // URL-encoded so that characters such as + or / survive the query string.
                    var token = await _identityUserManager.GeneratePasswordResetTokenAsync(identityUser);
                    // Protocol and alias name are joined directly, so the alias name supplies the
                    // host and any path that comes before /reset.
                    var absoluteUri = _alias.Protocol + _alias.Name + "/reset?name=" + System.Net.WebUtility.UrlEncode(user.Username) + "&token=" + System.Net.WebUtility.UrlEncode(token);
                    // String replacement returns a new string for each user, with
                    // [UserDisplayName] set to the display name and [URL] to the reset link. The
                    // template content itself stays unchanged for the next user.
                    body = body.Replace("[UserDisplayName]", user.DisplayName);
                    body = body.Replace("[URL]", absoluteUri);
                    // Integer division spreads send dates in batches. An emailsSent of 1 to 99
                    // gives 0 days, so now; 100 to 199 gives one day later; 200 to 299 gives two
                    // days. The template name becomes the subject.
                    var notification = new Oqtane.Models.Notification(_alias.SiteId, user, template.Name, body, DateTime.UtcNow.AddDays(emailsSent / 100));
                    _notifications.AddNotification(notification);
                }
                // UserCount now reports how many notifications were queued.
                EmailFields.UserCount = emailsSent;
                return EmailFields;
            }
            else
            {
                _logger.Log(LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized AdminModules Get Roles Attempt {AdminModulesId} {ModuleId}", EmailFields.AdminModulesId, EmailFields.ModuleId);
            }

            // Reached only when permission is denied.
            return null;
        }
    }
}
