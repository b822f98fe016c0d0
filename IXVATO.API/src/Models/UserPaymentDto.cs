/*
 * Holds one payment: the amount, an app flag, a transaction id, and the account and payment
 * method, each both as an id and as a nested object.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Payment of an account, with the account and payment method details.
    /// </summary>
    public class UserPaymentDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        /// <summary>
        /// UserDetail sits beside UserCompanyID; nothing here keeps the object and the id in step.
        /// </summary>
        public UserCompanyDto UserDetail { get; set; }
        public string UserPaymentMethodID { get; set; }
        /// <summary>
        /// The same holds for UserPaymentMethodDetail and UserPaymentMethodID.
        /// </summary>
        public UserPaymentMethodDto UserPaymentMethodDetail { get; set; }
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
