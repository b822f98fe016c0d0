/*
 * Number of scans for one country name, held as a long starting at 0.
 */
namespace IXVATO.API.Models
{
    public class SuperAdminCountryWiseScanDetailDto
    {
        public SuperAdminCountryWiseScanDetailDto() 
        {
            TotalScans= 0;
        }
        public long TotalScans { get; set; }    
        public string ScansCountryName { get; set; }    
    }
}
