using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// One scan of a QR code: the scanned target, where and on what device it was scanned. A scan
    /// saved in the app also carries the app user (UserCompanyID), a name and the wish-list flag.
    /// </summary>
    public class QRCodeScanHistory
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string QrCodeID { get; set; }
        public string TargetID { get; set; }
        public string TargetType { get; set; }
        public string ProductUserCompanyID { get; set; }
        public DateTime ScanDate { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string DeviceOS { get; set; }
        public bool IsMobileAPP { get; set; }
        public bool IsSavedToIXVATO { get; set; }
        public string UserCompanyID { get; set; }
        public string HistoryName { get; set; }
        public bool IsMywishlist { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
