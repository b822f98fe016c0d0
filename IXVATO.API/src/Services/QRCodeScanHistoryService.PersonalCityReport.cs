/*
 * Builds a per-code scan report for one country, and optionally one city, within an inclusive
 * range of calendar days. Scan history comes from _qrCodeScan. QR code resources from
 * _qrCodeResource decide which scans count and supply each row's name, id and type. If
 * PersonalQrCodeId is given, only scans targeting that resource are reported; otherwise every scan
 * of target type personalqrcode is checked against its own resource. Matching scans are grouped by
 * QrCodeID into one LocationswiseModel row per group, and the rows are sorted by scan count,
 * highest first. Any exception yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        public List<LocationswiseModel> PersonalLocationsCityWiseReportScansDetails(string StartDate, string EndDate, string CountryName, string CityName, Int32 PageCount, string PersonalQrCodeId, string userCompanyID)
        {
            // Stays empty when no branch below applies, e.g. when CountryName is null or empty, so
            // callers get an empty list rather than null.
            List<LocationswiseModel> Locationswise_modellist = new List<LocationswiseModel>();
            try
            {
                // A string Convert.ToDateTime cannot parse throws here, and the catch at the end
                // turns that into an empty report.
                DateTime sdate = Convert.ToDateTime(StartDate);
                DateTime edate1 = Convert.ToDateTime(EndDate);
                // Only the calendar day of each input counts. The window is the open interval
                // (PreDate, NextDate) on ScanDate.Date. For start day D and end day E that is D-1
                // < day < E+1, which admits every day from D to E inclusive whatever the time
                // parts were.
                DateTime startdate = Convert.ToDateTime(StartDate).Date;
                DateTime PreDate = startdate.AddDays(-1);
                DateTime NextDate = Convert.ToDateTime(EndDate).Date;
                NextDate = NextDate.AddDays(1);


                // Picks the report mode. Country and city both given means the scans in that city.
                // Country without city takes the else-if branch below. A missing country matches
                // neither branch. Both sides of & are always evaluated, which is harmless here
                // because IsNullOrEmpty has no side effects.
                if (!string.IsNullOrEmpty(CountryName) & !string.IsNullOrEmpty(CityName))
                {
                    // With a resource id the report is limited to scans targeting that one
                    // resource; without it, every personal QR code scan in the location is
                    // considered.
                    if (!string.IsNullOrEmpty(PersonalQrCodeId))
                    {
                        // The resource must belong to userCompanyID, be undeleted, not be a
                        // mobile-app resource and not be a static category. If no such resource
                        // exists, nothing is added and the result is empty.
                        QrCodeResource qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsMobileApp == false && x.IsCategoryStatic == false && x._id == PersonalQrCodeId).FirstOrDefault();
                        if (qrCodeResourceDetail != null)
                        {

                            // Country and city are matched case-insensitively by lowering both
                            // sides. The null checks come first so ToLower is never applied to a
                            // missing value. The query has no date bound; the whole matching
                            // history is loaded and the date window is applied in memory on the
                            // next line.
                            List<QRCodeScanHistory> data2 = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetID == qrCodeResourceDetail._id && m.Country != null && m.Country.ToLower() == CountryName.ToLower() && m.City != null && m.City.ToLower() == CityName.ToLower()).OrderBy(m => m.ScanDate).ToList();


                            // Applies the inclusive day window computed at the top.
                            List<QRCodeScanHistory> qrCodeScanHistoryList2 = data2.Where(p => p.ScanDate.Date > PreDate && p.ScanDate.Date < NextDate && p.IsMobileAPP == false).OrderBy(m => m.ScanDate).ToList();
                            if (qrCodeScanHistoryList2 != null && qrCodeScanHistoryList2.Count > 0)
                            {
                                // Groups by the scan's QrCodeID, not by TargetID, so several codes
                                // pointing at the same target each get their own row.
                                var groupsByQrcodeId = qrCodeScanHistoryList2.Select(m => m.QrCodeID).Distinct().ToList();
                                if (groupsByQrcodeId != null && groupsByQrcodeId.Count > 0)
                                {
                                    foreach (var itemQrCode in groupsByQrcodeId)
                                    {
                                        // Counts scans per code. Scans with QrCodeID A, A, B give
                                        // rows A = 2 and B = 1.
                                        Int32 totalLang2 = qrCodeScanHistoryList2.Where(m => m.QrCodeID == itemQrCode).Count();
                                        if (totalLang2 > 0)
                                        {
                                            // Re-reads the resource by id and undeleted status
                                            // only. A group whose resource is missing or deleted
                                            // produces no row, and its scans are not counted
                                            // anywhere.
                                            QrCodeResource qrCodeResource = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                            if (qrCodeResource != null)
                                            {
                                                LocationswiseModel objLocationswise_model = new LocationswiseModel();
                                                // Echoes the caller's CityName and CountryName, not
                                                // the casing stored on the scans.
                                                objLocationswise_model.cityName = CityName;
                                                objLocationswise_model.CountryName = CountryName;
                                                objLocationswise_model.TotalScanCount = totalLang2;
                                                objLocationswise_model.ProductName = qrCodeResource.Name;
                                                objLocationswise_model.ProductID = qrCodeResource._id;
                                                objLocationswise_model.QrcodeType = qrCodeResource.TargetType;
                                                Locationswise_modellist.Add(objLocationswise_model);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The all-codes variant selects by target type, compared
                        // case-insensitively, instead of by one TargetID.
                        List<QRCodeScanHistory> data2 = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetType.ToLower() == "personalqrcode" && m.Country != null && m.Country.ToLower() == CountryName.ToLower() && m.City != null && m.City.ToLower() == CityName.ToLower()).OrderBy(m => m.ScanDate).ToList();

                        List<QRCodeScanHistory> qrCodeScanHistoryList2 = data2.Where(p => p.ScanDate.Date > PreDate && p.ScanDate.Date < NextDate && p.IsMobileAPP == false).OrderBy(m => m.ScanDate).ToList();
                        List<QRCodeScanHistory> qrdata = new List<QRCodeScanHistory>();
                        if (qrCodeScanHistoryList2 != null && qrCodeScanHistoryList2.Count > 0)
                        {
                            // Each remaining scan is kept only if its own QrCodeID resolves to an
                            // undeleted, non-static resource of the same company. This costs one
                            // database lookup per scan, so run time grows with the number of scans
                            // in the window.
                            foreach (QRCodeScanHistory scanhistoryDetail in qrCodeScanHistoryList2)
                            {
                                // Scans without a QrCodeID are dropped before lookup, so they
                                // never form an empty-key group.
                                if (!string.IsNullOrEmpty(scanhistoryDetail.QrCodeID))
                                {
                                    QrCodeResource qrcoderesourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCategoryStatic == false && x._id == scanhistoryDetail.QrCodeID).FirstOrDefault();
                                    if (qrcoderesourceDetail != null)
                                    {
                                        qrdata.Add(scanhistoryDetail);
                                    }
                                }
                            }
                        }
                        if (qrdata != null && qrdata.Count > 0)
                        {
                            // Same grouping as the single-code path: one row per distinct QrCodeID
                            // among the validated scans.
                            var groupsByQrcodeId = qrdata.Select(m => m.QrCodeID).Distinct().ToList();
                            if (groupsByQrcodeId != null && groupsByQrcodeId.Count > 0)
                            {
                                foreach (var itemQrCode in groupsByQrcodeId)
                                {
                                    Int32 totalLang2 = qrdata.Where(m => m.QrCodeID == itemQrCode).Count();
                                    if (totalLang2 > 0)
                                    {
                                        // Each group's resource is looked up again, this time
                                        // without the company or category conditions applied in
                                        // the validation loop above.
                                        QrCodeResource qrCodeResource = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                        if (qrCodeResource != null)
                                        {
                                            LocationswiseModel objLocationswise_model = new LocationswiseModel();
                                            objLocationswise_model.cityName = CityName;
                                            objLocationswise_model.CountryName = CountryName;
                                            objLocationswise_model.TotalScanCount = totalLang2;
                                            objLocationswise_model.ProductName = qrCodeResource.Name;
                                            objLocationswise_model.ProductID = qrCodeResource._id;
                                            objLocationswise_model.QrcodeType = qrCodeResource.TargetType;
                                            Locationswise_modellist.Add(objLocationswise_model);
                                        }
                                    }

                                }
                            }
                        }
                    }

                }
                else if (!string.IsNullOrEmpty(CountryName) & string.IsNullOrEmpty(CityName))
                {

                    // In this country-only mode the report counts only scans whose city is missing
                    // (null or empty). Scans with a named city in the same country are excluded.
                    if (!string.IsNullOrEmpty(PersonalQrCodeId))
                    {
                        QrCodeResource qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsMobileApp == false && x.IsCategoryStatic == false && x._id == PersonalQrCodeId).FirstOrDefault();
                        if (qrCodeResourceDetail != null)
                        {

                            // The city condition is the reverse of the city branch: City must be
                            // null or the empty string.
                            List<QRCodeScanHistory> data2 = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetID == qrCodeResourceDetail._id && m.Country != null && m.Country.ToLower() == CountryName.ToLower() && (m.City == null || m.City == "")).OrderBy(m => m.ScanDate).ToList();


                            List<QRCodeScanHistory> qrCodeScanHistoryList2 = data2.Where(p => p.ScanDate.Date > PreDate && p.ScanDate.Date < NextDate && p.IsMobileAPP == false).OrderBy(m => m.ScanDate).ToList();
                            if (qrCodeScanHistoryList2 != null && qrCodeScanHistoryList2.Count > 0)
                            {
                                // This keeps the scans whose city is null or empty, matching
                                // what the query admitted.
                                List<QRCodeScanHistory> qrdata = qrCodeScanHistoryList2.Where(m => string.IsNullOrEmpty(m.City)).ToList();
                                if (qrdata != null && qrdata.Count > 0)
                                {
                                    var groupsByQrcodeId = qrdata.Select(m => m.QrCodeID).Distinct().ToList();
                                    if (groupsByQrcodeId != null && groupsByQrcodeId.Count > 0)
                                    {
                                        foreach (var itemQrCode in groupsByQrcodeId)
                                        {
                                            Int32 totalLang2 = qrdata.Where(m => m.QrCodeID == itemQrCode).Count();
                                            if (totalLang2 > 0)
                                            {
                                                QrCodeResource qrCodeResource = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                                if (qrCodeResource != null)
                                                {
                                                    LocationswiseModel objLocationswise_model = new LocationswiseModel();
                                                    // Rows in this mode carry an empty city name to mark
                                                    // scans with no city.
                                                    objLocationswise_model.cityName = "";
                                                    objLocationswise_model.CountryName = CountryName;
                                                    objLocationswise_model.TotalScanCount = totalLang2;
                                                    objLocationswise_model.ProductName = qrCodeResource.Name;
                                                    objLocationswise_model.ProductID = qrCodeResource._id;
                                                    objLocationswise_model.QrcodeType = qrCodeResource.TargetType;
                                                    Locationswise_modellist.Add(objLocationswise_model);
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
                        // All personal QR code scans in the country that have no city, before the
                        // date window and per-scan validation.
                        List<QRCodeScanHistory> datals1 = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.TargetType.ToLower() == "personalqrcode" && m.Country != null && m.Country.ToLower() == CountryName.ToLower() && (m.City == null || m.City == "")).OrderBy(m => m.ScanDate).ToList();
                        List<QRCodeScanHistory> qrCodeScanHistoryList2 = datals1.Where(p => p.ScanDate.Date > PreDate && p.ScanDate.Date < NextDate && p.IsMobileAPP == false).OrderBy(m => m.ScanDate).ToList();
                        List<QRCodeScanHistory> qrdata = new List<QRCodeScanHistory>();
                        if (qrCodeScanHistoryList2 != null && qrCodeScanHistoryList2.Count > 0)
                        {
                            foreach (QRCodeScanHistory scanhistoryDetail in qrCodeScanHistoryList2)
                            {
                                if (!string.IsNullOrEmpty(scanhistoryDetail.QrCodeID))
                                {
                                    // Same per-scan validation as the city branch: the scan's
                                    // resource must be undeleted, non-static and owned by
                                    // userCompanyID.
                                    QrCodeResource qrcoderesourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCategoryStatic == false && x._id == scanhistoryDetail.QrCodeID).FirstOrDefault();

                                    if (qrcoderesourceDetail != null)
                                    {
                                        qrdata.Add(scanhistoryDetail);
                                    }
                                }
                            }
                        }
                        if (qrdata != null && qrdata.Count > 0)
                        {

                            // As in the single-code path, both null and empty-string cities
                            // are counted.
                            List<QRCodeScanHistory> qrdata1 = qrdata.Where(m => string.IsNullOrEmpty(m.City)).ToList();
                            if (qrdata1 != null && qrdata1.Count > 0)
                            {
                                // One row per distinct QrCodeID among validated scans without a
                                // city, counted the same way as in the other branches.
                                var groupsByQrcodeId = qrdata1.Select(m => m.QrCodeID).Distinct().ToList();
                                if (groupsByQrcodeId != null && groupsByQrcodeId.Count > 0)
                                {
                                    foreach (var itemQrCode in groupsByQrcodeId)
                                    {
                                        Int32 totalLang2 = qrdata1.Where(m => m.QrCodeID == itemQrCode).Count();
                                        if (totalLang2 > 0)
                                        {
                                            QrCodeResource qrCodeResource = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                            if (qrCodeResource != null)
                                            {
                                                LocationswiseModel objLocationswise_model = new LocationswiseModel();
                                                objLocationswise_model.cityName = "";
                                                objLocationswise_model.CountryName = CountryName;
                                                objLocationswise_model.TotalScanCount = totalLang2;
                                                objLocationswise_model.ProductName = qrCodeResource.Name;
                                                objLocationswise_model.ProductID = qrCodeResource._id;
                                                objLocationswise_model.QrcodeType = qrCodeResource.TargetType;
                                                Locationswise_modellist.Add(objLocationswise_model);
                                            }
                                        }

                                    }
                                }

                            }
                        }
                    }
                }

                // Highest scan count first. OrderByDescending is stable, so rows with equal counts
                // keep the order in which they were added.
                if (Locationswise_modellist.Count > 0)
                {
                    Locationswise_modellist = Locationswise_modellist.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception)
            {
                // A failure anywhere, including date parsing or a database call, discards any rows
                // already built and returns an empty list.
                Locationswise_modellist = Locationswise_modellist = new List<LocationswiseModel>();
            }
            return Locationswise_modellist;
        }
    }
}
