/*
 * Lists the engineer applications of one module instance as cards. Each card has a PDF viewer
 * dialog, a report dialog and a two-step delete for administrators. OnInitializedAsync fetches the
 * "Published" and "Approved" lists, merges them by ApplicationId and caches one display name per
 * user; BuildRenderTree then draws only from those fields. The dialogs and the delete confirmation
 * are driven by fields that the click handlers set and clear: _selectedApp, _reportApp with
 * _reportReason, and _confirmDeleteId. Each handler is wrapped in an EventCallback bound to this
 * component, so the component re-renders after the handler (or its awaited task) completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalneTro.Module.PremiumArea.Models;
using JalneTro.Module.PremiumArea.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Oqtane.Security;
using Oqtane.Shared;

namespace JalneTro.Module.PremiumArea
{
    /// <summary>
    /// Builds its UI in code through BuildRenderTree instead of markup. It relies on the inherited
    /// PageState for the user and alias, and on ModuleState for the module and site ids passed to
    /// every service call.
    /// </summary>
    public class ApplicationList : Oqtane.Modules.ModuleBase
    {
        /// <summary>
        /// Used for all three server operations: loading both status lists, reporting and deleting.
        /// </summary>
        [Inject] private IEngineerApplicationService ApplicationService { get; set; }
        /// <summary>
        /// Called only during initialization, to resolve display names for the card author lines
        /// and the report dialog.
        /// </summary>
        [Inject] private Oqtane.Services.IUserService UserService { get; set; }
        [Inject] private NavigationManager NavManager { get; set; }

        /// <summary>
        /// The single source the cards render from. Initialization fills it once, and DeleteApp
        /// removes entries from it in place, so a deleted card disappears without a reload.
        /// </summary>
        private List<EngineerApplication> _applications;
        /// <summary>
        /// Keyed by user id and filled only in OnInitializedAsync, with one entry per distinct
        /// author; GetUserName reads it during every render.
        /// </summary>
        private Dictionary<int, string> _userNames = new();

        /// <summary>
        /// A non-null value makes BuildRenderTree draw the PDF viewer for that application; both
        /// close buttons set it back to null.
        /// </summary>
        private EngineerApplication _selectedApp;
        /// <summary>
        /// A non-null value opens the report dialog for that application; cancelling or a
        /// successful submit clears it.
        /// </summary>
        private EngineerApplication _reportApp;
        /// <summary>
        /// Bound to the report textarea; InitReport resets it so each dialog opens empty.
        /// </summary>
        private string _reportReason;

        /// <summary>
        /// Holds the id of the one card whose trash button has been swapped for confirm and cancel
        /// buttons.
        /// </summary>
        private int _confirmDeleteId = -1;

        /// <summary>
        /// View access lets any page viewer load the component; the role and result checks in
        /// BuildRenderTree decide what is shown.
        /// </summary>
        public override SecurityAccessLevel SecurityAccessLevel => SecurityAccessLevel.View;

        /// <summary>
        /// Registers the module stylesheet with Oqtane so it loads with the page; a new list is
        /// built on each read of the property.
        /// </summary>
        public override List<Oqtane.Models.Resource> Resources => new List<Oqtane.Models.Resource>
        {
            new Oqtane.Models.Stylesheet("_content/JalneTro.Module.PremiumArea/Module.css")
        };

        /// <summary>
        /// The literal sequence numbers identify each builder call site for Blazor's diff. When
        /// adding output, give new calls their own constant numbers rather than reusing or
        /// computing them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Administrators enter the list section even before loading finishes, so they see the
            // loading text rather than the access warning.
            var isAdmin = UserSecurity.IsAuthorized(PageState.User, "Administrators");

            // The server returns these lists to premium members only, which includes members whose
            // application was approved within 12 months, without the role.
            if (isAdmin || UserSecurity.IsAuthorized(PageState.User, "Premium Member") || _applications?.Count > 0)
            {
                // Also reached by users without either role once their load returned at least one
                // item. Such a user still sees the access warning while loading runs, because the
                // null list fails the Count check.
                builder.AddMarkupContent(0, "<h3 class=\"pa-section-title\">Ingenieur-Anträge</h3>");

                // A null list means loading has not finished or it failed, since the catch in
                // initialization resets it to null; an empty list means loading succeeded with no
                // results.
                if (_applications == null)
                {
                    // Also stays on screen permanently after a load error, because the catch
                    // leaves the list null.
                    builder.AddMarkupContent(1, "<p>Prüfe Premium-Zugang...</p>");
                }
                else if (_applications.Count == 0)
                {
                    builder.AddMarkupContent(2, "<div class=\"pa-alert pa-alert-warning\">\n            ⚠ Keine Anträge gefunden.\n        </div>");
                }
                else
                {
                    // Each card below is a col-md-4 inside this Bootstrap row, so at medium widths
                    // and up the cards wrap three to a row.
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "row");

                    // Sequence numbers inside the loop repeat per item, which the diff algorithm
                    // accepts; no keys are set, so cards are matched by position after a removal.
                    foreach (var app in _applications)
                    {
                        builder.OpenElement(5, "div");
                        builder.AddAttribute(6, "class", "col-md-4 mb-3");
                        builder.OpenElement(7, "div");
                        builder.AddAttribute(8, "class", "pa-app-card");
                        builder.OpenElement(9, "div");
                        builder.AddAttribute(10, "class", "pa-app-card-body");

                        builder.OpenElement(11, "div");
                        builder.AddAttribute(12, "class", "d-flex justify-content-between align-items-start");
                        builder.OpenElement(13, "div");
                        builder.AddAttribute(14, "class", "pa-app-card-title");
                        // A null or empty title falls back to a generic label, so the card header
                        // is never blank.
                        builder.AddContent(15, string.IsNullOrEmpty(app.Title) ? "Ingenieur-Antrag" : app.Title);
                        builder.CloseElement();

                        // Only administrators get delete controls; other users see the title alone
                        // in the header row.
                        if (UserSecurity.IsAuthorized(PageState.User, "Administrators"))
                        {
                            // Only one card can be in confirm state at a time; -1 means none,
                            // which never matches an id assigned to an application.
                            if (_confirmDeleteId == app.ApplicationId)
                            {
                                // Confirm state: a check button that runs DeleteApp and an x
                                // button that only leaves confirm mode.
                                builder.OpenElement(16, "div");
                                builder.AddAttribute(17, "class", "pa-d-flex pa-gap-2");

                                builder.OpenElement(18, "button");
                                builder.AddAttribute(19, "class", "pa-btn pa-btn-danger pa-btn-sm");
                                // The lambda captures this loop's own app variable, so each
                                // confirm button deletes the card it sits on.
                                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteApp(app)));
                                builder.AddAttribute(21, "title", "Bestätigen");
                                builder.AddMarkupContent(22, "<span class=\"oi oi-check\"></span>");
                                builder.CloseElement();

                                builder.AddMarkupContent(23, "\n");

                                builder.OpenElement(24, "button");
                                builder.AddAttribute(25, "class", "pa-btn pa-btn-secondary pa-btn-sm");
                                // Cancelling makes no service call; it only clears the marker so
                                // the trash button returns.
                                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmDeleteId = -1; }));
                                builder.AddAttribute(27, "title", "Abbrechen");
                                builder.AddMarkupContent(28, "<span class=\"oi oi-x\"></span>");
                                builder.CloseElement();

                                builder.CloseElement();
                            }
                            else
                            {
                                // Normal state for administrators: a single trash button that arms
                                // confirmation for this card.
                                builder.OpenElement(29, "button");
                                builder.AddAttribute(30, "class", "pa-btn pa-btn-outline-danger pa-btn-sm");
                                // Since only one id is stored, arming a second card moves the
                                // confirm buttons away from the first.
                                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmDeleteId = app.ApplicationId; }));
                                builder.AddAttribute(32, "title", "Antrag löschen");
                                builder.AddMarkupContent(33, "<span class=\"oi oi-trash\"></span>");
                                builder.CloseElement();
                            }
                        }
                        // Closes the flex header row opened for the title and delete controls.
                        builder.CloseElement();

                        builder.AddMarkupContent(34, "\n");

                        builder.OpenElement(35, "div");
                        builder.AddAttribute(36, "class", "pa-app-card-author");
                        builder.AddContent(37, "von ");
                        // Reads the cache filled during loading, so rendering makes no service
                        // calls for names.
                        builder.AddContent(38, GetUserName(app.UserId));
                        builder.CloseElement();

                        // The description block is left out entirely when the text is null or
                        // empty.
                        if (!string.IsNullOrEmpty(app.ShortDescription))
                        {
                            builder.OpenElement(39, "div");
                            builder.AddAttribute(40, "class", "pa-app-card-desc");
                            builder.AddContent(41, app.ShortDescription);
                            builder.CloseElement();
                        }

                        builder.OpenElement(42, "div");
                        builder.AddAttribute(43, "class", "pa-app-card-meta");
                        builder.AddMarkupContent(44, "<span class=\"oi oi-calendar\"></span>\n");
                        builder.OpenElement(45, "span");
                        // Shows the approval date when one exists, otherwise the creation date.
                        builder.AddContent(46, app.ApprovedOn?.ToShortDateString() ?? app.CreatedOn.ToShortDateString());
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.AddMarkupContent(47, "\n");

                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "pa-app-card-actions");

                        builder.OpenElement(50, "button");
                        builder.AddAttribute(51, "class", "pa-btn pa-btn-primary pa-btn-sm");
                        // ShowDetail stores this card's application, which opens the PDF dialog on
                        // the next render.
                        builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDetail(app)));
                        builder.AddContent(53, "PDF ansehen");
                        builder.CloseElement();

                        builder.AddMarkupContent(54, "\n");

                        builder.OpenElement(55, "a");
                        // Prefixes the alias path only when it is non-empty, so a root alias
                        // yields "/api/..." rather than "//api/...". Example: alias path "club"
                        // and file 12 give "/club/api/file/download/12/attach".
                        builder.AddAttribute(56, "href", (PageState.Alias.Path == "" ? "" : "/" + PageState.Alias.Path) + "/api/file/download/" + app.FileId + "/attach");
                        builder.AddAttribute(57, "target", "_blank");
                        builder.AddAttribute(58, "class", "pa-btn pa-btn-outline-secondary pa-btn-sm");
                        builder.AddContent(59, "Herunterladen");
                        builder.CloseElement();

                        builder.AddMarkupContent(60, "\n");

                        builder.OpenElement(61, "button");
                        builder.AddAttribute(62, "class", "pa-btn pa-btn-outline-danger pa-btn-sm");
                        // InitReport selects this card for reporting and clears any earlier reason
                        // text.
                        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InitReport(app)));
                        builder.AddContent(64, "Melden");
                        builder.CloseElement();

                        // Closes, in order, the actions bar, card body, card and grid column
                        // opened at the top of the loop.
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // Closes the row that holds all the cards.
                    builder.CloseElement();
                }
            }
            else
            {
                // Shown to users with neither role whose list is null or empty, which includes the
                // time before loading ends.
                builder.AddMarkupContent(65, "<div class=\"pa-alert pa-alert-warning\">\n        ⚠ Sie müssen Premium Kunde sein um diese Funktion zu nutzen.\n    </div>");
            }

            // The dialogs render outside the access check, but they can only open through buttons
            // inside the authorized branch.
            if (_selectedApp != null)
            {
                // The d-block class forces the Bootstrap modal to display without Bootstrap's
                // script. Its backdrop is emitted separately after the dialog closes.
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "modal d-block");
                builder.AddAttribute(68, "tabindex", "-1");
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "modal-dialog modal-lg");
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "modal-content pa-modal-content");

                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "modal-header pa-modal-header");
                builder.AddMarkupContent(75, "<h5 class=\"modal-title\">Antrags-PDF</h5>\n");
                builder.OpenElement(76, "button");
                builder.AddAttribute(77, "type", "button");
                builder.AddAttribute(78, "class", "btn-close");
                // The header x and the footer button both only clear _selectedApp, which removes
                // the whole dialog on the next render.
                builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _selectedApp = null; }));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(80, "\n");

                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "modal-body pa-modal-body");
                builder.AddAttribute(83, "style", "padding: 0 !important;");
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "style", "min-height: 600px; height: 75vh;");
                builder.OpenElement(86, "iframe");
                // Same URL as the download link but without "/attach", so the browser can show the
                // file inline in the frame instead of saving it.
                builder.AddAttribute(87, "src", (PageState.Alias.Path == "" ? "" : "/" + PageState.Alias.Path) + "/api/file/download/" + _selectedApp.FileId);
                builder.AddAttribute(88, "style", "width: 100%; height: 100%; border: none;");
                // Added as a bare attribute with no value, which Blazor renders as a present
                // boolean attribute.
                builder.AddAttribute(89, "allowfullscreen");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(90, "\n");

                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "modal-footer pa-modal-footer");
                builder.OpenElement(93, "button");
                builder.AddAttribute(94, "type", "button");
                builder.AddAttribute(95, "class", "pa-btn pa-btn-secondary");
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _selectedApp = null; }));
                builder.AddMarkupContent(97, "Schließen");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // The backdrop is a sibling after the modal rather than a child, and it disappears
                // with the dialog when _selectedApp is cleared.
                builder.AddMarkupContent(98, "\n    <div class=\"modal-backdrop fade show\"></div>");
            }

            // Same structure as the viewer dialog, without the large size class. It is driven by
            // _reportApp instead.
            if (_reportApp != null)
            {
                builder.OpenElement(99, "div");
                builder.AddAttribute(100, "class", "modal d-block");
                builder.AddAttribute(101, "tabindex", "-1");
                builder.OpenElement(102, "div");
                builder.AddAttribute(103, "class", "modal-dialog");
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "modal-content pa-modal-content");

                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "modal-header pa-modal-header");
                builder.AddMarkupContent(108, "<h5 class=\"modal-title\">Antrag melden</h5>\n");
                builder.OpenElement(109, "button");
                builder.AddAttribute(110, "type", "button");
                builder.AddAttribute(111, "class", "btn-close");
                builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _reportApp = null; }));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(113, "\n");

                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "modal-body pa-modal-body");
                builder.OpenElement(116, "p");
                builder.AddContent(117, "Bitte geben Sie einen Grund an, warum Sie diesen Antrag melden (von ");
                // Names the author from the same cache as the cards, so the dialog shows the same
                // name as the card it came from.
                builder.AddContent(118, GetUserName(_reportApp.UserId));
                builder.AddContent(119, ").");
                builder.CloseElement();
                builder.AddMarkupContent(120, "\n");
                builder.OpenElement(121, "textarea");
                builder.AddAttribute(122, "class", "pa-form-control");
                builder.AddAttribute(123, "rows", "3");
                builder.AddAttribute(124, "style", "width: 100%;");
                builder.AddAttribute(125, "placeholder", "Grund...");
                // Two-way binding on change: the reason is updated when the field loses focus, not
                // on each keystroke.
                builder.AddAttribute(126, "value", BindConverter.FormatValue(_reportReason));
                builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, value => { _reportReason = value; }, _reportReason));
                // Marks value as the attribute the change event updates, so Blazor's copy of the
                // value stays in step with what the user typed.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(128, "\n");

                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "modal-footer pa-modal-footer");
                builder.OpenElement(131, "button");
                builder.AddAttribute(132, "type", "button");
                builder.AddAttribute(133, "class", "pa-btn pa-btn-secondary");
                // Cancelling leaves the typed reason in the field; InitReport clears it when the
                // next report starts.
                builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _reportApp = null; }));
                builder.AddContent(135, "Abbrechen");
                builder.CloseElement();
                builder.AddMarkupContent(136, "\n");
                builder.OpenElement(137, "button");
                builder.AddAttribute(138, "type", "button");
                builder.AddAttribute(139, "class", "pa-btn pa-btn-danger");
                // SubmitReport is async; the EventCallback awaits it and then re-renders, which
                // closes the dialog if the submit cleared _reportApp.
                builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitReport));
                builder.AddContent(141, "Meldung absenden");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(142, "\n    <div class=\"modal-backdrop fade show\"></div>");
            }
        }

        /// <summary>
        /// Both status lists are fetched one after the other; any failure in either, or in merging,
        /// leaves the list null and the page on the loading text, with the error as a module message.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The two requests run one after the other. If the second one throws, the first
                // result is discarded along with everything else in the catch.
                var published = await ApplicationService.GetApplicationsAsync(ModuleState.ModuleId, "Published");
                var approved = await ApplicationService.GetApplicationsAsync(ModuleState.ModuleId, "Approved");

                // Published entries go in first, and the dedupe keeps the first item per id. So if
                // id 7 is in both lists, one card is shown, built from the published copy.
                _applications = new List<EngineerApplication>();
                if (published != null) _applications.AddRange(published);
                if (approved != null) _applications.AddRange(approved);
                
                // Remove duplicates if any
                _applications = _applications.GroupBy(a => a.ApplicationId).Select(g => g.First()).ToList();

                // Names are looked up once per distinct user; a failed or missing lookup stores a
                // fallback label so rendering never has to call the service.
                foreach (var userId in _applications.Select(a => a.UserId).Distinct())
                {
                    try
                    {
                        // One request per distinct author: five cards from two users make two
                        // calls.
                        var user = await UserService.GetUserAsync(userId, ModuleState.SiteId);
                        // A null user or null DisplayName gives the "Benutzer" label. For example,
                        // user 12 becomes "Benutzer 12".
                        _userNames[userId] = user?.DisplayName ?? $"Benutzer {userId}";
                    }
                    catch
                    {
                        _userNames[userId] = $"Benutzer {userId}";
                    }
                }
            }
            catch (Exception ex)
            {
                // Writes the message to the console in addition to the module message shown to the
                // user.
                Console.WriteLine(ex.Message);
                AddModuleMessage("Fehler beim Laden: " + ex.Message, Oqtane.Modules.MessageType.Error);
                // Also discards a list that was assigned before the failure, so the loading-text
                // state applies.
                _applications = null;
            }
        }

        private void ShowDetail(EngineerApplication app)
        {
            // No fetch happens here; the dialog's iframe loads the file itself from the download
            // URL.
            _selectedApp = app;
        }
        
        /// <summary>
        /// Clears any reason left from an earlier report so a new dialog starts empty.
        /// </summary>
        private void InitReport(EngineerApplication app)
        {
            // Setting the target opens the report dialog on the next render.
            _reportApp = app;
            _reportReason = "";
        }

        /// <summary>
        /// Does nothing for a blank or whitespace-only reason, leaving the dialog open. The dialog
        /// stays open on failure too, so the user can retry.
        /// </summary>
        private async Task SubmitReport()
        {
            // Also guards against a stale click after the dialog has closed, when _reportApp is
            // already null.
            if (_reportApp == null || string.IsNullOrWhiteSpace(_reportReason)) return;
            
            try 
            {
                // The reason is sent as typed, untrimmed; the whitespace check above only rejects
                // blank input.
                await ApplicationService.ReportApplicationAsync(_reportApp.ApplicationId, ModuleState.ModuleId, _reportReason);
                // Clearing the target closes the dialog only after the server accepted the report.
                _reportApp = null;
                AddModuleMessage("Antrag erfolgreich gemeldet.", Oqtane.Modules.MessageType.Success);
            }
            catch (Exception ex)
            {
                 AddModuleMessage("Fehler beim Melden: " + ex.Message, Oqtane.Modules.MessageType.Error);
            }
        }

        /// <summary>
        /// The card is removed locally only after the service call returns, so a failed delete
        /// keeps it visible; both paths leave confirm mode.
        /// </summary>
        private async Task DeleteApp(EngineerApplication app)
        {
            try
            {
                // If this throws, the lines below are skipped, and the card stays in the list.
                await ApplicationService.DeleteApplicationAsync(app.ApplicationId, ModuleState.ModuleId);
                // Removes the entry this card was rendered from, so the card vanishes on the
                // re-render after this handler returns.
                _applications.Remove(app);
                _confirmDeleteId = -1;
                AddModuleMessage("Antrag erfolgreich gelöscht.", Oqtane.Modules.MessageType.Success);
            }
            catch (Exception ex)
            {
                // The error is shown as a module message, and the card returns to its normal trash
                // button.
                AddModuleMessage("Fehler beim Löschen: " + ex.Message, Oqtane.Modules.MessageType.Error);
                _confirmDeleteId = -1;
            }
        }

        /// <summary>
        /// Falls back to the same label used during loading for users not in the cache.
        /// </summary>
        private string GetUserName(int userId)
        {
            // Covers ids missing from the cache, which does not happen for loaded cards because
            // initialization stores a name or label for every author.
            return _userNames.TryGetValue(userId, out var name) ? name : $"Benutzer {userId}";
        }
    }
}
