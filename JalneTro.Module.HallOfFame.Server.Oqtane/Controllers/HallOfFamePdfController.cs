/*
 * Builds a PDF of a module's published hall-of-fame entries, one A4 page each, and returns it
 * inline or as a download. The GET action checks module access, loads and filters entries, then
 * renders each page with QuestPDF. A full-page image or a plain dark background sits behind two
 * boxes: name and year at the top, and the description at the bottom. The description HTML is
 * turned into plain text lines by ConvertHtmlToLines, which uses StripHtmlTags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Oqtane.Controllers;
using Oqtane.Shared;
using JalneTro.Module.HallOfFame.Services;
using System.Text.RegularExpressions;

namespace JalneTro.Module.HallOfFame.Controllers
{
    [Route("api/[controller]")]
    public class HallOfFamePdfController : ModuleControllerBase
    {
        private readonly IHallOfFameService _hallOfFameService;
        private readonly IWebHostEnvironment _environment;

        /// <summary>
        /// Both services come from dependency injection; the web host environment is used only to
        /// find image files under the web root.
        /// </summary>
        public HallOfFamePdfController(IHallOfFameService hallOfFameService, Oqtane.Infrastructure.ILogManager logger, IHttpContextAccessor accessor, IWebHostEnvironment environment) : base(logger, accessor)
        {
            _hallOfFameService = hallOfFameService;
            _environment = environment;
        }

        [HttpGet]
        [Authorize(Policy = PolicyNames.ViewModule)]
        public async Task<IActionResult> Get(string moduleid, bool download = false, int? id = null)
        {
            // The module id arrives as a string; if it does not parse or the caller lacks access
            // to that module, the else branch logs the attempt and returns Forbid.
            if (int.TryParse(moduleid, out int ModuleId) && IsAuthorizedEntityId(EntityNames.Module, ModuleId))
            {
                List<Models.HallOfFame> hallOfFames = await _hallOfFameService.GetHallOfFamesAsync(ModuleId);
                // Only entries whose Status is exactly "Published" are rendered; the comparison is
                // case-sensitive.
                var publishedEntries = hallOfFames.Where(e => e.Status == "Published").ToList();

                if (id.HasValue)
                {
                    // With an id, the PDF holds at most that one entry, and a missing or
                    // unpublished id gives 404 rather than an empty document.
                    publishedEntries = publishedEntries.Where(e => e.HallOfFameId == id.Value).ToList();
                    if (!publishedEntries.Any()) return NotFound();
                }

                var pdfBytes = Document.Create(container =>
                {
                    foreach (var entry in publishedEntries)
                    {
                        byte[] imageBytes = null;
                        if (!string.IsNullOrEmpty(entry.Image))
                        {
                            try
                            {
                                // The image is read only if its resolved full path lies inside the
                                // web root. Any exception here leaves imageBytes null, so the page
                                // falls back to the plain background.
                                var webRoot = Path.GetFullPath(_environment.WebRootPath);
                                // The trailing separator stops a sibling folder such as "wwwroot2"
                                // from passing the prefix test against "wwwroot".
                                var webRootPrefix = webRoot.EndsWith(Path.DirectorySeparatorChar) ? webRoot : webRoot + Path.DirectorySeparatorChar;
                                // Leading slashes are trimmed because Path.Combine would discard
                                // the web root if the second part were rooted; "/images/a.jpg"
                                // becomes "<webroot>/images/a.jpg", while "../x" resolves outside
                                // the root and fails the check below.
                                var imgPath = Path.GetFullPath(Path.Combine(webRoot, entry.Image.TrimStart('/')));
                                if (imgPath.StartsWith(webRootPrefix, StringComparison.Ordinal) && System.IO.File.Exists(imgPath))
                                    imageBytes = System.IO.File.ReadAllBytes(imgPath);
                            }
                            catch { }
                        }

                        container.Page(page =>
                        {
                            page.Size(PageSizes.A4);
                            page.Margin(0);

                            page.Content().Layers(layers =>
                            {
                                if (imageBytes != null)
                                {
                                    // The image is stretched to the full page without keeping its
                                    // aspect ratio.
                                    layers.Layer().Image(imageBytes).FitUnproportionally();
                                }
                                else
                                {
                                    layers.Layer().Background("#1A1A2E");
                                }

                                // The primary layer sets the page content; the image or background
                                // layer is drawn behind it.
                                layers.PrimaryLayer().Padding(40).Column(column =>
                                {
                                    // Box 1: Name and year
                                    column.Item()
                                        .Border(5).BorderColor("#20000000").CornerRadius(24)
                                        .Border(3).BorderColor("#33000000").CornerRadius(22)
                                        .Border(1).BorderColor("#44FFFFFF").Background("#CC1A1A2E").CornerRadius(20)
                                        .PaddingVertical(28).PaddingHorizontal(36)
                                        .Column(inner =>
                                        {
                                            // Name is upper-cased for display only; the stored
                                            // value is unchanged.
                                            inner.Item()
                                                .PaddingBottom(6)
                                                .Text(entry.Name.ToUpper())
                                                .FontSize(36)
                                                .ExtraBold()
                                                .FontColor(Colors.White)
                                                .LetterSpacing(0.5f);

                                            // A 1.5-point tall filled item acts as a divider line
                                            // between name and year.
                                            inner.Item()
                                                .PaddingVertical(8)
                                                .Height(1.5f)
                                                .Background("#55FFFFFF");

                                            inner.Item()
                                                .PaddingTop(4)
                                                .Text($"Jahrgang {entry.Year}")
                                                .FontSize(15)
                                                .FontColor("#CCFFFFFF")
                                                .LetterSpacing(1.5f);
                                        });

                                    // Box 2: Description
                                    var sections = ConvertHtmlToLines(entry.Description ?? "");

                                    // ExtendVertical takes the remaining page height and
                                    // AlignBottom places the description box at the foot of the
                                    // page. The box is drawn even when there are no description
                                    // lines.
                                    column.Item().ExtendVertical().AlignBottom()
                                        .Border(5).BorderColor("#20000000").CornerRadius(20)
                                        .Border(3).BorderColor("#33000000").CornerRadius(18)
                                        .Border(1).BorderColor("#33FFFFFF").Background("#CC1A1A2E").CornerRadius(16)
                                        .PaddingVertical(24).PaddingHorizontal(32)
                                        .Column(descColumn =>
                                        {
                                            // Heading and divider appear only when at least one
                                            // text line survives conversion.
                                            if (sections.Count > 0)
                                            {
                                                descColumn.Item()
                                                    .PaddingBottom(12)
                                                    .Text("Beschreibung")
                                                    .FontSize(14)
                                                    .SemiBold()
                                                    .FontColor("#B0FFFFFF")
                                                    .LetterSpacing(2);

                                                descColumn.Item()
                                                    .PaddingBottom(14)
                                                    .Height(1f)
                                                    .Background("#33FFFFFF");

                                                foreach (var s in sections)
                                                {
                                                    descColumn.Item()
                                                        .PaddingBottom(8)
                                                        .Text(s)
                                                        .FontSize(11)
                                                        .LineHeight(1.5f)
                                                        .FontColor("#E8FFFFFF");
                                                }
                                            }
                                        });
                                });
                            });
                        });
                    }
                }).GeneratePdf();

                // Passing a file name makes ASP.NET Core send the PDF as an attachment; without it
                // the browser may show the PDF inline.
                if (download)
                {
                    return File(pdfBytes, "application/pdf", "HallOfFame.pdf");
                }
                else
                {
                    return File(pdfBytes, "application/pdf");
                }
            }
            else
            {
                _logger.Log(Oqtane.Shared.LogLevel.Error, this, Oqtane.Enums.LogFunction.Security, "Unauthorized HallOfFame PDF Get Attempt {ModuleId}", moduleid);
                return Forbid();
            }
        }

        /// <summary>
        /// Lists are flattened first, one line per item. Line breaks and closing block tags then
        /// become newlines, the remaining tags are stripped, entities are decoded, and blank lines
        /// are dropped. Example:
        /// "&lt;p&gt;A&lt;/p&gt;&lt;ol&gt;&lt;li&gt;x&lt;/li&gt;&lt;li&gt;&lt;/li&gt;&lt;li&gt;y&lt;/li&gt;&lt;/ol&gt;"
        /// gives ["A", "1. x", "3. y"].
        /// </summary>
        private static List<string> ConvertHtmlToLines(string html)
        {
            if (string.IsNullOrWhiteSpace(html)) return new List<string>();
            
            // First, handle ordered lists: <ol><li>...</li></ol>
            html = Regex.Replace(html, @"<ol[^>]*>(.*?)</ol>", match =>
            {
                var listContent = match.Groups[1].Value;
                // IgnoreCase as for the list itself, so uppercase LI tags are found too.
                var items = Regex.Matches(listContent, @"<li[^>]*>(.*?)</li>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // The number advances even for an empty item, so numbering follows the item's
                // position in the HTML list.
                int itemNumber = 1;
                var result = "";
                foreach (Match item in items)
                {
                    var itemText = StripHtmlTags(item.Groups[1].Value).Trim();
                    if (!string.IsNullOrEmpty(itemText)) result += $"\n{itemNumber}. {itemText}";
                    itemNumber++;
                }
                return result;
            }, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Then handle unordered lists: <ul><li>...</li></ul>
            html = Regex.Replace(html, @"<ul[^>]*>(.*?)</ul>", match =>
            {
                var listContent = match.Groups[1].Value;
                var items = Regex.Matches(listContent, @"<li[^>]*>(.*?)</li>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                var result = "";
                foreach (Match item in items)
                {
                    var itemText = StripHtmlTags(item.Groups[1].Value).Trim();
                    // Unordered items get a bullet prefix instead of a number; empty items are
                    // skipped.
                    if (!string.IsNullOrEmpty(itemText)) result += $"\n• {itemText}";
                }
                return result;
            }, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            
            html = Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            // Only closing tags insert a newline, so "<p>A</p><p>B</p>" splits into two lines,
            // while the opening tags are removed by the strip step.
            html = Regex.Replace(html, @"</(?:p|div|h[1-6])>", "\n", RegexOptions.IgnoreCase);
            html = StripHtmlTags(html);
            // Decoding comes after stripping so that an encoded "&lt;" becomes a literal "<" in
            // the text and is not removed as a tag.
            html = System.Net.WebUtility.HtmlDecode(html);
            
            // Trimming before the emptiness test also drops lines that hold only whitespace; empty
            // input returns an empty list.
            return html.Split('\n').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToList();
        }

        private static string StripHtmlTags(string html)
        {
            // Removes every run from "<" to the next ">"; a lone "<" with no closing ">" is kept
            // as text.
            return Regex.Replace(html, "<[^>]+>", "");
        }
    }
}
