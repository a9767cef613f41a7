/*
 * Shows one event, chosen by the id in the query string, and lets a signed-in user accept or
 * decline it. OnInitializedAsync loads the site's profile definitions, the user's settings, the
 * event and any answer the user has already stored. BuildRenderTree then picks one of three views:
 * a login prompt for anonymous visitors, both buttons when there is no answer yet, or the current
 * status with a button to reverse it. Zusage and Absage both go through SendResponse, which first
 * checks the profile with ValidateProfiles and GetProfileValue, then adds or updates the stored
 * answer and copies its ResponseType into Status.
 */
using JalneTro.Module.EventRegistration.Models;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Oqtane;
using Oqtane.Modules;
using System;
using Microsoft.Extensions.Localization;
using Oqtane.Shared;
using System.Collections.Generic;
using JalneTro.Module.EventRegistration.Services;
using Oqtane.Services;
using Oqtane.Models;
using Oqtane.Security;
using System.Text.RegularExpressions;

namespace JalneTro.Module.EventRegistration
{
    public class Details : ModuleBase
    {
        [Inject] private ISettingService SettingService { get; set; }
        [Inject] private IProfileService ProfileService { get; set; }
        [Inject] private IUserService UserService { get; set; }
        [Inject] private IStringLocalizer<SharedResources> SharedLocalizer { get; set; }
        [Inject] private IStringLocalizer<Edit> Localizer { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IEventRegistrationService EventRegistrationService { get; set; }

        /// <summary>
        /// Profile definitions for the site, loaded only for signed-in users; an empty list makes
        /// ValidateProfiles pass without any checks.
        /// </summary>
        private List<Profile> _profiles = new List<Profile>();
        private int _id;
        private string _name;
        private string _description;
        private DateTime _eventDate;
        private string _location;
        /// <summary>
        /// The user's stored answer, or null until one exists; null makes SendResponse add a new
        /// answer instead of updating this one.
        /// </summary>
        private JalneTro.Module.EventRegistration.Models.Response _response;
        /// <summary>
        /// Null means no answer yet, true means accepted and false means declined; this value alone
        /// picks which button block BuildRenderTree renders.
        /// </summary>
        private bool? Status;
        /// <summary>
        /// The user's settings that GetProfileValue reads from; it stays null for anonymous
        /// visitors or when the user lookup returns nothing.
        /// </summary>
        private Dictionary<string, string> _settings;

        /// <summary>
        /// View access lets any visitor open the page; answering still needs PageState.User, which
        /// BuildRenderTree checks before showing any button.
        /// </summary>
        public override SecurityAccessLevel SecurityAccessLevel { get { return SecurityAccessLevel.View; } }

        public override string Actions => "Details";

        public override string Title => "Event Details";

        public override List<Resource> Resources => new List<Resource>()
        {
            new Resource { ResourceType = ResourceType.Stylesheet, Url = ModulePath() + "Module.css" }
        };

        /// <summary>
        /// Sequence numbers are fixed per source position and differ in every branch, so the
        /// renderer can diff the tree; keep them unique and constant when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Anmeldung zum Event</h3>\n\n");
            builder.OpenElement(1, "p");
            builder.AddContent(2, "Willst du am Event (");
            builder.AddContent(3, _name);
            builder.AddContent(4, ") teilnehmen?");
            builder.CloseElement();
            builder.AddMarkupContent(5, "\n");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "mb-6");
            // The date is stored in UTC (Edit converts with ToUniversalTime before saving), so it
            // is turned back into local time for display.
            builder.AddContent(8, _eventDate.ToLocalTime());
            builder.AddContent(9, " - ");
            builder.AddContent(10, _location);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n");
            builder.OpenElement(12, "div");
            // The description is inserted as raw HTML without encoding; it is the rich-text HTML
            // saved by Edit.
            builder.AddContent(13, new MarkupString(_description));
            builder.CloseElement();

