/*
 * Maps a vendor of one company to a MongoDB document. It holds contact details, a free address
 * line plus street, house number, post code and city, and a country held both as a value and as an
 * embedded lookup entry.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Vendor of a company, with contact details, address and the looked-up country.
    /// </summary>
    public class Vendor
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public string LogoPath { get; set; }
        public string Email { get; set; }
        public string ContactNumber { get; set; }
        public string Website { get; set; }
        public string Address { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// This is an embedded copy of a GenericListing kept beside Country. It is not refreshed
        /// when the lookup entry changes, so the two fields have to be written together.
        /// </summary>
        public GenericListing CountryDetail { get; set; }
        public string Description { get; set; }
        public DateTime AddedDate { get; set; }
        public string Owner { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
