/*
 * Renders the detail page for one hall-of-fame entry, chosen by the "id" query parameter, with PDF
 * preview and download, an external link, deletion for admins and a pluggable report button.
 * OnInitializedAsync calls LoadData, which fills _item, the report button's parameters and, for
 * admins viewing a reported entry, the report list. BuildRenderTree draws from those fields
 * through helper methods that each use their own range of sequence numbers. The preview and the
 * download both call the site's HallOfFamePdf API, the preview inside an in-page modal toggled by
 * _showPdfModal. Deleting a report runs LoadData again, so the page redraws from fresh data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using JalneTro.Module.HallOfFame.Models;
using JalneTro.Module.HallOfFame.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace JalneTro.Module.HallOfFame
{
    public class Details : Oqtane.Modules.ModuleBase
    {
        /// <summary>
        /// Roles passed to UserSecurity.IsAuthorized as a semicolon-separated list, so a user in
        /// either role passes. The same constant gates the report panel, the loading of reports and
        /// the delete button, so those three stay in step.
        /// </summary>
        private const string AdminRoles = "Administrators;Host Users";

        /// <summary>
        /// Emitted after the component on every render, including the loading state. The print
        /// rules hide everything marked no-print, such as the action bar, and stack the two columns
        /// so the printed page is not clipped.
        /// </summary>
        private const string DetailsStyles = @"<style>
    .detail-image-bg {
        position: absolute;
        top: 0;
        left: 0;
        right: 0;
        bottom: 0;
        background-size: cover;
        background-position: center;
        filter: blur(30px) brightness(1.1);
        opacity: 0.15;
        z-index: 0;
    }
    .hall-of-fame-details .card {
        background: #ffffff;
    }
    .hall-of-fame-details .breadcrumb-item a {
        text-decoration: none;
        color: var(--primary);
    }

    @media print {
        .no-print, header, footer, nav, .app-sidebar, .breadcrumb, .btn-link, .app-navbar { 
            display: none !important; 
        }
        
        /* Reset containers for printing */
        html, body, .app-viewport, .app-main, .app-container, main, .hall-of-fame-details, .container {
            height: auto !important;
            min-height: auto !important;
            overflow: visible !important;
            position: static !important;
            margin: 0 !important;
            padding: 0 !important;
            width: 100% !important;
        }

        body {
            background-color: white !important;
        }

        .card {
            box-shadow: none !important;
            border: none !important;
            position: relative !important;
            display: block !important; /* Force block instead of flex for better printing */
        }

        .row {
            display: block !important; /* Stack columns vertically for print if needed, or keeping it but ensuring it doesn't clip */
        }
        
        .col-lg-5, .col-lg-7 {
            width: 100% !important;
            display: block !important;
            float: none !important;
        }

        .hall-of-fame-details {
            margin-top: 0 !important;
        }

        img {
            max-width: 100% !important;
            page-break-inside: avoid;
        }
    }
