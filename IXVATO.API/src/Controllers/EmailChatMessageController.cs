/*
 * Handles email-based chat between end users and a company: saving messages, sending notification
 * emails, listing chat users and products, exporting conversations as CSV, and deleting messages.
 * Both send actions follow one chain: persist through EmailchatMessageService, load SMTP settings,
 * load an HTML template by identifier, fill its placeholders, send with SendEmail, and on
 * "success" record the mail through EmailQueueService. Tenant-scoped actions read the company id
 * from the userCompanyID header. Authorization is set per action rather than on the class.
 */
using AutoMapper;
using CsvHelper.Configuration;
using CsvHelper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System.Globalization;
using System.Net;
using System.Text;
using EmailLayer;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/emailChatMessage")]
    [ApiController]
    public class EmailChatMessageController : ControllerBase
    {
        private readonly EmailchatMessageService _emailchatMessageService;

        private readonly SendEmail _sendEmail;

        private readonly EmailHtmlTemplateService _emailHtmlTemplateService;

        private readonly EmailSMTPService _emailSMTPService;
        private readonly EmailQueueService _emailQueueService;

        private readonly FileUploadService _fileUploadService;

        public EmailChatMessageController(EmailchatMessageService emailchatMessageService, SendEmail sendEmail, EmailQueueService emailQueueService, EmailHtmlTemplateService emailHtmlTemplateService, FileUploadService fileUploadService, EmailSMTPService emailSMTPService)
        {
            _emailchatMessageService = emailchatMessageService;
            _emailHtmlTemplateService = emailHtmlTemplateService;
            _emailSMTPService = emailSMTPService;
            _emailQueueService = emailQueueService;
            _fileUploadService = fileUploadService;
            _sendEmail = sendEmail;
        }

        /// <summary>
        /// Quotes one CSV field following RFC 4180. A value containing a comma, double quote, CR or
        /// LF is wrapped in double quotes with inner quotes doubled, so Hi, "Bob" becomes "Hi,
        /// ""Bob""". Other values pass through unchanged, and null becomes an empty field.
        /// </summary>
        private static string CsvField(object field)
        {
            string value = Convert.ToString(field) ?? "";
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        /// <summary>
        /// This action has no Authorize attribute, so it is reachable without the authentication
        /// the admin actions require.
        /// </summary>
        [Route("CreateEmailChatMessageByEndUser")]
        [HttpPost]
        public async Task<IActionResult> CreateEmailChatMessageByEndUser(EmailchatmessageModel request)
        {
            
            ChatResponseModel response = new ChatResponseModel();

            // The message must be saved first. A null result or one without an _id yields 404, and
            // no email is sent.
            var res = await _emailchatMessageService.CreateEmailChatMessageByEndUser(request);

            if (res != null && res._id != "" && res._id != null)
            {

                // When the end user asked for a copy, a confirmation goes to their own address.
                // Otherwise saving alone counts as success.
                if (request.ischatsendme)
                {
                    EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                    // An SMTP settings record without an _id is treated the same as no record at
                    // all.
                    if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                    {
                        EmailHtmlTemplate emailTemplateDetail = new EmailHtmlTemplate();


                        emailTemplateDetail = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("Emailchat");
                        if (emailTemplateDetail != null && !string.IsNullOrEmpty(emailTemplateDetail._id))
                        {
                            // The placeholders are filled from the saved record, not the request,
                            // and each value is HTML-encoded before it goes into the HTML body.
                            // The fetched template object's Body is overwritten with the filled
                            // text.
                            emailTemplateDetail.Body = emailTemplateDetail.Body
                          .Replace("_username_", WebUtility.HtmlEncode(res.Username))
                          .Replace("_useremail_", WebUtility.HtmlEncode(res.UserEmail))
                          .Replace("_body_text_", WebUtility.HtmlEncode(res.BodyText))
                          .Replace("_ProductName_", WebUtility.HtmlEncode(res.ProductName));

                            EmailQueueRequest emailRequest = new EmailQueueRequest();
                            emailRequest.Hostname = emailSMTP.Hostname;
                            emailRequest.Port = emailSMTP.Port;
                            emailRequest.Username = emailSMTP.Username;
                            emailRequest.FromEmail = emailSMTP.FromEmail;
                            emailRequest.EmailPassword = emailSMTP.EmailPassword;
                            emailRequest.IsSSL = emailSMTP.IsSSL;
                            emailRequest.Subject = emailTemplateDetail.Subject;
                            emailRequest.Body = emailTemplateDetail.Body;
                            // The recipient is the sender's own address taken from the request.
                            emailRequest.ToEmail = request.FromUserEmail;

                            // Only the exact string "success" counts as sent. Any other return
                            // leaves Issucces false and sets an explanatory message.
                            var send = _sendEmail.EmailSend(emailRequest);

                            if (send == "success")
                            {
                                // Only mail that was sent is logged to the queue, with a blank
                                // company id and the send time as LastSendTryDate. The result of
                                // the save is not checked.
                                EmailQueue eq = new EmailQueue();
                                eq.UserCompanyID = "";
                                eq.From = emailSMTP.FromEmail;
                                eq.To = request.FromUserEmail;
                                eq.BCC = emailRequest.BccEmail;
                                eq.Name = request.FromUserName;
                                eq.Email = emailSMTP.FromEmail;
                                eq.Subject = emailRequest.Subject;
                                eq.Body = emailRequest.Body;
                                eq.LastSendTryDate = DateTime.Now;

                                var res_send = _emailQueueService.SaveEmailDetail(eq);

                                response.Message = "succes";
                                response.Issucces = true;
                            }
                            else
                            {
                                response.Message = "Email not send by user";
                            }
                        }
                        else
                        {
                            response.Message = "Email template not found";
                        }
                    }
                    else
                    {
                        response.Message = "Email detail not found";
                    }
                }
                else
                {
                    response.Message = "succes";
                    response.Issucces = true;
                }



                // Reaching this point means the message was saved, so the status is 200 even when
                // the email step failed; Issucces tells the two cases apart.
                return Ok(response);
            }
            else
                return NotFound();
        }


        [Authorize]
        [Route("adminsendEmailChatMessage")]
        [HttpPost]
        public async Task<IActionResult> AdminsendEmailChatMessage(AdminEmailchatmessageModel request)
        {
            ChatResponseModel response = new ChatResponseModel();

            // Unlike the end-user action, a failed save here still returns 200, with an empty
            // response whose Issucces stays false.
            var res = await _emailchatMessageService.adminsendEmailChatMessage(request);
            if (res != null && res._id != null)
            {


                EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                {
                    EmailHtmlTemplate emailTemplateDetail = new EmailHtmlTemplate();


                    // Uses the "Inquiryresponsechat" template and addresses the mail to the
                    // UserEmail stored on the saved record, not to anything in the request.
                    emailTemplateDetail = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("Inquiryresponsechat");
                    if (emailTemplateDetail != null && !string.IsNullOrEmpty(emailTemplateDetail._id))
                    {
                        EmailQueueRequest emailRequest = new EmailQueueRequest();
                        emailRequest.Hostname = emailSMTP.Hostname;
                        emailRequest.Port = emailSMTP.Port;
                        emailRequest.Username = emailSMTP.Username;
                        emailRequest.FromEmail = emailSMTP.FromEmail;
                        emailRequest.EmailPassword = emailSMTP.EmailPassword;
                        emailRequest.IsSSL = emailSMTP.IsSSL;
                        emailRequest.Subject = emailTemplateDetail.Subject;

                        emailTemplateDetail.Body = emailTemplateDetail.Body
                           .Replace("_username_", WebUtility.HtmlEncode(res.Username))
                           .Replace("_ProductName_", res.ProductName)
                           .Replace("_body_text_", res.BodyText);

                        emailRequest.Body = emailTemplateDetail.Body;
                        emailRequest.ToEmail = res.UserEmail;

                        var send = _sendEmail.EmailSend(emailRequest);

                        if (send == "success")
                        {
                            // A successful send is logged to the queue with a blank company id and
                            // name, and the save result is ignored.
                            EmailQueue eq = new EmailQueue();
                            eq.UserCompanyID = "";
                            eq.From = emailSMTP.FromEmail;
                            eq.To = res.UserEmail;
                            eq.BCC = emailRequest.BccEmail;
                            eq.Name = "";
                            eq.Email = emailSMTP.FromEmail;
                            eq.Subject = emailRequest.Subject;
                            eq.Body = emailRequest.Body;
                            eq.LastSendTryDate = DateTime.Now;

                            var res_send = _emailQueueService.SaveEmailDetail(eq);
                            response.Issucces = true;
                            response.Message = "success";
                        }
                        else
                        {
                            response.Message = "Email not send by user";
                        }
                    }
                    else
                    {
                        response.Message = "Email template not found";
                    }
                }
                else
                {
                    response.Message = "Email detail not found";
                }
            }
            return Ok(response);
        }

        [Authorize]
        [Route("WebemailChatUserListByUserCompanyID")]
        [HttpGet]
        public async Task<IActionResult> WebemailChatUserListByUserCompanyID()
        {
            var chatUserList = new List<EmailChatUserListModel>();

            // Without the header, or when the service returns null or nothing, the result is an
            // empty list with 200 rather than 404.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objChatUserList = await _emailchatMessageService.WebemailChatUserListByUserCompanyID(Convert.ToString(Request.Headers["userCompanyID"])).ConfigureAwait(false);
                if (objChatUserList != null && objChatUserList.Count > 0)
                {
                    chatUserList.AddRange(objChatUserList);
                }

            }
            else
                chatUserList = new List<EmailChatUserListModel>();


            return Ok(chatUserList);
        }


        [Route("GetemailChatUserListByUserCompanyID")]
        [HttpPost]
        public IActionResult GetemailChatUserListByUserCompanyID(List<string> productIds)
        {
            var chatUserList = new List<DropdownSelect>();

            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // productIds is forwarded unchanged together with the header's company id. The
                // result is copied into a fresh list so null never reaches the caller.
                var objChatUserList = _emailchatMessageService.DropdownWebChatUserListByUserCompanyID(Convert.ToString(Request.Headers["userCompanyID"]), productIds);
                if (objChatUserList != null && objChatUserList.Count > 0)
                {
                    chatUserList.AddRange(objChatUserList);
                }

            }
            else
                chatUserList = new List<DropdownSelect>();


            return Ok(chatUserList);
        }


        [Route("GetEmailChatProductListByUserCompanyID")]
        [HttpPost]
        public IActionResult GetEmailChatProductListByUserCompanyID(List<string> userIds)
        {
            var productList = new List<DropdownSelect>();

            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Mirrors the previous action: userIds is forwarded unchanged to get the product
                // dropdown for the company.
                var chatUserList = _emailchatMessageService.DropdownWebChatproductByUserCompanyID(Convert.ToString(Request.Headers["userCompanyID"]), userIds);
                if (chatUserList != null && chatUserList.Count > 0)
                {
                    productList.AddRange(chatUserList);
                }

            }
            else
                productList = new List<DropdownSelect>();


            return Ok(productList);
        }


        [Authorize]
        [Route("WebGetEmailChatMessageListByRoomId")]
        [HttpGet]
        public IActionResult WebGetEmailChatMessageListByRoomId(string roomId)
        {
            var chatMessage = new EmailChatMessageResponseModel();

            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var chatMessages = _emailchatMessageService.WebGetemailChatMessageListByRoomId(roomId, Convert.ToString(Request.Headers["userCompanyID"]));
                // A result without a RoomID is treated as not found, and the empty model is
                // returned instead; in either case the status is 200.
                if (chatMessages.RoomID != null)
                {
                    chatMessage = chatMessages;
                }

            }
            else
                chatMessage = new EmailChatMessageResponseModel();


            return Ok(chatMessage);
        }

        [Authorize]
        [Route("WebExportemailChatMessagesBymultipleRoomId")]
        [HttpPost]
        public IActionResult WebExportChatMessagesBymultipleRoomId(List<string> roomId)
        {
            var chatMessages = new List<ChatMessageExport>();
            // Each room id is fetched without the userCompanyID header and becomes one export
            // group, even when that room has no messages.
            foreach (var id in roomId)
            {
                var chatMessage = new ChatMessageExport();

                var chatMessagesDetails = _emailchatMessageService.WebExportEmailChatMessagesByRoomId(id);
                chatMessage.Roomid = id;
                chatMessage.chatMessages.AddRange(chatMessagesDetails);

                chatMessages.Add(chatMessage);
            }

            // This checks the number of rooms, not messages. A request naming only empty rooms
            // still returns a CSV file with no content, while an empty id list gives 404.
            if (chatMessages.Count > 0)
            {
                var builder = new StringBuilder();
                foreach (var item in chatMessages)
                {
                    // Each room with messages gets its own header row, then rows numbered from 1
                    // within that room, then a trailing ",,,," separator row. For two rooms
                    // holding 2 and 1 messages, the file is: header, rows 1 and 2, separator,
                    // header, row 1, separator.
                    if (item.chatMessages.Count > 0)
                        builder.AppendLine("Sr,From UserName, To UserName, Description,Created_Date");
                    for (var i = 0; i < item.chatMessages.Count; i++)
                    {
                        builder.AppendLine($"{i + 1},{CsvField(item.chatMessages[i].FromUserName)},{CsvField(item.chatMessages[i].ToUserName)},{CsvField(item.chatMessages[i].Description)},{CsvField(item.chatMessages[i].Created_Date)}");
                    }
                    if (item.chatMessages.Count > 0)
                        builder.AppendLine(",,,,");
                }

                // Each download gets a new GUID as its file name, and the text is encoded as UTF-8
                // without a byte-order mark.
                string fileName = Guid.NewGuid().ToString() + ".csv";
                return File(Encoding.UTF8.GetBytes(builder.ToString()), "text/csv", fileName);

            }
            else
                return NotFound();
        }

        [Authorize]
        [Route("WebUserAllEmailMessageDelete")]
        [HttpPost]
        public IActionResult WebUserAllMessageDelete(List<string> RoomID)
        {
            var respones = new ResponseModel();

            try
            {
                // Both the header and at least one room id are required.
                if (Request.Headers["userCompanyID"].Count > 0 && RoomID.Count > 0)
                {
                    // The per-room results are ignored, so Success is reported once every call
                    // returns without throwing, whatever each call returned.
                    foreach (var item in RoomID)
                    {
                        var isMessageDelted = _emailchatMessageService.UserAllEmailMessageDelete(item, Convert.ToString(Request.Headers["userCompanyID"]));
                    }

                    respones.ResponseType = "Success";
                    respones.Message = "User All Message Deleted Successfully.";


                }
                else
                {
                    respones.ResponseType = "Error";
                    respones.Message = "User Message is not deleted.";
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so rooms handled before it may already be deleted
                // even though the response says Error.
                respones.ResponseType = "Error";
                respones.Message = ex.Message;
            }

            return Ok(respones);
        }


        [Authorize]
        [Route("WebExportEmailChatMessagesByRoomId")]
        [HttpGet]
        public IActionResult WebExportChatMessagesByRoomId(string roomId)
        {
            var chatMessages = _emailchatMessageService.WebExportEmailChatMessagesByRoomId(roomId);
            if (chatMessages != null)
            {
                // Sr is filled 1-based in list order so each CSV row carries a row number.
                for (int i = 0; i < chatMessages.Count; i++)
                {
                    chatMessages[i].Sr = i + 1;
                }

                // The en-US culture fixes how CsvHelper formats dates and numbers, whatever the
                // server's culture is.
                var config = new CsvConfiguration(new CultureInfo("en-US"));
                // UTF8Encoding(true) makes the stream writer emit a byte-order mark at the start
                // of the file.
                using (MemoryStream memoryStream = new MemoryStream())
                using (StreamWriter streamWriter = new StreamWriter(memoryStream, new UTF8Encoding(true)))
                {
                    // The CSV writer is disposed before ToArray so that its buffered output is
                    // flushed into the memory stream. Without that, the returned bytes could be
                    // empty or cut short.
                    using (CsvWriter csvWriter = new CsvWriter(streamWriter, config))
                    {
                        // WriteRecords writes a header row built from the record type's members,
                        // followed by one row per message.
                        csvWriter.WriteRecords(chatMessages);
                    }
                    var fileName = "ChatMessagesList.csv";
                    return File(memoryStream.ToArray(), "text/plain", fileName);
                }


            }
            else
                return NotFound();
        }

        [Authorize]
        [Route("ClearEmailChatByadmin")]
        [HttpDelete]
        public IActionResult ClearEmailChatByadmin(string roomId)
        {
            var response = new ResponseModel();

            // Requires both a room id and the header. The service's boolean then decides between
            // Success and Error.
            if (!string.IsNullOrEmpty(roomId) && Request.Headers["userCompanyID"].Count > 0)
            {
                var result = _emailchatMessageService.ClearEmailChatByadmin(roomId, Convert.ToString(Request.Headers["userCompanyID"]));
                if (result)
                {
                    response.ResponseType = "Success";
                    response.Message = "Clear Chat Message is Deleted Successfully.";
                }
                else
                {
                    response.ResponseType = "Error";
                    response.Message = "Clear Chat Message is not Deleted.";
                }
            }
            else
            {
                response.ResponseType = "Error";
                response.Message = "Please Insert all Fields.";
            }

            return Ok(response);
        }


        [Authorize]
        [Route("WebUserEmailMessageDelete")]
        [HttpDelete]
        public IActionResult WebUserEmailMessageDelete(string RoomID)
        {
            var respones = new ResponseModel();

            try
            {
                if (Request.Headers["userCompanyID"].Count > 0 && !string.IsNullOrEmpty(RoomID))
                {
                    // Makes the same service call as the bulk delete, but here the boolean result
                    // decides between Success and Error.
                    var isMessageDelted = _emailchatMessageService.UserAllEmailMessageDelete(RoomID, Convert.ToString(Request.Headers["userCompanyID"]));
                    if (isMessageDelted)
                    {
                        respones.ResponseType = "Success";
                        respones.Message = "User All Message Deleted Successfully.";
                    }
                    else
                    {
                        respones.ResponseType = "Error";
                        respones.Message = "User Message is not deleted.";
                    }

                }
                else
                {
                    respones.ResponseType = "Error";
                    respones.Message = "User Message is not deleted.";
                }
            }
            catch (Exception ex)
            {
                respones.ResponseType = "Error";
                respones.Message = ex.Message;
            }

            return Ok(respones);
        }


        
    }
}
