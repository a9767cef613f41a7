/*
 * Declares the data-access contract for engineer applications: listing by module, optionally
 * filtered by status, loading one by id with an optional tracking flag, and adding, updating and
 * deleting by id.
 */
using System.Collections.Generic;
using JalneTro.Module.PremiumArea.Models;

namespace JalneTro.Module.PremiumArea.Repository
{
    public interface IEngineerApplicationRepository
    {
        IEnumerable<EngineerApplication> GetEngineerApplications(int ModuleId);
        IEnumerable<EngineerApplication> GetEngineerApplications(int ModuleId, string status);
        EngineerApplication GetEngineerApplication(int ApplicationId);
        EngineerApplication GetEngineerApplication(int ApplicationId, bool tracking);
        EngineerApplication AddEngineerApplication(EngineerApplication EngineerApplication);
        EngineerApplication UpdateEngineerApplication(EngineerApplication EngineerApplication);
        void DeleteEngineerApplication(int ApplicationId);
    }
}
