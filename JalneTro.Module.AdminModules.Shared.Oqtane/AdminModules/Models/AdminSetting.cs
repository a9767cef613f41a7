/*
 * Maps rows of the JalneTroAdminSettings table, each holding a token lifetime keyed by
 * AdminSettingsId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalneTro.Module.AdminModules.Models
{
    [Table("JalneTroAdminSettings")]
    public class AdminSetting
    {
        [Key]
        public int AdminSettingsId { get; set; }
        /// <summary>
        /// NotMapped gives ModuleId no column, so it is never saved or loaded.
        /// </summary>
        [NotMapped]
        public int ModuleId { get; set; }
        public int TokenLifetime { get; set; }
    }
}
