/*
 * Stores one translated string of a company as a resource name and its value, with the deletion
 * flag and audit fields.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Translated text of a company, by resource name.
    /// </summary>
    public class LocaleStringResourceDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        /// <summary>
        /// Lookups go by ResourceName; nothing here stops two entries of one company from sharing a
        /// name.
        /// </summary>
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
