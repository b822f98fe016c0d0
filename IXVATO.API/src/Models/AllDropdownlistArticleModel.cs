/*
 * Gathers the option lists for an article form into one response: categories, subcategories,
 * labels, article types and suppliers, each as SelectListItemModel entries.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class AllDropdownlistArticleModel
    {
        /// <summary>
        /// Every list starts empty, so a section with no options comes out as an empty list rather
        /// than null.
        /// </summary>
        public AllDropdownlistArticleModel()
        {
            Categorydetail = new List<SelectListItemModel>();
            SubCategorydetail = new List<SelectListItemModel>();
            LabelDetail = new List<SelectListItemModel>();
            Articletype = new List<SelectListItemModel>();
            Supplierdetail = new List<SelectListItemModel>();
        }
        public List<SelectListItemModel> Categorydetail { get; set; }
        public List<SelectListItemModel> SubCategorydetail { get; set; }
        public List<SelectListItemModel> LabelDetail { get; set; }
        public List<SelectListItemModel> Articletype { get; set; }
        public List<SelectListItemModel> Supplierdetail { get; set; }

    }
}
