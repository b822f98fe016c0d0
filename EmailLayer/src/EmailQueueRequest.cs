/*
 * Holds SMTP server settings, credentials and message content for SendEmail.EmailSend, where
 * ToEmail and BccEmail are comma-separated address strings.
 */
namespace EmailLayer
{
    public class EmailQueueRequest
    {
        public EmailQueueRequest()
        {
            // An empty BccEmail makes EmailSend skip blind copies.
            this.BccEmail = "";
        }
        public string Username { get; set; } = default!;
        public string Hostname { get; set; } = default!;
        public string FromEmail { get; set; }  = default!;
        public string EmailPassword { get; set; }  = default!;
        public int Port { get; set; }
        public bool IsSSL { get; set; }
        public bool AddSSL { get; set; }
        public string ToEmail { get; set; }  = default!;
        public string BccEmail { get; set; }  = default!;
        public string Subject { get; set; }  = default!;
        public string Body { get; set; }  = default!;
    }
}
