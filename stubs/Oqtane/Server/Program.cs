// Stand-in for Oqtane: the host program. It keeps its data in one SQLite file under the data
// folder, signs users in, loads and installs every module, and serves their screens and APIs.
using System;
using System.IO;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oqtane.Infrastructure;
using Oqtane.Managers;
using Oqtane.Repository;
using Oqtane.Security;
using Oqtane.Services;
using Oqtane.Shared;

var dataFolder = Path.GetFullPath(new ConfigurationBuilder().AddEnvironmentVariables().AddCommandLine(args).Build()["DataFolder"] ?? "data");
Directory.CreateDirectory(Path.Combine(dataFolder, "wwwroot"));
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = dataFolder, WebRootPath = Path.Combine(dataFolder, "wwwroot") });
builder.WebHost.UseStaticWebAssets();
builder.WebHost.UseUrls("http://127.0.0.1:" + (builder.Configuration["Port"] ?? "5080"));
builder.Configuration["ConnectionStrings:DefaultConnection"] = $"Data Source={Path.Combine(builder.Environment.ContentRootPath, "Oqtane.db")}";

builder.Logging.AddFilter("Microsoft.EntityFrameworkCore", Microsoft.Extensions.Logging.LogLevel.Warning);
var services = builder.Services;
services.AddHttpContextAccessor();
services.AddLocalization();
services.AddDbContextFactory<HostContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));
services.AddIdentityCore<IdentityUser>(options => options.Password.RequireNonAlphanumeric = false).AddEntityFrameworkStores<HostContext>().AddDefaultTokenProviders();
services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(options =>
{
    options.LoginPath = "/login";
    options.Events.OnRedirectToLogin = context => Endpoints.ApiStatus(context, StatusCodes.Status401Unauthorized);
    options.Events.OnRedirectToAccessDenied = context => Endpoints.ApiStatus(context, StatusCodes.Status403Forbidden);
});
services.AddAuthorization(options =>
{
    options.AddPolicy(PolicyNames.ViewModule, policy => policy.Requirements.Add(new PermissionRequirement(EntityNames.Module, PermissionNames.View)));
    options.AddPolicy(PolicyNames.EditModule, policy => policy.Requirements.Add(new PermissionRequirement(EntityNames.Module, PermissionNames.Edit)));
});
services.AddScoped<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, PermissionHandler>();
services.AddCascadingAuthenticationState();
services.AddRazorComponents().AddInteractiveServerComponents();
services.AddTransient<ITenantManager, TenantManager>();
services.AddTransient<IDBContextDependencies, DBContextDependencies>();
services.AddTransient<ILogManager, LogManager>();
services.AddTransient<IUserPermissions, UserPermissions>();
services.AddTransient<IRoleRepository, RoleRepository>();
services.AddTransient<IUserRepository, UserRepository>();
services.AddTransient<IUserManager, UserRepository>();
services.AddTransient<IUserRoleRepository, UserRoleRepository>();
services.AddTransient<INotificationRepository, NotificationRepository>();
services.AddTransient<IModuleDefinitionRepository, ModuleDefinitionRepository>();
services.AddTransient<IFolderRepository, FolderRepository>();
services.AddTransient<IFileRepository, FileRepository>();
services.AddTransient<ISettingService, SettingService>();
services.AddTransient<IProfileService, ProfileService>();
services.AddTransient<IUserService, UserService>();
services.AddScoped(provider => new SiteState { Alias = provider.GetRequiredService<ITenantManager>().GetAlias() });
services.AddScoped(provider => new System.Net.Http.HttpClient { BaseAddress = new Uri(Endpoints.BaseUrl(provider)) });
var mvc = services.AddControllers().AddJsonOptions(options => options.JsonSerializerOptions.IncludeFields = true);
ModuleLoader.Load();
ModuleLoader.ConfigureServices(services, mvc);

var app = builder.Build();
Oqtane.Models.Alias siteAlias;
using (var scope = app.Services.CreateScope())
{
    ModuleLoader.Seed(scope.ServiceProvider);
    ModuleLoader.Install(scope.ServiceProvider);
    siteAlias = scope.ServiceProvider.GetRequiredService<ITenantManager>().GetAlias();
}
app.Use((context, next) =>
{
    context.Items["Alias"] = Endpoints.RequestAlias(context, siteAlias);
    return next();
});
app.UseStaticFiles(new StaticFileOptions { FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(app.Environment.WebRootPath) });
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
ModuleLoader.Configure(app, app.Environment);
Endpoints.Map(app);
app.MapControllers();
app.MapStaticAssets();
app.MapRazorComponents<Oqtane.Components.App>().AddInteractiveServerRenderMode();
app.Run();

public partial class Program
{
}
