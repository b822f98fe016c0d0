/*
 * Builds a dashboard list of per-product scan totals for one category over a date range. Scan
 * history is filtered by owner, date and flags, then grouped into per-QR-code counts and walked
 * from busiest to quietest. Each code is resolved to its QR resource and then either to an article
 * (directly or through an attribute value map) or kept as a personal code, and it is kept only if
 * it belongs to the requested category. Rows for the same product are folded into one row with a
 * summed count, and any exception turns the whole result into an empty list.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Returns an empty list when CategoryID is empty, the category is not found, no scans
        /// match, or PageCount is zero or negative. Otherwise it returns at most PageCount rows.
        /// </summary>
        public List<CategorywisescanningModel> DashboardAnalyticsCategoryWiseScanningDetailNew(string StartDate, string EndDate, string CategoryID, string userCompanyID, int PageCount, string userid)
        {
            var productUserCompanyIDs = userCompanyID;
            var CategoryIDs = CategoryID;
            List<CategorywisescanningModel> categorywiseproductlist = new List<CategorywisescanningModel>();
            try
            {
                // A malformed date string throws FormatException, which the catch at the end turns
                // into an empty list. A null string becomes DateTime.MinValue, and the AddDays(-1)
                // below then throws ArgumentOutOfRangeException, with the same empty result.
                var StartDateComparer = Convert.ToDateTime(StartDate);
                var EndDateComparer = Convert.ToDateTime(EndDate);
                // The strict comparisons against the day before the start and the day after the
                // end make both end days fully inclusive, and any time given in the inputs is
                // ignored. For example, a start value with 15:00 still admits a scan at 09:00 that
                // day, because that scan's Date equals the start day, which is greater than
                // PreDate.
                DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;
                IQueryable<QRCodeScanHistory> _qrcodeScanHist;
                // A non-empty userid takes precedence and is matched against ProductUserCompanyID,
                // and userCompanyID is then ignored. Both branches exclude deleted and mobile-app
                // scans.
                if (!string.IsNullOrEmpty(userid))
                {
                    _qrcodeScanHist = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false
                    && m.ProductUserCompanyID == userid
                    && m.IsMobileAPP == false
                    && m.ScanDate.Date > PreDate
                    && m.ScanDate.Date < NextDate);
                }
                else
                {
                    _qrcodeScanHist = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false
                    && m.ProductUserCompanyID == productUserCompanyIDs
                    && m.IsMobileAPP == false
                    && m.ScanDate.Date > PreDate
                    && m.ScanDate.Date < NextDate);
                }
                _qrcodeScanHist = _qrcodeScanHist.AsQueryable().OrderBy(m => m.ScanDate);
                if (!string.IsNullOrEmpty(CategoryIDs))
                {
                    // The category must be neither deleted nor flagged as mobile-app, otherwise
                    // nothing is listed. Its _id and Name fill every row built below.
                    Category category = _category.AsQueryable().Where(m => m.IsDeleted == false
                        && m.IsMobileAPP == false && m._id == CategoryIDs).FirstOrDefault();
                    // Count() runs its own query against the filtered scans before the grouping
                    // query runs.
                    if (category != null && !string.IsNullOrEmpty(category._id) && _qrcodeScanHist != null && _qrcodeScanHist.Count() > 0)
                    {

                        // Scans are counted per QR code before any category check. Codes are
                        // taken busiest first until PageCount rows of the category are listed,
                        // so codes outside the category use up no place.
                        var qryGroup = _qrcodeScanHist.GroupBy(x => x.QrCodeID)
                                                      .Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() });
                        // ToList materialises the grouped counts, so the loop below queries the
                        // other collections once per QR code.
                        var _Scan = qryGroup.OrderByDescending(m => m.TotalCount).ToList();
                        if (_Scan != null && _Scan.Count > 0)
                        {
                            foreach (var item in _Scan)
                            {
                                // The limit is checked before each code is handled. A merge
                                // replaces a row instead of adding one, so after a merge further
                                // codes can still be read until PageCount distinct rows exist.
                                if (categorywiseproductlist.Count >= PageCount) break;
                                // Only non-deleted QR resources count. A code whose resource is
                                // missing is skipped without taking a place in the list.
                                var revrecord = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                if (revrecord != null && !string.IsNullOrEmpty(revrecord._id))
                                {
                                    // TargetType is compared in lower case, so any casing matches.
                                    // A null TargetType throws here, and the catch then empties
                                    // the entire result.
                                    if (revrecord.TargetType.ToLower() == "productqrcode" || revrecord.TargetType.ToLower() == "productqrcodeattributes"
                                        || revrecord.TargetType.ToLower() == "articleqrcode" || revrecord.TargetType.ToLower() == "articleqrcodeattributes")
                                    {
                                        if (!string.IsNullOrEmpty(revrecord.TargetID))
                                        {
                                            // Attribute codes point at an attribute value map
                                            // entry. Its ArticleID replaces TargetID on the
                                            // fetched object so that the scans count toward the
                                            // parent article. If no map entry is found, TargetID
                                            // is used for the article lookup as it stands.
                                            if (revrecord.TargetType.ToLower() == "articleqrcodeattributes" || revrecord.TargetType.ToLower() == "productqrcodeattributes")
                                            {
                                                var rec = _attributeValueMap.AsQueryable().Where(m => m._id == revrecord.TargetID).FirstOrDefault();

                                                if (rec != null && !string.IsNullOrEmpty(rec._id))
                                                {
                                                    revrecord.TargetID = rec.ArticleID;
                                                }
                                            }

                                            var article = _articleProduct.AsQueryable().Where(m => m._id == revrecord.TargetID).FirstOrDefault();
                                            // The row is kept only when the article's own
                                            // CategoryID equals the requested one, so codes of
                                            // other categories are dropped here.
                                            if (article != null && !string.IsNullOrEmpty(article._id) && !string.IsNullOrEmpty(article.CategoryID) && article.CategoryID == CategoryIDs)
                                            {
                                                CategorywisescanningModel _cateList = new CategorywisescanningModel();
                                                _cateList.CategoryID = category._id;
                                                _cateList.CategoryName = category.Name;
                                                _cateList.subCategoryID = article.SubCategoryID;
                                                // subCategoryID falls back to the article's value,
                                                // and subCategoryName stays unset when the
                                                // subcategory lookup finds nothing.
                                                if (!string.IsNullOrEmpty(article.SubCategoryID))
                                                {
                                                    Category subcat = _category.AsQueryable().Where(x => x._id == article.SubCategoryID).FirstOrDefault();
                                                    if (subcat != null && !string.IsNullOrEmpty(subcat._id))
                                                    {
                                                        _cateList.subCategoryID = subcat._id;
                                                        _cateList.subCategoryName = subcat.Name;
                                                    }
                                                }
                                                _cateList.ProductID = article._id;
                                                _cateList.ProductName = article.ArticleName;
                                                _cateList.TotalScanCount = item.TotalCount;
                                                _cateList.QrcodeType = revrecord.TargetType;
                                                // Several QR codes can resolve to one article. For
                                                // example, a product code with 7 scans and an
                                                // attribute code with 3 scans for the same article
                                                // leave a single row with 10, because the earlier
                                                // row is summed, removed and re-added at the end.
                                                // The list therefore holds one row per ProductID,
                                                // and a merged row moves to the end, so the final
                                                // order is not strictly by total.
                                                if (categorywiseproductlist != null && categorywiseproductlist.Count > 0)
                                                {
                                                    CategorywisescanningModel _checkcate = categorywiseproductlist.Where(x => x.ProductID == article._id).FirstOrDefault();
                                                    if (_checkcate != null)
                                                    {
                                                        int totccount = categorywiseproductlist.Where(x => x.ProductID == article._id).Sum(x => x.TotalScanCount);
                                                        int removeres = categorywiseproductlist.RemoveAll(x => x.ProductID == article._id);
                                                        _cateList.TotalScanCount = totccount + _cateList.TotalScanCount;
                                                    }
                                                }
                                                categorywiseproductlist.Add(_cateList);
                                            }
                                        }
                                    }
                                    else if (revrecord.TargetType.ToLower() == "personalqrcode" || revrecord.TargetType.ToLower() == "personalqrcode")
                                    {
                                        // Personal codes have no article. The category stored on
                                        // the QR resource itself decides whether they are listed.
                                        if (!string.IsNullOrEmpty(revrecord.CategoryID) && revrecord.CategoryID == CategoryIDs)
                                        {

                                            CategorywisescanningModel _cateList = new CategorywisescanningModel();
                                            _cateList.CategoryID = category._id;
                                            _cateList.CategoryName = category.Name;
                                            _cateList.subCategoryID = revrecord.SubCategoryID;
                                            if (!string.IsNullOrEmpty(revrecord.SubCategoryID))
                                            {
                                                Category subcat = _category.AsQueryable().Where(x => x._id == revrecord.SubCategoryID).FirstOrDefault();
                                                if (subcat != null && !string.IsNullOrEmpty(subcat._id))
                                                {
                                                    _cateList.subCategoryID = subcat._id;
                                                    _cateList.subCategoryName = subcat.Name;
                                                }
                                            }
                                            // ProductID and ProductName come from the QR resource,
                                            // so a personal code appears under its own id and
                                            // name.
                                            _cateList.ProductID = revrecord._id;
                                            _cateList.ProductName = revrecord.Name;
                                            _cateList.TotalScanCount = item.TotalCount;
                                            _cateList.QrcodeType = revrecord.TargetType;
                                            // Personal codes merge by their own id, as products
                                            // do, so each code keeps its own row and name.
                                            if (categorywiseproductlist != null && categorywiseproductlist.Count > 0)
                                            {
                                                CategorywisescanningModel _checkcate = categorywiseproductlist.Where(x => x.ProductID == _cateList.ProductID).FirstOrDefault();
                                                if (_checkcate != null)
                                                {
                                                    int totccount = categorywiseproductlist.Where(x => x.ProductID == _cateList.ProductID).Sum(x => x.TotalScanCount);
                                                    int removeres = categorywiseproductlist.RemoveAll(r => r.ProductID == _cateList.ProductID);
                                                    _cateList.TotalScanCount = totccount + _cateList.TotalScanCount;
                                                }
                                            }
                                            categorywiseproductlist.Add(_cateList);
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
                // Rows gathered before the failure are discarded, so callers never receive a
                // partial list.
                categorywiseproductlist = new List<CategorywisescanningModel>();
            }
            // The result is never null. It is an empty list in every case where nothing matched or
            // an exception occurred.
            return categorywiseproductlist;
        }
    }
}
