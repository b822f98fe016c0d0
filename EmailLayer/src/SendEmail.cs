/*
 * Sends HTML email over SMTP in two forms: EmailSend takes recipients as comma-separated strings
 * with optional Bcc, while EmailSendAndAttachments takes a recipient list and attaches files by
 * path. Both build an SmtpClient from the request's host, port, credentials and SSL flag, fill a
 * MailMessage and send it synchronously. Each reports the outcome as a string instead of throwing:
 * "success", or the message of the exception that stopped it.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace EmailLayer
{
    public class SendEmail
    {
        public string EmailSend(EmailQueueRequest emailQueueRequest)
        {
            string status = "failed";
            try
            {
                SmtpClient smtpClient = new SmtpClient(emailQueueRequest.Hostname);
                smtpClient.Port = emailQueueRequest.Port;
                smtpClient.Credentials = new NetworkCredential(emailQueueRequest.Username, emailQueueRequest.EmailPassword);
                smtpClient.EnableSsl = emailQueueRequest.IsSSL;


                MailMessage message = new MailMessage();
                message.Subject = emailQueueRequest.Subject;
                message.Body = emailQueueRequest.Body; 
                message.IsBodyHtml = true;


                if (!string.IsNullOrEmpty(emailQueueRequest.ToEmail))
                {
                    var toaddress = emailQueueRequest.ToEmail.Split(',');


                    if (toaddress != null)
                    {
                        for (int i = 0; i < toaddress.Length; i++)
                        {

                            message.To.Add(toaddress[i].Trim().ToString());
                        }

                    }

                }

                // Skipped when BccEmail is null or empty, the constructor's default; otherwise
                // parsed like ToEmail.
                if (!string.IsNullOrEmpty(emailQueueRequest.BccEmail))
                {
                    var bccaddress = emailQueueRequest.BccEmail.Split(',');


                    if (bccaddress != null)
                    {
                        for (int i = 0; i < bccaddress.Length; i++)
                        {

                            message.Bcc.Add(bccaddress[i].Trim().ToString());
                        }

                    }

                }



                // The sender address doubles as its display name.
                message.From = new MailAddress(emailQueueRequest.FromEmail, emailQueueRequest.FromEmail);
                smtpClient.Send(message);
                status = "success";
            }
            catch (Exception ex)
            {
                // Callers must compare the result with "success", since any failure, from a
                // malformed address to a refused connection, comes back only as its message.
                status = ex.Message;
            }




            return status;




        }

        public string EmailSendAndAttachments(EmailQueueModelsRequest emailQueueRequest)
        {
            string status = "failed";

            try
            {
                SmtpClient smtpClient = new SmtpClient(emailQueueRequest.Hostname);
                smtpClient.Port = emailQueueRequest.Port;
                smtpClient.Credentials = new NetworkCredential(emailQueueRequest.Username, emailQueueRequest.EmailPassword);
                smtpClient.EnableSsl = emailQueueRequest.IsSSL;


                MailMessage message = new MailMessage();
                message.Subject = emailQueueRequest.Subject;
                message.Body = emailQueueRequest.Body;
                message.IsBodyHtml = true;



                if(emailQueueRequest.FilePathList.Count > 0)
                {
                    foreach (var filePath in emailQueueRequest.FilePathList)
                    {
                        // Each path is opened as the Attachment is built, so a missing file throws
                        // here before anything is sent.
                        message.Attachments.Add(new Attachment(filePath));
                    }
                }
                





                if (emailQueueRequest.ToEmailList.Count > 0)
                {
                    foreach (var email in emailQueueRequest.ToEmailList)
                    {
                        // Entries are trimmed but not split, so each item must hold one address.
                        message.To.Add(email.Trim().ToString());
                    }
                }

                message.From = new MailAddress(emailQueueRequest.FromEmail, emailQueueRequest.FromEmail);
                smtpClient.Send(message);
                // Releases the file streams the attachments opened.
                message.Attachments.Dispose();
                status = "success";
            }
            catch (Exception ex)
            {
                status = ex.Message;
            }




            return status;




        }
    }
}
