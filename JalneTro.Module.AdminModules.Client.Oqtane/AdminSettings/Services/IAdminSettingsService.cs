/*
 * Declares an asynchronous read of one AdminSetting by module id and a write that returns an
 * AdminSetting.
 */
using Oqtane.Models;
using JalneTro.Module.AdminModules.Models;
using System.Threading.Tasks;

namespace JalneTro.Module.AdminSettings.Services
{
    public interface IAdminSettingsService
    {
        Task<AdminSetting> GetAdminSettingsAsync(int ModuleId);

        Task<AdminSetting> SetAdminSettingsAsync(AdminSetting AdminSettings);
    }
}
