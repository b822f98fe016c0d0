/*
 * One row of a time-wise scan report: serial number, article ID, name and image, total scan count,
 * QR code type and visitor name.
 */
using IXVATO.API.Models;

namespace IXVATO.API.Models
{
    public class TimeWiseReportArticle
    {
        public int Sr { get; set; }

        public string ArticleId { get; set; }

        public string ArticleName { get; set; }

        public string ImagePath { get; set; }

        public int TotalScanCount { get; set; }

        public string QrCodeType { get; set; }

        public string VisitorName { get; set; }

    }
}
