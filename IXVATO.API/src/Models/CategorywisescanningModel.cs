/*
 * Holds one category, subcategory and product row with its QR code type, image path and a scan
 * total. Every field is a string except the count.
 */
namespace IXVATO.API.Models
{
    public class CategorywisescanningModel
    {
        /// <summary>
        /// Zero is already the int default, so this only makes the starting count explicit.
        /// </summary>
        public CategorywisescanningModel() { TotalScanCount = 0; }

        public string CategoryID { get; set; }
        public string CategoryName { get; set; }
        public string subCategoryID { get; set; }
        public string subCategoryName { get; set; }
        public string ProductID { get; set; }
        public string ProductName { get; set; }
        public int TotalScanCount { get; set; }
        public string QrcodeType { get; set; }
        public string ProductImagepath { get; set; }
    }
}
