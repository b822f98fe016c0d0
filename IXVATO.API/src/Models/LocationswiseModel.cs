/*
 * Scan total for one product within one country and city, with the product's display fields.
 * TotalScanCount starts at zero, and every text field may be null.
 */
namespace IXVATO.API.Models
{
    public class LocationswiseModel
    {
       
        public LocationswiseModel()
        {
            TotalScanCount = 0;
        }
        public string? CountryID { get; set; }
        public string? CountryName { get; set; }
        public string? cityID { get; set; }
        public string? cityName { get; set; }
        public string? ProductID { get; set; }
        public string? ProductName { get; set; }
        public int TotalScanCount { get; set; }
        public string? QrcodeType { get; set; }
        public string? ProductImagepath { get; set; }
    }
}
