/*
 * Turns a company's stored QR scan records into chart-ready report data for a range of calendar
 * days. One query selects the company's non-deleted, non-app scans in the date window. One of
 * three branches then picks which scans to count: those of one variant's QR resource, those whose
 * resource leads back to a product, or every scan by target type alone. Each branch runs the same
 * steps on its list: totals and saved share, a daily new-versus-returning series, country and
 * operating-system counts with pie data, and a vendor ranking. The locals declared at the top
 * collect the results, which are sorted and copied into the model at the end.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using static System.Net.WebRequestMethods;


namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Builds the scan analytics report for one company over an inclusive day range. With no
        /// ProductId it covers every product and variant QR scan of the company. With a ProductId
        /// alone it covers that product's own codes plus all its variants. With both ids it covers
        /// only the QR resource of that variant. PageCount caps the QR codes of one variant per
        /// day, the countries and the vendors. It does not cap the operating systems. Any exception
        /// returns an empty model, so callers cannot tell a failure from a range with no scans.
        /// </summary>
        public ProductScanningAnalyticReportModel GetProductScanningAnalyticReportDetailNew(string StartDate, string EndDate, int PageCount, string ProductId, string ProductVariantId, string userCompanyID)
        {
            // Created before the try, so the catch and the final return always have a model to
            // hand back.
            ProductScanningAnalyticReportModel productScanningAnalyticReportModel = new ProductScanningAnalyticReportModel();
            try
            {
                // Both strings are parsed with the current culture. An unparsable string throws
                // FormatException, and the catch turns that into an empty model. A null StartDate
                // parses to DateTime.MinValue, and subtracting a day from it just below throws,
                // with the same result. Any time of day in the strings is kept in sDate and eDate,
                // which matters for the sDate == eDate test inside the day loops.
                DateTime sDate = Convert.ToDateTime(StartDate);
                DateTime eDate = Convert.ToDateTime(EndDate);

                DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1);
                DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1);

                // Product fields keep these empty values when no ProductId is given or the product
                // is not found. Counts and lists keep their zero or empty values when the chosen
                // branch finds no scans.
                string ProductIdResult = "";
                string ProductName = "";
                string CategoryId = "";
                string CategoryName = "";
                string SubCategoryId = "";
                string SubCategoryName = "";
                string ProductImageUrl = "";
                List<AttributeValueMappingDto> productVariantCombinationList = new List<AttributeValueMappingDto>();
                // Integer counts. The percent is computed with integer division, so it is
                // truncated toward zero, never rounded.
                int TotalScanCount = 0;
                int TotalIXVATOWalletSavedCount = 0;
                int TotalIXVATOWalletSavedPercent = 0;
                // Holds either nothing or exactly two series, new visitors first and returning
                // visitors second. Both are added after a branch's day loop finishes.
                List<ProductReportHistoryTime> ProductTimeWiseScanList = new List<ProductReportHistoryTime>();
                List<ProductScanHistoryCountry> ProductCountryWiseScanList = new List<ProductScanHistoryCountry>();
                List<ProductOSScanHistory> ProductOSWiseScanList = new List<ProductOSScanHistory>();
                // Keeps whatever its constructor sets when no scan in the chosen set has a
                // DeviceOS, because labels and datasets are assigned only when at least one OS is
                // found.
                PipeBarchat pipeBarchat = new PipeBarchat();
                List<ProductVendorScanHistory> ProductPerformVendorWiseList = new List<ProductVendorScanHistory>();

                // Both series are created once and filled by the day loop of whichever branch
                // runs. Each day adds one point to each series, and a one-day range adds an extra
                // point. The key strings are the labels that reach the output.
                ProductReportHistoryTime newVisitor = new ProductReportHistoryTime();
                newVisitor.key = "New visitors";
                newVisitor.color = "#5AC8F";

                ProductReportHistoryTime retrunVisitor = new ProductReportHistoryTime();
                retrunVisitor.key = "Returning visitors";
                retrunVisitor.color = "#348fe2";

                // The bounds are exclusive on both ends. PreDate is the day before StartDate and
                // NextDate the day after EndDate, compared with the date of each scan, so the
                // query takes the scans of StartDate through EndDate. The per-day loops below
                // filter again by calendar day.
                var _qrCodeScanHistoryList = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                // Sorting by ScanDate makes every later in-memory grouping and Distinct follow
                // chronological first appearance, so countries with equal scans keep the order
                // in which they were first seen.
                _qrCodeScanHistoryList = _qrCodeScanHistoryList.OrderBy(m => m.ScanDate);
                // A ProductId with a ProductVariantId takes the variant branch, and a ProductId
                // alone takes the product branch. An unknown or deleted ProductId, or an article
                // that is not a product, enters neither branch. The report then carries only the
                // dates and empty data. With no ProductId, the company-wide branch at the bottom
                // runs.
                if (!string.IsNullOrEmpty(ProductId))
                {
                    var product = _articleProduct.Find(x => x.IsDeleted == false && x._id == ProductId && x.IsProduct == true).FirstOrDefault();
                    if (product != null && !string.IsNullOrEmpty(product._id))
                    {
                        ProductIdResult = product._id;
                        ProductName = product.ArticleName;
                        CategoryId = product.CategoryID;
                        // Categorydetail and SubCategoryDetail are dereferenced without a null
                        // test. If either is null, the NullReferenceException lands in the catch
                        // and the whole report comes back empty, dates included.
                        CategoryName = product.Categorydetail.Name;
                        SubCategoryId = product.SubCategoryID;
                        SubCategoryName = product.SubCategoryDetail.Name;

                        // The image is the earliest-created non-deleted articleimage upload of the
                        // product. FileType is lowercased before the comparison, so the type
                        // matches in any letter case. With no such upload, ProductImageUrl stays
                        // empty.
                        var articleFileUploadDetail = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == product._id && m.FileType.ToLower() == "articleimage");
                        var fileDetail = articleFileUploadDetail.OrderBy(x => x.CreatedDate).ToList();
                        if (fileDetail != null && fileDetail.Count > 0)
                        {
                            ProductImageUrl = fileDetail[0].FilePath;
                        }

                        // product._id was already tested non-empty above, so this test turns on
                        // ProductVariantId alone.
                        if (!string.IsNullOrEmpty(product._id) && !string.IsNullOrEmpty(ProductVariantId))
                        {
                            // The variant must belong to this product through ArticleID. If it
                            // does not, no variant details are returned. The QR resource lookup
                            // further down still runs, because it matches on ProductVariantId and
                            // the company and does not use this result.
                            var AttributeValueMappingList = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == ProductVariantId && x.ArticleID == product._id).FirstOrDefault();
                            if (AttributeValueMappingList != null && !string.IsNullOrEmpty(AttributeValueMappingList._id))
                            {
                                AttributeValueMappingDto variantDetailMapp = _mapper.Map<AttributeValueMappingDto>(AttributeValueMappingList);
                                if (variantDetailMapp != null && !string.IsNullOrEmpty(variantDetailMapp._id))
                                {
                                    // Unlike the product image, no ordering is applied here, so
                                    // whichever attributevaluemappimage upload the query yields
                                    // first is used.
                                    var fileUploadDetail1 = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == variantDetailMapp._id && m.FileType.ToLower() == "attributevaluemappimage");
                                    var fileDetail1 = fileUploadDetail1.FirstOrDefault();
                                    if (fileDetail1 != null && !string.IsNullOrEmpty(fileDetail1._id))
                                    {
                                        variantDetailMapp.AttributeImagePath = fileDetail1.FilePath;
                                    }
                                    // In the variant branch the list holds at most this one
                                    // variant.
                                    productVariantCombinationList.Add(variantDetailMapp);
                                }
                            }
                            // Only the first matching variant QR resource is used. Scans are tied
                            // to it through their QrCodeID equal to the resource's _id. If no
                            // resource matches, every count stays zero while the variant details
                            // are still returned.
                            var QrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.TargetID == ProductVariantId && x.TargetType.ToLower() == "productqrcodeattributes").FirstOrDefault();
                            if (QrCodeResourceDetail != null && !string.IsNullOrEmpty(QrCodeResourceDetail._id))
                            {
                                // ToList runs the company and date query with the extra QrCodeID
                                // filter and brings the rows into memory. Every later step in this
                                // branch works on this list, which keeps the ScanDate order.
                                var qrCodeScanHistoryDetail = _qrCodeScanHistoryList.Where(x => x.QrCodeID == QrCodeResourceDetail._id).ToList();
                                if (qrCodeScanHistoryDetail != null && qrCodeScanHistoryDetail.Count > 0)
                                {
                                    // The list is non-empty inside this block, so the division is
                                    // never by zero. Example: 3 scans of which 2 were saved gives
                                    // 2 * 100 / 3 = 66, not 67.
                                    TotalScanCount = qrCodeScanHistoryDetail.Count;
                                    TotalIXVATOWalletSavedCount = qrCodeScanHistoryDetail.Where(x => x.IsSavedToIXVATO == true).Count();
                                    TotalIXVATOWalletSavedPercent = (int)TotalIXVATOWalletSavedCount * 100 / qrCodeScanHistoryDetail.Count;

                                    // Walks each calendar day from the start day's midnight up to
                                    // and including the end day. eDate may carry a time of day,
                                    // and CompareTo keeps every midnight that is not later than
                                    // it, so the end day is always visited.
                                    for (DateTime date = sDate.Date; eDate.CompareTo(date) >= 0; date = date.AddDays(1))
                                    {
                                        // The day window is open at both ends: a scan must be
                                        // later than this midnight and earlier than the next. A
                                        // scan stamped exactly at midnight therefore adds to no
                                        // day's point, although it still counts in the totals
                                        // above.
                                        var myStartDate = date.Date;
                                        var myEndDate = date.Date.AddDays(1);

                                        var qrCodeScanList = qrCodeScanHistoryDetail.Where(m => m.ScanDate > myStartDate && m.ScanDate < myEndDate).ToList();

                                        // Groups the day's scans by QR code and counts each group.
                                        // Every scan here shares one QrCodeID, so there is at most
                                        // one group. Take(PageCount) keeps it for any positive
                                        // PageCount. A PageCount of zero or less empties the list,
                                        // and every day then gets zero points.
                                        var qrCodeScanList1 = qrCodeScanList
                                       .GroupBy(p => p.QrCodeID, p => p._id,
                                           (key, g) => new { qrCodeId = key, totalCount = g.Count() }).Take(PageCount).ToList();

                                        if (qrCodeScanList1 != null && qrCodeScanList1.Count > 0)
                                        {
                                            // Subtract works on raw ticks and ignores the Kind of
                                            // either value. The result is the seconds from the
                                            // Unix epoch to this day's midnight as stored, with no
                                            // time-zone conversion.
                                            TimeSpan tspan = date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                            var result = tspan.TotalSeconds.ToString();
                                            if (!string.IsNullOrEmpty(result))
                                            {
                                                ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                                // Splitting on '.' drops any fractional part of the
                                                // seconds text. Appending "000" turns seconds into
                                                // milliseconds as a string; for example, "86400"
                                                // becomes "86400000".
                                                V1.x = result.Split('.').FirstOrDefault() + "000";
                                                // New visitors are the codes scanned exactly once
                                                // that day, each adding 1. Returning visitors add up
                                                // all scans of codes scanned more than once. With
                                                // the single code here, a day is either new 1 and
                                                // returning 0, or new 0 and returning n for n scans.
                                                // Across several codes, code A once and code B three
                                                // times gives 1 and 3.
                                                V1.y = qrCodeScanList1.Where(m => m.totalCount == 1).Select(x => x.totalCount).Sum();
                                                newVisitor.values.Add(V1);

                                                ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                                V2.x = result.Split('.').FirstOrDefault() + "000";
                                                V2.y = qrCodeScanList1.Where(m => m.totalCount > 1).Select(x => x.totalCount).Sum();
                                                retrunVisitor.values.Add(V2);
                                            }
                                        }
                                        else
                                        {
                                            // On a day with no scans, both series still get a
                                            // point with y 0 at the day's timestamp. That keeps
                                            // one point per day of the range in each series.
                                            TimeSpan tspan = date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                            var result = tspan.TotalSeconds.ToString();
                                            if (!string.IsNullOrEmpty(result))
                                            {
                                                ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                                V1.x = result.Split('.').FirstOrDefault() + "000";
                                                V1.y = 0;
                                                newVisitor.values.Add(V1);

                                                ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                                V2.x = result.Split('.').FirstOrDefault() + "000";
                                                V2.y = 0;
                                                retrunVisitor.values.Add(V1);
                                            }
                                        }
                                        // True only when both parsed values are equal, including
                                        // any time of day. Strings naming the same day at
                                        // different times skip this block. For a one-day range, a
                                        // point for the previous day is appended after the day's
                                        // own point, carrying the same counts.
                                        if (sDate == eDate)
                                        {
                                            if (qrCodeScanList1 != null && qrCodeScanList1.Count > 0)
                                            {
                                                var previousDate = date.AddDays(-1);
                                                TimeSpan tspan = previousDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                                var result = tspan.TotalSeconds.ToString();
                                                if (!string.IsNullOrEmpty(result))
                                                {
                                                    ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                                    V1.x = result.Split('.').FirstOrDefault() + "000";
                                                    // Counting the once-scanned codes gives the same
                                                    // number as summing their counts of one at the day's
                                                    // own point.
                                                    V1.y = qrCodeScanList1.Where(m => m.totalCount == 1).Count();
                                                    newVisitor.values.Add(V1);

                                                    ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                                    V2.x = result.Split('.').FirstOrDefault() + "000";
                                                    V2.y = qrCodeScanList1.Where(m => m.totalCount > 1).Select(x => x.totalCount).Sum();
                                                    retrunVisitor.values.Add(V2);
                                                }
                                            }
                                            else
                                            {
                                                // The same one-day padding for a day without scans:
                                                // the previous day gets y 0 in both series.
                                                var previousDate = date.AddDays(-1);

                                                TimeSpan tspan = previousDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                                var result = tspan.TotalSeconds.ToString();
                                                if (!string.IsNullOrEmpty(result))
                                                {
                                                    ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                                    V1.x = result.Split('.').FirstOrDefault() + "000";
                                                    V1.y = 0;
                                                    newVisitor.values.Add(V1);

                                                    ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                                    V2.x = result.Split('.').FirstOrDefault() + "000";
                                                    V2.y = 0;
                                                    retrunVisitor.values.Add(V2);
                                                }
                                            }
                                        }
                                    }
                                    // Reached only when this variant's QR code had at least one
                                    // scan in range. Otherwise ProductTimeWiseScanList stays
                                    // empty.
                                    ProductTimeWiseScanList.Add(newVisitor);
                                    ProductTimeWiseScanList.Add(retrunVisitor);

                                    // Country names are grouped by exact, case-sensitive string
                                    // equality, so differently cased names form separate entries.
                                    // Take(PageCount) keeps the most scanned countries. The
                                    // recount in the loop equals each group's size because it
                                    // matches the same way.
                                    var Country = qrCodeScanHistoryDetail.Where(m => m.Country != null).Select(m => m.Country).ToList();
                                    var result5 = Country.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                                    if (result5 != null && result5.Count > 0)
                                    {
                                        foreach (var item in result5)
                                        {
                                            int TotalCount = qrCodeScanHistoryDetail.Where(m => m.Country == item).Count();
                                            ProductScanHistoryCountry productScanHistory = new ProductScanHistoryCountry();
                                            productScanHistory.Name = item;
                                            productScanHistory.TotalScanCount = TotalCount;
                                            ProductCountryWiseScanList.Add(productScanHistory);
                                        }
                                    }
                                    // Distinct keeps OS names in first-seen order and is
                                    // case-sensitive, while each count below matches
                                    // case-insensitively. So 2 scans from "Android" and 1 from
                                    // "android" give two entries, each with a count of 3. No
                                    // PageCount cap applies here.
                                    var DeviceOS = qrCodeScanHistoryDetail.Where(m => m.DeviceOS != null).Select(m => m.DeviceOS).ToList();
                                    var result6 = DeviceOS.Where(m => m != null).Select(m => m).Distinct().ToList();
                                    if (result6 != null && result6.Count > 0)
                                    {
                                        foreach (var item in result6)
                                        {
                                            ProductOSScanHistory productOSScanHistory = new ProductOSScanHistory();
                                            productOSScanHistory.Name = item;
                                            productOSScanHistory.TotalScanCount = qrCodeScanHistoryDetail.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == item.ToLower()).Count();
                                            ProductOSWiseScanList.Add(productOSScanHistory);
                                        }
                                    }
                                    // A single dataset whose data holds one count per OS name, in
                                    // the order of result6, so data[i] belongs to labels[i]. With
                                    // at least one name the data list is never empty, so the
                                    // dataset is always added.
                                    List<datasetsPipe> datasetsPipeList = new List<datasetsPipe>();
                                    if (result6 != null && result6.Count > 0)
                                    {
                                        datasetsPipe datasetsPipeDetail = new datasetsPipe();
                                        datasetsPipeDetail.backgroundColor = new List<string> { "#5B8FF9", "#61DDAA" };
                                        datasetsPipeDetail.borderColor = new List<string> { "#5B8FF9", "#61DDAA" };
                                        datasetsPipeDetail.borderWidth = 2;
                                        datasetsPipeDetail.height = new List<int> { 10 };
                                        datasetsPipeDetail.width = new List<int> { 10 };
                                        datasetsPipeDetail.label = "My dataset";
                                        datasetsPipeDetail.data = result6.Select(x => qrCodeScanHistoryDetail.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == x.ToLower()).Count()).ToList<int>();
                                        if (datasetsPipeDetail.data != null && datasetsPipeDetail.data.Count > 0)
                                        {
                                            datasetsPipeList.Add(datasetsPipeDetail);
                                        }
                                    }
                                    if (result6 != null && result6.Count > 0)
                                    {
                                        // The chart labels are the result6 list itself, the same
                                        // names used in ProductOSWiseScanList.
                                        pipeBarchat.labels = result6;
                                        pipeBarchat.datasets = datasetsPipeList;
                                    }
                                    // PageCount caps QR codes here, before the codes are merged by
                                    // vendor. Example with PageCount 2: codes A (5 scans, vendor
                                    // X), B (4, vendor Y) and C (3, vendor X) keep only A and B,
                                    // giving X = 5 and Y = 4. C's scans are not added to X. In the
                                    // variant branch there is only one code.
                                    var result7 = qrCodeScanHistoryDetail
                                   .GroupBy(x => x.QrCodeID)
                                   .Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() })
                                   .OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();

                                    if (result7 != null && result7.Count > 0)
                                    {
                                        foreach (var item in result7)
                                        {
                                            // One query per code. A code whose resource is deleted
                                            // or has no VendorId adds nothing to the vendor list.
                                            var VendorID = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m._id == item.QrCodeID).Select(m => m.VendorId).FirstOrDefault();
                                            if (!string.IsNullOrEmpty(VendorID))
                                            {
                                                // The vendor is looked up without an IsDeleted
                                                // filter. A deleted vendor still appears with its
                                                // scans, but under a fixed placeholder name instead
                                                // of its own.
                                                var vendorDetail = _vendor.AsQueryable().Where(m => m._id == VendorID).FirstOrDefault();
                                                if (vendorDetail != null && !string.IsNullOrEmpty(vendorDetail._id))
                                                {
                                                    // The logo is the first non-deleted upload of type
                                                    // vendor for that vendor. When none is found,
                                                    // LogoPath is an empty string.
                                                    var fileUploadDetail = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == vendorDetail._id && m.FileType.ToLower() == "vendor").FirstOrDefault();
                                                    ProductVendorScanHistory productVendorScanHistory = new ProductVendorScanHistory();
                                                    productVendorScanHistory.VendorID = vendorDetail._id;
                                                    if (vendorDetail.IsDeleted) productVendorScanHistory.VendorName = "No Found";
                                                    else productVendorScanHistory.VendorName = vendorDetail.Name;

                                                    if (fileUploadDetail != null)
                                                        productVendorScanHistory.LogoPath = fileUploadDetail.FilePath;
                                                    else productVendorScanHistory.LogoPath = "";

                                                    productVendorScanHistory.TotalVendorScanCount = item.TotalCount;

                                                    // Merges codes of the same vendor into one entry. An
                                                    // earlier entry's count is added to this code's
                                                    // count, the earlier entry is removed and the
                                                    // combined entry is appended. Because every add
                                                    // passes through this step, the list never holds two
                                                    // entries for one vendor. Example: X at 5 followed
                                                    // by another X code at 2 leaves a single X at 7, now
                                                    // at the end.
                                                    if (ProductPerformVendorWiseList != null && ProductPerformVendorWiseList.Count > 0)
                                                    {
                                                        var result2 = ProductPerformVendorWiseList.Where(x => x.VendorID == vendorDetail._id).FirstOrDefault();
                                                        if (result2 != null)
                                                        {
                                                            var TotalVendorScanCount = ProductPerformVendorWiseList.Where(x => x.VendorID == vendorDetail._id).Sum(x => x.TotalVendorScanCount);
                                                            var isremoved = ProductPerformVendorWiseList.RemoveAll(r => r.VendorID == vendorDetail._id);
                                                            productVendorScanHistory.TotalVendorScanCount = productVendorScanHistory.TotalVendorScanCount + TotalVendorScanCount;
                                                        }
                                                    }
                                                    // Appending moves a merged vendor to the end, which
                                                    // is why the list is sorted by count again before
                                                    // the model is filled.
                                                    ProductPerformVendorWiseList.Add(productVendorScanHistory);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In the product branch, every non-deleted variant of the product is
                            // returned. Each variant gets its first attributevaluemappimage upload
                            // as AttributeImagePath when one exists. This happens whether or not
                            // any scan is found.
                            var data = _attributeValueMap.Find(x => x.IsDeleted == false && x.ArticleID == product._id).ToList();
                            if (data != null && data.Count > 0)
                            {
                                var result = _mapper.Map<List<AttributeValueMappingDto>>(data);
                                foreach (var item in result)
                                {
                                    if (!string.IsNullOrEmpty(item._id))
                                    {
                                        var fileUploadDetail1 = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == item._id && m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();
                                        if (fileUploadDetail1 != null && !string.IsNullOrEmpty(fileUploadDetail1._id))
                                        {
                                            item.AttributeImagePath = fileUploadDetail1.FilePath;
                                        }
                                    }
                                }
                                productVariantCombinationList.AddRange(result);
                            }
                            // Brings every product or variant QR scan of the company in range into
                            // memory, with the scan's TargetType lowercased for the match. The
                            // loop below keeps only scans whose QR resource leads back to this
                            // product.
                            var result1 = _qrCodeScanHistoryList.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes").ToList();
                            if (result1 != null && result1.Count > 0)
                            {
                                List<QRCodeScanHistory> qrCodeScanHistoryDetail = new List<QRCodeScanHistory>();
                                foreach (var item in result1)
                                {
                                    // Runs one database query per scan. The query matches the
                                    // resource's TargetType in any case, but the checks below
                                    // compare it exactly with lowercase text. A resource stored
                                    // with other casing passes here and is then dropped.
                                    var qrCodeResDetail = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m._id == item.QrCodeID && (m.TargetType.ToLower() == "productqrcodeattributes" || m.TargetType.ToLower() == "productqrcode")).FirstOrDefault();
                                    if (qrCodeResDetail != null && !string.IsNullOrEmpty(qrCodeResDetail._id))
                                    {
                                        if (qrCodeResDetail.TargetType == "productqrcodeattributes")
                                        {
                                            // A variant resource counts only when the variant it
                                            // targets is non-deleted and belongs to this product.
                                            var qrCodeResAVMD = _attributeValueMap.AsQueryable().Where(m => m.IsDeleted == false && m._id == qrCodeResDetail.TargetID && m.ArticleID == product._id).FirstOrDefault();
                                            if (qrCodeResAVMD != null && !string.IsNullOrEmpty(qrCodeResAVMD._id))
                                            {
                                                qrCodeScanHistoryDetail.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            if (qrCodeResDetail.TargetType == "productqrcode" && !string.IsNullOrEmpty(qrCodeResDetail.TargetID))
                                            {
                                                // A product resource counts only when it targets the
                                                // requested ProductId, which equals product._id at
                                                // this point.
                                                if (qrCodeResDetail.TargetID == ProductId)
                                                {
                                                    qrCodeScanHistoryDetail.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }
                                // From here the steps match the variant branch. The difference is
                                // that the list can hold scans of many codes: the product's own
                                // codes and those of each variant.
                                if (qrCodeScanHistoryDetail != null && qrCodeScanHistoryDetail.Count > 0)
                                {
                                    // Example: 10 kept scans with 3 saved gives 3 * 100 / 10 = 30.
                                    TotalScanCount = qrCodeScanHistoryDetail.Count;
                                    TotalIXVATOWalletSavedCount = qrCodeScanHistoryDetail.Where(x => x.IsSavedToIXVATO == true).Count();
                                    TotalIXVATOWalletSavedPercent = (int)TotalIXVATOWalletSavedCount * 100 / qrCodeScanHistoryDetail.Count;

                                    // The same inclusive walk over calendar days as the variant
                                    // branch, with the same open-ended day window, so a scan
                                    // exactly at midnight counts only in the totals.
                                    for (DateTime date = sDate.Date; eDate.CompareTo(date) >= 0; date = date.AddDays(1))
                                    {
                                        var myStartDate = date.Date;
                                        var myEndDate = date.Date.AddDays(1);

                                        var qrCodeScanList = qrCodeScanHistoryDetail.Where(m => m.ScanDate > myStartDate && m.ScanDate < myEndDate).ToList();

                                        // The same once-versus-repeat split per day as in the
                                        // variant branch, over every code of the day.
                                        var qrCodeScanList1 = qrCodeScanList
                                       .GroupBy(p => p.QrCodeID, p => p._id,
                                           (key, g) => new { qrCodeId = key, totalCount = g.Count() }).ToList();

                                        if (qrCodeScanList1 != null && qrCodeScanList1.Count > 0)
                                        {
                                            // The timestamp text is built as in the variant
                                            // branch: whole seconds since the Unix epoch with
                                            // "000" appended. Each day with scans adds new = the
                                            // number of codes scanned once, and returning = all
                                            // scans of the other codes. Example: codes A (1 scan),
                                            // B (1) and C (4) give new 2 and returning 4.
                                            TimeSpan tspan = date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                            var result = tspan.TotalSeconds.ToString();
                                            if (!string.IsNullOrEmpty(result))
                                            {
                                                ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                                V1.x = result.Split('.').FirstOrDefault() + "000";
                                                V1.y = qrCodeScanList1.Where(m => m.totalCount == 1).Select(x => x.totalCount).Sum();
                                                newVisitor.values.Add(V1);

                                                ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                                V2.x = result.Split('.').FirstOrDefault() + "000";
                                                V2.y = qrCodeScanList1.Where(m => m.totalCount > 1).Select(x => x.totalCount).Sum();
                                                retrunVisitor.values.Add(V2);
                                            }
                                        }
                                        else
                                        {
                                            // A zero point for a day without scans, keeping one
                                            // point per day in each series.
                                            TimeSpan tspan = date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                            var result = tspan.TotalSeconds.ToString();
                                            if (!string.IsNullOrEmpty(result))
                                            {
                                                ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                                V1.x = result.Split('.').FirstOrDefault() + "000";
                                                V1.y = 0;
                                                newVisitor.values.Add(V1);

                                                ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                                V2.x = result.Split('.').FirstOrDefault() + "000";
                                                V2.y = 0;
                                                retrunVisitor.values.Add(V1);
                                            }
                                        }
                                        // One-day padding as in the variant branch. Here the
                                        // previous-day point sums the once-scanned codes, which
                                        // equals their count.
                                        if (sDate == eDate)
                                        {
                                            if (qrCodeScanList1 != null && qrCodeScanList1.Count > 0)
                                            {
                                                var previousDate = date.AddDays(-1);
                                                TimeSpan tspan = previousDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                                var result = tspan.TotalSeconds.ToString();
                                                if (!string.IsNullOrEmpty(result))
                                                {
                                                    ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                                    V1.x = result.Split('.').FirstOrDefault() + "000";
                                                    V1.y = qrCodeScanList1.Where(m => m.totalCount == 1).Select(x => x.totalCount).Sum();
                                                    newVisitor.values.Add(V1);

                                                    ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                                    V2.x = result.Split('.').FirstOrDefault() + "000";
                                                    V2.y = qrCodeScanList1.Where(m => m.totalCount > 1).Select(x => x.totalCount).Sum();
                                                    retrunVisitor.values.Add(V2);
                                                }
                                            }
                                            else
                                            {
                                                var previousDate = date.AddDays(-1);

                                                TimeSpan tspan = previousDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                                var result = tspan.TotalSeconds.ToString();
                                                if (!string.IsNullOrEmpty(result))
                                                {
                                                    ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                                    V1.x = result.Split('.').FirstOrDefault() + "000";
                                                    V1.y = 0;
                                                    newVisitor.values.Add(V1);

                                                    ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                                    V2.x = result.Split('.').FirstOrDefault() + "000";
                                                    V2.y = 0;
                                                    retrunVisitor.values.Add(V2);
                                                }
                                            }
                                        }
                                    }
                                    // Reached only when at least one scan was kept for this
                                    // product. Otherwise the list stays empty.
                                    ProductTimeWiseScanList.Add(newVisitor);
                                    ProductTimeWiseScanList.Add(retrunVisitor);

                                    // The top countries by scan count among the kept scans, capped
                                    // at PageCount and matched case-sensitively as in the variant
                                    // branch.
                                    var Country = qrCodeScanHistoryDetail.Where(m => m.Country != null).Select(m => m.Country).ToList();
                                    var result5 = Country.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                                    if (result5 != null && result5.Count > 0)
                                    {
                                        foreach (var item in result5)
                                        {
                                            int TotalCount = qrCodeScanHistoryDetail.Where(m => m.Country == item).Count();
                                            ProductScanHistoryCountry productScanHistory = new ProductScanHistoryCountry();
                                            productScanHistory.Name = item;
                                            productScanHistory.TotalScanCount = TotalCount;
                                            ProductCountryWiseScanList.Add(productScanHistory);
                                        }
                                    }
                                    // OS entries and pie data follow the variant branch's rules:
                                    // first-seen order, case-sensitive names, case-insensitive
                                    // counts and no cap.
                                    var DeviceOS = qrCodeScanHistoryDetail.Where(m => m.DeviceOS != null).Select(m => m.DeviceOS).ToList();
                                    var result6 = DeviceOS.Where(m => m != null).Select(m => m).Distinct().ToList();
                                    if (result6 != null && result6.Count > 0)
                                    {
                                        foreach (var item in result6)
                                        {
                                            ProductOSScanHistory productOSScanHistory = new ProductOSScanHistory();
                                            productOSScanHistory.Name = item;
                                            productOSScanHistory.TotalScanCount = qrCodeScanHistoryDetail.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == item.ToLower()).Count();
                                            ProductOSWiseScanList.Add(productOSScanHistory);
                                        }
                                    }
                                    List<datasetsPipe> datasetsPipeList = new List<datasetsPipe>();
                                    if (result6 != null && result6.Count > 0)
                                    {
                                        datasetsPipe datasetsPipeDetail = new datasetsPipe();
                                        datasetsPipeDetail.backgroundColor = new List<string> { "#5B8FF9", "#61DDAA" };
                                        datasetsPipeDetail.borderColor = new List<string> { "#5B8FF9", "#61DDAA" };
                                        datasetsPipeDetail.borderWidth = 2;
                                        datasetsPipeDetail.height = new List<int> { 10 };
                                        datasetsPipeDetail.width = new List<int> { 10 };
                                        datasetsPipeDetail.label = "My dataset";
                                        datasetsPipeDetail.data = result6.Select(x => qrCodeScanHistoryDetail.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == x.ToLower()).Count()).ToList<int>();
                                        if (datasetsPipeDetail.data != null && datasetsPipeDetail.data.Count > 0)
                                        {
                                            datasetsPipeList.Add(datasetsPipeDetail);
                                        }
                                    }
                                    if (result6 != null && result6.Count > 0)
                                    {
                                        pipeBarchat.labels = result6;
                                        pipeBarchat.datasets = datasetsPipeList;
                                    }
                                    // The top PageCount codes of the product by scans, resolved to
                                    // vendors and merged. Example with PageCount 3: the product's
                                    // own code with 6 scans and two variant codes with 4 and 2,
                                    // all under vendor X, give a single X with 12.
                                    var result7 = qrCodeScanHistoryDetail
                                   .GroupBy(x => x.QrCodeID)
                                   .Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() })
                                   .OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();

                                    if (result7 != null && result7.Count > 0)
                                    {
                                        foreach (var item in result7)
                                        {
                                            var VendorID = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m._id == item.QrCodeID).Select(m => m.VendorId).FirstOrDefault();
                                            if (!string.IsNullOrEmpty(VendorID))
                                            {
                                                var vendorDetail = _vendor.AsQueryable().Where(m => m._id == VendorID).FirstOrDefault();
                                                if (vendorDetail != null && !string.IsNullOrEmpty(vendorDetail._id))
                                                {
                                                    // A deleted vendor gets the placeholder name, as in
                                                    // the variant branch.
                                                    var fileUploadDetail = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == vendorDetail._id && m.FileType.ToLower() == "vendor").FirstOrDefault();
                                                    ProductVendorScanHistory productVendorScanHistory = new ProductVendorScanHistory();
                                                    productVendorScanHistory.VendorID = vendorDetail._id;
                                                    if (vendorDetail.IsDeleted) productVendorScanHistory.VendorName = "No Found";
                                                    else productVendorScanHistory.VendorName = vendorDetail.Name;

                                                    // Here the logo also needs a non-empty upload _id.
                                                    // Otherwise LogoPath is an empty string.
                                                    if (fileUploadDetail != null && !string.IsNullOrEmpty(fileUploadDetail._id))
                                                        productVendorScanHistory.LogoPath = fileUploadDetail.FilePath;
                                                    else productVendorScanHistory.LogoPath = "";

                                                    productVendorScanHistory.TotalVendorScanCount = item.TotalCount;

                                                    // Merges entries per vendor as in the variant
                                                    // branch, so each vendor appears once with the
                                                    // summed scans of its kept codes.
                                                    if (ProductPerformVendorWiseList != null && ProductPerformVendorWiseList.Count > 0)
                                                    {
                                                        var result2 = ProductPerformVendorWiseList.Where(x => x.VendorID == vendorDetail._id).FirstOrDefault();
                                                        if (result2 != null)
                                                        {
                                                            var TotalVendorScanCount = ProductPerformVendorWiseList.Where(x => x.VendorID == vendorDetail._id).Sum(x => x.TotalVendorScanCount);
                                                            var isremoved = ProductPerformVendorWiseList.RemoveAll(r => r.VendorID == vendorDetail._id);
                                                            productVendorScanHistory.TotalVendorScanCount = productVendorScanHistory.TotalVendorScanCount + TotalVendorScanCount;
                                                        }
                                                    }
                                                    ProductPerformVendorWiseList.Add(productVendorScanHistory);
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
                    // In the company branch, the scan's own TargetType alone decides inclusion,
                    // with no QR resource lookup. Scans count in the totals even when their
                    // resource is deleted or missing. Product fields stay empty and no variants
                    // are listed.
                    var result1 = _qrCodeScanHistoryList.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes").ToList();
                    if (result1 != null && result1.Count > 0)
                    {
                        // Example: 40 scans with 9 saved gives 9 * 100 / 40 = 22, truncated from
                        // 22.5.
                        TotalScanCount = result1.Count;
                        TotalIXVATOWalletSavedCount = result1.Where(x => x.IsSavedToIXVATO == true).Count();
                        TotalIXVATOWalletSavedPercent = (int)TotalIXVATOWalletSavedCount * 100 / result1.Count;

                        // The same per-day walk and open-ended day window as the other branches,
                        // here over every product and variant scan of the company in range.
                        for (DateTime date = sDate.Date; eDate.CompareTo(date) >= 0; date = date.AddDays(1))
                        {
                            var myStartDate = date.Date;
                            var myEndDate = date.Date.AddDays(1);

                            var qrCodeScanList = result1.Where(m => m.ScanDate > myStartDate && m.ScanDate < myEndDate).ToList();

                            // Per-day grouping by QR code, every code of the day counted.
                            var qrCodeScanList1 = qrCodeScanList
                           .GroupBy(p => p.QrCodeID, p => p._id,
                               (key, g) => new { qrCodeId = key, totalCount = g.Count() }).ToList();

                            if (qrCodeScanList1 != null && qrCodeScanList1.Count > 0)
                            {
                                // Example for a day where five codes are scanned once each and one
                                // code twice: new visitors get 5 and returning visitors get 2.
                                TimeSpan tspan = date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                var result = tspan.TotalSeconds.ToString();
                                if (!string.IsNullOrEmpty(result))
                                {
                                    ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                    V1.x = result.Split('.').FirstOrDefault() + "000";
                                    V1.y = qrCodeScanList1.Where(m => m.totalCount == 1).Select(x => x.totalCount).Sum();
                                    newVisitor.values.Add(V1);

                                    ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                    V2.x = result.Split('.').FirstOrDefault() + "000";
                                    V2.y = qrCodeScanList1.Where(m => m.totalCount > 1).Select(x => x.totalCount).Sum();
                                    retrunVisitor.values.Add(V2);
                                }
                            }
                            else
                            {
                                // A zero point in both series for a day without scans, keeping the
                                // series one point per day.
                                TimeSpan tspan = date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                var result = tspan.TotalSeconds.ToString();
                                if (!string.IsNullOrEmpty(result))
                                {
                                    ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                    V1.x = result.Split('.').FirstOrDefault() + "000";
                                    V1.y = 0;
                                    newVisitor.values.Add(V1);

                                    ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                    V2.x = result.Split('.').FirstOrDefault() + "000";
                                    V2.y = 0;
                                    retrunVisitor.values.Add(V1);
                                }
                            }
                            // For a one-day range, the previous day gets a copy of the day's
                            // counts, or zeros when the day had no scans.
                            if (sDate == eDate)
                            {
                                if (qrCodeScanList1 != null && qrCodeScanList1.Count > 0)
                                {
                                    var previousDate = date.AddDays(-1);
                                    TimeSpan tspan = previousDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                    var result = tspan.TotalSeconds.ToString();
                                    if (!string.IsNullOrEmpty(result))
                                    {
                                        ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                        V1.x = result.Split('.').FirstOrDefault() + "000";
                                        V1.y = qrCodeScanList1.Where(m => m.totalCount == 1).Select(x => x.totalCount).Sum();
                                        newVisitor.values.Add(V1);

                                        ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                        V2.x = result.Split('.').FirstOrDefault() + "000";
                                        V2.y = qrCodeScanList1.Where(m => m.totalCount > 1).Select(x => x.totalCount).Sum();
                                        retrunVisitor.values.Add(V2);
                                    }
                                }
                                else
                                {
                                    var previousDate = date.AddDays(-1);

                                    TimeSpan tspan = previousDate.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                    var result = tspan.TotalSeconds.ToString();
                                    if (!string.IsNullOrEmpty(result))
                                    {
                                        ProductReportHistoryTimeValue V1 = new ProductReportHistoryTimeValue();
                                        V1.x = result.Split('.').FirstOrDefault() + "000";
                                        V1.y = 0;
                                        newVisitor.values.Add(V1);

                                        ProductReportHistoryTimeValue V2 = new ProductReportHistoryTimeValue();
                                        V2.x = result.Split('.').FirstOrDefault() + "000";
                                        V2.y = 0;
                                        retrunVisitor.values.Add(V2);
                                    }
                                }
                            }
                        }
                        // Reached only when the company had at least one product or variant scan
                        // in range.
                        ProductTimeWiseScanList.Add(newVisitor);
                        ProductTimeWiseScanList.Add(retrunVisitor);

                        // Countries across the whole company, capped at PageCount and matched
                        // case-sensitively. Scans with a null Country are left out of this list
                        // but still count in TotalScanCount.
                        var Country = result1.Where(m => m.Country != null).Select(m => m.Country).ToList();
                        var result5 = Country.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                        if (result5 != null && result5.Count > 0)
                        {
                            foreach (var item in result5)
                            {
                                int TotalCount = result1.Where(m => m.Country == item).Count();
                                ProductScanHistoryCountry productScanHistory = new ProductScanHistoryCountry();
                                productScanHistory.Name = item;
                                productScanHistory.TotalScanCount = TotalCount;
                                ProductCountryWiseScanList.Add(productScanHistory);
                            }
                        }
                        // OS names across the whole company with no cap. As in the other branches,
                        // casing variants appear as separate names sharing one case-insensitive
                        // count.
                        var DeviceOS = result1.Where(m => m.DeviceOS != null).Select(m => m.DeviceOS).ToList();
                        var result6 = DeviceOS.Where(m => m != null).Select(m => m).Distinct().ToList();
                        if (result6 != null && result6.Count > 0)
                        {
                            foreach (var item in result6)
                            {
                                ProductOSScanHistory productOSScanHistory = new ProductOSScanHistory();
                                productOSScanHistory.Name = item;
                                productOSScanHistory.TotalScanCount = result1.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == item.ToLower()).Count();
                                ProductOSWiseScanList.Add(productOSScanHistory);
                            }
                        }
                        List<datasetsPipe> datasetsPipeList = new List<datasetsPipe>();
                        if (result6 != null && result6.Count > 0)
                        {
                            datasetsPipe datasetsPipeDetail = new datasetsPipe();
                            datasetsPipeDetail.backgroundColor = new List<string> { "#5B8FF9", "#61DDAA" };
                            datasetsPipeDetail.borderColor = new List<string> { "#5B8FF9", "#61DDAA" };
                            datasetsPipeDetail.borderWidth = 2;
                            datasetsPipeDetail.height = new List<int> { 10 };
                            datasetsPipeDetail.width = new List<int> { 10 };
                            datasetsPipeDetail.label = "My dataset";
                            datasetsPipeDetail.data = result6.Select(x => result1.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == x.ToLower()).Count()).ToList<int>();
                            if (datasetsPipeDetail.data != null && datasetsPipeDetail.data.Count > 0)
                            {
                                datasetsPipeList.Add(datasetsPipeDetail);
                            }
                        }
                        if (result6 != null && result6.Count > 0)
                        {
                            pipeBarchat.labels = result6;
                            pipeBarchat.datasets = datasetsPipeList;
                        }
                        // The top PageCount codes of the company by scans, merged per vendor. A
                        // code whose resource is deleted or lacks a VendorId is dropped from this
                        // ranking, though its scans stay in the totals.
                        var result7 = result1
                       .GroupBy(x => x.QrCodeID)
                       .Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() })
                       .OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();

                        if (result7 != null && result7.Count > 0)
                        {
                            foreach (var item in result7)
                            {
                                var VendorID = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m._id == item.QrCodeID).Select(m => m.VendorId).FirstOrDefault();
                                if (!string.IsNullOrEmpty(VendorID))
                                {
                                    var vendorDetail = _vendor.AsQueryable().Where(m => m._id == VendorID).FirstOrDefault();
                                    if (vendorDetail != null && !string.IsNullOrEmpty(vendorDetail._id))
                                    {
                                        // The vendor logo is the first non-deleted upload of type
                                        // vendor. It is used only when that upload has a non-empty
                                        // _id.
                                        var fileUploadDetail = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == vendorDetail._id && m.FileType.ToLower() == "vendor").FirstOrDefault();
                                        ProductVendorScanHistory productVendorScanHistory = new ProductVendorScanHistory();
                                        productVendorScanHistory.VendorID = vendorDetail._id;
                                        if (vendorDetail.IsDeleted) productVendorScanHistory.VendorName = "No Found";
                                        else productVendorScanHistory.VendorName = vendorDetail.Name;

                                        if (fileUploadDetail != null && !string.IsNullOrEmpty(fileUploadDetail._id))
                                            productVendorScanHistory.LogoPath = fileUploadDetail.FilePath;
                                        else productVendorScanHistory.LogoPath = "";

                                        // Starts from this code's count. The merge below adds any
                                        // earlier entry for the same vendor.
                                        productVendorScanHistory.TotalVendorScanCount = item.TotalCount;

                                        if (ProductPerformVendorWiseList != null && ProductPerformVendorWiseList.Count > 0)
                                        {
                                            var result2 = ProductPerformVendorWiseList.Where(x => x.VendorID == vendorDetail._id).FirstOrDefault();
                                            if (result2 != null)
                                            {
                                                var TotalVendorScanCount = ProductPerformVendorWiseList.Where(x => x.VendorID == vendorDetail._id).Sum(x => x.TotalVendorScanCount);
                                                var isremoved = ProductPerformVendorWiseList.RemoveAll(r => r.VendorID == vendorDetail._id);
                                                productVendorScanHistory.TotalVendorScanCount = productVendorScanHistory.TotalVendorScanCount + TotalVendorScanCount;
                                            }
                                        }
                                        ProductPerformVendorWiseList.Add(productVendorScanHistory);
                                    }
                                }
                            }
                        }
                    }
                }
                // The country list already runs from most to least scanned, and TotalScanCount
                // equals each group's size. OrderByDescending is stable, so this keeps that order,
                // ties included.
                if (ProductCountryWiseScanList != null && ProductCountryWiseScanList.Count > 0)
                {
                    ProductCountryWiseScanList = ProductCountryWiseScanList.OrderByDescending(x => x.TotalScanCount).ToList();
                }
                // Needed because merged vendors were appended at the end. The sort is stable, so
                // vendors with equal totals keep their list order.
                if (ProductPerformVendorWiseList != null && ProductPerformVendorWiseList.Count > 0)
                {
                    ProductPerformVendorWiseList = ProductPerformVendorWiseList.OrderByDescending(x => x.TotalVendorScanCount).ToList();
                }
                // Rebuilds each date at midnight by formatting year, month and day into text and
                // parsing it back with the current culture. Any time of day given in StartDate or
                // EndDate is dropped.
                productScanningAnalyticReportModel.StartDate = Convert.ToDateTime(sDate.Year + "/" + sDate.Month + "/" + sDate.Day + " 00:00:00");
                productScanningAnalyticReportModel.EndDate = Convert.ToDateTime(eDate.Year + "/" + eDate.Month + "/" + eDate.Day + " 00:00:00");
                // Copies the locals into the model. In the company branch, or when the product was
                // not found, the product fields hold their empty defaults.
                productScanningAnalyticReportModel.ProductId = ProductIdResult;
                productScanningAnalyticReportModel.ProductName = ProductName;
                productScanningAnalyticReportModel.CategoryId = CategoryId;
                productScanningAnalyticReportModel.CategoryName = CategoryName;
                productScanningAnalyticReportModel.SubCategoryId = SubCategoryId;
                productScanningAnalyticReportModel.SubCategoryName = SubCategoryName;
                productScanningAnalyticReportModel.ProductVariantCombinationList = productVariantCombinationList;
                productScanningAnalyticReportModel.TotalScanCount = TotalScanCount;
                productScanningAnalyticReportModel.TotalIXVATOWalletSavedCount = TotalIXVATOWalletSavedCount;
                productScanningAnalyticReportModel.TotalIXVATOWalletSavedPercent = TotalIXVATOWalletSavedPercent;
                productScanningAnalyticReportModel.ProductCountryWiseScanList = ProductCountryWiseScanList;
                productScanningAnalyticReportModel.ProductTimeWiseScanList = ProductTimeWiseScanList;
                productScanningAnalyticReportModel.ProductOSWiseScanList = ProductOSWiseScanList;
                productScanningAnalyticReportModel.pipeBarchat = pipeBarchat;
                productScanningAnalyticReportModel.ProductPerformVendorWiseList = ProductPerformVendorWiseList;
                productScanningAnalyticReportModel.ProductImageUrl = ProductImageUrl;
            }
            catch (Exception ex)
            {
                // Replaces any partly filled model with a fresh one, so no field set before the
                // failure reaches the caller.
                productScanningAnalyticReportModel = new ProductScanningAnalyticReportModel();
            }

            return productScanningAnalyticReportModel;
        }
    }
}
