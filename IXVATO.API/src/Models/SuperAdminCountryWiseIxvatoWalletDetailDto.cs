/*
 * Count of wallet entries for one country, held as a long starting at 0.
 */
namespace IXVATO.API.Models
{
    public class SuperAdminCountryWiseIxvatoWalletDetailDto
    {
        public SuperAdminCountryWiseIxvatoWalletDetailDto()
        {
            Totalwallet= 0;
        }
        public long Totalwallet { get; set; }
        public string walletCountry { get; set; }   
    }
}
