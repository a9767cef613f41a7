/*
 * Renders the premium area's landing page: a header and three link cards that lead to this
 * module's Apply, UserSearch and ApplicationList views. It keeps no state and has no event
 * handlers. The cards are plain anchors whose targets come from EditUrl.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Oqtane.Models;
using Oqtane.Modules;
using Oqtane.Services;
using Oqtane.Shared;
using JalneTro.Module.PremiumArea.Models;
using JalneTro.Module.PremiumArea.Services;
using System.Collections.Generic;

namespace JalneTro.Module.PremiumArea
{
    /// <summary>
    /// Everything rendered is fixed text except the three link targets.
    /// </summary>
    public class Index : ModuleBase
    {
        [Inject] private IStringLocalizer<Index> Localizer { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IPremiumAreaService PremiumAreaService { get; set; } = default!;

        /// <summary>
        /// Static rendering suffices because the output is only links and markup, with no handlers
        /// that would need interactivity.
        /// </summary>
        public override string RenderMode => "Static";
        
        /// <summary>
        /// Loads the module script alongside the stylesheet that the Apply view also uses.
        /// </summary>
        public override List<Resource> Resources => new List<Resource>
        {
            new Stylesheet("_content/JalneTro.Module.PremiumArea/Module.css"),
            new Script("_content/JalneTro.Module.PremiumArea/Module.js")
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "premium-area-wrapper");
            builder.AddMarkupContent(2, "<div class=\"premium-area-header\"><h2>Premium Bereich</h2>\n" +
                "<p>Verwalten Sie Ihre Ingenieur-Anträge und vernetzen Sie sich mit anderen Mitgliedern.</p></div>\n");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "pa-nav-grid");

            builder.OpenElement(5, "a");
            builder.AddAttribute(6, "class", "pa-nav-card pa-nav-card--apply");
            // EditUrl builds this module's URL for the given action name. The other two cards do
            // the same for UserSearch and ApplicationList.
            builder.AddAttribute(7, "href", EditUrl("Apply"));
            builder.AddMarkupContent(8, "<div class=\"pa-nav-icon\"><span class=\"oi oi-cloud-upload\"></span></div>\n" +
                "<div class=\"pa-nav-title\">Ingenieur Antrag</div>\n" +
                "<div class=\"pa-nav-desc\">Laden Sie Ihren Ingenieur-Antrag hoch und verwalten Sie Ihre Einreichungen.</div>\n" +
                "<div class=\"pa-nav-arrow\">Jetzt starten →</div>");
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n");

            builder.OpenElement(10, "a");
            builder.AddAttribute(11, "class", "pa-nav-card pa-nav-card--search");
            builder.AddAttribute(12, "href", EditUrl("UserSearch"));
            builder.AddMarkupContent(13, "<div class=\"pa-nav-icon\"><span class=\"oi oi-people\"></span></div>\n" +
                "<div class=\"pa-nav-title\">Mitglieder finden</div>\n" +
                "<div class=\"pa-nav-desc\">Suchen Sie nach anderen Mitgliedern und treten Sie in Kontakt.</div>\n" +
                "<div class=\"pa-nav-arrow\">Suche starten →</div>");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n");

            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "class", "pa-nav-card pa-nav-card--list");
            builder.AddAttribute(17, "href", EditUrl("ApplicationList"));
            builder.AddMarkupContent(18, "<div class=\"pa-nav-icon\"><span class=\"oi oi-list-rich\"></span></div>\n" +
                "<div class=\"pa-nav-title\">Alle Anträge</div>\n" +
                "<div class=\"pa-nav-desc\">Durchsuchen Sie alle veröffentlichten Ingenieur-Anträge der Community.</div>\n" +
                "<div class=\"pa-nav-arrow\">Anträge ansehen →</div>");
            builder.CloseElement();

            // Closes the grid and then the wrapper, so any new card must be added before these two
            // closes.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
