using System;
using System.Collections.Generic;
using Oqtane.UI;

namespace Interfaces
{
    /// <summary>
    /// The report button a module renders through DynamicComponent: ReportType is the component
    /// and ConstructParameterList its parameters for one entry.
    /// </summary>
    public interface IReportUI
    {
        Type ReportType { get; }
        Dictionary<string, object> ConstructParameterList(IReportable reportable, RenderModeBoundary renderModeBoundary);
    }
}
