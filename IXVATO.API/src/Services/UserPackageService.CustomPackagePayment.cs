/*
 * Runs a paid purchase of a system package for a company. It first checks the request against
 * stored company, system package, price and still-unpaid payment records, and turns the card
 * fields into a payment-method id through CreatePaymentMethods. The price record's IsMonthly picks
 * a monthly or a yearly branch, and both follow the same plan. If a non-default package already
 * sits exactly in the target period, the code pays, rewrites that package in place and queues the
 * next period. Otherwise it cancels, deletes the unpaid packages and inserts a fresh active
 * package. Every paying path calls the helpers in the same order (SubscriptionsCancel,
 * CreatStripeUser when needed, PaymentMethodsCustomerAttach, ChangeDefaultPayment,
 * SubscriptionsCustomer), saves their ids on the payment record, writes a new UserPackageFeature
 * carrying over used counters and then calls SubscriptionsMetaDataAdd; a package without
 * auto-renewal also gets an expiry Notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using static MongoDB.Driver.WriteConcern;
using System.Net.Http;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Net;
using System.Web;
using MongoDB.Bson.Serialization.IdGenerators;
using System.Security.Policy;
using System.Net.Mime;
using static System.Net.WebRequestMethods;
using System.Numerics;
using Newtonsoft.Json.Linq;
using Stripe;
using Newtonsoft.Json;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        /// <summary>
        /// Returns the package record that was created or updated. It returns an empty UserPackage
        /// with no _id when any lookup or check fails, when no path applies, or when an exception
        /// is thrown, so callers should test _id rather than null.
        /// </summary>
        public async System.Threading.Tasks.Task<UserPackage> CreateCustomPackagePayment(UserPackageDto userPackage)
        {
            // Starts as a blank object so every early exit and every failed branch returns an
            // instance with an empty _id instead of null.
            UserPackage retval = new UserPackage();

            // The try covers every database write and every payment helper call. A failure
            // part-way leaves whatever was already written in place, and the method still returns
            // the blank result.
            try
            {
                // Both the company id and the payment id must be present. SystemPackageId and
                // SystemPackagePriceId are not checked here, but a missing value simply matches no
                // record in the lookups below.
                if (userPackage != null && !string.IsNullOrEmpty(userPackage.UserCompanyID) && !string.IsNullOrEmpty(userPackage.UserPackagePaymentID))
                {
                    // Soft-deleted companies (IsDeleted true) are not found, so a deleted company
                    // ends the request with an empty result.
                    UserCompany userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userPackage.UserCompanyID).FirstOrDefault();

                    if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                    {
                        // Copies the company's IsWeb onto the request so that packages inserted
                        // later inherit the company setting, not the client's value.
                        userPackage.IsWeb = userDetail.IsWeb;

                        // Looks up the package being bought. Its limits and flags become the new
                        // feature record, and its PackageName is used in the expiry notification.
                        SystemPackage systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackageId).FirstOrDefaultAsync();

                        if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                        {
                            // The price record supplies PriceID for the subscription call, the
                            // Price stored on the package, and IsMonthly, which chooses the branch
                            // below.
                            SystemPackagePrice PackagePriceDetail = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackagePriceId).FirstOrDefaultAsync();

                            if (PackagePriceDetail != null && !string.IsNullOrEmpty(PackagePriceDetail._id))
                            {
                                // Only a payment that is not deleted and not yet done is matched.
                                // Sending the same payment id again after a success finds nothing
                                // and returns an empty result, so the same payment record is not
                                // charged twice through this method.
                                UserPackagePayment userPackagePaymentDetail = _userPackagePayment.Find(x => x.IsDeleted == false && x.IsPaymentDone == false && x._id == userPackage.UserPackagePaymentID).FirstOrDefault();
                                if (userPackagePaymentDetail != null && !string.IsNullOrEmpty(userPackagePaymentDetail._id))
                                {
                                    // Passes the raw card fields through. A non-empty result is
                                    // used as the payment-method id: it is attached to the
                                    // customer, passed to the subscription call and saved on the
                                    // payment record.
                                    string paymentMethodsData = await CreatePaymentMethods(userPackage.type, userPackage.cardnumber, userPackage.cardexp_month, userPackage.cardexp_year, userPackage.cardcvc);
                                    // An empty result stops the whole flow before any package,
                                    // payment or company record is changed.
                                    if (!string.IsNullOrEmpty(paymentMethodsData))
                                    {
                                        // The price record's IsMonthly replaces whatever the
                                        // client sent. Later checks of userPackage.IsMonthly
                                        // therefore agree with the branch being run.
                                        userPackage.IsMonthly = PackagePriceDetail.IsMonthly;
                                        // Monthly branch. The yearly branch further down has the
                                        // same structure with one-year periods.
                                        if (userPackage.IsMonthly)
                                        {
                                            // The monthly target period starts one month from now.
                                            // For example, now = 10 Mar 14:30 gives currentdate 10
                                            // Apr 14:30 and lastdate 9 May 14:30.
                                            var currentdate = DateTime.Now;
                                            currentdate = currentdate.AddMonths(1);
                                            var lastdate = currentdate.AddMonths(1).AddDays(-1);
                                            // Widens the period to whole days for the query. In
                                            // the same example preDate is 9 Apr 00:00 and nextDate
                                            // is 10 May 00:00, so a package starting after 9 Apr
                                            // midnight and ending before 10 May midnight
                                            // qualifies.
                                            var preDate = System.Convert.ToDateTime(currentdate).Date.AddDays(-1).Date;
                                            var nextDate = System.Convert.ToDateTime(lastdate).Date.AddDays(1).Date;

                                            // Finds an unlocked package of this company that lies
                                            // inside next month's period. If several match, the
                                            // first one the driver returns is used.
                                            var userPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userDetail._id && x.StartDate > preDate && x.EndDate < nextDate).FirstOrDefault();

                                            // An empty SystemPackage has no _id, so the condition
                                            // below fails unless the exact-match lookup replaces
                                            // it.
                                            SystemPackage packageCurrentDetail = new SystemPackage();
                                            if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                            {
                                                // Loads the matched package's system package only
                                                // when its start and end dates equal the target
                                                // bounds. Otherwise packageCurrentDetail stays empty
                                                // and the else path runs.
                                                if (userPackageDetail.StartDate.Date == currentdate && userPackageDetail.EndDate.Date == lastdate)
                                                {
                                                    packageCurrentDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackageDetail.SystemPackageId).FirstOrDefault();
                                                }
                                            }
                                            // The in-place upgrade path needs a matched package
                                            // whose own system package exists and is not marked
                                            // default. Every other case, including a default
                                            // package in that period, goes to the else path, which
                                            // creates a new package.
                                            if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id) && packageCurrentDetail != null && !string.IsNullOrEmpty(packageCurrentDetail._id) && packageCurrentDetail.IsDefault == false)
                                            {
                                                // The currently active package supplies the feature
                                                // record whose used counters are carried into the
                                                // new feature record.
                                                UserPackage activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                                // Placeholder that is replaced when an active
                                                // package exists. If none exists, the block below is
                                                // skipped and the placeholder is never read.
                                                UserPackageFeature activeUserPackageFetaureDetail = new UserPackageFeature();
                                                if (activeUserPackageDetail != null && !string.IsNullOrEmpty(activeUserPackageDetail._id))
                                                {
                                                    // The feature record of the active package for this
                                                    // company. Its *Used counters are copied so
                                                    // consumption is not reset by the upgrade.
                                                    activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userDetail._id && x.UserPackageId == activeUserPackageDetail._id).FirstOrDefault();
                                                    // Without an active feature record, this path makes
                                                    // no payment calls and writes nothing, so the method
                                                    // returns an empty result.
                                                    if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                    {
                                                        // Called with the company id before any customer,
                                                        // attach or subscribe call. The returned flag does
                                                        // not affect the steps that follow.
                                                        bool subscriptionscancelRes = await SubscriptionsCancel(userDetail._id);
                                                        // A payment customer is created only when the
                                                        // company has none. Its id is saved on the company
                                                        // before the attach and subscribe calls, because
                                                        // both need it.
                                                        if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                        {
                                                            string customerresultData = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                            userDetail.StripeCustomerID = customerresultData;
                                                            userDetail.IsActive = true;
                                                            userDetail.UpdatedBy = userDetail._id;
                                                            userDetail.UpdatedDate = DateTime.Now;
                                                            _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                        }
                                                        // The company is saved again even when no customer
                                                        // was just created, so IsActive, UpdatedBy and
                                                        // UpdatedDate are refreshed on every paid purchase.
                                                        userDetail.IsActive = true;
                                                        userDetail.UpdatedBy = userDetail._id;
                                                        userDetail.UpdatedDate = DateTime.Now;
                                                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                        // Must come after the customer id is known. The
                                                        // returned id is required below and is stored on the
                                                        // payment record.
                                                        string customerAttachID = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodsData);
                                                        // Called after the attach, using only the customer
                                                        // id.
                                                        await ChangeDefaultPayment(userDetail.StripeCustomerID);
                                                        // PriceID from the price record, not the record's
                                                        // _id, is what the subscription call receives.
                                                        var customerresultPriceID = PackagePriceDetail.PriceID;
                                                        // The dto's Isautorenewal is passed to the
                                                        // subscription call. On the in-place path it is not
                                                        // written back to the stored package.
                                                        SubscriptionscustomerResponse result = await SubscriptionsCustomer(userDetail.StripeCustomerID, customerresultPriceID, userPackage.Isautorenewal, paymentMethodsData);

                                                        // This path requires the attach id, the subscription
                                                        // id and the latest invoice id. If any is empty, the
                                                        // payment record stays unpaid and only the company
                                                        // writes above remain.
                                                        if (!string.IsNullOrEmpty(customerAttachID) && !string.IsNullOrEmpty(result.subscriptionserviceId) && !string.IsNullOrEmpty(result.SubscriptionsLatestInvoiceId))
                                                        {
                                                            // Records every id returned by the payment helpers
                                                            // and marks the payment done. From now on the lookup
                                                            // above no longer matches this payment id.
                                                            userPackagePaymentDetail.StripePaymentMethodsID = paymentMethodsData;
                                                            userPackagePaymentDetail.StripeCustomerAttachID = customerAttachID;
                                                            userPackagePaymentDetail.SubscriptionsID = result.subscriptionserviceId;
                                                            userPackagePaymentDetail.SubscriptionsLatestInvoiceId = result.SubscriptionsLatestInvoiceId;
                                                            userPackagePaymentDetail.UpdatedDate = DateTime.Now;
                                                            userPackagePaymentDetail.IsPaymentDone = true;
                                                            userPackagePaymentDetail.UpdatedBy = userDetail._id;
                                                            _userPackagePayment.ReplaceOne(m => m._id == userPackagePaymentDetail._id, userPackagePaymentDetail);

                                                            // Rewrites the matched future package with the
                                                            // purchased plan. SystemPackageId comes from the
                                                            // dto, which equals systemPackageDetail._id because
                                                            // that record was looked up by it.
                                                            userPackageDetail.SystemPackageId = userPackage.SystemPackageId;
                                                            userPackageDetail.SystemPackagePriceId = PackagePriceDetail._id;
                                                            userPackageDetail.IsMonthly = userPackage.IsMonthly;
                                                            userPackageDetail.IsActive = true;
                                                            // IsLocked comes from the dto. A true value takes
                                                            // this package out of every later query in this
                                                            // method, because each of them filters on IsLocked
                                                            // == false.
                                                            userPackageDetail.IsLocked = userPackage.IsLocked;
                                                            // "Paid" status keeps this package out of the
                                                            // unpaid-package cleanup that other purchases run
                                                            // through the else path.
                                                            userPackageDetail.PaymentStatus = "Paid";
                                                            userPackageDetail.Price = PackagePriceDetail.Price;
                                                            userPackageDetail.MonthCount = userPackage.MonthCount;
                                                            userPackageDetail.UserPackagePaymentID = userPackagePaymentDetail._id;
                                                            userPackageDetail.UpdatedBy = userDetail._id;
                                                            userPackageDetail.UpdatedDate = DateTime.Now;
                                                            // Replaces the whole document by _id, so every field
                                                            // of the in-memory object, changed or not, is
                                                            // written back.
                                                            _userPackage.ReplaceOne(m => m._id == userPackageDetail._id, userPackageDetail);

                                                            // The returned object is the updated future package.
                                                            // Its stored Isautorenewal, unchanged here, decides
                                                            // whether the expiry notification below is created.
                                                            retval = userPackageDetail;

                                                            // A new feature record is built for the updated
                                                            // package. Limits and flags come from the purchased
                                                            // system package, and used counters come from the
                                                            // active package's feature record.
                                                            UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                            userPackageFeature.UserPackageId = userPackageDetail._id;
                                                            userPackageFeature.SystemPackageId = userPackageDetail.SystemPackageId;
                                                            userPackageFeature.UserCompanyId = userDetail._id;
                                                            userPackageFeature.IsActive = userPackageDetail.IsActive;
                                                            userPackageFeature.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                            userPackageFeature.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                            // Every *Used counter is copied from the previous
                                                            // active feature record, so usage so far counts
                                                            // against the new limits. For example, 7 dynamic
                                                            // codes used under a limit of 10 become 7 used under
                                                            // the new limit.
                                                            userPackageFeature.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                            userPackageFeature.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                            userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                            userPackageFeature.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                            userPackageFeature.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                            userPackageFeature.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                            userPackageFeature.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                            userPackageFeature.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                            userPackageFeature.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                            userPackageFeature.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                            userPackageFeature.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                            userPackageFeature.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                            userPackageFeature.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                            userPackageFeature.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                            userPackageFeature.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;

                                                            // Chat settings follow the same rule: enabled flag
                                                            // and user limit from the new package, used count
                                                            // carried over.
                                                            userPackageFeature.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                            userPackageFeature.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                            userPackageFeature.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                            userPackageFeature.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                            userPackageFeature.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                            userPackageFeature.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                            userPackageFeature.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                            userPackageFeature.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                            userPackageFeature.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                            userPackageFeature.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                            userPackageFeature.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                            userPackageFeature.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                            userPackageFeature.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                            // Audit fields use the company id as both creator
                                                            // and updater, because no separate acting user is
                                                            // passed in.
                                                            userPackageFeature.IsDeleted = false;
                                                            userPackageFeature.CreatedBy = userDetail._id;
                                                            userPackageFeature.UpdatedBy = userDetail._id;
                                                            userPackageFeature.CreatedDate = DateTime.Now;
                                                            userPackageFeature.UpdatedDate = DateTime.Now;
                                                            // IsWeb on the feature record comes from the system
                                                            // package, while IsWeb on package records comes from
                                                            // the company.
                                                            userPackageFeature.IsWeb = systemPackageDetail.IsWeb;


                                                            // The previous active feature record is not changed
                                                            // here, so both records remain in the collection
                                                            // afterwards.
                                                            _userPackageFeature.InsertOne(userPackageFeature);

                                                            // Runs only after the payment, package and feature
                                                            // writes. It passes the subscription id, the
                                                            // customer id, the company id, the package id and
                                                            // the system package id.
                                                            await SubscriptionsMetaDataAdd(result.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, retval._id, userPackage.SystemPackageId);

                                                            // Loads every unlocked package of the company,
                                                            // including the one just updated, so that the next
                                                            // period can follow the latest one.
                                                            List<UserPackage> userPackageLists = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userDetail._id).ToList();
                                                            if (userPackageLists != null && userPackageLists.Count > 0)
                                                            {
                                                                // Picks the latest StartDate in memory. Usually this
                                                                // is the updated future package, unless a later one
                                                                // already exists.
                                                                UserPackage userPackageDetailss = userPackageLists.OrderByDescending(x => x.StartDate).FirstOrDefault();
                                                                if (userPackageDetailss != null && !string.IsNullOrEmpty(userPackageDetailss._id))
                                                                {
                                                                    // Queues the period that follows the latest package.
                                                                    // If the latest start is 10 Apr, the new record runs
                                                                    // from 10 May to 9 Jun.
                                                                    DateTime newdatestart = userPackageDetailss.StartDate.AddMonths(1);
                                                                    DateTime newdateend = newdatestart.AddMonths(1).AddDays(-1);

                                                                    // The queued record is inactive, has no subscription
                                                                    // or payment id and is marked "Not OverDue". Its
                                                                    // status means the else path of a later purchase
                                                                    // deletes it.
                                                                    UserPackage userPackageInsert = new UserPackage();
                                                                    userPackageInsert.SystemPackageId = systemPackageDetail._id;
                                                                    userPackageInsert.SystemPackagePriceId = PackagePriceDetail._id;
                                                                    userPackageInsert.UserCompanyID = userDetail._id;
                                                                    userPackageInsert.StartDate = newdatestart;
                                                                    userPackageInsert.EndDate = newdateend;
                                                                    userPackageInsert.StripeSubscriptionId = "";
                                                                    userPackageInsert.IsActive = false;
                                                                    userPackageInsert.IsLocked = userPackage.IsLocked;
                                                                    userPackageInsert.IsMonthly = PackagePriceDetail.IsMonthly;
                                                                    userPackageInsert.Price = PackagePriceDetail.Price;
                                                                    userPackageInsert.MonthCount = userPackage.MonthCount;
                                                                    userPackageInsert.PaymentStatus = "Not OverDue";
                                                                    userPackageInsert.IsDeleted = false;
                                                                    userPackageInsert.CreatedBy = userDetail._id;
                                                                    userPackageInsert.UpdatedBy = userDetail._id;
                                                                    userPackageInsert.CreatedDate = DateTime.Now;
                                                                    userPackageInsert.UpdatedDate = DateTime.Now;
                                                                    userPackageInsert.Isautorenewal = userPackage.Isautorenewal;
                                                                    userPackageInsert.IsWeb = userPackage.IsWeb;
                                                                    userPackageInsert.UserPackagePaymentID = "";

                                                                    // This insert does not set retval, so the returned
                                                                    // package is still the updated one.
                                                                    _userPackage.InsertOne(userPackageInsert);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Fresh-package path: used when no exact,
                                                // non-default package exists for the target period.
                                                UserPackage activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                                if (activeUserPackageDetail != null && !string.IsNullOrEmpty(activeUserPackageDetail._id))
                                                {
                                                    // Cancels only when the company has an active
                                                    // package. A company with no active package goes
                                                    // straight to the cleanup below.
                                                    bool subscriptionscancelRes = await SubscriptionsCancel(userDetail._id);
                                                }

                                                // Selects unlocked packages whose status is neither
                                                // "paid" in any letter case nor exactly "Failed".
                                                // Queued "Not OverDue" records are selected, "PAID"
                                                // and "Failed" are kept, and "failed" in lower case
                                                // is selected.
                                                List<UserPackage> userPackageLists = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.PaymentStatus.ToLower() != "paid" && x.PaymentStatus != "Failed" && x.UserCompanyID == userDetail._id).ToList();
                                                if (userPackageLists != null && userPackageLists.Count > 0)
                                                {
                                                    foreach (var item in userPackageLists)
                                                    {
                                                        if (!string.IsNullOrEmpty(item._id))
                                                        {
                                                            // Removes each selected record from the collection
                                                            // with DeleteOne rather than setting IsDeleted, so
                                                            // the records cannot be recovered through the
                                                            // IsDeleted flag.
                                                            _userPackage.DeleteOne(x => x._id == item._id);
                                                        }
                                                    }
                                                }

                                                // Loads the company's inactive feature records. This
                                                // path cannot proceed without at least one.
                                                List<UserPackageFeature> userPackageFeatureLists = await _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == false && x.UserCompanyId == userDetail._id).ToListAsync();
                                                if (userPackageFeatureLists != null && userPackageFeatureLists.Count > 0)
                                                {
                                                    // Takes the most recently updated inactive feature
                                                    // record. Despite the variable name, it is an
                                                    // inactive record, and its used counters are carried
                                                    // over.
                                                    UserPackageFeature activeUserPackageFetaureDetail = userPackageFeatureLists.OrderByDescending(x => x.UpdatedDate).FirstOrDefault();
                                                    // With no inactive feature record, no customer,
                                                    // attach or subscribe call is made and nothing
                                                    // further is written. The cancellation and deletions
                                                    // above stay in effect.
                                                    if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                    {
                                                        // Same customer set-up as the in-place path: create
                                                        // a customer only if the company has none, then save
                                                        // the company.
                                                        if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                        {
                                                            string customerresultData = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                            userDetail.StripeCustomerID = customerresultData;
                                                            userDetail.IsActive = true;
                                                            userDetail.UpdatedBy = userDetail._id;
                                                            userDetail.UpdatedDate = DateTime.Now;
                                                            _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                        }

                                                        userDetail.IsActive = true;
                                                        userDetail.UpdatedBy = userDetail._id;
                                                        userDetail.UpdatedDate = DateTime.Now;
                                                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                                        // The attach id is stored on the payment record.
                                                        // Unlike the in-place path, an empty attach id does
                                                        // not stop this path.
                                                        string customerAttachID = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodsData);
                                                        await ChangeDefaultPayment(userDetail.StripeCustomerID);

                                                        var customerresultPriceID = PackagePriceDetail.PriceID;
                                                        // Same subscription call as the in-place path, using
                                                        // the price's PriceID and the dto's auto-renewal
                                                        // flag.
                                                        SubscriptionscustomerResponse result = await SubscriptionsCustomer(userDetail.StripeCustomerID, customerresultPriceID, userPackage.Isautorenewal, paymentMethodsData);
                                                        // Only the subscription id and the latest invoice id
                                                        // are required here. If either is empty, nothing is
                                                        // written to payment or package records.
                                                        if (!string.IsNullOrEmpty(result.subscriptionserviceId) && !string.IsNullOrEmpty(result.SubscriptionsLatestInvoiceId))
                                                        {
                                                            // Marks the payment done and stores the ids, exactly
                                                            // as in the in-place path.
                                                            userPackagePaymentDetail.StripePaymentMethodsID = paymentMethodsData;
                                                            userPackagePaymentDetail.StripeCustomerAttachID = customerAttachID;
                                                            userPackagePaymentDetail.SubscriptionsID = result.subscriptionserviceId;
                                                            userPackagePaymentDetail.SubscriptionsLatestInvoiceId = result.SubscriptionsLatestInvoiceId;
                                                            userPackagePaymentDetail.UpdatedDate = DateTime.Now;
                                                            userPackagePaymentDetail.IsPaymentDone = true;
                                                            userPackagePaymentDetail.UpdatedBy = userDetail._id;
                                                            _userPackagePayment.ReplaceOne(m => m._id == userPackagePaymentDetail._id, userPackagePaymentDetail);

                                                            // The new package starts at the current time, not at
                                                            // midnight. For example, now = 10 Mar 14:30 gives a
                                                            // monthly end of 9 Apr 14:30.
                                                            var newdatestart = DateTime.Now;
                                                            var newdateend = newdatestart.AddMonths(1).AddDays(-1);
                                                            // IsMonthly was set from the price record, so inside
                                                            // the monthly branch this is false and the one-month
                                                            // end stays. The yearly end (9 Mar of the next year
                                                            // in the example) is applied only in the yearly
                                                            // branch's copy of this code.
                                                            if (userPackage.IsMonthly == false)
                                                            {
                                                                newdateend = newdatestart.AddYears(1).AddDays(-1);
                                                            }

                                                            // Fills the result object itself, so the object that
                                                            // is inserted is the one returned.
                                                            retval.SystemPackageId = systemPackageDetail._id;
                                                            retval.SystemPackagePriceId = PackagePriceDetail._id;
                                                            retval.UserCompanyID = userDetail._id;
                                                            retval.StartDate = newdatestart;
                                                            retval.EndDate = newdateend;
                                                            // StripeSubscriptionId is taken from the request,
                                                            // not from the subscription result. The result's id
                                                            // is stored on the payment record instead.
                                                            retval.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                            // The new package is active right away and marked
                                                            // "Paid", so it is excluded from the unpaid cleanup
                                                            // that later purchases run.
                                                            retval.IsActive = true;
                                                            retval.IsLocked = userPackage.IsLocked;
                                                            retval.IsMonthly = PackagePriceDetail.IsMonthly;
                                                            retval.Price = PackagePriceDetail.Price;
                                                            retval.MonthCount = userPackage.MonthCount;
                                                            retval.PaymentStatus = "Paid";
                                                            retval.IsDeleted = false;
                                                            retval.CreatedBy = userDetail._id;
                                                            retval.UpdatedBy = userDetail._id;
                                                            retval.CreatedDate = DateTime.Now;
                                                            retval.UpdatedDate = DateTime.Now;
                                                            retval.Isautorenewal = userPackage.Isautorenewal;
                                                            retval.IsWeb = userPackage.IsWeb;
                                                            // Links the package to the payment record completed
                                                            // above.
                                                            retval.UserPackagePaymentID = userPackagePaymentDetail._id;

                                                            // The check below uses _id after this insert, so the
                                                            // feature record and the metadata depend on the
                                                            // insert having given retval an _id.
                                                            _userPackage.InsertOne(retval);

                                                            // If retval has no _id, the feature record and
                                                            // metadata are skipped, but the auto-renewal
                                                            // notification check at the end still runs.
                                                            if (retval != null && !string.IsNullOrEmpty(retval._id))
                                                            {
                                                                // Passes the new package to
                                                                // UserPackageMonthAndYearEntry before the feature
                                                                // record is written. The returned flag does not
                                                                // affect anything below.
                                                                bool userpackagemonthandyear = UserPackageMonthAndYearEntry(retval);
                                                                // Builds the feature record from the purchased
                                                                // package's limits, with used counters taken from
                                                                // the latest inactive feature record.
                                                                UserPackageFeature userPackageFeature = new UserPackageFeature();

                                                                userPackageFeature.UserPackageId = retval._id;
                                                                userPackageFeature.SystemPackageId = retval.SystemPackageId;
                                                                userPackageFeature.UserCompanyId = userDetail._id;
                                                                userPackageFeature.IsActive = retval.IsActive;
                                                                userPackageFeature.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                                userPackageFeature.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                                // Carrying usage over means a customer who moves to
                                                                // a new package keeps the consumption already
                                                                // recorded.
                                                                userPackageFeature.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                                userPackageFeature.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                                userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                                userPackageFeature.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                                userPackageFeature.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                                userPackageFeature.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                                userPackageFeature.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                                userPackageFeature.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                                userPackageFeature.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                                userPackageFeature.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                                userPackageFeature.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                                userPackageFeature.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                                userPackageFeature.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                                userPackageFeature.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                                userPackageFeature.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                                userPackageFeature.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                                userPackageFeature.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                                userPackageFeature.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                                userPackageFeature.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                                userPackageFeature.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                                userPackageFeature.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                                userPackageFeature.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                                userPackageFeature.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                                userPackageFeature.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                                userPackageFeature.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                                userPackageFeature.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                                userPackageFeature.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                                userPackageFeature.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                                userPackageFeature.IsDeleted = false;
                                                                userPackageFeature.CreatedBy = userDetail._id;
                                                                userPackageFeature.UpdatedBy = userDetail._id;
                                                                userPackageFeature.CreatedDate = DateTime.Now;
                                                                userPackageFeature.UpdatedDate = DateTime.Now;
                                                                userPackageFeature.IsWeb = systemPackageDetail.IsWeb;

                                                                // A new feature record is inserted. No existing
                                                                // feature record is changed here.
                                                                _userPackageFeature.InsertOne(userPackageFeature);

                                                                // Tags the new subscription with the new package id,
                                                                // which exists only after the insert above.
                                                                await SubscriptionsMetaDataAdd(result.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, retval._id, userPackage.SystemPackageId);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Yearly branch. Unlike the monthly one, the target
                                            // period starts today. For example, now = 10 Mar 14:30
                                            // gives currentdate 10 Mar 14:30 and lastdate 9 Mar of
                                            // the next year at 14:30.
                                            var currentdate = DateTime.Now;
                                            var lastdate = currentdate.AddYears(1).AddDays(-1);
                                            // Whole-day bounds for the query. In the example,
                                            // starts after 9 Mar 00:00 and ends before 10 Mar of
                                            // the next year at 00:00 qualify.
                                            var preStartDate = System.Convert.ToDateTime(currentdate).Date.AddDays(-1).Date;
                                            var nextEndDate = System.Convert.ToDateTime(lastdate).Date.AddDays(1).Date;

                                            // Finds an unlocked package of the company that lies
                                            // inside the coming year. The first match returned by
                                            // the driver is used.
                                            var userPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userDetail._id && x.StartDate > preStartDate && x.EndDate < nextEndDate).FirstOrDefault();

                                            // Stays empty, and so sends the flow to the
                                            // fresh-package path, unless the exact-date check
                                            // below loads a system package.
                                            SystemPackage packageCurrentDetail = new SystemPackage();
                                            if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                            {
                                                // Both dates must equal the yearly bounds before the
                                                // matched package's system package is loaded.
                                                if (userPackageDetail.StartDate.Date == currentdate && userPackageDetail.EndDate.Date == lastdate)
                                                {
                                                    packageCurrentDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackageDetail.SystemPackageId).FirstOrDefault();
                                                }
                                            }
                                            // The same choice as in the monthly branch: a
                                            // non-default package in the exact period is upgraded
                                            // in place, and anything else creates a new package.
                                            if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id) && packageCurrentDetail != null && !string.IsNullOrEmpty(packageCurrentDetail._id) && packageCurrentDetail.IsDefault == false)
                                            {
                                                // The active package, whose feature record provides
                                                // the used counters to carry over.
                                                UserPackage activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                                UserPackageFeature activeUserPackageFetaureDetail = new UserPackageFeature();
                                                if (activeUserPackageDetail != null && !string.IsNullOrEmpty(activeUserPackageDetail._id))
                                                {
                                                    // Feature record of the active package. Its *Used
                                                    // values go into the new feature record.
                                                    activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userDetail._id && x.UserPackageId == activeUserPackageDetail._id).FirstOrDefault();
                                                    // Without it, nothing is charged or written on this
                                                    // path and the result stays empty.
                                                    if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                    {
                                                        // Called with the company id before the customer,
                                                        // attach and subscribe calls. Its return value is
                                                        // not checked.
                                                        bool subscriptionscancelRes = await SubscriptionsCancel(userDetail._id);
                                                        // Creates and saves a payment customer only when the
                                                        // company has none, because the attach and subscribe
                                                        // calls need its id.
                                                        if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                        {
                                                            string customerresultData = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                            userDetail.StripeCustomerID = customerresultData;
                                                            userDetail.IsActive = true;
                                                            userDetail.UpdatedBy = userDetail._id;
                                                            userDetail.UpdatedDate = DateTime.Now;
                                                            _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                        }

                                                        // Saves the company again to refresh IsActive and
                                                        // the update audit fields.
                                                        userDetail.IsActive = true;
                                                        userDetail.UpdatedBy = userDetail._id;
                                                        userDetail.UpdatedDate = DateTime.Now;
                                                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                        // Attach, then make default, then subscribe: the
                                                        // same order as the monthly in-place path.
                                                        string customerAttachID = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodsData);
                                                        await ChangeDefaultPayment(userDetail.StripeCustomerID);
                                                        var customerresultPriceID = PackagePriceDetail.PriceID;
                                                        SubscriptionscustomerResponse result = await SubscriptionsCustomer(userDetail.StripeCustomerID, customerresultPriceID, userPackage.Isautorenewal, paymentMethodsData);

                                                        // All three ids are required. A missing one leaves
                                                        // the payment unpaid and the matched package
                                                        // unchanged.
                                                        if (!string.IsNullOrEmpty(customerAttachID) && !string.IsNullOrEmpty(result.subscriptionserviceId) && !string.IsNullOrEmpty(result.SubscriptionsLatestInvoiceId))
                                                        {
                                                            // Stores the returned ids and marks the payment done
                                                            // so it cannot be matched again.
                                                            userPackagePaymentDetail.StripePaymentMethodsID = paymentMethodsData;
                                                            userPackagePaymentDetail.StripeCustomerAttachID = customerAttachID;
                                                            userPackagePaymentDetail.SubscriptionsID = result.subscriptionserviceId;
                                                            userPackagePaymentDetail.SubscriptionsLatestInvoiceId = result.SubscriptionsLatestInvoiceId;
                                                            userPackagePaymentDetail.UpdatedDate = DateTime.Now;
                                                            userPackagePaymentDetail.IsPaymentDone = true;
                                                            userPackagePaymentDetail.UpdatedBy = userDetail._id;
                                                            _userPackagePayment.ReplaceOne(m => m._id == userPackagePaymentDetail._id, userPackagePaymentDetail);

                                                            // Same rewrite as the monthly in-place path, but
                                                            // SystemPackageId and IsMonthly come from the
                                                            // looked-up records instead of the dto. The values
                                                            // are the same.
                                                            userPackageDetail.SystemPackageId = systemPackageDetail._id;
                                                            userPackageDetail.SystemPackagePriceId = PackagePriceDetail._id;
                                                            userPackageDetail.IsMonthly = PackagePriceDetail.IsMonthly;
                                                            userPackageDetail.IsActive = true;
                                                            userPackageDetail.IsLocked = userPackage.IsLocked;
                                                            userPackageDetail.PaymentStatus = "Paid";
                                                            userPackageDetail.Price = PackagePriceDetail.Price;
                                                            userPackageDetail.MonthCount = userPackage.MonthCount;
                                                            userPackageDetail.UserPackagePaymentID = userPackagePaymentDetail._id;
                                                            userPackageDetail.UpdatedBy = userDetail._id;
                                                            userPackageDetail.UpdatedDate = DateTime.Now;
                                                            // The whole document is replaced by _id with the
                                                            // in-memory copy.
                                                            _userPackage.ReplaceOne(m => m._id == userPackageDetail._id, userPackageDetail);

                                                            // Returns the rewritten package. Its stored
                                                            // Isautorenewal decides whether the expiry
                                                            // notification is created.
                                                            retval = userPackageDetail;

                                                            // New feature record: limits from the purchased
                                                            // package, used counters from the active package's
                                                            // feature record.
                                                            UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                            userPackageFeature.UserPackageId = userPackageDetail._id;
                                                            userPackageFeature.SystemPackageId = userPackageDetail.SystemPackageId;
                                                            userPackageFeature.UserCompanyId = userDetail._id;
                                                            userPackageFeature.IsActive = userPackageDetail.IsActive;
                                                            userPackageFeature.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                            userPackageFeature.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                            // Used counters are carried over field by field so
                                                            // consumption is not reset by the upgrade.
                                                            userPackageFeature.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                            userPackageFeature.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                            userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                            userPackageFeature.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                            userPackageFeature.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                            userPackageFeature.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                            userPackageFeature.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                            userPackageFeature.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                            userPackageFeature.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                            userPackageFeature.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                            userPackageFeature.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                            userPackageFeature.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                            userPackageFeature.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                            userPackageFeature.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                            userPackageFeature.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                            userPackageFeature.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                            userPackageFeature.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                            userPackageFeature.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                            userPackageFeature.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                            userPackageFeature.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                            userPackageFeature.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                            userPackageFeature.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                            userPackageFeature.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                            userPackageFeature.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                            userPackageFeature.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                            userPackageFeature.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                            userPackageFeature.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                            userPackageFeature.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                            userPackageFeature.IsDeleted = false;
                                                            userPackageFeature.CreatedBy = userDetail._id;
                                                            userPackageFeature.UpdatedBy = userDetail._id;
                                                            userPackageFeature.CreatedDate = DateTime.Now;
                                                            userPackageFeature.UpdatedDate = DateTime.Now;
                                                            userPackageFeature.IsWeb = systemPackageDetail.IsWeb;


                                                            // Inserted next to the previous feature record,
                                                            // which stays as it was.
                                                            _userPackageFeature.InsertOne(userPackageFeature);

                                                            // Links the subscription to this package after the
                                                            // payment, package and feature writes.
                                                            await SubscriptionsMetaDataAdd(result.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, retval._id, userPackage.SystemPackageId);

                                                            // Reloads every unlocked package so the next yearly
                                                            // period can follow the latest start date.
                                                            List<UserPackage> userPackageLists = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userDetail._id).ToList();
                                                            if (userPackageLists != null && userPackageLists.Count > 0)
                                                            {
                                                                // The latest StartDate decides where the queued year
                                                                // begins.
                                                                UserPackage userPackageDetailss = userPackageLists.OrderByDescending(x => x.StartDate).FirstOrDefault();
                                                                if (userPackageDetailss != null && !string.IsNullOrEmpty(userPackageDetailss._id))
                                                                {
                                                                    // If the latest start is 10 Mar, the queued record
                                                                    // runs from 10 Mar of the next year to 9 Mar of the
                                                                    // year after.
                                                                    DateTime newdatestart = userPackageDetailss.StartDate.AddYears(1);
                                                                    DateTime newdateend = newdatestart.AddYears(1).AddDays(-1);

                                                                    // An inactive, unpaid "Not OverDue" record with no
                                                                    // subscription or payment id. A later fresh-package
                                                                    // purchase deletes it.
                                                                    UserPackage userPackageInsert = new UserPackage();
                                                                    userPackageInsert.SystemPackageId = systemPackageDetail._id;
                                                                    userPackageInsert.SystemPackagePriceId = PackagePriceDetail._id;
                                                                    userPackageInsert.UserCompanyID = userDetail._id;
                                                                    userPackageInsert.StartDate = newdatestart;
                                                                    userPackageInsert.EndDate = newdateend;
                                                                    userPackageInsert.StripeSubscriptionId = "";
                                                                    userPackageInsert.IsActive = false;
                                                                    userPackageInsert.IsLocked = userPackage.IsLocked;
                                                                    userPackageInsert.IsMonthly = PackagePriceDetail.IsMonthly;
                                                                    userPackageInsert.Price = PackagePriceDetail.Price;
                                                                    userPackageInsert.MonthCount = userPackage.MonthCount;
                                                                    userPackageInsert.PaymentStatus = "Not OverDue";
                                                                    userPackageInsert.IsDeleted = false;
                                                                    userPackageInsert.CreatedBy = userDetail._id;
                                                                    userPackageInsert.UpdatedBy = userDetail._id;
                                                                    userPackageInsert.CreatedDate = DateTime.Now;
                                                                    userPackageInsert.UpdatedDate = DateTime.Now;
                                                                    userPackageInsert.Isautorenewal = userPackage.Isautorenewal;
                                                                    userPackageInsert.IsWeb = userPackage.IsWeb;
                                                                    userPackageInsert.UserPackagePaymentID = "";

                                                                    // retval is not reassigned, so the method still
                                                                    // returns the rewritten package.
                                                                    _userPackage.InsertOne(userPackageInsert);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Fresh-package path for yearly prices, used when no
                                                // exact non-default package fills the coming year.
                                                UserPackage activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                                if (activeUserPackageDetail != null && !string.IsNullOrEmpty(activeUserPackageDetail._id))
                                                {
                                                    // Cancels only when an active package exists.
                                                    bool subscriptionscancelRes = await SubscriptionsCancel(userDetail._id);
                                                }

                                                // Same cleanup rule as the monthly branch: unlocked
                                                // packages whose status is neither "paid" in any
                                                // case nor exactly "Failed" are selected.
                                                List<UserPackage> userPackageLists = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.PaymentStatus.ToLower() != "paid" && x.PaymentStatus != "Failed" && x.UserCompanyID == userDetail._id).ToList();
                                                if (userPackageLists != null && userPackageLists.Count > 0)
                                                {
                                                    foreach (var itemUserPackage in userPackageLists)
                                                    {
                                                        if (!string.IsNullOrEmpty(itemUserPackage._id))
                                                        {
                                                            // Deleted outright, not soft-deleted.
                                                            _userPackage.DeleteOne(x => x._id == itemUserPackage._id);
                                                        }
                                                    }
                                                }

                                                // The latest inactive feature record supplies the
                                                // carried-over counters. Without one, nothing below
                                                // runs.
                                                List<UserPackageFeature> userPackageFeatureLists = await _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == false && x.UserCompanyId == userDetail._id).ToListAsync();
                                                if (userPackageFeatureLists != null && userPackageFeatureLists.Count > 0)
                                                {
                                                    // Chosen by the most recent UpdatedDate among
                                                    // inactive feature records.
                                                    UserPackageFeature activeUserPackageFetaureDetail = userPackageFeatureLists.OrderByDescending(x => x.UpdatedDate).FirstOrDefault();
                                                    if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                    {
                                                        // Customer set-up and company save, as in the other
                                                        // paths.
                                                        if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                        {
                                                            string customerresultData = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                            userDetail.StripeCustomerID = customerresultData;
                                                            userDetail.IsActive = true;
                                                            userDetail.UpdatedBy = userDetail._id;
                                                            userDetail.UpdatedDate = DateTime.Now;
                                                            _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                        }

                                                        userDetail.IsActive = true;
                                                        userDetail.UpdatedBy = userDetail._id;
                                                        userDetail.UpdatedDate = DateTime.Now;
                                                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                                        // Attach, then make default. An empty attach id does
                                                        // not block this path.
                                                        string customerAttachID = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodsData);
                                                        await ChangeDefaultPayment(userDetail.StripeCustomerID);

                                                        var customerresultPriceID = PackagePriceDetail.PriceID;
                                                        SubscriptionscustomerResponse result = await SubscriptionsCustomer(userDetail.StripeCustomerID, customerresultPriceID, userPackage.Isautorenewal, paymentMethodsData);
                                                        // Requires only the subscription id and the latest
                                                        // invoice id, as in the monthly fresh-package path.
                                                        if (!string.IsNullOrEmpty(result.subscriptionserviceId) && !string.IsNullOrEmpty(result.SubscriptionsLatestInvoiceId))
                                                        {
                                                            // Marks the payment done with the returned ids.
                                                            userPackagePaymentDetail.StripePaymentMethodsID = paymentMethodsData;
                                                            userPackagePaymentDetail.StripeCustomerAttachID = customerAttachID;
                                                            userPackagePaymentDetail.SubscriptionsID = result.subscriptionserviceId;
                                                            userPackagePaymentDetail.SubscriptionsLatestInvoiceId = result.SubscriptionsLatestInvoiceId;
                                                            userPackagePaymentDetail.UpdatedDate = DateTime.Now;
                                                            userPackagePaymentDetail.IsPaymentDone = true;
                                                            userPackagePaymentDetail.UpdatedBy = userDetail._id;
                                                            _userPackagePayment.ReplaceOne(m => m._id == userPackagePaymentDetail._id, userPackagePaymentDetail);

                                                            // Starts now. Because IsMonthly is false in this
                                                            // branch, the one-year end below always applies: 10
                                                            // Mar 14:30 ends on 9 Mar of the next year at 14:30.
                                                            var newdatestart = DateTime.Now;
                                                            var newdateend = newdatestart.AddMonths(1).AddDays(-1);
                                                            if (userPackage.IsMonthly == false)
                                                            {
                                                                newdateend = newdatestart.AddYears(1).AddDays(-1);
                                                            }

                                                            // The result object becomes the new active, paid
                                                            // package and is inserted as it is.
                                                            retval.SystemPackageId = systemPackageDetail._id;
                                                            retval.SystemPackagePriceId = PackagePriceDetail._id;
                                                            retval.UserCompanyID = userDetail._id;
                                                            retval.StartDate = newdatestart;
                                                            retval.EndDate = newdateend;
                                                            retval.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                            retval.IsActive = true;
                                                            retval.IsLocked = userPackage.IsLocked;
                                                            retval.IsMonthly = PackagePriceDetail.IsMonthly;
                                                            retval.Price = PackagePriceDetail.Price;
                                                            retval.MonthCount = userPackage.MonthCount;
                                                            retval.PaymentStatus = "Paid";
                                                            retval.IsDeleted = false;
                                                            retval.CreatedBy = userDetail._id;
                                                            retval.UpdatedBy = userDetail._id;
                                                            retval.CreatedDate = DateTime.Now;
                                                            retval.UpdatedDate = DateTime.Now;
                                                            retval.Isautorenewal = userPackage.Isautorenewal;
                                                            retval.IsWeb = userPackage.IsWeb;
                                                            retval.UserPackagePaymentID = userPackagePaymentDetail._id;
                                                            // The _id check below depends on this insert giving
                                                            // retval an _id.
                                                            _userPackage.InsertOne(retval);

                                                            // Skips the feature record and metadata when no _id
                                                            // is present.
                                                            if (retval != null && !string.IsNullOrEmpty(retval._id))
                                                            {
                                                                // Passes the new package to
                                                                // UserPackageMonthAndYearEntry before the feature
                                                                // record is written. The returned flag is ignored.
                                                                bool userpackagemonthandyear = UserPackageMonthAndYearEntry(retval);
                                                                // Limits come from the purchased package and usage
                                                                // from the latest inactive feature record.
                                                                UserPackageFeature userPackageFeature = new UserPackageFeature();

                                                                userPackageFeature.UserPackageId = retval._id;
                                                                userPackageFeature.SystemPackageId = retval.SystemPackageId;
                                                                userPackageFeature.UserCompanyId = userDetail._id;
                                                                userPackageFeature.IsActive = retval.IsActive;
                                                                userPackageFeature.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                                userPackageFeature.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                                userPackageFeature.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                                userPackageFeature.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                                userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                                // This value is overwritten further down in this
                                                                // block by the system package's BulkQrCodeCount, so
                                                                // the stored limit matches the other paths.
                                                                userPackageFeature.BulkQrCodeCount = activeUserPackageFetaureDetail.BulkQrCodeCount;
                                                                userPackageFeature.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                                userPackageFeature.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                                userPackageFeature.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                                userPackageFeature.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                                userPackageFeature.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                                userPackageFeature.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                                userPackageFeature.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                                userPackageFeature.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                                userPackageFeature.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                                userPackageFeature.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                                userPackageFeature.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                                userPackageFeature.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                                userPackageFeature.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                                userPackageFeature.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                                userPackageFeature.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                                userPackageFeature.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                                userPackageFeature.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                                userPackageFeature.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                                userPackageFeature.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                                userPackageFeature.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                                userPackageFeature.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                                userPackageFeature.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                                userPackageFeature.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                                userPackageFeature.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                                // Replaces the BulkQrCodeCount set above with the
                                                                // system package's value before the insert.
                                                                userPackageFeature.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                                userPackageFeature.IsDeleted = false;
                                                                userPackageFeature.CreatedBy = userDetail._id;
                                                                userPackageFeature.UpdatedBy = userDetail._id;
                                                                userPackageFeature.CreatedDate = DateTime.Now;
                                                                userPackageFeature.UpdatedDate = DateTime.Now;
                                                                userPackageFeature.IsWeb = systemPackageDetail.IsWeb;

                                                                // Inserts the new feature record. Older feature
                                                                // records are left as they are.
                                                                _userPackageFeature.InsertOne(userPackageFeature);

                                                                // Tags the subscription with the new package id.
                                                                await SubscriptionsMetaDataAdd(result.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, retval._id, userPackage.SystemPackageId);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        // Runs after either branch. It has an effect only when a
                                        // package record was produced and carries an _id.
                                        if (retval != null && !string.IsNullOrEmpty(retval._id))
                                        {
                                            // Only packages without auto-renewal get an expiry
                                            // notification. On the in-place paths this flag is the
                                            // stored value of the updated record.
                                            if (retval.Isautorenewal == false)
                                            {
                                                // The notification falls due the day after the
                                                // package ends, keeping the time of day. For
                                                // example, EndDate 9 Apr 14:30 gives 10 Apr 14:30.
                                                var lastdate = retval.EndDate.AddDays(1);
                                                // Only Year, Month and Day of this offset are read,
                                                // so the date of lastdate is what carries through.
                                                var convertedDateServer = new DateTimeOffset(lastdate);
                                                // Midnight of that day. In the example this is 10
                                                // Apr 00:00.
                                                var newNotificationDate = new System.DateTime(convertedDateServer.Year, convertedDateServer.Month, convertedDateServer.Day);
                                                // Marks the midnight value as UTC so the conversion
                                                // below treats it as a UTC instant.
                                                newNotificationDate = System.DateTime.SpecifyKind(newNotificationDate, DateTimeKind.Utc);
                                                // Despite its name, this is the server's local time
                                                // zone.
                                                TimeZoneInfo cstZone = TimeZoneInfo.Local;
                                                // Converts UTC midnight to server-local time. On a
                                                // server at UTC+2, 10 Apr 00:00 UTC becomes 10 Apr
                                                // 02:00 +02:00.
                                                DateTimeOffset servertime = TimeZoneInfo.ConvertTime(newNotificationDate, cstZone);
                                                // The converted offset is what gets stored as the
                                                // notification's server time.
                                                convertedDateServer = servertime;

                                                // The notification targets the package by id with
                                                // target type "USER_PACKAGE" and starts unread and
                                                // unsent.
                                                Notification notification = new Notification();
                                                notification.UserCompanyID = userDetail._id;
                                                notification.Title = "User Package Expired";
                                                // Uses the purchased system package's name, also on
                                                // the in-place paths.
                                                notification.Description = "Your Scan To Tell subscription " + systemPackageDetail.PackageName + " is expired.";
                                                // Expiry is the package end, while the notification
                                                // and sent dates are the following day's local
                                                // value, lastdate.
                                                notification.NotificationExpiryDate = retval.EndDate;
                                                notification.NotificationDate = lastdate;
                                                notification.NotificationSentDate = lastdate;
                                                notification.TargetID = retval._id;
                                                notification.TargetType = "USER_PACKAGE";
                                                notification.IsDeleted = false;
                                                notification.CreatedBy = userDetail._id;
                                                notification.UpdatedBy = userDetail._id;
                                                notification.CreatedDate = DateTime.Now;
                                                notification.UpdatedDate = DateTime.Now;
                                                notification.IsRead = false;
                                                notification.IsSent = false;
                                                // Stores the converted local-zone offset next to the
                                                // plain DateTime fields.
                                                notification.NotificationServerDateTime = convertedDateServer;
                                                // Written last, after every payment and package
                                                // change, so a failure here leaves those changes in
                                                // place.
                                                _notification.InsertOne(notification);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception replaces even a fully built result with a blank one. Records and
                // payment calls completed before the exception are not rolled back.
                retval = new UserPackage();
            }
            // The caller receives either the created or updated package or a blank object with no
            // _id.
            return retval;
        }
    }
}
