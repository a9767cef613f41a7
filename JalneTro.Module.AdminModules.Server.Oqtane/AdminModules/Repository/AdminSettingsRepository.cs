/*
 * Serves admin settings from the JSON file that AdminSettingsExtensions handles, rather than from
 * the database, so it needs no injected dependencies. Each call reads or rewrites that file.
 */
using Microsoft.EntityFrameworkCore;
using Oqtane.Modules;
using JalneTro.Module.AdminModules.Models;
using System.Data.Common;
using System.Text.Json;

namespace JalneTro.Module.AdminModules.Repository
{
    public class AdminSettingsRepository : IAdminSettingsRepository, ITransientService
    {
        public AdminSettingsRepository(){}

        // Loads json file with default settings.
        public AdminSetting GetAdminSetting()
        {
            return AdminSettingsExtensions.LoadSettings();
        }

        // Saves settings on button press.
        public AdminSetting SetAdminSettings(AdminSetting adminSetting) 
        {
            return AdminSettingsExtensions.SaveChanges(adminSetting);
        }
    }
}
