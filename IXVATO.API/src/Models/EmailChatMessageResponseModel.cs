/*
 * Has the same shape as ChatMessageResponseModel but uses the email chat DTOs: a room ID, the
 * message list, both users' details and an EmailChatMessageRoomDto. The constructor builds the
 * list and each nested object, so none of them is null on a new instance.
 */
namespace IXVATO.API.Models
{
    public class EmailChatMessageResponseModel
    {
        public EmailChatMessageResponseModel(){
            ChatList = new List<EmailChatMessageDto>();
            ToUserCompanyDetail = new ChatUserDetailModel();
            FromUserCompanyDetail = new ChatUserDetailModel();
            ChatMessageRoomDetail = new EmailChatMessageRoomDto();
        }
        public string RoomID { get; set; }
        public List<EmailChatMessageDto> ChatList { get; set; }
        public ChatUserDetailModel ToUserCompanyDetail { get; set; }
         public ChatUserDetailModel FromUserCompanyDetail { get; set; }
         public EmailChatMessageRoomDto ChatMessageRoomDetail { get; set; }
    }
}
