/*
 * Minimal Stripe customer record holding the customer ID, email and name.
 */
namespace IXVATO.API.Models
{
    public class StripeCustomer
    {
        public string CustomerId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
    }
}
