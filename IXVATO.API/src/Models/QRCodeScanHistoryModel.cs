/*
 * Records one QR code scan: who scanned it, the code, the scanned target and its owning company,
 * where and on what device it happened, and three flags.
 */
namespace IXVATO.API.Models
{
    /// <summary>
    /// Scan history entry as the app sends and reads it.
    /// </summary>
    public class QRCodeScanHistoryModel
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string QrCodeID { get; set; }
        /// <summary>
        /// TargetID and TargetType are set together; the type string says what kind of record the
        /// id names.
        /// </summary>
        public string TargetID { get; set; }
        public string TargetType { get; set; }
        public string ProductUserCompanyID { get; set; }
        public string HistoryName { get; set; }
        /// <summary>
        /// ScanDate is stored apart from CreatedDate, so the two can differ.
        /// </summary>
        public DateTime ScanDate { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string DeviceOS { get; set; }
        public bool IsMobileAPP { get; set; }
        /// <summary>
        /// These three flags are independent booleans; nothing here makes them exclusive.
        /// </summary>
        public bool IsSavedToIXVATO { get; set; }
        public bool IsMywishlist { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
