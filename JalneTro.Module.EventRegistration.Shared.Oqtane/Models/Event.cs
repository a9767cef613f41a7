using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Oqtane.Models;

namespace JalneTro.Module.EventRegistration.Models
{
    /// <summary>
    /// One event of a module instance, stored in the JalneTroEvent table with the ModelBase audit
    /// fields; EventDate is kept in UTC.
    /// </summary>
    [Table("JalneTroEvent")]
    public class Event : ModelBase
    {
        [Key]
        public int EventId { get; set; }
        public int ModuleId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime EventDate { get; set; }
        public string Location { get; set; }
    }
}
