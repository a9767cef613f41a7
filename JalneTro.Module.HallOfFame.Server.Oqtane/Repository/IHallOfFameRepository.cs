/*
 * Declares data access for hall-of-fame entries and the reports attached to them: listing,
 * fetching, adding, updating and deleting.
 */
using System.Collections.Generic;
using JalneTro.Module.HallOfFame.Models;

namespace JalneTro.Module.HallOfFame.Repository
{
    public interface IHallOfFameRepository
    {
        IEnumerable<Models.HallOfFame> GetHallOfFames(int ModuleId);
        Models.HallOfFame GetHallOfFame(int HallOfFameId);
        /// <summary>
        /// Overload of GetHallOfFame that adds a tracking flag to the lookup by id.
        /// </summary>
        Models.HallOfFame GetHallOfFame(int HallOfFameId, bool tracking);
        Models.HallOfFame AddHallOfFame(Models.HallOfFame HallOfFame);
        Models.HallOfFame UpdateHallOfFame(Models.HallOfFame HallOfFame);
        void DeleteHallOfFame(int HallOfFameId);

        /// <summary>
        /// Reports are listed per hall-of-fame entry, not per module.
        /// </summary>
        IEnumerable<Models.HallOfFameReport> GetHallOfFameReports(int HallOfFameId);
        Models.HallOfFameReport GetHallOfFameReport(int HallOfFameReportId);
        Models.HallOfFameReport AddHallOfFameReport(Models.HallOfFameReport HallOfFameReport);
        void DeleteHallOfFameReport(int HallOfFameReportId);
    }
}
