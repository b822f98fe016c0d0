/*
 * Carries one QR code record and its display data between API layers: identifiers, target and type
 * fields, contact and address details, dates, flags, counters, password fields and a list of
 * external links. Several IDs sit next to a detail object of another DTO type, such as
 * UserCompanyID with UserDetail, QrCodeType with QrCodeTypeDetail and CategoryID with
 * CategoryDetail. The constructor sets a handful of defaults, and every other property keeps the
 * language default.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class QrCodeResourceDto
    {
        /// <summary>
        /// Zeroes both counters and sets isshow to true. It clears both password flags and sets
        /// QrCodePassword and SaltKey to empty strings rather than null. It also creates an empty
        /// ExternalLink list, so a fresh instance can take links and string comparisons without
        /// null checks.
        /// </summary>
        public QrCodeResourceDto()
        {
            TotalQrcode = 0;
            TotalScans = 0;
            isshow = true;
            ExternalLink = new List<QrCodeExternalLinkDTO>();
            IsPasswordShow = false;
            IsQrCodePasswordSet = false;
            QrCodePassword = string.Empty;
            SaltKey = string.Empty;
        }
        public int Sr { get; set; }
        public string _id { get; set; }

        public string UserCompanyID { get; set; }

        public UserCompanyDto UserDetail { get; set; }

        public string TargetType { get; set; }

        public string TargetID { get; set; }
        public string MainTargetType { get; set; }

        public string MainTargetID { get; set; }

        public string CombinationId { get; set; }

        public string CodeString { get; set; }

        public string QrCodeType { get; set; }

        public GenericListingDto QrCodeTypeDetail { get; set; }

        public string Name { get; set; }

        public string Website { get; set; }

        public string Desctiption { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// StartDate and EndDate are non-nullable, so an unset value is DateTime.MinValue, not
        /// null. The same holds for CreatedDate and UpdatedDate.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string Location { get; set; }

        public string Password { get; set; }

        public string WifiType { get; set; }

        public GenericListingDto WifiTypeDetail { get; set; }

        public string Organization { get; set; }

        public string Address { get; set; }

        public string PhoneNo { get; set; }

        public string Email { get; set; }

        public string CategoryID { get; set; }

        public CategoryDto CategoryDetail { get; set; }

        public string SubCategoryID { get; set; }

        public CategoryDto SubCategoryDetail { get; set; }

        public string VendorId { get; set; }

        public string VendorName { get; set; }

        public VendorDto VendorDetail { get; set; }

        public string CountryId { get; set; }

        public GenericListingDto CountryDetail { get; set; }


        public string CreatedBy { get; set; }

        public string UpdatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// Manufacturedate and Expirydate are nullable and stay null when unset.
        /// Manufacturedatestring is a separate string, and nothing here keeps it in step with
        /// Manufacturedate.
        /// </summary>
        public DateTime? Manufacturedate { get; set; }
        public string? Manufacturedatestring { get; set; }

        public DateTime? Expirydate { get; set; }

        public bool EnableEWarranty { get; set; }

        public bool isDuplicate { get; set; }

        public string Batchnumber { get; set; }


        public bool IsCategoryStatic { get; set; }
        public bool isStatic { get; set; }
        public bool isAllDays { get; set; }

        public bool IsDeleted { get; set; }

        public int TotalQrcode { get; set; }

        public string OwnerName { get; set; }

        public string OwnerImage { get; set; }

        public bool isshow { get; set; }

        public bool IsMyWishList { get; set; }

        public string ProductName { get; set; }
        public bool isProductAttribute { get; set; }
        public string ProductAttributeName { get; set; }

        public int TotalScans { get; set; }

        public bool IsPublished { get; set; }

        public bool IsMobileApp { get; set; }

        public string HouseNo { get; set; }
        public string Street { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string OfficeNo { get; set; }

        public string ImagePath { get; set; }
        public string Image_id { get; set; }

        public bool IsPasswordShow { get; set; }

        /// <summary>
        /// BulkQrCodeQuantity has no constructor default, so it reads 0 unless set.
        /// </summary>
        public int BulkQrCodeQuantity { get; set; }

        public bool IsQrCodePasswordSet { get; set; }
        public string QrCodePassword { get; set; }
        public string SaltKey { get; set; }

        /// <summary>
        /// Starts as an empty list from the constructor. Assigning a new list replaces it as a
        /// whole.
        /// </summary>
        public List<QrCodeExternalLinkDTO> ExternalLink { get; set; }
    }
}
