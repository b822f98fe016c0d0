/*
 * Links one article to a list of certificate IDs for a user company. Every member is nullable, so
 * any of them may be absent.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class ArticleCertificateMappingDto
    {
        [DefaultValue("61829fb5b3bcb96531cfb14b")]
        public string? articleId { get; set; }
        [DefaultValue("Certifcate")]
        public string? fileType { get; set; }

        public List<string>? certificateId { get; set; }

        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string? userCompanyID { get; set; }
    }
}
