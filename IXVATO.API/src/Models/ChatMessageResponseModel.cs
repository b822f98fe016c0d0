/*
 * Bundles one room's chat messages with both users' company details and the room record. The
 * constructor creates the list and every nested object, so a new response can be read or
 * serialized without null checks even when nothing was filled in.
 */
namespace IXVATO.API.Models
{
    public class ChatMessageResponseModel
    {
        public ChatMessageResponseModel(){
            ChatList = new List<ChatMessageDto>();
            ToUserCompanyDetail = new ChatUserDetailModel();
            FromUserCompanyDetail = new ChatUserDetailModel();
            ChatMessageRoomDetail = new ChatMessageRoomDto();
        }
        public string RoomID { get; set; }
        public List<ChatMessageDto> ChatList { get; set; }
        public ChatUserDetailModel ToUserCompanyDetail { get; set; }
         public ChatUserDetailModel FromUserCompanyDetail { get; set; }
         public ChatMessageRoomDto ChatMessageRoomDetail { get; set; }
    }
}
