/*
 * Holds one country's total sale as a decimal, together with the start and end dates of its range.
 */
namespace IXVATO.API.Models
{
    public class CountryWiseSalesDetailDto
    {
        public string CountryId { get; set; }
        public string CountryName { get; set; }
        public decimal TotalSale { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
