/*
 * Maps one payment of an account to a MongoDB document with the amount, the transaction id, an app
 * flag and the ids of the account and payment method.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Payment of an account, with copies of the account and of the payment method used.
    /// </summary>
    public class UserPayment
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        /// <summary>
        /// This is stored as an embedded subdocument, so it is a copy taken when written and does
        /// not follow later changes to the account.
        /// </summary>
        public UserCompany UserDetail { get; set; }
        public string UserPaymentMethodID { get; set; }
        public UserPaymentMethod UserPaymentMethodDetail { get; set; }
        /// <summary>
        /// The amount is kept as BSON Decimal128, so it stays an exact decimal number in the
        /// database.
        /// </summary>
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal Amount { get; set; }
        public bool IsAPP { get; set; }
        public string TransactionID { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
