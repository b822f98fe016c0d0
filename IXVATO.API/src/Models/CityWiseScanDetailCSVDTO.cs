/*
 * Holds per-city scan totals for one QR code name and file name, together with the country and
 * city. The constructor presets Sr to 1.
 */
namespace IXVATO.API.Models
{
    public class CityWiseScanDetailCSVDTO
    {
        public CityWiseScanDetailCSVDTO() {
            Sr = 1;
        }
        public int Sr { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string QRCodeName { get; set; }
        public string FileName { get; set; }
        public int Scans { get; set; }
    }
}
