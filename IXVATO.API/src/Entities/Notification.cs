/*
 * Maps a notification for one company to a MongoDB document. It holds a title and text, the record
 * it concerns through TargetID and TargetType, read and sent flags, and the dates for showing,
 * expiring and sending it.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Notification for a company about a target record, identified by TargetID and TargetType.
    /// </summary>
    public class Notification
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Any of these dates left unset stays DateTime.MinValue, the default for the type.
        /// </summary>
        public DateTime NotificationDate { get; set; }
        public DateTime NotificationExpiryDate { get; set; }
        public DateTime NotificationSentDate { get; set; }
        /// <summary>
        /// Unlike the DateTime fields, this DateTimeOffset keeps the offset from UTC of the value
        /// it was given.
        /// </summary>
        public DateTimeOffset NotificationServerDateTime { get; set; }
        public string TargetID { get; set; }
        public string TargetType { get; set; }
        public bool IsRead { get; set; }
        public bool IsSent { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
