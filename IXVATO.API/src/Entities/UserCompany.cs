/*
 * Represents a user or company account as a MongoDB document, carrying profile, address, sign-in
 * and payment identifiers, and account state flags. Industry, country and role are each kept as an
 * ID string next to an embedded detail object. The constructor fills each detail object with a new
 * instance and sets the default flags.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    public class UserCompany
    {
        /// <summary>
        /// Defaults leave the account active, unlocked, unpaid and not cancelled, with barding and
        /// tagline published. A stored document lacking these fields reads back with these values,
        /// because the driver builds the object through this constructor before applying the stored
        /// fields.
        /// </summary>
        public UserCompany()
        {
            IndustryTypeDetail = new GenericListing();
            CountryDetail = new GenericListing();
            RoleDetail = new Role();
            // Starting as empty strings rather than null lets string methods be called on a new
            // object without a null check.
            UUID = string.Empty;            
            ParentID = string.Empty;
            IsPayment = false;
            IsActive = true;
            IsCancelAccount = false;
            IsPublishedBarding = true;
            IsPublishedTagLine = true;
            TotalFileSize = 0;
            IsLock = false;
        }
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string IndustryType { get; set; }
        public GenericListing IndustryTypeDetail { get; set; }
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
        public GenericListing CountryDetail { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// Non-nullable, so an unset birth date is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DOB { get; set; }
        public string RegistrationMethod { get; set; }
        public string UserType { get; set; }
        public string RoleId { get; set; }
        public Role RoleDetail { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        /// <summary>
        /// IsDeleted and IsPublishedLogo get their defaults from initializers instead of the
        /// constructor; both start false.
        /// </summary>
        public bool IsDeleted { get; set; } = false;
        public string UUID { get; set; }
        public bool IsPublishedLogo { get; set; } = false;
        public string ParentID { get; set; }
        public string TransactionID { get; set; }        
        public bool IsPayment { get; set; }        
        public bool IsActive { get; set; }        
        public string FCMToken { get; set; }        
        public string Auth0ID { get; set; }        
        public string StripeCustomerID { get; set; }
        public bool IsWeb { get; set; } = false;
        public string WhiteLabellingName { get; set; } = string.Empty;
        public bool IsPublishedBarding { get; set; }
        public bool IsPublishedTagLine { get; set; }    
        /// <summary>
        /// Kept as long, matching the DataStorageCount and DataStorageCountUsed fields in the
        /// package types, so sizes past the int range fit.
        /// </summary>
        public long TotalFileSize { get; set; }
        public bool IsCancelAccount { get; set; }
        public bool IsLock { get; set; }
    }
}
