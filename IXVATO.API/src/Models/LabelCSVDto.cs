/*
 * One label row for CSV export. Sr starts at 1, so every row keeps that number unless the caller
 * renumbers the rows.
 */
namespace IXVATO.API.Models
{
    public class LabelCSVDto
    {
        public LabelCSVDto()
        {

            Sr = 1;
        }
        public int Sr { get; set; }
        public string? Label_Name { get; set; }
        public string? LabelDescription { get; set; }
        public string? Created_Date { get; set; }
        public string? Owner_Name { get; set; }
    }
}
