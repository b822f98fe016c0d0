/*
 * Password setting for a QR code: its id, whether a password is set, and the password text. The
 * flag starts false.
 */
using System;

namespace IXVATO.API.Models
{
    public class QrCodePasswordModel
    {
        public QrCodePasswordModel() {
            IsQrCodePasswordSet = false;
        }

        public String? QRCodeID { get; set; }
        public bool IsQrCodePasswordSet { get; set; }
        public String? QrCodePassword { get; set; }

        
    }
}
