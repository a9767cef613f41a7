/*
 * Declares data access for reporting records: list all, fetch one by id with an optional tracking
 * flag, add, update, and delete by id.
 */
using System.Collections.Generic;
using JalneTro.Module.ReportSystem.Models;

namespace JalneTro.Module.ReportSystem.Repository
{
    public interface IReportingRepository
    {
        IEnumerable<Models.Reporting> GetReportings();
        Models.Reporting GetReporting(int ReportingID);
        Models.Reporting GetReporting(int ReportingID, bool tracking);
        Models.Reporting AddReporting(Models.Reporting Reporting);
        Models.Reporting UpdateReporting(Models.Reporting Reporting);
        void DeleteReporting(int ReportingID);
    }
}
