/*
 * Scan analytics for one article over a date range. It holds the article and category names and
 * IDs, the variant combinations, the total scan and wallet-save counts, and breakdowns by time,
 * country, operating system and label, plus a PipeBarchat chart object. The helper classes below
 * are the rows of those breakdowns. ArticleReportHistoryTime is a chart series made of a key, a
 * colour and x/y points.
 */
using System;
using System.Collections.Generic;
namespace IXVATO.API.Models
{
    public class ArticleScanningAnalyticReportModel
    {
        /// <summary>
        /// Every property gets a non-null starting value. Both dates take the local clock, the
        /// strings are empty, the counts are zero, and each list and the chart object are
        /// allocated, so a report with no scans still has every field populated.
        /// </summary>
        public ArticleScanningAnalyticReportModel()
        {
            StartDate = DateTime.Now; EndDate = DateTime.Now; ArticleId = ""; ArticleName = ""; ArticleImageUrl = ""; CategoryId = ""; CategoryName = ""; SubCategoryId = ""; SubCategoryName = "";
            ArticleVariantCombinationList = new List<AttributeValueMappingDto>(); TotalScanCount = 0; TotalIXVATOWalletSavedCount = 0; TotalIXVATOWalletSavedPercent = 0;
            ArticleTimeWiseScanList = new List<ArticleReportHistoryTime>(); ArticleCountryWiseScanList = new List<ArticleScanHistoryCountry>(); ArticleOSWiseScanList = new List<ArticleOSScanHistory>();
            pipeBarchat = new PipeBarchat(); ArticlePerformLabelWiseList = new List<ArticleLabelScanHistory>();
        }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ArticleId { get; set; }
        public string ArticleName { get; set; }
        public string ArticleImageUrl { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string SubCategoryId { get; set; }
        public string SubCategoryName { get; set; }
        public List<AttributeValueMappingDto> ArticleVariantCombinationList { get; set; }
        public int TotalScanCount { get; set; }
        /// <summary>
        /// The saved percentage is a decimal while the counts are ints; nothing here derives one
        /// from the others.
        /// </summary>
        public int TotalIXVATOWalletSavedCount { get; set; }
        public decimal TotalIXVATOWalletSavedPercent { get; set; }
        public List<ArticleReportHistoryTime> ArticleTimeWiseScanList { get; set; }
        public List<ArticleScanHistoryCountry> ArticleCountryWiseScanList { get; set; }
        public List<ArticleOSScanHistory> ArticleOSWiseScanList { get; set; }
        public PipeBarchat pipeBarchat { get; set; }
        public List<ArticleLabelScanHistory> ArticlePerformLabelWiseList { get; set; }
    }

    public class ArticleReportHistoryTime
    {
        public ArticleReportHistoryTime()
        {
            values = new List<ArticleReportHistoryTimeValue>();
        }
        /// <summary>
        /// One series: key names it, color holds its colour as a string, and values holds its
        /// points.
        /// </summary>
        public string key { get; set; }
        public string color { get; set; }
        public List<ArticleReportHistoryTimeValue> values { get; set; }
    }

    public class ArticleReportHistoryTimeValue
    {
        /// <summary>
        /// A single point with a string x label and an int y count.
        /// </summary>
        public string x { get; set; }
        public int y { get; set; }
    }

    /// <summary>
    /// The country and operating-system rows share one shape: a Name and a TotalScanCount that
    /// starts at zero.
    /// </summary>
    public class ArticleScanHistoryCountry
    {
        public ArticleScanHistoryCountry()
        {
            TotalScanCount = 0;
        }
        public string Name { get; set; }
        public int TotalScanCount { get; set; }
    }
    public class ArticleOSScanHistory
    {
        public ArticleOSScanHistory()
        {
            TotalScanCount = 0;
        }
        public string Name { get; set; }
        public int TotalScanCount { get; set; }
    }

    /// <summary>
    /// Per-label row with the label's ID, name, logo path and scan count, which starts at zero.
    /// </summary>
    public class ArticleLabelScanHistory
    {
        public ArticleLabelScanHistory()
        {
            TotalLabelScanCount = 0;
        }
        public string LabelId { get; set; }
        public string LabelName { get; set; }
        public string LogoPath { get; set; }
        public int TotalLabelScanCount { get; set; }
    }
}
