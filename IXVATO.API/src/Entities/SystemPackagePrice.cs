/*
 * Holds one price for a package, referenced by SystemPackageID, with its currency names, a price
 * identifier and a billing-period flag.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{    
    public class SystemPackagePrice
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string SystemPackageID { get; set; }
        public string PriceID { get; set; }
        /// <summary>
        /// Stored as BSON Decimal128 so the amount keeps exact decimal digits and compares and
        /// sorts as a number in queries.
        /// </summary>
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal Price { get; set; }
        public string CurrencyID { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyOtherName { get; set; }
        public bool IsMonthly { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
