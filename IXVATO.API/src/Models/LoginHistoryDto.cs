/*
 * Holds only the id, deletion flag and created/updated audit fields of a sign-in entry; it has no
 * user or device members and no logic.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// One entry of the sign-in history.
    /// </summary>
    public class LoginHistoryDto
    {
        public string _id { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
