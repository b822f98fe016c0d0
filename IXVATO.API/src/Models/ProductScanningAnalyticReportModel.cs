/*
 * Report payload for the scan analytics of one product over a date range. It carries the product's
 * identity, image and category names, its variant attribute combinations, totals, and breakdowns
 * by time, country, OS and vendor, plus a chart object. Each time series holds a key, a color and
 * x/y points with integer y counts. The constructor sets every string to empty and every list to
 * an empty list, so an empty report still carries each field.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class ProductScanningAnalyticReportModel
    {
        public ProductScanningAnalyticReportModel()
        {
            // Both ends start at local DateTime.Now, a zero-length range, until the caller sets
            // them.
            StartDate = DateTime.Now;
            EndDate = DateTime.Now;
            ProductId = "";
            ProductName = "";
            ProductImageUrl = "";
            CategoryId = "";
            CategoryName = "";
            SubCategoryId = "";
            SubCategoryName = "";
            // Starts empty, so a product without variants keeps an empty list rather than null.
            ProductVariantCombinationList = new List<AttributeValueMappingDto>();
            TotalScanCount = 0;
            TotalIXVATOWalletSavedCount = 0;
            TotalIXVATOWalletSavedPercent = 0;
            ProductTimeWiseScanList = new List<ProductReportHistoryTime>();
            ProductCountryWiseScanList = new List<ProductScanHistoryCountry>();
            ProductOSWiseScanList = new List<ProductOSScanHistory>();
            pipeBarchat = new PipeBarchat();
            ProductPerformVendorWiseList = new List<ProductVendorScanHistory>();

        }
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }
        public string? ProductId { get; set; }
        public string? ProductName { get; set; }
        public string? ProductImageUrl { get; set; }
        public string? CategoryId { get; set; }
        public string? CategoryName { get; set; }
        public string? SubCategoryId { get; set; }
        public string? SubCategoryName { get; set; }
        public List<AttributeValueMappingDto> ProductVariantCombinationList { get; set; }
        public int TotalScanCount { get; set; }
        public int TotalIXVATOWalletSavedCount { get; set; }
        public decimal TotalIXVATOWalletSavedPercent { get; set; }
       public List<ProductReportHistoryTime> ProductTimeWiseScanList { get; set; }
        public List<ProductScanHistoryCountry> ProductCountryWiseScanList { get; set; }
        public List<ProductOSScanHistory> ProductOSWiseScanList { get; set; }
        public PipeBarchat pipeBarchat { get; set; }
        /// <summary>
        /// Vendor breakdown. Each entry holds the vendor's id, name, logo path and scan count.
        /// </summary>
        public List<ProductVendorScanHistory> ProductPerformVendorWiseList { get; set; }
    }

    public class ProductReportHistoryTime
    {
       
        public ProductReportHistoryTime()
        {
            values = new List<ProductReportHistoryTimeValue>();
        }
        public String key { get; set; }
        public string? color { get; set; }
        public List<ProductReportHistoryTimeValue> values { get; set; }
    }
    public class ProductReportHistoryTimeValue
    {
        public string? x { get; set; }
        public int y { get; set; }
    }



    public class ProductScanHistoryCountry
    {
        public ProductScanHistoryCountry()
        {
            TotalScanCount = 0;
        }
        public string? Name { get; set; }
        public int TotalScanCount { get; set; }

    }
    
    public class ProductOSScanHistory
    {
        public ProductOSScanHistory()
        {
            TotalScanCount = 0;
        }
        public string? Name { get; set; }
        public int TotalScanCount { get; set; }
    }
    /// <summary>
    /// The vendor scan count starts at zero, while VendorID, VendorName and LogoPath may stay null.
    /// </summary>
    public class ProductVendorScanHistory
    {
        public ProductVendorScanHistory()
        {
            TotalVendorScanCount = 0;
        }
        public String? VendorID { get; set; }
        public String? VendorName { get; set; }
        public String? LogoPath { get; set; }
        public int TotalVendorScanCount { get; set; }
    }





}
