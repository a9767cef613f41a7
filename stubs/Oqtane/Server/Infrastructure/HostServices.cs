// Stand-in for Oqtane: the host's implementations of the services and repositories the modules call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Oqtane.Enums;
using Oqtane.Extensions;
using Oqtane.Managers;
using Oqtane.Models;
using Oqtane.Repository;
using Oqtane.Security;
using Oqtane.Services;
using Oqtane.Shared;
using File = Oqtane.Models.File;

namespace Oqtane.Infrastructure
{
    /// <summary>One tenant and one site; the alias is the request's host, as the middleware set it.</summary>
    public class TenantManager : ITenantManager
    {
        private readonly IHttpContextAccessor _accessor;
        private readonly IDbContextFactory<HostContext> _factory;
        private readonly string _connectionString;

        public TenantManager(IHttpContextAccessor accessor, IDbContextFactory<HostContext> factory, IConfiguration configuration)
        {
            _accessor = accessor;
            _factory = factory;
            _connectionString = configuration.GetConnectionString("DefaultConnection");
        }

        public Alias GetAlias()
        {
            if (_accessor.HttpContext?.Items["Alias"] is Alias alias) return alias;
            using var db = _factory.CreateDbContext();
            return db.Alias.First();
        }

        /// <summary>
        /// This stub always returns tenant 1 on SQLite with the configured connection string,
        /// unlike Oqtane, which looks up the tenant of the current alias.
        /// </summary>
        public Tenant GetTenant() => new Tenant { TenantId = 1, Name = "Master", DBConnectionString = _connectionString, DBType = "Sqlite" };
    }

    public class DBContextDependencies : IDBContextDependencies
    {
        public DBContextDependencies(IHttpContextAccessor accessor, ITenantManager tenantManager)
        {
            Accessor = accessor;
            TenantManager = tenantManager;
        }

        public IHttpContextAccessor Accessor { get; }
        public ITenantManager TenantManager { get; }
    }

    /// <summary>Writes each entry to the Log table and the console.</summary>
    public class LogManager : ILogManager
    {
        private readonly IDbContextFactory<HostContext> _factory;

        public LogManager(IDbContextFactory<HostContext> factory)
        {
            _factory = factory;
        }

        public void Log(LogLevel level, object @class, LogFunction function, string message, params object[] args) => Log(level, @class, function, null, message, args);

        public void Log(LogLevel level, object @class, LogFunction function, Exception exception, string message, params object[] args)
        {
            var text = message;
            try
            {
                var index = 0;
                text = System.Text.RegularExpressions.Regex.Replace(message ?? "", @"\{[^}]+\}", m => index < args.Length ? JsonSerializer.Serialize(args[index++]) : m.Value);
            }
            catch (Exception) { }
            Console.WriteLine($"[{level}] {@class?.GetType().Name} {function}: {text} {exception?.Message}");
            using var db = _factory.CreateDbContext();
            db.Log.Add(new Log { LogDate = DateTime.UtcNow, Level = level.ToString(), Function = function.ToString(), Category = @class?.GetType().FullName, Message = text, Exception = exception?.ToString() });
            db.SaveChanges();
        }
    }

    /// <summary>Checks the stored permissions of an entity against the principal's roles and id.</summary>
    public class UserPermissions : IUserPermissions
    {
        private readonly IDbContextFactory<HostContext> _factory;

        public UserPermissions(IDbContextFactory<HostContext> factory)
        {
            _factory = factory;
        }

        public bool IsAuthorized(ClaimsPrincipal principal, int siteId, string entityName, int entityId, string permissionName)
        {
            using var db = _factory.CreateDbContext();
            var permissions = db.Permission.Where(p => p.SiteId == siteId && p.EntityName == entityName && p.EntityId == entityId).ToList();
            return UserSecurity.IsAuthorized(ToUser(principal), permissionName, permissions);
        }

        /// <summary>The principal as the user that UserSecurity checks: its id and role claims.</summary>
        public static User ToUser(ClaimsPrincipal principal)
        {
            if (principal?.Identity?.IsAuthenticated != true) return null;
            return new User { UserId = principal.UserId(), Username = principal.Identity.Name, Roles = ";" + string.Join(";", principal.FindAll(ClaimTypes.Role).Select(c => c.Value)) + ";" };
        }
    }

