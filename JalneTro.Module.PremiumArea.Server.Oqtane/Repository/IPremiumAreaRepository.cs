/*
 * Declares the data-access contract for PremiumArea records: listing by module, loading one by id
 * with an optional tracking flag, and adding, updating and deleting by id.
 */
using System.Collections.Generic;
using JalneTro.Module.PremiumArea.Models;

namespace JalneTro.Module.PremiumArea.Repository
{
    public interface IPremiumAreaRepository
    {
        IEnumerable<Models.PremiumArea> GetPremiumAreas(int ModuleId);
        Models.PremiumArea GetPremiumArea(int PremiumAreaId);
        Models.PremiumArea GetPremiumArea(int PremiumAreaId, bool tracking);
        Models.PremiumArea AddPremiumArea(Models.PremiumArea PremiumArea);
        Models.PremiumArea UpdatePremiumArea(Models.PremiumArea PremiumArea);
        void DeletePremiumArea(int PremiumAreaId);
    }
}
