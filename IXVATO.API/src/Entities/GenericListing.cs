/*
 * Maps one lookup list entry to a MongoDB document. Category names the list the entry belongs to,
 * and ParentID can point to another entry so lists can nest. Vendor embeds one of these as its
 * CountryDetail.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Lookup list entry, such as a country, currency or option, grouped by Category.
    /// </summary>
    public class GenericListing
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string OtherName { get; set; }
        public string Description { get; set; }
        public string ParentID { get; set; }
        /// <summary>
        /// IsDefault marks an entry within its list, and nothing here limits it to one entry per
        /// Category.
        /// </summary>
        public bool IsDefault { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
