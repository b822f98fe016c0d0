/*
 * Stores one named URL tied to an article segment through ArticleSegmentID, with owning company,
 * deletion flag and audit fields.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Named web link of an article segment.
    /// </summary>
    public class ExternalLinkDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        /// <summary>
        /// This id is the only link from the link to its segment; the link belongs to whatever
        /// segment record carries this id.
        /// </summary>
        public string ArticleSegmentID { get; set; }
        public string Name { get; set; }
        public string LinkURL { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
