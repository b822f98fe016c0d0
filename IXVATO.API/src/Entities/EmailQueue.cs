/*
 * Maps one outgoing email to a MongoDB document: sender, recipients, copy lists, subject, a plain
 * and an HTML body, and the count and time of send attempts.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Record of one email sent or to be sent, with its addresses, content and send attempts.
    /// </summary>
    public class EmailQueue
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        /// <summary>
        /// CC and BCC are single strings, so several addresses have to share one field in whatever
        /// form the sender reads.
        /// </summary>
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        /// <summary>
        /// On a new object TryCount starts at 0 and LastSendTryDate at DateTime.MinValue until a
        /// send attempt sets them.
        /// </summary>
        public int TryCount { get; set; }
        public DateTime LastSendTryDate { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
