/*
 * Partial ArticleProductService members that rebuild a product's warranty reminder schedule, list
 * and toggle a company's wish-list products, and delete a file from Azure blob storage. The
 * warranty method works in three stages on the shared _articleProduct and _notification
 * collections. It saves the new reminder settings on the product, deletes that product's pending
 * warranty notifications, and then inserts a fresh set built from the chosen frequency. The
 * wish-list methods query and replace documents in _articleProduct, and the blob method reads its
 * storage settings from _configuration and records failures in _errorLog. Every method catches all
 * exceptions and returns an empty or false result instead of throwing.
 */
using MongoDB.Driver;
using System;
using System.Linq;
using System.Collections.Generic;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        /// <summary>
        /// Returns the updated stored product, or an empty ArticleProduct when no live product has
        /// this id or when anything throws, so callers cannot tell those two cases apart.
        /// </summary>
        public ArticleProduct AppNotificationFireUpdate(string id, ArticleProductDto objArticleProduct)
        {
            ArticleProduct retval = new ArticleProduct();
            try
            {
                // Soft-deleted products are excluded, so an id of a deleted product behaves like
                // an unknown id and nothing is written.
                ArticleProduct objAttr = _articleProduct.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objAttr != null && !string.IsNullOrEmpty(objAttr._id))
                {
                    // Only the three reminder fields and UpdatedDate come from the DTO; every
                    // other field keeps its stored value, because the whole loaded document is
                    // written back by ReplaceOne.
                    objAttr.IsNotificationFire = objArticleProduct.IsNotificationFire;
                    objAttr.WarrantyExpiryType = objArticleProduct.WarrantyExpiryType;
                    objAttr.WarrantyExpiryDateList = objArticleProduct.WarrantyExpiryDateList;
                    objAttr.UpdatedDate = DateTime.Now;
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    retval=objAttr;
                    var filterDefinition = Builders<Notification>.Filter;
                    // Only unsent, non-deleted reminders of this product and company are matched,
                    // so reminders already sent stay as history; ToLower makes the type match
                    // regardless of stored casing.
                    var filter = filterDefinition.Where(x => x.IsDeleted == false && x.IsSent == false && x.UserCompanyID == retval.UserCompanyID && x.TargetID == retval._id && x.TargetType.ToLower() == "product_warranty");
                    // The list is sorted in memory, but each match is deleted individually, so the
                    // order only affects which deletes happen before a failure.
                    var dt = _notification.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (dt != null && dt.Count > 0)
                    {
                        foreach(Notification item in dt)
                        {
                            if (!string.IsNullOrEmpty(item._id))
                            {
                                _notification.DeleteOne(x => x._id == item._id);
                            }
                        }
                       
                    }
                    // The old reminders are already gone at this point, so a product whose expiry
                    // moment has passed, or whose IsOn is false, ends up with no pending warranty
                    // reminders at all.
                    if (retval.ArticleServerDateTime.HasValue && retval.ArticleServerDateTime.Value.DateTime>DateTime.UtcNow && retval.IsOn)
                    {
                        // Turning IsNotificationFire off, or sending no type, therefore clears the
                        // schedule without creating a new one.
                        if (!string.IsNullOrEmpty(objArticleProduct.WarrantyExpiryType) && objArticleProduct.IsNotificationFire)
                        {
                                // Types are compared in lower case; a value other than daily,
                                // weekly, monthly or custom creates nothing.
                                if (objArticleProduct.WarrantyExpiryType.ToLower() == "daily")
                                {
                                    if (retval.ArticleServerDateTime.Value.Date > DateTime.UtcNow.Date)
                                    {
                                        // The loop walks back from the expiry's calendar date one
                                        // day at a time while the date is still after today; with
                                        // expiry on the 10th and today the 7th it inserts
                                        // reminders for the 10th, 9th and 8th, but none for today.
                                        DateTimeOffset d = retval.ArticleServerDateTime.Value.Date;
                                        while (d > DateTimeOffset.UtcNow.Date)
                                        {
                                            Notification notificationObj = new Notification();
                                            notificationObj.UserCompanyID = retval.UserCompanyID;
                                            notificationObj.Title = "Product Warranty Expired";
                                            notificationObj.Description = retval.ArticleName + "Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                            notificationObj.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                            notificationObj.NotificationDate = d.DateTime;
                                            notificationObj.NotificationSentDate = d.DateTime;
                                            notificationObj.TargetID = retval._id;
                                            notificationObj.TargetType = "PRODUCT_WARRANTY";
                                            notificationObj.IsDeleted = false;
                                            notificationObj.CreatedBy = retval._id;
                                            notificationObj.UpdatedBy = retval.UserCompanyID;
                                            notificationObj.CreatedDate = DateTime.Now;
                                            notificationObj.UpdatedDate = DateTime.Now;
                                            notificationObj.IsRead = false;
                                            notificationObj.IsSent = false;
                                            // NotificationServerDateTime holds the UTC instant of
                                            // the loop date, while NotificationDate and
                                            // NotificationSentDate keep its clock value.
                                            notificationObj.NotificationServerDateTime = new DateTimeOffset(d.UtcDateTime);
                                            _notification.InsertOne(notificationObj);
                                            d = d.AddDays(-1);
                                        }
                                    }
                                }
                                else if (objArticleProduct.WarrantyExpiryType.ToLower() == "weekly")
                                {
                                    // Weekly has no separate date guard because the loop condition
                                    // already stops on or before today; with expiry on the 22nd
                                    // and today the 7th it inserts reminders for the 22nd, 15th
                                    // and 8th.
                                    DateTimeOffset d = retval.ArticleServerDateTime.Value.Date;
                                    while (d > DateTimeOffset.UtcNow.Date)
                                    {
                                        Notification notificationObj = new Notification();
                                        notificationObj.UserCompanyID = retval.UserCompanyID;
                                        notificationObj.Title = "Product Warranty Expired";
                                        notificationObj.Description = retval.ArticleName + " Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                        // NotificationExpiryDate keeps the full expiry moment
                                        // here, as in the daily and custom branches.
                                        notificationObj.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                        notificationObj.NotificationDate = d.DateTime;
                                        notificationObj.NotificationSentDate = d.DateTime;
                                        notificationObj.TargetID = retval._id;
                                        notificationObj.TargetType = "PRODUCT_WARRANTY";
                                        notificationObj.IsDeleted = false;
                                        notificationObj.CreatedBy = retval.UserCompanyID;
                                        notificationObj.UpdatedBy = retval.UserCompanyID;
                                        notificationObj.CreatedDate = DateTime.Now;
                                        notificationObj.UpdatedDate = DateTime.Now;
                                        notificationObj.IsRead = false;
                                        notificationObj.IsSent = false;
                                        notificationObj.NotificationServerDateTime = new DateTimeOffset(d.UtcDateTime);
                                        _notification.InsertOne(notificationObj);
                                        d = d.AddDays(-7);
                                    }
                                }
                                else if (objArticleProduct.WarrantyExpiryType.ToLower() == "monthly")
                                {
                                    // Monthly steps back one calendar month per reminder from the
                                    // expiry date.
                                    DateTimeOffset d = retval.ArticleServerDateTime.Value.Date;
                                    while (d > DateTimeOffset.UtcNow.Date)
                                    {
                                        Notification notificationObj = new Notification();
                                        notificationObj.UserCompanyID = retval.UserCompanyID;
                                        notificationObj.Title = "Product Warranty Expired";
                                        notificationObj.Description = retval.ArticleName + " Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                        // Unlike the other branches, the expiry date is stored
                                        // here without its time of day.
                                        notificationObj.NotificationExpiryDate = retval.ArticleServerDateTime.Value.Date;
                                        notificationObj.NotificationDate = d.DateTime;
                                        notificationObj.NotificationSentDate = d.DateTime;
                                        notificationObj.TargetID = retval._id;
                                        notificationObj.TargetType = "PRODUCT_WARRANTY";
                                        notificationObj.IsDeleted = false;
                                        notificationObj.CreatedBy = retval.UserCompanyID;
                                        notificationObj.UpdatedBy = retval.UserCompanyID;
                                        notificationObj.CreatedDate = DateTime.Now;
                                        notificationObj.UpdatedDate = DateTime.Now;
                                        notificationObj.IsRead = false;
                                        notificationObj.IsSent = false;
                                        notificationObj.NotificationServerDateTime = new DateTimeOffset(d.UtcDateTime);
                                        _notification.InsertOne(notificationObj);
                                        // AddMonths clamps to the last valid day, so an expiry on
                                        // 31 March gives 31 March, then 28 or 29 February, then
                                        // the 28th of each earlier month.
                                        d = d.AddMonths(-1);
                                    }
                                }
                                else if (objArticleProduct.WarrantyExpiryType.ToLower() == "custom")
                                {
                                    // Custom dates are compared against today's UTC calendar date.
                                    DateTime d = DateTime.UtcNow.Date;
                                    // A null date list is treated as empty, so only the
                                    // expiry-moment reminder below can be created.
                                    foreach (DateTime date in objArticleProduct.WarrantyExpiryDateList ?? Enumerable.Empty<DateTime>())
                                    {
                                        // Rebuilding the value from its parts drops milliseconds
                                        // and the original Kind before it is marked as UTC.
                                        DateTime localDate = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
                                        localDate = DateTime.SpecifyKind(localDate, DateTimeKind.Utc);
                                        TimeZoneInfo localZone = TimeZoneInfo.Local;
                                        // The UTC value is converted to the server's local time
                                        // zone, and that local calendar date decides whether the
                                        // reminder is still in the future.
                                        DateTimeOffset conDate = TimeZoneInfo.ConvertTime(localDate, localZone);
                                        DateTimeOffset mydate = conDate;
                                        // Dates on or before today are skipped, so past entries in
                                        // the list are ignored rather than rejected.
                                        if (mydate.Date> d)
                                        {
                                            Notification notificationObj = new Notification();
                                            notificationObj.UserCompanyID = retval.UserCompanyID;
                                            notificationObj.Title = "Product Warranty Expired";
                                            notificationObj.Description = retval.ArticleName + "Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                            notificationObj.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                            // NotificationDate uses the date part of the value as
                                            // received, while NotificationServerDateTime below
                                            // uses the converted instant.
                                            notificationObj.NotificationDate = date.Date;
                                            notificationObj.NotificationSentDate = date.Date;
                                            notificationObj.TargetID = retval._id;
                                            notificationObj.TargetType = "PRODUCT_WARRANTY";
                                            notificationObj.IsDeleted = false;
                                            notificationObj.CreatedBy = retval.UserCompanyID;
                                            notificationObj.UpdatedBy = retval.UserCompanyID;
                                            notificationObj.CreatedDate = DateTime.Now;
                                            notificationObj.UpdatedDate = DateTime.Now;
                                            notificationObj.IsRead = false;
                                            notificationObj.IsSent = false;
                                            notificationObj.NotificationServerDateTime = new DateTimeOffset(mydate.UtcDateTime);
                                            _notification.InsertOne(notificationObj);
                                        }
                                    }
                                        // After the list, the custom type also gets one reminder
                                        // at the exact expiry moment, unless a pending warranty
                                        // reminder for this product already sits at that instant.
                                        Notification nObj = _notification.Find(x => x.NotificationServerDateTime== retval.ArticleServerDateTime.Value && x.IsDeleted==false && x.IsSent==false && x.TargetID==objArticleProduct._id && x.TargetType=="PRODUCT_WARRANTY").FirstOrDefault();
                                        if (nObj==null)
                                        {
                                            Notification notificationObj = new Notification();
                                            notificationObj.UserCompanyID = retval.UserCompanyID;
                                            notificationObj.Title = "Product Warranty Expired";
                                            notificationObj.Description = retval.ArticleName + " Product warranty is expired on " + retval.WarrantyExpiryDate.ToShortDateString();
                                            notificationObj.NotificationExpiryDate = retval.ArticleServerDateTime.Value.DateTime;
                                            // This reminder's display, sent and expiry dates all
                                            // equal the expiry moment itself.
                                            notificationObj.NotificationDate = retval.ArticleServerDateTime.Value.DateTime;
                                            notificationObj.NotificationSentDate = retval.ArticleServerDateTime.Value.DateTime;
                                            notificationObj.TargetID = retval._id;
                                            notificationObj.TargetType = "PRODUCT_WARRANTY";
                                            notificationObj.IsDeleted = false;
                                            notificationObj.CreatedBy = retval.UserCompanyID;
                                            notificationObj.UpdatedBy = retval.UserCompanyID;
                                            notificationObj.CreatedDate = DateTime.Now;
                                            notificationObj.UpdatedDate = DateTime.Now;
                                            notificationObj.IsRead = false;
                                            notificationObj.IsSent = false;
                                            notificationObj.NotificationServerDateTime = new DateTimeOffset(retval.ArticleServerDateTime.Value.UtcDateTime);
                                            _notification.InsertOne(notificationObj);
                                        }
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Writes that finished before the exception (the product replace, deletions and
                // inserts) remain in the database; only the return value is reset.
                retval = new ArticleProduct();
            }
            return retval;
        }
        /// <summary>
        /// Returns a company's wish-list products, meaning live products flagged both
        /// IsCustomerWallet and IsMyWishList, oldest CreatedDate first.
        /// </summary>
        public List<ArticleProduct> AppGetAllProductWishList(string userCompanyID)
        {
            List<ArticleProduct> retval = new List<ArticleProduct>();
            try
            {
                var filterDefinition = Builders<ArticleProduct>.Filter;
                var filter = filterDefinition.Where(x => x.IsDeleted == false && x.IsCustomerWallet==true && x.UserCompanyID ==userCompanyID && x.IsMyWishList == true);
                // Sorting happens in memory after the whole match set is loaded; no match and any
                // failure both give an empty list.
                retval = _articleProduct.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                retval = new List<ArticleProduct>();
            }
            return retval;
        }
        /// <summary>
        /// Sets or clears the wish-list flag on one product and returns the stored product, or an
        /// empty ArticleProduct when nothing matches or an error occurs.
        /// </summary>
        public ArticleProduct AppUpdateArticleProductIsWishList(ArticleProduct objArticleProduct)
        {
            ArticleProduct retval = new ArticleProduct();
            try
            {
                // The product must be live, a customer-wallet item and belong to the company given
                // in the argument, so a mismatched company id updates nothing.
                ArticleProduct objAttr = _articleProduct.Find(m => m.IsDeleted == false && m._id ==objArticleProduct._id&& m.IsCustomerWallet==true && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();
                if (objAttr!=null)
                {
                    // The owning company record is attached as UserDetail before the replace; if
                    // it is missing or soft-deleted the existing UserDetail is left unchanged.
                    var dtUser = _userCompany.Find(m => m._id == objAttr.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (dtUser!=null)
                    {
                        objAttr.UserDetail= dtUser;
                    }
                    objAttr.IsMyWishList = objArticleProduct.IsMyWishList;
                    // UpdatedBy records the company id from the argument.
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    // Already false by the lookup filter; setting it again keeps the replaced
                    // document live.
                    objAttr.IsDeleted = false;
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    retval = objAttr;
                }
            }
            catch (Exception ex)
            {
                retval = new ArticleProduct();
            }
            return retval;
        }
        /// <summary>
        /// Deletes one blob by name from the configured container and returns true when the call
        /// completes, false for an empty name or any error.
        /// </summary>
        public async Task<bool>RemovedBlobFileAsync(string fileName)
        {
            bool retval = false;
            try
            {
                // An empty or null name returns false at once without writing an error log.
                if (!string.IsNullOrEmpty(fileName))
                {


                    // The connection string and container name are read on every call from the
                    // BlobStorage section, so configuration changes apply without restarting this
                    // service; a missing or malformed connection string makes Parse throw into the
                    // catch below.
                    var connectionString = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    var storageAccount = CloudStorageAccount.Parse(connectionString);
                    // Create a blob client.
                    var blobClient = storageAccount.CreateCloudBlobClient();

                    var containerName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    // Get a reference to a container.
                    var container = blobClient.GetContainerReference(containerName);
                    var blob = container.GetBlobReference(fileName);
                    if (blob != null)
                    {
                      
                        // The result of DeleteIfExistsAsync is ignored, so true is returned
                        // whether or not the blob existed.
                        bool dt = await blob.DeleteIfExistsAsync();
                    }

                    retval = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the error log with the exception message and then
                // reported as false rather than rethrown.
                ErrorLog errorobj = new ErrorLog();
                errorobj.UpdatedBy = "";
                errorobj.UpdatedDate = DateTime.Now;
                errorobj.CreatedDate = DateTime.Now;
                errorobj.FullDescription = ex.Message.ToString();
                errorobj.ShortDescription = "Removed BlobFile Async Error Article Product service";
                _errorLog.InsertOne(errorobj);
                retval = false;
            }
            return retval;
        }
    }
}
