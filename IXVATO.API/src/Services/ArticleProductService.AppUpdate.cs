/*
 * Updates a stored article product from a mobile-app DTO and rebuilds its pending warranty
 * reminders in MongoDB. The method loads the product for the caller's company and resolves its
 * category, subcategory, currency and article type references. When no category or subcategory is
 * given, it creates default "UnCategorised" and "UnSubCategorised" categories. It then copies the
 * editable fields and replaces the whole document. Next it deletes the product's unsent warranty
 * notifications and, when the expiry moment is after today and the product is on, inserts a new
 * set on a daily, weekly, monthly or custom schedule.
 */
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
        /// Returns the saved entity on success and a blank ArticleProduct when the product is not
        /// found or any step throws, so an empty _id is the caller's only failure signal. The
        /// replace runs before the notification work, so a throw after it still leaves the product
        /// updated in the database while a blank object is returned.
        /// </summary>
        public ArticleProduct AppUpdateArticleProduct(ArticleProductDto objArticleProduct)
        {
            // Stays blank when no matching product exists, so not-found and failure look the same
            // to the caller.
            var retval = new ArticleProduct();
            try
            {
                // Only a non-deleted product with this _id that also belongs to the DTO's
                // UserCompanyID matches, so an id owned by another company is treated as not
                // found.
                var objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.UserCompanyID == objArticleProduct.UserCompanyID && m._id == objArticleProduct._id).FirstOrDefault();
                if (objAttr != null && !String.IsNullOrEmpty(objAttr._id))
                {
                    // Rebuilds the timestamp from its calendar and clock parts only, which drops
                    // sub-second precision and any offset or Kind the incoming value carried; for
                    // example 10:30:15.500 becomes 10:30:15.
                    var serverDateTime = new DateTime(objArticleProduct.ArticleServerDateTime.Year, objArticleProduct.ArticleServerDateTime.Month, objArticleProduct.ArticleServerDateTime.Day, objArticleProduct.ArticleServerDateTime.Hour, objArticleProduct.ArticleServerDateTime.Minute, objArticleProduct.ArticleServerDateTime.Second);
                    // The wall-clock parts are then read as UTC and shifted into the server's
                    // local zone (cetTimeZone is TimeZoneInfo.Local, whatever the host is set to);
                    // on a host at UTC+1 the example above becomes 11:30:15 local.
                    serverDateTime = DateTime.SpecifyKind(serverDateTime, DateTimeKind.Utc);
                    var cetTimeZone = TimeZoneInfo.Local;
                    var userTime = TimeZoneInfo.ConvertTime(serverDateTime, cetTimeZone);

                    // Writing the converted value back into the DTO matters because the field copy
                    // further down stores it, and every reminder schedule below is measured from
                    // the stored value.
                    objArticleProduct.ArticleServerDateTime = userTime;
                    // A given CategoryID is matched only by id, the deleted flag and the
                    // mobile-app flag. If nothing matches, the product keeps its current category
                    // rather than falling back to the default one.
                    if (!String.IsNullOrEmpty(objArticleProduct.CategoryID))
                    {
                        var cat = _category.Find(x => x._id == objArticleProduct.CategoryID && x.IsDeleted == false && x.IsMobileAPP == true).FirstOrDefault();
                        if (cat != null)
                        {
                            objAttr.CategoryID = cat._id;
                            objAttr.Categorydetail = cat;
                        }
                    }
                    else
                    {
                        // Find unCategorised.
                        var unCategory = _category.Find(x => x.IsDeleted == false && x.UserCompanyID == objArticleProduct.UserCompanyID
                                    && x.IsDefault == true && x.ParentID == "0" && x.IsMobileAPP == true).FirstOrDefault();
                        // No default top-level category (IsDefault, ParentID "0") exists yet for
                        // this company, so one is created together with its default child.
                        if (unCategory == null)
                        {
                            var cat = new Category();
                            cat.UserCompanyID = objArticleProduct.UserCompanyID;
                            cat.Name = "UnCategorised";
                            cat.CreatedBy = objArticleProduct.UserCompanyID;
                            cat.UpdatedBy = objArticleProduct.UserCompanyID;
                            cat.ParentID = "0";
                            cat.CreatedDate = System.DateTime.Now;
                            cat.UpdatedDate = System.DateTime.Now;
                            cat.IsDeleted = false;
                            cat.IsDefault = true;
                            cat.IsMobileAPP = true;
                            _category.InsertOne(cat);
                            // The child is only inserted when the insert has left an id on cat,
                            // since that id becomes the child's ParentID.
                            if (!String.IsNullOrEmpty(cat._id))
                            {
                                var subCat = new Category();
                                subCat.UserCompanyID = objArticleProduct.UserCompanyID;
                                subCat.Name = "UnSubCategorised";
                                subCat.CreatedBy = objArticleProduct.UserCompanyID;
                                subCat.UpdatedBy = objArticleProduct.UserCompanyID;
                                subCat.ParentID = cat._id;
                                subCat.CreatedDate = System.DateTime.Now;
                                subCat.UpdatedDate = System.DateTime.Now;
                                subCat.IsDeleted = false;
                                subCat.IsDefault = true;
                                subCat.IsMobileAPP = true;
                                _category.InsertOne(subCat);
                            }
                            // Example: a company with no categories that sends an empty CategoryID
                            // and SubCategoryID ends up with "UnCategorised" and an
                            // "UnSubCategorised" child; the subcategory lookup below then finds
                            // that child, so no second one is made.
                            objAttr.CategoryID = cat._id;
                            objAttr.Categorydetail = cat;
                        }
                        else
                        {
                            objAttr.CategoryID = unCategory._id;
                            objAttr.Categorydetail = unCategory;
                        }
                    }

                    // Same pattern as the category: an unknown SubCategoryID leaves the stored
                    // subcategory unchanged, while an empty one falls back to the default child of
                    // whatever CategoryID the product now has.
                    if (!String.IsNullOrEmpty(objArticleProduct.SubCategoryID))
                    {

                        var subCat = _category.Find(x => x._id == objArticleProduct.SubCategoryID && x.IsDeleted == false && x.IsMobileAPP == true).FirstOrDefault();
                        if (subCat != null)
                        {
                            objAttr.SubCategoryID = subCat._id;
                            objAttr.SubCategoryDetail = subCat;
                        }
                    }
                    else
                    {
                        // Find unSubCategorised.
                        var unSubCategory = _category.Find(x => x.IsDefault == true && x.UserCompanyID == objArticleProduct.UserCompanyID
                                            && x.IsDeleted == false && x.IsMobileAPP == true && x.ParentID == objAttr.CategoryID).FirstOrDefault();
                        // The default child is searched under objAttr.CategoryID, which may be the
                        // newly resolved category, the default one, or the old value kept when a
                        // given CategoryID did not match.
                        if (unSubCategory != null)
                        {
                            objAttr.SubCategoryID = unSubCategory._id;
                            objAttr.SubCategoryDetail = unSubCategory;
                        }

                        else
                        {
                            // Reached when the category exists but has no default child yet, for
                            // example a user-made category chosen without a subcategory.
                            var subCat = new Category();
                            subCat.UserCompanyID = objArticleProduct.UserCompanyID;
                            subCat.Name = "UnSubCategorised";
                            subCat.CreatedBy = objArticleProduct.UserCompanyID;
                            subCat.UpdatedBy = objArticleProduct.UserCompanyID;
                            subCat.ParentID = objAttr.CategoryID;
                            subCat.CreatedDate = System.DateTime.Now;
                            subCat.UpdatedDate = System.DateTime.Now;
                            subCat.IsDeleted = false;
                            subCat.IsDefault = true;
                            subCat.IsMobileAPP = true;
                            _category.InsertOne(subCat);
                            objAttr.SubCategoryID = subCat._id;
                            objAttr.SubCategoryDetail = subCat;
                        }
                    }

                    // Currency and article type are both resolved from the generic listing
                    // collection; an empty or unmatched id leaves the stored reference and its
                    // embedded detail as they were.
                    if (!String.IsNullOrEmpty(objArticleProduct.CurrencyID))
                    {
                        var currDetail = _genericListing.Find(x => x._id == objArticleProduct.CurrencyID && x.IsDeleted == false).FirstOrDefault();
                        if (currDetail != null)
                        {
                            objAttr.CurrencyID = currDetail._id;
                            objAttr.CurrencyDetail = currDetail;
                        }

                    }

                    if (!String.IsNullOrEmpty(objArticleProduct.ArticleTypeID))
                    {
                        var articleTypeDetail = _genericListing.Find(x => x._id == objArticleProduct.ArticleTypeID && x.IsDeleted == false).FirstOrDefault();
                        if (articleTypeDetail != null)
                        {
                            objAttr.ArticleTypeID = articleTypeDetail._id;
                            objAttr.ArticleType = articleTypeDetail;
                        }

                    }
                    // The remaining fields are copied straight from the DTO, so null or default
                    // values in the DTO overwrite stored ones; only the reference fields above are
                    // guarded by lookups.
                    objAttr.ArticleNumber = objArticleProduct.ArticleNumber;
                    objAttr.IsNameAndCatDisplay = objArticleProduct.IsNameAndCatDisplay;
                    objAttr.ArticleName = objArticleProduct.ArticleName;
                    objAttr.IsCertificateDisplay = objArticleProduct.IsCertificateDisplay;
                    objAttr.IsPriceDisplay = objArticleProduct.IsPriceDisplay;
                    objAttr.RegularPrice = objArticleProduct.RegularPrice;
                    objAttr.SellPrice = objArticleProduct.SellPrice;
                    objAttr.IsLabelDisplay = objArticleProduct.IsLabelDisplay;
                    objAttr.LabelID = objArticleProduct.LabelID;
                    objAttr.IsSKUDisplay = objArticleProduct.IsSKUDisplay;
                    objAttr.IsSizeTabelDisplay = objArticleProduct.IsSizeTabelDisplay;
                    objAttr.SizeTabel = objArticleProduct.SizeTabel;
                    objAttr.IsArticleDescriptionDisplay = objArticleProduct.IsArticleDescriptionDisplay;
                    objAttr.IsArticleTypeDisplay = objArticleProduct.IsArticleTypeDisplay;
                    objAttr.IsArticleImageDisplay = objArticleProduct.IsArticleImageDisplay;
                    objAttr.IsArticleDocumentDisplay = objArticleProduct.IsArticleDocumentDisplay;
                    objAttr.IsArticleVideoDisplay = objArticleProduct.IsArticleVideoDisplay;
                    objAttr.IsArticleWebLinkDisplay = objArticleProduct.IsArticleWebLinkDisplay;
                    objAttr.IsTravelDistanceEnable = objArticleProduct.IsTravelDistanceEnable;
                    objAttr.IsEnableMadeIndisplay = objArticleProduct.IsEnableMadeIndisplay;
                    objAttr.IsArticleDistanceDisplay = objArticleProduct.IsArticleDistanceDisplay;
                    objAttr.ArticleSKU = objArticleProduct.ArticleSKU;
                    objAttr.ArticlePics = objArticleProduct.ArticlePics;
                    objAttr.IsShortDescriptionDisplay = objArticleProduct.IsShortDescriptionDisplay;
                    objAttr.ShortDescription = objArticleProduct.ShortDescription;
                    objAttr.IsProduct = objArticleProduct.IsProduct;
                    // The audit fields record the company id as the updater and the server's local
                    // time, and IsCustomerWallet is set to true on every app update whatever the
                    // DTO says.
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = System.DateTime.Now;
                    objAttr.IsCustomerWallet = true;
                    objAttr.IsAlarmSet = objArticleProduct.IsAlarmSet;
                    objAttr.PurchaseDate = objArticleProduct.PurchaseDate;
                    objAttr.WarrantyExpiryDate = objArticleProduct.WarrantyExpiryDate;
                    objAttr.Remarks = objArticleProduct.Remarks;
                    objAttr.IsMyWishList = objArticleProduct.IsMyWishList;
                    objAttr.OldScanURL = objArticleProduct.OldScanURL;
                    objAttr.QrCodeContent = objArticleProduct.QrCodeContent;
                    objAttr.AddedDate = objArticleProduct.AddedDate;
                    objAttr.IsOn = objArticleProduct.IsOn;
                    // Holds the local-zone value computed at the top, not the raw value the app
                    // sent.
                    objAttr.ArticleServerDateTime = objArticleProduct.ArticleServerDateTime;
                    objAttr.WarrantyExpiryType = objArticleProduct.WarrantyExpiryType;
                    objAttr.WarrantyExpiryDateList = objArticleProduct.WarrantyExpiryDateList;
                    objAttr.IsNotificationFire = objArticleProduct.IsNotificationFire;


                    // Writes the whole document keyed only by _id, including the embedded
                    // category, subcategory, currency and type details set above.
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    retval = objAttr;
                    // Finds every non-deleted, not-yet-sent warranty notification for this product
                    // so it can be cleared before new ones are generated, which keeps repeated
                    // updates from piling up copies; already sent ones stay. The type is compared
                    // in lower case here, while inserts below use "PRODUCT_WARRANTY".
                    var existingRecord = _notification.Find(x => x.IsDeleted == false && x.IsSent == false
                         && x.UserCompanyID == retval.UserCompanyID
                         && x.TargetID == retval._id
                        && x.TargetType.ToLower() == "product_warranty").ToList();

                    if (existingRecord != null && existingRecord.Count > 0)
                    {
                        foreach (var item in existingRecord)
                        {
                            if (!String.IsNullOrEmpty(item._id))
                            {
                                // Deletes run one at a time by id, and entries without an id are
                                // skipped.
                                _notification.DeleteOne(x => x._id == item._id);

                            }
                        }
                    }

                    // Reminders are only rebuilt when the stored expiry moment falls on a later
                    // calendar day than today in UTC and the product is switched on. Otherwise the
                    // product is left with no pending warranty notifications, because the old ones
                    // were already removed.
                    if (retval.ArticleServerDateTime.Value.DateTime.Date > System.DateTime.UtcNow.Date && retval.IsOn)
                    {
                        // Also needs a schedule type and IsNotificationFire. The type is matched
                        // case-insensitively against daily, weekly, monthly and custom, and any
                        // other value creates nothing.
                        if (!String.IsNullOrEmpty(objArticleProduct.WarrantyExpiryType) && objArticleProduct.IsNotificationFire)
                        {
                            if (objArticleProduct.WarrantyExpiryType.ToLower() == "daily")
                            {
                                if (retval.ArticleServerDateTime.Value.DateTime.Date > System.DateTime.UtcNow.Date)
                                {
                                    // Walks back one day at a time from the expiry date and stops
                                    // before today. Example with the server at UTC: expiry on the
                                    // 10th and today the 7th gives notifications for the 10th, 9th
                                    // and 8th, three in all; today itself never gets one.
                                    for (DateTimeOffset date = retval.ArticleServerDateTime.Value.Date; date > System.DateTime.UtcNow.Date; date = date.AddDays(-1))
                                    {
                                        var data = new Notification();
                                        data.UserCompanyID = objArticleProduct.UserCompanyID;
                                        data.Title = "Product Warranty Expired";
                                        // The text quotes the stored WarrantyExpiryDate, while the
                                        // schedule is driven by ArticleServerDateTime; both are
                                        // copied separately from the DTO.
                                        data.Description = retval.ArticleName + "Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                        data.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                        // NotificationDate and NotificationSentDate take the loop
                                        // day's midnight, and NotificationServerDateTime holds the
                                        // same moment in UTC.
                                        data.NotificationDate = date.DateTime;
                                        data.NotificationSentDate = date.DateTime;
                                        data.TargetID = retval._id;
                                        data.TargetType = "PRODUCT_WARRANTY";
                                        data.IsDeleted = false;
                                        data.CreatedBy = retval._id;
                                        data.UpdatedBy = retval.UserCompanyID;
                                        data.CreatedDate = System.DateTime.Now;
                                        data.UpdatedDate = System.DateTime.Now;
                                        data.IsRead = false;
                                        data.IsSent = false;
                                        data.NotificationServerDateTime = date.UtcDateTime;
                                        _notification.InsertOne(data);

                                    }
                                }

                            }

                            else if (objArticleProduct.WarrantyExpiryType.ToLower() == "weekly")
                            {
                                // Same walk in seven-day steps, so the first reminder lands on the
                                // expiry day and the rest on that weekday in earlier weeks.
                                // Example: expiry on the 20th and today the 5th gives the 20th,
                                // 13th and 6th.
                                for (DateTimeOffset date = retval.ArticleServerDateTime.Value.Date; date > System.DateTime.UtcNow.Date; date = date.AddDays(-7))
                                {

                                    var data = new Notification();
                                    data.UserCompanyID = retval.UserCompanyID;
                                    data.Title = "Product Warranty Expired";
                                    data.Description = retval.ArticleName + " Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                    data.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                    data.NotificationDate = date.DateTime;
                                    data.NotificationSentDate = date.DateTime;
                                    data.TargetID = retval._id;
                                    data.TargetType = "PRODUCT_WARRANTY";
                                    data.IsDeleted = false;
                                    data.CreatedBy = retval.UserCompanyID;
                                    data.UpdatedBy = retval.UserCompanyID;
                                    data.CreatedDate = System.DateTime.Now;
                                    data.UpdatedDate = System.DateTime.Now;
                                    data.IsRead = false;
                                    data.IsSent = false;
                                    data.NotificationServerDateTime = date.UtcDateTime;
                                    _notification.InsertOne(data);

                                }

                            }

                            else if (objArticleProduct.WarrantyExpiryType.ToLower() == "monthly")
                            {
                                // Monthly steps use AddMonths, which clamps to the month's last
                                // day and then keeps the clamped day. From 31 March in a non-leap
                                // year the dates are 31 March, 28 February, 28 January and so on,
                                // back to the first date after today.
                                for (DateTimeOffset date = retval.ArticleServerDateTime.Value.Date; date > System.DateTime.UtcNow.Date; date = date.AddMonths(-1))
                                {

                                    var data = new Notification();
                                    data.UserCompanyID = retval.UserCompanyID;
                                    data.Title = "Product Warranty Expired";
                                    data.Description = retval.ArticleName + " Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                    data.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                    data.NotificationDate = date.DateTime;
                                    data.NotificationSentDate = date.DateTime;
                                    data.TargetID = retval._id;
                                    data.TargetType = "PRODUCT_WARRANTY";
                                    data.IsDeleted = false;
                                    data.CreatedBy = retval.UserCompanyID;
                                    data.UpdatedBy = retval.UserCompanyID;
                                    data.CreatedDate = System.DateTime.Now;
                                    data.UpdatedDate = System.DateTime.Now;
                                    data.IsRead = false;
                                    data.IsSent = false;
                                    data.NotificationServerDateTime = date.UtcDateTime;
                                    _notification.InsertOne(data);

                                }

                            }

                            else if (objArticleProduct.WarrantyExpiryType.ToLower() == "custom")
                            {
                                // Today's date in UTC, the cut-off for the custom dates.
                                var serverDateTimeCst = System.DateTime.UtcNow.Date;
                                // A null list is treated as empty, and then only the expiry-day
                                // reminder below can be added.
                                foreach (var itemdate in objArticleProduct.WarrantyExpiryDateList ?? Enumerable.Empty<DateTime>()) // Combing Of DateTime With Time
                                {
                                    // Each custom date gets the same treatment as the expiry
                                    // timestamp at the top: cut to whole seconds, read as UTC and
                                    // converted to the local zone. It is then held as a
                                    // DateTimeOffset whose UtcDateTime gives back the cut UTC
                                    // instant.
                                    var serverDateTimes = new DateTime(itemdate.Year, itemdate.Month, itemdate.Day, itemdate.Hour, itemdate.Minute, itemdate.Second);
                                    serverDateTimes = DateTime.SpecifyKind(serverDateTimes, DateTimeKind.Utc);
                                    var cetTimeZones = TimeZoneInfo.Local;
                                    DateTimeOffset userTimes = TimeZoneInfo.ConvertTime(serverDateTimes, cetTimeZones); // Final Converted Date With Time

                                    var finalDate = userTimes;
                                    // Only dates whose local calendar day is after today's UTC
                                    // date get a reminder; today and earlier dates are dropped.
                                    if (finalDate.Date > serverDateTimeCst) // Filtering Out Previous Dates
                                    {
                                        var data = new Notification();
                                        data.UserCompanyID = retval.UserCompanyID;
                                        data.Title = "Product Warranty Expired";
                                        data.Description = retval.ArticleName + "Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                        data.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                        // NotificationDate uses the raw list entry's date, not the
                                        // converted local one, while the server time uses the
                                        // converted instant.
                                        data.NotificationDate = itemdate.Date;
                                        data.NotificationSentDate = itemdate.Date;
                                        data.TargetID = retval._id;
                                        data.TargetType = "PRODUCT_WARRANTY";
                                        data.IsDeleted = false;
                                        data.CreatedBy = retval.UserCompanyID;
                                        data.UpdatedBy = retval.UserCompanyID;
                                        data.CreatedDate = System.DateTime.Now;
                                        data.UpdatedDate = System.DateTime.Now;
                                        data.IsRead = false;
                                        data.IsSent = false;
                                        data.NotificationServerDateTime = finalDate.UtcDateTime;
                                        _notification.InsertOne(data);
                                    }

                                }

                                // After the custom dates, an unsent reminder exactly at the expiry
                                // instant is looked for. It exists only when one of the custom
                                // dates matched that instant exactly; otherwise a final reminder
                                // on the expiry moment itself is added.
                                var existingData = _notification.Find(x => x.NotificationServerDateTime == retval.ArticleServerDateTime.Value.UtcDateTime
                                                && x.IsDeleted == false && x.IsSent == false &&
                                x.TargetID == objArticleProduct._id &&
                                x.TargetType == "PRODUCT_WARRANTY").FirstOrDefault();

                                if (existingData == null)
                                {
                                    var data = new Notification();
                                    data.UserCompanyID = retval.UserCompanyID;
                                    data.Title = "Product Warranty Expired";
                                    data.Description = retval.ArticleName + " Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                    data.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                    // Unlike the other schedules, this reminder keeps the expiry's
                                    // time of day instead of midnight.
                                    data.NotificationDate = retval.ArticleServerDateTime.Value.DateTime;
                                    data.NotificationSentDate = retval.ArticleServerDateTime.Value.DateTime;
                                    data.TargetID = retval._id;
                                    data.TargetType = "PRODUCT_WARRANTY";
                                    data.IsDeleted = false;
                                    data.CreatedBy = retval.UserCompanyID;
                                    data.UpdatedBy = retval.UserCompanyID;
                                    data.CreatedDate = System.DateTime.Now;
                                    data.UpdatedDate = System.DateTime.Now;
                                    data.IsRead = false;
                                    data.IsSent = false;
                                    data.NotificationServerDateTime = retval.ArticleServerDateTime.Value.UtcDateTime;
                                    _notification.InsertOne(data);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure ends here and discards the result built so far, whether it comes
                // from the database or from a null value such as a missing ArticleServerDateTime.
                // Nothing is logged or rethrown.
                retval = new ArticleProduct();
            }
            // Either the updated entity or a blank one, so callers should check _id before using
            // it.
            return retval;
        }
    }
}
