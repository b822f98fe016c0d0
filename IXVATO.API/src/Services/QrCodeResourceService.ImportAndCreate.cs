/*
 * Builds QR code resource documents and writes them to MongoDB collections, either in bulk from an
 * import list or one at a time from a request DTO. The import path copies each item's fields and
 * resolves related records by name: the user company, generic listings for QR type, Wi-Fi type and
 * country, and categories, creating missing categories and subcategories as it goes. The create
 * path resolves the same kinds of references by id and falls back to, or creates, default
 * "UnCategorised" and "UnSubCategorised" categories. It then inserts the record and its external
 * links and raises a usage counter on a package feature. Both methods use the class's shared
 * collection fields, write each document as soon as it is built, and catch every exception into a
 * default result, so writes made before a failure stay in the database.
 */
using System;
using System.Collections.Generic;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class QrCodeResourceService : IQrCodeResourceService
    {
        #region ImportData
        /// <summary>
        /// Builds and inserts one record per list item, in list order, each with its own InsertOne
        /// call, so records inserted before a failure are kept. Returns running counts rather than
        /// the records. An empty list returns all-zero counts. A null list makes the foreach throw
        /// a NullReferenceException, which the catch turns into the same zero counts.
        /// </summary>
        public ImpoerResponseModel ImportQrCodeDetail(List<QrCodeResource> qrCodeList)
        {
            ImpoerResponseModel objerpm = new ImpoerResponseModel();
            List<ImportErrorMessage> emsl = new List<ImportErrorMessage>();
            int totalRecords = 0;
            int insertedRecords = 0;
            int skipRecords = 0;

            try
            {
                foreach (QrCodeResource item in qrCodeList)
                {
                    // The total is raised before any work on the item, so an item that throws
                    // partway is counted in the total but not as inserted; the catch uses that gap
                    // to report it as skipped.
                    totalRecords++;
                    // A fresh entity is filled field by field, so only the fields copied below and
                    // the details resolved below are stored, not the incoming object itself.
                    QrCodeResource objQrCode = new QrCodeResource();
                    // Start - User Company
                    if (!string.IsNullOrEmpty(item.UserCompanyID))
                    {
                        // Looks up the company by exact _id among non-deleted companies and only
                        // embeds its details; a missing or deleted company does not stop the
                        // import.
                        UserCompany UserDetail = _userCompany.Find(m => m._id == item.UserCompanyID && m.IsDeleted == false).FirstOrDefault();

                        //User company already exit, get the bleow details
                        if (UserDetail != null)
                        {
                            objQrCode.UserDetail = UserDetail;
                        }
                    }
                    // Copied whether or not the lookup above matched, so an unknown company id is
                    // still stored, without UserDetail, and is also used as CreatedBy and
                    // UpdatedBy further down.
                    objQrCode.UserCompanyID = item.UserCompanyID;
                    // End - User Company

                    // Start - Target Type
                    objQrCode.TargetType = item.TargetType;
                    // End - Target Type

                    // Start - Target ID 
                    objQrCode.TargetID = item.TargetID;
                    // End - Target ID

                    // Start - CodeString
                    objQrCode.CodeString = item.CodeString;
                    // End - CodeString
                    // Start - QrcodeTypeDetail
                    if (!string.IsNullOrEmpty(item.QrCodeType))
                    {
                        // Matches a listing by name, case-insensitively, by lowercasing both
                        // sides. The filter checks only the name and IsDeleted, so the first
                        // non-deleted listing with that name is used, whatever group it belongs
                        // to.
                        GenericListing _genericList = _genericListing.Find(x => x.Name.ToLower() == item.QrCodeType.ToLower() && x.IsDeleted == false).FirstOrDefault();
                        //QrcodeType already exit, get the bleow details
                        if (_genericList != null)
                        {
                            objQrCode.QrCodeTypeDetail = _genericList;
                        }
                    }
                    // The raw type string is kept even when no listing matched, so QrCodeType can
                    // be set while QrCodeTypeDetail is empty.
                    objQrCode.QrCodeType = item.QrCodeType;
                    // End - QrcodeTypeDetail
                    // Name
                    objQrCode.Name = item.Name;
                    // Website
                    objQrCode.Website = item.Website;

                    // Start - Desctiption
                    objQrCode.Desctiption = item.Desctiption;

                    // Start - Subject
                    objQrCode.Subject = item.Subject;

                    // Start - StartDate
                    objQrCode.StartDate = item.StartDate;

                    // Start - EndDate
                    objQrCode.EndDate = item.EndDate;

                    // Start - Location
                    objQrCode.Location = item.Location;

                    // Start - Password
                    objQrCode.Password = item.Password;

                    // Start - WifiTypeDetail
                    if (!string.IsNullOrEmpty(item.WifiType))
                    {
                        // Resolves the Wi-Fi type by name in the same way as the QR type; the raw
                        // WifiType string is copied further down regardless of the match.
                        GenericListing _genericList = _genericListing.Find(x => x.Name.ToLower() == item.WifiType.ToLower() && x.IsDeleted == false).FirstOrDefault();
                        //WifiType already exit, get the bleow details
                        if (_genericList != null)
                        {
                            objQrCode.WifiTypeDetail = _genericList;
                        }
                    }
                    // End - WifiTypeDetail

                    // Start - Countrydetail
                    if (!string.IsNullOrEmpty(item.CountryId))
                    {
                        // In the import, CountryId carries a country name. It is looked up by
                        // name, and the stored CountryId becomes the listing's _id. When no
                        // listing matches, CountryId is never assigned from the item, so the
                        // imported name is not kept.
                        GenericListing _genericList = _genericListing.Find(x => x.Name.ToLower() == item.CountryId.ToLower() && x.IsDeleted == false).FirstOrDefault();
                        // CountryID already exit, get the bleow details
                        if (_genericList != null)
                        {
                            objQrCode.CountryId = _genericList._id;
                            objQrCode.CountryDetail = _genericList;
                        }
                    }
                    // End - Countrydetail

                    // Start - WifiType
                    objQrCode.WifiType = item.WifiType;
                    // End - WifiType  

                    // Start - Organization
                    objQrCode.Organization = item.Organization;
                    // End - Organization

                    // Start - Address
                    objQrCode.Address = item.Address;
                    // End - Address

                    // Start - PhoneNo
                    objQrCode.PhoneNo = item.PhoneNo;
                    // End - PhoneNo

                    // Start - Email
                    objQrCode.Email = item.Email;
                    // End - Email

                    // Start - HouseNo, Street, Postcode, City, OfficeNo
                    objQrCode.HouseNo = item.HouseNo;
                    objQrCode.Street = item.Street;
                    objQrCode.Postcode = item.Postcode;
                    objQrCode.City = item.City;
                    objQrCode.OfficeNo = item.OfficeNo;
                    // End - HouseNo, Street, Postcode, City, OfficeNo

                    //Start - CategoryID
                    if (!string.IsNullOrEmpty(item.CategoryID))
                    {
                        // Finds the category by name, case-insensitively, within the same company.
                        // The Name != null test keeps ToLower from running on null names. ParentID
                        // is not filtered, so a subcategory of this company with that name can
                        // also match.
                        Category _category1 = _category.Find(m => m.Name != null && m.Name.ToLower() == item.CategoryID.ToLower() && m.UserCompanyID == item.UserCompanyID && m.IsDeleted == false).FirstOrDefault();

                        if (_category1 == null)
                        {
                            // When no category of that name exists for the company, one is
                            // created. Later items in the same import that carry the same name
                            // find this one, so repeated names share a single category. Unlike the
                            // defaults made in CreateQrCode, ParentID and IsDefault are not set
                            // here.
                            Category objCategory = new Category();

                            objCategory.UserCompanyID = item.UserCompanyID;
                            objCategory.Name = item.CategoryID;
                            objCategory.CreatedBy = item.UserCompanyID;
                            objCategory.UpdatedBy = item.UserCompanyID;
                            objCategory.CreatedDate = DateTime.Now;
                            objCategory.UpdatedDate = DateTime.Now;
                            objCategory.IsDeleted = false;
                            _category.InsertOne(objCategory);

                            // The category's _id, read back after InsertOne, is the value that
                            // links the record to the new category.
                            objQrCode.CategoryID = objCategory._id;
                            objQrCode.CategoryDetail = objCategory;

                        }
                        else
                        {
                            objQrCode.CategoryID = _category1._id;
                            objQrCode.CategoryDetail = _category1;
                        }
                    }
                    //End - CategoryID
                    //Start - Subcategory Details
                    if (item.SubCategoryID != null && objQrCode.CategoryID != null)
                    {
                        // A subcategory is matched by name under the resolved parent only. Company
                        // is not part of this filter; it is tied in through the parent category.
                        Category SubCategory = _category.Find(m => m.Name != null && m.Name.ToLower() == item.SubCategoryID.ToLower() && m.ParentID == objQrCode.CategoryID && m.IsDeleted == false).FirstOrDefault();

                        if (SubCategory == null)
                        {
                            // Creates the missing subcategory under the resolved parent and stamps
                            // it with the item's company id, so the next item with the same pair
                            // of names reuses it.
                            Category objSubCategory = new Category();

                            objSubCategory.ParentID = objQrCode.CategoryID;
                            objSubCategory.Name = item.SubCategoryID;
                            objSubCategory.UserCompanyID = item.UserCompanyID;
                            objSubCategory.CreatedBy = item.UserCompanyID;
                            objSubCategory.UpdatedBy = item.UserCompanyID;
                            objSubCategory.CreatedDate = DateTime.Now;
                            objSubCategory.UpdatedDate = DateTime.Now;
                            objSubCategory.IsDeleted = false;
                            _category.InsertOne(objSubCategory);
                            objQrCode.SubCategoryID = objSubCategory._id;
                            objQrCode.SubCategoryDetail = objSubCategory;
                        }
                        else
                        {
                            objQrCode.SubCategoryID = SubCategory._id;
                            objQrCode.SubCategoryDetail = SubCategory;
                        }
                    }
                    //End - Subcategory Details
                    // Start - Batchnumber
                    objQrCode.Batchnumber = item.Batchnumber;
                    // End - Batchnumber

                    // Start - Manufacturedate
                    objQrCode.Manufacturedate = item.Manufacturedate;
                    // End - Manufacturedate

                    // Start - Expirydate
                    objQrCode.Expirydate = item.Expirydate;
                    // End - Expirydate

                    // Start - EnableEWarranty
                    objQrCode.EnableEWarranty = item.EnableEWarranty;
                    // End - EnableEWarranty

                    // Start - IsCategoryStatic
                    objQrCode.IsCategoryStatic = item.IsCategoryStatic;
                    // End - IsCategoryStatic

                    // Start - isStatic
                    objQrCode.isStatic = item.isStatic;
                    // End - isStatic

                    // Start - isAllDays
                    objQrCode.isAllDays = item.isAllDays;
                    // End - isAllDays
                    // Start - Common 
                    objQrCode.CreatedBy = item.UserCompanyID;
                    // The audit fields take the company id as the acting user, matching the
                    // categories created above.
                    objQrCode.UpdatedBy = item.UserCompanyID;
                    objQrCode.CreatedDate = DateTime.Now;
                    objQrCode.UpdatedDate = DateTime.Now;
                    objQrCode.IsDeleted = false;
                    // End - Common 
                    //Insert Recordd
                    _qrCodeResource.InsertOne(objQrCode);
                    // Counted only after InsertOne returns, so an item whose insert throws is not
                    // counted as inserted.
                    insertedRecords++;
                }
                objerpm.TotalRecords = totalRecords;
                objerpm.InsertedRecords = insertedRecords;
                objerpm.SkipRecords = skipRecords;
                objerpm.ErrorList = emsl;
                return objerpm;

            }
            catch (Exception)
            {
                objerpm = new ImpoerResponseModel();
                objerpm.TotalRecords = totalRecords;
                objerpm.InsertedRecords = insertedRecords;
                // Skipped is derived as the total minus the inserted count. For example, with five
                // items where the third throws, the total is 3, inserted is 2 and skipped is 1.
                // Items four and five were never reached and appear in no count.
                objerpm.SkipRecords = totalRecords - insertedRecords;
                objerpm.ErrorList = emsl;
                return objerpm;
            }
        }
        #endregion

        #region Create QrCode 
        /// <summary>
        /// Creates a record only when QrCodeType is non-empty and names an existing non-deleted
        /// listing (case-insensitive); otherwise it returns a new, unsaved QrCodeResource. Order
        /// matters: categories are resolved or created first, the record is inserted next, then its
        /// external links, and last the package counter, because the links and the counter use the
        /// record's _id and verified company. Any exception also returns a new empty entity, while
        /// documents already written stay.
        /// </summary>
        public QrCodeResource CreateQrCode(QrCodeResourceDto objQrCode)
        {
            QrCodeResource retval = new QrCodeResource();

            try
            {
                if (!string.IsNullOrEmpty(objQrCode.QrCodeType))
                {
                    // This lookup is the gate for the whole method; every reference lookup and
                    // insert below runs only when it matches.
                    GenericListing _genericList = _genericListing.Find(x => x.Name.ToLower() == objQrCode.QrCodeType.ToLower() && x.IsDeleted == false).FirstOrDefault();
                    if (_genericList != null)
                    {
                        retval.QrCodeType = objQrCode.QrCodeType;
                        retval.QrCodeTypeDetail = _genericList;
                        // User Detail
                        if (!string.IsNullOrEmpty(objQrCode.UserCompanyID))
                        {
                            // UserCompanyID is set only when the company exists and is not
                            // deleted. Leaving it unset also turns off the external-link and
                            // package-counter steps after the insert.
                            UserCompany UserDetail = _userCompany.Find(m => m._id == objQrCode.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                            if (UserDetail != null)
                            {
                                retval.UserCompanyID = objQrCode.UserCompanyID;
                                retval.UserDetail = UserDetail;
                            }
                        }
                        // Condition for Category ID
                        if (!string.IsNullOrEmpty(objQrCode.CategoryID))
                        {
                            // An explicit CategoryID is matched by _id, not by name as in the
                            // import. If it is not found, CategoryID stays unset, and the
                            // default-category fallback is not used, because that runs only when
                            // the request's CategoryID is empty.
                            Category CategoryDetail = _category.Find(x => x._id == objQrCode.CategoryID && x.IsDeleted == false).FirstOrDefault();
                            if (CategoryDetail != null)
                            {
                                retval.CategoryID = CategoryDetail._id;
                                retval.CategoryDetail = CategoryDetail;
                            }
                        }
                        else
                        {
                            //Condition default category
                            Category _DefaultCat = _category.Find(x => x.IsDeleted == false && x.UserCompanyID == objQrCode.UserCompanyID && x.IsDefault == true && x.ParentID == "0" && x.IsMobileAPP == false).FirstOrDefault();
                            // The default top-level category is recognized by IsDefault, ParentID
                            // "0" and IsMobileAPP false, for the request's company id as given. If
                            // none exists, one is created with exactly those flags, so the next
                            // call finds it.
                            if (_DefaultCat == null)
                            {
                                // Create 
                                Category Cat = new Category();
                                Cat.UserCompanyID = objQrCode.UserCompanyID;
                                Cat.Name = "UnCategorised";
                                Cat.CreatedBy = objQrCode.UserCompanyID;
                                Cat.UpdatedBy = objQrCode.UserCompanyID;
                                Cat.ParentID = "0";
                                Cat.CreatedDate = DateTime.Now;
                                Cat.UpdatedDate = DateTime.Now;
                                Cat.IsDeleted = false;
                                Cat.IsDefault = true;
                                Cat.IsMobileAPP = false;
                                // The new default category is inserted before its id is read for
                                // the default subcategory and for the record.
                                _category.InsertOne(Cat);
                                //if parentid not exist
                                if (!string.IsNullOrEmpty(Cat._id))
                                {
                                    // A default subcategory is created straight away under the new
                                    // default category, but only when the insert produced an _id.
                                    Category SubCat = new Category();
                                    SubCat.UserCompanyID = objQrCode.UserCompanyID;
                                    SubCat.Name = "UnSubCategorised";
                                    SubCat.CreatedBy = objQrCode.UserCompanyID;
                                    SubCat.UpdatedBy = objQrCode.UserCompanyID;
                                    SubCat.ParentID = Cat._id;
                                    SubCat.CreatedDate = DateTime.Now;
                                    SubCat.UpdatedDate = DateTime.Now;
                                    SubCat.IsDeleted = false;
                                    SubCat.IsDefault = true;
                                    SubCat.IsMobileAPP = false;
                                    _category.InsertOne(SubCat);
                                }

                                // Add only category Detail
                                retval.CategoryID = Cat._id;
                                // Only the category is set here; the subcategory is resolved in
                                // the block below, which finds the subcategory just created.
                                retval.CategoryDetail = Cat;
                            }
                            else
                            {
                                retval.CategoryID = _DefaultCat._id;
                                retval.CategoryDetail = _DefaultCat;
                            }
                        }
                        // Condition for Sub Category ID
                        if (!string.IsNullOrEmpty(objQrCode.SubCategoryID))
                        {
                            // An explicit SubCategoryID is matched by _id alone and is not checked
                            // against the chosen category.
                            Category SubCategoryDetail = _category.Find(x => x._id == objQrCode.SubCategoryID && x.IsDeleted == false).FirstOrDefault();
                            if (SubCategoryDetail != null)
                            {
                                retval.SubCategoryID = objQrCode.SubCategoryID;
                                retval.SubCategoryDetail = SubCategoryDetail;
                            }
                        }
                        else
                        {
                            // Without a SubCategoryID, the default subcategory under the resolved
                            // category is used. For a company's first request with both ids empty,
                            // the steps above create UnCategorised and UnSubCategorised, and this
                            // query then finds that subcategory, so nothing is created twice.
                            Category SubCategoryDetail = _category.Find(x => x.IsDefault == true && x.ParentID == retval.CategoryID && x.UserCompanyID == objQrCode.UserCompanyID && x.IsDeleted == false && x.IsMobileAPP == false).FirstOrDefault();
                            if (SubCategoryDetail != null)
                            {
                                retval.SubCategoryID = SubCategoryDetail._id;
                                retval.SubCategoryDetail = SubCategoryDetail;
                            }
                            else
                            {
                                // Reached when a category exists but has no default subcategory,
                                // such as an existing default category or an explicit category
                                // without one; a default subcategory is added under it and used.
                                Category SubCat = new Category();
                                SubCat.UserCompanyID = objQrCode.UserCompanyID;
                                SubCat.Name = "UnSubCategorised";
                                SubCat.CreatedBy = objQrCode.UserCompanyID;
                                SubCat.UpdatedBy = objQrCode.UserCompanyID;
                                SubCat.ParentID = retval.CategoryID;
                                SubCat.CreatedDate = DateTime.Now;
                                SubCat.UpdatedDate = DateTime.Now;
                                SubCat.IsDeleted = false;
                                SubCat.IsDefault = true;
                                SubCat.IsMobileAPP = false;
                                _category.InsertOne(SubCat);
                                retval.SubCategoryID = SubCat._id;
                                retval.SubCategoryDetail = SubCat;
                            }
                        }

                        // Condition for WifiType
                        if (!string.IsNullOrEmpty(objQrCode.WifiType))
                        {
                            // Here WifiType is treated as a listing _id, unlike the name match in
                            // the import; only the details are taken from the lookup, and the raw
                            // value is copied below either way.
                            GenericListing WifiTypeDetail = _genericListing.Find(x => x._id == objQrCode.WifiType && x.IsDeleted == false).FirstOrDefault();
                            if (WifiTypeDetail != null)
                            {
                                retval.WifiTypeDetail = WifiTypeDetail;
                            }
                        }
                        // Condition for VendorID
                        if (!string.IsNullOrEmpty(objQrCode.VendorId))
                        {
                            // A vendor is attached only when its id matches a non-deleted vendor;
                            // the import path does not set vendors at all.
                            Vendor VendorDetail = _vendor.Find(x => x.IsDeleted == false && x._id == objQrCode.VendorId).FirstOrDefault();
                            if (VendorDetail != null)
                            {
                                retval.VendorId = VendorDetail._id;
                                retval.VendorDetail = VendorDetail;
                            }
                        }
                        // Condition for Countries
                        if (!string.IsNullOrEmpty(objQrCode.CountryId))
                        {
                            // Country is resolved by _id here, whereas the import resolves it by
                            // name.
                            GenericListing Countryweb = _genericListing.Find(x => x._id == objQrCode.CountryId && x.IsDeleted == false).FirstOrDefault();
                            if (Countryweb != null)
                            {
                                retval.CountryId = Countryweb._id;
                                retval.CountryDetail = Countryweb;
                            }
                        }
                        // Start - TargetType
                        retval.TargetType = objQrCode.TargetType;
                        // End - TargetType
                        // Start - TargetID 
                        retval.TargetID = objQrCode.TargetID;
                        // End - TargetID
                        // Start - CodeString
                        retval.CodeString = objQrCode.CodeString;
                        // End - CodeString

                        // Name
                        retval.Name = objQrCode.Name;
                        // Website
                        retval.Website = objQrCode.Website;
                        // Start - Desctiption
                        retval.Desctiption = objQrCode.Desctiption;
                        // Start - Subject
                        retval.Subject = objQrCode.Subject;
                        // Start - StartDate
                        retval.StartDate = objQrCode.StartDate;
                        // Start - EndDate
                        retval.EndDate = objQrCode.EndDate;
                        // Start - Location
                        retval.Location = objQrCode.Location;
                        // Start - Password
                        retval.Password = objQrCode.Password;
                        // Start - WifiType
                        retval.WifiType = objQrCode.WifiType;
                        // End - WifiType
                        // Start - Organization
                        retval.Organization = objQrCode.Organization;
                        // End - Organization
                        // Start - Address
                        retval.Address = objQrCode.Address;
                        // End - Address
                        // Start - PhoneNo
                        retval.PhoneNo = objQrCode.PhoneNo;
                        // End - PhoneNo
                        // Start - Email
                        retval.Email = objQrCode.Email;
                        // End - Email
                        // Start - Batchnumber
                        retval.Batchnumber = objQrCode.Batchnumber;
                        // End - Batchnumber
                        // Start - Manufacturedate
                        retval.Manufacturedate = objQrCode.Manufacturedate;
                        // End - Manufacturedate
                        // Start - Expirydate
                        retval.Expirydate = objQrCode.Expirydate;
                        // End - Expirydate
                        // Start - EnableEWarranty
                        retval.EnableEWarranty = objQrCode.EnableEWarranty;
                        // End - EnableEWarranty
                        // Start - IsCategoryStatic
                        retval.IsCategoryStatic = objQrCode.IsCategoryStatic;
                        // End - IsCategoryStatic
                        //Start - isStatic
                        if (objQrCode.QrCodeType == "Calendar" || objQrCode.QrCodeType == "Wifi")
                        {
                            // isStatic is honored only when the type is exactly "Calendar" or
                            // "Wifi", compared case-sensitively. A request with type "wifi" passes
                            // the case-insensitive gate above but gets isStatic false here.
                            retval.isStatic = objQrCode.isStatic;
                        }
                        else
                        {
                            // Every other QR type is stored as non-static, whatever the request
                            // says.
                            retval.isStatic = false;
                        }
                        // End - isStatic
                        // Start -IsPublished
                        retval.IsPublished = objQrCode.IsPublished;
                        // End - IsPublished
                        // Start - isAllDays
                        retval.isAllDays = objQrCode.isAllDays;
                        // End - isAllDays

                        // Start - Common
                        retval.CreatedBy = objQrCode.UserCompanyID;
                        // CreatedBy and UpdatedBy use the request's company id even if the company
                        // lookup failed and UserCompanyID was left unset.
                        retval.UpdatedBy = objQrCode.UserCompanyID;
                        retval.CreatedDate = DateTime.Now;
                        retval.UpdatedDate = DateTime.Now;
                        retval.IsDeleted = false;
                        // The record's mobile-app flag comes from the request, while the default
                        // categories created above are always marked IsMobileAPP false.
                        retval.IsMobileApp = objQrCode.IsMobileApp;
                        // Start - HouseNo
                        retval.HouseNo = objQrCode.HouseNo;
                        // End - HouseNo
                        // Start - Street
                        retval.Street = objQrCode.Street;
                        // End - Street
                        // Start - Postcode
                        retval.Postcode = objQrCode.Postcode;
                        // End - Postcode
                        // Start - City
                        retval.City = objQrCode.City;
                        // End - City
                        // Start - OfficeNo
                        retval.OfficeNo = objQrCode.OfficeNo;
                        // End - OfficeNo
                        retval.IsPasswordShow = objQrCode.IsPasswordShow;
                        // End - Common 
                        _qrCodeResource.InsertOne(retval);
                        //Create external link  details

                        if (!string.IsNullOrEmpty(retval._id) && !string.IsNullOrEmpty(retval.UserCompanyID))
                        {
                            // Added External links
                            if (objQrCode.ExternalLink != null && objQrCode.ExternalLink.Count > 0)
                            {
                                //Create External Link
                                foreach (QrCodeExternalLinkDTO item in objQrCode.ExternalLink)
                                {
                                    // Links are written only when the insert gave the record an
                                    // _id, the company was verified, and the request holds at
                                    // least one link. Each link carries the new record's id and
                                    // the company id and is inserted on its own. If one insert
                                    // fails, the earlier links and the record remain, and the
                                    // catch returns an empty entity.
                                    QrCodeExternalLink qrCodeExternalLink = new QrCodeExternalLink();
                                    qrCodeExternalLink.UserCompanyID = retval.UserCompanyID;
                                    qrCodeExternalLink.QrCodeID = retval._id;
                                    qrCodeExternalLink.Name = item.Name;
                                    qrCodeExternalLink.LinkURL = item.LinkURL;
                                    qrCodeExternalLink.CreatedBy = retval.UserCompanyID;
                                    qrCodeExternalLink.UpdatedBy = retval.UserCompanyID;
                                    qrCodeExternalLink.CreatedDate = DateTime.Now;
                                    qrCodeExternalLink.UpdatedDate = DateTime.Now;
                                    qrCodeExternalLink.IsDeleted = false;
                                    _qrCodeExternalLink.InsertOne(qrCodeExternalLink);
                                }
                            }
                            //End External links
                            // Updating user package features
                            UserCompany UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == retval.UserCompanyID).FirstOrDefault();
                            // The usage counter is updated only for a company that still exists.
                            // Whether the static or the dynamic count rises depends on
                            // IsCategoryStatic, not on isStatic.
                            if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                            {
                                // To check static or dynamic before updating count
                                if (retval.IsCategoryStatic)
                                {
                                    // To find whether sub user or super admin
                                    if (!string.IsNullOrEmpty(UserDetail.ParentID))
                                    {
                                        // A company with a ParentID is charged against its
                                        // parent's active package feature. For example, a sub-user
                                        // with ParentID "P" creating a record with
                                        // IsCategoryStatic true adds 1 to StaticQrCodeCountUsed on
                                        // P's feature.
                                        UserPackageFeature UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID).FirstOrDefault();
                                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                        {
                                            UPFDetail.StaticQrCodeCountUsed += 1;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            // The whole feature document read above is written
                                            // back by _id with the raised count. If no active
                                            // feature is found, nothing is counted, but the record
                                            // stays saved.
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                    }
                                    else
                                    {
                                        // A company with no ParentID is charged against its own
                                        // active package feature.
                                        UserPackageFeature UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id).FirstOrDefault();
                                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                        {
                                            UPFDetail.StaticQrCodeCountUsed += 1;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                    }
                                }
                                else // to update dynamic count
                                {
                                    // To find whether sub user or super admin
                                    if (!string.IsNullOrEmpty(UserDetail.ParentID))
                                    {
                                        UserPackageFeature UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID).FirstOrDefault();
                                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                        {
                                            // The dynamic branch follows the same parent-or-own
                                            // rule as the static one, but raises
                                            // DynamicQrCodeCountUsed.
                                            UPFDetail.DynamicQrCodeCountUsed += 1;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                    }
                                    else
                                    {
                                        UserPackageFeature UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id).FirstOrDefault();
                                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                        {
                                            // For a top-level company, its own feature's dynamic
                                            // count rises by 1.
                                            UPFDetail.DynamicQrCodeCountUsed += 1;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                // Returns the inserted record, or the unsaved empty entity when the QR type did
                // not match a listing.
                return retval;
            }
            catch (Exception)
            {
                // A failure at any step returns a new empty entity, so any categories, record,
                // links or counters written before the throw are not rolled back.
                retval = new QrCodeResource();
                return retval;
            }
        }
        #endregion
    }
}
