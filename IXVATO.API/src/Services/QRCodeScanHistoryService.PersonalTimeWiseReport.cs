/*
 * Builds a ranked report of personal QR codes by how often they were scanned in an inclusive date
 * range for one company. If a QR code id is given, it checks that resource and counts the scans
 * that target it. If none is given, it takes every personal-type scan of the company and keeps
 * those whose QR code leads to a live, non-static resource. Both paths group the kept scans by QR
 * code, keep the PageCount largest groups and turn each into a model with name, image path, count
 * and a new-or-returning label. The list is then sorted by count and numbered, and any exception
 * yields an empty list.
 */
using IXVATO.API.Entities;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Models;


namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {


        /// <summary>
        /// StartDate and EndDate are parsed with Convert.ToDateTime, so an unparsable string throws
        /// and ends in the empty list from the catch. userCompanyID limits every scan and resource
        /// query.
        /// </summary>
        public List<PersonalTimeWiseModel> GetPersonalTimeWiseScanningAnalyticReportDetail(string StartDate, string EndDate, int PageCount, string PersonalQrCodeId, string userCompanyID)
        {
            List<PersonalTimeWiseModel> PersonalTimeWiseModels = new List<PersonalTimeWiseModel>();
            try
            {
                DateTime fDate = Convert.ToDateTime(StartDate);
                DateTime lDate = Convert.ToDateTime(EndDate);
                var PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1);
                var NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1);

                if (!string.IsNullOrEmpty(PersonalQrCodeId))
                {
                    // The resource must be live, belong to the company, not be a mobile-app one
                    // and not be a static category. If no resource is found, the result stays
                    // empty.
                    var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsMobileApp == false && x.IsCategoryStatic == false && x._id == PersonalQrCodeId).FirstOrDefault();

                    if (qrCodeResourceDetail != null)
                    {
                        // The whole matching scan set is loaded first, and the date window is
                        // applied afterwards in memory.
                        var scanHistoryList = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetID == qrCodeResourceDetail._id).ToList();
                        // Only the date parts are compared, so both end days count in full: a scan
                        // late on EndDate is kept, and any time in the inputs is ignored.
                        var scanhistoryList = scanHistoryList.Where(m => ((m.ScanDate.Date >= fDate.Date && m.ScanDate.Date <= lDate.Date))).OrderBy(m => m.ScanDate).ToList();

                        if (scanhistoryList != null && scanhistoryList.Count > 0)
                        {
                            // Scans are grouped by QrCodeID and counted, and the largest groups
                            // come first. For example, groups of 5, 2 and 9 scans with PageCount 2
                            // keep 9 and 5. A PageCount of zero or less keeps nothing.
                            var topQrCodeRecords = scanhistoryList.GroupBy(p => p.QrCodeID, p => p._id).Select(g => new
                            {
                                QrCodeID = g.Key,
                                TotalCount = g.Count()
                            }).OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();

                            if (topQrCodeRecords != null && topQrCodeRecords.Count > 0)
                            {
                                foreach (var item in topQrCodeRecords)
                                {
                                    // Each kept group needs a live resource with that id. Groups
                                    // without one are dropped, so the report can hold fewer than
                                    // PageCount entries.
                                    var qrCodeResourceList = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();

                                    if (qrCodeResourceList != null)
                                    {
                                        string ImagePath = "";
                                        // The image path comes from the first live upload of type
                                        // myqrcodeimage for the resource. Without one, it stays
                                        // empty.
                                        var fileUploadDetail = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == qrCodeResourceList._id && m.FileType.ToLower() == "myqrcodeimage").FirstOrDefault();

                                        if (fileUploadDetail != null)
                                        {
                                            ImagePath = fileUploadDetail.FilePath;
                                        }

                                        // Only resources whose target type is personalqrcode, in
                                        // any letter case, are added to the report.
                                        if (qrCodeResourceList.TargetType.ToLower() == "personalqrcode")
                                        {
                                            PersonalTimeWiseModel queryModels = new PersonalTimeWiseModel();

                                            queryModels.PersonalId = qrCodeResourceList._id;
                                            queryModels.PersonalName = qrCodeResourceList.Name;
                                            queryModels.ImagePath = ImagePath;
                                            queryModels.TotalScanCount = item.TotalCount;
                                            queryModels.QrCodeType = qrCodeResourceList.QrCodeType;

                                            // If an entry with the same id is already listed, its
                                            // counts are added to this one and the old entry is
                                            // removed, so each id appears once.
                                            if (PersonalTimeWiseModels != null && PersonalTimeWiseModels.Count > 0)
                                            {
                                                var returningCount = PersonalTimeWiseModels.Where(x => x.PersonalId == qrCodeResourceList._id).FirstOrDefault();
                                                if (returningCount != null)
                                                {
                                                    var ret = PersonalTimeWiseModels.Where(x => x.PersonalId == qrCodeResourceList._id).Sum(x => x.TotalScanCount);
                                                    var result = PersonalTimeWiseModels.RemoveAll(m => m.PersonalId == qrCodeResourceList._id);
                                                    queryModels.TotalScanCount = ret + queryModels.TotalScanCount;
                                                }
                                            }

                                            // The label depends on the final count: 1 scan gives
                                            // new visitors, and 2 or more give returning visitors.
                                            if (queryModels.TotalScanCount > 1)
                                            {
                                                queryModels.VisitorName = "Returning visitors";
                                            }
                                            else
                                            {
                                                queryModels.VisitorName = "New visitors";
                                            }

                                            if (queryModels != null)
                                            {
                                                PersonalTimeWiseModels.Add(queryModels);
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
                    // With no id given, every non-mobile scan of the company whose target type is
                    // personalqrcode is loaded, and the dates are then filtered in memory as
                    // above.
                    var scanHistoryList = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetType.ToLower() == "personalqrcode").ToList();

                    var scanhistoryList = scanHistoryList.Where(m => ((m.ScanDate.Date >= fDate.Date && m.ScanDate.Date <= lDate.Date))).OrderBy(m => m.ScanDate).ToList();

                    var scanHistoryAllList = new List<QRCodeScanHistory>();

                    if (scanhistoryList != null && scanhistoryList.Count > 0)
                    {
                        // Each scan makes its own resource lookup. Scans with an empty QrCodeID,
                        // or whose resource is deleted, static or of another company, are left
                        // out. This branch does not check the resource's mobile-app flag.
                        foreach(var scanhistoryDetail in scanhistoryList)
                        {
                            if (!string.IsNullOrEmpty(scanhistoryDetail.QrCodeID))
                            {
                                var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCategoryStatic == false && x._id == scanhistoryDetail.QrCodeID).FirstOrDefault();

                                if (qrCodeResourceDetail != null)
                                {
                                    scanHistoryAllList.Add(scanhistoryDetail);
                                }
                            }
                        }
                    }

                    if (scanHistoryAllList != null && scanHistoryAllList.Count > 0)
                    {
                        // The surviving scans are ranked the same way as in the id branch: count
                        // per QrCodeID, largest first, and at most PageCount groups.
                        var topQrCodeRecords = scanHistoryAllList.GroupBy(p => p.QrCodeID, p => p._id).Select(g => new
                        {
                            QrCodeID = g.Key,
                            TotalCount = g.Count()
                        }).OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();

                        if (topQrCodeRecords != null && topQrCodeRecords.Count > 0)
                        {
                            foreach (var item in topQrCodeRecords)
                            {
                                var qrCodeResourceList = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();

                                // The lookup and the personalqrcode type check are combined here.
                                // A group whose resource is missing or of another type adds
                                // nothing.
                                if (qrCodeResourceList != null && qrCodeResourceList.TargetType.ToLower() == "personalqrcode")
                                {
                                    string ImagePath = "";
                                    var fileUploadDetail = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == qrCodeResourceList._id && m.FileType.ToLower() == "myqrcodeimage").FirstOrDefault();

                                    if (fileUploadDetail != null)
                                    {
                                        ImagePath = fileUploadDetail.FilePath;
                                    }

                                    PersonalTimeWiseModel queryModels = new PersonalTimeWiseModel();

                                    queryModels.PersonalId = qrCodeResourceList._id;
                                    queryModels.PersonalName = qrCodeResourceList.Name;
                                    queryModels.ImagePath = ImagePath;
                                    queryModels.TotalScanCount = item.TotalCount;
                                    queryModels.QrCodeType = qrCodeResourceList.QrCodeType;

                                    // As in the id branch, an entry already listed for this id is
                                    // folded into the new one and removed.
                                    if (PersonalTimeWiseModels != null && PersonalTimeWiseModels.Count > 0)
                                    {
                                        var returningCount = PersonalTimeWiseModels.Where(x => x.PersonalId == qrCodeResourceList._id).FirstOrDefault();
                                        if (returningCount != null)
                                        {
                                            var ret = PersonalTimeWiseModels.Where(x => x.PersonalId == qrCodeResourceList._id).Sum(x => x.TotalScanCount);
                                            var result = PersonalTimeWiseModels.RemoveAll(m => m.PersonalId == qrCodeResourceList._id);
                                            queryModels.TotalScanCount = ret + queryModels.TotalScanCount;
                                        }
                                    }

                                    // A single scan is labelled new visitors, and two or more are
                                    // labelled returning visitors.
                                    if (queryModels.TotalScanCount > 1)
                                    {
                                        queryModels.VisitorName = "Returning visitors";
                                    }
                                    else
                                    {
                                        queryModels.VisitorName = "New visitors";
                                    }

                                    if (queryModels != null)
                                    {
                                        PersonalTimeWiseModels.Add(queryModels);
                                    }
                                }
                            }
                        }
                    }
                }

                if (PersonalTimeWiseModels != null && PersonalTimeWiseModels.Count > 0)
                {
                    // The final order is by count, largest first, across both branches. Sr then
                    // numbers the entries from 1, so counts 9, 5, 5 get Sr 1, 2, 3.
                    PersonalTimeWiseModels = PersonalTimeWiseModels.OrderByDescending(x => x.TotalScanCount).ToList();

                    int sr = 1;
                    foreach (var scanhistoryDetail in PersonalTimeWiseModels)
                    {
                        scanhistoryDetail.Sr = sr;
                        sr++;
                    }
                }

            }
            catch (Exception)
            {
                // Any failure, whether in date parsing or in a query, throws away partial results.
                // The caller then gets the same empty list as when nothing matched.
                PersonalTimeWiseModels = new List<PersonalTimeWiseModel>();
            }
            return PersonalTimeWiseModels;
        }
    }
}
