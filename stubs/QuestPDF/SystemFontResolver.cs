// Stand-in for the QuestPDF library: PDFsharp finds no fonts by itself on Linux, so the
// stand-in serves DejaVu Sans (regular and bold) from the system's font folders.
using System;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace QuestPDF.Elements
{
    /// <summary>Serves DejaVu Sans from /usr/share/fonts (Debian package fonts-dejavu-core) for every family asked for.</summary>
    internal class SystemFontResolver : IFontResolver
    {
        public const string Family = "DejaVu Sans";
        private static readonly string[] Folders = { "/usr/share/fonts", "/usr/local/share/fonts" };
        private static readonly object Lock = new object();

        /// <summary>Installs the resolver the first time a document is generated, unless one is set already.</summary>
        public static void Register()
        {
            lock (Lock)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new SystemFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");

        public byte[] GetFont(string faceName)
        {
            var file = faceName + ".ttf";
            var path = Folders.Where(Directory.Exists)
                .SelectMany(f => Directory.EnumerateFiles(f, file, SearchOption.AllDirectories))
                .FirstOrDefault();
            if (path == null)
                throw new FileNotFoundException($"Font {file} not found under {string.Join(", ", Folders)}; install the fonts-dejavu-core package.");
            return File.ReadAllBytes(path);
        }
    }
}
