/*
 * Three read methods load a user-company record by id and follow it to the company's user package,
 * the system package and price that package points to, and the per-company feature record, using
 * the MongoDB collections held in fields such as _userCompany, _userPackage, _systemPackage,
 * _systemPackagePrice, _userPackageFeature and _fileUpload. Each method projects the company into
 * its result object first, then adds package data only when every lookup in its chain finds a
 * document. If no company matches, FirstOrDefault yields null and that null is returned. If any
 * query throws, the exception is swallowed and a fresh empty result is returned instead.
 */
using AutoMapper;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Data;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;
using static System.Net.WebRequestMethods;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace IXVATO.API.Services
{
    public partial class UserCompanyService
    {
        /// <summary>
        /// Tries the company's current package first: an active, unlocked user package with both a
        /// system package id and a price id. If that package or either id is missing, it falls back
        /// to the newest paid package by CreatedDate. Only the paid-history query is awaited; every
        /// other query runs synchronously.
        /// </summary>
        public async Task<UserPackageDetailDTO> GetUserCompanyDetailWithSystemPackageDetail(string id)
        {
            var retval = new UserPackageDetailDTO();
            try
            {
                // A company that has a non-empty UUID never matches here, so this method returns
                // null for it. ContactNo is copied into PhoneNumber, and no package data is filled
                // in at this step.
                retval = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n._id == id && (n.UUID == "" || n.UUID == null))
                                   .Select(n => new UserPackageDetailDTO()
                                   {
                                       _id = n._id,
                                       Name = n.Name,
                                       LastName = n.LastName,
                                       Email = n.Email,
                                       PhoneNumber = n.ContactNo,
                                       IsActive = n.IsActive,
                                   }).FirstOrDefault();
                if (retval != null && !string.IsNullOrEmpty(retval._id))
                {
                    // No sort is applied, so if several active, unlocked packages exist, the one
                    // returned depends on the order the query yields them.
                    var UserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsActive == true && x.IsLocked == false && x.UserCompanyID == retval._id).FirstOrDefault();
                    // A null package or an empty SystemPackageId or SystemPackagePriceId sends
                    // control to the paid-history fallback in the else branch.
                    if (UserPackageDetail != null && !string.IsNullOrEmpty(UserPackageDetail.SystemPackageId) && !string.IsNullOrEmpty(UserPackageDetail.SystemPackagePriceId))
                    {
                        var systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == UserPackageDetail.SystemPackageId).FirstOrDefault();
                        if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                        {
                            var systemPackagePriceDetail = _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == UserPackageDetail.SystemPackagePriceId).FirstOrDefault();
                            if (systemPackagePriceDetail != null && !string.IsNullOrEmpty(systemPackagePriceDetail._id))
                            {
                                // On this path the feature record must also be active, and it must
                                // match the company, the user package and the system package all
                                // at once.
                                var userpackagefeaturedetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == retval._id && x.UserPackageId == UserPackageDetail._id && x.SystemPackageId == systemPackageDetail._id).FirstOrDefault();
                                if (userpackagefeaturedetail != null && !string.IsNullOrEmpty(userpackagefeaturedetail._id))
                                {
                                    // The four package fields are set together or not at all. If
                                    // any link in the chain fails, retval keeps only the company
                                    // fields.
                                    retval.UserPackageFeatureDetail = _mapper.Map<UserPackageFeatureDto>(userpackagefeaturedetail);
                                    retval.SystemPackageDetail = _mapper.Map<SystemPackageDto>(systemPackageDetail);
                                    retval.UserPackageDetail = _mapper.Map<UserPackageDto>(UserPackageDetail);
                                    retval.SystemPackagePriceDetail = _mapper.Map<SystemPackagePriceDto>(systemPackagePriceDetail);
                                }
                            }
                        }
                        // Returns once an active package was found, even if nothing was mapped.
                        // The paid-history fallback is not tried in that case.
                        return retval;
                    }
                    else
                    {
                        // The fallback ignores IsActive and IsLocked and keeps only packages whose
                        // PaymentStatus is exactly "Paid". The whole list is loaded so it can be
                        // counted and sorted in memory.
                        var UserPackagecount = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == retval._id && x.PaymentStatus == "Paid").ToListAsync();
                        if (UserPackagecount.Count() > 0)
                        {
                            // Picks the newest paid package. For example, with paid packages
                            // created on day 1 and day 5, the day-5 package is used.
                            var LastUserPackageDetail = UserPackagecount.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                            if (LastUserPackageDetail != null && !string.IsNullOrEmpty(LastUserPackageDetail._id))
                            {
                                var LastsystemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == LastUserPackageDetail.SystemPackageId).FirstOrDefault();
                                if (LastsystemPackageDetail != null && !string.IsNullOrEmpty(LastsystemPackageDetail._id))
                                {
                                    var LastsystemPackagePriceDetail = _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == LastUserPackageDetail.SystemPackagePriceId).FirstOrDefault();
                                    if (LastsystemPackagePriceDetail != null && !string.IsNullOrEmpty(LastsystemPackagePriceDetail._id))
                                    {
                                        // Unlike the active path, this query does not require the
                                        // feature record to be active, so a deactivated feature
                                        // record of the last paid package is still mapped.
                                        var Lastuserpackagefeaturedetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == retval._id && x.UserPackageId == LastUserPackageDetail._id && x.SystemPackageId == LastsystemPackageDetail._id).FirstOrDefault();
                                        if (Lastuserpackagefeaturedetail != null && !string.IsNullOrEmpty(Lastuserpackagefeaturedetail._id))
                                        {
                                            retval.UserPackageFeatureDetail = _mapper.Map<UserPackageFeatureDto>(Lastuserpackagefeaturedetail);
                                            retval.SystemPackageDetail = _mapper.Map<SystemPackageDto>(LastsystemPackageDetail);
                                            retval.UserPackageDetail = _mapper.Map<UserPackageDto>(LastUserPackageDetail);
                                            retval.SystemPackagePriceDetail = _mapper.Map<SystemPackagePriceDto>(LastsystemPackagePriceDetail);
                                        }
                                    }
                                }
                            }
                            // With no paid packages the if block is skipped, and the final return
                            // gives the company fields only.
                            return retval;
                        }

                    }


                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown or logged. Any fields mapped before the failure
                // are discarded, and the caller gets an object with an empty _id.
                retval = new UserPackageDetailDTO();
            }
            return retval;
        }

        /// <summary>
        /// Synchronous, lighter variant. It has no UUID filter, so companies with a UUID are found
        /// too. It maps only the system package and the user package, not the price or the feature
        /// record, and it has no paid-history fallback.
        /// </summary>
        public UserPackageDetailDTO AppGetUserCompanyDetailWithSystemPackageDetail(string id)
        {
            var retval = new UserPackageDetailDTO();
            try
            {
                retval = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n._id == id)
                                   .Select(n => new UserPackageDetailDTO()
                                   {
                                       _id = n._id,
                                       Name = n.Name,
                                       LastName = n.LastName,
                                       Email = n.Email,
                                       PhoneNumber = n.ContactNo,
                                       IsActive = n.IsActive,
                                   }).FirstOrDefault();
                if (retval != null && !string.IsNullOrEmpty(retval._id))
                {
                    var UserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsActive == true && x.IsLocked == false && x.UserCompanyID == retval._id).FirstOrDefault();
                    // Only SystemPackageId is required here; an active package without a price id
                    // still qualifies.
                    if (UserPackageDetail != null && !string.IsNullOrEmpty(UserPackageDetail.SystemPackageId))
                    {
                        var systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == UserPackageDetail.SystemPackageId).FirstOrDefault();
                        // The system package is accepted as long as it is non-null, without the
                        // _id check the other methods use.
                        if (systemPackageDetail != null)
                        {
                            retval.SystemPackageDetail = _mapper.Map<SystemPackageDto>(systemPackageDetail);
                            retval.UserPackageDetail = _mapper.Map<UserPackageDto>(UserPackageDetail);
                        }
                        // If the system package is missing, the company fields alone are returned.
                        // If no active package exists at all, control reaches the final return
                        // with the same result.
                        return retval;
                    }
                }

            }
            catch (Exception ex)
            {
                // As in the other methods, any exception replaces the result with an empty model.
                retval = new UserPackageDetailDTO();
            }
            return retval;
        }

        /// <summary>
        /// Builds one flattened entry for every unlocked, non-deleted package of the company,
        /// active or not, combining the feature counters with the package name and price. It also
        /// sets the profile image path. Like the first method, it skips companies that have a UUID.
        /// </summary>
        public UserPackageDetailModel GetUserDetailWithSystemPackageDetailList(string id)
        {
            var retval = new UserPackageDetailModel();
            try
            {
                retval = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n._id == id && (n.UUID == "" || n.UUID == null))
                 .Select(n => new UserPackageDetailModel()
                 {
                     _id = n._id,
                     Name = n.Name,
                     LastName = n.LastName,
                     Email = n.Email,
                     PhoneNumber = n.ContactNo,
                 }).FirstOrDefault();
                if (retval != null && !string.IsNullOrEmpty(retval._id))
                {
                    // FileType is lowered before it is compared with "profileimage", so the match
                    // ignores case. Image stays unset when no such upload exists.
                    var Userimage = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == retval._id && m.FileType.ToLower() == "profileimage").FirstOrDefault();
                    if (Userimage != null && Userimage._id != null)
                    {
                        retval.Image = Userimage.FilePath;
                    }
                    // IsActive is not filtered, so expired or replaced packages are listed
                    // alongside the current one.
                    var UserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == retval._id).ToList();
                    if (UserPackageDetail != null && UserPackageDetail.Count > 0)
                    {
                        // The output list follows this order. For example, packages last updated
                        // on day 3 and day 7 appear with the day-7 package first.
                        UserPackageDetail = UserPackageDetail.OrderByDescending(x => x.UpdatedDate).ToList();
                        foreach (var item in UserPackageDetail)
                        {
                            // Each package costs up to three more queries. A package whose system
                            // package, price or feature record is missing is skipped silently, and
                            // the other packages are still listed.
                            var systemPackageDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == item.SystemPackageId).FirstOrDefault();
                            if (systemPackageDetail != null)
                            {
                                var systemPackagePriceDetail = _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == item.SystemPackagePriceId).FirstOrDefault();
                                if (systemPackagePriceDetail != null && !string.IsNullOrEmpty(systemPackagePriceDetail._id))
                                {
                                    var userpackagefeaturedetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserCompanyId == retval._id && x.UserPackageId == item._id && x.SystemPackageId == systemPackageDetail._id).FirstOrDefault();
                                    if (userpackagefeaturedetail != null)
                                    {
                                        // Identity and counters come from the feature record, and
                                        // PackageName comes from the system package. The price id,
                                        // IsMonthly and Price come from the user package item, not
                                        // from the price document; that document only has to
                                        // exist. Each Count field holds a limit, and its CountUsed
                                        // partner holds how much of it has been consumed.
                                        var _userSystemPackageFeature = new UserSystemPackageFeatureDetail();
                                        _userSystemPackageFeature._id = userpackagefeaturedetail._id;
                                        _userSystemPackageFeature.SystemPackageId = systemPackageDetail._id;
                                        _userSystemPackageFeature.PackageName = systemPackageDetail.PackageName;
                                        _userSystemPackageFeature.UserPackageId = userpackagefeaturedetail.UserPackageId;
                                        _userSystemPackageFeature.SystemPackagePriceId = item.SystemPackagePriceId;
                                        _userSystemPackageFeature.IsMonthly = item.IsMonthly;
                                        _userSystemPackageFeature.Price = item.Price;
                                        _userSystemPackageFeature.UserCompanyId = userpackagefeaturedetail.UserCompanyId;
                                        _userSystemPackageFeature.APDynamicQrCodeCount = userpackagefeaturedetail.APDynamicQrCodeCount;
                                        _userSystemPackageFeature.APDynamicQrCodeCountUsed = userpackagefeaturedetail.APDynamicQrCodeCountUsed;
                                        _userSystemPackageFeature.BulkQrCodeCount = userpackagefeaturedetail.BulkQrCodeCount;
                                        _userSystemPackageFeature.BulkQrCodeCountUsed = userpackagefeaturedetail.BulkQrCodeCountUsed;
                                        _userSystemPackageFeature.DynamicQrCodeCount = userpackagefeaturedetail.DynamicQrCodeCount;
                                        _userSystemPackageFeature.DynamicQrCodeCountUsed = userpackagefeaturedetail.DynamicQrCodeCountUsed;
                                        _userSystemPackageFeature.StaticQrCodeCount = userpackagefeaturedetail.StaticQrCodeCount;
                                        _userSystemPackageFeature.StaticQrCodeCountUsed = userpackagefeaturedetail.StaticQrCodeCountUsed;
                                        _userSystemPackageFeature.DataStorageCount = userpackagefeaturedetail.DataStorageCount;
                                        _userSystemPackageFeature.DataStorageCountUsed = userpackagefeaturedetail.DataStorageCountUsed;
                                        _userSystemPackageFeature.MonthlyScanCount = userpackagefeaturedetail.MonthlyScanCount;
                                        _userSystemPackageFeature.MonthlyScanCountUsed = userpackagefeaturedetail.MonthlyScanCountUsed;
                                        _userSystemPackageFeature.SubAccountCount = userpackagefeaturedetail.SubAccountCount;
                                        _userSystemPackageFeature.SubAccountCountUsed = userpackagefeaturedetail.SubAccountCountUsed;
                                        _userSystemPackageFeature.IsChatEnabled = userpackagefeaturedetail.IsChatEnabled;
                                        _userSystemPackageFeature.NoOfChatUser = userpackagefeaturedetail.NoOfChatUser;
                                        _userSystemPackageFeature.NoOfChatUserCountUsed = userpackagefeaturedetail.NoOfChatUserCountUsed;
                                        _userSystemPackageFeature.IsSSLCertificate = userpackagefeaturedetail.IsSSLCertificate;
                                        _userSystemPackageFeature.IsAdvanceQrCodeSearch = userpackagefeaturedetail.IsAdvanceQrCodeSearch;
                                        _userSystemPackageFeature.IsQrCodeSaveInWallet = userpackagefeaturedetail.IsQrCodeSaveInWallet;
                                        _userSystemPackageFeature.IsQrCodeCategoryManaged = userpackagefeaturedetail.IsQrCodeCategoryManaged;
                                        _userSystemPackageFeature.IsExportQrCode = userpackagefeaturedetail.IsExportQrCode;
                                        _userSystemPackageFeature.IsEmailSupport = userpackagefeaturedetail.IsEmailSupport;
                                        _userSystemPackageFeature.IsIndividualSupport = userpackagefeaturedetail.IsIndividualSupport;
                                        _userSystemPackageFeature.IsIndividualPhoneSupport = userpackagefeaturedetail.IsIndividualPhoneSupport;
                                        _userSystemPackageFeature.IsWhiteLabelling = userpackagefeaturedetail.IsWhiteLabelling;
                                        _userSystemPackageFeature.IsYourBranding = userpackagefeaturedetail.IsYourBranding;
                                        _userSystemPackageFeature.IsActive = userpackagefeaturedetail.IsActive;
                                        _userSystemPackageFeature.IsDeleted = userpackagefeaturedetail.IsDeleted;
                                        _userSystemPackageFeature.CreatedBy = userpackagefeaturedetail.CreatedBy;
                                        _userSystemPackageFeature.UpdatedBy = userpackagefeaturedetail.UpdatedBy;
                                        _userSystemPackageFeature.CreatedDate = userpackagefeaturedetail.CreatedDate;
                                        _userSystemPackageFeature.UpdatedDate = userpackagefeaturedetail.UpdatedDate;
                                        // The object was created just above, so the null test
                                        // always passes; in effect only a feature record with an
                                        // empty _id is left out.
                                        if (_userSystemPackageFeature != null && !string.IsNullOrEmpty(_userSystemPackageFeature._id))
                                        {
                                            retval.userSystemPackageFeatureList.Add(_userSystemPackageFeature);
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
                // An exception anywhere, including partway through the loop, discards every entry
                // gathered so far.
                retval = new UserPackageDetailModel();
            }
            // Returns null when no company matched the filter, and otherwise the model with
            // whatever packages passed every lookup.
            return retval;
        }
    }
}
