/*
 * Wraps the rows of an article export; the list starts empty, so an export with no articles still
 * yields a list.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class ArticleExportModel
    {
        public ArticleExportModel()
        {
            articleDetailDtoLists = new List<ArticleCSVDtoModel>();
        }
        public List<ArticleCSVDtoModel> articleDetailDtoLists { get; set; }
    }
}
