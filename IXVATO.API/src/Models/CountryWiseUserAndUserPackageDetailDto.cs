using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// A user of one country with one package: the user, the package, its period and price.
    /// </summary>
    public class CountryWiseUserAndUserPackageDetailDto
    {
        public string CountryId { get; set; }
        public string CountryName { get; set; }
        public string UserCompanyId { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string SystemPackageId { get; set; }
        public string SystemPackageName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal Price { get; set; }
    }
}
