using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Category with its subcategories, each with its articles, and the article count of the
    /// category.
    /// </summary>
    public class CategorySubCategoryProductListModel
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
        public int CategoryProductTotalCount { get; set; }
        public List<SubCategoryModelList> SubCategoriesList { get; set; }
    }
}
