// Stand-in for Oqtane: the models that the modules use, with the columns the host's tables hold.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Oqtane.Shared;

namespace Oqtane.Models
{
    public interface IAuditable
    {
        string CreatedBy { get; set; }
        DateTime CreatedOn { get; set; }
        string ModifiedBy { get; set; }
        DateTime ModifiedOn { get; set; }
    }

    public class ModelBase : IAuditable
    {
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
    }

    public class Tenant : ModelBase
    {
        public int TenantId { get; set; }
        public string Name { get; set; }
        public string DBConnectionString { get; set; }
        public string DBType { get; set; }
    }

    public class Site : ModelBase
    {
        public int SiteId { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
    }

    public class Alias : ModelBase
    {
        public int AliasId { get; set; }
        /// <summary>Host and port, with the path after a slash when the site has one.</summary>
        public string Name { get; set; }
        public int TenantId { get; set; }
        public int SiteId { get; set; }
        [NotMapped]
        public string Protocol { get; set; } = "http://";
        [NotMapped]
        public string Path => Name != null && Name.Contains('/') ? Name.Substring(Name.IndexOf('/') + 1) : "";
    }

    public class User : ModelBase
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public int? PhotoFileId { get; set; }
        [NotMapped]
        public int SiteId { get; set; }
        /// <summary>The user's role names, each enclosed in semicolons.</summary>
        [NotMapped]
        public string Roles { get; set; } = "";
        [NotMapped]
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        [NotMapped]
        public bool IsAuthenticated { get; set; }
    }

    public class Role : ModelBase
    {
        public int RoleId { get; set; }
        public int? SiteId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsAutoAssigned { get; set; }
        public bool IsSystem { get; set; }
    }

    public class UserRole : ModelBase
    {
        public int UserRoleId { get; set; }
        public int UserId { get; set; }
        public int RoleId { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public Role Role { get; set; }
        public User User { get; set; }
    }

    public class Permission : ModelBase
    {
        public Permission() { }

        public Permission(string permissionName, string roleName, bool isAuthorized)
        {
            PermissionName = permissionName;
            RoleName = roleName;
            IsAuthorized = isAuthorized;
        }

        public int PermissionId { get; set; }
        public int SiteId { get; set; }
        public string EntityName { get; set; }
        public int EntityId { get; set; }
        public string PermissionName { get; set; }
        public string RoleName { get; set; }
        public int? UserId { get; set; }
        public bool IsAuthorized { get; set; }
    }

    public class Notification : ModelBase
    {
        public Notification() { }

        public Notification(int siteId, User to, string subject, string body) : this(siteId, to, subject, body, null) { }

        public Notification(int siteId, User to, string subject, string body, DateTime? sendOn)
        {
            SiteId = siteId;
            ToUserId = to?.UserId;
            ToEmail = to?.Email ?? "";
            ToDisplayName = to?.DisplayName ?? "";
            Subject = subject;
            Body = body;
            SendOn = sendOn ?? DateTime.UtcNow;
        }

        public int NotificationId { get; set; }
        public int SiteId { get; set; }
        public int? FromUserId { get; set; }
        public int? ToUserId { get; set; }
        public string ToEmail { get; set; }
        public string ToDisplayName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int? ParentId { get; set; }
        public bool IsDelivered { get; set; }
        public DateTime? DeliveredOn { get; set; }
        public DateTime? SendOn { get; set; }
    }

    public class ModuleDefinition : ModelBase
    {
        public int ModuleDefinitionId { get; set; }
        /// <summary>The module's namespace and client assembly, as "namespace, assembly".</summary>
        public string ModuleDefinitionName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public string ServerManagerType { get; set; }
        public string ReleaseVersions { get; set; }
        public string Dependencies { get; set; }
        public string PackageName { get; set; }
        public string PermissionNames { get; set; }
        public bool IsEnabled { get; set; } = true;
        [NotMapped]
        public int SiteId { get; set; }
    }

    public class Page : ModelBase
    {
        public int PageId { get; set; }
        public int SiteId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class Module : ModelBase
    {
        public int ModuleId { get; set; }
        public int SiteId { get; set; }
        public string ModuleDefinitionName { get; set; }
        [NotMapped]
        public int PageId { get; set; }
        [NotMapped]
        public string Title { get; set; }
        [NotMapped]
        public ModuleDefinition ModuleDefinition { get; set; }
        [NotMapped]
        public List<Permission> PermissionList { get; set; } = new List<Permission>();
    }

    public class PageModule : ModelBase
    {
        public int PageModuleId { get; set; }
        public int PageId { get; set; }
        public int ModuleId { get; set; }
        public string Title { get; set; }
        public Module Module { get; set; }
    }

    public class Setting : ModelBase
    {
        public int SettingId { get; set; }
        public string EntityName { get; set; }
        public int EntityId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
    }

    public class Profile : ModelBase
    {
        public int ProfileId { get; set; }
        public int? SiteId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public bool IsRequired { get; set; }
        public bool IsPrivate { get; set; }
        public string Validation { get; set; }
    }

    public class Folder : ModelBase
    {
        public int FolderId { get; set; }
        public int SiteId { get; set; }
        public int? ParentId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        [NotMapped]
        public List<Permission> PermissionList { get; set; } = new List<Permission>();
    }

    public class File : ModelBase
    {
        public int FileId { get; set; }
        public int FolderId { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public int Size { get; set; }
        public int ImageHeight { get; set; }
        public int ImageWidth { get; set; }
    }

    public class Log
    {
        public int LogId { get; set; }
        public DateTime LogDate { get; set; }
        public string Level { get; set; }
        public string Function { get; set; }
        public string Category { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
    }

    public class SearchContent
    {
        public string EntityName { get; set; }
        public string EntityId { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public string ContentModifiedBy { get; set; }
        public DateTime ContentModifiedOn { get; set; }
    }

    public class Resource
    {
        public ResourceType ResourceType { get; set; }
        public string Url { get; set; }
    }

    public class Stylesheet : Resource
    {
        public Stylesheet(string url) { ResourceType = ResourceType.Stylesheet; Url = url; }
    }

    public class Script : Resource
    {
        public Script(string url) { ResourceType = ResourceType.Script; Url = url; }
    }
}
