/*
 * Holds a CertificateDto list, created empty in the constructor, beside a Totalcount that is set
 * apart from the list's size.
 */
namespace IXVATO.API.Models
{
    public class CertificateSearchPaginationModel
    {
        public CertificateSearchPaginationModel(){
            CertificateList = new List<CertificateDto>();
        }
        public int Totalcount{get;set;}
        public List<CertificateDto> CertificateList { get; set; }
    }
}
