/*
 * A batch of QR codes for one product or product attribute: batch number, quantity, created,
 * manufacture and expiry dates, and an e-warranty flag.
 */
using System;

namespace IXVATO.API.Models
{
	public class QrcodeBatchNumberModel
	{
        public string _id { get; set; }
        public string ProductID { get; set; }
        public string? ProductName { get; set; }
        public string ProductAttributeID { get; set; }
        public string ProductAttributeName { get; set; }
        public string BatchNumber { get; set; }
        public int QrcodeQty { get; set; }
        public DateTime CreatedDate { get; set; }     
        /// <summary>
        /// These are non-nullable value types, so any date left unset reads DateTime.MinValue.
        /// </summary>
        public DateTime Expirydate { get; set; }
        public DateTime Manufacturedate { get; set; }
        public bool EnableEWarranty { get; set; }
        public bool isProductAttribute { get; set; }

      
      
    }
}
