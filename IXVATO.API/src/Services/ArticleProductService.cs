/*
 * Reads a company's articles and products from MongoDB. The constructor binds one collection
 * handle per entity, and the query methods then filter the article collection by owner company,
 * the product flag, and the deleted and customer-wallet flags. GetAllArticleProduct merges the
 * owner's records with those of listed sub-companies, and the article-number lookup returns
 * reduced DTOs. The two list searches load a company's set and then narrow it in memory by
 * optional name, category, label, supplier, owner and type filters. Failures in the first two
 * methods yield an empty list instead of an exception.
 */
using AutoMapper;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        private readonly IMongoCollection<AlarmReminder> _alarmReminder;
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        private readonly IMongoCollection<ArticleProductSegment> _articleProductSegment;
        private readonly IMongoCollection<ArticleProductAttribute> _articleProductAttribute;
        private readonly IMongoCollection<AttributeValue> _attributeValue;
        private readonly IMongoCollection<AttributeValueMapping> _attributeValueMap;
        private readonly IMongoCollection<GenericListing> _genericListing;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<Certificate> _certificate;
        private readonly IMongoCollection<Category> _category;
        private readonly IMongoCollection<Label> _label;
        private readonly IMongoCollection<FileUpload> _fileUpload;
        private readonly IMongoCollection<ExternalLink> _externalLink;
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
        private readonly IMongoCollection<QRCodeScanHistory> _qrCodeScan;
        private readonly IMongoCollection<Notification> _notification;
        private readonly IMongoCollection<UserPackage> _userPackage;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        private readonly IConfiguration _configuration;
        private readonly IMongoCollection<ErrorLog> _errorLog;
        private readonly IMongoCollection<ShortUrl> _shorturl;
        /// <summary>
        /// Opens its own MongoClient from the settings' connection string and binds each collection
        /// by the name the settings give. Getting a collection handle sends no query, so a wrong
        /// collection name only shows up when a method reads from it.
        /// </summary>
        public ArticleProductService(ISTTDetailDatabaseSettings settings, IMapper mapper, ILogger<ArticleProductService> logger, IConfiguration configuration)
        {
            _logger = logger;
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _alarmReminder = database.GetCollection<AlarmReminder>(settings.AlarmReminderCollectionName);
            _articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _articleProductSegment = database.GetCollection<ArticleProductSegment>(settings.ArticleProductSegmentCollectionName);
            _articleProductAttribute = database.GetCollection<ArticleProductAttribute>(settings.ArticleProductAttributeCollectionName);
            _attributeValue = database.GetCollection<AttributeValue>(settings.AttributeValueCollectionName);
            _attributeValueMap = database.GetCollection<AttributeValueMapping>(settings.AttributeValueMappingCollectionName);
            _genericListing = database.GetCollection<GenericListing>(settings.GenericListingCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _certificate = database.GetCollection<Certificate>(settings.CertificateCollectionName);
            _category = database.GetCollection<Category>(settings.CategoryCollectionName);
            _label = database.GetCollection<Label>(settings.LabelCollectionName);
            _fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _externalLink = database.GetCollection<ExternalLink>(settings.ExternalLinkCollectionName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _qrCodeResource = database.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            _qrCodeScan = database.GetCollection<QRCodeScanHistory>(settings.QRCodeScanHistoryCollectionName);
            _notification = database.GetCollection<Notification>(settings.NotificationCollectionName);
            _userPackage = database.GetCollection<UserPackage>(settings.UserPackageCollectionName);
            _errorLog = database.GetCollection<ErrorLog>(settings.ErrorLogCollectionName);
            _mapper = mapper;
            _configuration = configuration;
            _shorturl = database.GetCollection<ShortUrl>(settings.ShortUrlCollectionName);
        }

        /// <summary>
        /// Returns the owner's articles (or products, per isProduct) followed by those of each
        /// sub-company. Each group is sorted by CreatedDate on its own, so the combined list is
        /// ordered per company rather than overall.
        /// </summary>
        public List<ArticleProduct> GetAllArticleProduct(string userCompanyID, string subUserCompanyID, bool isProduct = false)
        {
            List<ArticleProduct> articleProduct = new List<ArticleProduct>();
            try
            {
                var filter1 = Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.IsProduct == isProduct && m.IsCustomerWallet == false);
                // The sort runs in memory after the driver has loaded every matching document.
                var list1 = _articleProduct.Find(filter1).ToList().OrderBy(x => x.CreatedDate).ToList();
                if (list1 != null && list1.Count > 0)
                {
                    articleProduct.AddRange(list1);
                }
                if (!string.IsNullOrEmpty(subUserCompanyID))
                {
                    // Accepts a bracketed, comma-separated list. For example, "[a1,b2]" becomes
                    // "a1,b2" and then the ids "a1" and "b2". Spaces are not trimmed, so "[a1,
                    // b2]" looks up " b2" with its leading space.
                    subUserCompanyID = subUserCompanyID.Replace("[", "");
                    subUserCompanyID = subUserCompanyID.Replace("]", "");
                    List<string> subUserCompanyList = subUserCompanyID.Split(",").ToList();
                    if (subUserCompanyList != null && subUserCompanyList.Count > 0)
                    {
                        // Each id costs one MongoDB query. An id listed twice adds its articles
                        // twice.
                        foreach (string item in subUserCompanyList)
                        {
                            var filter = Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == item && m.IsProduct == isProduct && m.IsCustomerWallet == false);
                            var list = _articleProduct.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                            if (list != null && list.Count > 0)
                            {
                                articleProduct.AddRange(list);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Any failure, including one in a sub-company query, discards the rows already
                // gathered and returns an empty list.
                articleProduct = new List<ArticleProduct>();
            }
            return articleProduct;
        }
        // based on search phrase, getting all results for the company
        public IEnumerable<ArticleProductDto> GetAllArticleNumberPagination(string SearchQuery, string userCompanyID, bool isProduct = false)
        {
            List<ArticleProductDto> articleProduct = new List<ArticleProductDto>();
            try
            {
                // Lower-casing both the query and ArticleNumber makes the Contains test
                // case-insensitive. For example, "ab" matches "XAB-7".
                SearchQuery = SearchQuery?.ToLower();
                // The whole filter, projection and sort are translated by the driver's LINQ
                // provider and run in MongoDB. Only _id, ArticleNumber and CreatedDate are filled
                // on each DTO.
                articleProduct = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.ArticleNumber != null && n.UserCompanyID == userCompanyID && !string.IsNullOrEmpty(n.ArticleNumber) && n.IsProduct == isProduct && n.IsCustomerWallet == false && n.ArticleNumber.ToLower().Contains(SearchQuery))
                  .Select(n => new ArticleProductDto
                  {
                      _id = n._id,
                      ArticleNumber = n.ArticleNumber,
                      CreatedDate = n.CreatedDate
                  })
                  .OrderBy(x => x.CreatedDate)
         .ToList();
            }
            catch (Exception)
            {
                // Translation or query errors are swallowed, and the caller gets an empty list
                // instead.
                articleProduct = new List<ArticleProductDto>();
            }
            return articleProduct;
        }

        public IEnumerable<ArticleProduct> ArticleListSearch(string articleName, string categoryId, string labelId, string supplierId, string articleTypeId, string userId)
        {
            // The owner match is exact and runs in MongoDB; every other filter below but the
            // supplier's code lookup runs in memory on the loaded list, so all of the company's
            // non-deleted articles are read before narrowing.
            List<ArticleProduct> articleProduct = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.IsProduct == false && n.UserCompanyID == userId && n.IsCustomerWallet == false).OrderBy(x => x.CreatedDate).ToList();

            // Each optional filter is skipped when its argument is null or empty, or when earlier
            // filters have already left nothing. The filters chain, so every supplied criterion
            // must hold.
            if (!string.IsNullOrEmpty(articleName))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    articleName = articleName.ToLower();
                    articleProduct = articleProduct.Where(m => m.ArticleName != null && m.ArticleName.ToLower().Contains(articleName)).ToList();
                }
            }

            if (!string.IsNullOrEmpty(categoryId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    categoryId = categoryId.ToLower();
                    // This is a substring test, not equality. For example, a categoryId of "12"
                    // keeps articles whose CategoryID is "a12b" as well as "12".
                    articleProduct = articleProduct.Where(m => m.CategoryID != null && m.CategoryID.ToLower().Contains(categoryId)).ToList();
                }
            }

            if (!string.IsNullOrEmpty(labelId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    labelId = labelId.ToLower();
                    // LabelID is matched the same way, case-insensitively as a substring of the
                    // stored value.
                    articleProduct = articleProduct.Where(m => m.LabelID != null && m.LabelID.ToLower().Contains(labelId)).ToList();
                }
            }

            if (!string.IsNullOrEmpty(supplierId))
            {
                // An article is the supplier's when one of its live QR codes names that vendor,
                // as in the paged search.
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    supplierId = supplierId.ToLower();
                    // This issues a separate MongoDB query for every article still in the list, so
                    // its cost grows with the list's size. The lower-cased supplierId is compared
                    // to VendorId by exact equality, and either TargetID or MainTargetID pointing
                    // at the article counts as a match.
                    articleProduct = articleProduct.Where(m => _qrCodeResource.AsQueryable().Where(x => x.VendorId == supplierId && x.IsDeleted == false && (x.TargetID == m._id || x.MainTargetID == m._id)).FirstOrDefault() != null).ToList();
                }
            }

            if (!string.IsNullOrEmpty(userId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    userId = userId.ToLower();
                    // This is a case-insensitive substring test on UserCompanyID, applied to
                    // articles that were already loaded by an exact UserCompanyID match against
                    // the same value.
                    articleProduct = articleProduct.Where(m => m.UserCompanyID != null && m.UserCompanyID.ToLower().Contains(userId)).ToList();
                }
            }

            if (!string.IsNullOrEmpty(articleTypeId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    articleTypeId = articleTypeId.ToLower();
                    // ArticleTypeID is matched last, again as a lower-cased substring.
                    articleProduct = articleProduct.Where(m => m.ArticleTypeID != null && m.ArticleTypeID.ToLower().Contains(articleTypeId)).ToList();
                }
            }

            // The result is the narrowed list in CreatedDate order. It is empty, never null, when
            // nothing matches.
            return articleProduct;
        }

        /// <summary>
        /// Works step for step like ArticleListSearch, but loads records with IsProduct set to
        /// true, so it searches products instead of articles.
        /// </summary>
        public IEnumerable<ArticleProduct> ProductListSearch(string articleName, string categoryId, string labelId, string supplierId, string articleTypeId, string userId)
        {
            // Only the deleted, product, owner and customer-wallet conditions run in MongoDB. The
            // remaining filters, apart from the supplier lookup, work on this in-memory list,
            // which is sorted by CreatedDate.
            List<ArticleProduct> articleProduct = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.IsProduct == true && n.UserCompanyID == userId && n.IsCustomerWallet == false).OrderBy(x => x.CreatedDate).ToList();

            if (!string.IsNullOrEmpty(articleName))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    articleName = articleName.ToLower();
                    // This is a case-insensitive substring match on ArticleName. Records without a
                    // name are dropped whenever a name filter is given.
                    articleProduct = articleProduct.Where(m => m.ArticleName != null && m.ArticleName.ToLower().Contains(articleName)).ToList();
                }
            }

            if (!string.IsNullOrEmpty(categoryId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    categoryId = categoryId.ToLower();
                    // A CategoryID containing the lower-cased categoryId anywhere is kept.
                    articleProduct = articleProduct.Where(m => m.CategoryID != null && m.CategoryID.ToLower().Contains(categoryId)).ToList();
                }
            }

            if (!string.IsNullOrEmpty(labelId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    labelId = labelId.ToLower();
                    // The label filter is a substring test on LabelID, and a null LabelID fails
                    // it.
                    articleProduct = articleProduct.Where(m => m.LabelID != null && m.LabelID.ToLower().Contains(labelId)).ToList();
                }
            }

            if (!string.IsNullOrEmpty(supplierId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    supplierId = supplierId.ToLower();
                    // A product stays in the list only if a non-deleted QR code resource exists
                    // whose VendorId equals the lower-cased supplierId and whose TargetID or
                    // MainTargetID is the product's _id. That check is one database query per
                    // product.
                    articleProduct = articleProduct.Where(m => _qrCodeResource.AsQueryable().Where(x => x.VendorId == supplierId && x.IsDeleted == false && (x.TargetID == m._id || x.MainTargetID == m._id)).FirstOrDefault() != null).ToList();
                }
            }

            if (!string.IsNullOrEmpty(userId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    userId = userId.ToLower();
                    // UserCompanyID is tested case-insensitively as a substring of the stored
                    // value.
                    articleProduct = articleProduct.Where(m => m.UserCompanyID != null && m.UserCompanyID.ToLower().Contains(userId)).ToList();
                }
            }

            if (!string.IsNullOrEmpty(articleTypeId))
            {
                if (articleProduct != null && articleProduct.Count > 0)
                {
                    articleTypeId = articleTypeId.ToLower();
                    // ArticleTypeID must contain the lower-cased articleTypeId.
                    articleProduct = articleProduct.Where(m => m.ArticleTypeID != null && m.ArticleTypeID.ToLower().Contains(articleTypeId)).ToList();
                }
            }

            // Returns the products that pass every supplied filter, still ordered by CreatedDate.
            return articleProduct;
        }
    }

}
