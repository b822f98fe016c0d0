/*
 * Builds a scan-count report for one company's personal QR codes, limited to one category and
 * subcategory and to a range of days. Given a personal code id, it counts the scans whose target
 * is that code; without one, it counts every personal-code scan of the company whose scanned
 * resource belongs to the requested category pair. Both branches load scans from MongoDB, filter
 * the day window in memory, group by QrCodeID, rank by count and keep PageCount groups. Each kept
 * group's resource and categories are then looked up to build rows, rows for the same product are
 * merged by summing, and the list is sorted by count. Any exception yields an empty list.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Linq;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// PersonalQrCodeId chooses the branch: a non-empty value counts scans that target that one
        /// code, while null or empty counts every personal-code scan of the company. PageCount caps
        /// how many QR code groups are ranked, and a value of zero or less gives an empty report.
        /// </summary>
        public List<CategorywisescanningModel> PersonalQrCodeSubCategoryWiseReportScansDetails(string StartDate, string EndDate, string CategoryID, string SubCategoryID, int PageCount, string PersonalQrCodeId, string userCompanyID)
        {
            // This empty list is what gets returned whenever any check below fails, so a missing
            // category, resource or scan all look the same to the caller.
            List<CategorywisescanningModel> lstCategoryProductWise = new List<CategorywisescanningModel> { };
            try
            {
                DateTime start = Convert.ToDateTime(StartDate);
                DateTime end = Convert.ToDateTime(EndDate);
                // preDate and nextDate widen the range by one day on each side so that the strict
                // comparisons below include both end days. For example, with start day D and end
                // day E, a scan on D passes because D > D-1, and a scan on E passes because E <
                // E+1. Time parts of StartDate and EndDate are dropped by .Date, so whole days
                // always count.
                DateTime preDate = Convert.ToDateTime(StartDate).Date.AddDays(-1);
                DateTime nextDate = Convert.ToDateTime(EndDate).Date.AddDays(1);
                // Both ids are required, so if either is missing the report is empty and only the
                // final sort and return run.
                if (!string.IsNullOrEmpty(CategoryID) && !string.IsNullOrEmpty(SubCategoryID))
                {
                    if (!string.IsNullOrEmpty(PersonalQrCodeId))
                    {
                        // The code must belong to userCompanyID, be undeleted, not be a mobile-app
                        // resource and not be category-static, or the report stays empty.
                        var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsMobileApp == false && x.IsCategoryStatic == false && x._id == PersonalQrCodeId).FirstOrDefault();
                        if (qrCodeResourceDetail != null)
                        {
                            // Only the company's non-mobile scans whose TargetID is this code are
                            // read. The ToList pulls all of them into memory, so the day filter on
                            // the next lines runs client-side.
                            List<QRCodeScanHistory> QrCodeDetail = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetID == qrCodeResourceDetail._id).ToList();
                            if (QrCodeDetail != null && QrCodeDetail.Count > 0)
                            {
                                List<QRCodeScanHistory> lstFiltered = QrCodeDetail.Where(m => m.ScanDate.Date > preDate && m.ScanDate.Date < nextDate).OrderBy(m => m.ScanDate).ToList();
                                if (lstFiltered != null && lstFiltered.Count > 0)
                                {
                                    // The category is loaded here, before any grouping, so a
                                    // deleted or mobile-app category empties the report.
                                    Category categoryDetail = _category.AsQueryable().Where(m => m.IsDeleted == false && m._id == CategoryID && m.IsMobileAPP == false).FirstOrDefault();
                                    if (categoryDetail != null)
                                    {
                                        // The subcategory must have ParentID equal to CategoryID,
                                        // so a valid subcategory paired with the wrong parent
                                        // returns nothing.
                                        Category subCategoryDetail = _category.AsQueryable().Where(m => m.IsDeleted == false && m._id == SubCategoryID && m.ParentID == CategoryID && m.IsMobileAPP == false).FirstOrDefault();
                                        if (subCategoryDetail != null)
                                        {
                                            // Scans are counted per QrCodeID, ranked highest
                                            // first, and cut to PageCount. For example, A×5, B×3
                                            // and C×1 with PageCount 2 keep A=5 and B=3. Here the
                                            // cut comes before the resource check below, so a
                                            // rejected code still takes a slot and fewer than
                                            // PageCount rows can result.
                                            var lstQrCode = lstFiltered.GroupBy(p => p.QrCodeID, p => p._id, (key, g) => new { QrCodeID = key, TotalCount = g.Count() })
                                                                                     .OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                                            if (lstQrCode != null && lstQrCode.Count > 0)
                                            {
                                                foreach (var item in lstQrCode)
                                                {
                                                    // This lookup filters only on id and IsDeleted, not
                                                    // on company. The condition that follows then
                                                    // requires TargetType "personalqrcode", compared
                                                    // case-insensitively through ToLower, and the same
                                                    // category and subcategory ids.
                                                    var QrCodeResourseDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();
                                                    if (QrCodeResourseDetail != null && QrCodeResourseDetail.TargetType.ToLower() == "personalqrcode" && !string.IsNullOrEmpty(QrCodeResourseDetail.CategoryID) && QrCodeResourseDetail.CategoryID == categoryDetail._id && !string.IsNullOrEmpty(QrCodeResourseDetail.SubCategoryID) && QrCodeResourseDetail.SubCategoryID == subCategoryDetail._id)
                                                    {
                                                        CategorywisescanningModel categoryScanDetail = new CategorywisescanningModel();
                                                        categoryScanDetail.CategoryName = categoryDetail.Name;
                                                        categoryScanDetail.CategoryID = categoryDetail._id;
                                                        categoryScanDetail.subCategoryID = subCategoryDetail._id;
                                                        categoryScanDetail.TotalScanCount = item.TotalCount;
                                                        categoryScanDetail.ProductName = QrCodeResourseDetail.Name;
                                                        categoryScanDetail.ProductID = QrCodeResourseDetail._id;
                                                        categoryScanDetail.QrcodeType = QrCodeResourseDetail.QrCodeType;
                                                        if (!string.IsNullOrEmpty(QrCodeResourseDetail.SubCategoryID))
                                                        {
                                                            // The subcategory name comes from the resource's own
                                                            // SubCategoryDetail, not from subCategoryDetail
                                                            // loaded above. The condition above has already
                                                            // required a SubCategoryID, so every row reaching
                                                            // this point takes this branch.
                                                            categoryScanDetail.subCategoryName = QrCodeResourseDetail.SubCategoryDetail.Name;
                                                        }
                                                        // If a row for the same product already exists, its
                                                        // counts are summed into the new row and the old
                                                        // rows are removed, so each ProductID appears once.
                                                        // For example, an existing 4 and a new 3 become a
                                                        // single row of 7 added at the end.
                                                        if (lstCategoryProductWise != null && lstCategoryProductWise.Count > 0)
                                                        {
                                                            var checkPrevDetail = lstCategoryProductWise.Where(x => x.ProductID == QrCodeResourseDetail._id).FirstOrDefault();
                                                            if (checkPrevDetail != null)
                                                            {
                                                                int totalCount = lstCategoryProductWise.Where(x => x.ProductID == QrCodeResourseDetail._id).Sum(x => x.TotalScanCount);
                                                                int removeIndex = lstCategoryProductWise.RemoveAll(r => r.ProductID == QrCodeResourseDetail._id);
                                                                categoryScanDetail.TotalScanCount = totalCount + categoryScanDetail.TotalScanCount;
                                                            }
                                                        }
                                                        lstCategoryProductWise.Add(categoryScanDetail);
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
                        // With no single code given, every non-deleted, non-mobile scan of the
                        // company with a personal-code target type is loaded into memory before
                        // any category filtering.
                        List<QRCodeScanHistory> QrCodeDetail = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetType.ToLower() == "personalqrcode").ToList();
                        List<QRCodeScanHistory> lstFilteredByCompany = new List<QRCodeScanHistory>();

                        if (QrCodeDetail != null && QrCodeDetail.Count > 0)
                        {
                            // One resource lookup runs per scan, not per code. This keeps only
                            // scans whose code is an undeleted, non-category-static resource of
                            // the same company in the requested category and subcategory. Unlike
                            // the single-code branch, mobile-app resources are not excluded here.
                            foreach (var scanhistoryDetail in QrCodeDetail)
                            {
                                // Scans without a QrCodeID are dropped here, because there is no
                                // resource to match against the category pair.
                                if (!string.IsNullOrEmpty(scanhistoryDetail.QrCodeID))
                                {
                                    var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCategoryStatic == false && x._id == scanhistoryDetail.QrCodeID).FirstOrDefault();
                                    // The category match is a plain string comparison with the
                                    // requested ids. The category records themselves are only
                                    // checked for existence later, per ranked code.
                                    if (qrCodeResourceDetail != null && qrCodeResourceDetail.CategoryID == CategoryID && qrCodeResourceDetail.SubCategoryID == SubCategoryID)
                                    {
                                        lstFilteredByCompany.Add(scanhistoryDetail);
                                    }

                                }

                            }
                        }

                        if (lstFilteredByCompany != null && lstFilteredByCompany.Count > 0)
                        {
                            // The day window works as in the other branch, but it is applied after
                            // the per-scan category match.
                            List<QRCodeScanHistory> lstFiltered = lstFilteredByCompany.Where(m => m.ScanDate.Date > preDate && m.ScanDate.Date < nextDate).OrderBy(m => m.ScanDate).ToList();
                            if (lstFiltered != null && lstFiltered.Count > 0)
                            {
                                // The ranking and cut to PageCount happen after the category
                                // match above, so only codes of this category and subcategory
                                // compete for the top slots.
                                var lstQrCode = lstFiltered.GroupBy(p => p.QrCodeID, p => p._id, (key, g) => new { QrCodeID = key, TotalCount = g.Count() })
                                                            .OrderByDescending(m => m.TotalCount)
                                                            .Take(PageCount)
                                                            .ToList();

                                if (lstQrCode != null && lstQrCode.Count > 0)
                                {
                                    foreach (var item in lstQrCode)
                                    {
                                        // The resource is loaded again by id alone to get its
                                        // name, type and subcategory details for the row.
                                        var QrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();
                                        if (QrCodeResourceDetail != null && QrCodeResourceDetail.TargetType.ToLower() == "personalqrcode")
                                        {

                                            // The category and subcategory are read once per
                                            // ranked code, inside the loop. If either is deleted,
                                            // is a mobile-app category, or has the wrong parent,
                                            // no rows are produced even when scans matched.
                                            Category categoryDetail = _category.AsQueryable().Where(m => m.IsDeleted == false && m._id == CategoryID && m.IsMobileAPP == false).FirstOrDefault();
                                            if (categoryDetail != null)
                                            {
                                                Category subCategoryDetail = _category.AsQueryable().Where(m => m.IsDeleted == false && m._id == SubCategoryID && m.ParentID == CategoryID && m.IsMobileAPP == false).FirstOrDefault();
                                                if (subCategoryDetail != null)
                                                {
                                                    // This repeats the category match against the loaded
                                                    // category records, so a row is built only when the
                                                    // resource's ids equal both of them.
                                                    if (!string.IsNullOrEmpty(QrCodeResourceDetail.CategoryID) && QrCodeResourceDetail.CategoryID == categoryDetail._id && !string.IsNullOrEmpty(QrCodeResourceDetail.SubCategoryID) && QrCodeResourceDetail.SubCategoryID == subCategoryDetail._id)
                                                    {
                                                        CategorywisescanningModel categoryScanDetail = new CategorywisescanningModel();
                                                        categoryScanDetail.CategoryName = categoryDetail.Name;
                                                        categoryScanDetail.CategoryID = categoryDetail._id;
                                                        categoryScanDetail.subCategoryID = subCategoryDetail._id;
                                                        categoryScanDetail.TotalScanCount = item.TotalCount;
                                                        categoryScanDetail.ProductName = QrCodeResourceDetail.Name;
                                                        categoryScanDetail.ProductID = QrCodeResourceDetail._id;
                                                        categoryScanDetail.QrcodeType = QrCodeResourceDetail.QrCodeType;
                                                        if (!string.IsNullOrEmpty(QrCodeResourceDetail.SubCategoryID))
                                                        {
                                                            categoryScanDetail.subCategoryName = QrCodeResourceDetail.SubCategoryDetail.Name;
                                                        }
                                                        // This merge works as in the single-code branch,
                                                        // summing counts per ProductID and re-adding the
                                                        // combined row at the end of the list.
                                                        if (lstCategoryProductWise != null && lstCategoryProductWise.Count > 0)
                                                        {
                                                            var checkPrevDetail = lstCategoryProductWise.Where(x => x.ProductID == QrCodeResourceDetail._id).FirstOrDefault();
                                                            if (checkPrevDetail != null)
                                                            {
                                                                int totalCount = lstCategoryProductWise.Where(x => x.ProductID == QrCodeResourceDetail._id).Sum(x => x.TotalScanCount);
                                                                int removeIndex = lstCategoryProductWise.RemoveAll(r => r.ProductID == QrCodeResourceDetail._id);
                                                                categoryScanDetail.TotalScanCount = totalCount + categoryScanDetail.TotalScanCount;
                                                            }
                                                        }
                                                        lstCategoryProductWise.Add(categoryScanDetail);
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
                // The final sort puts the highest TotalScanCount first, because merged rows are
                // appended at the end and may be out of order.
                if (lstCategoryProductWise != null && lstCategoryProductWise.Count > 0)
                {
                    lstCategoryProductWise = lstCategoryProductWise.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception)
            {
                // Any failure, such as an unparsable date or a null value during the lookups,
                // discards partial results and returns an empty list.
                lstCategoryProductWise = lstCategoryProductWise = new List<CategorywisescanningModel> { };
            }
            // The caller always gets a non-null list, which is empty when nothing matched or an
            // error was caught.
            return lstCategoryProductWise;
        }
    }
}
