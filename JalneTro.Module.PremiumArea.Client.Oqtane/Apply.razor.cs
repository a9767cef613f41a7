/*
 * Lets the current user create, view, update and delete their own application record for this
 * module instance, backed by a file chosen through Oqtane's file manager. OnInitializedAsync loads
 * the module's applications and keeps the one whose UserId matches the current user. That record's
 * FileId decides whether the upload form or the read-only summary card is rendered. _existingApp,
 * _showForm, _message and _confirmDelete are the shared state: the input binders and OnSelectFile
 * write into _existingApp, SubmitApplication and DeleteApp send it to IEngineerApplicationService
 * and then replace it, and BuildRenderTree reads all four on every render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Oqtane.Models;
using Oqtane.Modules;
using Oqtane.Modules.Controls;
using Oqtane.Services;
using Oqtane.Shared;
using JalneTro.Module.PremiumArea.Services;
using JalneTro.Module.PremiumArea.Models;

namespace JalneTro.Module.PremiumArea
{
    /// <summary>
    /// Builds its whole UI in BuildRenderTree. Each OpenElement must be matched by a CloseElement
    /// inside the same branch, or the render tree is malformed.
    /// </summary>
    public class Apply : ModuleBase
    {
        [Inject] private IStringLocalizer<Apply> Localizer { get; set; } = default!;
        [Inject] private NavigationManager NavManager { get; set; } = default!;
        [Inject] private IEngineerApplicationService ApplicationService { get; set; } = default!;

        /// <summary>
        /// Starts as a blank object rather than null because the first render can run while
        /// OnInitializedAsync is still awaiting the service, and the form reads Title, FileId and
        /// ApplicationId from it.
        /// </summary>
        private EngineerApplication _existingApp = new EngineerApplication();
        /// <summary>
        /// Stays true until loading finds a stored file, so the empty form is what shows while the
        /// load is in progress.
        /// </summary>
        private bool _showForm = true;
        /// <summary>
        /// An empty string means no alert is rendered; each handler overwrites the message rather
        /// than appending to it.
        /// </summary>
        private string _message = "";
        /// <summary>
        /// First half of the two-click delete: the outline delete button sets it, and the
        /// confirm-cancel button or DeleteApp (whether it succeeds or fails) clears it.
        /// </summary>
        private bool _confirmDelete;

        public override SecurityAccessLevel SecurityAccessLevel => SecurityAccessLevel.View;
        
        public override List<Resource> Resources => new List<Resource>
        {
            new Stylesheet("_content/JalneTro.Module.PremiumArea/Module.css")
        };

        /// <summary>
        /// Sequence numbers are literals, unique across both branches (0 to 88), so the renderer's
        /// diff can match frames between renders; computed or reused numbers would confuse it when
        /// the branches switch.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-12");
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "pa-section-title");
            builder.AddContent(6, Localizer["Ingenieur Antrag"].Value);
            builder.CloseElement();
            // The alert sits inside the title column, so messages from loading, submitting and
            // deleting all appear under the heading whichever branch renders.
            if (!string.IsNullOrEmpty(_message))
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "pa-alert pa-alert-info");
                builder.AddContent(9, _message);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // There are three outcomes: the form when _showForm is true, the summary card when the
            // form is hidden and a file is stored, and nothing below the heading when the form is
            // hidden with FileId 0. A failed load leaves that last state, so only the error
            // message shows.
            if (_showForm)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "pa-card");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "pa-card-body");
                builder.AddMarkupContent(14, "<p>Bitte laden Sie Ihren Ingenieur-Antrag als PDF-Datei hoch.</p>\n");

                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "mb-3");
                builder.AddMarkupContent(17, "<label for=\"title\" class=\"form-label\">Titel</label>\n");
                builder.OpenElement(18, "input");
                builder.AddAttribute(19, "id", "title");
                builder.AddAttribute(20, "type", "text");
                builder.AddAttribute(21, "class", "form-control");
                builder.AddAttribute(22, "maxlength", "256");
                // This is manual two-way binding. The current Title goes into value, and the
                // onchange binder writes the edited text back into _existingApp.
                // SetUpdatesAttributeName tells the renderer that this event changes value, so it
                // does not overwrite what the user typed.
                builder.AddAttribute(23, "value", BindConverter.FormatValue(_existingApp.Title));
                builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _existingApp.Title = value, _existingApp.Title));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(25, "\n");

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "mb-3");
                builder.AddMarkupContent(28, "<label for=\"description\" class=\"form-label\">Kurzbeschreibung</label>\n");
                builder.OpenElement(29, "textarea");
                builder.AddAttribute(30, "id", "description");
                builder.AddAttribute(31, "class", "form-control");
                builder.AddAttribute(32, "rows", "3");
                builder.AddAttribute(33, "placeholder", "Kurze Beschreibung Ihres Ingenieur-Antrags...");
                builder.AddAttribute(34, "value", BindConverter.FormatValue(_existingApp.ShortDescription));
                builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _existingApp.ShortDescription = value, _existingApp.ShortDescription));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(36, "\n");

                // The file manager reports the chosen file's id through OnSelectFile. Because the
                // callback is created with this as its receiver, the component re-renders
                // afterwards and the submit button becomes enabled.
                builder.OpenComponent<FileManager>(37);
                builder.AddComponentParameter(38, "OnSelectFile", EventCallback.Factory.Create<int>(this, OnSelectFile));
                builder.AddComponentParameter(39, "ShowProgress", true);
                builder.AddComponentParameter(40, "ShowSuccess", true);
                builder.CloseComponent();
                builder.AddMarkupContent(41, "\n");

                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "pa-d-flex pa-gap-2 pa-mt-3");
                builder.OpenElement(44, "button");
                builder.AddAttribute(45, "class", "pa-btn pa-btn-primary");
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitApplication));
                // Disabled while no file id has been chosen; SubmitApplication checks FileId again
                // before calling the service.
                builder.AddAttribute(47, "disabled", _existingApp?.FileId == 0);
                // The label follows whether the record is already stored: ApplicationId is 0 for a
                // new record, and it holds the stored id after loading or inserting.
                builder.AddContent(48, _existingApp.ApplicationId > 0 ? "Antrag aktualisieren" : "Antrag hochladen");
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n");
                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "class", "pa-btn pa-btn-secondary");
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                builder.AddContent(53, "Abbrechen");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_existingApp.FileId > 0)
            {
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "pa-card");
                builder.AddMarkupContent(56, "<div class=\"pa-card-header\">Ihr Antrag</div>\n");
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "pa-card-body");
                builder.AddMarkupContent(59, "<p><strong>Status:</strong> <span class=\"pa-badge pa-badge-success\">✓ Veröffentlicht</span></p>");
                if (!string.IsNullOrEmpty(_existingApp.Title))
                {
                    builder.OpenElement(60, "p");
                    builder.AddMarkupContent(61, "<strong>Titel:</strong> ");
                    builder.AddContent(62, _existingApp.Title);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(_existingApp.ShortDescription))
                {
                    builder.OpenElement(63, "p");
                    builder.AddMarkupContent(64, "<strong>Kurzbeschreibung:</strong> ");
                    builder.AddContent(65, _existingApp.ShortDescription);
                    builder.CloseElement();
                }
                builder.OpenElement(66, "p");
                builder.AddMarkupContent(67, "<strong>Datum:</strong> ");
                // Formatted with the current culture's short date pattern.
                builder.AddContent(68, _existingApp.CreatedOn.ToShortDateString());
                builder.CloseElement();
                builder.AddMarkupContent(69, "\n");

                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "pa-d-flex pa-gap-2 pa-flex-wrap");
                builder.OpenElement(72, "button");
                builder.AddAttribute(73, "class", "pa-btn pa-btn-primary");
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditApp));
                builder.AddContent(75, "Antrag aktualisieren");
                builder.CloseElement();
                // Delete needs two clicks. The first only flips _confirmDelete to swap in the
                // confirm and cancel buttons; the second calls DeleteApp.
                if (!_confirmDelete)
                {
                    builder.OpenElement(76, "button");
                    builder.AddAttribute(77, "class", "pa-btn pa-btn-outline-danger");
                    builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmDelete = true; }));
                    builder.AddContent(79, "Antrag löschen");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(80, "button");
                    builder.AddAttribute(81, "class", "pa-btn pa-btn-danger");
                    builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteApp));
                    builder.AddContent(83, "Wirklich löschen?");
                    builder.CloseElement();
                    builder.AddMarkupContent(84, "\n");
                    builder.OpenElement(85, "button");
                    builder.AddAttribute(86, "class", "pa-btn pa-btn-secondary");
                    builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmDelete = false; }));
                    builder.AddContent(88, "Abbrechen");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Loads every application for this module instance; the current user's one is
                // picked from that list on the client side.
                var applications = await ApplicationService.GetApplicationsAsync(ModuleState.ModuleId);
                var userId = PageState.User?.UserId ?? -1;
                _existingApp.Status = "New";
                // Takes the first application whose UserId equals the current user's, or -1 when
                // no user is signed in. If none matches, the blank object is kept, so the Status
                // set on the line above only affects that fallback.
                _existingApp = applications.FirstOrDefault(a => a.UserId == userId)
                               ?? _existingApp;

                // A stored file means the user already has an application, so the summary card
                // replaces the form.
                if (_existingApp.FileId > 0)
                {
                    _showForm = false;
                }

            }
            catch (Exception ex)
            {
                // On failure the form is hidden and the error shown, so no second application can
                // be submitted over the stored one.
                System.Console.WriteLine(ex.Message);  
                _showForm = false;
                _message = "Fehler: " + ex.Message;
            }
            
        }
        
        /// <summary>
        /// Only reopens the form. The loaded record stays in _existingApp, so its id, file and
        /// texts prefill the form and the next submit updates rather than inserts.
        /// </summary>
        private void EditApp()
        {
            _showForm = true;
        }

        private async Task SubmitApplication()
        {
            // Repeats the button's FileId check, so the service is only called once a file has
            // been chosen.
            if (_existingApp == null || _existingApp.FileId == 0)
            {
                _message = "Bitte wählen Sie eine Datei aus.";
                return;
            }

            try
            {
                // Builds a fresh record from the form state instead of sending _existingApp, so
                // user, module, status and both timestamps are set anew on every submit.
                var app = new EngineerApplication
                {
                    ApplicationId     = _existingApp?.ApplicationId ?? 0,
                    ModuleId          = ModuleState.ModuleId,
                    UserId            = PageState.User.UserId,
                    FileId            = _existingApp.FileId,
                    Title             = _existingApp.Title,
                    ShortDescription  = _existingApp.ShortDescription,
                    Status            = "Published",          // kein Admin-Pass nötig
                    SubmittedOn       = DateTime.UtcNow,
                    ApprovedOn        = DateTime.UtcNow       // für sofort sichtbare Einträge
                };

                // ApplicationId 0 marks a record that was never stored. The object the insert
                // returns replaces _existingApp, so its new id sends the next submit down the
                // update path.
                if (app.ApplicationId == 0)         // INSERT
                {
                    _existingApp = await ApplicationService.AddApplicationAsync(app);
                }
                else                                // UPDATE
                {
                    // After updating, the record is read back by id and module so the summary card
                    // shows the stored values.
                    await ApplicationService.UpdateApplicationAsync(app);
                    // den neu abgerufenen Datensatz anzeigen
                    _existingApp = await ApplicationService.GetApplicationAsync(app.ApplicationId, ModuleState.ModuleId);
                }
                // Reached only when the service calls succeed. On an exception the form stays open
                // with the entered values, and the error appears as the message.
                _showForm = false;
                _message  = "Antrag erfolgreich veröffentlicht.";
            }
            catch (Exception ex)
            {
                _message = "Fehler: " + ex.Message;
            }
        }
        
        private void Cancel()
        {
            // Leaves the Apply view for the URL NavigateUrl() builds for the current page; false
            // asks for client-side navigation without a full reload. Nothing typed is saved.
            NavManager.NavigateTo(NavigateUrl(), false);
        }
        
        private async Task DeleteApp()
        {
            try
            {
                // Deletes by the loaded record's id within this module instance.
                await ApplicationService.DeleteApplicationAsync(_existingApp.ApplicationId, ModuleState.ModuleId);
                // Resets to a blank record with ApplicationId 0, the same state as a user with no
                // application, so the next submit inserts.
                _existingApp = new EngineerApplication { Status = "New" };
                _showForm = true;
                _confirmDelete = false;
                _message = "Antrag erfolgreich gelöscht.";
            }
            catch (Exception ex)
            {
                _message = "Fehler beim Löschen: " + ex.Message;
                // Cleared on failure too, so the confirm buttons give way to the plain delete
                // button and the user has to confirm again.
                _confirmDelete = false;
            }
        }

        private Task OnSelectFile(int fileId)
        {
            // Only the file id changes; any title and description already typed stay in
            // _existingApp. Choosing another file simply overwrites the id.
            _existingApp.FileId = fileId;
            return Task.CompletedTask;
        }
        
    }
}
