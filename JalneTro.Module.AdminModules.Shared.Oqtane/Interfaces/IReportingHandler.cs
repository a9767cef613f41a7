namespace Interfaces
{
    /// <summary>
    /// Stores a report of an entry together with the reporter's note.
    /// </summary>
    public interface IReportingHandler
    {
        void Report(IReportable reportable, string note);
    }
}
