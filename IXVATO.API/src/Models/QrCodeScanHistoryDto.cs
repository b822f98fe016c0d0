/*
 * Shapes a scan-analytics report. QrCodeScanHistoryDto bundles the report period, the scan and
 * wallet-saved totals with their percentages, several grouped lists and three chart payloads. Each
 * chart payload pairs a list of labels with a list of dataset objects that hold colours, a border
 * width and values. The remaining classes are row types for the grouped lists, and each carries
 * identifying fields plus counts that start at 0.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class QrCodeScanHistoryDto
    {
        /// <summary>
        /// Every list starts empty, so rows can be added without creating the list first. The three
        /// chart properties (bestscannedBarchat, bestsaveIxvatoBarchat, pipeBarchat) are not
        /// created here and stay null.
        /// </summary>
        public QrCodeScanHistoryDto()
        {
            // Both ends of the period default to local DateTime.Now, taken almost at the same
            // moment. An unedited report therefore covers an empty range until a caller overwrites
            // the dates.
            StartDate = DateTime.Now;
            EndDate = DateTime.Now;
            TotalScanCount = 0;
            TotalScanCountPercent =  0;

            TotalWalletSavedCout = 0;
            TotalWalletSavedCoutPercent = 0;
            TimeWiseScanList=new List<QrCodeScanHistoryTime>();
            CountryWiseScanList = new List<QrCodeScanHistoryCountry>();
            BestScanWiseList = new List<QrCodeScanHistoryBestScan>();
            BestScanWalletSavedWiseList = new List<QrCodeScanHistoryBestScan>();
            BestPerformVendorWiseList = new List<QrCodeScanHistoryVendor>();
            BestPerformLabelWiseList= new List<QrCodeScanHistoryVendor>();
            OSWiseScanList = new List<QrCodeScanHistoryCountry>();
            CategoryWiseList=new List<QrCodeScanHistoryScanCategory>();
        }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string? SubLogin { get; set; }

        public int TotalScanCount { get; set; }

        /// <summary>
        /// Percent values are decimals kept apart from the integer counts, and both start at 0.
        /// </summary>
        public decimal TotalScanCountPercent { get; set; }

        public int TotalWalletSavedCout { get; set; }

        public decimal TotalWalletSavedCoutPercent { get; set; }

        public List<QrCodeScanHistoryTime> TimeWiseScanList { get; set; }

        /// <summary>
        /// OSWiseScanList reuses the same QrCodeScanHistoryCountry row type.
        /// BestPerformLabelWiseList reuses QrCodeScanHistoryVendor, which has both vendor and label
        /// fields.
        /// </summary>
        public List<QrCodeScanHistoryCountry> CountryWiseScanList { get; set; }

        public List<QrCodeScanHistoryBestScan> BestScanWiseList { get; set; }

        public List<QrCodeScanHistoryBestScan> BestScanWalletSavedWiseList { get; set; }

        public List<QrCodeScanHistoryVendor> BestPerformVendorWiseList { get; set; }

        public List<QrCodeScanHistoryVendor> BestPerformLabelWiseList { get; set; }

        public List<QrCodeScanHistoryCountry> OSWiseScanList { get; set; }

        public List<QrCodeScanHistoryScanCategory> CategoryWiseList { get; set; }

        public BestscannedBarchat bestscannedBarchat { get; set; }
        public BestscannedBarchat bestsaveIxvatoBarchat { get; set; }
        public PipeBarchat pipeBarchat { get; set; }
    }
    

    /// <summary>
    /// Chart payload made of one list of labels and one list of datasets; both lists start empty.
    /// </summary>
    public class BestscannedBarchat
    {
        public BestscannedBarchat()
        {
            labels = new List<string>();
            datasets = new List<datasets>();
        }

        public List<string> labels { get; set; }
        public List<datasets> datasets { get; set; }
    }

    /// <summary>
    /// One series of a bar chart. The constructor creates only data2, so data and data1 stay null
    /// until set, and anything reading them must allow for null.
    /// </summary>
    public class datasets {

        public datasets()
        {
            data2 = new List<AricleProductScanDataBarChart>();
        }

        public int borderWidth { get; set; }
        public string color { get; set; }
        public string borderColor { get; set; }
        public string backgroundColor { get; set; }
        public string label { get; set; }
        public List<int> data { get; set; }
        public AricleProductScanDataBarChart data1 { get; set; }
        public List<AricleProductScanDataBarChart> data2 { get; set; }
    }

    public class PipeBarchat
    {
        public PipeBarchat()
        {
            labels = new List<string>();
            datasets = new List<datasetsPipe>();
        }

        public List<string> labels { get; set; }
        public List<datasetsPipe> datasets { get; set; }
    }

    /// <summary>
    /// One series for PipeBarchat. It holds values in data plus separate height, width,
    /// backgroundColor and borderColor lists, all created empty. Nothing here keeps the lengths of
    /// these lists equal, and borderWidth starts at 0.
    /// </summary>
    public class datasetsPipe
    {

        public datasetsPipe()
        {
            data = new List<int>();
            height = new List<int>();
            width = new List<int>();
            backgroundColor = new List<string>();
            borderColor = new List<string>();
        }

        public List<int> data { get; set; }
        public List<int> height { get; set; }
        public List<int> width { get; set; }
        public List<string> backgroundColor { get; set; }
        public List<string> borderColor { get; set; }
        public int borderWidth { get; set; }
        public string label { get; set; }
    }

    /// <summary>
    /// One time series. key names the series, color is optional, and values holds its points.
    /// </summary>
    public class QrCodeScanHistoryTime
    {
        public QrCodeScanHistoryTime()
        {
            values=new List<QrCodeScanHistoryTimeValue>();
        }

        public string key { get; set; }

        public string? color { get; set; }

        public List<QrCodeScanHistoryTimeValue> values { get; set; }
    }

    /// <summary>
    /// A point whose x is a string label and whose y is an integer count.
    /// </summary>
    public class QrCodeScanHistoryTimeValue
    {
        public string x { get; set; }
        
        public int y { get; set; }
    }

    /// <summary>
    /// Row for a grouped count. Setting TotalScanCount to 0 matches the int default.
    /// </summary>
    public class QrCodeScanHistoryCountry
    {
        public QrCodeScanHistoryCountry()
        {
            TotalScanCount = 0;
        }

        public string? CountryID { get; set; }

        public string? Name { get; set; }

        public int TotalScanCount { get; set; }
    }

    /// <summary>
    /// Carries both vendor and label fields, all nullable, plus an optional logo path. It has one
    /// shared count, TotalVendorScanCount, which starts at 0.
    /// </summary>
    public class QrCodeScanHistoryVendor
    {
        public QrCodeScanHistoryVendor()
        {
            TotalVendorScanCount = 0;
        }
        public string? VendorID { get; set; }
        public string? VendorName { get; set; }
        public string? LabelID { get; set; }
        public string? LabelName { get; set; }

        public string? LogoPath { get; set; }
        public int TotalVendorScanCount { get; set; }

    }

    /// <summary>
    /// Category row with a nullable ID and name and a count that starts at 0.
    /// </summary>
    public class QrCodeScanHistoryScanCategory
    {
        public QrCodeScanHistoryScanCategory()
        {
            TotalBestScanCount = 0;
        }
        public string? CategoryID { get; set; }
        public string? CategoryName { get; set; }
        public int TotalBestScanCount { get; set; }

    }

    /// <summary>
    /// Splits one item's scans into five counters (article, article attribute, product, product
    /// attribute, personal), each starting at 0. Id and Name identify the item.
    /// </summary>
    public class AricleProductScanDataBarChart
    {
        public AricleProductScanDataBarChart()
        {
            ArticleScanCount = 0;
            ArticleAttributeScanCount = 0;
            ProductScanCount = 0;
            ProductAttributeScanCount = 0;
            PersonalScanCount = 0;
        }
        public string Id { get; set; }
        public string Name { get; set; }
        public int ArticleScanCount { get; set; }
        public int ArticleAttributeScanCount { get; set; }
        public int ProductScanCount { get; set; }
        public int ProductAttributeScanCount { get; set; }
        public int PersonalScanCount { get; set; }
    }
}
