/*
 * Builds a scan-count report per QR code for one company's non-mobile product QR scans in a date
 * range. It is limited to one country and to either one named city or to scans with no city
 * recorded. The single method narrows the scan history with a deferred MongoDB query. It then
 * picks one of three paths by whether a product id and a variant id are given, loads the matching
 * scans and counts them per QR code in memory. Each count is filled out with a name and the
 * first-uploaded image, using lookups in the QR resource, attribute-value map, article product and
 * file upload collections. Rows are sorted by scan count, highest first, and any exception returns
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        #region Product Locationwise Report (City's)New(For Performance Improve)
        /// <summary>
        /// Returns one LocationswiseModel per QR code that has matching scans. The country and city
        /// passed in are copied onto every row as given, so a call with an empty CityName produces
        /// rows whose cityName is that empty value. Those rows count only scans with no city
        /// recorded. With ProductId and ProductVariantId both set, the rows cover one variant's QR
        /// code. With only ProductId set, they cover the product and all its variants. With neither
        /// set, they cover every product or variant QR code scanned in that place.
        /// </summary>
        public List<LocationswiseModel> ProductLocationsCityWiseReportScansDetailsNew(string StartDate, string EndDate, string CountryName, string CityName, int PageCount, string ProductId, string ProductVariantId, string userCompanyID)
        {
            // Rows are added here as each QR code is processed. The list is replaced wholesale by
            // the sort at the end, or by an empty list if anything throws.
            List<LocationswiseModel> Result = new List<LocationswiseModel>();
            // Every step, including date parsing and all database calls, sits inside this try. A
            // failure anywhere returns an empty report rather than a partial one.
            try
            {
                // Convert.ToDateTime parses with the current culture, so the expected text format
                // depends on the server's settings. Unparseable text throws FormatException, and
                // the catch below turns it into an empty result.
                DateTime startDate = Convert.ToDateTime(StartDate);
                DateTime endDate = Convert.ToDateTime(EndDate);

                // Holds the deferred base query. Nothing is sent to the database until a later
                // Count() or ToList() runs it.
                IQueryable<QRCodeScanHistory> ListQRCodeScanHistory1;

                // The bounds are widened by one whole day on each side and compared strictly with
                // the date of each scan, so every scan on the start or end date is included
                // whatever its time of day. For example, 2024-03-01 to 2024-03-05 keeps scans
                // whose date is after 2024-02-29 and before 2024-03-06.
                DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1);
                // A null StartDate converts to DateTime.MinValue, and AddDays(-1) on that throws
                // ArgumentOutOfRangeException, so a missing start date also ends in an empty list.
                // A null EndDate likewise converts to DateTime.MinValue, giving an upper bound
                // that no scan date falls below.
                DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1);
                // The base filter keeps only scans that are not soft-deleted, whose product
                // belongs to userCompanyID and that did not come from the mobile app. It is
                // combined with the one-day-widened date window above. Because ScanDate.Date is
                // compared, the time part of each scan never affects membership.
                ListQRCodeScanHistory1 = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);

                // Without a country nothing else runs, so an empty or null CountryName always
                // gives an empty list, whatever the other arguments are.
                if (!string.IsNullOrEmpty(CountryName))
                {
                    // The country match ignores case because both sides are lowered, so "India"
                    // and "INDIA" select the same scans. Records with a null or empty Country
                    // never match.
                    var ListQRCodeScanHistory2 = ListQRCodeScanHistory1.Where(x => x.Country != null && x.Country != "" && x.Country.ToLower() == CountryName.ToLower());
                    // Count() sends a counting query to the database. When no scan in the window
                    // matches the country, the method skips all further work and returns an empty
                    // list. Where never returns null, so only the count decides.
                    if (ListQRCodeScanHistory2 != null && ListQRCodeScanHistory2.Count() > 0)
                    {
                        IQueryable<QRCodeScanHistory> ListQRCodeScanHistory3;
                        // The city filter has two modes. A given CityName matches
                        // case-insensitively, as the country does. An empty CityName keeps only
                        // scans whose City is null or empty, not all cities.
                        if (!string.IsNullOrEmpty(CityName))
                        {
                            ListQRCodeScanHistory3 = ListQRCodeScanHistory2.Where(x => x.City != null && x.City != "" && x.City.ToLower() == CityName.ToLower());
                        }
                        else
                        {
                            // In this mode scans that do have a city are left out. A caller
                            // wanting the whole country must therefore combine this call with
                            // calls for each city.
                            ListQRCodeScanHistory3 = ListQRCodeScanHistory2.Where(x => x.City == null || x.City == "");
                        }

                        // The ordering by scan date carries through to the materialised lists
                        // below. Distinct keeps the first occurrence of each QR code id, so QR
                        // codes are met in order of their earliest scan. The stable descending
                        // sort at the end keeps that order among rows with equal counts.
                        ListQRCodeScanHistory3 = ListQRCodeScanHistory3.AsQueryable().OrderBy(x => x.ScanDate);

                        // Three paths follow. Product plus variant reports one variant's QR code;
                        // product alone reports the product and all its variants; no product
                        // reports every product-type or variant-type QR code scanned.
                        if (!string.IsNullOrEmpty(ProductId))
                        {
                            if (!string.IsNullOrEmpty(ProductVariantId))
                            {
                                // Only the first QR resource of type "productqrcodeattributes"
                                // whose target is this variant is taken, matched
                                // case-insensitively on type. If the variant has more than one
                                // such QR code, scans of the others are not counted. If it has
                                // none, the report is empty.
                                var qrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.TargetID == ProductVariantId && x.TargetType.ToLower() == "productqrcodeattributes").FirstOrDefault();
                                if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                {
                                    // ToList runs the full query, country, city and date filters
                                    // included, restricted to this one QR code id.
                                    var ListPreQRCodeScanHistory = ListQRCodeScanHistory3.Where(x => x.QrCodeID == qrCodeResourceDetail._id).ToList();
                                    if (ListPreQRCodeScanHistory != null && ListPreQRCodeScanHistory.Count > 0)
                                    {
                                        // The scans all share a single QR code id here, so this
                                        // list holds at most one id and the loop below runs at
                                        // most once.
                                        var QrCodeIDList = ListPreQRCodeScanHistory.Select(m => m.QrCodeID).Distinct().ToList();
                                        if (QrCodeIDList != null && QrCodeIDList.Count > 0)
                                        {
                                            foreach (var itemQrCode in QrCodeIDList)
                                            {
                                                // The count is taken in memory over the loaded
                                                // scans. It is always at least one, since the id was
                                                // read from that same list.
                                                int TotalScanCount = ListPreQRCodeScanHistory.Where(m => m.QrCodeID == itemQrCode).Count();
                                                if (TotalScanCount > 0)
                                                {
                                                    // The resource is loaded again by id, requiring only
                                                    // that it is not soft-deleted. If it was deleted
                                                    // meanwhile, no row is produced.
                                                    var qrcodeResource = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                                    if (qrcodeResource != null && !string.IsNullOrEmpty(qrcodeResource._id))
                                                    {
                                                        // The resource's TargetID names an attribute-value
                                                        // map entry, which is the variant. A missing or
                                                        // soft-deleted variant means the QR code's scans are
                                                        // dropped from the report.
                                                        var VariantDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == qrcodeResource.TargetID).FirstOrDefault();
                                                        if (VariantDetail != null && !string.IsNullOrEmpty(VariantDetail._id))
                                                        {
                                                            string ArticleIcon = "";
                                                            // The variant image is the earliest-created upload
                                                            // of type "attributevaluemappimage", compared
                                                            // case-insensitively, owned by userCompanyID and
                                                            // targeting this variant. With no such file the
                                                            // image path stays an empty string.
                                                            var FileDataObj = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == userCompanyID && x.TargetID == VariantDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                            if (FileDataObj != null && FileDataObj.Count > 0)
                                                            {
                                                                ArticleIcon = FileDataObj[0].FilePath;
                                                            }

                                                            // The row is filled here. ProductID carries the
                                                            // variant's id rather than the article id in this
                                                            // path.
                                                            LocationswiseModel objlocationswiseModel = new LocationswiseModel();
                                                            objlocationswiseModel.cityName = CityName;
                                                            objlocationswiseModel.CountryName = CountryName;
                                                            objlocationswiseModel.TotalScanCount = TotalScanCount;
                                                            objlocationswiseModel.ProductID = VariantDetail._id;
                                                            // The name joins the attribute values with "/" only
                                                            // when the filled ones form an unbroken run from
                                                            // AttributeValue1. For example, "Red", "XL" and
                                                            // three empty values give "Red/XL". If
                                                            // AttributeValue1 is empty but AttributeValue2 is
                                                            // set, or there is a gap such as 1 and 3 filled, no
                                                            // branch matches and ProductName is never assigned.
                                                            if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objlocationswiseModel.ProductName = VariantDetail.AttributeValue1;
                                                            }
                                                            else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                            }
                                                            else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                            }
                                                            else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;
                                                            }
                                                            else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                            {
                                                                objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                            }
                                                            // The type is copied from the QR resource with its
                                                            // stored casing, so it may differ in case from the
                                                            // lowered literals used to match it.
                                                            objlocationswiseModel.QrcodeType = qrcodeResource.TargetType;
                                                            objlocationswiseModel.ProductImagepath = ArticleIcon;
                                                            // At most one row is added in this path, because
                                                            // only one QR code id can reach this point.
                                                            Result.Add(objlocationswiseModel);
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
                                // Scans are first narrowed by their own TargetType to the product
                                // and product-variant QR kinds, case-insensitively. Each remaining
                                // scan is then checked against ProductId one by one below.
                                var ListPreQRCodeScanHistory1 = ListQRCodeScanHistory3.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes").ToList();
                                if (ListPreQRCodeScanHistory1 != null && ListPreQRCodeScanHistory1.Count > 0)
                                {
                                    // This list collects only the scans that belong to ProductId,
                                    // either through the product's own QR code or through a QR
                                    // code of one of its variants.
                                    List<QRCodeScanHistory> ListPreQRCodeScanHistory = new List<QRCodeScanHistory>();
                                    foreach (var item in ListPreQRCodeScanHistory1)
                                    {
                                        // One database lookup runs per scan row, not per QR code,
                                        // so a code scanned 100 times is looked up 100 times. The
                                        // resource must not be deleted and must itself be of one
                                        // of the two product types. A scan whose resource fails
                                        // this is skipped.
                                        var qrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false && (m.TargetType.ToLower() == "productqrcode" || m.TargetType.ToLower() == "productqrcodeattributes")).FirstOrDefault();
                                        if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                        {
                                            if (qrCodeResourceDetail.TargetType.ToLower() == "productqrcodeattributes")
                                            {
                                                // A variant QR code counts toward the product only
                                                // when its variant exists, is not deleted and has
                                                // ArticleID equal to ProductId.
                                                var VariantDetail = _attributeValueMap.AsQueryable().Where(x => x.IsDeleted == false && x._id == qrCodeResourceDetail.TargetID && x.ArticleID == ProductId).FirstOrDefault();
                                                if (VariantDetail != null && !string.IsNullOrEmpty(VariantDetail._id))
                                                {
                                                    ListPreQRCodeScanHistory.Add(item);
                                                }
                                            }
                                            else if (qrCodeResourceDetail.TargetType.ToLower() == "productqrcode")
                                            {
                                                // A product QR code counts when its TargetID is
                                                // exactly ProductId. The empty check means a
                                                // resource with no target is skipped, even if
                                                // ProductId is empty.
                                                if (!string.IsNullOrEmpty(qrCodeResourceDetail.TargetID))
                                                {
                                                    if (qrCodeResourceDetail.TargetID == ProductId)
                                                    {
                                                        ListPreQRCodeScanHistory.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }


                                    // If none of the scans belong to the product, the report stays
                                    // empty.
                                    if (ListPreQRCodeScanHistory != null && ListPreQRCodeScanHistory.Count > 0)
                                    {
                                        // Scans are grouped by QR code. The product's own code and
                                        // each variant's code become separate rows, each with its
                                        // own count.
                                        var QrCodeIDList = ListPreQRCodeScanHistory.Select(m => m.QrCodeID).Distinct().ToList();
                                        if (QrCodeIDList != null && QrCodeIDList.Count > 0)
                                        {
                                            foreach (var itemQrCode in QrCodeIDList)
                                            {
                                                // The count is taken in memory over the scans
                                                // already confirmed for this product. It is always
                                                // at least one, since the id came from this list.
                                                int TotalScanCount = ListPreQRCodeScanHistory.Where(m => m.QrCodeID == itemQrCode).Count();
                                                if (TotalScanCount > 0)
                                                {
                                                    // The resource is fetched again per distinct QR code
                                                    // to learn its type and target. Only the not-deleted
                                                    // condition is applied this time.
                                                    var QrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                                    if (QrCodeResourceDetail != null && !string.IsNullOrEmpty(QrCodeResourceDetail._id))
                                                    {
                                                        // The earlier per-scan lookup kept only the two
                                                        // product QR types, so the else branch below handles
                                                        // the variant type.
                                                        if (QrCodeResourceDetail.TargetType.ToLower() == "productqrcode")
                                                        {
                                                            // The article is matched by id alone. The deleted
                                                            // flag and the company are not checked here.
                                                            var objProductDetail = _articleProduct.AsQueryable().Where(m => m._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                            if (objProductDetail != null && !string.IsNullOrEmpty(objProductDetail._id))
                                                            {
                                                                string ArticleIcon = "";
                                                                // The product image is the earliest-created
                                                                // "articleimage" file, matched case-sensitively
                                                                // unlike the variant image type. The owner is taken
                                                                // from the article's own UserCompanyID rather than
                                                                // from userCompanyID.
                                                                var FileDataObj = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objProductDetail.UserCompanyID && x.TargetID == objProductDetail._id && x.FileType == "articleimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                                if (FileDataObj != null && FileDataObj.Count > 0)
                                                                {
                                                                    ArticleIcon = FileDataObj[0].FilePath;
                                                                }

                                                                // Product rows use the article's name and id
                                                                // directly, with no attribute formatting.
                                                                LocationswiseModel objlocationswiseModel = new LocationswiseModel();
                                                                objlocationswiseModel.cityName = CityName;
                                                                objlocationswiseModel.CountryName = CountryName;
                                                                objlocationswiseModel.TotalScanCount = TotalScanCount;
                                                                objlocationswiseModel.ProductName = objProductDetail.ArticleName;
                                                                objlocationswiseModel.ProductID = objProductDetail._id;
                                                                objlocationswiseModel.QrcodeType = QrCodeResourceDetail.TargetType;
                                                                objlocationswiseModel.ProductImagepath = ArticleIcon;
                                                                Result.Add(objlocationswiseModel);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The variant lookup repeats the one made per scan,
                                                            // but without the ArticleID check. This has no
                                                            // effect here, because every id reaching this point
                                                            // already passed that check.
                                                            var VariantDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                            if (VariantDetail != null && !string.IsNullOrEmpty(VariantDetail._id))
                                                            {
                                                                string ArticleIcon = "";
                                                                // The variant image follows the same rule as in the
                                                                // variant-only path: the earliest-created
                                                                // "attributevaluemappimage" file owned by
                                                                // userCompanyID, or an empty path.
                                                                var FileDataObj = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == userCompanyID && x.TargetID == VariantDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                                if (FileDataObj != null && FileDataObj.Count > 0)
                                                                {
                                                                    ArticleIcon = FileDataObj[0].FilePath;
                                                                }

                                                                LocationswiseModel objlocationswiseModel = new LocationswiseModel();
                                                                objlocationswiseModel.cityName = CityName;
                                                                objlocationswiseModel.CountryName = CountryName;
                                                                objlocationswiseModel.TotalScanCount = TotalScanCount;
                                                                objlocationswiseModel.ProductID = VariantDetail._id;
                                                                // The same prefix rule names the variant. For
                                                                // example, "Cotton", "Blue" and "M" with the last
                                                                // two empty give "Cotton/Blue/M", and a gap in the
                                                                // values leaves ProductName unassigned.
                                                                if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    objlocationswiseModel.ProductName = VariantDetail.AttributeValue1;
                                                                }
                                                                else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                                }
                                                                else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                                }
                                                                else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;
                                                                }
                                                                else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                                {
                                                                    objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                                }
                                                                // The resource's stored TargetType lets callers tell
                                                                // product rows from variant rows in the combined
                                                                // list.
                                                                objlocationswiseModel.QrcodeType = QrCodeResourceDetail.TargetType;
                                                                objlocationswiseModel.ProductImagepath = ArticleIcon;
                                                                Result.Add(objlocationswiseModel);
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


                            // With no ProductId, every scan whose own TargetType is one of the two
                            // product QR kinds is counted. There is no check against any
                            // particular article.
                            var ListPreQRCodeScanHistory1 = ListQRCodeScanHistory3.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes").ToList();
                            if (ListPreQRCodeScanHistory1 != null && ListPreQRCodeScanHistory1.Count > 0)
                            {
                                // One row is produced per distinct QR code. A product and each of
                                // its variants with their own codes appear as separate rows.
                                var QrCodeIDList = ListPreQRCodeScanHistory1.Select(m => m.QrCodeID).Distinct().ToList();
                                if (QrCodeIDList != null && QrCodeIDList.Count > 0)
                                {
                                    foreach (var itemQrCode in QrCodeIDList)
                                    {
                                        // The count is taken in memory over the scans loaded for
                                        // the location and date range. Since the id came from that
                                        // list, the count is never zero.
                                        int TotalScanCount = ListPreQRCodeScanHistory1.Where(m => m.QrCodeID == itemQrCode).Count();
                                        if (TotalScanCount > 0)
                                        {
                                            // Unlike the product-only path, the resource's type
                                            // was not checked before this lookup. Any non-deleted
                                            // resource for the id is accepted, and its type alone
                                            // picks the branch below.
                                            var QrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == itemQrCode && m.IsDeleted == false).FirstOrDefault();
                                            if (QrCodeResourceDetail != null && !string.IsNullOrEmpty(QrCodeResourceDetail._id))
                                            {
                                                // Any resource whose type is not "productqrcode",
                                                // ignoring case, goes to the variant branch. If its
                                                // target is not an attribute-value map entry, the
                                                // lookup there finds nothing and no row is added.
                                                if (QrCodeResourceDetail.TargetType.ToLower() == "productqrcode")
                                                {
                                                    // The article is matched by id alone, as in the
                                                    // product-only path. A missing article drops that QR
                                                    // code's scans from the report.
                                                    var objProductDetail = _articleProduct.AsQueryable().Where(m => m._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                    if (objProductDetail != null && !string.IsNullOrEmpty(objProductDetail._id))
                                                    {
                                                        string ArticleIcon = "";
                                                        // The earliest-created "articleimage" file owned by
                                                        // the article's company gives the image. The file
                                                        // type is compared case-sensitively here.
                                                        var FileDataObj = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objProductDetail.UserCompanyID && x.TargetID == objProductDetail._id && x.FileType == "articleimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                        if (FileDataObj != null && FileDataObj.Count > 0)
                                                        {
                                                            ArticleIcon = FileDataObj[0].FilePath;
                                                        }

                                                        // The rows in this path carry the article name and
                                                        // id, alongside the location values passed in.
                                                        LocationswiseModel objlocationswiseModel = new LocationswiseModel();
                                                        objlocationswiseModel.cityName = CityName;
                                                        objlocationswiseModel.CountryName = CountryName;
                                                        objlocationswiseModel.TotalScanCount = TotalScanCount;
                                                        objlocationswiseModel.ProductName = objProductDetail.ArticleName;
                                                        objlocationswiseModel.ProductID = objProductDetail._id;
                                                        objlocationswiseModel.QrcodeType = QrCodeResourceDetail.TargetType;
                                                        objlocationswiseModel.ProductImagepath = ArticleIcon;
                                                        Result.Add(objlocationswiseModel);
                                                    }
                                                }
                                                else
                                                {
                                                    // The variant is matched by id and not-deleted flag
                                                    // only. No product or company filter is applied to
                                                    // it.
                                                    var VariantDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                    if (VariantDetail != null && !string.IsNullOrEmpty(VariantDetail._id))
                                                    {
                                                        string ArticleIcon = "";
                                                        // The image lookup and its empty-string fallback
                                                        // match the other variant branches.
                                                        var FileDataObj = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == userCompanyID && x.TargetID == VariantDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                        if (FileDataObj != null && FileDataObj.Count > 0)
                                                        {
                                                            ArticleIcon = FileDataObj[0].FilePath;
                                                        }

                                                        LocationswiseModel objlocationswiseModel = new LocationswiseModel();
                                                        objlocationswiseModel.cityName = CityName;
                                                        objlocationswiseModel.CountryName = CountryName;
                                                        objlocationswiseModel.TotalScanCount = TotalScanCount;
                                                        objlocationswiseModel.ProductID = VariantDetail._id;
                                                        // The same contiguous-prefix naming applies. For
                                                        // example, only AttributeValue1 "Steel" gives
                                                        // "Steel", while values in 1 and 3 alone leave the
                                                        // name unassigned.
                                                        if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objlocationswiseModel.ProductName = VariantDetail.AttributeValue1;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4;
                                                        }
                                                        else if (!string.IsNullOrEmpty(VariantDetail.AttributeValue1) && !string.IsNullOrEmpty(VariantDetail.AttributeValue2) && !string.IsNullOrEmpty(VariantDetail.AttributeValue3) && !string.IsNullOrEmpty(VariantDetail.AttributeValue4) && !string.IsNullOrEmpty(VariantDetail.AttributeValue5))
                                                        {
                                                            objlocationswiseModel.ProductName = VariantDetail.AttributeValue1 + "/" + VariantDetail.AttributeValue2 + "/" + VariantDetail.AttributeValue3 + "/" + VariantDetail.AttributeValue4 + "/" + VariantDetail.AttributeValue5;
                                                        }
                                                        // Type and image complete the variant row before it
                                                        // is added.
                                                        objlocationswiseModel.QrcodeType = QrCodeResourceDetail.TargetType;
                                                        objlocationswiseModel.ProductImagepath = ArticleIcon;
                                                        Result.Add(objlocationswiseModel);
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
                // Rows are sorted by scan count, highest first. For example, counts 3, 12 and 7
                // come out as 12, 7, 3, and rows with equal counts keep their earlier relative
                // order.
                if (Result != null && Result.Count > 0)
                {
                    Result = Result.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception ex)
            {
                // Rows built before the exception are discarded, so callers never see a partial
                // report. The exception itself is not passed on.
                Result = new List<LocationswiseModel>();
            }
            // The returned list is never null. An empty list stands for no country given, no
            // matching scans, or a failure anywhere above.
            return Result;
        }
        #endregion

    }
}
