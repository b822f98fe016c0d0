/*
 * Holds one article variant as plain get/set properties with no logic of its own. Up to five
 * attribute values describe the variant, beside price, stock, SKU and scan count, plus the usual
 * deletion flag and created/updated audit fields.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// One variant of an article, with its row number, QR code and show flag for lists.
    /// </summary>
    public class AttributeValueMappingDto
    {
        public int Sr { get; set; }
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string ArticleID { get; set; }
        public string AttributeValue1 { get; set; }
        public string AttributeValue2 { get; set; }
        public string AttributeValue3 { get; set; }
        public string AttributeValue4 { get; set; }
        public string AttributeValue5 { get; set; }
        public string AttributeImagePath { get; set; }
        /// <summary>
        /// Price is text, not a number, so any sum or comparison on it needs parsing first.
        /// </summary>
        public string Price { get; set; }
        public int Qty { get; set; }
        public string SKU { get; set; }
        public bool IsPublished { get; set; }
        public int TotalScans { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string QRCode { get; set; }
        /// <summary>
        /// The lower-case name is used as it stands by anything that binds or serializes this
        /// member.
        /// </summary>
        public bool isshow { get; set; }
    }
}
