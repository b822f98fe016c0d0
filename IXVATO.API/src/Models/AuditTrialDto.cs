/*
 * Holds only the id, owning company, deletion flag and created/updated audit fields of an audit
 * entry, as plain properties with no logic.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Audit trail record of one company.
    /// </summary>
    public class AuditTrialDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
