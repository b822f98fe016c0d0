/*
 * Holds only the id, deletion flag and created/updated audit fields of a chat message; it has no
 * text or sender members and no logic.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Chat message record.
    /// </summary>
    public class ChatMessageDto
    {
        public string _id { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
