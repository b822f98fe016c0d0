/*
 * Holds one price of a plan, tied to it by SystemPackageID, with the currency, a monthly flag and
 * an external PriceID. Price gets an explicit BSON representation for storage.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// One price of a plan in one currency and billing period.
    /// </summary>
    public class SystemPackagePriceDto
    {
        public string _id { get; set; }
        public string SystemPackageID { get; set; }
        public string PriceID { get; set; }
        /// <summary>
        /// This attribute makes the MongoDB driver store Price as a BSON Decimal128 number, so the
        /// exact decimal value is kept and can be compared numerically in queries.
        /// </summary>
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal Price { get; set; }
        public string CurrencyID { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyOtherName { get; set; }
        /// <summary>
        /// IsMonthly is the only marker of the billing period in this class.
        /// </summary>
        public bool IsMonthly { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
