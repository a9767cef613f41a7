/*
 * Brings component, form, routing, JS interop and Oqtane namespaces into scope for the client
 * namespace. The class holds no state, and its Execute method has an empty body.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Oqtane.Shared;
using Oqtane.UI;
using Oqtane.Models;
using Oqtane.Services;
using Oqtane.Modules;
using Oqtane.Modules.Controls;
using JalneTro.Module.AdminModules;
using JalneTro.Module.AdminModules.Client;

namespace JalneTro.Module.AdminModules.Client
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
