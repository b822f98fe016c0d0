/*
 * Creates an article product for the mobile app from an incoming DTO and stores it in MongoDB
 * together with any records it depends on. The single method first resolves the owning user
 * company. It then normalises the article's server time, resolves category, subcategory, currency
 * and article type (creating default category records when none exist), copies the remaining
 * fields and inserts the article. After the insert it raises the package usage counter of the
 * company or its parent and schedules warranty-reminder notifications, working across the
 * _userCompany, _category, _genericListing, _articleProduct, _userPackageFeature and _notification
 * collections. The caller gets the inserted entity back, or an empty ArticleProduct when the
 * company cannot be resolved or any step throws.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Linq;


namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        /// <summary>
        /// Returns the populated entity after insertion. An ArticleProduct with no _id comes back
        /// when UserCompanyID is empty, the company is missing or deleted, or an exception is
        /// caught, even if some inserts had already succeeded. The DTO is also changed: its
        /// ArticleServerDateTime is replaced by the converted value before it is copied.
        /// </summary>
        public ArticleProduct AppCreateArticleProduct(ArticleProductDto objArticleProduct)
        {
            // Starts empty so that every early-out path returns an entity without _id rather than
            // null.
            var articleDetail = new ArticleProduct();
            // Every database call below sits inside this try; the catch discards the partly built
            // entity but does not undo writes that were already made.
            try
            {
                // Without a company id nothing is looked up or written, and the empty entity is
                // returned.
                if (!string.IsNullOrEmpty(objArticleProduct.UserCompanyID))
                {
                    // Soft-deleted companies count as missing; if several documents match,
                    // FirstOrDefault takes the first one.
                    var userCompany = _userCompany.Find(m => m._id == objArticleProduct.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (userCompany != null && !string.IsNullOrEmpty(userCompany._id))
                    {
                        //Treat the received time as UTC and convert it to the local time zone
                        var unspecified = new DateTime(objArticleProduct.ArticleServerDateTime.Year, objArticleProduct.ArticleServerDateTime.Month, objArticleProduct.ArticleServerDateTime.Day, objArticleProduct.ArticleServerDateTime.Hour, objArticleProduct.ArticleServerDateTime.Minute, objArticleProduct.ArticleServerDateTime.Second);
                        // The components copied above drop milliseconds and any offset the
                        // incoming value had, and SpecifyKind labels that wall-clock reading as
                        // UTC, e.g. components 10:30:15 become 10:30:15 UTC.
                        unspecified = DateTime.SpecifyKind(unspecified, DateTimeKind.Utc);
                        TimeZoneInfo zone = TimeZoneInfo.Local;
                        // ConvertTime returns a Local-kind DateTime for the same instant, and the
                        // implicit conversion gives it the local offset, so on a server at UTC+2
                        // the example becomes 12:30:15 +02:00.
                        DateTimeOffset utc = TimeZoneInfo.ConvertTime(unspecified, zone);
                        // Writing back into the DTO matters because the warranty checks below read
                        // objArticleProduct.ArticleServerDateTime as well as the copy on
                        // articleDetail, and both must hold the converted value.
                        objArticleProduct.ArticleServerDateTime = utc;
                        //end

                        articleDetail.UserCompanyID = userCompany._id;
                        // The full company document is embedded in the article alongside its id.
                        articleDetail.UserDetail = userCompany;
                        if (!string.IsNullOrEmpty(objArticleProduct.CategoryID))
                        {
                            // An explicit category must belong to the same company, be flagged for
                            // the mobile app and be live; if it is not found, CategoryID stays
                            // unset and no default is substituted.
                            var CategoryDetail = _category.Find(x => x._id == objArticleProduct.CategoryID && x.IsMobileAPP == true && x.UserCompanyID == objArticleProduct.UserCompanyID
                                                                && x.IsDeleted == false).FirstOrDefault();
                            if (CategoryDetail != null)
                            {
                                articleDetail.CategoryID = CategoryDetail._id;
                                //save categorydetail
                                articleDetail.Categorydetail = CategoryDetail;
                            }
                        }
                        else
                        {
                            // Without a CategoryID the company's default root category is used;
                            // root categories are the ones with ParentID "0".
                            var categorydetail = _category.Find(x => x.IsDeleted == false && x.IsMobileAPP == true && x.UserCompanyID == objArticleProduct.UserCompanyID && x.IsDefault == true && x.ParentID == "0").FirstOrDefault();
                            // First use for this company: create the default root category and
                            // then its default child, so that later articles find both through the
                            // lookups here and below.
                            if (categorydetail == null)
                            {
                                var insertionCategory = new Category();
                                insertionCategory.UserCompanyID = objArticleProduct.UserCompanyID;
                                insertionCategory.Name = "UnCategorised";                                
                                insertionCategory.CreatedBy = objArticleProduct.UserCompanyID;
                                insertionCategory.UpdatedBy = objArticleProduct.UserCompanyID;
                                insertionCategory.ParentID = "0";
                                insertionCategory.CreatedDate = DateTime.Now;
                                insertionCategory.UpdatedDate = DateTime.Now;
                                insertionCategory.IsDeleted = false;
                                insertionCategory.IsDefault = true;
                                insertionCategory.IsMobileAPP = true;
                                // Later lines read insertionCategory._id after this call and rely
                                // on the insert having filled it in.
                                _category.InsertOne(insertionCategory);
                                // The child is only created when the root received an id, because
                                // that id becomes the child's ParentID.
                                if (!string.IsNullOrEmpty(insertionCategory._id))
                                {
                                    var insertionsubCategory = new Category();
                                    insertionsubCategory.UserCompanyID = objArticleProduct.UserCompanyID;
                                    insertionsubCategory.Name = "UnSubCategorised";                                    
                                    insertionsubCategory.CreatedBy = objArticleProduct.UserCompanyID;
                                    insertionsubCategory.UpdatedBy = objArticleProduct.UserCompanyID;
                                    insertionsubCategory.ParentID = insertionCategory._id;
                                    insertionsubCategory.CreatedDate = DateTime.Now;
                                    insertionsubCategory.UpdatedDate = DateTime.Now;
                                    insertionsubCategory.IsDeleted = false;
                                    insertionsubCategory.IsDefault = true;
                                    insertionsubCategory.IsMobileAPP = true;
                                    _category.InsertOne(insertionsubCategory);
                                }
                                // The child inserted above is not attached here; the subcategory
                                // step below finds it again through its ParentID, so no second
                                // child is inserted.
                                articleDetail.CategoryID = insertionCategory._id;
                                articleDetail.Categorydetail = insertionCategory;
                            }
                            else
                            {
                                articleDetail.CategoryID = categorydetail._id;
                                articleDetail.Categorydetail = categorydetail;
                            }
                        }

                        // This step must run after the category step, because its fallback lookup
                        // keys on articleDetail.CategoryID.
                        if (!string.IsNullOrEmpty(objArticleProduct.SubCategoryID))
                        {
                            // An explicit subcategory is checked only for company, mobile flag and
                            // deletion; its ParentID is not compared with the chosen category. If
                            // it is not found, SubCategoryID stays unset.
                            var SubCategoryDetail = _category.Find(x => x._id == objArticleProduct.SubCategoryID && x.UserCompanyID == objArticleProduct.UserCompanyID
                                                                && x.IsDeleted == false && x.IsMobileAPP == true).FirstOrDefault();
                            if (SubCategoryDetail != null)
                            {
                                articleDetail.SubCategoryID = SubCategoryDetail._id;
                                articleDetail.SubCategoryDetail = SubCategoryDetail;
                            }
                        }
                        else
                        {
                            // Fallback: the default live child of whichever category was set
                            // above, e.g. the UnSubCategorised record just created for a new root.
                            var categorydetail = _category.Find(x => x.IsDefault == true && x.IsMobileAPP == true && x.UserCompanyID == objArticleProduct.UserCompanyID && x.IsDeleted == false && x.ParentID == articleDetail.CategoryID).FirstOrDefault();
                            if (categorydetail != null)
                            {
                                articleDetail.SubCategoryID = categorydetail._id;
                                articleDetail.SubCategoryDetail = categorydetail;
                            }
                            else
                            {
                                // No default child exists under the chosen category, so one is
                                // created with articleDetail.CategoryID as its parent.
                                var insertionsubCategory = new Category();
                                insertionsubCategory.UserCompanyID = objArticleProduct.UserCompanyID;
                                insertionsubCategory.Name = "UnSubCategorised";                                
                                insertionsubCategory.CreatedBy = objArticleProduct.UserCompanyID;
                                insertionsubCategory.UpdatedBy = objArticleProduct.UserCompanyID;
                                insertionsubCategory.ParentID = articleDetail.CategoryID;
                                insertionsubCategory.CreatedDate = DateTime.Now;
                                insertionsubCategory.UpdatedDate = DateTime.Now;
                                insertionsubCategory.IsDeleted = false;
                                insertionsubCategory.IsDefault = true;
                                insertionsubCategory.IsMobileAPP = true;
                                _category.InsertOne(insertionsubCategory);

                                // The new child's id and document are taken straight from the
                                // inserted object.
                                articleDetail.SubCategoryID = insertionsubCategory._id;
                                articleDetail.SubCategoryDetail = insertionsubCategory;
                            }
                        }

                        // Currency and article type both come from the shared generic listing
                        // collection. An explicit id is matched whatever its Category value, while
                        // the fallback picks the default entry of the matching Category, compared
                        // case-insensitively via ToLower.
                        if (!string.IsNullOrEmpty(objArticleProduct.CurrencyID))
                        {
                            var CurrencyDetail = _genericListing.Find(x => x._id == objArticleProduct.CurrencyID && x.IsDeleted == false).FirstOrDefault();
                            if (CurrencyDetail != null)
                            {
                                articleDetail.CurrencyID = CurrencyDetail._id;
                                articleDetail.CurrencyDetail = CurrencyDetail;
                            }
                        }
                        else
                        {
                            // If no default currency exists, CurrencyID stays unset and the
                            // article is still saved.
                            var defaultCurrency = _genericListing.Find(x => x.IsDefault == true && x.Category.ToLower() == "currency" && x.IsDeleted == false).FirstOrDefault();
                            if (defaultCurrency != null)
                            {
                                articleDetail.CurrencyID = defaultCurrency._id;
                                articleDetail.CurrencyDetail = defaultCurrency;
                            }
                        }

                        // Same pattern as currency: an unknown id leaves ArticleTypeID unset
                        // without falling back to the default.
                        if (!string.IsNullOrEmpty(objArticleProduct.ArticleTypeID))
                        {
                            var ArticleTypeDetail = _genericListing.Find(x => x._id == objArticleProduct.ArticleTypeID && x.IsDeleted == false).FirstOrDefault();
                            if (ArticleTypeDetail != null)
                            {
                                articleDetail.ArticleTypeID = ArticleTypeDetail._id;
                                articleDetail.ArticleType = ArticleTypeDetail;
                            }
                        }
                        else
                        {
                            // The default lookup uses the lower-case category key "articletype".
                            var defaultArticleType = _genericListing.Find(x => x.IsDefault == true && x.Category.ToLower() == "articletype" && x.IsDeleted == false).FirstOrDefault();
                            if (defaultArticleType != null)
                            {
                                articleDetail.ArticleTypeID = defaultArticleType._id;
                                articleDetail.ArticleType = defaultArticleType;
                            }
                        }

                        //7. Set Parmeters
                        //7.0 ArticleNumber
                        articleDetail.ArticleNumber = objArticleProduct.ArticleNumber;

                        //7.1 Name
                        articleDetail.IsNameAndCatDisplay = true;
                        // Display flags in this block are forced to true for every app-created
                        // article; only the value fields come from the DTO.
                        articleDetail.ArticleName = objArticleProduct.ArticleName;

                        //7.2 Is Certificate display
                        articleDetail.IsCertificateDisplay = true;

                        //7.3 Price

                        articleDetail.IsPriceDisplay = true;
                        articleDetail.RegularPrice = objArticleProduct.RegularPrice;
                        articleDetail.SellPrice = objArticleProduct.SellPrice;

                        //7.4 Label
                        articleDetail.IsLabelDisplay = true;
                        // LabelID is stored as given, without the existence check applied to
                        // category, currency and article type.
                        articleDetail.LabelID = objArticleProduct.LabelID;

                        //7.5 SKU
                        articleDetail.IsSKUDisplay = true;

                        //7.6 Size
                        articleDetail.IsSizeTabelDisplay = true;
                        articleDetail.SizeTabel = objArticleProduct.SizeTabel;

                        //7.7 Description
                        articleDetail.IsArticleDescriptionDisplay = true;

                        //7.8 Type
                        articleDetail.IsArticleTypeDisplay = true;

                        //7.9 Image
                        articleDetail.IsArticleImageDisplay = true;

                        //7.10 Document
                        articleDetail.IsArticleDocumentDisplay = true;

                        //7.11 Video
                        articleDetail.IsArticleVideoDisplay = true;

                        //7.12 Weblink
                        articleDetail.IsArticleWebLinkDisplay = true;

                        //7.13 TravelDistance
                        articleDetail.IsTravelDistanceEnable = true;


                        //7.14  IsEnableMadeIndisplay
                        articleDetail.IsEnableMadeIndisplay = true;

                        //7.15  IsArticleDistanceDisplay
                        articleDetail.IsArticleDistanceDisplay = true;

                        articleDetail.ArticleSKU = objArticleProduct.ArticleSKU;
                        articleDetail.ArticlePics = objArticleProduct.ArticlePics;
                                                
                        //7.17 Short Description
                        articleDetail.IsShortDescriptionDisplay = true;
                        articleDetail.ShortDescription = objArticleProduct.ShortDescription;

                        // IsProduct is taken from the DTO rather than forced to true like the
                        // display flags.
                        articleDetail.IsProduct = objArticleProduct.IsProduct;


                        //7.18 Product Chat

                        articleDetail.IsArticleChatDisplay = true;

                        //7.19 Related Product

                        articleDetail.IsRelatedProductDisplay = true;

                        //7.20 Other Field Implementation

                        articleDetail.CreatedBy = objArticleProduct.UserCompanyID;
                        // Audit fields use server local time via DateTime.Now, while the warranty
                        // logic below compares against UTC; CreatedBy and UpdatedBy hold the
                        // company id.
                        articleDetail.CreatedDate = DateTime.Now;
                        articleDetail.UpdatedBy = objArticleProduct.UserCompanyID;
                        articleDetail.UpdatedDate = DateTime.Now;

                        articleDetail.IsCustomerWallet = true; //Always true

                        //New features 

                        articleDetail.IsAlarmSet = objArticleProduct.IsAlarmSet;

                        // Warranty and wish-list fields are copied without checks;
                        // WarrantyExpiryDate is used below only in the notification text.
                        articleDetail.PurchaseDate = objArticleProduct.PurchaseDate;
                        articleDetail.WarrantyExpiryDate = objArticleProduct.WarrantyExpiryDate;
                        articleDetail.Remarks = objArticleProduct.Remarks;

                        articleDetail.IsMyWishList = objArticleProduct.IsMyWishList;
                        articleDetail.IsDeleted = false;

                        // Only the last path segment of the old scan URL is stored.
                        if (!string.IsNullOrEmpty(objArticleProduct.OldScanURL))
                        {
                            // Split always yields at least one element, so "a/b/c123" gives
                            // "c123", a value with no slash is kept whole, and a value ending in a
                            // slash gives an empty string.
                            var splitOldurl = objArticleProduct.OldScanURL.ToString().Split('/').ToList();
                            if (splitOldurl != null && splitOldurl.Count > 0)
                            {
                                articleDetail.OldScanURL = splitOldurl.LastOrDefault();
                            }
                        }

                        articleDetail.QrCodeContent = objArticleProduct.QrCodeContent;
                        articleDetail.AddedDate = objArticleProduct.AddedDate;
                        articleDetail.IsOn = objArticleProduct.IsOn;
                        // This is the value converted at the top of the method, not the raw input.
                        articleDetail.ArticleServerDateTime = objArticleProduct.ArticleServerDateTime;
                        articleDetail.WarrantyExpiryType = objArticleProduct.WarrantyExpiryType;
                        articleDetail.WarrantyExpiryDateList = objArticleProduct.WarrantyExpiryDateList;
                        articleDetail.IsNotificationFire = objArticleProduct.IsNotificationFire;
                        // The article is saved before the counter update and the notifications,
                        // because the follow-up work depends on the insert and the notifications
                        // carry its _id as TargetID.
                        _articleProduct.InsertOne(articleDetail);
                        // Follow-up work runs only when the insert left a non-empty _id on the
                        // entity.
                        if (articleDetail != null && !string.IsNullOrEmpty(articleDetail._id))
                        {
                            //Reduce Saving Capacity
                            UserPackageFeature UPFDetail = new UserPackageFeature();
                            // Usage is charged to the parent company's package when the company
                            // has a ParentID, otherwise to its own; only an active, live feature
                            // record counts.
                            if (!string.IsNullOrEmpty(userCompany.ParentID))
                            {
                                UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userCompany.ParentID).FirstOrDefault();
                            }
                            else
                            {
                                UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userCompany._id).FirstOrDefault();
                            }
                            // When no package record is found, the article stays saved and no
                            // count changes.
                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                            {
                                // Read-modify-write: the whole document is replaced with the count
                                // one higher, e.g. 4 becomes 5.
                                UPFDetail.ArticalSavingCountUsed = UPFDetail.ArticalSavingCountUsed + 1;
                                UPFDetail.UpdatedDate = System.DateTime.Now;
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                            }

                            // Warranty

                            if (articleDetail.ArticleServerDateTime.Value.DateTime > System.DateTime.UtcNow)
                            {
                                // Reminders are scheduled only when the local wall-clock reading
                                // of the article's server time is later than DateTime.UtcNow, the
                                // article is switched on, a repeat type is given and
                                // IsNotificationFire is true; otherwise nothing is scheduled.
                                if (articleDetail.IsOn == true)
                                {
                                    if (!string.IsNullOrEmpty(objArticleProduct.WarrantyExpiryType) && objArticleProduct.IsNotificationFire == true)
                                    {
                                        // The repeat type is matched case-insensitively; values
                                        // other than daily, weekly, monthly or custom schedule
                                        // nothing.
                                        if (objArticleProduct.WarrantyExpiryType.ToLower() == "daily")
                                        {
                                            // Daily reminders are created only when the converted
                                            // server time's date lies after today's UTC date.
                                            if (objArticleProduct.ArticleServerDateTime.Date > System.DateTime.UtcNow.Date)
                                            {
                                                // Walks back one day at a time from midnight of the
                                                // target date (local offset) down to, but not
                                                // including, today's date, with one notification per
                                                // day; e.g. a target three days ahead gives
                                                // reminders for +3, +2 and +1 days.
                                                for (var day = (DateTimeOffset)articleDetail.ArticleServerDateTime.Value.Date; day > (DateTimeOffset)System.DateTimeOffset.UtcNow.Date; day = day.AddDays(-1))
                                                {
                                                    Notification notificationData = new Notification();
                                                    notificationData.UserCompanyID = objArticleProduct.UserCompanyID;
                                                    notificationData.Title = "Product Warranty Expired";
                                                    // ToShortDateString formats the warranty date with
                                                    // the server's current culture.
                                                    notificationData.Description = articleDetail.ArticleName + " Product warranty is expired on " + articleDetail.WarrantyExpiryDate.ToShortDateString();
                                                    // NotificationExpiryDate holds the article's local
                                                    // wall-clock time, while NotificationServerDateTime
                                                    // below holds the UTC instant of each reminder day.
                                                    notificationData.NotificationExpiryDate = articleDetail.ArticleServerDateTime.Value.DateTime;
                                                    notificationData.NotificationDate = day.DateTime;
                                                    notificationData.NotificationSentDate = day.DateTime;
                                                    notificationData.TargetID = articleDetail._id;
                                                    notificationData.TargetType = "PRODUCT_WARRANTY";
                                                    notificationData.IsDeleted = false;
                                                    notificationData.CreatedBy = articleDetail.UserCompanyID;
                                                    notificationData.UpdatedBy = articleDetail.UserCompanyID;
                                                    notificationData.CreatedDate = System.DateTime.Now;
                                                    notificationData.UpdatedDate = System.DateTime.Now;
                                                    notificationData.IsRead = false;
                                                    notificationData.IsSent = false;
                                                    // day carries the local offset, so UtcDateTime
                                                    // shifts its midnight by that offset, e.g. midnight
                                                    // at UTC+2 is stored as 22:00 UTC on the previous
                                                    // day.
                                                    notificationData.NotificationServerDateTime = (DateTimeOffset)day.UtcDateTime;
                                                    _notification.InsertOne(notificationData);
                                                }
                                            }
                                        }
                                        else if (objArticleProduct.WarrantyExpiryType.ToLower() == "weekly")  // Every 7Days
                                        {
                                            // Same walk in seven-day steps with no separate date
                                            // check; e.g. a target 20 days ahead gives reminders
                                            // at +20, +13 and +6 days, and a target today or
                                            // earlier gives none.
                                            for (var day = (DateTimeOffset)articleDetail.ArticleServerDateTime.Value.Date; day > (DateTimeOffset)System.DateTimeOffset.UtcNow.Date; day = day.AddDays(-7))
                                            {
                                                Notification notificationData = new Notification();
                                                notificationData.UserCompanyID = articleDetail.UserCompanyID;
                                                notificationData.Title = "Product Warranty Expired";
                                                notificationData.Description = articleDetail.ArticleName + " Product warranty is expired on " + articleDetail.WarrantyExpiryDate.ToShortDateString();
                                                notificationData.NotificationExpiryDate = articleDetail.ArticleServerDateTime.Value.DateTime;
                                                notificationData.NotificationDate = day.DateTime;
                                                notificationData.NotificationSentDate = day.DateTime;
                                                notificationData.TargetID = articleDetail._id;
                                                notificationData.TargetType = "PRODUCT_WARRANTY";
                                                notificationData.IsDeleted = false;
                                                notificationData.CreatedBy = articleDetail.UserCompanyID;
                                                notificationData.UpdatedBy = articleDetail.UserCompanyID;
                                                notificationData.CreatedDate = System.DateTime.Now;
                                                notificationData.UpdatedDate = System.DateTime.Now;
                                                notificationData.IsRead = false;
                                                notificationData.IsSent = false;
                                                notificationData.NotificationServerDateTime = (DateTimeOffset)day.UtcDateTime;
                                                _notification.InsertOne(notificationData);
                                            }
                                        }
                                        else if (objArticleProduct.WarrantyExpiryType.ToLower() == "monthly") // Every month
                                        {
                                            // Steps back one calendar month at a time. AddMonths
                                            // clamps to the month's last day, so a walk starting
                                            // on day 31 that passes through a 30-day month
                                            // continues on day 30 from then on.
                                            for (var day = (DateTimeOffset)articleDetail.ArticleServerDateTime.Value.Date; day > (DateTimeOffset)System.DateTimeOffset.UtcNow.Date; day = day.AddMonths(-1))
                                            {
                                                Notification notificationData = new Notification();
                                                notificationData.UserCompanyID = articleDetail.UserCompanyID;
                                                notificationData.Title = "Product Warranty Expired";
                                                notificationData.Description = articleDetail.ArticleName + " Product warranty is expired on " + articleDetail.WarrantyExpiryDate.ToShortDateString();
                                                // Unlike the other branches, this stores only the
                                                // date part (midnight) as the expiry.
                                                notificationData.NotificationExpiryDate = articleDetail.ArticleServerDateTime.Value.Date;
                                                notificationData.NotificationDate = day.DateTime;
                                                notificationData.NotificationSentDate = day.DateTime;
                                                notificationData.TargetID = articleDetail._id;
                                                notificationData.TargetType = "PRODUCT_WARRANTY";
                                                notificationData.IsDeleted = false;
                                                notificationData.CreatedBy = articleDetail.UserCompanyID;
                                                notificationData.UpdatedBy = articleDetail.UserCompanyID;
                                                notificationData.CreatedDate = System.DateTime.Now;
                                                notificationData.UpdatedDate = System.DateTime.Now;
                                                notificationData.IsRead = false;
                                                notificationData.IsSent = false;
                                                notificationData.NotificationServerDateTime = (DateTimeOffset)day.UtcDateTime;
                                                _notification.InsertOne(notificationData);
                                            }
                                        }
                                        else if (objArticleProduct.WarrantyExpiryType.ToLower() == "custom")
                                        {
                                            // Custom reminders come from the DTO's explicit list
                                            // of dates; a null list is treated as empty.
                                            DateTime CurrentDate = System.DateTime.UtcNow.Date;
                                            foreach (var sDate in objArticleProduct.WarrantyExpiryDateList ?? Enumerable.Empty<DateTime>())
                                            {
                                                // Each entry gets the same treatment as the server
                                                // time at the top: milliseconds are dropped, the
                                                // components are read as UTC and converted to local
                                                // time, reusing zone and utc.
                                                var unspecifiedDate = new DateTime(sDate.Year, sDate.Month, sDate.Day, sDate.Hour, sDate.Minute, sDate.Second);
                                                unspecifiedDate = DateTime.SpecifyKind(unspecifiedDate, DateTimeKind.Utc);
                                                zone = TimeZoneInfo.Local;
                                                utc = TimeZoneInfo.ConvertTime(unspecifiedDate, zone);
                                                DateTimeOffset WarrantyExpiryDates = utc;
                                                // Entries whose local date is not after today's UTC
                                                // date are skipped, so past and same-day dates
                                                // produce no reminder.
                                                if (WarrantyExpiryDates.Date > CurrentDate)
                                                {
                                                    Notification notificationData = new Notification();
                                                    notificationData.UserCompanyID = articleDetail.UserCompanyID;
                                                    notificationData.Title = "Product Warranty Expired";
                                                    notificationData.Description = articleDetail.ArticleName + " Product warranty is expired on " + articleDetail.WarrantyExpiryDate.ToShortDateString();
                                                    notificationData.NotificationExpiryDate = articleDetail.ArticleServerDateTime.Value.DateTime;
                                                    // NotificationDate and NotificationSentDate keep the
                                                    // raw entry's date part, while
                                                    // NotificationServerDateTime stores the entry's
                                                    // instant in UTC, which equals its original
                                                    // components read as UTC.
                                                    notificationData.NotificationDate = sDate.Date;
                                                    notificationData.NotificationSentDate = sDate.Date;
                                                    notificationData.TargetID = articleDetail._id;
                                                    notificationData.TargetType = "PRODUCT_WARRANTY";
                                                    notificationData.IsDeleted = false;
                                                    notificationData.CreatedBy = articleDetail.UserCompanyID;
                                                    notificationData.UpdatedBy = articleDetail.UserCompanyID;
                                                    notificationData.CreatedDate = System.DateTime.Now;
                                                    notificationData.UpdatedDate = System.DateTime.Now;
                                                    notificationData.IsRead = false;
                                                    notificationData.IsSent = false;
                                                    notificationData.NotificationServerDateTime = (DateTimeOffset)WarrantyExpiryDates.UtcDateTime;
                                                    _notification.InsertOne(notificationData);
                                                }

                                            }
                                            // After the list, a reminder at the article's own
                                            // server time is added when midnight of its local date
                                            // is not earlier than the current UTC clock reading; a
                                            // target later today is therefore skipped.
                                            if (articleDetail.ArticleServerDateTime.Value.Date >= DateTime.UtcNow)
                                            {
                                                // Matches on the exact UTC instant, article id and
                                                // target type among live unsent notifications, so a
                                                // list entry equal to the article's server time
                                                // (e.g. both 10:30:15 on the same day) is not
                                                // duplicated.
                                                Notification Check = _notification.Find(x => x.NotificationServerDateTime == articleDetail.ArticleServerDateTime.Value.UtcDateTime && x.IsDeleted == false && x.IsSent == false && x.TargetID == articleDetail._id && x.TargetType == "PRODUCT_WARRANTY").FirstOrDefault();
                                                if (Check == null)
                                                {
                                                    Notification notificationData = new Notification();
                                                    notificationData.UserCompanyID = articleDetail.UserCompanyID;
                                                    notificationData.Title = "Product Warranty Expired";
                                                    notificationData.Description = articleDetail.ArticleName + " Product warranty is expired on " + articleDetail.WarrantyExpiryDate.ToShortDateString();
                                                    notificationData.NotificationExpiryDate = articleDetail.ArticleServerDateTime.Value.Date;
                                                    notificationData.NotificationDate = articleDetail.ArticleServerDateTime.Value.Date;
                                                    notificationData.NotificationSentDate = articleDetail.ArticleServerDateTime.Value.Date;
                                                    notificationData.TargetID = articleDetail._id;
                                                    notificationData.TargetType = "PRODUCT_WARRANTY";
                                                    notificationData.IsDeleted = false;
                                                    notificationData.CreatedBy = articleDetail.UserCompanyID;
                                                    notificationData.UpdatedBy = articleDetail.UserCompanyID;
                                                    notificationData.CreatedDate = System.DateTime.Now;
                                                    notificationData.UpdatedDate = System.DateTime.Now;
                                                    notificationData.IsRead = false;
                                                    notificationData.IsSent = false;
                                                    notificationData.NotificationServerDateTime = (DateTimeOffset)articleDetail.ArticleServerDateTime.Value.UtcDateTime;
                                                    _notification.InsertOne(notificationData);
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                            // End Warranty
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Any exception yields a fresh empty entity and the error is not passed on;
                // categories, the article and the counter update written earlier remain in the
                // database.
                articleDetail = new ArticleProduct();
            }

            // Callers can check _id on the returned entity to tell a created article from a failed
            // call.
            return articleDetail;
        }

    }
}
