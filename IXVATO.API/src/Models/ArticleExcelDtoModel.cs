/*
 * One row of an article spreadsheet. It has the columns of ArticleCSVDtoModel without Sr,
 * Total_Scans, Created_Date and Owner_Name, and adds UserID. The constructor sets nothing, so the
 * strings start null and both prices start at zero.
 */
namespace IXVATO.API.Models
{
    public class ArticleExcelDtoModel
    {
        public ArticleExcelDtoModel()
        {
        }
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
        public string UserID { get; set; }
        public string Article_Type_Name { get; set; }



    }
}
