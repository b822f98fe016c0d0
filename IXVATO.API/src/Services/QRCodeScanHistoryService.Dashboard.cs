/*
 * Builds the scan-analytics dashboard for one owner's QR codes over a date range, from scan
 * history rows that are not deleted and not flagged as from the mobile app.
 * DashboardAnalyticsDetail fetches those scans once as a query sorted by scan time. From that
 * query it derives a per-day new versus returning series, country and device OS counts, and
 * top-PageCount rankings of QR codes by all scans and by scans saved to IXVATO. Each ranked code
 * is traced through its QR resource to the article, attribute mapping, personal code, vendor,
 * label or category behind it, and AddBestScanForQrCode and MergeBestScanEntry fold codes that
 * reach the same item into one summed entry. The results go into a QrCodeScanHistoryDto together
 * with bar and pie chart payloads; when nothing matches, or any step throws, an empty dto comes
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Configuration;

using Microsoft.Extensions.Options;
using IXVATO.API.Models;
using IXVATO.API.Entities;
using MongoDB.Driver;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {

       
        #region Dashboard

        /// <summary>
        /// Dashboard analytics details
        /// </summary>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="PageCount"></param>
        /// <param name="userCompanyID"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public QrCodeScanHistoryDto DashboardAnalyticsDetail(string StartDate, string EndDate, int PageCount, string userCompanyID, string userid)
        {
            // Starts as an empty dto, which is also what the caller gets when no scan matches the
            // filter below, since the filling branch is then skipped.
            QrCodeScanHistoryDto dto = new QrCodeScanHistoryDto();
            try
            {
                // Both strings go through Convert.ToDateTime, which parses with the current
                // culture; text it can't parse throws, and the catch at the end turns that into an
                // empty dto. A null string parses to DateTime.MinValue, and stepping one day back
                // from that for preDate throws as well, with the same result.
                DateTime startingDate = Convert.ToDateTime(StartDate);
                DateTime endingDate = Convert.ToDateTime(EndDate);
                // preDate and nextDate are midnight of the day before the start and of the day
                // after the end. The strict comparisons on ScanDate.Date in the queries therefore
                // keep every scan whose calendar day lies from the start day through the end day
                // inclusive: for start day D and end day E, scans on D-1 or E+1 are dropped and a
                // scan at any time on D or E is kept.
                DateTime preDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                DateTime nextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;

                IQueryable<QRCodeScanHistory> execUp;
                // A non-empty userid takes precedence over userCompanyID. Either way the value is
                // matched against ProductUserCompanyID, the owner of the scanned product, not the
                // user who scanned it. Both branches leave out deleted rows and rows flagged as
                // from the mobile app.
                if (!string.IsNullOrEmpty(userid))
                {
                    execUp = (from m in _qrCodeScan.AsQueryable()
                              where m.IsDeleted == false && m.ProductUserCompanyID == userid && m.IsMobileAPP == false && m.ScanDate.Date > preDate && m.ScanDate.Date < nextDate
                              select m);
                }
                else
                {
                    execUp = (from m in _qrCodeScan.AsQueryable()
                              where m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > preDate && m.ScanDate.Date < nextDate
                              select m);
                }
                // execUp stays a deferred MongoDB LINQ query rather than a list, so every Count,
                // Where or ToList on it below sends a fresh query to the collection, and each
                // dashboard section reads its own counts separately.
                execUp = execUp.AsQueryable().OrderBy(m => m.ScanDate);

                // The dashboard is filled only when at least one scan matches; otherwise the empty
                // dto from the top is returned unchanged.
                if (execUp != null && execUp.Count() > 0)
                {
                    // This total counts all matching scans in the range and is the same number the
                    // saved-to-IXVATO percentage further down divides by.
                    int totalScanCount = execUp.Count();
                    // Each list below becomes one section of the dto. They all start empty, so a
                    // section with nothing to show comes back as an empty list rather than null.
                    List<QrCodeScanHistoryTime> timeWiseScanList = new List<QrCodeScanHistoryTime>();
                    List<QrCodeScanHistoryCountry> countryWiseScanList = new List<QrCodeScanHistoryCountry>();
                    List<QrCodeScanHistoryBestScan> bestScanWiseList = new List<QrCodeScanHistoryBestScan>();
                    List<QrCodeScanHistoryBestScan> bestScanIxvatoWiseList = new List<QrCodeScanHistoryBestScan>();
                    List<QrCodeScanHistoryVendor> vendorWiseScanList = new List<QrCodeScanHistoryVendor>();
                    List<QrCodeScanHistoryVendor> labelAndVendorWiseScanList = new List<QrCodeScanHistoryVendor>();
                    List<QrCodeScanHistoryCountry> osWiseScanList = new List<QrCodeScanHistoryCountry>();
                    List<QrCodeScanHistoryScanCategory> categoryWiseScanList = new List<QrCodeScanHistoryScanCategory>();
                    // pielable and pie1 are filled together, one label and one count per device
                    // OS, so index i of one always matches index i of the other; the pie chart
                    // relies on that pairing.
                    List<string> pielable = new List<string>();
                    List<int> pie1 = new List<int>();

                    // The two series share their x values: each day adds one point to each, so
                    // both lists always have the same length and order.
                    QrCodeScanHistoryTime newVisitors = new QrCodeScanHistoryTime();
                    newVisitors.key = "New visitors";
                    newVisitors.color = "#5AC8F";
                    QrCodeScanHistoryTime returningVisitors = new QrCodeScanHistoryTime();
                    returningVisitors.key = "Returning visitors";
                    returningVisitors.color = "#348fe2";

                    // Walks every calendar day from the start day up to the end value, inclusive;
                    // a range from day D to day D+2 gives three iterations and so three points per
                    // series. endingDate keeps any time of day it was parsed with, and the loop
                    // condition compares each day against that exact moment.
                    for (DateTime day = startingDate.Date; endingDate.CompareTo(day) >= 0; day = day.AddDays(1))
                    {
                        DateTime dayStart = day.Date;
                        DateTime dayEnd = day.Date.AddDays(1);
                        // Narrows the already-ranged query to one day and pulls that day's rows
                        // into memory, one round trip per day of the range.
                        List<QRCodeScanHistory> dayScans = execUp.Where(m => m.ScanDate > dayStart && m.ScanDate < dayEnd).ToList();
                        // This groups the day's scans per QR code and counts them, every code of
                        // the day, before the visitor split.
                        var dayCodeCounts = dayScans.GroupBy(p => p.QrCodeID, p => p._id)
                                                    .Select(g => new { g.Key, Value = g.Count() })
                                                    .ToList();
                        // Days with scans get their counts split into new and returning, and days
                        // with none still get a zero point on both series, so each series has one
                        // point for every day with no gaps.
                        if (dayCodeCounts != null && dayCodeCounts.Count > 0)
                        {
                            // x is the day as Unix time in milliseconds. Subtracting the Unix
                            // epoch gives seconds, the integer part is kept and "000" is appended,
                            // so a day 86400 seconds after the epoch becomes "86400000". The day
                            // is used without time zone conversion, since Subtract ignores
                            // DateTimeKind.
                            string epochSeconds = day.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString();
                            if (!string.IsNullOrEmpty(epochSeconds))
                            {
                                QrCodeScanHistoryTimeValue newValue = new QrCodeScanHistoryTimeValue();
                                newValue.x = epochSeconds.Split('.').FirstOrDefault() + "000";
                                // A code scanned exactly once that day counts as one new visitor,
                                // so this y is the number of such codes, while the returning y
                                // below is the total scans of codes scanned more than once. A day
                                // where code A and code B are each scanned once and code C three
                                // times gives new 2 and returning 3.
                                newValue.y = dayCodeCounts.Where(m => m.Value == 1).Sum(x => x.Value);
                                newVisitors.values.Add(newValue);
                                QrCodeScanHistoryTimeValue returningValue = new QrCodeScanHistoryTimeValue();
                                returningValue.x = epochSeconds.Split('.').FirstOrDefault() + "000";
                                returningValue.y = dayCodeCounts.Where(m => m.Value > 1).Sum(x => x.Value);
                                returningVisitors.values.Add(returningValue);
                            }
                        }
                        else
                        {
                            string epochSeconds = day.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString();
                            if (!string.IsNullOrEmpty(epochSeconds))
                            {
                                QrCodeScanHistoryTimeValue newValue = new QrCodeScanHistoryTimeValue();
                                newValue.x = epochSeconds.Split('.').FirstOrDefault() + "000";
                                newValue.y = 0;
                                newVisitors.values.Add(newValue);
                                QrCodeScanHistoryTimeValue returningValue = new QrCodeScanHistoryTimeValue();
                                returningValue.x = epochSeconds.Split('.').FirstOrDefault() + "000";
                                returningValue.y = 0;
                                returningVisitors.values.Add(returningValue);
                            }
                        }
                        // When both parsed values are equal, time of day included, the loop runs
                        // only once. This block then adds a second point to each series for the
                        // previous day, after the day's own point, so a one-day range yields two
                        // points per series: the day first and the day before second.
                        if (startingDate == endingDate)
                        {
                            // The extra point's x is built in the same way as the day's own x but
                            // from the day before, so it lies 86400000 below it.
                            string previousSeconds = day.AddDays(-1).Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString();
                            if (dayCodeCounts != null && dayCodeCounts.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(previousSeconds))
                                {
                                    QrCodeScanHistoryTimeValue newValue = new QrCodeScanHistoryTimeValue();
                                    newValue.x = previousSeconds.Split('.').FirstOrDefault() + "000";
                                    // Here y sums the scans as for the day's own point.
                                    newValue.y = dayCodeCounts.Where(m => m.Value == 1).Sum(x => x.Value);
                                    newVisitors.values.Add(newValue);
                                    QrCodeScanHistoryTimeValue returningValue = new QrCodeScanHistoryTimeValue();
                                    returningValue.x = previousSeconds.Split('.').FirstOrDefault() + "000";
                                    returningValue.y = dayCodeCounts.Where(m => m.Value > 1).Sum(x => x.Value);
                                    returningVisitors.values.Add(returningValue);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(previousSeconds))
                                {
                                    QrCodeScanHistoryTimeValue newValue = new QrCodeScanHistoryTimeValue();
                                    newValue.x = previousSeconds.Split('.').FirstOrDefault() + "000";
                                    newValue.y = 0;
                                    newVisitors.values.Add(newValue);
                                    QrCodeScanHistoryTimeValue returningValue = new QrCodeScanHistoryTimeValue();
                                    returningValue.x = previousSeconds.Split('.').FirstOrDefault() + "000";
                                    returningValue.y = 0;
                                    returningVisitors.values.Add(returningValue);
                                }
                            }
                        }
                    }
                    // New visitors go first and returning visitors second, and TimeWiseScanList
                    // keeps that order.
                    timeWiseScanList.Add(newVisitors);
                    timeWiseScanList.Add(returningVisitors);

                    // Countries are fetched as plain strings and ranked in memory; rows without a
                    // country play no part in the country list.
                    List<string> allCountry = (from m in execUp
                                               where m.Country != null
                                               select m.Country).ToList();
                    // The PageCount busiest countries are kept, equal ones in first-seen order,
                    // as execUp is sorted by ScanDate.
                    List<string> countryItem = allCountry.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                    if (countryItem != null && countryItem.Count > 0)
                    {
                        foreach (var item in countryItem)
                        {
                            // Each kept country is then counted again with its own query; as both
                            // come from the same filtered scans, this count matches the size of
                            // that country's group in the ranking.
                            int CountryWisecount = (from m in execUp
                                                    where m.Country == item
                                                    select m).Count();
                            QrCodeScanHistoryCountry objcountry = new QrCodeScanHistoryCountry();
                            objcountry.Name = item;
                            objcountry.TotalScanCount = CountryWisecount;
                            countryWiseScanList.Add(objcountry);
                        }
                    }

                    // Ranks QR codes by how many of the range's scans each has and keeps the top
                    // PageCount. A PageCount of 0 leaves this empty, and with it the best-scan,
                    // vendor, label and category lists, which are all built from it.
                    var scanCounts = (from x in execUp
                                      group x by x.QrCodeID into g
                                      select new { QrCodeID = g.Key, TotalCount = g.Count() })
                                     .OrderByDescending(m => m.TotalCount)
                                     .Take(PageCount)
                                     .ToList();
                    if (scanCounts != null && scanCounts.Count() > 0)
                    {
                        foreach (var item in scanCounts)
                        {
                            // Each ranked code is resolved to the item behind it. Codes that lead
                            // to the same item end up as one entry with their counts added, so
                            // this list can be shorter than scanCounts.
                            AddBestScanForQrCode(bestScanWiseList, item.QrCodeID, item.TotalCount);
                        }
                    }

                    // This ranking uses only scans saved to IXVATO, so its top codes can differ from
                    // scanCounts.
                    var savedScanCounts = (from m in execUp
                                           where m.IsSavedToIXVATO == true
                                           group m by m.QrCodeID into g
                                           select new { QrCodeID = g.Key, TotalCount = g.Count() })
                                          .OrderByDescending(m => m.TotalCount)
                                          .Take(PageCount)
                                          .ToList();
                    if (savedScanCounts != null && savedScanCounts.Count > 0)
                    {
                        foreach (var item in savedScanCounts)
                        {
                            // Resolved and merged in the same way as the overall ranking, but into
                            // a list of its own that feeds BestScanWalletSavedWiseList and the
                            // second bar chart.
                            AddBestScanForQrCode(bestScanIxvatoWiseList, item.QrCodeID, item.TotalCount);
                        }
                    }

                    if (scanCounts != null && scanCounts.Count() > 0)
                    {
                        foreach (var item in scanCounts)
                        {
                            // Only codes whose QR resource is not deleted and names a vendor count
                            // here; a code without a vendor adds nothing to the vendor list.
                            var execup = (from m in _qrCodeResource.AsQueryable()
                                          where m._id == item.QrCodeID && m.VendorId != null && m.VendorId != "" && m.IsDeleted == false
                                          select m).FirstOrDefault();
                            if (execup != null && !string.IsNullOrEmpty(execup._id) && !string.IsNullOrEmpty(execup.VendorId))
                            {
                                var execvendor = (from m in _vendor.AsQueryable()
                                                  where m._id == execup.VendorId
                                                  select m).FirstOrDefault();
                                if (execvendor != null && !string.IsNullOrEmpty(execvendor._id))
                                {
                                    // The vendor's logo is the first non-deleted upload of file
                                    // type "vendor" that targets the vendor; when there is none,
                                    // LogoPath is an empty string.
                                    var execarticle = (from m in _fileUpload.AsQueryable()
                                                       where m.IsDeleted == false && m.TargetID == execvendor._id && m.FileType.ToLower() == "vendor"
                                                       select m).FirstOrDefault();
                                    QrCodeScanHistoryVendor objVendorScan = new QrCodeScanHistoryVendor();
                                    objVendorScan.VendorID = execvendor._id;
                                    objVendorScan.TotalVendorScanCount = item.TotalCount;
                                    // A deleted vendor keeps its place and its scans, but is shown
                                    // under the name "No Found" instead of its own.
                                    if (execvendor.IsDeleted == true)
                                    {
                                        objVendorScan.VendorName = "No Found";
                                    }
                                    else
                                    {
                                        objVendorScan.VendorName = execvendor.Name;
                                    }
                                    if (execarticle != null && !string.IsNullOrEmpty(execarticle._id))
                                    {
                                        objVendorScan.LogoPath = execarticle.FilePath;
                                    }
                                    else
                                    {
                                        objVendorScan.LogoPath = "";
                                    }
                                    // Keeps one entry per vendor: an earlier entry for the same
                                    // vendor is removed and its count added to the new one, which
                                    // then goes to the end of the list. Two top codes of one
                                    // vendor with 5 and 3 scans give one entry with 8.
                                    if (vendorWiseScanList != null && vendorWiseScanList.Count > 0)
                                    {
                                        var objvendor = vendorWiseScanList.Where(x => x.VendorID == execvendor._id).FirstOrDefault();
                                        if (objvendor != null)
                                        {
                                            int totalcountpre = vendorWiseScanList.Where(x => x.VendorID == execvendor._id).Sum(x => x.TotalVendorScanCount);
                                            vendorWiseScanList.RemoveAll(r => r.VendorID == execvendor._id);
                                            objVendorScan.TotalVendorScanCount = objVendorScan.TotalVendorScanCount + totalcountpre;
                                        }
                                    }
                                    vendorWiseScanList.Add(objVendorScan);
                                }
                            }
                        }
                    }

                    if (scanCounts != null && scanCounts.Count() > 0)
                    {
                        foreach (var item in scanCounts)
                        {
                            // The label ranking walks the same top codes again. For attribute
                            // codes it first replaces the mapping ID in TargetID with the article
                            // the mapping belongs to, so article and attribute codes both reach an
                            // article. That replacement changes only the fetched object, and
                            // nothing here writes it back.
                            var execup = (from m in _qrCodeResource.AsQueryable()
                                          where m.IsDeleted == false && m._id == item.QrCodeID
                                          select m).FirstOrDefault();
                            if (execup != null && !string.IsNullOrEmpty(execup._id))
                            {
                                // A resource with a null TargetType makes ToLower throw, which
                                // ends the whole method in the catch with an empty dto.
                                if (execup.TargetType.ToLower() == "articleqrcodeattributes" || execup.TargetType.ToLower() == "productqrcodeattributes")
                                {
                                    var execArticleAttrribute = (from m in _attributeValueMap.AsQueryable()
                                                                 where m._id == execup.TargetID
                                                                 select m).FirstOrDefault();
                                    if (execArticleAttrribute != null)
                                    {
                                        execup.TargetID = execArticleAttrribute.ArticleID;
                                    }
                                }
                                // The article is read here without a deleted filter, unlike the
                                // best-scan lookup, so a deleted article still lends its label to
                                // this ranking.
                                var execArticle = (from m in _articleProduct.AsQueryable()
                                                   where m._id == execup.TargetID
                                                   select m).FirstOrDefault();
                                if (execArticle != null && !string.IsNullOrEmpty(execArticle._id))
                                {
                                    // The label's logo is the first non-deleted upload of file
                                    // type "label" that targets the article's label; the label
                                    // record itself is read separately for its name.
                                    var execBrand = (from m in _fileUpload.AsQueryable()
                                                     where m.IsDeleted == false && m.TargetID == execArticle.LabelID && m.FileType.ToLower() == "label"
                                                     select m).FirstOrDefault();
                                    var execlabel = (from m in _label.AsQueryable()
                                                     where m._id == execArticle.LabelID
                                                     select m).FirstOrDefault();
                                    QrCodeScanHistoryVendor objLabelScan = new QrCodeScanHistoryVendor();
                                    objLabelScan.TotalVendorScanCount = item.TotalCount;
                                    objLabelScan.LabelID = execArticle.LabelID;
                                    if (execBrand != null && !string.IsNullOrEmpty(execBrand._id))
                                    {
                                        objLabelScan.LogoPath = execBrand.FilePath;
                                    }
                                    else
                                    {
                                        objLabelScan.LogoPath = "";
                                    }
                                    // Scans still count toward a label that is missing or deleted,
                                    // and the entry is then named "No Found".
                                    if (execlabel != null && !string.IsNullOrEmpty(execlabel._id) && execlabel.IsDeleted == false)
                                    {
                                        objLabelScan.LabelName = execlabel.Name;
                                    }
                                    else
                                    {
                                        objLabelScan.LabelName = "No Found";
                                    }
                                    // Entries are keyed by LabelID in the same way vendors are
                                    // keyed by VendorID: the count of an earlier entry with the
                                    // same label is added in and that entry is dropped. Articles
                                    // with no LabelID share the null key and so merge into one
                                    // entry.
                                    if (labelAndVendorWiseScanList.Count > 0)
                                    {
                                        var objBrand = labelAndVendorWiseScanList.Where(x => x.LabelID == execArticle.LabelID).FirstOrDefault();
                                        if (objBrand != null)
                                        {
                                            int totalcountpre = labelAndVendorWiseScanList.Where(x => x.LabelID == execArticle.LabelID).Sum(x => x.TotalVendorScanCount);
                                            labelAndVendorWiseScanList.RemoveAll(r => r.LabelID == execArticle.LabelID);
                                            objLabelScan.TotalVendorScanCount = objLabelScan.TotalVendorScanCount + totalcountpre;
                                        }
                                    }
                                    labelAndVendorWiseScanList.Add(objLabelScan);
                                }
                            }
                        }
                    }

                    // OS names are fetched as plain strings; rows without DeviceOS play no part in
                    // the OS list or the pie.
                    List<string> allOS = (from m in execUp
                                          where m.DeviceOS != null
                                          select m.DeviceOS).ToList();
                    List<string> ositem = allOS.Where(m => m != null).Distinct().ToList();
                    if (ositem != null && ositem.Count > 0)
                    {
                        foreach (var item in ositem)
                        {
                            QrCodeScanHistoryCountry objOS = new QrCodeScanHistoryCountry();
                            objOS.Name = item;
                            objOS.TotalScanCount = (from m in execUp
                                                    where m.DeviceOS.ToLower() == item.ToLower()
                                                    select m).Count();
                            osWiseScanList.Add(objOS);
                            pielable.Add(item);
                            pie1.Add(objOS.TotalScanCount);
                        }
                    }

                    // In the category ranking, personal codes take their category straight from
                    // the QR resource. Article and attribute codes go through the article, as in
                    // the label ranking, to the article's category.
                    if (scanCounts != null && scanCounts.Count() > 0)
                    {
                        foreach (var item in scanCounts)
                        {
                            var execup = (from m in _qrCodeResource.AsQueryable()
                                          where m._id == item.QrCodeID && m.IsDeleted == false
                                          select m).FirstOrDefault();
                            if (execup != null && !string.IsNullOrEmpty(execup._id))
                            {
                                if (execup.TargetType.ToLower() == "personalqrcode" || execup.TargetType.ToLower() == "personalqrcode")
                                {
                                    QrCodeScanHistoryScanCategory objcategory = new QrCodeScanHistoryScanCategory();
                                    // A personal code without a CategoryID is left out of the
                                    // category list altogether.
                                    if (!string.IsNullOrEmpty(execup.CategoryID))
                                    {
                                        objcategory.CategoryID = execup.CategoryID;
                                        if (execup.CategoryID != null && execup.CategoryID != "" && execup.CategoryDetail != null)
                                        {
                                            // The name comes from CategoryDetail on the resource
                                            // itself, with no lookup in _category; when no detail
                                            // is loaded, the name is an empty string.
                                            objcategory.CategoryName = execup.CategoryDetail.Name;
                                        }
                                        else
                                        {
                                            objcategory.CategoryName = "";
                                        }
                                        objcategory.TotalBestScanCount = item.TotalCount;
                                        // Uses the same merge rule as vendors and labels, keyed by
                                        // CategoryID, so personal and article codes that share a
                                        // category add up in one entry.
                                        if (categoryWiseScanList.Count > 0)
                                        {
                                            var objcategorydto = categoryWiseScanList.Where(x => x.CategoryID == execup.CategoryID).FirstOrDefault();
                                            if (objcategorydto != null)
                                            {
                                                int totalcountpre = categoryWiseScanList.Where(x => x.CategoryID == execup.CategoryID).Sum(x => x.TotalBestScanCount);
                                                categoryWiseScanList.RemoveAll(r => r.CategoryID == execup.CategoryID);
                                                objcategory.TotalBestScanCount = objcategory.TotalBestScanCount + totalcountpre;
                                            }
                                        }
                                        categoryWiseScanList.Add(objcategory);
                                    }
                                }
                                else
                                {
                                    if (execup.TargetType.ToLower() == "articleqrcodeattributes" || execup.TargetType.ToLower() == "productqrcodeattributes")
                                    {
                                        var execArticleAttrribute = (from m in _attributeValueMap.AsQueryable()
                                                                     where m._id == execup.TargetID
                                                                     select m).FirstOrDefault();
                                        if (execArticleAttrribute != null && !string.IsNullOrEmpty(execArticleAttrribute._id))
                                        {
                                            execup.TargetID = execArticleAttrribute.ArticleID;
                                        }
                                    }
                                    // As in the label ranking, the article is read regardless of
                                    // its deleted flag.
                                    var execArticle = (from m in _articleProduct.AsQueryable()
                                                       where m._id == execup.TargetID
                                                       select m).FirstOrDefault();
                                    // Articles without a CategoryID add nothing. A category that
                                    // is deleted or missing still gets its entry and its scans,
                                    // but with an empty name.
                                    if (execArticle != null && !string.IsNullOrEmpty(execArticle.CategoryID))
                                    {
                                        var execcategory = (from m in _category.AsQueryable()
                                                            where m.IsDeleted == false && m._id == execArticle.CategoryID
                                                            select m).FirstOrDefault();
                                        QrCodeScanHistoryScanCategory objcategory = new QrCodeScanHistoryScanCategory();
                                        objcategory.CategoryID = execArticle.CategoryID;
                                        objcategory.TotalBestScanCount = item.TotalCount;
                                        if (execcategory != null && !string.IsNullOrEmpty(execcategory._id))
                                        {
                                            objcategory.CategoryName = execcategory.Name;
                                        }
                                        else
                                        {
                                            objcategory.CategoryName = "";
                                        }
                                        if (categoryWiseScanList.Count > 0)
                                        {
                                            var objcategorydto = categoryWiseScanList.Where(x => x.CategoryID == execArticle.CategoryID).FirstOrDefault();
                                            if (objcategorydto != null)
                                            {
                                                int totalcountpre = categoryWiseScanList.Where(x => x.CategoryID == execArticle.CategoryID).Sum(x => x.TotalBestScanCount);
                                                categoryWiseScanList.RemoveAll(r => r.CategoryID == execArticle.CategoryID);
                                                objcategory.TotalBestScanCount = objcategory.TotalBestScanCount + totalcountpre;
                                            }
                                        }
                                        categoryWiseScanList.Add(objcategory);
                                    }
                                }
                            }
                        }
                    }

                    // Charts the ten highest entries of the merged best-scan list, whatever
                    // PageCount was. Labels and data come from the same ordered list, so the
                    // product name at index i belongs to the count at index i. With no entries,
                    // the chart object stays as constructed.
                    BestscannedBarchat objIxvato = new BestscannedBarchat();
                    if (bestScanWiseList.Count > 0)
                    {
                        var orderedList = bestScanWiseList.OrderByDescending(x => x.TotalBestScanCount).Take(10).ToList();
                        datasets objDa = new datasets();
                        objDa.backgroundColor = "#00ACAC";
                        objDa.borderColor = "#00ACAC";
                        objDa.borderWidth = 2;
                        objDa.color = "#fff";
                        objDa.label = "Best scanned";
                        objDa.data = orderedList.Select(x => x.TotalBestScanCount).ToList();
                        objIxvato.datasets.Add(objDa);
                        objIxvato.labels = orderedList.Select(x => x.ProductName).ToList();
                    }

                    BestscannedBarchat objWallety = new BestscannedBarchat();
                    if (bestScanIxvatoWiseList.Count > 0)
                    {
                        // This builds the same kind of top-ten chart from the saved-to-IXVATO
                        // ranking.
                        var orderedList = bestScanIxvatoWiseList.OrderByDescending(x => x.TotalBestScanCount).Take(10).ToList();
                        datasets objDa = new datasets();
                        objDa.backgroundColor = "#00ACAC";
                        objDa.borderColor = "#00ACAC";
                        objDa.borderWidth = 2;
                        objDa.color = "#fff";
                        objDa.label = "Best Wallety";
                        objDa.data = orderedList.Select(x => x.TotalBestScanCount).ToList();
                        objWallety.datasets.Add(objDa);
                        objWallety.labels = orderedList.Select(x => x.ProductName).ToList();
                    }

                    // The pie gets one dataset holding the per-OS counts, with two fixed colours.
                    // Labels and dataset are attached only when at least one OS was found; since
                    // pie1 and pielable grow together, the two checks always agree.
                    PipeBarchat pie = new PipeBarchat();
                    List<datasetsPipe> pdataset = new List<datasetsPipe>();
                    if (pie1.Count > 0)
                    {
                        datasetsPipe d = new datasetsPipe();
                        List<string> coloritem = new List<string>();
                        coloritem.Add("#5B8FF9");
                        coloritem.Add("#61DDAA");
                        List<string> boderitem = new List<string>();
                        boderitem.Add("#5B8FF9");
                        boderitem.Add("#61DDAA");
                        List<int> heighitem = new List<int>();
                        heighitem.Add(10);
                        List<int> widhitem = new List<int>();
                        widhitem.Add(10);
                        d.backgroundColor = coloritem;
                        d.borderColor = boderitem;
                        d.borderWidth = 2;
                        d.height = heighitem;
                        d.width = widhitem;
                        d.label = "My dataset";
                        d.data = pie1;
                        pdataset.Add(d);
                    }
                    if (pielable.Count > 0)
                    {
                        pie.labels = pielable;
                        pie.datasets = pdataset;
                    }
                    // The country, vendor, label and category lists are returned sorted by count,
                    // highest first. The best-scan lists are not re-sorted here and reach the dto
                    // in merge order.
                    if (countryWiseScanList != null && countryWiseScanList.Count > 0)
                    {
                        countryWiseScanList = countryWiseScanList.OrderByDescending(x => x.TotalScanCount).ToList();
                    }
                    if (vendorWiseScanList != null && vendorWiseScanList.Count > 0)
                    {
                        vendorWiseScanList = vendorWiseScanList.OrderByDescending(x => x.TotalVendorScanCount).ToList();
                    }
                    if (labelAndVendorWiseScanList != null && labelAndVendorWiseScanList.Count > 0)
                    {
                        labelAndVendorWiseScanList = labelAndVendorWiseScanList.OrderByDescending(x => x.TotalVendorScanCount).ToList();
                    }
                    if (categoryWiseScanList != null && categoryWiseScanList.Count > 0)
                    {
                        categoryWiseScanList = categoryWiseScanList.OrderByDescending(x => x.TotalBestScanCount).ToList();
                    }
                    // StartDate and EndDate are rebuilt as midnight of their day, so any time of
                    // day in the input is dropped from the returned range; the rebuilt text is
                    // parsed again with the current culture.
                    dto.StartDate = Convert.ToDateTime(startingDate.Year.ToString() + "/" + startingDate.Month.ToString() + "/" + startingDate.Day.ToString() + " 00:00:00");
                    dto.EndDate = Convert.ToDateTime(endingDate.Year.ToString() + "/" + endingDate.Month.ToString() + "/" + endingDate.Day.ToString() + " 00:00:00");
                    dto.TotalScanCount = totalScanCount;
                    // TotalScanCountPercent is always 0 on this path.
                    dto.TotalScanCountPercent = 0;
                    dto.TotalWalletSavedCout = (from m in execUp
                                                where m.IsSavedToIXVATO == true
                                                select m).Count();
                    // Integer percentage of scans saved to IXVATO, rounded down: 7 saved of 20
                    // gives 700 / 20 = 35, and 1 of 3 gives 33. The divisor re-runs the count,
                    // which is non-zero inside this branch.
                    dto.TotalWalletSavedCoutPercent = (dto.TotalWalletSavedCout * 100) / execUp.Count();
                    dto.TimeWiseScanList = timeWiseScanList;
                    dto.CountryWiseScanList = countryWiseScanList;
                    dto.BestScanWiseList = bestScanWiseList;
                    dto.BestScanWalletSavedWiseList = bestScanIxvatoWiseList;
                    dto.BestPerformLabelWiseList = labelAndVendorWiseScanList;
                    dto.BestPerformVendorWiseList = vendorWiseScanList;
                    dto.OSWiseScanList = osWiseScanList;
                    dto.CategoryWiseList = categoryWiseScanList;
                    dto.bestscannedBarchat = objIxvato;
                    dto.bestsaveIxvatoBarchat = objWallety;
                    dto.pipeBarchat = pie;
                }
            }
            catch (Exception)
            {
                // Any exception above, from date parsing to a lookup, is caught and replaced by an
                // empty dto, the same result as a range with no scans.
                dto = new QrCodeScanHistoryDto();
            }
            return dto;
        }

        /// <summary>
        /// Adds the scanned item behind a QR code to a best scan list
        /// </summary>
        /// <param name="bestScanList"></param>
        /// <param name="qrCodeID"></param>
        /// <param name="totalCount"></param>
        private void AddBestScanForQrCode(List<QrCodeScanHistoryBestScan> bestScanList, string qrCodeID, int totalCount)
        {
            // Looks up the non-deleted QR resource for the code and turns it into one best-scan
            // entry according to its TargetType. Articles and products are keyed by article ID
            // with an "articleimage" upload; attribute mappings are keyed by mapping ID, with a
            // name built from their values and an "attributevaluemappimage" upload; personal codes
            // take the linked resource's name. A missing resource or any other TargetType adds
            // nothing.
            var execup = (from m in _qrCodeResource.AsQueryable()
                          where m.IsDeleted == false && m._id == qrCodeID
                          select m).FirstOrDefault();
            if (execup == null || string.IsNullOrEmpty(execup._id))
            {
                return;
            }

            if (execup.TargetType.ToLower() == "articleqrcode" || execup.TargetType.ToLower() == "productqrcode")
            {
                // "articleqrcode" gives ProductType "Article" and "productqrcode" gives "Product";
                // both are looked up in the same article collection.
                string productType = execup.TargetType.ToLower() == "articleqrcode" ? "Article" : "Product";
                var execArticle = (from m in _articleProduct.AsQueryable()
                                   where m.IsDeleted == false && m._id == execup.TargetID
                                   select m).FirstOrDefault();
                // A deleted or missing article means the code adds no entry, so its scans count
                // toward no item in this list.
                if (execArticle != null && !string.IsNullOrEmpty(execArticle._id))
                {
                    var execarticle = (from m in _fileUpload.AsQueryable()
                                       where m.IsDeleted == false && m.TargetID == execArticle._id && m.FileType.ToLower() == "articleimage"
                                       select m).FirstOrDefault();
                    QrCodeScanHistoryBestScan objBestScanIXVATO = new QrCodeScanHistoryBestScan();
                    objBestScanIXVATO.ProductID = execArticle._id;
                    objBestScanIXVATO.ProductName = execArticle.ArticleName;
                    objBestScanIXVATO.ProductType = productType;
                    if (execarticle != null && !string.IsNullOrEmpty(execarticle._id))
                    {
                        objBestScanIXVATO.ImagePath = execarticle.FilePath;
                    }
                    else
                    {
                        objBestScanIXVATO.ImagePath = "";
                    }
                    objBestScanIXVATO.TotalBestScanCount = totalCount;
                    MergeBestScanEntry(bestScanList, objBestScanIXVATO);
                }
            }
            else if (execup.TargetType.ToLower() == "articleqrcodeattributes" || execup.TargetType.ToLower() == "productqrcodeattributes")
            {
                string productType = execup.TargetType.ToLower() == "articleqrcodeattributes" ? "ArticleAttribute" : "ProductAttribute";
                var execArticleAttrribute = (from m in _attributeValueMap.AsQueryable()
                                             where m._id == execup.TargetID
                                             select m).FirstOrDefault();
                if (execArticleAttrribute != null && !string.IsNullOrEmpty(execArticleAttrribute._id))
                {
                    // The mapping's ArticleID replaces TargetID on the fetched resource only, so
                    // the next query can check that the article exists and is not deleted. If no
                    // mapping is found, TargetID keeps the mapping ID, and the check below then
                    // skips the entry because the mapping is null.
                    execup.TargetID = execArticleAttrribute.ArticleID;
                }
                var execArticle = (from m in _articleProduct.AsQueryable()
                                   where m._id == execup.TargetID && m.IsDeleted == false
                                   select m).FirstOrDefault();
                // The entry needs both the mapping and a live article, but it is keyed on the
                // mapping ID, so different attribute variants of one article stay separate
                // entries.
                if (execArticleAttrribute != null && execArticle != null && !string.IsNullOrEmpty(execArticle._id))
                {
                    QrCodeScanHistoryBestScan objBestScanIXVATO = new QrCodeScanHistoryBestScan();
                    var execarticle = (from m in _fileUpload.AsQueryable()
                                       where m.IsDeleted == false && m.TargetID == execArticleAttrribute._id && m.FileType.ToLower() == "attributevaluemappimage"
                                       select m).FirstOrDefault();
                    objBestScanIXVATO.ProductID = execArticleAttrribute._id;
                    SetAttributeProductName(objBestScanIXVATO, execArticleAttrribute);
                    objBestScanIXVATO.ProductType = productType;
                    if (execarticle != null && !string.IsNullOrEmpty(execarticle._id))
                    {
                        objBestScanIXVATO.ImagePath = execarticle.FilePath;
                    }
                    else
                    {
                        objBestScanIXVATO.ImagePath = "";
                    }
                    objBestScanIXVATO.TotalBestScanCount = totalCount;
                    MergeBestScanEntry(bestScanList, objBestScanIXVATO);
                }
            }
            else if (execup.TargetType.ToLower() == "personalqrcode")
            {
                // A personal code's TargetID names another QR resource in the same collection.
                // That resource's Name becomes the product name, and the image path is set to an
                // empty string.
                var objpersonalQrCodeDetail = (from m in _qrCodeResource.AsQueryable()
                                               where m._id == execup.TargetID && m.IsDeleted == false
                                               select m).FirstOrDefault();
                if (objpersonalQrCodeDetail != null && !string.IsNullOrEmpty(objpersonalQrCodeDetail._id))
                {
                    QrCodeScanHistoryBestScan objBestScanIXVATO = new QrCodeScanHistoryBestScan();
                    objBestScanIXVATO.ProductID = objpersonalQrCodeDetail._id;
                    objBestScanIXVATO.ProductName = objpersonalQrCodeDetail.Name;
                    objBestScanIXVATO.TotalBestScanCount = totalCount;
                    objBestScanIXVATO.ProductType = "Personal";
                    objBestScanIXVATO.ImagePath = "";
                    MergeBestScanEntry(bestScanList, objBestScanIXVATO);
                }
            }
        }

        /// <summary>
        /// Joins the filled attribute values of a mapping into the product name
        /// </summary>
        /// <param name="objBestScanIXVATO"></param>
        /// <param name="execArticleAttrribute"></param>
        private static void SetAttributeProductName(QrCodeScanHistoryBestScan objBestScanIXVATO, AttributeValueMapping execArticleAttrribute)
        {
            // Builds the name only when the filled values form an unbroken run starting at
            // AttributeValue1, joining one to five values with "/"; "Red" and "XL" with the rest
            // empty give "Red/XL". If AttributeValue1 is empty, or a gap comes before a filled
            // value (for example values 1 and 3 filled with 2 empty), no branch matches and
            // ProductName is left as it was.
            if (!string.IsNullOrEmpty(execArticleAttrribute.AttributeValue1) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue2) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue3) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue4) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue5))
            {
                objBestScanIXVATO.ProductName = execArticleAttrribute.AttributeValue1;
            }
            else if (!string.IsNullOrEmpty(execArticleAttrribute.AttributeValue1) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue2) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue3) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue4) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue5))
            {
                objBestScanIXVATO.ProductName = execArticleAttrribute.AttributeValue1 + "/" + execArticleAttrribute.AttributeValue2;
            }
            else if (!string.IsNullOrEmpty(execArticleAttrribute.AttributeValue1) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue2) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue3) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue4) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue5))
            {
                objBestScanIXVATO.ProductName = execArticleAttrribute.AttributeValue1 + "/" + execArticleAttrribute.AttributeValue2 + "/" + execArticleAttrribute.AttributeValue3;
            }
            else if (!string.IsNullOrEmpty(execArticleAttrribute.AttributeValue1) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue2) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue3) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue4) && string.IsNullOrEmpty(execArticleAttrribute.AttributeValue5))
            {
                objBestScanIXVATO.ProductName = execArticleAttrribute.AttributeValue1 + "/" + execArticleAttrribute.AttributeValue2 + "/" + execArticleAttrribute.AttributeValue3 + "/" + execArticleAttrribute.AttributeValue4;
            }
            else if (!string.IsNullOrEmpty(execArticleAttrribute.AttributeValue1) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue2) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue3) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue4) && !string.IsNullOrEmpty(execArticleAttrribute.AttributeValue5))
            {
                objBestScanIXVATO.ProductName = execArticleAttrribute.AttributeValue1 + "/" + execArticleAttrribute.AttributeValue2 + "/" + execArticleAttrribute.AttributeValue3 + "/" + execArticleAttrribute.AttributeValue4 + "/" + execArticleAttrribute.AttributeValue5;
            }
        }

        /// <summary>
        /// Adds an entry to a best scan list, folding in the count of an earlier entry for the same product
        /// </summary>
        /// <param name="bestScanList"></param>
        /// <param name="objBestScanIXVATO"></param>
        private static void MergeBestScanEntry(List<QrCodeScanHistoryBestScan> bestScanList, QrCodeScanHistoryBestScan objBestScanIXVATO)
        {
            // Keeps at most one entry per ProductID: any earlier entries for the product are
            // summed into the new one and removed, and the new one is appended, so a merged
            // product moves to the end. An earlier count of 4 and a new count of 6 leave one entry
            // with 10. The new object is the one kept, so its name, type and image replace the
            // earlier entry's.
            if (bestScanList.Count > 0)
            {
                var objdto = bestScanList.Where(x => x.ProductID == objBestScanIXVATO.ProductID).FirstOrDefault();
                if (objdto != null)
                {
                    int totalcountpre = bestScanList.Where(x => x.ProductID == objBestScanIXVATO.ProductID).Sum(x => x.TotalBestScanCount);
                    bestScanList.RemoveAll(r => r.ProductID == objBestScanIXVATO.ProductID);
                    objBestScanIXVATO.TotalBestScanCount = objBestScanIXVATO.TotalBestScanCount + totalcountpre;
                }
            }
            bestScanList.Add(objBestScanIXVATO);
        }

        #endregion
    }
}
