/*
 * Holds using directives for Blazor components, forms, routing, localization, JS interop, Oqtane,
 * and the module's own models and services, followed by a class with a single empty method.
 */
using System.Reflection;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Oqtane.Services;
using Oqtane.Shared;
using Oqtane.UI;
using Oqtane.Modules;
using Oqtane.Modules.Controls;
using Oqtane.Themes;
using Oqtane.Models;
using JalneTro.Module.PremiumArea.Models;
using JalneTro.Module.PremiumArea.Services;

namespace JalneTro.Module.PremiumArea.Client
{
    public class _Imports
    {
        /// <summary>
        /// Execute has an empty body, so calling it has no effect.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
