/*
 * Holds SMTP server settings, credentials, message content, recipients as a list and attachment
 * file paths for SendEmail.EmailSendAndAttachments, which reads it.
 */
namespace EmailLayer
{
    using System.Collections.Generic;

    public class EmailQueueModelsRequest
    {
        /// <summary>
        /// The constructor body runs after the property initializers, so both lists start empty,
        /// not null, unless a caller assigns null.
        /// </summary>
        public EmailQueueModelsRequest()
        {
            this.FilePathList = new List<string>();
            this.ToEmailList = new List<string>();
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
        public List<string> FilePathList { get; set; }  = default!;
        public List<string> ToEmailList { get; set; }  = default!;
    }
}
