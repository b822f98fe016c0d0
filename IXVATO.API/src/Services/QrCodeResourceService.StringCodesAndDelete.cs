/*
 * Creates duplicate QR records, rewrites a record's code string, removes files from Azure blob
 * storage, and soft-deletes a QR record together with everything tied to it. Static records take
 * the code string straight from the caller; dynamic ones get the Shortguid of a short URL mapped
 * to the record. Deletion marks external links, the short URL, scan history and MyQR uploads as
 * deleted, calls RemovedBlobFileAsync for each uploaded file, and gives usage back on the latest
 * paid package's feature counters. Every write is a separate InsertOne or ReplaceOne, so a failure
 * partway keeps the earlier writes. Errors are swallowed: methods return a blank entity or false
 * instead of throwing.
 */
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace IXVATO.API.Services
{
    public partial class QrCodeResourceService : IQrCodeResourceService
    {
        /// <summary>
        /// Copies the DTO into a new entity marked isDuplicate and inserts it; CreatedBy and
        /// UpdatedBy both take UserCompanyID rather than any user field from the DTO.
        /// </summary>
        public QrCodeResource CreateQrCodestringDuplicate(QrCodeResourceDto objQrCodeResource)
        {
            QrCodeResource objnew = new QrCodeResource();
            try
            {
                objnew.UserCompanyID = objQrCodeResource.UserCompanyID;
                objnew.TargetType = objQrCodeResource.TargetType;
                objnew.TargetID = objQrCodeResource.TargetID;
                objnew.CodeString = objQrCodeResource.CodeString;
                objnew.CreatedBy = objQrCodeResource.UserCompanyID;
                objnew.CreatedDate = DateTime.Now;
                objnew.UpdatedBy = objQrCodeResource.UserCompanyID;
                objnew.UpdatedDate = DateTime.Now;
                objnew.IsDeleted = false;
                objnew.Manufacturedate = objQrCodeResource.Manufacturedate;
                objnew.isDuplicate = true;
                objnew.EnableEWarranty = objQrCodeResource.EnableEWarranty;
                objnew.Batchnumber = objQrCodeResource.Batchnumber;
                _qrCodeResource.InsertOne(objnew);
            }
            catch (Exception)
            {
                // A failed insert yields a blank entity, not the partly filled one, so callers
                // have to test a key field to tell success from failure.
                objnew = new QrCodeResource();
            }
            return objnew;
        }

        /// <summary>
        /// Loads the non-deleted record with the DTO's _id and returns a blank entity if there is
        /// none. Static records copy CodeString from the DTO; dynamic records reuse the Shortguid
        /// of an existing short URL mapped to the record or create one through Createshorturl.
        /// Target and updater fields are then overwritten and the whole document is written back.
        /// </summary>
        public QrCodeResource UpdateQrcodestring(QrCodeResourceDto objQrCodeResource)
        {
            QrCodeResource objnew = new QrCodeResource();
            try
            {
                var objDetail = _qrCodeResource.Find(x => x._id == objQrCodeResource._id && x.IsDeleted == false).FirstOrDefault();
                if (objDetail != null)
                {
                    if (objDetail.IsCategoryStatic)
                    {
                        objDetail.CodeString = objQrCodeResource.CodeString;
                    }
                    else
                    {
                        // The section name is read exactly as spelled here; a missing key gives
                        // null, and string concatenation treats null as empty, so LongUrl would
                        // then hold only the relative path.
                        string DomainName = Configuration.GetSection("ForntUrl").GetSection("DomainName").Value;
                        string ForntendUrl = Configuration.GetSection("ForntUrl").GetSection("IXVATOUrl").Value;
                        // Reusing an existing live short URL keeps the record's code string stable
                        // across repeated updates instead of minting a new one each call.
                        var ShortObj = _shorturl.Find(x => x.MapId == objDetail._id && x.IsDeleted == false).FirstOrDefault();
                        if (ShortObj == null)
                        {
                            // For a record with _id "abc", UrlParameters becomes
                            // "PersonalQrCodedetails?mapId=abc&render=details&maptarget=personal"
                            // and LongUrl is the IXVATOUrl value followed by that same string.
                            ShortUrl newobj = new ShortUrl
                            {
                                DomainName = DomainName,
                                MapId = objDetail._id,
                                Render = "details",
                                Maptarget = "personal",
                                LongUrl = ForntendUrl + "PersonalQrCodedetails?mapId=" + objDetail._id + "&render=details&maptarget=personal",
                                UrlParameters = "PersonalQrCodedetails?mapId=" + objDetail._id + "&render=details&maptarget=personal"
                            };

                            var obj = Createshorturl(newobj, objQrCodeResource.UserCompanyID);
                            // If creation returns null or no _id, CodeString keeps its stored
                            // value while the target and updater changes below are still saved.
                            if (obj != null && !string.IsNullOrEmpty(obj._id))
                            {
                                objDetail.CodeString = obj.Shortguid;
                            }
                        }
                        else
                        {
                            objDetail.CodeString = ShortObj.Shortguid;
                        }
                    }
                    // TargetID and MainTargetID both receive the DTO's TargetID.
                    objDetail.TargetID = objQrCodeResource.TargetID;
                    objDetail.MainTargetID = objQrCodeResource.TargetID;
                    objDetail.UpdatedBy = objQrCodeResource.UpdatedBy;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = false;
                    // The whole in-memory document replaces the stored one, so any change made to
                    // other fields between the Find and this write is overwritten.
                    _qrCodeResource.ReplaceOne(x => x._id == objDetail._id, objDetail);
                    objnew = objDetail;
                }

            }
            catch (Exception)
            {
                objnew = new QrCodeResource();
            }
            return objnew;
        }

        /// <summary>
        /// Deletes one blob by name from the configured container. Returns false without touching
        /// storage for a null or empty name, true once the delete call completes, and false after
        /// logging if anything throws.
        /// </summary>
        public async Task<bool> RemovedBlobFileAsync(string fileName)  
        {

            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    // The connection string and container name are read from configuration, and
                    // the account and client are rebuilt, on every call.
                    var storageConnectionString = Configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    // Retrieve storage account information from connection string.
                    Microsoft.WindowsAzure.Storage.CloudStorageAccount storageAccount = Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(storageConnectionString);

                    // Create a blob client for interacting with the blob service.
                    Microsoft.WindowsAzure.Storage.Blob.CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                    var storageContainerName = Configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    // Retrieve reference to a previously created container.
                    Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer container = blobClient.GetContainerReference(storageContainerName);

                    // The name is passed to GetBlobReference as given, with no trimming or URL
                    // parsing, so it must match the blob's name inside the container.
                    var path = fileName;
                    Microsoft.WindowsAzure.Storage.Blob.CloudBlob blob = container.GetBlobReference(path);

                    if (blob != null)
                        await blob.DeleteIfExistsAsync();

                    // DeleteIfExistsAsync does not fail on a missing blob, so true is returned
                    // whether or not the blob existed.
                    result = true;

                }

            }
            catch (Exception ex)
            {

                // Only the exception message is stored; if this insert itself throws, that
                // exception leaves the method.
                ErrorLog ObjError = new ErrorLog
                {
                    UpdatedBy = "",
                    UpdatedDate = System.DateTime.Now,
                    CreatedDate = System.DateTime.Now,
                    FullDescription = ex.Message.ToString(),
                    ShortDescription = "Removed BlobFile Async Error QrCodeResourceService"
                };
                _errorLog.InsertOne(ObjError);

                result = false;
            }

            return result;
        }
        /// <summary>
        /// Soft-deletes a record only when it is live and owned by userCompanyID; otherwise it
        /// returns false with no writes. Order: external links, the record, its short URL, scan
        /// history, then package counters and MyQR files. Any exception returns false without
        /// rolling back what was already written.
        /// </summary>
        public async Task<bool> DeleteQrCodeResource(string id, string userCompanyID)
        {
            bool result = false;
            try
            {
                var objQrCodeResource = _qrCodeResource.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
                if (objQrCodeResource != null && !string.IsNullOrEmpty(objQrCodeResource._id))
                {
                    var eventFilters = Builders<QrCodeExternalLink>.Filter.Where(x => x.IsDeleted == false
                                               && x.QrCodeID == objQrCodeResource._id);
                    // Sorting by CreatedDate happens in memory and only sets the order in which
                    // links are marked deleted.
                    var eventLinks = _qrCodeExternalLink.Find(eventFilters).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (eventLinks != null && eventLinks.Count > 0)
                    {
                        foreach (var QrCodeExternalLink in eventLinks)
                        {
                            QrCodeExternalLink.UpdatedBy = userCompanyID;
                            QrCodeExternalLink.UpdatedDate = DateTime.Now;
                            QrCodeExternalLink.IsDeleted = true;
                            _qrCodeExternalLink.ReplaceOne(x => x._id == QrCodeExternalLink._id, QrCodeExternalLink);
                        }
                    }

                    objQrCodeResource.UpdatedBy = userCompanyID;
                    objQrCodeResource.UpdatedDate = DateTime.Now;
                    objQrCodeResource.IsDeleted = true;
                    _qrCodeResource.ReplaceOne(x => x._id == objQrCodeResource._id, objQrCodeResource);

                    // Only the first live short URL with this MapId is marked deleted; any others
                    // remain.
                    var shorturl = await _shorturl.Find(x => x.MapId == objQrCodeResource._id && x.IsDeleted == false).FirstOrDefaultAsync();
                    if (shorturl != null && !string.IsNullOrEmpty(shorturl._id))
                    {
                        shorturl.IsDeleted = true;
                        shorturl.UpdatedDate = DateTime.Now;
                        shorturl.UpdatedBy = userCompanyID;
                        _shorturl.ReplaceOne(x => x._id == shorturl._id, shorturl);
                    }

                    var filters = Builders<QRCodeScanHistory>.Filter.Where(m => m.IsDeleted == false
                                                && m.QrCodeID == objQrCodeResource._id);
                    var scanList = _qrCodeScan.Find(filters).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (scanList.Count > 0)
                    {
                        foreach (var scanqrcodeitemObj in scanList)
                        {
                            scanqrcodeitemObj.UpdatedBy = userCompanyID;
                            scanqrcodeitemObj.UpdatedDate = DateTime.Now;
                            scanqrcodeitemObj.IsDeleted = true;
                            _qrCodeScan.ReplaceOne(m => m._id == scanqrcodeitemObj._id, scanqrcodeitemObj);
                        }
                    }

                    // The owner is looked up by the record's UserCompanyID; if it is missing or
                    // deleted, counters and files are skipped yet the method still returns true.
                    var UserDetail = _userCompany.Find(x=> x.IsDeleted == false && x._id == objQrCodeResource.UserCompanyID).FirstOrDefault();
                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {

                        // The static and dynamic branches run the same steps and differ only in
                        // which QR counter is decremented at the end.
                        if(objQrCodeResource.IsCategoryStatic)
                        {
                          // Starts as a blank object with no _id, so if no paid package is found,
                          // the final counter write below is skipped by its _id check.
                          UserPackageFeature UPFDetail = new UserPackageFeature();
                            // A user with a ParentID is charged against the parent's paid
                            // packages; otherwise the user's own paid packages are searched.
                            if(!string.IsNullOrEmpty(UserDetail.ParentID)) 
                            {

                                var Subuser = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID
                                                                     && x.PaymentStatus == "Paid").ToListAsync();
                                if (Subuser.Count() > 0)
                                {
                                    // Of two paid packages, the one with the later CreatedDate is
                                    // chosen, and its feature record holds the counters adjusted
                                    // below.
                                    var userPackageDetail = Subuser.OrderByDescending(x => x.CreatedDate).ToList().FirstOrDefault();
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                    {
                                        UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                    }

                                }
                            }
                            else {

                                var userPackageList = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id
                                                               && x.PaymentStatus == "Paid").ToListAsync();
                                if (userPackageList.Count() > 0)
                                {
                                    var userPackageDetail = userPackageList.OrderByDescending(x => x.CreatedDate).ToList().FirstOrDefault();
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                    {
                                        UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                    }

                                }
                            }

                            // Uploaded files are cleaned only for MyQR records and are matched by
                            // TargetID equal to the record's _id.
                            if (!string.IsNullOrEmpty(objQrCodeResource.QrCodeType) && objQrCodeResource.QrCodeType == "MyQR")
                            {
                                var FileList = await _fileUpload.Find(x => x.TargetID == objQrCodeResource._id && x.IsDeleted == false).ToListAsync();
                                if (FileList.Count() > 0)
                                {
                                    foreach (var item in FileList)
                                    {
                                        if (!string.IsNullOrEmpty(item.FilePath))
                                        {
                                            // The returned flag is ignored, so the file record is
                                            // soft-deleted and its storage refunded even when blob
                                            // removal reported false.
                                            await RemovedBlobFileAsync(item.FilePath);
                                        }
                                        if (item.FileSize > 0)
                                        {
                                            // Storage is refunded per file with one write each;
                                            // files of 200 and 300 lower DataStorageCountUsed by
                                            // 500 in total, with no floor at zero.
                                            UPFDetail.DataStorageCountUsed -= item.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        item.IsDeleted = true;
                                        item.UpdatedBy = userCompanyID;
                                        item.UpdatedDate = DateTime.Now;
                                        _fileUpload.ReplaceOne(x => x._id == item._id, item);

                                    }
                                }
                            }
                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                            {
                                // Frees one static QR slot; the counter is not checked first, so a
                                // counter already at 0 would become -1.
                                UPFDetail.StaticQrCodeCountUsed -= 1;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }
                        }
                        else
                        {
                            // Same lookup as the static branch: the latest paid package of the
                            // parent, or of the owner, supplies the feature record.
                            UserPackageFeature UPFDetail = new UserPackageFeature();
                            if (!string.IsNullOrEmpty(UserDetail.ParentID))
                            {

                                // Parent's paid packages, used when the owner is a sub-user.
                                var Subuser = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID
                                                                     && x.PaymentStatus == "Paid").ToListAsync();
                                if (Subuser.Count() > 0)
                                {
                                    var userPackageDetail = Subuser.OrderByDescending(x => x.CreatedDate).ToList().FirstOrDefault();
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                    {
                                        UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                    }

                                }
                            }
                            else
                            {

                                // Owner's own paid packages, used when there is no ParentID.
                                var userPackageList = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id
                                                               && x.PaymentStatus == "Paid").ToListAsync();
                                if (userPackageList.Count() > 0)
                                {
                                    var userPackageDetail = userPackageList.OrderByDescending(x => x.CreatedDate).ToList().FirstOrDefault();
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                    {
                                        UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                    }

                                }
                            }

                            // MyQR uploads are removed from blob storage and their sizes refunded
                            // exactly as in the static branch.
                            if (!string.IsNullOrEmpty(objQrCodeResource.QrCodeType) && objQrCodeResource.QrCodeType == "MyQR")
                            {
                                var FileList = await _fileUpload.Find(x => x.TargetID == objQrCodeResource._id && x.IsDeleted == false).ToListAsync();
                                if (FileList.Count() > 0)
                                {
                                    foreach (var item in FileList)
                                    {
                                        if (!string.IsNullOrEmpty(item.FilePath))
                                        {
                                            await RemovedBlobFileAsync(item.FilePath);
                                        }
                                        // Files with a size of zero or less are soft-deleted
                                        // without touching DataStorageCountUsed.
                                        if (item.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed -= item.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        item.IsDeleted = true;
                                        item.UpdatedBy = userCompanyID;
                                        item.UpdatedDate = DateTime.Now;
                                        _fileUpload.ReplaceOne(x => x._id == item._id, item);

                                    }
                                }
                            }
                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                            {
                                // Frees one dynamic QR slot, again with no lower bound check.
                                UPFDetail.DynamicQrCodeCountUsed -= 1;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }

                        }

                    }
                    
                    // Reached whenever the record itself was found, even if the owner or package
                    // lookups came back empty.
                    result = true;
                }

            }
            catch (Exception)
            {
                // Unlike RemovedBlobFileAsync, no error is logged here; the caller only sees
                // false.
                result = false;
            }
            return result;
        }
    }

}
