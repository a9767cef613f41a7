// Stand-in for Oqtane: the host's own tables (site, alias, tenant, users, roles, permissions, module
// definitions, modules, settings, profiles, notifications, folders, files, log) and Identity's.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Oqtane.Models;
using Oqtane.Repository;

namespace Oqtane.Infrastructure
{
    /// <summary>
    /// Tenant and alias tables share this one context with the site's tables, unlike Oqtane, which
    /// keeps them in a master database apart from each tenant's database.
    /// </summary>
    public class HostContext : IdentityDbContext<IdentityUser>
    {
        private readonly IHttpContextAccessor _accessor;

        public HostContext(DbContextOptions<HostContext> options, IHttpContextAccessor accessor) : base(options)
        {
            _accessor = accessor;
        }

        public DbSet<Tenant> Tenant { get; set; }
        public DbSet<Site> Site { get; set; }
        public DbSet<Alias> Alias { get; set; }
        public DbSet<User> User { get; set; }
        public DbSet<Role> Role { get; set; }
        public DbSet<UserRole> UserRole { get; set; }
        public DbSet<Permission> Permission { get; set; }
        public DbSet<ModuleDefinition> ModuleDefinition { get; set; }
        public DbSet<Page> Page { get; set; }
        public DbSet<Module> Module { get; set; }
        public DbSet<PageModule> PageModule { get; set; }
        public DbSet<Setting> Setting { get; set; }
        public DbSet<Profile> Profile { get; set; }
        public DbSet<Notification> Notification { get; set; }
        public DbSet<Folder> Folder { get; set; }
        public DbSet<File> File { get; set; }
        public DbSet<Log> Log { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            foreach (var type in new[] { typeof(Tenant), typeof(Site), typeof(Alias), typeof(User), typeof(Role), typeof(UserRole), typeof(Permission), typeof(ModuleDefinition), typeof(Page), typeof(Module), typeof(PageModule), typeof(Setting), typeof(Profile), typeof(Notification), typeof(Folder), typeof(File), typeof(Log) })
            {
                builder.Entity(type).ToTable(type.Name);
            }
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            DBContextBase.Audit(ChangeTracker, _accessor?.HttpContext?.User?.Identity?.Name);
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }
    }
}
