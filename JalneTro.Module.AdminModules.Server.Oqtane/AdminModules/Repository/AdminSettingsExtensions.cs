using Microsoft.EntityFrameworkCore;
using JalneTro.Module.AdminModules.Models;
using System.IO;
using System.Linq;
using System.Text.Json;


namespace JalneTro.Module.AdminModules.Repository
{
    public static class AdminSettingsExtensions
    {
        private static string path = "AdminSettings.json";

        // Saves changes made in module.
        public static AdminSetting SaveChanges(this AdminSetting adminSetting)
        {
            string jsonString = JsonSerializer.Serialize(adminSetting);
            File.WriteAllText(path, jsonString);
            return adminSetting;
        }

        // Loads settings from the file "AdminSettings.json", or default settings if the file does not exist.
        public static AdminSetting LoadSettings()
        {
            if (File.Exists(path))
            {
                string jsonString = File.ReadAllText(path);
                return JsonSerializer.Deserialize<AdminSetting>(jsonString);
            }
            else
            {
                return new AdminSetting { TokenLifetime = 2 };
            }
        }
    }
}
