/*
 * Edits a personal QR code resource and keeps its external links in step, lists and counts QR
 * codes for a product or batch, adds bulk QR code quantities to a package quota, and checks QR
 * code passwords. Every method reads and writes MongoDB collections held in the service's shared
 * fields and skips soft-deleted documents by filtering on IsDeleted == false. Writes use
 * ReplaceOne with the whole document, so each method first loads the document, changes it in
 * memory and then saves it back. Each of the seven methods catches every exception and returns a
 * default value instead of throwing: an empty QrCodeResource, an empty list, 0, false, or an Error
 * response. Password checks hash the candidate with the salt stored on the resource and compare
 * the result with the stored hash.
 */
using IXVATO.API.Entities;
using IXVATO.API.Models;
using Microsoft.Extensions.Configuration;
using MongoDB.Driver;
using Org.BouncyCastle.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Net.Http;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json;

namespace IXVATO.API.Services
{
    public partial class QrCodeResourceService : IQrCodeResourceService
    {
        /// <summary>
        /// Loads the live resource by _id and updates it only if the request has a non-empty
        /// QrCodeType that matches a non-deleted GenericListing name, ignoring case. If no resource
        /// is found the method returns null, because the Find result replaces the initial empty
        /// object. If the type is empty or unknown, the loaded resource is returned unchanged. If
        /// an exception occurs, an empty QrCodeResource is returned, even when the main document
        /// was already replaced.
        /// </summary>
        public QrCodeResource UpdatePersonalQrcode(QrCodeResourceDto objQrCode)
        {
            QrCodeResource objDetail = new QrCodeResource();
            try
            {
                objDetail = _qrCodeResource.Find(x => x._id == objQrCode._id && x.IsDeleted == false).FirstOrDefault();
                if (objDetail != null && !string.IsNullOrEmpty(objQrCode.QrCodeType))
                {
                    // Only the existence of this listing is checked; it acts as the gate for the
                    // whole update.
                    GenericListing objListing = _genericListing.Find(x => x.Name.ToLower() == objQrCode.QrCodeType.ToLower() && x.IsDeleted == false).FirstOrDefault();
                    if (objListing != null)
                    {


                        // Each lookup below sets its detail object only when the referenced
                        // document exists and is not deleted. A missing category keeps the old
                        // CategoryDetail, while CategoryID is still overwritten from the request
                        // further down, so the two can disagree.
                        if (!string.IsNullOrEmpty(objQrCode.CategoryID))
                        {
                            Category objCategory = _category.Find(x => x._id == objQrCode.CategoryID && x.IsDeleted == false).FirstOrDefault();
                            if (objCategory != null)
                            {
                                objDetail.CategoryDetail = objCategory;
                            }

                        }
                        if (!string.IsNullOrEmpty(objQrCode.SubCategoryID))
                        {
                            Category objCategory = _category.Find(x => x._id == objQrCode.SubCategoryID && x.IsDeleted == false).FirstOrDefault();
                            if (objCategory != null)
                            {
                                objDetail.SubCategoryDetail = objCategory;
                            }

                        }
                        if (!string.IsNullOrEmpty(objQrCode.WifiType))
                        {
                            // WifiType is resolved by GenericListing _id, unlike QrCodeType, which
                            // is matched by name.
                            GenericListing objListing1 = _genericListing.Find(x => x._id == objQrCode.WifiType && x.IsDeleted == false).FirstOrDefault();
                            if (objListing1 != null)
                            {
                                objDetail.WifiTypeDetail = objListing1;
                            }

                        }
                        // VendorId and CountryId change only when a live vendor or listing is
                        // found. An empty or unknown id in the request leaves the stored vendor or
                        // country as it was.
                        if (!string.IsNullOrEmpty(objQrCode.VendorId))
                        {
                            Vendor vendor = _vendor.Find(x => x.IsDeleted == false && x._id == objQrCode.VendorId).FirstOrDefault();
                            if (vendor != null)
                            {
                                objDetail.VendorId = vendor._id;
                                objDetail.VendorDetail = vendor;
                            }

                        }
                        if (!string.IsNullOrEmpty(objQrCode.CountryId))
                        {
                            GenericListing objListing1 = _genericListing.Find(x => x._id == objQrCode.CountryId && x.IsDeleted == false).FirstOrDefault();
                            if (objListing1 != null)
                            {
                                objDetail.CountryId = objListing1._id;
                                objDetail.CountryDetail = objListing1;
                            }

                        }
                        // The remaining fields are copied unconditionally, so a null or empty
                        // value in the request clears the stored value.
                        objDetail.UserCompanyID = objQrCode.UserCompanyID;
                        objDetail.Name = objQrCode.Name;
                        objDetail.Website = objQrCode.Website;
                        objDetail.Desctiption = objQrCode.Desctiption;
                        objDetail.Subject = objQrCode.Subject;
                        objDetail.StartDate = objQrCode.StartDate;
                        objDetail.EndDate = objQrCode.EndDate;
                        objDetail.Location = objQrCode.Location;
                        objDetail.Password = objQrCode.Password;
                        objDetail.WifiType = objQrCode.WifiType;
                        objDetail.Organization = objQrCode.Organization;
                        objDetail.Address = objQrCode.Address;
                        objDetail.PhoneNo = objQrCode.PhoneNo;
                        objDetail.Email = objQrCode.Email;
                        objDetail.CategoryID = objQrCode.CategoryID;
                        objDetail.SubCategoryID = objQrCode.SubCategoryID;
                        objDetail.Batchnumber = objQrCode.Batchnumber;
                        objDetail.Manufacturedate = objQrCode.Manufacturedate;
                        objDetail.Expirydate = objQrCode.Expirydate;
                        objDetail.EnableEWarranty = objQrCode.EnableEWarranty;
                        objDetail.IsCategoryStatic = objQrCode.IsCategoryStatic;
                        // This comparison is case-sensitive, while the gate above ignores case.
                        // For example, QrCodeType "wifi" passes the gate but still forces isStatic
                        // to false, and only the exact strings "Calendar" or "Wifi" keep the
                        // requested flag.
                        if (objQrCode.QrCodeType == "Calendar" || objQrCode.QrCodeType == "Wifi")
                        {
                            objDetail.isStatic = objQrCode.isStatic;
                        }
                        else
                        {
                            objDetail.isStatic = false;
                        }
                        objDetail.isAllDays = objQrCode.isAllDays;
                        // CreatedBy is overwritten with the caller's UserCompanyID on every
                        // update.
                        objDetail.CreatedBy = objQrCode.UserCompanyID;
                        objDetail.UpdatedBy = objQrCode.UserCompanyID;
                        objDetail.UpdatedDate = DateTime.Now;
                        objDetail.IsDeleted = false;
                        objDetail.HouseNo = objQrCode.HouseNo;
                        objDetail.Street = objQrCode.Street;
                        objDetail.Postcode = objQrCode.Postcode;
                        objDetail.City = objQrCode.City;
                        objDetail.OfficeNo = objQrCode.OfficeNo;
                        objDetail.IsPasswordShow = objQrCode.IsPasswordShow;
                        // The resource is saved before its links are processed, so a failure while
                        // handling links leaves this write in place.
                        _qrCodeResource.ReplaceOne(x => x._id == objDetail._id, objDetail);
                        // Takes a snapshot of the live links before any inserts. Links inserted in
                        // this call are therefore not in the list and cannot be soft-deleted by
                        // the loop further down.
                        List<QrCodeExternalLink> lstobjexternallinks = _qrCodeExternalLink.Find(x => x.IsDeleted == false && x.UserCompanyID == objDetail.UserCompanyID && x.QrCodeID == objDetail._id).ToList();
                        if (objQrCode.ExternalLink != null && objQrCode.ExternalLink.Count > 0)
                        {
                            foreach (var externalLink in objQrCode.ExternalLink)
                            {
                                // A link without an _id is treated as new and inserted with this
                                // resource's QrCodeID and owner.
                                if (string.IsNullOrEmpty(externalLink._id))
                                {
                                    QrCodeExternalLink objnewexternallink = new QrCodeExternalLink();
                                    objnewexternallink.UserCompanyID = objDetail.UserCompanyID;
                                    objnewexternallink.QrCodeID = objDetail._id;
                                    objnewexternallink.Name = externalLink.Name;
                                    objnewexternallink.LinkURL = externalLink.LinkURL;
                                    objnewexternallink.CreatedBy = objDetail.UserCompanyID;
                                    objnewexternallink.UpdatedBy = objDetail.UserCompanyID;
                                    objnewexternallink.CreatedDate = DateTime.Now;
                                    objnewexternallink.UpdatedDate = DateTime.Now;
                                    objnewexternallink.IsDeleted = false;
                                    _qrCodeExternalLink.InsertOne(objnewexternallink);
                                }
                                else
                                {
                                    // An existing link is updated only if it is live and belongs
                                    // to the same UserCompanyID. An unknown or foreign _id is
                                    // skipped without error.
                                    QrCodeExternalLink updateExternalDetail = _qrCodeExternalLink.Find(x => x.IsDeleted == false && x._id == externalLink._id && x.UserCompanyID == objDetail.UserCompanyID).FirstOrDefault();
                                    if (updateExternalDetail != null)
                                    {
                                        updateExternalDetail.QrCodeID = objDetail._id;
                                        updateExternalDetail.Name = externalLink.Name;
                                        updateExternalDetail.LinkURL = externalLink.LinkURL;
                                        updateExternalDetail.UpdatedBy = objDetail.UserCompanyID;
                                        updateExternalDetail.UserCompanyID = objDetail.UserCompanyID;
                                        updateExternalDetail.UpdatedDate = DateTime.Now;
                                        _qrCodeExternalLink.ReplaceOne(x => x._id == updateExternalDetail._id, updateExternalDetail);
                                    }
                                }
                            }

                        }
                        // Builds the set of stored link ids used by the removal pass below.
                        HashSet<string> existingexternalIDs = new HashSet<string>(lstobjexternallinks.Select(s => s._id));
                        HashSet<string> newexternalIDs = new HashSet<string>(objQrCode.ExternalLink?.Select(s => s._id) ?? Enumerable.Empty<string>());
                        if (existingexternalIDs != null && existingexternalIDs.Count > 0)
                        {
                            foreach (string item in existingexternalIDs)
                            {
                                // A stored link whose id does not appear in the request is
                                // soft-deleted. If the request's ExternalLink is null, the ?.
                                // gives null here, so every stored link is removed. For example,
                                // stored links {A, B} and a request with {A, new} update A, insert
                                // the new link and mark B deleted.
                                QrCodeExternalLinkDTO newchk = objQrCode.ExternalLink?.Where(x => x._id == item).FirstOrDefault();
                                if (newchk == null)
                                {
                                    QrCodeExternalLink newexternallink = lstobjexternallinks.Where(x => x._id == item && x.IsDeleted == false).FirstOrDefault();
                                    if (newexternallink != null)
                                    {
                                        newexternallink.IsDeleted = true;
                                        newexternallink.UpdatedBy = objDetail.UserCompanyID;
                                        newexternallink.UpdatedDate = DateTime.Now;
                                        _qrCodeExternalLink.ReplaceOne(x => x._id == newexternallink._id, newexternallink);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
                objDetail = new QrCodeResource();
            }
            return objDetail;
        }
        /// <summary>
        /// Returns the distinct, non-empty batch numbers of live resources whose MainTargetID is
        /// the given product. Each batch string is used as both _id and Batchnumber of a DTO. An
        /// empty list is returned when there are no batches or an exception occurs.
        /// </summary>
        public List<QrCodeResourceDto> GetallQrcodeBatchnumber(string ProductID)
        {
            List<QrCodeResourceDto> lstobjdetail = new List<QrCodeResourceDto>();
            try
            {
                // The filter drops both null and empty batch numbers before Distinct, so no blank
                // entry is returned.
                List<string> lstStaff = _qrCodeResource.AsQueryable().Where(c => c.IsDeleted == false && c.IsDeleted == false && c.MainTargetID == ProductID && c.Batchnumber != null && c.Batchnumber != "").Select(m => m.Batchnumber).Distinct().ToList();
                if (lstStaff != null && lstStaff.Count > 0)
                {
                    List<QrCodeResourceDto> objdetail = lstStaff.Select(c => new QrCodeResourceDto
                    {
                        _id = c,
                        Batchnumber = c
                    }).ToList();
                    if (objdetail != null && objdetail.Count > 0)
                    {
                        lstobjdetail.AddRange(objdetail);
                    }
                }
            }
            catch (Exception)
            {
                lstobjdetail = new List<QrCodeResourceDto>();
            }
            return lstobjdetail;
        }
        public List<QrCodeResourceDto> GetallQrcode(string ProductID)
        {
            List<QrCodeResourceDto> lstobjdetail = new List<QrCodeResourceDto>();
            try
            {
                // Matches resources linked to the product through either MainTargetID or TargetID.
                // The final OrderByDescending sets the returned order, newest CreatedDate first.
                lstobjdetail = _qrCodeResource.AsQueryable().Where(c => c.IsDeleted == false && (c.MainTargetID == ProductID || c.TargetID == ProductID)).OrderBy(c => c.CreatedDate).Select(c => new QrCodeResourceDto
                {
                    _id = c._id,
                    MainTargetID = c.MainTargetID,
                    TargetID = c.TargetID,
                    Batchnumber = c.Batchnumber,
                    CreatedDate = c.CreatedDate,
                    Expirydate = c.Expirydate,
                    Manufacturedate = c.Manufacturedate,
                    EnableEWarranty = c.EnableEWarranty,
                    VendorId = c.VendorId,
                    CodeString = c.CodeString,
                    UserCompanyID = c.UserCompanyID,
                    IsPublished = c.IsPublished,
                    TotalScans = c.TotalScans,
                    BulkQrCodeQuantity = c.BulkQrCodeQuantity
                })
                    .OrderByDescending(x => x.CreatedDate).ToList();

                if (lstobjdetail != null && lstobjdetail.Count > 0)
                {
                    // Sr is a 1-based position in the returned order. With three resources, the
                    // newest gets 1 and the oldest gets 3.
                    int count = 1;
                    foreach (QrCodeResourceDto item in lstobjdetail)
                    {
                        item.Sr = count;
                        count++;

                        if (!String.IsNullOrEmpty(item.VendorId))
                        {
                            // The vendor is looked up without the IsDeleted filter, so a deleted
                            // vendor can be shown as "No Found". If no vendor matches, VendorName
                            // stays unset. This runs one query per item that has a VendorId.
                            Vendor vendor = _vendor.Find(x => x._id == item.VendorId).FirstOrDefault();
                            if (vendor != null)
                            {
                                if (vendor.IsDeleted == true)
                                {
                                    item.VendorName = "No Found";
                                }
                                else
                                {
                                    item.VendorName = vendor.Name;
                                }

                            }



                        }

                    }

                }
            }
            catch (Exception)
            {
                lstobjdetail = new List<QrCodeResourceDto>();
            }
            return lstobjdetail;
        }

        #region "Update QrCodeResource BulkQrCode Quantity"
        /// <summary>
        /// Adds bulkQrCodeQuantity to both the active package feature's BulkQrCodeCountUsed and the
        /// resource's BulkQrCodeQuantity. The quota is owned by the parent company when the user
        /// company has a ParentID, and by the user company itself otherwise. Apart from that owner
        /// id, the two branches below are the same. The result is reported in ResponseType and
        /// Message rather than thrown.
        /// </summary>
        public ResponseModel UpdateQrCodeResourceBulkQrCodeQuantity(string id, int bulkQrCodeQuantity, string userCompanyID)
        {
            ResponseModel response = new ResponseModel();

            try
            {
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    UserCompany UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            // A sub-account's usage is charged to the active package feature of
                            // its parent. FirstOrDefault takes one match if several exist.
                            UserPackageFeature UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID).FirstOrDefault();
                            if (UPFDetail != null && !String.IsNullOrEmpty(UPFDetail._id))
                            {
                                // The resource must be live, not created from the mobile app, and
                                // owned by exactly userCompanyID, not by its parent.
                                QrCodeResource objExist = _qrCodeResource.Find(m => m.IsDeleted == false && m.IsMobileApp == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                                if (objExist != null && !string.IsNullOrEmpty(objExist._id))
                                {
                                    // Both counters grow by the same amount. For example, 40 used
                                    // plus 10 gives 50, and a resource holding 5 goes to 15. The
                                    // value is added as given, so a negative quantity lowers both.
                                    UPFDetail.BulkQrCodeCountUsed = UPFDetail.BulkQrCodeCountUsed + bulkQrCodeQuantity;
                                    UPFDetail.UpdatedDate = System.DateTime.Now;
                                    // The quota and the resource are saved in two separate writes.
                                    // If the second write throws, the quota stays incremented and
                                    // the caller gets the exception message.
                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);

                                    objExist.BulkQrCodeQuantity = objExist.BulkQrCodeQuantity + bulkQrCodeQuantity;
                                    objExist.UpdatedBy = userCompanyID;
                                    objExist.UpdatedDate = System.DateTime.Now;
                                    _qrCodeResource.ReplaceOne(m => m._id == id, objExist);

                                    response.ResponseType = "Success";
                                    response.Message = "Qrcode resource bulk qrcode quantity is updated successfully.";
                                    response._id = objExist._id;
                                }
                                else
                                {
                                    response.ResponseType = "Error";
                                    response.Message = "Qrcode resource detail is not found.";
                                }
                            }
                            else
                            {
                                response.ResponseType = "Error";
                                response.Message = "User package feature detail is not found.";
                            }
                        }
                        else
                        {
                            // Same steps as the parent branch, but the quota is read from the user
                            // company's own package feature.
                            UserPackageFeature UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id).FirstOrDefault();
                            if (UPFDetail != null && !String.IsNullOrEmpty(UPFDetail._id))
                            {
                                QrCodeResource objExist = _qrCodeResource.Find(m => m.IsDeleted == false && m.IsMobileApp == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                                if (objExist != null && !string.IsNullOrEmpty(objExist._id))
                                {
                                    UPFDetail.BulkQrCodeCountUsed = UPFDetail.BulkQrCodeCountUsed + bulkQrCodeQuantity;
                                    UPFDetail.UpdatedDate = System.DateTime.Now;
                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);

                                    objExist.BulkQrCodeQuantity = objExist.BulkQrCodeQuantity + bulkQrCodeQuantity;
                                    objExist.UpdatedBy = userCompanyID;
                                    objExist.UpdatedDate = System.DateTime.Now;
                                    _qrCodeResource.ReplaceOne(m => m._id == id, objExist);

                                    response.ResponseType = "Success";
                                    response.Message = "Qrcode resource bulk qrcode quantity is updated successfully.";
                                    response._id = objExist._id;
                                }
                                else
                                {
                                    response.ResponseType = "Error";
                                    response.Message = "Qrcode resource detail is not found.";
                                }
                            }
                            else
                            {
                                response.ResponseType = "Error";
                                response.Message = "User package feature detail is not found.";
                            }
                        }
                    }
                    else
                    {
                        response.ResponseType = "Error";
                        response.Message = "User company detail is not found.";
                    }
                }
                else
                {
                    response.ResponseType = "Error";
                    response.Message = "Please insert required field.";
                }
            }
            catch (Exception e)
            {
                response.ResponseType = "Error";
                // The exception's message is passed back to the caller as the error text.
                response.Message = e.Message;
            }

            return response;
        }
        #endregion

        #region "Get Total Qrcode"
        /// <summary>
        /// Counts live resources whose MainTargetID is the product. Unlike GetallQrcode, it does
        /// not match on TargetID, so the two can differ. Any exception gives 0.
        /// </summary>
        public int GetTotalQrcode(string ProductID)
        {
            int intResult = 0;
            try
            {
                // The matching documents are loaded into memory and counted there, not counted on
                // the server.
                int total = _qrCodeResource.Find(x => x.MainTargetID == ProductID && x.IsDeleted == false).ToList().Count();
                if (total > 0)
                {
                    intResult = total;
                }

            }
            catch (Exception)
            {
                intResult = 0;
            }
            return intResult;
        }
        #endregion

        #region "Check QrCode Password Is Set"
        /// <summary>
        /// Finds a live resource that has a QR code password set. When mapTarget is "article" (any
        /// case), the search is by TargetID; otherwise it is by the resource _id. If either
        /// argument is empty, nothing matches, or an exception occurs, an empty QrCodeResource is
        /// returned, so callers must test its _id.
        /// </summary>
        public QrCodeResource CheckIsQrCodePasswordSet(string mapId, string mapTarget)
        {
            QrCodeResource objQrCodeResource = new QrCodeResource();

            try
            {
                if (!string.IsNullOrEmpty(mapId) && !string.IsNullOrEmpty(mapTarget))
                {
                    if (mapTarget.ToLower() == "article")
                    {
                        // Several resources can share a TargetID; FirstOrDefault returns one of
                        // them.
                        QrCodeResource QrCodeDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.TargetID == mapId && x.IsQrCodePasswordSet == true).FirstOrDefault();
                        if (QrCodeDetail != null && !string.IsNullOrEmpty(QrCodeDetail._id))
                        {
                            objQrCodeResource = QrCodeDetail;
                        }
                    }
                    else
                    {
                        QrCodeResource QrCodeDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x._id == mapId && x.IsQrCodePasswordSet == true).FirstOrDefault();
                        if (QrCodeDetail != null && !string.IsNullOrEmpty(QrCodeDetail._id))
                        {
                            objQrCodeResource = QrCodeDetail;
                        }
                    }
                }
            }
            catch (Exception)
            {
                objQrCodeResource = new QrCodeResource();
            }
            return objQrCodeResource;
        }
        #endregion

        #region "Check QrCode Password"
        /// <summary>
        /// Returns true only if hashing the candidate with the resource's stored SaltKey gives
        /// exactly the stored QrCodePassword string. It returns false for an empty id or password,
        /// a missing or deleted resource, a resource without the password flag, salt or hash, or
        /// any exception.
        /// </summary>
        public bool CheckQrCodePassword(string id, string QrCodePassword)
        {
            bool result = false;

            try
            {
                if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(QrCodePassword))
                {
                    QrCodeResource QrCodeDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x._id == id).FirstOrDefault();
                    // All three stored values must be present, because hashing needs the salt and
                    // the comparison needs the stored hash.
                    if (QrCodeDetail != null && QrCodeDetail.IsQrCodePasswordSet == true && !string.IsNullOrEmpty(QrCodeDetail.SaltKey) && !string.IsNullOrEmpty(QrCodeDetail.QrCodePassword))
                    {
                        string resultQrCodePassword = CreatePasswordHash(QrCodePassword, QrCodeDetail.SaltKey);
                        // An empty hash result leaves result false.
                        if (!string.IsNullOrEmpty(resultQrCodePassword))
                        {
                            if (QrCodeDetail.QrCodePassword == resultQrCodePassword)
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }
        #endregion

    }
}
