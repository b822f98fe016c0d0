/*
 * One row of an article CSV export, with flat underscore-named columns. The prices are decimals,
 * but Created_Date is already a string, so its format is fixed by the code that fills the row.
 */
namespace IXVATO.API.Models
{
    public class ArticleCSVDtoModel
    {
        /// <summary>
        /// Sr starts at 1 on every new row, so any running row number has to be assigned by the
        /// code that builds the export.
        /// </summary>
        public ArticleCSVDtoModel()
        {
            Sr = 1;
        }
        public int Sr { get; set; }
        public string Article_Number { get; set; }
        public string Article_Name { get; set; }
        public string Category_Name { get; set; }
        public string Sub_Category_Name { get; set; }
        public string Currency_Name { get; set; }
        public decimal Regular_Price { get; set; }
        public decimal Sell_Price { get; set; }
        public string Label_Name { get; set; }
        public string Size_Tabel { get; set; }
        public string Article_SKU { get; set; }
        public string Article_Type_Name { get; set; }
        public int Total_Scans { get; set; }
        public string Created_Date { get; set; }
        public string Owner_Name { get; set; }
    }
}
