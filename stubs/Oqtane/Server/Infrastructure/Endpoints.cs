// Stand-in for Oqtane: the host's own endpoints: sign-in, password reset, file download, and the
// module export, import and search calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Interfaces;
using Oqtane.Models;
using Oqtane.Repository;
using Oqtane.Security;
using Oqtane.Shared;

namespace Oqtane.Infrastructure
{
    public static class Endpoints
    {
        public static Task ApiStatus(RedirectContext<CookieAuthenticationOptions> context, int status)
        {
            if (context.Request.Path.StartsWithSegments("/api")) context.Response.StatusCode = status;
            else context.Response.Redirect(context.RedirectUri);
            return Task.CompletedTask;
        }

        public static string BaseUrl(IServiceProvider provider)
        {
            var request = provider.GetRequiredService<IHttpContextAccessor>().HttpContext?.Request;
            return request != null && request.Host.HasValue ? $"{request.Scheme}://{request.Host}/" : "http://127.0.0.1:" + (provider.GetRequiredService<IConfiguration>()["Port"] ?? "5080") + "/";
        }

        /// <summary>The site's alias, named as the request reached the host.</summary>
        public static Alias RequestAlias(HttpContext context, Alias siteAlias) => new Alias
        {
            AliasId = siteAlias.AliasId,
            TenantId = siteAlias.TenantId,
            SiteId = siteAlias.SiteId,
            Name = context.Request.Host.HasValue ? context.Request.Host.Value : siteAlias.Name,
            Protocol = context.Request.Scheme + "://"
        };

