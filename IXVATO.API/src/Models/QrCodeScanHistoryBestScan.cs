namespace IXVATO.API.Models
{
    /// <summary>
    /// Scan count of one product in the best-scanned ranking.
    /// </summary>
    public class QrCodeScanHistoryBestScan
    {
        public string ProductID { get; set; }
        public string ProductName { get; set; }
        public string ProductType { get; set; }
        public string ImagePath { get; set; }
        public int TotalBestScanCount { get; set; }
    }
}
