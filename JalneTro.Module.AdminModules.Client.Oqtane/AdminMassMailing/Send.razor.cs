/*
 * Lets an editor pick a role, see how many users are in it, and then send a mass notification to
 * that role. OnInitializedAsync reads the record id from the query string and loads the roles.
 * Choosing a role in the select goes through the selectedRoleId setter, which resolves the Role
 * object and asks the server for the user count. Once a count has arrived, the render adds the
 * count row and a confirm dialog. Confirming the dialog runs Save, which checks the form and sends
 * the notification for the chosen role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Oqtane.Models;
using Oqtane.Modules;
using Oqtane.Modules.Controls;
using Oqtane.Services;
using Oqtane.Shared;
using Oqtane.UI;
using JalneTro.Module.AdminModules.Models;
using JalneTro.Module.AdminModules.Services;

namespace JalneTro.Module.AdminMassMailing
{
    /// <summary>
    /// Builds its markup in code through BuildRenderTree instead of Razor markup, so all UI changes
    /// are made there.
    /// </summary>
    public class Send : ModuleBase
    {
        [Inject]
        private IStringLocalizer<Edit> Localizer { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private IAdminModulesService AdminModulesService { get; set; }

        /// <summary>
        /// Filled by the element reference capture in BuildRenderTree and handed to FormValid in
        /// Save, so Save only works after the first render.
        /// </summary>
        private ElementReference form;
        /// <summary>
        /// Once true, the form's class switches from needs-validation to was-validated, which lets
        /// the browser's validation styles show.
        /// </summary>
        private bool validated = false;
        /// <summary>
        /// Comes from the "id" query value and is sent as AdminModulesId with every count and send
        /// request.
        /// </summary>
        private int _id;

        private List<Role> roles = new List<Role>();
        /// <summary>
        /// -1 equals the value of the disabled placeholder option, so the select shows "Select
        /// Role" until the user picks a real role.
        /// </summary>
        private int _selectedRoleId = -1;
        private int selectedRoleId
        {
            get => _selectedRoleId;
            // The order of steps matters: the id is stored first, then the matching Role is looked
            // up in the loaded list, and only then is the count fetched. The lookup gives null if
            // no loaded role has that id. The fetch is not awaited, so each change of role starts
            // its own request.
            set
            {
                _selectedRoleId = value;
                selectedRole = roles.FirstOrDefault(r => r.RoleId == selectedRoleId);
                RefetchUserCount();
            }
        }

        private Role selectedRole;

        /// <summary>
        /// Null until the first count response arrives; while null, neither the count row nor the
        /// send dialog is rendered.
        /// </summary>
        private int? userCount { get; set; }
        /// <summary>
        /// Runs fire-and-forget from the property setter, so it cannot be awaited; it catches its
        /// own exceptions and shows them as the load error message. StateHasChanged is needed
        /// because the count arrives after the render that the selection change triggered.
        /// </summary>
        private async void RefetchUserCount()
        {
            try
            {
                var emailFields = new EmailFields
                {
                    Role = selectedRole,
                    AdminModulesId = _id,
                    ModuleId = ModuleState.ModuleId
                };
                // The server returns the same EmailFields with UserCount filled in. For example,
                // if 12 users are in the role, userCount becomes 12 and the dialog header starts
                // with "12".
                emailFields = await AdminModulesService.PostUsercountInRole(emailFields);
                userCount = emailFields.UserCount;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await logger.LogError(ex, "Error Loading AdminModules {AdminModulesId} {Error}", _id, ex.Message);
                AddModuleMessage(Localizer["Message.LoadError"], MessageType.Error);
            }
        }

        /// <summary>
        /// Only users with Edit access to the module can open this Send action.
        /// </summary>
        public override SecurityAccessLevel SecurityAccessLevel { get { return SecurityAccessLevel.Edit; } }

        public override string Actions => "Send";
        public override string Title => "Send Notifications";

        public override List<Resource> Resources
        {
            get
            {
                var resources = new List<Resource>();
                resources.Add(new Stylesheet("_content/JalneTro.Module.AdminModules/Module.css"));
                return resources;
            }
        }

        /// <summary>
        /// Each sequence number is fixed to its place in the code, so Blazor's diffing can match
        /// old and new output. The option loop reuses 27–29 on every pass, which is the normal
        /// pattern for a loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "form");
            // Changes from needs-validation to was-validated after Save has run once.
            builder.AddAttribute(1, "class", validated ? " was-validated" : "needs-validation");
            builder.AddAttribute(2, "novalidate");
            builder.AddElementReferenceCapture(3, value => form = value);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row mb-1 align-items-center");
            builder.OpenComponent<Label>(8);
            builder.AddComponentParameter(9, "Class", "col-sm-3");
            builder.AddComponentParameter(10, "For", "role");
            builder.AddComponentParameter(11, "HelpText", "Select a role");
            builder.AddComponentParameter(12, "ResourceKey", "Role");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(b => b.AddContent(14, "Role: ")));
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\n            ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col-sm-9");
            builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputSelect<int>>(18);
            builder.AddAttribute(19, "id", "content");
            builder.AddAttribute(20, "class", "form-control");
            builder.AddAttribute(21, "required", true);
            // Value, ValueChanged and ValueExpression together work like @bind: each pick goes
            // through the selectedRoleId setter, so the count refetch runs on every change.
            builder.AddComponentParameter(22, "Value", selectedRoleId);
            builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { selectedRoleId = value; }));
            builder.AddComponentParameter(24, "ValueExpression", (Expression<Func<int>>)(() => selectedRoleId));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(b =>
            {
                // Placeholder whose value -1 matches the starting selectedRoleId; because it is
                // disabled, the user cannot pick it again.
                b.AddMarkupContent(26, "<option disabled=\"disabled\" selected value=\"-1\">Select Role</option>");
                foreach (var role in roles)
                {
                    b.OpenElement(27, "option");
                    b.AddAttribute(28, "value", role.RoleId);
                    b.AddContent(29, role.Name);
                    b.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // The count row appears only after a count response has arrived.
            if (userCount.HasValue)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "row mb-1 align-items-center");
                builder.OpenComponent<Label>(32);
                builder.AddComponentParameter(33, "Class", "col-sm-3");
                builder.AddComponentParameter(34, "For", "userCount");
                builder.AddComponentParameter(35, "HelpText", "Anzahl an Benutzern in der gewählten Rolle");
                builder.AddComponentParameter(36, "ResourceKey", "Users");
                builder.AddAttribute(37, "ChildContent", (RenderFragment)(b => b.AddContent(38, "Users in Role: ")));
                builder.CloseComponent();
                builder.AddMarkupContent(39, "\n                ");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "col-sm-9");
                builder.AddAttribute(42, "id", "userCount");
                builder.AddContent(43, userCount);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(44, "\n    <p></p>");

            // Because the dialog is only rendered after a count has arrived, Save cannot be
            // reached before a role has been picked and counted.
            if (userCount.HasValue)
            {
                builder.OpenComponent<ActionDialog>(45);
                builder.AddComponentParameter(46, "Header", userCount.HasValue ? userCount.ToString() + " Nachrichten versenden" : "-");
                builder.AddComponentParameter(47, "Message", "Are You Sure You Wish To Send this Mass Notification?");
                builder.AddComponentParameter(48, "Action", "SendConfirm");
                builder.AddComponentParameter(49, "Security", SecurityAccessLevel.Edit);
                builder.AddComponentParameter(50, "Class", "btn btn-success");
                // ActionDialog takes a plain Action, so the async Save is wrapped in one; Save
                // catches its own errors and shows them as module messages.
                builder.AddComponentParameter(51, "OnClick", new Action(async () => await Save()));
                builder.AddComponentParameter(52, "ResourceKey", "SendConfirm");
                builder.CloseComponent();
            }

            builder.OpenComponent<NavLink>(53);
            builder.AddAttribute(54, "class", "btn btn-secondary");
            // Cancel goes to the module's page URL without the Send action.
            builder.AddAttribute(55, "href", NavigateUrl());
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(b => b.AddContent(57, Localizer["Cancel"])));
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Roles are loaded only when the page action is "Send"; otherwise the select shows
                // just the placeholder.
                if (PageState.Action == "Send")
                {
                    // int.Parse throws if "id" is missing or not a number. The catch then logs the
                    // error and shows the load message, and roles stays empty.
                    _id = int.Parse(PageState.QueryString["id"]);
                    this.roles = await AdminModulesService.GetRoles(ModuleState.ModuleId);
                }
            }
            catch (Exception ex)
            {
                await logger.LogError(ex, "Error Loading AdminModules {AdminModulesId} {Error}", _id, ex.Message);
                AddModuleMessage(Localizer["Message.LoadError"], MessageType.Error);
            }
        }

        private async Task Save()
        {
            try
            {
                // Set before the validity check, so the validation styles also show when the form
                // turns out to be invalid.
                validated = true;
                var interop = new Interop(JSRuntime);
                if (await interop.FormValid(form))
                {
                    var emailFields = new EmailFields();

                    emailFields.ModuleId = ModuleState.ModuleId;
                    emailFields.AdminModulesId = _id;
                    emailFields.Role = selectedRole;

                    emailFields = await AdminModulesService.SendMassNotification(emailFields);

                    // The page navigates away only after the send call returns; on an invalid form
                    // the page stays and shows a warning instead.
                    NavigationManager.NavigateTo(NavigateUrl(), false, false);
                }
                else
                {
                    AddModuleMessage(Localizer["Message.SaveValidation"], MessageType.Warning);
                }
            }
            catch (Exception ex)
            {
                await logger.LogError(ex, "Error Saving AdminModules {Error}", ex.Message);
                AddModuleMessage(Localizer["Message.SaveError"], MessageType.Error);
            }
        }
    }
}
