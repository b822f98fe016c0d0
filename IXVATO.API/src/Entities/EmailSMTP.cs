/*
 * Maps an SMTP account used to send mail to a MongoDB document: host, port, sign-in name and
 * password, sender address and two SSL flags.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// SMTP server account used to send email.
    /// </summary>
    public class EmailSMTP
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string EmailPassword { get; set; }
        public string FromEmail { get; set; }
        /// <summary>
        /// IsSSL and AddSSL are separate flags, and what each one switches is decided by the code
        /// that opens the connection.
        /// </summary>
        public bool IsSSL { get; set; }
        public bool AddSSL { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
