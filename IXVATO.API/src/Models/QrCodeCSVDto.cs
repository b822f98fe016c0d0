/*
 * One QR code row for CSV export, with column-style property names such as QrCode_Name and
 * Total_Scan.
 */
namespace IXVATO.API.Models
{
    public class QrCodeCSVDto
    {
        public QrCodeCSVDto() {

            // Every row starts with Sr set to 1, and the caller must set it to number the rows.
            Sr = 1;
        }
        public int Sr { get; set; }
        public string? QrCode_Name { get; set; }
        public string? QrCode_Type { get; set; }
        public string? Category_SubCategory_Name { get; set; }
        public int Total_Scan { get; set; }
        public string? Dynamic_Static { get; set; }
        public string? Created_Date { get; set; }
        public string? Owner_Name { get; set; }
        public string? Action { get; set; }
    }

   
}
