/*
 * Total user count for a period given as string dates, with a per-package breakdown list that
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class SuperAdminUserDetailsDto
    {
        public SuperAdminUserDetailsDto() 
        {
            TotalUser = 0;
            superAdminPackageslist = new List<SuperAdminPackagesDto>();
        }
        public long TotalUser { get; set; }     
        public string StartDate { get; set; }
        public string EndDate { get; set; }

        public List<SuperAdminPackagesDto> superAdminPackageslist { get; set; }
    }
}
