using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// One variant of an article: a combination of up to five attribute values with its own price,
    /// stock, SKU, image and scan count.
    /// </summary>
    public class AttributeValueMapping
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string ArticleID { get; set; }
        public string AttributeValue1 { get; set; }
        public string AttributeValue2 { get; set; }
        public string AttributeValue3 { get; set; }
        public string AttributeValue4 { get; set; }
        public string AttributeValue5 { get; set; }
        public string AttributeImagePath { get; set; }
        public string Price { get; set; }
        public int Qty { get; set; }
        public string SKU { get; set; }
        public bool IsPublished { get; set; }
        public int TotalScans { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
