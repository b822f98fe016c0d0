/*
 * Stores an email chat room's identifiers, its target, sender and recipient details, a deleted
 * flag, update info and a QR code ID. With no constructor, the strings start as null and both
 * DateTimes start at DateTime.MinValue.
 */
namespace IXVATO.API.Models
{
    public class EmailChatMessageRoomDto
    {
        public string _id { get; set; }
        public string RoomID { get; set; }
       
        public string TargetID { get; set; }
        public string TargetType { get; set; }
        public string FromUserEmail { get; set; }
        public string FromUserName { get; set; }
        public string ToUserEmail { get; set; }
        public string ToUserCompanyID { get; set; }
        public bool IsDeleted { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string QrCodeID { get; set; }
    }
}
