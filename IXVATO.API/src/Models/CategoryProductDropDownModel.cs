/*
 * Carries one article product's identifier, display name and image path as strings.
 */
namespace IXVATO.API.Models
{
    public class CategoryProductDropDownModel
    {
        public string ArticleProductId { get; set; }
        public string ArticleProductName { get; set; }
        public string ImagePath { get; set; }
    }
}
