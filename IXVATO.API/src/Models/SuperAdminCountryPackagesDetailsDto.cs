/*
 * Per-country, per-package figures: a user count held as a long starting at 0, package and country
 * identifiers, and a decimal price total.
 */
namespace IXVATO.API.Models
{
    public class SuperAdminCountryPackagesDetailsDto
    {
        public SuperAdminCountryPackagesDetailsDto() 
        {
            TotalUser = 0;
        }
        public long TotalUser { get; set; }
        public string PackageName { get; set; }
        public string PackageID { get; set; }   
        public string PackageCountryName { get; set; }  
        public decimal TotalPriceValue { get; set; }

        public string CountryID { get; set; }
    }
}
