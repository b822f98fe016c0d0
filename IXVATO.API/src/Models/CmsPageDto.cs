/*
 * Holds the title, heading and two descriptions of a content page, with the deletion flag and
 * audit fields, as plain properties.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Content page looked up by its SystemName.
    /// </summary>
    public class CmsPageDto
    {
        public string _id { get; set; }
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Heading { get; set; }
        /// <summary>
        /// SmallDescription and FullDescription are separate strings; nothing here derives one from
        /// the other.
        /// </summary>
        public string SmallDescription { get; set; }
        public string FullDescription { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
