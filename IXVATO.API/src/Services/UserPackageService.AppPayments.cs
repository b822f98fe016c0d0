/*
 * Runs a one-off pass over MongoDB data and three Stripe operations: attaching a payment method to
 * a customer, making one of the customer's listed cards the invoice default, and creating a
 * subscription for a stored package price. Every Stripe path reads the secret key from the
 * "Stripe" configuration section and sets the process-wide StripeConfiguration.ApiKey before
 * calling Stripe. appUserPackageSuccess calls AppChangeDefaultPayment first. It then creates the
 * subscription only when the user company, package and price records are all found. Failures
 * become "" or "false" strings, or an ErrorLog record plus an empty response, instead of
 * exceptions.
 */
using Auth0.ManagementApi;
using Microsoft.Extensions.Configuration;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using IXVATO.API.Controllers;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using Stripe;
using CsvHelper;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        /// <summary>
        /// Maintenance pass over existing data; the name does not describe what it changes. It
        /// returns true once the pass completes.
        /// </summary>
        public bool UpdateAllUserPackageSystemPackagePriceId()
        {
            bool retval = false;
            try
            {
                // Only companies with IsWeb false are visited, and for each of them every
                // non-deleted article product segment gets all six display flags set to true.
                List<UserCompany> userCompanyDetails = _userCompany.Find(x => x.IsWeb == false).ToList();
                if (userCompanyDetails != null && userCompanyDetails.Count > 0)
                {
                    foreach (UserCompany item in userCompanyDetails)
                    {
                        // ArticleProductSegment
                        var articleProductSegment = _articleProductSegment.Find(m => m.IsDeleted == false && m.UserCompanyID == item._id).ToList();
                        if (articleProductSegment.Count() > 0)
                        {
                            foreach (var item1 in articleProductSegment)
                            {
                                item1.IsArticleSegmentDisplay = true;
                                item1.IsArticleSegmentImageDisplay = true;
                                item1.IsArticleSegmentDescriptionDisplay = true;
                                item1.IsArticleSegmentVideoDisplay = true;
                                item1.IsArticleSegmentWebLinkDisplay = true;
                                item1.IsArticleSegmentDocumentDisplay = true;
                                // Each segment is written back with a full-document ReplaceOne
                                // keyed on _id, one round trip per segment, so a failure partway
                                // keeps the replacements already made.
                                _articleProductSegment.ReplaceOne(m => m._id == item1._id, item1);
                            }
                        }
                    }
                }

                // UserPackagePayment
                var userPackagePayments = _userPackagePayment.AsQueryable().ToList();
                // Unlike the segment pass, this reads every payment record with no filter and
                // clears StripeCouponID to an empty string on each.
                if (userPackagePayments.Count() > 0)
                {
                    foreach (UserPackagePayment item in userPackagePayments)
                    {
                        item.StripeCouponID = string.Empty;
                        _userPackagePayment.ReplaceOne(m => m._id == item._id, item);
                    }
                }
                // True is reached only when both passes finish; an exception from any Find or
                // ReplaceOne jumps to the catch and yields false, with earlier writes left in
                // place.
                retval = true;
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }
        /// <summary>
        /// Returns the Id of the payment method Stripe reports as attached to customerID, or ""
        /// when the attach call throws.
        /// </summary>
        public async Task<string> AppPaymentMethodsCustomerAttach(string customerID, string paymentmethodsID)
        {
            string retval = "";
            try
            {
                string PUBLISHABLEKEY = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string SECRETKEY = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;

                // ApiKey is a static setting, so this assignment applies to every later Stripe
                // call in the process, not just this one.
                StripeConfiguration.ApiKey = SECRETKEY;
                var options = new PaymentMethodAttachOptions
                {
                    Customer = customerID
                };
                var service = new PaymentMethodService();
                PaymentMethod paymentMethod = await service.AttachAsync(paymentmethodsID, options);
                retval = paymentMethod.Id;

            }
            catch (Exception ex)
            {
                retval = "";
            }
            return retval;
        }
        public async Task<string> AppChangeDefaultPayment(string customerId, string defaultPaymentMethod)
        {
            string retval = "";
            try
            {
                string PUBLISHABLEKEY = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string SECRETKEY = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                StripeConfiguration.ApiKey = SECRETKEY;

                var service1 = new PaymentMethodService();
                PaymentMethod paymentMethods = service1.Get(defaultPaymentMethod);

                var service2 = new CustomerService();
                // An unknown customerId makes this call throw, which ends in the "false" result.
                Customer customer = service2.Get(customerId);

                var service3 = new PaymentMethodService();
                // ListAutoPaging fetches the customer's card-type methods page by page as the
                // sequence is enumerated, so the FirstOrDefault below stops requesting pages once
                // it finds a match.
                var card = service3.ListAutoPaging(new PaymentMethodListOptions
                {
                    Customer = customerId,

                    Type = "card",
                });
                // The default becomes the customer's listed card matching the method passed in;
                // the passed ID is also fetched, which makes an unknown ID throw and return "false".
                var first = card.FirstOrDefault(x => x.Id == defaultPaymentMethod);


                // When the passed card is not on file for the customer nothing is updated and the
                // result stays "", which differs from the "false" returned on an exception.
                if (first != null)
                {
                    var options = new CustomerUpdateOptions
                    {
                        InvoiceSettings = new CustomerInvoiceSettingsOptions
                        {
                            DefaultPaymentMethod = first.Id,
                        },
                    };
                    // Sets invoice_settings.default_payment_method, the method Stripe charges for
                    // the customer's invoices when a subscription has none of its own.
                    Customer customer1 = await service2.UpdateAsync(customerId, options);
                    retval = "true";
                }
            }
            catch (Exception ex)
            {
                retval = "false";
            }
            return retval;
        }
        public async Task<SubscriptionscustomerResponse> appUserPackageSuccess(string customerID, string priceID, bool Auto, string DefaultPaymentMethod, string PackageID)
        {
            SubscriptionscustomerResponse retval = new SubscriptionscustomerResponse();
            var userdetails = _userCompany.Find(x => x._id == customerID && !x.IsDeleted).FirstOrDefault();
            var Packagedetails = _systemPackage.Find(x => x._id == PackageID && !x.IsDeleted).FirstOrDefault();
            var PackagePriceetails = _systemPackagePrice.Find(x => x._id == priceID && !x.IsDeleted).FirstOrDefault();
            // The returned string is not checked, so the subscription step runs whether the
            // default change gave "true", "" or "false", and this call happens even when the
            // lookups above found nothing.
            string s = await AppChangeDefaultPayment("cus_PLACEHOLDER", DefaultPaymentMethod);
            bool CancelAtPeriodEnd = false;

            // For example, Auto false gives CancelAtPeriodEnd true, so the new subscription ends
            // after its current period instead of renewing.
            if (Auto == false)
            {
                CancelAtPeriodEnd = true;
            }

            // If any of the three records is missing or has an empty _id, no subscription is
            // created and the fresh response is returned with neither ID set.
            if (userdetails != null && !string.IsNullOrEmpty(userdetails._id) && Packagedetails != null && !string.IsNullOrEmpty(Packagedetails._id) && PackagePriceetails != null && !string.IsNullOrEmpty(PackagePriceetails._id))
            {
                string PUBLISHABLEKEY = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string SECRETKEY = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                // This changes only the in-memory object; nothing here writes the company record
                // back to the collection.
                userdetails.StripeCustomerID = "cus_PLACEHOLDER";
                try
                {
                    StripeConfiguration.ApiKey = SECRETKEY;
                    var options1 = new SubscriptionCreateOptions
                    {
                        Customer = userdetails.StripeCustomerID,

                        Items = new List<SubscriptionItemOptions>
                          {
                            new SubscriptionItemOptions {Price =PackagePriceetails.PriceID },
                          },
                        CancelAtPeriodEnd = CancelAtPeriodEnd
                    };
                    var service1 = new SubscriptionService();
                    Subscription subscription = await service1.CreateAsync(options1);

                    // The latest invoice ID is returned alongside the subscription ID, so the
                    // caller can act on the subscription's first invoice.
                    retval.subscriptionserviceId = subscription.Id;
                    retval.SubscriptionsLatestInvoiceId = subscription.LatestInvoiceId;
                }
                catch (Exception ex)
                {
                    // The exception message is stored in the error log and the response goes back
                    // without IDs; if InsertOne itself throws, that exception escapes to the
                    // caller.
                    ErrorLog ObjErr = new ErrorLog();
                    ObjErr.UpdatedBy = "";
                    ObjErr.UpdatedDate = DateTime.Now;
                    ObjErr.CreatedDate = DateTime.Now;
                    ObjErr.FullDescription = ex.Message.ToString();
                    ObjErr.ShortDescription = "SubscriptionsCustomer Error";
                    _errorLog.InsertOne(ObjErr);
                    return retval;
                }

                return retval;
            }
            return retval;
        }
    }
}
