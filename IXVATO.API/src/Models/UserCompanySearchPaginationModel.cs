/*
 * Pairs a page of companies with a TotalCount kept apart from the list's own Count. The list
 * starts empty.
 */
using IXVATO.API.Entities;

namespace IXVATO.API.Models
{
    public class UserCompanySearchPaginationModel
    {
        public UserCompanySearchPaginationModel()
        {
            UserCompanyList = new List<UserCompany>();
        }

        public int TotalCount { get; set; }
        public List<UserCompany> UserCompanyList { get; set; }
    }
}
