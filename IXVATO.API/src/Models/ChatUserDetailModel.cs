using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Name and email of one side of a chat.
    /// </summary>
    public class ChatUserDetailModel
    {
        public string _id { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
