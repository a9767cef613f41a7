using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Interfaces;
using Oqtane.Models;

namespace JalneTro.Module.BlackBoard.Models
{
    [Table("JalneTroBlackBoard")]
    public partial class BlackBoard : ModelBase, IReportable
    {
        [Key]
        public int BlackBoardId { get; set; }
        public int ModuleId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Rich text (HTML) from the editor, shown as markup on Details.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Id of the image file chosen in the FileManager; 0 when the entry has no image.
        /// </summary>
        public int ImageID { get; set; }

        /// <summary>
        /// Not stored in the table; these members only expose existing values under the names
        /// shared portal services use.
        /// </summary>
        [NotMapped]
        public string ModuleName => "BlackBoard";

        /// <summary>
        /// Left out of JSON: with case-insensitive names it would collide with ModuleId.
        /// </summary>
        [NotMapped, JsonIgnore]
        public int ModuleID => ModuleId;

        [NotMapped]
        public int EntityID => BlackBoardId;

        /// <summary>
        /// Taken from the audit field CreatedBy, so this is the entry's creator.
        /// </summary>
        [NotMapped]
        public string UserName => base.CreatedBy;
    }
}
