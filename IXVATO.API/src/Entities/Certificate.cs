/*
 * Maps a company's certificate to a MongoDB document: its name and website, plus stored paths to a
 * logo and a document file.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Certificate of a company, with its website, logo and document.
    /// </summary>
    public class Certificate
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public string Website { get; set; }
        /// <summary>
        /// This has a leading underscore, unlike LogoPath in Label and Vendor, so code that copies
        /// between these types has to match the names by hand.
        /// </summary>
        public string _LogoPath { get; set; }
        public string DocumentPath { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
