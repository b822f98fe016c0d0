/*
 * One numbered row in a product scan list: the product's id, name, image, scan total, QR code type
 * and visitor name.
 */
namespace IXVATO.API.Models
{
    public class ProductTimeWiseModel
    {
        public int Sr { get; set; }
        public string? ProductId { get; set; }
        public string? ProductName { get; set; }
        public string? ImagePath { get; set; }
        public int TotalScanCount { get; set; }

        public string? QrCodeType { get; set; }
        public string? VisitorName { get; set; }
    }
}
