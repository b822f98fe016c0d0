using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// One dropdown entry: the shown text and the id as value.
    /// </summary>
    public class SelectListItemModel
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
