/*
 * Declares the same eleven properties as SubCategoryModel, under the same names and types. Values
 * copy across member by member, but the two types are not interchangeable in code.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Subcategory of a category.
    /// </summary>
    public class SubCategoryListModel
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ParentID holds the id of the category this subcategory sits under.
        /// </summary>
        public string ParentID { get; set; }
        public bool IsDefault { get; set; }
        public bool IsMobileAPP { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
