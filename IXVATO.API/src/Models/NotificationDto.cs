/*
 * Stored notification record: target, title and text, schedule and expiry dates, and read and sent
 * flags.
 */
using System;

namespace IXVATO.API.Models
{
    public class NotificationDto
    {
        
        public string _id { get; set; }
        public string? UserCompanyID { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// These DateTime fields are value types, so any left unset read DateTime.MinValue. The
        /// time of day travels separately as the NotificationTime string.
        /// </summary>
        public DateTime NotificationExpiryDate { get; set; }
        public DateTime NotificationDate { get; set; }
        public DateTime NotificationSentDate { get; set; }
        public string? NotificationTime { get; set; }
        public string? TargetID { get; set; }
        public string? TargetType { get; set; }
        public bool IsDeleted { get; set; }
        public string? CreatedBy { get; set; }
        public string? UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsRead { get; set; }
        public bool IsSent { get; set; }
    }
}
