/*
 * Holds one vendor of a company: contact details, an address kept both as one string and split
 * into parts, a country as an id and as a lookup entry, and owner fields filled for lists.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Vendor of a company; Sr, OwnerName and OwnerImage are filled for list views.
    /// </summary>
    public class VendorDto
    {
        public string _id { get; set; }
        public int Sr { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public string LogoPath { get; set; }
        public string Email { get; set; }
        public string ContactNumber { get; set; }
        public string Website { get; set; }
        /// <summary>
        /// Address is stored alongside Street, HouseNumber, PostCode and City; nothing here derives
        /// one from the others.
        /// </summary>
        public string Address { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// CountryDetail is a GenericListingDto set apart from the Country string, so it stays null
        /// unless a caller fills it.
        /// </summary>
        public GenericListingDto CountryDetail { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// AddedDate is separate from CreatedDate, so the two can differ.
        /// </summary>
        public DateTime AddedDate { get; set; }
        /// <summary>
        /// Owner is stored; OwnerName and OwnerImage sit beside it for display and are set
        /// separately.
        /// </summary>
        public string Owner { get; set; }
        public string OwnerName { get; set; }
        public string OwnerImage { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
