/*
 * Declares the data-access operations for module records: list by module, fetch one by id with an
 * optional tracking flag, add, update, and delete by id.
 */
using System.Collections.Generic;
using JalneTro.Module.AdminModules.Models;

namespace JalneTro.Module.AdminModules.Repository
{
    public interface IAdminModulesRepository
    {
        IEnumerable<Models.AdminModules> GetAdminModuless(int ModuleId);
        Models.AdminModules GetAdminModules(int AdminModulesId);
        Models.AdminModules GetAdminModules(int AdminModulesId, bool tracking);
        Models.AdminModules AddAdminModules(Models.AdminModules AdminModules);
        Models.AdminModules UpdateAdminModules(Models.AdminModules AdminModules);
        void DeleteAdminModules(int AdminModulesId);
    }
}
