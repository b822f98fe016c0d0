using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    /// <summary>
    /// User contact fields with the list of that user's packages and their features.
    /// </summary>
    public class UserPackageDetailModel
    {
        public UserPackageDetailModel()
        {
            userSystemPackageFeatureList = new List<UserSystemPackageFeatureDetail>();
        }

        public string _id { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Image { get; set; }
        public List<UserSystemPackageFeatureDetail> userSystemPackageFeatureList { get; set; }
    }
}
