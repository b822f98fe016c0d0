using System.Net.Http;

using MongoDB.Driver;

using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        /// <summary>
        /// What is left of the company's last paid, active package: its price times the share of
        /// its period still to run, in the currency of its price. Zero when there is none, it is
        /// free or it has run out.
        /// </summary>
        public LastPackagePrice getLastUserPackage(string userID)
        {
            LastPackagePrice retval = new LastPackagePrice();
            try
            {
                UserPackage lastPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userID && x.PaymentStatus == "Paid").ToList().OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                if (lastPackage != null && lastPackage.Price > 0 && lastPackage.EndDate > DateTime.Now)
                {
                    SystemPackagePrice packagePrice = _systemPackagePrice.Find(x => x._id == lastPackage.SystemPackagePriceId).FirstOrDefault();
                    double totalDays = (lastPackage.EndDate - lastPackage.StartDate).TotalDays;
                    if (packagePrice != null && totalDays > 0)
                    {
                        double leftDays = Math.Min((lastPackage.EndDate - DateTime.Now).TotalDays, totalDays);
                        retval.amount_off = Math.Round(lastPackage.Price * (decimal)(leftDays / totalDays), 2);
                        retval.CurrencyName = packagePrice.CurrencyName;
                    }
                }
            }
            catch (Exception)
            {
                retval = new LastPackagePrice();
            }
            return retval;
        }
    }

    /// <summary>
    /// Shape of a subscription reply; both values are plain strings with no format checked here.
    /// </summary>
    public class SubscriptionscustomerResponse
    {
        public string subscriptionserviceId { get; set; }

        public string SubscriptionsLatestInvoiceId { get; set; }
    }

    public class LastPackagePrice
    {
        public decimal amount_off { get; set; }

        public string CurrencyName { get; set; }
    }
}
