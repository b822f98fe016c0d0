/*
 * Describes a package subscription for a user company, with its period, price, payment state and
 * Stripe subscription id. It also carries card input for paying at signup.
 */
using System;

namespace IXVATO.API.Models
{
    public class UserPackageDto
    {
        /// <summary>
        /// New instances default to monthly, web and cash payment, unlocked and without
        /// auto-renewal. Callers that need other values must change these flags.
        /// </summary>
        public UserPackageDto()
        {

            IsLocked = false;
            IsMonthly = true;
            IsWeb= true;
            IsCash = true;
            Isautorenewal = false;
        }
        public string _id { get; set; }
        public string SystemPackageId { get; set; }
        public string SystemPackageName { get; set; }
        public string SystemPackagePriceId { get; set; }
        public string currencyID { get; set; }
        public string UserCompanyID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string? StripeSubscriptionId { get; set; }
        public bool IsActive { get; set; }
        public bool IsLocked { get; set; }
        public bool IsMonthly { get; set; }
        public decimal Price { get; set; }
        public int MonthCount { get; set; }
        public string PaymentStatus { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        /// <summary>
        /// The property initializer runs before the constructor body, which then sets the same
        /// false again.
        /// </summary>
        public bool Isautorenewal { get; set; } = false;



        #region Payment Transaction On Signup With Package
        public string type { get; set; }
        public string cardnumber { get; set; }
        /// <summary>
        /// These are nullable, so a missing expiry month or year stays null rather than becoming 0.
        /// </summary>
        public long? cardexp_month { get; set; }
        public long? cardexp_year { get; set; }
        public string cardcvc { get; set; }
        public bool IsWeb { get; set; }
        public string? UserPackagePaymentID { get; set; }
        public bool IsCash { get; set; }
        #endregion
    }
}
