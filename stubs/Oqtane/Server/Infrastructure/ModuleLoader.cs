// Stand-in for Oqtane: loads the module assemblies, registers their startups, services and
// controllers, seeds the site on first start and installs every module.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Oqtane.Modules.Controls;
using Oqtane.Interfaces;
using Oqtane.Models;
using Oqtane.Modules;
using Oqtane.Services;
using Oqtane.Shared;
using Module = Oqtane.Models.Module;

namespace Oqtane.Infrastructure
{
    /// <summary>
    /// Loads the module assemblies beside the host once and keeps them in Assemblies, so Load must
    /// run before the other methods, which scan those assemblies by reflection. ConfigureServices
    /// runs the server startups and then the client startups. It then registers each
    /// ITransientService class under its own non-framework interfaces with TryAdd, so a
    /// registration made earlier wins, and adds the .Server.Oqtane assemblies as MVC parts. Seed
    /// builds the schema and base site data only when EnsureCreated reports a new database; on
    /// every start it adds a page, a module and permissions for each module definition whose name
    /// is not yet stored. Install runs each definition's server manager and returns the names that
    /// failed or could not be built.
    /// </summary>
    public static class ModuleLoader
    {
        public static List<Assembly> Assemblies { get; } = new List<Assembly>();
        private static readonly List<IServerStartup> ServerStartups = new List<IServerStartup>();

