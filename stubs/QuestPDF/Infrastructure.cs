// Stand-in for the QuestPDF library: only the members the HallOfFame module calls.
namespace QuestPDF.Infrastructure
{
    /// <summary>Licence kinds an application may declare in Settings.License.</summary>
    public enum LicenseType
    {
        Community
    }

    /// <summary>A slot in the layout tree that takes one child element.</summary>
    public interface IContainer
    {
    }

    /// <summary>The document being built; pages are added with the Page extension.</summary>
    public interface IDocumentContainer
    {
    }
}
