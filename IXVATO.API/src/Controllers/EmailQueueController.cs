/*
 * Exposes authenticated REST endpoints over stored email-queue records and sends two kinds of mail
 * over SMTP. Reads and deletes are scoped to the tenant named in the userCompanyID request header,
 * and Put maps a DTO to an entity through AutoMapper. Post saves each base64 attachment under the
 * web root's FilesUpload folder, registers it through FileUploadService, collects the disk paths
 * on the DTO and then calls SendMailOfContactAndHelp. Both send methods load the stored SMTP
 * configuration and an HTML template by identifier, send through SendEmail, and write a log record
 * through EmailQueueService only when the sender reports success.
 */
using AutoMapper;
using EmailLayer;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller and uses the AllowOrigin CORS policy; routes
    /// hang off api/EmailQueue, so the contact form, for example, posts to api/EmailQueue/Create.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/EmailQueue")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [ApiController]
    public class EmailQueueController : ControllerBase
    {
        private readonly EmailQueueService _emailQueueService;
        private readonly FileUploadService _fileUploadService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private readonly IConfiguration configuration;
        private readonly EmailSMTPService _emailSMTPService;
        private readonly SendEmail _sendEmail;
        private readonly EmailHtmlTemplateService _emailHtmlTemplateService;
        /// <summary>
        /// All collaborators arrive through dependency injection: _environment supplies WebRootPath
        /// for attachment storage, configuration supplies the contact-mail recipient, and
        /// _sendEmail performs the SMTP delivery.
        /// </summary>
        public EmailQueueController(EmailQueueService emailQueueService, FileUploadService fileUploadService, SendEmail sendEmail, IConfiguration iConfig,
            EmailSMTPService emailSMTPService, EmailHtmlTemplateService emailHtmlTemplateService, IHostingEnvironment environment, IMapper mapper)
        {
            _emailQueueService = emailQueueService;
            _fileUploadService = fileUploadService;
            configuration = iConfig;
            _environment = environment;
            _sendEmail = sendEmail;
            _emailHtmlTemplateService = emailHtmlTemplateService;
            _mapper = mapper;
            _emailSMTPService = emailSMTPService;
        }

        [HttpGet]
        public IActionResult Get()
        {
            // Requests without a userCompanyID header get 404 rather than an unscoped list; if the
            // header carries several values, they are passed joined by commas.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<EmailQueue> objEmailQueue = _emailQueueService.GetAllEmailQueue(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objEmailQueue);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // An unknown id still answers 200 with whatever the service returns; only a
                // missing tenant header produces 404.
                EmailQueue objEmailQueue = _emailQueueService.GetEmailQueueByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objEmailQueue);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(EmailQueueDto objEmailQueue)
        {
            // The same response object is returned on every path, so a failed send still answers
            // 200, with ResponseType and Message as the ResponseModel constructor leaves them.
            ResponseModel response = new ResponseModel();
            if (objEmailQueue != null)
            {
                // Attachments are optional; with none, the mail goes out with whatever
                // FilePathList the request already carries.
                if (objEmailQueue.AttachFileList != null && objEmailQueue.AttachFileList.Count > 0)
                {
                    var itemFilePath = "";
                    string rootDirectory = "";
                    foreach (var attachFile in objEmailQueue.AttachFileList)
                    {
                        FileUploadDto fileUpload = new FileUploadDto();
                        itemFilePath = "";
                        // The data field must be plain base64 with no data-URI prefix; malformed
                        // input makes Convert.FromBase64String throw FormatException before
                        // anything is written for this item.
                        byte[] bytes = System.Convert.FromBase64String(attachFile.data);
                        // Files are stored in WebRootPath followed by \FilesUpload\, a folder
                        // created on first use.
                        rootDirectory = _environment.WebRootPath + "\\FilesUpload\\";
                        if (!System.IO.Directory.Exists(rootDirectory))
                        {
                            System.IO.Directory.CreateDirectory(rootDirectory);
                        }
                        var guidFileName = System.Guid.NewGuid().ToString();
                        // Extenstion holds the sender's full file name and extenstion its
                        // extension with the dot: for a path of report.pdf they are report.pdf and
                        // .pdf, and the stored file becomes <guid>.pdf.
                        var Extenstion = Path.GetFileName(attachFile.path);
                        var extenstion = Path.GetExtension(attachFile.path);
                        var myExtenstion = extenstion.Replace('.', ' ');
                        // An attachment whose path has no extension is skipped entirely: nothing
                        // is written, registered or attached.
                        if (!string.IsNullOrEmpty(extenstion))
                        {
                            guidFileName = guidFileName + extenstion;
                            // FileMode.Create overwrites any existing file of that name; disposing
                            // the stream at the end of the block flushes the bytes to disk.
                            using (FileStream fs = new FileStream(Path.Combine(rootDirectory, guidFileName), FileMode.Create))
                            {
                                BinaryWriter bw = new BinaryWriter(fs);
                                bw.Write(bytes);
                            }
                            // The upload record keeps this web-relative path, while the email
                            // later needs an absolute disk path.
                            itemFilePath = "/FilesUpload/" + guidFileName;

                            if (itemFilePath != "")
                            {
                                fileUpload.FilePath = itemFilePath;
                            }
                            // The record ties the file to the request's company and to TargetID
                            // and TargerType, keeping the sender's file name as OriginalFileName;
                            // size and display order are stored as zero.
                            fileUpload.UserCompanyID = objEmailQueue.UserCompanyID;
                            fileUpload.FileName = guidFileName;
                            fileUpload.OriginalFileName = Extenstion;
                            fileUpload.FileSize = 0;
                            fileUpload.FileExtension = extenstion;
                            fileUpload.FileType = objEmailQueue.TargerType;
                            fileUpload.TargetID = objEmailQueue.TargetID;
                            fileUpload.DisplayOrder = 0;
                            fileUpload.ExternalLink = "";
                            fileUpload.OtherText = "";
                            fileUpload.Alt = "";
                            if (fileUpload != null)
                            {
                                // Only a record returned with a non-empty _id contributes an
                                // attachment, whose path is built from rootDirectory and the
                                // FileName the service stored; if registration fails, the file
                                // stays on disk but is not mailed.
                                var fileUploadResult = _fileUploadService.AppEmailCreateFileUpload(fileUpload);
                                if (fileUploadResult != null && !string.IsNullOrEmpty(fileUploadResult._id))
                                {
                                    string fromAttachFilePath = Path.Combine(rootDirectory, fileUploadResult.FileName);
                                    objEmailQueue.FilePathList.Add(fromAttachFilePath);
                                }
                            }
                        }
                    }
                }

                // Sending runs only after every attachment has been processed, and the saved files
                // are kept afterwards, unlike in SendMailOfQrcodesend.
                bool isResponse = SendMailOfContactAndHelp(objEmailQueue);

                if (isResponse)
                {
                    response.ResponseType = "Success";
                    response.Message = "Contact and help Send Successfully By Email.";
                }
            }
            else
            {
                response.ResponseType = "Error";
                response.Message = "Please! Insert all fields.";
            }

            return Ok(response);
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, EmailQueueDto objEmailQueue)
        {
            ResponseModel response = new ResponseModel();
            // The query id must be non-empty and equal the DTO's _id; a mismatch still answers
            // 200, with only Message set.
            if (id == objEmailQueue._id && !string.IsNullOrEmpty(id))
            {
                EmailQueue emailQueue = _mapper.Map<EmailQueue>(objEmailQueue);
                string res = _emailQueueService.UpdateEmailQueue(emailQueue);
                return Ok(res);
            }
            else
            {
                response.Message = "Data is Not Found.";
            }
            return Ok(response);
        }

        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // Deletion needs both a non-empty id and the tenant header; if either is missing, the
            // answer is 404.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var DeleteImg = _emailQueueService.DeleteEmailQueue(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(DeleteImg);
                }
            }
            return NotFound();
        }

        #region SMTP Send Email (Contact & Help...)
        /// <summary>
        /// Reachable as its own POST endpoint and also called as the last step of Post; it returns
        /// a bare bool rather than an IActionResult.
        /// </summary>
        [Route("SendMailOfContactAndHelp")]
        [HttpPost]
        public bool SendMailOfContactAndHelp(EmailQueueDto objEmailQueue)
        {
            bool retval = false;
            try
            {
                // MailReceive:Email is the single recipient of contact mail; if that key is
                // missing, emailTo is null, the Trim call below throws, and the catch turns this
                // into false.
                string subject = configuration.GetValue<string>("MailReceive:Subject");
                string emailTo = configuration.GetValue<string>("MailReceive:Email");

                // Without a ContactHelp template that has a non-empty _id, nothing is sent and
                // false is returned.
                var emailHtmlTemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("ContactHelp");
                if (emailHtmlTemplate != null && !string.IsNullOrEmpty(emailHtmlTemplate._id))
                {
                    // Placeholders are replaced one after another on the fetched template object,
                    // so text inserted by an earlier Replace is searched by later ones: a Name
                    // containing body_text would have that part replaced by the message body. A
                    // null value simply removes its placeholder, because String.Replace treats a
                    // null replacement as empty.
                    emailHtmlTemplate.Body = emailHtmlTemplate.Body.Replace("sender_name", objEmailQueue.Name).Replace("sender_email", objEmailQueue.Email).Replace("_subject", objEmailQueue.Subject).Replace("body_text", objEmailQueue.Body);

                    // The stored SMTP record supplies the host, port, credentials, sender and SSL
                    // flag; without a record carrying an _id, the method returns false.
                    var emailSMTPObj = _emailSMTPService.GetEmailSMTPDetail();
                    if (emailSMTPObj != null && !string.IsNullOrEmpty(emailSMTPObj._id))
                    {
                        EmailQueueModelsRequest emailRequest = new EmailQueueModelsRequest();
                        emailRequest.Hostname = emailSMTPObj.Hostname;
                        emailRequest.Port = emailSMTPObj.Port;
                        emailRequest.Username = emailSMTPObj.Username;
                        emailRequest.FromEmail = emailSMTPObj.FromEmail;
                        emailRequest.EmailPassword = emailSMTPObj.EmailPassword;
                        emailRequest.IsSSL = emailSMTPObj.IsSSL;
                        // The mail subject is the template's Subject; the request's Subject
                        // reaches the mail only through the _subject placeholder in the body.
                        emailRequest.Subject = emailHtmlTemplate.Subject;
                        emailRequest.Body = emailHtmlTemplate.Body;
                        emailRequest.ToEmail = emailTo.Trim().ToString();
                        // The configured recipient is set as ToEmail and is also the only entry
                        // this method adds to ToEmailList.
                        emailRequest.ToEmailList.Add(emailRequest.ToEmail);
                        emailRequest.FilePathList = objEmailQueue.FilePathList;

                        if (emailRequest != null)
                        {
                            // Success is recognised only by the exact, case-sensitive string
                            // "success"; any other status leaves retval false and writes no log
                            // record.
                            var responseStatus = _sendEmail.EmailSendAndAttachments(emailRequest);
                            if (responseStatus == "success")
                            {
                                // The log record carries an empty UserCompanyID; To and Email both
                                // hold the configured recipient, and LastSendTryDate is local
                                // server time.
                                EmailQueue emailQueueObj = new EmailQueue();
                                emailQueueObj.UserCompanyID = "";
                                emailQueueObj.From = emailSMTPObj.FromEmail;
                                emailQueueObj.To = emailTo.Trim().ToString();
                                emailQueueObj.BCC = emailRequest.BccEmail;
                                emailQueueObj.Name = "";
                                emailQueueObj.Email = emailTo.Trim().ToString();
                                emailQueueObj.Subject = emailRequest.Subject;
                                emailQueueObj.Body = emailRequest.Body;
                                emailQueueObj.LastSendTryDate = DateTime.Now;

                                // The save result is not inspected: once the send has succeeded,
                                // the method reports true.
                                var saveEmailQueue = _emailQueueService.SaveEmailDetail(emailQueueObj);
                                retval = true;
                            }
                        }
                    }
                }
                return retval;
            }
            catch(Exception ex)
            {
                // Any exception, whether from configuration, template lookup, sending or saving,
                // yields false with no detail passed on.
                retval = false;
            }
            return retval;
        }
        #endregion

        //QRCode Send On Email
        [Route("SendMailOfQrcodesend")]
        [HttpPost]
        public async Task<bool> SendMailOfQrcodesend(EmailQueueDto model, bool ispdf = false)
        {
            // Mails base64 attachments to the addresses in model.ToEmailList using the PdfFileSend
            // template, and returns true only after a successful send; ispdf chooses which
            // data-URI prefix the attachment data must carry.
            bool retval = false;
            try
            {
                // myExtenstion is the file-name part of model.Name (images/qr.png gives qr.png),
                // and it is appended whole to the GUID.
                var myExtenstion = Path.GetFileName(model.Name);
                string _rootdirectory = _environment.WebRootPath + "\\FilesUpload\\";
                // One GUID serves the whole request, and the name grows with each written
                // attachment: with a model.Name of qr.png, the first file is <guid>qr.png and the
                // second <guid>qr.pngqr.png.
                var filename = Guid.NewGuid().ToString();
                // A null AttachFileList throws here, and the catch returns false.
                if (model.AttachFileList.Count > 0)
                {
                    foreach (var item in model.AttachFileList)
                    {
                        FileUploadDto fileObj = new FileUploadDto();
                        List<string> data = new List<string>();
                        // Splitting on the prefix leaves the payload in the second element:
                        // "data:application/pdf;base64,JVBE" gives "" and "JVBE". Data without the
                        // expected prefix yields one element and is skipped, so a PDF sent with
                        // ispdf false is dropped.
                        if (ispdf == true)
                        {
                            data.AddRange(item.data.Split("data:application/pdf;base64,"));
                        }
                        else
                        {
                            data.AddRange(item.data.Split("data:image/octet-stream;base64,"));
                        }
                        if (data.Count >= 2)
                        {
                            byte[] _itemdata = Convert.FromBase64String(data[1]);
                            if (!System.IO.Directory.Exists(_rootdirectory))
                            {
                                System.IO.Directory.CreateDirectory(_rootdirectory);
                            }
                            // When model.Name yields no file name, nothing is written, yet the
                            // path below is still added to FilePathList.
                            if (!string.IsNullOrEmpty(myExtenstion))
                            {
                                filename = filename + myExtenstion;
                                await using (FileStream fs2 = new FileStream(Path.Combine(_rootdirectory, filename), FileMode.Create))
                                {
                                    BinaryWriter bw = new BinaryWriter(fs2);
                                    bw.Write(_itemdata);
                                }
                            }
                            // This absolute disk path is both what gets attached and what the
                            // cleanup loop later deletes.
                            model.FilePathList.Add(Path.Combine(_rootdirectory, filename));
                        }
                    }
                }

                // The SMTP record is checked before the template; if either is missing, the method
                // returns false and leaves any written files in place.
                var emailSMTPObj = _emailSMTPService.GetEmailSMTPDetail();
                if (emailSMTPObj != null && !string.IsNullOrEmpty(emailSMTPObj._id))
                {
                    var emailHtmlTemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PdfFileSend");
                    if (emailHtmlTemplate != null && !string.IsNullOrEmpty(emailHtmlTemplate._id))
                    {
                        EmailQueueModelsRequest emailRequest = new EmailQueueModelsRequest();
                        emailRequest.Hostname = emailSMTPObj.Hostname;
                        emailRequest.Port = emailSMTPObj.Port;
                        emailRequest.Username = emailSMTPObj.Username;
                        emailRequest.FromEmail = emailSMTPObj.FromEmail;
                        emailRequest.EmailPassword = emailSMTPObj.EmailPassword;
                        emailRequest.IsSSL = emailSMTPObj.IsSSL;
                        emailRequest.Subject = emailHtmlTemplate.Subject;
                        // The PdfFileSend template body is sent as stored, with no placeholder
                        // substitution.
                        emailRequest.Body = emailHtmlTemplate.Body;
                        emailRequest.ToEmail = "";
                        emailRequest.FilePathList = model.FilePathList;
                        // Recipients come from the request as they are; ToEmail stays empty.
                        emailRequest.ToEmailList = model.ToEmailList;
                        if (emailRequest != null)
                        {
                            var responseStatus = _sendEmail.EmailSendAndAttachments(emailRequest);
                            if (responseStatus == "success")
                            {
                                EmailQueue emailQueueObj = new EmailQueue();
                                emailQueueObj.UserCompanyID = "";
                                emailQueueObj.From = emailSMTPObj.FromEmail;
                                // Each pass overwrites To, so the log keeps only the last address:
                                // for recipients A then B, it stores B. An empty list leaves To
                                // and Email unset.
                                if (model.ToEmailList.Count > 0)
                                {
                                    foreach (string item in model.ToEmailList)
                                    {
                                        emailQueueObj.To = item.Trim().ToString();
                                    }
                                }
                                emailQueueObj.BCC = emailRequest.BccEmail;
                                emailQueueObj.Name = "";
                                emailQueueObj.Email = emailQueueObj.To;
                                emailQueueObj.Subject = emailRequest.Subject;
                                emailQueueObj.Body = emailRequest.Body;
                                emailQueueObj.LastSendTryDate = DateTime.Now;
                                var saveEmailQueue = _emailQueueService.SaveEmailDetail(emailQueueObj);

                                // Files are deleted only after a successful send and log save, so
                                // these attachments are temporary; after any earlier failure they
                                // remain in FilesUpload.
                                if (model.FilePathList.Count > 0)
                                {
                                    foreach (string item in model.FilePathList)
                                    {
                                        if (System.IO.File.Exists(item))
                                        {
                                            System.IO.File.Delete(item);
                                        }
                                    }
                                }
                                retval = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from decoding, writing files, sending or saving all become false.
                retval = false;
            }
            return retval;
        }
    }
}
