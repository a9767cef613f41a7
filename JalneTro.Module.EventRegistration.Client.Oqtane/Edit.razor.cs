/*
 * Provides the form for creating or changing an event, with the mode taken from PageState.Action,
 * either Add or Edit. In Edit mode OnInitializedAsync loads the event named by the query id and
 * turns its UTC date into local time. BuildRenderTree binds name, location and date to inputs,
 * seeds a RichTextEditor with the description and captures references to the form and the editor.
 * Save reads the HTML from the editor, asks the browser whether the form is valid, then either
 * adds a new Event or reloads and updates the stored one, converting the date back to UTC, and
 * finally returns to the module's page.
 */
using JalneTro.Module.EventRegistration.Models;
using JalneTro.Module.EventRegistration.Services;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Oqtane.Models;
using Oqtane.Modules;
using Oqtane.Modules.Controls;
using Oqtane.Services;
using Oqtane.UI;
using Oqtane.Shared;
using System;
using System.Linq.Expressions;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;

namespace JalneTro.Module.EventRegistration
{
    public class Edit : ModuleBase
    {
        [Inject] private IStringLocalizer<Edit> Localizer { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IEventRegistrationService EventRegistrationService { get; set; }
        /// <summary>
        /// Captured during rendering; Save reads the description from this editor, since
        /// _description only seeds its initial content.
        /// </summary>
        private RichTextEditor RichTextEditorHtml;
        /// <summary>
        /// Edit access is required here, stricter than the View level of the Details screen.
        /// </summary>
        public override SecurityAccessLevel SecurityAccessLevel { get { return SecurityAccessLevel.Edit; } }

        /// <summary>
        /// One component serves both actions; the code treats Add as create, and every other
        /// action, Edit included, as update.
        /// </summary>
        public override string Actions => "Add,Edit";

        public override string Title => "Manage Event";

        public override List<Resource> Resources => new List<Resource>()
        {
            new Resource { ResourceType = ResourceType.Stylesheet, Url = ModulePath() + "Module.css" }
        };

        /// <summary>
        /// Captured from the form element and passed to FormValid in Save.
        /// </summary>
        private ElementReference form;
        /// <summary>
        /// Stays false until the first Save attempt, so the validation styling class appears only
        /// after the user tries to save.
        /// </summary>
        private bool validated = false;

        private int _id;
        private string _name;
        private string _description;
        /// <summary>
        /// A new event starts at the current local time; Edit mode overwrites it with the stored
        /// date.
        /// </summary>
        private DateTime _eventDate = DateTime.Now;
        private string _location;
        /// <summary>
        /// The four audit fields are filled only in Edit mode and shown only there through
        /// AuditInfo.
        /// </summary>
        private string _createdby;
        private DateTime _createdon;
        private string _modifiedby;
        private DateTime _modifiedon;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "form");
            // Switches from needs-validation to was-validated once validated is set, which makes
            // the required-field styling visible.
            builder.AddAttribute(1, "class", validated ? " was-validated" : "needs-validation");
            // Turns off the browser's own validation handling; validity is queried instead through
            // interop in Save.
            builder.AddAttribute(2, "novalidate");
            builder.AddElementReferenceCapture(3, value => form = value);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "container");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row mb-1 align-items-center");
            builder.OpenComponent<Label>(8);
            builder.AddComponentParameter(9, "Class", "col-sm-3");
            builder.AddComponentParameter(10, "For", "name");
            builder.AddComponentParameter(11, "HelpText", "Enter a name");
            builder.AddComponentParameter(12, "ResourceKey", "Name");
            builder.AddAttribute(13, "ChildContent", new RenderFragment(content => content.AddContent(14, "Name: ")));
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\n            ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col-sm-9");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "id", "name");
            builder.AddAttribute(20, "class", "form-control");
            // Required makes an empty name fail the form check in Save.
            builder.AddAttribute(21, "required");
            builder.AddAttribute(22, "value", BindConverter.FormatValue(_name));
            // Manual binding: the value is written from _name and the change callback writes back,
            // so _name updates on change (leaving the field), not on each keystroke.
            builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => _name = value), _name));
            // Tells the renderer the change event updates the value attribute, so the typed text
            // is not overwritten with an outdated value.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(24, "\n        ");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "row mb-1 align-items-center");
            builder.OpenComponent<Label>(27);
            builder.AddComponentParameter(28, "Class", "col-sm-3");
            builder.AddComponentParameter(29, "For", "location");
            builder.AddComponentParameter(30, "HelpText", "Enter a Location");
            builder.AddComponentParameter(31, "ResourceKey", "Location");
            builder.AddAttribute(32, "ChildContent", new RenderFragment(content => content.AddContent(33, "Location: ")));
            builder.CloseComponent();
            builder.AddMarkupContent(34, "\n            ");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "col-sm-9");
            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "id", "location");
            builder.AddAttribute(39, "class", "form-control");
            // Location is required as well, so an empty value fails the form check.
            builder.AddAttribute(40, "required");
            builder.AddAttribute(41, "value", BindConverter.FormatValue(_location));
            builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => _location = value), _location));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(43, "\n        ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "row mb-1 align-items-center");
            builder.OpenComponent<Label>(46);
            builder.AddComponentParameter(47, "Class", "col-sm-3");
            builder.AddComponentParameter(48, "For", "eventdate");
            builder.AddComponentParameter(49, "HelpText", "Enter a Date");
            builder.AddComponentParameter(50, "ResourceKey", "EventDate");
            builder.AddAttribute(51, "ChildContent", new RenderFragment(content => content.AddContent(52, "EventDate: ")));
            builder.CloseComponent();
            builder.AddMarkupContent(53, "\n            ");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "col-sm-9");
            // Type DateTimeLocal renders a date-and-time picker without a time zone, which is why
            // dates are converted to local time on load and to UTC on save.
            builder.OpenComponent<InputDate<DateTime>>(56);
            builder.AddComponentParameter(57, "id", "eventdate");
            builder.AddComponentParameter(58, "class", "form-control");
            builder.AddComponentParameter(59, "Type", InputDateType.DateTimeLocal);
            builder.AddComponentParameter(60, "Value", _eventDate);
            // Value, ValueChanged and ValueExpression together form the binding for the input
            // component; the expression identifies the bound field.
            builder.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, new Action<DateTime>(value => _eventDate = value)));
            Expression<Func<DateTime>> eventDateExpression = () => _eventDate;
            builder.AddComponentParameter(62, "ValueExpression", eventDateExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(63, "\n        ");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "mb-1 align-items-center");
            builder.OpenComponent<Label>(66);
            builder.AddComponentParameter(67, "Class", "");
            builder.AddComponentParameter(68, "For", "description");
            builder.AddComponentParameter(69, "HelpText", "Enter a description");
            builder.AddComponentParameter(70, "ResourceKey", "Description");
            builder.AddAttribute(71, "ChildContent", new RenderFragment(content => content.AddContent(72, "Description: ")));
            builder.CloseComponent();
            builder.AddMarkupContent(73, "\n            ");
            // Content only supplies the starting HTML; the user's edits stay inside the editor
            // until Save calls GetHtml.
            builder.OpenComponent<RichTextEditor>(74);
            builder.AddComponentParameter(75, "Content", _description);
            builder.AddComponentParameter(76, "Placeholder", "Enter a description");
            builder.AddComponentReferenceCapture(77, value => RichTextEditorHtml = (RichTextEditor)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(78, "\n    ");
            builder.OpenElement(79, "button");
            // Type button keeps the click from submitting the form; Save runs only through
            // onclick.
            builder.AddAttribute(80, "type", "button");
            builder.AddAttribute(81, "class", "btn btn-success");
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddContent(83, Localizer["Save"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(84, "\n    ");
            builder.OpenComponent<NavLink>(85);
            builder.AddComponentParameter(86, "class", "btn btn-secondary");
            // Cancel goes back to the page's default URL without saving anything.
            builder.AddComponentParameter(87, "href", NavigateUrl());
            builder.AddAttribute(88, "ChildContent", new RenderFragment(content => content.AddContent(89, Localizer["Cancel"].Value)));
            builder.CloseComponent();
            builder.AddMarkupContent(90, "\n    <br><br>");
            // Audit data exists only for a stored event, so it is shown in Edit mode only.
            if (PageState.Action == "Edit")
            {
                builder.OpenComponent<AuditInfo>(91);
                builder.AddComponentParameter(92, "CreatedBy", _createdby);
                builder.AddComponentParameter(93, "CreatedOn", _createdon);
                builder.AddComponentParameter(94, "ModifiedBy", _modifiedby);
                builder.AddComponentParameter(95, "ModifiedOn", _modifiedon);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Add mode loads nothing and keeps the defaults; in Edit mode a missing or non-numeric id
        /// throws, and the catch shows a load error with an empty form.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                if (PageState.Action == "Edit")
                {
                    _id = int.Parse(PageState.QueryString["id"]);
                    var EventRegistration = await EventRegistrationService.GetEventAsync(_id, ModuleState.ModuleId);
                    if (EventRegistration != null)
                    {
                        _name = EventRegistration.Name;
                        _description = EventRegistration.Description;
                        // The stored UTC date is turned into local time for the picker; Save
                        // reverses this.
                        _eventDate = EventRegistration.EventDate.ToLocalTime();
                        _location = EventRegistration.Location;
                        _createdby = EventRegistration.CreatedBy;
                        _createdon = EventRegistration.CreatedOn;
                        _modifiedby = EventRegistration.ModifiedBy;
                        _modifiedon = EventRegistration.ModifiedOn;
                    }
                }

            }
            catch (Exception ex)
            {
                await logger.LogError(ex, "Error Loading EventRegistration {EventRegistrationId} {Error}", _id, ex.Message);
                AddModuleMessage(Localizer["Message.LoadError"], MessageType.Error);
            }
        }

        /// <summary>
        /// Any exception, from the editor, the validity check or the service, is logged and shown
        /// as a save error, and the page stays open.
        /// </summary>
        private async Task Save()
        {
            try
            {
                // Set first, so the validation styling shows even when this attempt is rejected.
                validated = true;
                Oqtane.UI.Interop interop = new Oqtane.UI.Interop(JSRuntime);
                // The editor is read before the validity check, so this runs on every attempt.
                string content = await RichTextEditorHtml.GetHtml();
                content = Utilities.FormatContent(content, PageState.Alias, "save");
                // An invalid form stops here with a warning; nothing is stored and no navigation
                // happens.
                if (await interop.FormValid(form))
                {
                    if (PageState.Action == "Add")
                    {
                        JalneTro.Module.EventRegistration.Models.Event EventRegistration = new()
                        {
                            ModuleId = ModuleState.ModuleId,

                            Name = _name,
                            Description = content,
                            EventDate = _eventDate.ToUniversalTime(),
                            Location = _location
                        };
                        EventRegistration = await EventRegistrationService.AddEventAsync(EventRegistration);
                        await logger.LogInformation("EventRegistration Added {EventRegistration}", EventRegistration);
                    }
                    else
                    {
                        // The stored event is fetched again so fields not on this form keep their
                        // values; if it comes back null, setting Name throws and is reported as a
                        // save error.
                        var EventRegistration = await EventRegistrationService.GetEventAsync(_id, ModuleState.ModuleId);

                        EventRegistration.Name = _name;
                        EventRegistration.Description = content;
                        EventRegistration.EventDate = _eventDate.ToUniversalTime();
                        EventRegistration.Location = _location;
                        await EventRegistrationService.UpdateEventAsync(EventRegistration);
                        await logger.LogInformation("EventRegistration Updated {EventRegistration}", EventRegistration);
                    }
                    // Returns to the module's page through client-side navigation, adding a
                    // history entry rather than replacing one.
                    NavigationManager.NavigateTo(NavigateUrl(), false, false);
                }
                else
                {
                    AddModuleMessage(Localizer["Message.SaveValidation"], MessageType.Warning);
                }
            }
            catch (Exception ex)
            {
                await logger.LogError(ex, "Error Saving EventRegistration {Error}", ex.Message);
                AddModuleMessage(Localizer["Message.SaveError"], MessageType.Error);
            }
        }
    }
}
