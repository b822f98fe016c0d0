/*
 * Holds a certificate's name, website, creation date text and owner name. The constructor presets
 * Sr to 1 on each new instance.
 */
namespace IXVATO.API.Models
{
    public class CertificateCSVDto
    {
        public CertificateCSVDto() {
            Sr = 1;
        }
        public int Sr { get; set; }
        public string CertificateName { get; set; }
        public string CertificateWebsite { get; set; }
        public string Created_Date { get; set; }
        public string Owner_Name { get; set; }
    }
}
