// Stand-in for Oqtane: constants, enums and small helpers shared by client and server.
using System;
using Oqtane.Models;

namespace Oqtane.Shared
{
    public class EntityNames
    {
        public const string Module = "Module";
        public const string ModuleDefinition = "ModuleDefinition";
        public const string Folder = "Folder";
        public const string Page = "Page";
    }

    public class PermissionNames
    {
        public const string View = "View";
        public const string Edit = "Edit";
        public const string Utilize = "Utilize";
        public const string Browse = "Browse";
    }

    public class PolicyNames
    {
        public const string ViewModule = "ViewModule";
        public const string EditModule = "EditModule";
    }

    public class RoleNames
    {
        public const string Everyone = "All Users";
        public const string Unauthenticated = "Unauthenticated Users";
        public const string Registered = "Registered Users";
        public const string Admin = "Administrators";
        public const string Host = "Host Users";
    }

    public class ControllerRoutes
    {
        public const string ApiRoute = "api/[controller]";
    }

    public enum LogLevel { Trace, Debug, Information, Warning, Error, Critical, None }

    public enum SecurityAccessLevel { Anonymous, View, Edit, Admin, Host }

    public enum ResourceType { Stylesheet, Script }

    /// <summary>The site the client is working on, handed to every client service.</summary>
    public class SiteState
    {
        public Alias Alias { get; set; }
        public string AuthorizationToken { get; set; }
    }

    public static class Utilities
    {
        /// <summary>
        /// "save" turns links to this site into site-relative ones; "render" leaves content as it
        /// is, since relative links already resolve against the site.
        /// </summary>
        public static string FormatContent(string content, Alias alias, string operation)
        {
            if (string.IsNullOrEmpty(content) || alias == null || operation != "save") return content;
            return content.Replace(alias.Protocol + alias.Name + "/", "/");
        }
    }
}

namespace Oqtane.Enums
{
    public enum LogFunction { Create, Read, Update, Delete, Security, Other }

    public enum MigrationType { Up, Down }
}

namespace Oqtane
{
    /// <summary>Type whose name keys the texts shared by all modules (SharedResources.resx).</summary>
    public class SharedResources
    {
    }
}
