using System.Net.Http;

using MongoDB.Driver;

using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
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
