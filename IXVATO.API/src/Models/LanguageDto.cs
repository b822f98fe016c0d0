/*
 * Holds one language name listed for a company, with the deletion flag and created/updated audit
 * fields, as plain properties.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Language listed for a company.
    /// </summary>
    public class LanguageDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
