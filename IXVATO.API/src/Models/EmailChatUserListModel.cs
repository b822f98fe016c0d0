/*
 * Combines sender and recipient details, image paths, timestamps, and package, parent and room IDs
 * with a nested message and room record. The constructor creates both nested objects, so their
 * fields can be read without null checks. Nothing here keeps the flat RoomID equal to the nested
 * room's RoomID.
 */
namespace IXVATO.API.Models
{
    public class EmailChatUserListModel
    {
        public EmailChatUserListModel() {
            this.emailChatMessageDetail = new EmailChatMessageDto();
            this.emailChatMessageRoomDetail = new EmailChatMessageRoomDto();
        }
        public string FromUserName { get; set; }
        public string FromUserEmail { get; set; }
        public string ToUserEmail { get; set; }
        public string ToUserCompanyID { get; set; }
        public string touserProfilePicture { get; set; }
        public string LogoPath { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public string PackageId { get; set; }
        public string ParentID { get; set; }
        public string RoomID { get; set; }
        public EmailChatMessageDto emailChatMessageDetail { get; set; }
        public EmailChatMessageRoomDto emailChatMessageRoomDetail { get; set; }
    }
}
