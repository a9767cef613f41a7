/*
 * Carries a module row's ids with a Role and a user count; it maps to no table.
 */
using Oqtane.Models;

namespace JalneTro.Module.AdminModules.Models
{
    public class EmailFields
    {
        public int AdminModulesId { get; set; }
        public int ModuleId { get; set; }
        public Role Role { get; set; }
        public int UserCount { get; set; }
    }
}
