/*
 * Builds a dashboard list of the most-scanned items in one category and subcategory for a company
 * over an inclusive range of days. Scans that are not deleted and not flagged as mobile app are
 * filtered by company and date, then grouped by QR code and walked from most to fewest scans. Each
 * code is resolved through its QR resource either to an article or product (for attribute codes,
 * through an attribute value mapping) or to a personal code. A code is kept only when that target
 * sits in the requested category and subcategory, rows for the same product are merged by summing
 * their counts, and the walk stops once PageCount rows exist. Any exception yields an empty list.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService 
    {
    /// <summary>
    /// Returns at most PageCount rows, one per product or personal code. It returns an empty list
    /// when either category id is empty, when either category is not found, when no scans match, or
    /// on any error.
    /// </summary>
    public List<CategorywisescanningModel> DashboardAnalyticsSubCategoryWiseScanningDetailNew(string StartDate, string EndDate, string CategoryID, string subCategoryID, string userCompanyID, int PageCount, string userid)
        { 
            var productwisecategorydetails = new List<CategorywisescanningModel>();
            try
            {
                // Convert.ToDateTime throws on text it cannot parse, and the catch then returns an
                // empty list. SDate and EDate are not read again below.
                DateTime SDate = Convert.ToDateTime(StartDate);
                DateTime EDate = Convert.ToDateTime(EndDate);
                
                // Scans are compared by calendar day, so times of day are ignored. For a start day
                // D and an end day E, PreDate is D-1 and NextDate is E+1, so the strict
                // comparisons let through scans dated D through E inclusive.
                var PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                var NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;

                IQueryable<QRCodeScanHistory> scantable;
                // A non-empty userid takes precedence over userCompanyID as the company the
                // scanned products belong to. Both branches apply the same deletion, mobile-app
                // and date filters.
                if (!String.IsNullOrEmpty(userid))
                {
                    scantable = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userid
                    && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                }
                else
                {
                    scantable = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID
                            && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                }
                // This order only affects iteration. The per-code counts computed from it below
                // are the same either way.
                scantable = scantable.AsQueryable().OrderBy(m => m.ScanDate);

                // Both ids are required. If either is missing, no query beyond the scan filter is
                // built and the list stays empty.
                if (!String.IsNullOrEmpty(CategoryID) && !String.IsNullOrEmpty(subCategoryID))
                {
                    var AssignedCategory = _category.AsQueryable().Where(x => x.IsDeleted == false && x.IsMobileAPP == false && x._id == CategoryID).FirstOrDefault();
                    if (AssignedCategory != null && !string.IsNullOrEmpty(AssignedCategory._id))
                    {
                        // The subcategory only counts if its ParentID is the requested category,
                        // so a valid subcategory under another parent gives an empty result.
                        var SubAssignedCategory = _category.AsQueryable().Where(m => m.IsDeleted == false && m.IsMobileAPP == false && m._id == subCategoryID && m.ParentID == CategoryID).FirstOrDefault();
                        // Count() sends a separate count query before the grouping query runs.
                        if (SubAssignedCategory != null && !string.IsNullOrEmpty(SubAssignedCategory._id) && scantable != null && scantable.Count()>0)
                        {
                            // Counts scans per QR code across all categories. Category and
                            // subcategory matching happens per resource, in the loop.
                            var FilteredScanTableData = scantable.GroupBy(x => x.QrCodeID).Select(x => new { QrCodeID = x.Key, TotalCount = x.Count() });

                            // Codes are taken busiest first until PageCount rows of the
                            // subcategory are listed, so codes of other categories use up no
                            // place. A PageCount of zero yields an empty list.
                            var TopQrcodeTableData = FilteredScanTableData.OrderByDescending(m => m.TotalCount).ToList();

                            if (TopQrcodeTableData != null && TopQrcodeTableData.Count > 0)
                            {
                                foreach (var item in TopQrcodeTableData)
                                {
                                    // Merging a repeated product removes one row and adds one, so
                                    // only new products bring the list closer to PageCount. A zero
                                    // or negative PageCount breaks before the first code.
                                    if (productwisecategorydetails.Count >= PageCount) break;
                                    // One lookup per code, in scan-count order. Codes with no live
                                    // resource are skipped without taking a row.
                                    var qrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();

                                    if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                    {
                                        // TargetType is compared in lower case. If it is null,
                                        // ToLower throws and the catch discards every row
                                        // collected so far. Types other than the four product or
                                        // article types and the personal type are skipped.
                                        if (qrCodeResourceDetail.TargetType.ToLower() == "productqrcodeattributes" || qrCodeResourceDetail.TargetType.ToLower() == "productqrcode"
                                           || qrCodeResourceDetail.TargetType.ToLower() == "articleqrcode" || qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes")
                                        {
                                            if (!String.IsNullOrEmpty(qrCodeResourceDetail.TargetID))
                                            {
                                                ArticleProduct articleProductDetail;
                                                // Attribute codes point at an attribute value
                                                // mapping rather than at the article itself. The
                                                // mapping's ArticleID is used when the mapping is
                                                // found; otherwise the original TargetID is looked
                                                // up as an article id.
                                                if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes" || qrCodeResourceDetail.TargetType.ToLower() == "productqrcodeattributes")
                                                {
                                                    var GetAttributeMapping = _attributeValueMap.AsQueryable().Where(m => m._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                                    if (GetAttributeMapping != null && !String.IsNullOrEmpty(GetAttributeMapping._id))
                                                    {
                                                        // This changes only the resource object loaded
                                                        // above, and nothing here writes it back.
                                                        qrCodeResourceDetail.TargetID = GetAttributeMapping.ArticleID;
                                                    }
                                                }
 
                                                // Unlike the other lookups, this article query has
                                                // no IsDeleted filter.
                                                articleProductDetail = _articleProduct.AsQueryable().Where(m => m._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                                if (articleProductDetail != null && !String.IsNullOrEmpty(articleProductDetail._id))
                                                {
                                                    string menuPath = "";
                                                    // The image is the earliest-created, non-deleted
                                                    // file of type articleimage for this article and its
                                                    // company, or an empty path if there is none. It is
                                                    // fetched before the category check, so articles
                                                    // outside the subcategory also cost this query.
                                                    var Menuimagelist_data = _fileUpload.AsQueryable().Where(x => x.IsDeleted == false
                                                                         && x.UserCompanyID == articleProductDetail.UserCompanyID
                                                                        && x.TargetID == articleProductDetail._id && x.FileType == "articleimage");
                                                    var SortImage = Menuimagelist_data.OrderBy(x => x.CreatedDate).ToList();

                                                    if (SortImage != null && SortImage.Count > 0)
                                                    {
                                                        menuPath = SortImage[0].FilePath;
                                                    }

                                                    // An article matches only when both of its ids equal
                                                    // the requested ones. The article's category, not
                                                    // the QR resource's, decides here.
                                                    if (!string.IsNullOrEmpty(articleProductDetail.CategoryID) && !string.IsNullOrEmpty(articleProductDetail.SubCategoryID)
                                                        && articleProductDetail.CategoryID == AssignedCategory._id && articleProductDetail.SubCategoryID == SubAssignedCategory._id)
                                                    {
                                                        var temp = new CategorywisescanningModel();
                                                        temp.CategoryID = AssignedCategory._id;
                                                        temp.CategoryName = AssignedCategory.Name;
                                                        temp.subCategoryID = SubAssignedCategory._id;
                                                        temp.subCategoryName = SubAssignedCategory.Name;
                                                        temp.ProductID = articleProductDetail._id;
                                                        temp.ProductName = articleProductDetail.ArticleName;
                                                        temp.TotalScanCount = item.TotalCount;
                                                        temp.QrcodeType = qrCodeResourceDetail.TargetType;
                                                        temp.ProductImagepath = menuPath;

                                                        // Several codes can lead to one article, such as a
                                                        // product code and one of its attribute codes. If
                                                        // the product code with 7 scans was listed first and
                                                        // the attribute code with 3 scans comes later, the
                                                        // old row is summed (7), removed, and the new row is
                                                        // added with 7 + 3 = 10. The merged row takes the
                                                        // later code's QrcodeType and image.
                                                        if (productwisecategorydetails != null && productwisecategorydetails.Count > 0)
                                                        {
                                                            var categoryExist = productwisecategorydetails.Where(x => x.ProductID == articleProductDetail._id).FirstOrDefault();

                                                            if (categoryExist != null)
                                                            {
                                                                var totalscancount = productwisecategorydetails.Where(x => x.ProductID == articleProductDetail._id)
                                                                    .Sum(x => x.TotalScanCount);

                                                                // RemoveAll followed by Add moves the merged row to
                                                                // the end, so the returned list is not strictly
                                                                // ordered by TotalScanCount.
                                                                var esyt = (productwisecategorydetails.RemoveAll(m => m.ProductID == articleProductDetail._id));

                                                                temp.TotalScanCount = totalscancount + temp.TotalScanCount;
                                                            }
                                                        }
                                                        productwisecategorydetails.Add(temp);
                                                    }
                                                }
                                            }
                                        }


                                        else if (qrCodeResourceDetail.TargetType.ToLower() == "personalqrcode" || qrCodeResourceDetail.TargetType.ToLower() == "personalqrcode")
                                        {
                                            // Personal codes have no article. The QR resource's
                                            // own CategoryID and SubCategoryID are matched, and
                                            // its id and Name fill the product fields.
                                            if (!String.IsNullOrEmpty(qrCodeResourceDetail.CategoryID) && !String.IsNullOrEmpty(qrCodeResourceDetail.SubCategoryID)
                                              && qrCodeResourceDetail.CategoryID == AssignedCategory._id && qrCodeResourceDetail.SubCategoryID == SubAssignedCategory._id)
                                            {
                                                var temp = new CategorywisescanningModel();
                                                temp.CategoryID = AssignedCategory._id;
                                                temp.CategoryName = AssignedCategory.Name;
                                                temp.subCategoryID = SubAssignedCategory._id;
                                                temp.subCategoryName = SubAssignedCategory.Name;
                                                temp.ProductID = qrCodeResourceDetail._id;
                                                temp.ProductName = qrCodeResourceDetail.Name;
                                                temp.TotalScanCount = item.TotalCount;
                                                // ProductImagepath is not set for personal codes.
                                                temp.QrcodeType = qrCodeResourceDetail.TargetType;


                                                // Same merge rule as for articles, keyed by the
                                                // resource id.
                                                if (productwisecategorydetails != null && productwisecategorydetails.Count > 0)
                                                {
                                                    var categoryExist = productwisecategorydetails.Where(x => x.ProductID == qrCodeResourceDetail._id).FirstOrDefault();

                                                    if (categoryExist != null)
                                                    {
                                                        var totalscancount = productwisecategorydetails.Where(x => x.ProductID == qrCodeResourceDetail._id)
                                                            .Sum(x => x.TotalScanCount);

                                                        var esyt = (productwisecategorydetails.RemoveAll(m => m.ProductID == qrCodeResourceDetail._id));

                                                        temp.TotalScanCount = totalscancount + temp.TotalScanCount;
                                                    }
                                                }
                                                productwisecategorydetails.Add(temp);
                                            }
                                        }
                                    }
                                }
                            } 
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception discards all rows gathered so far, so callers cannot tell a
                // failure from an empty result.
                productwisecategorydetails = productwisecategorydetails = new List<CategorywisescanningModel>();
            }
            return(productwisecategorydetails);
        }
    }
}
