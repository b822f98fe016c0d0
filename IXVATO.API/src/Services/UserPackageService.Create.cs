/*
 * Creates or switches a company's subscription package and returns the package that ends up paid.
 * It checks the requested system package, price and company, then creates a payment method, then
 * splits on the price record's monthly flag into a month branch and a year branch. Each branch
 * updates an existing unlocked package that already fills the coming period, provided that
 * package's system package is not a default one. Otherwise it cancels current subscriptions,
 * deletes unpaid package rows and inserts a fresh paid package. Both paths run the same call
 * order: customer, attach, default, subscribe, payment row, package, feature row, metadata.
 * Packages that do not auto-renew also get an expiry notification, and any exception returns a
 * fresh, unsaved package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        #region create User Package
        /// <summary>
        /// The result is the package that is now paid. In the update paths it is the existing row
        /// after replacement, and in the new-package paths it is the newly inserted row. Every
        /// failed check, and every exception, returns a newly constructed UserPackage that was
        /// never saved. The dto passed in is also changed: its IsMonthly is overwritten from the
        /// price record, so callers that reuse the dto see the price's billing period rather than
        /// what they sent.
        /// </summary>
        public async Task<UserPackage> CreateUserPackage(UserPackageDto userPackage)
        {
            // Starts as an unsaved object so that every early exit through the nested checks still
            // returns a non-null package. The new-package paths fill in and insert this same
            // instance. The update paths instead point retval at the loaded row they replaced. The
            // notification step at the end reads whichever object retval refers to by then.
            UserPackage? retval = new UserPackage();
            // One try block wraps the whole flow, so a failure in any database or payment call
            // lands in the catch. Writes and payment calls made before the failure stay in place:
            // customer records, deleted package rows and inserted payment or feature rows remain,
            // even though the caller receives an empty package.
            try
            {
                // A null dto or an empty company id skips everything and returns the initial
                // package. The three lookups that follow each require a record that is not
                // soft-deleted and has a non-empty _id. They are checked in order: system package,
                // then price, then company. The first one missing ends the flow without any
                // payment call.
                if (userPackage != null && !string.IsNullOrEmpty(userPackage.UserCompanyID))
                {
                    // The requested system package is the source of every feature limit and on/off
                    // switch copied into the new feature row. Its PackageName is also used in the
                    // expiry notification text at the end.
                    SystemPackage? systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackageId).FirstOrDefaultAsync();
                    if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                    {
                        // The price record is matched by SystemPackagePriceId alone. Its IsMonthly
                        // decides which branch runs, its Price is stored on the package, and its
                        // PriceID is what the subscription call subscribes the customer to.
                        SystemPackagePrice? PackagePriceDetail = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackagePriceId).FirstOrDefaultAsync();
                        if (PackagePriceDetail != null && !string.IsNullOrEmpty(PackagePriceDetail._id))
                        {
                            // The company is read synchronously. Its StripeCustomerID, Email and
                            // Name feed the payment calls, and its _id becomes the owner and
                            // updater recorded on most rows written below.
                            UserCompany userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userPackage.UserCompanyID).FirstOrDefault();
                            if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                            {
                                // Turns the dto's card fields into a payment method. The returned
                                // id string is the single payment method used later for the attach
                                // call, the subscription call and the payment row's
                                // StripePaymentMethodsID. A null or empty result ends the flow
                                // here, returning the initial package with nothing written.
                                string paymentMethodsData = await CreatePaymentMethods(userPackage.type, userPackage.cardnumber, userPackage.cardexp_month, userPackage.cardexp_year, userPackage.cardcvc);
                                if (!string.IsNullOrEmpty(paymentMethodsData))
                                {
                                    // The price record's flag replaces the caller's. Both the
                                    // branch taken and every later copy of IsMonthly onto package
                                    // rows therefore follow the price, whatever the dto carried.
                                    userPackage.IsMonthly = PackagePriceDetail.IsMonthly;
                                    if (userPackage.IsMonthly)
                                    {
                                        // Builds the monthly window from now. lastDayOfMonth is
                                        // one month ahead minus one day, and it keeps the current
                                        // time of day. For example, at 14:00 on day 10 of a month,
                                        // lastDayOfMonth is 14:00 on day 9 of the next month.
                                        DateTime date = DateTime.Now;
                                        DateTime firstDayOfMonth = date;
                                        DateTime lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);
                                        // PreDate is midnight at the start of yesterday, and
                                        // NextDate is the midnight that follows lastDayOfMonth.
                                        // With the example above, the query below accepts packages
                                        // that start after midnight on day 9 of this month and end
                                        // before the midnight that begins day 10 of the next
                                        // month. Convert.ToDateTime on a DateTime returns the same
                                        // value.
                                        DateTime PreDate = Convert.ToDateTime(date).Date.AddDays(-1).Date;
                                        DateTime NextDate = Convert.ToDateTime(lastDayOfMonth).Date.AddDays(1).Date;
                                        // Looks for an unlocked, undeleted package of this company
                                        // that lies inside the window. This is a row already
                                        // covering the coming month, such as one created earlier
                                        // as a pending next period. FirstOrDefault takes whichever
                                        // matching row the server returns first if several
                                        // qualify.
                                        UserPackage? userPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userDetail._id && x.StartDate > PreDate && x.EndDate < NextDate).FirstOrDefault();
                                        // Placeholder system package. It is replaced only if the
                                        // boundary check below runs the lookup. If that lookup
                                        // finds nothing, the variable becomes null and the update
                                        // path is not taken.
                                        SystemPackage? olduserPackageDetail = new SystemPackage();
                                        if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                        {
                                            // The found row must line up with the computed window
                                            // on both ends. The date part of its StartDate is
                                            // compared with date, and the date part of its EndDate
                                            // with lastDayOfMonth. Only when both comparisons hold
                                            // is the system package it points to loaded.
                                            if (userPackageDetail.StartDate.Date == date && userPackageDetail.EndDate.Date == lastDayOfMonth)
                                            {
                                                olduserPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackageDetail.SystemPackageId).FirstOrDefault();
                                            }
                                        }
                                        // Update path. An in-window row exists, its system package
                                        // was loaded with an _id, and that package is not marked
                                        // default, so the existing row is updated in place instead
                                        // of inserting a new one. Every other outcome goes to the
                                        // new-package path in the else branch, including no row, a
                                        // boundary mismatch, a missing system package or a default
                                        // package.
                                        if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id) && olduserPackageDetail != null && !string.IsNullOrEmpty(olduserPackageDetail._id) && olduserPackageDetail.IsDefault == false)
                                        {
                                            // Finds the company's currently active package to
                                            // learn which usage counters to carry over. If there
                                            // is no active package, or no matching feature row for
                                            // it, this branch writes nothing and makes no payment
                                            // call. The method then returns the initial unsaved
                                            // package.
                                            UserPackage? activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                            UserPackageFeature? activeUserPackageFetaureDetail = new UserPackageFeature();
                                            if (activeUserPackageDetail != null && !string.IsNullOrEmpty(activeUserPackageDetail._id))
                                            {
                                                // The feature row is matched on company and active
                                                // package id, with no IsActive filter in this month
                                                // branch. Its *Used counters become the starting
                                                // usage of the feature row built below.
                                                activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == userPackage.UserCompanyID && x.UserPackageId == activeUserPackageDetail._id).FirstOrDefault();
                                                if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                {
                                                    // Cancels the company's existing subscriptions
                                                    // before the new one is created. This runs ahead of
                                                    // customer creation and attach, and the flow
                                                    // continues whatever flag comes back.
                                                    bool isCancelUserPackage = await SubscriptionsCancel(userDetail._id);
                                                    // A payment-provider customer is created only when
                                                    // the company has none yet. Its id is stored on the
                                                    // company and saved right away, because the attach,
                                                    // default and subscription calls below all take the
                                                    // customer id from userDetail.
                                                    if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                    {
                                                        string StripeCustomerID = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                        userDetail.StripeCustomerID = StripeCustomerID;
                                                        userDetail.IsActive = true;
                                                        userDetail.UpdatedDate = DateTime.Now;
                                                        userDetail.UpdatedBy = userPackage.UserCompanyID;
                                                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                    }

                                                    // The company is saved again in every case: it is
                                                    // marked active and stamped with the dto's company
                                                    // id as updater. When a customer was just created,
                                                    // this is a second write of the same document.
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    userDetail.UpdatedBy = userPackage.UserCompanyID;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                                    // Attaches the payment method created earlier to the
                                                    // customer. ChangeDefaultPayment then receives only
                                                    // the customer id, so it runs after the attach. The
                                                    // attach id returned here is stored on the payment
                                                    // row and is required for this path to continue.
                                                    string customerAttachID = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodsData);
                                                    await ChangeDefaultPayment(userDetail.StripeCustomerID);

                                                    // Subscribes the customer to the price record's
                                                    // PriceID, passing the dto's auto-renewal choice and
                                                    // the payment method id. The response carries the
                                                    // subscription id and the latest invoice id; both
                                                    // are persisted on the payment row, and the
                                                    // subscription id is also used for metadata.
                                                    string PackagePriceID = PackagePriceDetail.PriceID;
                                                    SubscriptionscustomerResponse SubscriptionsCustomerDetail = await SubscriptionsCustomer(userDetail.StripeCustomerID, PackagePriceID, userPackage.Isautorenewal, paymentMethodsData);
                                                    // The payment row and the package update happen only
                                                    // when all three ids are non-empty: attach,
                                                    // subscription and latest invoice. If any is
                                                    // missing, the subscription call has already run but
                                                    // nothing is recorded, and the initial package is
                                                    // returned.
                                                    if (!string.IsNullOrEmpty(customerAttachID) && !string.IsNullOrEmpty(SubscriptionsCustomerDetail.subscriptionserviceId) && !string.IsNullOrEmpty(SubscriptionsCustomerDetail.SubscriptionsLatestInvoiceId))
                                                    {
                                                        // Records the payment against the requested system
                                                        // package with IsPaymentDone set. It links the
                                                        // payment method, attach, subscription and invoice
                                                        // ids, so that the package row below can point at it
                                                        // through UserPackagePaymentID.
                                                        UserPackagePayment createPayment = new UserPackagePayment();
                                                        createPayment.SystemPackageID = userPackage.SystemPackageId;
                                                        createPayment.UserID = userDetail._id;
                                                        createPayment.IsPaymentDone = true;
                                                        createPayment.StripePaymentMethodsID = paymentMethodsData;
                                                        createPayment.StripeCustomerAttachID = customerAttachID;
                                                        createPayment.SubscriptionsID = SubscriptionsCustomerDetail.subscriptionserviceId;
                                                        createPayment.SubscriptionsLatestInvoiceId = SubscriptionsCustomerDetail.SubscriptionsLatestInvoiceId;
                                                        createPayment.CreatedBy = userDetail._id;
                                                        createPayment.UpdatedBy = userDetail._id;
                                                        createPayment.CreatedDate = DateTime.Now;
                                                        createPayment.UpdatedDate = DateTime.Now;
                                                        createPayment.IsDeleted = false;
                                                        _userPackagePayment.InsertOne(createPayment);

                                                        // Continues only once the insert has populated the
                                                        // payment's _id, because that id is written into the
                                                        // package as its payment link.
                                                        if (string.IsNullOrEmpty(createPayment._id) == false)
                                                        {
                                                            // Updates the existing in-window row instead of
                                                            // creating one. It keeps its dates and its
                                                            // SystemPackageId, and takes the price record's
                                                            // price, the paid status, the active flag and the
                                                            // new payment link. ReplaceOne writes the whole
                                                            // document, so every field of the loaded object is
                                                            // saved exactly as it now stands.
                                                            userPackageDetail.IsMonthly = userPackage.IsMonthly;
                                                            userPackageDetail.Price = PackagePriceDetail.Price;
                                                            userPackageDetail.IsActive = true;
                                                            userPackageDetail.PaymentStatus = "Paid";
                                                            userPackageDetail.UserPackagePaymentID = createPayment._id;
                                                            userPackageDetail.UpdatedBy = userDetail._id;
                                                            userPackageDetail.UpdatedDate = DateTime.Now;
                                                            _userPackage.ReplaceOne(m => m._id == userPackageDetail._id, userPackageDetail);
                                                            // From here on, retval is the updated row. Its _id
                                                            // and UserCompanyID feed the feature row and the
                                                            // metadata call below, and the expiry notification
                                                            // at the end.
                                                            retval = userPackageDetail;

                                                            // Builds a new feature row for the updated package.
                                                            // Limits and switches come from the requested system
                                                            // package, while each *Used counter is copied from
                                                            // the active package's feature row, so consumption
                                                            // carries over. For example, a StaticQrCodeCountUsed
                                                            // of 7 starts the new row at 7 against the new
                                                            // StaticQrCodeCount. SystemPackageId is the updated
                                                            // row's own value.
                                                            UserPackageFeature makeFeatureDetail = new UserPackageFeature();
                                                            makeFeatureDetail.UserPackageId = userPackageDetail._id;
                                                            makeFeatureDetail.SystemPackageId = userPackageDetail.SystemPackageId;
                                                            makeFeatureDetail.UserCompanyId = userDetail._id;
                                                            makeFeatureDetail.IsActive = userPackageDetail.IsActive;
                                                            makeFeatureDetail.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                            makeFeatureDetail.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                            makeFeatureDetail.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                            makeFeatureDetail.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                            makeFeatureDetail.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                            makeFeatureDetail.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                            makeFeatureDetail.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                            makeFeatureDetail.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                            makeFeatureDetail.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                            makeFeatureDetail.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                            makeFeatureDetail.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                            makeFeatureDetail.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                            makeFeatureDetail.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                            makeFeatureDetail.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                            makeFeatureDetail.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                            makeFeatureDetail.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                            makeFeatureDetail.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                            makeFeatureDetail.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                            makeFeatureDetail.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                            makeFeatureDetail.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                            makeFeatureDetail.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                            makeFeatureDetail.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                            makeFeatureDetail.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                            makeFeatureDetail.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                            makeFeatureDetail.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                            makeFeatureDetail.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                            makeFeatureDetail.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                            makeFeatureDetail.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                            makeFeatureDetail.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                            makeFeatureDetail.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                            makeFeatureDetail.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                            makeFeatureDetail.IsDeleted = false;
                                                            // CreatedBy and UpdatedBy read retval, which here is
                                                            // the updated package, so they hold that package's
                                                            // company id.
                                                            makeFeatureDetail.CreatedBy = retval.UserCompanyID;
                                                            makeFeatureDetail.UpdatedBy = retval.UserCompanyID;
                                                            makeFeatureDetail.CreatedDate = DateTime.Now;
                                                            makeFeatureDetail.UpdatedDate = DateTime.Now;
                                                            makeFeatureDetail.IsWeb = systemPackageDetail.IsWeb;
                                                            // The new feature row is added next to the active
                                                            // package's feature row; this method does not modify
                                                            // or deactivate the older row.
                                                            _userPackageFeature.InsertOne(makeFeatureDetail);

                                                            // Runs only after the package has an _id, because
                                                            // that id is sent to be attached as subscription
                                                            // metadata together with the subscription, customer,
                                                            // company and system package ids.
                                                            string addSubscriptionsMetaData = await SubscriptionsMetaDataAdd(SubscriptionsCustomerDetail.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, retval._id, userPackage.SystemPackageId);
                                                            // Re-reads every unlocked, undeleted package of the
                                                            // company, including the row just updated. The one
                                                            // with the latest StartDate becomes the base for a
                                                            // pending next period.
                                                            List<UserPackage> makeNewPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userPackage.UserCompanyID).ToList();
                                                            if (makeNewPackage != null && makeNewPackage.Count > 0)
                                                            {
                                                                UserPackage? lastDateuserPackage = makeNewPackage.OrderByDescending(x => x.StartDate).FirstOrDefault();
                                                                if (lastDateuserPackage != null && !string.IsNullOrEmpty(lastDateuserPackage._id))
                                                                {
                                                                    // The next period starts one month after the latest
                                                                    // start and ends one month later minus a day. A
                                                                    // latest start on day 10 gives a row running from
                                                                    // day 10 of the next month to day 9 of the month
                                                                    // after. AddMonths clamps to month length, so a
                                                                    // start on day 31 followed by a 30-day month gives
                                                                    // day 30.
                                                                    DateTime startDate = lastDateuserPackage.StartDate;
                                                                    DateTime nextStartDate = startDate.AddMonths(1);
                                                                    DateTime nextEndDate = nextStartDate.AddMonths(1).AddDays(-1);

                                                                    // The pending row copies the package, price, lock,
                                                                    // billing, renewal and web settings of the latest
                                                                    // row. It starts inactive, with empty subscription
                                                                    // and payment links and status "Not OverDue". A
                                                                    // later run of the new-package path deletes rows
                                                                    // like this one, since that status is neither paid
                                                                    // nor Failed.
                                                                    UserPackage addNewUserPackage = new UserPackage();
                                                                    addNewUserPackage.SystemPackageId = lastDateuserPackage.SystemPackageId;
                                                                    addNewUserPackage.SystemPackagePriceId = lastDateuserPackage.SystemPackagePriceId;
                                                                    addNewUserPackage.UserCompanyID = lastDateuserPackage.UserCompanyID;
                                                                    addNewUserPackage.StartDate = nextStartDate;
                                                                    addNewUserPackage.EndDate = nextEndDate;
                                                                    addNewUserPackage.StripeSubscriptionId = "";
                                                                    addNewUserPackage.IsActive = false;
                                                                    addNewUserPackage.IsLocked = lastDateuserPackage.IsLocked;
                                                                    addNewUserPackage.IsMonthly = lastDateuserPackage.IsMonthly;
                                                                    addNewUserPackage.Price = lastDateuserPackage.Price;
                                                                    addNewUserPackage.MonthCount = lastDateuserPackage.MonthCount;
                                                                    addNewUserPackage.PaymentStatus = "Not OverDue";
                                                                    addNewUserPackage.IsDeleted = false;
                                                                    addNewUserPackage.CreatedBy = lastDateuserPackage.UserCompanyID;
                                                                    addNewUserPackage.UpdatedBy = lastDateuserPackage.UserCompanyID;
                                                                    addNewUserPackage.CreatedDate = DateTime.Now;
                                                                    addNewUserPackage.UpdatedDate = DateTime.Now;
                                                                    addNewUserPackage.Isautorenewal = lastDateuserPackage.Isautorenewal;
                                                                    addNewUserPackage.IsWeb = lastDateuserPackage.IsWeb;
                                                                    addNewUserPackage.UserPackagePaymentID = "";
                                                                    _userPackage.InsertOne(addNewUserPackage);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // New-package path. If the company has an active,
                                            // unlocked package, its subscriptions are cancelled
                                            // first; with no active package the cancel call is
                                            // skipped.
                                            UserPackage? activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                            if(activeUserPackageDetail != null && !string.IsNullOrEmpty(activeUserPackageDetail._id))
                                            {
                                                bool isCancelUserPackage = await SubscriptionsCancel(userDetail._id);
                                            }
                                            // Hard-deletes the company's unlocked, undeleted rows
                                            // whose status, lower-cased, is not "paid" and is not
                                            // "Failed", such as pending "Not OverDue" periods.
                                            // Paid, failed and locked rows remain. This happens
                                            // before any payment call, so it stands even if the
                                            // flow stops at a later check.
                                            List<UserPackage> deleteOldUserpackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.PaymentStatus.ToLower() != "paid" && x.PaymentStatus != "Failed" && x.UserCompanyID == userDetail._id).ToList();
                                            if (deleteOldUserpackageDetail != null && deleteOldUserpackageDetail.Count > 0)
                                            {
                                                foreach (UserPackage itemUserPackage in deleteOldUserpackageDetail)
                                                {
                                                    // Each delete removes one row by its _id; rows with
                                                    // an empty id are left alone.
                                                    if (!string.IsNullOrEmpty(itemUserPackage._id))
                                                    {
                                                        _userPackage.DeleteOne(x => x._id == itemUserPackage._id);
                                                    }
                                                }
                                            }
                                            // Loads the company's inactive feature rows and uses
                                            // the most recently updated one as the source of
                                            // carried usage counters. With no such row, the flow
                                            // ends here and returns the initial package, after the
                                            // cancel and the deletes above have already run.
                                            List<UserPackageFeature>? userPackageFeatureDetails = await _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == false && x.UserCompanyId == userPackage.UserCompanyID).ToListAsync();
                                            if (userPackageFeatureDetails != null && userPackageFeatureDetails.Count > 0)
                                            {
                                                UserPackageFeature? activeUserPackageFetaureDetail = userPackageFeatureDetails.OrderByDescending(x => x.UpdatedDate).FirstOrDefault();
                                                if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                {
                                                    // Same customer set-up and company save as in the
                                                    // update path, except that the updater stamped on
                                                    // the company is the company's own _id.
                                                    if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                    {
                                                        string StripeCustomerID = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                        userDetail.StripeCustomerID = StripeCustomerID;
                                                        userDetail.IsActive = true;
                                                        userDetail.UpdatedDate = DateTime.Now;
                                                        userDetail.UpdatedBy = userDetail._id;
                                                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                    }

                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                                    // The attach id is stored on the payment row. Unlike
                                                    // the update path, a missing attach id does not stop
                                                    // this path: the condition below checks only the
                                                    // subscription and invoice ids.
                                                    string customerAttachID = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodsData);
                                                    await ChangeDefaultPayment(userDetail.StripeCustomerID);

                                                    string PackagePriceID = PackagePriceDetail.PriceID;
                                                    SubscriptionscustomerResponse SubscriptionsCustomerDetail = await SubscriptionsCustomer(userDetail.StripeCustomerID, PackagePriceID, userPackage.Isautorenewal, paymentMethodsData);
                                                    if (!string.IsNullOrEmpty(SubscriptionsCustomerDetail.subscriptionserviceId) && !string.IsNullOrEmpty(SubscriptionsCustomerDetail.SubscriptionsLatestInvoiceId))
                                                    {
                                                        // Payment row built exactly as in the update path.
                                                        // The package insert further down proceeds only once
                                                        // this insert has populated the payment _id.
                                                        UserPackagePayment createPayment = new UserPackagePayment();
                                                        createPayment.SystemPackageID = userPackage.SystemPackageId;
                                                        createPayment.UserID = userDetail._id;
                                                        createPayment.IsPaymentDone = true;
                                                        createPayment.StripePaymentMethodsID = paymentMethodsData;
                                                        createPayment.StripeCustomerAttachID = customerAttachID;
                                                        createPayment.SubscriptionsID = SubscriptionsCustomerDetail.subscriptionserviceId;
                                                        createPayment.SubscriptionsLatestInvoiceId = SubscriptionsCustomerDetail.SubscriptionsLatestInvoiceId;
                                                        createPayment.CreatedBy = userDetail._id;
                                                        createPayment.UpdatedBy = userDetail._id;
                                                        createPayment.CreatedDate = DateTime.Now;
                                                        createPayment.UpdatedDate = DateTime.Now;
                                                        createPayment.IsDeleted = false;
                                                        _userPackagePayment.InsertOne(createPayment);
                                                        if (createPayment != null && !string.IsNullOrEmpty(createPayment._id))
                                                        {
                                                            // The period starts now. It ends one month minus a
                                                            // day later, or one year minus a day later when
                                                            // IsMonthly is false, and both keep the current time
                                                            // of day. For example, a monthly start at 09:00 on
                                                            // day 1 ends at 09:00 on the last day of the same
                                                            // month.
                                                            DateTime currentDate = DateTime.Now;
                                                            DateTime firstDayOfPeriod = currentDate;
                                                            DateTime lastDayOfPeriod = firstDayOfPeriod.AddMonths(1).AddDays(-1);
                                                            if (!userPackage.IsMonthly)
                                                            {
                                                                firstDayOfPeriod = currentDate;
                                                                lastDayOfPeriod = firstDayOfPeriod.AddYears(1).AddDays(-1);
                                                            }

                                                            // Fills in the initial retval object and inserts it
                                                            // as the company's new active, paid package. In this
                                                            // month branch the price id comes from the dto,
                                                            // while the stored Price comes from the price
                                                            // record.
                                                            retval.SystemPackageId = userPackage.SystemPackageId;
                                                            retval.SystemPackagePriceId = userPackage.SystemPackagePriceId;
                                                            retval.UserCompanyID = userDetail._id;
                                                            retval.StartDate = currentDate;
                                                            retval.EndDate = lastDayOfPeriod;
                                                            retval.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                            retval.IsActive = true;
                                                            retval.IsLocked = userPackage.IsLocked;
                                                            retval.IsMonthly = userPackage.IsMonthly;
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
                                                            retval.UserPackagePaymentID = createPayment._id;
                                                            _userPackage.InsertOne(retval);
                                                            // Once the insert has given retval an _id, the
                                                            // package is passed to UserPackageMonthAndYearEntry.
                                                            // The same _id then becomes the owner of the new
                                                            // feature row and is sent with the metadata call.
                                                            if (retval != null && !string.IsNullOrEmpty(retval._id))
                                                            {
                                                                bool IsPackageMonthEntry = UserPackageMonthAndYearEntry(retval);

                                                                // Feature row for the inserted package. Limits and
                                                                // switches come from the requested system package,
                                                                // and every *Used counter comes from the newest
                                                                // inactive feature row selected above.
                                                                UserPackageFeature makeFeatureDetail = new UserPackageFeature();
                                                                makeFeatureDetail.UserPackageId = retval._id;
                                                                makeFeatureDetail.SystemPackageId = retval.SystemPackageId;
                                                                makeFeatureDetail.UserCompanyId = retval.UserCompanyID;
                                                                makeFeatureDetail.IsActive = retval.IsActive;
                                                                makeFeatureDetail.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                                makeFeatureDetail.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                                makeFeatureDetail.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                                makeFeatureDetail.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                                makeFeatureDetail.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                                makeFeatureDetail.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                                makeFeatureDetail.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                                makeFeatureDetail.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                                makeFeatureDetail.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                                makeFeatureDetail.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                                makeFeatureDetail.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                                makeFeatureDetail.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                                makeFeatureDetail.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                                makeFeatureDetail.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                                makeFeatureDetail.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                                makeFeatureDetail.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                                makeFeatureDetail.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                                makeFeatureDetail.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                                makeFeatureDetail.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                                makeFeatureDetail.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                                makeFeatureDetail.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                                makeFeatureDetail.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                                makeFeatureDetail.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                                makeFeatureDetail.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                                makeFeatureDetail.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                                makeFeatureDetail.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                                makeFeatureDetail.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                                makeFeatureDetail.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                                makeFeatureDetail.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                                makeFeatureDetail.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                                makeFeatureDetail.IsDeleted = false;
                                                                makeFeatureDetail.CreatedBy = retval.UserCompanyID;
                                                                makeFeatureDetail.UpdatedBy = retval.UserCompanyID;
                                                                makeFeatureDetail.CreatedDate = DateTime.Now;
                                                                makeFeatureDetail.UpdatedDate = DateTime.Now;
                                                                makeFeatureDetail.IsWeb = systemPackageDetail.IsWeb;
                                                                _userPackageFeature.InsertOne(makeFeatureDetail);

                                                                // Attaches the subscription, customer, company, new
                                                                // package and system package ids as subscription
                                                                // metadata. It runs last, because it needs the
                                                                // inserted package's _id.
                                                                string addSubscriptionsMetaData = await SubscriptionsMetaDataAdd(SubscriptionsCustomerDetail.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, retval._id, userPackage.SystemPackageId);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Yearly counterpart of the monthly window: the end is one
                                        // year from now minus a day, at the same time of day. At
                                        // 14:00 on day 10 of a month, yearEndDate is 14:00 on day
                                        // 9 of that month one year later. The two padded bounds
                                        // are midnight at the start of yesterday and the midnight
                                        // after yearEndDate.
                                        DateTime yearStartDate = DateTime.Now;
                                        DateTime yearEndDate = yearStartDate.AddYears(1).AddDays(-1);
                                        DateTime PreStartDate = Convert.ToDateTime(yearStartDate).Date.AddDays(-1).Date;
                                        DateTime NextEndDate = Convert.ToDateTime(yearEndDate).Date.AddDays(1).Date;
                                        // Finds an unlocked, undeleted package of this company
                                        // inside the yearly range, for example a pending yearly
                                        // period created earlier. FirstOrDefault takes the first
                                        // matching row the server returns.
                                        UserPackage? userPackageDetail1 = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userDetail._id && x.StartDate > PreStartDate && x.EndDate < NextEndDate).FirstOrDefault();
                                        SystemPackage? olduserPackageDetail = new SystemPackage();
                                        if (userPackageDetail1 != null && !string.IsNullOrEmpty(userPackageDetail1._id))
                                        {
                                            // As in the month branch, the system package is loaded
                                            // only when the date part of the row's start equals
                                            // yearStartDate and the date part of its end equals
                                            // yearEndDate.
                                            if (userPackageDetail1.StartDate.Date == yearStartDate && userPackageDetail1.EndDate.Date == yearEndDate)
                                            {
                                                olduserPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackageDetail1.SystemPackageId).FirstOrDefault();
                                            }
                                        }
                                        // Yearly update path. It requires the in-window row, a
                                        // loaded system package with an _id, and IsDefault false;
                                        // anything else goes to the yearly new-package path below.
                                        if (userPackageDetail1 != null && !string.IsNullOrEmpty(userPackageDetail1._id) && olduserPackageDetail != null && !string.IsNullOrEmpty(olduserPackageDetail._id) && olduserPackageDetail.IsDefault == false)
                                        {
                                            UserPackage? activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                            UserPackageFeature? activeUserPackageFetaureDetail = new UserPackageFeature();
                                            if (activeUserPackageDetail != null && !string.IsNullOrEmpty(activeUserPackageDetail._id))
                                            {
                                                // Unlike the monthly update path, this lookup also
                                                // requires the feature row to be active. Without an
                                                // active feature row for the active package, this
                                                // branch writes nothing and returns the initial
                                                // package.
                                                activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userPackage.UserCompanyID && x.UserPackageId == activeUserPackageDetail._id).FirstOrDefault();
                                                if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                {
                                                    // Same sequence as the monthly update path: cancel
                                                    // existing subscriptions, create a customer if
                                                    // needed, save the company, attach the method, set
                                                    // the default, subscribe. Each step depends on the
                                                    // customer id stored on userDetail by the step
                                                    // before it.
                                                    bool isCancelUserPackage = await SubscriptionsCancel(userDetail._id);
                                                    if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                    {
                                                        string StripeCustomerID = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                        userDetail.StripeCustomerID = StripeCustomerID;
                                                        userDetail.IsActive = true;
                                                        userDetail.UpdatedDate = DateTime.Now;
                                                        userDetail.UpdatedBy = userDetail._id;
                                                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                    }

                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                                    string customerAttachID = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodsData);
                                                    await ChangeDefaultPayment(userDetail.StripeCustomerID);

                                                    string PackagePriceID = PackagePriceDetail.PriceID;
                                                    SubscriptionscustomerResponse SubscriptionsCustomerDetail = await SubscriptionsCustomer(userDetail.StripeCustomerID, PackagePriceID, userPackage.Isautorenewal, paymentMethodsData);
                                                    // The record-keeping below happens only when all
                                                    // three are present: the attach id, the subscription
                                                    // id and the latest invoice id.
                                                    if (!string.IsNullOrEmpty(customerAttachID) && !string.IsNullOrEmpty(SubscriptionsCustomerDetail.subscriptionserviceId) && !string.IsNullOrEmpty(SubscriptionsCustomerDetail.SubscriptionsLatestInvoiceId))
                                                    {
                                                        UserPackagePayment createPayment = new UserPackagePayment();
                                                        createPayment.SystemPackageID = userPackage.SystemPackageId;
                                                        createPayment.UserID = userDetail._id;
                                                        createPayment.IsPaymentDone = true;
                                                        createPayment.StripePaymentMethodsID = paymentMethodsData;
                                                        createPayment.StripeCustomerAttachID = customerAttachID;
                                                        createPayment.SubscriptionsID = SubscriptionsCustomerDetail.subscriptionserviceId;
                                                        createPayment.SubscriptionsLatestInvoiceId = SubscriptionsCustomerDetail.SubscriptionsLatestInvoiceId;
                                                        createPayment.CreatedBy = userDetail._id;
                                                        createPayment.UpdatedBy = userDetail._id;
                                                        createPayment.CreatedDate = DateTime.Now;
                                                        createPayment.UpdatedDate = DateTime.Now;
                                                        createPayment.IsDeleted = false;
                                                        // Inserts the payment; the package update that
                                                        // follows needs the _id this insert populates.
                                                        _userPackagePayment.InsertOne(createPayment);

                                                        if (string.IsNullOrEmpty(createPayment._id) == false)
                                                        {
                                                            // The existing yearly row keeps its dates and
                                                            // SystemPackageId. It takes the price, paid status,
                                                            // active flag and payment link, and the whole
                                                            // document is written back with ReplaceOne.
                                                            userPackageDetail1.IsMonthly = userPackage.IsMonthly;
                                                            userPackageDetail1.Price = PackagePriceDetail.Price;
                                                            userPackageDetail1.IsActive = true;
                                                            userPackageDetail1.PaymentStatus = "Paid";
                                                            userPackageDetail1.UserPackagePaymentID = createPayment._id;
                                                            userPackageDetail1.UpdatedBy = userDetail._id;
                                                            userPackageDetail1.UpdatedDate = DateTime.Now;
                                                            _userPackage.ReplaceOne(m => m._id == userPackageDetail1._id, userPackageDetail1);
                                                            // retval now refers to the updated yearly row, so
                                                            // the notification check at the end reads its
                                                            // EndDate and Isautorenewal.
                                                            retval = userPackageDetail1;

                                                            // Feature row for the updated yearly package. Limits
                                                            // come from the requested system package and usage
                                                            // from the active feature row; here CreatedBy and
                                                            // UpdatedBy are the company id taken from
                                                            // userDetail.
                                                            UserPackageFeature makeFeatureDetail = new UserPackageFeature();
                                                            makeFeatureDetail.UserPackageId = userPackageDetail1._id;
                                                            makeFeatureDetail.SystemPackageId = userPackageDetail1.SystemPackageId;
                                                            makeFeatureDetail.UserCompanyId = userDetail._id;
                                                            makeFeatureDetail.IsActive = userPackageDetail1.IsActive;
                                                            makeFeatureDetail.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                            makeFeatureDetail.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                            makeFeatureDetail.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                            makeFeatureDetail.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                            makeFeatureDetail.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                            makeFeatureDetail.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                            makeFeatureDetail.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                            makeFeatureDetail.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                            makeFeatureDetail.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                            makeFeatureDetail.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                            makeFeatureDetail.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                            makeFeatureDetail.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                            makeFeatureDetail.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                            makeFeatureDetail.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                            makeFeatureDetail.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                            makeFeatureDetail.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                            makeFeatureDetail.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                            makeFeatureDetail.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                            makeFeatureDetail.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                            makeFeatureDetail.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                            makeFeatureDetail.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                            makeFeatureDetail.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                            makeFeatureDetail.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                            makeFeatureDetail.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                            makeFeatureDetail.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                            makeFeatureDetail.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                            makeFeatureDetail.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                            makeFeatureDetail.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                            makeFeatureDetail.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                            makeFeatureDetail.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                            makeFeatureDetail.IsDeleted = false;
                                                            makeFeatureDetail.CreatedBy = userDetail._id;
                                                            makeFeatureDetail.UpdatedBy = userDetail._id;
                                                            makeFeatureDetail.CreatedDate = DateTime.Now;
                                                            makeFeatureDetail.UpdatedDate = DateTime.Now;
                                                            makeFeatureDetail.IsWeb = systemPackageDetail.IsWeb;
                                                            _userPackageFeature.InsertOne(makeFeatureDetail);

                                                            // Metadata is attached after the feature row, using
                                                            // the updated row's _id as the package id.
                                                            string addSubscriptionsMetaData = await SubscriptionsMetaDataAdd(SubscriptionsCustomerDetail.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, retval._id, userPackage.SystemPackageId);

                                                            // Re-reads the company's unlocked, undeleted
                                                            // packages and takes the one with the latest
                                                            // StartDate as the base for a pending next yearly
                                                            // period.
                                                            List<UserPackage> makeNewPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userPackage.UserCompanyID).ToList();
                                                            if (makeNewPackage != null && makeNewPackage.Count > 0)
                                                            {
                                                                UserPackage? lastDateuserPackage = makeNewPackage.OrderByDescending(x => x.StartDate).FirstOrDefault();
                                                                if (lastDateuserPackage != null && !string.IsNullOrEmpty(lastDateuserPackage._id))
                                                                {
                                                                    // The next period starts one year after the latest
                                                                    // start and ends one year after that minus a day. A
                                                                    // latest start on day 10 gives a row from day 10 one
                                                                    // year on to day 9 of the same month the year after.
                                                                    DateTime startDate = lastDateuserPackage.StartDate;
                                                                    DateTime nextStartDate = startDate.AddYears(1);
                                                                    DateTime nextEndDate = nextStartDate.AddYears(1).AddDays(-1);

                                                                    // The pending yearly row copies settings from the
                                                                    // latest row and starts inactive, with empty links
                                                                    // and status "Not OverDue", so it is among the rows
                                                                    // the new-package cleanup deletes.
                                                                    UserPackage addNewUserPackage = new UserPackage();
                                                                    addNewUserPackage.SystemPackageId = lastDateuserPackage.SystemPackageId;
                                                                    addNewUserPackage.SystemPackagePriceId = lastDateuserPackage.SystemPackagePriceId;
                                                                    addNewUserPackage.UserCompanyID = lastDateuserPackage.UserCompanyID;
                                                                    addNewUserPackage.StartDate = nextStartDate;
                                                                    addNewUserPackage.EndDate = nextEndDate;
                                                                    addNewUserPackage.StripeSubscriptionId = "";
                                                                    addNewUserPackage.IsActive = false;
                                                                    addNewUserPackage.IsLocked = lastDateuserPackage.IsLocked;
                                                                    addNewUserPackage.IsMonthly = lastDateuserPackage.IsMonthly;
                                                                    addNewUserPackage.Price = lastDateuserPackage.Price;
                                                                    addNewUserPackage.MonthCount = lastDateuserPackage.MonthCount;
                                                                    addNewUserPackage.PaymentStatus = "Not OverDue";
                                                                    addNewUserPackage.IsDeleted = false;
                                                                    addNewUserPackage.CreatedBy = lastDateuserPackage.UserCompanyID;
                                                                    addNewUserPackage.UpdatedBy = lastDateuserPackage.UserCompanyID;
                                                                    addNewUserPackage.CreatedDate = DateTime.Now;
                                                                    addNewUserPackage.UpdatedDate = DateTime.Now;
                                                                    addNewUserPackage.Isautorenewal = lastDateuserPackage.Isautorenewal;
                                                                    addNewUserPackage.IsWeb = lastDateuserPackage.IsWeb;
                                                                    addNewUserPackage.UserPackagePaymentID = "";
                                                                    _userPackage.InsertOne(addNewUserPackage);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Yearly new-package path. Subscriptions are cancelled
                                            // only when an active, unlocked package exists for the
                                            // company.
                                            UserPackage? activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                            if (activeUserPackageDetail != null && !string.IsNullOrEmpty(activeUserPackageDetail._id))
                                            {
                                                bool isCancelUserPackage = await SubscriptionsCancel(userDetail._id);
                                            }
                                            // Same cleanup as in the month branch: unlocked rows
                                            // that are neither paid nor Failed are deleted one by
                                            // one, before any payment call is made.
                                            List<UserPackage> deleteOldUserpackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.PaymentStatus.ToLower() != "paid" && x.PaymentStatus != "Failed" && x.UserCompanyID == userDetail._id).ToList();
                                            if (deleteOldUserpackageDetail != null && deleteOldUserpackageDetail.Count > 0)
                                            {
                                                foreach (UserPackage itemUserPackage in deleteOldUserpackageDetail)
                                                {
                                                    if (!string.IsNullOrEmpty(itemUserPackage._id))
                                                    {
                                                        _userPackage.DeleteOne(x => x._id == itemUserPackage._id);
                                                    }
                                                }
                                            }
                                            // The newest inactive feature row by UpdatedDate
                                            // supplies the carried usage counters. With none
                                            // found, the flow stops after the cleanup and returns
                                            // the initial package.
                                            List<UserPackageFeature>? userPackageFeatureDetails = await _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == false && x.UserCompanyId == userPackage.UserCompanyID).ToListAsync();
                                            if (userPackageFeatureDetails != null && userPackageFeatureDetails.Count > 0)
                                            {
                                                UserPackageFeature? activeUserPackageFetaureDetail = userPackageFeatureDetails.OrderByDescending(x => x.UpdatedDate).FirstOrDefault();
                                                if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                {
                                                    // A customer is created only if the company lacks
                                                    // one, and the company is saved active in either
                                                    // case before the customer id is used.
                                                    if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                    {
                                                        string StripeCustomerID = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                        userDetail.StripeCustomerID = StripeCustomerID;
                                                        userDetail.IsActive = true;
                                                        userDetail.UpdatedDate = DateTime.Now;
                                                        userDetail.UpdatedBy = userDetail._id;
                                                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                    }

                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                                    string customerAttachID = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodsData);
                                                    await ChangeDefaultPayment(userDetail.StripeCustomerID);

                                                    string PackagePriceID = PackagePriceDetail.PriceID;
                                                    SubscriptionscustomerResponse SubscriptionsCustomerDetail = await SubscriptionsCustomer(userDetail.StripeCustomerID, PackagePriceID, userPackage.Isautorenewal, paymentMethodsData);
                                                    // As in the monthly new-package path, only the
                                                    // subscription and invoice ids are required here;
                                                    // the attach id is stored whatever it holds.
                                                    if (!string.IsNullOrEmpty(SubscriptionsCustomerDetail.subscriptionserviceId) && !string.IsNullOrEmpty(SubscriptionsCustomerDetail.SubscriptionsLatestInvoiceId))
                                                    {
                                                        UserPackagePayment createPayment = new UserPackagePayment();
                                                        createPayment.SystemPackageID = userPackage.SystemPackageId;
                                                        createPayment.UserID = userDetail._id;
                                                        createPayment.IsPaymentDone = true;
                                                        createPayment.StripePaymentMethodsID = paymentMethodsData;
                                                        createPayment.StripeCustomerAttachID = customerAttachID;
                                                        createPayment.SubscriptionsID = SubscriptionsCustomerDetail.subscriptionserviceId;
                                                        createPayment.SubscriptionsLatestInvoiceId = SubscriptionsCustomerDetail.SubscriptionsLatestInvoiceId;
                                                        createPayment.CreatedBy = userDetail._id;
                                                        createPayment.UpdatedBy = userDetail._id;
                                                        createPayment.CreatedDate = DateTime.Now;
                                                        createPayment.UpdatedDate = DateTime.Now;
                                                        createPayment.IsDeleted = false;
                                                        _userPackagePayment.InsertOne(createPayment);
                                                        if (createPayment != null && !string.IsNullOrEmpty(createPayment._id))
                                                        {
                                                            // In this branch IsMonthly was set false from the
                                                            // price record, so the end moves to one year minus a
                                                            // day after now. For example, a start at 09:00 on
                                                            // day 1 ends at 09:00 on the last day of the
                                                            // previous month one year later.
                                                            DateTime date = DateTime.Now;
                                                            DateTime firstDayOfMonth = date;
                                                            DateTime lastDayOfMonth = firstDayOfMonth.AddMonths(1).AddDays(-1);
                                                            if (!userPackage.IsMonthly)
                                                            {
                                                                firstDayOfMonth = date;
                                                                lastDayOfMonth = firstDayOfMonth.AddYears(1).AddDays(-1);
                                                            }

                                                            // Unlike the monthly new-package path, the stored
                                                            // price id comes from the loaded price record rather
                                                            // than from the dto.
                                                            retval.SystemPackageId = userPackage.SystemPackageId;
                                                            retval.SystemPackagePriceId = PackagePriceDetail._id;
                                                            retval.UserCompanyID = userDetail._id;
                                                            retval.StartDate = date;
                                                            retval.EndDate = lastDayOfMonth;
                                                            retval.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                            retval.IsActive = true;
                                                            retval.IsLocked = userPackage.IsLocked;
                                                            retval.IsMonthly = userPackage.IsMonthly;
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
                                                            retval.UserPackagePaymentID = createPayment._id;
                                                            _userPackage.InsertOne(retval);
                                                            // Once retval has an _id from the insert, it is
                                                            // passed to UserPackageMonthAndYearEntry and becomes
                                                            // the owner of the feature row and the metadata
                                                            // call.
                                                            if (retval != null && !string.IsNullOrEmpty(retval._id))
                                                            {
                                                                bool IsPackageMonthEntry = UserPackageMonthAndYearEntry(retval);

                                                                // Builds the feature row: limits from the requested
                                                                // system package, *Used counters from the newest
                                                                // inactive feature row.
                                                                UserPackageFeature makeFeatureDetail = new UserPackageFeature();
                                                                makeFeatureDetail.UserPackageId = retval._id;
                                                                makeFeatureDetail.SystemPackageId = retval.SystemPackageId;
                                                                makeFeatureDetail.UserCompanyId = retval.UserCompanyID;
                                                                makeFeatureDetail.IsActive = retval.IsActive;
                                                                makeFeatureDetail.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                                makeFeatureDetail.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                                makeFeatureDetail.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                                makeFeatureDetail.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                                makeFeatureDetail.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                                // This value comes from the older feature row, but
                                                                // the assignment from the system package's
                                                                // BulkQrCodeCount further down replaces it before
                                                                // the insert, so the system package's count is what
                                                                // gets saved.
                                                                makeFeatureDetail.BulkQrCodeCount = activeUserPackageFetaureDetail.BulkQrCodeCount;
                                                                makeFeatureDetail.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                                makeFeatureDetail.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                                makeFeatureDetail.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                                makeFeatureDetail.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                                makeFeatureDetail.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                                makeFeatureDetail.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                                makeFeatureDetail.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                                makeFeatureDetail.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                                makeFeatureDetail.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                                makeFeatureDetail.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                                makeFeatureDetail.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                                makeFeatureDetail.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                                makeFeatureDetail.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                                makeFeatureDetail.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                                makeFeatureDetail.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                                makeFeatureDetail.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                                makeFeatureDetail.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                                makeFeatureDetail.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                                makeFeatureDetail.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                                makeFeatureDetail.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                                makeFeatureDetail.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                                makeFeatureDetail.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                                makeFeatureDetail.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                                makeFeatureDetail.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                                makeFeatureDetail.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                                makeFeatureDetail.IsDeleted = false;
                                                                makeFeatureDetail.CreatedBy = retval.UserCompanyID;
                                                                makeFeatureDetail.UpdatedBy = retval.UserCompanyID;
                                                                makeFeatureDetail.CreatedDate = DateTime.Now;
                                                                makeFeatureDetail.UpdatedDate = DateTime.Now;
                                                                makeFeatureDetail.IsWeb = systemPackageDetail.IsWeb;
                                                                _userPackageFeature.InsertOne(makeFeatureDetail);

                                                                // Subscription metadata is added last, once the new
                                                                // package's _id is known.
                                                                string addSubscriptionsMetaData = await SubscriptionsMetaDataAdd(SubscriptionsCustomerDetail.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, retval._id, userPackage.SystemPackageId);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    /// <summary>
                                    /// notification entry when User Package expired...
                                    /// </summary>
                                    if (retval != null && !string.IsNullOrEmpty(retval._id) && retval.Isautorenewal == false)
                                    {
                                        // The expiry notification is written only when retval
                                        // carries an _id and auto-renewal is off. It is due on the
                                        // day after EndDate at the same time of day, so a package
                                        // ending at 14:00 on day 9 is notified at 14:00 on day 10.
                                        DateTime _ExpiryDate = retval.EndDate;
                                        _ExpiryDate = _ExpiryDate.AddDays(1);
                                        // Takes the calendar date of the notification day as
                                        // midnight in UTC, then converts it to the server's local
                                        // zone. On a server at UTC+2, that midnight becomes 02:00
                                        // local on the same day with a +02:00 offset, and that is
                                        // the value stored as NotificationServerDateTime.
                                        DateTimeOffset timeZoneConversion = new DateTimeOffset(_ExpiryDate);
                                        var dateWithoutOffset = new DateTime(timeZoneConversion.Year, timeZoneConversion.Month, timeZoneConversion.Day);
                                        dateWithoutOffset = DateTime.SpecifyKind(dateWithoutOffset, DateTimeKind.Utc);

                                        TimeZoneInfo timeZoneInfo;
                                        timeZoneInfo = TimeZoneInfo.Local;
                                        DateTimeOffset targetDateTimeOffset = (DateTimeOffset)TimeZoneInfo.ConvertTime(dateWithoutOffset, timeZoneInfo);

                                        // timeZoneConversion is reused: it now holds the converted
                                        // local value instead of the offset built from
                                        // _ExpiryDate.
                                        timeZoneConversion = targetDateTimeOffset;

                                        // The notification is stored unread and unsent, addressed
                                        // to the company and targeting the package by id with type
                                        // USER_PACKAGE. NotificationExpiryDate is EndDate itself,
                                        // while the notification and sent dates are the following
                                        // day. The description text includes the requested system
                                        // package's name.
                                        Notification newNotification = new Notification();
                                        newNotification.UserCompanyID = userDetail._id;
                                        newNotification.Title = "User Package Expired";
                                        newNotification.Description = "Your Scan To Tell subscription " + systemPackageDetail.PackageName + " is expired.";
                                        newNotification.NotificationExpiryDate = retval.EndDate;
                                        newNotification.NotificationDate = _ExpiryDate;
                                        newNotification.NotificationSentDate = _ExpiryDate;
                                        newNotification.TargetID = retval._id;
                                        newNotification.TargetType = "USER_PACKAGE";
                                        newNotification.IsDeleted = false;
                                        newNotification.CreatedBy = userDetail._id;
                                        newNotification.UpdatedBy = userDetail._id;
                                        newNotification.CreatedDate = DateTime.Now;
                                        newNotification.UpdatedDate = DateTime.Now;
                                        newNotification.IsRead = false;
                                        newNotification.IsSent = false;
                                        newNotification.NotificationServerDateTime = timeZoneConversion;
                                        _notification.InsertOne(newNotification);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every exception yields a fresh, unsaved package, the same shape as a failed
                // check. Callers therefore cannot tell the two apart from the return value.
                retval = new UserPackage();
            }
            // The returned object is either a saved package with an _id or an unsaved one; the
            // notification step used the same _id test to decide whether anything was stored.
            return retval;
        }
        #endregion
    }
}
