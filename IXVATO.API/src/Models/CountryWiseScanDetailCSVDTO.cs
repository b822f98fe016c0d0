/*
 * Holds a country name and a city name with their scan count. The constructor presets Sr to 1.
 */
namespace IXVATO.API.Models
{
    public class CountryWiseScanDetailCSVDTO
    {
        public CountryWiseScanDetailCSVDTO() { 
            Sr = 1;
        }

        public int Sr { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public int Scans { get; set; } 
    }
}
