/*
 * One page of articles with two separate totals, TotalCount and TotalPublishedCount. The list
 * starts empty, so an empty page returns an empty list rather than null.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class ArticleProductPagination
    {
        public ArticleProductPagination()
        {
            ArticleProductList = new List<ArticleProductDto>();
        }
        public int TotalCount { get; set; }
        public int TotalPublishedCount { get; set; }
        public List<ArticleProductDto> ArticleProductList { get; set; }
    }
}
