/*
 * Tracks the Stripe side of buying a package for a user, holding the payment method, customer
 * attachment, subscription, latest invoice and coupon identifiers, plus whether payment is done or
 * made in cash.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    public class UserPackagePayment
    {
        /// <summary>
        /// StripeCouponID starts as an empty string, so a payment without a coupon holds an empty
        /// string instead of null; IsCash starts false.
        /// </summary>
        public UserPackagePayment()
        {
            IsCash = false;
            StripeCouponID = "";
        }
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }        
        public string SystemPackageID { get; set; }        
        public string UserID { get; set; }        
        public bool IsPaymentDone { get; set; }
        public string StripePaymentMethodsID { get; set; }
        public string StripeCustomerAttachID { get; set; }
        public string SubscriptionsID { get; set; }        
        public string SubscriptionsLatestInvoiceId { get; set; }        
        public string StripeCouponID { get; set; }        
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsCash { get; set; }
    }
}
