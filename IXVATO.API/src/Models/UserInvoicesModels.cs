/*
 * A flat row describing one invoice for a user package. It joins the payment date, amount and
 * channel flags with the currency, the package and the user's name and address. With no
 * constructor, strings start null and PaymentDate starts at DateTime.MinValue. Country and
 * UserCountry are separate fields, and nothing here keeps them equal.
 */
using System;

namespace IXVATO.API.Models
{
    public class UserInvoicesModels
    {
        public string UserPackageID { get; set; }
        public string SystemPackageID { get; set; }
        public int Sr { get; set; }

        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public bool IsWeb { get; set; }
        public bool IsCash { get; set; }
        public string InvoicePath { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyOtherName { get; set; }
        public string PackageName { get; set; }
        public string InvoicesNumber { get; set; }
        public string UserEmail { get; set; }
        public string UserName { get; set; }
        public string Country { get; set; }
        public string Postcode { get; set; }
        public string UserCity { get; set; }
        public string UserState { get; set; }
        public string UserStreet { get; set; }
        public string UserCountry { get; set; }
        public bool IsMonthly { get; set; }
    }
}
