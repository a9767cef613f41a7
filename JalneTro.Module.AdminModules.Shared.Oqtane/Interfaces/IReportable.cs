namespace Interfaces
{
    /// <summary>
    /// An entry of any module that can be reported through the shared report system.
    /// </summary>
    public interface IReportable
    {
        string ModuleName { get; }
        int ModuleID { get; }
        int EntityID { get; }
        string UserName { get; }
    }
}
