/*
 * Combines a user's contact fields and chosen package with four nested package views: the system
 * package, the user's package, its feature allowances and the price entry.
 */
using IXVATO.API.Entities;
using System;

namespace IXVATO.API.Models
{
    public class UserPackageDetailDTO
    {
        /// <summary>
        /// All four nested views are created here, so callers can set their fields on a new
        /// instance without a null check. The scalar strings stay null.
        /// </summary>
        public UserPackageDetailDTO()
        {
            SystemPackageDetail= new SystemPackageDto();
            UserPackageDetail= new UserPackageDto();
            UserPackageFeatureDetail= new UserPackageFeatureDto();
            SystemPackagePriceDetail = new SystemPackagePriceDto();

        }
        public string _id { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Image { get; set; }
        public bool IsActive { get; set; }
        public string SystemPackageId { get; set; }
        public string PackageName { get; set; }
        public bool IsCash { get; set; }
        public bool IsWeb { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }

        public SystemPackageDto SystemPackageDetail { get; set; }
        public UserPackageDto UserPackageDetail { get; set; }
        public UserPackageFeatureDto UserPackageFeatureDetail { get; set; }
        public SystemPackagePriceDto SystemPackagePriceDetail { get; set; }

    }
}
