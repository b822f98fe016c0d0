/*
 * Manages article product segments stored in MongoDB. It reads segments with their attached files
 * and external links, creates them one at a time or in batches of default titles, updates them,
 * and soft-deletes them along with their attachments. Queries match only documents whose IsDeleted
 * is false, so removed records stay in the collections but drop out of reads. Most methods catch
 * every exception and return an empty object, an empty list or false, so a failure looks much like
 * a miss. Deletion also returns storage to the company's latest paid package and removes each
 * attachment's blob through RemovedBlobFileAsync.
 */
#region Namespace
using Microsoft.AspNetCore.Mvc;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Formats.Asn1;
using Microsoft.Extensions.Configuration;
using MongoDB.Driver.Linq;
using MongoDB.Bson;
using Newtonsoft.Json;
using System.Text.Json;
using System;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
#endregion

namespace IXVATO.API.Services
{
    /// <summary>
    /// Holds one collection handle for each entity it touches, plus configuration for blob storage.
    /// The constructor sets these handles once and nothing reassigns them.
    /// </summary>
    public class ArticleProductSegmentService
    {
        #region Declaration
        /// <summary>
        /// Segment documents. All create, update and delete operations in this class write here.
        /// </summary>
        private readonly IMongoCollection<ArticleProductSegment> _articleProductSegment;
        /// <summary>
        /// Company records. They are looked up by _id to attach as UserDetail and, during deletion,
        /// to read ParentID for the package lookup.
        /// </summary>
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        /// <summary>
        /// Attachment records. A segment's files are the ones whose TargetID equals the segment _id
        /// and whose lowercased FileType is articlesegmentimage, articlesegmentvideo or
        /// articlesegmentdocument.
        /// </summary>
        private readonly IMongoCollection<FileUpload> _fileUpload;
        /// <summary>
        /// Links are tied to a segment through ArticleSegmentID rather than TargetID.
        /// </summary>
        private readonly IMongoCollection<ExternalLink> _externalLink;
        /// <summary>
        /// Feature record of a package. Deletion decrements its DataStorageCountUsed as attachments
        /// are removed.
        /// </summary>
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        /// <summary>
        /// Packages are searched by company and PaymentStatus to find the feature record that
        /// should be credited.
        /// </summary>
        private readonly IMongoCollection<UserPackage> _userPackage;
        /// <summary>
        /// Read when a blob is removed, for the storage connection string and container name.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Gets a record only when blob removal throws.
        /// </summary>
        private readonly IMongoCollection<ErrorLog> _errorLog;
        #endregion

