/*
 * A module settings panel built by hand in BuildRenderTree: a localized label and one text box
 * bound two-way to _value. OnInitializedAsync loads the module's settings and copies the
 * "SettingName" entry into _value, defaulting to empty. UpdateSettings reloads the current
 * settings, replaces only that key and saves the whole dictionary back. Typing alone changes only
 * _value, so UpdateSettings must run for an edit to persist. A failure in either method is shown
 * as a module error message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Oqtane.Modules;
using Oqtane.Modules.Controls;
using Oqtane.Services;

namespace JalneTro.Module.PremiumArea
{
    public class Settings : ModuleBase
    {
        /// <summary>
        /// The assembly-qualified type name that the Label uses to find its localized resources.
        /// </summary>
        private string resourceType = "JalneTro.Module.PremiumArea.Settings, JalneTro.Module.PremiumArea.Client.Oqtane";

        public override string Title => "PremiumArea Settings";

        /// <summary>
        /// The text box's current value. It stays null if loading fails or has not finished.
        /// </summary>
        string _value;

        [Inject]
        private IStringLocalizer<Settings> Localizer { get; set; }

        [Inject]
        private ISettingService SettingService { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals that must stay unique and constant per position, so
        /// that Blazor's diff can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row mb-1 align-items-center");

            builder.OpenComponent<Label>(4);
            builder.AddComponentParameter(5, "Class", "col-sm-3");
            builder.AddComponentParameter(6, "For", "value");
            builder.AddComponentParameter(7, "HelpText", "Enter a value");
            builder.AddComponentParameter(8, "ResourceKey", "SettingName");
            builder.AddComponentParameter(9, "ResourceType", resourceType);
            // The label text is a nested RenderFragment, so its sequence number belongs to the
            // inner builder.
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, "Name: ")));
            builder.CloseComponent();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col-sm-9");
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "id", "value");
            builder.AddAttribute(16, "type", "text");
            builder.AddAttribute(17, "class", "form-control");
            // Together with the next two calls this forms the manual two-way binding. FormatValue
            // writes _value out, and the onchange binder copies the edited text back into _value.
            builder.AddAttribute(18, "value", BindConverter.FormatValue(_value));
            builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value => _value = value, _value));
            // Tells the renderer that the onchange handler updates the element's "value"
            // attribute, so it can treat the browser's current value as already up to date.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                Dictionary<string, string> settings = await SettingService.GetModuleSettingsAsync(ModuleState.ModuleId);
                _value = SettingService.GetSetting(settings, "SettingName", "");
            }
            catch (Exception ex)
            {
                AddModuleMessage(ex.Message, MessageType.Error);
            }
        }

        public async Task UpdateSettings()
        {
            try
            {
                Dictionary<string, string> settings = await SettingService.GetModuleSettingsAsync(ModuleState.ModuleId);
                // Settings are re-read before writing, so module settings other than "SettingName"
                // are sent back unchanged.
                settings = SettingService.SetSetting(settings, "SettingName", _value);
                await SettingService.UpdateModuleSettingsAsync(settings, ModuleState.ModuleId);
            }
            catch (Exception ex)
            {
                AddModuleMessage(ex.Message, MessageType.Error);
            }
        }
    }
}
