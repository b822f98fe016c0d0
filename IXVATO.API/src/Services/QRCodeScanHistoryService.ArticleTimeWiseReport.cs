/*
 * Builds a ranked list of article and article-variant rows from QR scan history for one company
 * over an inclusive day range. Only scans not flagged as coming from the mobile app count, and
 * each row is named and given an image path. The scans are loaded once into memory, and then one
 * of three paths runs: a variant id is given, only an article id is given, or neither is given.
 * Each path groups scans by QrCodeID, keeps the PageCount busiest codes and resolves each code
 * through the QR resource collection to an article product or an attribute value map entry. Rows
 * that resolve to the same id are merged, the list is sorted by total scans and numbered from 1,
 * and any exception yields an empty list.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using CsvHelper;
using System;
using System.Security.Policy;
using OfficeOpenXml;
using Microsoft.Extensions.Hosting;
using System.Text.Json;
namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        #region GetArticleTimeWiseScanningAnalyticReportDetailNew


        /// <summary>
        /// Returns one row per resolved article or variant, ranked by scan count. PageCount caps
        /// how many QR codes are taken from each grouping, not how many rows come back. Merging can
        /// fold several codes into one row, and unresolved codes are dropped, so the result may
        /// have fewer rows than PageCount. A PageCount of zero or below makes Take yield nothing,
        /// and the result is empty.
        /// </summary>
        public List<TimeWiseReportArticle> GetArticleTimeWiseScanningAnalyticReportDetailNew(string StartDate, string EndDate, int PageCount, string ArticleId, string ArticleVariantId, string userCompanyID)
        {
            // Shared accumulator for all three paths. Rows are appended, and earlier rows for the
            // same id are removed and folded into a new one, so the list holds at most one row per
            // ArticleId.
            List<TimeWiseReportArticle> list = new List<TimeWiseReportArticle>();
            // Every failure below lands in the catch and returns an empty list. That includes an
            // unparsable date string, a null TargetType reaching ToLower and a database error.
            // Callers cannot tell an error apart from a range with no scans.
            try
            {
                // The start moves back one day so that the strict greater-than below still admits
                // scans on the start day itself. Example: a start of day 10 becomes day 9, and a
                // scan on day 10 passes Date > day 9. A null StartDate converts to
                // DateTime.MinValue, and AddDays(-1) on that throws, which ends in the catch.
                DateTime adjustedStartDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                // The end is moved forward one whole day and truncated to midnight. The strict
                // comparisons below take the date of each scan, so every scan from the start day
                // through the end day is kept.
                DateTime adjustedEndDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;

                // Loads every matching scan into memory once, and the three paths below only
                // filter this list. Deleted scans, scans flagged IsMobileAPP and scans of other
                // companies are excluded. Ordering by ScanDate means GroupBy later meets each
                // QrCodeID in order of its first scan. Because OrderByDescending is stable, QR
                // codes with equal counts stay in that first-scan order before Take cuts them.
                var sampleData = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false
                     && m.ScanDate.Date > adjustedStartDate && m.ScanDate.Date < adjustedEndDate
                      ).OrderBy(m => m.ScanDate).ToList();




                // Picks one of three paths: ArticleId with ArticleVariantId, ArticleId alone, or
                // no ArticleId. An empty string counts as absent for both ids.
                if (!string.IsNullOrEmpty(ArticleId))
                {
                    // With a variant id, only that id filters the scans. ArticleId only selects
                    // this path and is not compared again.
                    if (!string.IsNullOrEmpty(ArticleVariantId))
                    {
                        // Matches the variant id against each scan's own TargetID, not against the
                        // QR resource, so only scans recorded with exactly that TargetID count.
                        var arttrver = sampleData.Where(x => x.TargetID == ArticleVariantId).ToList();
                        // No matching scans leaves list empty, and the method returns an empty
                        // list without error.
                        if (arttrver != null && arttrver.Count > 0)
                        {
                            // Counts scans per QR code and keeps the PageCount codes with the most
                            // scans. Example: codes A, B and C with 7, 4 and 4 scans and a
                            // PageCount of 2 keep A, plus whichever of B or C was scanned first.
                            var TopTenData = arttrver.GroupBy(x => x.QrCodeID)
                                            .Select(g => new
                                            {
                                                QrCodeID = g.Key,
                                                TotalCount = g.Count()
                                            })
                                                .OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                            // TopTenData holds at most PageCount entries despite its name. Each
                            // entry pairs a QrCodeID with its scan count inside the range.
                            if (TopTenData != null && TopTenData.Count > 0)
                            {
                                foreach (var item in TopTenData)
                                {
                                    // One lookup per kept QR code. A code whose resource is
                                    // missing or deleted is dropped from the report.
                                    var qrCodeResourceDetail = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                    if (qrCodeResourceDetail != null)
                                    {
                                        if (!string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                        {
                                            // On this path only attribute-type QR codes produce
                                            // rows, compared case-insensitively by lowering. A
                                            // code of any other resource type is skipped, even if
                                            // its scans matched the variant id.
                                            if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes")
                                            {
                                                // The resource's TargetID is taken as the id of an
                                                // attribute value map entry, and no ArticleID check
                                                // is made on this path.
                                                var VariantDetail = _attributeValueMap.Find(m =>
                                                                              m.IsDeleted == false && m._id == qrCodeResourceDetail.TargetID
                                                                              ).FirstOrDefault();
                                                if (VariantDetail != null)
                                                {
                                                    if (!string.IsNullOrEmpty(VariantDetail._id))
                                                    {

                                                        if (VariantDetail != null && !string.IsNullOrEmpty(VariantDetail._id))
                                                        {
                                                            string imagepath1 = "";
                                                            // Takes the first non-deleted variant image for this
                                                            // map entry in whatever order Find returns it, with
                                                            // no sort and no company filter. If there is none,
                                                            // ImagePath stays an empty string.
                                                            var image = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == VariantDetail._id &&
                                                              m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();
                                                            if (image != null)
                                                            {
                                                                imagepath1 = image.FilePath;
                                                            }
                                                            var objArticleScan = new TimeWiseReportArticle();
                                                            // For variant rows, ArticleId holds the attribute
                                                            // value map id, so the merge below groups by variant
                                                            // rather than by parent article.
                                                            objArticleScan.ArticleId = VariantDetail._id;
                                                            // Joins AttributeValue1 onward with slashes, but
                                                            // only when the filled values form an unbroken run
                                                            // starting at the first. Example: Red and M with the
                                                            // rest empty give Red/M. A gap, such as values 1 and
                                                            // 3 filled with 2 empty, or an empty first value,
                                                            // matches no branch, and ArticleName keeps the new
                                                            // object's default.
                                                            if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                                && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objArticleScan.ArticleName = VariantDetail.AttributeValue1;
                                                            }
                                                            else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                                && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                            }
                                                            else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                                && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                            }
                                                            else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                                && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {

                                                                objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;

                                                            }
                                                            else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                                && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 +
                                                                "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                            }

                                                            objArticleScan.ImagePath = imagepath1;
                                                            // Starts from this QR code's own count, which is
                                                            // replaced below if an earlier row shares the id.
                                                            objArticleScan.TotalScanCount = item.TotalCount;
                                                            // QrCodeType records the resource's TargetType as
                                                            // stored, not lowered.
                                                            objArticleScan.QrCodeType = qrCodeResourceDetail.TargetType;
                                                            // Merges with earlier rows for the same id, which
                                                            // happens when several QR codes resolve to one
                                                            // variant. Example: code A with 5 scans adds a row
                                                            // of 5. Then code B with 3 scans for the same
                                                            // variant removes that row and adds one of 8.
                                                            if (list != null && list.Count > 0)
                                                            {
                                                                var existItem = list.Where(x => x.ArticleId == objArticleScan.ArticleId).FirstOrDefault();
                                                                if (existItem != null)
                                                                {
                                                                    // Because RemoveAll runs on each merge, at most one
                                                                    // row per id exists, so this sum is that single
                                                                    // row's count.
                                                                    var TotalScanCount = list.Where(x => x.ArticleId == objArticleScan.ArticleId).Sum(x => x.TotalScanCount);
                                                                    var removedCount = list.RemoveAll(x => x.ArticleId == objArticleScan.ArticleId);
                                                                    // The merged row is appended at the end of the list,
                                                                    // so before the final sort its position follows the
                                                                    // last code that contributed to it.
                                                                    objArticleScan.TotalScanCount = TotalScanCount + item.TotalCount;
                                                                }
                                                            }
                                                            // The label depends only on the merged scan total:
                                                            // more than one scan reads as returning and exactly
                                                            // one as new. No per-visitor data is consulted.
                                                            if (objArticleScan.TotalScanCount > 1)
                                                            {
                                                                objArticleScan.VisitorName = "Returning visitors";
                                                            }
                                                            else
                                                            {
                                                                objArticleScan.VisitorName = "New visitors";
                                                            }
                                                            if (objArticleScan != null)
                                                            {
                                                                list.Add(objArticleScan);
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
                    }
                    else
                    {
                        // Without a variant id, scans are first narrowed to the two article QR
                        // types by the scan's own TargetType. Scans of other target types never
                        // enter this path.
                        var arttr = sampleData.Where(x => x.TargetType.ToLower() == "articleqrcodeattributes"
                        ||
                        x.TargetType.ToLower() == "articleqrcode"
                        ).ToList();

                        if (arttr != null && arttr.Count > 0)
                        {
                            // Collects the scans whose QR resource resolves to the requested
                            // article, either directly or through one of its variants.
                            List<QRCodeScanHistory> mydataFiltered = new List<QRCodeScanHistory>();
                            foreach (var item in arttr)
                            {
                                // Resolves each scan individually, so a QR code scanned many times
                                // is looked up once per scan. The resource must itself have one of
                                // the two article types, which is checked separately from the
                                // scan's TargetType.
                                var qrCodeResourceDetail = _qrCodeResource.AsQueryable().FirstOrDefault(m => m._id == item.QrCodeID &&
                                m.IsDeleted == false && (m.TargetType.ToLower() == "articleqrcodeattributes" || m.TargetType.ToLower() == "articleqrcode")
                                );
                                if (qrCodeResourceDetail != null)
                                {
                                    if (!string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                    {
                                        // For attribute codes, the scan is kept only when the
                                        // attribute value map entry's ArticleID equals ArticleId.
                                        // That check is what ties a variant scan to its parent
                                        // article.
                                        if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes")
                                        {
                                            var VariantDetail = _attributeValueMap.AsQueryable().
                                                FirstOrDefault(x =>
                                                x.IsDeleted == false && x._id == qrCodeResourceDetail.TargetID
                                                && x.ArticleID == ArticleId
                                                );
                                            if (VariantDetail != null && !string.IsNullOrEmpty(VariantDetail._id))
                                            {
                                                mydataFiltered.Add(item);

                                            }

                                        }
                                        else if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcode" && !string.IsNullOrEmpty(qrCodeResourceDetail.TargetID)
                                            && qrCodeResourceDetail.TargetID == ArticleId)
                                        {
                                            // For plain article codes, the resource's TargetID
                                            // must equal ArticleId itself.
                                            mydataFiltered.Add(item);

                                        }


                                    }
                                }
                            }
                            // Only scans that passed the article check are ranked, so PageCount
                            // applies to this article's QR codes alone.
                            if (mydataFiltered != null && mydataFiltered.Count > 0)
                            {

                                // Uses the same ranking as the variant path: group by QrCodeID,
                                // count, order by count descending and keep PageCount codes.
                                var TopTenData = mydataFiltered.GroupBy(x => x.QrCodeID)
                                                .Select(g => new
                                                {
                                                    QrCodeID = g.Key,
                                                    TotalCount = g.Count()
                                                })
                                                    .OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();

                                if (TopTenData != null && TopTenData.Count > 0)
                                {
                                    foreach (var item in TopTenData)
                                    {
                                        // Re-reads the resource for each kept code. Unlike the
                                        // lookup in the filter loop, this one has no type filter,
                                        // so the branch below decides what kind of row the code
                                        // becomes.
                                        var qrCodeResourceDetails = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                        if (qrCodeResourceDetails != null && !string.IsNullOrEmpty(qrCodeResourceDetails._id))
                                        {
                                            // A plain article code yields a row keyed by the
                                            // article product id and named with its ArticleName.
                                            // Every other type is treated as a variant code.
                                            if (qrCodeResourceDetails.TargetType.ToLower() == "articleqrcode")
                                            {
                                                // If the article product is missing or deleted, the
                                                // code contributes no row.
                                                var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == qrCodeResourceDetails.TargetID).FirstOrDefault();
                                                if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                {
                                                    string imagepath1 = "";
                                                    // Article images are matched on the product's own
                                                    // UserCompanyID and sorted by CreatedDate in memory,
                                                    // so the earliest uploaded image is used. If there
                                                    // is none, ImagePath stays empty.
                                                    var image = _fileUpload.Find(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID && x.TargetID == objArticleProductDetail._id
                                                        && x.FileType.ToLower() == "articleimage" && x.IsDeleted == false).ToList().OrderBy(x => x.CreatedDate).ToList();
                                                    if (image != null && image.Count > 0)
                                                    {
                                                        imagepath1 = image[0].FilePath;
                                                    }

                                                    var objArticleScan = new TimeWiseReportArticle();
                                                    // Rows from plain article codes use the product id,
                                                    // so several codes printed for one article merge
                                                    // into a single row below.
                                                    objArticleScan.ArticleId = objArticleProductDetail._id;
                                                    objArticleScan.ArticleName = objArticleProductDetail.ArticleName;
                                                    objArticleScan.ImagePath = imagepath1;
                                                    objArticleScan.TotalScanCount = item.TotalCount;
                                                    objArticleScan.QrCodeType = qrCodeResourceDetails.TargetType;
                                                    // Uses the same merge rule as the variant path. An
                                                    // article product id and an attribute value map id
                                                    // merge only if the two id strings are equal.
                                                    if (list != null && list.Count > 0)
                                                    {
                                                        var existItem = list.Where(x => x.ArticleId == objArticleScan.ArticleId).FirstOrDefault();
                                                        if (existItem != null)
                                                        {
                                                            var TotalScanCount = list.Where(x => x.ArticleId == objArticleScan.ArticleId).Sum(x => x.TotalScanCount);
                                                            var removedCount = list.RemoveAll(x => x.ArticleId == objArticleScan.ArticleId);

                                                            objArticleScan.TotalScanCount = TotalScanCount + item.TotalCount;
                                                        }
                                                    }
                                                    // A code ranked with a single scan and no merge
                                                    // partner is labelled as new.
                                                    if (objArticleScan.TotalScanCount > 1)
                                                    {
                                                        objArticleScan.VisitorName = "Returning visitors";
                                                    }
                                                    else
                                                    {
                                                        objArticleScan.VisitorName = "New visitors";
                                                    }
                                                    if (objArticleScan != null)
                                                    {
                                                        list.Add(objArticleScan);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Any resource type other than articleqrcode lands
                                                // here, and its TargetID is looked up as an
                                                // attribute value map id. If no such entry exists,
                                                // the code is dropped.
                                                var VariantDetail = _attributeValueMap.Find(m =>
                                                                             m.IsDeleted == false && m._id == qrCodeResourceDetails.TargetID
                                                                             ).FirstOrDefault();
                                                if (VariantDetail != null)
                                                {
                                                    if (!string.IsNullOrEmpty(VariantDetail._id))
                                                    {
                                                        string imagepath1 = "";
                                                        // Looks up the variant image as in the first path:
                                                        // the first match, with no ordering and no company
                                                        // filter.
                                                        var image = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == VariantDetail._id &&
                                                          m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();
                                                        if (image != null)
                                                        {
                                                            imagepath1 = image.FilePath;
                                                        }
                                                        var objArticleScan = new TimeWiseReportArticle();
                                                        objArticleScan.ArticleId = VariantDetail._id;
                                                        // Applies the same slash-joined name rule, so only
                                                        // an unbroken run of filled values from
                                                        // AttributeValue1 gets a name.
                                                        if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                               && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objArticleScan.ArticleName = VariantDetail.AttributeValue1;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                            && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                            && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                            && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {

                                                            objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;

                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                            && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 +
                                                            "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                        }

                                                        objArticleScan.ImagePath = imagepath1;
                                                        // Holds the count from this code only, and is
                                                        // replaced if a row for the same map entry already
                                                        // exists.
                                                        objArticleScan.TotalScanCount = item.TotalCount;
                                                        objArticleScan.QrCodeType = qrCodeResourceDetails.TargetType;
                                                        // Merging here can fold a variant row into one
                                                        // created earlier by another code for the same map
                                                        // entry.
                                                        if (list != null && list.Count > 0)
                                                        {
                                                            var existItem = list.Where(x => x.ArticleId == objArticleScan.ArticleId).FirstOrDefault();
                                                            if (existItem != null)
                                                            {
                                                                var TotalScanCount = list.Where(x => x.ArticleId == objArticleScan.ArticleId).Sum(x => x.TotalScanCount);
                                                                var removedCount = list.RemoveAll(x => x.ArticleId == objArticleScan.ArticleId);
                                                                objArticleScan.TotalScanCount = TotalScanCount + item.TotalCount;
                                                            }
                                                        }
                                                        if (objArticleScan.TotalScanCount > 1)
                                                        {
                                                            objArticleScan.VisitorName = "Returning visitors";
                                                        }
                                                        else
                                                        {
                                                            objArticleScan.VisitorName = "New visitors";
                                                        }
                                                        if (objArticleScan != null)
                                                        {
                                                            list.Add(objArticleScan);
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
                }
                else
                {
                    // With no ArticleId, every article-type scan of the company in range is
                    // ranked, with no check that the resource belongs to a particular article.
                    var arttr = sampleData.Where(x => x.TargetType.ToLower() == "articleqrcodeattributes"
                    ||
                    x.TargetType.ToLower() == "articleqrcode"
                    ).ToList();

                    // No article-type scans in range leaves the list empty.
                    if (arttr != null && arttr.Count > 0)
                    {

                        // Here PageCount limits QR codes across all of the company's articles and
                        // variants together.
                        var TopTenData = arttr.GroupBy(x => x.QrCodeID)
                                        .Select(g => new
                                        {
                                            QrCodeID = g.Key,
                                            TotalCount = g.Count()
                                        })
                                        .OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();

                        if (TopTenData != null && TopTenData.Count > 0)
                        {
                            foreach (var item in TopTenData)
                            {
                                // Take has already cut the list, so a code whose resource is
                                // missing or deleted still used up a PageCount slot but yields no
                                // row. Fewer than PageCount rows can therefore come back.
                                var qrCodeResourceDetails = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                if (qrCodeResourceDetails != null)
                                {
                                    if (!string.IsNullOrEmpty(qrCodeResourceDetails._id))
                                    {
                                        // The resource's TargetType, not the scan's, decides
                                        // whether the code is read as an article product or as a
                                        // variant.
                                        if (qrCodeResourceDetails.TargetType.ToLower() == "articleqrcode")
                                        {
                                            var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == qrCodeResourceDetails.TargetID).FirstOrDefault();
                                            if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                            {
                                                string imagepathArticle = "";
                                                // Uses AsQueryable with Where instead of Find but
                                                // picks the same image: the earliest CreatedDate
                                                // among the product's non-deleted article images in
                                                // its company.
                                                var imageArticle = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID && x.TargetID == objArticleProductDetail._id
                                                    && x.FileType.ToLower() == "articleimage" && x.IsDeleted == false).ToList().OrderBy(x => x.CreatedDate).ToList();
                                                if (imageArticle != null && imageArticle.Count > 0)
                                                {
                                                    imagepathArticle = imageArticle[0].FilePath;
                                                }

                                                // Builds an article row with its id and name from
                                                // the product and its count from this code before
                                                // any merge.
                                                var objArticleScan = new TimeWiseReportArticle();
                                                objArticleScan.ArticleId = objArticleProductDetail._id;
                                                objArticleScan.ArticleName = objArticleProductDetail.ArticleName;
                                                objArticleScan.ImagePath = imagepathArticle;
                                                objArticleScan.TotalScanCount = item.TotalCount;
                                                objArticleScan.QrCodeType = qrCodeResourceDetails.TargetType;
                                                // An article reached through two codes ends as one
                                                // row that carries both counts.
                                                if (list != null && list.Count > 0)
                                                {
                                                    var existItem = list.Where(x => x.ArticleId == objArticleScan.ArticleId).FirstOrDefault();
                                                    if (existItem != null)
                                                    {
                                                        var TotalScanCount = list.Where(x => x.ArticleId == objArticleScan.ArticleId).Sum(x => x.TotalScanCount);
                                                        var removedCount = list.RemoveAll(x => x.ArticleId == objArticleScan.ArticleId);

                                                        objArticleScan.TotalScanCount = TotalScanCount + item.TotalCount;
                                                    }
                                                }
                                                if (objArticleScan.TotalScanCount > 1)
                                                {
                                                    objArticleScan.VisitorName = "Returning visitors";
                                                }
                                                else
                                                {
                                                    objArticleScan.VisitorName = "New visitors";
                                                }
                                                if (objArticleScan != null)
                                                {
                                                    list.Add(objArticleScan);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Fallback for every non-article resource type:
                                            // TargetID must name a non-deleted attribute value map
                                            // entry, or the code is skipped.
                                            var VariantDetail = _attributeValueMap.Find(m =>
                                                                          m.IsDeleted == false && m._id == qrCodeResourceDetails.TargetID
                                                                          ).FirstOrDefault();
                                            if (VariantDetail != null)
                                            {
                                                if (!string.IsNullOrEmpty(VariantDetail._id))
                                                {
                                                    string imagepath1 = "";
                                                    var image = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == VariantDetail._id &&
                                                      m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();
                                                    if (image != null)
                                                    {
                                                        imagepath1 = image.FilePath;
                                                    }
                                                    var objArticleScan = new TimeWiseReportArticle();
                                                    objArticleScan.ArticleId = VariantDetail._id;
                                                    // Follows the same prefix rule, so values separated
                                                    // by an empty slot produce no name.
                                                    if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                           && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                    {
                                                        objArticleScan.ArticleName = VariantDetail.AttributeValue1;
                                                    }
                                                    else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                        && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                    {
                                                        objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                    }
                                                    else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                        && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                    {
                                                        objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                    }
                                                    else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                        && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                    {

                                                        objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;

                                                    }
                                                    else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3)
                                                        && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                    {
                                                        objArticleScan.ArticleName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 +
                                                        "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                    }

                                                    objArticleScan.ImagePath = imagepath1;
                                                    objArticleScan.TotalScanCount = item.TotalCount;
                                                    objArticleScan.QrCodeType = qrCodeResourceDetails.TargetType;
                                                    if (list != null && list.Count > 0)
                                                    {
                                                        var existItem = list.Where(x => x.ArticleId == objArticleScan.ArticleId).FirstOrDefault();

                                                        if (existItem != null)
                                                        {
                                                            var TotalScanCount = list.Where(x => x.ArticleId == objArticleScan.ArticleId).Sum(x => x.TotalScanCount);
                                                            var removedCount = list.RemoveAll(x => x.ArticleId == objArticleScan.ArticleId);
                                                            objArticleScan.TotalScanCount = TotalScanCount + item.TotalCount;
                                                        }
                                                    }
                                                    // The label is set after merging, so a variant with
                                                    // two codes of one scan each reads as returning.
                                                    if (objArticleScan.TotalScanCount > 1)
                                                    {
                                                        objArticleScan.VisitorName = "Returning visitors";
                                                    }
                                                    else
                                                    {
                                                        objArticleScan.VisitorName = "New visitors";
                                                    }
                                                    if (objArticleScan != null)
                                                    {
                                                        list.Add(objArticleScan);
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


                // Ranks the merged rows from all codes, highest total first. The sort is stable,
                // so tied totals keep the order in which their rows were last added.
                if (list != null && list.Count > 0)
                {
                    list = list.OrderByDescending(x => x.TotalScanCount).ToList();
                    // Sr is a 1-based rank in this sorted order, and tied totals still get
                    // distinct, consecutive numbers. Example: totals 8, 5 and 5 get Sr 1, 2 and 3.
                    int counter = 1;
                    foreach (var item in list)
                    {
                        // Sr is written into the same objects that the returned list holds.
                        item.Sr = counter;
                        counter++;
                    }
                }
            }
            catch (Exception)
            {

                // Discards any rows gathered before the failure, so a partial report is never
                // returned.
                list = new List<TimeWiseReportArticle>();
            }

            // Never null: it holds either the ranked rows or an empty list.
            return list;
        }
        #endregion
    }
}
