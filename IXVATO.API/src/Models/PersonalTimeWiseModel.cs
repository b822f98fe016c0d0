/*
 * One numbered row in a personal QR scan list: id, name, image, scan total, QR code type and
 * visitor name. No defaults are set.
 */
namespace IXVATO.API.Models
{
    public class PersonalTimeWiseModel
    {  
        public int Sr { get; set; }
        public string? PersonalId { get; set; }
        public string? PersonalName { get; set; }
        public string? ImagePath { get; set; }
        public int TotalScanCount { get; set; }
        public string? QrCodeType { get; set; }
        public string? VisitorName { get; set; }
    }
}
