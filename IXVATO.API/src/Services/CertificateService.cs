/*
 * Manages certificate records for a user company in MongoDB: listing, searching with sorting and
 * paging, CSV export rows, lookup, create, update and soft delete. Every query skips records
 * flagged IsDeleted, and most queries also filter by the caller's UserCompanyID. Deleting a
 * certificate also soft-deletes the file uploads that target it, removes their blobs from Azure
 * Blob Storage through RemovedBlobFileAsync, and lowers the storage usage on the company's latest
 * paid package feature. Failures are caught in each method and turned into an empty result, false
 * or a new empty object rather than thrown.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace IXVATO.API.Services
{
    /// <summary>
    /// Each method catches its own exceptions, so callers must check for empty lists, empty objects
    /// or false instead of relying on exceptions.
    /// </summary>
    public class CertificateService
    {
        /// <summary>
        /// Collection handles for certificates, user companies, uploaded files, user packages and
        /// package features, all taken from the one database named in the settings.
        /// </summary>
        private readonly IMongoCollection<Certificate> _certificate;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<FileUpload> _fileUpload;
        private readonly IMongoCollection<UserPackage> _userPackage;
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        /// <summary>
        /// Read on each blob removal for the storage connection string and container name.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Creates a new MongoClient for every service instance and resolves all five collections
        /// up front from the configured collection names.
        /// </summary>
        public CertificateService(ISTTDetailDatabaseSettings settings, IConfiguration configuration)
        {
            var dbconnection = new MongoClient(settings.ConnectionString);
            var nongotableName = dbconnection.GetDatabase(settings.DatabaseName);
            _fileUpload = nongotableName.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _certificate = nongotableName.GetCollection<Certificate>(settings.CertificateCollectionName);
            _userCompany = nongotableName.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _userPackageFeature = nongotableName.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _userPackage = nongotableName.GetCollection<UserPackage>(settings.UserPackageCollectionName);
            _configuration = configuration;
        }

        
        /// <summary>
        /// Deletes one blob by name from the configured container, returning true once the delete
        /// call finishes whether or not the blob existed, and false for a null or empty name or for
        /// any exception.
        /// </summary>
        public async Task<bool> RemovedBlobFileAsync(string fileName)
        {
            var blnRemove = false;
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Settings are read on every call, so configuration changes apply without
                    // rebuilding the service.
                    var storageConnecitonString = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(storageConnecitonString);
                    CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                    var storageContainerName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    CloudBlobContainer container = blobClient.GetContainerReference(storageContainerName);
                    CloudBlob blob = container.GetBlobReference(fileName);
                    if (blob != null)
                    {
                        // The result saying whether a blob was actually removed is not used, so a
                        // missing blob still counts as success.
                        bool result = await blob.DeleteIfExistsAsync();
                    }
                    blnRemove = true;
                }
            }
            catch (Exception ex)
            {
                blnRemove = false;
            }
            return blnRemove;
        }
        /// <summary>
        /// Returns the company's non-deleted certificates as DTOs, oldest first by CreatedDate, or
        /// an empty list if the query fails.
        /// </summary>
        public List<CertificateDto> GetAllCertificate(string userCompanyID)
        {
            var Certificatelist = new List<CertificateDto>();
            try
            {
                Certificatelist = _certificate.AsQueryable().Where(c => !c.IsDeleted && c.UserCompanyID == userCompanyID).Select(c => new CertificateDto
                {
                    _id = c._id,
                    UserCompanyID = c.UserCompanyID,
                    Name = c.Name,
                    _LogoPath = c._LogoPath,
                    DocumentPath = c.DocumentPath,
                    Website = c.Website,
                    CreatedBy = c.CreatedBy,
                    CreatedDate = c.CreatedDate,
                    UpdatedBy = c.UpdatedBy,
                    UpdatedDate = c.UpdatedDate,
                    IsDeleted = c.IsDeleted
                }).OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                Certificatelist = new List<CertificateDto>();
            }
            return Certificatelist;
        }
        /// <summary>
        /// Builds one page of the company's certificates. All matching records are loaded into
        /// memory first, then sorted, filtered by name, paged and numbered there. Any exception
        /// gives back a new, empty model.
        /// </summary>
        public CertificateSearchPaginationModel CertificateSearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string certificateName, string owner, string userCompanyID)
        {
            var articlesearchandpaginationmodel = new CertificateSearchPaginationModel();
            var CertificateList = new List<CertificateDto>();

            try
            {
                bool Search = false;
                // The base list is in ascending CreatedDate order, which stays in place when no
                // sort column is given or the column is not recognised.
                var certificatelists = _certificate.AsQueryable().Where(c => !c.IsDeleted && c.UserCompanyID == userCompanyID).Select(c => new CertificateDto
                {
                    _id = c._id,
                    UserCompanyID = c.UserCompanyID,
                    Name = c.Name,
                    _LogoPath = c._LogoPath,
                    DocumentPath = c.DocumentPath,
                    Website = c.Website,
                    CreatedBy = c.CreatedBy,
                    CreatedDate = c.CreatedDate,
                    UpdatedBy = c.UpdatedBy,
                    UpdatedDate = c.UpdatedDate,
                    IsDeleted = c.IsDeleted
                }).OrderBy(x => x.CreatedDate).ToList();

                if (certificatelists != null && certificatelists.Count > 0)
                {
                    // Both a column and a direction are needed to re-sort. Any direction other
                    // than "asc", in any case, sorts descending.
                    if (!string.IsNullOrEmpty(sortingColumnName) && !string.IsNullOrEmpty(ascDesc))
                    {
                        sortingColumnName = sortingColumnName.ToLower();
                        switch (sortingColumnName)
                        {
                            case "name":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    certificatelists = certificatelists.OrderBy(x => x.Name).ToList();
                                }
                                else
                                {
                                    certificatelists = certificatelists.OrderByDescending(x => x.Name).ToList();
                                }
                                break;

                            case "website":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    certificatelists = certificatelists.OrderBy(x => x.Website).ToList();
                                }
                                else
                                {
                                    certificatelists = certificatelists.OrderByDescending(x => x.Website).ToList();
                                }
                                break;

                            case "addeddate":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    certificatelists = certificatelists.OrderBy(x => x.CreatedDate).ToList();
                                }
                                else
                                {
                                    certificatelists = certificatelists.OrderByDescending(x => x.CreatedDate).ToList();
                                }
                                break;

                            default:
                                break;
                        }
                    }
                    // This count is replaced below by the count after the name filter, so the
                    // returned total reflects the filtered list.
                    articlesearchandpaginationmodel.Totalcount = certificatelists.Count();

                    // Name search is a case-insensitive substring match, and records with a null
                    // Name are skipped. For example, "iso" matches "ISO 9001".
                    if (!string.IsNullOrEmpty(certificateName))
                    {
                        Search = true;
                        certificateName = certificateName.ToLower();

                        var storeget = certificatelists.Where(x => x.Name != null && x.Name.ToLower().Contains(certificateName)).ToList();
                        if (storeget != null && storeget.Count() > 0)
                        {
                            CertificateList.AddRange(storeget);
                        }
                    }
                    // When a search term was given but nothing matched, CertificateList stays
                    // empty and the total becomes 0. With no search term, the whole sorted list is
                    // used.
                    if (Search == true)
                    {
                        if (CertificateList != null && CertificateList.Count() > 0)
                        {
                            CertificateList = CertificateList.Distinct().ToList();
                        }

                    }
                    else
                    {
                        CertificateList = certificatelists;
                    }
                    articlesearchandpaginationmodel.Totalcount = CertificateList.Count();
                }
                // Converts the 1-based page number into a skip count. For example, pageNo 3 with
                // pageSize 10 skips 20 records, while pageNo 0 or 1 skips none.
                int page = 0;
                if (pageNo > 1)
                {
                    int preDigits = pageNo - 1;
                    page = pageSize * (preDigits);
                }
                if (CertificateList != null && CertificateList.Count() > 0)
                {
                    CertificateList = CertificateList.Skip(page).Take(pageSize).ToList();
                    // The model's list is only assigned when there is at least one record to page,
                    // so an empty result leaves it at the model's default.
                    articlesearchandpaginationmodel.CertificateList = CertificateList;
                }


                if (articlesearchandpaginationmodel.CertificateList != null && articlesearchandpaginationmodel.CertificateList.Count > 0)
                {
                    int i = 1;
                    // Sr gives each row its running position across all pages. For example, pageNo
                    // 3 with pageSize 10 numbers the rows 21 to 30, and page 1 numbers them from
                    // 1.
                    foreach (CertificateDto obj in articlesearchandpaginationmodel.CertificateList)
                    {
                        if (pageNo == 1)
                        {
                            obj.Sr = i;
                            i = i + 1;
                        }
                        else
                        {
                            int j = ((pageNo - 1) * pageSize) + i;
                            obj.Sr = j;
                            i = i + 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                articlesearchandpaginationmodel = new CertificateSearchPaginationModel();
            }
            return articlesearchandpaginationmodel;
        }
        /// <summary>
        /// Builds CSV rows for the given certificate ids in the order the ids are given. It runs
        /// one certificate query and one owner query per id. Unknown or deleted ids are skipped,
        /// and there is no company filter here.
        /// </summary>
        public List<CertificateCSVDto> CertificateExportCSVFile(List<string> ExportIds)
        {
            var Certificatelist = new List<CertificateCSVDto>();
            try
            {
                if (ExportIds != null && ExportIds.Count > 0)
                {
                    foreach (var item in ExportIds)
                    {
                        var certificate = _certificate.AsQueryable().Where(c => !c.IsDeleted && item == c._id).FirstOrDefault();
                        if (certificate != null)
                        {
                            CertificateCSVDto certificateCSV = new CertificateCSVDto();
                            certificateCSV.CertificateName = certificate.Name;
                            certificateCSV.CertificateWebsite = certificate.Website;
                            // Dates are written as day/month/four-digit year with zero padding.
                            certificateCSV.Created_Date = certificate.CreatedDate.ToString("dd/MM/yyyy");
                            var owner = _userCompany.Find(x => x.IsDeleted == false && x._id == certificate.UserCompanyID).FirstOrDefault();
                            // The owner is the certificate's user company. If it is missing or
                            // deleted, the Owner_Name cell is an empty string.
                            certificateCSV.Owner_Name = owner != null ? owner.Name + " " + owner.LastName : "";
                            Certificatelist.Add(certificateCSV);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Certificatelist = new List<CertificateCSVDto>();
            }
            return Certificatelist;
        }
        /// <summary>
        /// Returns null when no non-deleted certificate with this id belongs to the company, but
        /// returns a new empty Certificate if the query throws. Callers may see either.
        /// </summary>
        public Certificate GetCertificateByID(string id, string userCompanyID)
        {
            var objDetail = new Certificate();
            try
            {
                objDetail = _certificate.Find(m => !m.IsDeleted && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                objDetail = new Certificate();
            }
            return objDetail;
        }
        /// <summary>
        /// Same lookup as GetCertificateByID but without the company check, so any company's
        /// non-deleted certificate can be returned.
        /// </summary>
        public Certificate GetCertificateByIDWithOutUserCompanyId(string id)
        {
            var objDetail = new Certificate();
            try
            {
                objDetail = _certificate.Find(m => !m.IsDeleted && m._id == id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                objDetail = new Certificate();
            }
            return objDetail;
        }
        /// <summary>
        /// Returns true when the name is already taken within the company, compared
        /// case-insensitively. An empty id means a new record, so any match counts. Otherwise only
        /// records with a different _id count, so a certificate keeping its own name passes.
        /// </summary>
        public bool CheckCertificateName(string id, string certificateName, string userCompanyID)
        {
            bool certificaterc = false;
            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    Certificate certificate = _certificate.Find(x => x.Name.ToLower() == certificateName.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
                    if (certificate != null)
                    {
                        certificaterc = true;
                    }
                }
                else
                {
                    var builder = Builders<Certificate>.Filter;
                    var filter = builder.Where(x => x.Name.ToLower() == certificateName.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                    // The sort by CreatedDate does not change the outcome, since any record with
                    // another id sets the flag.
                    List<Certificate> certificatelist = _certificate.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (certificatelist != null && certificatelist.Count > 0)
                    {
                        foreach (Certificate cer in certificatelist)
                        {
                            if (cer._id != id)
                            {
                                certificaterc = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed check reports the name as taken, so a database error blocks the save
                // instead of allowing a duplicate.
                certificaterc = true;
            }
            return certificaterc;
        }
        /// <summary>
        /// Copies the editable DTO fields into a new record and inserts it. CreatedBy and UpdatedBy
        /// are both set to the company id, and both timestamps use local time. The DTO's _id is not
        /// copied. On failure it returns a new empty Certificate.
        /// </summary>
        public Certificate CreateCertificate(CertificateDto objCertificate)
        {
            var objDetail = new Certificate();
            try
            {
                Certificate certificate = new Certificate();
                certificate.UserCompanyID = objCertificate.UserCompanyID;
                certificate.Name = objCertificate.Name;
                certificate._LogoPath = objCertificate._LogoPath;
                certificate.DocumentPath = objCertificate.DocumentPath;
                certificate.Website = objCertificate.Website;
                certificate.CreatedBy = objCertificate.UserCompanyID;
                certificate.CreatedDate = DateTime.Now;
                certificate.UpdatedBy = objCertificate.UserCompanyID;
                certificate.UpdatedDate = DateTime.Now;
                certificate.IsDeleted = false;

                _certificate.InsertOne(certificate);
                objDetail = certificate;
            }
            catch (Exception ex)
            {
                objDetail = new Certificate();
            }
            return objDetail;
        }
        /// <summary>
        /// Finds the record by _id alone, without a company check, and overwrites its editable
        /// fields, UserCompanyID and the update stamps. CreatedBy and CreatedDate are kept. It
        /// returns a new empty Certificate when nothing matches or on failure.
        /// </summary>
        public Certificate UpdateCertificate(CertificateDto objCertificate)
        {
            var objDetail = new Certificate();

            try
            {
                Certificate certificate = _certificate.Find(m => !m.IsDeleted && m._id == objCertificate._id).FirstOrDefault();
                if (certificate != null)
                {
                    certificate.UserCompanyID = objCertificate.UserCompanyID;
                    certificate.Name = objCertificate.Name;
                    certificate._LogoPath = objCertificate._LogoPath;
                    certificate.DocumentPath = objCertificate.DocumentPath;
                    certificate.Website = objCertificate.Website;
                    certificate.UpdatedBy = objCertificate.UserCompanyID;
                    certificate.UpdatedDate = DateTime.Now;
                    certificate.IsDeleted = false;

                    // Replaces the whole stored document, so every field on the loaded object,
                    // including unchanged ones, is written back.
                    _certificate.ReplaceOne(m => m._id == certificate._id, certificate);
                    objDetail = certificate;
                }
            }
            catch (Exception ex)
            {
                objDetail = new Certificate();
            }
            return objDetail;
        }
        /// <summary>
        /// Soft-deletes a company's certificate and then cleans up its uploaded files. It returns
        /// false when no matching certificate exists or when anything throws. An exception after
        /// the ReplaceOne below still returns false, even though the soft delete has already been
        /// written.
        /// </summary>
        public async Task<bool> DeleteCertificate(string id, string userCompanyID)
        {
            bool innderBool = false;
            try
            {
                var certificate = _certificate.Find(m => !m.IsDeleted && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (certificate != null)
                {
                    certificate.UpdatedBy = userCompanyID;
                    certificate.UpdatedDate = DateTime.Now;
                    certificate.IsDeleted = true;
                    _certificate.ReplaceOne(m => m._id == certificate._id, certificate);

                    // File cleanup runs only when there are files and the company record exists.
                    // Storage usage is charged to the parent company's paid packages when ParentID
                    // is set, and otherwise to the company's own.
                    var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                    var filefilter = Builders<FileUpload>.Filter.Where(m => m.IsDeleted == false && m.TargetID == certificate._id);
                    var allfile = await _fileUpload.Find(filefilter).ToListAsync();
                    if (allfile.Count() > 0 && UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        var userPackagelist = new List<UserPackage>();
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            userPackagelist = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID && x.PaymentStatus == "Paid").ToListAsync();
                        }
                        else
                        {
                            userPackagelist = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id && x.PaymentStatus == "Paid").ToListAsync();
                        }
                        // Each file's blob is removed, the file record is flagged deleted, and its
                        // size is subtracted from the newest paid package's feature record. The
                        // blob removal result is ignored, so the record is marked deleted even if
                        // the blob removal fails.
                        foreach (var item in allfile)
                        {
                            var UPFDetail = new UserPackageFeature();
                            if (!string.IsNullOrEmpty(item.FilePath))
                            {
                                await RemovedBlobFileAsync(item.FilePath);
                            }
                            if (userPackagelist.Count() > 0)
                            {
                                var userPackageDetail = userPackagelist.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    // The feature record is re-read for every file, so each
                                    // subtraction starts from the value the previous pass saved.
                                    // For example, files of 100 and 50 lower a used count of 500
                                    // to 350.
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }
                            item.IsDeleted = true;
                            item.UpdatedDate = DateTime.Now;
                            _fileUpload.ReplaceOne(m => m._id == item._id, item);

                            // When no paid package or feature record is found, the files are still
                            // soft-deleted but no storage usage is adjusted.
                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id) && item.FileSize > 0)
                            {
                                UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - item.FileSize;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }
                        }
                    }
                    innderBool = true;
                }

            }
            catch (Exception ex)
            {
                innderBool = false;
            }
            return innderBool;
        }
        /// <summary>
        /// Inserts the given Certificate object itself, changing the caller's instance. It clears
        /// _id so the incoming id is not reused, sets both creator fields to its UserCompanyID, and
        /// returns that same object, or a new empty Certificate on failure.
        /// </summary>
        public Certificate AppGenerateCertificate(Certificate objCertificate)
        {
            var objDetail = new Certificate();
            try
            {
                objCertificate._id = null;
                objCertificate.CreatedBy = objCertificate.UserCompanyID;
                objCertificate.CreatedDate = DateTime.Now;
                objCertificate.UpdatedBy = objCertificate.UserCompanyID;
                objCertificate.UpdatedDate = DateTime.Now;
                objCertificate.IsDeleted = false;
                _certificate.InsertOne(objCertificate);
                objDetail = objCertificate;
            }
            catch (Exception ex)
            {
                objDetail = new Certificate();
            }
            return objDetail;
        }
        /// <summary>
        /// Unsets the IsDeleted field on every certificate document in the collection. It reports
        /// success only when every matched document was modified, returns an empty string when the
        /// counts differ, and returns the exception message on failure.
        /// </summary>
        public string RemoveCertificateTableFieldFromDateBase()
        {
            string result = "";
            try
            {
                var builder = Builders<Certificate>.Filter;
                var filter = builder.Empty;
                var update = Builders<Certificate>.Update.Unset(u => u.IsDeleted);
                var updateResult = _certificate.UpdateMany(filter, update);
                if (updateResult != null && updateResult.MatchedCount == updateResult.ModifiedCount)
                {
                    result = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

    }
}