        private static IResult Html(string title, string body) => Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}<p><a href=\"/\">Home</a></p></body></html>", "text/html");

        public static void Map(WebApplication app)
        {
            app.MapGet("/login", (string returnurl) => Html("Login",
                $"<form method=\"post\"><input type=\"hidden\" name=\"returnurl\" value=\"{WebUtility.HtmlEncode(returnurl ?? "/")}\"><p><label>Username <input name=\"username\"></label></p><p><label>Password <input name=\"password\" type=\"password\"></label></p><button type=\"submit\">Login</button></form>"));

            app.MapPost("/login", async (HttpContext context, UserManager<IdentityUser> identity, IDbContextFactory<HostContext> factory) =>
            {
                var form = await context.Request.ReadFormAsync();
                var identityUser = await identity.FindByNameAsync(form["username"].ToString());
                if (identityUser == null || !await identity.CheckPasswordAsync(identityUser, form["password"].ToString()))
                {
                    return Html("Login", "<p>Invalid username or password. <a href=\"/login\">Try again</a></p>");
                }
                using var db = factory.CreateDbContext();
                var user = new UserRepository(factory).GetUser(db.User.First(u => u.Username == identityUser.UserName).UserId, 1);
                var claims = new List<Claim> { new Claim(ClaimTypes.NameIdentifier, user.UserId.ToString()), new Claim(ClaimTypes.Name, user.Username) };
                claims.AddRange(user.Roles.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(role => new Claim(ClaimTypes.Role, role)));
                await context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme)));
                var returnUrl = form["returnurl"].ToString();
                return Results.Redirect(returnUrl.StartsWith('/') ? returnUrl : "/");
            }).DisableAntiforgery();

            app.MapGet("/logout", async (HttpContext context) =>
            {
                await context.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
                return Results.Redirect("/");
            });

            app.MapGet("/reset", (string name, string token) => Html("Reset Password",
                $"<form method=\"post\"><input type=\"hidden\" name=\"name\" value=\"{WebUtility.HtmlEncode(name)}\"><input type=\"hidden\" name=\"token\" value=\"{WebUtility.HtmlEncode(token)}\"><p><label>New Password <input name=\"password\" type=\"password\"></label></p><button type=\"submit\">Reset</button></form>"));

            app.MapPost("/reset", async (HttpContext context, UserManager<IdentityUser> identity) =>
            {
                var form = await context.Request.ReadFormAsync();
                var identityUser = await identity.FindByNameAsync(form["name"].ToString());
                var result = identityUser == null ? IdentityResult.Failed() : await identity.ResetPasswordAsync(identityUser, form["token"].ToString(), form["password"].ToString());
                return Html("Reset Password", result.Succeeded ? "<p>Your password has been reset. <a href=\"/login\">Login</a></p>" : "<p>The password could not be reset: " + WebUtility.HtmlEncode(string.Join(" ", result.Errors.Select(e => e.Description))) + "</p>");
            }).DisableAntiforgery();

            app.MapGet("/api/file/download/{id:int}", (int id, HttpContext context) => ServeFile(context, id, false));
            app.MapGet("/api/file/download/{id:int}/attach", (int id, HttpContext context) => ServeFile(context, id, true));
            // Width and height are matched by the route but not used, so the stored file is served
            // at its own size, unlike Oqtane, whose image endpoint serves a resized copy.
            app.MapGet("/api/file/image/{id:int}/{width:int}/{height:int}", (int id, HttpContext context) => ServeFile(context, id, false));

            app.MapGet("/api/host/export", (int moduleid, HttpContext context) =>
                WithManager<IPortable>(context, moduleid, (manager, module, _) => Results.Text(manager.ExportModule(module), "application/json")));
            app.MapPost("/api/host/import", (int moduleid, HttpContext context) =>
                WithManager<IPortable>(context, moduleid, (manager, module, definition) =>
                {
                    var content = new StreamReader(context.Request.Body).ReadToEndAsync().GetAwaiter().GetResult();
                    manager.ImportModule(module, content, definition.Version);
                    return Results.Ok();
                })).DisableAntiforgery();
            app.MapPost("/api/host/uninstall", (int moduleid, HttpContext context) =>
                WithManager<IInstallable>(context, moduleid, (manager, _, _) =>
                    Results.Json(manager.Uninstall(context.RequestServices.GetRequiredService<ITenantManager>().GetTenant())))).DisableAntiforgery();
            app.MapGet("/api/host/search", (int moduleid, DateTime? since, HttpContext context) =>
                WithManager<ISearchable>(context, moduleid, (manager, module, _) =>
                    Results.Json(manager.GetSearchContentsAsync(new PageModule { ModuleId = module.ModuleId, Module = module }, since ?? DateTime.MinValue).GetAwaiter().GetResult())));
        }

        /// <summary>A file of a folder that the caller may view, inline or as an attachment.</summary>
        private static IResult ServeFile(HttpContext context, int id, bool attach)
        {
            var services = context.RequestServices;
            var files = services.GetRequiredService<IFileRepository>();
            var file = files.GetFile(id);
            if (file == null) return Results.NotFound();
            // Folder permissions are checked against site 1 here, unlike Oqtane, which uses the
            // site of the request's alias.
            if (!services.GetRequiredService<IUserPermissions>().IsAuthorized(context.User, 1, EntityNames.Folder, file.FolderId, PermissionNames.View)) return Results.StatusCode(StatusCodes.Status403Forbidden);
            var path = files.GetFilePath(file);
            if (!System.IO.File.Exists(path)) return Results.NotFound();
            var contentType = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(file.Name, out var type) ? type : "application/octet-stream";
            return Results.File(path, contentType, attach ? file.Name : null);
        }

        /// <summary>Runs a module's manager for a caller who may edit the module.</summary>
        private static IResult WithManager<T>(HttpContext context, int moduleId, Func<T, Module, ModuleDefinition, IResult> action) where T : class
        {
            var services = context.RequestServices;
            if (!services.GetRequiredService<IUserPermissions>().IsAuthorized(context.User, 1, EntityNames.Module, moduleId, PermissionNames.Edit)) return Results.StatusCode(StatusCodes.Status403Forbidden);
            using var db = services.GetRequiredService<IDbContextFactory<HostContext>>().CreateDbContext();
            var module = db.Module.Find(moduleId);
            var definition = module == null ? null : db.ModuleDefinition.FirstOrDefault(d => d.ModuleDefinitionName == module.ModuleDefinitionName);
            if (definition == null) return Results.NotFound();
            module.ModuleDefinition = definition;
            return ModuleLoader.CreateManager(services, definition) is T manager ? action(manager, module, definition) : Results.NotFound();
        }
    }
}
