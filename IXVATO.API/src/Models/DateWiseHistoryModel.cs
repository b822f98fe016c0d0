/*
 * Groups QR code scan history entries under one date. The constructor creates the list empty, so
 * entries can be added right away.
 */
namespace IXVATO.API.Models
{
    public class DateWiseHistoryModel
    {
        public DateWiseHistoryModel() {
            QrCodeScanHistoryList = new List<QRCodeScanHistoryModel>();
        }
        public DateTime CurrentDate { get; set; }
        public List<QRCodeScanHistoryModel> QrCodeScanHistoryList { get; set; }

    }
}
