/*
 * Report payload for the scan analytics of one personal QR code over a date range. It carries
 * identity and category names, totals, and breakdowns by time, country, OS and category, plus a
 * chart object. Each time series has a key, a color and a list of x/y points, where x is a text
 * label and y an integer count. The constructor sets every string to an empty string and every
 * list to an empty list, so a report with no scans still serializes with all its fields present.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class PersonalQrCodeScanningAnalyticReportModel
    {
        public PersonalQrCodeScanningAnalyticReportModel()
        {
            // DateTime.Now is local server time. Setting both ends to the same instant gives a
            // zero-length range until the caller sets the real dates.
            StartDate = DateTime.Now;
            EndDate = DateTime.Now;
            QrCodeId = "";
            QrCodeName = "";
            CategoryId = "";
            CategoryName = "";
            SubCategoryId = "";
            SubCategoryName = "";
            QrCodeType = "";
            QrCodeString = "";
            TotalScanCount = 0;
            TotalIXVATOWalletSavedCount = 0;
            TotalIXVATOWalletSavedPercent = 0;
            PersonalQrCodeTimeWiseScanList = new List<PersonaQrCodeReportHistoryTime>();
            PersonalQrCodeCountryWiseScanList = new List<PersonalQrCodeScanHistoryCountry>();
            PersonalOSWiseScanList = new List<PersonalQrCodeOSScanHistory>();
            pipeBarchat = new PipeBarchat();
            PersonalQrCodeCategoryWiseScanList = new List<QrCodeScanHistoryScanCategory>();
        }
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }
        public string? QrCodeId { get; set; }
        public string? QrCodeName { get; set; }
        public string? CategoryId { get; set; }
        public string? CategoryName { get; set; }
        public string? SubCategoryId { get; set; }
        public string? SubCategoryName { get; set; }
        public string? QrCodeType { get; set; }

        public string? QrCodeString { get; set; }


        public int TotalScanCount { get; set; }
        
        public int TotalIXVATOWalletSavedCount { get; set; }

        /// <summary>
        /// A decimal, so fractional percentages are kept rather than truncated.
        /// </summary>
        public decimal TotalIXVATOWalletSavedPercent { get; set; }
        public List<PersonaQrCodeReportHistoryTime> PersonalQrCodeTimeWiseScanList { get; set; }
        public List<PersonalQrCodeScanHistoryCountry> PersonalQrCodeCountryWiseScanList { get; set; }
        public List<PersonalQrCodeOSScanHistory> PersonalOSWiseScanList { get; set; }
        public PipeBarchat pipeBarchat { get; set; }
        public List<QrCodeScanHistoryScanCategory> PersonalQrCodeCategoryWiseScanList { get; set; }
    }



    public class PersonaQrCodeReportHistoryTime
    {
        public PersonaQrCodeReportHistoryTime() {
            values = new List<PersonalQrCodeReportHistoryTimeValue>();
        }
        public String key { get; set; }
        public string? color { get; set; }
        public List<PersonalQrCodeReportHistoryTimeValue> values { get; set; }
    }
    public class PersonalQrCodeReportHistoryTimeValue
    {
        public string? x { get; set; }
        public int y { get; set; }
    }



    public class PersonalQrCodeScanHistoryCountry
    {
        public PersonalQrCodeScanHistoryCountry()
        {
            // The explicit zero matches the int default, so a country with no scans reads 0.
            TotalScanCount = 0;
        }
        public string? Name { get; set; }
        public int TotalScanCount { get; set; }

    }

    public class PersonalQrCodeOSScanHistory
    {
        public PersonalQrCodeOSScanHistory()
        {
            TotalScanCount = 0;
        }
        public string? Name { get; set; }
        public int TotalScanCount { get; set; }
    }

}
