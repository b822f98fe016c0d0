/*
 * Export table held entirely as strings. HeadingList gives the column headings, and each
 * ResultList1 entry wraps one row's ResultList of cell values. Nothing here ties a row's cell
 * count to the number of headings.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class ArticleProductExportStringModel
    {
        public ArticleProductExportStringModel()
        {
            HeadingList = new List<string>();
            ResultList1 = new List<ArticleProductExportResultStringModel>();
        }

        public List<string> HeadingList { get; set; }
        public List<ArticleProductExportResultStringModel> ResultList1 { get; set; }
    }

    public class ArticleProductExportResultStringModel
    {
        public ArticleProductExportResultStringModel()
        {
            ResultList = new List<string>();
        }
        public List<string> ResultList { get; set; }
    }
}
