/*
 * Holds only the id, deletion flag and created/updated audit fields of a chat room; it has no
 * member list and no logic.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Chat room record.
    /// </summary>
    public class ChatMessageRoomDto
    {
        public string _id { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
