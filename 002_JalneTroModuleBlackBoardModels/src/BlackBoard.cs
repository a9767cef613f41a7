using System.ComponentModel.DataAnnotations.Schema;
using Oqtane.Models;

namespace JalneTro.Module.BlackBoard.Models
{
    [Table("JalneTroBlackBoard")]
    public partial class BlackBoard : ModelBase
    {
        /// <summary>
        /// Not stored in the table; these members only expose existing values under the names
        /// shared portal services use.
        /// </summary>
        [NotMapped]
        public string ModuleName => "BlackBoard";

        [NotMapped]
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
