/*
 * Scan total for one label and product in reports, with the product's name, image path and QR code
 * type. TotalScanCount starts at zero.
 */
namespace IXVATO.API.Models
{
    public class LabelwisescansModel
    {
       
        public LabelwisescansModel()
        {
            TotalScanCount = 0;
        }
        public string LabelId { get; set; }
        public string LableName { get; set; }
        public string ProductID { get; set; }
        public string ProductName { get; set; }
        public int TotalScanCount { get; set; }
        public string QrcodeType { get; set; }
        public string ProductImagepath { get; set; }
    }
}
