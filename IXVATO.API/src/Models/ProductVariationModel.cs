/*
 * An article with its category and subcategory, each held both as an id and as CategoryDto
 * details, plus its attribute value mappings and a total count.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class ProductVariationModel
    {
        public ProductVariationModel()
        {

            attributeValueMappingList = new List<AttributeValueMappingDto>();
            // isshow defaults to true and the mapping list starts empty, so a new instance is
            // visible and can be enumerated without a null check.
            isshow = true;
        }
        public String articleId { get; set; }
        public String ArticleName { get; set; }
        public string UserCompanyID { get; set; }
        public bool isshow { get; set; }
        public string ArticleNumber { get; set; }
        public string ProductImage { get; set; }
        public string CategoryID { get; set; }
        public CategoryDto Categorydetail { get; set; }
        public string SubCategoryID { get; set; }
        public CategoryDto Subcategorydetail { get; set; }

        public int TotalCount { get; set; }

        public List<AttributeValueMappingDto> attributeValueMappingList { get; set; }
    }
}
