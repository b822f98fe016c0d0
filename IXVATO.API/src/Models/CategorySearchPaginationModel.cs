/*
 * Holds a CategoryDto list beside a Totalcount. The constructor creates the list empty, so items
 * can be added at once, and Totalcount is set apart from the list's size.
 */
namespace IXVATO.API.Models
{
    public class CategorySearchPaginationModel
    {
        public CategorySearchPaginationModel(){
            CategoryList = new List<CategoryDto>();
        }
        public int Totalcount{get;set;}
        public List<CategoryDto> CategoryList { get; set; }
    }
}
