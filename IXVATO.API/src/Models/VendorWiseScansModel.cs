/*
 * One row of scan totals per vendor and product, with names, logo and image path for display.
 * TotalScanCount is set to 0, which is its default anyway.
 */
namespace IXVATO.API.Models
{
    public class VendorWiseScansModel
    {
        public VendorWiseScansModel()
        {
            TotalScanCount = 0;
        }

        public string VendorId { get; set; }
        public string VendorName { get; set; }
        public string VendorLogo { get; set; }
        public string ProductID { get; set; }
        public string ProductName { get; set; }
        public int TotalScanCount { get; set; }
        public string QrcodeType { get; set; }
        public string ProductImagepath { get; set; }


    }
}
