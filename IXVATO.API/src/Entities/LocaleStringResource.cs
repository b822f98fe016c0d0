/*
 * Maps one translated text of a company to a MongoDB document, stored as a ResourceName and
 * ResourceValue pair.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Translated text of a company, stored by resource name.
    /// </summary>
    public class LocaleStringResource
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        /// <summary>
        /// The record itself has no language field, so ResourceName is the only key this type
        /// offers.
        /// </summary>
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
