using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Oqtane.Models;

namespace JalneTro.Module.EventRegistration.Models
{
    /// <summary>
    /// One member's answer to an event, stored in the JalneTroEventResponse table with the
    /// ModelBase audit fields; ResponseType true is accepted, false declined.
    /// </summary>
    [Table("JalneTroEventResponse")]
    public class Response : ModelBase
    {
        [Key]
        public int EventResponseId { get; set; }
        public bool ResponseType { get; set; }
        public int OwnerId { get; set; }
        public int EventRegistrationId { get; set; }
        public int ModuleId { get; set; }
    }
}
