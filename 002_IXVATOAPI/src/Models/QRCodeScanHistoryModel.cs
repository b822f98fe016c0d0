namespace IXVATO.API.Models
{
    /// <summary>
    /// Scan history entry as the app sends and reads it.
    /// </summary>
    public class QRCodeScanHistoryModel
    {
        public string _id { get; set; }
    }
}
