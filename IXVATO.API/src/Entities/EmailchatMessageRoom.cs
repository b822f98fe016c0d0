using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Email chat room between an end user's email and the owner of the target. RoomID is separate
    /// from the database _id.
    /// </summary>
    public class EmailchatMessageRoom
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string RoomID { get; set; }
        public string TargetID { get; set; }
        public string TargetType { get; set; }
        public string FromUserEmail { get; set; }
        public string FromUserName { get; set; }
        public string ToUserEmail { get; set; }
        public string ToUserCompanyID { get; set; }
        public string QrCodeID { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
