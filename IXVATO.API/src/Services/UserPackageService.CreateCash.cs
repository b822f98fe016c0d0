/*
 * Records a cash (non-Stripe) purchase of a system package for a user company, as one async method
 * on the partial UserPackageService. It loads the system package, the chosen price and the
 * company, then cancels any active package and copies usage counters from the company's latest
 * feature record. It then writes, in order, the company update, a paid UserPackagePayment, the new
 * UserPackage and a new UserPackageFeature, and finally a Notification dated the day after the
 * package ends. Each insert only runs if the previous one left an _id, and any exception turns the
 * result into an empty UserPackage.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Auth0.ManagementApi;
using Auth0.ManagementApi.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CsvHelper.TypeConversion;
using System.Net.Http.Headers;
using Stripe;
using Stripe.Checkout;
using static iTextSharp.text.pdf.AcroFields;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        /// <summary>
        /// Returns the inserted UserPackage with its _id set on success. It returns a new
        /// UserPackage with none of these fields set when a lookup fails, no feature record exists,
        /// or an exception is thrown, so callers should test _id for emptiness. Writes are plain
        /// InsertOne or ReplaceOne calls with no transaction. A failure partway through leaves the
        /// earlier writes, such as the company update or the payment row, in the collections.
        /// </summary>
        public async Task<UserPackage> CreateUserPackageCashNew(UserPackageDto userPackage)
        {
            // Starts empty so every early exit returns an object whose _id was never filled by an
            // insert.
            var retval = new UserPackage();

            // Catches any exception from the lookups, inserts or SubscriptionsCancel, and hands
            // back an empty package rather than rethrowing.
            try
            {
                // A null DTO or an empty UserCompanyID skips everything and returns the empty
                // package.
                if (userPackage != null && !string.IsNullOrEmpty(userPackage.UserCompanyID))
                {
                    // Soft-deleted system packages (IsDeleted true) are treated as not found. The
                    // found record supplies the feature limits and flags copied into the new
                    // UserPackageFeature, and the PackageName used in the notification text.
                    var systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackageId).FirstOrDefaultAsync();

                    if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                    {
                        // The price is looked up by its own id only. Nothing here checks that it
                        // belongs to the system package found above. Its IsMonthly and Price
                        // values drive the billing period and the stored price.
                        var PackagePriceDetail = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackagePriceId).FirstOrDefaultAsync();

                        if (PackagePriceDetail != null && !string.IsNullOrEmpty(PackagePriceDetail._id))
                        {
                            // The company must exist and not be soft-deleted. Its _id becomes the
                            // CreatedBy and UpdatedBy of every record written below.
                            var userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userPackage.UserCompanyID).FirstOrDefault();
                            
                            if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                            {
                                // Overwrites whatever the client sent, so the billing period
                                // always comes from the stored price record, not from the DTO.
                                userPackage.IsMonthly = PackagePriceDetail.IsMonthly;
                                // Both branches follow the same steps. They differ in the IsCash
                                // value stored on the package (always true here, copied from the
                                // DTO in the other branch) and in a month/year entry made only in
                                // the other branch.
                                if(PackagePriceDetail.IsMonthly == true)
                                {
                                    // Looks for a package that is active and not deleted for this
                                    // company. The record is only used to decide whether a
                                    // cancellation is needed.
                                    var CUPC = _userPackage.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                    if (CUPC != null && !string.IsNullOrEmpty(CUPC._id))
                                    {
                                        // Cancels the company's current subscription through the
                                        // class's SubscriptionsCancel method. Its result is not
                                        // read, and the flow continues whether it succeeded or
                                        // not. This runs before the feature check below. A company
                                        // with an active package but no feature record therefore
                                        // has it cancelled and receives no replacement.
                                        var IsCancel = await SubscriptionsCancel(userDetail._id);
                                    }
                                    
                                    // Loads all non-deleted feature records of the company. At
                                    // least one must exist, because the new feature record takes
                                    // its used counters from the latest of them.
                                    var FeatureList = await _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == userPackage.UserCompanyID).ToListAsync();
                                    if (FeatureList != null && FeatureList.Count > 0)
                                    {
                                        // Picks the record with the newest CreatedDate. For
                                        // example, records created on 1 Jan and 1 Mar yield the 1
                                        // Mar one, whose used counts carry over.
                                        var FeatureDetail = FeatureList.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                        if (FeatureDetail != null && !string.IsNullOrEmpty(FeatureDetail._id))
                                        {
                                            // Marks the company active again before any package
                                            // record is written. The change is persisted with a
                                            // whole-document replace keyed on _id.
                                            userDetail.IsActive = true;
                                            userDetail.UpdatedBy = userDetail._id;
                                            userDetail.UpdatedDate = DateTime.Now;
                                            _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                           
                                            // A payment row flagged as cash and already paid, with
                                            // no amount or Stripe reference. The new package
                                            // points back to it through UserPackagePaymentID.
                                            var userPackPayment = new UserPackagePayment
                                            {
                                                SystemPackageID = userPackage.SystemPackageId,
                                                UserID = userDetail._id,
                                                IsPaymentDone = true,
                                                CreatedBy = userDetail._id,
                                                UpdatedBy        = userDetail._id,
                                                CreatedDate      = DateTime.Now,
                                                UpdatedDate = DateTime.Now,
                                                IsDeleted        = false,
                                                IsCash = true
                                            };

                                            // The _id check after this insert relies on InsertOne
                                            // filling the id of the passed object. The same object
                                            // is then used to read that id.
                                            _userPackagePayment.InsertOne(userPackPayment);
                                            if (userPackPayment != null && !string.IsNullOrEmpty(userPackPayment._id))
                                            {
                                                // One timestamp is shared by StartDate and the
                                                // end-date arithmetic so both refer to the same
                                                // instant.
                                                var NowDate = DateTime.Now;
                                                // The period runs up to the day before the same date
                                                // next month. For example, 15 Mar 10:00 gives 14 Apr
                                                // 10:00. AddMonths clamps to month end, so 31 Jan
                                                // gives 28 or 29 Feb, then minus a day gives 27 or
                                                // 28 Feb.
                                                var EndDate = NowDate.AddMonths(1).AddDays(-1);

                                                if (userPackage.IsMonthly == false)
                                                {
                                                    EndDate = NowDate.AddYears(1).AddDays(-1);
                                                }

                                                // Fills the returned object itself, so the caller
                                                // gets exactly the document that is inserted.
                                                retval.SystemPackageId = userPackage.SystemPackageId;
                                                retval.SystemPackagePriceId = PackagePriceDetail._id;
                                                retval.UserCompanyID = userDetail._id;
                                                retval.StartDate = NowDate;
                                                retval.EndDate = EndDate;
                                                // Cash packages carry an empty Stripe subscription
                                                // id and fixed "Paid" and "active" statuses rather
                                                // than values from a payment provider.
                                                retval.StripeSubscriptionId = "";
                                                retval.IsActive = true;
                                                retval.IsLocked = userPackage.IsLocked;
                                                retval.IsMonthly = userPackage.IsMonthly;
                                                // The stored price comes from the price record, not
                                                // from anything the client supplied.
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
                                                retval.UserPackagePaymentID = userPackPayment._id;
                                                // Always marks the package as cash in this branch,
                                                // regardless of userPackage.IsCash.
                                                retval.IsCash = true;

                                                // After this insert, retval._id is what the
                                                // notification step and the caller test for success.
                                                _userPackage.InsertOne(retval);

                                                if (retval != null && !string.IsNullOrEmpty(retval._id))
                                                {
                                                    // Limits and feature flags come from the purchased
                                                    // system package. Each ...Used counter is copied
                                                    // from the company's latest feature record, so usage
                                                    // already consumed counts against the new limits.
                                                    // For example, a new DynamicQrCodeCount of 50 with
                                                    // 12 already used leaves 38.
                                                    var UPFeature = new UserPackageFeature
                                                    {
                                                        UserPackageId = retval._id,
                                                        SystemPackageId = retval.SystemPackageId,
                                                        UserCompanyId = retval.UserCompanyID,
                                                        IsActive = retval.IsActive,
                                                        IsAdsAllow = systemPackageDetail.IsAdsAllow,
                                                        ArticalSavingCount          = systemPackageDetail.ArticalSavingCount,
                                                        ArticalSavingCountUsed      = FeatureDetail.ArticalSavingCountUsed,
                                                        APDynamicQrCodeCount        = systemPackageDetail.APDynamicQrCodeCount,
                                                        APDynamicQrCodeCountUsed    = FeatureDetail.APDynamicQrCodeCountUsed,
                                                        BulkQrCodeCount             = systemPackageDetail.BulkQrCodeCount,
                                                        BulkQrCodeCountUsed         = FeatureDetail.BulkQrCodeCountUsed,
                                                        DynamicQrCodeCount          = systemPackageDetail.DynamicQrCodeCount,
                                                        DynamicQrCodeCountUsed      = FeatureDetail.DynamicQrCodeCountUsed,
                                                        StaticQrCodeCount           = systemPackageDetail.StaticQrCodeCount,
                                                        StaticQrCodeCountUsed       = FeatureDetail.StaticQrCodeCountUsed,
                                                        DataStorageCount            = systemPackageDetail.DataStorageCount,
                                                        DataStorageCountUsed        = FeatureDetail.DataStorageCountUsed,
                                                        MonthlyScanCount            = systemPackageDetail.MonthlyScanCount,
                                                        MonthlyScanCountUsed        = FeatureDetail.MonthlyScanCountUsed,
                                                        SubAccountCount             = systemPackageDetail.SubAccountCount,
                                                        SubAccountCountUsed         = FeatureDetail.SubAccountCountUsed,
                                                        IsChatEnabled               = systemPackageDetail.IsChatEnabled,
                                                        NoOfChatUser                = systemPackageDetail.NoOfChatUser,
                                                        NoOfChatUserCountUsed       = FeatureDetail.NoOfChatUserCountUsed,
                                                        IsSSLCertificate            = systemPackageDetail.IsSSLCertificate,
                                                        IsAdvanceQrCodeSearch       = systemPackageDetail.IsAdvanceQrCodeSearch,
                                                        IsQrCodeSaveInWallet        = systemPackageDetail.IsQrCodeSaveInWallet,
                                                        IsQrCodeCategoryManaged     = systemPackageDetail.IsQrCodeCategoryManaged,
                                                        IsExportQrCode              = systemPackageDetail.IsExportQrCode,
                                                        IsEmailSupport              = systemPackageDetail.IsEmailSupport,
                                                        IsIndividualSupport         = systemPackageDetail.IsIndividualSupport,
                                                        IsIndividualPhoneSupport    = systemPackageDetail.IsIndividualPhoneSupport,
                                                        IsWhiteLabelling            = systemPackageDetail.IsWhiteLabelling,
                                                        IsYourBranding              = systemPackageDetail.IsYourBranding,
                                                        IsDeleted                   = false,
                                                        CreatedBy                   = retval.UserCompanyID,
                                                        UpdatedBy                   = retval.UserCompanyID,
                                                        CreatedDate                 = DateTime.Now,
                                                        UpdatedDate                 = DateTime.Now,
                                                        IsWeb                       = systemPackageDetail.IsWeb,
                                                        
                                                    };

                                                    // Adds a new feature record rather than updating the
                                                    // old one. The latest-by-CreatedDate lookup on a
                                                    // later purchase will then find this one.
                                                    _userPackageFeature.InsertOne(UPFeature);
                                                }
                                            }
                                            
                                        }
                                    }
                                }
                                else
                                {
                                    // Same active-package check and cancellation as the monthly
                                    // branch. This branch is taken whenever the price's IsMonthly
                                    // is not true.
                                    var CUPC = _userPackage.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                    if (CUPC != null && !string.IsNullOrEmpty(CUPC._id))
                                    {
                                        var IsCancel = await SubscriptionsCancel(userDetail._id);
                                    }
                                   
                                    // As in the monthly branch, a company without any non-deleted
                                    // feature record gets no new payment, package or feature
                                    // record.
                                    var FeatureList = await _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == userPackage.UserCompanyID).ToListAsync();
                                    if (FeatureList != null && FeatureList.Count > 0)
                                    {
                                        var FeatureDetail = FeatureList.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                        if (FeatureDetail != null && !string.IsNullOrEmpty(FeatureDetail._id))
                                        {
                                            
                                            // Reactivates the company and saves it with a full
                                            // replace before the payment and package are created.
                                            userDetail.IsActive = true;
                                            userDetail.UpdatedBy = userDetail._id;
                                            userDetail.UpdatedDate = DateTime.Now;
                                            _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);

                                            var userPackPayment = new UserPackagePayment
                                            {
                                                SystemPackageID = userPackage.SystemPackageId,
                                                UserID = userDetail._id,
                                                IsPaymentDone = true,
                                                CreatedBy = userDetail._id,
                                                UpdatedBy = userDetail._id,
                                                CreatedDate = DateTime.Now,
                                                UpdatedDate = DateTime.Now,
                                                IsDeleted = false,
                                                IsCash = true
                                            };

                                            // The id filled in by this insert links the package to
                                            // its payment below.
                                            _userPackagePayment.InsertOne(userPackPayment);

                                            if (userPackPayment != null && !string.IsNullOrEmpty(userPackPayment._id))
                                            {
                                                // When IsMonthly is false the end date becomes a
                                                // year minus a day. For example, 15 Mar 10:00 gives
                                                // 14 Mar 10:00 of the following year.
                                                var NowDate = DateTime.Now;
                                                var EndDate = NowDate.AddMonths(1).AddDays(-1);

                                                if (userPackage.IsMonthly == false)
                                                {
                                                    EndDate = NowDate.AddYears(1).AddDays(-1);
                                                }

                                                // Same fields as the monthly branch, except IsCash,
                                                // which here keeps the value sent in the DTO.
                                                retval.SystemPackageId = userPackage.SystemPackageId;
                                                retval.SystemPackagePriceId = PackagePriceDetail._id;
                                                retval.UserCompanyID = userDetail._id;
                                                retval.StartDate = NowDate;
                                                retval.EndDate = EndDate;
                                                retval.StripeSubscriptionId = "";
                                                retval.IsActive = true;
                                                retval.IsLocked = userPackage.IsLocked;
                                                retval.IsMonthly = userPackage.IsMonthly;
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
                                                retval.UserPackagePaymentID = userPackPayment._id;
                                                retval.IsCash = userPackage.IsCash;

                                                // Only after this insert fills retval._id do the
                                                // month/year entry, the feature record and the
                                                // notification run.
                                                _userPackage.InsertOne(retval);

                                                if (retval != null && !string.IsNullOrEmpty(retval._id))
                                                {
                                                  // Passes the freshly inserted package to the class's
                                                  // UserPackageMonthAndYearEntry. Its return value is
                                                  // kept in a local but not read afterwards.
                                                  var IUPMAY =   UserPackageMonthAndYearEntry(retval);
                                                    // Same field mapping as the monthly branch, in a
                                                    // different order: limits and flags from the system
                                                    // package, used counters from the latest feature
                                                    // record.
                                                    var UPFeature = new UserPackageFeature
                                                    {
                                                        UserPackageId = retval._id,
                                                        SystemPackageId = retval.SystemPackageId,
                                                        UserCompanyId = retval.UserCompanyID,
                                                        IsActive = retval.IsActive,
                                                        IsAdsAllow = systemPackageDetail.IsAdsAllow,
                                                        ArticalSavingCount          = systemPackageDetail.ArticalSavingCount,
                                                        ArticalSavingCountUsed      = FeatureDetail.ArticalSavingCountUsed,
                                                        APDynamicQrCodeCount        = systemPackageDetail.APDynamicQrCodeCount,
                                                        APDynamicQrCodeCountUsed    = FeatureDetail.APDynamicQrCodeCountUsed,
                                                        BulkQrCodeCountUsed         = FeatureDetail.BulkQrCodeCountUsed,
                                                        DynamicQrCodeCount          = systemPackageDetail.DynamicQrCodeCount,
                                                        DynamicQrCodeCountUsed      = FeatureDetail.DynamicQrCodeCountUsed,
                                                        StaticQrCodeCount           = systemPackageDetail.StaticQrCodeCount,
                                                        StaticQrCodeCountUsed       = FeatureDetail.StaticQrCodeCountUsed,
                                                        DataStorageCount            = systemPackageDetail.DataStorageCount,
                                                        DataStorageCountUsed        = FeatureDetail.DataStorageCountUsed,
                                                        MonthlyScanCount            = systemPackageDetail.MonthlyScanCount,
                                                        MonthlyScanCountUsed        = FeatureDetail.MonthlyScanCountUsed,
                                                        SubAccountCount             = systemPackageDetail.SubAccountCount,
                                                        SubAccountCountUsed         = FeatureDetail.SubAccountCountUsed,
                                                        IsChatEnabled               = systemPackageDetail.IsChatEnabled,
                                                        NoOfChatUser                = systemPackageDetail.NoOfChatUser,
                                                        NoOfChatUserCountUsed       = FeatureDetail.NoOfChatUserCountUsed,
                                                        IsSSLCertificate            = systemPackageDetail.IsSSLCertificate,
                                                        IsAdvanceQrCodeSearch       = systemPackageDetail.IsAdvanceQrCodeSearch,
                                                        IsQrCodeSaveInWallet        = systemPackageDetail.IsQrCodeSaveInWallet,
                                                        IsQrCodeCategoryManaged     = systemPackageDetail.IsQrCodeCategoryManaged,
                                                        IsExportQrCode              = systemPackageDetail.IsExportQrCode,
                                                        IsEmailSupport              = systemPackageDetail.IsEmailSupport,
                                                        IsIndividualSupport         = systemPackageDetail.IsIndividualSupport,
                                                        IsIndividualPhoneSupport    = systemPackageDetail.IsIndividualPhoneSupport,
                                                        IsWhiteLabelling            = systemPackageDetail.IsWhiteLabelling,
                                                        IsYourBranding              = systemPackageDetail.IsYourBranding,
                                                        BulkQrCodeCount             = systemPackageDetail.BulkQrCodeCount,
                                                        IsDeleted                   = false,
                                                        CreatedBy                   = retval.UserCompanyID,
                                                        UpdatedBy                   = retval.UserCompanyID,
                                                        CreatedDate                 = DateTime.Now,
                                                        UpdatedDate                 = DateTime.Now,
                                                        IsWeb = systemPackageDetail.IsWeb
                                                    };

                                                    // Inserted after the month/year entry. The feature
                                                    // list lookup on a later purchase will see this as
                                                    // the newest record.
                                                    _userPackageFeature.InsertOne(UPFeature);

                                                }
                                            }
                                        }
                                    }
                                }

                                
                                // Runs after either branch, but only when a package was actually
                                // inserted. Every failed lookup leaves retval without an _id and
                                // so skips the notification.
                                if (retval != null && !string.IsNullOrEmpty(retval._id))
                                {
                                    // The notification falls on the day after the package ends.
                                    // For example, an end of 14 Apr 10:00 gives 15 Apr 10:00.
                                    var date = retval.EndDate.AddDays(1);
                                    var dto = new DateTimeOffset(date);
                                    // Drops the time of day. The date parts come from a
                                    // DateTimeOffset built from date, whose local offset does not
                                    // change the day, so 15 Apr 10:00 becomes 15 Apr 00:00.
                                    DateTime dt = new DateTime(dto.Year, dto.Month, dto.Day);
                                    DateTime kdt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                    TimeZoneInfo ista = TimeZoneInfo.Local;
                                    // Treats that midnight as UTC and converts it to the server's
                                    // local zone. For example, with a local offset of +02:00, 15
                                    // Apr 00:00 UTC becomes 15 Apr 02:00 +02:00. That value is
                                    // stored as NotificationServerDateTime.
                                    DateTimeOffset lClientTime = TimeZoneInfo.ConvertTime(kdt, ista);
                                    dto = lClientTime;

                                    // Isautorenewal selects between a renewal and an expiry
                                    // message for the same date. The notification is stored unsent
                                    // and unread, with the package as its target.
                                    var notifyentry = new Notification
                                    {
                                        UserCompanyID               = userDetail._id,
                                        Title                       = retval.Isautorenewal ? "User Package Renewal" : "User Package Expired",
                                        Description                 = retval.Isautorenewal ? $"Your Scan To Tell {systemPackageDetail.PackageName} subscription has been renewed." : $"Your Scan To Tell {systemPackageDetail.PackageName} subscription has expired.",
                                        NotificationExpiryDate      = retval.EndDate,
                                        NotificationDate            = date,
                                        NotificationSentDate        = date,
                                        TargetID                    = retval._id,
                                        TargetType                  = "USER_PACKAGE",
                                        IsDeleted                   = false,
                                        CreatedBy                   = userDetail._id,
                                        UpdatedBy                   = userDetail._id,
                                        CreatedDate                 = DateTime.Now,
                                        UpdatedDate                 = DateTime.Now,
                                        IsRead                      = false,
                                        IsSent                      = false,
                                        NotificationServerDateTime  = dto,
                                    };

                                    // Only stores the notification. Nothing here sends it, since
                                    // IsSent is left false.
                                    _notification.InsertOne(notifyentry);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Replaces any partly filled package, including one already inserted, so the
                // caller sees an empty result. Writes already made stay in the database.
                retval = new UserPackage();
            }

            // Either the inserted package with its _id, or an empty UserPackage for every failure
            // path.
            return retval;
        }

    }
}
