/*
 * Builds a QR-code scan report for one company over a date range and returns it as a single model.
 * It reads the company's non-deleted scans that are not from the mobile app and whose scan day
 * falls between the start and end days, sorted by scan time. It then takes exactly one of three
 * paths: a single variant, an article with all its own and variant codes, or every article and
 * variant scan of the company. Each path fills the same local accumulators in the same order:
 * totals and wallet share, two day-by-day series of new and returning counts, country and
 * operating-system counts with a chart dataset, and a label ranking built from the busiest codes.
 * Afterwards the country and label lists are sorted and every accumulator is copied into the
 * model, while any exception replaces the result with a blank model.
 */
using IXVATO.API.Entities;
using IXVATO.API.Models;
using AutoMapper;
using MongoDB.Driver;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System.Transactions;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using MongoDB.Driver.Core.Events;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Builds the scan report for one company between StartDate and EndDate. With ArticleId and
        /// ArticleVariantId it covers that variant, with ArticleId alone it covers the article and
        /// all its variants, and with no ArticleId it covers every article and variant scan of the
        /// company. PageCount caps the countries listed and the codes ranked. Any exception yields
        /// an empty report instead of an error.
        /// </summary>
        public ArticleScanningAnalyticReportModel GetArticleScanningAnalyticReportDetailNew(string StartDate, string EndDate, int PageCount, string ArticleId, string ArticleVariantId,string userCompanyID)
        {
            // The model is returned as filled at the end unless an exception occurs. When no scans
            // match, it still gets its dates and the empty defaults declared below. A range with
            // no scans and an article that is not found therefore look the same by their totals
            // and lists alone.
            ArticleScanningAnalyticReportModel obj = new ArticleScanningAnalyticReportModel();

            // Everything from date parsing to the final copy into the model sits inside this try,
            // including every MongoDB call. A failed or timed-out query therefore ends in the same
            // blank model as a date string that cannot be parsed.
            try
            {
                // Convert.ToDateTime parses with the current culture, so the accepted date formats
                // depend on the server's culture. An unparsable value throws and ends in the empty
                // report from the catch block.
                var startDate = Convert.ToDateTime(StartDate);
                // startDate and endDate keep their time parts. They are compared as full values to
                // detect the one-day case, and they are reduced to midnight only when copied into
                // the model at the end of the method.
                var endDate = Convert.ToDateTime(EndDate);
                // PreDate and NextDate are whole-day bounds for the database filter. The filter
                // uses strict > and <, so it keeps scans after midnight of the day before
                // StartDate and before midnight of the day after EndDate. For a start on day D and
                // an end on day E, that is from D-1 00:00 (exclusive) to E+1 00:00 (exclusive).
                var PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1);
                // A reversed range, with EndDate on a day before StartDate, leaves no day strictly
                // between these two bounds. The query then returns nothing, and the report comes
                // back with zero totals and empty lists. The daily loops would not run either,
                // because their condition already fails on the first pass.
                var NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1);

                // These article fields stay empty unless the article lookup succeeds, and that
                // lookup sits inside the check for a non-empty scan list. So an ArticleId with no
                // company scans in the range still yields an empty ArticleName, empty category
                // names and an empty image path.
                string ArticleID = "";
                string ArticleName = "";
                string CategoryID = "";
                string CategoryName = "";
                string SubCategoryID = "";
                string SubCategoryName = "";
                string ArticleImagePath = "";
                // Holds either the one requested variant or every non-deleted variant of the
                // article. Each is mapped to the DTO and given its image path where one exists.
                // The list stays empty on the company-wide path, and also when no scans fall in
                // the range.
                List<AttributeValueMappingDto> lstArticleAttributeList = new List<AttributeValueMappingDto>();
                // TotalScanCount counts scan records, not distinct codes, so one code scanned four
                // times in the range adds 4.
                int TotalScanCount = 0;
                int TotalIXVATOWalletCount = 0;
                // Holds a truncated whole-number percent between 0 and 100. It stays 0 when no
                // path finds scans, because every assignment of it sits behind a non-empty check.
                int TotalIXVATOWalletPercent = 0;
                // Receives ReportTime1 and then ReportTime2, in that order, and only from a path
                // that found scans. So whenever this list is non-empty, index 0 is the new-visitor
                // series and index 1 is the returning-visitor series.
                List<ArticleReportHistoryTime> lstArticleTimeWiseCount = new List<ArticleReportHistoryTime>();
                // Capped at PageCount entries by the Take in each path. Take yields nothing for a
                // count of zero or less, so a PageCount of 0 or below leaves this list and the
                // label ranking empty. Totals, the time series and the OS counts are filled as
                // usual in that case.
                List<ArticleScanHistoryCountry> lstArticleCountryWiseCount = new List<ArticleScanHistoryCountry>();
                List<ArticleOSScanHistory> lstArticleOSWiseCount = new List<ArticleOSScanHistory>();
                // These two lists become the chart's labels and data by reference. Anything added
                // to them after the chart is assigned would also show up in the returned chart.
                List<string> lst_labels = new List<string>();
                List<int> lst_OSdata = new List<int>();
                // Only its labels and datasets are set, and only when at least one
                // operating-system value exists. Otherwise the returned chart is whatever a newly
                // constructed PipeBarchat holds.
                PipeBarchat pipeBarchat=new PipeBarchat(); 
                // After each merge, this list holds at most one entry per LabelId. The merge code
                // depends on this rule when it sums and then removes earlier entries for a label.
                List<ArticleLabelScanHistory> lstArticleLablewiseWiseCount = new List<ArticleLabelScanHistory>();
                // The two series are filled day by day in the loops below and added to the time
                // list once, after the loop of whichever branch runs.
                ArticleReportHistoryTime ReportTime1 = new ArticleReportHistoryTime();
                // The key names the series on the chart. The values list gets one point per day of
                // the range in loop order, plus one extra point when the range is a single
                // instant-equal day.
                ReportTime1.key = "New visitors";
                ReportTime1.color = "#5AC8F";

                ArticleReportHistoryTime ReportTime2 = new ArticleReportHistoryTime();
                ReportTime2.key = "Returning visitors";
                ReportTime2.color = "#348fe2";

                //Get QR Scan History List
                var QRCodeScanList = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.IsMobileAPP == false && m.ProductUserCompanyID==userCompanyID&& m.ScanDate.Date > PreDate.Date && m.ScanDate.Date < NextDate.Date).AsQueryable();
                // Sorting by ScanDate sets the order of first appearance later on. Countries are
                // ranked by their scans, and equal ones keep that order.
                QRCodeScanList = QRCodeScanList.OrderBy(m => (m.ScanDate)).AsQueryable();

                //Check Scan History Record
                if (QRCodeScanList != null && QRCodeScanList.Count() > 0)
                {
                    // A non-empty ArticleId selects the single-article paths. Otherwise the report
                    // covers every article and variant scan of the company.
                    if (!string.IsNullOrEmpty(ArticleId))
                    {
                        //Get Article Product Detail
                        var articleDetail = _articleProduct.Find(x => x.IsDeleted == false && x._id == ArticleId && x.IsProduct == false).FirstOrDefault();
                        // The article must be non-deleted and have IsProduct set to false. If no
                        // such article is found, none of the article paths run. The report then
                        // carries zero totals and empty lists even when the company has scans in
                        // the range.
                        if (articleDetail != null && !string.IsNullOrEmpty(articleDetail._id))
                        {
                            ArticleID = articleDetail._id;
                            ArticleName = articleDetail.ArticleName;
                            CategoryID = articleDetail.CategoryID;
                            // Categorydetail and SubCategoryDetail are dereferenced without a null
                            // check. A null here throws, and the catch block then returns an empty
                            // report.
                            CategoryName = articleDetail.Categorydetail.Name;
                            SubCategoryID = articleDetail.SubCategoryID;
                            SubCategoryName = articleDetail.SubCategoryDetail.Name;

                            //Get Article Image detail
                            var lstArticleImage = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == articleDetail._id && m.FileType.ToLower() == "articleimage").ToList().OrderBy(x => x.CreatedDate).ToList();

                            // The images are sorted oldest first in memory, after ToList, so the
                            // first entry is the earliest uploaded non-deleted article image.
                            // FileType is lower-cased before the comparison, so any casing of the
                            // stored type matches.
                            if (lstArticleImage != null && lstArticleImage.Count > 0)
                            {
                                ArticleImagePath = lstArticleImage[0].FilePath;
                            }

                            // A non-empty ArticleVariantId narrows the report to one variant of
                            // the article. An empty one falls through to the path that covers the
                            // article together with all its variants.
                            if (!string.IsNullOrEmpty(ArticleVariantId))
                            {
                                //Get Variant Detail Mapping
                                var VariantDetailMapp = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == ArticleVariantId && x.ArticleID == articleDetail._id).FirstOrDefault();


                                // The variant must be non-deleted and must belong to the found
                                // article. If it is not found, the variant list stays empty, but
                                // the scan counts below still run. They match scans on TargetID
                                // and do not depend on this lookup.
                                if (VariantDetailMapp != null && !string.IsNullOrEmpty(VariantDetailMapp._id))
                                {
                                    var VariantDetailMappDto = _mapper.Map<AttributeValueMappingDto>(VariantDetailMapp);

                                    // The DTO is checked again for a non-empty _id after mapping.
                                    // A mapping that loses the id drops the variant from the list,
                                    // but its scans are still counted.
                                    if (VariantDetailMappDto != null && !string.IsNullOrEmpty(VariantDetailMappDto._id))
                                    {
                                        //Get Variant Image detail
                                        var variantImage = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == VariantDetailMappDto._id && m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();

                                        // Only one non-deleted variant image is taken, and no sort
                                        // is applied. When several exist, which one is used
                                        // depends on the order in which the database returns them.
                                        if (variantImage != null && !string.IsNullOrEmpty(variantImage._id))
                                        {
                                            VariantDetailMappDto.AttributeImagePath = variantImage.FilePath;
                                        }

                                        // On this path at most one variant is ever added to the
                                        // list.
                                        lstArticleAttributeList.Add(VariantDetailMappDto);
                                    }
                                }

                                // Variant scans are matched on the scan's own TargetID, not
                                // through the code resource as in the all-variants path.
                                var lstQRCodeScanHistory = QRCodeScanList.Where(x=>x.TargetID==ArticleVariantId).ToList();
                                // From here on, every count on this path comes from this in-memory
                                // list, so the database is not queried for scans again. Only scans
                                // stamped with the variant's own TargetID are included, and scans
                                // of the parent article's own code are not.
                                if (lstQRCodeScanHistory != null && lstQRCodeScanHistory.Count > 0)
                                {
                                    TotalScanCount = lstQRCodeScanHistory.Count;
                                    TotalIXVATOWalletCount = lstQRCodeScanHistory.Where(x=>x.IsSavedToIXVATO==true).Count();
                                    // The share is an integer percent, truncated by integer
                                    // division. For example, 7 saved out of 9 scans gives 700 / 9
                                    // = 77. The divisor is never zero because the list was checked
                                    // to be non-empty.
                                    TotalIXVATOWalletPercent =(int)( TotalIXVATOWalletCount*100)/lstQRCodeScanHistory.Count;
                                    // The loop walks midnight to midnight from the StartDate day
                                    // through the EndDate day, inclusive. It compares against the
                                    // full EndDate, so a time part on EndDate still includes that
                                    // day.
                                    for (var myEndDate = Convert.ToDateTime(StartDate).Date; Convert.ToDateTime(EndDate).CompareTo(myEndDate) >= 0; myEndDate = myEndDate.AddDays(1))
                                    {
                                        // Each day's window runs from its midnight to the next
                                        // midnight. The loop starts from StartDate's date, so a
                                        // range that starts at 14:00 still has its first window
                                        // begin at that day's midnight.
                                        var myStartDate = myEndDate.Date;
                                        var myendDate = myEndDate.Date.AddDays(1);

                                        // With strict bounds, a scan stamped exactly at midnight
                                        // falls into neither neighbouring day.
                                        var lstTimeHistoryNew = lstQRCodeScanHistory.Where(m => m.ScanDate > myStartDate && m.ScanDate < myendDate).ToList();
                                        // Each entry is one QR code with its number of scans that
                                        // day, every code of the day counted.
                                        var lstTimeHistory = lstTimeHistoryNew
                                     .GroupBy(p => p.QrCodeID, (key, g) => new { QrCodeID = key, TotalCount = g.Count() })
                                     .ToList();

                                        // A day with no scans takes the else branch and gets a
                                        // zero point in both series. So every day of the range has
                                        // a point, and a three-day range gives three points per
                                        // series.
                                        if (lstTimeHistory != null && lstTimeHistory.Count > 0)
                                        {
                                            // The x value is milliseconds since 1970, built as
                                            // whole seconds followed by "000". For example,
                                            // midnight of 2 January 1970 is 86400 seconds, which
                                            // gives "86400000". The DateTime kind is ignored, so
                                            // the value is the local calendar day read as if it
                                            // were UTC.
                                            TimeSpan t = myEndDate - new DateTime(1970, 1, 1);
                                            // The subtraction spans whole days, so TotalSeconds is
                                            // a multiple of 86400 for every point built here.
                                            string secondsSinceEpoch = t.TotalSeconds.ToString();

                                            if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                            {
                                                // On days with scans, each series gets its own point
                                                // object, unlike the zero points, where one object
                                                // is shared.
                                                ArticleReportHistoryTimeValue mChild = new ArticleReportHistoryTimeValue();
                                                // Splitting on '.' drops any fractional part that
                                                // the culture's ToString might print. This split
                                                // assumes '.' is the decimal separator.
                                                mChild.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                // New visitors is the number of codes scanned
                                                // exactly once that day, since each such code
                                                // contributes 1.
                                                mChild.y = lstTimeHistory.Where(m => m.TotalCount == 1).Select(x => x.TotalCount).Sum();
                                                // New and returning counts look at one day only. A
                                                // code scanned once on each of two days counts as
                                                // new on both days, because the grouping never
                                                // compares across days.
                                                ReportTime1.values.Add(mChild);

                                                ArticleReportHistoryTimeValue mChild1 = new ArticleReportHistoryTimeValue();
                                                // Both points of a day carry the same x string, so
                                                // the two series line up on the chart by timestamp.
                                                mChild1.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                // Returning visitors is the total scans of codes
                                                // scanned more than once that day. For example,
                                                // codes with 1, 3 and 4 scans give new = 1 and
                                                // returning = 7.
                                                mChild1.y = lstTimeHistory.Where(m => m.TotalCount > 1).Select(x => x.TotalCount).Sum();
                                                ReportTime2.values.Add(mChild1);
                                            }
                                        }
                                        else 
                                        {

                                            TimeSpan t = myEndDate - new DateTime(1970, 1, 1);
                                            string secondsSinceEpoch = t.TotalSeconds.ToString();

                                            if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                            {
                                                ArticleReportHistoryTimeValue mChild2 = new ArticleReportHistoryTimeValue();
                                                mChild2.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                mChild2.y = 0;
                                                ReportTime1.values.Add(mChild2);
                                                // The same point object goes into both series, so
                                                // changing it through one series also changes the
                                                // other.
                                                ReportTime2.values.Add(mChild2);
                                            }

                                        }
                                        // When the range is a single day, each series gets a
                                        // second point, so the chart has two x values to draw
                                        // between.
                                        if (startDate == endDate) 
                                        {
                                            // Reached only when startDate and endDate are equal as
                                            // full DateTime values, time included. The same day
                                            // given as 00:00 and 23:59 does not qualify. In the
                                            // qualifying case the loop runs exactly once, so this
                                            // adds exactly one extra pair of points.
                                            if (lstTimeHistory != null && lstTimeHistory.Count > 0)
                                            {
                                                // The extra point is stamped one day earlier than
                                                // the regular point, and it repeats the same day's
                                                // values.
                                                TimeSpan t = (myEndDate.AddDays(-1)) - new DateTime(1970, 1, 1);
                                                string secondsSinceEpoch = t.TotalSeconds.ToString();

                                                if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                                {
                                                    ArticleReportHistoryTimeValue mChild = new ArticleReportHistoryTimeValue();
                                                    mChild.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                    mChild.y = lstTimeHistory.Where(m => m.TotalCount == 1).Select(x => x.TotalCount).Sum();
                                                    ReportTime1.values.Add(mChild);

                                                    ArticleReportHistoryTimeValue mChild1 = new ArticleReportHistoryTimeValue();
                                                    mChild1.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                    mChild1.y = lstTimeHistory.Where(m => m.TotalCount > 1).Select(x => x.TotalCount).Sum();
                                                    ReportTime2.values.Add(mChild1);
                                                }
                                            }
                                            else
                                            {
                                                // With no scans on the single day, this extra zero
                                                // point uses the same day's timestamp, not the
                                                // previous day's as on line 166.
                                                TimeSpan t = myEndDate - new DateTime(1970, 1, 1);
                                                string secondsSinceEpoch = t.TotalSeconds.ToString();

                                                if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                                {
                                                    // Unlike the zero point for an ordinary day, this
                                                    // one-day branch builds a separate object for each
                                                    // series.
                                                    ArticleReportHistoryTimeValue mChild2 = new ArticleReportHistoryTimeValue();
                                                    mChild2.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                    mChild2.y = 0;
                                                    ReportTime1.values.Add(mChild2);

                                                    ArticleReportHistoryTimeValue mChild3 = new ArticleReportHistoryTimeValue();
                                                    mChild3.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                    mChild3.y = 0;
                                                    ReportTime2.values.Add(mChild3);
                                                }

                                            }
                                        }
                                    }
                                    // The series are added only when this path had scans.
                                    // Otherwise the time list stays empty instead of holding
                                    // zero-filled series.
                                    lstArticleTimeWiseCount.Add(ReportTime1);
                                    // For a one-day range with scans, each series ends with two
                                    // points: the regular one first and the extra one after it.
                                    // The values are therefore not in ascending time order,
                                    // because the extra point carries the earlier timestamp.
                                    lstArticleTimeWiseCount.Add(ReportTime2);
                                    // Country counts use exact, case-sensitive string matching.
                                    var countryResult = lstQRCodeScanHistory.Where(m => m.Country != null).Select(m => m.Country).ToList();
                                    // Both null checks are repeats, since nulls were already
                                    // removed on the line above. The PageCount busiest countries
                                    // are kept; the final sort happens at the end of the method.
                                    var countryList = countryResult.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                                    if (countryList != null && countryList.Count > 0)
                                    {
                                        foreach (var item in countryList)
                                        {
                                            // This recount gives the same number as the group size
                                            // used for ranking, since both match on exact Country
                                            // equality. An empty-string country is not filtered
                                            // out and can appear as its own entry.
                                            var CountryScanCount = lstQRCodeScanHistory.Where(m => m.Country == item).Count();
                                            ArticleScanHistoryCountry countryModel = new ArticleScanHistoryCountry();
                                            countryModel.Name = item;
                                            countryModel.TotalScanCount = CountryScanCount;
                                            lstArticleCountryWiseCount.Add(countryModel);
                                        }
                                    }
                                    // The operating-system list is not limited by PageCount.
                                    // Distinct is case-sensitive, but the counts compare in lower
                                    // case. So two spellings differing only in case each get an
                                    // entry holding the combined count.
                                    var OSresults = lstQRCodeScanHistory.Where(m => m.DeviceOS != null).Select(m => m.DeviceOS).ToList();
                                    var OSList = OSresults.Where(m => m != null).Select(m => m).Distinct().ToList();
                                    if (OSList != null && OSList.Count > 0)
                                    {
                                        foreach (var item in OSList)
                                        {
                                            ArticleOSScanHistory osModel = new ArticleOSScanHistory();
                                            osModel.Name = item;
                                            // ToLower follows the current culture. With 3 scans in
                                            // one casing and 2 in another, both entries show 5, so
                                            // the sum of the OS list can exceed TotalScanCount.
                                            osModel.TotalScanCount = lstQRCodeScanHistory.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == item.ToLower()).Count();
                                            lstArticleOSWiseCount.Add(osModel);

                                            // lst_labels and lst_OSdata are kept index-aligned:
                                            // label i belongs to count i.
                                            lst_labels.Add(item);
                                            lst_OSdata.Add(osModel.TotalScanCount);
                                        }
                                    }
                                    // barchat stays empty when no OS values exist. It is then not
                                    // assigned, because the label check below fails in the same
                                    // case.
                                    List<datasetsPipe> barchat = new List<datasetsPipe>();
                                    // The chart has one dataset whose data is the same list
                                    // instance as lst_OSdata, not a copy. It has two colours
                                    // regardless of how many systems appear.
                                    if (lst_OSdata.Count >0 ) 
                                    {
                                            // The dataset carries two fixed colours, one-element
                                            // height and width lists, a border width of 2 and a
                                            // fixed label. Only its data list depends on the
                                            // scans.
                                            datasetsPipe datasetsPipe = new datasetsPipe();
                                            List<string> List_backgroundColor_values = new List<string>();
                                            List_backgroundColor_values.Add("#5B8FF9");
                                            List_backgroundColor_values.Add("#61DDAA");
                                            List<string> List_borderColor_values = new List<string>();
                                            List_borderColor_values.Add("#5B8FF9");
                                            List_borderColor_values.Add("#61DDAA");
                                            List<int> height_values = new List<int>();
                                            height_values.Add(10);
                                            List<int> width_values = new List<int>();
                                            width_values.Add(10);

                                            datasetsPipe.backgroundColor = List_backgroundColor_values;
                                            datasetsPipe.borderColor = List_borderColor_values;
                                            datasetsPipe.borderWidth = 2;
                                            datasetsPipe.height = height_values;
                                            datasetsPipe.width = width_values;
                                            datasetsPipe.label = "My dataset";
                                            datasetsPipe.data = lst_OSdata;
                                            barchat.Add(datasetsPipe);
                                    }
                                    // Without any OS values, pipeBarchat keeps its default labels
                                    // and datasets.
                                    if (lst_labels.Count > 0)
                                    {
                                        // lst_labels and lst_OSdata grow together in the OS loop,
                                        // one item each per system, so this check and the data
                                        // check above pass or fail together.
                                        pipeBarchat.labels = lst_labels;
                                        pipeBarchat.datasets = barchat;
                                    }
                                    // Ranks this path's QR codes by total scans in the range and
                                    // keeps the top PageCount. Codes are then folded into one
                                    // entry per label, so several codes on the same label add up.
                                    var result = lstQRCodeScanHistory.GroupBy(x => x.QrCodeID)
                                .Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount)
                                .Take(PageCount).ToList();

                                    // Take runs after the descending sort. For PageCount 2 and
                                    // codes with 9, 6 and 6 scans, the 9 and the 6 whose code
                                    // appeared first are kept. A label whose codes all fall
                                    // outside the kept codes is missing from the ranking, however
                                    // many scans it has in total.
                                    if(result != null && result.Count > 0)
                                    {
                                        foreach (var item in result)
                                        {
                                            // A fresh model is made for each code. If any lookup
                                            // below finds nothing, the model is discarded without
                                            // being added.
                                            ArticleLabelScanHistory model = new ArticleLabelScanHistory();
                                            //QrCode Resource Detail
                                            var qrCodeResourceDetail = _qrCodeResource.AsQueryable()
                                                .Where(m => m._id == item.QrCodeID && m.IsDeleted == false)
                                                .FirstOrDefault();
                                            // Codes whose resource is deleted, missing, or lacks a
                                            // target type or target ID are skipped, so they do not
                                            // appear in the ranking.
                                            if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id) && !String.IsNullOrEmpty(qrCodeResourceDetail.TargetType) && !String.IsNullOrEmpty(qrCodeResourceDetail.TargetID))
                                            {
                                                // Any target type other than "articleqrcode" is
                                                // treated as a variant code in the else branch.
                                                if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcode")
                                                {
                                                    //Get Article Product Detail
                                                    var objArticleProductDetail = _articleProduct.AsQueryable()
                                                        .Where(m => m._id == qrCodeResourceDetail.TargetID)
                                                        .FirstOrDefault();
                                                    // The article here is fetched by id with no deleted
                                                    // filter, so a deleted article still gives its label
                                                    // to the ranking. Only a missing article drops the
                                                    // code.
                                                    if (objArticleProductDetail != null)
                                                    {
                                                        // The logo is the first non-deleted upload of type
                                                        // label whose TargetID is the label id. No sort is
                                                        // applied, so when several uploads exist, the
                                                        // database order decides which one is used.
                                                        var objFileUploadLabel=_fileUpload.AsQueryable().Where(m=>m.IsDeleted==false && m.TargetID==objArticleProductDetail.LabelID&&m.FileType.ToLower()== "label").FirstOrDefault();
                                                        // In this branch the label is fetched without a
                                                        // deleted filter. Deleted labels are caught by the
                                                        // IsDeleted check below instead.
                                                        var objLabelDetailsNew=_label.AsQueryable().Where(m=>m._id==objArticleProductDetail.LabelID).FirstOrDefault();


                                                        // An article without a LabelID gives a null or empty
                                                        // key. Articles that share that same missing value
                                                        // merge into one entry, because the merge compares
                                                        // LabelId with ==.
                                                        model.LabelId = objArticleProductDetail.LabelID;
                                                        if (objFileUploadLabel != null)
                                                        {
                                                            model.LogoPath = objFileUploadLabel.FilePath;
                                                        }
                                                        else 
                                                        {
                                                            model.LogoPath = "";
                                                        }
                                                        // A missing or deleted label still gets a ranking
                                                        // entry, with the placeholder name "No Found".
                                                        if (objLabelDetailsNew!=null&& objLabelDetailsNew.IsDeleted==false) 
                                                        {
                                                            model.LabelName = objLabelDetailsNew.Name;
                                                        }
                                                        else 
                                                        {
                                                            model.LabelName = "No Found";
                                                        }
                                                        // This is the code's own scan count over the whole
                                                        // range, before any merge adds earlier entries for
                                                        // the same label.
                                                        model.TotalLabelScanCount = item.TotalCount;

                                                        // This merge keeps one entry per LabelId. Existing
                                                        // entries for the label are summed and removed, and
                                                        // the combined entry is re-added. For example, codes
                                                        // with 5 and 3 scans on the same label end as one
                                                        // entry of 8.
                                                        if (lstArticleLablewiseWiseCount != null && lstArticleLablewiseWiseCount.Count > 0)
                                                        {
                                                            // resultLabel only tests whether the label is
                                                            // already listed. The count itself comes from the
                                                            // Sum, which, under the one-entry-per-label rule,
                                                            // adds up a single earlier entry.
                                                            var resultLabel = lstArticleLablewiseWiseCount.Where(m => m.LabelId == objArticleProductDetail.LabelID).FirstOrDefault();
                                                            if (resultLabel != null)
                                                            {
                                                                var TotalNewCount= lstArticleLablewiseWiseCount.Where(m => m.LabelId == model.LabelId).Sum(x => x.TotalLabelScanCount);
                                                                // RemoveAll clears every entry with this LabelId
                                                                // before the merged model is added, which keeps the
                                                                // list at one entry per label. The merged entry
                                                                // takes its name and logo from this code's lookup.
                                                                var RemoveResultLabel = lstArticleLablewiseWiseCount.RemoveAll(m => m.LabelId == model.LabelId);
                                                                model.TotalLabelScanCount=model.TotalLabelScanCount+ TotalNewCount; 
                                                            }
                                                        }

                                                        // Entries are added in scan-count order, but merging
                                                        // can change the totals. The final order is set by
                                                        // the sort at the end of the method.
                                                        lstArticleLablewiseWiseCount.Add(model);
                                                    }

                                                }
                                                else//"articleqrcodeattributes"
                                                {
                                                    //Get Attribute Value Mapping Detail
                                                    var objAttributeDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                                    // A variant code whose variant record is deleted or
                                                    // missing adds nothing to the ranking.
                                                    if (objAttributeDetail != null)
                                                    {
                                                        // The variant's ArticleID leads to its article,
                                                        // looked up by id with no deleted filter, and from
                                                        // that article to the label.
                                                        var objArticleProductDetail = _articleProduct.AsQueryable()
                                                        .Where(m => m._id == objAttributeDetail.ArticleID)
                                                        .FirstOrDefault();
                                                        if (objArticleProductDetail != null)
                                                        {
                                                            var objFileUploadLabel = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == objArticleProductDetail.LabelID && m.FileType.ToLower() == "label").FirstOrDefault();
                                                            var objLabelDetailsNew = _label.AsQueryable().Where(m => m.IsDeleted == false && m._id == objArticleProductDetail.LabelID).FirstOrDefault();


                                                            model.LabelId = objArticleProductDetail.LabelID;
                                                            if (objFileUploadLabel != null)
                                                            {
                                                                model.LogoPath = objFileUploadLabel.FilePath;
                                                            }
                                                            else
                                                            {
                                                                model.LogoPath = "";
                                                            }
                                                            if (objLabelDetailsNew != null && objLabelDetailsNew.IsDeleted == false)
                                                            {
                                                                model.LabelName = objLabelDetailsNew.Name;
                                                            }
                                                            else
                                                            {
                                                                model.LabelName = "No Found";
                                                            }
                                                            model.TotalLabelScanCount = item.TotalCount;

                                                            // This is the same merge as for article codes, so an
                                                            // article code and a variant code on the same label
                                                            // end in one shared entry.
                                                            if (lstArticleLablewiseWiseCount != null && lstArticleLablewiseWiseCount.Count > 0)
                                                            {
                                                                var resultLabel = lstArticleLablewiseWiseCount.Where(m => m.LabelId == objArticleProductDetail.LabelID).FirstOrDefault();
                                                                if (resultLabel != null) 
                                                                {
                                                                    var TotalNewCount = lstArticleLablewiseWiseCount.Where(m => m.LabelId == model.LabelId).Sum(x => x.TotalLabelScanCount);
                                                                    var RemoveResultLabel = lstArticleLablewiseWiseCount.RemoveAll(m => m.LabelId == model.LabelId);
                                                                    model.TotalLabelScanCount = model.TotalLabelScanCount + TotalNewCount;
                                                                }
                                                            }
                                                            
                                                            lstArticleLablewiseWiseCount.Add(model);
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
                                //Get  Attribute Value Mapping Detail
                                var ArticleVariantList = _attributeValueMap.Find(x => x.IsDeleted == false && x.ArticleID == articleDetail._id).ToList();
                                // Without a variant id, every non-deleted variant of the article
                                // is listed. Scans are then matched through their code resources
                                // instead of through a single TargetID.
                                if (ArticleVariantList != null && ArticleVariantList.Count > 0)
                                {
                                    // The image paths are set on the mapped objects, and these
                                    // objects are the ones added to the report.
                                    var ArticleVariantListDto = _mapper.Map<List<AttributeValueMappingDto>>(ArticleVariantList);

                                    // Each mapped DTO gets its own image lookup, so this runs one
                                    // query per variant.
                                    foreach(var variantDetail in ArticleVariantListDto) 
                                    {
                                        if (!String.IsNullOrEmpty(variantDetail._id))
                                        {
                                            //Get Variant Image detail
                                            var variantImage = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == variantDetail._id && m.FileType.ToLower() == "attributevaluemappimage").FirstOrDefault();
                                            if (variantImage != null)
                                            {
                                                variantDetail.AttributeImagePath = variantImage.FilePath;
                                            }

                                        }
                                    }
                                    // Every variant is added, including those without an image.
                                    // For those, AttributeImagePath keeps whatever value the
                                    // mapping gave it.
                                    lstArticleAttributeList.AddRange(ArticleVariantListDto);
                                }

                                // TargetType is lower-cased inside the query. A scan with a null
                                // TargetType may fail here and end in the empty report.
                                var lstQRCodeScanHistoryNew = QRCodeScanList.Where(x => x.TargetType.ToLower() == "articleqrcode" || x.TargetType.ToLower() == "articleqrcodeattributes").ToList();
                                if (lstQRCodeScanHistoryNew != null && lstQRCodeScanHistoryNew.Count > 0)
                                {
                                    // Collects the scans that pass the resource checks below.
                                    // Every later count on this path uses this list, not the
                                    // broader lstQRCodeScanHistoryNew.
                                    List<QRCodeScanHistory> lstQRCodeScanHistory = new List<QRCodeScanHistory>();

                                    // This runs one code-resource query per scan, plus a variant
                                    // query for variant codes. Its cost grows with the number of
                                    // scans in the range.
                                    foreach(var item in lstQRCodeScanHistoryNew) 
                                    {
                                        // The resource must be non-deleted and of one of the two
                                        // article types. A scan whose code resource is deleted or
                                        // missing is dropped, even though the scan record itself
                                        // is not deleted.
                                        var qrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false && (m.TargetType.ToLower() == "articleqrcodeattributes" || m.TargetType.ToLower() == "articleqrcode")).FirstOrDefault();
                                        if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                        {
                                            // The resource's TargetType decides the branch, not
                                            // the scan's own TargetType, which is used only by the
                                            // broad filter above.
                                            if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes")
                                            {
                                                // A variant code counts only if its variant belongs
                                                // to the requested ArticleId. Scans of other
                                                // articles' codes are dropped.
                                                var attribteDetail = _attributeValueMap.AsQueryable().Where(x => x.IsDeleted == false && x._id == qrCodeResourceDetail.TargetID && x.ArticleID == ArticleId).FirstOrDefault();
                                                if (attribteDetail != null && !string.IsNullOrEmpty(attribteDetail._id))
                                                {
                                                    lstQRCodeScanHistory.Add(item);
                                                }
                                            }
                                            else if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcode")
                                            {
                                                // An article code counts only if it targets the
                                                // requested ArticleId directly.
                                                if (!string.IsNullOrEmpty(qrCodeResourceDetail.TargetID) && qrCodeResourceDetail.TargetID == ArticleId)
                                                {
                                                    lstQRCodeScanHistory.Add(item);
                                                }
                                            }
                                        }
                                    }


                                    // If no scan survives the resource checks, this path adds
                                    // nothing more. The article details and variant list are
                                    // filled, but the totals stay 0 and the time list stays empty.
                                    if (lstQRCodeScanHistory != null && lstQRCodeScanHistory.Count > 0)
                                    {
                                        // The total counts scans of both the article's own codes
                                        // and its variants' codes, each scan once, since each scan
                                        // is added at most once in the loop above.
                                        TotalScanCount = lstQRCodeScanHistory.Count;

                                        TotalIXVATOWalletCount = lstQRCodeScanHistory.Where(x => x.IsSavedToIXVATO == true).Count();
                                        // Integer percent, truncated. For example, 1 of 3 gives
                                        // 33. The list is non-empty here, so there is no division
                                        // by zero.
                                        TotalIXVATOWalletPercent = (int)(TotalIXVATOWalletCount * 100) / lstQRCodeScanHistory.Count;

                                        // The daily loop works as in the single-variant path, but
                                        // it runs over the scans of the article and all its
                                        // variants.
                                        for (var myEndDate = Convert.ToDateTime(StartDate).Date; Convert.ToDateTime(EndDate).CompareTo(myEndDate) >= 0; myEndDate = myEndDate.AddDays(1))
                                        {
                                            var myStartDate = myEndDate.Date;
                                            var myendDate = myEndDate.Date.AddDays(1);

                                            var lstTimeHistoryNew = lstQRCodeScanHistory.Where(m => m.ScanDate > myStartDate && m.ScanDate < myendDate).ToList();
                                            var lstTimeHistory = lstTimeHistoryNew
                                         .GroupBy(p => p.QrCodeID, (key, g) => new { QrCodeID = key, TotalCount = g.Count() })
                                         .ToList();

                                            if (lstTimeHistory != null && lstTimeHistory.Count > 0)
                                            {
                                                TimeSpan t = myEndDate - new DateTime(1970, 1, 1);
                                                string secondsSinceEpoch = t.TotalSeconds.ToString();

                                                if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                                {
                                                    ArticleReportHistoryTimeValue mChild1 = new ArticleReportHistoryTimeValue();
                                                    mChild1.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                    mChild1.y = lstTimeHistory.Where(m => m.TotalCount == 1).Select(x => x.TotalCount).Sum();
                                                    ReportTime1.values.Add(mChild1);

                                                    ArticleReportHistoryTimeValue mChild2 = new ArticleReportHistoryTimeValue();
                                                    mChild2.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                    mChild2.y = lstTimeHistory.Where(m => m.TotalCount > 1).Select(x => x.TotalCount).Sum();
                                                    ReportTime2.values.Add(mChild2);
                                                }
                                            }
                                            else
                                            {

                                                TimeSpan t = myEndDate - new DateTime(1970, 1, 1);
                                                string secondsSinceEpoch = t.TotalSeconds.ToString();

                                                if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                                {
                                                    ArticleReportHistoryTimeValue mChild = new ArticleReportHistoryTimeValue();
                                                    mChild.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                    mChild.y = 0;
                                                    ReportTime1.values.Add(mChild);
                                                    // The same zero point instance is shared by both
                                                    // series.
                                                    ReportTime2.values.Add(mChild);
                                                }

                                            }
                                            // For a one-day range, both branches here stamp the
                                            // extra point one day earlier.
                                            if (startDate == endDate)
                                            {
                                                if (lstTimeHistory != null && lstTimeHistory.Count > 0)
                                                {
                                                    TimeSpan t = (myEndDate.AddDays(-1)) - new DateTime(1970, 1, 1);
                                                    string secondsSinceEpoch = t.TotalSeconds.ToString();

                                                    if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                                    {
                                                        ArticleReportHistoryTimeValue mChild = new ArticleReportHistoryTimeValue();
                                                        mChild.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                        mChild.y = lstTimeHistory.Where(m => m.TotalCount == 1).Select(x => x.TotalCount).Sum();
                                                        ReportTime1.values.Add(mChild);

                                                        ArticleReportHistoryTimeValue mChild1 = new ArticleReportHistoryTimeValue();
                                                        mChild1.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                        mChild1.y = lstTimeHistory.Where(m => m.TotalCount > 1).Select(x => x.TotalCount).Sum();
                                                        ReportTime2.values.Add(mChild1);
                                                    }
                                                }
                                                else
                                                {
                                                    TimeSpan t = (myEndDate.AddDays(-1)) - new DateTime(1970, 1, 1);
                                                    string secondsSinceEpoch = t.TotalSeconds.ToString();

                                                    if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                                    {
                                                        ArticleReportHistoryTimeValue mChild = new ArticleReportHistoryTimeValue();
                                                        mChild.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                        mChild.y = 0;
                                                        ReportTime1.values.Add(mChild);

                                                        ArticleReportHistoryTimeValue mChild3 = new ArticleReportHistoryTimeValue();
                                                        mChild3.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                                        mChild3.y = 0;
                                                        ReportTime2.values.Add(mChild3);
                                                    }

                                                }
                                            }
                                        }
                                        // The series are added only when the article had matching
                                        // scans in the range.
                                        lstArticleTimeWiseCount.Add(ReportTime1);
                                        lstArticleTimeWiseCount.Add(ReportTime2);

                                        // The PageCount busiest countries are kept, as in the
                                        // single-variant path.
                                        var countryResult = lstQRCodeScanHistory.Where(m=>m.Country!=null).Select(m => m.Country).ToList();
                                        var countryList = countryResult.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                                        if (countryList != null && countryList.Count > 0)
                                        {
                                            foreach (var item in countryList)
                                            {
                                                var CountryScanCount=lstQRCodeScanHistory.Where(m => m.Country== item).Count();
                                                ArticleScanHistoryCountry countryModel = new ArticleScanHistoryCountry();
                                                countryModel.Name = item;
                                                countryModel.TotalScanCount = CountryScanCount;
                                                lstArticleCountryWiseCount.Add(countryModel);
                                            }
                                        }
                                        // The OS entries are not limited by PageCount. Names that
                                        // differ only in case appear separately, each with the
                                        // case-insensitive total.
                                        var OSresults = lstQRCodeScanHistory.Where(m => m.DeviceOS != null).Select(m => m.DeviceOS).ToList();
                                        var OSList = OSresults.Where(m => m != null).Select(m => m).Distinct().ToList();
                                        if (OSList != null && OSList.Count > 0)
                                        {
                                            foreach (var item in OSList)
                                            {
                                                ArticleOSScanHistory osModel = new ArticleOSScanHistory();
                                                osModel.Name = item;
                                                osModel.TotalScanCount= lstQRCodeScanHistory.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == item.ToLower()).Count();
                                                lstArticleOSWiseCount.Add(osModel);

                                                lst_labels.Add(item);
                                                lst_OSdata.Add(osModel.TotalScanCount);
                                            }
                                        }
                                        // A single dataset is built. Its data is the lst_OSdata
                                        // instance itself.
                                        List<datasetsPipe> barchat = new List<datasetsPipe>();
                                        if (lst_OSdata.Count > 0)
                                        {
                                            datasetsPipe datasetsPipe = new datasetsPipe();
                                            List<string> List_backgroundColor_values = new List<string>();
                                            List_backgroundColor_values.Add("#5B8FF9");
                                            List_backgroundColor_values.Add("#61DDAA");
                                            List<string> List_borderColor_values = new List<string>();
                                            List_borderColor_values.Add("#5B8FF9");
                                            List_borderColor_values.Add("#61DDAA");
                                            List<int> height_values = new List<int>();
                                            height_values.Add(10);
                                            List<int> width_values = new List<int>();
                                            width_values.Add(10);

                                            datasetsPipe.backgroundColor = List_backgroundColor_values;
                                            datasetsPipe.borderColor = List_borderColor_values;
                                            datasetsPipe.borderWidth = 2;
                                            datasetsPipe.height = height_values;
                                            datasetsPipe.width = width_values;
                                            datasetsPipe.label = "My dataset";
                                            datasetsPipe.data = lst_OSdata;
                                            barchat.Add(datasetsPipe);
                                        }
                                        if (lst_labels.Count > 0)
                                        {
                                            pipeBarchat.labels = lst_labels;
                                            pipeBarchat.datasets = barchat;
                                        }

                                        // Ranks the article's codes by scans and keeps the top
                                        // PageCount before merging them by label.
                                        var result = lstQRCodeScanHistory.GroupBy(x => x.QrCodeID)
                                .Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m=>m.TotalCount)
                                .Take(PageCount).ToList();

                                    if (result != null && result.Count > 0)
                                    {
                                        // Every code here was kept because it resolves to the
                                        // requested article, either directly or through its
                                        // variant. So each one leads to the same LabelID, and the
                                        // merges leave at most one label entry, holding the scans
                                        // of the top PageCount codes.
                                        foreach (var item in result)
                                        {
                                            ArticleLabelScanHistory model = new ArticleLabelScanHistory();
                                            //QrCode Resource Detail
                                            var qrCodeResourceDetail = _qrCodeResource.AsQueryable()
                                                .Where(m => m._id == item.QrCodeID && m.IsDeleted == false)
                                                .FirstOrDefault();
                                            // Unlike the single-variant path, the resource _id is
                                            // not checked for emptiness here. Only the target type
                                            // and target ID are checked.
                                            if (qrCodeResourceDetail != null && !String.IsNullOrEmpty(qrCodeResourceDetail.TargetType) && !String.IsNullOrEmpty(qrCodeResourceDetail.TargetID))
                                            {
                                                // Any resource type other than articleqrcode goes to
                                                // the variant branch. There it only contributes if
                                                // its TargetID names a non-deleted variant.
                                                if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcode")
                                                {
                                                    //Get Article Product Detail
                                                    var objArticleProductDetail = _articleProduct.AsQueryable()
                                                        .Where(m => m._id == qrCodeResourceDetail.TargetID)
                                                        .FirstOrDefault();
                                                    // The article is looked up by id alone, so a deleted
                                                    // article still contributes. Only a missing article,
                                                    // or one with an empty _id, drops the code.
                                                    if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                    {
                                                            var objFileUploadLabel = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == objArticleProductDetail.LabelID && m.FileType.ToLower() == "label").FirstOrDefault();
                                                            // Here deleted labels are excluded by the query, so
                                                            // they fall through to "No Found".
                                                            var objLabelDetailsNew = _label.AsQueryable().Where(m => m.IsDeleted == false && m._id == objArticleProductDetail.LabelID).FirstOrDefault();


                                                            model.LabelId = objArticleProductDetail.LabelID;
                                                            if (objFileUploadLabel != null)
                                                            {
                                                                model.LogoPath = objFileUploadLabel.FilePath;
                                                            }
                                                            else
                                                            {
                                                                model.LogoPath = "";
                                                            }
                                                            if (objLabelDetailsNew != null && objLabelDetailsNew.IsDeleted == false)
                                                            {
                                                                model.LabelName = objLabelDetailsNew.Name;
                                                            }
                                                            else
                                                            {
                                                                model.LabelName = "No Found";
                                                            }
                                                            model.TotalLabelScanCount = item.TotalCount;

                                                            // One entry per LabelId. Earlier entries for the
                                                            // same label are summed into the new one and
                                                            // removed.
                                                            if (lstArticleLablewiseWiseCount != null && lstArticleLablewiseWiseCount.Count > 0)
                                                            {
                                                                // Lower-ranked codes join the entry of a
                                                                // higher-ranked code on the same label. A merged
                                                                // total can therefore grow past entries that were
                                                                // ahead of it, which is why the end of the method
                                                                // sorts the list again.
                                                                var resultLabel = lstArticleLablewiseWiseCount.Where(m => m.LabelId == objArticleProductDetail.LabelID).FirstOrDefault();
                                                                if (resultLabel != null)
                                                                {
                                                                    var TotalNewCount = lstArticleLablewiseWiseCount.Where(m => m.LabelId == model.LabelId).Sum(x => x.TotalLabelScanCount);
                                                                    var RemoveResultLabel = lstArticleLablewiseWiseCount.RemoveAll(m => m.LabelId == model.LabelId);
                                                                    model.TotalLabelScanCount = model.TotalLabelScanCount + TotalNewCount;
                                                                }
                                                            }

                                                            lstArticleLablewiseWiseCount.Add(model);
                                                        }

                                                    }
                                                    else//"articleqrcodeattributes"
                                                    {
                                                        //Get Attribute Value Mapping Detail
                                                        var objAttributeDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                                        // Variant codes resolve their label through the
                                                        // variant's ArticleID.
                                                        if (objAttributeDetail != null && !string.IsNullOrEmpty(objAttributeDetail._id))
                                                        {
                                                            var objArticleProductDetail = _articleProduct.AsQueryable()
                                                                .Where(m => m._id == objAttributeDetail.ArticleID)
                                                                .FirstOrDefault();
                                                            if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                            {
                                                                var objFileUploadLabel = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == objArticleProductDetail.LabelID && m.FileType.ToLower() == "label").FirstOrDefault();
                                                                var objLabelDetailsNew = _label.AsQueryable().Where(m => m.IsDeleted == false && m._id == objArticleProductDetail.LabelID).FirstOrDefault();


                                                                model.LabelId = objArticleProductDetail.LabelID;
                                                                if (objFileUploadLabel != null)
                                                                {
                                                                    model.LogoPath = objFileUploadLabel.FilePath;
                                                                }
                                                                else
                                                                {
                                                                    model.LogoPath = "";
                                                                }
                                                                if (objLabelDetailsNew != null && objLabelDetailsNew.IsDeleted == false)
                                                                {
                                                                    model.LabelName = objLabelDetailsNew.Name;
                                                                }
                                                                else
                                                                {
                                                                    model.LabelName = "No Found";
                                                                }
                                                                model.TotalLabelScanCount = item.TotalCount;

                                                                if (lstArticleLablewiseWiseCount != null && lstArticleLablewiseWiseCount.Count > 0)
                                                                {
                                                                    var resultLabel = lstArticleLablewiseWiseCount.Where(m => m.LabelId == objArticleProductDetail.LabelID).FirstOrDefault();
                                                                    if (resultLabel != null)
                                                                    {
                                                                        var TotalNewCount = lstArticleLablewiseWiseCount.Where(m => m.LabelId == model.LabelId).Sum(x => x.TotalLabelScanCount);
                                                                        var RemoveResultLabel = lstArticleLablewiseWiseCount.RemoveAll(m => m.LabelId == model.LabelId);
                                                                        model.TotalLabelScanCount = model.TotalLabelScanCount + TotalNewCount;
                                                                    }
                                                                }

                                                                lstArticleLablewiseWiseCount.Add(model);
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
                    }
                    else 
                    {
                        // Without an ArticleId, every company scan of an article or variant code
                        // in the range is counted, and the article fields stay empty.
                        var lstQRCodeScanHistory = QRCodeScanList.Where(x => x.TargetType.ToLower() == "articleqrcode" || x.TargetType.ToLower() == "articleqrcodeattributes").ToList();
                        // ArticleVariantId is ignored on this path. Scans whose TargetType is
                        // neither article type are left out of every count, including
                        // TotalScanCount.
                        if (lstQRCodeScanHistory != null && lstQRCodeScanHistory.Count > 0)
                        {
                            // Unlike the article paths, no code resource is checked before
                            // counting. Scans of deleted or missing code resources therefore still
                            // count in the totals, the series, and the country and OS lists.
                            TotalScanCount = lstQRCodeScanHistory.Count;
                            TotalIXVATOWalletCount = lstQRCodeScanHistory.Where(x => x.IsSavedToIXVATO == true).Count();
                            // Integer percent, truncated. For example, 2 of 3 gives 66.
                            TotalIXVATOWalletPercent = (int)(TotalIXVATOWalletCount * 100) / lstQRCodeScanHistory.Count;
                            // Same day-by-day series as the article paths, here over every article
                            // and variant scan of the company.
                            for (var myEndDate = Convert.ToDateTime(StartDate).Date; Convert.ToDateTime(EndDate).CompareTo(myEndDate) >= 0; myEndDate = myEndDate.AddDays(1))
                            {
                                // Each pass of the loop parses EndDate again in its condition. The
                                // same strings were already parsed at the top, so this parse does
                                // not throw here.
                                var myStartDate = myEndDate.Date;
                                var myendDate = myEndDate.Date.AddDays(1);

                                var lstTimeHistoryNew = lstQRCodeScanHistory.Where(m => m.ScanDate > myStartDate && m.ScanDate < myendDate).ToList();
                                var lstTimeHistory = lstTimeHistoryNew
                             .GroupBy(p => p.QrCodeID, (key, g) => new { QrCodeID = key, TotalCount = g.Count() })
                             .ToList();

                                // Each day counts every code. A code is new if it was
                                // scanned once that day and returning otherwise.
                                if (lstTimeHistory != null && lstTimeHistory.Count > 0)
                                {
                                    TimeSpan t = myEndDate - new DateTime(1970, 1, 1);
                                    string secondsSinceEpoch = t.TotalSeconds.ToString();

                                    if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                    {
                                        ArticleReportHistoryTimeValue mChild1 = new ArticleReportHistoryTimeValue();
                                        mChild1.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                        mChild1.y = lstTimeHistory.Where(m => m.TotalCount == 1).Select(x => x.TotalCount).Sum();
                                        ReportTime1.values.Add(mChild1);

                                        ArticleReportHistoryTimeValue mChild2 = new ArticleReportHistoryTimeValue();
                                        mChild2.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                        mChild2.y = lstTimeHistory.Where(m => m.TotalCount > 1).Select(x => x.TotalCount).Sum();
                                        ReportTime2.values.Add(mChild2);
                                    }
                                }
                                else
                                {

                                    TimeSpan t = myEndDate - new DateTime(1970, 1, 1);
                                    string secondsSinceEpoch = t.TotalSeconds.ToString();

                                    if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                    {
                                        ArticleReportHistoryTimeValue mChild = new ArticleReportHistoryTimeValue();
                                        mChild.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                        mChild.y = 0;
                                        ReportTime1.values.Add(mChild);
                                        // The same zero point instance is shared by both series.
                                        ReportTime2.values.Add(mChild);
                                    }

                                }
                                // For a one-day range, a second point stamped a day earlier gives
                                // the chart two x values.
                                if (startDate == endDate)
                                {
                                    if (lstTimeHistory != null && lstTimeHistory.Count > 0)
                                    {
                                        TimeSpan t = (myEndDate.AddDays(-1)) - new DateTime(1970, 1, 1);
                                        string secondsSinceEpoch = t.TotalSeconds.ToString();

                                        if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                        {
                                            ArticleReportHistoryTimeValue mChild = new ArticleReportHistoryTimeValue();
                                            mChild.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                            mChild.y = lstTimeHistory.Where(m => m.TotalCount == 1).Select(x => x.TotalCount).Sum();
                                            ReportTime1.values.Add(mChild);

                                            ArticleReportHistoryTimeValue mChild1 = new ArticleReportHistoryTimeValue();
                                            mChild1.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                            mChild1.y = lstTimeHistory.Where(m => m.TotalCount > 1).Select(x => x.TotalCount).Sum();
                                            ReportTime2.values.Add(mChild1);
                                        }
                                    }
                                    else
                                    {
                                        TimeSpan t = (myEndDate.AddDays(-1)) - new DateTime(1970, 1, 1);
                                        string secondsSinceEpoch = t.TotalSeconds.ToString();

                                        if (!string.IsNullOrEmpty(secondsSinceEpoch))
                                        {
                                            ArticleReportHistoryTimeValue mChild = new ArticleReportHistoryTimeValue();
                                            mChild.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                            mChild.y = 0;
                                            ReportTime1.values.Add(mChild);

                                            ArticleReportHistoryTimeValue mChild3 = new ArticleReportHistoryTimeValue();
                                            mChild3.x = secondsSinceEpoch.Split('.').FirstOrDefault() + "000";
                                            mChild3.y = 0;
                                            ReportTime2.values.Add(mChild3);
                                        }

                                    }
                                }
                            }

                            // Reached only when the company had article or variant scans in the
                            // range. Otherwise the time list stays empty rather than holding
                            // zero-filled series.
                            lstArticleTimeWiseCount.Add(ReportTime1);
                            lstArticleTimeWiseCount.Add(ReportTime2);

                            // Country and OS counts here cover every article and variant scan of
                            // the company in the range, across all of its articles.
                            var countryResult = lstQRCodeScanHistory.Where(m => m.Country != null).Select(m => m.Country).ToList();
                            // Keeps the PageCount busiest countries, equal ones in scan-date
                            // order. They are sorted again at the end.
                            var countryList = countryResult.Where(m => m != null).GroupBy(m => m).OrderByDescending(g => g.Count()).Select(g => g.Key).Take(PageCount).ToList();
                            if (countryList != null && countryList.Count > 0)
                            {
                                foreach (var item in countryList)
                                {
                                    var CountryScanCount = lstQRCodeScanHistory.Where(m => m.Country == item).Count();
                                    ArticleScanHistoryCountry countryModel = new ArticleScanHistoryCountry();
                                    countryModel.Name = item;
                                    countryModel.TotalScanCount = CountryScanCount;
                                    lstArticleCountryWiseCount.Add(countryModel);
                                }
                            }
                            // Every distinct OS value is listed. Counts ignore case, but the
                            // entries do not.
                            var OSresults = lstQRCodeScanHistory.Where(m => m.DeviceOS != null).Select(m => m.DeviceOS).ToList();
                            var OSList = OSresults.Where(m => m != null).Select(m => m).Distinct().ToList();
                            if (OSList != null && OSList.Count > 0)
                            {
                                foreach (var item in OSList)
                                {
                                    ArticleOSScanHistory osModel = new ArticleOSScanHistory();
                                    osModel.Name = item;
                                    osModel.TotalScanCount = lstQRCodeScanHistory.Where(m => m.DeviceOS != null && m.DeviceOS.ToLower() == item.ToLower()).Count();
                                    lstArticleOSWiseCount.Add(osModel);

                                    lst_labels.Add(item);
                                    lst_OSdata.Add(osModel.TotalScanCount);
                                }
                            }
                            // One dataset whose data list is the same instance as lst_OSdata.
                            List<datasetsPipe> barchat = new List<datasetsPipe>();
                            if (lst_OSdata.Count > 0)
                            {
                                datasetsPipe datasetsPipe = new datasetsPipe();
                                List<string> List_backgroundColor_values = new List<string>();
                                List_backgroundColor_values.Add("#5B8FF9");
                                List_backgroundColor_values.Add("#61DDAA");
                                List<string> List_borderColor_values = new List<string>();
                                List_borderColor_values.Add("#5B8FF9");
                                List_borderColor_values.Add("#61DDAA");
                                List<int> height_values = new List<int>();
                                height_values.Add(10);
                                List<int> width_values = new List<int>();
                                width_values.Add(10);

                                datasetsPipe.backgroundColor = List_backgroundColor_values;
                                datasetsPipe.borderColor = List_borderColor_values;
                                datasetsPipe.borderWidth = 2;
                                datasetsPipe.height = height_values;
                                datasetsPipe.width = width_values;
                                datasetsPipe.label = "My dataset";
                                datasetsPipe.data = lst_OSdata;
                                barchat.Add(datasetsPipe);
                            }
                            if (lst_labels.Count > 0)
                            {
                                pipeBarchat.labels = lst_labels;
                                pipeBarchat.datasets = barchat;
                            }

                            // Top PageCount codes by scans, folded into one entry per label below.
                            var result = lstQRCodeScanHistory.GroupBy(x => x.QrCodeID)
                                    .Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount)
                                    .Take(PageCount).ToList();
                            // The ranking here can mix codes from many articles. Labels of
                            // different articles compete for the PageCount code slots before any
                            // merging, so one label can take several slots and push others out.
                            if (result != null && result.Count > 0)
                            {
                                foreach (var item in result)
                                {
                                    ArticleLabelScanHistory model = new ArticleLabelScanHistory();
                                    //QrCode Resource Detail
                                    var qrCodeResourceDetail = _qrCodeResource.AsQueryable()
                                        .Where(m => m._id == item.QrCodeID && m.IsDeleted == false)
                                        .FirstOrDefault();
                                    // Codes skipped here, because their resource is deleted,
                                    // missing, or lacks a target type or id, were still counted in
                                    // the totals above. They only leave the ranking.
                                    if (qrCodeResourceDetail != null && !String.IsNullOrEmpty(qrCodeResourceDetail.TargetType) && !String.IsNullOrEmpty(qrCodeResourceDetail.TargetID))
                                    {
                                        if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcode")
                                        {
                                            //Get Article Product Detail
                                            var objArticleProductDetail = _articleProduct.AsQueryable()
                                                .Where(m => m._id == qrCodeResourceDetail.TargetID)
                                                .FirstOrDefault();
                                            if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                            {
                                                var objFileUploadLabel = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == objArticleProductDetail.LabelID && m.FileType.ToLower() == "label").FirstOrDefault();
                                                // The label is fetched without a deleted filter.
                                                // Deleted labels are turned into "No Found" by the
                                                // check below.
                                                var objLabelDetailsNew = _label.AsQueryable().Where(m => m._id == objArticleProductDetail.LabelID).FirstOrDefault();


                                                model.LabelId = objArticleProductDetail.LabelID;
                                                if (objFileUploadLabel != null)
                                                {
                                                    model.LogoPath = objFileUploadLabel.FilePath;
                                                }
                                                else
                                                {
                                                    model.LogoPath = "";
                                                }
                                                if (objLabelDetailsNew != null && objLabelDetailsNew.IsDeleted == false)
                                                {
                                                    model.LabelName = objLabelDetailsNew.Name;
                                                }
                                                else
                                                {
                                                    model.LabelName = "No Found";
                                                }
                                                model.TotalLabelScanCount = item.TotalCount;

                                                // Merges this code's count with any entries already
                                                // listed for the same label, keeping one entry per
                                                // label.
                                                if (lstArticleLablewiseWiseCount != null && lstArticleLablewiseWiseCount.Count > 0)
                                                {
                                                    var resultLabel = lstArticleLablewiseWiseCount.Where(m => m.LabelId == objArticleProductDetail.LabelID).FirstOrDefault();
                                                    if (resultLabel != null)
                                                    {
                                                        var TotalNewCount = lstArticleLablewiseWiseCount.Where(m => m.LabelId == model.LabelId).Sum(x => x.TotalLabelScanCount);
                                                        var RemoveResultLabel = lstArticleLablewiseWiseCount.RemoveAll(m => m.LabelId == model.LabelId);
                                                        model.TotalLabelScanCount = model.TotalLabelScanCount + TotalNewCount;
                                                    }
                                                }

                                                lstArticleLablewiseWiseCount.Add(model);
                                            }

                                        }
                                        else//"articleqrcodeattributes"
                                        {
                                            //Get Attribute Value Mapping Detail
                                            var objAttributeDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                            // Variant codes map to a label through the variant's
                                            // article. A missing or deleted variant drops the
                                            // code.
                                            if (objAttributeDetail != null && !string.IsNullOrEmpty(objAttributeDetail._id))
                                            {
                                                var objArticleProductDetail = _articleProduct.AsQueryable()
                                                    .Where(m => m._id == objAttributeDetail.ArticleID)
                                                    .FirstOrDefault();
                                                if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                {
                                                    var objFileUploadLabel = _fileUpload.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == objArticleProductDetail.LabelID && m.FileType.ToLower() == "label").FirstOrDefault();
                                                    // As with article codes on this path, the label
                                                    // query has no deleted filter. The IsDeleted test
                                                    // below turns a deleted label into the placeholder
                                                    // name.
                                                    var objLabelDetailsNew = _label.AsQueryable().Where(m => m._id == objArticleProductDetail.LabelID).FirstOrDefault();


                                                    model.LabelId = objArticleProductDetail.LabelID;
                                                    if (objFileUploadLabel != null)
                                                    {
                                                        model.LogoPath = objFileUploadLabel.FilePath;
                                                    }
                                                    else
                                                    {
                                                        model.LogoPath = "";
                                                    }
                                                    if (objLabelDetailsNew != null && objLabelDetailsNew.IsDeleted == false)
                                                    {
                                                        model.LabelName = objLabelDetailsNew.Name;
                                                    }
                                                    else
                                                    {
                                                        model.LabelName = "No Found";
                                                    }
                                                    model.TotalLabelScanCount = item.TotalCount;

                                                    if (lstArticleLablewiseWiseCount != null && lstArticleLablewiseWiseCount.Count > 0)
                                                    {
                                                        var resultLabel = lstArticleLablewiseWiseCount.Where(m => m.LabelId == objArticleProductDetail.LabelID).FirstOrDefault();
                                                        if (resultLabel != null)
                                                        {
                                                            var TotalNewCount = lstArticleLablewiseWiseCount.Where(m => m.LabelId == model.LabelId).Sum(x => x.TotalLabelScanCount);
                                                            var RemoveResultLabel = lstArticleLablewiseWiseCount.RemoveAll(m => m.LabelId == model.LabelId);
                                                            model.TotalLabelScanCount = model.TotalLabelScanCount + TotalNewCount;
                                                        }
                                                    }

                                                    lstArticleLablewiseWiseCount.Add(model);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Sorting happens last so that merged and capped lists appear busiest first. Ties
                // keep their existing order, since OrderByDescending is stable.
                if (lstArticleCountryWiseCount != null && lstArticleCountryWiseCount.Count > 0)
                {
                    // Only the country and label lists are re-sorted. The OS list is not sorted by
                    // count, and the time series keep their loop order.
                    lstArticleCountryWiseCount = lstArticleCountryWiseCount.OrderByDescending(x => x.TotalScanCount).ToList();
                }
                if (lstArticleLablewiseWiseCount != null && lstArticleLablewiseWiseCount.Count > 0)
                {
                    // Example: codes A with 5 scans on label L1, B with 4 on L2, and C with 3 on
                    // L1. After A the list is [L1:5], after B it is [L1:5, L2:4], and after C it
                    // is [L2:4, L1:8], because C removes L1 and re-adds it at the end. This sort
                    // then gives [L1:8, L2:4].
                    lstArticleLablewiseWiseCount = lstArticleLablewiseWiseCount.OrderByDescending(x => x.TotalLabelScanCount).ToList();
                }

                // The dates are rebuilt as midnight by formatting year/month/day and parsing
                // again. This relies on the current culture reading that year-first order.
                obj.StartDate = Convert.ToDateTime(startDate.Year.ToString() + "/" + startDate.Month.ToString() + "/" + startDate.Day.ToString() + " " + "00:00:00");
                // obj.EndDate is the end day's midnight, not the exclusive bound used by the
                // query. It marks the start of the last covered day, not the end of the range.
                obj.EndDate = Convert.ToDateTime(endDate.Year.ToString() + "/" + endDate.Month.ToString() + "/" + endDate.Day.ToString() + " " + "00:00:00");
                obj.ArticleId = ArticleID;
                obj.ArticleName = ArticleName;
                obj.CategoryId = CategoryID;
                obj.CategoryName = CategoryName;
                obj.SubCategoryId = SubCategoryID;
                obj.SubCategoryName = SubCategoryName;
                // This list is empty on the company-wide path, and it has at most one entry on the
                // single-variant path.
                obj.ArticleVariantCombinationList = lstArticleAttributeList;
                obj.TotalScanCount = TotalScanCount;
                obj.TotalIXVATOWalletSavedCount = TotalIXVATOWalletCount;
                obj.TotalIXVATOWalletSavedPercent = TotalIXVATOWalletPercent;
                obj.ArticleCountryWiseScanList = lstArticleCountryWiseCount;
                // Empty when no path found scans. Otherwise it holds exactly two series, new
                // visitors first.
                obj.ArticleTimeWiseScanList = lstArticleTimeWiseCount;
                obj.ArticleOSWiseScanList = lstArticleOSWiseCount;
                obj.pipeBarchat = pipeBarchat;
                obj.ArticlePerformLabelWiseList = lstArticleLablewiseWiseCount;
                // The earliest non-deleted article image, or empty when the article has none, was
                // not found, or no ArticleId was given.
                obj.ArticleImageUrl = ArticleImagePath;
            }
            catch (Exception)
            {
                // Any failure, including a missing category or subcategory detail or an unparsable
                // date, returns a blank report. The dates are then unset and the exception is not
                // passed on.
                obj = new ArticleScanningAnalyticReportModel();
            }

            // obj is never null here: it is either the filled model or the blank one created in
            // the catch.
            return obj;
        }       
    }
}
