/*
 * Pairs a currency ID with a decimal price that is serialized through the MongoDB BSON driver.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace IXVATO.API.Models
{
    public class CurrencyPriceDto
    {
        public string CurrencyID { get; set; }
        /// <summary>
        /// Makes the driver write and read Price as a BSON Decimal128, so it stays a numeric BSON
        /// value.
        /// </summary>
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal Price { get; set; }
    }
}
