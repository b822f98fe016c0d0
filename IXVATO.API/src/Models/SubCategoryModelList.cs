/*
 * Puts one subcategory together with its article rows and a count. There is no constructor, so
 * ArticleProductList is null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Subcategory with its articles and their count.
    /// </summary>
    public class SubCategoryModelList
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public string ParentID { get; set; }
        public bool IsMobileAPP { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        /// <summary>
        /// The count is set on its own and is not read from the list, so it can differ from the
        /// list length.
        /// </summary>
        public int SubCategoryProductTotalCount { get; set; }
        public List<ArticleProductDetailDTO> ArticleProductList { get; set; }
    }
}
