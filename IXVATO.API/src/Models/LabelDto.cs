using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Label of a company; Sr, OwnerName and OwnerImage are filled for list views.
    /// </summary>
    public class LabelDto
    {
        public string _id { get; set; }
        public int Sr { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LogoPath { get; set; }
        public string OwnerName { get; set; }
        public string OwnerImage { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
