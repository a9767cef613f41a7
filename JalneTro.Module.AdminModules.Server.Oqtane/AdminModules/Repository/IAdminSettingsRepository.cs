/*
 * Declares reading and storing the admin settings record.
 */
using JalneTro.Module.AdminModules.Models;

namespace JalneTro.Module.AdminModules.Repository
{
    public interface IAdminSettingsRepository
    {
        AdminSetting GetAdminSetting();

        AdminSetting SetAdminSettings(AdminSetting adminSetting);
    }
}
