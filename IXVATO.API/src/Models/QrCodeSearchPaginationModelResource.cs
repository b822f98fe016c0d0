/*
 * One page of QR code results plus overall totals. TotalCount and TotalPublishedCount are kept
 * apart from the page, which starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class QrCodeSearchPaginationModelResource
    {
        public QrCodeSearchPaginationModelResource() 
        {
            QrCodeListResource = new List<QrCodeResourceDto>();
        }
        public int TotalCount { get; set; }
        public int TotalPublishedCount { get; set; }
        public List<QrCodeResourceDto> QrCodeListResource { get; set; }
    }
}
