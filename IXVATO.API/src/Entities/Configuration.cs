/*
 * Maps one named setting of a company to a MongoDB document, stored as a Name and Value pair.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Named configuration value of one company.
    /// </summary>
    public class Configuration
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Value is always a string, so numbers or flags have to be parsed by whoever reads them.
        /// </summary>
        public string Value { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
