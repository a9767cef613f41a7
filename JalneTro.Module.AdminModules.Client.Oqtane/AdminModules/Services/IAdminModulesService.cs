/*
 * Declares the asynchronous contract for AdminModules records scoped by a module id, together with
 * a role lookup and two calls that take and return EmailFields.
 */
using Oqtane.Models;
using JalneTro.Module.AdminModules.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalneTro.Module.AdminModules.Services
{
    public interface IAdminModulesService
    {
        Task<List<Models.AdminModules>> GetAdminModulessAsync(int ModuleId);

        /// <summary>
        /// Takes both the record id and a module id, so a lookup names the module as well as the
        /// record.
        /// </summary>
        Task<Models.AdminModules> GetAdminModulesAsync(int AdminModulesId, int ModuleId);

        Task<Models.AdminModules> AddAdminModulesAsync(Models.AdminModules AdminModules);

        Task<Models.AdminModules> UpdateAdminModulesAsync(Models.AdminModules AdminModules);

        Task DeleteAdminModulesAsync(int AdminModulesId, int ModuleId);

        Task<List<Role>> GetRoles(int ModuleId);

        Task<EmailFields> PostUsercountInRole(EmailFields EmailFields);
        Task<EmailFields> SendMassNotification(EmailFields EmailFields);
    }
}