        #region Services
        /// <summary>
        /// Each instance builds its own MongoClient from the settings' connection string. Every
        /// collection name comes from the same settings object, so all of them live in one
        /// database.
        /// </summary>
        public ArticleProductSegmentService(ISTTDetailDatabaseSettings settings, IConfiguration configuration)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _articleProductSegment = database.GetCollection<ArticleProductSegment>(settings.ArticleProductSegmentCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _externalLink = database.GetCollection<ExternalLink>(settings.ExternalLinkCollectionName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _userPackage = database.GetCollection<UserPackage>(settings.UserPackageCollectionName);
            _errorLog = database.GetCollection<ErrorLog>(settings.ErrorLogCollectionName);
            _configuration = configuration;
        }
        #endregion

        #region Get Method
        /// <summary>
        /// Returns the live segments of one article for one company, oldest first by CreatedDate.
        /// </summary>
        public List<ArticleProductSegment> GetAllArticleProductSegment(string articleProductID, string userCompanyID)
        {
            List<ArticleProductSegment> retval = new List<ArticleProductSegment>();
            try
            {
                var filter = Builders<ArticleProductSegment>.Filter.Where(m => m.IsDeleted == false && m.ArticleID == articleProductID && m.UserCompanyID == userCompanyID);
                // Sorting happens in memory after ToList, so every matching document is loaded
                // before it is ordered.
                retval = _articleProductSegment.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                // An exception gives the same empty list as no matches, so callers cannot tell the
                // two apart.
                retval = new List<ArticleProductSegment>();
            }
            return retval;
        }

        /// <summary>
        /// Looks up a live segment by id alone, with no company condition.
        /// </summary>
        public ArticleProductSegment GetArticleProductSegmentByIDWithoutuserid(string id)
        {
            ArticleProductSegment retval = new ArticleProductSegment();
            try
            {
                // FirstOrDefault overwrites the initial empty object, so a miss returns null. An
                // exception instead returns a new empty segment, and callers need to handle both
                // results.
                retval = _articleProductSegment.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                retval = new ArticleProductSegment();
            }
            return retval;
        }

        /// <summary>
        /// Same lookup as GetArticleProductSegmentByIDWithoutuserid, but the segment's
        /// UserCompanyID must also match. A segment owned by another company therefore yields null.
        /// </summary>
        public ArticleProductSegment GetArticleProductSegmentByID(string id, string userCompanyID)
        {
            ArticleProductSegment retval = new ArticleProductSegment();
            try
            {
                retval = _articleProductSegment.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                retval = new ArticleProductSegment();
            }
            return retval;
        }

        /// <summary>
        /// Loads a live segment by id and fills its image, document, video and external link lists,
        /// each sorted oldest first.
        /// </summary>
        public ArticleProductSegment GetAllSegmentFileByID(string segmentid, string userCompanyID)
        {
            ArticleProductSegment retval = new ArticleProductSegment();
            try
            {
                // The segment is found through the LINQ queryable using only the deleted flag and
                // the id. The attachment filters below then use the company stored on the segment
                // itself.
                retval = _articleProductSegment.AsQueryable().Where(n => n.IsDeleted == false && n._id == segmentid).FirstOrDefault();
                // When no segment is found, null is returned and no attachment query runs.
                if (retval != null)
                {
                    // FileType is lowercased before the comparison, so a stored value in any
                    // letter case matches the lowercase literal.
                    var fileFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == segmentid && x.UserCompanyID == retval.UserCompanyID && x.FileType.ToLower() == "articlesegmentimage");
                    List<FileUpload> list = _fileUpload.Find(fileFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    // A list is assigned only when it is non-empty. A segment with no images
                    // leaves ArticleSegmentImage as the entity initialised it.
                    if (list != null && list.Count > 0)
                    {
                        retval.ArticleSegmentImage = list;
                    }
                    // This filter selects articlesegmentdocument files, which go into
                    // ArticleDocument.
                    var filevideoFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == segmentid && x.UserCompanyID == retval.UserCompanyID && x.FileType.ToLower() == "articlesegmentdocument");
                    List<FileUpload> documents = _fileUpload.Find(filevideoFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (documents != null && documents.Count > 0)
                    {
                        retval.ArticleDocument = documents;
                    }
                    // This filter selects articlesegmentvideo files, which go into ArticleVideo.
                    var filetutorialFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == segmentid && x.UserCompanyID == retval.UserCompanyID && x.FileType.ToLower() == "articlesegmentvideo");
                    List<FileUpload> videos = _fileUpload.Find(filetutorialFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (videos != null && videos.Count > 0)
                    {
                        retval.ArticleVideo = videos;
                    }
                    // External links match on ArticleSegmentID and company and have no file type.
                    var externallinkFilter = Builders<ExternalLink>.Filter.Where(x => x.IsDeleted == false && x.ArticleSegmentID == segmentid && x.UserCompanyID == retval.UserCompanyID);
                    List<ExternalLink> links = _externalLink.Find(externallinkFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (links != null && links.Count > 0)
                    {
                        retval.ArticleExternalLinkList = links;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the segment or attachment queries throws away the partial result
                // and returns an empty segment.
                retval = new ArticleProductSegment();
            }
            return retval;
        }
        /// <summary>
        /// Reports whether a segment title is already in use. Both sides go through ToLower, so the
        /// comparison ignores case. An exception returns true, so an error reads as a name clash.
        /// </summary>
        public bool CheckArticleProductSegmentName(string id, string segmentName, string userCompanyID)
        {
            bool retval = false;
            try
            {
                // With no id, the check covers every live segment of the company. For example,
                // "Intro" clashes with an existing "INTRO" in any of the company's articles.
                if (string.IsNullOrEmpty(id))
                {
                    var checkArticleName = _articleProductSegment.Find(x => x.Title.ToLower() == segmentName.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
                    if (checkArticleName != null)
                    {
                        retval = true;
                    }
                }
                else
                {
                    // With an id, that id is compared against ArticleID. The check then covers
                    // only segments of that one article, whatever their company.
                    var checkArticleName = _articleProductSegment.Find(x => x.Title.ToLower() == segmentName.ToLower() && x.ArticleID == id && x.IsDeleted == false).ToList();
                    if (checkArticleName != null && checkArticleName.Count > 0)
                    {
                        // The query already guarantees ArticleID equals id, so any returned item
                        // sets the result to true.
                        foreach (var item in checkArticleName)
                        {
                            if (item.ArticleID == id)
                            {
                                retval = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retval = true;
            }
            return retval;
        }
        #endregion

        #region Post Method
        /// <summary>
        /// Creates a segment under an existing live article product and takes the company from the
        /// product, not from the caller. If the product is missing, nothing is inserted and a new
        /// empty segment is returned.
        /// </summary>
        public ArticleProductSegment CreateArticleProductSegment(ArticleProductSegmentDto objArticleProductSegment)
        {
            ArticleProductSegment retval = new ArticleProductSegment();
            try
            {
                var ProductInfo = _articleProduct.Find(x => x._id == objArticleProductSegment.ArticleID && x.IsDeleted == false).FirstOrDefault();
                if (ProductInfo != null)
                {
                    if (ProductInfo.UserCompanyID != null)
                    {
                        // Overwrites the DTO's company, so UserCompanyID, CreatedBy and UpdatedBy
                        // below all follow the product's owner. When the product has no company,
                        // the DTO's own value is kept.
                        objArticleProductSegment.UserCompanyID = ProductInfo.UserCompanyID;
                        var userDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == ProductInfo.UserCompanyID).FirstOrDefault();
                        if (userDetail != null)
                        {
                            // The company record is attached to the segment object before it is
                            // inserted and returned.
                            retval.UserDetail = userDetail;
                        }
                    }
                    retval.Title = objArticleProductSegment.Title;
                    retval.UserCompanyID = objArticleProductSegment.UserCompanyID;
                    retval.ArticleID = objArticleProductSegment.ArticleID;
                    retval.Description = objArticleProductSegment.Description;
                    retval.IsArticleSegmentDisplay = objArticleProductSegment.IsArticleSegmentDisplay;
                    retval.IsArticleSegmentImageDisplay = objArticleProductSegment.IsArticleSegmentImageDisplay;
                    retval.IsArticleSegmentDescriptionDisplay = objArticleProductSegment.IsArticleSegmentDescriptionDisplay;
                    retval.IsArticleSegmentVideoDisplay = objArticleProductSegment.IsArticleSegmentVideoDisplay;
                    retval.IsArticleSegmentWebLinkDisplay = objArticleProductSegment.IsArticleSegmentWebLinkDisplay;
                    retval.IsArticleSegmentDocumentDisplay = objArticleProductSegment.IsArticleSegmentDocumentDisplay;
                    // Creator and updater are recorded as the company id, not as an individual
                    // user.
                    retval.CreatedBy = objArticleProductSegment.UserCompanyID;
                    // Both timestamps use local server time from DateTime.Now.
                    retval.CreatedDate = DateTime.Now;
                    retval.UpdatedBy = objArticleProductSegment.UserCompanyID;
                    retval.UpdatedDate = DateTime.Now;
                    retval.IsDeleted = false;
                    // Only the fields listed above are copied from the DTO. The same object that
                    // is inserted is returned to the caller.
                    _articleProductSegment.InsertOne(retval);
                }
            }
            catch (Exception ex)
            {
                retval = new ArticleProductSegment();
            }
            return retval;
        }

        /// <summary>
        /// Inserts a segment straight from an entity, with no check that its article exists. The
        /// company comes directly from the input. Apart from the exception path, this method always
        /// inserts.
        /// </summary>
        public ArticleProductSegment CreateProductSegment(ArticleProductSegment objArticleProductSegment)
        {
            ArticleProductSegment retval = new ArticleProductSegment();
            try
            {
                if (objArticleProductSegment.UserCompanyID != null)
                {
                    var userDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == objArticleProductSegment.UserCompanyID).FirstOrDefault();
                    if (userDetail != null)
                    {
                        retval.UserDetail = userDetail;
                    }
                }
                retval.Title = objArticleProductSegment.Title;
                retval.UserCompanyID = objArticleProductSegment.UserCompanyID;
                retval.ArticleID = objArticleProductSegment.ArticleID;
                retval.Description = objArticleProductSegment.Description;
                retval.IsArticleSegmentDisplay = objArticleProductSegment.IsArticleSegmentDisplay;
                retval.IsArticleSegmentImageDisplay = objArticleProductSegment.IsArticleSegmentImageDisplay;
                retval.IsArticleSegmentDescriptionDisplay = objArticleProductSegment.IsArticleSegmentDescriptionDisplay;
                retval.IsArticleSegmentVideoDisplay = objArticleProductSegment.IsArticleSegmentVideoDisplay;
                retval.IsArticleSegmentWebLinkDisplay = objArticleProductSegment.IsArticleSegmentWebLinkDisplay;
                retval.IsArticleSegmentDocumentDisplay = objArticleProductSegment.IsArticleSegmentDocumentDisplay;
                retval.CreatedBy = objArticleProductSegment.UserCompanyID;
                retval.CreatedDate = DateTime.Now;
                retval.UpdatedBy = objArticleProductSegment.UserCompanyID;
                retval.UpdatedDate = DateTime.Now;
                retval.IsDeleted = false;
                _articleProductSegment.InsertOne(retval);
            }
            catch (Exception ex)
            {
                retval = new ArticleProductSegment();
            }
            return retval;
        }
        /// <summary>
        /// Creates one segment per title for an article, with every display flag off, so nothing is
        /// shown until the flags are turned on. If the article id, the company id or the title list
        /// is empty, nothing is created. A null titleList throws on Count and is caught, which
        /// gives an empty list.
        /// </summary>
        public List<ArticleProductSegment> GenerateDefaultSegments(string articleId, List<string> titleList, string userCompanyID)
        {
            List<ArticleProductSegment> retval = new List<ArticleProductSegment>();
            try
            {
                if (!string.IsNullOrEmpty(articleId) && !string.IsNullOrEmpty(userCompanyID) && titleList.Count > 0)
                {
                    // The company is read once, and the same UserDetail instance is attached to
                    // every new segment.
                    var userdetail = _userCompany.Find(m => m.IsDeleted == false && m._id == userCompanyID).FirstOrDefault();
                    foreach (var item in titleList)
                    {
                        ArticleProductSegment tempSegment = new ArticleProductSegment();
                        if (userdetail != null)
                        {
                            tempSegment.UserDetail = userdetail;
                        }
                        tempSegment._id = null;
                        tempSegment.Title = item;
                        tempSegment.UserCompanyID = userCompanyID;
                        tempSegment.ArticleID = articleId;
                        tempSegment.IsArticleSegmentDisplay = false;
                        tempSegment.IsArticleSegmentImageDisplay = false;
                        tempSegment.IsArticleSegmentDescriptionDisplay = false;
                        tempSegment.IsArticleSegmentVideoDisplay = false;
                        tempSegment.IsArticleSegmentWebLinkDisplay = false;
                        tempSegment.IsArticleSegmentDocumentDisplay = false;
                        tempSegment.CreatedBy = userCompanyID;
                        tempSegment.CreatedDate = DateTime.Now;
                        tempSegment.UpdatedBy = userCompanyID;
                        tempSegment.UpdatedDate = DateTime.Now;
                        tempSegment.IsDeleted = false;
                        // Inserts run one at a time. If one throws, the segments already inserted
                        // stay in the database, but the caller still gets an empty list.
                        _articleProductSegment.InsertOne(tempSegment);
                        retval.Add(tempSegment);
                    }
                }
            }
            catch (Exception ex)
            {
                retval = new List<ArticleProductSegment>();
            }
            return retval;
        }

        /// <summary>
        /// Same batch creation as GenerateDefaultSegments, except that every display flag starts
        /// true. The segment and all of its sections are therefore shown from creation.
        /// </summary>
        public List<ArticleProductSegment> WebGenerateDefaultSegments(string articleId, List<string> titleList, string userCompanyID)
        {
            List<ArticleProductSegment> retval = new List<ArticleProductSegment>();
            try
            {
                if (!string.IsNullOrEmpty(articleId) && !string.IsNullOrEmpty(userCompanyID) && titleList.Count > 0)
                {
                    var userDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == userCompanyID).FirstOrDefault();
                    foreach (var item in titleList)
                    {
                        ArticleProductSegment tempSegment = new ArticleProductSegment();
                        if (userDetail != null)
                        {
                            tempSegment.UserDetail = userDetail;
                        }
                        tempSegment._id = null;
                        tempSegment.Title = item;
                        tempSegment.UserCompanyID = userCompanyID;
                        tempSegment.ArticleID = articleId;
                        tempSegment.IsArticleSegmentDisplay = true;
                        tempSegment.IsArticleSegmentImageDisplay = true;
                        tempSegment.IsArticleSegmentDescriptionDisplay =  true;
                        tempSegment.IsArticleSegmentVideoDisplay = true;
                        tempSegment.IsArticleSegmentWebLinkDisplay = true;
                        tempSegment.IsArticleSegmentDocumentDisplay = true;
                        tempSegment.CreatedBy = userCompanyID;
                        tempSegment.CreatedDate = DateTime.Now;
                        tempSegment.UpdatedBy = userCompanyID;
                        tempSegment.UpdatedDate = DateTime.Now;
                        // As in the other batch, a failure partway through the loop keeps the
                        // earlier inserts but returns an empty list.
                        _articleProductSegment.InsertOne(tempSegment);
                        retval.Add(tempSegment);
                    }
                }
            }
            catch (Exception ex)
            {
                retval = new List<ArticleProductSegment>();
            }
            return retval;
        }
        #endregion

        #region Put Method
        /// <summary>
        /// Replaces the whole stored segment with the caller's object, keeping only CreatedBy and
        /// CreatedDate from the stored copy. Any field the caller leaves unset is written with that
        /// unset value.
        /// </summary>
        public ArticleProductSegment UpdateArticleProductSegment(ArticleProductSegment objArticleProductSegment)
        {
            ArticleProductSegment retval = new ArticleProductSegment();
            try
            {
                // The stored copy is read only to confirm the segment is live and to recover its
                // creation audit fields. A missing or deleted id returns an empty segment and
                // writes nothing.
                ArticleProductSegment objAttr = _articleProductSegment.Find(m => m.IsDeleted == false && m._id == objArticleProductSegment._id).FirstOrDefault();
                if (objAttr != null)
                {
                    if (objArticleProductSegment.UserCompanyID != null)
                    {
                        var userDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == objArticleProductSegment.UserCompanyID).FirstOrDefault();
                        if (userDetail != null)
                        {
                            objArticleProductSegment.UserDetail = userDetail;
                        }
                    }
                    // UpdatedBy follows the incoming UserCompanyID, which can differ from the
                    // company already stored.
                    objArticleProductSegment.UpdatedBy = objArticleProductSegment.UserCompanyID;
                    objArticleProductSegment.UpdatedDate = DateTime.Now;
                    objArticleProductSegment.IsDeleted = false;
                    objArticleProductSegment.CreatedBy = objAttr.CreatedBy;
                    objArticleProductSegment.CreatedDate = objAttr.CreatedDate;
                    // ReplaceOne matches on _id alone, so the write itself does not recheck
                    // IsDeleted.
                    _articleProductSegment.ReplaceOne(m => m._id == objArticleProductSegment._id, objArticleProductSegment);
                    retval = objArticleProductSegment;
                }
            }
            catch (Exception ex)
            {
                retval = new ArticleProductSegment();
            }
            return retval;
        }

        /// <summary>
        /// Changes only the title. It loads the stored document, updates Title and the audit
        /// fields, and writes the whole document back. Other fields keep their stored values,
        /// unlike in UpdateArticleProductSegment.
        /// </summary>
        public ArticleProductSegment UpdateArticleProductSegmentName(ArticleProductSegmentDto objArticleProductSegment)
        {
            ArticleProductSegment retval = new ArticleProductSegment();
            try
            {
                ArticleProductSegment objAttr = _articleProductSegment.Find(m => m.IsDeleted == false && m._id == objArticleProductSegment._id).FirstOrDefault();
                if (objAttr != null)
                {
                    if (objArticleProductSegment.UserCompanyID != null)
                    {
                        var userDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == objArticleProductSegment.UserCompanyID).FirstOrDefault();
                        if (userDetail != null)
                        {
                            // UserDetail is refreshed from the company named in the DTO.
                            objAttr.UserDetail = userDetail;
                        }
                    }
                    objAttr.Title = objArticleProductSegment.Title;
                    objAttr.UpdatedBy = objArticleProductSegment.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;
                    _articleProductSegment.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    retval = objAttr;
                }
            }
            catch (Exception ex)
            {
                retval = new ArticleProductSegment();
            }
            return retval;
        }

        /// <summary>
        /// Updates Description and its display flag together on the stored copy, leaving the other
        /// fields as stored.
        /// </summary>
        public ArticleProductSegment UpdateArticleProductSegmentDescription(ArticleProductSegmentDto objArticleProductSegment)
        {
            ArticleProductSegment retval = new ArticleProductSegment();
            try
            {
                ArticleProductSegment objAttr = _articleProductSegment.Find(m => m.IsDeleted == false && m._id == objArticleProductSegment._id).FirstOrDefault();
                if (objAttr != null)
                {
                    if (objArticleProductSegment.UserCompanyID != null)
                    {
                        var userDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == objArticleProductSegment.UserCompanyID).FirstOrDefault();
                        if (userDetail != null)
                        {
                            objAttr.UserDetail = userDetail;
                        }
                    }
                    objAttr.Description = objArticleProductSegment.Description;
                    objAttr.IsArticleSegmentDescriptionDisplay = objArticleProductSegment.IsArticleSegmentDescriptionDisplay;
                    objAttr.UpdatedBy = objArticleProductSegment.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;
                    // These self-assignments leave the creation fields as they were loaded.
                    objAttr.CreatedBy = objAttr.CreatedBy;
                    objAttr.CreatedDate = objAttr.CreatedDate;
                    _articleProductSegment.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    retval = objAttr;
                }
            }
            catch (Exception ex)
            {
                retval = new ArticleProductSegment();
            }
            return retval;
        }

        /// <summary>
        /// Sets one display flag chosen by type, compared case-insensitively. The accepted types
        /// are segment, segmentimage, segmentdescription, segmentvideo, segmentdocument and
        /// segmentexternallink. There is no try/catch, so database errors reach the caller. Returns
        /// false when any string argument is empty or no live segment of that company matches.
        /// </summary>
        public bool UpdateDisplaySetting(string id, string userCompanyID,string type, bool isPublish)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID) && !string.IsNullOrEmpty(type))
            {
                var objSegmentDetail = _articleProductSegment.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objSegmentDetail != null)
                {
                    if(type.ToLower() == "segment")
                    {
                        objSegmentDetail.IsArticleSegmentDisplay = isPublish;
                    }else if(type.ToLower() == "segmentimage")
                    {
                        objSegmentDetail.IsArticleSegmentImageDisplay = isPublish;
                    }else if (type.ToLower() == "segmentdescription")
                    {
                        objSegmentDetail.IsArticleSegmentDescriptionDisplay = isPublish;
                    }
                    else if (type.ToLower() == "segmentvideo")
                    {
                        objSegmentDetail.IsArticleSegmentVideoDisplay = isPublish;
                    }
                    else if (type.ToLower() == "segmentdocument")
                    {
                        objSegmentDetail.IsArticleSegmentDocumentDisplay = isPublish;
                    }
                    else if (type.ToLower() == "segmentexternallink")
                    {
                        objSegmentDetail.IsArticleSegmentWebLinkDisplay = isPublish;
                    }
                    // An unrecognised type changes no flag, but it still updates the audit fields,
                    // writes the document and returns true.
                    objSegmentDetail.UpdatedBy = userCompanyID;
                    objSegmentDetail.UpdatedDate = DateTime.Now;
                    objSegmentDetail.IsDeleted = false;
                    _articleProductSegment.ReplaceOne(m => m._id == objSegmentDetail._id, objSegmentDetail);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Delete Method
        /// <summary>
        /// Soft-deletes a segment together with its images, videos, documents and external links.
        /// It returns each file's size to the package's storage counter and removes the backing
        /// blobs. Returns true only when the company, a paid package's feature record and the
        /// segment are all found and no step throws. Any exception gives false.
        /// </summary>
        public async Task<bool> DeleteArticleProductSegment(string id, string userCompanyID)
        {
            bool retval = false;
            try
            {
                // An empty company id returns false before any query runs.
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    var UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        var UPFDetail = new UserPackageFeature();
                        // Storage is credited to the parent account when the company has a
                        // ParentID, and to the company itself otherwise.
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            // Only packages whose PaymentStatus is exactly "Paid" count, and the
                            // most recently created one is chosen.
                            var userPackages = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID && x.PaymentStatus == "Paid").ToListAsync();
                            if (userPackages.Count() > 0)
                            {
                                var userPackageDetail = userPackages.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    // FirstOrDefault can set UPFDetail to null, which the check
                                    // below handles.
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }
                        }
                        else
                        {
                            var userPackages = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id && x.PaymentStatus == "Paid").ToListAsync();
                            if (userPackages.Count() > 0)
                            {
                                var userPackageDetail = userPackages.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }
                        }
                        // Without a feature record that has an id, nothing is deleted and the
                        // method returns false.
                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                        {
                            // The segment must belong to userCompanyID. If it is not found, retval
                            // stays false and nothing changes.
                            ArticleProductSegment objAttr = _articleProductSegment.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                            if (objAttr != null)
                            {

                                // Attachments match on TargetID and the lowercased file type.
                                var imagefilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objAttr._id && x.FileType.ToLower() == "articlesegmentimage");
                                List<FileUpload> images = _fileUpload.Find(imagefilter).ToList().OrderBy(x => x.CreatedDate).ToList();

                                if (images != null && images.Count > 0)
                                {
                                    foreach (var image in images)
                                    {
                                        // Each file with a positive size lowers the counter, and
                                        // the feature record is rewritten right away. A failure
                                        // partway through leaves the counter reduced only by the
                                        // files already handled. For example, 5000 used, then an
                                        // image of 1200 and a video of 3000, leaves 800.
                                        if (image.FileSize > 0)
                                        {
                                           UPFDetail.DataStorageCountUsed -= image.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        
                                        // The file record is marked deleted before its blob is
                                        // removed. RemovedBlobFileAsync logs its own failures and
                                        // returns false, and that result is ignored, so the loop
                                        // continues.
                                        image.IsDeleted = true;
                                        image.UpdatedBy = userCompanyID;
                                        image.UpdatedDate = DateTime.Now;
                                        _fileUpload.ReplaceOne(x => x._id == image._id, image);
                                        if (!string.IsNullOrEmpty(image.FilePath))
                                        {
                                            await RemovedBlobFileAsync(image.FilePath);
                                        }
                                    }
                                }
                                // Videos go through the same sequence as images: decrement, soft
                                // delete, then blob removal.
                                var filevideoFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objAttr._id && x.FileType.ToLower() == "articlesegmentvideo");
                                List<FileUpload> videos = _fileUpload.Find(filevideoFilter).ToList().OrderBy(x => x.CreatedDate).ToList();

                                if (videos != null && videos.Count > 0)
                                {
                                    foreach (var video in videos)
                                    {
                                        if (video.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed -= video.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        video.IsDeleted = true;
                                        video.UpdatedBy = userCompanyID;
                                        video.UpdatedDate = DateTime.Now;
                                        _fileUpload.ReplaceOne(x => x._id == video._id, video);
                                        if (!string.IsNullOrEmpty(video.FilePath))
                                        {
                                            await RemovedBlobFileAsync(video.FilePath);
                                        }
                                    }
                                }

                                // Documents go through the same sequence, crediting storage and
                                // removing their blobs.
                                var filedocumentFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objAttr._id && x.FileType.ToLower() == "articlesegmentdocument");
                                List<FileUpload> tutorials = _fileUpload.Find(filedocumentFilter).ToList().OrderBy(x => x.CreatedDate).ToList();

                                if (tutorials != null && tutorials.Count > 0)
                                {
                                    foreach (var Document in tutorials)
                                    {
                                        if (Document.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed -= Document.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        Document.IsDeleted = true;
                                        Document.UpdatedBy = userCompanyID;
                                        Document.UpdatedDate = DateTime.Now;
                                        _fileUpload.ReplaceOne(x => x._id == Document._id, Document);
                                        if (!string.IsNullOrEmpty(Document.FilePath))
                                        {
                                            await RemovedBlobFileAsync(Document.FilePath);
                                        }
                                    }
                                }
                                // External links have no stored file, so they are only
                                // soft-deleted and do not affect the storage counter.
                                var externalLinkFilter = Builders<ExternalLink>.Filter.Where(x => x.ArticleSegmentID == objAttr._id && x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                                List<ExternalLink> externalLinks = _externalLink.Find(externalLinkFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (externalLinks != null && externalLinks.Count > 0)
                                {
                                    foreach (var Link in externalLinks)
                                    {
                                        Link.IsDeleted = true;
                                        Link.UpdatedBy = userCompanyID;
                                        Link.UpdatedDate = DateTime.Now;
                                        _externalLink.ReplaceOne(x => x._id == Link._id, Link);
                                    }
                                }
                                // The segment itself is marked deleted last, after all of its
                                // attachments.
                                objAttr.UpdatedBy = userCompanyID;
                                objAttr.UpdatedDate = DateTime.Now;
                                objAttr.IsDeleted = true;
                                _articleProductSegment.ReplaceOne(m => m._id == objAttr._id, objAttr);
                                retval = true;
                            }
                        }
                        else
                        {
                            retval = false;
                        }
                    }
                    else
                    {
                        retval = false;
                    }
                }
                else
                {
                    retval = false;
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }
        #endregion

        #region Attachment
        /// <summary>
        /// Deletes the named blob from the configured container. Returns true once the attempt
        /// finishes, whether or not the blob existed. An empty name returns false without touching
        /// storage. Any exception is recorded in the ErrorLog collection and also gives false.
        /// </summary>
        public async Task<bool> RemovedBlobFileAsync(string fileName)
        {
            bool retval = false;
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    // The connection string and container name are read on each call from the
                    // BlobStorage configuration section.
                    string storageConnectionString = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(storageConnectionString);
                    CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                    string container_name = _configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    CloudBlobContainer container = blobClient.GetContainerReference(container_name);
                    // The given name, a stored FilePath when called from deletion, is used
                    // directly as the blob name in the container.
                    var blob = container.GetBlobReference(fileName);
                    if (blob != null)
                    {
                        var result = await blob.DeleteIfExistsAsync();
                    }
                    retval = true;
                }
            }
            catch (Exception ex)
            {
                var errorlog = new ErrorLog();
                errorlog.UpdatedBy = "";
                errorlog.UpdatedDate = DateTime.Now;
                errorlog.CreatedDate = DateTime.Now;
                // Only the exception message is kept, not the stack trace.
                errorlog.FullDescription = ex.Message.ToString();
                errorlog.ShortDescription = "Removed BlobFile Async Error Usercompany";
                _errorLog.InsertOne(errorlog);
                retval = false;
            }
            return retval;
        }
        #endregion
    }
}
