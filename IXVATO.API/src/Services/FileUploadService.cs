/*
 * Stores, queries and soft-deletes file-upload records in a MongoDB collection, and keeps a
 * per-company storage counter in the package-feature collection in step with them. Every read
 * filters on IsDeleted == false, and the delete methods set that flag instead of removing
 * documents. When a sized file is created or deleted, its company record is read: if it has a
 * ParentID, the parent's counter is charged or credited, otherwise the company's own. Two delete
 * paths find the counter through the newest "Paid" package, while the others use the active
 * feature record. Every method swallows exceptions and returns a blank object, false or an empty
 * list.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class FileUploadService
    {
        #region Global Variables
        /// <summary>
        /// Holds the upload records. Every method filters it on IsDeleted, and most also filter on
        /// UserCompanyID so one company cannot reach another's records.
        /// </summary>
        private readonly IMongoCollection<FileUpload> _fileUpload;
        /// <summary>
        /// Read only to get a company's ParentID, which decides whose storage counter an upload is
        /// charged to.
        /// </summary>
        private readonly IMongoCollection<UserCompany> _userCompany;
        /// <summary>
        /// Holds DataStorageCountUsed. The create and delete methods rewrite it by adding or
        /// subtracting FileSize.
        /// </summary>
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        /// <summary>
        /// Read only by DeleteFileUpload and DeleteFileUploadByTargetId, which find the counter
        /// through the company's newest paid package.
        /// </summary>
        private readonly IMongoCollection<UserPackage> _userPackage;
        #endregion
        #region Constructor
        /// <summary>
        /// Each instance opens its own MongoClient from the settings and binds all four collections
        /// by their configured names. Every method in the class shares these handles.
        /// </summary>
        public FileUploadService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _userPackage = database.GetCollection<UserPackage>(settings.UserPackageCollectionName);
        }
        #endregion
        #region General Function
        /// <summary>
        /// FileType is matched case-insensitively by lowering both sides inside the filter, so
        /// "Image" finds records stored as "image". The result comes back ordered by DisplayOrder
        /// ascending. No match and any exception both give an empty list.
        /// </summary>
        public List<FileUpload> GetAllFileUpload(string userCompanyID, string targetID, string FileType)
        {
            List<FileUpload> retval = new List<FileUpload>();
            try
            {
                retval = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == targetID && m.FileType.ToLower() == FileType.ToLower()).ToList();
                // Sorting happens in memory after the query. The guard only skips sorting when the
                // list is empty.
                if (retval != null && retval.Count() > 0)
                {
                    retval = retval.OrderBy(x => x.DisplayOrder).ToList();
                }
            }
            catch (Exception)
            {
                retval = new List<FileUpload>();
            }
            return retval;
        }
        /// <summary>
        /// Same match as GetAllFileUpload but across all companies, and ordered by CreatedDate, so
        /// the earliest upload comes first.
        /// </summary>
        public List<FileUpload> GetAllFileUploadWithOutUserCompanyId(string targetID, string FileType)
        {
            List<FileUpload> retval = new List<FileUpload>();
            try
            {
                var builder = Builders<FileUpload>.Filter;
                FilterDefinition<FileUpload> filter = builder.Where(m => m.IsDeleted == false && m.TargetID == targetID && m.FileType.ToLower() == FileType.ToLower());
                retval = _fileUpload.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception)
            {
                retval = new List<FileUpload>();
            }
            return retval;
        }
        /// <summary>
        /// Returns null when nothing matches, because of FirstOrDefault, but returns a blank
        /// FileUpload when the query throws. Callers have to handle both outcomes. Only the first
        /// match is returned when several records share company, target and type.
        /// </summary>
        public FileUpload GetFileUploadByFileType(string userCompanyID, string targetID, string FileType)
        {
            FileUpload retval = new FileUpload();
            try
            {
                retval = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == targetID && m.FileType.ToLower() == FileType.ToLower()).FirstOrDefault();
            }
            catch (Exception)
            {
                retval = new FileUpload();
            }
            return retval;
        }
        /// <summary>
        /// Same lookup as GetFileUploadByFileType without the company restriction, so it can return
        /// a record owned by any company.
        /// </summary>
        public FileUpload GetUserFileByFileType(string targetID, string FileType)
        {
            FileUpload retval = new FileUpload();
            try
            {
                retval = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == targetID && m.FileType.ToLower() == FileType.ToLower()).FirstOrDefault();
            }
            catch (Exception)
            {
                retval = new FileUpload();
            }
            return retval;
        }
        /// <summary>
        /// The id must belong to userCompanyID. Asking for another company's id gives null, just
        /// like a missing id.
        /// </summary>
        public FileUpload GetFileUploadByID(string id, string userCompanyID)
        {
            FileUpload retval = new FileUpload();
            try
            {
                retval = _fileUpload.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception)
            {
                retval = new FileUpload();
            }
            return retval;
        }

        /// <summary>
        /// Inserts the record, then charges its FileSize to the storage counter. It returns the
        /// inserted record carrying its new id. A blank FileUpload comes back when the insert
        /// leaves no id or anything throws.
        /// </summary>
        public FileUpload CreateFileUpload(FileUpload objFileUpload)
        {
            FileUpload retval = new FileUpload();
            try
            {
                // The id is cleared before the insert. The check further down reads whatever id
                // InsertOne wrote back onto this same object.
                objFileUpload._id = null;
                // Both audit fields take the owning company id, because the method has no separate
                // user parameter.
                objFileUpload.CreatedBy = objFileUpload.UserCompanyID;
                objFileUpload.CreatedDate = DateTime.Now;
                objFileUpload.UpdatedBy = objFileUpload.UserCompanyID;
                objFileUpload.UpdatedDate = DateTime.Now;
                objFileUpload.IsDeleted = false;
                _fileUpload.InsertOne(objFileUpload);

                if (objFileUpload != null && !string.IsNullOrEmpty(objFileUpload._id))
                {
                    // Only files with a positive size and an owning company are counted. A
                    // zero-size record is inserted without touching any counter.
                    if (objFileUpload.FileSize > 0 && !string.IsNullOrEmpty(objFileUpload.UserCompanyID))
                    {
                        var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == objFileUpload.UserCompanyID).FirstOrDefault();
                        if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                        {
                            // A sub-company (ParentID set) charges its parent's counter, so parent
                            // and children draw on one total. Example: a child uploads 500 while
                            // the parent's DataStorageCountUsed is 1000; the parent's value
                            // becomes 1500.
                            if (!string.IsNullOrEmpty(UserDetail.ParentID))
                            {
                                // Only the first active feature record is charged. If the company
                                // has none, the upload still succeeds and nothing is counted.
                                var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID).FirstOrDefault();
                                if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                {
                                    UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed + objFileUpload.FileSize;
                                    UPFDetail.UpdatedDate = DateTime.Now;
                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                }
                            }
                            else
                            {
                                // Without a parent, the company's own active feature record is
                                // charged.
                                var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id).FirstOrDefault();
                                if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                {
                                    UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed + objFileUpload.FileSize;
                                    UPFDetail.UpdatedDate = DateTime.Now;
                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                }
                            }
                        }
                    }
                    // The result is assigned only after an id is confirmed. If the counter lookups
                    // found nothing, the inserted record is still returned.
                    retval = objFileUpload;
                }
            }
            catch (Exception)
            {
                retval = new FileUpload();
            }
            return retval;
        }

        /// <summary>
        /// Replaces a live record with the caller's version but keeps the stored CreatedBy and
        /// CreatedDate. The lookup requires a matching company, so a record owned by another
        /// company is left alone and a blank FileUpload is returned. The storage counter is not
        /// adjusted even if FileSize changes.
        /// </summary>
        public FileUpload UpdateFileUpload(FileUpload objFileUpload)
        {
            FileUpload retval = new FileUpload();
            try
            {
                FileUpload OldDetail = _fileUpload.Find(m => m.IsDeleted == false && m._id == objFileUpload._id && m.UserCompanyID == objFileUpload.UserCompanyID).FirstOrDefault();
                if (OldDetail != null)
                {
                    objFileUpload.UpdatedBy = objFileUpload.UserCompanyID;
                    objFileUpload.UpdatedDate = DateTime.Now;
                    objFileUpload.CreatedBy = OldDetail.CreatedBy;
                    objFileUpload.CreatedDate = OldDetail.CreatedDate;
                    objFileUpload.IsDeleted = false;
                    // ReplaceOne swaps the whole document, so any field left empty in
                    // objFileUpload becomes empty in the stored record.
                    _fileUpload.ReplaceOne(m => m._id == objFileUpload._id, objFileUpload);
                    retval = objFileUpload;
                }
            }
            catch (Exception)
            {
                retval = new FileUpload();
            }
            return retval;
        }

        /// <summary>
        /// Changes only DisplayOrder and the update audit fields on the stored document, leaving
        /// its other fields as they were. It returns true only when a live record owned by the
        /// given company was found and replaced.
        /// </summary>
        public bool UpdateDisplayOrderNumber(FileUploadDto objFileUpload)
        {
            bool retval = false;
            try
            {
                FileUpload objDetail = _fileUpload.Find(m => m.IsDeleted == false && m._id == objFileUpload._id && m.UserCompanyID == objFileUpload.UserCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.DisplayOrder = objFileUpload.DisplayOrder;
                    objDetail.UpdatedBy = objFileUpload.UserCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = false;
                    _fileUpload.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    retval = true;
                }
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Soft-deletes one record and credits its FileSize back to a storage counter. Unlike the
        /// create methods, the counter is found through the company's (or its parent's) newest paid
        /// package and that package's feature record, not through IsActive.
        /// </summary>
        public async Task<bool> DeleteFileUpload(string id, string userCompanyID)
        {
            bool retval = false;
            try
            {
                FileUpload objFileUpload = _fileUpload.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objFileUpload != null)
                {
                    if (!string.IsNullOrEmpty(objFileUpload.UserCompanyID) && objFileUpload.FileSize > 0)
                    {
                        var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == objFileUpload.UserCompanyID).FirstOrDefault();
                        if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                        {
                            // Starts as an object without an _id. If no paid package or feature is
                            // found, the _id check below skips the counter update; a null from
                            // FirstOrDefault is also covered there.
                            var UPFDetail = new UserPackageFeature();
                            if (!string.IsNullOrEmpty(UserDetail.ParentID))
                            {
                                // Only packages whose PaymentStatus is exactly "Paid" are
                                // considered.
                                List<UserPackage> userPackageList = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID && x.PaymentStatus == "Paid").ToListAsync();
                                if (userPackageList != null && userPackageList.Count() > 0)
                                {
                                    // The package with the latest CreatedDate wins. Of two paid
                                    // packages, the newer one supplies the UserPackageId used to
                                    // find the feature record.
                                    var userPackageDetail = userPackageList.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                    {
                                        UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                    }
                                }
                            }
                            else
                            {
                                List<UserPackage> userPackageList = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id && x.PaymentStatus == "Paid").ToListAsync();
                                if (userPackageList != null && userPackageList.Count() > 0)
                                {
                                    var userPackageDetail = userPackageList.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                    {
                                        UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                    }
                                }
                            }
                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                            {
                                // Example: counter 1500, deleted file 500, giving 1000. Nothing
                                // stops the value from dropping below zero.
                                UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - objFileUpload.FileSize;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }
                        }
                    }
                    // The record is marked deleted even when no counter was found. The counter is
                    // written first, so if this write throws, the method returns false with the
                    // counter already reduced.
                    objFileUpload.UpdatedBy = userCompanyID;
                    objFileUpload.UpdatedDate = DateTime.Now;
                    objFileUpload.IsDeleted = true;
                    _fileUpload.ReplaceOne(m => m._id == objFileUpload._id, objFileUpload);
                    retval = true;
                }
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Same deletion and counter credit as DeleteFileUpload, but the record is located by
        /// target, company and file type. Only the first matching record is deleted. The method
        /// returns that record with IsDeleted set, or a blank FileUpload when nothing matched or
        /// anything threw.
        /// </summary>
        public async Task<FileUpload> DeleteFileUploadByTargetId(string targetId, string userCompanyID, string filetype)
        {
            FileUpload retval = new FileUpload();
            try
            {
                // FileType is compared exactly here, without the lowering used by the Get methods,
                // so "Image" and "image" do not match each other.
                FileUpload objFileUpload = await _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == targetId && m.UserCompanyID == userCompanyID && m.FileType == filetype).FirstOrDefaultAsync();
                if (objFileUpload != null)
                {
                    if (!string.IsNullOrEmpty(objFileUpload.UserCompanyID) && objFileUpload.FileSize > 0)
                    {
                        var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == objFileUpload.UserCompanyID).FirstOrDefault();
                        if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                        {
                            var UPFDetail = new UserPackageFeature();
                            if (!string.IsNullOrEmpty(UserDetail.ParentID))
                            {
                                List<UserPackage> userPackageList = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID && x.PaymentStatus == "Paid").ToListAsync();
                                if (userPackageList != null && userPackageList.Count() > 0)
                                {
                                    var userPackageDetail = userPackageList.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                    {
                                        UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                    }
                                }
                            }
                            else
                            {
                                List<UserPackage> userPackageList = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id && x.PaymentStatus == "Paid").ToListAsync();
                                if (userPackageList != null && userPackageList.Count() > 0)
                                {
                                    var userPackageDetail = userPackageList.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                    if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                    {
                                        UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                    }
                                }
                            }
                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                            {
                                UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - objFileUpload.FileSize;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }
                        }
                    }
                    objFileUpload.UpdatedBy = userCompanyID;
                    objFileUpload.UpdatedDate = DateTime.Now;
                    objFileUpload.IsDeleted = true;
                    _fileUpload.ReplaceOne(m => m._id == objFileUpload._id, objFileUpload);
                    // Returns the in-memory copy now marked deleted, so callers can read the
                    // FileSize that was credited back.
                    retval = objFileUpload;
                }
            }
            catch (Exception)
            {
                retval = new FileUpload();
            }
            return retval;
        }

        /// <summary>
        /// Keeps one record per certificate id under an article, storing the id in OtherText with
        /// no file data. Listed ids are inserted or refreshed, and earlier ids missing from the
        /// list are soft-deleted. Nothing happens unless articleId and fileType are both set. Every
        /// path returns a new blank FileUpload, so the outcome is visible only in the collection.
        /// </summary>
        public FileUpload UpdateArticleCertificateMapping(ArticleCertificateMappingDto objModel)
        {
            FileUpload returnValue = new FileUpload();
            try
            {
                if (!string.IsNullOrEmpty(objModel.articleId) && !string.IsNullOrEmpty(objModel.fileType))
                {
                    FilterDefinition<FileUpload> filter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == objModel.userCompanyID && x.TargetID == objModel.articleId && x.FileType == objModel.fileType);
                    // This snapshot is taken before the insert loop, so records added below are
                    // not in it. The removal pass therefore looks only at mappings that existed
                    // beforehand.
                    List<FileUpload> OldImageList = _fileUpload.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (objModel.certificateId != null && objModel.certificateId.Count > 0)
                    {
                        foreach (var item in objModel.certificateId)
                        {
                            // An existing live mapping for the same id is refreshed rather than
                            // duplicated. Because the filter requires IsDeleted == false, a
                            // previously deleted mapping gets a brand-new record instead of being
                            // revived.
                            var OldDetail = _fileUpload.Find(x => x.IsDeleted == false && x.UserCompanyID == objModel.userCompanyID && x.TargetID == objModel.articleId && x.OtherText == item && x.FileType == objModel.fileType).FirstOrDefault();
                            if (OldDetail == null)
                            {
                                FileUpload newdetail = new FileUpload();
                                newdetail.UserCompanyID = objModel.userCompanyID;
                                newdetail.TargetID = objModel.articleId;
                                newdetail.FileType = objModel.fileType;
                                newdetail.OtherText = item;
                                newdetail.CreatedBy = objModel.userCompanyID;
                                newdetail.CreatedDate = DateTime.Now;
                                newdetail.UpdatedBy = objModel.userCompanyID;
                                newdetail.UpdatedDate = DateTime.Now;
                                newdetail.IsDeleted = false;
                                _fileUpload.InsertOne(newdetail);
                            }
                            else
                            {
                                OldDetail.UserCompanyID = objModel.userCompanyID;
                                OldDetail.TargetID = objModel.articleId;
                                OldDetail.FileType = objModel.fileType;
                                OldDetail.OtherText = item;
                                OldDetail.UpdatedBy = objModel.userCompanyID;
                                OldDetail.UpdatedDate = DateTime.Now;
                                OldDetail.IsDeleted = false;
                                _fileUpload.ReplaceOne(x => x._id == OldDetail._id, OldDetail);
                            }
                        }
                    }
                    // Example: stored OtherText values A and B, request [A, C]. C is inserted, A
                    // is refreshed, and B, being absent from the request, is soft-deleted below.
                    HashSet<string> ExistCertificateIdHash = new HashSet<string>(OldImageList.Select(s => s.OtherText));
                    if (ExistCertificateIdHash != null && ExistCertificateIdHash.Count > 0)
                    {
                        foreach (var item in ExistCertificateIdHash)
                        {
                            var id = objModel.certificateId.Where(x => x == item).FirstOrDefault();
                            if (id == null)
                            {
                                // Reads from the snapshot, so the document replaced is the one
                                // loaded before any changes in this call.
                                var NewData = OldImageList.Where(x => x.OtherText == item && !x.IsDeleted).FirstOrDefault();
                                if (NewData != null)
                                {
                                    NewData.IsDeleted = true;
                                    NewData.UpdatedBy = objModel.userCompanyID;
                                    NewData.UpdatedDate = DateTime.Now;
                                    _fileUpload.ReplaceOne(x => x._id == NewData._id, NewData);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                returnValue = new FileUpload();
            }
            return returnValue;
        }

        /// <summary>
        /// Soft-deletes every live record matching target, company and exact file type, and credits
        /// each size to the active feature counter (the lookup used by the create methods). It
        /// returns the records as now marked deleted. If anything throws partway, the records
        /// already processed stay deleted but an empty list is returned.
        /// </summary>
        public async Task<List<FileUpload>> DeleteFileUploadByTargetIdMaltiple(string targetId, string userCompanyID, string filetype)
        {
            List<FileUpload> retval = new List<FileUpload>();
            try
            {
                retval = await _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == targetId && m.UserCompanyID == userCompanyID && m.FileType == filetype).ToListAsync();
                if (retval != null)
                {
                    foreach (var item in retval)
                    {
                        item.UpdatedBy = userCompanyID;
                        item.UpdatedDate = DateTime.Now;
                        item.IsDeleted = true;
                        // Here the record is written before the counter, the reverse of
                        // DeleteFileUpload. A zero-size file still runs the lookups but subtracts
                        // nothing.
                        _fileUpload.ReplaceOne(m => m._id == item._id, item);

                        //update package data storage on delete
                        if (!string.IsNullOrEmpty(item.UserCompanyID))
                        {
                            var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == item.UserCompanyID).FirstOrDefault();
                            if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                            {
                                if (!string.IsNullOrEmpty(UserDetail.ParentID))
                                {
                                    var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID).FirstOrDefault();
                                    if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                    {
                                        // The feature record is read again for each file, so
                                        // credits accumulate. Example: files of 200 and 300
                                        // against 1500 give 1300, then 1000.
                                        UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - item.FileSize;
                                        UPFDetail.UpdatedDate = DateTime.Now;
                                        _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                    }
                                }
                                else
                                {
                                    var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id).FirstOrDefault();
                                    if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                    {
                                        UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - item.FileSize;
                                        UPFDetail.UpdatedDate = DateTime.Now;
                                        _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                    }
                                }
                            }

                        }

                    }
                }
            }
            catch (Exception)
            {
                retval = new List<FileUpload>();
            }
            return retval;
        }

        /// <summary>
        /// Inserts one link-only record per entry in YouTubeLinkList under the given company,
        /// target and type, without touching any storage counter. The ResponseModel reports
        /// "Success" only when every insert came back with an id.
        /// </summary>
        public ResponseModel SaveYouTubeLink(SaveYouTubeModel objModel)
        {
            ResponseModel objresponse = new ResponseModel();
            try
            {
                if (objModel != null)
                {
                    if (objModel.YouTubeLinkList != null && objModel.YouTubeLinkList.Count > 0)
                    {
                        // The input count is kept to compare against confirmed inserts. Example: 3
                        // links with 2 ids gives "Error" and "All Youtube Link is not saved.", but
                        // the 2 inserted records stay in the collection.
                        var cnt = objModel.YouTubeLinkList.Count();
                        List<FileUpload> responseModel = new List<FileUpload>();
                        foreach (var item in objModel.YouTubeLinkList)
                        {
                            FileUpload objFileUpload = new FileUpload();
                            objFileUpload._id = null;
                            objFileUpload.UserCompanyID = objModel.UserCompanyID;
                            objFileUpload.TargetID = objModel.TargetID;
                            objFileUpload.FileType = objModel.FileType;
                            objFileUpload.YouTubeLink = item;
                            objFileUpload.IsYouTubeLink = true;
                            objFileUpload.CreatedBy = objModel.UserCompanyID;
                            objFileUpload.UpdatedBy = objModel.UserCompanyID;
                            objFileUpload.CreatedDate = DateTime.Now;
                            objFileUpload.UpdatedDate = DateTime.Now;
                            objFileUpload.IsDeleted = false;
                            _fileUpload.InsertOne(objFileUpload);
                            if (!string.IsNullOrEmpty(objFileUpload._id))
                            {
                                responseModel.Add(objFileUpload);
                            }
                        }
                        if (responseModel != null && responseModel.Count > 0)
                        {
                            if (cnt == responseModel.Count)
                            {
                                objresponse.ResponseType = "Success";
                                objresponse.Message = "All Youtube Link is Saved Successfully.";
                            }
                            else
                            {
                                objresponse.ResponseType = "Error";
                                objresponse.Message = "All Youtube Link is not saved.";
                            }
                        }
                        else
                        {
                            objresponse.ResponseType = "Error";
                            objresponse.Message = "Youtube link is not saved.";
                        }
                    }
                    else
                    {
                        objresponse.ResponseType = "Error";
                        objresponse.Message = "Please Insert Youtube Link.";
                    }
                }
                else
                {
                    objresponse.ResponseType = "Error";
                    objresponse.Message = "Please Fill All Information.";
                }
            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller. Any links inserted before the
                // failure remain.
                objresponse.ResponseType = "Error";
                objresponse.Message = ex.Message;
            }
            return objresponse;
        }
        //for app 
        public List<FileUpload> AppCreateFileUpload(APPFileUploadModel model)
        {
            // Inserts one record per item, taking FileType from TargerType and TargetID from the
            // model, and ownership from each item. Every item with a company charges its size to
            // the active feature counter, with no positive-size check, unlike CreateFileUpload.
            // Items without a company are inserted but left out of the returned list. A failure
            // midway returns an empty list, while earlier inserts and charges remain.
            List<FileUpload> returnfiles = new List<FileUpload>();
            try
            {
                if (model != null)
                {
                    if (model.FileUploadList != null && model.FileUploadList.Count > 0)
                    {
                        foreach (var item in model.FileUploadList)
                        {
                            FileUpload objFileUpload = new FileUpload();
                            objFileUpload.UserCompanyID = item.UserCompanyID;
                            objFileUpload.FilePath = item.FilePath;
                            objFileUpload.FileName = item.FileName;
                            objFileUpload.OriginalFileName = item.OriginalFileName;
                            objFileUpload.FileSize = item.FileSize;
                            objFileUpload.FileExtension = item.FileExtension;
                            objFileUpload.DisplayOrder = item.DisplayOrder;
                            objFileUpload.ExternalLink = item.ExternalLink;
                            objFileUpload.OtherText = item.OtherText;
                            objFileUpload.Alt = item.Alt;
                            objFileUpload.FileType = model.TargerType;
                            objFileUpload.TargetID = model.TargetID;
                            objFileUpload.CreatedBy = item.UserCompanyID;
                            objFileUpload.CreatedDate = DateTime.Now;
                            objFileUpload.UpdatedBy = item.UserCompanyID;
                            objFileUpload.UpdatedDate = DateTime.Now;
                            objFileUpload.IsDeleted = false;
                            _fileUpload.InsertOne(objFileUpload);

                            // A record is considered saved only when the insert wrote an id back.
                            if (objFileUpload != null && !string.IsNullOrEmpty(objFileUpload._id))
                            {
                                if (!string.IsNullOrEmpty(objFileUpload.UserCompanyID))
                                {
                                    var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == objFileUpload.UserCompanyID).FirstOrDefault();
                                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                                    {
                                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                                        {
                                            var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID).FirstOrDefault();
                                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                            {
                                                UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed + objFileUpload.FileSize;
                                                UPFDetail.UpdatedDate = DateTime.Now;
                                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                            }
                                        }
                                        else
                                        {
                                            var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id).FirstOrDefault();
                                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                            {
                                                UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed + objFileUpload.FileSize;
                                                UPFDetail.UpdatedDate = DateTime.Now;
                                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                            }
                                        }
                                    }
                                    // Sits inside the company check, so the returned list can be
                                    // shorter than FileUploadList even though every item was
                                    // inserted.
                                    returnfiles.Add(objFileUpload);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                returnfiles = new List<FileUpload>();
            }
            return returnfiles;
        }
        /// <summary>
        /// Soft-deletes first and sets the result to true, then credits the active feature counter.
        /// If the counter step throws, the catch turns the result into false although the record is
        /// already deleted.
        /// </summary>
        public bool AppDeleteFileUpload(string id, string userCompanyID)
        {
            bool retval = false;
            try
            {
                FileUpload objFileUpload = _fileUpload.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objFileUpload != null)
                {
                    objFileUpload.UpdatedBy = userCompanyID;
                    objFileUpload.UpdatedDate = DateTime.Now;
                    objFileUpload.IsDeleted = true;
                    _fileUpload.ReplaceOne(m => m._id == objFileUpload._id, objFileUpload);
                    retval = true;
                    if (!string.IsNullOrEmpty(objFileUpload.UserCompanyID))
                    {
                        var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == objFileUpload.UserCompanyID).FirstOrDefault();
                        if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                        {
                            if (!string.IsNullOrEmpty(UserDetail.ParentID))
                            {
                                var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID).FirstOrDefault();
                                if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                {
                                    UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - objFileUpload.FileSize;
                                    UPFDetail.UpdatedDate = DateTime.Now;
                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                }
                            }
                            else
                            {
                                var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id).FirstOrDefault();
                                if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                                {
                                    UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - objFileUpload.FileSize;
                                    UPFDetail.UpdatedDate = DateTime.Now;
                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }
        #endregion
        #region Email SUpport
        /// <summary>
        /// Copies the DTO into a new record and inserts it without any storage accounting. A null
        /// DTO returns a blank record that was never saved; after an exception a blank record is
        /// returned as well.
        /// </summary>
        public FileUpload AppEmailCreateFileUpload(FileUploadDto objFile)
        {
            FileUpload retVal = new FileUpload();
            try
            {
                if (objFile != null)
                {
                    retVal.UserCompanyID = objFile.UserCompanyID;
                    retVal.FilePath = objFile.FilePath;
                    retVal.FileName = objFile.FileName;
                    retVal.OriginalFileName = objFile.OriginalFileName;
                    retVal.FileSize = objFile.FileSize;
                    retVal.FileExtension = objFile.FileExtension;
                    retVal.DisplayOrder = objFile.DisplayOrder;
                    retVal.ExternalLink = objFile.ExternalLink;
                    retVal.OtherText = objFile.OtherText;
                    retVal.Alt = objFile.Alt;
                    retVal.FileType = objFile.FileType;
                    retVal.TargetID = objFile.TargetID;
                    retVal.CreatedBy = objFile.UserCompanyID;
                    retVal.CreatedDate = DateTime.Now;
                    retVal.UpdatedBy = objFile.UserCompanyID;
                    retVal.UpdatedDate = DateTime.Now;
                    retVal.IsDeleted = false;
                    _fileUpload.InsertOne(retVal);
                }
            }
            catch (Exception)
            {
                retVal = new FileUpload();
            }
            return retVal;
        }
        /// <summary>
        /// Looks up by stored FileName across all companies. If several live records share the
        /// name, the first one returned wins, and null comes back when none match.
        /// </summary>
        public FileUpload AppGetFileDetailByFileName(string imageName)
        {
            FileUpload retVal = new FileUpload();
            try
            {
                retVal = _fileUpload.Find(x => x.IsDeleted == false && x.FileName == imageName).FirstOrDefault();
            }
            catch (Exception)
            {
                retVal = new FileUpload();
            }
            return retVal;
        }
        /// <summary>
        /// Looks up by id without any company scope. It returns null when nothing matches and a
        /// blank FileUpload when the query throws.
        /// </summary>
        public async Task<FileUpload> GetFileDetailByID(string ID)
        {
            FileUpload retVal = new FileUpload();
            try
            {
                FileUpload ObjDetails = await _fileUpload.Find(x => x.IsDeleted == false && x._id == ID).FirstOrDefaultAsync();
                retVal = ObjDetails;
            }
            catch (Exception)
            {
                retVal = new FileUpload();
            }
            return retVal;
        }
        #endregion
        #region Remove field from FIleUpload 
        /// <summary>
        /// The empty filter matches every document in the collection, and the update removes the
        /// IsDeleted field from each one. The success text is returned only when every matched
        /// document was modified; otherwise the result is an empty string.
        /// </summary>
        public string RemoveFileUploadTableFieldFromDateBase()
        {
            string retval = "";
            try
            {
                var filter = Builders<FileUpload>.Filter.Empty;
                var update = Builders<FileUpload>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _fileUpload.UpdateMany(filter, update);
                // Unsetting a field that is already absent does not count as a modification.
                // Example: 10 documents matched but only 7 had the field, so 7 were modified and
                // the method returns "".
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    retval = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                retval = ex.Message;
            }
            return retval;
        }
        #endregion
    }
}
