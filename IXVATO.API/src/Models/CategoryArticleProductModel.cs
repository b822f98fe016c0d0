/*
 * Puts one category record together with its subcategories and article rows in a single object.
 * The constructor creates both lists; every other member is a plain stored field.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Category with its subcategories and articles. Both lists start empty.
    /// </summary>
    public class CategoryArticleProductModel
    {
        /// <summary>
        /// Both lists are created here, so a new instance can take Add calls at once. A setter can
        /// still replace either list later, including with null.
        /// </summary>
        public CategoryArticleProductModel()
        {
            subCategoryModelList = new List<SubCategoryModel>();
            ArticleProductList = new List<ArticleProductDto>();
        }
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public string ParentID { get; set; }
        public bool IsDefault { get; set; }
        public bool IsMobileAPP { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public List<SubCategoryModel> subCategoryModelList { get; set; }
        public List<ArticleProductDto> ArticleProductList { get; set; }
    }
}
