/*
 * Holds a role name and two flags, IsSystemRole and IsSubLoginUser, with the deletion flag and
 * audit fields, as plain properties.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// User role.
    /// </summary>
    public class RoleDto
    {
        public string _id { get; set; }
        public string RoleName { get; set; }
        public bool IsSystemRole { get; set; }
        public bool IsSubLoginUser { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
