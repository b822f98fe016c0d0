using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Question with its answer in the shared FAQ list.
    /// </summary>
    public class FaqDto
    {
        public string _id { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
