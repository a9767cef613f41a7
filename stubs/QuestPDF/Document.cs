// Stand-in for the QuestPDF library: only the members the HallOfFame module calls, drawn through PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    /// <summary>A document described by a callback; GeneratePdf lays it out and writes the PDF.</summary>
    public class Document
    {
        private readonly DocumentContainer _container = new DocumentContainer();

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document._container);
            return document;
        }

        /// <summary>Draws every page and returns the PDF file's bytes; refuses to run before Settings.License is set.</summary>
        public byte[] GeneratePdf()
        {
            if (Settings.License == null)
                throw new InvalidOperationException("QuestPDF.Settings.License is not set. Choose the licence (e.g. LicenseType.Community) before generating documents.");
            SystemFontResolver.Register();

            var pdf = new PdfDocument();
            foreach (var descriptor in _container.Pages)
            {
                var page = pdf.AddPage();
                page.Width = XUnit.FromPoint(descriptor.PageSize.Width);
                page.Height = XUnit.FromPoint(descriptor.PageSize.Height);
                using var gfx = XGraphics.FromPdfPage(page);
                var m = descriptor.MarginSize;
                var area = new XRect(m, m, descriptor.PageSize.Width - 2 * m, descriptor.PageSize.Height - 2 * m);
                descriptor.ContentSlot.Draw(gfx, area);
            }
            if (pdf.PageCount == 0)
                return EmptyPdf();

            using var stream = new MemoryStream();
            pdf.Save(stream);
            return stream.ToArray();
        }

        /// <summary>PDFsharp will not save a document without pages, so a document with no pages is written by hand.</summary>
        private static byte[] EmptyPdf()
        {
            var objects = new[] { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [] /Count 0 >>" };
            var text = new System.Text.StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(text.Length);
                text.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = text.Length;
            text.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) text.Append($"{offset:D10} 00000 n \n");
            text.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return System.Text.Encoding.ASCII.GetBytes(text.ToString());
        }
    }

    internal class DocumentContainer : IDocumentContainer
    {
        public List<PageDescriptor> Pages { get; } = new List<PageDescriptor>();
    }

    /// <summary>One page: its size, margin and content.</summary>
    public class PageDescriptor
    {
        internal PageSize PageSize { get; private set; } = PageSizes.A4;
        internal float MarginSize { get; private set; }
        internal Slot ContentSlot { get; } = new Slot();

        public void Size(PageSize pageSize) => PageSize = pageSize;

        public void Margin(float value) => MarginSize = value;

        public IContainer Content() => ContentSlot;
    }

    public static class PageExtensions
    {
        /// <summary>Adds one page to the document.</summary>
        public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            ((DocumentContainer)document).Pages.Add(page);
        }
    }
}
