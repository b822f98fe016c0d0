/*
 * Turns an app purchase request into a paid package for a company. It first checks that the
 * requested package, the price and the company exist as undeleted, non-web records, then creates a
 * card payment method, then takes a monthly or a yearly branch chosen by the price's IsMonthly
 * flag. In each branch, a record that lies in the current period and belongs to a non-default
 * package is updated to Paid and followed by an inactive record for the next period. Otherwise the
 * company's active package is wound down and, if an earlier inactive feature record exists, a new
 * Paid record is inserted. Both ways make sure the company has a Stripe customer, attach the card,
 * subscribe to the price, store a payment record and write a feature record that takes its limits
 * from the new package and its usage counters from an earlier feature record. A paid record
 * without auto-renewal then gets an expiry notification, and the method returns the paid record or
 * a blank UserPackage.
 */
using MongoDB.Bson.Serialization;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using Stripe;
using IXVATO.API.Models;
using Newtonsoft.Json;
using CsvHelper;
using System.Data;
using System.Dynamic;
using Auth0.ManagementApi.Models;
using MongoDB.Driver.GeoJsonObjectModel;
using static System.Net.Mime.MediaTypeNames;
using System.Linq;
using MongoDB.Bson.IO;
using Auth0.ManagementApi.Clients;
using System.Net.Http;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        #region "FRONT"

        /// <summary>
        /// Entry point for an app purchase. It needs a UserPackageDto that carries the company id,
        /// the SystemPackageId and SystemPackagePriceId to buy, raw card fields and the
        /// Isautorenewal choice. Every lookup and helper result is checked before the next step,
        /// and a failed check skips the rest without any error. So the caller cannot tell which
        /// step stopped the flow; it only sees whether the returned record carries an _id.
        /// </summary>
        public async Task<UserPackage> AppCreateUserPackageNew(UserPackageDto userPackage)
        {
            // This is the one value the method returns. It stays as constructed unless a purchase
            // path completes. The update path points it at the stored record it marked paid, while
            // the insert path fills this very instance and inserts it. The notification step at
            // the end reads it to decide whether anything was bought.
            UserPackage userPackageY = new UserPackage();
            try
            {
                // A null request or a blank company id ends the call at once with the blank
                // record, and no database or Stripe call is made.
                if (userPackage != null && !string.IsNullOrEmpty(userPackage.UserCompanyID))
                {
                    // Only an undeleted package with IsWeb false qualifies, so a web-only package
                    // id yields null and the method returns the blank record. This systemPackage
                    // is the one being bought. It supplies every limit and switch later copied
                    // into feature records, the IsWeb value of new records and the package name in
                    // the expiry notification.
                    SystemPackage systemPackage = await _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == userPackage.SystemPackageId).FirstOrDefaultAsync();
                    if (systemPackage != null && !string.IsNullOrEmpty(systemPackage._id))
                    {
                        // The price is matched on _id and IsDeleted only. Its IsMonthly picks the
                        // monthly or the yearly branch. Its PriceID goes to the subscription call,
                        // and its Price is written onto whichever package record ends up paid.
                        SystemPackagePrice systemPackagePrice = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackagePriceId).FirstOrDefaultAsync();
                        if (systemPackagePrice != null && !string.IsNullOrEmpty(systemPackagePrice._id))
                        {
                            // Unlike the two lookups above, this one is synchronous. The loaded
                            // userDetail object is edited in memory further down and written back
                            // whole with ReplaceOne. Any field not touched here is therefore saved
                            // with the value read at this point.
                            UserCompany userDetail = _userCompany.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == userPackage.UserCompanyID).FirstOrDefault();
                            if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                            {
                                // The card becomes a payment method before anything is written; up
                                // to here the method has only read. An empty id from
                                // CreatePaymentMethods ends the flow with the blank record. The id
                                // is reused for the customer attach, the subscription and the
                                // payment record.
                                string paymentMethodID = await CreatePaymentMethods(userPackage.type, userPackage.cardnumber, userPackage.cardexp_month, userPackage.cardexp_year, userPackage.cardcvc);
                                if (!string.IsNullOrEmpty(paymentMethodID))
                                {
                                    // The caller's own IsMonthly is overwritten with the price's
                                    // flag, so the billing period is decided by the price alone.
                                    // The value is tested right below and again when the end date
                                    // of an inserted record is worked out.
                                    userPackage.IsMonthly = systemPackagePrice.IsMonthly;
                                    // Monthly branch. The yearly branch in the else part repeats
                                    // the same steps with year arithmetic, plus a few differences
                                    // noted there.
                                    if (userPackage.IsMonthly)
                                    {
                                        // A single reading of the clock feeds both window bounds
                                        // and the start-date test below.
                                        DateTime currenatDate = DateTime.Now;
                                        // PreDate is midnight of yesterday, and NextDate is
                                        // midnight of the same calendar day one month on. For a
                                        // call on the 10th at 14:30, PreDate is the 9th at 00:00.
                                        // NextDate is the 10th of next month at 00:00: now plus a
                                        // month is the 10th at 14:30, less a day the 9th, cut to
                                        // midnight, plus a day the 10th.
                                        DateTime PreDate = Convert.ToDateTime(currenatDate).Date.AddDays(-1);
                                        DateTime NextDate = Convert.ToDateTime(currenatDate.AddMonths(1).AddDays(-1)).Date.AddDays(1);
                                        // Looks for a record of the company that is not locked,
                                        // deleted or web and lies wholly inside the window: start
                                        // after PreDate, end before NextDate. No sort is applied,
                                        // so when several match, whichever the server returns
                                        // first is used. A record found here is the one the update
                                        // path marks paid instead of inserting a new one.
                                        UserPackage userPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.UserCompanyID == userDetail._id && x.StartDate > PreDate && x.EndDate < NextDate).FirstOrDefault();
                                        // This stays a fresh instance unless the date test below
                                        // loads the matched record's package. The update path
                                        // needs that loaded package, with a non-empty _id.
                                        SystemPackage systemPackageDeafult = new SystemPackage();
                                        if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                        {
                                            // Both stored dates are cut to midnight, while
                                            // currenatDate keeps its time of day. The test below
                                            // needs the start to equal currenatDate and the end to
                                            // equal currenatDate plus one month less a day. For a
                                            // call on the 10th at 14:30, that end value is the 9th
                                            // of next month at 14:30.
                                            DateTime startDateTime = userPackageDetail.StartDate.Date;
                                            DateTime endDateTime = userPackageDetail.EndDate.Date;

                                            if (startDateTime == currenatDate && endDateTime == currenatDate.AddMonths(1).AddDays(-1))
                                            {
                                                // Loads the package the matched record points to,
                                                // under the same IsDeleted and IsWeb filter as the
                                                // main package lookup, so that its IsDefault flag
                                                // can be checked.
                                                systemPackageDeafult = _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == userPackageDetail.SystemPackageId).FirstOrDefault();
                                            }
                                        }
                                        // Update path: a matching record exists, its package was
                                        // loaded, and that package is not the default one. Every
                                        // other case, including no record in the window, takes the
                                        // insert path in the else branch.
                                        if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id) && systemPackageDeafult != null && !string.IsNullOrEmpty(systemPackageDeafult._id) && !systemPackageDeafult.IsDefault)
                                        {
                                            // The company's currently active package, whatever its
                                            // dates. This is again the first match with no sort,
                                            // and it may be a different record from
                                            // userPackageDetail.
                                            UserPackage? activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                            // The active feature record of that package. Its Used
                                            // counters are copied into the new feature record
                                            // below, which is how consumed quota carries over to
                                            // the new package.
                                            UserPackageFeature? activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == userDetail._id && x.UserPackageId == activeUserPackageDetail._id).FirstOrDefault();
                                            // Both records must exist. If the company has no
                                            // active package, or that package has no active
                                            // feature record, nothing is charged and the blank
                                            // record is returned, although the payment method has
                                            // already been created.
                                            if (activeUserPackageDetail != null && activeUserPackageFetaureDetail != null)
                                            {
                                                // The cancel call takes the company id, not a Stripe
                                                // id. It runs before the new subscription is
                                                // created, so whatever SubscriptionsCancel ends
                                                // cannot include the one opened below.
                                                bool isSubscriptionCancel = await SubscriptionsCancel(userDetail._id);
                                                // A company without a Stripe customer gets one
                                                // created from its Email and Name. The id is saved
                                                // right away, together with IsActive true, so the
                                                // attach and subscription calls below have a
                                                // customer to use and later purchases reuse the same
                                                // customer.
                                                if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                {
                                                    userDetail.StripeCustomerID = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                // After the block above, IsActive is already true.
                                                // This check therefore only fires for a company that
                                                // already had a customer id but was inactive; it is
                                                // reactivated and saved.
                                                if (!userDetail.IsActive)
                                                {
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                // The card is attached to the customer, and the
                                                // returned id is kept for the payment record.
                                                // ChangeDefaultPayment gets only the customer id, so
                                                // it runs after the attach, when the new card is
                                                // already on the customer.
                                                var attachStripeId = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodID);
                                                await ChangeDefaultPayment(userDetail.StripeCustomerID);
                                                var priceId = systemPackagePrice.PriceID;
                                                // The subscription is opened on the price's PriceID
                                                // with the caller's Isautorenewal flag and the new
                                                // payment method. The result carries the
                                                // subscription id and the latest invoice id used
                                                // below.
                                                var subscription = await SubscriptionsCustomer(userDetail.StripeCustomerID, priceId, userPackage.Isautorenewal, paymentMethodID);
                                                // In this path all three ids must be non-empty: the
                                                // attach id, the subscription id and the latest
                                                // invoice id. If any is empty, nothing is stored,
                                                // although the Stripe calls above have already run.
                                                if (!string.IsNullOrEmpty(attachStripeId) && !string.IsNullOrEmpty(subscription.subscriptionserviceId) && !string.IsNullOrEmpty(subscription.SubscriptionsLatestInvoiceId))
                                                {
                                                    // One payment record per purchase links the company
                                                    // to the payment method, attach, subscription and
                                                    // invoice ids. IsPaymentDone is set true as soon as
                                                    // those ids came back; no invoice status is read
                                                    // here.
                                                    UserPackagePayment userPackagePayment = new UserPackagePayment();
                                                    userPackagePayment.SystemPackageID = userPackage.SystemPackageId;
                                                    userPackagePayment.UserID = userDetail._id;
                                                    userPackagePayment.IsPaymentDone = true;
                                                    userPackagePayment.StripePaymentMethodsID = paymentMethodID;
                                                    userPackagePayment.StripeCustomerAttachID = attachStripeId;
                                                    userPackagePayment.SubscriptionsID = subscription.subscriptionserviceId;
                                                    userPackagePayment.SubscriptionsLatestInvoiceId = subscription.SubscriptionsLatestInvoiceId;
                                                    userPackagePayment.CreatedBy = userDetail._id;
                                                    userPackagePayment.UpdatedBy = userDetail._id;
                                                    userPackagePayment.CreatedDate = DateTime.Now;
                                                    userPackagePayment.UpdatedDate = DateTime.Now;
                                                    userPackagePayment.IsDeleted = false;
                                                    _userPackagePayment.InsertOne(userPackagePayment);
                                                    // The package record is only touched once the
                                                    // payment record has an _id after the insert,
                                                    // because that id is stored on the package as
                                                    // UserPackagePaymentID.
                                                    if (!string.IsNullOrEmpty(userPackagePayment._id))
                                                    {
                                                        // The matched record is updated in place rather than
                                                        // a new one inserted. Its price fields come from the
                                                        // chosen price, and it is activated and marked Paid.
                                                        // Its dates, SystemPackageId and Isautorenewal keep
                                                        // their stored values.
                                                        userPackageDetail.IsMonthly = systemPackagePrice.IsMonthly;
                                                        userPackageDetail.Price = systemPackagePrice.Price;
                                                        userPackageDetail.IsActive = true;
                                                        userPackageDetail.PaymentStatus = "Paid";
                                                        userPackageDetail.UserPackagePaymentID = userPackagePayment._id;
                                                        userPackageDetail.UpdatedBy = userDetail._id;
                                                        userPackageDetail.UpdatedDate = DateTime.Now;
                                                        _userPackage.ReplaceOne(m => m._id == userPackageDetail._id, userPackageDetail);
                                                        // From here the method returns this stored record.
                                                        // The expiry notification uses its EndDate and
                                                        // Isautorenewal, not the values in the caller's
                                                        // request.
                                                        userPackageY = userPackageDetail;
                                                        // A new feature record is inserted for the updated
                                                        // package. Limits and switches come from the package
                                                        // being bought, and the Used counters from the
                                                        // previous active feature record. For example, a
                                                        // company that used 40 scans keeps 40 used under the
                                                        // new limit. This path does not change the previous
                                                        // feature record.
                                                        UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                        userPackageFeature.UserPackageId = userPackageDetail._id;
                                                        // SystemPackageId is taken from the stored record,
                                                        // while the limits come from systemPackage, the
                                                        // requested package; the two ids need not be the
                                                        // same.
                                                        userPackageFeature.SystemPackageId = userPackageDetail.SystemPackageId;
                                                        userPackageFeature.UserCompanyId = userDetail._id;
                                                        userPackageFeature.IsActive = userPackageDetail.IsActive;
                                                        userPackageFeature.IsAdsAllow = systemPackage.IsAdsAllow;
                                                        userPackageFeature.ArticalSavingCount = systemPackage.ArticalSavingCount;
                                                        userPackageFeature.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                        userPackageFeature.APDynamicQrCodeCount = systemPackage.APDynamicQrCodeCount;
                                                        userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                        userPackageFeature.BulkQrCodeCount = systemPackage.BulkQrCodeCount;
                                                        userPackageFeature.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                        userPackageFeature.DynamicQrCodeCount = systemPackage.DynamicQrCodeCount;
                                                        userPackageFeature.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                        userPackageFeature.StaticQrCodeCount = systemPackage.StaticQrCodeCount;
                                                        userPackageFeature.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                        userPackageFeature.DataStorageCount = systemPackage.DataStorageCount;
                                                        userPackageFeature.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                        userPackageFeature.MonthlyScanCount = systemPackage.MonthlyScanCount;
                                                        userPackageFeature.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                        userPackageFeature.SubAccountCount = systemPackage.SubAccountCount;
                                                        userPackageFeature.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                        userPackageFeature.IsChatEnabled = systemPackage.IsChatEnabled;
                                                        userPackageFeature.NoOfChatUser = systemPackage.NoOfChatUser;
                                                        userPackageFeature.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                        userPackageFeature.IsSSLCertificate = systemPackage.IsSSLCertificate;
                                                        userPackageFeature.IsAdvanceQrCodeSearch = systemPackage.IsAdvanceQrCodeSearch;
                                                        userPackageFeature.IsQrCodeSaveInWallet = systemPackage.IsQrCodeSaveInWallet;
                                                        userPackageFeature.IsQrCodeCategoryManaged = systemPackage.IsQrCodeCategoryManaged;
                                                        userPackageFeature.IsExportQrCode = systemPackage.IsExportQrCode;
                                                        userPackageFeature.IsEmailSupport = systemPackage.IsEmailSupport;
                                                        userPackageFeature.IsIndividualSupport = systemPackage.IsIndividualSupport;
                                                        userPackageFeature.IsIndividualPhoneSupport = systemPackage.IsIndividualPhoneSupport;
                                                        userPackageFeature.IsWhiteLabelling = systemPackage.IsWhiteLabelling;
                                                        userPackageFeature.IsYourBranding = systemPackage.IsYourBranding;
                                                        userPackageFeature.IsDeleted = false;
                                                        // Audit fields name the company as creator and
                                                        // updater, as on the payment record.
                                                        userPackageFeature.CreatedBy = userPackageFeature.UserCompanyId;
                                                        userPackageFeature.UpdatedBy = userPackageFeature.UserCompanyId;
                                                        userPackageFeature.CreatedDate = DateTime.Now;
                                                        userPackageFeature.UpdatedDate = DateTime.Now;
                                                        // systemPackage was found with IsWeb false, so this
                                                        // copies false. That keeps the record visible to the
                                                        // IsWeb == false queries used throughout.
                                                        userPackageFeature.IsWeb = systemPackage.IsWeb;
                                                        _userPackageFeature.InsertOne(userPackageFeature);
                                                        // Passes the subscription id with the customer,
                                                        // company, package and system package ids to
                                                        // SubscriptionsMetaDataAdd. The returned value is
                                                        // only held in response.
                                                        var response = await SubscriptionsMetaDataAdd(subscription.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, userPackageDetail._id, userPackage.SystemPackageId);

                                                        // Reloads every unlocked, undeleted, non-web record
                                                        // of the company, paid or not, including the one
                                                        // just updated, to find where the next period
                                                        // starts.
                                                        List<UserPackage> activeUserPackageDetails = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.UserCompanyID == userPackage.UserCompanyID).ToList();
                                                        if (activeUserPackageDetails != null && activeUserPackageDetails.Count > 0)
                                                        {
                                                            // The record with the latest StartDate is the base
                                                            // for the next period. The sort runs in memory after
                                                            // the whole list is loaded.
                                                            var activeUserPackageDetailLastOne = activeUserPackageDetails.OrderByDescending(x => x.StartDate).FirstOrDefault();

                                                            if (activeUserPackageDetailLastOne != null && !string.IsNullOrEmpty(activeUserPackageDetailLastOne._id))
                                                            {
                                                                // The next period starts one month after that
                                                                // record's start and ends one month later less a
                                                                // day. A latest start on the 10th gives a record
                                                                // running from the 10th of the next month to the 9th
                                                                // of the month after.
                                                                DateTime addStartDate = activeUserPackageDetailLastOne.StartDate.AddMonths(1);
                                                                DateTime addEndDate = addStartDate.AddMonths(1).AddDays(-1);
                                                                // The next-period record is a placeholder. It is
                                                                // inactive, has PaymentStatus Not OverDue, and has
                                                                // an empty StripeSubscriptionId and
                                                                // UserPackagePaymentID. It takes the new package and
                                                                // price, and copies IsLocked, MonthCount and
                                                                // Isautorenewal from the latest record. Because it
                                                                // is not marked Paid, a later insert-path purchase
                                                                // deletes it along with other unpaid records.
                                                                UserPackage userUpgradePackage = new UserPackage();
                                                                userUpgradePackage.SystemPackageId = systemPackage._id;
                                                                userUpgradePackage.SystemPackagePriceId = systemPackagePrice._id;
                                                                userUpgradePackage.UserCompanyID = activeUserPackageDetailLastOne.UserCompanyID;
                                                                userUpgradePackage.StartDate = addStartDate;
                                                                userUpgradePackage.EndDate = addEndDate;
                                                                userUpgradePackage.StripeSubscriptionId = "";
                                                                userUpgradePackage.IsActive = false;
                                                                userUpgradePackage.IsLocked = activeUserPackageDetailLastOne.IsLocked;
                                                                userUpgradePackage.IsMonthly = systemPackagePrice.IsMonthly;
                                                                userUpgradePackage.Price = systemPackagePrice.Price;
                                                                userUpgradePackage.MonthCount = activeUserPackageDetailLastOne.MonthCount;
                                                                userUpgradePackage.PaymentStatus = "Not OverDue";
                                                                userUpgradePackage.IsDeleted = false;
                                                                userUpgradePackage.CreatedBy = activeUserPackageDetailLastOne.UserCompanyID;
                                                                userUpgradePackage.UpdatedBy = activeUserPackageDetailLastOne.UserCompanyID;
                                                                userUpgradePackage.CreatedDate = DateTime.Now;
                                                                userUpgradePackage.UpdatedDate = DateTime.Now;
                                                                userUpgradePackage.Isautorenewal = activeUserPackageDetailLastOne.Isautorenewal;
                                                                userUpgradePackage.IsWeb = systemPackage.IsWeb;
                                                                userUpgradePackage.UserPackagePaymentID = "";
                                                                _userPackage.InsertOne(userUpgradePackage);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Insert path. The company's active package, if any,
                                            // is wound down first: its subscriptions are
                                            // cancelled, its feature record is deactivated and its
                                            // unpaid records are deleted.
                                            UserPackage? activeUserPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                            if (activeUserPackage != null && !string.IsNullOrEmpty(activeUserPackage._id))
                                            {

                                                // In the monthly branch, cancelling and the deletion
                                                // below happen only when an active package exists. A
                                                // company without one goes straight to the
                                                // inactive-feature lookup.
                                                bool isSubscriptionCancel = await SubscriptionsCancel(userDetail._id);

                                                // Deactivating this feature record stops the old
                                                // limits from applying. It also makes the record
                                                // match the inactive-feature lookup below, which
                                                // supplies the usage counters for the new package.
                                                UserPackageFeature? activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == userDetail._id && x.UserPackageId == activeUserPackage._id).FirstOrDefault();
                                                if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                {
                                                    activeUserPackageFetaureDetail.IsActive = false;
                                                    activeUserPackageFetaureDetail.UpdatedBy = userDetail._id;
                                                    activeUserPackageFetaureDetail.UpdatedDate = DateTime.Now;
                                                    _userPackageFeature.ReplaceOne(m => m._id == activeUserPackageFetaureDetail._id, activeUserPackageFetaureDetail);
                                                }
                                                // Deletes outright, rather than flagging as deleted,
                                                // every company record whose status is not paid in
                                                // any letter case and not exactly Failed. For
                                                // example, Paid and PAID are kept, while Not OverDue
                                                // placeholders are removed, and so is a record whose
                                                // status is failed in lower case.
                                                List<UserPackage> activeUserPackageDetails = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.PaymentStatus.ToLower() != "paid" && x.PaymentStatus != "Failed" && x.UserCompanyID == userDetail._id).ToList();
                                                if (activeUserPackageDetails != null && activeUserPackageDetails.Count > 0)
                                                {
                                                    foreach (var itemUserPackage in activeUserPackageDetails)
                                                    {
                                                        if (!string.IsNullOrEmpty(itemUserPackage._id))
                                                        {
                                                            // Each matching record is removed by its own id, one
                                                            // delete call per record.
                                                            _userPackage.DeleteOne(x => x._id == itemUserPackage._id);
                                                        }
                                                    }
                                                }
                                            }
                                            // The most recently updated inactive feature record of
                                            // the company, from any package; after the
                                            // deactivation above, this is normally the record just
                                            // switched off. If no inactive feature record exists,
                                            // nothing is charged and the blank record is returned,
                                            // so a company that never had a feature record cannot
                                            // buy through this path.
                                            UserPackageFeature? activeUserPackagefetaurePaidDetail = await _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == false && x.UserCompanyId == userDetail._id).SortByDescending(x => x.UpdatedDate).FirstOrDefaultAsync();
                                            if (activeUserPackagefetaurePaidDetail != null && !string.IsNullOrEmpty(activeUserPackagefetaurePaidDetail._id))
                                            {
                                                if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                {
                                                    userDetail.StripeCustomerID = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                if (!userDetail.IsActive)
                                                {
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                var attachStripeId = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodID);
                                                await ChangeDefaultPayment(userDetail.StripeCustomerID);
                                                var priceId = systemPackagePrice.PriceID;
                                                var subscription = await SubscriptionsCustomer(userDetail.StripeCustomerID, priceId, userPackage.Isautorenewal, paymentMethodID);
                                                // Unlike the update path, only the subscription id
                                                // and the latest invoice id are required here. An
                                                // empty attach id is still written into the payment
                                                // record.
                                                if (!string.IsNullOrEmpty(subscription.subscriptionserviceId) && !string.IsNullOrEmpty(subscription.SubscriptionsLatestInvoiceId))
                                                {
                                                    UserPackagePayment userPackagePayment = new UserPackagePayment();
                                                    userPackagePayment.SystemPackageID = userPackage.SystemPackageId;
                                                    userPackagePayment.UserID = userDetail._id;
                                                    userPackagePayment.IsPaymentDone = true;
                                                    userPackagePayment.StripePaymentMethodsID = paymentMethodID;
                                                    userPackagePayment.StripeCustomerAttachID = attachStripeId;
                                                    userPackagePayment.SubscriptionsID = subscription.subscriptionserviceId;
                                                    userPackagePayment.SubscriptionsLatestInvoiceId = subscription.SubscriptionsLatestInvoiceId;
                                                    userPackagePayment.CreatedBy = userDetail._id;
                                                    userPackagePayment.UpdatedBy = userDetail._id;
                                                    userPackagePayment.CreatedDate = DateTime.Now;
                                                    userPackagePayment.UpdatedDate = DateTime.Now;
                                                    userPackagePayment.IsDeleted = false;
                                                    _userPackagePayment.InsertOne(userPackagePayment);
                                                    if (userPackagePayment != null && !string.IsNullOrEmpty(userPackagePayment._id))
                                                    {
                                                        // The new term starts at this moment. In the monthly
                                                        // branch the end is exactly one month later, with no
                                                        // day taken off, unlike the next-period records: a
                                                        // start on the 10th at 14:30 ends on the 10th of
                                                        // next month at 14:30.
                                                        DateTime startDate = DateTime.Now;
                                                        DateTime endDate = startDate.AddMonths(1);
                                                        if (!userPackage.IsMonthly)
                                                        {
                                                            endDate = startDate.AddYears(1);
                                                        }
                                                        // The blank instance created at the top is filled
                                                        // and inserted, so the returned object is the new
                                                        // record itself. StripeSubscriptionId, IsLocked,
                                                        // MonthCount and Isautorenewal come from the
                                                        // caller's request, not from the subscription
                                                        // result. The price fields come from the chosen
                                                        // price.
                                                        userPackageY.SystemPackageId = systemPackage._id;
                                                        userPackageY.SystemPackagePriceId = systemPackagePrice._id;
                                                        userPackageY.UserCompanyID = userDetail._id;
                                                        userPackageY.StartDate = startDate;
                                                        userPackageY.EndDate = endDate;
                                                        userPackageY.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                        userPackageY.IsActive = true;
                                                        userPackageY.IsLocked = userPackage.IsLocked;
                                                        userPackageY.IsMonthly = systemPackagePrice.IsMonthly;
                                                        userPackageY.Price = systemPackagePrice.Price;
                                                        userPackageY.MonthCount = userPackage.MonthCount;
                                                        userPackageY.PaymentStatus = "Paid";
                                                        userPackageY.IsDeleted = false;
                                                        userPackageY.CreatedBy = userDetail._id;
                                                        userPackageY.UpdatedBy = userDetail._id;
                                                        userPackageY.CreatedDate = DateTime.Now;
                                                        userPackageY.UpdatedDate = DateTime.Now;
                                                        userPackageY.Isautorenewal = userPackage.Isautorenewal;
                                                        userPackageY.IsWeb = systemPackage.IsWeb;
                                                        userPackageY.UserPackagePaymentID = userPackagePayment._id;
                                                        _userPackage.InsertOne(userPackageY);
                                                        // The month-and-year entry and the feature record
                                                        // are written only once the insert has given the
                                                        // record an _id, since both are handed that record
                                                        // or its id.
                                                        if (userPackageY != null && !string.IsNullOrEmpty(userPackageY._id))
                                                        {
                                                            // UserPackageMonthAndYearEntry receives the new
                                                            // record. It is called only in the insert paths,
                                                            // never when an existing record is updated.
                                                            var result = this.UserPackageMonthAndYearEntry(userPackageY);
                                                            // Usage counters come from the inactive feature
                                                            // record found above rather than from an active one,
                                                            // because the active one was switched off during the
                                                            // wind-down.
                                                            UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                            userPackageFeature.UserPackageId = userPackageY._id;
                                                            userPackageFeature.SystemPackageId = userPackageY.SystemPackageId;
                                                            userPackageFeature.UserCompanyId = userPackageY.UserCompanyID;
                                                            userPackageFeature.IsActive = userPackageY.IsActive;
                                                            userPackageFeature.IsAdsAllow = systemPackage.IsAdsAllow;
                                                            userPackageFeature.ArticalSavingCount = systemPackage.ArticalSavingCount;
                                                            userPackageFeature.ArticalSavingCountUsed = activeUserPackagefetaurePaidDetail.ArticalSavingCountUsed;
                                                            userPackageFeature.APDynamicQrCodeCount = systemPackage.APDynamicQrCodeCount;
                                                            userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackagefetaurePaidDetail.APDynamicQrCodeCountUsed;
                                                            userPackageFeature.BulkQrCodeCount = systemPackage.BulkQrCodeCount;
                                                            userPackageFeature.BulkQrCodeCountUsed = activeUserPackagefetaurePaidDetail.BulkQrCodeCountUsed;
                                                            userPackageFeature.DynamicQrCodeCount = systemPackage.DynamicQrCodeCount;
                                                            userPackageFeature.DynamicQrCodeCountUsed = activeUserPackagefetaurePaidDetail.DynamicQrCodeCountUsed;
                                                            userPackageFeature.StaticQrCodeCount = systemPackage.StaticQrCodeCount;
                                                            userPackageFeature.StaticQrCodeCountUsed = activeUserPackagefetaurePaidDetail.StaticQrCodeCountUsed;
                                                            userPackageFeature.DataStorageCount = systemPackage.DataStorageCount;
                                                            userPackageFeature.DataStorageCountUsed = activeUserPackagefetaurePaidDetail.DataStorageCountUsed;
                                                            userPackageFeature.MonthlyScanCount = systemPackage.MonthlyScanCount;
                                                            userPackageFeature.MonthlyScanCountUsed = activeUserPackagefetaurePaidDetail.MonthlyScanCountUsed;
                                                            userPackageFeature.SubAccountCount = systemPackage.SubAccountCount;
                                                            userPackageFeature.SubAccountCountUsed = activeUserPackagefetaurePaidDetail.SubAccountCountUsed;
                                                            userPackageFeature.IsChatEnabled = systemPackage.IsChatEnabled;
                                                            userPackageFeature.NoOfChatUser = systemPackage.NoOfChatUser;
                                                            userPackageFeature.NoOfChatUserCountUsed = activeUserPackagefetaurePaidDetail.NoOfChatUserCountUsed;
                                                            userPackageFeature.IsSSLCertificate = systemPackage.IsSSLCertificate;
                                                            userPackageFeature.IsAdvanceQrCodeSearch = systemPackage.IsAdvanceQrCodeSearch;
                                                            userPackageFeature.IsQrCodeSaveInWallet = systemPackage.IsQrCodeSaveInWallet;
                                                            userPackageFeature.IsQrCodeCategoryManaged = systemPackage.IsQrCodeCategoryManaged;
                                                            userPackageFeature.IsExportQrCode = systemPackage.IsExportQrCode;
                                                            userPackageFeature.IsEmailSupport = systemPackage.IsEmailSupport;
                                                            userPackageFeature.IsIndividualSupport = systemPackage.IsIndividualSupport;
                                                            userPackageFeature.IsIndividualPhoneSupport = systemPackage.IsIndividualPhoneSupport;
                                                            userPackageFeature.IsWhiteLabelling = systemPackage.IsWhiteLabelling;
                                                            userPackageFeature.IsYourBranding = systemPackage.IsYourBranding;
                                                            userPackageFeature.IsDeleted = false;
                                                            userPackageFeature.CreatedBy = userPackageFeature.UserCompanyId;
                                                            userPackageFeature.UpdatedBy = userPackageFeature.UserCompanyId;
                                                            userPackageFeature.CreatedDate = DateTime.Now;
                                                            userPackageFeature.UpdatedDate = DateTime.Now;
                                                            userPackageFeature.IsWeb = systemPackage.IsWeb;
                                                            _userPackageFeature.InsertOne(userPackageFeature);
                                                            // The metadata here carries the newly inserted
                                                            // package id.
                                                            var response = await SubscriptionsMetaDataAdd(subscription.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, userPackageY._id, userPackage.SystemPackageId);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Yearly branch, with the same order of steps as the
                                        // monthly one.
                                        DateTime currenatDate = DateTime.Now;
                                        // PreDate is yesterday at midnight, and NextDate is
                                        // midnight of the same calendar day one year on. For a
                                        // call on the 10th, now plus a year less a day is the 9th
                                        // a year later; cut to midnight and plus a day, that gives
                                        // the 10th a year later.
                                        DateTime PreDate = Convert.ToDateTime(currenatDate).Date.AddDays(-1);
                                        DateTime NextDate = Convert.ToDateTime(currenatDate.AddYears(1).AddDays(-1)).Date.AddDays(1);
                                        // The candidate record must lie wholly inside that
                                        // year-long window. As in the monthly branch, the first
                                        // match is taken with no sort.
                                        UserPackage userPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.UserCompanyID == userDetail._id && x.StartDate > PreDate && x.EndDate < NextDate).FirstOrDefault();
                                        SystemPackage systemPackageDeafult = new SystemPackage();
                                        if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                        {
                                            DateTime startDateTime = userPackageDetail.StartDate.Date;
                                            DateTime endDateTime = userPackageDetail.EndDate.Date;

                                            // The same test as in the monthly branch, over one
                                            // year: the stored end must equal currenatDate plus
                                            // one year less a day.
                                            if (startDateTime == currenatDate && endDateTime == currenatDate.AddYears(1).AddDays(-1))
                                            {
                                                systemPackageDeafult = _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == userPackageDetail.SystemPackageId).FirstOrDefault();
                                            }
                                        }
                                        // Update path for yearly prices, with the same non-default
                                        // package requirement.
                                        if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id) && systemPackageDeafult != null && !string.IsNullOrEmpty(systemPackageDeafult._id) && !systemPackageDeafult.IsDefault)
                                        {
                                            UserPackage? activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                            UserPackageFeature? activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == userDetail._id && x.UserPackageId == activeUserPackageDetail._id).FirstOrDefault();
                                            if (activeUserPackageDetail != null && activeUserPackageFetaureDetail != null)
                                            {
                                                bool isSubscriptionCancel = await SubscriptionsCancel(userDetail._id);
                                                if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                {
                                                    userDetail.StripeCustomerID = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                if (!userDetail.IsActive)
                                                {
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                var attachStripeId = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodID);
                                                await ChangeDefaultPayment(userDetail.StripeCustomerID);
                                                var priceId = systemPackagePrice.PriceID;
                                                var subscription = await SubscriptionsCustomer(userDetail.StripeCustomerID, priceId, userPackage.Isautorenewal, paymentMethodID);
                                                // The same three-id check as in the monthly update
                                                // path guards every write below.
                                                if (!string.IsNullOrEmpty(attachStripeId) && !string.IsNullOrEmpty(subscription.subscriptionserviceId) && !string.IsNullOrEmpty(subscription.SubscriptionsLatestInvoiceId))
                                                {
                                                    UserPackagePayment userPackagePayment = new UserPackagePayment();
                                                    userPackagePayment.SystemPackageID = userPackage.SystemPackageId;
                                                    userPackagePayment.UserID = userDetail._id;
                                                    userPackagePayment.IsPaymentDone = true;
                                                    userPackagePayment.StripePaymentMethodsID = paymentMethodID;
                                                    userPackagePayment.StripeCustomerAttachID = attachStripeId;
                                                    userPackagePayment.SubscriptionsID = subscription.subscriptionserviceId;
                                                    userPackagePayment.SubscriptionsLatestInvoiceId = subscription.SubscriptionsLatestInvoiceId;
                                                    userPackagePayment.CreatedBy = userDetail._id;
                                                    userPackagePayment.UpdatedBy = userDetail._id;
                                                    userPackagePayment.CreatedDate = DateTime.Now;
                                                    userPackagePayment.UpdatedDate = DateTime.Now;
                                                    userPackagePayment.IsDeleted = false;
                                                    _userPackagePayment.InsertOne(userPackagePayment);
                                                    if (!string.IsNullOrEmpty(userPackagePayment._id))
                                                    {
                                                        // The stored record keeps its dates and takes the
                                                        // new price fields and the Paid status.
                                                        userPackageDetail.IsMonthly = systemPackagePrice.IsMonthly;
                                                        userPackageDetail.Price = systemPackagePrice.Price;
                                                        userPackageDetail.IsActive = true;
                                                        userPackageDetail.PaymentStatus = "Paid";
                                                        userPackageDetail.UserPackagePaymentID = userPackagePayment._id;
                                                        userPackageDetail.UpdatedBy = userDetail._id;
                                                        userPackageDetail.UpdatedDate = DateTime.Now;
                                                        _userPackage.ReplaceOne(m => m._id == userPackageDetail._id, userPackageDetail);
                                                        userPackageY = userPackageDetail;
                                                        UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                        userPackageFeature.UserPackageId = userPackageDetail._id;
                                                        userPackageFeature.SystemPackageId = userPackageDetail.SystemPackageId;
                                                        userPackageFeature.UserCompanyId = userDetail._id;
                                                        userPackageFeature.IsActive = userPackageDetail.IsActive;
                                                        userPackageFeature.IsAdsAllow = systemPackage.IsAdsAllow;
                                                        userPackageFeature.ArticalSavingCount = systemPackage.ArticalSavingCount;
                                                        userPackageFeature.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                        userPackageFeature.APDynamicQrCodeCount = systemPackage.APDynamicQrCodeCount;
                                                        userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                        userPackageFeature.BulkQrCodeCount = systemPackage.BulkQrCodeCount;
                                                        userPackageFeature.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                        userPackageFeature.DynamicQrCodeCount = systemPackage.DynamicQrCodeCount;
                                                        userPackageFeature.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                        userPackageFeature.StaticQrCodeCount = systemPackage.StaticQrCodeCount;
                                                        userPackageFeature.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                        userPackageFeature.DataStorageCount = systemPackage.DataStorageCount;
                                                        userPackageFeature.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                        userPackageFeature.MonthlyScanCount = systemPackage.MonthlyScanCount;
                                                        userPackageFeature.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                        userPackageFeature.SubAccountCount = systemPackage.SubAccountCount;
                                                        userPackageFeature.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                        userPackageFeature.IsChatEnabled = systemPackage.IsChatEnabled;
                                                        userPackageFeature.NoOfChatUser = systemPackage.NoOfChatUser;
                                                        userPackageFeature.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                        userPackageFeature.IsSSLCertificate = systemPackage.IsSSLCertificate;
                                                        userPackageFeature.IsAdvanceQrCodeSearch = systemPackage.IsAdvanceQrCodeSearch;
                                                        userPackageFeature.IsQrCodeSaveInWallet = systemPackage.IsQrCodeSaveInWallet;
                                                        userPackageFeature.IsQrCodeCategoryManaged = systemPackage.IsQrCodeCategoryManaged;
                                                        userPackageFeature.IsExportQrCode = systemPackage.IsExportQrCode;
                                                        userPackageFeature.IsEmailSupport = systemPackage.IsEmailSupport;
                                                        userPackageFeature.IsIndividualSupport = systemPackage.IsIndividualSupport;
                                                        userPackageFeature.IsIndividualPhoneSupport = systemPackage.IsIndividualPhoneSupport;
                                                        userPackageFeature.IsWhiteLabelling = systemPackage.IsWhiteLabelling;
                                                        userPackageFeature.IsYourBranding = systemPackage.IsYourBranding;
                                                        userPackageFeature.IsDeleted = false;
                                                        userPackageFeature.CreatedBy = userPackageFeature.UserCompanyId;
                                                        userPackageFeature.UpdatedBy = userPackageFeature.UserCompanyId;
                                                        userPackageFeature.CreatedDate = DateTime.Now;
                                                        userPackageFeature.UpdatedDate = DateTime.Now;
                                                        userPackageFeature.IsWeb = systemPackage.IsWeb;
                                                        _userPackageFeature.InsertOne(userPackageFeature);
                                                        var response = await SubscriptionsMetaDataAdd(subscription.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, userPackageDetail._id, userPackage.SystemPackageId);

                                                        // All company records are read again to find the
                                                        // latest start.
                                                        List<UserPackage> activeUserPackageDetails = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.UserCompanyID == userPackage.UserCompanyID).ToList();
                                                        if (activeUserPackageDetails != null && activeUserPackageDetails.Count > 0)
                                                        {
                                                            var activeUserPackageDetailLastOne = activeUserPackageDetails.OrderByDescending(x => x.StartDate).FirstOrDefault();

                                                            if (activeUserPackageDetailLastOne != null && !string.IsNullOrEmpty(activeUserPackageDetailLastOne._id))
                                                            {
                                                                // The next yearly period starts one year after the
                                                                // latest start and ends one year later less a day. A
                                                                // latest start on the 10th gives a record from the
                                                                // 10th a year on through the 9th two years on.
                                                                DateTime addStartDate = activeUserPackageDetailLastOne.StartDate.AddYears(1);
                                                                DateTime addEndDate = addStartDate.AddYears(1).AddDays(-1);
                                                                UserPackage userUpgradePackage = new UserPackage();
                                                                userUpgradePackage.SystemPackageId = systemPackage._id;
                                                                // A placeholder with the same fields as the monthly
                                                                // one. Being unpaid, it is removed by the next
                                                                // insert-path purchase.
                                                                userUpgradePackage.SystemPackagePriceId = systemPackagePrice._id;
                                                                userUpgradePackage.UserCompanyID = activeUserPackageDetailLastOne.UserCompanyID;
                                                                userUpgradePackage.StartDate = addStartDate;
                                                                userUpgradePackage.EndDate = addEndDate;
                                                                userUpgradePackage.StripeSubscriptionId = "";
                                                                userUpgradePackage.IsActive = false;
                                                                userUpgradePackage.IsLocked = activeUserPackageDetailLastOne.IsLocked;
                                                                userUpgradePackage.IsMonthly = systemPackagePrice.IsMonthly;
                                                                userUpgradePackage.Price = systemPackagePrice.Price;
                                                                userUpgradePackage.MonthCount = activeUserPackageDetailLastOne.MonthCount;
                                                                userUpgradePackage.PaymentStatus = "Not OverDue";
                                                                userUpgradePackage.IsDeleted = false;
                                                                userUpgradePackage.CreatedBy = activeUserPackageDetailLastOne.UserCompanyID;
                                                                userUpgradePackage.UpdatedBy = activeUserPackageDetailLastOne.UserCompanyID;
                                                                userUpgradePackage.CreatedDate = DateTime.Now;
                                                                userUpgradePackage.UpdatedDate = DateTime.Now;
                                                                userUpgradePackage.Isautorenewal = activeUserPackageDetailLastOne.Isautorenewal;
                                                                userUpgradePackage.IsWeb = systemPackage.IsWeb;
                                                                userUpgradePackage.UserPackagePaymentID = "";
                                                                _userPackage.InsertOne(userUpgradePackage);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Yearly insert path. It differs from the monthly one
                                            // in that the deletion of unpaid records runs whether
                                            // or not an active package was found.
                                            UserPackage? activeUserPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                            if (activeUserPackage != null && !string.IsNullOrEmpty(activeUserPackage._id))
                                            {
                                                // Cancelling and feature deactivation still depend
                                                // on an active package existing.
                                                bool isSubscriptionCancel = await SubscriptionsCancel(userDetail._id);
                                                UserPackageFeature? activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == userDetail._id && x.UserPackageId == activeUserPackage._id).FirstOrDefault();
                                                if (activeUserPackageFetaureDetail != null && !string.IsNullOrEmpty(activeUserPackageFetaureDetail._id))
                                                {
                                                    activeUserPackageFetaureDetail.IsActive = false;
                                                    activeUserPackageFetaureDetail.UpdatedBy = userDetail._id;
                                                    activeUserPackageFetaureDetail.UpdatedDate = DateTime.Now;
                                                    _userPackageFeature.ReplaceOne(m => m._id == activeUserPackageFetaureDetail._id, activeUserPackageFetaureDetail);
                                                }
                                            }
                                            // Runs on every yearly insert-path call. Records not
                                            // paid in any letter case and not exactly Failed are
                                            // deleted, including next-period placeholders.
                                            List<UserPackage> activeUserPackageDetails = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.PaymentStatus.ToLower() != "paid" && x.PaymentStatus != "Failed" && x.UserCompanyID == userDetail._id).ToList();
                                            if (activeUserPackageDetails != null && activeUserPackageDetails.Count > 0)
                                            {
                                                foreach (var itemUserPackage in activeUserPackageDetails)
                                                {
                                                    if (!string.IsNullOrEmpty(itemUserPackage._id))
                                                    {
                                                        _userPackage.DeleteOne(x => x._id == itemUserPackage._id);
                                                    }
                                                }
                                            }
                                            // Usage counters come from the same source as in the
                                            // monthly branch: the company's most recently updated
                                            // inactive feature record.
                                            UserPackageFeature? activeUserPackagefetaurePaidDetail = await _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == false && x.UserCompanyId == userDetail._id).SortByDescending(x => x.UpdatedDate).FirstOrDefaultAsync();
                                            if (activeUserPackagefetaurePaidDetail != null && !string.IsNullOrEmpty(activeUserPackagefetaurePaidDetail._id))
                                            {
                                                if (string.IsNullOrEmpty(userDetail.StripeCustomerID))
                                                {
                                                    userDetail.StripeCustomerID = await CreatStripeUser(userDetail.Email, userDetail.Name);
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                if (!userDetail.IsActive)
                                                {
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                var attachStripeId = await PaymentMethodsCustomerAttach(userDetail.StripeCustomerID, paymentMethodID);
                                                await ChangeDefaultPayment(userDetail.StripeCustomerID);
                                                var priceId = systemPackagePrice.PriceID;
                                                var subscription = await SubscriptionsCustomer(userDetail.StripeCustomerID, priceId, userPackage.Isautorenewal, paymentMethodID);
                                                // As in the monthly insert path, the attach id is
                                                // not required.
                                                if (!string.IsNullOrEmpty(subscription.subscriptionserviceId) && !string.IsNullOrEmpty(subscription.SubscriptionsLatestInvoiceId))
                                                {
                                                    UserPackagePayment userPackagePayment = new UserPackagePayment();
                                                    userPackagePayment.SystemPackageID = userPackage.SystemPackageId;
                                                    userPackagePayment.UserID = userDetail._id;
                                                    userPackagePayment.IsPaymentDone = true;
                                                    userPackagePayment.StripePaymentMethodsID = paymentMethodID;
                                                    userPackagePayment.StripeCustomerAttachID = attachStripeId;
                                                    userPackagePayment.SubscriptionsID = subscription.subscriptionserviceId;
                                                    userPackagePayment.SubscriptionsLatestInvoiceId = subscription.SubscriptionsLatestInvoiceId;
                                                    userPackagePayment.CreatedBy = userDetail._id;
                                                    userPackagePayment.UpdatedBy = userDetail._id;
                                                    userPackagePayment.CreatedDate = DateTime.Now;
                                                    userPackagePayment.UpdatedDate = DateTime.Now;
                                                    userPackagePayment.IsDeleted = false;
                                                    _userPackagePayment.InsertOne(userPackagePayment);
                                                    if (userPackagePayment != null && !string.IsNullOrEmpty(userPackagePayment._id))
                                                    {
                                                        // The end keeps the start's time of day and falls
                                                        // one day short of a full term. A yearly purchase on
                                                        // the 10th at 14:30 ends on the 9th one year later
                                                        // at 14:30.
                                                        DateTime startDate = DateTime.Now;
                                                        DateTime endDate = startDate.AddMonths(1).AddDays(-1);
                                                        if (!userPackage.IsMonthly)
                                                        {
                                                            endDate = startDate.AddYears(1).AddDays(-1);
                                                        }
                                                        // The record is filled from the same sources as in
                                                        // the monthly insert path, with the yearly dates
                                                        // above.
                                                        userPackageY.SystemPackageId = systemPackage._id;
                                                        userPackageY.SystemPackagePriceId = systemPackagePrice._id;
                                                        userPackageY.UserCompanyID = userDetail._id;
                                                        userPackageY.StartDate = startDate;
                                                        userPackageY.EndDate = endDate;
                                                        userPackageY.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                        userPackageY.IsActive = true;
                                                        userPackageY.IsLocked = userPackage.IsLocked;
                                                        userPackageY.IsMonthly = systemPackagePrice.IsMonthly;
                                                        userPackageY.Price = systemPackagePrice.Price;
                                                        userPackageY.MonthCount = userPackage.MonthCount;
                                                        userPackageY.PaymentStatus = "Paid";
                                                        userPackageY.IsDeleted = false;
                                                        userPackageY.CreatedBy = userDetail._id;
                                                        userPackageY.UpdatedBy = userDetail._id;
                                                        userPackageY.CreatedDate = DateTime.Now;
                                                        userPackageY.UpdatedDate = DateTime.Now;
                                                        userPackageY.Isautorenewal = userPackage.Isautorenewal;
                                                        userPackageY.IsWeb = systemPackage.IsWeb;
                                                        userPackageY.UserPackagePaymentID = userPackagePayment._id;
                                                        _userPackage.InsertOne(userPackageY);
                                                        if (userPackageY != null && !string.IsNullOrEmpty(userPackageY._id))
                                                        {
                                                            // As in the monthly insert path, the month-and-year
                                                            // entry is made only for this newly inserted record.
                                                            var result = this.UserPackageMonthAndYearEntry(userPackageY);
                                                            UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                            userPackageFeature.UserPackageId = userPackageY._id;
                                                            userPackageFeature.SystemPackageId = userPackageY.SystemPackageId;
                                                            userPackageFeature.UserCompanyId = userPackageY.UserCompanyID;
                                                            userPackageFeature.IsActive = userPackageY.IsActive;
                                                            userPackageFeature.IsAdsAllow = systemPackage.IsAdsAllow;
                                                            userPackageFeature.ArticalSavingCount = systemPackage.ArticalSavingCount;
                                                            userPackageFeature.ArticalSavingCountUsed = activeUserPackagefetaurePaidDetail.ArticalSavingCountUsed;
                                                            userPackageFeature.APDynamicQrCodeCount = systemPackage.APDynamicQrCodeCount;
                                                            userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackagefetaurePaidDetail.APDynamicQrCodeCountUsed;
                                                            userPackageFeature.BulkQrCodeCount = systemPackage.BulkQrCodeCount;
                                                            userPackageFeature.BulkQrCodeCountUsed = activeUserPackagefetaurePaidDetail.BulkQrCodeCountUsed;
                                                            userPackageFeature.DynamicQrCodeCount = systemPackage.DynamicQrCodeCount;
                                                            userPackageFeature.DynamicQrCodeCountUsed = activeUserPackagefetaurePaidDetail.DynamicQrCodeCountUsed;
                                                            userPackageFeature.StaticQrCodeCount = systemPackage.StaticQrCodeCount;
                                                            userPackageFeature.StaticQrCodeCountUsed = activeUserPackagefetaurePaidDetail.StaticQrCodeCountUsed;
                                                            userPackageFeature.DataStorageCount = systemPackage.DataStorageCount;
                                                            userPackageFeature.DataStorageCountUsed = activeUserPackagefetaurePaidDetail.DataStorageCountUsed;
                                                            userPackageFeature.MonthlyScanCount = systemPackage.MonthlyScanCount;
                                                            userPackageFeature.MonthlyScanCountUsed = activeUserPackagefetaurePaidDetail.MonthlyScanCountUsed;
                                                            userPackageFeature.SubAccountCount = systemPackage.SubAccountCount;
                                                            userPackageFeature.SubAccountCountUsed = activeUserPackagefetaurePaidDetail.SubAccountCountUsed;
                                                            userPackageFeature.IsChatEnabled = systemPackage.IsChatEnabled;
                                                            userPackageFeature.NoOfChatUser = systemPackage.NoOfChatUser;
                                                            userPackageFeature.NoOfChatUserCountUsed = activeUserPackagefetaurePaidDetail.NoOfChatUserCountUsed;
                                                            userPackageFeature.IsSSLCertificate = systemPackage.IsSSLCertificate;
                                                            userPackageFeature.IsAdvanceQrCodeSearch = systemPackage.IsAdvanceQrCodeSearch;
                                                            userPackageFeature.IsQrCodeSaveInWallet = systemPackage.IsQrCodeSaveInWallet;
                                                            userPackageFeature.IsQrCodeCategoryManaged = systemPackage.IsQrCodeCategoryManaged;
                                                            userPackageFeature.IsExportQrCode = systemPackage.IsExportQrCode;
                                                            userPackageFeature.IsEmailSupport = systemPackage.IsEmailSupport;
                                                            userPackageFeature.IsIndividualSupport = systemPackage.IsIndividualSupport;
                                                            userPackageFeature.IsIndividualPhoneSupport = systemPackage.IsIndividualPhoneSupport;
                                                            userPackageFeature.IsWhiteLabelling = systemPackage.IsWhiteLabelling;
                                                            userPackageFeature.IsYourBranding = systemPackage.IsYourBranding;
                                                            userPackageFeature.IsDeleted = false;
                                                            userPackageFeature.CreatedBy = userPackageFeature.UserCompanyId;
                                                            userPackageFeature.UpdatedBy = userPackageFeature.UserCompanyId;
                                                            userPackageFeature.CreatedDate = DateTime.Now;
                                                            userPackageFeature.UpdatedDate = DateTime.Now;
                                                            userPackageFeature.IsWeb = systemPackage.IsWeb;
                                                            _userPackageFeature.InsertOne(userPackageFeature);
                                                            var response = await SubscriptionsMetaDataAdd(subscription.subscriptionserviceId, userDetail.StripeCustomerID, userDetail._id, userPackageY._id, userPackage.SystemPackageId);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    //Send Notification
                                    if (userPackageY != null && !string.IsNullOrEmpty(userPackageY._id) && !userPackageY.Isautorenewal)
                                    {
                                        // Only a paid record that does not renew gets an expiry
                                        // notice; with auto-renewal on, nothing is written. The
                                        // notice is due the day after EndDate, at the same time of
                                        // day: an EndDate on the 9th at 14:30 gives the 10th at
                                        // 14:30.
                                        DateTime notificationLocalDateTime = userPackageY.EndDate.AddDays(1);
                                        // Only the year, month and day of this offset are read
                                        // next. The DateTimeOffset constructor keeps the clock
                                        // time, so those parts equal the ones in
                                        // notificationLocalDateTime, whatever offset it picks.
                                        DateTimeOffset notificationServerDateTime = new DateTimeOffset(notificationLocalDateTime);
                                        DateTime notificationDate = new DateTime(notificationServerDateTime.Year, notificationServerDateTime.Month, notificationServerDateTime.Day);
                                        // That day at midnight is labelled UTC, so it stands for
                                        // the start of the due day in UTC.
                                        notificationDate = DateTime.SpecifyKind(notificationDate, DateTimeKind.Utc);
                                        TimeZoneInfo timeZoneInfo = (TimeZoneInfo.Local);
                                        // The value is converted to the server's local zone and
                                        // kept with that offset. On a server at UTC+2, a due day
                                        // of the 10th becomes the 10th at 02:00 +02:00; at UTC-5
                                        // it becomes the 9th at 19:00 -05:00.
                                        DateTimeOffset convertedDateTimeOffset = TimeZoneInfo.ConvertTime(notificationDate, timeZoneInfo);
                                        Entities.Notification notificationDetail = new Entities.Notification();
                                        notificationDetail.UserCompanyID = userDetail._id;
                                        notificationDetail.Title = "User Package Expired";
                                        // The text names the package being bought, which on the
                                        // update path can differ from the package stored on the
                                        // record.
                                        notificationDetail.Description = "Your Lumeno subscription " + systemPackage.PackageName + " is expired.";
                                        // The expiry is the package end. NotificationDate and
                                        // NotificationSentDate are the local due time one day
                                        // later, while NotificationServerDateTime holds the
                                        // converted value.
                                        notificationDetail.NotificationExpiryDate = userPackageY.EndDate;
                                        notificationDetail.NotificationDate = notificationLocalDateTime;
                                        notificationDetail.NotificationSentDate = notificationLocalDateTime;
                                        // TargetID and TargetType tie the notice to this package
                                        // record.
                                        notificationDetail.TargetID = userPackageY._id;
                                        notificationDetail.TargetType = "USER_PACKAGE";
                                        notificationDetail.IsDeleted = false;
                                        notificationDetail.CreatedBy = userDetail._id;
                                        notificationDetail.UpdatedBy = userDetail._id;
                                        notificationDetail.CreatedDate = DateTime.Now;
                                        notificationDetail.UpdatedDate = DateTime.Now;
                                        notificationDetail.IsRead = false;
                                        // The notice is stored as unread and unsent.
                                        notificationDetail.IsSent = false;
                                        notificationDetail.NotificationServerDateTime = convertedDateTimeOffset;
                                        _notification.InsertOne(notificationDetail);
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns the paid record, or the blank instance when any step was skipped. A
                // record returned from the update path is the stored one, with the _id it already
                // had.
                return userPackageY;
            }
            catch (Exception ex)
            {
                // Any exception, from the database or from the Stripe helpers, is caught and a new
                // blank UserPackage is returned. Writes made before the exception, such as a saved
                // customer id or a payment record, stay in place.
                return new UserPackage();
            }
        }
        #endregion
    }
}
