/*
 * Maps an email template to a MongoDB document that is found by Identifier and holds the sender
 * name and address, the subject and the HTML body. There is no UserCompanyID, so templates are not
 * owned by a company.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Email template found by its Identifier, with sender, subject and HTML body.
    /// </summary>
    public class EmailHtmlTemplate
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        /// <summary>
        /// Identifier is the lookup key, but nothing here makes it unique.
        /// </summary>
        public string Identifier { get; set; }
        public string FromName { get; set; }
        public string FromEmail { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
