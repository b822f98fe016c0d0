/*
 * Records one account's subscription to a package. It links the account, the chosen package and
 * price, the payment record and a Stripe subscription, and holds the period, amount, month count,
 * status text and flags.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    public class UserPackage
    {
        public UserPackage()
        {
            IsCash = false;
        }
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string SystemPackageId { get; set; }
        public string SystemPackagePriceId { get; set; }
        public string UserCompanyID { get; set; }
        /// <summary>
        /// Explicit DateTime representation, the same BSON type the driver uses by default; values
        /// are saved in UTC and read back as UTC.
        /// </summary>
        [BsonRepresentation(BsonType.DateTime)]
        public DateTime StartDate { get; set; }
        [BsonRepresentation(BsonType.DateTime)]
        public DateTime EndDate { get; set; }
        public string StripeSubscriptionId { get; set; }
        public bool IsActive { get; set; }
        public bool IsLocked { get; set; }
        public bool IsMonthly { get; set; }
        
        /// <summary>
        /// Decimal128 keeps the charged amount exact, in the same form as SystemPackagePrice.Price.
        /// </summary>
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal Price { get; set; }
        public int MonthCount { get; set; }
        public string PaymentStatus { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        /// <summary>
        /// Auto-renewal defaults to on, unlike the other flags; IsCash is set false both by its
        /// initializer and in the constructor.
        /// </summary>
        public bool Isautorenewal { get; set; } = true; 
        public bool IsWeb { get; set; } 
        public string UserPackagePaymentID { get; set; }
        public bool IsCash { get; set; } = false;
        public string Subscriptionstatus { get; set; }
    }
}
