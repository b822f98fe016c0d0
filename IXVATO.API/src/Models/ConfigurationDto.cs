/*
 * Stores one named setting of a company as a name and value pair, with the deletion flag and audit
 * fields.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Named configuration value of one company.
    /// </summary>
    public class ConfigurationDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Value is text whatever the setting means, so callers convert it themselves.
        /// </summary>
        public string Value { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
