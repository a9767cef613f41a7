/*
 * Edits one module setting, stored under "SettingName", through a single text input.
 * OnInitializedAsync loads the module's settings and reads that key into _value, using "" when the
 * key is missing. The input writes changes back to _value on change. UpdateSettings loads the
 * settings again, puts in _value and saves the whole set for this module. Load and save errors
 * show the exception message as a module message.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using Oqtane.Modules;
using Oqtane.Modules.Controls;
using Oqtane.Services;
using JalneTro.Module.AdminModules.Models;
using JalneTro.Module.AdminModules.Services;
using Microsoft.Extensions.Localization;
using Oqtane.Shared;

namespace JalneTro.Module.AdminMassMailing
{
    public class Settings : ModuleBase
    {
        [Inject]
        private IStringLocalizer<Settings> Localizer { get; set; }

        [Inject]
        private ISettingService SettingService { get; set; }

        /// <summary>
        /// Passed to the Label so that its ResourceKey is looked up under this type name and
        /// assembly.
        /// </summary>
        private string resourceType = "JalneTro.Module.AdminModules.Settings, JalneTro.Module.AdminModules.Client.Oqtane";
        public override string Title => "AdminModules Settings";

        /// <summary>
        /// Holds the input's current text between load, edit and UpdateSettings; it stays null if
        /// loading fails.
        /// </summary>
        private string _value;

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
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddContent(11, "Name: ")));
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\n            ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-sm-9");
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "id", "value");
            builder.AddAttribute(17, "type", "text");
            builder.AddAttribute(18, "class", "form-control");
            // BindConverter formats the string for the DOM value, so null renders as an empty
            // input.
            builder.AddAttribute(19, "value", BindConverter.FormatValue(_value));
            // The binder runs on the change event, not on each key press, so _value updates when
            // the input loses focus or Enter is pressed.
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => _value = value), _value));
            // Tells the renderer that the change event updates "value", so the DOM value and
            // _value stay in sync across renders.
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
                var settings = await SettingService.GetModuleSettingsAsync(ModuleState.ModuleId);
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
                // The settings are fetched again here instead of being reused, so the save is
                // built on the current stored set plus this one key.
                var settings = await SettingService.GetModuleSettingsAsync(ModuleState.ModuleId);
                SettingService.SetSetting(settings, "SettingName", _value);
                await SettingService.UpdateModuleSettingsAsync(settings, ModuleState.ModuleId);
            }
            catch (Exception ex)
            {
                AddModuleMessage(ex.Message, MessageType.Error);
            }
        }
    }
}
