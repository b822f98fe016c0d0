/*
 * One package row for super admin listings: ID, name, web and monthly flags that default to false,
 * and an active user count.
 */
namespace IXVATO.API.Models
{
    public class SuperAdminPackagesDto
    {
        public SuperAdminPackagesDto()
        {
            ActiveTotalUser = 0;
        }
        public string? PackagesID { get; set; }
        public string? PackageName { get; set; }
        public bool IsWeb { get; set; } = false;
        public bool IsMonthly { get; set; } = false;
        public long ActiveTotalUser { get; set; }
    }
}
