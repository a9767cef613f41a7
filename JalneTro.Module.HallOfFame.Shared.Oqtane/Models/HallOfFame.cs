using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Oqtane.Models;

namespace JalneTro.Module.HallOfFame.Models
{
    /// <summary>
    /// One hall-of-fame entry per user; only entries with Status "Published" reach the PDF.
    /// </summary>
    public class HallOfFame : ModelBase, Interfaces.IReportable
    {
        public int HallOfFameId { get; set; }
        public int ModuleId { get; set; }
        public string Name { get; set; }
        public int Year { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
        public string Status { get; set; }
        public int UserId { get; set; }
        public bool IsReported { get; set; }

        /// <summary>
        /// Not stored in the table; these members expose existing values under the names the
        /// report button uses.
        /// </summary>
        [NotMapped]
        public string ModuleName => "HallOfFame";

        /// <summary>
        /// Left out of JSON: with case-insensitive names it would collide with ModuleId.
        /// </summary>
        [NotMapped, JsonIgnore]
        public int ModuleID => ModuleId;

        [NotMapped]
        public int EntityID => HallOfFameId;

        /// <summary>
        /// Taken from the audit field CreatedBy, so this is the entry's creator.
        /// </summary>
        [NotMapped]
        public string UserName => base.CreatedBy;
    }
}
