/*
 * Records a cash purchase of an app (non-web) package for a company and returns the package record
 * that results. It checks the company, the system package and the price, then branches on the
 * price's monthly flag into two near-identical paths that differ in period length. Each path
 * either upgrades in place a package that already covers the current period, or replaces the
 * current package. Replacement cancels the active subscription, switches off the active feature
 * set, deletes unpaid packages and inserts a new paid package. Both paths write a cash payment and
 * a new feature record that carries usage counts forward, and a result that does not auto-renew
 * also gets an expiry notification.
 */
using Auth0.ManagementApi.Models;
using CsvHelper;
using Microsoft.AspNetCore.Http.HttpResults;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using MongoDB.Driver.GeoJsonObjectModel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using Stripe;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        /// <summary>
        /// Returns the saved package on success. When any lookup fails, or on an exception, it
        /// returns an object that was never saved, so callers can tell the outcome from its _id.
        /// Writes happen one after another with no transaction, so an exception part way through
        /// leaves earlier inserts, replacements and deletions in place. The dto is also changed:
        /// its IsMonthly is overwritten from the price record.
        /// </summary>
        public async Task<UserPackage> AppCreateUserPackageCashNew(UserPackageDto userPackage)
        {
            // Result holder. It stays unsaved unless a branch below either points it at a stored
            // package or fills it and inserts it. Both the notification step at the end and the
            // caller key on its _id.
            UserPackage userPackageData = new UserPackage();
            try
            {
                // A null dto or a missing company id skips all the work and returns the empty
                // holder without touching the database.
                if (userPackage != null && !string.IsNullOrEmpty(userPackage.UserCompanyID))
                {
                    // The requested package must exist, must not be soft-deleted and must be an
                    // app package (IsWeb false). Its limits and flags become the limits of every
                    // feature record created below, whichever branch runs.
                    SystemPackage _systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == userPackage.SystemPackageId).FirstOrDefaultAsync();
                    // If the package is not found, every later step is skipped and the empty
                    // holder is returned.
                    if (_systemPackageDetail != null && !string.IsNullOrEmpty(_systemPackageDetail._id))
                    {
                        // The price is looked up by its own _id and its soft-delete flag only. Its
                        // IsMonthly picks the billing branch, and its Price is copied onto the
                        // package records written below.
                        SystemPackagePrice _systemPackagePriceDetail = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == userPackage.SystemPackagePriceId).FirstOrDefaultAsync();
                        if(_systemPackagePriceDetail != null && !string.IsNullOrEmpty(_systemPackagePriceDetail._id))
                        {
                            // The company must also be live and an app company. If any of the
                            // three lookups fails, the method falls through to the return with the
                            // empty holder.
                            UserCompany userDetail = _userCompany.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == userPackage.UserCompanyID).FirstOrDefault();
                            if(userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                            {
                                // The period length is taken from the price, not from the caller,
                                // and written back into the dto. The test below uses == true, so a
                                // null value goes to the yearly branch. There, the later end-date
                                // test uses == false, so a null value can still end up with a
                                // month-long period.
                                userPackage.IsMonthly = _systemPackagePriceDetail.IsMonthly;
                                if(userPackage.IsMonthly == true)
                                { 
                                    // Monthly period window. Example: if now is the 31st at 14:30
                                    // and the next month has 30 days, AddMonths clamps to the
                                    // 30th, so EndDate is the 29th of next month at 14:30. PreDate
                                    // is then midnight of the 30th of this month and NextDate is
                                    // midnight of the 30th of next month; these are the exclusive
                                    // bounds for the query below.
                                    var StartDate = System.DateTime.Now;
                                    var EndDate = StartDate.AddMonths(1).AddDays(-1);
                                    var PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                                    var NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;
                                    // Finds an unlocked app package of this company that lies
                                    // wholly inside the window: it must start after midnight of
                                    // the day before today and end before midnight of the day
                                    // after EndDate. Any payment status qualifies, including
                                    // unpaid renewal placeholders. FirstOrDefault takes whichever
                                    // document matches first.
                                    var userPackageDetail = _userPackage.Find(x =>x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.UserCompanyID == userDetail._id && x.StartDate > PreDate && x.EndDate < NextDate).FirstOrDefault();
                                    SystemPackage systemPackages = new SystemPackage();
                                    // The stored start and end dates are cut to midnight by .Date
                                    // and compared with StartDate and EndDate as computed above,
                                    // which keep their time of day. Only when both are equal is
                                    // the matched package's system package loaded. Otherwise
                                    // systemPackages stays the freshly built object.
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id) && userPackageDetail.StartDate.Date == StartDate && userPackageDetail.EndDate.Date == EndDate)
                                    {
                                        // Loads the matched package's own system package, which
                                        // may differ from the one being bought. Only its IsDefault
                                        // flag is tested next.
                                        systemPackages = _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == userPackageDetail.SystemPackageId).FirstOrDefault();
                                    }
                                    // Upgrade-in-place path: a matching package exists for this
                                    // period, its system package was found, and it is not marked
                                    // default. Every other case, including a match on a default
                                    // package, goes to the replacement path in the else branch.
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id) && systemPackages != null && !string.IsNullOrEmpty(systemPackages._id) && systemPackages.IsDefault == false)
                                    {
                                        // The company's currently active package and its active
                                        // feature record are loaded so that usage counts can be
                                        // carried over to the new feature record.
                                        var activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                        var activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == userPackage.UserCompanyID && x.UserPackageId == activeUserPackageDetail._id).FirstOrDefault();
                                        // Both the active package and its active feature record
                                        // must exist. Without them this path writes nothing and
                                        // the empty holder is returned.
                                        if (activeUserPackageDetail != null && activeUserPackageFetaureDetail != null)
                                        {
                                            // SubscriptionsCancel for the company is awaited
                                            // first, so the company, payment and package writes
                                            // below begin only after it returns.
                                            var test = await SubscriptionsCancel(userDetail._id);

                                            // A deactivated company is switched back on, with the
                                            // company itself recorded as the updater. ReplaceOne
                                            // writes the whole loaded document back, not only the
                                            // changed fields.
                                            if (userDetail.IsActive == false)
                                            {
                                                userDetail.IsActive = true;
                                                userDetail.UpdatedBy = userDetail._id;
                                                userDetail.UpdatedDate = DateTime.Now;
                                                _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                            }
                                            // Cash payment record, created already marked as done.
                                            // It stores which system package was bought and the
                                            // cash flag from the request, and its generated _id is
                                            // what links the package to it.
                                            UserPackagePayment userPackagePayment = new UserPackagePayment();
                                            userPackagePayment.SystemPackageID = userPackage.SystemPackageId;
                                            userPackagePayment.UserID = userDetail._id;
                                            userPackagePayment.IsPaymentDone = true;
                                            userPackagePayment.CreatedBy = userDetail._id;
                                            userPackagePayment.UpdatedBy = userDetail._id;
                                            userPackagePayment.CreatedDate = System.DateTime.Now;
                                            userPackagePayment.UpdatedDate = System.DateTime.Now;
                                            userPackagePayment.IsDeleted = false;
                                            userPackagePayment.IsCash = userPackage.IsCash;
                                            _userPackagePayment.InsertOne(userPackagePayment);
                                            // This test relies on InsertOne having filled in _id
                                            // on the object. Only then is the matched package
                                            // rewritten and the feature record created.
                                            if (!string.IsNullOrEmpty(userPackagePayment._id))
                                            {
                                                // The matched package becomes the paid, active
                                                // package for this period. Price and period flag
                                                // come from the price record, and the cash and
                                                // renewal flags come from the request. Its dates and
                                                // SystemPackageId are kept as stored, and ReplaceOne
                                                // writes the whole document.
                                                userPackageDetail.IsMonthly = _systemPackagePriceDetail.IsMonthly;
                                                userPackageDetail.Price = _systemPackagePriceDetail.Price;
                                                userPackageDetail.IsActive = true;
                                                userPackageDetail.PaymentStatus = "Paid";
                                                userPackageDetail.UserPackagePaymentID = userPackagePayment._id;
                                                userPackageDetail.UpdatedBy = userDetail._id;
                                                userPackageDetail.UpdatedDate = System.DateTime.Now;
                                                userPackageDetail.IsCash = userPackage.IsCash;
                                                userPackageDetail.Isautorenewal = userPackage.Isautorenewal;
                                                _userPackage.ReplaceOne(m => m._id == userPackageDetail._id, userPackageDetail);
                                                // From here on the stored package is the method's
                                                // result, which also makes it eligible for the
                                                // notification step at the end.
                                                userPackageData = userPackageDetail;
                                                // New feature record for the upgraded package. Each
                                                // limit, meaning the ...Count fields and the boolean
                                                // flags, comes from the requested system package.
                                                // Each ...Used counter is copied from the active
                                                // feature record, so usage so far is kept. Example:
                                                // a new plan with 100 dynamic codes, against 40 used
                                                // on the old record, gives a record with 100 and 40.
                                                UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                userPackageFeature.UserPackageId = userPackageDetail._id;
                                                userPackageFeature.SystemPackageId = userPackageDetail.SystemPackageId;
                                                userPackageFeature.UserCompanyId = userDetail._id;
                                                userPackageFeature.IsActive = userPackageDetail.IsActive;
                                                userPackageFeature.IsAdsAllow = _systemPackageDetail.IsAdsAllow;
                                                userPackageFeature.ArticalSavingCount = _systemPackageDetail.ArticalSavingCount;
                                                userPackageFeature.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                userPackageFeature.APDynamicQrCodeCount = _systemPackageDetail.APDynamicQrCodeCount;
                                                userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                userPackageFeature.BulkQrCodeCount = _systemPackageDetail.BulkQrCodeCount;
                                                userPackageFeature.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                userPackageFeature.DynamicQrCodeCount = _systemPackageDetail.DynamicQrCodeCount;
                                                userPackageFeature.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                userPackageFeature.StaticQrCodeCount = _systemPackageDetail.StaticQrCodeCount;
                                                userPackageFeature.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                userPackageFeature.DataStorageCount = _systemPackageDetail.DataStorageCount;
                                                userPackageFeature.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                userPackageFeature.MonthlyScanCount = _systemPackageDetail.MonthlyScanCount;
                                                userPackageFeature.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                userPackageFeature.SubAccountCount = _systemPackageDetail.SubAccountCount;
                                                userPackageFeature.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                userPackageFeature.IsChatEnabled = _systemPackageDetail.IsChatEnabled;
                                                userPackageFeature.NoOfChatUser = _systemPackageDetail.NoOfChatUser;
                                                userPackageFeature.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                userPackageFeature.IsSSLCertificate = _systemPackageDetail.IsSSLCertificate;
                                                userPackageFeature.IsAdvanceQrCodeSearch = _systemPackageDetail.IsAdvanceQrCodeSearch;
                                                userPackageFeature.IsQrCodeSaveInWallet = _systemPackageDetail.IsQrCodeSaveInWallet;
                                                userPackageFeature.IsQrCodeCategoryManaged = _systemPackageDetail.IsQrCodeCategoryManaged;
                                                userPackageFeature.IsExportQrCode = _systemPackageDetail.IsExportQrCode;
                                                userPackageFeature.IsEmailSupport = _systemPackageDetail.IsEmailSupport;
                                                userPackageFeature.IsIndividualSupport = _systemPackageDetail.IsIndividualSupport;
                                                userPackageFeature.IsIndividualPhoneSupport = _systemPackageDetail.IsIndividualPhoneSupport;
                                                userPackageFeature.IsWhiteLabelling = _systemPackageDetail.IsWhiteLabelling;
                                                userPackageFeature.IsYourBranding = _systemPackageDetail.IsYourBranding;
                                                userPackageFeature.BulkQrCodeCount = _systemPackageDetail.BulkQrCodeCount;
                                                userPackageFeature.IsDeleted = false;
                                                // Creator and updater are the company id, read from
                                                // the result, which now points at the matched
                                                // package.
                                                userPackageFeature.CreatedBy = userPackageData.UserCompanyID;
                                                userPackageFeature.UpdatedBy = userPackageData.UserCompanyID;
                                                userPackageFeature.CreatedDate = System.DateTime.Now;
                                                userPackageFeature.UpdatedDate = System.DateTime.Now;
                                                // IsWeb comes from the system package, which the
                                                // first lookup required to be false.
                                                userPackageFeature.IsWeb = _systemPackageDetail.IsWeb; 
                                                _userPackageFeature.InsertOne(userPackageFeature);
                                                // After the upgrade, one renewal placeholder is
                                                // queued. All of the company's unlocked app packages
                                                // are loaded, including the one just updated, and
                                                // the newest by StartDate becomes the base for the
                                                // next period.
                                                var lastUserPackages = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.UserCompanyID == userPackage.UserCompanyID).ToList();
                                                if (lastUserPackages != null && lastUserPackages.Count > 0)
                                                {
                                                    var lastUserPackage = lastUserPackages.OrderByDescending(x => x.StartDate).FirstOrDefault();
                                                    if (lastUserPackage != null && !string.IsNullOrEmpty(lastUserPackage._id))
                                                    {
                                                        // The next period follows the newest start. Example:
                                                        // a newest start on the 5th of a month at 09:00
                                                        // gives a next start on the 5th of the following
                                                        // month at 09:00, and an end on the 4th of the month
                                                        // after that.
                                                        var NextPackageStartDate = lastUserPackage.StartDate.AddMonths(1);
                                                        var NextPackageEndDate = NextPackageStartDate.AddMonths(1).AddDays(-1);
                                                        // Placeholder package: inactive, with empty
                                                        // subscription and payment ids and the status "Not
                                                        // OverDue". In this monthly path it takes the
                                                        // requested package and price, while the lock, month
                                                        // count, renewal, web and cash flags come from the
                                                        // newest package. Unpaid placeholders like this are
                                                        // what the replacement path deletes on a later
                                                        // purchase.
                                                        UserPackage nextUserPackage = new UserPackage();
                                                        nextUserPackage.SystemPackageId = _systemPackageDetail._id;
                                                        nextUserPackage.SystemPackagePriceId = _systemPackagePriceDetail._id;
                                                        nextUserPackage.UserCompanyID = lastUserPackage.UserCompanyID;
                                                        nextUserPackage.StartDate = NextPackageStartDate;
                                                        nextUserPackage.EndDate = NextPackageEndDate;
                                                        nextUserPackage.StripeSubscriptionId = "";
                                                        nextUserPackage.IsActive = false;
                                                        nextUserPackage.IsLocked = lastUserPackage.IsLocked;
                                                        nextUserPackage.IsMonthly = _systemPackagePriceDetail.IsMonthly;
                                                        nextUserPackage.Price = _systemPackagePriceDetail.Price;
                                                        nextUserPackage.MonthCount = lastUserPackage.MonthCount;
                                                        nextUserPackage.PaymentStatus = "Not OverDue";
                                                        nextUserPackage.IsDeleted = false;
                                                        nextUserPackage.CreatedBy = lastUserPackage.UserCompanyID;
                                                        nextUserPackage.UpdatedBy = lastUserPackage.UserCompanyID;
                                                        nextUserPackage.CreatedDate = System.DateTime.Now;
                                                        nextUserPackage.UpdatedDate = System.DateTime.Now;
                                                        nextUserPackage.Isautorenewal = lastUserPackage.Isautorenewal;
                                                        nextUserPackage.IsWeb = lastUserPackage.IsWeb;
                                                        nextUserPackage.UserPackagePaymentID = "";
                                                        nextUserPackage.IsCash = lastUserPackage.IsCash;
                                                        // The placeholder is written last in this path. The
                                                        // method still returns the upgraded package, not
                                                        // this placeholder.
                                                        _userPackage.InsertOne(nextUserPackage);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Replacement path, used when no package for this period
                                        // qualified for an in-place upgrade. The company's active
                                        // unlocked app package, if there is one, is looked up
                                        // first.
                                        var activeUserPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                        if (activeUserPackage != null && !string.IsNullOrEmpty(activeUserPackage._id))
                                        {
                                            // Cancellation runs only when an active package
                                            // exists. A company without one skips it and goes on
                                            // to the cleanup below.
                                            var test = await SubscriptionsCancel(userDetail._id);
                                        }
                                        // The active feature record is matched on the active
                                        // package's _id. With no active package, the filter
                                        // compares UserPackageId with null.
                                        var activeUserPackageFetaures = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == userPackage.UserCompanyID && x.UserPackageId == (activeUserPackage == null ? null : activeUserPackage._id)).FirstOrDefault();
                                        // The feature record found is switched off with a fresh
                                        // UpdatedDate. That timestamp matters: the
                                        // inactive-feature query below picks the newest record by
                                        // UpdatedDate, so the record just switched off is normally
                                        // the one whose usage counts are carried over.
                                        if (activeUserPackageFetaures != null && !string.IsNullOrEmpty(activeUserPackageFetaures._id))
                                        {
                                            activeUserPackageFetaures.IsActive = false;
                                            activeUserPackageFetaures.UpdatedBy = userDetail._id;
                                            activeUserPackageFetaures.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == activeUserPackageFetaures._id, activeUserPackageFetaures);
                                        }
                                        // Collects the company's unlocked app packages whose
                                        // status is neither "paid" in any letter case nor exactly
                                        // "Failed", such as the "Not OverDue" placeholders queued
                                        // by the upgrade path. They are removed one by one with
                                        // hard deletes, not soft-delete flags.
                                        var preUserPackages = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.PaymentStatus.ToLower() != "paid" && x.PaymentStatus != "Failed" && x.UserCompanyID == userDetail._id).ToList();
                                        if (preUserPackages != null && preUserPackages.Count > 0)
                                        {
                                            foreach (var itemUserPackage in preUserPackages)
                                            {
                                                if (!string.IsNullOrEmpty(itemUserPackage._id))
                                                {
                                                    _userPackage.DeleteOne(x => x._id == itemUserPackage._id);
                                                }
                                            }
                                        }
                                        // Loads all inactive feature records of the company and
                                        // takes the newest by UpdatedDate. If the company has
                                        // none, nothing more is written: no payment and no new
                                        // package, even though the cancellation, switch-off and
                                        // deletions above have already run. The empty holder is
                                        // then returned.
                                        var userPackageFeatures = await _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == false && x.UserCompanyId == userPackage.UserCompanyID).ToListAsync();
                                        if (userPackageFeatures != null && userPackageFeatures.Count > 0)
                                        {
                                            var userPackagesFetaureDetail = userPackageFeatures.OrderByDescending(x => x.UpdatedDate).FirstOrDefault();
                                            if (userPackagesFetaureDetail != null && !string.IsNullOrEmpty(userPackagesFetaureDetail._id))
                                            {
                                                // Same company reactivation as in the upgrade path,
                                                // done only once a feature record to carry over has
                                                // been found.
                                                if (userDetail.IsActive == false)
                                                {
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                // Cash payment as in the upgrade path. It is
                                                // inserted before the package so that its _id can be
                                                // stored on the package.
                                                UserPackagePayment userPackagePayment = new UserPackagePayment();
                                                userPackagePayment.SystemPackageID = userPackage.SystemPackageId;
                                                userPackagePayment.UserID = userDetail._id;
                                                userPackagePayment.IsPaymentDone = true;
                                                userPackagePayment.CreatedBy = userDetail._id;
                                                userPackagePayment.UpdatedBy = userDetail._id;
                                                userPackagePayment.CreatedDate = System.DateTime.Now;
                                                userPackagePayment.UpdatedDate = System.DateTime.Now;
                                                userPackagePayment.IsDeleted = false;
                                                userPackagePayment.IsCash = userPackage.IsCash;
                                                _userPackagePayment.InsertOne(userPackagePayment);
                                                if (userPackagePayment != null && !string.IsNullOrEmpty(userPackagePayment._id))
                                                {
                                                    // The new package's period starts now. In this
                                                    // monthly branch the end is exactly one month later
                                                    // with no day subtracted. Example: a start on the
                                                    // 10th at 08:00 ends on the 10th of next month at
                                                    // 08:00. The yearly end below needs IsMonthly to be
                                                    // false, but this branch was entered because it is
                                                    // true.
                                                    var PackageStartDate = System.DateTime.Now;
                                                    var PackageEndDate = PackageStartDate.AddMonths(1);
                                                    if (userPackage.IsMonthly == false)
                                                    {
                                                        PackageEndDate = PackageStartDate.AddYears(1);
                                                    }
                                                    // The result holder is filled as a new paid, active
                                                    // package. Package, price and company ids come from
                                                    // the checked records. The Stripe subscription id,
                                                    // lock, month count, renewal, web and cash flags
                                                    // come straight from the request.
                                                    userPackageData.SystemPackageId = _systemPackageDetail._id;
                                                    userPackageData.SystemPackagePriceId = _systemPackagePriceDetail._id;
                                                    userPackageData.UserCompanyID = userDetail._id;
                                                    userPackageData.StartDate = PackageStartDate;
                                                    userPackageData.EndDate = PackageEndDate;
                                                    userPackageData.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                    userPackageData.IsActive = true;
                                                    userPackageData.IsLocked = userPackage.IsLocked;
                                                    userPackageData.IsMonthly = _systemPackagePriceDetail.IsMonthly;
                                                    userPackageData.Price = _systemPackagePriceDetail.Price;
                                                    userPackageData.MonthCount = userPackage.MonthCount;
                                                    userPackageData.PaymentStatus = "Paid";
                                                    userPackageData.IsDeleted = false;
                                                    userPackageData.CreatedBy = userDetail._id;
                                                    userPackageData.UpdatedBy = userDetail._id;
                                                    userPackageData.CreatedDate = System.DateTime.Now;
                                                    userPackageData.UpdatedDate = System.DateTime.Now;
                                                    userPackageData.Isautorenewal = userPackage.Isautorenewal;
                                                    userPackageData.IsWeb = userPackage.IsWeb;
                                                    userPackageData.UserPackagePaymentID = userPackagePayment._id;
                                                    userPackageData.IsCash = userPackage.IsCash;
                                                    // The insert is expected to assign the _id. The
                                                    // following test relies on that before building the
                                                    // feature record.
                                                    _userPackage.InsertOne(userPackageData);
                                                    if (userPackageData != null && !string.IsNullOrEmpty(userPackageData._id))
                                                    {
                                                        // UserPackageMonthAndYearEntry is called with the
                                                        // saved package after it has an _id, and before its
                                                        // feature record is inserted.
                                                        var userpakcage = UserPackageMonthAndYearEntry(userPackageData);
                                                        // Feature record for the new package. Limits come
                                                        // from the requested system package, and the ...Used
                                                        // counters come from the newest inactive feature
                                                        // record found above, so usage carries over from the
                                                        // package being replaced.
                                                        UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                        userPackageFeature.UserPackageId = userPackageData._id;
                                                        userPackageFeature.SystemPackageId = userPackageData.SystemPackageId;
                                                        userPackageFeature.UserCompanyId = userPackageData.UserCompanyID;
                                                        userPackageFeature.IsActive = userPackageData.IsActive;
                                                        userPackageFeature.IsAdsAllow = _systemPackageDetail.IsAdsAllow;
                                                        userPackageFeature.ArticalSavingCount = _systemPackageDetail.ArticalSavingCount;
                                                        userPackageFeature.ArticalSavingCountUsed = userPackagesFetaureDetail.ArticalSavingCountUsed;
                                                        userPackageFeature.APDynamicQrCodeCount = _systemPackageDetail.APDynamicQrCodeCount;
                                                        userPackageFeature.APDynamicQrCodeCountUsed = userPackagesFetaureDetail.APDynamicQrCodeCountUsed;
                                                        userPackageFeature.BulkQrCodeCount = _systemPackageDetail.BulkQrCodeCount;
                                                        userPackageFeature.BulkQrCodeCountUsed = userPackageFeature.BulkQrCodeCountUsed;
                                                        userPackageFeature.DynamicQrCodeCount = _systemPackageDetail.DynamicQrCodeCount;
                                                        userPackageFeature.DynamicQrCodeCountUsed = userPackagesFetaureDetail.DynamicQrCodeCountUsed;
                                                        userPackageFeature.StaticQrCodeCount = _systemPackageDetail.StaticQrCodeCount;
                                                        userPackageFeature.StaticQrCodeCountUsed = userPackagesFetaureDetail.StaticQrCodeCountUsed;
                                                        userPackageFeature.DataStorageCount = _systemPackageDetail.DataStorageCount;
                                                        userPackageFeature.DataStorageCountUsed = userPackagesFetaureDetail.DataStorageCountUsed;
                                                        userPackageFeature.MonthlyScanCount = _systemPackageDetail.MonthlyScanCount;
                                                        userPackageFeature.MonthlyScanCountUsed = userPackagesFetaureDetail.MonthlyScanCountUsed;
                                                        userPackageFeature.SubAccountCount = _systemPackageDetail.SubAccountCount;
                                                        userPackageFeature.SubAccountCountUsed = userPackagesFetaureDetail.SubAccountCountUsed;
                                                        userPackageFeature.IsChatEnabled = _systemPackageDetail.IsChatEnabled;
                                                        userPackageFeature.NoOfChatUser = _systemPackageDetail.NoOfChatUser;
                                                        userPackageFeature.NoOfChatUserCountUsed = userPackagesFetaureDetail.NoOfChatUserCountUsed;
                                                        userPackageFeature.IsSSLCertificate = _systemPackageDetail.IsSSLCertificate;
                                                        userPackageFeature.IsAdvanceQrCodeSearch = _systemPackageDetail.IsAdvanceQrCodeSearch;
                                                        userPackageFeature.IsQrCodeSaveInWallet = _systemPackageDetail.IsQrCodeSaveInWallet;
                                                        userPackageFeature.IsQrCodeCategoryManaged = _systemPackageDetail.IsQrCodeCategoryManaged;
                                                        userPackageFeature.IsExportQrCode = _systemPackageDetail.IsExportQrCode;
                                                        userPackageFeature.IsEmailSupport = _systemPackageDetail.IsEmailSupport;
                                                        userPackageFeature.IsIndividualSupport = _systemPackageDetail.IsIndividualSupport;
                                                        userPackageFeature.IsIndividualPhoneSupport = _systemPackageDetail.IsIndividualPhoneSupport;
                                                        userPackageFeature.IsWhiteLabelling = _systemPackageDetail.IsWhiteLabelling;
                                                        userPackageFeature.IsYourBranding = _systemPackageDetail.IsYourBranding;
                                                        userPackageFeature.IsDeleted = false;
                                                        userPackageFeature.CreatedBy = userPackageData.UserCompanyID;
                                                        userPackageFeature.UpdatedBy = userPackageData.UserCompanyID;
                                                        userPackageFeature.CreatedDate = System.DateTime.Now;
                                                        userPackageFeature.UpdatedDate = System.DateTime.Now;
                                                        userPackageFeature.IsWeb = _systemPackageDetail.IsWeb;
                                                        _userPackageFeature.InsertOne(userPackageFeature);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Yearly period window, built like the monthly one. Example:
                                    // now on the 10th at 14:30 gives an EndDate on the 9th one
                                    // year later at 14:30. The bounds are midnight of the 9th now
                                    // and midnight of the 10th a year on. AddYears from 29
                                    // February clamps to the 28th.
                                    var StartDate = System.DateTime.Now;
                                    var EndDate = StartDate.AddYears(1).AddDays(-1);
                                    var PreStartDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                                    var NextEndDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;
                                    // Same containment search as in the monthly branch, using the
                                    // one-year bounds.
                                    var userPackageDetail1 = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.UserCompanyID == userDetail._id && x.StartDate > PreStartDate && x.EndDate < NextEndDate).FirstOrDefault();
                                    SystemPackage systemPackages = new SystemPackage();
                                    // Same exact-day test as in the monthly branch. Stored dates
                                    // are cut to midnight and compared with the computed values,
                                    // which keep their time of day.
                                    if (userPackageDetail1 != null && !string.IsNullOrEmpty(userPackageDetail1._id) && userPackageDetail1.StartDate.Date == StartDate && userPackageDetail1.EndDate.Date == EndDate)
                                    {
                                        systemPackages = _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == userPackageDetail1.SystemPackageId).FirstOrDefault();
                                    }
                                    // Upgrade-in-place test, as in the monthly branch: a match for
                                    // this period whose system package is found and not marked
                                    // default.
                                    if (userPackageDetail1 != null && !string.IsNullOrEmpty(userPackageDetail1._id) && systemPackages != null && !string.IsNullOrEmpty(systemPackages._id) && systemPackages.IsDefault == false)
                                    {
                                        var activeUserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                        // Usage counts are again taken from the company's active
                                        // package and its active feature record.
                                        var activeUserPackageFetaureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == userPackage.UserCompanyID && x.UserPackageId == activeUserPackageDetail._id).FirstOrDefault();
                                        if (activeUserPackageDetail != null && activeUserPackageFetaureDetail != null)
                                        {
                                            // Cancellation, reactivation and the cash payment
                                            // below follow the same order as in the monthly
                                            // branch.
                                            var test = await SubscriptionsCancel(userDetail._id);
                                            if (userDetail.IsActive == false)
                                            {
                                                userDetail.IsActive = true;
                                                userDetail.UpdatedBy = userDetail._id;
                                                userDetail.UpdatedDate = DateTime.Now;
                                                _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                            }
                                            UserPackagePayment userPackagePayment = new UserPackagePayment();
                                            userPackagePayment.SystemPackageID = userPackage.SystemPackageId;
                                            userPackagePayment.UserID = userDetail._id;
                                            userPackagePayment.IsPaymentDone = true;
                                            userPackagePayment.CreatedBy = userDetail._id;
                                            userPackagePayment.UpdatedBy = userDetail._id;
                                            userPackagePayment.CreatedDate = System.DateTime.Now;
                                            userPackagePayment.UpdatedDate = System.DateTime.Now;
                                            userPackagePayment.IsDeleted = false;
                                            userPackagePayment.IsCash = userPackage.IsCash;
                                            _userPackagePayment.InsertOne(userPackagePayment);
                                            if (!string.IsNullOrEmpty(userPackagePayment._id))
                                            {
                                                // The matched package becomes the paid, active
                                                // package, with price and period flag from the price
                                                // record and its stored dates kept.
                                                userPackageDetail1.IsMonthly = _systemPackagePriceDetail.IsMonthly;
                                                userPackageDetail1.Price = _systemPackagePriceDetail.Price;
                                                userPackageDetail1.IsActive = true;
                                                userPackageDetail1.PaymentStatus = "Paid";
                                                userPackageDetail1.UserPackagePaymentID = userPackagePayment._id;
                                                userPackageDetail1.UpdatedBy = userDetail._id;
                                                userPackageDetail1.UpdatedDate = System.DateTime.Now;
                                                userPackageDetail1.IsCash = userPackage.IsCash;
                                                userPackageDetail1.Isautorenewal = userPackage.Isautorenewal;
                                                _userPackage.ReplaceOne(m => m._id == userPackageDetail1._id, userPackageDetail1);
                                                userPackageData = userPackageDetail1;
                                                // Limits again come from the requested package and
                                                // the ...Used counters from the active feature
                                                // record. Here creator and updater are read from the
                                                // company record rather than from the result.
                                                UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                userPackageFeature.UserPackageId = userPackageDetail1._id;
                                                userPackageFeature.SystemPackageId = userPackageDetail1.SystemPackageId;
                                                userPackageFeature.UserCompanyId = userDetail._id;
                                                userPackageFeature.IsActive = userPackageDetail1.IsActive;
                                                userPackageFeature.IsAdsAllow = _systemPackageDetail.IsAdsAllow;
                                                userPackageFeature.ArticalSavingCount = _systemPackageDetail.ArticalSavingCount;
                                                userPackageFeature.ArticalSavingCountUsed = activeUserPackageFetaureDetail.ArticalSavingCountUsed;
                                                userPackageFeature.APDynamicQrCodeCount = _systemPackageDetail.APDynamicQrCodeCount;
                                                userPackageFeature.APDynamicQrCodeCountUsed = activeUserPackageFetaureDetail.APDynamicQrCodeCountUsed;
                                                userPackageFeature.BulkQrCodeCount = _systemPackageDetail.BulkQrCodeCount;
                                                userPackageFeature.BulkQrCodeCountUsed = activeUserPackageFetaureDetail.BulkQrCodeCountUsed;
                                                userPackageFeature.DynamicQrCodeCount = _systemPackageDetail.DynamicQrCodeCount;
                                                userPackageFeature.DynamicQrCodeCountUsed = activeUserPackageFetaureDetail.DynamicQrCodeCountUsed;
                                                userPackageFeature.StaticQrCodeCount = _systemPackageDetail.StaticQrCodeCount;
                                                userPackageFeature.StaticQrCodeCountUsed = activeUserPackageFetaureDetail.StaticQrCodeCountUsed;
                                                userPackageFeature.DataStorageCount = _systemPackageDetail.DataStorageCount;
                                                userPackageFeature.DataStorageCountUsed = activeUserPackageFetaureDetail.DataStorageCountUsed;
                                                userPackageFeature.MonthlyScanCount = _systemPackageDetail.MonthlyScanCount;
                                                userPackageFeature.MonthlyScanCountUsed = activeUserPackageFetaureDetail.MonthlyScanCountUsed;
                                                userPackageFeature.SubAccountCount = _systemPackageDetail.SubAccountCount;
                                                userPackageFeature.SubAccountCountUsed = activeUserPackageFetaureDetail.SubAccountCountUsed;
                                                userPackageFeature.IsChatEnabled = _systemPackageDetail.IsChatEnabled;
                                                userPackageFeature.NoOfChatUser = _systemPackageDetail.NoOfChatUser;
                                                userPackageFeature.NoOfChatUserCountUsed = activeUserPackageFetaureDetail.NoOfChatUserCountUsed;
                                                userPackageFeature.IsSSLCertificate = _systemPackageDetail.IsSSLCertificate;
                                                userPackageFeature.IsAdvanceQrCodeSearch = _systemPackageDetail.IsAdvanceQrCodeSearch;
                                                userPackageFeature.IsQrCodeSaveInWallet = _systemPackageDetail.IsQrCodeSaveInWallet;
                                                userPackageFeature.IsQrCodeCategoryManaged = _systemPackageDetail.IsQrCodeCategoryManaged;
                                                userPackageFeature.IsExportQrCode = _systemPackageDetail.IsExportQrCode;
                                                userPackageFeature.IsEmailSupport = _systemPackageDetail.IsEmailSupport;
                                                userPackageFeature.IsIndividualSupport = _systemPackageDetail.IsIndividualSupport;
                                                userPackageFeature.IsIndividualPhoneSupport = _systemPackageDetail.IsIndividualPhoneSupport;
                                                userPackageFeature.IsWhiteLabelling = _systemPackageDetail.IsWhiteLabelling;
                                                userPackageFeature.IsYourBranding = _systemPackageDetail.IsYourBranding;
                                                userPackageFeature.IsDeleted = false;
                                                userPackageFeature.CreatedBy = userDetail._id;
                                                userPackageFeature.UpdatedBy = userDetail._id;
                                                userPackageFeature.CreatedDate = System.DateTime.Now;
                                                userPackageFeature.UpdatedDate = System.DateTime.Now;
                                                userPackageFeature.IsWeb = _systemPackageDetail.IsWeb;
                                                _userPackageFeature.InsertOne(userPackageFeature);
                                                // The newest package by StartDate is again the base
                                                // for the queued renewal.
                                                var lastUserPackages = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.UserCompanyID == userPackage.UserCompanyID).ToList();
                                                if (lastUserPackages != null && lastUserPackages.Count > 0)
                                                {
                                                    var lastUserPackage = lastUserPackages.OrderByDescending(x => x.StartDate).FirstOrDefault();
                                                    if (lastUserPackage != null && !string.IsNullOrEmpty(lastUserPackage._id))
                                                    {
                                                        // Next yearly period: it starts one year after the
                                                        // newest start and ends a year later, minus a day.
                                                        // Example: a newest start on the 1st of a month
                                                        // gives a next start on the 1st of that month a year
                                                        // on, and an end on the last day of the month
                                                        // before, one further year on.
                                                        var NextPackageStartDate = lastUserPackage.StartDate.AddYears(1);
                                                        var NextPackageEndDate = NextPackageStartDate.AddYears(1).AddDays(-1);
                                                        // Unlike the monthly branch, this placeholder copies
                                                        // the package, price, period flag and price amount
                                                        // from the newest existing package rather than from
                                                        // the request.
                                                        UserPackage nextUserPackage = new UserPackage();
                                                        nextUserPackage.SystemPackageId = lastUserPackage.SystemPackageId;
                                                        nextUserPackage.SystemPackagePriceId = lastUserPackage.SystemPackagePriceId;
                                                        nextUserPackage.UserCompanyID = lastUserPackage.UserCompanyID;
                                                        nextUserPackage.StartDate = NextPackageStartDate;
                                                        nextUserPackage.EndDate = NextPackageEndDate;
                                                        nextUserPackage.StripeSubscriptionId = "";
                                                        nextUserPackage.IsActive = false;
                                                        nextUserPackage.IsLocked = lastUserPackage.IsLocked;
                                                        nextUserPackage.IsMonthly = lastUserPackage.IsMonthly;
                                                        nextUserPackage.Price = lastUserPackage.Price;
                                                        nextUserPackage.MonthCount = lastUserPackage.MonthCount;
                                                        nextUserPackage.PaymentStatus = "Not OverDue";
                                                        nextUserPackage.IsDeleted = false;
                                                        nextUserPackage.CreatedBy = lastUserPackage.UserCompanyID;
                                                        nextUserPackage.UpdatedBy = lastUserPackage.UserCompanyID;
                                                        nextUserPackage.CreatedDate = System.DateTime.Now;
                                                        nextUserPackage.UpdatedDate = System.DateTime.Now;
                                                        nextUserPackage.Isautorenewal = lastUserPackage.Isautorenewal;
                                                        nextUserPackage.IsWeb = lastUserPackage.IsWeb;
                                                        nextUserPackage.UserPackagePaymentID = "";
                                                        nextUserPackage.IsCash = lastUserPackage.IsCash;
                                                        _userPackage.InsertOne(nextUserPackage);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Replacement path for the yearly branch, with the same
                                        // order of steps as the monthly one: cancel if active,
                                        // switch off the active features, delete unpaid packages,
                                        // then build a new package.
                                        var activeUserPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userPackage.UserCompanyID).FirstOrDefault();
                                        if (activeUserPackage != null && !string.IsNullOrEmpty(activeUserPackage._id))
                                        {
                                            var test = await SubscriptionsCancel(userDetail._id);
                                        }
                                        var activeUserPackageFetaures = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyId == userPackage.UserCompanyID && x.UserPackageId == (activeUserPackage == null ? null : activeUserPackage._id)).FirstOrDefault();
                                        if (activeUserPackageFetaures != null && !string.IsNullOrEmpty(activeUserPackageFetaures._id))
                                        {
                                            activeUserPackageFetaures.IsActive = false;
                                            activeUserPackageFetaures.UpdatedBy = userDetail._id;
                                            activeUserPackageFetaures.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == activeUserPackageFetaures._id, activeUserPackageFetaures);
                                        }
                                        // Same hard deletion of unpaid packages, including any
                                        // queued "Not OverDue" placeholders.
                                        var preUserPackages = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsLocked == false && x.PaymentStatus.ToLower() != "paid" && x.PaymentStatus != "Failed" && x.UserCompanyID == userDetail._id).ToList();
                                        if (preUserPackages != null && preUserPackages.Count > 0)
                                        {
                                            foreach (var itemUserPackage in preUserPackages)
                                            {
                                                if (!string.IsNullOrEmpty(itemUserPackage._id))
                                                {
                                                    _userPackage.DeleteOne(x => x._id == itemUserPackage._id);
                                                }
                                            }
                                        }
                                        // As in the monthly branch, a company with no inactive
                                        // feature record gets no payment and no new package here.
                                        var userPackageFeatures = await _userPackageFeature.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == false && x.UserCompanyId == userPackage.UserCompanyID).ToListAsync();
                                        if (userPackageFeatures != null && userPackageFeatures.Count > 0)
                                        {
                                            var userPackagesFetaureDetail = userPackageFeatures.OrderByDescending(x => x.UpdatedDate).FirstOrDefault();
                                            if (userPackagesFetaureDetail != null && !string.IsNullOrEmpty(userPackagesFetaureDetail._id))
                                            {
                                                if (userDetail.IsActive == false)
                                                {
                                                    userDetail.IsActive = true;
                                                    userDetail.UpdatedBy = userDetail._id;
                                                    userDetail.UpdatedDate = DateTime.Now;
                                                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                                                }
                                                UserPackagePayment userPackagePayment = new UserPackagePayment();
                                                userPackagePayment.SystemPackageID = userPackage.SystemPackageId;
                                                userPackagePayment.UserID = userDetail._id;
                                                userPackagePayment.IsPaymentDone = true;
                                                userPackagePayment.CreatedBy = userDetail._id;
                                                userPackagePayment.UpdatedBy = userDetail._id;
                                                userPackagePayment.CreatedDate = System.DateTime.Now;
                                                userPackagePayment.UpdatedDate = System.DateTime.Now;
                                                userPackagePayment.IsDeleted = false;
                                                userPackagePayment.IsCash = userPackage.IsCash;
                                                _userPackagePayment.InsertOne(userPackagePayment);
                                                if (userPackagePayment != null && !string.IsNullOrEmpty(userPackagePayment._id))
                                                {
                                                    // In this branch IsMonthly is false or null.
                                                    // Example: with false, a start on the 10th at 08:00
                                                    // ends on the 9th a year later at 08:00. With null,
                                                    // the == false test fails and the end stays one
                                                    // month minus a day away.
                                                    var PackageStartDate = System.DateTime.Now;
                                                    var PackageEndDate = PackageStartDate.AddMonths(1).AddDays(-1);
                                                    if (userPackage.IsMonthly == false)
                                                    {
                                                        PackageEndDate = PackageStartDate.AddYears(1).AddDays(-1);
                                                    }
                                                    userPackageData.SystemPackageId = _systemPackageDetail._id;
                                                    userPackageData.SystemPackagePriceId = _systemPackagePriceDetail._id;
                                                    userPackageData.UserCompanyID = userDetail._id;
                                                    userPackageData.StartDate = PackageStartDate;
                                                    userPackageData.EndDate = PackageEndDate;
                                                    userPackageData.StripeSubscriptionId = userPackage.StripeSubscriptionId;
                                                    userPackageData.IsActive = true;
                                                    userPackageData.IsLocked = userPackage.IsLocked;
                                                    userPackageData.IsMonthly = _systemPackagePriceDetail.IsMonthly;
                                                    userPackageData.Price = _systemPackagePriceDetail.Price;
                                                    userPackageData.MonthCount = userPackage.MonthCount;
                                                    userPackageData.PaymentStatus = "Paid";
                                                    userPackageData.IsDeleted = false;
                                                    userPackageData.CreatedBy = userDetail._id;
                                                    userPackageData.UpdatedBy = userDetail._id;
                                                    userPackageData.CreatedDate = System.DateTime.Now;
                                                    userPackageData.UpdatedDate = System.DateTime.Now;
                                                    userPackageData.Isautorenewal = userPackage.Isautorenewal;
                                                    userPackageData.IsWeb = userPackage.IsWeb;
                                                    userPackageData.UserPackagePaymentID = userPackagePayment._id;
                                                    userPackageData.IsCash = userPackage.IsCash;
                                                    // The insert is expected to assign _id, and the
                                                    // feature record is built only after that.
                                                    _userPackage.InsertOne(userPackageData);
                                                    if (userPackageData != null && !string.IsNullOrEmpty(userPackageData._id))
                                                    {
                                                        var userpakcage = UserPackageMonthAndYearEntry(userPackageData);
                                                        // Feature record as in the monthly replacement path.
                                                        // BulkQrCodeCount is first copied from the old
                                                        // record, but it is assigned again from the
                                                        // requested system package further down, so the
                                                        // package's value is the one saved.
                                                        UserPackageFeature userPackageFeature = new UserPackageFeature();
                                                        userPackageFeature.UserPackageId = userPackageData._id;
                                                        userPackageFeature.SystemPackageId = userPackageData.SystemPackageId;
                                                        userPackageFeature.UserCompanyId = userPackageData.UserCompanyID;
                                                        userPackageFeature.IsActive = userPackageData.IsActive;
                                                        userPackageFeature.IsAdsAllow = _systemPackageDetail.IsAdsAllow;
                                                        userPackageFeature.ArticalSavingCount = _systemPackageDetail.ArticalSavingCount;
                                                        userPackageFeature.ArticalSavingCountUsed = userPackagesFetaureDetail.ArticalSavingCountUsed;
                                                        userPackageFeature.APDynamicQrCodeCount = _systemPackageDetail.APDynamicQrCodeCount;
                                                        userPackageFeature.APDynamicQrCodeCountUsed = userPackagesFetaureDetail.APDynamicQrCodeCountUsed;
                                                        userPackageFeature.BulkQrCodeCount = userPackagesFetaureDetail.BulkQrCodeCount;
                                                        userPackageFeature.BulkQrCodeCountUsed = userPackageFeature.BulkQrCodeCountUsed;
                                                        userPackageFeature.DynamicQrCodeCount = _systemPackageDetail.DynamicQrCodeCount;
                                                        userPackageFeature.DynamicQrCodeCountUsed = userPackagesFetaureDetail.DynamicQrCodeCountUsed;
                                                        userPackageFeature.StaticQrCodeCount = _systemPackageDetail.StaticQrCodeCount;
                                                        userPackageFeature.StaticQrCodeCountUsed = userPackagesFetaureDetail.StaticQrCodeCountUsed;
                                                        userPackageFeature.DataStorageCount = _systemPackageDetail.DataStorageCount;
                                                        userPackageFeature.DataStorageCountUsed = userPackagesFetaureDetail.DataStorageCountUsed;
                                                        userPackageFeature.MonthlyScanCount = _systemPackageDetail.MonthlyScanCount;
                                                        userPackageFeature.MonthlyScanCountUsed = userPackagesFetaureDetail.MonthlyScanCountUsed;
                                                        userPackageFeature.SubAccountCount = _systemPackageDetail.SubAccountCount;
                                                        userPackageFeature.SubAccountCountUsed = userPackagesFetaureDetail.SubAccountCountUsed;
                                                        userPackageFeature.IsChatEnabled = _systemPackageDetail.IsChatEnabled;
                                                        userPackageFeature.NoOfChatUser = _systemPackageDetail.NoOfChatUser;
                                                        userPackageFeature.NoOfChatUserCountUsed = userPackagesFetaureDetail.NoOfChatUserCountUsed;
                                                        userPackageFeature.IsSSLCertificate = _systemPackageDetail.IsSSLCertificate;
                                                        userPackageFeature.IsAdvanceQrCodeSearch = _systemPackageDetail.IsAdvanceQrCodeSearch;
                                                        userPackageFeature.IsQrCodeSaveInWallet = _systemPackageDetail.IsQrCodeSaveInWallet;
                                                        userPackageFeature.IsQrCodeCategoryManaged = _systemPackageDetail.IsQrCodeCategoryManaged;
                                                        userPackageFeature.IsExportQrCode = _systemPackageDetail.IsExportQrCode;
                                                        userPackageFeature.IsEmailSupport = _systemPackageDetail.IsEmailSupport;
                                                        userPackageFeature.IsIndividualSupport = _systemPackageDetail.IsIndividualSupport;
                                                        userPackageFeature.IsIndividualPhoneSupport = _systemPackageDetail.IsIndividualPhoneSupport;
                                                        userPackageFeature.IsWhiteLabelling = _systemPackageDetail.IsWhiteLabelling;
                                                        userPackageFeature.IsYourBranding = _systemPackageDetail.IsYourBranding;
                                                        userPackageFeature.BulkQrCodeCount = _systemPackageDetail.BulkQrCodeCount;
                                                        userPackageFeature.IsDeleted = false;
                                                        userPackageFeature.CreatedBy = userPackageData.UserCompanyID;
                                                        userPackageFeature.UpdatedBy = userPackageData.UserCompanyID;
                                                        userPackageFeature.CreatedDate = System.DateTime.Now;
                                                        userPackageFeature.UpdatedDate = System.DateTime.Now;
                                                        userPackageFeature.IsWeb = _systemPackageDetail.IsWeb;
                                                        _userPackageFeature.InsertOne(userPackageFeature);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Only a saved result whose renewal flag is exactly false gets an
                                // expiry notification. A null or true flag skips it, as does every
                                // path that left the holder unsaved.
                                if (userPackageData != null && !string.IsNullOrEmpty(userPackageData._id) && userPackageData.Isautorenewal == false)
                                {
                                    // The notice is due the day after the package ends, at the
                                    // same time of day.
                                    var userExpiryDateTime = userPackageData.EndDate.AddDays(1);
                                    // Server-side send time. Only the calendar day of the expiry
                                    // is kept; it is taken as midnight UTC and then converted to
                                    // the server's local zone. Example: on a server at UTC+2 this
                                    // gives 02:00 on that day with offset +02:00. At UTC-5 it
                                    // gives 19:00 on the previous day with offset -05:00.
                                    var TMIC = new DateTimeOffset(userExpiryDateTime);
                                    DateTime TMIC_Date_Time = new DateTime(TMIC.Year, TMIC.Month, TMIC.Day);
                                    TMIC_Date_Time = DateTime.SpecifyKind(TMIC_Date_Time, DateTimeKind.Utc);
                                    TimeZoneInfo TMIC_MYTZone = TimeZoneInfo.Local;
                                    DateTimeOffset TMIC_MYDateTimeOffset = TimeZoneInfo.ConvertTime(TMIC_Date_Time, TMIC_MYTZone);
                                    TMIC = TMIC_MYDateTimeOffset;
                                    // Unread, unsent notice that targets the package as
                                    // "USER_PACKAGE" and names the system package. Its expiry date
                                    // is the package's end date, while its notification and sent
                                    // dates are the day after.
                                    Notification notification = new Notification();
                                    notification.UserCompanyID = userDetail._id;
                                    notification.Title = "User Package Expired";
                                    notification.Description = "Your Scan To Tell subscription " + _systemPackageDetail.PackageName + " is expired.";
                                    notification.NotificationExpiryDate = userPackageData.EndDate;
                                    notification.NotificationDate = userExpiryDateTime;
                                    notification.NotificationSentDate = userExpiryDateTime;
                                    notification.TargetID = userPackageData._id;
                                    notification.TargetType = "USER_PACKAGE";
                                    notification.IsDeleted = false;
                                    notification.CreatedBy = userDetail._id;
                                    notification.UpdatedBy = userDetail._id;
                                    notification.CreatedDate = System.DateTime.Now;
                                    notification.UpdatedDate = System.DateTime.Now;
                                    notification.IsRead = false;
                                    notification.IsSent = false;
                                    notification.NotificationServerDateTime = TMIC;
                                    _notification.InsertOne(notification);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                userPackageData = new UserPackage();
            }
            // Callers can tell success by a non-empty _id on the returned package.
            return userPackageData;
        }
    }
}
