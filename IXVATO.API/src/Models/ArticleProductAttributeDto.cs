/*
 * Models an article attribute with its values nested. Unlike the entity, it has no BSON mapping
 * attributes, so _id is a plain string here.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Article attribute with the list of its values.
    /// </summary>
    public class ArticleProductAttributeDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string ArticleID { get; set; }
        public string AttributeName { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        /// <summary>
        /// The list has no initializer, so it is null until set. AttributeValueDto in turn holds an
        /// ArticleProductAttributeDto, so the two types can nest each other.
        /// </summary>
        public List<AttributeValueDto> ArticleAttributeValue { get; set; }
    }
}
