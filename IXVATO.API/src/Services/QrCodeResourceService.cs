/*
 * Stores and looks up a company's QR code records in MongoDB, and for dynamic codes pairs each
 * record with a random short code saved in a separate ShortUrl collection. The constructor opens
 * the database from the injected settings and binds each collection field. The readers filter by
 * company, target and the soft-delete flag. The two dynamic create paths run in opposite orders:
 * CreateQrCodestring makes the short URL from the target ID before inserting the record, while
 * CreateQrCodestringproduct inserts first so that the record's own _id can go into the long URL,
 * then updates the record with the code. Both then add one to a usage counter on the active
 * package feature of the company or its parent, and nearly every public method turns any exception
 * into a new, empty result.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Configuration;
using static System.Net.WebRequestMethods;
using System.Linq.Expressions;
using System.Web;
using MongoDB.Bson.Serialization.Options;
using System.Security.Cryptography;
namespace IXVATO.API.Services
{
    public partial class QrCodeResourceService : IQrCodeResourceService
    {
        private readonly IMongoCollection<QRCodeScanHistory> _qrCodeScan;
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        private readonly IMongoCollection<AttributeValueMapping> _attributeValueMap;
        private readonly IMongoCollection<QrCodeExternalLink> _qrCodeExternalLink;
        private readonly IMongoCollection<Category> _category;
        private readonly IMongoCollection<GenericListing> _genericListing;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        private readonly IMongoCollection<Vendor> _vendor;
        private readonly IMongoCollection<QrcodeBatchNumber> _qrcodebatchnumber;
        private readonly IMongoCollection<FileUpload> _fileUpload;
        private readonly IMapper _mapper;
        private readonly IMongoCollection<UserPackage> _userPackage;
        private readonly IMongoCollection<ErrorLog> _errorLog;
        /// <summary>
        /// Supplies the ShortUrl generator settings (letters, digits, length) and the ForntUrl
        /// section, whose DomainName and base URL values are copied onto each ShortUrl.
        /// </summary>
        private readonly IConfiguration Configuration;
        private readonly IMongoCollection<ShortUrl> _shorturl;


        /// <summary>
        /// Each service instance creates its own MongoClient from settings.ConnectionString and
        /// resolves every collection by a name taken from settings, so a collection rename is a
        /// settings change rather than a code change.
        /// </summary>
        public QrCodeResourceService(ISTTDetailDatabaseSettings settings, IMapper mapper, IConfiguration _configuration)
        {
            MongoClient client = new MongoClient(settings.ConnectionString);
            IMongoDatabase database = client.GetDatabase(settings.DatabaseName);
            _qrCodeScan = database.GetCollection<QRCodeScanHistory>(settings.QRCodeScanHistoryCollectionName);
            _qrCodeResource = database.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            _articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _attributeValueMap = database.GetCollection<AttributeValueMapping>(settings.AttributeValueMappingCollectionName);
            _qrCodeExternalLink = database.GetCollection<QrCodeExternalLink>(settings.QrCodeExternalLinkCollectionName);
            _category = database.GetCollection<Category>(settings.CategoryCollectionName);
            _genericListing = database.GetCollection<GenericListing>(settings.GenericListingCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _vendor = database.GetCollection<Vendor>(settings.VendorCollectionName);
            _qrcodebatchnumber = database.GetCollection<QrcodeBatchNumber>(settings.QrcodeBatchNumber);
            _userPackage = database.GetCollection<UserPackage>(settings.UserPackageCollectionName);
            _fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _errorLog = database.GetCollection<ErrorLog>(settings.ErrorLogCollectionName);
            _mapper = mapper;
            Configuration = _configuration;
            _shorturl = database.GetCollection<ShortUrl>(settings.ShortUrlCollectionName);

        }
        #region QRCodeResource

        /// <summary>
        /// Returns every non-deleted record of the company. An exception during the query also
        /// yields an empty list, so a caller cannot tell a failed query from a company with no
        /// codes.
        /// </summary>
        public List<QrCodeResource> GetAllQrCodeResource(string userCompanyID)
        {
            List<QrCodeResource> retval = new List<QrCodeResource>();
            try
            {
                retval = _qrCodeResource.Find(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false).ToList();
            }
            catch (Exception ex)
            {
                retval = new List<QrCodeResource>();
            }
            return retval;
        }
        /// <summary>
        /// A match needs the id, the company and IsDeleted false, so a record of another company is
        /// not returned even when the id is right. No match gives null from FirstOrDefault, but a
        /// thrown query gives a new blank QrCodeResource, so callers must handle both.
        /// </summary>
        public QrCodeResource GetQrCodeResourceByID(string id, string userCompanyID)
        {
            QrCodeResource retval = new QrCodeResource();
            try
            {
                retval = _qrCodeResource.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception ex)
            {
                retval = new QrCodeResource();
            }
            return retval;
        }
        /// <summary>
        /// A record matches when targetId equals either TargetID or MainTargetID. TargetType is
        /// lower-cased on both sides, so "ArticleQrCode" and "articleqrcode" match. When several
        /// records share the target, only the first one found is returned.
        /// </summary>
        public QrCodeResource GetQrCodeResourceByTargetId(string targetId, string targetType, string userCompanyID)
        {
            QrCodeResource retval = new QrCodeResource();
            try
            {
                retval = _qrCodeResource.Find(x => (x.TargetID == targetId || x.MainTargetID == targetId) && x.TargetType.ToLower() == targetType.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception ex)
            {
                retval = new QrCodeResource();
            }
            return retval;
        }
        /// <summary>
        /// Uses the same match as GetQrCodeResourceByTargetId, narrowed to the plain record:
        /// VendorId empty or null, no Manufacturedate, no Expirydate, and Batchnumber null or
        /// empty. A record with any one of these set, for example only a batch number "B1", is
        /// skipped.
        /// </summary>
        public QrCodeResource GetQrCodeResourceByTargetIdAllnull(string targetId, string targetType, string userCompanyID)
        {
            QrCodeResource retval = new QrCodeResource();
            try
            {
                retval = _qrCodeResource.Find(x => (x.TargetID == targetId || x.MainTargetID == targetId) && x.TargetType.ToLower() == targetType.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false &&( x.VendorId=="" || x.VendorId==null) && x.Manufacturedate == null && x.Expirydate == null && (x.Batchnumber == null || x.Batchnumber == "")).FirstOrDefault();
            }
            catch (Exception ex)
            {
                retval = new QrCodeResource();
            }
            return retval;
        }
        /// <summary>
        /// Inserts a minimal record with a fixed CodeString literal instead of a generated short
        /// code. The company ID fills both CreatedBy and UpdatedBy.
        /// </summary>
        public QrCodeResource CreateQrCodeResource(QrCodeResourceDto objQrCodeResource)
        {
            QrCodeResource retval = new QrCodeResource();
            try
            {
                retval.UserCompanyID = objQrCodeResource.UserCompanyID;
                retval.TargetType = objQrCodeResource.TargetType;
                retval.TargetID = objQrCodeResource.TargetID;
                retval.CodeString = "https://app-dev.example/";
                retval.CreatedBy = objQrCodeResource.UserCompanyID;
                retval.CreatedDate = DateTime.Now;
                retval.UpdatedBy = objQrCodeResource.UserCompanyID;
                retval.UpdatedDate = DateTime.Now;
                retval.IsDeleted = false;
                _qrCodeResource.InsertOne(retval);

            }
            catch (Exception ex)
            {
                retval = new QrCodeResource();
            }
            return retval;
        }
        public ShortUrl Createshorturl(ShortUrl request, string Userid)
        {
            // If the length setting is missing, Convert.ToInt32 of null gives 0, so the loop below
            // adds nothing and the code is empty.
            string letters = Configuration.GetSection("ShortUrl").GetSection("letters").Value;
            string digits = Configuration.GetSection("ShortUrl").GetSection("digits").Value;
            int length = Convert.ToInt32(Configuration.GetSection("ShortUrl").GetSection("length").Value);
            var codeBuilder = new StringBuilder();

            // Generate alternating letters and digits
            for (int i = 0; i < length; i++)
            {
                // For example, letters "ab", digits "12" and length 4 can give "a1b2" or "b2a1"
                // but never "1a2b". Each pick comes from RandomNumberGenerator.GetInt32, which is
                // uniform over 0 to Length-1.
                if (i % 2 == 0)
                {
                    codeBuilder.Append(letters[RandomNumberGenerator.GetInt32(letters.Length)]);
                }
                else
                {
                    codeBuilder.Append(digits[RandomNumberGenerator.GetInt32(digits.Length)]);
                }
            }
            // The code is checked only once against existing Shortguid values. On a clash the
            // method throws instead of drawing again, and the callers' catch blocks turn that into
            // an empty QrCodeResource.
            var exsits = _shorturl.Find(x => x.Shortguid == codeBuilder.ToString()).FirstOrDefault();
            if (exsits != null)
            {
                throw new Exception("Short Url Allready Created");
            }
            // The same request object is stamped, given the code, inserted and returned, so the
            // caller's ShortUrl instance and the return value are one object.
            request.CreatedDate = DateTime.Now;
            request.UpdatedDate = DateTime.Now;
            request.CreatedBy = Userid;
            request.UpdatedBy = Userid;
            request.Shortguid = codeBuilder.ToString();
            request.IsDeleted = false;
            _shorturl.InsertOne(request);
            return request;
        }
        /// <summary>
        /// The short URL is made first and keyed on TargetID, then the company is looked up. The
        /// record is inserted only if the short URL came back with both an _id and a Shortguid. If
        /// TargetType is neither article type, the short URL is still created, with empty Render
        /// and Maptarget.
        /// </summary>
        public QrCodeResource CreateQrCodestring(QrCodeResourceDto objQrCodeResource)
        {
            QrCodeResource retval = new QrCodeResource();
            try
            {
                // DomainName is copied onto ShortUrl.DomainName, and the second setting is the
                // prefix that LongUrl is built on.
                string sidefullurl = Configuration.GetSection("ForntUrl").GetSection("DomainName").Value;
                string sttfullurl = Configuration.GetSection("ForntUrl").GetSection("IXVATOUrl").Value;
                string renderOld = "";
                string maptargetold = "";
                string longUrl = "";

                // The TargetType comparisons ignore case. Any other type leaves longUrl empty, so
                // the ShortUrl's LongUrl is just the IXVATOUrl base.
                if (!string.IsNullOrEmpty(objQrCodeResource.TargetType))
                {
                    if (objQrCodeResource.TargetType.ToLower() == "articleqrcode")
                    {
                        // This is for the article itself qrcode.
                        renderOld = "details";
                        maptargetold = "article";
                        // For example, TargetID "t1" gives
                        // "productdetails?mapId=t1&render=details&maptarget=article". That string
                        // becomes UrlParameters, and with the base URL setting in front it becomes
                        // LongUrl.
                        longUrl = "productdetails?mapId=" + objQrCodeResource.TargetID + "&render=" + renderOld + "&maptarget=" + maptargetold;
                    }
                    else if (objQrCodeResource.TargetType.ToLower() == "articleqrcodeattributes")
                    {
                        //This is for the article combination.
                        renderOld = "Combination";
                        maptargetold = "article";
                        // Differs from the article branch only in render=Combination, which marks
                        // a code for an article combination rather than the article itself.
                        longUrl = "productdetails?mapId=" + objQrCodeResource.TargetID + "&render=" + renderOld + "&maptarget=" + maptargetold;
                    }
                }
                ShortUrl request = new ShortUrl()
                {
                    DomainName = sidefullurl,
                    MapId = objQrCodeResource.TargetID,
                    Render = renderOld,
                    Maptarget = maptargetold,
                    LongUrl = sttfullurl + longUrl,
                    UrlParameters = longUrl
                };
                // The company ID is passed as the user, so CreatedBy and UpdatedBy on the short
                // URL hold the company, not a person.
                var shorturl = Createshorturl(request, objQrCodeResource.UserCompanyID);
                // The company must exist and not be deleted for UserCompanyID and UserDetail to be
                // set. Otherwise the record is saved without them and the usage counter further
                // down is skipped.
                if (!string.IsNullOrEmpty(objQrCodeResource.UserCompanyID))
                {
                    var companyDetail = _userCompany.Find(m => m._id == objQrCodeResource.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (companyDetail != null)
                    {
                        retval.UserCompanyID = companyDetail._id;
                        retval.UserDetail = companyDetail;
                    }
                }
                if (shorturl != null && !string.IsNullOrEmpty(shorturl._id) && !string.IsNullOrEmpty(shorturl.Shortguid))
                {
                    retval.TargetType = objQrCodeResource.TargetType;
                    retval.TargetID = objQrCodeResource.TargetID;
                    retval.MainTargetType = objQrCodeResource.MainTargetType;
                    retval.MainTargetID = objQrCodeResource.MainTargetID;
                    // CodeString holds only the short code, not a full URL; the domain and the
                    // long URL live on the ShortUrl document.
                    retval.CodeString = shorturl.Shortguid;
                    retval.CreatedBy = objQrCodeResource.UserCompanyID;
                    retval.CreatedDate = DateTime.Now;
                    retval.UpdatedBy = objQrCodeResource.UserCompanyID;
                    retval.UpdatedDate = DateTime.Now;
                    retval.IsDeleted = false;
                    retval.Manufacturedate = objQrCodeResource.Manufacturedate != null ? objQrCodeResource.Manufacturedate : null;
                    // New records start as non-duplicates, which GetQrCodeString relies on when it
                    // picks a record by target.
                    retval.isDuplicate = false;
                    retval.EnableEWarranty = objQrCodeResource.EnableEWarranty;
                    retval.VendorId = objQrCodeResource.VendorId;
                    // VendorDetail is embedded only when the vendor exists and is not deleted;
                    // VendorId is stored either way.
                    if (!string.IsNullOrEmpty(objQrCodeResource.VendorId))
                    {
                        var vendor = _vendor.Find(x => x._id == objQrCodeResource.VendorId && x.IsDeleted == false).FirstOrDefault();
                        if (vendor != null)
                        {
                            retval.VendorDetail = vendor;
                        }
                    }
                    retval.Batchnumber = objQrCodeResource.Batchnumber;
                    _qrCodeResource.InsertOne(retval);
                    // The counter belongs to the parent company's package feature when
                    // UserDetail.ParentID is set, and to the company's own otherwise. Only the
                    // first active, non-deleted feature found is updated.
                    if (retval != null && !string.IsNullOrEmpty(retval._id) && !string.IsNullOrEmpty(retval.UserCompanyID) && retval.UserDetail != null)
                    {
                        if (!string.IsNullOrEmpty(retval.UserDetail.ParentID))
                        {
                            var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == retval.UserDetail.ParentID).FirstOrDefault();
                            if (  UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                            {
                                // The count is read, incremented in memory and written back by
                                // replacing the whole document.
                                UPFDetail.APDynamicQrCodeCountUsed += 1;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }
                        }
                        else
                        {
                            var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == retval.UserCompanyID).FirstOrDefault();
                            if ( UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                            {
                                UPFDetail.APDynamicQrCodeCountUsed += 1;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retval = new QrCodeResource();
            }
            return retval;
        }
        /// <summary>
        /// Inserts the record first so that it has an _id, then uses that _id, not TargetID, as
        /// mapId in the long URL, and stores the code with a ReplaceOne. Unlike CreateQrCodestring,
        /// this path also sets Expirydate and IsPublished.
        /// </summary>
        public QrCodeResource CreateQrCodestringproduct(QrCodeResourceDto objQrCodeResource)
        {
            QrCodeResource retval = new QrCodeResource();
            try
            {
                if (!string.IsNullOrEmpty(objQrCodeResource.UserCompanyID))
                {
                    var companyDetail = _userCompany.Find(m => m._id == objQrCodeResource.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (companyDetail != null)
                    {
                        retval.UserCompanyID = companyDetail._id;
                        retval.UserDetail = companyDetail;
                    }
                }
                retval.TargetType = objQrCodeResource.TargetType;
                retval.TargetID = objQrCodeResource.TargetID;
                retval.MainTargetType = objQrCodeResource.MainTargetType;
                retval.MainTargetID = objQrCodeResource.MainTargetID;
                retval.CreatedBy = objQrCodeResource.UserCompanyID;
                retval.CreatedDate = DateTime.Now;
                retval.UpdatedBy = objQrCodeResource.UserCompanyID;
                retval.UpdatedDate = DateTime.Now;
                retval.IsDeleted = false;
                retval.Manufacturedate = objQrCodeResource.Manufacturedate;
                retval.isDuplicate = false;
                retval.Expirydate = objQrCodeResource.Expirydate;
                retval.EnableEWarranty = objQrCodeResource.EnableEWarranty;
                retval.VendorId = objQrCodeResource.VendorId;
                if (!string.IsNullOrEmpty(objQrCodeResource.VendorId))
                {
                    var vendor = _vendor.Find(x => x._id == objQrCodeResource.VendorId && x.IsDeleted == false).FirstOrDefault();
                    if (vendor != null)
                    {
                        retval.VendorDetail = vendor;
                    }
                }
                retval.Batchnumber = objQrCodeResource.Batchnumber;
                retval.IsPublished = true;
                _qrCodeResource.InsertOne(retval);
                string sidefullurl = Configuration.GetSection("ForntUrl").GetSection("DomainName").Value;
                string sttfullurl = Configuration.GetSection("ForntUrl").GetSection("IXVATOUrl").Value;
                string renderOld = "";
                string maptargetold = "";
                string longUrl = "";
                // TargetType on the record is reset after the insert, based on CombinationId
                // alone. The new value reaches the database only through the ReplaceOne below.
                if (!string.IsNullOrEmpty(objQrCodeResource.CombinationId))
                {
                    retval.TargetType = "productqrcodeattributes";
                }
                else
                {
                    retval.TargetType = "productqrcode";
                }

                // The branch tests the caller's TargetType, not the value just set on retval. A
                // DTO type that matches neither product type therefore leaves longUrl empty, even
                // though retval.TargetType has been set.
                if (!string.IsNullOrEmpty(objQrCodeResource.TargetType))
                {
                    if (objQrCodeResource.TargetType.ToLower() == "productqrcode")
                    {
                        // This is for the  product itself qrcode.
                        renderOld = "details";
                        maptargetold = "product";
                        // For example, record _id "r9" gives
                        // "productdetails?mapId=r9&render=details&maptarget=product".
                        longUrl = "productdetails?mapId=" + retval._id + "&render=" + renderOld + "&maptarget=" + maptargetold;
                    }
                    else if (objQrCodeResource.TargetType.ToLower() == "productqrcodeattributes")
                    {
                        //This is for the  product combination.
                        renderOld = "Combination";
                        maptargetold = "product";
                        longUrl = "productdetails?mapId=" + retval._id + "&render=" + renderOld + "&maptarget=" + maptargetold;
                    }
                }
                if (retval != null && !string.IsNullOrEmpty(retval._id))
                {
                    ShortUrl request = new ShortUrl()
                    {
                        DomainName = sidefullurl,
                        MapId = retval._id,
                        Render = renderOld,
                        Maptarget = maptargetold,
                        LongUrl = sttfullurl + longUrl,
                        UrlParameters = longUrl
                    };
                    var shorturl = Createshorturl(request, objQrCodeResource.UserCompanyID);
                    // ReplaceOne writes the whole in-memory record, so CodeString and the reset
                    // TargetType are saved together here. If the short URL has no _id, neither
                    // change is saved.
                    if (shorturl != null&&!string.IsNullOrEmpty(shorturl._id))
                    {
                        retval.CodeString = shorturl.Shortguid;
                         _qrCodeResource.ReplaceOne(x => x._id == retval._id, retval);
                    }


                    // Chooses the parent's or the company's own package feature in the same way as
                    // CreateQrCodestring. Here it runs whenever the record has an _id, even if no
                    // short code was stored on it.
                    if (!string.IsNullOrEmpty(retval.UserDetail.ParentID))
                    {
                        var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == retval.UserDetail.ParentID).FirstOrDefault();
                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                        {
                            UPFDetail.APDynamicQrCodeCountUsed += 1;
                            UPFDetail.UpdatedDate = DateTime.Now;
                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);

                        }
                    }
                    else
                    {
                        var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == retval.UserCompanyID).FirstOrDefault();
                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                        {
                            UPFDetail.APDynamicQrCodeCountUsed += 1;
                            UPFDetail.UpdatedDate = DateTime.Now;
                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                        }
                    }
                }




            }
            catch (Exception ex)
            {
                retval = new QrCodeResource();
            }
            return retval;
        }
        /// <summary>
        /// Searches by TargetID only, with no company filter, and skips records flagged
        /// isDuplicate. It returns the first non-deleted match, or null when there is none.
        /// </summary>
        public QrCodeResource GetQrCodeString(string targetId)
        {
            QrCodeResource retval = new QrCodeResource();
            try
            {
                retval = _qrCodeResource.Find(x => x.TargetID == targetId && x.IsDeleted == false && x.isDuplicate == false).FirstOrDefault();
            }
            catch (Exception ex)
            {
                retval = new QrCodeResource();
            }
            return retval;
        }
        #endregion
    }
}
