using Oqtane.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalneTro.Module.PremiumArea.Models
{
    /// <summary>
    /// Maps the columns left after all migrations plus ModelBase's audit fields; the table name
    /// must match the JalneTroEngineerApplications table.
    /// </summary>
    [Table("JalneTroEngineerApplications")]
    public class EngineerApplication : ModelBase
    {
        [Key]
        public int ApplicationId { get; set; }
        public int UserId { get; set; }
        public int ModuleId { get; set; }
        /// <summary>
        /// The uploaded PDF in the file manager; 0 while no file is chosen.
        /// </summary>
        public int FileId { get; set; }
        public string Title { get; set; }
        public string ShortDescription { get; set; }
        public string Status { get; set; }
        public DateTime? SubmittedOn { get; set; }
        public DateTime? ApprovedOn { get; set; }
    }
}
