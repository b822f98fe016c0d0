/*
 * Builds a ranked list of scan totals per product or product variant from one company's QR code
 * scan history over a date range. Scans are first narrowed to the company's non-deleted scans with
 * IsMobileAPP false whose scan date falls in the range. One of three paths follows: a single
 * variant (product and variant ids given), one product with its variants (product id only), or
 * every product and variant scan (no product id). Each path groups scans by QR code, keeps the
 * PageCount largest groups, resolves each code to an article or attribute-value mapping for a name
 * and image, and merges rows that share an id. The merged rows are sorted by total scans and
 * numbered from 1.
 */
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Returns one ProductTimeWiseModel per article or variant id, never null. ProductId and
        /// ProductVariantId pick the path: both set targets one variant, only ProductId targets
        /// that article and its variants, and an empty ProductId reports on all product and variant
        /// scans. PageCount caps the number of QR code groups taken before rows are merged by id,
        /// not the number of rows returned. Any exception, such as an unparsable date, is caught
        /// and yields an empty list.
        /// </summary>
        public List<Models.ProductTimeWiseModel> GetProductTimeWiseScanningAnalyticReportDetailNew(string StartDate, string EndDate, int PageCount, string ProductId, string ProductVariantId, string userCompanyID)
        {
            // Accumulator shared by all three paths. Rows are removed and re-added here as counts
            // for the same id merge, and Sr is set only after the final sort at the end.
            List<IXVATO.API.Models.ProductTimeWiseModel> objList = new List<IXVATO.API.Models.ProductTimeWiseModel>();
            try
            {

                // Convert.ToDateTime parses with the current culture, so the same text can give
                // different dates on differently configured hosts. A string that cannot be parsed
                // throws here, and the catch turns that into an empty result.
                DateTime dtStartDate = Convert.ToDateTime(StartDate);
                DateTime dtEndDate = Convert.ToDateTime(EndDate);
                // The window bounds are whole days: the day before StartDate and the day after
                // EndDate. Both comparisons in the filter below are strict and take the date of
                // the scan, so the scans of StartDate through EndDate are kept.
                DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                // Example: StartDate "2020-03-01" and EndDate "2020-03-03" give PreDate 29 Feb and
                // NextDate 4 Mar, so scans dated 1, 2 and 3 March pass the strict comparisons
                // below.
                DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;


                // This base query is built once and not run yet. Each path adds its own filter and
                // runs it with ToList, so the company, deletion, mobile-app and date conditions
                // hold on every path. Scans are ordered by ScanDate, but every path then groups by
                // QR code, so the final order comes from counts alone.
                var applicationDBContext = _qrCodeScan.AsQueryable().Where(x => x.IsDeleted == false && x.ProductUserCompanyID == userCompanyID && x.IsMobileAPP == false && x.ScanDate.Date > PreDate && x.ScanDate.Date < NextDate).OrderBy(m => m.ScanDate).AsQueryable();
                // Path choice rests only on IsNullOrEmpty. A ProductVariantId given without a
                // ProductId is ignored, and the all-products path runs.
                if (!string.IsNullOrEmpty(ProductId))
                {
                    // Variant path: the variant id is resolved to its QR code resource first. Only
                    // scans of that one code are then counted.
                    if (!string.IsNullOrEmpty(ProductVariantId))
                    {
                        // The resource must belong to the caller's company and have TargetType
                        // "productqrcodeattributes", compared case-insensitively through ToLower.
                        // If no such resource exists, nothing is added and the method returns an
                        // empty list.
                        var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.TargetID == ProductVariantId && x.TargetType.ToLower() == "productqrcodeattributes").FirstOrDefault();
                        if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                        {
                            // On this path a scan is matched by its QrCodeID against the resource
                            // id.
                            var lstScaningHistory = applicationDBContext.Where(x => x.QrCodeID == qrCodeResourceDetail._id).ToList();
                            // Every scan kept here shares one QrCodeID, so the grouping below
                            // yields at most one group. The loop that follows therefore adds at
                            // most one row.
                            if (lstScaningHistory != null && lstScaningHistory.Count > 0)
                            {
                                // Groups scans by QR code, counts each group, and keeps the
                                // PageCount groups with the most scans. A PageCount of zero or
                                // less makes Take return nothing, so no rows are produced.
                                var resultquery = (from m in lstScaningHistory
                                                   group m
                     by m.QrCodeID into g
                                                   select new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).Take(PageCount);
                                // resultquery is a deferred LINQ query. Count() here and the
                                // foreach below each run the grouping over the in-memory list
                                // again.
                                if (resultquery != null && resultquery.Count() > 0)
                                {
                                    // Each group here is the variant's own code, so TotalCount is
                                    // the number of scans of that variant in the window.
                                    foreach (var item in resultquery)
                                    {
                                        // The variant is looked up by the ProductVariantId
                                        // argument, not by the group key. The row id is therefore
                                        // the variant's _id, which the merge step matches on.
                                        var objVariantDetail = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == ProductVariantId).FirstOrDefault();
                                        if (objVariantDetail != null && !string.IsNullOrEmpty(objVariantDetail._id))
                                        {
                                            string ProductImagePath = "";
                                            // Takes the first non-deleted file of type
                                            // "attributevaluemappimage" attached to the variant,
                                            // with no ordering. ImagePath stays an empty string
                                            // when there is none.
                                            var objFileUploadDetail = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == objVariantDetail._id && m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();
                                            if (objFileUploadDetail != null && !string.IsNullOrEmpty(objFileUploadDetail._id))
                                            {
                                                ProductImagePath = objFileUploadDetail.FilePath;
                                            }
                                            // Filled from the variant's mapping. QrCodeType copies
                                            // the resource's TargetType exactly as stored, not
                                            // lowercased.
                                            IXVATO.API.Models.ProductTimeWiseModel objModel = new Models.ProductTimeWiseModel();
                                            objModel.ProductId = objVariantDetail._id;
                                            // ProductName joins AttributeValue1 to AttributeValue5
                                            // with "/" only when a leading run of values is filled
                                            // and the rest are empty. For example, "Red", "XL" and
                                            // three empty values give "Red/XL". A filled value
                                            // after an empty one, such as only AttributeValue2
                                            // set, matches no branch, and ProductName is not
                                            // assigned.
                                            if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1;
                                            }
                                            else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2;
                                            }
                                            else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3;
                                            }
                                            else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3 + "/" + objVariantDetail.AttributeValue4;
                                            }
                                            else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3 + "/" + objVariantDetail.AttributeValue4 + "/" + objVariantDetail.AttributeValue5;
                                            }
                                            objModel.ImagePath = ProductImagePath;
                                            objModel.TotalScanCount = item.TotalCount;
                                            objModel.QrCodeType = qrCodeResourceDetail.TargetType;
                                            // Merge step: if a row with the same ProductId is
                                            // already in the list, its counts are summed, it is
                                            // removed, and the new row carries the combined total.
                                            // For example, an existing row of 3 plus a group of 2
                                            // becomes a single row of 5, appended at the end.
                                            if (objList != null && objList.Count > 0)
                                            {
                                                var SingleData = objList.Where(x => x.ProductId == objModel.ProductId).FirstOrDefault();
                                                if (SingleData != null)
                                                {
                                                    // The sum runs before RemoveAll because the removal
                                                    // discards the rows being summed. Reversing the
                                                    // order would give a total of zero plus only the
                                                    // current group.
                                                    int TotalCount = objList.Where(x => x.ProductId == objModel.ProductId).Sum(x => x.TotalScanCount);
                                                    int totalRecords = objList.RemoveAll(item2 => item2.ProductId == objModel.ProductId);
                                                    objModel.TotalScanCount = TotalCount + item.TotalCount;
                                                }
                                            }



                                            // The label depends only on the merged total for the
                                            // row: 1 scan gives "New visitors", while 2 or more
                                            // give "Returning visitors". It is worked out after
                                            // the merge, so two codes with 1 scan each that
                                            // resolve to one id become a returning row of 2.
                                            if (objModel.TotalScanCount > 1)
                                            {
                                                objModel.VisitorName = "Returning visitors";
                                            }
                                            else
                                            {
                                                objModel.VisitorName = "New visitors";
                                            }

                                            if (objModel != null)
                                            {
                                                objList.Add(objModel);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // Product path: all scans of product or variant QR codes in the window are
                        // loaded, with type compared case-insensitively. Each is then checked
                        // against ProductId one at a time below.
                        var lstHistory = applicationDBContext.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes").ToList();
                        if (lstHistory != null && lstHistory.Count > 0)
                        {
                            // Holds only the scans that resolve to the requested article, either
                            // through its own product code or through one of its variants. Only
                            // these are grouped and counted.
                            List<QRCodeScanHistory> objReturnList = new List<QRCodeScanHistory>();
                            foreach (var item in lstHistory)
                            {
                                // One resource query runs per scan record, and a second one runs
                                // for variant codes. The resource's type must again be one of the
                                // two product types and it must not be deleted.
                                var qrCodeResDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false && (m.TargetType.ToLower() == "productqrcodeattributes" || m.TargetType.ToLower() == "productqrcode")).FirstOrDefault();
                                if (qrCodeResDetail != null && !string.IsNullOrEmpty(qrCodeResDetail._id))
                                {
                                    if (qrCodeResDetail.TargetType.ToLower() == "productqrcodeattributes")
                                    {
                                        // A variant code counts toward the product when its
                                        // attribute-value mapping is not deleted and its ArticleID
                                        // equals ProductId.
                                        var VarinatDetail = _attributeValueMap.AsQueryable().Where(x => x.IsDeleted == false && x._id == qrCodeResDetail.TargetID && x.ArticleID == ProductId).FirstOrDefault();
                                        if (VarinatDetail != null && !string.IsNullOrEmpty(VarinatDetail._id))
                                        {
                                            objReturnList.Add(item);
                                        }
                                    }
                                    else if (qrCodeResDetail.TargetType.ToLower() == "productqrcode" && !string.IsNullOrEmpty(qrCodeResDetail.TargetID) && qrCodeResDetail.TargetID == ProductId)
                                    {
                                        // A product code counts when the resource's TargetID is
                                        // the requested ProductId itself.
                                        objReturnList.Add(item);
                                    }
                                }
                            }
                            // From here the product path works like the all-products path, but
                            // only on the filtered scans. Top groups are chosen by count and then
                            // resolved to an article or a variant.
                            if (objReturnList != null && objReturnList.Count > 0)
                            {
                                // Cutting to PageCount happens per QR code, before rows merge by
                                // id. With PageCount 2 and codes A 5, B 3 and C 2, C is left out
                                // even if it resolves to the same id as A.
                                var resultquery = (from m in objReturnList
                                                   group m
                     by m.QrCodeID into g
                                                   select new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).Take(PageCount);
                                if (resultquery != null && resultquery.Count() > 0)
                                {
                                    foreach (var item in resultquery)
                                    {
                                        // The resource is fetched again by the group's QrCodeID,
                                        // checked only for deletion. Its TargetType decides
                                        // whether the row is built from an article or from a
                                        // variant.
                                        var qrCodeResourceDetail = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                        if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                        {
                                            // Only a lowercased "productqrcode" goes to the
                                            // article branch. Any other type goes to the variant
                                            // branch, and on this path the earlier filter has
                                            // already limited resources to the two product types.
                                            if (qrCodeResourceDetail.TargetType.ToLower() == "productqrcode")
                                            {

                                                // Product codes resolve to the article named by the
                                                // resource's TargetID. The row's id is the article
                                                // id and its name is ArticleName.
                                                var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                                if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                {
                                                    string ProductImagePath = "";
                                                    // Article images are matched on the article's own
                                                    // UserCompanyID, type "articleimage" and not
                                                    // deleted. They are ordered by CreatedDate, so the
                                                    // oldest file's path is used.
                                                    var objFileUploadLisT = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID && x.TargetID == objArticleProductDetail._id && x.FileType.ToLower() == "articleimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                    if (objFileUploadLisT != null && objFileUploadLisT.Count > 0)
                                                    {
                                                        ProductImagePath = objFileUploadLisT[0].FilePath;
                                                    }
                                                    IXVATO.API.Models.ProductTimeWiseModel objModel = new Models.ProductTimeWiseModel();
                                                    objModel.ProductId = objArticleProductDetail._id; objModel.ProductName = objArticleProductDetail.ArticleName;
                                                    objModel.ImagePath = ProductImagePath;
                                                    objModel.TotalScanCount = item.TotalCount;
                                                    objModel.QrCodeType = qrCodeResourceDetail.TargetType;
                                                    // Merge by ProductId as in the variant path. Article
                                                    // ids and variant ids are merged only with rows
                                                    // carrying the same id.
                                                    if (objList != null && objList.Count > 0)
                                                    {
                                                        var SingleData = objList.Where(x => x.ProductId == objModel.ProductId).FirstOrDefault();
                                                        if (SingleData != null)
                                                        {
                                                            int TotalCount = objList.Where(x => x.ProductId == objModel.ProductId).Sum(x => x.TotalScanCount);
                                                            int totalRecords = objList.RemoveAll(item2 => item2.ProductId == objModel.ProductId);
                                                            objModel.TotalScanCount = TotalCount + item.TotalCount;
                                                        }
                                                    }

                                                    // Set from the merged total, so 1 gives "New
                                                    // visitors" and anything larger gives "Returning
                                                    // visitors".
                                                    if (objModel.TotalScanCount > 1)
                                                    {
                                                        objModel.VisitorName = "Returning visitors";
                                                    }
                                                    else
                                                    {
                                                        objModel.VisitorName = "New visitors";
                                                    }
                                                    if (objModel != null)
                                                    {
                                                        objList.Add(objModel);
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                // Variant codes resolve through the resource's
                                                // TargetID to an attribute-value mapping. Its id and
                                                // joined attribute values become the row's ProductId
                                                // and ProductName.
                                                var objVariantDetail = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                                if (objVariantDetail != null && !string.IsNullOrEmpty(objVariantDetail._id))
                                                {
                                                    string ProductImagePath = "";
                                                    // First matching "attributevaluemappimage" file for
                                                    // the variant, in no particular order. The path is
                                                    // empty when none exists.
                                                    var objFileUploadDetail = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == objVariantDetail._id && m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();
                                                    if (objFileUploadDetail != null && !string.IsNullOrEmpty(objFileUploadDetail._id))
                                                    {
                                                        ProductImagePath = objFileUploadDetail.FilePath;
                                                    }
                                                    IXVATO.API.Models.ProductTimeWiseModel objModel = new Models.ProductTimeWiseModel();
                                                    objModel.ProductId = objVariantDetail._id;
                                                    // Same name rule as elsewhere: a leading run of
                                                    // filled values joined with "/", and no name
                                                    // assigned for gaps such as an empty AttributeValue1
                                                    // with a filled AttributeValue2.
                                                    if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                                    {
                                                        objModel.ProductName = objVariantDetail.AttributeValue1;
                                                    }
                                                    else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                                    {
                                                        objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2;
                                                    }
                                                    else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                                    {
                                                        objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3;
                                                    }
                                                    else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                                    {
                                                        objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3 + "/" + objVariantDetail.AttributeValue4;
                                                    }
                                                    else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                                    {
                                                        objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3 + "/" + objVariantDetail.AttributeValue4 + "/" + objVariantDetail.AttributeValue5;
                                                    }
                                                    objModel.ImagePath = ProductImagePath;
                                                    objModel.TotalScanCount = item.TotalCount;
                                                    objModel.QrCodeType = qrCodeResourceDetail.TargetType;
                                                    // If the same variant already has a row, for
                                                    // instance because two codes point at the same
                                                    // mapping, the counts are summed into one
                                                    // replacement row.
                                                    if (objList != null && objList.Count > 0)
                                                    {
                                                        var SingleData = objList.Where(x => x.ProductId == objModel.ProductId).FirstOrDefault();
                                                        if (SingleData != null)
                                                        {
                                                            int TotalCount = objList.Where(x => x.ProductId == objModel.ProductId).Sum(x => x.TotalScanCount);
                                                            int totalRecords = objList.RemoveAll(item2 => item2.ProductId == objModel.ProductId);
                                                            objModel.TotalScanCount = TotalCount + item.TotalCount;
                                                        }
                                                    }


                                                    // Label from the merged count: exactly 1 is new, 2
                                                    // or more is returning. A count of 0 cannot occur,
                                                    // since every group has at least one scan.
                                                    if (objModel.TotalScanCount > 1)
                                                    {
                                                        objModel.VisitorName = "Returning visitors";
                                                    }
                                                    else
                                                    {
                                                        objModel.VisitorName = "New visitors";
                                                    }

                                                    if (objModel != null)
                                                    {
                                                        objList.Add(objModel);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // All-products path: every product and variant scan in the window is counted.
                    // No per-scan resource check is made before grouping.
                    var lstHistory = applicationDBContext.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes").ToList();
                    if (lstHistory != null && lstHistory.Count > 0)
                    {
                        // The PageCount busiest QR codes are kept, ranked by scan count. Codes
                        // beyond that cut add nothing to the report, even when they belong to an
                        // id that does appear in it.
                        var resultquery = (from m in lstHistory
                                           group m
                 by m.QrCodeID into g
                                           select new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).Take(PageCount);
                        // Count() and the foreach each run the grouping query over lstHistory
                        // again, giving the same groups both times.
                        if (resultquery != null && resultquery.Count() > 0)
                        {
                            foreach (var item in resultquery)
                            {
                                // A group whose resource is deleted or missing is skipped, and its
                                // scans are dropped from the report.
                                var qrCodeResourceDetail = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                {
                                    // Unlike the product path, the resource type is not checked
                                    // before this point. Any TargetType other than "productqrcode"
                                    // is treated as a variant code.
                                    if (qrCodeResourceDetail.TargetType.ToLower() == "productqrcode")
                                    {

                                        // Resolves the product code to its article. If the article
                                        // is deleted or missing, the group adds no row.
                                        var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                        if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                        {
                                            string ProductImagePath = "";
                                            // Picks the oldest non-deleted "articleimage" for the
                                            // article within the article's company. ImagePath is
                                            // empty when there are none.
                                            var objFileUploadLisT = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID && x.TargetID == objArticleProductDetail._id && x.FileType.ToLower() == "articleimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                            if (objFileUploadLisT != null && objFileUploadLisT.Count > 0)
                                            {
                                                ProductImagePath = objFileUploadLisT[0].FilePath;
                                            }
                                            IXVATO.API.Models.ProductTimeWiseModel objModel = new Models.ProductTimeWiseModel();
                                            objModel.ProductId = objArticleProductDetail._id; objModel.ProductName = objArticleProductDetail.ArticleName;
                                            objModel.ImagePath = ProductImagePath;
                                            objModel.TotalScanCount = item.TotalCount;
                                            objModel.QrCodeType = qrCodeResourceDetail.TargetType;
                                            // Rows for the same article from several codes merge
                                            // into one. For example, codes with 4 and 1 scans give
                                            // a single row of 5.
                                            if (objList != null && objList.Count > 0)
                                            {
                                                var SingleData = objList.Where(x => x.ProductId == objModel.ProductId).FirstOrDefault();
                                                if (SingleData != null)
                                                {
                                                    int TotalCount = objList.Where(x => x.ProductId == objModel.ProductId).Sum(x => x.TotalScanCount);
                                                    int totalRecords = objList.RemoveAll(item2 => item2.ProductId == objModel.ProductId);
                                                    objModel.TotalScanCount = TotalCount + item.TotalCount;
                                                }
                                            }

                                            // Computed after merging, so the label reflects the
                                            // combined total rather than a single code's count.
                                            if (objModel.TotalScanCount > 1)
                                            {
                                                objModel.VisitorName = "Returning visitors";
                                            }
                                            else
                                            {
                                                objModel.VisitorName = "New visitors";
                                            }
                                            if (objModel != null)
                                            {
                                                objList.Add(objModel);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Resolves the code's TargetID to a non-deleted
                                        // attribute-value mapping. If none is found, the group
                                        // adds no row.
                                        var objVariantDetail = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                        if (objVariantDetail != null && !string.IsNullOrEmpty(objVariantDetail._id))
                                        {
                                            string ProductImagePath = "";
                                            var objFileUploadDetail = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == objVariantDetail._id && m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();
                                            if (objFileUploadDetail != null && !string.IsNullOrEmpty(objFileUploadDetail._id))
                                            {
                                                ProductImagePath = objFileUploadDetail.FilePath;
                                            }
                                            IXVATO.API.Models.ProductTimeWiseModel objModel = new Models.ProductTimeWiseModel();
                                            objModel.ProductId = objVariantDetail._id;
                                            // Name is the leading run of filled attribute values
                                            // joined with "/", from one to five parts. Other
                                            // patterns leave ProductName unassigned.
                                            if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1;
                                            }
                                            else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2;
                                            }
                                            else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3;
                                            }
                                            else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3 + "/" + objVariantDetail.AttributeValue4;
                                            }
                                            else if (!string.IsNullOrEmpty(objVariantDetail.AttributeValue1) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue2) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue3) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue4) && !string.IsNullOrEmpty(objVariantDetail.AttributeValue5))
                                            {
                                                objModel.ProductName = objVariantDetail.AttributeValue1 + "/" + objVariantDetail.AttributeValue2 + "/" + objVariantDetail.AttributeValue3 + "/" + objVariantDetail.AttributeValue4 + "/" + objVariantDetail.AttributeValue5;
                                            }
                                            objModel.ImagePath = ProductImagePath;
                                            objModel.TotalScanCount = item.TotalCount;
                                            objModel.QrCodeType = qrCodeResourceDetail.TargetType;
                                            // Merge with any earlier row for the same variant id.
                                            // The previous row is removed and this one carries the
                                            // summed total.
                                            if (objList != null && objList.Count > 0)
                                            {
                                                var SingleData = objList.Where(x => x.ProductId == objModel.ProductId).FirstOrDefault();
                                                if (SingleData != null)
                                                {
                                                    int TotalCount = objList.Where(x => x.ProductId == objModel.ProductId).Sum(x => x.TotalScanCount);
                                                    int totalRecords = objList.RemoveAll(item2 => item2.ProductId == objModel.ProductId);
                                                    objModel.TotalScanCount = TotalCount + item.TotalCount;
                                                }
                                            }


                                            // A merged or single total above 1 marks returning
                                            // visitors. A total of exactly 1 marks new visitors.
                                            if (objModel.TotalScanCount > 1)
                                            {
                                                objModel.VisitorName = "Returning visitors";
                                            }
                                            else
                                            {
                                                objModel.VisitorName = "New visitors";
                                            }

                                            if (objModel != null)
                                            {
                                                objList.Add(objModel);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                // Final ranking runs for every path. OrderByDescending is a stable sort, so rows
                // with equal totals keep the order they were added in.
                if (objList != null && objList.Count > 0)
                {
                    objList = objList.OrderByDescending(x => x.TotalScanCount).ToList();
                    // Sr is a 1-based rank in the sorted order. For example, totals 7, 5 and 5 get
                    // Sr 1, 2 and 3.
                    int Count = 1;
                    foreach (var Item in objList)
                    {
                        Item.Sr = Count;
                        Count++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception on any path discards rows already built. The caller then gets an
                // empty list instead of a partial one.
                objList = new List<Models.ProductTimeWiseModel>();
            }
            // The list is never null. It is empty when no scans match, when PageCount is zero or
            // less, or when an exception was caught.
            return objList;
        }
    }
}
