/*
 * Holds a category name and a subcategory name with their scan count. The constructor presets Sr
 * to 1.
 */
namespace IXVATO.API.Models
{
    public class DashboardCategoryCSVDTO
    {
        public DashboardCategoryCSVDTO() {
            Sr = 1;
        }
        public int Sr { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public int Scans { get; set; }
    }
}
