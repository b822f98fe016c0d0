/*
 * Builds a per-QR-code scan report for one country and city, limited to one company and to
 * non-mobile-app, non-deleted scans within a date range. The scans are filtered in stages: date
 * range, country, city, and then one of three article filters chosen by whether ArticleId and
 * ArticleVariantId are supplied. Matching scans are grouped by QrCodeID, and each group becomes
 * one LocationswiseModel row holding the scan count. Each row also gets an article name or a
 * variant name built from attribute values, plus the oldest image file found for that target. Rows
 * come back sorted by scan count, highest first, and any exception yields an empty list.
 */
using AutoMapper;
using CsvHelper.Configuration.Attributes;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MongoDB.Driver;
using Newtonsoft.Json;
using Stripe;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Returns one row per distinct QR code scanned in the given location. Each row's
        /// TotalScanCount is the number of that code's scans. When no CountryName is given, or the
        /// country has no scans, no rows are produced and the empty list is returned.
        /// </summary>
        public List<LocationswiseModel> ArticleLocationsCityWiseReportScansDetailsNew(string StartDate, string EndDate, string CountryName, string CityName, int PageCount, string ArticleId, string ArticleVariantId, string userCompanyID)
        {
            // Stays empty unless a branch below adds rows. The catch block also resets it, so
            // callers always receive a list and never null.
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            // Every database call and date conversion below is inside this try, so a failure
            // anywhere discards partial results rather than returning them.
            try
            {
                // Convert.ToDateTime throws FormatException on a string it cannot parse, and the
                // catch turns that into an empty report.
                var startdate = Convert.ToDateTime(StartDate);
                var enddate = Convert.ToDateTime(EndDate);
                IQueryable<QRCodeScanHistory> QrScanHistory;
                // The lower bound is the day before StartDate, and the comparison below is strict
                // on the date of the scan. Any time of day in StartDate is dropped by .Date.
                DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1);
                // Combined with PreDate and the strict comparisons, this makes the range inclusive
                // of both calendar days. For StartDate on day D and EndDate on day E, a scan dated
                // D, D+1 … E passes, while one dated E+1 does not. A null StartDate converts to
                // DateTime.MinValue, and subtracting a day from it throws
                // ArgumentOutOfRangeException, so that case also ends in an empty list.
                DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1);
                // This only composes the query; nothing runs against the collection until Count()
                // or ToList() is called further down.
                QrScanHistory = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                // CountryName is required: when it is null or empty the whole filtering block is
                // skipped and data stays empty.
                if (!string.IsNullOrEmpty(CountryName))
                {
                    // Country is matched case-insensitively by lowering both sides, and rows whose
                    // Country is null or empty are excluded first so ToLower is never applied to
                    // them.
                    var _responseByCountry = QrScanHistory.Where(x => x.Country != null && x.Country != "" && x.Country.ToLower() == CountryName.ToLower());
                    // Count() executes the query to test for any match. A country with no scans in
                    // the range skips all further lookups.
                    if (_responseByCountry != null && _responseByCountry.Count() > 0)
                    {
                        IQueryable<QRCodeScanHistory> _responseByCity;
                        // An empty CityName does not mean "all cities": it selects only scans that
                        // carry no city at all.
                        if (!string.IsNullOrEmpty(CityName))
                        {
                            // Same case-insensitive matching as for the country, guarded against
                            // null or empty City.
                            _responseByCity = _responseByCountry.Where(x => x.City != null && x.City != "" && x.City.ToLower() == CityName.ToLower());
                        }
                        else
                        {
                            // Scans with a city are dropped here. Without a CityName, the report
                            // therefore covers only the country's scans whose location resolved no
                            // city.
                            _responseByCity = _responseByCountry.Where(x => x.City == null || x.City == "");
                        }
                        // Scans are ordered oldest first. This order carries into the in-memory
                        // lists built from this query in each branch below.
                        _responseByCity = _responseByCity.AsQueryable().OrderBy(x => x.ScanDate);

                        // Three cases follow. With ArticleId and ArticleVariantId, scans must
                        // target the variant directly. With ArticleId only, scans must belong to
                        // that article or to one of its variants. With neither, every article or
                        // variant QR scan in the location counts.
                        if (!string.IsNullOrEmpty(ArticleId))
                        {
                            // In this case ArticleId only selects the branch. Matching relies on
                            // the scan's TargetID equalling ArticleVariantId.
                            if (!string.IsNullOrEmpty(ArticleVariantId))
                            {
                                // Materialised once so the per-code counts below run in memory
                                // instead of issuing a query per code.
                                var ArticleresponseId = _responseByCity.Where(x => x.TargetID == ArticleVariantId).ToList();
                                if (ArticleresponseId != null && ArticleresponseId.Count > 0)
                                {
                                    // Collapses the scans to their distinct QR codes. For scans
                                    // with QrCodeIDs A, A, B this gives [A, B], and the loop below
                                    // produces two rows with counts 2 and 1.
                                    var listQrCode = ArticleresponseId.Select(m => m.QrCodeID).Distinct().ToList();
                                    if (listQrCode != null && listQrCode.Count > 0)
                                    {
                                        foreach (var itemQrCode in listQrCode)
                                        {
                                            // Counts this code's scans in the in-memory list.
                                            // Because each code came from that same list, the
                                            // count is at least one.
                                            var iQrCodeCounts = ArticleresponseId.Where(m => m.QrCodeID == itemQrCode).Count();
                                            if (iQrCodeCounts > 0)
                                            {
                                                // One query per distinct code. A code whose resource
                                                // is missing or soft-deleted contributes no row,
                                                // even though its scans were counted.
                                                var qrcodeResource = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                                if (qrcodeResource != null)
                                                {
                                                    // The variant is looked up by the resource's
                                                    // TargetID, not by the scan's TargetID. A deleted or
                                                    // missing variant drops the row.
                                                    var VariantDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == qrcodeResource.TargetID).FirstOrDefault();
                                                    if (VariantDetail != null)
                                                    {
                                                        string SkuProdPic = "";
                                                        // Variant images are matched on the caller's
                                                        // userCompanyID and on a case-insensitive
                                                        // "attributevaluemappimage" file type.
                                                        var _proimageresult1 = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == userCompanyID &&
                                                        x.TargetID == VariantDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                        if (_proimageresult1 != null && _proimageresult1.Count > 0)
                                                        {
                                                            // The list is sorted by CreatedDate ascending, so
                                                            // the earliest uploaded image is used. With no
                                                            // image, the path stays an empty string.
                                                            SkuProdPic = _proimageresult1[0].FilePath;
                                                        }
                                                        // cityName and CountryName echo the request
                                                        // parameters, not the values stored on the scans.
                                                        // They can therefore differ in letter case from the
                                                        // data, and cityName is the empty input when scans
                                                        // without a city were selected.
                                                        LocationswiseModel obj = new LocationswiseModel();
                                                        obj.cityName = CityName;
                                                        obj.CountryName = CountryName;
                                                        obj.TotalScanCount = iQrCodeCounts;
                                                        obj.ProductID = VariantDetail._id;

                                                        // The variant name joins attribute values with "/"
                                                        // only when they are filled as an unbroken run
                                                        // starting at AttributeValue1. For example,
                                                        // "Red","L" with the rest empty gives "Red/L". A gap
                                                        // such as "Red","","Cotton", or an empty first
                                                        // value, matches no branch and leaves ProductName
                                                        // unset.
                                                        if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                        }
                                                        // Taken from the QR code resource, so the row shows
                                                        // the type the code was created with rather than the
                                                        // type stored on the scan.
                                                        obj.QrcodeType = qrcodeResource.TargetType;
                                                        obj.ProductImagepath = SkuProdPic;
                                                        data.Add(obj);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Only scans whose own TargetType is an article or
                                // article-attribute QR code are considered. The comparison is
                                // lower-cased on both literals.
                                List<QRCodeScanHistory> resultProArticleScanHistory = _responseByCity.Where(x => x.TargetType.ToLower() == "articleqrcode" || x.TargetType.ToLower() == "articleqrcodeattributes").ToList();
                                if (resultProArticleScanHistory != null && resultProArticleScanHistory.Count > 0)
                                {
                                    List<QRCodeScanHistory> NewresultProArticleScanHistory = new List<QRCodeScanHistory>();
                                    // Runs one resource query per scan, not per distinct code.
                                    // Repeated scans of the same code repeat the same lookup.
                                    foreach (var item in resultProArticleScanHistory)
                                    {
                                        // The resource must also be of one of the two article
                                        // types and not deleted. Otherwise the scan is skipped.
                                        var qrCodeResDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false && (m.TargetType.ToLower() == "articleqrcodeattributes" || m.TargetType.ToLower() == "articleqrcode")).FirstOrDefault();
                                        if (qrCodeResDetail != null && !String.IsNullOrEmpty(qrCodeResDetail._id))
                                        {
                                            if (qrCodeResDetail.TargetType.ToLower() == "articleqrcodeattributes")
                                            {
                                                // A variant QR code is kept only when its variant
                                                // record belongs to ArticleId and is not deleted.
                                                // This is how variant scans are attributed to the
                                                // parent article.
                                                var attriCodeProduct = _attributeValueMap.AsQueryable().Where(x => x.IsDeleted == false && x._id == qrCodeResDetail.TargetID && x.ArticleID == ArticleId).FirstOrDefault();
                                                if (attriCodeProduct != null && !String.IsNullOrEmpty(attriCodeProduct._id))
                                                {
                                                    NewresultProArticleScanHistory.Add(item);
                                                }
                                            }
                                            else if (qrCodeResDetail.TargetType.ToLower() == "articleqrcode")
                                            {
                                                // An article QR code is kept only when it points
                                                // directly at ArticleId.
                                                if (!string.IsNullOrEmpty(qrCodeResDetail.TargetID) && qrCodeResDetail.TargetID == ArticleId)
                                                {
                                                    NewresultProArticleScanHistory.Add(item);
                                                }
                                            }
                                        }
                                    }

                                    // From here on, processing matches the no-article branch, but
                                    // runs over the article-filtered scans.
                                    if (NewresultProArticleScanHistory != null && NewresultProArticleScanHistory.Count > 0)
                                    {
                                        // Same grouping as before: one row per distinct QR code,
                                        // with the scan count taken from the filtered list.
                                        var listQrCode = NewresultProArticleScanHistory.Select(m => m.QrCodeID).Distinct().ToList();
                                        if (listQrCode != null && listQrCode.Count > 0)
                                        {
                                            foreach (var itemQrCode in listQrCode)
                                            {
                                                var iQrCodeCounts = NewresultProArticleScanHistory.Where(m => m.QrCodeID == itemQrCode).Count();
                                                if (iQrCodeCounts > 0)
                                                {
                                                    // The resource is fetched again without the type
                                                    // filter. This is the record whose TargetType
                                                    // decides whether the row shows an article or a
                                                    // variant.
                                                    var QrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                                    if (QrCodeResourceDetail != null && !String.IsNullOrEmpty(QrCodeResourceDetail._id))
                                                    {
                                                        // Lower-cased comparison. Any other type, including
                                                        // "articleqrcodeattributes", goes to the variant
                                                        // path below.
                                                        if (QrCodeResourceDetail.TargetType.ToLower() == "articleqrcode")
                                                        {
                                                            // The article must exist and not be deleted, or the
                                                            // code produces no row.
                                                            var ArticleDetail = _articleProduct.Find(x => x.IsDeleted == false && x._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                            if (ArticleDetail != null && !String.IsNullOrEmpty(ArticleDetail._id))
                                                            {
                                                                string SkuProdPic = "";
                                                                // Article images are matched on the article's own
                                                                // UserCompanyID and on a FileType of exactly
                                                                // "articleimage", compared without lowering. The
                                                                // oldest upload is used.
                                                                var _proimageresult1 = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == ArticleDetail.UserCompanyID &&
                                                                 x.TargetID == ArticleDetail._id && x.FileType == "articleimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                                if (_proimageresult1 != null && _proimageresult1.Count > 0)
                                                                {
                                                                    SkuProdPic = _proimageresult1[0].FilePath;
                                                                }
                                                                LocationswiseModel obj = new LocationswiseModel();
                                                                obj.cityName = CityName;
                                                                obj.CountryName = CountryName;
                                                                obj.TotalScanCount = iQrCodeCounts;
                                                                obj.ProductID = ArticleDetail._id;
                                                                // Article rows take their name directly from
                                                                // ArticleName, unlike variant rows, which build it
                                                                // from attribute values.
                                                                obj.ProductName = ArticleDetail.ArticleName;
                                                                obj.QrcodeType = QrCodeResourceDetail.TargetType;
                                                                obj.ProductImagepath = SkuProdPic;
                                                                data.Add(obj);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Same variant handling as the ArticleVariantId
                                                            // branch: variant lookup, oldest
                                                            // "attributevaluemappimage" file for userCompanyID,
                                                            // and a slash-joined name.
                                                            var VariantDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                            if (VariantDetail != null && !String.IsNullOrEmpty(VariantDetail._id))
                                                            {
                                                                string SkuProdPic = "";
                                                                var _proimageresult1 = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == userCompanyID &&
                                                                x.TargetID == VariantDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                                if (_proimageresult1 != null && _proimageresult1.Count > 0)
                                                                {
                                                                    SkuProdPic = _proimageresult1[0].FilePath;
                                                                }
                                                                LocationswiseModel obj = new LocationswiseModel();
                                                                obj.cityName = CityName;
                                                                obj.CountryName = CountryName;
                                                                obj.TotalScanCount = iQrCodeCounts;
                                                                obj.ProductID = VariantDetail._id;

                                                                // Only an unbroken run of filled attribute values
                                                                // starting at AttributeValue1 produces a name. Other
                                                                // patterns leave ProductName unset.
                                                                if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    obj.ProductName = VariantDetail.AttributeValue1;
                                                                }
                                                                else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                                }
                                                                else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                                }
                                                                else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;
                                                                }
                                                                else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                                }
                                                                // As elsewhere, the type comes from the resource
                                                                // record, matching the choice made between the
                                                                // article and variant paths.
                                                                obj.QrcodeType = QrCodeResourceDetail.TargetType;
                                                                obj.ProductImagepath = SkuProdPic;
                                                                data.Add(obj);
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
                            // With no ArticleId, every article or article-attribute scan in the
                            // location is reported, whatever article it belongs to.
                            List<QRCodeScanHistory> resultProArticleScanHistory = _responseByCity.Where(x => x.TargetType.ToLower() == "articleqrcode" || x.TargetType.ToLower() == "articleqrcodeattributes").ToList();
                            if (resultProArticleScanHistory != null && resultProArticleScanHistory.Count > 0)
                            {
                                // Grouping happens directly on the type-filtered scans, since
                                // there is no article membership to check.
                                var listQrCode = resultProArticleScanHistory.Select(m => m.QrCodeID).Distinct().ToList();
                                if (listQrCode != null && listQrCode.Count > 0)
                                {
                                    foreach (var itemQrCode in listQrCode)
                                    {
                                        // Counts come from the materialised list, so each distinct
                                        // code's count is at least one.
                                        var iQrCodeCounts = resultProArticleScanHistory.Where(m => m.QrCodeID == itemQrCode).Count();
                                        if (iQrCodeCounts > 0)
                                        {
                                            // Missing or deleted resources are skipped, so their
                                            // scans appear in no row.
                                            var QrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                            if (QrCodeResourceDetail != null && !String.IsNullOrEmpty(QrCodeResourceDetail._id))
                                            {
                                                if (QrCodeResourceDetail.TargetType.ToLower() == "articleqrcode")
                                                {
                                                    // The article is matched on _id alone. No IsDeleted
                                                    // condition is applied in this branch.
                                                    var objArticleProductDetail = _articleProduct.AsQueryable().Where(m => m._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                    if (objArticleProductDetail != null && !String.IsNullOrEmpty(objArticleProductDetail._id))
                                                    {
                                                        string SkuProdPic = "";
                                                        // Same image rule as the article path above: the
                                                        // article's own company, an exact "articleimage"
                                                        // type, and the oldest file first.
                                                        var _proimageresult1 = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID &&
                                                         x.TargetID == objArticleProductDetail._id && x.FileType == "articleimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                        if (_proimageresult1 != null && _proimageresult1.Count > 0)
                                                        {
                                                            SkuProdPic = _proimageresult1[0].FilePath;
                                                        }
                                                        LocationswiseModel obj = new LocationswiseModel();
                                                        obj.cityName = CityName;
                                                        obj.CountryName = CountryName;
                                                        obj.TotalScanCount = iQrCodeCounts;
                                                        obj.ProductName = objArticleProductDetail.ArticleName;
                                                        obj.ProductID = objArticleProductDetail._id;
                                                        obj.QrcodeType = QrCodeResourceDetail.TargetType;
                                                        obj.ProductImagepath = SkuProdPic;
                                                        data.Add(obj);
                                                    }
                                                }
                                                else
                                                {
                                                    // Any resource type other than "articleqrcode" is
                                                    // treated as a variant and resolved through the
                                                    // attribute value map.
                                                    var VariantDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                    if (VariantDetail != null && !String.IsNullOrEmpty(VariantDetail._id))
                                                    {
                                                        string SkuProdPic = "";
                                                        // Variant image lookup is scoped to the caller's
                                                        // company, unlike the article lookup, which uses the
                                                        // article's company.
                                                        var _proimageresult1 = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == userCompanyID &&
                                                        x.TargetID == VariantDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                        if (_proimageresult1 != null && _proimageresult1.Count > 0)
                                                        {
                                                            SkuProdPic = _proimageresult1[0].FilePath;
                                                        }
                                                        LocationswiseModel obj = new LocationswiseModel();
                                                        obj.cityName = CityName;
                                                        obj.CountryName = CountryName;
                                                        obj.TotalScanCount = iQrCodeCounts;
                                                        obj.ProductID = VariantDetail._id;

                                                        // Same naming rule as in the other branches: values
                                                        // must be filled contiguously from AttributeValue1,
                                                        // or no name is set.
                                                        if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            obj.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                        }
                                                        obj.QrcodeType = QrCodeResourceDetail.TargetType;
                                                        obj.ProductImagepath = SkuProdPic;
                                                        // Two QR codes that resolve to the same variant or
                                                        // article produce two separate rows with the same
                                                        // ProductID; rows are never merged by product.
                                                        data.Add(obj);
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
                // Rows are sorted by scan count, highest first. Enumerable.OrderByDescending is
                // stable, so rows with equal counts keep the order in which they were added.
                if (data != null && data.Count > 0)
                {
                    data = data.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception)
            {
                // Any failure, whether from date parsing, a query, or a null field reached by
                // ToLower, discards rows already built and returns an empty list without logging.
                data = new List<LocationswiseModel>();
            }
            // The result is either the sorted rows or an empty list; it is never null.
            return data;
        }
    }
}