        /// <summary>Every JalneTro.*.Oqtane assembly beside the host.</summary>
        public static void Load()
        {
            if (Assemblies.Count > 0) return;
            foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "JalneTro.*.Oqtane.dll"))
            {
                Assemblies.Add(Assembly.Load(AssemblyName.GetAssemblyName(path)));
            }
            ServerStartups.AddRange(Instances<IServerStartup>());
        }

        private static IEnumerable<T> Instances<T>() => Assemblies.SelectMany(a => a.GetTypes())
            .Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract).Select(t => (T)Activator.CreateInstance(t));

        /// <summary>Server startups first; a client startup then only fills what is still open.</summary>
        public static void ConfigureServices(IServiceCollection services, IMvcBuilder mvc)
        {
            foreach (var startup in ServerStartups) startup.ConfigureServices(services);
            foreach (var startup in Instances<IClientStartup>()) startup.ConfigureServices(services);
            foreach (var type in Assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(ITransientService).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                var interfaces = type.GetInterfaces().Where(i => i != typeof(ITransientService) && !i.Namespace.StartsWith("System") && !i.Namespace.StartsWith("Microsoft") && !i.Namespace.StartsWith("Oqtane")).ToList();
                if (interfaces.Count == 0) services.TryAddTransient(type);
                foreach (var i in interfaces) services.TryAddTransient(i, type);
            }
            foreach (var assembly in Assemblies.Where(a => a.GetName().Name.EndsWith(".Server.Oqtane"))) mvc.AddApplicationPart(assembly);
            foreach (var startup in ServerStartups) startup.ConfigureMvc(mvc);
        }

        public static void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            foreach (var startup in ServerStartups) startup.Configure(app, env);
        }

        public static List<ModuleDefinition> ModuleDefinitions() => Assemblies.SelectMany(a => a.GetTypes())
            .Where(t => typeof(IModule).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
            .Select(t => { var d = ((IModule)Activator.CreateInstance(t)).ModuleDefinition; d.ModuleDefinitionName = $"{t.Namespace}, {t.Assembly.GetName().Name}"; return d; })
            .ToList();

        /// <summary>The seeded users: name, password, display name, roles.</summary>
        public static readonly (string Name, string Password, string DisplayName, string[] Roles)[] Users =
        {
            ("admin", "Admin!2345", "Administrator", new[] { RoleNames.Admin, RoleNames.Registered }),
            ("member", "Member!2345", "Mia Member", new[] { RoleNames.Registered }),
            ("premium", "Premium!2345", "Paul Premium", new[] { RoleNames.Registered, "Premium Member" })
        };

        public const string ProfileName = "Jahrgang";

        /// <summary>Creates the database with the site's data on first start, and a page for every new module definition.</summary>
        public static void Seed(IServiceProvider provider)
        {
            using var db = provider.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
            if (db.Database.EnsureCreated())
            {
                db.Site.Add(new Site { SiteId = 1, TenantId = 1, Name = "Site" });
                db.Alias.Add(new Alias { Name = "localhost", TenantId = 1, SiteId = 1 });
                foreach (var role in new[] { RoleNames.Admin, RoleNames.Registered, "Premium Member" })
                {
                    db.Role.Add(new Role { SiteId = 1, Name = role, Description = role, IsSystem = role != "Premium Member" });
                }
                db.Profile.Add(new Profile { SiteId = 1, Name = ProfileName, Title = ProfileName, Description = "Year of the class", IsRequired = true });
                db.Folder.Add(new Folder { SiteId = 1, Name = FileManager.UploadFolder, Path = FileManager.UploadFolder });
                db.SaveChanges();
                db.Permission.Add(new Permission(PermissionNames.View, RoleNames.Registered, true) { SiteId = 1, EntityName = EntityNames.Folder, EntityId = db.Folder.First().FolderId });
                var identity = provider.GetRequiredService<UserManager<IdentityUser>>();
                foreach (var seed in Users)
                {
                    var user = new User { Username = seed.Name, DisplayName = seed.DisplayName, Email = seed.Name + "@example.com" };
                    db.User.Add(user);
                    db.SaveChanges();
                    identity.CreateAsync(new IdentityUser { UserName = seed.Name, Email = user.Email }, seed.Password).GetAwaiter().GetResult();
                    foreach (var role in seed.Roles) db.UserRole.Add(new UserRole { UserId = user.UserId, RoleId = db.Role.First(r => r.Name == role).RoleId });
                    if (seed.Name == "member") db.Setting.Add(new Setting { EntityName = "User", EntityId = user.UserId, SettingName = ProfileName, SettingValue = "2020" });
                }
                db.SaveChanges();
            }
            foreach (var definition in ModuleDefinitions().Where(d => !db.ModuleDefinition.Any(m => m.Name == d.Name)))
            {
                db.ModuleDefinition.Add(definition);
                var page = new Page { SiteId = 1, Name = definition.Name, Path = definition.Name.ToLowerInvariant() };
                var module = new Module { SiteId = 1, ModuleDefinitionName = definition.ModuleDefinitionName };
                db.Page.Add(page);
                db.Module.Add(module);
                db.SaveChanges();
                db.PageModule.Add(new PageModule { PageId = page.PageId, ModuleId = module.ModuleId, Title = definition.Name });
                db.Permission.Add(new Permission(PermissionNames.View, RoleNames.Everyone, true) { SiteId = 1, EntityName = EntityNames.Module, EntityId = module.ModuleId });
                db.Permission.Add(new Permission(PermissionNames.Edit, RoleNames.Admin, true) { SiteId = 1, EntityName = EntityNames.Module, EntityId = module.ModuleId });
                if (definition.Name == "ReportSystem")
                {
                    db.Permission.Add(new Permission(PermissionNames.Utilize, RoleNames.Registered, true) { SiteId = 1, EntityName = EntityNames.ModuleDefinition, EntityId = definition.ModuleDefinitionId });
                }
                db.SaveChanges();
            }
        }

        /// <summary>Runs each module's install (its migrations up); answers the names that failed.</summary>
        public static List<string> Install(IServiceProvider provider)
        {
            var failed = new List<string>();
            var tenant = provider.GetRequiredService<ITenantManager>().GetTenant();
            foreach (var definition in ModuleDefinitions().Where(d => !string.IsNullOrEmpty(d.ServerManagerType)))
            {
                if (CreateManager(provider, definition) is IInstallable installable && installable.Install(tenant, definition.Version)) continue;
                failed.Add(definition.Name);
                Console.WriteLine($"Install of {definition.Name} failed");
            }
            return failed;
        }

        public static object CreateManager(IServiceProvider provider, ModuleDefinition definition)
        {
            var type = Type.GetType(definition.ServerManagerType);
            return type == null ? null : ActivatorUtilities.CreateInstance(provider, type);
        }
    }
}
