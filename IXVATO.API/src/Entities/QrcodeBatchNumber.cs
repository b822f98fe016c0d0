/*
 * Maps a batch number given to a product's QR codes to a MongoDB document. It has no
 * UserCompanyID, so ownership comes only through ProductID.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Batch number given to the QR codes of a product.
    /// </summary>
    public class QrcodeBatchNumber
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string ProductID { get; set; }
        /// <summary>
        /// BatchNumber is text, so any leading zeros are kept.
        /// </summary>
        public string BatchNumber { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
