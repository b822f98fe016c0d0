/*
 * Headline totals for QR codes, scans and wallet entries, each a long starting at 0.
 */
namespace IXVATO.API.Models
{
    public class SuperAdminQrcodeAndScandDto
    {
        public SuperAdminQrcodeAndScandDto() 
        {
            TotalQrcode = 0;    
            TotalScans = 0;
            TotalIXVATOWallet = 0;
        }
        public long TotalQrcode { get; set; }
        public long TotalScans { get; set; }
        public long TotalIXVATOWallet { get; set; }
    }
}
