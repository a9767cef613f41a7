// Stand-in for the QuestPDF library: only the members the HallOfFame module calls.
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    /// <summary>Library-wide settings; the licence must be chosen before any document is generated.</summary>
    public static class Settings
    {
        /// <summary>The licence the application runs under; null until the application sets it.</summary>
        public static LicenseType? License { get; set; }
    }
}
