/*
 * Sales figures for a period: gross, VAT-included and net amounts as decimals starting at 0. The
 * period bounds are kept as strings.
 */
namespace IXVATO.API.Models
{
    public class SuperAdminSalesDto
    {
        public SuperAdminSalesDto() 
        {
            TotalSale = 0;
            TotalIncludedVAT = 0;
            NetSale = 0;
        }
        public decimal TotalSale { get; set; }   

        public decimal TotalIncludedVAT { get; set; }

        public decimal NetSale { get; set; }  


        public string StartDate { get; set; }

        public string EndDate { get; set; }
    }
}
