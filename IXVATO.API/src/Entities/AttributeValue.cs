using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// One value of an article attribute, with a copy of the attribute record it belongs to.
    /// </summary>
    public class AttributeValue
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string ArticleID { get; set; }
        public string AttributeID { get; set; }
        public ArticleProductAttribute ArticleProductAttribute { get; set; }
        public string Value { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