    /// <summary>ViewModule and EditModule: the permission on the module named by auth{entity}id.</summary>
    public class PermissionRequirement : IAuthorizationRequirement
    {
        public PermissionRequirement(string entityName, string permissionName)
        {
            EntityName = entityName;
            PermissionName = permissionName;
        }

        public string EntityName { get; }
        public string PermissionName { get; }
    }

    public class PermissionHandler : AuthorizationHandler<PermissionRequirement>
    {
        private readonly IHttpContextAccessor _accessor;
        private readonly IUserPermissions _userPermissions;
        private readonly ITenantManager _tenantManager;

        public PermissionHandler(IHttpContextAccessor accessor, IUserPermissions userPermissions, ITenantManager tenantManager)
        {
            _accessor = accessor;
            _userPermissions = userPermissions;
            _tenantManager = tenantManager;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
        {
            var value = _accessor.HttpContext?.Request.Query["auth" + requirement.EntityName.ToLowerInvariant() + "id"].ToString();
            if (int.TryParse(value, out int entityId) && _userPermissions.IsAuthorized(context.User, _tenantManager.GetAlias().SiteId, requirement.EntityName, entityId, requirement.PermissionName))
            {
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }

    public class RoleRepository : IRoleRepository
    {
        private readonly IDbContextFactory<HostContext> _factory;
        public RoleRepository(IDbContextFactory<HostContext> factory) { _factory = factory; }

        public IEnumerable<Role> GetRoles(int siteId)
        {
            using var db = _factory.CreateDbContext();
            return db.Role.Where(r => r.SiteId == siteId).OrderBy(r => r.Name).ToList();
        }
    }

    public class UserRepository : IUserRepository, IUserManager
    {
        private readonly IDbContextFactory<HostContext> _factory;
        public UserRepository(IDbContextFactory<HostContext> factory) { _factory = factory; }

        public IEnumerable<User> GetUsers()
        {
            using var db = _factory.CreateDbContext();
            return db.User.ToList();
        }

        public User GetUser(int userId) => GetUser(userId, 1);

        /// <summary>The user with its roles and its settings, or null.</summary>
        public User GetUser(int userId, int siteId)
        {
            using var db = _factory.CreateDbContext();
            var user = db.User.Find(userId);
            if (user == null) return null;
            var now = DateTime.UtcNow;
            user.SiteId = siteId;
            user.Roles = ";" + string.Join(";", db.UserRole.Include(ur => ur.Role).Where(ur => ur.UserId == userId && (ur.ExpiryDate == null || ur.ExpiryDate > now)).Select(ur => ur.Role.Name)) + ";";
            user.Settings = db.Setting.Where(s => s.EntityName == "User" && s.EntityId == userId).ToDictionary(s => s.SettingName, s => s.SettingValue);
            user.IsAuthenticated = true;
            return user;
        }
    }

    public class UserRoleRepository : IUserRoleRepository
    {
        private readonly IDbContextFactory<HostContext> _factory;
        public UserRoleRepository(IDbContextFactory<HostContext> factory) { _factory = factory; }

        public IEnumerable<UserRole> GetUserRoles(string roleName, int siteId)
        {
            using var db = _factory.CreateDbContext();
            return db.UserRole.Include(ur => ur.Role).Include(ur => ur.User).Where(ur => ur.Role.Name == roleName && ur.Role.SiteId == siteId).ToList();
        }
    }

    public class NotificationRepository : INotificationRepository
    {
        private readonly IDbContextFactory<HostContext> _factory;
        public NotificationRepository(IDbContextFactory<HostContext> factory) { _factory = factory; }

        public Notification AddNotification(Notification notification)
        {
            using var db = _factory.CreateDbContext();
            db.Notification.Add(notification);
            db.SaveChanges();
            return notification;
        }
    }

    public class ModuleDefinitionRepository : IModuleDefinitionRepository
    {
        private readonly IDbContextFactory<HostContext> _factory;
        public ModuleDefinitionRepository(IDbContextFactory<HostContext> factory) { _factory = factory; }

        public IEnumerable<ModuleDefinition> GetModuleDefinitions(int siteId)
        {
            using var db = _factory.CreateDbContext();
            var definitions = db.ModuleDefinition.ToList();
            definitions.ForEach(d => d.SiteId = siteId);
            return definitions;
        }
    }

    public class FolderRepository : IFolderRepository
    {
        private readonly IDbContextFactory<HostContext> _factory;
        public FolderRepository(IDbContextFactory<HostContext> factory) { _factory = factory; }

        public Folder GetFolder(int siteId, string path)
        {
            using var db = _factory.CreateDbContext();
            var folder = db.Folder.FirstOrDefault(f => f.SiteId == siteId && f.Path == path);
            if (folder != null) folder.PermissionList = db.Permission.Where(p => p.EntityName == EntityNames.Folder && p.EntityId == folder.FolderId).ToList();
            return folder;
        }

        /// <summary>Stores the folder and its permission list.</summary>
        public Folder AddFolder(Folder folder)
        {
            using var db = _factory.CreateDbContext();
            db.Folder.Add(folder);
            db.SaveChanges();
            foreach (var permission in folder.PermissionList ?? new List<Permission>())
            {
                permission.SiteId = folder.SiteId;
                permission.EntityName = EntityNames.Folder;
                permission.EntityId = folder.FolderId;
                db.Permission.Add(permission);
            }
            db.SaveChanges();
            return folder;
        }
    }

    public class FileRepository : IFileRepository
    {
        private readonly IDbContextFactory<HostContext> _factory;
        private readonly IWebHostEnvironment _environment;

        public FileRepository(IDbContextFactory<HostContext> factory, IWebHostEnvironment environment)
        {
            _factory = factory;
            _environment = environment;
        }

        public File GetFile(int fileId)
        {
            using var db = _factory.CreateDbContext();
            return db.File.Find(fileId);
        }

        public File AddFile(File file)
        {
            using var db = _factory.CreateDbContext();
            db.File.Add(file);
            db.SaveChanges();
            return file;
        }

        /// <summary>Content/Tenants/{tenant}/Sites/{site}/{folder path}/{name} under the content root.</summary>
        public string GetFilePath(File file)
        {
            using var db = _factory.CreateDbContext();
            var folder = db.Folder.Find(file.FolderId);
            // The tenant part of the path is fixed at 1 here, unlike Oqtane, which uses the
            // current tenant's id.
            return Path.Combine(_environment.ContentRootPath, "Content", "Tenants", "1", "Sites", folder.SiteId.ToString(), folder.Path, file.Name);
        }
    }

    /// <summary>Module settings are Setting rows of the entity "Module".</summary>
    public class SettingService : ISettingService
    {
        private readonly IDbContextFactory<HostContext> _factory;
        public SettingService(IDbContextFactory<HostContext> factory) { _factory = factory; }

        public Task<Dictionary<string, string>> GetModuleSettingsAsync(int moduleId)
        {
            using var db = _factory.CreateDbContext();
            return Task.FromResult(db.Setting.Where(s => s.EntityName == EntityNames.Module && s.EntityId == moduleId).ToDictionary(s => s.SettingName, s => s.SettingValue));
        }

        public Task UpdateModuleSettingsAsync(Dictionary<string, string> settings, int moduleId)
        {
            using var db = _factory.CreateDbContext();
            foreach (var item in settings)
            {
                var setting = db.Setting.FirstOrDefault(s => s.EntityName == EntityNames.Module && s.EntityId == moduleId && s.SettingName == item.Key);
                if (setting == null) db.Setting.Add(new Setting { EntityName = EntityNames.Module, EntityId = moduleId, SettingName = item.Key, SettingValue = item.Value });
                else setting.SettingValue = item.Value;
            }
            db.SaveChanges();
            return Task.CompletedTask;
        }

        public string GetSetting(Dictionary<string, string> settings, string settingName, string defaultValue)
        {
            return settings != null && settings.TryGetValue(settingName, out var value) && value != null ? value : defaultValue;
        }

        public Dictionary<string, string> SetSetting(Dictionary<string, string> settings, string settingName, string settingValue)
        {
            settings ??= new Dictionary<string, string>();
            settings[settingName] = settingValue;
            return settings;
        }
    }

    public class ProfileService : IProfileService
    {
        private readonly IDbContextFactory<HostContext> _factory;
        public ProfileService(IDbContextFactory<HostContext> factory) { _factory = factory; }

        public Task<List<Profile>> GetProfilesAsync(int siteId)
        {
            using var db = _factory.CreateDbContext();
            return Task.FromResult(db.Profile.Where(p => p.SiteId == siteId).ToList());
        }
    }

    public class UserService : IUserService
    {
        private readonly UserRepository _users;
        public UserService(IDbContextFactory<HostContext> factory) { _users = new UserRepository(factory); }

        public Task<User> GetUserAsync(int userId, int siteId) => Task.FromResult(_users.GetUser(userId, siteId));
    }
}
