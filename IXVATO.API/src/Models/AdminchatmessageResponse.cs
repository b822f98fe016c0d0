/*
 * Chat message as returned to a client: its record _id, the user and admin email addresses, the
 * message body, the room, the product name and the user name. The DefaultValue attributes only
 * describe sample values and do not set anything, so each string is null until assigned.
 */
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class AdminchatmessageResponse
    {
        public string _id { get; set; }
        [DefaultValue("professional@mail.example")]
        public string UserEmail { get; set; }
        public string AdminEmail { get; set; }

        [DefaultValue("Hello Professional")]
        public string BodyText { get; set; }

        [DefaultValue("6507b435ba9ed1dc9e06a9fb")]
        public string RoomID { get; set; }

        [DefaultValue("Smart Ring 3.0")]
        public string ProductName { get; set; }

        [DefaultValue("Professional")]
        public string Username { get; set; }
    }
}
