/*
 * Record for a category or subcategory, with owner info and its subcategories given both as plain
 * names and as SubCategoryListModel objects, plus an optional single subCategoryDetail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class CategoryDto
    {
        /// <summary>
        /// Both subcategory lists start empty and IsMobileAPP starts false; subCategoryDetail stays
        /// null.
        /// </summary>
        public CategoryDto()
        {
            SubCategoryList = new List<string>();
            subCategoryModelList = new List<SubCategoryListModel>();
            IsMobileAPP = false;
        }
        public int Sr { get; set; }

        [DefaultValue("60cf5db619a735af508byu99")]
        public string? _id { get; set; }

        [DefaultValue("703b98c352c544bdf1501ac08")]
        public string? UserCompanyID { get; set; }
        public string Name { get; set; }

        [DefaultValue("60cf5db619a735af508byu99")]
        public string? CreatedBy { get; set; }

        [DefaultValue("60cf5db619a735af508byu99")]
        public string? UpdatedBy { get; set; }

        [DefaultValue("0")]
        public string? ParentID { get; set; }
        /// <summary>
        /// CreatedDate and UpdatedDate stay at DateTime.MinValue until they are set.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsDefault { get; set; }
        public bool IsMobileAPP { get; set; }
        public string? OwnerName { get; set; }
        public string? OwnerImage { get; set; }
        public List<string>? SubCategoryList { get; set; }
        public List<SubCategoryListModel>? subCategoryModelList { get; set; }
        public SubCategoryListModel? subCategoryDetail { get; set; }
    }
}
