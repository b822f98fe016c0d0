/*
 * Holds one message of an email chat as plain properties: the room, a target record, both sides by
 * company id and email, the text and a read flag.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// One message of an email chat room, with the receiver's profile picture.
    /// </summary>
    public class EmailChatMessageDto
    {
        public string _id { get; set; }
        public string RoomID { get; set; }
        /// <summary>
        /// TargetID and TargetType are set together; the type string says what kind of record the
        /// id points to.
        /// </summary>
        public string TargetID { get; set; }
        public string TargetType { get; set; }
        public string FromUserCompanyId { get; set; }
        public string FromUserEmail { get; set; }
        public string ToUserCompanyId { get; set; }
        public string ToUserEmail { get; set; }
        /// <summary>
        /// The receiver's picture rides along for display; the message body itself is held in
        /// Description.
        /// </summary>
        public string touserProfilePicture { get; set; }
        public string Description { get; set; }
        public bool IsRead { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
