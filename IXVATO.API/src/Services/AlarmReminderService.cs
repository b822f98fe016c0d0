/*
 * Stores and retrieves alarm reminders tied to customer-wallet articles in MongoDB, and keeps two
 * other collections in step with them: the article's IsAlarmSet flag and a set of pending
 * notification documents for each alarm. Reads enrich each alarm with its repeat-option listing,
 * its article, the article's first image path and its top-level category and subcategory. Create,
 * update, delete and on/off calls end by clearing the alarm's unsent notifications, regenerating
 * them through SaveAlarmReminderNotification, or both. That method expands the repeat option into
 * one notification per period between now and AlarmServerDateTime. Every method except the
 * constructor catches all exceptions and returns an empty or false result instead of throwing.
 */
using AutoMapper;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using CsvHelper;
using CsvHelper.Configuration;
using MongoDB.Bson;
using MongoDB.Driver;
using static IXVATO.API.Entities.Notification;
using System;
using Microsoft.Extensions.Configuration;

namespace IXVATO.API.Services
{
    /// <summary>
    /// Holds no state besides the collection handles set in the constructor, so each call reads
    /// fresh documents and writes them back whole with ReplaceOne; when two calls replace the same
    /// document, whichever replace lands last wins.
    /// </summary>
    public class AlarmReminderService
    {
        /// <summary>
        /// All collection handles come from one database chosen by settings.DatabaseName, and each
        /// collection name is read from settings rather than fixed in code.
        /// </summary>
        private readonly IMongoCollection<AlarmReminder> _alarmReminder;
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        private readonly IMongoCollection<Category> _category;
        private readonly IMongoCollection<GenericListing> _genericListing;
        private readonly IMongoCollection<FileUpload> _fileUpload;
        /// <summary>
        /// Notification documents created here carry TargetType "ALARM_REMINDER" and TargetID set
        /// to the alarm's _id; the clearing queries match on that pair, comparing TargetType
        /// lower-cased.
        /// </summary>
        private readonly IMongoCollection<Notification> _notification;
        /// <summary>
        /// Written only by CreateErrorLog.
        /// </summary>
        private readonly IMongoCollection<ErrorLog> _errorLog;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Service constructor
        /// </summary>
        /// <param name="settings"></param>
        public AlarmReminderService(ISTTDetailDatabaseSettings settings, IConfiguration configuration)
        {
            // Initializes a new instance of the MongoClient class using the specified connection string.
            string connectionString = settings.ConnectionString;
            // Each service instance builds its own MongoClient from the connection string, and the
            // collection handles below are bound to that client.
            var client = new MongoClient(connectionString);
            var sttdetaildatabase = client.GetDatabase(settings.DatabaseName);
            _alarmReminder = sttdetaildatabase.GetCollection<AlarmReminder>(settings.AlarmReminderCollectionName);
            _articleProduct = sttdetaildatabase.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _category = sttdetaildatabase.GetCollection<Category>(settings.CategoryCollectionName);
            _genericListing = sttdetaildatabase.GetCollection<GenericListing>(settings.GenericListingCollectionName);
            _fileUpload = sttdetaildatabase.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _notification = sttdetaildatabase.GetCollection<Notification>(settings.NotificationCollectionName);
            _errorLog = sttdetaildatabase.GetCollection<ErrorLog>(settings.ErrorLogCollectionName);
            _configuration = configuration;
        }
        #region Alarm Reminder
        /// <summary>
        /// Returns the company's non-deleted alarms as stored entities, without enrichment, sorted
        /// oldest-created first. The sort runs in memory after the whole result is loaded, and any
        /// exception yields an empty list, so an empty result does not tell "no alarms" apart from
        /// a failed query.
        /// </summary>
        public List<AlarmReminder> GetAllAlarmReminder(string userCompanyID)
        {
            List<AlarmReminder> AlarmReminderList = new List<AlarmReminder>();
            try
            {

                var filterBuilder = Builders<AlarmReminder>.Filter;
                // Soft-deleted alarms (IsDeleted true) and other companies' alarms are both
                // excluded here.
                var filter = filterBuilder.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID);
                AlarmReminderList = _alarmReminder.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                AlarmReminderList = new List<AlarmReminder>();
            }
            return AlarmReminderList;
        }

