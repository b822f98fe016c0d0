/*
 * Returns a message with a success flag that stays false until code sets it to true.
 */
namespace IXVATO.API.Models
{
    public class ChatResponseModel
    {
        public ChatResponseModel() {
            this.Issucces = false;
        }
        public string Message { get; set; }
        public bool Issucces { get; set; }
    }
}
