/*
 * Keeps vendor records per user company in MongoDB: it lists, searches, pages, exports, creates,
 * updates and soft-deletes them. Every read filters on IsDeleted == false, and most reads also
 * filter on the caller's UserCompanyID, so a deleted vendor drops out of all queries without being
 * physically removed. DeleteVendor uses the other collections: it rewrites the vendor's QR code
 * resources, soft-deletes the vendor's file uploads, deletes their blobs through
 * RemovedBlobFileAsync, and subtracts their sizes from the storage counter of the paying package's
 * feature. Each public method catches every exception and returns an empty or default result
 * (false, an empty list, a new object or a message), so callers never see the exception.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Web;

namespace IXVATO.API.Services
{
    /// <summary>
    /// Service holding one typed handle per MongoDB collection it uses, plus configuration for blob
    /// storage and AutoMapper for converting entities to DTOs.
    /// </summary>
    public class VendorService
    {
        /// <summary>
        /// Main vendor collection; every method except the blob helper reads or writes it.
        /// </summary>
        private readonly IMongoCollection<Vendor> _vendor;
        private readonly IMongoCollection<GenericListing> _genericListing;
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
        /// <summary>
        /// Uploaded files are linked to a vendor through TargetID and are soft-deleted along with
        /// it.
        /// </summary>
        private readonly IMongoCollection<FileUpload> _fileUpload;
        private readonly IMongoCollection<UserPackage> _userPackage;
        /// <summary>
        /// Holds the DataStorageCountUsed counter that DeleteVendor lowers by the size of each
        /// removed file.
        /// </summary>
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IConfiguration _configuration;
        private readonly IMapper _mapper;

        /// <summary>
        /// Builds its own MongoClient from the configured connection string, then resolves each
        /// collection by the name given in settings, so the settings object must supply every
        /// collection name listed here.
        /// </summary>
        public VendorService(ISTTDetailDatabaseSettings settings, IMapper mapper, IConfiguration configuration)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _vendor = database.GetCollection<Vendor>(settings.VendorCollectionName);
            _genericListing = database.GetCollection<GenericListing>(settings.GenericListingCollectionName);
            _qrCodeResource = database.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _userPackage = database.GetCollection<UserPackage>(settings.UserPackageCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _configuration = configuration;
            _mapper = mapper;
        }

        #region  Get all Vendor List API
        /// <summary>
        /// GET: api/Vendor/GetAllVendor
        /// Get all Vendor List API
        /// </summary>
        /// <returns></returns>
        public List<Vendor> GetAllVendor(string userCompanyID)
        {
            var VendorList = new List<Vendor>();
            try
            {
                // Only vendors that are not soft-deleted and that belong to the given company are
                // returned.
                var filter = Builders<Vendor>.Filter.Where(m => m.IsDeleted == false &&
                                                           m.UserCompanyID == userCompanyID);
                // Sorting by CreatedDate happens in memory after the whole filtered set has been
                // loaded, so the oldest vendor comes first.
                VendorList = _vendor.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                return VendorList;
            }
            catch (Exception)
            {
                // On any failure the caller receives an empty list, so an empty result does not
                // prove the company has no vendors.
                return VendorList = new List<Vendor>();
            }
        }
        #endregion

        #region Get All Vendor Search and Pagination
        /// <summary>
        /// Get All Vendor Search and Pagination
        /// </summary>
        /// <param name="sortingColumnName"></param>
        /// <param name="ascDesc"></param>
        /// <param name="pageNo"></param>
        /// <param name="pageSize"></param>
        /// <param name="vendorName"></param>
        /// <param name="owner"></param>
        /// <param name="userCompanyID"></param>
        /// <returns></returns>
        public VendorSearchPaginationModel VendorSearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string? vendorName, string? owner, string userCompanyID)
        {
            var vendorSearchPaginationModel = new VendorSearchPaginationModel();
            List<VendorDto> filterVendorList = new List<VendorDto>();
            try
            {
                // Marks whether a name search was applied, which decides whether the paged source
                // is the search result or the full sorted list.
                bool isSearch1 = false;

                var filter = Builders<Vendor>.Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                // The full tenant list is loaded and ordered by CreatedDate first; this is the
                // order that remains when no sort column is given or the column is not recognized.
                var resultVendorList = _vendor.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();

                // Sorting, searching and paging below all run in memory on the mapped DTOs, not in
                // the database.
                var vendorList = _mapper.Map<List<VendorDto>>(resultVendorList);
                if (vendorList != null && vendorList.Count > 0)
                {
                    #region Sorting Functionality
                    // Both a column name and a direction are required before any sort is applied.
                    // The column name is compared in lower case, but any direction other than
                    // "asc" (in any casing) sorts in descending order.
                    if (!String.IsNullOrEmpty(sortingColumnName) && !String.IsNullOrEmpty(ascDesc))
                    {
                        sortingColumnName = sortingColumnName.ToLower();

                        switch (sortingColumnName)
                        {
                            case "name":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    vendorList = vendorList.OrderBy(x => x.Name).ToList();
                                }
                                else
                                {
                                    vendorList = vendorList.OrderByDescending(x => x.Name).ToList();
                                }
                                break;
                            case "email":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    vendorList = vendorList.OrderBy(x => x.Email).ToList();
                                }
                                else
                                {
                                    vendorList = vendorList.OrderByDescending(x => x.Email).ToList();
                                }
                                break;
                            case "website":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    vendorList = vendorList.OrderBy(x => x.Website).ToList();
                                }
                                else
                                {
                                    vendorList = vendorList.OrderByDescending(x => x.Website).ToList();
                                }
                                break;
                            case "contactnumber":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    vendorList = vendorList.OrderBy(x => x.ContactNumber).ToList();
                                }
                                else
                                {
                                    vendorList = vendorList.OrderByDescending(x => x.ContactNumber).ToList();
                                }
                                break;
                            case "address":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    vendorList = vendorList.OrderBy(x => x.Address).ToList();
                                }
                                else
                                {
                                    vendorList = vendorList.OrderByDescending(x => x.Address).ToList();
                                }
                                break;
                            case "description":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    vendorList = vendorList.OrderBy(x => x.Description).ToList();
                                }
                                else
                                {
                                    vendorList = vendorList.OrderByDescending(x => x.Description).ToList();
                                }
                                break;
                            case "addeddate":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    vendorList = vendorList.OrderBy(x => x.CreatedDate).ToList();
                                }
                                else
                                {
                                    vendorList = vendorList.OrderByDescending(x => x.CreatedDate).ToList();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    #endregion

                    // TotalCount is the number of rows before paging, so a client can work out the
                    // number of pages; a name search replaces this count below.
                    vendorSearchPaginationModel.TotalCount = vendorList.Count;

                    // The name search is a case-insensitive substring match, and vendors with a
                    // null Name never match. Because it runs after sorting, the matches keep the
                    // chosen order.
                    if (!String.IsNullOrEmpty(vendorName))
                    {
                        isSearch1 = true;
                        vendorName = vendorName.ToLower();
                        var resList1 = vendorList.Where(x => x.Name != null && x.Name.ToLower().Contains(vendorName)).ToList();
                        if (resList1 != null && resList1.Count > 0)
                        {
                            filterVendorList.AddRange(resList1);
                        }
                        // With a search, TotalCount is the number of matches, which may be zero;
                        // the page is then empty.
                        vendorSearchPaginationModel.TotalCount = filterVendorList.Count;
                    }

                    if (isSearch1)
                    {
                        if (filterVendorList != null && filterVendorList.Count > 0)
                        {
                            filterVendorList = filterVendorList.Distinct().ToList();
                        }
                    }
                    else
                    {
                        // Without a search, the sorted list itself becomes the paging source.
                        filterVendorList = vendorList;
                    }

                }

                #region Pagination Functionality
                // The offset is (pageNo - 1) * pageSize. A pageNo of 0 or below is treated like
                // page 1 with offset 0. For example, pageNo 3 with pageSize 10 skips 20 rows and
                // takes the next 10.
                var valInitial = 0;
                if (pageNo > 1)
                {
                    var valReduceCount = pageNo - 1;
                    valInitial = pageSize * valReduceCount;
                }

                // VendorList is set only when there is at least one row to page. When the vendor
                // list is empty, the model's VendorList and TotalCount keep their default values.
                if (filterVendorList != null && filterVendorList.Count > 0)
                {
                    filterVendorList = filterVendorList.Skip(valInitial).Take(pageSize).ToList();
                    vendorSearchPaginationModel.VendorList = filterVendorList;
                }
                // Sr is the running serial number across all pages, not the position within the
                // page. With pageNo 3 and pageSize 10, the first row gets ((3 - 1) * 10) + 1 = 21
                // and the last gets 30. Page 1 simply counts from 1, which gives the same numbers
                // as the formula.
                if (vendorSearchPaginationModel.VendorList != null && vendorSearchPaginationModel.VendorList.Count > 0)
                {
                    int i = 1;
                    foreach (var item in vendorSearchPaginationModel.VendorList)
                    {
                        if (pageNo == 1)
                        {
                            item.Sr = i;
                            i++;
                        }
                        else
                        {
                            int val1 = ((pageNo - 1) * pageSize) + i;
                            item.Sr = val1;
                            i++;
                        }
                    }
                }
                #endregion
                return vendorSearchPaginationModel;
            }
            catch (Exception)
            {
                // Any exception yields a blank model, which callers cannot tell apart from an
                // empty result.
                return vendorSearchPaginationModel = new VendorSearchPaginationModel();
            }
        }
        #endregion

        #region Vendor Export csv File API
        /// <summary>
        /// GET: api/Vendor/VendorExportCSVFile
        /// Vendor Export csv File API
        /// </summary>
        /// <returns></returns>
        public List<VendorCSVDto> VendorExportCSVFile(List<string> ExportIds)
        {
            // Builds one CSV row per requested ID that matches a non-deleted vendor. Unknown or
            // deleted IDs are skipped silently, so the output can be shorter than ExportIds.
            var vendorCSV = new List<VendorCSVDto>();
            try
            {
                if (ExportIds != null && ExportIds.Count > 0)
                {
                    foreach (var item in ExportIds)
                    {
                        // Each ID costs its own query, and this lookup does not filter by company.
                        var vendorinformation = _vendor.AsQueryable().Where(c => c.IsDeleted == false && item == c._id).FirstOrDefault();
                        if (vendorinformation != null)
                        {
                            // The owner name comes from the user company record that matches the
                            // vendor's UserCompanyID; if that record is missing or deleted, the
                            // Owner_Name column is left empty.
                            var owner = _userCompany.Find(x => x.IsDeleted == false && x._id == vendorinformation.UserCompanyID).FirstOrDefault();
                            // The address is built as "HouseNumber, Street, City - PostCode,
                            // CountryName". A missing CountryDetail leaves the string ending in ",
                            // ", and null parts become empty text between the separators. Both
                            // dates are formatted as day/month/year.
                            var ven = new VendorCSVDto
                            {
                                Vendor_Name = vendorinformation.Name,
                                Vendor_Email = vendorinformation.Email,
                                Vendor_Website = vendorinformation.Website,
                                Contact_Number = vendorinformation.ContactNumber,
                                Vendor_Address = vendorinformation.HouseNumber + ", " + vendorinformation.Street + ", " + vendorinformation.City + " - " + vendorinformation.PostCode + ", " + vendorinformation.CountryDetail?.Name,
                                Vendor_Description = vendorinformation.Description,
                                Added_Date = vendorinformation.AddedDate.ToString("dd/MM/yyyy"),
                                Created_Date = vendorinformation.CreatedDate.ToString("dd/MM/yyyy"),
                                Owner_Name = owner != null ? owner.Name + " " + owner.LastName : "",
                            };
                            vendorCSV.Add(ven);
                        }
                    }
                }
                return vendorCSV;
            }
            catch (Exception)
            {
                // A failure at any point discards the rows already built and returns an empty
                // list.
                return vendorCSV = new List<VendorCSVDto>();
            }
        }
        #endregion

        #region Get All Vendor DDL Values API
        /// <summary>
        /// GET: api/Vendor/GetAllVendorDDL
        /// Get All Vendor DDL Values API
        /// </summary>
        /// <returns></returns>
        public List<SelectListItemModel> GetAllVendorDDL(string userCompanyID)
        {
            var selectListItemModel = new List<SelectListItemModel>();
            try
            {
                // The projection to value/text pairs (vendor id and name) is part of the LINQ
                // query, so only the two fields are mapped into drop-down items, and they come
                // back in the collection's natural order rather than sorted.
                selectListItemModel = _vendor.AsQueryable().Where(n => n.IsDeleted == false &&
                                                                  n.UserCompanyID == userCompanyID)
                                                    .Select(n => new SelectListItemModel
                                                    {
                                                        Value = n._id,
                                                        Text = n.Name
                                                    }).ToList();
                return selectListItemModel;
            }
            catch (Exception)
            {
                return selectListItemModel = new List<SelectListItemModel>();
            }
        }
        #endregion

        #region Get Vendor Detail By ID API
        /// <summary>
        /// GET: api/Vendor/GetVendorByID
        /// Get Vendor Detail API
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userCompanyID"></param>
        /// <returns></returns>
        public Vendor GetVendorByID(string id, string userCompanyID)
        {
            var vendor = new Vendor();
            try
            {
                // Returns null when no vendor matches, because FirstOrDefault yields null, but
                // returns an empty Vendor when an exception occurs; callers need to handle both
                // cases. The company filter stops one tenant from reading another tenant's vendor
                // by ID.
                vendor = _vendor.Find(m => m.IsDeleted == false &&
                                      m._id == id &&
                                      m.UserCompanyID == userCompanyID).FirstOrDefault();
                return vendor;
            }
            catch (Exception)
            {
                return vendor = new Vendor();
            }
        }
        #endregion

        #region Create Vendor API
        /// <summary>
        /// POST: api/Vendor/CreateVendor
        /// Create Vendor API
        /// </summary>
        /// <param name="object"></param>
        /// <returns></returns>
        public Vendor CreateVendor(VendorDto objVendor)
        {
            // The new entity is built by hand from the DTO rather than through AutoMapper, and no
            // _id is set here before InsertOne.
            var response = new Vendor();
            try
            {
                // The country ID is resolved to its GenericListing record and embedded as
                // CountryDetail. If the ID is empty or matches nothing, CountryDetail stays unset,
                // while the raw Country value is still stored.
                if (!String.IsNullOrEmpty(objVendor.Country))
                {
                    var countryDetail = _genericListing.Find(x => x._id == objVendor.Country && x.IsDeleted == false).FirstOrDefault();
                    if (countryDetail != null)
                    {
                        response.CountryDetail = countryDetail;
                    }
                }

                response.UserCompanyID = objVendor.UserCompanyID;
                response.Name = objVendor.Name;
                response.LogoPath = objVendor.LogoPath;
                response.Email = objVendor.Email;
                response.ContactNumber = objVendor.ContactNumber;
                response.Website = objVendor.Website;
                response.Address = objVendor.Address;
                response.Street = objVendor.Street;
                response.HouseNumber = objVendor.HouseNumber;
                response.PostCode = objVendor.PostCode;
                response.City = objVendor.City;
                response.Country = objVendor.Country;
                response.Description = objVendor.Description;
                // AddedDate, CreatedDate and UpdatedDate all take local server time, and the audit
                // fields CreatedBy and UpdatedBy hold the company ID rather than a user ID.
                response.AddedDate = DateTime.Now;
                response.Owner = objVendor.Owner;
                response.CreatedBy = objVendor.UserCompanyID;
                response.CreatedDate = DateTime.Now;
                response.UpdatedBy = objVendor.UserCompanyID;
                response.UpdatedDate = DateTime.Now;
                response.IsDeleted = false;
                // The inserted object is returned as is; a failed insert returns a blank Vendor
                // instead.
                _vendor.InsertOne(response);
                return response;
            }
            catch (Exception)
            {
                return response = new Vendor();
            }
        }
        #endregion

        #region Update Vendor API
        /// <summary>
        /// PUT: api/Vendor/UpdateVendor
        /// Update Vendor API
        /// </summary>
        /// <param name="object"></param>
        /// <returns></returns>
        public Vendor UpdateVendor(VendorDto objVendor)
        {
            var response = new Vendor();
            try
            {
                // The vendor is only updated when it exists, is not deleted and belongs to the
                // company given in the DTO. Otherwise the method returns a blank Vendor without
                // writing anything.
                var objDetail = _vendor.Find(m => m.IsDeleted == false &&
                                             m._id == objVendor._id &&
                                             m.UserCompanyID == objVendor.UserCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.UserCompanyID = objVendor.UserCompanyID;
                    objDetail.Name = objVendor.Name;
                    objDetail.LogoPath = objVendor.LogoPath;
                    objDetail.Email = objVendor.Email;
                    objDetail.ContactNumber = objVendor.ContactNumber;
                    objDetail.Website = objVendor.Website;
                    objDetail.Address = objVendor.Address;
                    objDetail.Street = objVendor.Street;
                    objDetail.HouseNumber = objVendor.HouseNumber;
                    objDetail.PostCode = objVendor.PostCode;
                    objDetail.City = objVendor.City;
                    objDetail.Country = objVendor.Country;
                    // Unlike in CreateVendor, CountryDetail is always re-resolved here and
                    // overwritten, so an unknown or empty country ID clears the embedded country
                    // to null.
                    objDetail.CountryDetail = _genericListing.Find(x => x._id == objVendor.Country && x.IsDeleted == false).FirstOrDefault();
                    objDetail.Description = objVendor.Description;
                    objDetail.Owner = objVendor.Owner;
                    objDetail.UpdatedBy = objVendor.UserCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = false;
                    // ReplaceOne writes the whole document, so every field not copied above, such
                    // as CreatedDate, AddedDate and CreatedBy, keeps the value that was loaded.
                    _vendor.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    response = objDetail;
                }
                return response;
            }
            catch (Exception)
            {
                return response = new Vendor();
            }
        }
        #endregion

        #region Removed File Blob from Azure
        /// <summary>
        /// Removed Blob Storage File
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<bool> RemovedBlobFileAsync(string fileName)
        {
            // Returns true once a delete has been issued for a non-empty name, whether or not the
            // blob existed, because the result of DeleteIfExistsAsync is not checked. An empty
            // name or any storage exception returns false.
            var flag = false;
            try
            {
                if (!String.IsNullOrEmpty(fileName))
                {
                    // The connection string and container name are read from the BlobStorage
                    // configuration section on every call, so changes to the configuration take
                    // effect without a restart of this service.
                    var connection = _configuration.GetValue<String>("BlobStorage:StorageConnectionString");
                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(connection);
                    CloudBlobClient cloudBlobClient = storageAccount.CreateCloudBlobClient();

                    var containerName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    CloudBlobContainer cloudBlobContainer = cloudBlobClient.GetContainerReference(containerName);

                    // fileName is used directly as the blob name inside the container, so stored
                    // FilePath values must be names relative to that container.
                    CloudBlob blob = cloudBlobContainer.GetBlobReference(fileName);
                    if (blob != null)
                    {
                        var blobStorageFile = await blob.DeleteIfExistsAsync();
                    }
                    flag = true;
                }
                return flag;
            }
            catch (Exception)
            {
                return flag = false;
            }
        }
        #endregion

        #region Delete Vendor API
        /// <summary>
        /// DELETE: api/Vendor/DeleteVendor
        /// Delete Vendor API
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userCompanyID"></param>
        /// <returns></returns>
        public async Task<bool> DeleteVendor(string id, string userCompanyID)
        {
            var flag = false;
            try
            {
                // Both the vendor (scoped to the company) and the company record itself must exist
                // and not be deleted; if either is missing, nothing changes and the method returns
                // false.
                var objDetail = _vendor.Find(m => m.IsDeleted == false &&
                                             m._id == id &&
                                             m.UserCompanyID == userCompanyID).FirstOrDefault();
                var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                if (objDetail != null && !String.IsNullOrEmpty(objDetail._id) && UserDetail != null && !String.IsNullOrEmpty(UserDetail._id))
                {
                    #region Delete Record
                    // The vendor is soft-deleted by setting IsDeleted, so it still exists in the
                    // collection but drops out of every filtered query in this service.
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = true;
                    _vendor.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    #endregion

                    #region Update Vendor In QrCode Resource
                    // Linked QR code resources are not deleted. Each one is rewritten with an
                    // embedded copy of the vendor as it is now, with IsDeleted set to true, so the
                    // resource carries the vendor's deleted state.
                    var qrCodeResourceList = _qrCodeResource.AsQueryable().Where(x => x.IsDeleted == false && x.VendorId == objDetail._id).OrderBy(x => x.CreatedDate).ToList();
                    List<UserPackage> userPackagelist = new List<UserPackage>();
                    // Storage is charged to the parent company when there is one, otherwise to the
                    // company itself; only packages whose PaymentStatus is exactly "Paid" count.
                    if (!String.IsNullOrEmpty(UserDetail.ParentID))
                    {
                        userPackagelist = await _userPackage.Find(x => x.IsDeleted == false &&
                                                           x.UserCompanyID == UserDetail.ParentID &&
                                                           x.PaymentStatus == "Paid").ToListAsync();
                    }
                    else
                    {
                        userPackagelist = await _userPackage.Find(x => x.IsDeleted == false &&
                                                                  x.UserCompanyID == UserDetail._id &&
                                                                  x.PaymentStatus == "Paid").ToListAsync();
                    }
                    if (qrCodeResourceList != null && qrCodeResourceList.Count > 0)
                    {
                        foreach (var qrCodeResourceDetail in qrCodeResourceList)
                        {
                            if (qrCodeResourceDetail != null && !String.IsNullOrEmpty(qrCodeResourceDetail._id))
                            {
                                qrCodeResourceDetail.VendorId = objDetail._id;
                                qrCodeResourceDetail.VendorDetail = objDetail;
                                qrCodeResourceDetail.UpdatedDate = DateTime.Now;
                                _qrCodeResource.ReplaceOne(x => x._id == qrCodeResourceDetail._id, qrCodeResourceDetail);
                            }
                        }
                    }
                    #endregion

                    #region Delete File Uploads
                    // Every non-deleted upload whose TargetID is this vendor is processed in order
                    // of creation.
                    var fileUploadsList = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == objDetail._id).OrderBy(x => x.CreatedDate).ToList();
                    if (fileUploadsList != null && fileUploadsList.Count > 0)
                    {
                        foreach (var item in fileUploadsList)
                        {
                            var UPFDetail = new UserPackageFeature();
                            // The most recently created paid package is chosen, and its feature
                            // record is read again for each file. Because each pass saves the
                            // counter before the next read, the subtractions add up. For example,
                            // a used count of 500 with files of 100 and 50 becomes 400 and then
                            // 350.
                            if (userPackagelist.Count() > 0)
                            {
                                var userPackageDetail = userPackagelist.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !String.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }

                            // The blob is removed before the record is marked deleted; a failed
                            // blob removal only returns false from the helper and does not stop
                            // the soft delete.
                            if (!String.IsNullOrEmpty(item.FilePath))
                            {
                                await RemovedBlobFileAsync(item.FilePath);
                            }
                            item.IsDeleted = true;
                            item.UpdatedDate = DateTime.Now;
                            _fileUpload.ReplaceOne(m => m._id == item._id, item);
                            // The counter is only lowered when a feature record with an ID was
                            // found and the file has a positive size, so files of size zero or
                            // less leave it unchanged.
                            if (UPFDetail != null && !String.IsNullOrEmpty(UPFDetail._id) && item.FileSize > 0)
                            {
                                UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - item.FileSize;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }
                        }
                    }
                    #endregion

                    // True means that the vendor and all its related records were processed; an
                    // exception part way through returns false, and the writes made before it stay
                    // in place.
                    flag = true;
                    return flag;
                }
                else
                {
                    return flag = false;
                }
            }
            catch (Exception)
            {
                return flag = false;
            }
        }
        #endregion

        #region Remove Vendor Table Not required field from Database
        /// <summary>
        /// Remove Vendor Table Not required field from Database
        /// </summary>
        /// <returns></returns>
        public string RemoveVendorTableFieldFromDateBase()
        {
            // The result is a status text rather than a flag: a success message, an empty string
            // when the counts differ, or the exception message.
            String flag = "";
            try
            {
                // The empty filter matches every document in the vendor collection, across all
                // companies.
                var filter = Builders<Vendor>.Filter.Empty;
                // Removes the IsDeleted field from every vendor document; documents without the
                // field no longer match the IsDeleted == false filters used elsewhere in this
                // service.
                var update = Builders<Vendor>.Update.Unset(u => u.IsDeleted);
                var result = _vendor.UpdateMany(filter, update);
                // Success is reported only when every matched document was modified; documents
                // that already lacked the field are matched but not modified, so a second run
                // returns an empty string.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    flag = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                flag = ex.Message;
            }
            return flag;
        }
        #endregion
    }
}
