// Stand-in for Oqtane: the controls that module screens place, as plain working Blazor components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Oqtane.Models;
using Oqtane.Repository;
using Oqtane.Shared;
using Oqtane.UI;

namespace Oqtane.Modules.Controls
{
    /// <summary>Base of the controls: the cascaded page and module state.</summary>
    public abstract class ModuleControlBase : ComponentBase
    {
        [CascadingParameter] protected PageState PageState { get; set; }
        [CascadingParameter] protected Module ModuleState { get; set; }

        protected bool HasAccess(SecurityAccessLevel level) => ModuleState == null || RenderModeBoundary.IsAuthorized(level, PageState?.User, ModuleState);

        protected string EditUrl(string action, string parameters)
        {
            var url = "/" + (string.IsNullOrEmpty(PageState?.Alias?.Path) ? "" : PageState.Alias.Path + "/") + (PageState?.Page?.Path ?? "") + $"/*/{ModuleState.ModuleId}/{action}";
            return string.IsNullOrEmpty(parameters) ? url : url + "?" + parameters;
        }
    }

    public class Label : ModuleControlBase
    {
        [Parameter] public string For { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string HelpText { get; set; }
        [Parameter] public string ResourceKey { get; set; }
        [Parameter] public string ResourceType { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// ResourceKey and ResourceType are ignored here, so the label text is never localized,
        /// unlike Oqtane's Label, which localizes its text through ResourceKey.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "for", For);
            builder.AddAttribute(2, "class", ("form-label " + Class).Trim());
            builder.AddAttribute(3, "title", HelpText);
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
        }
    }

    /// <summary>A link to another control of the module, shown only to users who may open it.</summary>
    public class ActionLink : ModuleControlBase
    {
        [Parameter] public string Action { get; set; }
        [Parameter] public string Parameters { get; set; }
        [Parameter] public SecurityAccessLevel? Security { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public string ResourceKey { get; set; }
        [Parameter] public string Class { get; set; } = "btn btn-primary";

        /// <summary>
        /// ResourceKey is ignored here as well, so Text, or else the action name, is shown without
        /// localization.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var level = Security ?? ModuleControls.AccessLevel(ModuleState?.ModuleDefinition, Action);
            if (!HasAccess(level)) return;
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", Class);
            builder.AddAttribute(2, "href", EditUrl(Action, Parameters));
            builder.AddContent(3, Text ?? Action);
            builder.CloseElement();
        }
    }

