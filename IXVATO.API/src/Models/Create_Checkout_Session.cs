/*
 * Carries user, package and package price IDs together with an auto-renewal flag.
 */
namespace IXVATO.API.Models
{
    public class Create_Checkout_Session
    {
        public string UserID { get; set; }
        public string PackageID { get; set; }
        public string PackagePriceID { get; set; }
        public bool Isautorenewal { get; set; }
    }
}
