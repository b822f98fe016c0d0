/*
 * Stores one named URL attached to a QR code through QrCodeID, with owning company, deletion flag
 * and audit fields.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Named web link attached to a QR code.
    /// </summary>
    public class QrCodeExternalLinkDTO
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        /// <summary>
        /// The link belongs to whatever QR code record carries this id.
        /// </summary>
        public string QrCodeID { get; set; }
        public string Name { get; set; }
        public string LinkURL { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
