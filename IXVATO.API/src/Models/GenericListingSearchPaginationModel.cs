/*
 * Holds a GenericListing entity list, created empty in the constructor, beside a TotalCount that
 * is set apart from the list.
 */
using IXVATO.API.Entities;

namespace IXVATO.API.Models
{
    public class GenericListingSearchPaginationModel
    {
        public GenericListingSearchPaginationModel()
        {
            GenericListingList = new List<GenericListing>();
        }
        public int TotalCount { get; set; }
        public List<GenericListing> GenericListingList { get; set; }
    }
}
