/*
 * Turns a pending cash payment into an active user package, and renews a company's current package
 * for a new period. The cash path checks, in order, the company, the system package, its price and
 * an unpaid payment record. It then marks the company active and the payment done, and inserts a
 * new package plus a feature row that takes its limits from the system package and its used
 * counters from the company's newest feature row. After that it queues a notification for the day
 * after the period ends. The renewal path deactivates the active package and its feature row, then
 * inserts a copy covering a fresh period starting now.
 */
using EmailLayer;
using Microsoft.AspNetCore.Http;
using MongoDB.Driver;
using Stripe;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        /// <summary>
        /// Returns the inserted package, or an empty UserPackage with no _id when any lookup fails
        /// or an exception is thrown, so callers should test _id rather than null.
        /// </summary>
        public async Task<UserPackage> CreateCustomPackagePaymentCashNew(UserPackageDto userPackage)
        {
            // Starts empty and is only filled and inserted on the success path, so every early
            // exit returns this blank object.
            UserPackage retval = new UserPackage();
            try
            {
                // Only cash purchases with both a company id and a payment id go further; a null
                // DTO or IsCash false returns the empty package without touching the database.
                if (userPackage != null && !string.IsNullOrEmpty(userPackage.UserCompanyID) && !string.IsNullOrEmpty(userPackage.UserPackagePaymentID) && userPackage.IsCash)
                {
                    // The company must exist and not be soft-deleted; this lookup uses the
                    // synchronous driver call while the next two are awaited.
                    UserCompany userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userPackage.UserCompanyID).FirstOrDefault();
                    if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                    {
                        // Matches on the package id from the DTO; a deleted or unknown system
                        // package ends processing with nothing written.
                        SystemPackage systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackageId).FirstOrDefaultAsync();
                        if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                        {
                            // The price record decides monthly versus yearly below, so a missing
                            // price stops the flow before any write.
                            SystemPackagePrice PackagePriceDetail = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackagePriceId).FirstOrDefaultAsync();
                            if (PackagePriceDetail != null && !string.IsNullOrEmpty(PackagePriceDetail._id))
                            {
                                // Only a payment not yet marked done is accepted, so a second call
                                // with the same payment id finds nothing and returns the empty
                                // package instead of creating a duplicate.
                                UserPackagePayment userPackagePaymentDetail = _userPackagePayment.Find(x => x.IsDeleted == false && x.IsPaymentDone == false && x._id == userPackage.UserPackagePaymentID).FirstOrDefault();
                                if (userPackagePaymentDetail != null && !string.IsNullOrEmpty(userPackagePaymentDetail._id))
                                {
                                    #region For Monthly Plan
                                    // Overwrites the caller's IsMonthly with the price record's
                                    // flag, so the DTO value has no effect on which branch runs.
                                    userPackage.IsMonthly = PackagePriceDetail.IsMonthly;
                                    if (userPackage.IsMonthly)
                                    {
                                        //Cancel Exiting Package
                                        var existingUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                        // SubscriptionsCancel is awaited only when the company
                                        // already has an active, unlocked, non-deleted package.
                                        if (existingUserPackageDetail != null && !string.IsNullOrEmpty(existingUserPackageDetail._id))
                                        {
                                            bool isCanceled = await SubscriptionsCancel(userDetail._id);
                                        }
                                        //Update Code
                                        var userPackageFeatureList = await _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == userDetail._id).ToListAsync();
                                        // If the company has no feature rows at all, nothing
                                        // further is written and the empty package is returned,
                                        // even when SubscriptionsCancel has already run above.
                                        if (userPackageFeatureList != null && userPackageFeatureList.Count > 0)
                                        {
                                            // Picks the most recently created feature row; its
                                            // used counters are carried into the new feature row
                                            // so usage survives the package change.
                                            UserPackageFeature userFeatureDetail = userPackageFeatureList.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                            if (userFeatureDetail != null && !string.IsNullOrEmpty(userFeatureDetail._id))
                                            {
                                                // The company is saved as active before the package
                                                // is inserted; these writes are separate calls, so
                                                // an exception later leaves them in place.
                                                userDetail.IsActive = true;
                                                userDetail.UpdatedBy = userDetail._id;
                                                userDetail.UpdatedDate = DateTime.Now;
                                                _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                                userPackagePaymentDetail.UpdatedDate = DateTime.Now;
                                                // Marking the payment done here is what makes the
                                                // earlier IsPaymentDone filter reject the same
                                                // payment on later calls.
                                                userPackagePaymentDetail.IsPaymentDone = true;
                                                userPackagePaymentDetail.UpdatedBy = userDetail._id;
                                                _userPackagePayment.ReplaceOne(m=>m._id== userPackagePaymentDetail._id, userPackagePaymentDetail);

                                                DateTime StartDate = DateTime.Now;
                                                // End date is one day short of a full month, for
                                                // example a start on day 15 ends on day 14 of the
                                                // next month; at month end AddMonths clamps first,
                                                // so day 31 of a 31-day month goes to the last day
                                                // of a shorter month, then back one more day.
                                                DateTime EndDate = StartDate.AddMonths(1).AddDays(-1);
                                                // Inside this branch IsMonthly is true, so the
                                                // yearly end date is not used here.
                                                if (!userPackage.IsMonthly) { EndDate = StartDate.AddYears(1).AddDays(-1); }

                                                retval.SystemPackageId = systemPackageDetail._id;
                                                retval.SystemPackagePriceId = PackagePriceDetail._id;
                                                retval.UserCompanyID = userDetail._id;
                                                retval.StartDate = StartDate;
                                                retval.EndDate = EndDate;
                                                // The subscription id is copied from the DTO as
                                                // given, even though this is a cash purchase.
                                                retval.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                retval.IsActive = true;
                                                retval.IsLocked = userPackage.IsLocked;
                                                retval.IsMonthly = PackagePriceDetail.IsMonthly;
                                                retval.Price = PackagePriceDetail.Price;
                                                retval.MonthCount = userPackage.MonthCount;
                                                // Cash packages are written as already paid and
                                                // active regardless of any value on the DTO.
                                                retval.PaymentStatus = "Paid";
                                                retval.Subscriptionstatus = "active";
                                                retval.IsDeleted = false;
                                                retval.CreatedBy = userDetail._id;
                                                retval.UpdatedBy = userDetail._id;
                                                retval.CreatedDate = DateTime.Now;
                                                retval.UpdatedDate = DateTime.Now;
                                                retval.Isautorenewal = userPackage.Isautorenewal;
                                                retval.IsWeb = userPackage.IsWeb;
                                                retval.IsCash = true;
                                                retval.UserPackagePaymentID = userPackagePaymentDetail._id;
                                                // The feature row below is created only if retval
                                                // carries an _id after this insert.
                                                _userPackage.InsertOne(retval);

                                                if (retval != null && !string.IsNullOrEmpty(retval._id))
                                                {
                                                    // Limits and flags come from the system package
                                                    // while the used counters come from the newest
                                                    // earlier feature row, for example a previous
                                                    // DynamicQrCodeCountUsed of 7 and a package
                                                    // DynamicQrCodeCount of 50 give a new row allowing
                                                    // 50 with 7 already used.
                                                    var featureDb = new UserPackageFeature();
                                                    featureDb.UserPackageId = retval._id;
                                                    featureDb.SystemPackageId = retval.SystemPackageId;
                                                    featureDb.UserCompanyId = userDetail._id;
                                                    // Copies retval.IsActive, which was set to true
                                                    // above, so the new feature row is always active.
                                                    featureDb.IsActive = retval.IsActive;
                                                    featureDb.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                    featureDb.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                    featureDb.ArticalSavingCountUsed = userFeatureDetail.ArticalSavingCountUsed;
                                                    featureDb.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                    featureDb.APDynamicQrCodeCountUsed = userFeatureDetail.APDynamicQrCodeCountUsed;
                                                    featureDb.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                    featureDb.BulkQrCodeCountUsed = userFeatureDetail.BulkQrCodeCountUsed;
                                                    featureDb.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                    featureDb.DynamicQrCodeCountUsed = userFeatureDetail.DynamicQrCodeCountUsed;
                                                    featureDb.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                    featureDb.StaticQrCodeCountUsed = userFeatureDetail.StaticQrCodeCountUsed;
                                                    featureDb.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                    featureDb.DataStorageCountUsed = userFeatureDetail.DataStorageCountUsed;
                                                    featureDb.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                    featureDb.MonthlyScanCountUsed = userFeatureDetail.MonthlyScanCountUsed;
                                                    featureDb.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                    featureDb.SubAccountCountUsed = userFeatureDetail.SubAccountCountUsed;
                                                    featureDb.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                    featureDb.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                    featureDb.NoOfChatUserCountUsed = userFeatureDetail.NoOfChatUserCountUsed;
                                                    featureDb.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                    featureDb.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                    featureDb.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                    featureDb.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                    featureDb.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                    featureDb.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                    featureDb.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                    featureDb.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                    featureDb.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                    featureDb.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                    featureDb.IsDeleted = false;
                                                    featureDb.CreatedBy = userDetail._id;
                                                    featureDb.UpdatedBy = userDetail._id;
                                                    featureDb.CreatedDate = DateTime.Now;
                                                    featureDb.UpdatedDate = DateTime.Now;
                                                    featureDb.IsWeb = systemPackageDetail.IsWeb;
                                                    // Older feature rows for the company are not updated
                                                    // here; only this new row is added.
                                                    _userPackageFeature.InsertOne(featureDb);
                                                }
                                            }
                                        }
                                    }
                                    #endregion For Monthly Plan
                                    #region For Yearly Plan
                                    else
                                    {
                                        //Cancel Exiting Package
                                        var userPackageDetailForYearly = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                        // Same cancellation rule as the monthly branch: called
                                        // only when an active unlocked package exists.
                                        if (userPackageDetailForYearly != null && !string.IsNullOrEmpty(userPackageDetailForYearly._id))
                                        {
                                            bool isCanceled = await SubscriptionsCancel(userDetail._id);
                                        }
                                        //Update Code
                                        var userPackageFeatureList = await _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == userDetail._id).ToListAsync();
                                        // As in the monthly branch, no feature rows means no
                                        // writes past this point and an empty result.
                                        if (userPackageFeatureList != null && userPackageFeatureList.Count > 0)
                                        {
                                            // Newest feature row by creation date supplies the
                                            // used counters for the new row.
                                            UserPackageFeature userFeatureDetail = userPackageFeatureList.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                            if (userFeatureDetail != null && !string.IsNullOrEmpty(userFeatureDetail._id))
                                            {
                                                // Company activation and payment completion are
                                                // written before the package insert, exactly as in
                                                // the monthly branch.
                                                userDetail.IsActive = true;
                                                userDetail.UpdatedBy = userDetail._id;
                                                userDetail.UpdatedDate = DateTime.Now;
                                                _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                                userPackagePaymentDetail.UpdatedDate = DateTime.Now;
                                                userPackagePaymentDetail.IsPaymentDone = true;
                                                userPackagePaymentDetail.UpdatedBy = userDetail._id;
                                                _userPackagePayment.ReplaceOne(m => m._id == userPackagePaymentDetail._id, userPackagePaymentDetail);

                                                DateTime StartDate = DateTime.Now;
                                                DateTime EndDate = StartDate.AddMonths(1).AddDays(-1);
                                                // Here IsMonthly is false, so the end date becomes
                                                // one year minus one day, for example a start on day
                                                // 15 of a month ends on day 14 of that month one
                                                // year later.
                                                if (!userPackage.IsMonthly) { EndDate = StartDate.AddYears(1).AddDays(-1); }

                                                retval.SystemPackageId = systemPackageDetail._id;
                                                retval.SystemPackagePriceId = PackagePriceDetail._id;
                                                retval.UserCompanyID = userDetail._id;
                                                retval.StartDate = StartDate;
                                                retval.EndDate = EndDate;
                                                retval.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                retval.IsActive = true;
                                                retval.IsLocked = userPackage.IsLocked;
                                                retval.IsMonthly = PackagePriceDetail.IsMonthly;
                                                retval.Price = PackagePriceDetail.Price;
                                                retval.MonthCount = userPackage.MonthCount;
                                                retval.PaymentStatus = "Paid";
                                                retval.Subscriptionstatus = "active";
                                                retval.IsDeleted = false;
                                                retval.CreatedBy = userDetail._id;
                                                retval.UpdatedBy = userDetail._id;
                                                retval.CreatedDate = DateTime.Now;
                                                retval.UpdatedDate = DateTime.Now;
                                                retval.Isautorenewal = userPackage.Isautorenewal;
                                                retval.IsWeb = userPackage.IsWeb;
                                                retval.UserPackagePaymentID = userPackagePaymentDetail._id;
                                                retval.IsCash = true;
                                                // As above, the feature row is built only if this
                                                // insert leaves an _id on retval.
                                                _userPackage.InsertOne(retval);

                                                if (retval != null && !string.IsNullOrEmpty(retval._id))
                                                {
                                                    // Limits come from the system package and used
                                                    // counters from the previous feature row, the same
                                                    // split as in the monthly branch.
                                                    var featureDb = new UserPackageFeature();
                                                    featureDb.UserPackageId = retval._id;
                                                    featureDb.SystemPackageId = retval.SystemPackageId;
                                                    featureDb.UserCompanyId = userDetail._id;
                                                    featureDb.IsActive = retval.IsActive;
                                                    featureDb.IsAdsAllow = systemPackageDetail.IsAdsAllow;
                                                    featureDb.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                                                    featureDb.ArticalSavingCountUsed = userFeatureDetail.ArticalSavingCountUsed;
                                                    featureDb.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                                    featureDb.APDynamicQrCodeCountUsed = userFeatureDetail.APDynamicQrCodeCountUsed;
                                                    // This value is replaced further down with the
                                                    // system package's BulkQrCodeCount before the
                                                    // insert.
                                                    featureDb.BulkQrCodeCount = userFeatureDetail.BulkQrCodeCount;
                                                    featureDb.BulkQrCodeCountUsed = userFeatureDetail.BulkQrCodeCountUsed;
                                                    featureDb.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                                    featureDb.DynamicQrCodeCountUsed = userFeatureDetail.DynamicQrCodeCountUsed;
                                                    featureDb.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                                    featureDb.StaticQrCodeCountUsed = userFeatureDetail.StaticQrCodeCountUsed;
                                                    featureDb.DataStorageCount = systemPackageDetail.DataStorageCount;
                                                    featureDb.DataStorageCountUsed = userFeatureDetail.DataStorageCountUsed;
                                                    featureDb.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                                    featureDb.MonthlyScanCountUsed = userFeatureDetail.MonthlyScanCountUsed;
                                                    featureDb.SubAccountCount = systemPackageDetail.SubAccountCount;
                                                    featureDb.SubAccountCountUsed = userFeatureDetail.SubAccountCountUsed;
                                                    featureDb.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                                    featureDb.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                                    featureDb.NoOfChatUserCountUsed = userFeatureDetail.NoOfChatUserCountUsed;
                                                    featureDb.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                                    featureDb.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                                    featureDb.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                                    featureDb.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                                    featureDb.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                                    featureDb.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                                    featureDb.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                                    featureDb.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                                    featureDb.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                                    featureDb.IsYourBranding = systemPackageDetail.IsYourBranding;
                                                    // Final BulkQrCodeCount comes from the system
                                                    // package, replacing the value taken from the
                                                    // previous feature row a few lines earlier.
                                                    featureDb.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                                    featureDb.IsDeleted = false;
                                                    featureDb.CreatedBy = userDetail._id;
                                                    featureDb.UpdatedBy = userDetail._id;
                                                    featureDb.CreatedDate = DateTime.Now;
                                                    featureDb.UpdatedDate = DateTime.Now;
                                                    featureDb.IsWeb = systemPackageDetail.IsWeb;
                                                    _userPackageFeature.InsertOne(featureDb);
                                                }
                                            }
                                        }
                                    }
                                    #endregion For Yearly Plan

                                    #region NotificationBlock
                                    // A notification is queued only when a package was actually
                                    // inserted in one of the branches above.
                                    if (retval != null && !string.IsNullOrEmpty(retval._id))
                                    {
                                        // The notification day is the first day after the period,
                                        // since EndDate is one day short of the full term.
                                        DateTime NotificationDate = retval.EndDate.AddDays(1);
                                        DateTimeOffset time0 = NotificationDate;
                                        // Keeps only the calendar date, dropping the time of day
                                        // carried over from DateTime.Now.
                                        DateTime newdate = new DateTime(time0.Year, time0.Month, time0.Day);
                                        // Marks that midnight as UTC so ConvertTime treats it as a
                                        // UTC instant rather than local time.
                                        newdate = DateTime.SpecifyKind(newdate, DateTimeKind.Utc);
                                        TimeZoneInfo tzone = TimeZoneInfo.Local;
                                        // Converts UTC midnight into the server's local zone, for
                                        // example a server at UTC+2 gets 02:00 local with a +02:00
                                        // offset; the converted value is stored as the server-side
                                        // time.
                                        DateTimeOffset newdate1 = TimeZoneInfo.ConvertTime(newdate, tzone);
                                        time0 = newdate1;

                                        Notification notifications = new Notification();
                                        notifications.UserCompanyID = userDetail._id;
                                        // The title and text depend on the renewal flag copied
                                        // from the DTO: without auto-renewal the message reports
                                        // expiry, otherwise renewal.
                                        if (!retval.Isautorenewal)
                                        {
                                            notifications.Title = "User Package Expired";
                                            notifications.Description = "Your Codelane " + systemPackageDetail.PackageName + " subscription has expired.";
                                        }
                                        else
                                        {
                                            notifications.Title = "User Package Renewal";
                                            notifications.Description = "Your Codelane " + systemPackageDetail.PackageName + " subscription has been renewed.";
                                        }

                                        // Expiry is the package end date while the notification
                                        // date is the next day, so the notification date falls
                                        // after its own expiry date.
                                        notifications.NotificationExpiryDate = retval.EndDate;
                                        notifications.NotificationDate = NotificationDate;
                                        notifications.NotificationSentDate = NotificationDate;
                                        notifications.TargetID = retval._id;
                                        // TargetID together with this type string links the
                                        // notification to the new package record.
                                        notifications.TargetType = "USER_PACKAGE";
                                        notifications.IsDeleted = false;
                                        notifications.CreatedBy = userDetail._id;
                                        notifications.UpdatedBy = userDetail._id;
                                        notifications.CreatedDate = DateTime.Now;
                                        notifications.UpdatedDate = DateTime.Now;
                                        notifications.IsRead = false;
                                        // Stored as unread and unsent; nothing in this method
                                        // sends it.
                                        notifications.IsSent = false;
                                        notifications.NotificationServerDateTime = time0;
                                        _notification.InsertOne(notifications);
                                    }
                                    #endregion NotificationBlock
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is swallowed and an empty package returned; company, payment,
                // package or feature writes done before the failure are not undone.
                retval = new UserPackage();
            }
            return retval;
        }

        /// <summary>
        /// Deactivates the company's current active package and its feature row, then inserts a
        /// copy of the package for a new period; returns the new package or an empty one.
        /// </summary>
        public UserPackage AutoRenewalUserPackageByUserCompanyID(string userCompanyID)
        {
            // Stays empty, with no _id, whenever no active package or feature row is found, or the
            // id is empty.
            UserPackage retval = new UserPackage();
            try
            {

                // A null or empty company id skips all database work.
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    // Takes the first active, unlocked, non-deleted package for the company; if
                    // several match, only the one the driver returns first is renewed.
                    UserPackage userPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userCompanyID).FirstOrDefault();
                    if (userPackageDetail != null)
                    {
                        // The old package is saved as inactive before the feature row is looked
                        // up, so if no feature row is found it stays inactive and no replacement
                        // is inserted.
                        userPackageDetail.IsActive = false;
                        userPackageDetail.UpdatedBy = userCompanyID;
                        userPackageDetail.UpdatedDate = DateTime.Now;
                        _userPackage.ReplaceOne(m => m._id == userPackageDetail._id, userPackageDetail);

                        // The feature row must belong to this exact package as well as the company
                        // and still be active.
                        UserPackageFeature userPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userCompanyID && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                        if (userPackageFetaureDetail != null)
                        {
                            userPackageFetaureDetail.IsActive = false;
                            userPackageFetaureDetail.UpdatedBy = userCompanyID;
                            userPackageFetaureDetail.UpdatedDate = DateTime.Now;
                            _userPackageFeature.ReplaceOne(m => m._id == userPackageFetaureDetail._id, userPackageFetaureDetail);

                            // The new period starts at the time of the call, not at the old
                            // package's end date, and has the same length rules as the cash path:
                            // a month minus one day, or a year minus one day when not monthly.
                            DateTime StartDate = DateTime.Now;
                            DateTime EndDate = StartDate.AddMonths(1).AddDays(-1);
                            if (!userPackageDetail.IsMonthly) { EndDate = StartDate.AddYears(1).AddDays(-1); }

                            // Most fields come from the old package; fields not set here, such as
                            // Isautorenewal, IsCash, Subscriptionstatus and UserPackagePaymentID,
                            // keep the defaults of a new UserPackage.
                            retval.SystemPackageId = userPackageDetail.SystemPackageId;
                            retval.SystemPackagePriceId = userPackageDetail.SystemPackagePriceId;
                            retval.IsWeb = userPackageDetail.IsWeb;
                            retval.UserCompanyID = userCompanyID;
                            retval.StartDate = StartDate;
                            retval.EndDate = EndDate;
                            retval.StripeSubscriptionId = userPackageDetail.StripeSubscriptionId;
                            retval.IsActive = true;
                            retval.IsLocked = userPackageDetail.IsLocked;
                            retval.IsMonthly = userPackageDetail.IsMonthly;
                            retval.Price = userPackageDetail.Price;
                            retval.MonthCount = userPackageDetail.MonthCount;
                            // Payment status is carried over unchanged from the old package rather
                            // than set by this method.
                            retval.PaymentStatus = userPackageDetail.PaymentStatus;
                            retval.IsDeleted = false;
                            retval.CreatedBy = userCompanyID;
                            retval.UpdatedBy = userCompanyID;
                            retval.CreatedDate = DateTime.Now;
                            retval.UpdatedDate = DateTime.Now;
                            // Only the package is inserted; no new feature row is created here,
                            // and the old feature row was set inactive above.
                            _userPackage.InsertOne(retval);
                        }
                    }
                }
                else
                {
                    retval = new UserPackage();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed and an empty package returned; a package or feature row
                // already deactivated stays deactivated.
                retval = new UserPackage();
            }
            return retval;
        }
    }
}
