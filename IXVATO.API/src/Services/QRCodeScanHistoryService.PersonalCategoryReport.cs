/*
 * Builds a scan report for one company's personal QR codes in one category and date range, with
 * one row per subcategory. With a PersonalQrCodeId it counts scans of that single code. Without
 * one, it gathers all of the company's personal-code scans and keeps those whose code is in the
 * category. Both paths keep only scans from StartDate through EndDate, count them per QrCodeID,
 * keep the PageCount busiest codes and fold their rows together by subcategory. Rows come back
 * sorted by total scans, highest first. An empty CategoryID, no matching data or any exception
 * gives an empty list.
 */
using AutoMapper;
using MongoDB.Driver;
using Newtonsoft.Json;
using MongoDB.Bson;
using IXVATO.API;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Merging rows by subcategory leaves at most one row per subCategoryID. PageCount limits
        /// how many codes are counted before that merge, so fewer rows than PageCount can come
        /// back. Convert.ToDateTime parses both date strings with the current culture's format.
        /// </summary>
        public List<CategorywisescanningModel> PersonalQrCodeCategoryWiseReportScansDetails(string StartDate, string EndDate, string CategoryID, int PageCount, string PersonalQrCodeId, string userCompanyID)

        {
            // Stays empty and is returned as is when CategoryID is empty or nothing matches.
            List<CategorywisescanningModel> Response = new List<CategorywisescanningModel>();
            try
            {
                var startDate = Convert.ToDateTime(StartDate);
                var endDate = Convert.ToDateTime(EndDate);
                // PreDate and NextDate are exclusive bounds one day outside the range, so the
                // filters below keep whole calendar days. Example: StartDate on day 5 and EndDate
                // on day 7 give PreDate day 4 and NextDate day 8. A scan late on day 7 still
                // passes, because only its Date part is compared.
                var PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1);
                var NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1);
                // Without a category nothing is queried and the empty list is returned.
                if (!string.IsNullOrEmpty(CategoryID))
                {
                    // A given PersonalQrCodeId takes the single-code path; otherwise the
                    // company-wide path below runs.
                    if (!string.IsNullOrEmpty(PersonalQrCodeId))
                    {
                        // The code must be undeleted, owned by userCompanyID, not a mobile-app
                        // code and not category-static. If no such code is found, the result stays
                        // empty.
                        var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsMobileApp == false && x.IsCategoryStatic == false && x._id == PersonalQrCodeId).FirstOrDefault();
                        if (qrCodeResourceDetail != null)
                        {
                            // Scans are matched to the found code by TargetID, while the grouping
                            // below uses each scan's QrCodeID. All of the code's scans are loaded
                            // before the date window is applied in memory.
                            var personalqrScanDetail = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetID == qrCodeResourceDetail._id).ToList();
                            // Sorting by ScanDate only affects ties. GroupBy keeps groups in the
                            // order each code was first scanned, and OrderByDescending is stable,
                            // so codes with equal counts stay in that order.
                            var qrScanDetail = personalqrScanDetail.Where(m => m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate).OrderBy(m => m.ScanDate).ToList();
                            if (qrScanDetail != null && qrScanDetail.Count > 0)
                            {
                                // The category must exist, be undeleted and not be a mobile-app
                                // category. Its Name and _id fill every row of this path.
                                var categoryScanDetail = _category.AsQueryable().Where(m => m.IsDeleted == false && m._id == CategoryID && m.IsMobileAPP == false).FirstOrDefault();
                                if (categoryScanDetail != null && qrScanDetail != null && qrScanDetail.Count > 0)
                                {
                                    // Counts scans per QrCodeID and keeps the PageCount codes with
                                    // the most scans. Example: counts A=5, B=3, C=1 with PageCount
                                    // 2 keep A and B. A PageCount of zero or less keeps none.
                                    var scanhistoryDetail = qrScanDetail.GroupBy(p => p.QrCodeID, p => p._id, (key, g) => new { QrCodeID = key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                                    if (scanhistoryDetail != null && scanhistoryDetail.Count > 0)
                                    {
                                        foreach (var item in scanhistoryDetail)
                                        {
                                            // Each counted code is read again for its name, type
                                            // and subcategory. A code deleted since it was scanned
                                            // yields no row.
                                            var qrCodeResource = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();
                                            // TargetType is compared without regard to case. Codes
                                            // that are not personal codes, or that are outside the
                                            // requested category, add no row.
                                            if (qrCodeResource != null && qrCodeResource.TargetType.ToLower() == "personalqrcode" && !string.IsNullOrEmpty(qrCodeResource.CategoryID) && qrCodeResource.CategoryID == CategoryID)
                                            {
                                                CategorywisescanningModel categorywisescanModel = new CategorywisescanningModel();
                                                categorywisescanModel.CategoryName = categoryScanDetail.Name;
                                                categorywisescanModel.CategoryID = categoryScanDetail._id;
                                                categorywisescanModel.subCategoryID = qrCodeResource.SubCategoryID;
                                                categorywisescanModel.TotalScanCount = item.TotalCount;
                                                categorywisescanModel.ProductName = qrCodeResource.Name;
                                                categorywisescanModel.ProductID = qrCodeResource._id;
                                                categorywisescanModel.QrcodeType = qrCodeResource.QrCodeType;


                                                // The subcategory name is read only when an ID is
                                                // present, so codes without a subcategory keep a
                                                // null name.
                                                if (!string.IsNullOrEmpty(qrCodeResource.SubCategoryID))
                                                {
                                                    categorywisescanModel.subCategoryName = qrCodeResource.SubCategoryDetail.Name;
                                                }
                                                // Any row already holding this subCategoryID is
                                                // removed and its count is added to the new row, so
                                                // each subcategory appears once. Example: code A (5
                                                // scans) then code B (3 scans), both in subcategory
                                                // S. A is added with 5; B finds it, takes 5 + 3 = 8
                                                // and replaces it, so the row shows B's name and ID
                                                // with 8. Codes whose subCategoryID is null merge
                                                // with each other the same way.
                                                if (Response != null && Response.Count > 0)
                                                {
                                                    var categoryproduct = Response.Where(x => x.subCategoryID == categorywisescanModel.subCategoryID).FirstOrDefault();
                                                    if (categoryproduct != null)
                                                    {
                                                        var scanCount = Response.Where(x => x.subCategoryID == categorywisescanModel.subCategoryID).Sum(x => x.TotalScanCount);
                                                        var count = Response.RemoveAll(r => r.subCategoryID == categorywisescanModel.subCategoryID);
                                                        categorywisescanModel.TotalScanCount = scanCount + categorywisescanModel.TotalScanCount;
                                                    }
                                                }

                                                Response.Add(categorywisescanModel);
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }
                    else
                    {

                        // Company-wide path: every undeleted, non-mobile personal-code scan of the
                        // company is loaded, and the category check is done per scan below.
                        var scandetails = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetType.ToLower() == "personalqrcode").ToList();
                        List<QRCodeScanHistory> personalQrScandetail = new List<QRCodeScanHistory>();
                        if (scandetails != null && scandetails.Count > 0)
                        {
                            foreach (var scanhistoryDetail in scandetails)
                            {
                                if (!string.IsNullOrEmpty(scanhistoryDetail.QrCodeID))
                                {
                                    // One lookup per scan confirms the code belongs to the company,
                                    // is in the requested category and is not category-static. Unlike the single-code branch,
                                    // mobile-app codes are not excluded here.
                                    var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCategoryStatic == false && x._id == scanhistoryDetail.QrCodeID).FirstOrDefault();

                                    // Only the code's CategoryID is compared here; its TargetType
                                    // is checked again when rows are built.
                                    if (qrCodeResourceDetail != null && qrCodeResourceDetail.CategoryID == CategoryID)
                                    {
                                        personalQrScandetail.Add(scanhistoryDetail);
                                    }
                                }
                            }
                        }
                        if (personalQrScandetail != null && personalQrScandetail.Count > 0)
                        {
                            // Same inclusive day window as the single-code path, applied after the
                            // category filter.
                            var qrScanDetail = personalQrScandetail.Where(m => m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate).OrderBy(m => m.ScanDate).ToList();
                            if (qrScanDetail != null && qrScanDetail.Count > 0)
                            {
                                // Same per-code count and PageCount cut as in the single-code
                                // branch; scans were already limited to the requested category above.
                                var scanhistoryDetail = qrScanDetail.GroupBy(p => p.QrCodeID, p => p._id, (key, g) => new { QrCodeID = key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                                if (scanhistoryDetail != null && scanhistoryDetail.Count > 0)
                                {
                                    foreach (var item in scanhistoryDetail)
                                    {
                                        // As in the single-code path, the code is read again and
                                        // must still be a personal code in the requested category.
                                        var qrCodeResource = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();
                                        if (qrCodeResource != null && qrCodeResource.TargetType.ToLower() == "personalqrcode" && !string.IsNullOrEmpty(qrCodeResource.CategoryID) && qrCodeResource.CategoryID == CategoryID)
                                        {
                                            // Here the category is fetched once per counted code.
                                            // If it is deleted or is a mobile-app category, no
                                            // code adds a row.
                                            var categoryScanDetail = _category.AsQueryable().Where(m => m.IsDeleted == false && m._id == CategoryID && m.IsMobileAPP == false).FirstOrDefault();
                                            if (categoryScanDetail != null)
                                            {
                                                CategorywisescanningModel categorywisescanModel = new CategorywisescanningModel();
                                                categorywisescanModel.CategoryName = categoryScanDetail.Name;
                                                categorywisescanModel.CategoryID = categoryScanDetail._id;
                                                categorywisescanModel.subCategoryID = qrCodeResource.SubCategoryID;
                                                categorywisescanModel.TotalScanCount = item.TotalCount;
                                                categorywisescanModel.ProductName = qrCodeResource.Name;
                                                categorywisescanModel.ProductID = qrCodeResource._id;
                                                categorywisescanModel.QrcodeType = qrCodeResource.QrCodeType;

                                                if (!string.IsNullOrEmpty(qrCodeResource.SubCategoryID))
                                                {
                                                    categorywisescanModel.subCategoryName = qrCodeResource.SubCategoryDetail.Name;
                                                }
                                                // Same subcategory merge as in the single-code path:
                                                // earlier rows with this subCategoryID are summed
                                                // into this one and removed.
                                                if (Response != null && Response.Count > 0)
                                                {
                                                    var categoryproduct = Response.Where(x => x.subCategoryID == categorywisescanModel.subCategoryID).FirstOrDefault();
                                                    if (categoryproduct != null)
                                                    {
                                                        var scanCount = Response.Where(x => x.subCategoryID == categorywisescanModel.subCategoryID).Sum(x => x.TotalScanCount);
                                                        var count = Response.RemoveAll(r => r.subCategoryID == categorywisescanModel.subCategoryID);
                                                        categorywisescanModel.TotalScanCount = scanCount + categorywisescanModel.TotalScanCount;
                                                    }
                                                }
                                                Response.Add(categorywisescanModel);
                                            }
                                        }
                                    }
                                }

                            }
                        }

                    }
                    // Merging changes totals after the per-code ordering, so rows are sorted again
                    // by their merged counts, highest first.
                    if (Response != null && Response.Count > 0)
                    {
                        Response = Response.OrderByDescending(x => x.TotalScanCount).ToList();
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception discards the rows built so far and returns an empty list. Examples
                // are an unparsable date or a failed lookup.
                Response = Response = new List<CategorywisescanningModel>();
            }
            return Response;
        }
    }
}
