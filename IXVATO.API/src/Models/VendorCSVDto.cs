/*
 * One vendor row for CSV output. Every value, dates included, is a string, so callers must format
 * values before filling it. Sr starts at 1 for each new row.
 */
namespace IXVATO.API.Models
{
    public class VendorCSVDto
    {
        public VendorCSVDto()
        {
            Sr = 1;
        }
        public int Sr { get; set; }
        public string Vendor_Name { get; set; }
        public string Vendor_Email { get; set; }
        public string Vendor_Website { get; set; }
        public string Contact_Number { get; set; }
        public string Vendor_Address { get; set; }
        public string Vendor_Description { get; set; }
        
        public string Added_Date { get; set; }
        public string Created_Date { get; set; }
        public string Owner_Name { get; set; }
    }
}
