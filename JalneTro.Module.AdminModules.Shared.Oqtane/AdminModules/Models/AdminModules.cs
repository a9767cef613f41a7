using Interfaces;
using Oqtane.Models;
using Oqtane.Modules;
using JalneTro.Module.ReportSystem;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace JalneTro.Module.AdminModules.Models
{
    [Table("JalneTroAdminModules")]
    public class AdminModules : IAuditable, IReportable
    {
        [Key]
        public int AdminModulesId { get; set; }
        public int ModuleId { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        /// <summary>
        /// The NotMapped members below add no columns; they map this row onto the IReportable
        /// members, with the report's user taken from CreatedBy; ModuleID stays out of JSON, where
        /// it would collide with ModuleId.
        /// </summary>
        [NotMapped]
        public string ModuleName => "";
        [NotMapped, JsonIgnore]
        public int ModuleID => ModuleId;
        [NotMapped]
        public int EntityID => AdminModulesId;
        [NotMapped]
        public string UserName => CreatedBy;
    }
}
