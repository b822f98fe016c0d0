/*
 * Builds a list of the most-scanned products and personal QR codes for one country and city within
 * a day range, ranked by scan count. Scan history is filtered in MongoDB by owning company,
 * non-deleted non-mobile scans, the day range and the country. The scans are then narrowed by city
 * and loaded into memory. They are grouped per QR code, and the top PageCount codes are each
 * looked up in the QR resource collection. Each code resolves either to an article product, going
 * through the attribute value map for attribute codes, or to the resource itself. Rows that
 * resolve to the same product are merged by summing their counts, and the list is sorted by count
 * descending.
 */
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using CsvHelper;
using static MongoDB.Driver.WriteConcern;


namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService 
    {
        /// <summary>
        /// PageCount limits how many distinct QR codes are examined, not how many rows come back;
        /// merging can leave fewer rows than PageCount.
        /// </summary>
        public List<LocationswiseModel> DashboardAnalyticsLocationCityswiseDetailNew(string StartDate, string EndDate, string CountryName, string cityName, string userCompanyID,int PageCount,string userid)
        {
            List<LocationswiseModel> objLocationwiseModel = new List<LocationswiseModel>();
            try
            {
                DateTime date1 = Convert.ToDateTime(StartDate);
                DateTime date2 = Convert.ToDateTime(EndDate);
                // The bounds are exclusive and one day wider on each side, so whole calendar days
                // from StartDate through EndDate match regardless of time of day. For example, a
                // start of 10:30 on day D gives PreDate midnight of D-1, so a scan at 08:00 on day
                // D still qualifies. A string that cannot be parsed throws, and the catch turns
                // that into an empty list.
                DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;
                if (!string.IsNullOrEmpty(CountryName) )
                {
                    IQueryable<QRCodeScanHistory> response = default;
                    // A non-empty userid takes precedence over userCompanyID; either one is
                    // matched against ProductUserCompanyID.
                    if (!string.IsNullOrEmpty(userid))
                    {
                        response = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userid && m.IsMobileAPP== false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                    }
                    else
                    {
                        response = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                    }
                    
                    // Country matching ignores case, and scans with a null or empty Country are
                    // excluded.
                    var ResultData = response.Where(x => (x.Country != null && x.Country != "") && x.Country.ToLower() == CountryName.ToLower());
                    if (ResultData != null && ResultData.Count() > 0)
                    {
                        List<QRCodeScanHistory> lstResultQRData = new List<QRCodeScanHistory>();
                        // With a city given, only scans whose city matches it, ignoring case, are
                        // kept; with no city, only scans whose City is null or empty are kept, so
                        // an empty cityName selects the country's unknown-city scans rather than
                        // all of them.
                        if (!string.IsNullOrEmpty(cityName))
                        {
                            var resultCity = ResultData.Where(x => (x.City != null && x.City != "") && x.City.ToLower() == cityName.ToLower());
                            lstResultQRData = resultCity.OrderBy(m => m.ScanDate).ToList();
                        }
                        else
                        {
                            var resultCity = ResultData.Where(x => (x.City == null || x.City == ""));
                            lstResultQRData = resultCity.OrderBy(m => m.ScanDate).ToList();
                        }
                        if (lstResultQRData != null && lstResultQRData.Count > 0)
                        {
                            // Counts scans per QR code and keeps the PageCount codes with the most
                            // scans; a PageCount of zero or less yields no groups and therefore an
                            // empty result.
                            var listQRCodeProductDetail = lstResultQRData
       .GroupBy(x => x.QrCodeID).Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                            if(listQRCodeProductDetail != null && listQRCodeProductDetail.Count > 0)
                            {
                                foreach (var item in listQRCodeProductDetail)
                                {

                                    // One lookup per grouped code; codes with no non-deleted
                                    // resource are silently skipped.
                                    var qrCodeResourceDetail = _qrCodeResource.AsQueryable().FirstOrDefault(m => m.IsDeleted == false && m._id == item.QrCodeID);

                                    if (qrCodeResourceDetail != null && qrCodeResourceDetail._id != null && qrCodeResourceDetail._id != "")
                                    {
                                        // Product and article codes, with or without attributes,
                                        // resolve to an article product; other target types fall
                                        // through to the personal-code branch or are skipped.
                                        if (qrCodeResourceDetail.TargetType.ToLower() == "productqrcode" || qrCodeResourceDetail.TargetType.ToLower() == "productqrcodeattributes" || qrCodeResourceDetail.TargetType.ToLower() == "articleqrcode" || qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes")
                                        {
                                            if (qrCodeResourceDetail.TargetID != null && qrCodeResourceDetail.TargetID != "")
                                            {
                                                // Attribute codes point at an attribute value map
                                                // entry, whose ArticleID replaces TargetID; if no
                                                // entry is found, TargetID is used unchanged as the
                                                // article id.
                                                if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes" || qrCodeResourceDetail.TargetType.ToLower() == "productqrcodeattributes")
                                                {
                                                    var articleAttributeDetail = _attributeValueMap.AsQueryable().FirstOrDefault(m => m._id == qrCodeResourceDetail.TargetID);
                                                    if (articleAttributeDetail != null && articleAttributeDetail._id != null && articleAttributeDetail._id != "")
                                                    {
                                                        // Only the in-memory resource object is changed
                                                        // here; nothing in this method saves it.
                                                        qrCodeResourceDetail.TargetID = articleAttributeDetail.ArticleID;
                                                    }
                                                }
                                                var articleProductDetail = _articleProduct.AsQueryable().FirstOrDefault(m => m._id == qrCodeResourceDetail.TargetID);

                                                if (articleProductDetail != null && articleProductDetail._id != null && articleProductDetail._id != "")
                                                {
                                                    // The earliest-created non-deleted article image of
                                                    // the same company becomes the row's image;
                                                    // productimagepath stays empty when there is none.
                                                    var filedetails = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == articleProductDetail.UserCompanyID && x.TargetID == articleProductDetail._id && x.FileType == "articleimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                    string productimagepath = "";
                                                    if (filedetails != null && filedetails.Count > 0)
                                                    {
                                                        productimagepath = filedetails[0].FilePath;
                                                    }
                                                    // Location is taken from the latest-created scan of
                                                    // this code. Because the scans were already filtered
                                                    // by country and city, it matches the requested
                                                    // location apart from letter case, or has a blank
                                                    // City in the no-city case.
                                                    var resultqrcodedetail = lstResultQRData.Where(x => x.QrCodeID == item.QrCodeID).OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                                    LocationswiseModel objmodel = new LocationswiseModel();
                                                    objmodel.cityName = resultqrcodedetail.City;
                                                    objmodel.CountryName = resultqrcodedetail.Country;
                                                    objmodel.TotalScanCount = item.TotalCount;
                                                    objmodel.ProductName = articleProductDetail.ArticleName;
                                                    objmodel.ProductID = articleProductDetail._id;
                                                    objmodel.QrcodeType = qrCodeResourceDetail.TargetType;
                                                    objmodel.ProductImagepath = productimagepath;
                                                    // Several QR codes can resolve to the same product,
                                                    // for instance an attribute code and a plain code of
                                                    // one article. Each time, the earlier row is removed
                                                    // and its count is added to this code's count, so
                                                    // only one row per ProductID exists. For example,
                                                    // code A with 5 scans and code B with 3 scans for
                                                    // article X give one row with 8. That row carries
                                                    // the type and location of whichever code was
                                                    // processed last.
                                                    if (objLocationwiseModel != null && objLocationwiseModel.Count > 0)
                                                    {
                                                        var existobjLocationModel = objLocationwiseModel.Where(m => m.ProductID == articleProductDetail._id).FirstOrDefault();
                                                        if (existobjLocationModel != null)
                                                        {
                                                            int TotalExistingSubCount = objLocationwiseModel.Where(m => m.ProductID == articleProductDetail._id).Sum(x => x.TotalScanCount);
                                                            var ResultallItem = objLocationwiseModel.RemoveAll(m => m.ProductID == articleProductDetail._id);
                                                            objmodel.TotalScanCount = TotalExistingSubCount + item.TotalCount;

                                                        }
                                                    }

                                                    objLocationwiseModel.Add(objmodel);
                                                }
                                            }
                                        }
                                        else if (qrCodeResourceDetail.TargetType.ToLower() == "personalqrcode" || qrCodeResourceDetail.TargetType.ToLower() == "personalqrcode")
                                        {
                                            var resultqrcodedetail = lstResultQRData.Where(x => x.QrCodeID == item.QrCodeID).OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                            LocationswiseModel objmodel = new LocationswiseModel();
                                            objmodel.cityName = resultqrcodedetail.City;
                                            objmodel.CountryName = resultqrcodedetail.Country;
                                            objmodel.TotalScanCount = item.TotalCount;
                                            objmodel.ProductName = qrCodeResourceDetail.Name;
                                            objmodel.ProductID = qrCodeResourceDetail._id;
                                            objmodel.QrcodeType = qrCodeResourceDetail.TargetType;
                                            // Uses the same merge as the product branch, keyed on
                                            // the resource id.
                                            if (objLocationwiseModel != null && objLocationwiseModel.Count > 0)
                                            {
                                                var existobjLocationModel = objLocationwiseModel.Where(m => m.ProductID == qrCodeResourceDetail._id).FirstOrDefault();
                                                if (existobjLocationModel != null)
                                                {
                                                    int TotalExistingSubCount = objLocationwiseModel.Where(m => m.ProductID == qrCodeResourceDetail._id).Sum(x => x.TotalScanCount);
                                                    var ResultallItem = objLocationwiseModel.RemoveAll(m => m.ProductID == qrCodeResourceDetail._id);
                                                    objmodel.TotalScanCount = TotalExistingSubCount + item.TotalCount;

                                                }
                                            }

                                            objLocationwiseModel.Add(objmodel);
                                        }
                                    }


                                }
                            }

                        }
                    }
                }
                if (objLocationwiseModel != null && objLocationwiseModel.Count > 0)
                {
                    // Re-sorting is needed because merged rows are appended at the end with their
                    // combined totals, which breaks the grouping order.
                    objLocationwiseModel = objLocationwiseModel.OrderByDescending(x => x.TotalScanCount).ToList();

                }
            }
            catch (Exception ex)
            {
                // Any exception discards partial results, so callers cannot tell a failure from an
                // empty result.
                objLocationwiseModel = new List<LocationswiseModel>();
            }

            return objLocationwiseModel;
        }
    }
}
