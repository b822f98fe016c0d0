/*
 * Carries an outgoing email: its address fields, plain and HTML bodies, send-attempt fields and a
 * target record. The constructor creates the three request lists, so they start empty rather than
 * null.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Email to send, with the stored queue fields plus the attachments, their saved file paths and
    /// the recipient list of the request.
    /// </summary>
    public class EmailQueueDto
    {
        /// <summary>
        /// Creating the lists here lets callers Add attachments, saved paths and recipients
        /// straight away.
        /// </summary>
        public EmailQueueDto()
        {
            AttachFileList = new List<APPFileInfo>();
            FilePathList = new List<string>();
            ToEmailList = new List<string>();
        }
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        /// <summary>
        /// TryCount and LastSendTryDate are plain fields; nothing in this class changes them or
        /// sets a limit.
        /// </summary>
        public int TryCount { get; set; }
        public DateTime LastSendTryDate { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string TargetID { get; set; }
        /// <summary>
        /// The name TargerType is spelled this way and pairs with TargetID; bindings must use this
        /// exact spelling.
        /// </summary>
        public string TargerType { get; set; }
        public List<APPFileInfo> AttachFileList { get; set; }
        public List<string> FilePathList { get; set; }
        /// <summary>
        /// ToEmailList is separate from To; nothing here keeps the two in step.
        /// </summary>
        public List<string> ToEmailList { get; set; }
    }
}