    /// <summary>A button that asks for confirmation before running its action.</summary>
    public class ActionDialog : ModuleControlBase
    {
        [Parameter] public string Header { get; set; }
        [Parameter] public string Message { get; set; }
        [Parameter] public string Action { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public SecurityAccessLevel? Security { get; set; }
        [Parameter] public string Class { get; set; } = "btn btn-success";
        [Parameter] public string ConfirmClass { get; set; }
        [Parameter] public string ResourceKey { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public Action OnClick { get; set; }

        private bool _visible;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!HasAccess(Security ?? SecurityAccessLevel.Edit)) return;
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", Class);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _visible = true));
            builder.AddContent(4, Text ?? Action);
            builder.CloseElement();
            if (_visible)
            {
                // The confirmation appears as an inline card under the button rather than as
                // Oqtane's modal dialog, and ConfirmClass is ignored.
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "app-actiondialog card p-3");
                builder.AddAttribute(7, "id", "actiondialog-" + Id);
                builder.OpenElement(8, "h5");
                builder.AddContent(9, Header);
                builder.CloseElement();
                builder.OpenElement(10, "p");
                builder.AddContent(11, Message);
                builder.CloseElement();
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "class", Class);
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
                builder.AddContent(16, Text ?? Action);
                builder.CloseElement();
                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "type", "button");
                builder.AddAttribute(19, "class", "btn btn-secondary");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _visible = false));
                builder.AddContent(21, "Cancel");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        private void Confirm()
        {
            _visible = false;
            OnClick?.Invoke();
        }
    }

    public class AuditInfo : ComponentBase
    {
        [Parameter] public string CreatedBy { get; set; }
        [Parameter] public DateTime? CreatedOn { get; set; }
        [Parameter] public string ModifiedBy { get; set; }
        [Parameter] public DateTime? ModifiedOn { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "small text-muted");
            builder.AddContent(2, $"Created by {CreatedBy} on {CreatedOn}. Last modified by {ModifiedBy} on {ModifiedOn}.");
            builder.CloseElement();
        }
    }

    /// <summary>A plain HTML editor: a text area whose content GetHtml returns.</summary>
    public class RichTextEditor : ComponentBase
    {
        [Parameter] public string Content { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        private string _content;
        private string _original;

        protected override void OnParametersSet()
        {
            if (Content != _original)
            {
                _original = Content;
                _content = Content;
            }
        }

        public Task<string> GetHtml() => Task.FromResult(_content ?? "");

        /// <summary>
        /// A bare textarea stands in for Oqtane's rich-text editor, with no toolbar or formatting,
        /// and GetHtml returns exactly the typed text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "textarea");
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "class", "form-control");
            builder.AddAttribute(3, "rows", "8");
            builder.AddAttribute(4, "placeholder", Placeholder);
            builder.AddAttribute(5, "value", _content);
            builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _content = e.Value?.ToString()));
            builder.CloseElement();
        }
    }

    /// <summary>Uploads a file into the site's upload folder and reports its id.</summary>
    public class FileManager : ModuleControlBase
    {
        public const string UploadFolder = "Uploads";

        [Inject] private IFileRepository FileRepository { get; set; }
        [Inject] private IFolderRepository FolderRepository { get; set; }

        [Parameter] public string Id { get; set; }
        [Parameter] public int FileId { get; set; }
        [Parameter] public bool AnonymizeUploadFilenames { get; set; }
        [Parameter] public bool UploadMultiple { get; set; }
        [Parameter] public bool ShowSuccess { get; set; }
        [Parameter] public bool ShowProgress { get; set; }
        [Parameter] public EventCallback<int> OnSelectFile { get; set; }

        private string _status;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var current = FileId > 0 ? FileRepository.GetFile(FileId) : null;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", Id);
            if (current != null)
            {
                builder.OpenElement(2, "div");
                builder.AddContent(3, "File: " + current.Name);
                builder.CloseElement();
            }
            builder.OpenComponent<InputFile>(4);
            builder.AddComponentParameter(5, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Upload));
            builder.AddComponentParameter(6, "class", "form-control");
            builder.CloseComponent();
            if (!string.IsNullOrEmpty(_status))
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "text-success");
                builder.AddContent(9, _status);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// This stub writes the file straight to disk through the repositories instead of uploading
        /// it through Oqtane's file API. It checks no file extension, caps the stream at 50 MB, and
        /// ignores UploadMultiple and ShowProgress.
        /// </summary>
        private async Task Upload(InputFileChangeEventArgs e)
        {
            var folder = FolderRepository.GetFolder(PageState.Alias.SiteId, UploadFolder);
            var extension = Path.GetExtension(e.File.Name).TrimStart('.').ToLowerInvariant();
            var file = new Models.File
            {
                FolderId = folder.FolderId,
                Name = AnonymizeUploadFilenames ? Guid.NewGuid().ToString("N") + "." + extension : Path.GetFileName(e.File.Name),
                Extension = extension,
                Size = (int)e.File.Size
            };
            var path = FileRepository.GetFilePath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await using (var stream = System.IO.File.Create(path))
            {
                await e.File.OpenReadStream(50 * 1024 * 1024).CopyToAsync(stream);
            }
            file = FileRepository.AddFile(file);
            _status = ShowSuccess ? "File Uploaded Successfully" : null;
            await OnSelectFile.InvokeAsync(file.FileId);
        }
    }

    /// <summary>Finds a module's control for an action among its client assembly's types.</summary>
    public static class ModuleControls
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<(string, string), Type> Found = new();

        /// <summary>Looked up once per module and action: every link of a screen asks on each render.</summary>
        public static Type Find(ModuleDefinition moduleDefinition, string action)
        {
            if (moduleDefinition?.ModuleDefinitionName == null) return null;
            return Found.GetOrAdd((moduleDefinition.ModuleDefinitionName, action ?? ""), key => Search(key.Item1, key.Item2));
        }

        private static Type Search(string moduleDefinitionName, string action)
        {
            var parts = moduleDefinitionName.Split(',', StringSplitOptions.TrimEntries);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[1]);
            var controls = assembly?.GetTypes().Where(t => t.Namespace == parts[0] && typeof(ModuleBase).IsAssignableFrom(t) && !t.IsAbstract).ToList() ?? new List<Type>();
            action = string.IsNullOrEmpty(action) ? "Index" : action;
            return controls.FirstOrDefault(t => t.Name == action)
                ?? controls.FirstOrDefault(t => ((ModuleBase)Activator.CreateInstance(t)).Actions.Split(',').Contains(action));
        }

        public static SecurityAccessLevel AccessLevel(ModuleDefinition moduleDefinition, string action)
        {
            var type = Find(moduleDefinition, action);
            return type == null ? SecurityAccessLevel.Edit : ((ModuleBase)Activator.CreateInstance(type)).SecurityAccessLevel;
        }
    }
}

namespace Oqtane.Themes.Controls
{
    public class Login : ComponentBase
    {
        [CascadingParameter] protected PageState PageState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var returnUrl = Uri.EscapeDataString(PageState?.Uri?.PathAndQuery ?? "/");
            builder.AddMarkupContent(0, PageState?.User == null
                ? $"<a class=\"btn btn-primary\" href=\"/login?returnurl={returnUrl}\">Login</a>"
                : "<a class=\"btn btn-primary\" href=\"/logout\">Logout</a>");
        }
    }

    public class UserProfile : ComponentBase
    {
        [CascadingParameter] protected PageState PageState { get; set; }
        [Parameter] public bool ShowRegister { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (PageState?.User != null)
            {
                builder.OpenElement(0, "span");
                builder.AddContent(1, PageState.User.DisplayName);
                builder.CloseElement();
            }
            else if (ShowRegister)
            {
                // The Register link leads to the login page here, unlike Oqtane, which sends
                // visitors to its register page.
                builder.AddMarkupContent(2, "<a class=\"btn btn-secondary\" href=\"/login\">Register</a>");
            }
        }
    }
}
