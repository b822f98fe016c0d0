/*
 * Holds one entry of a lookup list. Category groups entries of one kind, and ParentID can nest an
 * entry under another.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Lookup list entry, grouped by Category.
    /// </summary>
    public class GenericListingDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        /// <summary>
        /// Category is free text, so entries share a group only when their strings match exactly.
        /// </summary>
        public string Category { get; set; }
        public string Name { get; set; }
        public string OtherName { get; set; }
        public string Description { get; set; }
        public string ParentID { get; set; }
        /// <summary>
        /// IsDefault is a plain flag; nothing here limits it to one entry per category.
        /// </summary>
        public bool IsDefault { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
