// Stand-in for Oqtane: the page state, the browser interop and the frame that renders a module control.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Oqtane.Models;
using Module = Oqtane.Models.Module;
using Oqtane.Modules;
using Oqtane.Security;
using Oqtane.Shared;

namespace Oqtane.UI
{
    public class PageState
    {
        public Alias Alias { get; set; }
        public Site Site { get; set; }
        public Page Page { get; set; }
        public User User { get; set; }
        public Uri Uri { get; set; }
        public Dictionary<string, string> QueryString { get; set; } = new Dictionary<string, string>();
        public int ModuleId { get; set; } = -1;
        public string Action { get; set; } = "";
    }

    public class Interop
    {
        private readonly IJSRuntime _jsRuntime;

        public Interop(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        /// <summary>Asks the browser whether every field of the form passes its validation.</summary>
        public async Task<bool> FormValid(ElementReference form)
        {
            return await _jsRuntime.InvokeAsync<bool>("Oqtane.Interop.formValid", form);
        }
    }

    /// <summary>
    /// Renders one module control for the page: checks the control's access level, cascades the
    /// page and module state, shows the module's messages, and for the Settings action adds the
    /// Save button that calls the control's UpdateSettings().
    /// </summary>
    public class RenderModeBoundary : ComponentBase
    {
        [Parameter] public PageState PageState { get; set; }
        [Parameter] public Module ModuleState { get; set; }
        [Parameter] public Type ModuleType { get; set; }

        private string _message;
        private MessageType _messageType;
        private DynamicComponent _control;
        /// <summary>An instance of the control type, read for its title and access level.</summary>
        private ModuleBase _instance;

        public void AddModuleMessage(string message, MessageType type)
        {
            _message = message;
            _messageType = type;
            InvokeAsync(StateHasChanged);
        }

        protected override void OnParametersSet()
        {
            _message = null;
            _instance = (ModuleBase)Activator.CreateInstance(ModuleType);
        }

        public static bool IsAuthorized(SecurityAccessLevel level, User user, Module module) => level switch
        {
            SecurityAccessLevel.Anonymous => true,
            SecurityAccessLevel.View => UserSecurity.IsAuthorized(user, PermissionNames.View, module.PermissionList),
            SecurityAccessLevel.Edit => UserSecurity.IsAuthorized(user, PermissionNames.Edit, module.PermissionList),
            SecurityAccessLevel.Admin => UserSecurity.IsAuthorized(user, RoleNames.Admin),
            _ => UserSecurity.IsAuthorized(user, RoleNames.Host)
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var settings = PageState.Action == "Settings";
            var level = settings ? SecurityAccessLevel.Edit : _instance.SecurityAccessLevel;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "module");
            if (!string.IsNullOrEmpty(_instance.Title))
            {
                builder.AddMarkupContent(2, $"<h2>{System.Net.WebUtility.HtmlEncode(_instance.Title)}</h2>");
            }
            if (!string.IsNullOrEmpty(_message))
            {
                var css = _messageType switch { MessageType.Success => "success", MessageType.Warning => "warning", MessageType.Error => "danger", _ => "info" };
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "alert alert-" + css);
                builder.AddAttribute(5, "role", "alert");
                builder.AddContent(6, (MarkupString)_message);
                builder.CloseElement();
            }
            if (IsAuthorized(level, PageState.User, ModuleState))
            {
                builder.OpenComponent<CascadingValue<PageState>>(7);
                builder.AddComponentParameter(8, "Value", PageState);
                builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(b1 =>
                {
                    b1.OpenComponent<CascadingValue<Module>>(10);
                    b1.AddComponentParameter(11, "Value", ModuleState);
                    b1.AddComponentParameter(12, "ChildContent", (RenderFragment)(b2 =>
                    {
                        b2.OpenComponent<CascadingValue<RenderModeBoundary>>(13);
                        b2.AddComponentParameter(14, "Value", this);
                        b2.AddComponentParameter(15, "IsFixed", true);
                        b2.AddComponentParameter(16, "ChildContent", (RenderFragment)(b3 =>
                        {
                            b3.OpenComponent<DynamicComponent>(17);
                            b3.AddComponentParameter(18, "Type", ModuleType);
                            b3.AddComponentReferenceCapture(19, c => _control = (DynamicComponent)c);
                            b3.CloseComponent();
                        }));
                        b2.CloseComponent();
                    }));
                    b1.CloseComponent();
                }));
                builder.CloseComponent();
                if (settings)
                {
                    builder.OpenElement(20, "button");
                    builder.AddAttribute(21, "type", "button");
                    builder.AddAttribute(22, "class", "btn btn-success");
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
                    builder.AddContent(24, "Save");
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(25, PageState.User == null
                    ? "<p>You are not authorized to access this content. <a href=\"/login\">Login</a></p>"
                    : "<p>You are not authorized to access this content.</p>");
            }
            builder.CloseElement();
        }

        private async Task SaveSettings()
        {
            var method = _control?.Instance?.GetType().GetMethod("UpdateSettings", BindingFlags.Public | BindingFlags.Instance);
            if (method != null)
            {
                await (Task)method.Invoke(_control.Instance, null);
                if (string.IsNullOrEmpty(_message)) AddModuleMessage("Settings Saved", MessageType.Success);
            }
        }
    }
}
