/*
 * Payload for a message posted to a chat room: the room ID, the message text and the sending user
 * company's ID.
 */
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class AdminEmailchatmessageModel
    {
        [DefaultValue("6536146f39e3c85c2dde1955")]
        public string RoomID { get; set; }

        [DefaultValue("Hello Alex. Reply")]
        public string Description { get; set; }

        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string UserCompanyId { get; set; }
    }
}
