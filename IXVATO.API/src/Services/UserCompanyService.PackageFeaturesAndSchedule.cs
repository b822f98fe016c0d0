/*
 * Assembles a read model of a user's subscription packages from MongoDB collections, and also
 * reads single feature records and stores webhook log entries. The main method finds the user,
 * then builds three lists: the active package, paid inactive packages, and unpaid payment records.
 * For the first two lists it joins each user package to its catalogue package, its price and the
 * user's feature record. For pending payments it copies quotas from the catalogue package instead.
 * Every lookup goes through the class's shared collection handles, and each method catches every
 * exception, returning an empty model or false instead of throwing.
 */
namespace IXVATO.API.Services
{
    using AutoMapper;
    using MongoDB.Bson;
    using MongoDB.Driver;
    using IXVATO.API.Entities;
    using IXVATO.API.Models;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// UserCompany Service.
    /// </summary>
    public partial class UserCompanyService
    {
        #region Get UserActivePackage

        /// <summary>
        /// Get UserActivePackage with End date.
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public UserPackageListModel GetUserDetailWithAllPackageDetailList(string UserID)
        {
            // The empty model is replaced by the query result below, so a user that does not match
            // returns null rather than this object. Only an exception leaves the caller with an
            // empty model.
            UserPackageListModel retval = new UserPackageListModel();
            try
            {
                // Matches only a non-deleted user with this ID whose UUID is empty or null, so
                // records carrying a UUID are never returned. The projection copies only contact
                // fields, with ContactNo exposed as PhoneNumber. The package lists are filled in
                // later.
                retval = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n._id == UserID && (n.UUID == "" || n.UUID == null)).Select(n => new UserPackageListModel
                {
                    _id = n._id,
                    Name = n.Name,
                    LastName = n.LastName,
                    Email = n.Email,
                    PhoneNumber = n.ContactNo
                }).FirstOrDefault();

                // Every lookup below is keyed on the user ID, so nothing is attempted when no user
                // was found.
                if (retval != null && !string.IsNullOrEmpty(retval._id))
                {
                    #region Get User Profile Image
                    // The file type is lower-cased before comparing, so "ProfileImage" and
                    // "PROFILEIMAGE" both match. When several uploads match, the first one the
                    // server returns is used. If none match, Image stays unset.
                    FileUpload fileupload = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == retval._id && m.FileType.ToLower() == "profileimage").FirstOrDefault();
                    if (fileupload != null && !string.IsNullOrEmpty(fileupload._id))
                    {
                        retval.Image = fileupload.FilePath;
                    }
                    #endregion

                    #region Get User Active Package Details
                    // Takes only the first non-deleted, active, unlocked package for the user.
                    // Even if several rows qualify, at most one entry ever reaches
                    // UserActivePackageList.
                    UserPackage userActivePackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsActive == true && x.IsLocked == false && x.UserCompanyID == retval._id).FirstOrDefault();
                    if (userActivePackageDetail != null && !string.IsNullOrEmpty(userActivePackageDetail._id))
                    {
                        // Each link in this chain is required: catalogue package, then price, then
                        // feature record. If any one is missing or soft-deleted, the active
                        // package is left out of the result without any error.
                        SystemPackage systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == userActivePackageDetail.SystemPackageId).FirstOrDefault();
                        if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                        {
                            // The price is looked up by the price ID stored on the user package,
                            // not by the catalogue package. Its currency fields are copied into
                            // the detail further down.
                            SystemPackagePrice systemPackagePriceDetail = _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == userActivePackageDetail.SystemPackagePriceId).FirstOrDefault();
                            if (systemPackagePriceDetail != null && !string.IsNullOrEmpty(systemPackagePriceDetail._id))
                            {
                                // The feature record must match the user, this user package and
                                // this catalogue package all at once. A feature record left over
                                // from another package of the same user is therefore never picked
                                // up.
                                UserPackageFeature userPackageFetureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == retval._id && x.UserPackageId == userActivePackageDetail._id && x.SystemPackageId == systemPackageDetail._id).FirstOrDefault();
                                if (userPackageFetureDetail != null && !string.IsNullOrEmpty(userPackageFetureDetail._id))
                                {
                                    // The detail mixes three sources. The identity and quota
                                    // counters come from the feature record. Billing fields (price
                                    // ID, monthly flag, price, cash flag, dates) come from the
                                    // user package, and currency comes from the price record.
                                    UserSystemPackageFeatureDetail upfm = new UserSystemPackageFeatureDetail();
                                    upfm._id = userPackageFetureDetail._id;
                                    upfm.SystemPackageId = systemPackageDetail._id;
                                    upfm.PackageName = systemPackageDetail.PackageName;
                                    upfm.UserPackageId= userPackageFetureDetail.UserPackageId;
                                    upfm.SystemPackagePriceId = userActivePackageDetail.SystemPackagePriceId;
                                    upfm.IsMonthly = userActivePackageDetail.IsMonthly;
                                    upfm.Price = userActivePackageDetail.Price;
                                    upfm.IsCash = userActivePackageDetail.IsCash;
                                    upfm.UserCompanyId= userPackageFetureDetail.UserCompanyId;
                                    upfm.APDynamicQrCodeCount = userPackageFetureDetail.APDynamicQrCodeCount;
                                    upfm.APDynamicQrCodeCountUsed = userPackageFetureDetail.APDynamicQrCodeCountUsed;
                                    upfm.BulkQrCodeCount = userPackageFetureDetail.BulkQrCodeCount;
                                    upfm.BulkQrCodeCountUsed = userPackageFetureDetail.BulkQrCodeCountUsed;
                                    upfm.DynamicQrCodeCount = userPackageFetureDetail.DynamicQrCodeCount;
                                    upfm.DynamicQrCodeCountUsed = userPackageFetureDetail.DynamicQrCodeCountUsed;
                                    upfm.StaticQrCodeCount = userPackageFetureDetail.StaticQrCodeCount;
                                    upfm.StaticQrCodeCountUsed = userPackageFetureDetail.StaticQrCodeCountUsed;
                                    upfm.DataStorageCount = userPackageFetureDetail.DataStorageCount;
                                    upfm.DataStorageCountUsed = userPackageFetureDetail.DataStorageCountUsed;
                                    upfm.MonthlyScanCount = userPackageFetureDetail.MonthlyScanCount;
                                    upfm.MonthlyScanCountUsed = userPackageFetureDetail.MonthlyScanCountUsed;
                                    upfm.SubAccountCount = userPackageFetureDetail.SubAccountCount;
                                    upfm.SubAccountCountUsed = userPackageFetureDetail.SubAccountCountUsed;
                                    upfm.IsChatEnabled = userPackageFetureDetail.IsChatEnabled;
                                    upfm.NoOfChatUser = userPackageFetureDetail.NoOfChatUser;
                                    upfm.NoOfChatUserCountUsed = userPackageFetureDetail.NoOfChatUserCountUsed;
                                    upfm.IsSSLCertificate = userPackageFetureDetail.IsSSLCertificate;
                                    upfm.IsAdvanceQrCodeSearch = userPackageFetureDetail.IsAdvanceQrCodeSearch;
                                    upfm.IsQrCodeSaveInWallet = userPackageFetureDetail.IsQrCodeSaveInWallet;
                                    upfm.IsQrCodeCategoryManaged = userPackageFetureDetail.IsQrCodeCategoryManaged;
                                    upfm.IsExportQrCode = userPackageFetureDetail.IsExportQrCode;
                                    upfm.IsEmailSupport = userPackageFetureDetail.IsEmailSupport;
                                    upfm.IsIndividualSupport = userPackageFetureDetail.IsIndividualSupport;
                                    upfm.IsIndividualPhoneSupport = userPackageFetureDetail.IsIndividualPhoneSupport;
                                    upfm.IsWhiteLabelling = userPackageFetureDetail.IsWhiteLabelling;
                                    upfm.IsYourBranding = userPackageFetureDetail.IsYourBranding;
                                    // In the active list, IsActive is copied from the user
                                    // package, which the query above fixed to true. The
                                    // previous-package list instead copies it from the feature
                                    // record.
                                    upfm.IsActive= userActivePackageDetail.IsActive;
                                    upfm.IsDeleted= userPackageFetureDetail.IsDeleted;
                                    upfm.CreatedBy= userPackageFetureDetail.CreatedBy;
                                    upfm.UpdatedBy= userPackageFetureDetail.UpdatedBy;
                                    upfm.CreatedDate= userPackageFetureDetail.CreatedDate;
                                    upfm.UpdatedDate= userPackageFetureDetail.UpdatedDate;
                                    upfm.CurrencyId = systemPackagePriceDetail.CurrencyID;
                                    upfm.CurrencyName = systemPackagePriceDetail.CurrencyName;
                                    upfm.CurrencyOtherName = systemPackagePriceDetail.CurrencyOtherName;
                                    upfm.StartDate = userActivePackageDetail.StartDate;
                                    upfm.EndDate = userActivePackageDetail.EndDate;
                                    // DurationDays is the raw time span rounded to the nearest
                                    // whole day. Convert.ToInt32 on a double rounds ties to even,
                                    // so 30.5 days gives 30, 31.5 gives 32, and 30.6 gives 31. An
                                    // end date before the start gives a negative count.
                                    double diffInDays = (userActivePackageDetail.EndDate - userActivePackageDetail.StartDate).TotalDays;
                                    upfm.DurationDays = Convert.ToInt32(diffInDays);
                                    // upfm was just constructed and its _id copied from a feature
                                    // record already checked as non-empty, so this check passes
                                    // whenever it is reached.
                                    if (upfm != null && !string.IsNullOrEmpty(upfm._id))
                                    {
                                        retval.UserActivePackageList.Add(upfm);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Get User Previous Package List
                    // Previous packages are inactive, unlocked, non-deleted rows for the user
                    // whose PaymentStatus equals "paid" in any letter case. The ascending
                    // CreatedDate order here is later overridden by the final sort.
                    var userPreviousPackageActiveList = _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.IsActive == false && x.IsLocked == false && x.UserCompanyID == retval._id && x.PaymentStatus.ToLower() == "paid").OrderBy(x => x.CreatedDate).ToList();
                    if (userPreviousPackageActiveList != null && userPreviousPackageActiveList.Count > 0)
                    {
                        // For each listed package this loop can issue up to three more queries:
                        // catalogue package, price and feature record. The work grows with the
                        // number of past packages.
                        foreach (UserPackage userPreviousPackageDetail in userPreviousPackageActiveList)
                        {
                            // The same all-or-nothing chain as for the active package applies. A
                            // past package whose catalogue package, price or feature record is
                            // missing is skipped and the loop goes on.
                            SystemPackage systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == userPreviousPackageDetail.SystemPackageId).FirstOrDefault();
                            if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                            {
                                SystemPackagePrice systemPackagePriceDetail = _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == userPreviousPackageDetail.SystemPackagePriceId).FirstOrDefault();
                                if (systemPackagePriceDetail != null && !string.IsNullOrEmpty(systemPackagePriceDetail._id))
                                {
                                    // As with the active package, the feature record must match
                                    // user, user package and catalogue package together.
                                    UserPackageFeature userPackageFetureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == retval._id && x.UserPackageId == userPreviousPackageDetail._id && x.SystemPackageId == systemPackageDetail._id).FirstOrDefault();
                                    if (userPackageFetureDetail != null && !string.IsNullOrEmpty(userPackageFetureDetail._id))
                                    {
                                        UserSystemPackageFeatureDetail upfm = new UserSystemPackageFeatureDetail();
                                        upfm._id = userPackageFetureDetail._id;
                                        upfm.SystemPackageId = systemPackageDetail._id;
                                        upfm.PackageName = systemPackageDetail.PackageName;
                                        upfm.UserPackageId = userPackageFetureDetail.UserPackageId;
                                        upfm.SystemPackagePriceId = userPreviousPackageDetail.SystemPackagePriceId;
                                        upfm.IsMonthly = userPreviousPackageDetail.IsMonthly;
                                        upfm.Price = userPreviousPackageDetail.Price;
                                        upfm.IsCash = userPreviousPackageDetail.IsCash;
                                        upfm.UserCompanyId = userPackageFetureDetail.UserCompanyId;
                                        upfm.APDynamicQrCodeCount = userPackageFetureDetail.APDynamicQrCodeCount;
                                        upfm.APDynamicQrCodeCountUsed = userPackageFetureDetail.APDynamicQrCodeCountUsed;
                                        upfm.BulkQrCodeCount = userPackageFetureDetail.BulkQrCodeCount;
                                        upfm.BulkQrCodeCountUsed = userPackageFetureDetail.BulkQrCodeCountUsed;
                                        upfm.DynamicQrCodeCount = userPackageFetureDetail.DynamicQrCodeCount;
                                        upfm.DynamicQrCodeCountUsed = userPackageFetureDetail.DynamicQrCodeCountUsed;
                                        upfm.StaticQrCodeCount = userPackageFetureDetail.StaticQrCodeCount;
                                        upfm.StaticQrCodeCountUsed = userPackageFetureDetail.StaticQrCodeCountUsed;
                                        upfm.DataStorageCount = userPackageFetureDetail.DataStorageCount;
                                        upfm.DataStorageCountUsed = userPackageFetureDetail.DataStorageCountUsed;
                                        upfm.MonthlyScanCount = userPackageFetureDetail.MonthlyScanCount;
                                        upfm.MonthlyScanCountUsed = userPackageFetureDetail.MonthlyScanCountUsed;
                                        upfm.SubAccountCount = userPackageFetureDetail.SubAccountCount;
                                        upfm.SubAccountCountUsed = userPackageFetureDetail.SubAccountCountUsed;
                                        upfm.IsChatEnabled = userPackageFetureDetail.IsChatEnabled;
                                        upfm.NoOfChatUser = userPackageFetureDetail.NoOfChatUser;
                                        upfm.NoOfChatUserCountUsed = userPackageFetureDetail.NoOfChatUserCountUsed;
                                        upfm.IsSSLCertificate = userPackageFetureDetail.IsSSLCertificate;
                                        upfm.IsAdvanceQrCodeSearch = userPackageFetureDetail.IsAdvanceQrCodeSearch;
                                        upfm.IsQrCodeSaveInWallet = userPackageFetureDetail.IsQrCodeSaveInWallet;
                                        upfm.IsQrCodeCategoryManaged = userPackageFetureDetail.IsQrCodeCategoryManaged;
                                        upfm.IsExportQrCode = userPackageFetureDetail.IsExportQrCode;
                                        upfm.IsEmailSupport = userPackageFetureDetail.IsEmailSupport;
                                        upfm.IsIndividualSupport = userPackageFetureDetail.IsIndividualSupport;
                                        upfm.IsIndividualPhoneSupport = userPackageFetureDetail.IsIndividualPhoneSupport;
                                        upfm.IsWhiteLabelling = userPackageFetureDetail.IsWhiteLabelling;
                                        upfm.IsYourBranding = userPackageFetureDetail.IsYourBranding;
                                        // Here IsActive comes from the feature record rather than
                                        // the user package, whose IsActive the query fixed to
                                        // false.
                                        upfm.IsActive = userPackageFetureDetail.IsActive;
                                        upfm.IsDeleted = userPackageFetureDetail.IsDeleted;
                                        upfm.CreatedBy = userPackageFetureDetail.CreatedBy;
                                        upfm.UpdatedBy = userPackageFetureDetail.UpdatedBy;
                                        upfm.CreatedDate = userPackageFetureDetail.CreatedDate;
                                        upfm.UpdatedDate = userPackageFetureDetail.UpdatedDate;
                                        upfm.CurrencyId = systemPackagePriceDetail.CurrencyID;
                                        upfm.CurrencyName = systemPackagePriceDetail.CurrencyName;
                                        upfm.CurrencyOtherName = systemPackagePriceDetail.CurrencyOtherName;
                                        upfm.StartDate = userPreviousPackageDetail.StartDate;
                                        upfm.EndDate = userPreviousPackageDetail.EndDate;
                                        // Same rounding as for the active package: a 29.5-day span
                                        // becomes 30 (ties to even) and 29.4 becomes 29.
                                        double diffInDays = (userPreviousPackageDetail.EndDate - userPreviousPackageDetail.StartDate).TotalDays;
                                        upfm.DurationDays = Convert.ToInt32(diffInDays);
                                        // Always true at this point, because the feature record's
                                        // non-empty _id was copied into upfm.
                                        if (upfm != null && !string.IsNullOrEmpty(upfm._id))
                                        {
                                            retval.UserPreviousPackageList.Add(upfm);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Get User Pending Package List
                    // Pending entries come from payment records, not user packages. That means
                    // non-deleted payments for this user with IsPaymentDone false, in ascending
                    // CreatedDate order. The payment's UserID is compared with the user's _id.
                    var userPendingPackageList = _userPackagePayment.AsQueryable().Where(x => x.IsDeleted == false && x.IsPaymentDone == false && x.UserID == retval._id).OrderBy(x => x.CreatedDate).ToList();
                    if (userPendingPackageList != null && userPendingPackageList.Count > 0)
                    {
                        foreach (UserPackagePayment userPendingPackageDetail in userPendingPackageList)
                        {
                            // Payments that carry no catalogue package ID are skipped, since they
                            // cannot be joined to a package.
                            if(!string.IsNullOrEmpty(userPendingPackageDetail.SystemPackageID))
                            {
                                // Only custom catalogue packages qualify. A pending payment for a
                                // package with IsCustom false, or for a deleted package, adds
                                // nothing to the list.
                                SystemPackage systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == userPendingPackageDetail.SystemPackageID && x.IsCustom == true).FirstOrDefault();
                                if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                                {
                                    // No _id is set on pending entries; they are identified
                                    // through UserPackagePaymentID. Quotas come from the catalogue
                                    // package and every used counter is set to zero. The audit
                                    // fields and CreatedDate are the catalogue package's, not the
                                    // payment's. No start date, end date, price or DurationDays is
                                    // filled in.
                                    UserSystemPackageFeatureDetail upfm = new UserSystemPackageFeatureDetail();
                                    upfm.SystemPackageId = systemPackageDetail._id;
                                    upfm.PackageName = systemPackageDetail.PackageName;
                                    upfm.IsCustom = systemPackageDetail.IsCustom;
                                    upfm.IsMonthly = systemPackageDetail.IsMonthly;
                                    // The cash flag comes from the payment record, while the
                                    // monthly flag comes from the catalogue package.
                                    upfm.IsCash = userPendingPackageDetail.IsCash;
                                    upfm.UserCompanyId = userPendingPackageDetail.UserID;
                                    upfm.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                                    upfm.APDynamicQrCodeCountUsed = 0;
                                    upfm.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                                    upfm.BulkQrCodeCountUsed = 0;
                                    upfm.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                                    upfm.DynamicQrCodeCountUsed = 0;
                                    upfm.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                                    upfm.StaticQrCodeCountUsed = 0;
                                    upfm.DataStorageCount = systemPackageDetail.DataStorageCount;
                                    upfm.DataStorageCountUsed = 0;
                                    upfm.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                                    upfm.MonthlyScanCountUsed = 0;
                                    upfm.SubAccountCount = systemPackageDetail.SubAccountCount;
                                    upfm.SubAccountCountUsed = 0;
                                    upfm.IsChatEnabled = systemPackageDetail.IsChatEnabled;
                                    upfm.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                                    upfm.NoOfChatUserCountUsed = 0;
                                    upfm.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                                    upfm.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                                    upfm.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                                    upfm.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                                    upfm.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                                    upfm.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                                    upfm.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                                    upfm.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                                    upfm.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                                    upfm.IsYourBranding = systemPackageDetail.IsYourBranding;
                                    upfm.IsDeleted = systemPackageDetail.IsDeleted;
                                    upfm.CreatedBy = systemPackageDetail.CreatedBy;
                                    upfm.UpdatedBy = systemPackageDetail.UpdatedBy;
                                    upfm.CreatedDate = systemPackageDetail.CreatedDate;
                                    upfm.UpdatedDate = systemPackageDetail.UpdatedDate;
                                    upfm.UserPackagePaymentID = userPendingPackageDetail._id;
                                    // Unlike the other lists, a pending entry carries every
                                    // non-deleted price of its package, not one chosen price.
                                    // AutoMapper turns these into SystemPackagePriceDto items. For
                                    // example, a package priced in two currencies yields a
                                    // two-item CurrencyList.
                                    var systempackage = _systemPackagePrice.Find(x => x.IsDeleted == false && x.SystemPackageID == systemPackageDetail._id).ToList();
                                    // When the package has no prices, CurrencyList keeps whatever
                                    // default the model gives it.
                                    if (systempackage != null && systempackage.Count > 0)
                                    {
                                        upfm.CurrencyList = _mapper.Map<System.Collections.Generic.List<SystemPackagePriceDto>>(systempackage);
                                    }
                                    // upfm is never null here, so every pending payment that
                                    // reaches this point adds one entry.
                                    if (upfm != null)
                                    {
                                        retval.UserPendingPackageList.Add(upfm);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    
                    // The final sort is newest first by the detail's CreatedDate. For previous
                    // packages that is the feature record's date, and for pending entries it is
                    // the catalogue package's date. OrderByDescending is stable, so entries with
                    // equal dates keep the ascending order of the queries above.
                    if (retval.UserPreviousPackageList != null && retval.UserPreviousPackageList.Count > 0)
                    {
                        retval.UserPreviousPackageList = retval.UserPreviousPackageList.OrderByDescending(x => x.CreatedDate).ToList();
                    }
                    // Several pending payments for the same custom package share one catalogue
                    // CreatedDate. They therefore stay in the payments' own creation order after
                    // this sort.
                    if (retval.UserPendingPackageList != null && retval.UserPendingPackageList.Count > 0)
                    {
                        retval.UserPendingPackageList = retval.UserPendingPackageList.OrderByDescending(x => x.CreatedDate).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in any step discards everything gathered so far, including the
                // user's contact fields. The caller gets an empty model and sees no error.
                retval = new UserPackageListModel();
            }

            return retval;
        }
        #endregion

        /// <summary>
        /// Get User Package Feature detail by ID
        /// </summary>
        /// <param name="packageFeatureId"></param>
        /// <returns></returns>
        public UserSystemPackageFeatureDetail GetUserPackageFeatureDetailByID(string packageFeatureId)
        {
            // The caller always gets an object back. It is empty when the ID matches no
            // non-deleted feature record or when a lookup throws, so callers should test _id
            // rather than null.
            UserSystemPackageFeatureDetail upfm = new UserSystemPackageFeatureDetail();
            try
            {
                // The ID is matched against the feature record's own _id. Soft-deleted records are
                // treated as absent.
                UserPackageFeature userPackageFetureDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x._id == packageFeatureId).FirstOrDefault();
                if (userPackageFetureDetail != null && !string.IsNullOrEmpty(userPackageFetureDetail._id))
                {
                    // Starting from an empty SystemPackage keeps the check below simple. With no
                    // package ID the empty object fails the _id test, and with a failed lookup the
                    // null test catches it. Both cases lead to blank package fields.
                    SystemPackage systemPackageDetail = new SystemPackage();
                    if (!string.IsNullOrEmpty(userPackageFetureDetail.SystemPackageId))
                    {
                        systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == userPackageFetureDetail.SystemPackageId).FirstOrDefault();
                    }
                    upfm._id = userPackageFetureDetail._id;
                    // The package must exist and also have a non-empty name. A catalogue package
                    // with a blank name is reported with both ID and name set to empty strings.
                    if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id) && !string.IsNullOrEmpty(systemPackageDetail.PackageName)) 
                    {
                        upfm.SystemPackageId = systemPackageDetail._id;
                        upfm.PackageName = systemPackageDetail.PackageName;
                    }
                    else
                    {
                        upfm.SystemPackageId = "";
                        upfm.PackageName = "";
                    }
                    // Only the feature record's own fields are copied from here on. Unlike the
                    // list method, no pricing, currency, start or end dates, duration or IsActive
                    // value is filled in.
                    upfm.UserPackageId = userPackageFetureDetail.UserPackageId;
                    upfm.UserCompanyId = userPackageFetureDetail.UserCompanyId;
                    upfm.APDynamicQrCodeCount = userPackageFetureDetail.APDynamicQrCodeCount;
                    upfm.APDynamicQrCodeCountUsed = userPackageFetureDetail.APDynamicQrCodeCountUsed;
                    upfm.BulkQrCodeCount = userPackageFetureDetail.BulkQrCodeCount;
                    upfm.BulkQrCodeCountUsed = userPackageFetureDetail.BulkQrCodeCountUsed;
                    upfm.DynamicQrCodeCount = userPackageFetureDetail.DynamicQrCodeCount;
                    upfm.DynamicQrCodeCountUsed = userPackageFetureDetail.DynamicQrCodeCountUsed;
                    upfm.StaticQrCodeCount = userPackageFetureDetail.StaticQrCodeCount;
                    upfm.StaticQrCodeCountUsed = userPackageFetureDetail.StaticQrCodeCountUsed;
                    upfm.DataStorageCount = userPackageFetureDetail.DataStorageCount;
                    upfm.DataStorageCountUsed = userPackageFetureDetail.DataStorageCountUsed;
                    upfm.MonthlyScanCount = userPackageFetureDetail.MonthlyScanCount;
                    upfm.MonthlyScanCountUsed = userPackageFetureDetail.MonthlyScanCountUsed;
                    upfm.SubAccountCount = userPackageFetureDetail.SubAccountCount;
                    upfm.SubAccountCountUsed = userPackageFetureDetail.SubAccountCountUsed;
                    upfm.IsChatEnabled = userPackageFetureDetail.IsChatEnabled;
                    upfm.NoOfChatUser = userPackageFetureDetail.NoOfChatUser;
                    upfm.NoOfChatUserCountUsed = userPackageFetureDetail.NoOfChatUserCountUsed;
                    upfm.IsSSLCertificate = userPackageFetureDetail.IsSSLCertificate;
                    upfm.IsAdvanceQrCodeSearch = userPackageFetureDetail.IsAdvanceQrCodeSearch;
                    upfm.IsQrCodeSaveInWallet = userPackageFetureDetail.IsQrCodeSaveInWallet;
                    upfm.IsQrCodeCategoryManaged = userPackageFetureDetail.IsQrCodeCategoryManaged;
                    upfm.IsExportQrCode = userPackageFetureDetail.IsExportQrCode;
                    upfm.IsEmailSupport = userPackageFetureDetail.IsEmailSupport;
                    upfm.IsIndividualSupport = userPackageFetureDetail.IsIndividualSupport;
                    upfm.IsIndividualPhoneSupport = userPackageFetureDetail.IsIndividualPhoneSupport;
                    upfm.IsWhiteLabelling = userPackageFetureDetail.IsWhiteLabelling;
                    upfm.IsYourBranding = userPackageFetureDetail.IsYourBranding;
                    upfm.IsDeleted = userPackageFetureDetail.IsDeleted;
                    upfm.CreatedBy = userPackageFetureDetail.CreatedBy;
                    upfm.UpdatedBy = userPackageFetureDetail.UpdatedBy;
                    upfm.CreatedDate = userPackageFetureDetail.CreatedDate;
                    upfm.UpdatedDate = userPackageFetureDetail.UpdatedDate;
                }
            }
            catch (Exception ex)
            {
                // Any exception throws away fields already copied, so the caller cannot tell a
                // failed read from an unknown ID.
                upfm = new UserSystemPackageFeatureDetail();
            }

            return upfm;
        }

        /// <summary>
        /// WebhookSubscriptionSchedule.
        /// </summary>
        /// <param name="webhookslog"></param>
        /// <returns></returns>
        public async Task<bool> WebhookSubscriptionSchedule(Webhookslog webhookslog)
        {
            // Returns true only when the insert completes. Every exception maps to false, and the
            // exception itself is not passed on.
            bool retval = false;
            try
            {
                // The log object is stored exactly as given, with no checks on its fields.
                // Awaiting inside the try makes a failed insert land in the catch below instead of
                // surfacing to the caller.
                await _webhookslog.InsertOneAsync(webhookslog);
                retval = true;

            }
            catch (Exception ex)
            {
                // A failed insert leaves nothing stored and reports false. Callers that need the
                // entry saved must check the return value.
                retval = false;
            }

            return retval;
        }
    }
}
