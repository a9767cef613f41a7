using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JalneTro.Module.HallOfFame.Models;

namespace JalneTro.Module.HallOfFame.Services
{
    /// <summary>
    /// Shared by client and server; every call names the module instance for the permission check.
    /// </summary>
    public interface IHallOfFameService
    {
        Task<List<Models.HallOfFame>> GetHallOfFamesAsync(int ModuleId);
        Task<Models.HallOfFame> GetHallOfFameAsync(int HallOfFameId, int ModuleId);
        Task<Models.HallOfFame> GetHallOfFameByUserIdAsync(int UserId, int ModuleId);
        Task<Models.HallOfFame> AddHallOfFameAsync(Models.HallOfFame HallOfFame);
        Task<Models.HallOfFame> UpdateHallOfFameAsync(Models.HallOfFame HallOfFame);
        Task DeleteHallOfFameAsync(int HallOfFameId, int ModuleId);

        // Reports
        Task ReportAsync(int HallOfFameId, int ModuleId, string reason);
        Task<List<HallOfFameReport>> GetHallOfFameReportsAsync(int HallOfFameId, int ModuleId);
        Task DeleteHallOfFameReportAsync(int HallOfFameReportId, int ModuleId);

        /// <summary>
        /// Stores a JPG or PNG under the web root and returns its URL, or null for other files.
        /// </summary>
        Task<string> UploadFileAsync(Stream stream, string fileName, int ModuleId);
    }
}
