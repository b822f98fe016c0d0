/*
 * Carries an email chat message's target ID and type, render text, sender email and name, QR code
 * ID and message text, plus an ischatsendme flag. No defaults are set, so the strings start null
 * and the flag starts false.
 */
namespace IXVATO.API.Models
{
    public class EmailchatmessageModel
    {
        public string TargetID { get; set; }
        public string TargetType { get; set; }
        public string Render { get; set; }
        public string FromUserEmail { get; set; }
        public string FromUserName { get; set; }
        public string QrCodeID { get; set; }
        public string Description { get; set; }
        public bool ischatsendme { get; set; }

    }
}
