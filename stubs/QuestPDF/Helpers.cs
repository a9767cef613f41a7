// Stand-in for the QuestPDF library: only the members the HallOfFame module calls.
namespace QuestPDF.Helpers
{
    /// <summary>A page size in points.</summary>
    public class PageSize
    {
        public float Width { get; }
        public float Height { get; }

        public PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>Standard page sizes.</summary>
    public static class PageSizes
    {
        /// <summary>210 x 297 mm.</summary>
        public static PageSize A4 => new PageSize(210 / 25.4f * 72, 297 / 25.4f * 72);
    }

    /// <summary>Named colours as "#RRGGBB" strings.</summary>
    public static class Colors
    {
        public const string White = "#FFFFFF";
    }
}
