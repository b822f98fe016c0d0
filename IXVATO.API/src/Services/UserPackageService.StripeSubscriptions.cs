/*
 * Deactivates a company's active plan records in MongoDB and cancels the linked Stripe
 * subscription, and also wraps Stripe calls that create subscriptions, tag them with metadata and
 * attach payment methods. The two cancel methods follow the same path: find the active package,
 * then its payment record, soft-delete the unread notification for that package, turn off the
 * company, its feature row and the package, and finally cancel in Stripe only when the payment has
 * a subscription id. Every Stripe call first sets the static StripeConfiguration.ApiKey from the
 * Stripe:Secretkey setting, so the key is process-wide shared state. Failures are caught and
 * turned into false, an empty string or a partly filled response.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Mvc;
using Stripe;
using Stripe.Checkout;

namespace IXVATO.API.Services
{
    public partial class UserPackageService    
    {
        /// <summary>
        /// Returns true only when a matching package and payment exist and either the Stripe cancel
        /// succeeds or there is no subscription id to cancel; a missing package or payment returns
        /// false with nothing changed.
        /// </summary>
        public async Task<bool> SubscriptionsCancel(string UserCompanyId)
        {
            // Stays false unless one of the success branches below sets it.
            bool retval = false;
            try
            {
                // Matches packages of any IsWeb value, unlike the app variant; if several rows
                // match, FirstOrDefault takes whichever the driver returns first.
                var userPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == UserCompanyId).FirstOrDefault();
                if (userPackageDetail != null)
                {
                    // The payment row is reached through the package's UserPackagePaymentID, so a
                    // package without a live payment record stops the whole cancel.
                    var UserPackagePayment =await _userPackagePayment.Find(x => x.IsDeleted == false && x._id == userPackageDetail.UserPackagePaymentID).FirstOrDefaultAsync();
                    if (UserPackagePayment != null && !string.IsNullOrEmpty(UserPackagePayment._id))
                    {
                        // Only one unread notification whose TargetID is this package is
                        // soft-deleted; any further matches remain.
                        var notificationDetail = _notification.Find(x => x.IsDeleted == false && x.IsRead == false && x.UserCompanyID == userPackageDetail.UserCompanyID && x.TargetID == userPackageDetail._id).FirstOrDefault();
                        if (notificationDetail != null && !string.IsNullOrEmpty(notificationDetail._id))
                        {
                            notificationDetail.IsDeleted = true;
                            notificationDetail.UpdatedBy = userPackageDetail.UserCompanyID;
                            notificationDetail.UpdatedDate = DateTime.Now;
                            _notification.ReplaceOne(x => x._id == notificationDetail._id, notificationDetail);
                        }

                        // Turning off the company happens before the package itself is saved, so
                        // an exception after this point leaves the company inactive while the
                        // package row is still active.
                        var userDetails = _userCompany.Find(x => x.IsDeleted == false && x.IsActive == true && x._id == UserCompanyId).FirstOrDefault();
                        if (userDetails != null)
                        {
                            userDetails.IsActive = false;
                            userDetails.UpdatedDate = DateTime.Now;
                            userDetails.UpdatedBy = UserCompanyId;
                            _userCompany.ReplaceOne(x => x._id == userDetails._id, userDetails);
                        }
                        // These changes stay in memory until the ReplaceOne after the feature row
                        // is handled.
                        userPackageDetail.IsActive = false;
                        userPackageDetail.UpdatedBy = UserCompanyId;
                        userPackageDetail.UpdatedDate = DateTime.Now;

                        // The feature row must belong to both this company and this package id;
                        // when none is found the cancel continues without it.
                        var userPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                        if (userPackageFetaureDetail != null)
                        {
                            userPackageFetaureDetail.IsActive = false;
                            userPackageFetaureDetail.UpdatedBy = UserCompanyId;
                            userPackageFetaureDetail.UpdatedDate = DateTime.Now;
                            _userPackageFeature.ReplaceOne(x => x._id == userPackageFetaureDetail._id, userPackageFetaureDetail);
                        }
                        // Package row is saved only after the notification, company and feature
                        // writes have gone through.
                        _userPackage.ReplaceOne(x => x._id == userPackageDetail._id, userPackageDetail);
                        // A payment without a Stripe subscription id is treated as already
                        // cancelled, so the local deactivation alone counts as success.
                        if (!string.IsNullOrEmpty(UserPackagePayment.SubscriptionsID))
                        {
                            retval = await this.StripeSubscriptionsCancel(UserPackagePayment.SubscriptionsID);
                        }
                        else
                        {
                            retval = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from MongoDB or Stripe is swallowed and reported only as false;
                // writes already made before the exception are not undone.
                retval = false;
            }
            return retval;
        }
        /// <summary>
        /// App (IsWeb false) copy of SubscriptionsCancel: cancels the company's active, unlocked app
        /// plan, its feature row and its Stripe subscription, and turns off the account.
        /// </summary>
        public async Task<bool> AppSubsCriptionsCancel(string UserCompanyId)
        {
            bool retval = false;
            try
            {
                // Adds IsWeb == false, so web packages of the same company are ignored here.
                var userPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == UserCompanyId).FirstOrDefault();
                if (userPackageDetail != null)
                {
                    var UserPackagePayment = await _userPackagePayment.Find(x => x.IsDeleted == false && x._id == userPackageDetail.UserPackagePaymentID).FirstOrDefaultAsync();
                    if (UserPackagePayment != null && !string.IsNullOrEmpty(UserPackagePayment._id))
                    {
                        var notificationDetail = _notification.Find(x => x.IsDeleted == false && x.IsRead == false && x.UserCompanyID == userPackageDetail.UserCompanyID && x.TargetID == userPackageDetail._id).FirstOrDefault();
                        if (notificationDetail != null && !string.IsNullOrEmpty(notificationDetail._id))
                        {
                            notificationDetail.IsDeleted = true;
                            notificationDetail.UpdatedBy = userPackageDetail.UserCompanyID;
                            notificationDetail.UpdatedDate = DateTime.Now;
                            _notification.ReplaceOne(x => x._id == notificationDetail._id, notificationDetail);
                        }

                        var userDetails = _userCompany.Find(x => x.IsDeleted == false && x.IsActive == true && x._id == UserCompanyId).FirstOrDefault();
                        if (userDetails != null)
                        {
                            userDetails.IsActive = false;
                            userDetails.UpdatedDate = DateTime.Now;
                            userDetails.UpdatedBy = UserCompanyId;
                            _userCompany.ReplaceOne(x => x._id == userDetails._id, userDetails);
                        }
                        userPackageDetail.IsActive = false;
                        userPackageDetail.UpdatedBy = UserCompanyId;
                        userPackageDetail.UpdatedDate = DateTime.Now;

                        // The feature lookup is also limited to non-web rows.
                        var userPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == UserCompanyId && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                        if (userPackageFetaureDetail != null)
                        {
                            userPackageFetaureDetail.IsActive = false;
                            userPackageFetaureDetail.UpdatedBy = UserCompanyId;
                            userPackageFetaureDetail.UpdatedDate = DateTime.Now;
                            _userPackageFeature.ReplaceOne(x => x._id == userPackageFetaureDetail._id, userPackageFetaureDetail);
                        }
                        _userPackage.ReplaceOne(x => x._id == userPackageDetail._id, userPackageDetail);
                        if (!string.IsNullOrEmpty(UserPackagePayment.SubscriptionsID))
                        {
                            retval = await this.StripeSubscriptionsCancel(UserPackagePayment.SubscriptionsID);
                        }
                        else
                        {
                            retval = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }
        /// <summary>
        /// Writes four identifying keys onto an existing Stripe subscription so later Stripe data
        /// can be traced back to the company, package and system package; the result is an empty
        /// string whether the update succeeds or throws.
        /// </summary>
        public async Task<string> SubscriptionsMetaDataAdd(string SubscriptionsID, string stripecustomerid,string usercompanyid, string userpackageid, string systempackageid)
        {
            string retval;
            string retError = "";
            try
            {
                string publishableKey = this.Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string secretKey = this.Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                // Sets the global Stripe key that the SubscriptionService below uses for its
                // request.
                Stripe.StripeConfiguration.ApiKey = secretKey;
                // Stripe sets only the keys given here; other metadata already on the subscription
                // is left in place.
                var options = new SubscriptionUpdateOptions
                {
                    Metadata = new Dictionary<string, string>
                            {
                              { "StripeCustomerID", stripecustomerid },{ "UserCompanyID", usercompanyid },{ "UserPackageID", userpackageid },{ "SystemPackageID", systempackageid }
                            },
                };

                var service = new SubscriptionService();

                // The updated subscription returned by Stripe is not used further.
                Subscription subscription = await service.UpdateAsync(
                    SubscriptionsID,
                    options
                );
                retval = "";
            }
            catch (Exception)
            {
                retError = "";
                retval = retError;
            }

            return retval;
        }
        /// <summary>
        /// Creates a Stripe subscription for one customer with one price item and returns its id
        /// and latest invoice id; on failure the returned object keeps its unset fields and the
        /// error is logged.
        /// </summary>
        public async Task<SubscriptionscustomerResponse> SubscriptionsCustomer(string customerID, string priceID, bool Auto, string DefaultPaymentMethod)
        {
            SubscriptionscustomerResponse retval = new SubscriptionscustomerResponse();

            // Auto controls renewal: Auto true gives cancelAtPeriodEnd false and the subscription
            // renews, Auto false gives true and Stripe ends it after the current period.
            bool cancelAtPeriodEnd = false;
            if (!(Auto))
            {
                cancelAtPeriodEnd = true;
            }

            string publishableKey = this.Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            string secretKey = this.Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
            try
            {
                Stripe.StripeConfiguration.ApiKey = secretKey;
                // DefaultPaymentMethod is not placed on these options, so Stripe charges with
                // whatever default the customer already has.
                var options = new SubscriptionCreateOptions
                {
                    Customer = customerID,
                    Items = new List<SubscriptionItemOptions>
                  {
                    new SubscriptionItemOptions
                    {
                      Price = priceID
                    },
                  },
                    CancelAtPeriodEnd = cancelAtPeriodEnd,
                };
                var service = new SubscriptionService();
                Subscription subscription = await service.CreateAsync(options);
                // Callers can use the latest invoice id to follow the first payment of the new
                // subscription.
                retval.subscriptionserviceId = subscription.Id;
                retval.SubscriptionsLatestInvoiceId = subscription.LatestInvoiceId;
            }
            catch (Exception exp)
            {
                // Only the exception message is logged, under a fixed short description, with no
                // customer or price id attached.
                ErrorLog errorLog = new ErrorLog();
                errorLog.UpdatedBy = "";
                errorLog.UpdatedDate = DateTime.Now;
                errorLog.CreatedDate = DateTime.Now;
                errorLog.FullDescription = exp.Message.ToString();
                errorLog.ShortDescription = "SubscriptionsCustomer Error";
                _errorLog.InsertOne(errorLog);
                // Returns the same, unfilled response object, so callers have to check
                // subscriptionserviceId to tell success from failure.
                return retval;
            }
            return retval;
        }
        /// <summary>
        /// Attaches a Stripe payment method to a customer so it can later be charged for that
        /// customer; returns the payment method id on success and an empty string on any exception.
        /// </summary>
        public async Task<string> PaymentMethodsCustomerAttach(string customerID, string paymentmethodsID)
        {
            string paymentmethods = "";
            try
            {
                string publishableKey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string secretKey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                Stripe.StripeConfiguration.ApiKey = secretKey;
                // The only option sent is the customer id, so the attached method is not made the
                // customer's default here.
                var options = new PaymentMethodAttachOptions
                {
                    Customer = customerID,
                };
                var service = new PaymentMethodService();
                PaymentMethod paymethod = await service.AttachAsync(
                  paymentmethodsID,
                  options
                );
                // The id comes back from Stripe's response, so on success it equals
                // paymentmethodsID.
                paymentmethods = paymethod.Id;
            }
            catch (Exception)
            {
                // An empty string is the only failure signal; the Stripe error itself is
                // discarded.
                paymentmethods = "";
            }
            return paymentmethods;
        }

    }
}
