/*
 * Keeps a company's subscription state in MongoDB in step with Stripe: it deactivates packages
 * when a subscription ends, cancels Stripe subscriptions, pre-creates future billing periods and
 * handles failed-charge webhooks. Records are linked in a chain: a payment record holds the Stripe
 * subscription and latest invoice ids, a package points to its payment through
 * UserPackagePaymentID, and features, notifications and the company all hang off the package and
 * company ids. Most methods catch every exception and report it only as false or an empty string,
 * so callers cannot tell a missing record from a failure. Updates write whole documents back with
 * ReplaceOne, so any field changed elsewhere between the Find and the replace is overwritten.
 */
using EmailLayer;
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class UserCompanyService
    {
        /// <summary>
        /// Walks the chain from payment to package to feature and turns each off; true only when
        /// the payment and a package with company and system package ids are both found. A missing
        /// feature record does not stop the package from being deactivated or change the result.
        /// </summary>
        public async Task<bool> DeActiveUserPackageBySubscriptionId(string SubscriptionId,string Status,string LatestInvoiceId)
        {
            bool retval = false;
            try
            {
                // Both the subscription id and the latest invoice id must match, so an event
                // carrying an older invoice id finds no payment and the method returns false
                // without touching anything.
                var userPackagePaymentDetail = await _userPackagePayment.Find(x => x.IsDeleted == false && x.SubscriptionsID == SubscriptionId && x.SubscriptionsLatestInvoiceId== LatestInvoiceId).FirstOrDefaultAsync();
                if (userPackagePaymentDetail != null && !string.IsNullOrEmpty(userPackagePaymentDetail._id))
                {
                    var userPackageDetail = await _userPackage.Find(x => x.IsDeleted == false && x.UserPackagePaymentID == userPackagePaymentDetail._id).FirstOrDefaultAsync();
                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id) && !string.IsNullOrEmpty(userPackageDetail.UserCompanyID) && !string.IsNullOrEmpty(userPackageDetail.SystemPackageId))
                    {
                        // The feature row must match company, system package and this package's id
                        // all at once, so features of other packages of the same company are left
                        // alone.
                        var userPackageFetureDetail = await _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == userPackageDetail.UserCompanyID && x.SystemPackageId == userPackageDetail.SystemPackageId && x.UserPackageId == userPackageDetail._id).FirstOrDefaultAsync();
                        if (userPackageFetureDetail != null && !string.IsNullOrEmpty(userPackageFetureDetail._id))
                        {
                            userPackageFetureDetail.IsActive = false;
                            userPackageFetureDetail.UpdatedDate = DateTime.Now;
                            _userPackageFeature.ReplaceOne(m => m._id == userPackageFetureDetail._id, userPackageFetureDetail);
                        }

                        // The status string is compared exactly, so only "cancel" keeps the
                        // company active; any other value, including null or "Cancel", also
                        // deactivates the company.
                        if(Status!= "cancel")
                        {
                            var userDetail = await _userCompany.Find(x => x.IsDeleted == false && x._id == userPackageDetail.UserCompanyID).FirstOrDefaultAsync();
                            if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                            {
                                // The lock flag is cleared together with the active flag, so a
                                // deactivated company is not left locked.
                                userDetail.IsLock = false;
                                userDetail.IsActive = false;
                                userDetail.UpdatedDate = DateTime.Now;
                                _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                            }
                        }
                        

                        // The package is switched off last, after the feature and company, and
                        // regardless of whether either of them was found.
                        userPackageDetail.IsActive = false;
                        userPackageDetail.UpdatedDate = DateTime.Now;
                        _userPackage.ReplaceOne(m => m._id == userPackageDetail._id, userPackageDetail);

                        retval = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part way through returns false even though earlier ReplaceOne calls
                // may already have written their changes.
                retval = false;
            }

            return retval;
        }
        /// <summary>
        /// Despite its name, this sets IsCancelAccount to false on every company document, deleted
        /// ones included, since the query has no filter.
        /// </summary>
        public bool UpdateAllUserIsWeb()
        {
            bool retval = false;
            try
            {
                // Loads the whole collection into memory before updating, one ReplaceOne per
                // document.
                var getsdata = _userCompany.AsQueryable().ToList();
                if (getsdata != null && getsdata.Count > 0)
                {
                    foreach (var item in getsdata)
                    {
                        item.IsCancelAccount = false;
                        _userCompany.ReplaceOne(m => m._id == item._id, item);
                        // True once at least one document has been processed; an empty collection
                        // returns false.
                        retval = true;
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }

            return retval;
        }
        /// <summary>
        /// Pre-creates the future billing periods after a given package: 35 monthly records or 2
        /// yearly ones, each inactive, unpaid-linked and chained to the one before it.
        /// </summary>
        public bool UserPackageMonthAndYearEntry(UserPackage userPackageRequest)
        {
            bool retVal = false;
            // Counts the inserts that came back with an _id; the result is true only if this
            // equals the full number of periods.
            int ctcount = 0;
            try
            {
                if (userPackageRequest != null && !string.IsNullOrEmpty(userPackageRequest._id))
                {
                    if (userPackageRequest.IsMonthly)
                    {
                        // Each pass derives dates from the current userPackageRequest, which is
                        // replaced by the newly inserted record, so periods follow one another: a
                        // start on the 15th gives a record from the 15th of the next month to the
                        // 14th of the month after, then the 15th to the 14th again.
                        for (int j = 1; j <= 35; j++)
                        {
                            if (j < 36)
                            {
                                //setstartdate
                                var stDate = userPackageRequest.StartDate.AddMonths(1);
                                //setnextmonthdate
                                var newdDate = stDate.AddMonths(1);
                                //period ends the day before the next one starts
                                newdDate = newdDate.AddDays(-1);
                                // AddMonths clamps to the last day of shorter months, so a start
                                // on the 31st produces a period starting on the 28th or 29th of a
                                // short month, and later periods keep that clamped day because
                                // they chain from it.
                                UserPackage newuserPackageRequest = new UserPackage();
                                newuserPackageRequest.SystemPackageId = userPackageRequest.SystemPackageId;
                                newuserPackageRequest.SystemPackagePriceId = userPackageRequest.SystemPackagePriceId;
                                newuserPackageRequest.UserCompanyID = userPackageRequest.UserCompanyID;
                                newuserPackageRequest.StartDate = stDate;
                                newuserPackageRequest.EndDate = newdDate;
                                newuserPackageRequest.StripeSubscriptionId = "";
                                newuserPackageRequest.IsActive = false;
                                newuserPackageRequest.IsLocked = userPackageRequest.IsLocked;
                                newuserPackageRequest.IsMonthly = userPackageRequest.IsMonthly;
                                newuserPackageRequest.Price = userPackageRequest.Price;
                                newuserPackageRequest.MonthCount = userPackageRequest.MonthCount;
                                newuserPackageRequest.PaymentStatus = "Not OverDue";
                                newuserPackageRequest.IsDeleted = false;
                                newuserPackageRequest.CreatedBy = userPackageRequest.UserCompanyID;
                                newuserPackageRequest.UpdatedBy = userPackageRequest.UserCompanyID;
                                newuserPackageRequest.CreatedDate = DateTime.Now;
                                newuserPackageRequest.UpdatedDate = DateTime.Now;
                                newuserPackageRequest.Isautorenewal = userPackageRequest.Isautorenewal;
                                newuserPackageRequest.IsWeb = userPackageRequest.IsWeb;
                                // New periods get no payment or Stripe subscription link and start
                                // inactive, so the deactivation and webhook lookups by payment id
                                // never match them until those fields are set elsewhere.
                                newuserPackageRequest.UserPackagePaymentID = "";
                                newuserPackageRequest.IsCash = userPackageRequest.IsCash;
                                _userPackage.InsertOne(newuserPackageRequest);
                                // If an insert returns no _id, the chain is not advanced, so the
                                // next pass recomputes the same period from the old record and the
                                // count falls short, making the result false.
                                if (!string.IsNullOrEmpty(newuserPackageRequest._id))
                                {
                                    userPackageRequest = newuserPackageRequest;
                                    ctcount++;
                                }
                            }

                        }
                        // 35 records plus the original package cover 36 monthly periods.
                        if (ctcount == 35)
                        {
                            retVal = true;
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                    else
                    {
                        // Same chaining as the monthly branch, stepping a year at a time: two
                        // further yearly periods, each ending the day before the next year's
                        // start.
                        for (int j = 1; j <= 2; j++)
                        {
                            if (j < 3)
                            {
                                //setstartdate
                                var stDate = userPackageRequest.StartDate.AddYears(1);
                                //setnextyeardate
                                var newdDate = stDate.AddYears(1);
                                //period ends the day before the next one starts
                                newdDate = newdDate.AddDays(-1);
                                UserPackage newuserPackageRequest = new UserPackage();
                                newuserPackageRequest.SystemPackageId = userPackageRequest.SystemPackageId;
                                newuserPackageRequest.SystemPackagePriceId = userPackageRequest.SystemPackagePriceId;
                                newuserPackageRequest.UserCompanyID = userPackageRequest.UserCompanyID;
                                newuserPackageRequest.StartDate = stDate;
                                newuserPackageRequest.EndDate = newdDate;
                                newuserPackageRequest.StripeSubscriptionId = "";
                                newuserPackageRequest.IsActive = false;
                                newuserPackageRequest.IsLocked = userPackageRequest.IsLocked;
                                newuserPackageRequest.IsMonthly = userPackageRequest.IsMonthly;
                                newuserPackageRequest.Price = userPackageRequest.Price;
                                newuserPackageRequest.MonthCount = userPackageRequest.MonthCount;
                                newuserPackageRequest.PaymentStatus = "Not OverDue";
                                newuserPackageRequest.IsDeleted = false;
                                newuserPackageRequest.CreatedBy = userPackageRequest.UserCompanyID;
                                newuserPackageRequest.UpdatedBy = userPackageRequest.UserCompanyID;
                                newuserPackageRequest.CreatedDate = DateTime.Now;
                                newuserPackageRequest.UpdatedDate = DateTime.Now;
                                newuserPackageRequest.Isautorenewal = userPackageRequest.Isautorenewal;
                                newuserPackageRequest.IsWeb = userPackageRequest.IsWeb;
                                newuserPackageRequest.UserPackagePaymentID = "";
                                newuserPackageRequest.IsCash = userPackageRequest.IsCash;
                                _userPackage.InsertOne(newuserPackageRequest);
                                if (!string.IsNullOrEmpty(newuserPackageRequest._id))
                                {
                                    userPackageRequest = newuserPackageRequest;
                                    ctcount++;
                                }
                            }

                        }
                        // Two records plus the original package cover three yearly periods.
                        if (ctcount == 2)
                        {
                            retVal = true;
                        }
                        else
                        {
                            retVal = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Cancels one Stripe subscription immediately and records the given status as the
        /// cancellation comment; true only when the Stripe call completes without throwing.
        /// </summary>
        public async Task<bool> StripeSubscriptionsCancel(string SubscriptionsID, string Status)
        {
            bool retVal = false;
            try
            {
                string key = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                string Secret = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                // StripeConfiguration.ApiKey is a process-wide static setting, so this assignment
                // affects every other Stripe call in the application too.
                Stripe.StripeConfiguration.ApiKey = Secret;
                var service = new Stripe.SubscriptionService();
                var geti = new Stripe.SubscriptionCancelOptions
                {
                    CancellationDetails = new Stripe.SubscriptionCancellationDetailsOptions
                    {
                        Comment = Status
                    }
                };
                // Any Stripe error, including an unknown or already cancelled subscription id,
                // surfaces as an exception and becomes false.
                var pxpx = await service.CancelAsync(SubscriptionsID, geti);
                retVal = true;

            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// Cancels the Stripe subscriptions behind all active packages of a company and clears
        /// their unread notifications; it does not deactivate the local package records itself.
        /// </summary>
        public async Task<bool> SubscriptionsCancel(string UserCompanyId,string Status)
        {
            bool retVal = false;
            try
            {
                // With no active packages the loop never runs and the method returns false.
                var userPackageDetailList = await _userPackage.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyID == UserCompanyId).ToListAsync();
                if (userPackageDetailList.Count() > 0)
                {
                    foreach (var item in userPackageDetailList)
                    {
                        // Packages without a matching payment record are skipped entirely and do
                        // not affect the result.
                        var getpay = await _userPackagePayment.Find(x => x.IsDeleted == false && x._id == item.UserPackagePaymentID).FirstOrDefaultAsync();
                        if (getpay != null && !string.IsNullOrEmpty(getpay._id))
                        {
                            // Only the first unread notification targeting this package is
                            // soft-deleted; any further unread ones for the same package remain.
                            var notificationDetail = _notification.Find(x => x.IsDeleted == false && x.IsRead == false && x.UserCompanyID == item.UserCompanyID && x.TargetID == item._id).FirstOrDefault();
                            if (notificationDetail != null && !string.IsNullOrEmpty(notificationDetail._id))
                            {
                                notificationDetail.IsDeleted = true;
                                notificationDetail.UpdatedBy = item.UserCompanyID;
                                notificationDetail.UpdatedDate = DateTime.Now;
                                _notification.ReplaceOne(m => m._id == notificationDetail._id, notificationDetail);
                            }
                            // A payment with no subscription id has nothing to cancel at Stripe
                            // and counts as success.
                            if (!string.IsNullOrEmpty(getpay.SubscriptionsID))
                            {
                                // The result is overwritten on every pass, so the returned value
                                // reflects only the last package that had a payment record; an
                                // earlier failed cancellation can be hidden by a later success.
                                retVal = await StripeSubscriptionsCancel(getpay.SubscriptionsID, Status);
                            }
                            else
                            {
                                retVal = true;
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Handles a failed-charge event from Stripe: marks the package paid by the failing invoice
        /// as failed and inactive, unlocks the company, and returns an id for the caller, or an
        /// empty string when nothing was updated. Every rejected case writes an ErrorLog entry
        /// instead of throwing.
        /// </summary>
        public async Task<string> WebhookSubscriptionChargeFailed(LatestStripeEventDeSerilizeModel model)
        {
            string getResponse = "";
            try
            {
                // An event without an id is rejected and logged under its own section label.
                if (model != null && !string.IsNullOrEmpty(model.id))
                {
                    // The invoice id is the key used to find the payment; items only has to be
                    // non-null, not non-empty.
                    if (model.data != null && model.data.objectName != null && model.data.objectName.items != null && !string.IsNullOrEmpty(model.data.objectName.invoice))
                    {
                        // The company is found by Stripe customer id with no IsDeleted filter, and
                        // may be null; it is only used when present.
                        var userdata = await _userCompany.Find(x => x.StripeCustomerID == model.data.objectName.customer).FirstOrDefaultAsync();
                        var getSubscriptions = await _userPackagePayment.Find(x => x.IsDeleted == false && x.SubscriptionsLatestInvoiceId == model.data.objectName.invoice).FirstOrDefaultAsync();
                        if (getSubscriptions != null && !string.IsNullOrEmpty(getSubscriptions._id))
                        {
                            // Excluding packages already marked "Failed" makes repeated delivery
                            // of the same event a no-op: the second time no package matches and
                            // the method returns an empty string.
                            var userbyembership = _userPackage.Find(x => x.IsDeleted == false && x.UserPackagePaymentID == getSubscriptions._id && x.Subscriptionstatus != "Failed").FirstOrDefault();
                            if (userbyembership != null)
                            {
                                userbyembership.IsActive = false;
                                userbyembership.Subscriptionstatus = "Failed";
                                _userPackage.ReplaceOne(m => m._id == userbyembership._id, userbyembership);
                                // In this branch the returned id comes from the payment record's
                                // UserID, and it is set even when no company matched the customer
                                // id.
                                getResponse = getSubscriptions.UserID;
                                // The company is unlocked but, unlike the package, not
                                // deactivated.
                                if (userdata != null && !string.IsNullOrEmpty(userdata._id))
                                {
                                    userdata.IsLock = false;
                                    userdata.UpdatedDate = DateTime.Now;
                                    _userCompany.ReplaceOne(m => m._id == userdata._id, userdata);
                                }
                            }
                        }
                        else
                        {
                            //cre errLog
                            ErrorLog entityErrorLog = new ErrorLog();
                            // A null _id leaves the id to be assigned when the log entry is
                            // inserted.
                            entityErrorLog._id = null;
                            entityErrorLog.CreatedBy = "";
                            entityErrorLog.ErrorSection = "WebhookSubscriptionChargeFailed";
                            entityErrorLog.FullDescription = "Subscriptions not foud";
                            entityErrorLog.ShortDescription = "Subscriptions not found";
                            entityErrorLog.UpdatedBy = "";
                            entityErrorLog.CreatedDate = DateTime.Now;
                            entityErrorLog.UpdatedDate = DateTime.Now;
                            entityErrorLog.IsDeleted = false;
                            _errorLog.InsertOne(entityErrorLog);
                            // Even without a payment record for the invoice, the customer's
                            // company is still unlocked.
                            if (userdata != null && !string.IsNullOrEmpty(userdata._id))
                            {
                                userdata.IsLock = false;
                                userdata.UpdatedDate = DateTime.Now;
                                _userCompany.ReplaceOne(m => m._id == userdata._id, userdata);
                                // In this branch the returned id is the company's own _id rather
                                // than a payment's UserID, and stays empty if no company matched.
                                getResponse = userdata._id;
                            }
                        }
                    }
                    else
                    {
                        // Reached when the event has no data, object, items or invoice id; nothing
                        // is updated and an empty string is returned.
                        ErrorLog entityErrorLog = new ErrorLog();
                        entityErrorLog._id = null;
                        entityErrorLog.CreatedBy = "";
                        entityErrorLog.ErrorSection = "WebhookSubscriptionChargeFailed";
                        entityErrorLog.FullDescription = "model.data.objectName not found";
                        entityErrorLog.ShortDescription = "model.data.objectName not found";
                        entityErrorLog.UpdatedBy = "";
                        entityErrorLog.CreatedDate = DateTime.Now;
                        entityErrorLog.UpdatedDate = DateTime.Now;
                        entityErrorLog.IsDeleted = false;
                        _errorLog.InsertOne(entityErrorLog);
                    }
                }
                else
                {
                    //cre errLog
                    ErrorLog entityErrorLog = new ErrorLog();
                    entityErrorLog._id = null;
                    entityErrorLog.CreatedBy = "";
                    entityErrorLog.ErrorSection = "WebhookSubscriptionCreate";
                    entityErrorLog.FullDescription = "model null";
                    entityErrorLog.ShortDescription = "model id not found";
                    entityErrorLog.UpdatedBy = "";
                    entityErrorLog.CreatedDate = DateTime.Now;
                    entityErrorLog.UpdatedDate = DateTime.Now;
                    entityErrorLog.IsDeleted = false;
                    _errorLog.InsertOne(entityErrorLog);
                }
            }
            catch (Exception ex)
            {
                // The exception text and message are stored in full, and the method still returns
                // whatever id had been set before the failure, possibly empty.
                ErrorLog entityErrorLog = new ErrorLog();
                entityErrorLog._id = null;
                entityErrorLog.CreatedBy = "";
                entityErrorLog.ErrorSection = "WebhookSubscriptionChargeFailed Error";
                entityErrorLog.FullDescription = ex.ToString();
                entityErrorLog.ShortDescription = ex.Message;
                entityErrorLog.UpdatedBy = "";
                entityErrorLog.CreatedDate = DateTime.Now;
                entityErrorLog.UpdatedDate = DateTime.Now;
                entityErrorLog.IsDeleted = false;
                _errorLog.InsertOne(entityErrorLog);
            }
            // Empty means no package or company was updated, or the event was rejected, already
            // processed, or failed early.
            return getResponse;
        }
    }
}
