/*
 * Keeps QR code records in MongoDB collections, covering password protection, create, update, soft
 * delete and lookup for the app, plus a filtered and paged list. A password is stored only as a
 * salted PBKDF2 hash: CreateSalt and CreatePasswordHash produce the salt and hash, and
 * UpdateQrCodePassword saves them on the record. Create and update copy related category,
 * subcategory and generic listing records into the QR code record before writing it. Update
 * carries the stored password fields forward, so UpdateQrCodePassword is the path in this code
 * that changes them. Every method catches all exceptions and returns false or an empty object
 * instead of throwing.
 */
using AutoMapper;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public partial class QrCodeResourceService : IQrCodeResourceService
    {
        public bool UpdateQrCodePassword(QrCodePasswordModel qrCodePasswordModel)
        {
            bool retVal = false;
            try
            {
                // Only a record that is not soft deleted can have its password changed; a missing
                // id leaves retVal false.
                var objDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x._id == qrCodePasswordModel.QRCodeID).FirstOrDefault();
                if (objDetail != null && !string.IsNullOrEmpty(objDetail._id))
                {
                    // A new password is hashed only when the flag is true and the text is
                    // non-empty; a request with the flag true but an empty password goes to the
                    // else branch, which stores the flag as sent and blanks the hash and salt.
                    if (qrCodePasswordModel.IsQrCodePasswordSet == true && !string.IsNullOrEmpty(qrCodePasswordModel.QrCodePassword))
                    {
                        // A fresh salt is made on each change, so the same password set twice
                        // gives a different stored hash each time.
                        string saltKey = CreateSalt();
                        string passwordHash = CreatePasswordHash(qrCodePasswordModel.QrCodePassword, saltKey);
                        objDetail.QrCodePassword = passwordHash;
                        objDetail.SaltKey = saltKey;
                        objDetail.IsQrCodePasswordSet = qrCodePasswordModel.IsQrCodePasswordSet;
                        // The whole document is replaced, so every field on objDetail as read is
                        // written back along with the new hash, salt and flag.
                        _qrCodeResource.ReplaceOne(x => x._id == objDetail._id, objDetail);
                    }
                    else
                    {
                        objDetail.IsQrCodePasswordSet = qrCodePasswordModel.IsQrCodePasswordSet;
                        objDetail.UpdatedDate = System.DateTime.Now;
                        // Blanking both the hash and the salt leaves no old password on the record
                        // once protection is turned off.
                        objDetail.QrCodePassword = "";
                        objDetail.SaltKey = "";
                        _qrCodeResource.ReplaceOne(x => x._id == objDetail._id, objDetail);
                    }
                    // True means a record was found and the replace call returned without
                    // throwing; the replace result itself is not checked.
                    retVal = true;
                }
            }
            catch (System.Exception)
            {
                retVal = false;
            }
            return retVal;
        }

        public string CreateSalt()
        {
            // The salt comes from the cryptographic random number generator, not System.Random.
            var rngCryptoServiceProvider = new System.Security.Cryptography.RNGCryptoServiceProvider();
            // 64 random bytes encode to an 88-character Base64 string, which is the form stored in
            // SaltKey.
            var randomBytes = new byte[64];
            rngCryptoServiceProvider.GetBytes(randomBytes);
            return Convert.ToBase64String(randomBytes);
        }

        /// Creates password hash.
        public string CreatePasswordHash(string password, string salt)
        {
            // The salt must be the Base64 text from CreateSalt; any other text makes
            // FromBase64String throw.
            var saltBytes = Convert.FromBase64String(salt);
            // PBKDF2 with HMAC-SHA256 and 100000 iterations yields 256 / 8 = 32 bytes, which
            // encode to a 44-character Base64 string. To check a password later, it must be hashed
            // again with the stored salt and these same settings, and the two strings compared.
            var hash = Convert.ToBase64String(
            Microsoft.AspNetCore.Cryptography.KeyDerivation.KeyDerivation.Pbkdf2(
            password: password,
            salt: saltBytes,
            prf: Microsoft.AspNetCore.Cryptography.KeyDerivation.KeyDerivationPrf.HMACSHA256,
            iterationCount: 100000,
            numBytesRequested: 256 / 8));

            return hash;
        }
        /// <summary>
        /// Create QR Code Service
        /// </summary>
        /// <param name="objQrCode"></param>
        /// <returns>QR Code Dto</returns>
        public QrCodeResource AppCreateQrCode(QrCodeResource objQrCode)
        {
            // If an exception is thrown, the caller gets this empty object with no _id instead of
            // an error.
            QrCodeResource retVal = new QrCodeResource();
            try
            {
                // Set Category Detail
                if (objQrCode.CategoryID != null)
                {
                    // Each lookup that finds nothing, or finds only a soft-deleted record, leaves
                    // that detail field as the caller sent it.
                    Category objCategory = _category.Find(x => x._id== objQrCode.CategoryID && x.IsDeleted == false).FirstOrDefault();
                    if (objCategory != null)
                    {
                        objQrCode.CategoryDetail = objCategory;
                    }
                }
                // Set Sub Category Detail
                if (objQrCode.SubCategoryID != null)
                {
                    // Subcategories live in the same category collection and are told apart only
                    // by which id field points to them.
                    Category objSubCategory = _category.Find(x => x._id == objQrCode.SubCategoryID && x.IsDeleted == false).FirstOrDefault();
                    if (objSubCategory != null)
                    {
                        objQrCode.SubCategoryDetail = objSubCategory;
                    }
                }

                if (objQrCode.WifiType != null)
                {
                    // Wi-Fi types and QR code types both come from the generic listing collection
                    // and are looked up by their own ids.
                    GenericListing objGenericWifiType = _genericListing.Find(x => x._id == objQrCode.WifiType && x.IsDeleted == false).FirstOrDefault();
                    if (objGenericWifiType != null)
                    {
                        objQrCode.WifiTypeDetail = objGenericWifiType;
                    }
                }

                if (objQrCode.QrCodeType != null)
                {
                    GenericListing objGenericQrCodeType = _genericListing.Find(x => x._id == objQrCode.QrCodeType && x.IsDeleted == false).FirstOrDefault();
                    if (objGenericQrCodeType != null)
                    {
                        objQrCode.QrCodeTypeDetail = objGenericQrCodeType;
                    }
                }

                // Set other field
                objQrCode._id = null;
                // The owning user company is recorded as both creator and last updater.
                objQrCode.CreatedBy = objQrCode.UserCompanyID;
                objQrCode.UpdatedBy = objQrCode.UserCompanyID;
                objQrCode.CreatedDate = System.DateTime.Now;
                objQrCode.UpdatedDate = System.DateTime.Now;
                objQrCode.IsDeleted = false;
                _qrCodeResource.InsertOne(objQrCode);
                // The same instance is returned, carrying whatever _id the insert left on it.
                retVal = objQrCode;
            }
            catch (System.Exception)
            {
                retVal = new QrCodeResource();
            }
            return retVal;
        }
        /// <summary>
        /// Update QR Code Service
        /// </summary>
        /// <param name="objQrCode"></param>
        /// <returns>QR Code Dto</returns>
        public QrCodeResource AppUpdateQrCode(QrCodeResource objQrCode)
        {
            QrCodeResource retVal = new QrCodeResource();
            try
            {
                var objExist = _qrCodeResource.Find(x => x._id == objQrCode._id && x.IsDeleted == false).FirstOrDefault();
                if (objExist != null)
                {
                    if (!string.IsNullOrEmpty(objQrCode.UserCompanyID))
                    {
                        // Unlike create, update also copies the owning user company record into
                        // UserDetail.
                        UserCompany objUserCompany = _userCompany.Find(m => m._id == objQrCode.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                        if (objUserCompany != null)
                        {
                            objQrCode.UserDetail = objUserCompany;
                        }
                    }
                    // Set Category Detail
                    if (!string.IsNullOrEmpty(objQrCode.CategoryID))
                    {
                        Category objCategory = _category.Find(x => x._id == objQrCode.CategoryID && x.IsDeleted == false).FirstOrDefault();
                        if (objCategory != null)
                        {
                            objQrCode.CategoryDetail = objCategory;
                        }
                    }
                    // Set Sub Category Detail
                    if (!string.IsNullOrEmpty(objQrCode.SubCategoryID))
                    {
                        Category objSubCategory = _category.Find(x => x._id == objQrCode.SubCategoryID && x.IsDeleted == false).FirstOrDefault();
                        if (objSubCategory != null)
                        {
                            objQrCode.SubCategoryDetail = objSubCategory;
                        }
                    }

                    if (!string.IsNullOrEmpty(objQrCode.WifiType))
                    {
                        GenericListing objGenericWifiType = _genericListing.Find(x => x._id == objQrCode.WifiType && x.IsDeleted == false).FirstOrDefault();
                        if (objGenericWifiType != null)
                        {
                            objQrCode.WifiTypeDetail = objGenericWifiType;
                        }
                    }

                    if (!string.IsNullOrEmpty(objQrCode.QrCodeType))
                    {
                        GenericListing objGenericQrCodeType = _genericListing.Find(x => x._id == objQrCode.QrCodeType && x.IsDeleted == false).FirstOrDefault();
                        if (objGenericQrCodeType != null)
                        {
                            objQrCode.QrCodeTypeDetail = objGenericQrCodeType;
                        }
                    }

                    // Set other field
                    objQrCode.UpdatedBy = objQrCode.UserCompanyID;
                    objQrCode.UpdatedDate = System.DateTime.Now;
                    // Creation data is taken from the stored record, so a caller cannot change who
                    // created the record or when.
                    objQrCode.CreatedBy = objExist.CreatedBy;
                    objQrCode.CreatedDate = objExist.CreatedDate;
                    // The password hash, salt and flag are copied from the stored record, because
                    // replacing the whole document with the caller's object would otherwise
                    // overwrite or clear them.
                    objQrCode.QrCodePassword = objExist.QrCodePassword;
                    objQrCode.SaltKey = objExist.SaltKey;
                    objQrCode.IsQrCodePasswordSet = objExist.IsQrCodePasswordSet;
                    // ReplaceOne writes every field of objQrCode, so any other field the caller
                    // leaves out is stored empty.
                    _qrCodeResource.ReplaceOne(x => x._id == objQrCode._id, objQrCode);
                    retVal = objQrCode;
                }
            }
            catch (System.Exception)
            {
                retVal = new QrCodeResource();
            }
            return retVal;
        }

        public bool AppDeleteQrCode(string id, string userCompanyID)
        {
            bool retVal = false;
            try
            {
                // The match needs the owner's id and excludes wishlist items, so deleting another
                // company's code or a wishlist entry returns false and changes nothing.
                var objQrCode = _qrCodeResource.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false && x.IsMyWishList == false).FirstOrDefault();
                if (objQrCode != null)
                {
                    objQrCode.UpdatedBy = userCompanyID;
                    objQrCode.UpdatedDate = System.DateTime.Now;
                    // The delete is soft: the flag is set and the document stays, so every query
                    // here that filters on IsDeleted == false no longer returns it.
                    objQrCode.IsDeleted = true;
                    _qrCodeResource.ReplaceOne(x => x._id == objQrCode._id, objQrCode);
                    retVal = true;
                }
            }
            catch (System.Exception)
            {
                retVal = false;
            }
            return retVal;
        }

        public QrCodeResourceDto GetQrCodeByIDWithOutUserID(string id)
        {
            QrCodeResourceDto retval = new();
            try
            {
                // No owner check is made, so any non-deleted QR code can be read by its id alone.
                var res = _qrCodeResource.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
                if (res != null)
                {
                    retval = _mapper.Map<QrCodeResourceDto>(res);
                    if (!string.IsNullOrEmpty(retval._id))
                    {
                        // Non-deleted external links that point to this QR code are projected
                        // field by field into DTOs.
                        var listexternal =
                                            (from n in _qrCodeExternalLink.AsQueryable()
                                             where (n.IsDeleted == false) && (n.QrCodeID == retval._id)
                                             select new QrCodeExternalLinkDTO
                                             {
                                                 _id = n._id,
                                                 UserCompanyID = n.UserCompanyID,
                                                 QrCodeID = n.QrCodeID,
                                                 Name = n.Name,
                                                 LinkURL = n.LinkURL,
                                                 CreatedBy = n.CreatedBy,
                                                 UpdatedBy = n.UpdatedBy,
                                                 CreatedDate = n.CreatedDate,
                                                 UpdatedDate = n.UpdatedDate,
                                                 IsDeleted = n.IsDeleted
                                             }).ToList();
                        if (listexternal != null && listexternal.Count > 0)
                        {
                            // Links are appended to the list AutoMapper built, after any entries
                            // the mapping already put there.
                            retval.ExternalLink.AddRange(listexternal);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                retval = new ();
            }
            return retval;
        }

        public QrCodeSearchPaginationModelResource AppGetQrCodeSearchAndPagination(string sortingColumnName, string ascDesc,
          int pageNo, int pageSize, string qrCodeName,  string categoryId, string subcategoryId,string ownername, string userCompanyID)
        {
            // Get Collection
            QrCodeSearchPaginationModelResource retval = new();
            List<QrCodeResourceDto> resultdata = new();
            try
            {
                bool isfilterdone = false;

                // The owner, app-created, non-deleted and personal target type conditions are
                // applied by the database; all later sorting and filtering runs in memory over
                // this result.
                var filterQrCode = Builders<QrCodeResource>.Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsMobileApp == true && x.IsDeleted == false && x.TargetType.ToLower()== "personalqrcode");
                // Records start in ascending creation order, which stays in place when no sort
                // column or an unknown column is given.
                var results = _qrCodeResource.Find(filterQrCode).ToList().OrderBy(x=>x.CreatedDate).ToList();
                if (results != null && results.Count > 0)
                {                  
                    var resultsDto = _mapper.Map<List<QrCodeResourceDto>>(results);
                    if (resultsDto != null && resultsDto.Count > 0)
                    {
                        // Sorting
                        if (!string.IsNullOrEmpty(sortingColumnName) && !string.IsNullOrEmpty(ascDesc))
                        {
                            sortingColumnName = sortingColumnName.ToLower();
                            switch (sortingColumnName)
                            {
                                case "name":
                                    // Any ascDesc value other than "asc", in any letter case,
                                    // sorts in descending order.
                                    if (ascDesc.ToLower() == "asc")
                                    {
                                        resultsDto = resultsDto.OrderBy(x => x.Name).ToList();
                                    }
                                    else
                                    {
                                        resultsDto = resultsDto.OrderByDescending(x => x.Name).ToList();
                                    }
                                    break;
                                case "qrcodetype":
                                    if (ascDesc.ToLower() == "asc")
                                    {
                                        resultsDto = resultsDto.OrderBy(x => x.QrCodeType).ToList();
                                    }
                                    else
                                    {
                                        resultsDto = resultsDto.OrderByDescending(x => x.QrCodeType).ToList();
                                    }
                                    break;
                                case "addeddate":
                                    if (ascDesc.ToLower() == "asc")
                                    {
                                        resultsDto = resultsDto.OrderBy(x => x.CreatedDate).ToList();
                                    }
                                    else
                                    {
                                        resultsDto = resultsDto.OrderByDescending(x => x.CreatedDate).ToList();
                                    }
                                    break;
                                case "dynamicstatic":
                                    if (ascDesc.ToLower() == "asc")
                                    {
                                        resultsDto = resultsDto.OrderBy(x => x.IsCategoryStatic).ToList();
                                    }
                                    else
                                    {
                                        resultsDto = resultsDto.OrderByDescending(x => x.IsCategoryStatic).ToList();
                                    }
                                    break;
                            }
                        }

                        // Filters are combined with OR: each one appends its own matches to
                        // resultdata. For example, a code that matches both the name and the
                        // category appears twice until Distinct runs.
                        if (!string.IsNullOrEmpty(qrCodeName))
                        {
                            isfilterdone = true;
                            qrCodeName = qrCodeName.ToLower();
                            // The name match ignores letter case and matches any part of the name,
                            // so "caf" matches "My Cafe".
                            var namefilter = resultsDto.Where(x => (x.Name != null) && (x.Name.ToLower().Contains(qrCodeName))).ToList();
                            if (namefilter != null && namefilter.Count > 0)
                            {
                                resultdata.AddRange(namefilter);
                            }
                        }

                        if (!string.IsNullOrEmpty(categoryId))
                        {
                            isfilterdone = true;
                            var categoryfilter = resultsDto.Where(x => (x.CategoryID != null) && (x.CategoryID == categoryId)).ToList();
                            if (categoryfilter != null && categoryfilter.Count > 0)
                            {
                                resultdata.AddRange(categoryfilter);
                            }
                        }

                       
                        if (!string.IsNullOrEmpty(subcategoryId))
                        {
                            isfilterdone = true;
                            var subcategoryfilter = resultsDto.Where(x => (x.SubCategoryID != null) && (x.SubCategoryID == subcategoryId)).ToList();
                            if (subcategoryfilter != null && subcategoryfilter.Count > 0)
                            {
                                resultdata.AddRange(subcategoryfilter);
                            }
                        }
                        // Despite the parameter name, this filter matches text inside
                        // UserCompanyID, ignoring letter case.
                        if (!string.IsNullOrEmpty(ownername))
                        {
                            isfilterdone = true;
                            ownername = ownername.ToLower();
                            var sizefilter = resultsDto.Where(x => (x.UserCompanyID != null) && (x.UserCompanyID.ToLower().Contains(ownername))).ToList();
                            if (sizefilter != null && sizefilter.Count > 0)
                            {
                                resultdata.AddRange(sizefilter);
                            }
                        }

                        if(isfilterdone == true)
                        {
                            if (resultdata != null && resultdata.Count > 0)
                            {
                                // Distinct leaves one entry per item. The list stays grouped by
                                // filter (name matches, then category, then subcategory, then
                                // owner), so the sort order holds only within each group.
                                resultdata = resultdata.Distinct().ToList();
                            }
                            
                        }
                        else
                        {
                            // With no filter given, the full sorted list is the result.
                            resultdata = resultsDto;
                        }

                    }
                    // Get all Public Resource Count
                    retval.TotalPublishedCount =resultsDto.Where(x=>x.IsPublished == true).ToList().Count();
                    // Get all Resource Count
                    retval.TotalCount = resultsDto.Count;
                    // Pagination
                    int skip = 0;
                    // Pages are 1-based. For example, pageNo 3 with pageSize 10 skips 20 items and
                    // returns items 21 to 30; pageNo 1 or less skips nothing.
                    if (pageNo > 1)
                    {
                        int npageNo = pageNo - 1;
                        skip = pageSize * (npageNo);
                    }

                    // When filters match nothing, QrCodeListResource is not assigned and keeps the
                    // value set when retval was created.
                    if (resultdata !=null && resultdata.Count>0)
                    {
                        resultdata = resultdata.Skip(skip)
                                        .Take(pageSize).ToList();
                        retval.QrCodeListResource = resultdata;
                    }

                    // Set Sr No
                    if (retval.QrCodeListResource != null && retval.QrCodeListResource.Count > 0)
                    {
                        // Serial numbers continue across pages: page 1 numbers its rows 1, 2, 3
                        // and so on, while page 3 with pageSize 10 starts at (3 - 1) * 10 + 1 =
                        // 21.
                        int sr = 1;
                        foreach (QrCodeResourceDto res in retval.QrCodeListResource)
                        {
                            if (pageNo == 1)
                            {
                                res.Sr = sr;
                                sr++;
                            }
                            else
                            {
                                int setsrno = ((pageNo - 1) * pageSize) + sr;
                                res.Sr = setsrno;
                                sr++;
                            }
                        }
                    }
                } 
            
            }
            catch (Exception)
            {
                retval = new QrCodeSearchPaginationModelResource();
            }

            return retval;


        }

        public bool UpdateAllIsPasswordShowTrue()
        {
            bool retVal = false;
            try
            {
                // Every non-deleted record is loaded into memory at once, whoever owns it.
                var listres = _qrCodeResource.Find(m => m.IsDeleted == false).ToList();
                if (listres != null && listres.Count > 0)
                {
                    foreach (var item in listres)
                    {
                        item.IsPasswordShow = true;
                        // Each record is replaced on its own, with no transaction. If one write
                        // throws, the records already written keep IsPasswordShow true and the
                        // method returns false.
                        _qrCodeResource.ReplaceOne(m => m._id == item._id, item);
                        // True means at least one record was written; an empty collection returns
                        // false.
                        retVal = true;
                    }
                }
            }
            catch (System.Exception)
            {
                retVal = false;
            }
            return retVal;
        }
    }
}