            // SendResponse reads PageState.User.UserId, so buttons are rendered only inside this
            // signed-in branch.
            if (PageState.User != null)
            {
                if (Status.HasValue)
                {
                    builder.OpenElement(14, "p");
                    builder.AddAttribute(15, "class", "mt-2");
                    builder.AddMarkupContent(16, "<strong>Status: </strong>");
                    // An accepted answer offers only the decline button; the else branch shows the
                    // declined status and offers only the accept button.
                    if (Status.Value)
                    {
                        builder.OpenElement(17, "span");
                        builder.AddAttribute(18, "class", "fontsizeInf");
                        builder.AddContent(19, Localizer["Zugesagt"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(20, "<br>\n                ");
                        builder.OpenElement(21, "p");
                        builder.OpenElement(22, "button");
                        builder.AddAttribute(23, "class", "btn btn-danger");
                        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Absage));
                        builder.AddContent(25, Localizer["Absagen"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(26, "span");
                        builder.AddAttribute(27, "class", "fontsizeInf");
                        builder.AddContent(28, Localizer["Abgesagt"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(29, "<br>\n                ");
                        builder.OpenElement(30, "p");
                        builder.OpenElement(31, "button");
                        builder.AddAttribute(32, "class", "btn btn-success");
                        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Zusage));
                        builder.AddContent(34, Localizer["Zusagen"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    // With no stored answer, both buttons are shown side by side.
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "buttons");
                    builder.OpenElement(37, "button");
                    builder.AddAttribute(38, "class", "btn btn-success");
                    builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Zusage));
                    builder.AddContent(40, Localizer["Zusagen"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(41, "\n            ");
                    builder.OpenElement(42, "button");
                    builder.AddAttribute(43, "class", "btn btn-danger");
                    builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Absage));
                    builder.AddContent(45, Localizer["Absagen"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Anonymous visitors get a hint plus Oqtane's Login control and a UserProfile
                // control with ShowRegister set, instead of any answer buttons.
                builder.AddMarkupContent(46, "<p class=\"mt-3\">Um dich für dieses Event zu registrieren, muss man sich zuerst anmelden.</p>\n    ");
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "gap-2");
                builder.OpenComponent<Oqtane.Themes.Controls.Login>(49);
                builder.CloseComponent();
                builder.AddMarkupContent(50, "\n        ");
                builder.OpenComponent<Oqtane.Themes.Controls.UserProfile>(51);
                builder.AddComponentParameter(52, "ShowRegister", true);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Nothing is stored unless the profile check passes. The service call returns the saved
        /// answer, which replaces _response so later clicks update that record. Status follows the
        /// result only when it is not null; a null result leaves the shown status as it was and
        /// clears _response, so the next click tries to add again.
        /// </summary>
        private async Task SendResponse(bool response)
        {

            if (ValidateProfiles())
            {
                if (_response == null)
                {
                    _response = new();
                    _response.EventRegistrationId = _id;
                    _response.OwnerId = PageState.User.UserId;
                    _response.ModuleId = ModuleState.ModuleId;
                    _response.ResponseType = response;
                    _response = await EventRegistrationService.AddResponseAsync(_response);
                }
                else
                {
                    _response.ResponseType = response;
                    _response = await EventRegistrationService.UpdateResponseAsync(_response);
                }
                if (_response != null)
                {
                    Status = _response.ResponseType;
                }
            }else
            {
                // The current path and query are escaped so they survive as one returnurl value,
                // letting the profile page send the user back here.
                var url = Uri.EscapeDataString(new Uri(NavigationManager.Uri).PathAndQuery);
                string path = $"/profile?tab=Profile&returnurl={url}";
                string msg = $"Vervollständige hier dein Profil mit deinem Jahrgang und deiner Fachrichtung: <a href=\"{path}\">Link zum Profil</a>";
                // ValidateProfiles has already added a warning naming the failing field; this adds
                // a second one whose HTML link points to the profile tab.
                AddModuleMessage(string.Format(SharedLocalizer["ProfileRequired"], msg), MessageType.Warning);
            }
        }

        /// <summary>
        /// Click handlers return their task, so the screen renders again once the answer is saved
        /// and exceptions from SendResponse reach the renderer.
        /// </summary>
        private async Task Zusage()
        {
            await SendResponse(true);
        }

        private async Task Absage()
        {
            await SendResponse(false);
        }

        /// <summary>
        /// Profiles and settings are loaded only for signed-in users. The event id is parsed
        /// afterwards, so any failure in loading, parsing or fetching lands in the single catch,
        /// which leaves the event fields empty and shows a load error.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                if (PageState.User != null)
                {
                    _profiles = await ProfileService.GetProfilesAsync(PageState.Site.SiteId);
                    // get user settings
                    var user = await UserService.GetUserAsync(PageState.User.UserId, PageState.Site.SiteId);
                    if (user != null)
                    {
                        _settings = user.Settings;
                    }
                }
                // Int32.Parse throws when id is missing or not a number; the catch then logs with
                // _id still 0.
                _id = Int32.Parse(PageState.QueryString["id"]);
                // The call returns the event and an answer together; the answer is treated as this
                // user's stored response.
                var (evnt, response) = await EventRegistrationService.GetEventDetails(_id, ModuleState.ModuleId);
                if (evnt != null)
                {
                    _name = evnt.Name;
                    _description = evnt.Description;
                    _eventDate = evnt.EventDate; 
                    _location = evnt.Location;
                }
                // Status is set only from an existing answer; otherwise it stays null and both
                // buttons are shown.
                if (response != null) {
                    _response = response;
                    Status = response.ResponseType;
                }
            }
            catch (Exception ex)
            {
                await logger.LogError(ex, "Error Loading EventRegistration {EventRegistrationId} {Error}", _id, ex.Message);
                AddModuleMessage(Localizer["Message.LoadError"], MessageType.Error);
            }
        }

        /// <summary>
        /// Walks the profile definitions in order and stops at the first one that fails, returning
        /// false after a warning naming that property's title. Returns true only when every checked
        /// property passes; an empty _profiles list returns true at once.
        /// </summary>
        private bool ValidateProfiles()
        {
            foreach (var property in _profiles)
            {
                // Reads the value with an empty default, so an unset property is tested as an
                // empty string below.
                string value = GetProfileValue(property.Name, string.Empty);

                // initialize setting with default value if empty
                if (string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(property.DefaultValue))
                {
                    // Only the local _settings dictionary is updated; the local value used by the
                    // checks below is not read again.
                    _settings = SettingService.SetSetting(_settings, property.Name, property.DefaultValue);
                }

                // Private properties are checked only when the user is an admin; for everyone else
                // they are skipped.
                if (!property.IsPrivate || UserSecurity.IsAuthorized(PageState.User, RoleNames.Admin))
                {
                    // validate required properties
                    if (property.IsRequired && string.IsNullOrEmpty(value))
                    {
                        AddModuleMessage(string.Format(SharedLocalizer["ProfileRequired"], property.Title), MessageType.Warning);
                        return false;
                    }

                    // validate regular expression
                    if (!string.IsNullOrEmpty(property.Validation) && !new Regex(property.Validation).Match(value).Success)
                    {
                        AddModuleMessage(string.Format(SharedLocalizer["ProfileInvalid"], property.Title), MessageType.Warning);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up a setting in _settings, falling back to DefaultValue, and strips any prefix up
        /// to the first "]".
        /// </summary>
        private string GetProfileValue(string SettingName, string DefaultValue)
        {
            var setting = SettingService.GetSetting(_settings, SettingName, DefaultValue);
            // Only text after the first "]" is kept: "[x]abc" gives "abc", and "a]b]c" gives
            // "b]c".
            if (setting.Contains("]"))
                setting = setting.Substring(setting.IndexOf("]") + 1);
            return setting;
        }
    }
}
