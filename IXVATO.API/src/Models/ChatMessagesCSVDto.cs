/*
 * Holds one chat message row with sender, recipient and text. The creation date is kept both as a
 * string and as a DateTime, and nothing here keeps the two in agreement. Sr starts at 1.
 */
namespace IXVATO.API.Models
{
    public class ChatMessagesCSVDto
    {
        public ChatMessagesCSVDto() { 
            Sr = 1;
        }
        public int Sr { get; set; }
        public string FromUserName { get; set; }
        public string ToUserName { get; set; }
        public string Description { get; set; }
        public string Created_Date { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
