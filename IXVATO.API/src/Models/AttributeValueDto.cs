using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// One value of an article attribute, with the attribute it belongs to.
    /// </summary>
    public class AttributeValueDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string ArticleID { get; set; }
        public string AttributeID { get; set; }
        public ArticleProductAttributeDto ArticleProductAttribute { get; set; }
        public string Value { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
