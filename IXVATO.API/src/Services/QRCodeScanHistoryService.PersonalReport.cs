/*
 * Builds a scan analytics report for a company's personal QR codes over a range of whole days. One
 * query to _qrCodeScan loads the company's non-deleted, non-mobile-app scans in the range. The
 * method then takes one of two branches. If PersonalQrCodeId is given, the matching code resource
 * is looked up and only that code's scans are used. If it is not, it keeps every scan whose target
 * type is "personalqrcode" and whose code resource exists for the company. Both branches fill the
 * same local lists and counters: totals, a daily new/returning series, top countries, per-category
 * counts, per-OS counts and a chart dataset. These are sorted and copied into the model at the
 * end, and any exception replaces the model with a blank one.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// StartDate and EndDate are parsed with Convert.ToDateTime, so their accepted format
        /// follows the current culture. PageCount caps the country list, the codes used for
        /// category totals and, in the single-code branch, the daily groups. An unknown code or an
        /// empty range leaves zero counts and empty lists, but the start and end dates are still
        /// filled in.
        /// </summary>
        public PersonalQrCodeScanningAnalyticReportModel GetPersonalQrCodeScanningAnalyticReportDetailNew(string StartDate, string EndDate, int PageCount, string PersonalQrCodeId, string userCompanyID)
        {
            PersonalQrCodeScanningAnalyticReportModel personalQrCodeScanningAnalyticReportModel = new PersonalQrCodeScanningAnalyticReportModel();
            try
            {
                // myStartDate and myEndDate keep any time of day. They drive the daily loop, while
                // preDate and nextDate bound the database filter.
                DateTime myStartDate = Convert.ToDateTime(StartDate);
                DateTime myEndDate = Convert.ToDateTime(EndDate);
                // preDate is midnight of the day before the start. For a start on the 5th at
                // 14:00, preDate is the 4th at 00:00.
                DateTime preDate = Convert.ToDateTime(StartDate); preDate = preDate.Date; preDate = preDate.AddDays(-1); preDate = preDate.Date;
                // nextDate is midnight of the day after the end. For an end on the 7th, nextDate
                // is the 8th, so with the strict comparisons below, scans dated the 5th through
                // the 7th pass whatever their time of day.
                DateTime nextDate = Convert.ToDateTime(EndDate); nextDate = nextDate.Date; nextDate = nextDate.AddDays(1); nextDate = nextDate.Date;

                // These remain empty or zero unless a single code is found, or, for the totals,
                // unless the all-codes branch finds matching scans.
                string QrCodeId = ""; string QrCodeName = ""; string categoryId = ""; string categoryName = ""; string subCategoryId = ""; string subCategoryName = ""; string QrCodeType = ""; string QrCodeString = "";
                // The saved percentage is a whole number, because it is derived below with integer
                // division.
                int TotalScanCount = 0; int TotalIXVATOWalletSavedCount = 0; int TotalIXVATOWalletSavedPercent = 0;

                List<PersonaQrCodeReportHistoryTime> PersonalQrCodeTimeWiseScanList = new List<PersonaQrCodeReportHistoryTime>(); List<PersonalQrCodeScanHistoryCountry> PersonalQrCodeCountryWiseScanList = new List<PersonalQrCodeScanHistoryCountry>(); List<PersonalQrCodeOSScanHistory> PersonalOSWiseScanList = new List<PersonalQrCodeOSScanHistory>(); PipeBarchat pipeBarchat = new PipeBarchat(); List<string> labels = new List<string>(); List<int> data = new List<int>(); List<QrCodeScanHistoryScanCategory> PersonalQrCodeCategoryWiseScanList = new List<QrCodeScanHistoryScanCategory>();

                // These two series are shared by both branches. Each day with scans appends one
                // point to each, and the pair is added to the time list once the loop ends.
                PersonaQrCodeReportHistoryTime personalWise = new PersonaQrCodeReportHistoryTime(); personalWise.key = "New visitors"; personalWise.color = "#5AC8F";
                PersonaQrCodeReportHistoryTime familyWise = new PersonaQrCodeReportHistoryTime(); familyWise.key = "Returning visitors"; familyWise.color = "#348fe2";
                // Records are filtered on the scan's ProductUserCompanyID, not on the code
                // resource. Comparing ScanDate.Date against the two midnights keeps whole days
                // only.
                IQueryable<QRCodeScanHistory> getScanHistoryInfo = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.IsMobileAPP == false && m.ProductUserCompanyID == userCompanyID && m.ScanDate.Date > preDate && m.ScanDate.Date < nextDate);

                // Sorting by ScanDate makes every list built from this query follow scan order.
                // The country tie-breaking below relies on that order.
                getScanHistoryInfo = getScanHistoryInfo.AsQueryable().OrderBy(m => m.ScanDate);
                // Count() runs a separate count on the server before any branch materializes data.
                // With no scans, every section is skipped and only the dates reach the model.
                if (getScanHistoryInfo != null && getScanHistoryInfo.Count() > 0)
                {
                    #region PersonalQRCode
                    // A non-empty PersonalQrCodeId selects the single-code report. Otherwise the
                    // all-codes report below runs.
                    if (!string.IsNullOrEmpty(PersonalQrCodeId))
                    {
                        // The code must belong to the caller's company, be non-deleted, not be a
                        // mobile-app code and not have a static category. If it fails any test,
                        // the report stays empty even when scans for it exist.
                        var PersonalQrCodeDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x._id == PersonalQrCodeId && x.IsMobileApp == false && x.IsCategoryStatic == false).FirstOrDefault();
                        if (PersonalQrCodeDetail != null && !string.IsNullOrEmpty(PersonalQrCodeDetail._id))
                        {
                            QrCodeId = PersonalQrCodeDetail._id;
                            QrCodeName = PersonalQrCodeDetail.Name;
                            #region Category Detail
                            // The category ID is reported only when its detail is loaded too. An
                            // ID without detail leaves both category fields empty.
                            if (!string.IsNullOrEmpty(PersonalQrCodeDetail.CategoryID))
                            {
                                if (PersonalQrCodeDetail.CategoryDetail != null)
                                {
                                    categoryId = PersonalQrCodeDetail.CategoryID;
                                    if (!string.IsNullOrEmpty(PersonalQrCodeDetail.CategoryDetail.Name))
                                    {
                                        categoryName = PersonalQrCodeDetail.CategoryDetail.Name;
                                    }
                                }
                            }
                            #endregion

                            #region Sub Category Detail
                            // The sub-category follows the same rule: no ID is reported without
                            // its loaded detail.
                            if (!string.IsNullOrEmpty(PersonalQrCodeDetail.SubCategoryID))
                            {
                                if (PersonalQrCodeDetail.SubCategoryDetail != null)
                                {
                                    subCategoryId = PersonalQrCodeDetail.SubCategoryID;
                                    if (!string.IsNullOrEmpty(PersonalQrCodeDetail.SubCategoryDetail.Name))
                                    {
                                        subCategoryName = PersonalQrCodeDetail.SubCategoryDetail.Name;
                                    }
                                }
                            }
                            #endregion
                            QrCodeType = PersonalQrCodeDetail.QrCodeType;
                            QrCodeString = PersonalQrCodeDetail.CodeString;

                            // This narrows the ordered query to the chosen code and materializes
                            // it. Every later section of this branch works on this in-memory list.
                            var scanHistoryDetail = getScanHistoryInfo.Where(x => x.QrCodeID == PersonalQrCodeDetail._id).ToList();
                            if (scanHistoryDetail != null && scanHistoryDetail.Count > 0)
                            {
                                // Count is above zero here, so the percentage below never divides
                                // by zero.
                                TotalScanCount = scanHistoryDetail.Count();
                                TotalIXVATOWalletSavedCount = scanHistoryDetail.Where(x => x.IsSavedToIXVATO == true).Count();
                                // Integer division truncates. With 3 saved of 7 scans, 300 / 7
                                // gives 42.
                                TotalIXVATOWalletSavedPercent = (TotalIXVATOWalletSavedCount * 100)/ scanHistoryDetail.Count();


                                #region Time wise
                                // One step per calendar day, starting at midnight of the start
                                // day. The loop runs while the day's midnight is not later than
                                // myEndDate, so an end given at 00:00 of the 7th still includes
                                // the 7th.
                                for (DateTime date = myStartDate.Date; myEndDate.CompareTo(date) >= 0; date = date.AddDays(1))
                                {
                                    DateTime startDate = date.Date;
                                    // endDate is the next midnight. Together with startDate it
                                    // forms the day's bucket.
                                    DateTime endDate = date.Date; endDate = endDate.AddDays(1); endDate = endDate.Date;

                                    // Both bounds are strict, so a scan stamped exactly at
                                    // midnight falls into no daily bucket, though it still counts
                                    // in the totals.
                                    var historyDetail = scanHistoryDetail.Where(m => m.ScanDate > startDate && m.ScanDate < endDate).ToList();
                                    // Here all scans share one QrCodeID, so there is at most one
                                    // group per day. A PageCount of zero or less empties it, and
                                    // every day is then skipped.
                                    var pid = historyDetail.GroupBy(p => p.QrCodeID, p => p._id, (key, g) => new { QrCodeID = key, TotalCount = g.Count() }).Take(PageCount).ToList();

                                    // Days without scans add no point, so the series has gaps
                                    // instead of zero values.
                                    if (pid != null && pid.Count > 0)
                                    {
                                        // This is the number of seconds from the Unix epoch to the
                                        // day's midnight. Subtract ignores DateTimeKind, so the
                                        // local date is treated as UTC.
                                        TimeSpan timeSpan = date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                        string scanHistoryDate = timeSpan.TotalSeconds.ToString();
                                        if (!string.IsNullOrEmpty(scanHistoryDate))
                                        {
                                            PersonalQrCodeReportHistoryTimeValue personalWiseValue = new PersonalQrCodeReportHistoryTimeValue();
                                            // The fractional part is cut at '.', and "000" turns
                                            // seconds into a millisecond string. One day after the
                                            // epoch gives "86400" and then "86400000".
                                            personalWiseValue.x = scanHistoryDate.Split('.').FirstOrDefault() + "000";
                                            // A code scanned once that day counts as one new
                                            // visitor. Here y is 1 or 0.
                                            personalWiseValue.y = pid.Where(m => m.TotalCount == 1).Select(x => x.TotalCount).Sum();
                                            personalWise.values.Add(personalWiseValue);

                                            PersonalQrCodeReportHistoryTimeValue familyWiseValue = new PersonalQrCodeReportHistoryTimeValue();
                                            familyWiseValue.x = scanHistoryDate.Split('.').FirstOrDefault() + "000";
                                            // A code scanned more than once that day puts its
                                            // whole count into the returning series. Four scans
                                            // give returning 4 and new 0.
                                            familyWiseValue.y = pid.Where(m => m.TotalCount > 1).Select(x => x.TotalCount).Sum();
                                            familyWise.values.Add(familyWiseValue);
                                        }
                                    }
                                }
                                // The pair is added even when no day had a point, so the list then
                                // holds two series with empty values.
                                PersonalQrCodeTimeWiseScanList.Add(personalWise);
                                PersonalQrCodeTimeWiseScanList.Add(familyWise);

                                #endregion

                                #region Country Wise
                                // Only scans with a country take part, so the country totals can
                                // add up to less than TotalScanCount.
                                var countries = scanHistoryDetail.Where(m => m.Country != null).Select(m => m.Country).ToList();
                                // The PageCount busiest countries are kept, equal ones in scan-date
                                // order. Country names are compared case-sensitively.
                                var distinctCountries = countries.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                                if (distinctCountries != null && distinctCountries.Count > 0)
                                {
                                    foreach (var item in distinctCountries)
                                    {
                                        // The count uses the same exact, case-sensitive match as
                                        // the grouping, so it equals that group's size.
                                        var scanHistoryCount = scanHistoryDetail.Where(m => m.Country == item).Count();

                                        PersonalQrCodeScanHistoryCountry personalQrCodeScanHistoryCountry = new PersonalQrCodeScanHistoryCountry();
                                        personalQrCodeScanHistoryCountry.Name = item;
                                        personalQrCodeScanHistoryCountry.TotalScanCount = scanHistoryCount;
                                        PersonalQrCodeCountryWiseScanList.Add(personalQrCodeScanHistoryCountry);
                                    }
                                }
                                #endregion

                                #region Category Wise
                                // With a single code this yields one group holding all of its
                                // scans.
                                var mostPopulatedCategory = scanHistoryDetail.GroupBy(x => x.QrCodeID).Select(g => (new { QrCodeID = g.Key, TotalCount = g.Count() })).OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                                if (mostPopulatedCategory != null && mostPopulatedCategory.Count > 0)
                                {
                                    foreach (var item in mostPopulatedCategory)
                                    {
                                        // This lookup filters only on ID and deletion, not on
                                        // company. It runs one query per code.
                                        var qrCodeResourceInfo = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();
                                        if (qrCodeResourceInfo != null && !string.IsNullOrEmpty(qrCodeResourceInfo._id))
                                        {
                                            // TargetType is lowercased before comparing. A null
                                            // TargetType throws here, and the catch then returns a
                                            // blank report.
                                            if (qrCodeResourceInfo.TargetType.ToLower() == "personalqrcode" || qrCodeResourceInfo.TargetType.ToLower() == "personalqrcode")
                                            {
                                                // Most Populated By Category
                                                QrCodeScanHistoryScanCategory qrCodeScanHistoryScanCategory2 = new QrCodeScanHistoryScanCategory();
                                                // Codes without a category are left out of the
                                                // category list entirely.
                                                if (!string.IsNullOrEmpty(qrCodeResourceInfo.CategoryID))
                                                {
                                                    qrCodeScanHistoryScanCategory2.CategoryID = qrCodeResourceInfo.CategoryID;

                                                    if (qrCodeResourceInfo.CategoryID != null && qrCodeResourceInfo.CategoryID != "" && qrCodeResourceInfo.CategoryDetail != null)
                                                        qrCodeScanHistoryScanCategory2.CategoryName = qrCodeResourceInfo.CategoryDetail.Name;
                                                    else
                                                        qrCodeScanHistoryScanCategory2.CategoryName = "";

                                                    qrCodeScanHistoryScanCategory2.TotalBestScanCount = item.TotalCount;

                                                    // Entries are merged by CategoryID, so the list
                                                    // holds at most one entry per category.
                                                    if (PersonalQrCodeCategoryWiseScanList != null && PersonalQrCodeCategoryWiseScanList.Count > 0)
                                                    {
                                                        var categoryMatched = PersonalQrCodeCategoryWiseScanList.Where(x => x.CategoryID == qrCodeResourceInfo.CategoryID).FirstOrDefault();
                                                        if (categoryMatched != null)
                                                        {
                                                            // Any existing total for the category is summed and
                                                            // removed, then added to this code's count. Code A
                                                            // with 5 scans and code B with 3, both in category
                                                            // X, leave one X entry with 8. The name comes from
                                                            // the last code processed.
                                                            var temp = PersonalQrCodeCategoryWiseScanList.Where(x => x.CategoryID == qrCodeResourceInfo.CategoryID).Sum(x => x.TotalBestScanCount);
                                                            int deletedRecord = PersonalQrCodeCategoryWiseScanList.RemoveAll(r => r.CategoryID == qrCodeResourceInfo.CategoryID);
                                                            qrCodeScanHistoryScanCategory2.TotalBestScanCount = qrCodeScanHistoryScanCategory2.TotalBestScanCount + temp;

                                                        }

                                                    }

                                                    // The new entry replaces any removed one. It is
                                                    // appended at the end, and the final sort restores
                                                    // count order.
                                                    PersonalQrCodeCategoryWiseScanList.Add(qrCodeScanHistoryScanCategory2);
                                                }

                                            }
                                        }
                                    }
                                }
                                #endregion

                                #region OS Wise
                                // Scans without an OS are skipped and do not count toward any OS
                                // entry.
                                var operatingSystems = scanHistoryDetail.Where(m => m.DeviceOS != null).Select(m => m.DeviceOS).ToList();
                                // Distinct is case-sensitive, but each count below ignores case.
                                // For example, "iOS" and "ios" appear as two entries, and each
                                // carries the combined total.
                                var distinctOS = operatingSystems.Distinct().Where(m => m != null).ToList();
                                if (distinctOS != null && distinctOS.Count > 0)
                                {
                                    foreach (var item in distinctOS)
                                    {
                                        PersonalQrCodeOSScanHistory personalQrCodeOSScanHistory = new PersonalQrCodeOSScanHistory();
                                        personalQrCodeOSScanHistory.Name = item;
                                        // The inner null check keeps ToLower from throwing on
                                        // scans that have no OS.
                                        personalQrCodeOSScanHistory.TotalScanCount = scanHistoryDetail.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == item.ToLower()).Count();
                                        PersonalOSWiseScanList.Add(personalQrCodeOSScanHistory);

                                        // labels and data are filled in step, so index i of each
                                        // describes the same OS.
                                        labels.Add(item);
                                        data.Add(personalQrCodeOSScanHistory.TotalScanCount);
                                    }
                                }
                                List<datasetsPipe> pipelist = new List<datasetsPipe>();
                                // A single dataset holds every OS count. It is built only when at
                                // least one OS was seen.
                                if (data.Count > 0)
                                {
                                    datasetsPipe datasets = new datasetsPipe();
                                    // Two fixed colours are given whatever the number of OS
                                    // entries.
                                    List<string> backgroundColor = new List<string>(); backgroundColor.Add("#5B8FF9"); backgroundColor.Add("#61DDAA");
                                    List<string> borderColor = new List<string>(); borderColor.Add("#5B8FF9"); borderColor.Add("#61DDAA");
                                    List<int> height = new List<int>(); height.Add(10);
                                    List<int> width = new List<int>(); width.Add(10);
                                    datasets.backgroundColor = backgroundColor;
                                    datasets.borderColor = borderColor;
                                    datasets.borderWidth = 2;
                                    datasets.height = height;
                                    datasets.width = width;
                                    datasets.label = "My dataset";
                                    // The dataset shares the data list itself rather than a copy
                                    // of it.
                                    datasets.data = data;
                                    pipelist.Add(datasets);
                                }

                                // Without any OS entry, pipeBarchat stays as constructed, with its
                                // labels and datasets unset here.
                                if (labels.Count > 0)
                                {
                                    pipeBarchat.labels = labels;
                                    pipeBarchat.datasets = pipelist;
                                }

                                #endregion
                            }
                        }
                    }
                    #endregion
                    #region All QRCode
                    else
                    {
                        // Only scans whose target type is "personalqrcode", lowercased, are kept.
                        // A null TargetType throws, and the catch then returns a blank report.
                        var scanHistoryDetail = getScanHistoryInfo.Where(x => x.TargetType.ToLower() == "personalqrcode").ToList();
                        if (scanHistoryDetail != null && scanHistoryDetail.Count > 0)
                        {
                            // temp gathers the scans whose code resource passes the company check.
                            // All sections of this branch then work on temp.
                            List<QRCodeScanHistory> temp = new List<QRCodeScanHistory>();

                            foreach (var scanhistoryDetail in scanHistoryDetail)
                            {
                                #region PersonalQrCodeDetail
                                if (!string.IsNullOrEmpty(scanhistoryDetail.QrCodeID))
                                {
                                    // This is one Find per scan, so cost grows with the number of
                                    // scans. Unlike the single-code lookup, it does not test
                                    // IsMobileApp.
                                    var qrCodeDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCategoryStatic == false && x._id == scanhistoryDetail.QrCodeID).FirstOrDefault();
                                    if (qrCodeDetail != null && !string.IsNullOrEmpty(qrCodeDetail._id))
                                    {
                                        temp.Add(scanhistoryDetail);
                                    }
                                }
                                #endregion
                            }

                            if (temp != null && temp.Count > 0)
                            {
                                // temp is non-empty here, so the percentage divisor is never zero.
                                TotalScanCount = temp.Count();
                                TotalIXVATOWalletSavedCount = temp.Where(x => x.IsSavedToIXVATO == true).Count();
                                // Integer division truncates, as in the single-code branch.
                                TotalIXVATOWalletSavedPercent = (TotalIXVATOWalletSavedCount * 100) / temp.Count();

                                #region Time wise
                                // The daily loop has the same bounds and midnight buckets as in
                                // the single-code branch.
                                for (DateTime date = myStartDate.Date; myEndDate.CompareTo(date) >= 0; date = date.AddDays(1))
                                {
                                    DateTime startDate = date.Date;
                                    DateTime endDate = date.Date; endDate = endDate.AddDays(1); endDate = endDate.Date;

                                    var historyDetail = temp.Where(m => m.ScanDate > startDate && m.ScanDate < endDate).ToList();
                                    // With many codes, one group forms per code per day. Each code
                                    // is classed as new when it was scanned once that day and
                                    // returning when scanned more often, and the counts are summed
                                    // per class, over every code of the day.
                                    var pid = historyDetail.GroupBy(p => p.QrCodeID, p => p._id, (key, g) => new { QrCodeID = key, TotalCount = g.Count() }).ToList();

                                    if (pid != null && pid.Count > 0)
                                    {
                                        TimeSpan timeSpan = date.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                                        // Each point's x is the day's midnight in epoch
                                        // milliseconds, built as in the single-code branch.
                                        string scanHistoryDate = timeSpan.TotalSeconds.ToString();
                                        if (!string.IsNullOrEmpty(scanHistoryDate))
                                        {
                                            PersonalQrCodeReportHistoryTimeValue personalWiseValue = new PersonalQrCodeReportHistoryTimeValue();
                                            personalWiseValue.x = scanHistoryDate.Split('.').FirstOrDefault() + "000";
                                            personalWiseValue.y = pid.Where(m => m.TotalCount == 1).Select(x => x.TotalCount).Sum();
                                            personalWise.values.Add(personalWiseValue);

                                            PersonalQrCodeReportHistoryTimeValue familyWiseValue = new PersonalQrCodeReportHistoryTimeValue();
                                            familyWiseValue.x = scanHistoryDate.Split('.').FirstOrDefault() + "000";
                                            familyWiseValue.y = pid.Where(m => m.TotalCount > 1).Select(x => x.TotalCount).Sum();
                                            familyWise.values.Add(familyWiseValue);
                                        }

                                    }
                                }
                                // Both series go into the time list once, after the last day.
                                PersonalQrCodeTimeWiseScanList.Add(personalWise);
                                PersonalQrCodeTimeWiseScanList.Add(familyWise);

                                #endregion

                                #region Country Wise
                                // Scans without a country are ignored before grouping.
                                var countries = temp.Where(m => m.Country != null).Select(m => m.Country).ToList();
                                // As in the single-code branch, the PageCount busiest countries
                                // are kept.
                                var distinctCountries = countries.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                                if (distinctCountries != null && distinctCountries.Count > 0)
                                {
                                    foreach (var item in distinctCountries)
                                    {
                                        // The count uses exact matching, the same as the grouping.
                                        var scanHistoryCount = temp.Where(m => m.Country == item).Count();

                                        PersonalQrCodeScanHistoryCountry personalQrCodeScanHistoryCountry = new PersonalQrCodeScanHistoryCountry();
                                        personalQrCodeScanHistoryCountry.Name = item;
                                        personalQrCodeScanHistoryCountry.TotalScanCount = scanHistoryCount;
                                        PersonalQrCodeCountryWiseScanList.Add(personalQrCodeScanHistoryCountry);
                                    }
                                }

                                #endregion

                                #region Category Wise
                                // Only the PageCount most-scanned codes feed the category totals,
                                // so less-scanned codes in a category are not counted.
                                var mostPopulatedCategory = temp.GroupBy(x => x.QrCodeID).Select(g => (new { QrCodeID = g.Key, TotalCount = g.Count() })).OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                                if (mostPopulatedCategory != null && mostPopulatedCategory.Count > 0)
                                {
                                    foreach (var item in mostPopulatedCategory)
                                    {
                                        // This re-reads each code by ID without a company filter,
                                        // one query per code.
                                        var qrCodeResourceInfo = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();
                                        if (qrCodeResourceInfo != null && !string.IsNullOrEmpty(qrCodeResourceInfo._id))
                                        {
                                            // The target type is tested in lowercase again. Codes
                                            // of any other type are left out.
                                            if (qrCodeResourceInfo.TargetType.ToLower() == "personalqrcode" || qrCodeResourceInfo.TargetType.ToLower() == "personalqrcode")
                                            {
                                                // Most Populated By Category
                                                QrCodeScanHistoryScanCategory qrCodeScanHistoryScanCategory2 = new QrCodeScanHistoryScanCategory();
                                                // Codes without a category ID add no entry.
                                                if (!string.IsNullOrEmpty(qrCodeResourceInfo.CategoryID))
                                                {
                                                    qrCodeScanHistoryScanCategory2.CategoryID = qrCodeResourceInfo.CategoryID;

                                                    if (qrCodeResourceInfo.CategoryID != null && qrCodeResourceInfo.CategoryID != "" && qrCodeResourceInfo.CategoryDetail != null)
                                                        qrCodeScanHistoryScanCategory2.CategoryName = qrCodeResourceInfo.CategoryDetail.Name;
                                                    else
                                                        qrCodeScanHistoryScanCategory2.CategoryName = "";

                                                    qrCodeScanHistoryScanCategory2.TotalBestScanCount = item.TotalCount;

                                                    if (PersonalQrCodeCategoryWiseScanList != null && PersonalQrCodeCategoryWiseScanList.Count > 0)
                                                    {
                                                        var categoryMatched = PersonalQrCodeCategoryWiseScanList.Where(x => x.CategoryID == qrCodeResourceInfo.CategoryID).FirstOrDefault();
                                                        // This merges the count into any existing entry for
                                                        // the same category, so the list keeps one entry per
                                                        // category.
                                                        if (categoryMatched != null)
                                                        {
                                                            // The existing totals are summed, removed and folded
                                                            // into the new entry's count.
                                                            var temp2 = PersonalQrCodeCategoryWiseScanList.Where(x => x.CategoryID == qrCodeResourceInfo.CategoryID).Sum(x => x.TotalBestScanCount);
                                                            int deletedRecord = PersonalQrCodeCategoryWiseScanList.RemoveAll(r => r.CategoryID == qrCodeResourceInfo.CategoryID);
                                                            qrCodeScanHistoryScanCategory2.TotalBestScanCount = qrCodeScanHistoryScanCategory2.TotalBestScanCount + temp2;

                                                        }

                                                    }

                                                    // The merged or new entry is appended. The final
                                                    // sort puts it in order.
                                                    PersonalQrCodeCategoryWiseScanList.Add(qrCodeScanHistoryScanCategory2);
                                                }

                                            }
                                        }
                                    }
                                }
                                #endregion

                                #region OS Wise
                                var operatingSystems = temp.Where(m => m.DeviceOS != null).Select(m => m.DeviceOS).ToList();
                                // Distinct is case-sensitive, while each count below matches in
                                // any case.
                                var distinctOS = operatingSystems.Distinct().Where(m => m != null).ToList();
                                if (distinctOS != null && distinctOS.Count > 0)
                                {
                                    foreach (var item in distinctOS)
                                    {
                                        PersonalQrCodeOSScanHistory personalQrCodeOSScanHistory = new PersonalQrCodeOSScanHistory();
                                        personalQrCodeOSScanHistory.Name = item;
                                        personalQrCodeOSScanHistory.TotalScanCount = temp.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == item.ToLower()).Count();
                                        PersonalOSWiseScanList.Add(personalQrCodeOSScanHistory);

                                        // labels and data are appended together, so their indexes
                                        // line up for the chart.
                                        labels.Add(item);
                                        data.Add(personalQrCodeOSScanHistory.TotalScanCount);
                                    }

                                }

                                List<datasetsPipe> pipelist = new List<datasetsPipe>();
                                // The chart dataset is built only if some OS was counted.
                                if (data.Count > 0)
                                {
                                    datasetsPipe datasets = new datasetsPipe();
                                    List<string> backgroundColor = new List<string>(); backgroundColor.Add("#5B8FF9"); backgroundColor.Add("#61DDAA");
                                    List<string> borderColor = new List<string>(); borderColor.Add("#5B8FF9"); borderColor.Add("#61DDAA");
                                    List<int> height = new List<int>(); height.Add(10);
                                    List<int> width = new List<int>(); width.Add(10);
                                    datasets.backgroundColor = backgroundColor;
                                    datasets.borderColor = borderColor;
                                    datasets.borderWidth = 2;
                                    datasets.height = height;
                                    datasets.width = width;
                                    datasets.label = "My dataset";
                                    datasets.data = data;
                                    pipelist.Add(datasets);
                                }

                                // Chart labels and datasets are set only when OS data exists.
                                if (labels.Count > 0)
                                {
                                    pipeBarchat.labels = labels;
                                    pipeBarchat.datasets = pipelist;
                                }

                                #endregion
                            }
                        }
                    }
                    #endregion
                }


                //country
                if (PersonalQrCodeCountryWiseScanList != null && PersonalQrCodeCountryWiseScanList.Count > 0)
                {
                    // Countries are already limited to PageCount. This sort puts the highest scan
                    // count first.
                    PersonalQrCodeCountryWiseScanList = PersonalQrCodeCountryWiseScanList.OrderByDescending(x => x.TotalScanCount).ToList();
                }

                //category
                if (PersonalQrCodeCategoryWiseScanList != null && PersonalQrCodeCategoryWiseScanList.Count > 0)
                {
                    // Merged categories are ordered with the largest total first.
                    PersonalQrCodeCategoryWiseScanList = PersonalQrCodeCategoryWiseScanList.OrderByDescending(x => x.TotalBestScanCount).ToList();
                }

                // The time of day is dropped by formatting year, month and day as text and parsing
                // it again at 00:00:00, which uses the current culture.
                personalQrCodeScanningAnalyticReportModel.StartDate = Convert.ToDateTime(myStartDate.Year.ToString() + "/" + myStartDate.Month.ToString() + "/" + myStartDate.Day.ToString() + " 00:00:00");
                personalQrCodeScanningAnalyticReportModel.EndDate = Convert.ToDateTime(myEndDate.Year.ToString() + "/" + myEndDate.Month.ToString() + "/" + myEndDate.Day.ToString() + " 00:00:00");
                personalQrCodeScanningAnalyticReportModel.QrCodeId = QrCodeId;
                personalQrCodeScanningAnalyticReportModel.QrCodeName = QrCodeName;
                personalQrCodeScanningAnalyticReportModel.CategoryId = categoryId;
                personalQrCodeScanningAnalyticReportModel.CategoryName = categoryName;
                personalQrCodeScanningAnalyticReportModel.SubCategoryId = subCategoryId;
                personalQrCodeScanningAnalyticReportModel.SubCategoryName = subCategoryName;
                personalQrCodeScanningAnalyticReportModel.QrCodeType = QrCodeType;
                personalQrCodeScanningAnalyticReportModel.QrCodeString = QrCodeString;
                personalQrCodeScanningAnalyticReportModel.TotalScanCount = TotalScanCount;
                personalQrCodeScanningAnalyticReportModel.TotalIXVATOWalletSavedCount = TotalIXVATOWalletSavedCount;
                personalQrCodeScanningAnalyticReportModel.TotalIXVATOWalletSavedPercent = TotalIXVATOWalletSavedPercent;
                personalQrCodeScanningAnalyticReportModel.PersonalQrCodeTimeWiseScanList = PersonalQrCodeTimeWiseScanList;
                personalQrCodeScanningAnalyticReportModel.PersonalQrCodeCountryWiseScanList = PersonalQrCodeCountryWiseScanList;
                personalQrCodeScanningAnalyticReportModel.PersonalOSWiseScanList = PersonalOSWiseScanList;
                personalQrCodeScanningAnalyticReportModel.pipeBarchat = pipeBarchat;
                personalQrCodeScanningAnalyticReportModel.PersonalQrCodeCategoryWiseScanList = PersonalQrCodeCategoryWiseScanList;
            }
            catch (Exception)
            {
                // Any failure throws away everything built so far, and the caller gets a blank
                // model with default values.
                personalQrCodeScanningAnalyticReportModel = new PersonalQrCodeScanningAnalyticReportModel();
            }
            // The model is always returned and never null, whether the report succeeded or failed.
            return personalQrCodeScanningAnalyticReportModel;
        }
    }
}