        /// <summary>
        /// Builds the app-facing alarm list for one company: loads its non-deleted alarms as DTOs,
        /// sorts them by UpdatedDate, attaches repeat-option, article, image and category details
        /// to each, then filters in memory by article name and/or category IDs. Filters combine as
        /// a union, not an intersection: an alarm matching the search text or any listed category
        /// is returned. With no search text and no categories the whole enriched list is returned.
        /// </summary>
        public List<AlarmReminderDto> AppAlarmReminderSearchList(string searchString, List<string>? categoryIds, string byDate /*desc, asc*/, string userCompanyID)
        {
            List<AlarmReminderDto> AlarmList = new List<AlarmReminderDto>();
            try
            {
                // Tracks whether any filter input was given, not whether anything matched; a
                // search that matches nothing still sets it, so the result is an empty list rather
                // than the unfiltered one.
                bool isFilterApplied = false;
                #region NormalList
                // The projection to AlarmReminderDto is translated by the MongoDB LINQ provider,
                // and the descending UpdatedDate sort is applied before ToList, so the default
                // order is newest-updated first.
                List<AlarmReminderDto> alarmReminderlist = _alarmReminder.AsQueryable().Where(c => c.IsDeleted == false && c.UserCompanyID == userCompanyID).Select(c => new AlarmReminderDto()
                {
                    _id = c._id,
                    UserCompanyID = c.UserCompanyID,
                    Name = c.Name,
                    AlarmDate = c.AlarmDate,
                    AlarmTime = c.AlarmTime,
                    RepeatOptionID = c.RepeatOptionID,
                    TargetID = c.TargetID,
                    TargetType = c.TargetType,
                    IsDeleted = c.IsDeleted,
                    CreatedBy = c.CreatedBy,
                    UpdatedBy = c.UpdatedBy,
                    CreatedDate = c.CreatedDate,
                    UpdatedDate = c.UpdatedDate,
                    IsOn = c.IsOn,
                    AlarmServerDateTime = c.AlarmServerDateTime
                }).OrderByDescending(m => m.UpdatedDate).ToList();;

                // With no alarms the method returns the empty AlarmList straight away, and the
                // filters are never evaluated.
                if (alarmReminderlist != null && alarmReminderlist.Count > 0)
                {
                    // Only the value "asc", in any letter case, reverses to oldest-updated first;
                    // "desc", null, empty or any other text keeps the descending order from the
                    // query.
                    if (!string.IsNullOrEmpty(byDate) && byDate.ToLower() == "asc")
                    {
                        alarmReminderlist = alarmReminderlist.OrderBy(x => x.UpdatedDate).ToList();
                    }

                    // Enrichment issues separate queries per alarm: up to one for the repeat
                    // option, one for the article, one for its image and two for categories. The
                    // number of round trips therefore grows with the alarm count; 20 alarms with
                    // every reference set cost up to 100 queries.
                    foreach (AlarmReminderDto item in alarmReminderlist)
                    {
                        if (!string.IsNullOrEmpty(item.RepeatOptionID))
                        {
                            // Looks up the repeat-option listing by id without a company filter; a
                            // deleted or missing listing leaves RepeatOptionDetail unset and
                            // RepeatOptionID as stored.
                            GenericListingDto genericListingDetail = _genericListing.AsQueryable().Where(n => n.IsDeleted == false && n._id == item.RepeatOptionID).Select(n => new GenericListingDto()
                            {
                                _id = n._id,
                                UserCompanyID = n.UserCompanyID,
                                Category = n.Category,
                                Name = n.Name,
                                OtherName = n.OtherName,
                                Description = n.Description,
                                ParentID = n.ParentID,
                                CreatedBy = n.CreatedBy,
                                UpdatedBy = n.UpdatedBy,
                                CreatedDate = n.CreatedDate,
                                UpdatedDate = n.UpdatedDate,
                                IsDefault = n.IsDefault,
                                IsDeleted = n.IsDeleted,
                            }).FirstOrDefault();

                            if (genericListingDetail != null)
                            {
                                item.RepeatOptionID = genericListingDetail._id;
                                item.RepeatOptionDetail = genericListingDetail;
                            }
                        }
                        if (!string.IsNullOrEmpty(item.TargetID))
                        {
                            // The article must belong to the same company, be non-deleted and be
                            // marked IsCustomerWallet; otherwise ArticleProductDetail stays unset,
                            // and the alarm can then never match the name or category filters
                            // below.
                            ArticleProductDto productDetail = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && n.IsCustomerWallet == true && n._id == item.TargetID).Select(n => new ArticleProductDto()
                            {
                                _id = n._id,
                                UserCompanyID = n.UserCompanyID,
                                ArticleNumber = n.ArticleNumber,
                                IsNameAndCatDisplay = n.IsNameAndCatDisplay,
                                ArticleName = n.ArticleName,
                                CategoryID = n.CategoryID,
                                SubCategoryID = n.SubCategoryID,
                                IsCertificateDisplay = n.IsCertificateDisplay,
                                IsPriceDisplay = n.IsPriceDisplay,
                                CurrencyID = n.CurrencyID,
                                RegularPrice = n.RegularPrice,
                                SellPrice = n.SellPrice,
                                IsLabelDisplay = n.IsLabelDisplay,
                                LabelID = n.LabelID,
                                IsSKUDisplay = n.IsSKUDisplay,
                                IsSizeTabelDisplay = n.IsSizeTabelDisplay,
                                IsArticleDescriptionDisplay = n.IsArticleDescriptionDisplay,
                                IsArticleTypeDisplay = n.IsArticleTypeDisplay,
                                IsArticleImageDisplay = n.IsArticleImageDisplay,
                                IsArticleDocumentDisplay = n.IsArticleDocumentDisplay,
                                IsArticleVideoDisplay = n.IsArticleVideoDisplay,
                                IsArticleWebLinkDisplay = n.IsArticleWebLinkDisplay,
                                IsTravelDistanceEnable = n.IsTravelDistanceEnable,
                                IsEnableMadeIndisplay = n.IsEnableMadeIndisplay,
                                IsArticleDistanceDisplay = n.IsArticleDistanceDisplay,
                                ArticleSKU = n.ArticleSKU,
                                ArticleTypeID = n.ArticleTypeID,
                                IsPublished = n.IsPublished,
                                IsShortDescriptionDisplay = n.IsShortDescriptionDisplay,
                                ShortDescription = n.ShortDescription,
                                CreatedBy = n.CreatedBy,
                                UpdatedBy = n.UpdatedBy,
                                CreatedDate = n.CreatedDate,
                                UpdatedDate = n.UpdatedDate,
                                IsDeleted = n.IsDeleted,
                                IsProduct = n.IsProduct,
                                IsArticleChatDisplay = n.IsArticleChatDisplay,
                                IsRelatedProductDisplay = n.IsRelatedProductDisplay,
                                IsCustomerWallet = n.IsCustomerWallet,
                                IsAlarmSet = n.IsAlarmSet,
                                PurchaseDate = n.PurchaseDate,
                                WarrantyExpiryDate = n.WarrantyExpiryDate,
                                Remarks = n.Remarks,
                                IsMyWishList = n.IsMyWishList,
                                IsOn = n.IsOn,
                            }).FirstOrDefault();

                            if (productDetail != null)
                            {
                                // Picks the first non-deleted upload of the company for the
                                // article whose FileType lower-cases to "articleimage". No sort is
                                // applied, so with several images the one returned is whichever
                                // the server yields first; ArticlePics receives its FilePath.
                                FileUpload filepath = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == productDetail._id && m.FileType.ToLower() == "articleimage").FirstOrDefault();
                                if (filepath != null)
                                {
                                    productDetail.ArticlePics = filepath.FilePath;
                                }

                                if (!string.IsNullOrEmpty(productDetail.CategoryID))
                                {
                                    // Only top-level categories are attached: ParentID must be
                                    // "0", null or empty, and the category must be flagged
                                    // IsMobileAPP. If CategoryID points at a child category,
                                    // Categorydetail stays unset.
                                    CategoryDto categorydetail = _category.AsQueryable().Where(c => c.IsDeleted == false && c._id == productDetail.CategoryID && c.UserCompanyID == userCompanyID && c.IsMobileAPP == true && (c.ParentID == "0" || c.ParentID == null || c.ParentID == "")).Select(c => new CategoryDto()
                                    {
                                        _id = c._id,
                                        UserCompanyID = c.UserCompanyID,
                                        Name = c.Name,
                                        CreatedBy = c.CreatedBy,
                                        UpdatedBy = c.UpdatedBy,
                                        ParentID = c.ParentID,
                                        CreatedDate = c.CreatedDate,
                                        UpdatedDate = c.UpdatedDate,
                                        IsDeleted = c.IsDeleted,
                                        IsMobileAPP = c.IsMobileAPP
                                    }).FirstOrDefault();
                                    if (categorydetail != null)
                                    {
                                        productDetail.Categorydetail = categorydetail;

                                        // The subcategory is looked up only when the main category
                                        // was found; it has no ParentID condition, so any
                                        // non-deleted mobile-app category of the company
                                        // qualifies.
                                        if (!string.IsNullOrEmpty(productDetail.SubCategoryID))
                                        {
                                            CategoryDto subCategorydetail = _category.AsQueryable().Where(c => c.IsDeleted == false && c._id == productDetail.SubCategoryID && c.UserCompanyID == userCompanyID && c.IsMobileAPP == true).Select(c => new CategoryDto()
                                            {
                                                _id = c._id,
                                                UserCompanyID = c.UserCompanyID,
                                                Name = c.Name,
                                                CreatedBy = c.CreatedBy,
                                                UpdatedBy = c.UpdatedBy,
                                                ParentID = c.ParentID,
                                                CreatedDate = c.CreatedDate,
                                                UpdatedDate = c.UpdatedDate,
                                                IsDeleted = c.IsDeleted,
                                                IsMobileAPP = c.IsMobileAPP
                                            }).FirstOrDefault();
                                            if (subCategorydetail != null)
                                            {
                                                productDetail.SubCategoryDetail = subCategorydetail;
                                            }
                                        }
                                    }
                                }
                                // The article is attached even when the image or category lookups
                                // found nothing, so a set ArticleProductDetail does not imply that
                                // ArticlePics or Categorydetail are set.
                                item.ArticleProductDetail = productDetail;
                            }
                        }
                    }


                    // The search text is lower-cased once and compared against the lower-cased
                    // ArticleName with Contains, so "Drill" finds "Cordless drill". Alarms without
                    // an attached article or with a null ArticleName are skipped.
                    if (!string.IsNullOrEmpty(searchString))
                    {
                        isFilterApplied = true;
                        searchString = searchString.ToLower();

                        List<AlarmReminderDto> NameList = alarmReminderlist.Where(x => x.ArticleProductDetail != null && x.ArticleProductDetail.ArticleName != null && (x.ArticleProductDetail.ArticleName.ToLower().Contains(searchString))).ToList();
                        if (NameList != null && NameList.Count > 0)
                        {
                            AlarmList.AddRange(NameList);
                        }


                    }
                    // Each category ID adds its own matches to AlarmList. The test is a substring
                    // check on the article's CategoryID string, not equality, so an ID of "12"
                    // also matches a CategoryID of "123"; SubCategoryID is not examined.
                    if (categoryIds != null && categoryIds.Count > 0)
                    {
                        foreach (string category in categoryIds)
                        {
                            isFilterApplied = true;

                            List<AlarmReminderDto> CategoryList = alarmReminderlist.Where(x => x.ArticleProductDetail != null && x.ArticleProductDetail.CategoryID != null && (x.ArticleProductDetail.CategoryID.Contains(category))).ToList();
                            if (CategoryList != null && CategoryList.Count > 0)
                            {
                                AlarmList.AddRange(CategoryList);
                            }
                        }
                    }
                    // When a filter was given, matches are de-duplicated. An alarm found by both
                    // the search and a category, or by two categories, is the same object added
                    // twice, and Distinct drops the repeat.
                    if (isFilterApplied)
                    {
                        if (AlarmList != null && AlarmList.Count > 0)
                        {
                            AlarmList = AlarmList.Distinct().ToList();

                        }
                    }
                    else
                    {
                        // No filter inputs were given, so the full enriched, sorted list is
                        // returned as is.
                        AlarmList = alarmReminderlist;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception during loading, enrichment or filtering discards partial results
                // and returns an empty list.
                AlarmList = new List<AlarmReminderDto>();
            }
            return AlarmList;
        }
        /// <summary>
        /// Loads one non-deleted alarm of the company by id and enriches it the way the list method
        /// does. Returns an empty AlarmReminderDto, not null, when the alarm is missing or an error
        /// occurs, so callers must check _id to tell whether anything was found.
        /// </summary>
        public AlarmReminderDto GetAlarmReminderByID(string id, string userCompanyID)
        {
            AlarmReminderDto AlarmReminderDetail = new AlarmReminderDto();
            try
            {
                AlarmReminderDto RemainderDetail = _alarmReminder.AsQueryable().Where(n => n.IsDeleted == false && n._id == id && n.UserCompanyID == userCompanyID).Select(n => new AlarmReminderDto()
                {
                    _id = n._id,
                    UserCompanyID = n.UserCompanyID,
                    Name = n.Name,
                    AlarmDate = n.AlarmDate,
                    AlarmTime = n.AlarmTime,
                    RepeatOptionID = n.RepeatOptionID,
                    TargetID = n.TargetID,
                    TargetType = n.TargetType,
                    IsDeleted = n.IsDeleted,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsOn = n.IsOn,
                    AlarmServerDateTime = n.AlarmServerDateTime
                }).FirstOrDefault();

                if (RemainderDetail != null)
                {
                    if (!string.IsNullOrEmpty(RemainderDetail.RepeatOptionID))
                    {
                        GenericListingDto genericListingDetail = _genericListing.AsQueryable().Where(n => n.IsDeleted == false && n._id == RemainderDetail.RepeatOptionID).Select(n => new GenericListingDto()
                        {
                            _id = n._id,
                            UserCompanyID = n.UserCompanyID,
                            Category = n.Category,
                            Name = n.Name,
                            OtherName = n.OtherName,
                            Description = n.Description,
                            ParentID = n.ParentID,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDefault = n.IsDefault,
                            IsDeleted = n.IsDeleted
                        }).FirstOrDefault();

                        if (genericListingDetail != null)
                        {
                            RemainderDetail.RepeatOptionID = genericListingDetail._id;
                            RemainderDetail.RepeatOptionDetail = genericListingDetail;
                        }
                    }
                    if (!string.IsNullOrEmpty(RemainderDetail.TargetID))
                    {
                        // Unlike AppAlarmReminderSearchList, the article, image and category
                        // lookups in this method do not filter by company; only id, IsDeleted,
                        // IsCustomerWallet and the category conditions restrict them.
                        ArticleProductDto productDetail = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.IsCustomerWallet == true && n._id == RemainderDetail.TargetID).Select(n => new ArticleProductDto()
                        {
                            _id = n._id,
                            UserCompanyID = n.UserCompanyID,
                            ArticleNumber = n.ArticleNumber,
                            IsNameAndCatDisplay = n.IsNameAndCatDisplay,
                            ArticleName = n.ArticleName,
                            CategoryID = n.CategoryID,
                            SubCategoryID = n.SubCategoryID,
                            IsCertificateDisplay = n.IsCertificateDisplay,
                            IsPriceDisplay = n.IsPriceDisplay,
                            CurrencyID = n.CurrencyID,
                            RegularPrice = n.RegularPrice,
                            SellPrice = n.SellPrice,
                            IsLabelDisplay = n.IsLabelDisplay,
                            LabelID = n.LabelID,
                            IsSKUDisplay = n.IsSKUDisplay,
                            IsSizeTabelDisplay = n.IsSizeTabelDisplay,
                            IsArticleDescriptionDisplay = n.IsArticleDescriptionDisplay,
                            IsArticleTypeDisplay = n.IsArticleTypeDisplay,
                            IsArticleImageDisplay = n.IsArticleImageDisplay,
                            IsArticleDocumentDisplay = n.IsArticleDocumentDisplay,
                            IsArticleVideoDisplay = n.IsArticleVideoDisplay,
                            IsArticleWebLinkDisplay = n.IsArticleWebLinkDisplay,
                            IsTravelDistanceEnable = n.IsTravelDistanceEnable,
                            IsEnableMadeIndisplay = n.IsEnableMadeIndisplay,
                            IsArticleDistanceDisplay = n.IsArticleDistanceDisplay,
                            ArticleSKU = n.ArticleSKU,
                            ArticleTypeID = n.ArticleTypeID,
                            IsPublished = n.IsPublished,
                            IsShortDescriptionDisplay = n.IsShortDescriptionDisplay,
                            ShortDescription = n.ShortDescription,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDeleted = n.IsDeleted,
                            IsProduct = n.IsProduct,
                            IsArticleChatDisplay = n.IsArticleChatDisplay,
                            IsRelatedProductDisplay = n.IsRelatedProductDisplay,
                            IsCustomerWallet = n.IsCustomerWallet,
                            IsAlarmSet = n.IsAlarmSet,
                            PurchaseDate = n.PurchaseDate,
                            WarrantyExpiryDate = n.WarrantyExpiryDate,
                            Remarks = n.Remarks,
                            IsMyWishList = n.IsMyWishList,
                            IsOn = n.IsOn,
                        }).FirstOrDefault();

                        if (productDetail != null)
                        {
                            FileUpload filepath = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == productDetail._id && m.FileType.ToLower() == "articleimage").FirstOrDefault();
                            if (filepath != null)
                            {
                                productDetail.ArticlePics = filepath.FilePath;
                            }

                            if (!string.IsNullOrEmpty(productDetail.CategoryID))
                            {
                                // Same top-level rule as in the list method: ParentID must be "0",
                                // null or empty, and IsMobileAPP must be true.
                                CategoryDto categorydetail = _category.AsQueryable().Where(c => c.IsDeleted == false && c._id == productDetail.CategoryID && c.IsMobileAPP == true && ( c.ParentID == "0" || c.ParentID == null || c.ParentID == "")).Select(c => new CategoryDto()
                                {
                                    _id = c._id,
                                    UserCompanyID = c.UserCompanyID,
                                    Name = c.Name,
                                    CreatedBy = c.CreatedBy,
                                    UpdatedBy = c.UpdatedBy,
                                    ParentID = c.ParentID,
                                    CreatedDate = c.CreatedDate,
                                    UpdatedDate = c.UpdatedDate,
                                    IsDeleted = c.IsDeleted,
                                    IsMobileAPP = c.IsMobileAPP
                                }).FirstOrDefault();
                                if (categorydetail != null)
                                {
                                    productDetail.Categorydetail = categorydetail;

                                    if (!string.IsNullOrEmpty(productDetail.SubCategoryID))
                                    {
                                        CategoryDto subCategorydetail = _category.AsQueryable().Where(c => c.IsDeleted == false && c.IsMobileAPP == true && c._id == productDetail.SubCategoryID).Select(c => new CategoryDto()
                                        {
                                            _id = c._id,
                                            UserCompanyID = c.UserCompanyID,
                                            Name = c.Name,
                                            CreatedBy = c.CreatedBy,
                                            UpdatedBy = c.UpdatedBy,
                                            ParentID = c.ParentID,
                                            CreatedDate = c.CreatedDate,
                                            UpdatedDate = c.UpdatedDate,
                                            IsDeleted = c.IsDeleted,
                                            IsMobileAPP = c.IsMobileAPP
                                        }).FirstOrDefault();
                                        if (subCategorydetail != null)
                                        {
                                            productDetail.SubCategoryDetail = subCategorydetail;
                                        }
                                    }
                                }
                            }
                            RemainderDetail.ArticleProductDetail = productDetail;
                        }
                    }
                    // Reached only when the alarm was found; otherwise the empty DTO created at
                    // the start is returned.
                    AlarmReminderDetail = RemainderDetail;
                }
            }
            catch (Exception ex)
            {
                AlarmReminderDetail = new AlarmReminderDto();
            }
            return AlarmReminderDetail;
        }
        /// <summary>
        /// Returns the company's non-deleted alarms for one target article, oldest-created first
        /// and without enrichment; the list is empty when nothing matches or on error.
        /// </summary>
        public List<AlarmReminder> GetAllAlarmByTargetId(string TargetId, string userCompanyID)
        {
            List<AlarmReminder> AlarmReminderList = new List<AlarmReminder>();
            try
            {

                var filterBuilder = Builders<AlarmReminder>.Filter;
                var filter = filterBuilder.Where(m => m.IsDeleted == false && m.TargetID == TargetId && m.UserCompanyID == userCompanyID);
                AlarmReminderList = _alarmReminder.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                AlarmReminderList = new List<AlarmReminder>();
            }
            return AlarmReminderList;
        }
        /// <summary>
        /// Returns the first non-deleted alarm of the company for the given target, with no
        /// ordering, so when a target has several alarms the one returned is not fixed.
        /// FirstOrDefault yields null when none matches, while an exception yields an empty
        /// AlarmReminder, so callers see null for "not found" and an empty object for "failed".
        /// </summary>
        public AlarmReminder GetAlarmReminderByTargetID(string id, string userCompanyID)
        {
            AlarmReminder AlarmReminderDetail = new AlarmReminder();
            try
            {
                AlarmReminderDetail = _alarmReminder.Find(m => m.IsDeleted == false && m.TargetID == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                AlarmReminderDetail = new AlarmReminder();
            }
            return AlarmReminderDetail;
        }

        /// <summary>
        /// Inserts a new alarm built from the DTO, then marks the target article as having an alarm
        /// and generates its notifications. Returns the stored entity with its new _id, or an empty
        /// AlarmReminder if anything throws; an exception after InsertOne still leaves the alarm
        /// document stored.
        /// </summary>
        public AlarmReminder CreateAlarmReminder(AlarmReminderDto objAlarmReminder)
        {
            AlarmReminder alarmReminderDetail = new AlarmReminder();
            try
            {
                // The repeat option is copied only when the listing exists and is not deleted. The
                // whole listing document is embedded as RepeatOptionDetail, and
                // SaveAlarmReminderNotification later reads its Name to pick the repeat period. An
                // unknown id leaves both fields untouched by this method.
                if (!string.IsNullOrEmpty(objAlarmReminder.RepeatOptionID))
                {
                    GenericListing gcdetail = _genericListing.Find(x => x._id == objAlarmReminder.RepeatOptionID && x.IsDeleted == false).FirstOrDefault();
                    if (gcdetail != null)
                    {
                        alarmReminderDetail.RepeatOptionID = gcdetail._id;
                        alarmReminderDetail.RepeatOptionDetail = gcdetail;
                    }
                }
                alarmReminderDetail.UserCompanyID = objAlarmReminder.UserCompanyID;
                alarmReminderDetail.Name = objAlarmReminder.Name;
                alarmReminderDetail.AlarmDate = objAlarmReminder.AlarmDate;
                alarmReminderDetail.AlarmTime = objAlarmReminder.AlarmTime;
                alarmReminderDetail.TargetID = objAlarmReminder.TargetID;
                alarmReminderDetail.TargetType = objAlarmReminder.TargetType;
                // The creator and updater are recorded as the company ID. Timestamps use server
                // local time through DateTime.Now, while AlarmServerDateTime is taken from the
                // caller unchanged.
                alarmReminderDetail.CreatedBy = objAlarmReminder.UserCompanyID;
                alarmReminderDetail.CreatedDate = DateTime.Now;
                alarmReminderDetail.UpdatedBy = objAlarmReminder.UserCompanyID;
                alarmReminderDetail.UpdatedDate = DateTime.Now;
                alarmReminderDetail.IsDeleted = false;
                alarmReminderDetail.IsOn = objAlarmReminder.IsOn;
                // AlarmServerDateTime is the instant the notifications are scheduled against. The
                // DTO must carry it, since AlarmDate and AlarmTime are not converted here.
                alarmReminderDetail.AlarmServerDateTime = objAlarmReminder.AlarmServerDateTime;
                _alarmReminder.InsertOne(alarmReminderDetail);
                // The follow-up steps run only when the insert left an _id on the object and the
                // alarm has a target.
                if (!string.IsNullOrEmpty(alarmReminderDetail._id))
                {
                    if (!string.IsNullOrEmpty(alarmReminderDetail.TargetID))
                    {
                        ArticleProduct articleDetail = _articleProduct.Find(x => x.IsDeleted == false && x.IsCustomerWallet == true && x._id == alarmReminderDetail.TargetID).FirstOrDefault();
                        // Sets IsAlarmSet on a matching non-deleted wallet article and writes the
                        // whole article back; if no such article exists, this step is skipped.
                        if (articleDetail != null && !string.IsNullOrEmpty(articleDetail._id))
                        {
                            articleDetail.IsAlarmSet = true;
                            articleDetail.UpdatedBy = alarmReminderDetail.UserCompanyID;
                            articleDetail.UpdatedDate = DateTime.Now;
                            _articleProduct.ReplaceOne(x => x._id == articleDetail._id, articleDetail);
                        }
                        // Called even when no article was found; SaveAlarmReminderNotification
                        // repeats the article lookup and creates nothing in that case. Its result
                        // is not checked, so a failure there does not change the returned alarm.
                        bool isCreatedNotification = SaveAlarmReminderNotification(alarmReminderDetail);

                    }
                }


            }
            catch (Exception ex)
            {
                alarmReminderDetail = new AlarmReminder();
            }
            return alarmReminderDetail;
        }
        /// <summary>
        /// Overwrites an existing non-deleted alarm of the same company with the DTO's values and
        /// rebuilds its pending notifications. Returns the updated entity, or an empty
        /// AlarmReminder when no match exists or an error occurs.
        /// </summary>
        public AlarmReminder UpdateAlarmReminder(AlarmReminderDto objAlarmReminder)
        {
            AlarmReminder objAlarmReminderDetail = new AlarmReminder();
            try
            {
                // The match needs both _id and UserCompanyID, so an id belonging to another
                // company finds nothing and the empty object is returned.
                AlarmReminder objDetail = _alarmReminder.Find(m => m.IsDeleted == false && m._id == objAlarmReminder._id && m.UserCompanyID == objAlarmReminder.UserCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    // An empty or unknown RepeatOptionID keeps the alarm's previous repeat option
                    // instead of clearing it.
                    if (!string.IsNullOrEmpty(objAlarmReminder.RepeatOptionID))
                    {
                        GenericListing gcdetail = _genericListing.Find(x => x._id == objAlarmReminder.RepeatOptionID && x.IsDeleted == false).FirstOrDefault();
                        if (gcdetail != null)
                        {
                            objDetail.RepeatOptionID = gcdetail._id;
                            objDetail.RepeatOptionDetail = gcdetail;
                        }
                    }
                    objDetail.UserCompanyID = objAlarmReminder.UserCompanyID;
                    objDetail.Name = objAlarmReminder.Name;
                    objDetail.AlarmDate = objAlarmReminder.AlarmDate;
                    objDetail.AlarmTime = objAlarmReminder.AlarmTime;
                    objDetail.TargetID = objAlarmReminder.TargetID;
                    objDetail.TargetType = objAlarmReminder.TargetType;
                    // CreatedBy and CreatedDate are kept from the stored document. IsDeleted is
                    // set to false, although the lookup has already excluded deleted alarms.
                    objDetail.UpdatedBy = objAlarmReminder.UserCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = false;
                    objDetail.IsOn = objAlarmReminder.IsOn;
                    objDetail.AlarmServerDateTime = objAlarmReminder.AlarmServerDateTime;
                    _alarmReminder.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    // Notifications are rebuilt only when the alarm has a target; an update that
                    // sets an empty TargetID leaves the old unsent notifications in place.
                    if (!string.IsNullOrEmpty(objDetail.TargetID))
                    {
                        ArticleProduct ArticleDetail = _articleProduct.Find(x => x.IsDeleted == false && x.IsCustomerWallet == true && x._id == objDetail.TargetID).FirstOrDefault();
                        if (ArticleDetail != null)
                        {
                            ArticleDetail.IsAlarmSet = true;
                            ArticleDetail.UpdatedDate = DateTime.Now;
                            ArticleDetail.UpdatedBy = objDetail.UserCompanyID;
                            _articleProduct.ReplaceOne(x => x._id == ArticleDetail._id, ArticleDetail);
                        }

                        //remove all previous notification of this alarm reminder
                        var notificationFilters =  Builders<Notification>.Filter.Where(x => x.IsDeleted == false && x.IsSent == false && x.UserCompanyID == objDetail.UserCompanyID && x.TargetID == objDetail._id && x.TargetType.ToLower() == "alarm_reminder");
                        // The old notifications must be deleted before
                        // SaveAlarmReminderNotification runs, so that the old schedule does not
                        // remain beside the new one. Only unsent, non-deleted notifications are
                        // removed, as hard deletes with one DeleteOne per document; sent ones
                        // stay. TargetType is lower-cased before comparing, so it matches the
                        // "ALARM_REMINDER" written by the generator.
                        var notificationList = _notification.Find(notificationFilters).ToList().OrderBy(x => x.CreatedDate).ToList();
                        if (notificationList != null && notificationList.Count>0)
                        {
                            foreach (var item in notificationList)
                            {
                                if (!string.IsNullOrEmpty(item._id))
                                    _notification.DeleteOne(x => x._id == item._id);
                            }
                        }

                        // Regenerates from the updated alarm, so a changed AlarmServerDateTime,
                        // repeat option or IsOn takes effect. If IsOn is now false, nothing is
                        // generated and the alarm is left without pending notifications.
                        var isCreatedNotification = SaveAlarmReminderNotification(objDetail);
                    }
                    objAlarmReminderDetail = objDetail;
                }

            }
            catch (Exception ex)
            {
                objAlarmReminderDetail = new AlarmReminder();
            }
            return objAlarmReminderDetail;
        }

        /// <summary>
        /// Soft-deletes one alarm of the company, removes its unsent notifications and recalculates
        /// the target article's IsAlarmSet flag. Returns true only when the alarm was found and
        /// every step ran without an exception. An alarm with an empty TargetID or UserCompanyID is
        /// not deleted, and false is returned.
        /// </summary>
        public bool DeleteAlarmReminder(string id, string userCompanyID)
        {
            bool blnFlag = false;
            try
            {
                AlarmReminder objAlarmReminder = _alarmReminder.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();

                if (objAlarmReminder != null && !string.IsNullOrEmpty(objAlarmReminder._id) && !string.IsNullOrEmpty(objAlarmReminder.TargetID) && !string.IsNullOrEmpty(objAlarmReminder.UserCompanyID))
                {
                    objAlarmReminder.IsDeleted = true;
                    objAlarmReminder.UpdatedBy = userCompanyID;
                    objAlarmReminder.UpdatedDate = DateTime.Now;
                    // The soft delete is written before the remaining-alarms query below, so that
                    // query no longer counts this alarm; with the order reversed, IsAlarmSet would
                    // stay true after the last alarm is removed.
                    _alarmReminder.ReplaceOne(m => m._id == objAlarmReminder._id, objAlarmReminder);
                    //remove all previous notification of this alarm reminder

                    var notificationFilters = Builders<Notification>.Filter.Where(x => x.IsDeleted == false && x.IsSent == false && x.UserCompanyID == objAlarmReminder.UserCompanyID && x.TargetID == objAlarmReminder._id && x.TargetType.ToLower() == "alarm_reminder");
                    // Same clearing as in UpdateAlarmReminder: unsent, non-deleted notifications
                    // targeting this alarm are hard-deleted one by one, and sent ones are kept.
                    var notificationList = _notification.Find(notificationFilters).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (notificationList != null && notificationList.Count > 0)
                    {
                        foreach (var item in notificationList)
                        {
                            if (!string.IsNullOrEmpty(item._id))
                                _notification.DeleteOne(x => x._id == item._id);
                        }
                    }

                    // Finds the other live alarms of this company on the same target; only whether
                    // the list is empty is used, not its order. For example, with two alarms on an
                    // article, deleting the first leaves one and IsAlarmSet stays true, and
                    // deleting the second leaves none and the flag becomes false.
                    var filters = Builders<AlarmReminder>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID== objAlarmReminder.UserCompanyID  && x.TargetID == objAlarmReminder.TargetID);
                    var AlarmReminderList = _alarmReminder.Find(filters).ToList().OrderBy(x => x.CreatedDate).ToList();

                    if (AlarmReminderList != null && AlarmReminderList.Count > 0)
                    {
                        // The article is rewritten with IsAlarmSet true, which also refreshes its
                        // UpdatedDate and UpdatedBy.
                        ArticleProduct ArticleDetail = _articleProduct.Find(x => x.IsDeleted == false && x.IsCustomerWallet == true && x._id == objAlarmReminder.TargetID).FirstOrDefault();
                        if (ArticleDetail != null && !string.IsNullOrEmpty(ArticleDetail._id))
                        {
                            ArticleDetail.IsAlarmSet = true;
                            ArticleDetail.UpdatedDate = DateTime.Now;
                            ArticleDetail.UpdatedBy = objAlarmReminder.UserCompanyID;
                            _articleProduct.ReplaceOne(x => x._id == ArticleDetail._id, ArticleDetail);
                        }

                       

                    }
                    else
                    {
                        // No live alarms remain for the target, so the article's flag is cleared.
                        ArticleProduct ArticleDetail = _articleProduct.Find(x => x.IsDeleted == false && x.IsCustomerWallet == true && x._id == objAlarmReminder.TargetID).FirstOrDefault();
                        if (ArticleDetail != null && !string.IsNullOrEmpty(ArticleDetail._id))
                        {
                            ArticleDetail.IsAlarmSet = false;
                            ArticleDetail.UpdatedDate = DateTime.Now;
                            ArticleDetail.UpdatedBy = objAlarmReminder.UserCompanyID;
                            _articleProduct.ReplaceOne(x => x._id == ArticleDetail._id, ArticleDetail);
                        }
                    }
                    blnFlag = true;
                }
            }
            catch (Exception ex)
            {
                blnFlag = false;
            }
            return blnFlag;
        }
        /// <summary>
        /// Finds the first live alarm of the company on the given target and deletes it through
        /// DeleteAlarmReminder. Only one alarm is removed per call: a target with three alarms
        /// needs three calls, and the one picked each time has no fixed order. Returns false when
        /// no alarm matches.
        /// </summary>
        public bool DeleteAlarmReminderByTargetId(string id, string userCompanyID)
        {
            bool blnFlag = false;
            try
            {
                AlarmReminder objAlarmReminder = _alarmReminder.Find(m => m.IsDeleted == false && m.TargetID == id && m.UserCompanyID == userCompanyID).FirstOrDefault();

                if (objAlarmReminder != null)
                {
                    blnFlag = DeleteAlarmReminder(objAlarmReminder._id, userCompanyID);
                }
            }
            catch (Exception ex)
            {
                blnFlag = false;
            }
            return blnFlag;
        }

        /// <summary>
        /// Switches an alarm on or off and keeps its notifications in line: off removes the unsent
        /// notifications, on generates them again from the stored alarm. Returns true once the
        /// alarm is saved, whether or not generation produced anything.
        /// </summary>
        public bool UpdateNotificationIsOn(string id, bool isPublish, string userCompanyID)
        {
            bool blnFlag = false;
            try
            {
                AlarmReminder alarmReminderDetail = _alarmReminder.Find(x => x.IsDeleted == false && x._id == id && x.UserCompanyID == userCompanyID).FirstOrDefault();
                if (alarmReminderDetail != null && !string.IsNullOrEmpty(alarmReminderDetail._id))
                {
                    // isPublish is stored as the alarm's IsOn value.
                    alarmReminderDetail.IsOn = isPublish;
                    alarmReminderDetail.UpdatedBy = userCompanyID;
                    alarmReminderDetail.UpdatedDate = DateTime.Now;
                    _alarmReminder.ReplaceOne(x => x._id == alarmReminderDetail._id, alarmReminderDetail);

                    // Reads the value just assigned, so isPublish decides which branch runs.
                    if (!alarmReminderDetail.IsOn)
                    {
                        //remove all previous notification of this alarm reminder

                        var notificationFilters = Builders<Notification>.Filter.Where(x => x.IsDeleted == false && x.IsSent == false && x.UserCompanyID == alarmReminderDetail.UserCompanyID && x.TargetID == alarmReminderDetail._id && x.TargetType.ToLower() == "alarm_reminder");
                        // Same clearing as in UpdateAlarmReminder; here it runs only when the
                        // alarm is switched off.
                        var notificationList = _notification.Find(notificationFilters).ToList().OrderBy(x => x.CreatedDate).ToList();
                        if (notificationList != null && notificationList.Count > 0)
                        {
                            foreach (var item in notificationList)
                            {
                                if (!string.IsNullOrEmpty(item._id))
                                    _notification.DeleteOne(x => x._id == item._id);
                            }
                        }
                    }
                    else
                    {
                        // Generation uses the RepeatOptionDetail embedded in the stored alarm.
                        // Unlike UpdateAlarmReminder, this branch does not delete the existing
                        // unsent notifications first.
                        SaveAlarmReminderNotification(alarmReminderDetail);
                    }
                    blnFlag = true;
                }
            }
            catch (Exception ex)
            {
                blnFlag = false;
            }
            return blnFlag;
        }


        /// <summary>
        /// Expands one alarm into notification documents, one per repeat period, walking backwards
        /// from AlarmServerDateTime towards now. Nothing is generated unless the alarm is on, its
        /// target is a live wallet article and RepeatOptionDetail.Name is yearly, half yearly,
        /// quarterly, monthly, weekly or daily, in any letter case. Returns true if at least one
        /// notification was inserted. It returns false otherwise, which includes a null
        /// AlarmServerDateTime or RepeatOptionDetail making the dereference throw into the catch.
        /// </summary>
        public bool SaveAlarmReminderNotification(AlarmReminder alarmReminder)
        {
            bool blnFlag = false;
            try
            {

                if (alarmReminder.IsOn)
                {
                    // Only ArticleName of this article is used, in each notification's
                    // description; a missing or deleted article means no notifications.
                    ArticleProduct allotmentDetail = _articleProduct.Find(x => x.IsDeleted == false && x.IsCustomerWallet == true && x._id == alarmReminder.TargetID).FirstOrDefault();
                    if (allotmentDetail != null && !string.IsNullOrEmpty(allotmentDetail._id))
                    {
                        // The six branches differ only in the guard, the step size and the word in
                        // the description; each comparison lower-cases RepeatOptionDetail.Name
                        // again.
                        if (alarmReminder.RepeatOptionDetail.Name.ToLower() == "yearly")
                        {
                            // For the four month-based periods the guard compares calendar dates
                            // only, the alarm's date in its own offset against today's UTC date,
                            // so an alarm earlier today passes. The loop condition then compares
                            // full instants, and if the alarm time has already gone, nothing is
                            // inserted.
                            if (alarmReminder.AlarmServerDateTime.Value.Date >= DateTime.UtcNow.Date)
                            {
                                var tempAllotmentDate = alarmReminder.AlarmServerDateTime.Value;
                                // Yearly example: an alarm 2 years and 3 months ahead gets
                                // notifications at that instant, 1 year 3 months ahead and 3
                                // months ahead; the next step lands 9 months in the past and ends
                                // the loop.
                                while (tempAllotmentDate >= DateTimeOffset.UtcNow)
                                {

                                    Notification objNotification = new Notification();
                                    objNotification.UserCompanyID = alarmReminder.UserCompanyID;
                                    objNotification.Title = "Alarm Reminder";
                                    objNotification.Description = " Alarm reminder is saved yearly for " + allotmentDetail.ArticleName;
                                    // Every notification in the series gets the alarm's own time
                                    // as NotificationExpiryDate. NotificationDate and
                                    // NotificationSentDate hold the step's clock time in its
                                    // offset, and NotificationServerDateTime holds the same step
                                    // as UTC.
                                    objNotification.NotificationExpiryDate = alarmReminder.AlarmServerDateTime.Value.DateTime;
                                    objNotification.NotificationDate = tempAllotmentDate.DateTime;
                                    objNotification.NotificationSentDate = tempAllotmentDate.DateTime;
                                    objNotification.TargetID = alarmReminder._id;
                                    objNotification.TargetType = "ALARM_REMINDER";
                                    objNotification.IsDeleted = false;
                                    objNotification.CreatedBy = alarmReminder.UserCompanyID;
                                    objNotification.UpdatedBy = alarmReminder.UserCompanyID;
                                    objNotification.CreatedDate = DateTime.Now;
                                    objNotification.UpdatedDate = DateTime.Now;
                                    objNotification.IsRead = false;
                                    objNotification.IsSent = false;
                                    objNotification.NotificationServerDateTime = tempAllotmentDate.UtcDateTime;
                                    _notification.InsertOne(objNotification);
                                    blnFlag = true;
                                    // Steps back one year, keeping the offset; AddYears moves a
                                    // leap day to the last day of February when the target year is
                                    // not a leap year.
                                    tempAllotmentDate = tempAllotmentDate.AddYears(-1);
                                }
                            }
                        }
                        else if (alarmReminder.RepeatOptionDetail.Name.ToLower() == "half yearly")
                        {
                            // Same calendar-date guard as in the yearly branch.
                            if (alarmReminder.AlarmServerDateTime.Value.Date >= DateTime.UtcNow.Date)
                            {
                                var tempAllotmentDate = alarmReminder.AlarmServerDateTime.Value;
                                while (tempAllotmentDate >= DateTimeOffset.UtcNow)
                                {

                                    Notification objNotification = new Notification();
                                    objNotification.UserCompanyID = alarmReminder.UserCompanyID;
                                    objNotification.Title = "Alarm Reminder";
                                    objNotification.Description = " Alarm reminder is saved half yearly for " + allotmentDetail.ArticleName;
                                    objNotification.NotificationExpiryDate = alarmReminder.AlarmServerDateTime.Value.DateTime;
                                    objNotification.NotificationDate = tempAllotmentDate.DateTime;
                                    objNotification.NotificationSentDate = tempAllotmentDate.DateTime;
                                    objNotification.TargetID = alarmReminder._id;
                                    objNotification.TargetType = "ALARM_REMINDER";
                                    objNotification.IsDeleted = false;
                                    objNotification.CreatedBy = alarmReminder.UserCompanyID;
                                    objNotification.UpdatedBy = alarmReminder.UserCompanyID;
                                    objNotification.CreatedDate = DateTime.Now;
                                    objNotification.UpdatedDate = DateTime.Now;
                                    objNotification.IsRead = false;
                                    objNotification.IsSent = false;
                                    objNotification.NotificationServerDateTime = tempAllotmentDate.UtcDateTime;
                                    _notification.InsertOne(objNotification);
                                    blnFlag = true;
                                    // Six-month step. AddMonths clamps the day to the length of
                                    // the target month, so stepping back from the 31st can land on
                                    // the 30th, and later steps continue from that clamped day.
                                    tempAllotmentDate = tempAllotmentDate.AddMonths(-6);
                                }
                            }
                        }
                        else if (alarmReminder.RepeatOptionDetail.Name.ToLower() == "quarterly")
                        {
                            if (alarmReminder.AlarmServerDateTime.Value.Date >= DateTime.UtcNow.Date)
                            {
                                var tempAllotmentDate = alarmReminder.AlarmServerDateTime.Value;
                                while (tempAllotmentDate >= DateTimeOffset.UtcNow)
                                {
                                    Notification objNotification = new Notification();
                                    objNotification.UserCompanyID = alarmReminder.UserCompanyID;
                                    objNotification.Title = "Alarm Reminder";
                                    objNotification.Description = " Alarm reminder is saved quarterly for " + allotmentDetail.ArticleName;
                                    objNotification.NotificationExpiryDate = alarmReminder.AlarmServerDateTime.Value.DateTime;
                                    objNotification.NotificationDate = tempAllotmentDate.DateTime;
                                    objNotification.NotificationSentDate = tempAllotmentDate.DateTime;
                                    objNotification.TargetID = alarmReminder._id;
                                    objNotification.TargetType = "ALARM_REMINDER";
                                    objNotification.IsDeleted = false;
                                    objNotification.CreatedBy = alarmReminder.UserCompanyID;
                                    objNotification.UpdatedBy = alarmReminder.UserCompanyID;
                                    objNotification.CreatedDate = DateTime.Now;
                                    objNotification.UpdatedDate = DateTime.Now;
                                    objNotification.IsRead = false;
                                    objNotification.IsSent = false;
                                    objNotification.NotificationServerDateTime = tempAllotmentDate.UtcDateTime;
                                    _notification.InsertOne(objNotification);
                                    blnFlag = true;
                                    // Three-month step, with the same day clamping as in the
                                    // half-yearly branch.
                                    tempAllotmentDate = tempAllotmentDate.AddMonths(-3);
                                }
                            }
                        }
                        else if (alarmReminder.RepeatOptionDetail.Name.ToLower() == "monthly")
                        {
                            if (alarmReminder.AlarmServerDateTime.Value.Date >= DateTime.UtcNow.Date)
                            {
                                var tempAllotmentDate = alarmReminder.AlarmServerDateTime.Value;
                                // Monthly example: an alarm 2 months and 10 days ahead gets
                                // notifications at that instant, 1 month 10 days ahead and 10 days
                                // ahead; the next step lands about 20 days in the past and ends
                                // the loop.
                                while (tempAllotmentDate >= DateTimeOffset.UtcNow)
                                {
                                    Notification objNotification = new Notification();
                                    objNotification.UserCompanyID = alarmReminder.UserCompanyID;
                                    objNotification.Title = "Alarm Reminder";
                                    objNotification.Description = " Alarm reminder is saved monthly for " + allotmentDetail.ArticleName;
                                    objNotification.NotificationExpiryDate = alarmReminder.AlarmServerDateTime.Value.DateTime;
                                    objNotification.NotificationDate = tempAllotmentDate.DateTime;
                                    objNotification.NotificationSentDate = tempAllotmentDate.DateTime;
                                    objNotification.TargetID = alarmReminder._id;
                                    objNotification.TargetType = "ALARM_REMINDER";
                                    objNotification.IsDeleted = false;
                                    objNotification.CreatedBy = alarmReminder.UserCompanyID;
                                    objNotification.UpdatedBy = alarmReminder.UserCompanyID;
                                    objNotification.CreatedDate = DateTime.Now;
                                    objNotification.UpdatedDate = DateTime.Now;
                                    objNotification.IsRead = false;
                                    objNotification.IsSent = false;
                                    objNotification.NotificationServerDateTime = tempAllotmentDate.UtcDateTime;
                                    _notification.InsertOne(objNotification);
                                    blnFlag = true;
                                    tempAllotmentDate = tempAllotmentDate.AddMonths(-1);
                                }
                            }
                        }
                        else if (alarmReminder.RepeatOptionDetail.Name.ToLower() == "weekly")
                        {
                            // Weekly and daily compare full instants in the guard, so an alarm
                            // whose time has already passed today never enters the loop.
                            if (alarmReminder.AlarmServerDateTime.Value >= DateTime.UtcNow)
                            {
                                var tempAllotmentDate = alarmReminder.AlarmServerDateTime.Value;
                                while (tempAllotmentDate >= DateTimeOffset.UtcNow)
                                {
                                    Notification objNotification = new Notification();
                                    objNotification.UserCompanyID = alarmReminder.UserCompanyID;
                                    objNotification.Title = "Alarm Reminder";
                                    objNotification.Description = " Alarm reminder is saved weekly for " + allotmentDetail.ArticleName;
                                    objNotification.NotificationExpiryDate = alarmReminder.AlarmServerDateTime.Value.DateTime;
                                    objNotification.NotificationDate = tempAllotmentDate.DateTime;
                                    objNotification.NotificationSentDate = tempAllotmentDate.DateTime;
                                    objNotification.TargetID = alarmReminder._id;
                                    objNotification.TargetType = "ALARM_REMINDER";
                                    objNotification.IsDeleted = false;
                                    objNotification.CreatedBy = alarmReminder.UserCompanyID;
                                    objNotification.UpdatedBy = alarmReminder.UserCompanyID;
                                    objNotification.CreatedDate = DateTime.Now;
                                    objNotification.UpdatedDate = DateTime.Now;
                                    objNotification.IsRead = false;
                                    objNotification.IsSent = false;
                                    objNotification.NotificationServerDateTime = tempAllotmentDate.UtcDateTime;
                                    _notification.InsertOne(objNotification);
                                    blnFlag = true;
                                    tempAllotmentDate = tempAllotmentDate.AddDays(-7);
                                }
                            }
                        }
                        else if (alarmReminder.RepeatOptionDetail.Name.ToLower() == "daily")
                        {
                            if (alarmReminder.AlarmServerDateTime.Value >= DateTime.UtcNow)
                            {
                                var tempAllotmentDate = alarmReminder.AlarmServerDateTime.Value;
                                // Daily example: an alarm 3.5 days ahead gets four notifications,
                                // at 3.5, 2.5, 1.5 and 0.5 days ahead. A far-off alarm gets one
                                // document per day down to now, about 365 for an alarm a year
                                // ahead, each written with its own InsertOne.
                                while (tempAllotmentDate >= DateTimeOffset.UtcNow)
                                {
                                    Notification objNotification = new Notification();
                                    objNotification.UserCompanyID = alarmReminder.UserCompanyID;
                                    objNotification.Title = "Alarm Reminder";
                                    objNotification.Description = " Alarm reminder is saved daily for " + allotmentDetail.ArticleName;
                                    objNotification.NotificationExpiryDate = alarmReminder.AlarmServerDateTime.Value.DateTime;
                                    objNotification.NotificationDate = tempAllotmentDate.DateTime;
                                    objNotification.NotificationSentDate = tempAllotmentDate.DateTime;
                                    objNotification.TargetID = alarmReminder._id;
                                    objNotification.TargetType = "ALARM_REMINDER";
                                    objNotification.IsDeleted = false;
                                    objNotification.CreatedBy = alarmReminder.UserCompanyID;
                                    objNotification.UpdatedBy = alarmReminder.UserCompanyID;
                                    objNotification.CreatedDate = DateTime.Now;
                                    objNotification.UpdatedDate = DateTime.Now;
                                    objNotification.IsRead = false;
                                    objNotification.IsSent = false;
                                    objNotification.NotificationServerDateTime = tempAllotmentDate.UtcDateTime;
                                    _notification.InsertOne(objNotification);
                                    blnFlag = true;
                                    tempAllotmentDate = tempAllotmentDate.AddDays(-1);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception partway through the loop leaves the notifications already inserted
                // in place and returns false.
                blnFlag = false;
            }
            return blnFlag;
        }

        /// <summary>
        /// Inserts the error log and returns the _id the insert left on it, or an empty string if
        /// the insert throws.
        /// </summary>
        public string CreateErrorLog(ErrorLog objErrorLog)
        {
            string ErrorLogID = string.Empty;
            try
            {
                _errorLog.InsertOne(objErrorLog);
                ErrorLogID = objErrorLog._id;
            }
            catch (Exception ex)
            {
                ErrorLogID = string.Empty;
            }
            return ErrorLogID;
        }

        /// <summary>
        /// Combines a date with an "hours:minutes" string into one DateTime by taking the date part
        /// of TempDate and adding the hours and minutes to its midnight. Returns null for an empty
        /// string or one that does not split into exactly two non-empty parts; "09:30:00" therefore
        /// gives null without any error log.
        /// </summary>
        public DateTime? CreateNotificationDateByAlarmDateAndTime(DateTime TempDate, string TempTime)
        {
            DateTime? TempDateTime = null;
            try
            {
                if (!string.IsNullOrEmpty(TempTime))
                {
                    string[] TempTimeArr = TempTime.Split(':').ToArray();
                    if (TempTimeArr != null && TempTimeArr.Length == 2)
                    {
                        string Temphour = TempTimeArr[0];
                        string TempMinute =TempTimeArr[1];
                        if (!string.IsNullOrEmpty(Temphour) && !string.IsNullOrEmpty(TempMinute))
                        {
                            DateTime tempconvertedDate = TempDate.Date;
                            // Hours and minutes are added without range checks, so large values
                            // roll forward: "25:90" gives 02:30 on the next day, and "9:5" gives
                            // 09:05. The Kind of TempDate is kept.
                            tempconvertedDate = tempconvertedDate.AddHours(Convert.ToInt32(Temphour));
                            TempDateTime = tempconvertedDate.AddMinutes(Convert.ToInt32(TempMinute));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Non-numeric parts make Convert.ToInt32 throw; the message is written to the
                // error log with a fixed ShortDescription, and null is returned.
                ErrorLog errorLog = new ErrorLog();
                errorLog.ErrorSection = ex.Message.ToString();
                errorLog.FullDescription = ex.Message.ToString();
                errorLog.ShortDescription = "1484";
                CreateErrorLog(errorLog);

                TempDateTime = null;
            }
            return TempDateTime;
        }

        /// <summary>
        /// Sets AlarmServerDateTime to the current UTC instant on every document in the alarm
        /// collection, including soft-deleted alarms and those of every company, replacing each
        /// document in turn. Notifications are not regenerated. Returns true if at least one
        /// document was rewritten, and false for an empty collection or on an exception; after an
        /// exception, documents already replaced keep the new value.
        /// </summary>
        public bool UpdateAlarmServerDateTime()
        {
            bool blnFlag = false;
            try
            {
                List<AlarmReminder> alarmReminderlist = _alarmReminder.AsQueryable().ToList();
                foreach (AlarmReminder alarm in alarmReminderlist)
                {
                    // UtcNow is read again for each alarm, so the stored values differ by the time
                    // each replace takes and are not one shared instant.
                    alarm.AlarmServerDateTime = DateTimeOffset.UtcNow;
                    _alarmReminder.ReplaceOne(x => x._id == alarm._id, alarm);
                    blnFlag = true;
                }
            }
            catch (Exception ex)
            {
                blnFlag = false;
            }
            return blnFlag;
        }
        #endregion

    }
}