</style>";

        /// <summary>
        /// Supplies the report button. When it resolves to null, no report button is rendered and
        /// no parameters are built.
        /// </summary>
        [Inject] private Interfaces.IReportUI ReportingComponent { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IHallOfFameService HallOfFameService { get; set; }
        
        private Models.HallOfFame _item;
        private int _id;
        /// <summary>
        /// Starts empty and is replaced in LoadData once the entry is known. It is passed to
        /// DynamicComponent, which is only rendered after an entry has loaded.
        /// </summary>
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();
        /// <summary>
        /// Set when the preview opens and cleared when it closes, so each opening gives the iframe
        /// a freshly built address.
        /// </summary>
        private string _pdfPreviewUrl = "";
        /// <summary>
        /// Stays null unless the entry is reported and the viewer is an admin. RenderReports treats
        /// null the same as an empty list.
        /// </summary>
        private List<HallOfFameReport> _reports;
        private bool _showPdfModal = false;

        public override string Actions => "Details";

        /// <summary>
        /// Sequence numbers are grouped by helper (8–19 image, 24–41 header, 60–81 reports, 100–125
        /// actions, 130–164 modal, 200 styles). Each source position must keep a fixed number for
        /// Blazor's diffing to match nodes across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // _item is null while loading, and it stays null if the id is missing or invalid, the
            // lookup fails or no entry is found, so the loading text remains in those cases.
            if (_item == null)
            {
                builder.AddMarkupContent(0, "<p><em>Loading...</em></p>");
            }
            else
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "hall-of-fame-details container mt-4");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "card shadow-lg border-0 overflow-hidden");
                builder.AddAttribute(5, "style", "border-radius: 20px;");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "row g-0");

                RenderImageColumn(builder);

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "col-lg-7");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "card-body p-4 p-md-5");

                RenderHeader(builder);

                builder.AddMarkupContent(50, "<hr class=\"my-4\" style=\"width: 100px; height: 3px; background-color: var(--primary); opacity: 1;\">");

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "description-section mb-5");
                builder.AddMarkupContent(53, "<h5 class=\"text-uppercase fw-bold text-muted mb-3\" style=\"letter-spacing: 1px; font-size: 0.9rem;\">Werdegang & Erfolge</h5>");

                // Reports show only when both conditions hold. This matches the condition in
                // LoadData, so _reports has been fetched whenever this panel appears.
                if (_item.IsReported && Oqtane.Security.UserSecurity.IsAuthorized(PageState.User, AdminRoles))
                {
                    RenderReports(builder);
                }

                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "lead text-dark mb-4");
                builder.AddAttribute(92, "style", "line-height: 1.7; font-size: 1.1rem;");
                // The description is sanitized by HtmlSanitizer before being emitted as raw
                // markup. A null description becomes an empty string.
                builder.AddContent(93, (MarkupString)new Ganss.Xss.HtmlSanitizer().Sanitize(_item.Description ?? ""));
                builder.CloseElement();
                builder.CloseElement();

                RenderActions(builder);

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The modal is drawn inside the module's own markup, styled with "display: block"
                // rather than opened by script. Setting _showPdfModal therefore shows or hides it
                // on the next render.
                if (_showPdfModal)
                {
                    RenderPdfModal(builder);
                }
            }

            builder.AddMarkupContent(200, DetailsStyles);
        }

        private void RenderImageColumn(RenderTreeBuilder builder)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-lg-5 position-relative bg-light d-flex align-items-center justify-content-center p-4");
            builder.AddAttribute(10, "style", "min-height: 400px; background: linear-gradient(135deg, #f8f9fa 0%, #e9ecef 100%);");

            // With an image, the same URL is drawn twice: as a blurred, faded background layer,
            // and as the foreground picture. z-index 1 keeps the picture above that layer. Without
            // an image, a placeholder icon takes its place.
            if (!string.IsNullOrEmpty(_item.Image))
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "detail-image-bg");
                builder.AddAttribute(13, "style", "background-image: url('" + _item.Image + "');");
                builder.CloseElement();

                builder.OpenElement(14, "img");
                builder.AddAttribute(15, "src", _item.Image);
                builder.AddAttribute(16, "class", "img-fluid rounded-3 shadow position-relative");
                builder.AddAttribute(17, "style", "max-height: 450px; z-index: 1; border: 8px solid white; object-fit: cover;");
                builder.AddAttribute(18, "alt", _item.Name);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(19, "<div class=\"text-muted position-relative\" style=\"z-index: 1;\"><i class=\"oi oi-person\" style=\"font-size: 8rem; opacity: 0.2;\"></i></div>");
            }

            builder.CloseElement();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "mb-4");

            builder.OpenElement(26, "nav");
            builder.AddAttribute(27, "aria-label", "breadcrumb");
            builder.OpenElement(28, "ol");
            builder.AddAttribute(29, "class", "breadcrumb mb-2");
            builder.OpenElement(30, "li");
            builder.AddAttribute(31, "class", "breadcrumb-item");
            builder.OpenElement(32, "a");
            // NavigateUrl() with no arguments points to the module's current page without an
            // action, which leads back to the list.
            builder.AddAttribute(33, "href", NavigateUrl());
            builder.AddContent(34, "Hall of Fame");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(35, "<li class=\"breadcrumb-item active\" aria-current=\"page\">Details</li>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(36, "h1");
            builder.AddAttribute(37, "class", "display-4 fw-bold text-dark mb-0");
            builder.AddContent(38, _item.Name);
            builder.CloseElement();

            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "text-primary fw-light");
            builder.AddContent(41, "Absolvent des Jahrgangs ");
            builder.AddContent(42, _item.Year);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderReports(RenderTreeBuilder builder)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "alert alert-danger mb-3 p-3");
            builder.AddMarkupContent(62, "<h6 class=\"mb-2\"><i class=\"oi oi-warning me-2\"></i><strong>Meldungen:</strong></h6>");

            // A null or empty list both show the "no detailed reports" note inside the red alert.
            if (_reports != null && _reports.Any())
            {
                builder.OpenElement(63, "ul");
                builder.AddAttribute(64, "class", "list-group list-group-flush bg-transparent");

                // Every item reuses sequences 65–80 and no key is set, so the diff matches list
                // items by position.
                foreach (var report in _reports)
                {
                    builder.OpenElement(65, "li");
                    builder.AddAttribute(66, "class", "list-group-item bg-transparent d-flex justify-content-between align-items-center border-0 border-bottom");

                    builder.OpenElement(67, "div");
                    builder.OpenElement(68, "strong");
                    builder.AddContent(69, report.CreatedBy);
                    builder.AddContent(70, " (");
                    builder.AddContent(71, report.CreatedOn.ToShortDateString());
                    builder.AddContent(72, "):");
                    builder.CloseElement();
                    builder.AddMarkupContent(73, "<br>");
                    builder.OpenElement(74, "span");
                    builder.AddContent(75, report.Reason);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(76, "button");
                    builder.AddAttribute(77, "class", "btn btn-sm btn-outline-danger");
                    // The lambda captures this iteration's report, so each trash button deletes
                    // its own report id.
                    builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteReport(report.HallOfFameReportId)));
                    builder.AddAttribute(79, "title", "Meldung löschen");
                    builder.AddMarkupContent(80, "<i class=\"oi oi-trash\"></i>");
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(81, "<p class=\"mb-0\">Keine detaillierten Meldungen gefunden.</p>");
            }

            builder.CloseElement();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "d-flex flex-wrap gap-3 mt-5 no-print");

            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "type", "button");
            builder.AddAttribute(104, "class", "btn btn-primary btn-lg px-4 shadow-sm");
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPdfPreview));
            builder.AddMarkupContent(106, "<i class=\"oi oi-eye me-2\"></i> PDF Vorschau\n");
            builder.CloseElement();

            // The website button appears only for absolute http or https URLs. A bare host name
            // with no scheme fails TryCreate, and other schemes fail the check, so in both cases
            // no button is drawn.
            if (Uri.TryCreate(_item.Link, UriKind.Absolute, out var link) && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
            {
                builder.OpenElement(107, "a");
                builder.AddAttribute(108, "href", _item.Link);
                builder.AddAttribute(109, "target", "_blank");
                builder.AddAttribute(110, "class", "btn btn-secondary btn-lg px-4 shadow-sm");
                builder.AddMarkupContent(111, "<i class=\"oi oi-external-link me-2\"></i> Webseite besuchen\n");
                builder.CloseElement();
            }

            builder.OpenComponent<NavLink>(112);
            builder.AddComponentParameter(113, "class", "btn btn-outline-secondary btn-lg px-4");
            builder.AddComponentParameter(114, "href", NavigateUrl());
            // NavLink's inner content is passed as a RenderFragment through the ChildContent
            // attribute.
            builder.AddAttribute(115, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(116, "<i class=\"oi oi-arrow-left me-2\"></i> Zurück\n")));
            builder.CloseComponent();

            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "ms-auto d-flex gap-2");

            if (Oqtane.Security.UserSecurity.IsAuthorized(PageState.User, AdminRoles))
            {
                builder.OpenElement(119, "button");
                builder.AddAttribute(120, "class", "btn btn-danger btn-lg px-4");
                builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteEntry));
                builder.AddMarkupContent(122, "<i class=\"oi oi-trash me-2\"></i> Löschen\n");
                builder.CloseElement();
            }

            // DynamicComponent instantiates ReportType with the entries of _parameters, which
            // ConstructParameterList built for this entry and render mode.
            if (ReportingComponent != null)
            {
                builder.OpenComponent<DynamicComponent>(123);
                builder.AddComponentParameter(124, "Type", ReportingComponent.ReportType);
                builder.AddComponentParameter(125, "Parameters", _parameters);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderPdfModal(RenderTreeBuilder builder)
        {
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "modal fade show");
            builder.AddAttribute(132, "style", "display: block; background: rgba(0,0,0,0.6); z-index: 1050;");
            builder.AddAttribute(133, "tabindex", "-1");

            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "modal-dialog modal-xl modal-dialog-centered");
            builder.AddAttribute(136, "style", "max-width: 90vw; height: 90vh;");

            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "modal-content");
            builder.AddAttribute(139, "style", "height: 90vh;");

            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "modal-header");
            builder.AddMarkupContent(142, "<h5 class=\"modal-title\"><i class=\"oi oi-document me-2\"></i> PDF Vorschau</h5>");
            builder.OpenElement(143, "button");
            builder.AddAttribute(144, "type", "button");
            builder.AddAttribute(145, "class", "btn-close");
            builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePdfPreview));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "modal-body p-0");
            builder.AddAttribute(149, "style", "flex: 1; overflow: hidden;");
            builder.OpenElement(150, "iframe");
            builder.AddAttribute(151, "src", _pdfPreviewUrl);
            builder.AddAttribute(152, "style", "width: 100%; height: 100%; border: none;");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "modal-footer");
            builder.OpenElement(155, "button");
            builder.AddAttribute(156, "type", "button");
            builder.AddAttribute(157, "class", "btn btn-secondary");
            builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePdfPreview));
            builder.AddMarkupContent(159, "Schließen");
            builder.CloseElement();
            builder.OpenElement(160, "button");
            builder.AddAttribute(161, "type", "button");
            builder.AddAttribute(162, "class", "btn btn-primary");
            builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadPdf));
            builder.AddMarkupContent(164, "<i class=\"oi oi-data-transfer-download me-2\"></i> Herunterladen\n");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        /// <summary>
        /// Runs at start-up and again after a report is deleted. Each run re-reads the entry,
        /// rebuilds the report parameters and, if the entry is still reported, refetches the report
        /// list.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                // A missing "id" key or a non-numeric value throws here. The catch logs it and
                // shows the load error, and _item keeps its earlier value, which is null on first
                // load.
                _id = int.Parse(PageState.QueryString["id"]);
                _item = await HallOfFameService.GetHallOfFameAsync(_id, ModuleState.ModuleId);

                if (_item != null && ReportingComponent != null)
                {
                    _parameters = ReportingComponent.ConstructParameterList(_item, RenderModeBoundary);
                }

                // This uses the same entry-reported and admin check as BuildRenderTree. When it
                // fails on a reload, _reports keeps its old value, but the panel is hidden anyway.
                if (_item != null && _item.IsReported && Oqtane.Security.UserSecurity.IsAuthorized(PageState.User, AdminRoles))
                {
                    _reports = await HallOfFameService.GetHallOfFameReportsAsync(_id, ModuleState.ModuleId);
                }
            }
            catch (System.Exception ex)
            {
                await logger.LogError(ex, "Error Loading HallOfFame {HallOfFameId} {Error}", _id, ex.Message);
                AddModuleMessage("Fehler beim Laden der Details.", Oqtane.Modules.MessageType.Error);
            }
        }

        /// <summary>
        /// Prefixes the site alias path when one exists. Alias "de" gives "/de/api/HallOfFamePdf",
        /// and an empty alias gives "/api/HallOfFamePdf".
        /// </summary>
        private string GetPdfApiBase()
        {
            string alias = PageState.Alias.Path;
            return (!string.IsNullOrEmpty(alias) ? "/" + alias : "") + "/api/HallOfFamePdf";
        }

        /// <summary>
        /// With module 7 and entry 42, the URL is
        /// "/api/HallOfFamePdf?moduleid=7&amp;id=42&amp;authmoduleid=7". authmoduleid repeats the
        /// module id for Oqtane's module-scoped authorization, the parameter
        /// CreateAuthorizationPolicyUrl also adds.
        /// </summary>
        private void ShowPdfPreview()
        {
            _pdfPreviewUrl = $"{GetPdfApiBase()}?moduleid={ModuleState.ModuleId}&id={_id}&authmoduleid={ModuleState.ModuleId}";
            _showPdfModal = true;
        }

        private void ClosePdfPreview()
        {
            _showPdfModal = false;
            _pdfPreviewUrl = "";
        }

        /// <summary>
        /// Builds the same URL as the preview plus download=true. It then clicks a temporary anchor
        /// with a download attribute so the browser saves the file. An entry named "Anna" gives
        /// "HallOfFame_Anna.pdf", and a null entry gives "HallOfFame_export.pdf".
        /// </summary>
        private async Task DownloadPdf()
        {
            var pdfApiUrl = $"{GetPdfApiBase()}?moduleid={ModuleState.ModuleId}&id={_id}&download=true&authmoduleid={ModuleState.ModuleId}";
            var fileName = $"HallOfFame_{_item?.Name ?? "export"}.pdf";
            // JsonSerializer.Serialize turns both values into quoted JavaScript string literals,
            // so quotes in a name stay inside the literal instead of ending the script.
            await JSRuntime.InvokeVoidAsync("eval", $"var a = document.createElement('a'); a.href = {JsonSerializer.Serialize(pdfApiUrl)}; a.download = {JsonSerializer.Serialize(fileName)}; document.body.appendChild(a); a.click(); document.body.removeChild(a);");
        }

        /// <summary>
        /// Only admins see the button that calls this. On success, NavigateTo with forceLoad false
        /// returns to the list without a full page reload. On failure, the page stays and shows an
        /// error.
        /// </summary>
        private async Task DeleteEntry()
        {
            try
            {
                await HallOfFameService.DeleteHallOfFameAsync(_item.HallOfFameId, ModuleState.ModuleId);
                NavigationManager.NavigateTo(NavigateUrl(), false);
            }
            catch (System.Exception ex)
            {
                await logger.LogError(ex, "Error Deleting HallOfFame {Error}", ex.Message);
                AddModuleMessage("Fehler beim Löschen des Eintrags.", Oqtane.Modules.MessageType.Error);
            }
        }

        /// <summary>
        /// Success shows a confirmation and then reloads, so the list redraws without the deleted
        /// report. Failure leaves the current list unchanged.
        /// </summary>
        private async Task DeleteReport(int reportId)
        {
            try
            {
                await HallOfFameService.DeleteHallOfFameReportAsync(reportId, ModuleState.ModuleId);
                AddModuleMessage("Meldung gelöscht.", Oqtane.Modules.MessageType.Success);
                await LoadData(); // Reload to update report list
            }
            catch (System.Exception ex)
            {
                await logger.LogError(ex, "Error Deleting Report {Error}", ex.Message);
                AddModuleMessage("Fehler beim Löschen der Meldung.", Oqtane.Modules.MessageType.Error);
            }
        }
    }
}
