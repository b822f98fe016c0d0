/*
 * Turns a paid Stripe invoice webhook event into subscription records in MongoDB. It reads the
 * package, price, user, coupon and auto-renewal values from the metadata of the invoice's first
 * line item, then branches on billing_reason. A first invoice ("subscription_create") retires the
 * user's current package, then inserts a payment, a package, a feature record and a scheduled
 * notification. A renewal invoice ("subscription_cycle") promotes a stored draft package to paid
 * and swaps its feature record. In both branches the limits come from the system package, while
 * usage counters carry over from the previous feature record; duplicates, unmatched invoices and
 * other reasons go to the error log instead.
 */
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
        /// Returns the UserPackage this event produced: the newly inserted package for a first
        /// invoice, the stored draft package for a renewal, or an empty UserPackage when nothing
        /// applies. Exceptions are caught and logged rather than rethrown. The method needs
        /// model.data.objectName and at least one invoice line, or the first metadata read throws
        /// into the catch block.
        /// </summary>
        public async Task<UserPackage> InvoicePaymentSucceeded(LatestStripeEventDeSerilizeModel model)
        {
            // Stays an empty UserPackage unless a branch below fills it or replaces it, so callers
            // must not assume it has an _id.
            UserPackage retval = new UserPackage();
            try
            {
                // Any status other than the exact string "paid" skips all processing and returns
                // the empty package.
                if (model.data.objectName.status == "paid") // successful payments
                {
                    string PackageID = "";
                    string PackagePriceID = "";
                    // Auto-renewal defaults to true when the metadata has no Isautorenewal key or
                    // its value is empty.
                    Boolean Isautorenewal=true;
                    // The coupon stays empty when the metadata carries no coupon; it is stored on
                    // the payment record as is.
                    string COUPON_ID = "";
                    string UserID = "";
                    // Only the first invoice line's metadata is read; metadata on later lines is
                    // ignored.
                    if (model.data.objectName.lines.data[0].Metadata != null && model.data.objectName.lines.data[0].Metadata.Count() > 0)
                    {
                        // Keys are matched exactly and case-sensitively, and a key seen again
                        // later in the loop overwrites the earlier value.
                        foreach (KeyValuePair<string, string> ms in model.data.objectName.lines.data[0].Metadata)
                        {
                            if (ms.Key == "PackageID")
                            {
                                PackageID = ms.Value;
                            }
                            if (ms.Key == "PackagePriceID")
                            {
                                PackagePriceID = ms.Value;
                            }
                            if (ms.Key == "Isautorenewal" && !string.IsNullOrEmpty(ms.Value))
                            {
                                // Convert.ToBoolean accepts "true" or "false" in any letter case;
                                // any other text, such as "1", throws FormatException, which
                                // aborts the whole event through the catch block.
                                Isautorenewal = Convert.ToBoolean(ms.Value);
                            }
                            if (ms.Key == "COUPON_ID")
                            {
                                COUPON_ID = ms.Value;
                            }
                            if (ms.Key == "UserID")
                            {
                                UserID = ms.Value;
                            }
                        }
                    }

                    // PackageID, UserID and PackagePriceID are all required; if any is missing,
                    // the event is dropped without an error-log entry and the empty package is
                    // returned.
                    if(!string.IsNullOrEmpty(PackageID) && !string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(PackagePriceID))
                    {
                        // Dispatch on Stripe's billing_reason: "subscription_create" builds a new
                        // package, "subscription_cycle" completes a renewal, and every other
                        // reason is only logged.
                        if (model.data.objectName.billing_reason == "subscription_create")
                        {
                            UserPackage lastPackage = new UserPackage();

                            // Acts as an idempotency check. A payment record already keyed by this
                            // subscription and invoice id means the same invoice was handled
                            // before, so a repeated delivery is logged instead of creating a
                            // second package.
                            var checkOldPckageExist = await _userPackagePayment.Find(x => x.IsDeleted == false && x.UserID == UserID && x.SubscriptionsID == model.data.objectName.subscription && x.SubscriptionsLatestInvoiceId == model.data.objectName.id).FirstOrDefaultAsync();
                            if (checkOldPckageExist == null)
                            {
                                // Loads every non-deleted paid package of the user, whether active
                                // or not; an empty list means a first-time buyer, and nothing is
                                // retired.
                                var alllastdata = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserID && x.PaymentStatus == "Paid").ToListAsync();
                                if (alllastdata.Count() > 0)
                                {
                                    // lastPackage is the newest paid package by CreatedDate,
                                    // active or not. lastuserpackage below is the first active
                                    // one. The two can be different records.
                                    lastPackage = alllastdata.OrderByDescending(M => M.CreatedDate).FirstOrDefault();

                                    // Passed to SubscriptionsCancel as the kind of cancellation to
                                    // perform on the previous subscription.
                                    string cancelType = "cancel";
                                    // The IsDeleted and PaymentStatus tests repeat the query
                                    // filter; in effect this picks the first active package in the
                                    // order the query returned them.
                                    var lastuserpackage = alllastdata.Where(x => x.IsActive == true && x.IsDeleted == false && x.PaymentStatus == "Paid").FirstOrDefault();
                                    if (lastuserpackage != null && !string.IsNullOrEmpty(lastuserpackage._id))
                                    {
                                        // Cash packages are retired here by flipping flags on the
                                        // package, its feature record and its pending
                                        // notification. Any other active package is handed to
                                        // SubscriptionsCancel with the user ID instead.
                                        if (lastuserpackage.IsCash == true)
                                        {
                                            lastuserpackage.IsActive = false;
                                            lastuserpackage.UpdatedDate = DateTime.Now;
                                            // Synchronous ReplaceOne, so the deactivation is
                                            // written before the feature and notification lookups
                                            // that follow.
                                            _userPackage.ReplaceOne(m => m._id == lastuserpackage._id, lastuserpackage);

                                            // The feature record retired here is the one tied to
                                            // lastuserpackage, which was just deactivated.
                                            var lastuserpackageDetlis = await _userPackageFeature.Find(x => x.UserPackageId == lastuserpackage._id).FirstOrDefaultAsync();
                                            if (lastuserpackageDetlis != null && !string.IsNullOrEmpty(lastuserpackageDetlis._id))
                                            {
                                                lastuserpackageDetlis.IsActive = false;
                                                lastuserpackageDetlis.UpdatedDate = DateTime.Now;
                                                _userPackageFeature.ReplaceOne(m => m._id == lastuserpackageDetlis._id, lastuserpackageDetlis);
                                            }

                                            // An unread, non-deleted notification aimed at the
                                            // retired package is soft-deleted, so its renewal or
                                            // expiry message is not shown for a package that is no
                                            // longer active.
                                            var notificationDetail = _notification.Find(x => x.IsDeleted == false && x.IsRead == false && x.TargetID == lastuserpackage._id).FirstOrDefault();
                                            if (notificationDetail != null && !string.IsNullOrEmpty(notificationDetail._id))
                                            {
                                                notificationDetail.IsDeleted = true;
                                                notificationDetail.UpdatedDate = DateTime.Now;
                                                _notification.ReplaceOne(m => m._id == notificationDetail._id, notificationDetail);
                                            }

                                        }
                                        else
                                        {
                                            // Cancellation of the old package is delegated to
                                            // SubscriptionsCancel on this partial class, keyed by
                                            // user ID rather than by package.
                                            bool oldPackageCancel = await SubscriptionsCancel(UserID, cancelType);
                                        }
                                        
                                    }
                                }

                                // The catalog package and price are looked up by the IDs from the
                                // metadata; a deleted or unknown ID makes the check below fail.
                                var systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x._id == PackageID).FirstOrDefaultAsync();
                                var PackagePriceDetail = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == PackagePriceID).FirstOrDefaultAsync();
                                // The company is matched by the invoice's Stripe customer ID, not
                                // by the metadata UserID. FirstAsync throws when no company
                                // matches, which ends in the catch block.
                                var userdata = await _userCompany.Find(x => x.IsDeleted == false && x.StripeCustomerID == model.data.objectName.customer).FirstAsync();
                                // When this check fails, nothing more is written, but any old
                                // package retired above stays deactivated.
                                if (userdata != null && systemPackageDetail != null && PackagePriceDetail != null && !string.IsNullOrEmpty(PackagePriceDetail._id) && !string.IsNullOrEmpty(systemPackageDetail._id) && !string.IsNullOrEmpty(userdata._id))
                                {
                                    // A deactivated company is switched back on, because it has
                                    // just paid.
                                    if (userdata.IsActive == false)
                                    {
                                        userdata.IsActive = true;
                                        _userCompany.ReplaceOne(m => m._id == userdata._id, userdata);
                                    }
                                    // Starts as an empty feature record, so a first-time buyer
                                    // gets default used counts when they are copied below.
                                    UserPackageFeature lastuserpackageDetlis = new UserPackageFeature();
                                    // The used counts come from the feature record of lastPackage,
                                    // the newest paid package, which is not necessarily the cash
                                    // package retired above.
                                    if (lastPackage != null && !string.IsNullOrEmpty(lastPackage._id))
                                    {
                                        var lastFeature = await _userPackageFeature.Find(x => x.UserPackageId == lastPackage._id).FirstOrDefaultAsync();
                                        if (lastFeature != null && !string.IsNullOrEmpty(lastFeature._id))
                                        {
                                            lastuserpackageDetlis = lastFeature;
                                        }
                                    }

                                    // The payment record is inserted before the package is built,
                                    // because the package stores this record's _id as
                                    // UserPackagePaymentID.
                                    UserPackagePayment userPackagePayment = new UserPackagePayment();
                                    userPackagePayment.SystemPackageID = systemPackageDetail._id;
                                    userPackagePayment.UserID = userdata._id;
                                    userPackagePayment.IsPaymentDone = true;
                                    userPackagePayment.StripePaymentMethodsID = "";
                                    userPackagePayment.StripeCustomerAttachID = "";
                                    // The subscription and invoice ids stored here are the keys
                                    // that the duplicate check above and the renewal branch below
                                    // search on.
                                    userPackagePayment.SubscriptionsID = model.data.objectName.subscription;
                                    userPackagePayment.SubscriptionsLatestInvoiceId = model.data.objectName.id;
                                    userPackagePayment.CreatedBy = userdata._id;
                                    userPackagePayment.UpdatedBy = userdata._id;
                                    userPackagePayment.CreatedDate = DateTime.Now;
                                    userPackagePayment.UpdatedDate = DateTime.Now;
                                    userPackagePayment.IsDeleted = false;
                                    userPackagePayment.StripeCouponID = COUPON_ID;
                                    _userPackagePayment.InsertOne(userPackagePayment);
                                    var startDate = DateTime.Now;
                                    // A monthly package ends the day before the same day next
                                    // month: starting on the 10th, it ends on the 9th. AddMonths
                                    // clamps to shorter months, so a start on the 31st before a
                                    // 30-day month gives the 30th, minus one, the 29th. Yearly
                                    // packages use the same rule over one year.
                                    var finalDate = startDate.AddMonths(1).AddDays(-1);
                                    if (systemPackageDetail.IsMonthly == false)
                                    {
                                        finalDate = startDate.AddYears(1).AddDays(-1);
                                    }
                                     
                                    // The new package is built directly in retval, so the returned
                                    // object is the record inserted below.
                                    retval.IsActive = true;
                                    retval.Subscriptionstatus = "active";
                                    retval.PaymentStatus = "Paid";
                                    retval.SystemPackageId = systemPackageDetail._id;
                                    retval.SystemPackagePriceId = PackagePriceDetail._id;
                                    retval.UserCompanyID = userdata._id;
                                    retval.StartDate = startDate;
                                    retval.EndDate = finalDate;
                                    retval.StripeSubscriptionId = model.data.objectName.subscription;
                                    // The lock follows the company's IsWeb flag: web companies get
                                    // an unlocked package and all others get a locked one.
                                    if (userdata.IsWeb == true)
                                    {
                                        retval.IsLocked = false;
                                    }
                                    else
                                    {
                                        retval.IsLocked = true;
                                    }
                                    // MonthCount starts at zero for a new package.
                                    retval.IsMonthly = systemPackageDetail.IsMonthly;
                                    retval.Price = PackagePriceDetail.Price;
                                    retval.MonthCount = 0;
                                    retval.IsDeleted = false;
                                    retval.CreatedBy = userdata._id;
                                    retval.UpdatedBy = userdata._id;
                                    retval.CreatedDate = DateTime.Now;
                                    retval.UpdatedDate = DateTime.Now;
                                    retval.Isautorenewal = Isautorenewal;
                                    // IsWeb on the package comes from the system package, unlike
                                    // IsLocked, which follows the company.
                                    retval.IsWeb = systemPackageDetail.IsWeb;
                                    retval.UserPackagePaymentID = userPackagePayment._id;
                                    // Must come before the feature record and the notification,
                                    // which both store retval._id.
                                    _userPackage.InsertOne(retval);

                                    // Each limit is taken from the new system package and each
                                    // used count from the previous feature record, so usage
                                    // survives a plan change. A user who had used 40 dynamic QR
                                    // codes starts a 100-code plan at 40 of 100.
                                    var up = new UserPackageFeature();
                                    up.UserPackageId = retval._id;
                                    up.SystemPackageId = systemPackageDetail._id;
                                    up.UserCompanyId = userdata._id;
                                    // Copies the package's active flag, which was set to true
                                    // above.
                                    up.IsActive = retval.IsActive;
                                    up.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                    up.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                    up.ArticalSavingCountUsed = lastuserpackageDetlis.ArticalSavingCountUsed;
                                    up.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                    up.APDynamicQrCodeCountUsed = lastuserpackageDetlis.APDynamicQrCodeCountUsed;
                                    up.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                    up.BulkQrCodeCountUsed = lastuserpackageDetlis.BulkQrCodeCountUsed;
                                    up.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                    up.DynamicQrCodeCountUsed = lastuserpackageDetlis.DynamicQrCodeCountUsed;
                                    up.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                    up.StaticQrCodeCountUsed = lastuserpackageDetlis.StaticQrCodeCountUsed;
                                    up.DataStorageCount = systemPackageDetail.DataStorageCount;
                                    up.DataStorageCountUsed = lastuserpackageDetlis.DataStorageCountUsed;
                                    up.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                    up.MonthlyScanCountUsed = lastuserpackageDetlis.MonthlyScanCountUsed;
                                    up.SubAccountCount = systemPackageDetail.SubAccountCount;
                                    up.SubAccountCountUsed = lastuserpackageDetlis.SubAccountCountUsed;
                                    up.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                    up.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                    up.NoOfChatUserCountUsed = lastuserpackageDetlis.NoOfChatUserCountUsed;
                                    up.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                    up.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                    up.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                    up.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                    up.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                    up.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                    up.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                    up.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                    up.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                    up.IsYourBranding = systemPackageDetail.IsYourBranding;
                                    up.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                    up.IsDeleted = false;
                                    up.CreatedBy = retval.UserCompanyID;
                                    up.UpdatedBy = retval.UserCompanyID;
                                    up.CreatedDate = DateTime.Now;
                                    up.UpdatedDate = DateTime.Now;
                                    up.IsWeb = systemPackageDetail.IsWeb;
                                    _userPackageFeature.InsertOne(up);

                                    // retval._id is read from the package inserted above; the
                                    // notification is only created when it is set.
                                    if (retval != null && !string.IsNullOrEmpty(retval._id))
                                    {
                                        // The renewal day is the day after EndDate, which equals
                                        // the start date plus one month or one year.
                                        var renewaldate = retval.EndDate.AddDays(1);
                                        // EndDate comes from DateTime.Now, so this offset is the
                                        // server's own; only the year, month and day are used
                                        // next.
                                        var d = new DateTimeOffset(renewaldate);
                                        var date = new DateTime(d.Year, d.Month, d.Day);
                                        // The renewal day at midnight is labelled UTC, then
                                        // converted to the server's local zone. On a server at
                                        // UTC+5:30 this gives 05:30 local on the renewal day; at
                                        // UTC-5 it gives 19:00 on the evening before.
                                        date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
                                        TimeZoneInfo estZone = TimeZoneInfo.Local;
                                        var estTime = TimeZoneInfo.ConvertTime(date, estZone);
                                        d = new DateTimeOffset(estTime);

                                        Notification notification = new Notification();
                                        notification.UserCompanyID = retval.UserCompanyID;
                                        // Packages without auto-renewal get the "expired" text and
                                        // renewing ones get the "renewed" text; both are dated on
                                        // the renewal day.
                                        if (retval.Isautorenewal == false)
                                        {
                                            notification.Title = "User Package Expired";
                                            notification.Description = "Your Scan To Tell " + systemPackageDetail.PackageName + " subscription has expired.";
                                        }
                                        else
                                        {
                                            notification.Title = "User Package Renewal";
                                            notification.Description = "Your Scan To Tell " + systemPackageDetail.PackageName + " subscription has been renewed.";
                                        }
                                        // The notification expires on the package's last day but
                                        // is dated the following day.
                                        notification.NotificationExpiryDate = retval.EndDate;
                                        notification.NotificationDate = renewaldate;
                                        notification.NotificationSentDate = renewaldate;
                                        // TargetID links the notification to the package; this is
                                        // the link the cash-package retirement above uses to find
                                        // and soft-delete it.
                                        notification.TargetID = retval._id;
                                        notification.TargetType = "USER_PACKAGE";
                                        notification.IsDeleted = false;
                                        notification.CreatedBy = retval.UserCompanyID;
                                        notification.UpdatedBy = retval.UserCompanyID;
                                        notification.CreatedDate = DateTime.Now;
                                        notification.UpdatedDate = DateTime.Now;
                                        notification.IsRead = false;
                                        // Created both unread and unsent.
                                        notification.IsSent = false;
                                        notification.NotificationServerDateTime = d;
                                        _notification.InsertOne(notification);
                                    }
                                }
                            }
                            else
                            {
                                // Reached only when the invoice was already recorded; the existing
                                // payment record is serialized into the log.
                                var errorLogAdd = new ErrorLog();
                                errorLogAdd._id = null;
                                errorLogAdd.CreatedBy = "";
                                errorLogAdd.ErrorSection = "InvoicePaymentSucceeded subscription_create ==> ";
                                errorLogAdd.FullDescription = checkOldPckageExist.ToJson();
                                errorLogAdd.ShortDescription = model.data.objectName.billing_reason;
                                errorLogAdd.UpdatedBy = "";
                                errorLogAdd.CreatedDate = DateTime.Now;
                                errorLogAdd.UpdatedDate = DateTime.Now;
                                errorLogAdd.IsDeleted = false;
                                _errorLog.InsertOne(errorLogAdd);
                            }
                        }
                        else if (model.data.objectName.billing_reason == "subscription_cycle")
                        {
                            // Unlike the create branch, a renewal requires an existing payment
                            // record with this subscription and invoice id, plus a draft package
                            // pointing to it; this method does not create either.
                            var checkOldPckage = await _userPackagePayment.Find(x => x.IsDeleted == false && x.UserID == UserID && x.SubscriptionsID == model.data.objectName.subscription && x.SubscriptionsLatestInvoiceId == model.data.objectName.id).FirstOrDefaultAsync();
                            if (checkOldPckage != null && !string.IsNullOrEmpty(checkOldPckage._id))
                            {
                                // The draft is found by its payment link and the lowercase status
                                // "draft". If none exists, the branch ends without writing
                                // anything and without logging.
                                var checkPckage = _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserID && x.PaymentStatus == "draft" && x.UserPackagePaymentID == checkOldPckage._id).FirstOrDefault();
                                if (checkPckage != null && !string.IsNullOrEmpty(checkPckage._id))
                                {
                                    // From here on, the stored draft is the return value, even if
                                    // the checks below fail and it is never updated.
                                    retval = checkPckage;
                                    UserPackage lastPackage = new UserPackage();
                                    // Only active paid packages count here, and the newest by
                                    // CreatedDate is the one to replace. The draft is excluded by
                                    // its status.
                                    var alllastdata = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserID && x.PaymentStatus == "Paid" && x.IsActive==true).ToListAsync();
                                    if (alllastdata.Count() > 0)
                                    {
                                        lastPackage = alllastdata.OrderByDescending(M => M.CreatedDate).FirstOrDefault();
                                    }
                                    var systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x._id == PackageID).FirstOrDefaultAsync();
                                    var PackagePriceDetail = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == PackagePriceID).FirstOrDefaultAsync();
                                    // Unlike the create branch, the company is found by the
                                    // metadata UserID rather than by the Stripe customer ID.
                                    var userdata = await _userCompany.Find(x => x.IsDeleted == false && x._id == UserID).FirstOrDefaultAsync();
                                    // lastPackage keeps a null _id when no active paid package
                                    // exists, so a renewal with nothing to replace writes nothing.
                                    if (userdata != null && systemPackageDetail != null && PackagePriceDetail != null && !string.IsNullOrEmpty(PackagePriceDetail._id) && !string.IsNullOrEmpty(systemPackageDetail._id) && !string.IsNullOrEmpty(userdata._id) && lastPackage != null && !string.IsNullOrEmpty(lastPackage._id))
                                    {
                                        UserPackageFeature lastuserpackageDetlis = new UserPackageFeature();
                                        var lastFeature = await _userPackageFeature.Find(x => x.UserPackageId == lastPackage._id).FirstOrDefaultAsync();
                                        if (lastFeature != null && !string.IsNullOrEmpty(lastFeature._id))
                                        {
                                            lastuserpackageDetlis = lastFeature;
                                        }

                                        // Paying clears both a deactivated and a locked company
                                        // state.
                                        if (userdata.IsActive == false || userdata.IsLock==true)
                                        {
                                            userdata.IsActive = true;
                                            userdata.IsLock = false;
                                            userdata.UpdatedDate = DateTime.Now;
                                            _userCompany.ReplaceOne(m => m._id == userdata._id, userdata);
                                        }


                                        // The previous feature record and package are deactivated
                                        // before the new feature record is inserted.
                                        if (lastuserpackageDetlis != null && !string.IsNullOrEmpty(lastuserpackageDetlis._id))
                                        {
                                            lastuserpackageDetlis.IsActive = false;
                                            lastuserpackageDetlis.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == lastuserpackageDetlis._id, lastuserpackageDetlis);
                                        }
                                        if (lastPackage != null && !string.IsNullOrEmpty(lastPackage._id))
                                        {
                                            lastPackage.IsActive = false;
                                            lastPackage.UpdatedDate = DateTime.Now;
                                            _userPackage.ReplaceOne(m => m._id == lastPackage._id, lastPackage);
                                        }

                                        // Same carry-over as the create branch: limits come from
                                        // the system package and used counts from the feature
                                        // record of the package being replaced. IsActive is copied
                                        // from the draft as it was stored.
                                        var up = new UserPackageFeature();
                                        up.UserPackageId = retval._id;
                                        up.SystemPackageId = systemPackageDetail._id;
                                        up.UserCompanyId = userdata._id;
                                        up.IsActive = retval.IsActive;
                                        up.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                        up.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                        up.ArticalSavingCountUsed = lastuserpackageDetlis.ArticalSavingCountUsed;
                                        up.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                        up.APDynamicQrCodeCountUsed = lastuserpackageDetlis.APDynamicQrCodeCountUsed;
                                        up.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                        up.BulkQrCodeCountUsed = lastuserpackageDetlis.BulkQrCodeCountUsed;
                                        up.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                        up.DynamicQrCodeCountUsed = lastuserpackageDetlis.DynamicQrCodeCountUsed;
                                        up.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                        up.StaticQrCodeCountUsed = lastuserpackageDetlis.StaticQrCodeCountUsed;
                                        up.DataStorageCount = systemPackageDetail.DataStorageCount;
                                        up.DataStorageCountUsed = lastuserpackageDetlis.DataStorageCountUsed;
                                        up.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                        up.MonthlyScanCountUsed = lastuserpackageDetlis.MonthlyScanCountUsed;
                                        up.SubAccountCount = systemPackageDetail.SubAccountCount;
                                        up.SubAccountCountUsed = lastuserpackageDetlis.SubAccountCountUsed;
                                        up.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                        up.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                        up.NoOfChatUserCountUsed = lastuserpackageDetlis.NoOfChatUserCountUsed;
                                        up.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                        up.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                        up.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                        up.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                        up.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                        up.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                        up.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                        up.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                        up.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                        up.IsYourBranding = systemPackageDetail.IsYourBranding;
                                        up.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                        up.IsDeleted = false;
                                        up.CreatedBy = retval.UserCompanyID;
                                        up.UpdatedBy = retval.UserCompanyID;
                                        up.CreatedDate = DateTime.Now;
                                        up.UpdatedDate = DateTime.Now;
                                        up.IsWeb = systemPackageDetail.IsWeb;
                                        _userPackageFeature.InsertOne(up);

                                        // Only the status fields change; StartDate, EndDate and
                                        // Isautorenewal keep the values stored on the draft, and
                                        // the notification below uses them.
                                        retval.Subscriptionstatus = "Paid";
                                        retval.PaymentStatus = "Paid";
                                        retval.UpdatedDate = DateTime.Now;
                                        _userPackage.ReplaceOne(m => m._id == retval._id, retval);


                                        if (retval != null && !string.IsNullOrEmpty(retval._id))
                                        {
                                            // Same renewal-day computation as the create branch,
                                            // based on the draft's EndDate.
                                            var renewaldate = retval.EndDate.AddDays(1);
                                            var d = new DateTimeOffset(renewaldate);
                                            var date = new DateTime(d.Year, d.Month, d.Day);
                                            date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
                                            TimeZoneInfo estZone = TimeZoneInfo.Local;
                                            var estTime = TimeZoneInfo.ConvertTime(date, estZone);
                                            d = new DateTimeOffset(estTime);

                                            Notification notification = new Notification();
                                            notification.UserCompanyID = retval.UserCompanyID;
                                            if (retval.Isautorenewal == false)
                                            {
                                                notification.Title = "User Package Expired";
                                                notification.Description = "Your Scan To Tell " + systemPackageDetail.PackageName + " subscription has expired.";
                                            }
                                            else
                                            {
                                                notification.Title = "User Package Renewal";
                                                notification.Description = "Your Scan To Tell " + systemPackageDetail.PackageName + " subscription has been renewed.";
                                            }
                                            notification.NotificationExpiryDate = retval.EndDate;
                                            notification.NotificationDate = renewaldate;
                                            notification.NotificationSentDate = renewaldate;
                                            notification.TargetID = retval._id;
                                            notification.TargetType = "USER_PACKAGE";
                                            notification.IsDeleted = false;
                                            notification.CreatedBy = retval.UserCompanyID;
                                            notification.UpdatedBy = retval.UserCompanyID;
                                            notification.CreatedDate = DateTime.Now;
                                            notification.UpdatedDate = DateTime.Now;
                                            notification.IsRead = false;
                                            notification.IsSent = false;
                                            notification.NotificationServerDateTime = d;
                                            _notification.InsertOne(notification);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Logged when no payment record matches this subscription and
                                // invoice, so the renewal cannot be tied to a draft.
                                var errorLogAdd = new ErrorLog();
                                errorLogAdd._id = null;
                                errorLogAdd.CreatedBy = "";
                                errorLogAdd.ErrorSection = "InvoicePaymentSucceeded subscription_cycle ==> ";
                                errorLogAdd.FullDescription = checkOldPckage.ToJson();
                                errorLogAdd.ShortDescription = model.data.objectName.billing_reason;
                                errorLogAdd.UpdatedBy = "";
                                errorLogAdd.CreatedDate = DateTime.Now;
                                errorLogAdd.UpdatedDate = DateTime.Now;
                                errorLogAdd.IsDeleted = false;
                                _errorLog.InsertOne(errorLogAdd);
                            }
                        }
                        else
                        {
                            // Every other billing reason, such as a manual invoice or a
                            // subscription update, is only logged, with the whole event
                            // serialized.
                            var errorLogAdd = new ErrorLog();
                            errorLogAdd._id = null;
                            errorLogAdd.CreatedBy = "";
                            errorLogAdd.ErrorSection = "InvoicePaymentSucceeded Other ==> ";
                            errorLogAdd.FullDescription = model.ToJson();
                            errorLogAdd.ShortDescription = model.data.objectName.billing_reason;
                            errorLogAdd.UpdatedBy = "";
                            errorLogAdd.CreatedDate = DateTime.Now;
                            errorLogAdd.UpdatedDate = DateTime.Now;
                            errorLogAdd.IsDeleted = false;
                            _errorLog.InsertOne(errorLogAdd);
                        }
                    }
                }


                // Returns whatever retval holds at this point: a new package, a promoted draft, or
                // the empty default.
                return retval;
            }
            catch (Exception ex)
            {
                // Stores the full exception text in ErrorSection and its message in
                // ShortDescription. The returned retval may already be partly filled if the
                // failure came after its fields were set.
                var errorLogAdd = new ErrorLog();
                errorLogAdd._id = null;
                errorLogAdd.CreatedBy = "";
                errorLogAdd.ErrorSection = "userPackagePayment Error ==> " + ex;
                errorLogAdd.FullDescription = model.data.objectName.status;
                errorLogAdd.ShortDescription = ex.Message;
                errorLogAdd.UpdatedBy = "";
                errorLogAdd.CreatedDate = DateTime.Now;
                errorLogAdd.UpdatedDate = DateTime.Now;
                errorLogAdd.IsDeleted = false;
                _errorLog.InsertOne(errorLogAdd);
                return retval;
            }
        }
    }
}
