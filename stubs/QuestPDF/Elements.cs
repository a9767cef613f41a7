// Stand-in for the QuestPDF library: the layout elements behind the fluent calls, drawn through PDFsharp.
// Layout is one pass per page: every element fills the width it is given, Measure returns the height
// it needs there, and Draw paints it into the rectangle its parent hands it. Nothing flows onto a
// further page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements
{
    /// <summary>A node of the layout tree.</summary>
    internal abstract class Element
    {
        /// <summary>True for an item that takes the space left over in its column.</summary>
        public virtual bool ExtendsVertically => false;

        public abstract double Measure(XGraphics gfx, double width);

        public abstract void Draw(XGraphics gfx, XRect area);

        /// <summary>Parses "#RRGGBB" or "#AARRGGBB".</summary>
        public static XColor ParseColor(string hex)
        {
            var value = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
            var alpha = hex.Length == 9 ? (int)(value >> 24) : 255;
            return XColor.FromArgb(alpha, (int)(value >> 16) & 0xFF, (int)(value >> 8) & 0xFF, (int)value & 0xFF);
        }
    }

    /// <summary>An element with one child slot; the fluent calls return it as IContainer.</summary>
    internal abstract class Container : Element, IContainer
    {
        public Element Child { get; set; }

        protected double ChildHeight(XGraphics gfx, double width) => Child?.Measure(gfx, width) ?? 0;
    }

    /// <summary>A plain slot (page content, column item, layer).</summary>
    internal class Slot : Container
    {
        public override bool ExtendsVertically => Child?.ExtendsVertically ?? false;

        public override double Measure(XGraphics gfx, double width) => ChildHeight(gfx, width);

        public override void Draw(XGraphics gfx, XRect area) => Child?.Draw(gfx, area);
    }

    internal class Padding : Container
    {
        public double Left, Top, Right, Bottom;

        public override double Measure(XGraphics gfx, double width) => Top + Bottom + ChildHeight(gfx, width - Left - Right);

        public override void Draw(XGraphics gfx, XRect area) =>
            Child?.Draw(gfx, new XRect(area.X + Left, area.Y + Top, Math.Max(0, area.Width - Left - Right), Math.Max(0, area.Height - Top - Bottom)));
    }

    /// <summary>Border, background and corner radius of one rectangle; the border's width insets the child.</summary>
    internal class Box : Container
    {
        public double BorderWidth;
        public string BorderColor = "#000000";
        public string Fill;
        public double Radius;

        public override double Measure(XGraphics gfx, double width) => 2 * BorderWidth + ChildHeight(gfx, width - 2 * BorderWidth);

        public override void Draw(XGraphics gfx, XRect area)
        {
            if (Fill != null)
                Shape(gfx, null, new XSolidBrush(ParseColor(Fill)), area, Radius);
            if (BorderWidth > 0)
            {
                var half = BorderWidth / 2;
                var line = new XRect(area.X + half, area.Y + half, area.Width - BorderWidth, area.Height - BorderWidth);
                Shape(gfx, new XPen(ParseColor(BorderColor), BorderWidth), null, line, Math.Max(0, Radius - half));
            }
            var w = BorderWidth;
            Child?.Draw(gfx, new XRect(area.X + w, area.Y + w, Math.Max(0, area.Width - 2 * w), Math.Max(0, area.Height - 2 * w)));
        }

        private static void Shape(XGraphics gfx, XPen pen, XBrush brush, XRect rect, double radius)
        {
            if (radius > 0)
                gfx.DrawRoundedRectangle(pen, brush, rect, new XSize(2 * radius, 2 * radius));
            else
                gfx.DrawRectangle(pen, brush, rect);
        }
    }

    internal class FixedHeight : Container
    {
        public double Height;

        public override double Measure(XGraphics gfx, double width) => Height;

        public override void Draw(XGraphics gfx, XRect area) => Child?.Draw(gfx, new XRect(area.X, area.Y, area.Width, Height));
    }

    /// <summary>Needs only its child's height, but takes all the space its column has left.</summary>
    internal class ExtendVertical : Container
    {
        public override bool ExtendsVertically => true;

        public override double Measure(XGraphics gfx, double width) => ChildHeight(gfx, width);

        public override void Draw(XGraphics gfx, XRect area) => Child?.Draw(gfx, area);
    }

    /// <summary>Places its child, at the child's own height, at the bottom of the area.</summary>
    internal class AlignBottom : Container
    {
        public override double Measure(XGraphics gfx, double width) => ChildHeight(gfx, width);

        public override void Draw(XGraphics gfx, XRect area)
        {
            var height = ChildHeight(gfx, area.Width);
            Child?.Draw(gfx, new XRect(area.X, area.Bottom - height, area.Width, height));
        }
    }

    /// <summary>Items stacked top-down; items that extend share the space left over.</summary>
    internal class Column : Element
    {
        public List<Slot> Items { get; } = new List<Slot>();

        public override double Measure(XGraphics gfx, double width) => Items.Sum(i => i.Measure(gfx, width));

        public override void Draw(XGraphics gfx, XRect area)
        {
            var heights = Items.Select(i => i.Measure(gfx, area.Width)).ToList();
            var extending = Items.Count(i => i.ExtendsVertically);
            var extra = extending > 0 ? Math.Max(0, area.Height - heights.Sum()) / extending : 0;
            var y = area.Y;
            for (int i = 0; i < Items.Count; i++)
            {
                var height = heights[i] + (Items[i].ExtendsVertically ? extra : 0);
                Items[i].Draw(gfx, new XRect(area.X, y, area.Width, height));
                y += height;
            }
        }
    }

    /// <summary>Layers drawn over each other in the order declared; the primary layer gives the height.</summary>
    internal class Layers : Element
    {
        public List<Slot> All { get; } = new List<Slot>();
        public Slot Primary { get; set; }

        public override double Measure(XGraphics gfx, double width) => Primary?.Measure(gfx, width) ?? 0;

        public override void Draw(XGraphics gfx, XRect area)
        {
            foreach (var layer in All) layer.Draw(gfx, area);
        }
    }

    /// <summary>A JPG or PNG stretched over the whole area.</summary>
    internal class Image : Element
    {
        public byte[] Data;

        public override double Measure(XGraphics gfx, double width) => 0;

        public override void Draw(XGraphics gfx, XRect area)
        {
            using var image = XImage.FromStream(new System.IO.MemoryStream(WithJpegHeader(Data)));
            gfx.DrawImage(image, area);
        }

        /// <summary>PDFsharp reads only JPEGs that start with a JFIF or Exif segment, so a JPEG without
        /// either gets a plain JFIF segment after its start marker.</summary>
        private static byte[] WithJpegHeader(byte[] data)
        {
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8 || data[3] == 0xE0 || data[3] == 0xE1) return data;
            byte[] jfif = { 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 };
            return data.Take(2).Concat(jfif).Concat(data.Skip(2)).ToArray();
        }
    }

    /// <summary>Text wrapped at spaces to the available width (words too long for a line are split).</summary>
    internal class Text : Element
    {
        public string Content;
        public double Size = 12;
        public int Weight = 400;
        public string Color = "#000000";
        public double LetterSpacing;
        public double? LineHeight;

        private XFont Font() => new XFont(SystemFontResolver.Family, Size, Weight >= 600 ? XFontStyleEx.Bold : XFontStyleEx.Regular);

        private double LineBox(XFont font) => LineHeight.HasValue ? LineHeight.Value * Size : font.GetHeight();

        public override double Measure(XGraphics gfx, double width)
        {
            var font = Font();
            return Lines(gfx, font, width).Count * LineBox(font);
        }

        public override void Draw(XGraphics gfx, XRect area)
        {
            var font = Font();
            var brush = new XSolidBrush(ParseColor(Color));
            var box = LineBox(font);
            var y = area.Y + (box - font.GetHeight()) / 2;
            foreach (var line in Lines(gfx, font, area.Width))
            {
                if (LetterSpacing == 0)
                    gfx.DrawString(line, font, brush, area.X, y, XStringFormats.TopLeft);
                else
                {
                    // PDFsharp has no character spacing, so spaced text is set one character at a time.
                    var x = area.X;
                    foreach (var c in line)
                    {
                        gfx.DrawString(c.ToString(), font, brush, x, y, XStringFormats.TopLeft);
                        x += gfx.MeasureString(c.ToString(), font).Width + LetterSpacing;
                    }
                }
                y += box;
            }
        }

        private double Width(XGraphics gfx, XFont font, string s) => gfx.MeasureString(s, font).Width + LetterSpacing * s.Length;

        private List<string> Lines(XGraphics gfx, XFont font, double width)
        {
            var lines = new List<string>();
            foreach (var paragraph in (Content ?? "").Split('\n'))
            {
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Width(gfx, font, candidate) > width)
                    {
                        lines.Add(line);
                        candidate = word;
                    }
                    // A word wider than the line is cut where it no longer fits.
                    while (candidate.Length > 1 && Width(gfx, font, candidate) > width)
                    {
                        var cut = candidate.Length - 1;
                        while (cut > 1 && Width(gfx, font, candidate.Substring(0, cut)) > width) cut--;
                        lines.Add(candidate.Substring(0, cut));
                        candidate = candidate.Substring(cut);
                    }
                    line = candidate;
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
