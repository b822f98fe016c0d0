/*
 * Carries a user or company profile between the API and its callers, with address, contact, role,
 * industry and billing fields. Several references come as an ID string plus a detail object:
 * IndustryType, Country and RoleId, each with its ...Detail. The constructor creates the three
 * detail objects and sets most text fields to empty strings. The rest, such as _id, Id, RoleId,
 * the audit names, ParentID and TransactionID, start null.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace IXVATO.API.Models
{
    public class UserCompanyDto
    {
        public UserCompanyDto()
        {
            CountryDetail = new GenericListingDto();
            RoleDetail = new RoleDto();
            IndustryTypeDetail = new GenericListingDto();

            UUID = string.Empty;
            Name = string.Empty;
            LastName = string.Empty;
            Email = string.Empty;
            IndustryType = string.Empty;
            RegistrationType = string.Empty;
            Password = string.Empty;
            ProfilePicture = string.Empty;
            LogoPath = string.Empty;
            Description = string.Empty;
            ContactNo = string.Empty;
            Website = string.Empty;
            HouseNo = string.Empty;
            Street = string.Empty;
            Postcode = string.Empty;
            City = string.Empty;
            State = string.Empty;
            Country= string.Empty;
            Gender = string.Empty;
            RegistrationMethod= string.Empty;
            UserType= string.Empty;
            // Both flags are set to false, which is already their default, so these two lines
            // change nothing.
            IsCancelAccount= false;
            IsPackageActive= false;
        }
        public int Sr { get; set; }
        // The id element; without the mark the driver takes Id for it too and a query cannot
        // project into this class.
        [BsonId]
        public string _id { get; set; }
        /// <summary>
        /// Id is a plain field separate from _id. Nothing here ties the two together, so each must
        /// be set on its own.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string IndustryType { get; set; }
        public GenericListingDto IndustryTypeDetail { get; set; }
        public string RegistrationType { get; set; }
        public string Password { get; set; }
        public string ProfilePicture { get; set; }
        public string LogoPath { get; set; }
        public string Description { get; set; }

        public string ContactNo { get; set; }
        public string Website { get; set; }
        public string HouseNo { get; set; }
        public string Street { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }

        public string Gender { get; set; }
        /// <summary>
        /// DOB is a non-nullable DateTime that the constructor leaves unset, so a missing birth
        /// date shows as DateTime.MinValue.
        /// </summary>
        public DateTime DOB { get; set; }
        public GenericListingDto CountryDetail { get; set; }

        public string RegistrationMethod { get; set; }
        public string UserType { get; set; }
        public string RoleId { get; set; }
        public RoleDto RoleDetail { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public string UUID { get; set; }
        public bool IsPublishedLogo { get; set; }
        public string ParentID { get; set; }
        public string TransactionID { get; set; }
        public bool IsPayment { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// These nullable strings get no empty default in the constructor and may stay null.
        /// </summary>
        public string? FCMToken { get; set; }
        public string? Auth0ID { get; set; }
        public string? StripeCustomerID { get; set; }
        public bool IsWeb { get; set; }
        public string? BardingLogoPath { get; set; }
        public string? WhiteLabellingName { get; set; }
        /// <summary>
        /// This is a long, so totals above int's 2,147,483,647 still fit.
        /// </summary>
        public long TotalFileSize { get; set; }
        public bool IsCancelAccount { get; set; }
        public bool IsPackageActive { get; set; }
    }
}
