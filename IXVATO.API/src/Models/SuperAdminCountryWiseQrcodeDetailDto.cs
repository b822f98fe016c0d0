/*
 * Number of QR codes for one country, with the country's name and ID. The count is a long starting
 * at 0.
 */
namespace IXVATO.API.Models
{
    public class SuperAdminCountryWiseQrcodeDetailDto
    {
        public SuperAdminCountryWiseQrcodeDetailDto() 
        {
            TotalQrCodes = 0;
        }
        public long TotalQrCodes { get; set; }    
        public string QrCodesCountryName { get; set; }

        public string QrCodesCountryID { get; set; }
    }
}
