using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Certificate of a company, with the owner's name and image and the list fields shown with it.
    /// </summary>
    public class CertificateDto
    {
        public int Sr { get; set; }
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public string Website { get; set; }
        public string _LogoPath { get; set; }
        public string DocumentPath { get; set; }
        public string DocumentUserName { get; set; }
        public bool isCertificateselect { get; set; }
        public string OwnerName { get; set; }
        public string OwnerImage { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
