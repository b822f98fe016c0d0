/*
 * One page of label search results with the overall match count. LabelList is empty, never null,
 * right after construction.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class LabelSearchPaginationModel
    {
        public LabelSearchPaginationModel() {
            LabelList = new List<LabelDto>();
        }
        public int TotalCount { get; set; }
        public List<LabelDto> LabelList { get; set; }
    }
}
