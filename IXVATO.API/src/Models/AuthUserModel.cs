/*
 * User details from sign-in: email, name, an FCMToken and the Auth0ID, plus an optional Stripe ID
 * and currency ID.
 */
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class AuthUserModel
    {
        [DefaultValue("john@mail.example")]
        public string Email { get; set; }
        public string Name { get; set; }
        public string FCMToken { get; set; }
        public string Auth0ID { get; set; }
        public string? StripeID { get; set; }

        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string? currencyID { get; set; }
    }
}
