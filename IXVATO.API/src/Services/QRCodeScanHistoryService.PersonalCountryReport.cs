/*
 * Builds a per-city scan count report for one country from scan history records tied to personal
 * QR codes, scoped to one company and to a day range. Given a QR code id, it looks up that one
 * code and counts its scans. Without one, it takes every scan whose target type is a personal QR
 * code and keeps those whose QR code resource is found for the company. Both paths filter scans by
 * the inclusive day range in memory and group them by city, ignoring case. The rows are then
 * sorted by count, highest first, and any exception yields an empty list rather than a partial
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Driver;
using Microsoft.AspNetCore.Http;
using System.Dynamic;
using System.Data;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Returns an empty list when CountryName is null or empty, because only the country branch
        /// adds rows.
        /// </summary>
        public List<LocationswiseModel> PersonalLocationsCountryWiseReportScansDetails(string StartDate, string EndDate, string CountryName, int PageCount, string PersonalQrCodeId, string userCompanyID)
        {
            List<LocationswiseModel> personalLocationCityWiseDetailsList = new List<LocationswiseModel>();
            try
            {
                DateTime ScannDatetimeStart = Convert.ToDateTime(StartDate);
                DateTime ScannDatetimeEnd = Convert.ToDateTime(EndDate);
                // Only the calendar day of each bound is used for filtering. With a start of day D
                // at 15:00, startDate is D at midnight, so a scan at D 09:00 still passes the
                // check below.
                DateTime startDate = Convert.ToDateTime(StartDate).Date;
                // A null StartDate converts to DateTime.MinValue, and stepping back a day from it
                // throws, which the catch turns into an empty list.
                DateTime PreDate = startDate.AddDays(-1);
                DateTime endDate = Convert.ToDateTime(EndDate).Date;
                DateTime NextDate = endDate.AddDays(1);
                if (!string.IsNullOrEmpty(CountryName))
                {
                    if (!string.IsNullOrEmpty(PersonalQrCodeId))
                    {
                        // The code must belong to this company and must not be deleted, a
                        // mobile-app code or a static category. Otherwise no rows are added and
                        // the result is empty.
                        var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsMobileApp == false && x.IsCategoryStatic == false && x._id == PersonalQrCodeId).FirstOrDefault();
                        if (qrCodeResourceDetail != null)
                        {
                            // Country is matched case-insensitively inside the query. The date
                            // range is applied afterwards, in memory, on the fetched list.
                            List<QRCodeScanHistory> qrcodeScan = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && (m.TargetID == qrCodeResourceDetail._id && m.Country != null && m.Country != "" && m.Country.ToLower() == CountryName.ToLower())).OrderBy(m => m.ScanDate).ToList();

                            // Strictly after PreDate and strictly before NextDate means startDate
                            // through endDate inclusive, comparing only the scan's day.
                            List<QRCodeScanHistory> qrCodeIdWiseScanList = qrcodeScan.Where(p => (p.ScanDate.Date > PreDate) && (p.ScanDate.Date < NextDate) && (!p.IsMobileAPP)).OrderBy(m => m.ScanDate).ToList();

                            if (qrCodeIdWiseScanList != null && qrCodeIdWiseScanList.Count > 0)
                            {
                                // Distinct ignores case, as the counts below do. So "Paris" and
                                // "paris" share one row carrying the combined count.
                                List<string> cityList = qrCodeIdWiseScanList.Select(x => x.City).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                                if (cityList.Count > 0)
                                {
                                    foreach (var itemCity in cityList)
                                    {
                                        LocationswiseModel obj = new LocationswiseModel();
                                        // Distinct keeps the first-seen spelling, and the list is
                                        // ordered by ScanDate, so each row shows the city as
                                        // written in its earliest scan within the range.
                                        obj.cityName = itemCity;
                                        obj.CountryName = CountryName;

                                        obj.TotalScanCount = 0;
                                        // A null city and an empty-string city each land here,
                                        // and each counts only the scans whose city matches it
                                        // exactly.
                                        if (!string.IsNullOrEmpty(itemCity))
                                        {
                                            obj.TotalScanCount = qrCodeIdWiseScanList.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
                                        }
                                        else
                                        {
                                            obj.TotalScanCount = qrCodeIdWiseScanList.Where(m => m.City == itemCity).Count();

                                        }
                                        personalLocationCityWiseDetailsList.Add(obj);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a code id, every scan whose TargetType reads personalqrcode in
                        // any case is fetched. Which codes those scans belong to is checked one
                        // scan at a time below.
                        List<QRCodeScanHistory> qrcodeScan = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && (m.TargetType.ToLower() == "personalqrcode" && m.Country != null && m.Country != "" && m.Country.ToLower() == CountryName.ToLower())).OrderBy(m => m.ScanDate).ToList();

                        List<QRCodeScanHistory> qrCodeIdWiseScanList = qrcodeScan.Where(p => (p.ScanDate.Date > PreDate) && (p.ScanDate.Date < NextDate) && (!p.IsMobileAPP)).OrderBy(m => m.ScanDate).ToList();



                        var newQrCodeActualIdWise = new List<QRCodeScanHistory>();
                        if (qrCodeIdWiseScanList != null && qrCodeIdWiseScanList.Count > 0)
                        {
                            foreach (var scanhistoryDetail in qrCodeIdWiseScanList)
                            {
                                if (!string.IsNullOrEmpty(scanhistoryDetail.QrCodeID))
                                {
                                    // One lookup runs per scan, keyed by the scan's QrCodeID
                                    // rather than TargetID, and unlike the single-code branch it
                                    // does not filter on IsMobileApp. Scans with no QrCodeID never
                                    // reach this lookup and are dropped.
                                    var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCategoryStatic == false && x._id == scanhistoryDetail.QrCodeID).FirstOrDefault();
                                    if (qrCodeResourceDetail != null)
                                    {
                                        newQrCodeActualIdWise.Add(scanhistoryDetail);
                                    }
                                }
                            }
                        }

                        if (newQrCodeActualIdWise != null && newQrCodeActualIdWise.Count > 0)
                        {
                            List<string> cityList = newQrCodeActualIdWise.Select(x => x.City).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                            if (cityList.Count > 0)
                            {
                                foreach (var itemCity in cityList)
                                {
                                    LocationswiseModel obj = new LocationswiseModel();
                                    obj.cityName = itemCity;
                                    obj.CountryName = CountryName;

                                    obj.TotalScanCount = 0;
                                    // This follows the same null and empty city rule as the
                                    // single-code branch, so each of the two values gets its own
                                    // row.
                                    if (!string.IsNullOrEmpty(itemCity))
                                    {
                                        obj.TotalScanCount = newQrCodeActualIdWise.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
                                    }
                                    else
                                    {
                                        obj.TotalScanCount = newQrCodeActualIdWise.Where(m => m.City == itemCity).Count();

                                    }
                                    personalLocationCityWiseDetailsList.Add(obj);
                                }
                            }
                        }


                    }



                }
                if (personalLocationCityWiseDetailsList.Count > 0)
                {
                    // OrderByDescending is stable, so cities with equal counts keep their
                    // first-seen order.
                    personalLocationCityWiseDetailsList = personalLocationCityWiseDetailsList.OrderByDescending(x => x.TotalScanCount).ToList();
                }


            }
            catch (Exception ex)
            {
                // Any failure, including an unparseable date, discards the rows already built and
                // returns an empty list.
                personalLocationCityWiseDetailsList = personalLocationCityWiseDetailsList = new List<LocationswiseModel>();
            }
            return personalLocationCityWiseDetailsList;

        }
    }
}
