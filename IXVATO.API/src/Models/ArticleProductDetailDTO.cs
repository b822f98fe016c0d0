using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Article listed under a subcategory in the app, with its category names, image and wallet
    /// fields.
    /// </summary>
    public class ArticleProductDetailDTO
    {
        public string ArticleProductID { get; set; }
        public string Name { get; set; }
        public string CategoryID { get; set; }
        public string CategoryName { get; set; }
        public string SubCategoryID { get; set; }
        public string SubCategoryName { get; set; }
        public string ImagePath { get; set; }
        public string Remarks { get; set; }
        public bool IsAlarmSet { get; set; }
        public string OldScanURL { get; set; }
        public string QrCodeContent { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
