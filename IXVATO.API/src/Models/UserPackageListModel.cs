/*
 * Groups a user's name and contact fields with that user's package entries, split into active,
 * previous and pending lists. The constructor creates all three lists, so a new model returns
 * empty lists instead of null.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class UserPackageListModel
    {
        public UserPackageListModel()
        {

            UserActivePackageList = new List<UserSystemPackageFeatureDetail>();
            UserPreviousPackageList = new List<UserSystemPackageFeatureDetail>();
            UserPendingPackageList = new List<UserSystemPackageFeatureDetail>();
        }


        public string _id { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Image { get; set; }

        public List<UserSystemPackageFeatureDetail> UserActivePackageList { get; set; }
        public List<UserSystemPackageFeatureDetail> UserPreviousPackageList { get; set; }
        public List<UserSystemPackageFeatureDetail> UserPendingPackageList { get; set; }

    }
}
