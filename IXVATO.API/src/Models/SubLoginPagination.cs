/*
 * One page of sub-login user records with total and published counts. The list starts empty rather
 * than null.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class SubLoginPagination
    {
        public SubLoginPagination() 
        {
            SubloginList = new List<UserCompanyDto>();
        }
        public int TotalCount { get; set; }
        public int TotalPublishedCount { get; set; }
        public List<UserCompanyDto> SubloginList { get; set; }
    }
}
