// Stand-in for Oqtane: the server-side contracts that the host fills.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Enums;
using Oqtane.Models;
using Oqtane.Shared;

namespace Oqtane.Infrastructure
{
    public interface IServerStartup
    {
        void ConfigureServices(IServiceCollection services);
        void Configure(IApplicationBuilder app, IWebHostEnvironment env);
        void ConfigureMvc(IMvcBuilder mvcBuilder);
    }

    public interface ILogManager
    {
        void Log(LogLevel level, object @class, LogFunction function, string message, params object[] args);
        void Log(LogLevel level, object @class, LogFunction function, Exception exception, string message, params object[] args);
    }

    public interface ITenantManager
    {
        Alias GetAlias();
        Tenant GetTenant();
    }
}

namespace Oqtane.Managers
{
    /// <summary>The host's user management; the modules only receive it.</summary>
    public interface IUserManager
    {
        User GetUser(int userId, int siteId);
    }
}

namespace Oqtane.Security
{
    public interface IUserPermissions
    {
        bool IsAuthorized(ClaimsPrincipal principal, int siteId, string entityName, int entityId, string permissionName);
    }

    public static class UserSecurity
    {
        /// <summary>True when the user holds one of the semicolon-separated roles.</summary>
        public static bool IsAuthorized(User user, string roles)
        {
            foreach (var role in (roles ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                if (role == RoleNames.Everyone) return true;
                if (role == RoleNames.Unauthenticated && user == null) return true;
                if (user != null && (user.Roles ?? "").Split(';').Contains(role)) return true;
            }
            return false;
        }

        /// <summary>True when a role the user holds is granted the permission in the list.</summary>
        public static bool IsAuthorized(User user, string permissionName, List<Permission> permissions)
        {
            var granted = (permissions ?? new List<Permission>()).Where(p => p.PermissionName == permissionName && p.IsAuthorized);
            return granted.Any(p => (p.UserId != null && user != null && p.UserId == user.UserId) || (p.RoleName != null && IsAuthorized(user, p.RoleName)));
        }
    }

    public static class HttpContextExtensions
    {
        public static int GetUserId(this HttpContext context) => Oqtane.Extensions.ClaimsPrincipalExtensions.UserId(context.User);
    }
}

namespace Oqtane.Extensions
{
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>The signed-in user's id, or -1 for a visitor.</summary>
        public static int UserId(this ClaimsPrincipal principal)
        {
            var id = principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            return int.TryParse(id, out int userId) ? userId : -1;
        }
    }
}
