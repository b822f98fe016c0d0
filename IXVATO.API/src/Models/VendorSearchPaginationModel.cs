/*
 * Pairs a page of vendors with a separate TotalCount. The vendor list starts empty, not null.
 */
using IXVATO.API.Entities;

namespace IXVATO.API.Models
{
    public class VendorSearchPaginationModel
    {
        public VendorSearchPaginationModel()
        {
            VendorList = new List<VendorDto>();

        }
        public int TotalCount { get; set; }
        public List<VendorDto> VendorList { get; set; }
    }
}
