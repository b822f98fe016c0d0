/*
 * One category row for a CSV export, with its subcategory names as a list and Sr starting at 1.
 * Created_Date is a DateTime here, unlike the string date in article rows.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class CategoryCSVDto
    {
        public CategoryCSVDto()
        {
            Sub_Category_List = new List<string>();
            Sr = 1;
        }
        public int Sr { get; set; }
        public string _Id { get; set; }
        public string Category_Name { get; set; }
        public DateTime Created_Date { get; set; }
        public List<string> Sub_Category_List { get; set; }
        public string Owner_Name { get; set; }
    }
}
