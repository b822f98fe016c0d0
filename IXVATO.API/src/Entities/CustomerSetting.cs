using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// App settings of one customer: what a scan does, the page opened next and push notifications.
    /// </summary>
    public class CustomerSetting
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Email { get; set; }
        public string QrCodeScanAction { get; set; }
        public bool IsScanUrlOpen { get; set; }
        public string OpeningAPPNextPage { get; set; }
        public bool IsAllowPushNotification { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
