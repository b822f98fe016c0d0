/*
 * Groups chat message rows under one room ID. The list starts empty, not null, after construction.
 */
namespace IXVATO.API.Models
{
    public class ChatMessageExport
    {
        public ChatMessageExport() {
            chatMessages = new List<ChatMessagesCSVDto>();
        }

        public string Roomid { get; set; }
        public List<ChatMessagesCSVDto> chatMessages { get; set; }
    }
}
