/*
 * Exposes HTTP endpoints under api/UserPackage for reading, creating, renewing, updating,
 * cancelling and deleting a company's user packages, and for listing and exporting invoices. Each
 * action passes its input to UserPackageService and turns the outcome into either a ResponseModel
 * with a ResponseType of "Success" or "Error", or a plain list, DTO or boolean, always returned
 * with HTTP 200. The company is named either by the userCompanyID request header or by a query
 * parameter, depending on the action. After a package is created or cancelled, the action loads
 * the company, the SMTP settings and an HTML template, sends one notification email, and records
 * it in the email queue only when the send reports success. The invoice export fills an HTML
 * template with invoice data and converts it to a PDF file.
 */
using AutoMapper;
using EmailLayer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using SelectPdf;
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
    /// API controller whose actions share the injected services below; no state is kept between
    /// requests other than these readonly references.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/UserPackage")]
    [ApiController]
    public class UserPackageController : ControllerBase
    {
        /// <summary>
        /// Holds all package persistence and lookup; every action that changes or reads a package
        /// goes through this service.
        /// </summary>
        private readonly UserPackageService _userPackageService;
        /// <summary>
        /// Writes the feature record that CreateFreeUserPackage and AutoRenewalUserPackage create
        /// right after the package itself.
        /// </summary>
        private readonly UserPackageFeatureService _userPackageFeatureService;
        private readonly UserCompanyService _userCompanyService;
        private readonly EmailHtmlTemplateService _emailHtmlTemplateService;
        /// <summary>
        /// Supplies the single SMTP configuration record that every notification email is built
        /// from.
        /// </summary>
        private readonly EmailSMTPService _emailSMTPService;
        private readonly EmailQueueService _emailQueueService;
        /// <summary>
        /// Performs the actual send and reports the outcome as a string; only the exact value
        /// "success" counts as sent.
        /// </summary>
        private readonly SendEmail _sendEmail;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private readonly IConfiguration configuration;

        /// <summary>
        /// Receives every dependency from dependency injection and stores it; no lookups or sends
        /// happen until an action runs.
        /// </summary>
        public UserPackageController(
            UserPackageService userPackageService,
            UserPackageFeatureService userPackageFeatureService,
            UserCompanyService userCompanyService,
            EmailHtmlTemplateService emailHtmlTemplateService,
            EmailSMTPService emailSMTPService,
            EmailQueueService emailQueueService,
            SendEmail sendEmail,
            IConfiguration iConfig, IHostingEnvironment environment,
            IMapper mapper)
        {
            _userPackageService = userPackageService;
            _userPackageFeatureService = userPackageFeatureService;
            _userCompanyService = userCompanyService;
            _emailHtmlTemplateService = emailHtmlTemplateService;
            _emailSMTPService = emailSMTPService;
            _emailQueueService = emailQueueService;
            _sendEmail = sendEmail;
            _environment = environment;
            _mapper = mapper;
            configuration = iConfig;
        }

        /// <summary>
        /// Lists the packages of the company named in the userCompanyID header; with no header, or
        /// when the service returns null or an empty list, the response is an empty JSON array
        /// rather than an error.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IActionResult Get()
        {
            List<UserPackage> retVal = new List<UserPackage>();
            // StringValues.Count is zero when the header is absent, so this is the only gate; an
            // empty header value still passes and reaches the service.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Convert.ToString on the header's StringValues yields the single value as is, or
                // several values joined by commas if the header was sent more than once.
                List<UserPackage> result = _userPackageService.GetAllUserPackage(Convert.ToString(Request.Headers["userCompanyID"]));
                if (result != null && result.Count > 0)
                {
                    // Copying into retVal, rather than returning the service's list directly,
                    // keeps the response non-null when the service returns null.
                    retVal.AddRange(result);
                }
            }
            else
            {
                retVal = new List<UserPackage>();
            }

            return Ok(retVal);
        }

        /// <summary>
        /// Cancels the subscription of the company given in the UserCompanyId query parameter and,
        /// only when the service reports true, emails that company with the "PackageUserCancel"
        /// template. The boolean from the service is returned as the body whether or not the email
        /// is sent.
        /// </summary>
        [Authorize]
        [Route("UserPackageCancel")]
        [HttpGet]
        public async Task<IActionResult> UserPackageCancel(string UserCompanyId)
        {

            // UserCompanyId is passed on without a null or empty check, so handling of a missing
            // value is left to SubscriptionsCancel.
            bool result = await _userPackageService.SubscriptionsCancel(UserCompanyId);
            if (result == true)
            {
                // The company is reloaded to get the recipient's address and name; if it is not
                // found, the cancellation still stands and no email is attempted.
                UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(UserCompanyId);
                if (objUserCompany != null)
                {
                    // Each of the nested checks that follow silently skips the email when its
                    // record is missing or has an empty _id; none of them change the returned
                    // result.
                    EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                    if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                    {

                        // Templates are looked up by their identifier string, so renaming
                        // "PackageUserCancel" in stored data would stop these emails without any
                        // error here.
                        EmailHtmlTemplate emailHtmlTemplateSaleslead = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUserCancel");
                        if (emailHtmlTemplateSaleslead != null && !string.IsNullOrEmpty(emailHtmlTemplateSaleslead._id))
                        {
                            // The request carries both the SMTP connection settings and the
                            // message, so EmailSend needs nothing else to deliver it.
                            EmailQueueRequest emailqueuerequest = new EmailQueueRequest();
                            emailqueuerequest.Hostname = emailSMTP.Hostname;
                            emailqueuerequest.Port = emailSMTP.Port;
                            emailqueuerequest.Username = emailSMTP.Username;
                            emailqueuerequest.FromEmail = emailSMTP.FromEmail;
                            emailqueuerequest.EmailPassword = emailSMTP.EmailPassword;
                            emailqueuerequest.IsSSL = emailSMTP.IsSSL;
                            // Subject and Body are copied from the template unchanged; no
                            // placeholder text is filled in for this message.
                            emailqueuerequest.Subject = emailHtmlTemplateSaleslead.Subject;
                            emailqueuerequest.Body = emailHtmlTemplateSaleslead.Body;
                            // The single recipient is the company's own Email; BccEmail is never
                            // assigned on this request.
                            emailqueuerequest.ToEmail = objUserCompany.Email;

                            if (emailqueuerequest != null)
                            {
                                // The send runs synchronously inside the request, so a slow SMTP
                                // server delays the HTTP response.
                                string status = _sendEmail.EmailSend(emailqueuerequest);
                                // The comparison is ordinal and case-sensitive: a status of
                                // "Success" or any error text skips the queue record.
                                if (status == "success")
                                {
                                    // The queue entry records an email that has already been sent,
                                    // copying the sender from the SMTP settings and the recipient,
                                    // name, subject and body from what was sent.
                                    EmailQueue EmailQueue = new EmailQueue();
                                    EmailQueue.UserCompanyID = objUserCompany._id;
                                    EmailQueue.From = emailSMTP.FromEmail;
                                    EmailQueue.To = objUserCompany.Email;
                                    // BccEmail was not set on the request, so this copies whatever
                                    // default value that property holds.
                                    EmailQueue.BCC = emailqueuerequest.BccEmail;
                                    EmailQueue.Name = objUserCompany.Name;
                                    EmailQueue.Email = objUserCompany.Email;
                                    EmailQueue.Subject = emailqueuerequest.Subject;
                                    EmailQueue.Body = emailqueuerequest.Body;
                                    // DateTime.Now stores the server's local time, not UTC.
                                    EmailQueue.LastSendTryDate = DateTime.Now;
                                    // The save result is only held in a local; a failed save
                                    // leaves the response unchanged.
                                    bool status1 = _emailQueueService.SaveEmailDetail(EmailQueue);
                                }
                            }
                        }
                    }
                }
            }
            // Serialized as a bare JSON true or false rather than a ResponseModel.
            return Ok(result);
        }

        /// <summary>
        /// Creates a free package for the company in the UserCompanyId query parameter, then a
        /// matching feature record; the response _id is set only when both steps succeed. If the
        /// feature step fails, the package stays saved and the response says so, since nothing here
        /// undoes the first step.
        /// </summary>
        [Authorize]
        [Route("CreateFreeUserPackage")]
        [HttpGet]
        public IActionResult CreateFreeUserPackage(string UserCompanyId)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // An empty or missing id is rejected before any service call, with ResponseType
            // "Error".
            if (!string.IsNullOrEmpty(UserCompanyId))
            {
                // A result counts as saved only when it is non-null and carries a non-empty _id;
                // the same two-part test is used for every created record in this controller.
                UserPackage userPackage = _userPackageService.CreateFreeUserPackage(UserCompanyId);
                if (userPackage != null && !string.IsNullOrEmpty(userPackage._id))
                {
                    // The feature DTO takes its keys from the saved package, not from the request,
                    // so it always points at the package just created.
                    UserPackageFeatureDto userPackageFeature = new UserPackageFeatureDto();
                    userPackageFeature.UserPackageId = userPackage._id;
                    userPackageFeature.SystemPackageId = userPackage.SystemPackageId;
                    userPackageFeature.UserCompanyId = userPackage.UserCompanyID;
                    // IsActive is copied so the feature record starts in the same active state as
                    // its package.
                    userPackageFeature.IsActive = userPackage.IsActive;
                    UserPackageFeature userPackageFeatureResult = _userPackageFeatureService.CreateUserPackageFeature(userPackageFeature);
                    // Example: package saved with _id "p1" but CreateUserPackageFeature returns
                    // null, so the response is "Error" with no _id, while package "p1" remains in
                    // storage.
                    if (userPackageFeatureResult != null && !string.IsNullOrEmpty(userPackageFeatureResult._id))
                    {
                        objResponseModel._id = userPackage._id;
                        objResponseModel.ResponseType = "Success";
                        objResponseModel.Message = "User package detail and user package feature detail is saved successfully.";
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "User package Detail is saved but user package feature detail is not Saved.";
                    }
                }
                else
                {
                    // Reached when CreateFreeUserPackage returns null or a package without an _id;
                    // no feature creation is attempted.
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Saved.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! fill userCompanyid.";
            }

            return Ok(objResponseModel);
        }

        /// <summary>
        /// Creates a paid package from the posted DTO, then sends the "PackageUpgrade" email to the
        /// owning company. The response depends only on the package result: once the package has an
        /// _id, "Success" is returned whether or not any email step succeeds.
        /// </summary>
        [Authorize]
        [Route("Create")]
        [HttpPost]
        public async Task<IActionResult> Post(UserPackageDto userPackage)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // The ApiController attribute binds the complex parameter from the request body; a
            // null check here covers a body that produced no object.
            if (userPackage != null)
            {
                // CreateUserPackage is awaited; only this call and the ones in the other create
                // actions use the async service path.
                UserPackage result = await _userPackageService.CreateUserPackage(userPackage);
                if (result != null && !string.IsNullOrEmpty(result._id))
                {
                    // The company is found through the saved package's UserCompanyID, not through
                    // a header, so the email goes to the company the service actually recorded.
                    UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(result.UserCompanyID);
                    if (objUserCompany != null)
                    {
                        EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                        if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                        {

                            // Same template identifier as the other create actions, so card, cash,
                            // custom and app purchases all send identical message content.
                            EmailHtmlTemplate emailHtmlTemplateSaleslead = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                            if (emailHtmlTemplateSaleslead != null && !string.IsNullOrEmpty(emailHtmlTemplateSaleslead._id))
                            {
                                EmailQueueRequest emailqueuerequest = new EmailQueueRequest();
                                emailqueuerequest.Hostname = emailSMTP.Hostname;
                                emailqueuerequest.Port = emailSMTP.Port;
                                emailqueuerequest.Username = emailSMTP.Username;
                                emailqueuerequest.FromEmail = emailSMTP.FromEmail;
                                emailqueuerequest.EmailPassword = emailSMTP.EmailPassword;
                                emailqueuerequest.IsSSL = emailSMTP.IsSSL;
                                emailqueuerequest.Subject = emailHtmlTemplateSaleslead.Subject;
                                emailqueuerequest.Body = emailHtmlTemplateSaleslead.Body;
                                emailqueuerequest.ToEmail = objUserCompany.Email;

                                if (emailqueuerequest != null)
                                {
                                    // Same send-then-record sequence as in UserPackageCancel: the
                                    // queue row is written only after a "success" status.
                                    string status = _sendEmail.EmailSend(emailqueuerequest);
                                    if (status == "success")
                                    {
                                        EmailQueue EmailQueue = new EmailQueue();
                                        EmailQueue.UserCompanyID = objUserCompany._id;
                                        EmailQueue.From = emailSMTP.FromEmail;
                                        EmailQueue.To = objUserCompany.Email;
                                        EmailQueue.BCC = emailqueuerequest.BccEmail;
                                        EmailQueue.Name = objUserCompany.Name;
                                        EmailQueue.Email = objUserCompany.Email;
                                        EmailQueue.Subject = emailqueuerequest.Subject;
                                        EmailQueue.Body = emailqueuerequest.Body;
                                        EmailQueue.LastSendTryDate = DateTime.Now;
                                        bool status1 = _emailQueueService.SaveEmailDetail(EmailQueue);
                                    }
                                }
                            }
                        }
                    }

                    // This block sits outside the email branch, so the success response is built
                    // even when the company, SMTP settings or template are missing.
                    objResponseModel._id = result._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package detail and user package feature detail is saved successfully.";
                }
                else
                {
                    // Covers both a null result and a package returned without an _id.
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Saved.";
                }
            }
            else
            {
                // Returned when the bound DTO is null; no service is called.
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! fill all fields.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Same flow as Post, but the package is created through CreateUserPackageCashNew for a
        /// cash payment; the email, template and response messages are identical.
        /// </summary>
        [Authorize]
        [Route("CreateCashPayment")]
        [HttpPost]
        public async Task<IActionResult> PostCashPayment(UserPackageDto userPackage)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (userPackage != null)
            {
                // The only difference from Post is this service call; everything after it relies
                // just on result._id and result.UserCompanyID.
                UserPackage result = await _userPackageService.CreateUserPackageCashNew(userPackage);
                if (result != null && !string.IsNullOrEmpty(result._id))
                {
                    UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(result.UserCompanyID);
                    if (objUserCompany != null)
                    {
                        EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                        if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                        {

                            // A cash purchase also sends the "PackageUpgrade" template, so the
                            // customer receives the same text as for a card purchase.
                            EmailHtmlTemplate emailHtmlTemplateSaleslead = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                            if (emailHtmlTemplateSaleslead != null && !string.IsNullOrEmpty(emailHtmlTemplateSaleslead._id))
                            {
                                EmailQueueRequest emailqueuerequest = new EmailQueueRequest();
                                emailqueuerequest.Hostname = emailSMTP.Hostname;
                                emailqueuerequest.Port = emailSMTP.Port;
                                emailqueuerequest.Username = emailSMTP.Username;
                                emailqueuerequest.FromEmail = emailSMTP.FromEmail;
                                emailqueuerequest.EmailPassword = emailSMTP.EmailPassword;
                                emailqueuerequest.IsSSL = emailSMTP.IsSSL;
                                emailqueuerequest.Subject = emailHtmlTemplateSaleslead.Subject;
                                emailqueuerequest.Body = emailHtmlTemplateSaleslead.Body;
                                emailqueuerequest.ToEmail = objUserCompany.Email;

                                if (emailqueuerequest != null)
                                {
                                    string status = _sendEmail.EmailSend(emailqueuerequest);
                                    if (status == "success")
                                    {
                                        EmailQueue EmailQueue = new EmailQueue();
                                        EmailQueue.UserCompanyID = objUserCompany._id;
                                        EmailQueue.From = emailSMTP.FromEmail;
                                        EmailQueue.To = objUserCompany.Email;
                                        EmailQueue.BCC = emailqueuerequest.BccEmail;
                                        EmailQueue.Name = objUserCompany.Name;
                                        EmailQueue.Email = objUserCompany.Email;
                                        EmailQueue.Subject = emailqueuerequest.Subject;
                                        EmailQueue.Body = emailqueuerequest.Body;
                                        EmailQueue.LastSendTryDate = DateTime.Now;
                                        bool status1 = _emailQueueService.SaveEmailDetail(EmailQueue);
                                    }
                                }
                            }
                        }
                    }

                    // The response _id is the new package's id, which clients can pass to Update,
                    // Delete or ExportInvoices.
                    objResponseModel._id = result._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package detail and user package feature detail is saved successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Saved.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! fill all fields.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Renews the package of the company in the userCompanyID header and then creates a feature
        /// record for the renewed package, following the same two-step pattern and messages as
        /// CreateFreeUserPackage.
        /// </summary>
        [Authorize]
        [Route("AutoRenewalUserPackage")]
        [HttpGet]
        public IActionResult AutoRenewalUserPackage()
        {
            ResponseModel objResponseModel = new ResponseModel();
            // Unlike CreateFreeUserPackage, the company comes from the header, and a missing
            // header gives its own error message.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Whatever package the service returns, new or existing, becomes the parent of a
                // newly created feature record.
                UserPackage userPackage = _userPackageService.AutoRenewalUserPackageByUserCompanyID(Convert.ToString(Request.Headers["userCompanyID"]));
                if (userPackage != null && !string.IsNullOrEmpty(userPackage._id))
                {
                    // A fresh feature record is created on every successful renewal call, so
                    // repeated calls each add one.
                    UserPackageFeatureDto userPackageFeature = new UserPackageFeatureDto();
                    userPackageFeature.UserPackageId = userPackage._id;
                    userPackageFeature.SystemPackageId = userPackage.SystemPackageId;
                    userPackageFeature.UserCompanyId = userPackage.UserCompanyID;
                    userPackageFeature.IsActive = userPackage.IsActive;
                    UserPackageFeature userPackageFeatureResult = _userPackageFeatureService.CreateUserPackageFeature(userPackageFeature);
                    if (userPackageFeatureResult != null && !string.IsNullOrEmpty(userPackageFeatureResult._id))
                    {
                        objResponseModel._id = userPackage._id;
                        objResponseModel.ResponseType = "Success";
                        objResponseModel.Message = "User package detail and user package feature detail is saved successfully.";
                    }
                    else
                    {
                        // The package renewal has already been applied at this point; only the
                        // feature record is missing.
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "User package Detail is saved but user package feature detail is not Saved.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Saved.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! insert user company id.";
            }

            return Ok(objResponseModel);
        }

        /// <summary>
        /// Returns the active package with the given id for the company in the userCompanyID
        /// header, as a DTO. When the header is missing or nothing is found, an empty
        /// UserPackageDto is returned with status 200, so callers must inspect its fields rather
        /// than the status code.
        /// </summary>
        [Authorize]
        [Route("GetActiveUserPackageById")]
        [HttpGet]
        public IActionResult GetActiveUserPackageByID(string id)
        {
            UserPackageDto retval = new UserPackageDto();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Both the package id and the header's company id are passed, so the service can
                // restrict the match to that company.
                UserPackageDto result = _userPackageService.GetActiveUserPackageByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (result != null)
                {
                    retval = result;
                }
            }
            else
            {
                // Replaces the earlier default with another empty DTO; the result is the same as
                // the initial value.
                retval = new UserPackageDto();
            }

            return Ok(retval);
        }

        /// <summary>
        /// Returns the active package for the user given by the id query parameter. This action has
        /// no Authorize attribute of its own.
        /// </summary>
        [Route("GetActivePackageByUserId")]
        [HttpGet]
        public async Task<IActionResult> GetActivePackageByUserId(string id)
        {
            UserPackageDto retval = new UserPackageDto();
            // The header must be present, but its value is not used; only id reaches the service.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Awaited call; a null result leaves the empty DTO created above as the response.
                UserPackageDto result = await _userPackageService.GetActivePackageByuserid(id);

                if (result != null)
                {
                    retval = result;
                }
            }
            else
            {
                retval = new UserPackageDto();
            }

            return Ok(retval);
        }

        /// <summary>
        /// Updates the package identified by the id query parameter with the values in the request
        /// body and reports the outcome in a ResponseModel.
        /// </summary>
        [Authorize]
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, [FromBody] UserPackageDto objUserPackageMapping)
        {

            ResponseModel objResponseModel = new ResponseModel();
            // The body's _id must equal id exactly (ordinal, case-sensitive): id "a1" with body
            // _id "a1" proceeds, while "a1" against "A1" returns "Please insert all field.".
            if (!string.IsNullOrEmpty(id) && objUserPackageMapping._id == id)
            {
                // Success requires the service to return the updated package with a non-empty _id.
                UserPackage result = _userPackageService.UpdateUserPackageMapping(id, objUserPackageMapping);
                if (result != null && !string.IsNullOrEmpty(result._id))
                {
                    objResponseModel._id = result._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package Detail is Updated Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Updated.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert all field.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Deletes the package with the given id for the company in the userCompanyID header; both
        /// values are required and each missing one returns the same error text.
        /// </summary>
        [Authorize]
        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // An empty id is rejected before the header is even looked at.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    // The company id goes with the package id so the service can limit deletion to
                    // that company's package; a false return becomes the "not deleted" error.
                    bool result = _userPackageService.DeleteUserPackage(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    if (result)
                    {
                        objResponseModel.ResponseType = "Success";
                        objResponseModel.Message = "User package detail is deleted successfully.";
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Sorry! User package Detail is not deleted.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please insert all field.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert all field.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Creates a package for a custom package payment through CreateCustomPackagePayment and
        /// then sends the "PackageUpgrade" email, with the same validation and responses as Post.
        /// This action has no Authorize attribute of its own.
        /// </summary>
        [Route("CreateCustomPackagePayment")]
        [HttpPost]
        public async Task<IActionResult> CreateCustomPackagePayment(UserPackageDto userPackage)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (userPackage != null)
            {
                // A null result or a missing _id skips the email entirely and returns the "not
                // Saved" error.
                UserPackage result = await _userPackageService.CreateCustomPackagePayment(userPackage);
                if (result != null && !string.IsNullOrEmpty(result._id))
                {
                    UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(result.UserCompanyID);
                    if (objUserCompany != null)
                    {
                        EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                        if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                        {

                            // Custom packages use the same template as standard upgrades; nothing
                            // in the email marks the package as custom.
                            EmailHtmlTemplate emailHtmlTemplateSaleslead = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                            if (emailHtmlTemplateSaleslead != null && !string.IsNullOrEmpty(emailHtmlTemplateSaleslead._id))
                            {
                                EmailQueueRequest emailqueuerequest = new EmailQueueRequest();
                                emailqueuerequest.Hostname = emailSMTP.Hostname;
                                emailqueuerequest.Port = emailSMTP.Port;
                                emailqueuerequest.Username = emailSMTP.Username;
                                emailqueuerequest.FromEmail = emailSMTP.FromEmail;
                                emailqueuerequest.EmailPassword = emailSMTP.EmailPassword;
                                emailqueuerequest.IsSSL = emailSMTP.IsSSL;
                                emailqueuerequest.Subject = emailHtmlTemplateSaleslead.Subject;
                                emailqueuerequest.Body = emailHtmlTemplateSaleslead.Body;
                                emailqueuerequest.ToEmail = objUserCompany.Email;

                                if (emailqueuerequest != null)
                                {
                                    string status = _sendEmail.EmailSend(emailqueuerequest);
                                    if (status == "success")
                                    {
                                        EmailQueue EmailQueue = new EmailQueue();
                                        EmailQueue.UserCompanyID = objUserCompany._id;
                                        EmailQueue.From = emailSMTP.FromEmail;
                                        EmailQueue.To = objUserCompany.Email;
                                        EmailQueue.BCC = emailqueuerequest.BccEmail;
                                        EmailQueue.Name = objUserCompany.Name;
                                        EmailQueue.Email = objUserCompany.Email;
                                        EmailQueue.Subject = emailqueuerequest.Subject;
                                        EmailQueue.Body = emailqueuerequest.Body;
                                        EmailQueue.LastSendTryDate = DateTime.Now;
                                        bool status1 = _emailQueueService.SaveEmailDetail(EmailQueue);
                                    }
                                }
                            }
                        }
                    }

                    objResponseModel._id = result._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package detail and user package feature detail is saved successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Saved.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! fill all fields.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Cash variant of CreateCustomPackagePayment; it differs only in the service method it
        /// awaits, and likewise carries no Authorize attribute.
        /// </summary>
        [Route("CreateCustomPackagePaymentCash")]
        [HttpPost]
        public async Task<IActionResult> CreateCustomPackagePaymentCash(UserPackageDto userPackage)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (userPackage != null)
            {
                // As in the other create actions, the result's UserCompanyID chooses who receives
                // the email.
                UserPackage result = await _userPackageService.CreateCustomPackagePaymentCashNew(userPackage);
                if (result != null && !string.IsNullOrEmpty(result._id))
                {
                    UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(result.UserCompanyID);
                    if (objUserCompany != null)
                    {
                        EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                        if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                        {

                            EmailHtmlTemplate emailHtmlTemplateSaleslead = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                            if (emailHtmlTemplateSaleslead != null && !string.IsNullOrEmpty(emailHtmlTemplateSaleslead._id))
                            {
                                EmailQueueRequest emailqueuerequest = new EmailQueueRequest();
                                emailqueuerequest.Hostname = emailSMTP.Hostname;
                                emailqueuerequest.Port = emailSMTP.Port;
                                emailqueuerequest.Username = emailSMTP.Username;
                                emailqueuerequest.FromEmail = emailSMTP.FromEmail;
                                emailqueuerequest.EmailPassword = emailSMTP.EmailPassword;
                                emailqueuerequest.IsSSL = emailSMTP.IsSSL;
                                emailqueuerequest.Subject = emailHtmlTemplateSaleslead.Subject;
                                emailqueuerequest.Body = emailHtmlTemplateSaleslead.Body;
                                emailqueuerequest.ToEmail = objUserCompany.Email;

                                if (emailqueuerequest != null)
                                {
                                    string status = _sendEmail.EmailSend(emailqueuerequest);
                                    if (status == "success")
                                    {
                                        EmailQueue EmailQueue = new EmailQueue();
                                        EmailQueue.UserCompanyID = objUserCompany._id;
                                        EmailQueue.From = emailSMTP.FromEmail;
                                        EmailQueue.To = objUserCompany.Email;
                                        EmailQueue.BCC = emailqueuerequest.BccEmail;
                                        EmailQueue.Name = objUserCompany.Name;
                                        EmailQueue.Email = objUserCompany.Email;
                                        EmailQueue.Subject = emailqueuerequest.Subject;
                                        EmailQueue.Body = emailqueuerequest.Body;
                                        EmailQueue.LastSendTryDate = DateTime.Now;
                                        bool status1 = _emailQueueService.SaveEmailDetail(EmailQueue);
                                    }
                                }
                            }
                        }
                    }

                    objResponseModel._id = result._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package detail and user package feature detail is saved successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Saved.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! fill all fields.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Lists the invoices of the company in the userCompanyID header, or returns an empty list
        /// when the header is missing.
        /// </summary>
        [Route("GetUserInvoices")]
        [HttpGet]
        public IActionResult GetUserInvoices()
        {
            List<UserInvoicesModels> retVal = new List<UserInvoicesModels>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The service's return value replaces the empty list outright, so a null from the
                // service is serialized as null rather than an empty array.
                retVal = _userPackageService.GetUserInvoices(Convert.ToString(Request.Headers["userCompanyID"]));
            }

            return Ok(retVal);
        }

        /// <summary>
        /// Builds a PDF invoice for one package by filling the "Invoicepdf" HTML template with
        /// invoice data and converting it. It returns the file on success, 204 with a message when
        /// any input or lookup is missing, and 400 with the exception message if any step throws.
        /// </summary>
        [Route("ExportInvoices")]
        [HttpGet]
        [Obsolete]
        public IActionResult ExportInvoices(string userPackageID)
        {
            // The try block covers template filling and PDF conversion, so a null template Body or
            // a converter failure becomes a 400 response instead of an unhandled error.
            try
            {
                // Both the userCompanyID header and a non-empty userPackageID are required before
                // any lookup.
                if (Request.Headers["userCompanyID"].Count > 0 && !string.IsNullOrEmpty(userPackageID))
                {
                    // The lookup is scoped to the header's company, so an id belonging to another
                    // company yields no data and ends in the 204 response.
                    var data = _userPackageService.GetExportUserInvoices(Convert.ToString(Request.Headers["userCompanyID"]), userPackageID);
                    // Data is usable only when it carries a UserPackageID, which is also printed
                    // on the invoice.
                    if (data != null && !string.IsNullOrEmpty(data.UserPackageID))
                    {
                        EmailHtmlTemplate emailhtmlTemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("Invoicepdf");
                        // Only null is checked here; a template with a null Body throws at the
                        // first Replace and is caught as a 400.
                        if (emailhtmlTemplate != null)
                        {
                            // The amount is formatted to two decimals and parsed back to decimal,
                            // which keeps the scale: Amount 9.5 gives "9.50", and 12.345 rounds to
                            // "12.35". The decimal separator follows the server's current culture.
                            string TotalPrice = Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(data.Amount))).ToString();
                            // Each Replace is ordinal and case-sensitive and changes every
                            // occurrence of its token, including any matching text elsewhere in
                            // the template, such as the word "Cash" or "Currency". A null data
                            // field removes its token. "UserPackageID" becomes the payment month
                            // as an abbreviated month name and four-digit year, followed by " / "
                            // and the package id.
                            emailhtmlTemplate.Body = emailhtmlTemplate.Body.Replace("User_name", data.UserName).Replace("UserStreet", data.UserStreet)
                                            .Replace("User_City", data.UserCity).Replace("User_State", data.UserState).Replace("User_Country", data.UserCountry)
                                            .Replace("User_Email", data.UserEmail).Replace("User_Package", data.PackageName)
                                            .Replace("Cash", data.IsCash ? "Cash" : "Card").Replace("_Price_", TotalPrice).Replace("Currency", data.CurrencyOtherName)
                                            .Replace("Payment_Date", data.PaymentDate.ToShortDateString()).Replace("IsWeb", data.IsWeb ? "Web" : "Mobile")
                                            .Replace("Is_Monthly", data.IsMonthly ? "Monthly" : "Yearly").Replace("UserPackageID", data.PaymentDate.ToString("MMM-yyyy") + " / " + data.UserPackageID)
                                            .Replace("TotalPrice", TotalPrice);

                            // After the replacements the body could only be empty if the template
                            // body was empty, in which case no PDF is produced and the 204
                            // response follows.
                            if (!string.IsNullOrEmpty(emailhtmlTemplate.Body))
                            {
                                // A new converter is created per request, so the option settings
                                // below do not carry over between calls.
                                HtmlToPdf htmlToPdf = new HtmlToPdf();

                                // set converter options
                                htmlToPdf.Options.PdfPageOrientation = PdfPageOrientation.Portrait;
                                // All four margins are set to the same small value so the
                                // template's own layout fills nearly the whole page.
                                htmlToPdf.Options.MarginLeft = 1;
                                htmlToPdf.Options.MarginRight = 1;
                                htmlToPdf.Options.MarginTop = 1;
                                htmlToPdf.Options.MarginBottom = 1;

                                // create a new pdf document converting an html string
                                PdfDocument doc = htmlToPdf.ConvertHtmlString(emailhtmlTemplate.Body);
                                // Save returns the whole PDF as a byte array, which is why the
                                // document can be closed before the response is written.
                                byte[] bytes = doc.Save();

                                // The memory stream wraps the saved bytes, so closing the document
                                // next does not affect what is sent.
                                Stream stream = new MemoryStream(bytes);
                                // Closes the PDF document once its bytes have been captured.
                                doc.Close();

                                // The file name is a new GUID on every call, so two exports of the
                                // same invoice never share a name.
                                return File(stream, "application/pdf", Guid.NewGuid().ToString() + ".pdf");
                            }
                        }
                    }
                }

                // Reached when the header or id is missing, the data lookup finds nothing, the
                // template is missing or the filled body is empty.
                return StatusCode(204, "No Data Found");

            }
            catch (Exception ex)
            {
                // The exception message goes to the caller as the response body.
                return StatusCode(400, ex.Message);
            }
        }

        /// <summary>
        /// Reports as a JSON boolean whether the company in the userCompanyID header has an active
        /// package; a missing header gives false without calling the service.
        /// </summary>
        [Route("IsCheckUserPackageIsActiveOrNot")]
        [HttpGet]
        public IActionResult IsCheckUserPackageIsActiveOrNot()
        {
            bool retVal = false;
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The service's answer is returned unchanged.
                bool result = _userPackageService.IsCheckUserPackageIsActiveOrNotByUserCompanyID(Convert.ToString(Request.Headers["userCompanyID"]));
                retVal = result;
            }
            return Ok(retVal);
        }

        /// <summary>
        /// Reports as a JSON boolean whether moving the company to the given system package and
        /// price counts as an upgrade. Unlike most actions here, the company id comes from the
        /// query string rather than from a header.
        /// </summary>
        [Route("IsCheckUserPackageUpgradeOrNot")]
        [HttpGet]
        public IActionResult IsCheckUserPackageUpgradeOrNot(string systemPackageId, string userCompanyID, string systemPackagePriceID)
        {
            bool retVal = false;
            // Only systemPackageId and userCompanyID are required; systemPackagePriceID may be
            // empty and is still passed to the service.
            if (!string.IsNullOrEmpty(systemPackageId) && !string.IsNullOrEmpty(userCompanyID))
            {
                // The service takes the company id first, so its argument order differs from this
                // action's parameter order.
                bool result = _userPackageService.IsCheckUserPackageUpgradeOrNot(userCompanyID, systemPackageId, systemPackagePriceID);
                retVal = result;
            }
            return Ok(retVal);
        }

        #region AUTH NEW
        /// <summary>
        /// App counterpart of Post: the package is created through AppCreateUserPackageNew, and the
        /// same "PackageUpgrade" email and ResponseModel messages follow.
        /// </summary>
        [Authorize]
        [Route("AppCreate")]
        [HttpPost]
        public async Task<IActionResult> AppPost(UserPackageDto userPackage)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (userPackage != null)
            {
                // Only this service call differs from Post; the email and response steps after it
                // are the same.
                UserPackage result = await _userPackageService.AppCreateUserPackageNew(userPackage);
                if (result != null && !string.IsNullOrEmpty(result._id))
                {
                    UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(result.UserCompanyID);
                    if (objUserCompany != null)
                    {
                        EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                        if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                        {

                            EmailHtmlTemplate emailHtmlTemplateSaleslead = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                            if (emailHtmlTemplateSaleslead != null && !string.IsNullOrEmpty(emailHtmlTemplateSaleslead._id))
                            {
                                EmailQueueRequest emailqueuerequest = new EmailQueueRequest();
                                emailqueuerequest.Hostname = emailSMTP.Hostname;
                                emailqueuerequest.Port = emailSMTP.Port;
                                emailqueuerequest.Username = emailSMTP.Username;
                                emailqueuerequest.FromEmail = emailSMTP.FromEmail;
                                emailqueuerequest.EmailPassword = emailSMTP.EmailPassword;
                                emailqueuerequest.IsSSL = emailSMTP.IsSSL;
                                emailqueuerequest.Subject = emailHtmlTemplateSaleslead.Subject;
                                emailqueuerequest.Body = emailHtmlTemplateSaleslead.Body;
                                emailqueuerequest.ToEmail = objUserCompany.Email;

                                if (emailqueuerequest != null)
                                {
                                    string status = _sendEmail.EmailSend(emailqueuerequest);
                                    if (status == "success")
                                    {
                                        EmailQueue EmailQueue = new EmailQueue();
                                        EmailQueue.UserCompanyID = objUserCompany._id;
                                        EmailQueue.From = emailSMTP.FromEmail;
                                        EmailQueue.To = objUserCompany.Email;
                                        EmailQueue.BCC = emailqueuerequest.BccEmail;
                                        EmailQueue.Name = objUserCompany.Name;
                                        EmailQueue.Email = objUserCompany.Email;
                                        EmailQueue.Subject = emailqueuerequest.Subject;
                                        EmailQueue.Body = emailqueuerequest.Body;
                                        EmailQueue.LastSendTryDate = DateTime.Now;
                                        bool status1 = _emailQueueService.SaveEmailDetail(EmailQueue);
                                    }
                                }
                            }
                        }
                    }

                    objResponseModel._id = result._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package detail and user package feature detail is saved successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Saved.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! fill all fields.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// App counterpart of PostCashPayment, creating the package through
        /// AppCreateUserPackageCashNew with the same email and response handling.
        /// </summary>
        [Authorize]
        [Route("AppCreateCashPayment")]
        [HttpPost]
        public async Task<IActionResult> AppPostCashPayment(UserPackageDto userPackage)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (userPackage != null)
            {
                // A null result or a missing _id gives the "not Saved" error without any email.
                UserPackage result = await _userPackageService.AppCreateUserPackageCashNew(userPackage);
                if (result != null && !string.IsNullOrEmpty(result._id))
                {
                    UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(result.UserCompanyID);
                    if (objUserCompany != null)
                    {
                        EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                        if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                        {

                            EmailHtmlTemplate emailHtmlTemplateSaleslead = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                            if (emailHtmlTemplateSaleslead != null && !string.IsNullOrEmpty(emailHtmlTemplateSaleslead._id))
                            {
                                EmailQueueRequest emailqueuerequest = new EmailQueueRequest();
                                emailqueuerequest.Hostname = emailSMTP.Hostname;
                                emailqueuerequest.Port = emailSMTP.Port;
                                emailqueuerequest.Username = emailSMTP.Username;
                                emailqueuerequest.FromEmail = emailSMTP.FromEmail;
                                emailqueuerequest.EmailPassword = emailSMTP.EmailPassword;
                                emailqueuerequest.IsSSL = emailSMTP.IsSSL;
                                emailqueuerequest.Subject = emailHtmlTemplateSaleslead.Subject;
                                emailqueuerequest.Body = emailHtmlTemplateSaleslead.Body;
                                emailqueuerequest.ToEmail = objUserCompany.Email;

                                if (emailqueuerequest != null)
                                {
                                    string status = _sendEmail.EmailSend(emailqueuerequest);
                                    if (status == "success")
                                    {
                                        EmailQueue EmailQueue = new EmailQueue();
                                        EmailQueue.UserCompanyID = objUserCompany._id;
                                        EmailQueue.From = emailSMTP.FromEmail;
                                        EmailQueue.To = objUserCompany.Email;
                                        EmailQueue.BCC = emailqueuerequest.BccEmail;
                                        EmailQueue.Name = objUserCompany.Name;
                                        EmailQueue.Email = objUserCompany.Email;
                                        EmailQueue.Subject = emailqueuerequest.Subject;
                                        EmailQueue.Body = emailqueuerequest.Body;
                                        EmailQueue.LastSendTryDate = DateTime.Now;
                                        bool status1 = _emailQueueService.SaveEmailDetail(EmailQueue);
                                    }
                                }
                            }
                        }
                    }

                    objResponseModel._id = result._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package detail and user package feature detail is saved successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package Detail is not Saved.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! fill all fields.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// App counterpart of UserPackageCancel: it cancels through AppSubsCriptionsCancel and,
        /// when that returns true, sends the "PackageUserCancel" email; the service's boolean is
        /// the response body.
        /// </summary>
        [Authorize]
        [Route("AppUserPackageCancel")]
        [HttpGet]
        public async Task<IActionResult> AppUserPackageCancel(string UserCompanyId)
        {

            // As in UserPackageCancel, the query value is passed on without validation.
            bool result = await _userPackageService.AppSubsCriptionsCancel(UserCompanyId);
            if (result == true)
            {
                UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(UserCompanyId);
                if (objUserCompany != null)
                {
                    EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
                    if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                    {

                        // Uses the same cancellation template as UserPackageCancel, so app and web
                        // cancellations send identical text.
                        EmailHtmlTemplate emailHtmlTemplateSaleslead = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUserCancel");
                        if (emailHtmlTemplateSaleslead != null && !string.IsNullOrEmpty(emailHtmlTemplateSaleslead._id))
                        {
                            EmailQueueRequest emailqueuerequest = new EmailQueueRequest();
                            emailqueuerequest.Hostname = emailSMTP.Hostname;
                            emailqueuerequest.Port = emailSMTP.Port;
                            emailqueuerequest.Username = emailSMTP.Username;
                            emailqueuerequest.FromEmail = emailSMTP.FromEmail;
                            emailqueuerequest.EmailPassword = emailSMTP.EmailPassword;
                            emailqueuerequest.IsSSL = emailSMTP.IsSSL;
                            emailqueuerequest.Subject = emailHtmlTemplateSaleslead.Subject;
                            emailqueuerequest.Body = emailHtmlTemplateSaleslead.Body;
                            emailqueuerequest.ToEmail = objUserCompany.Email;

                            if (emailqueuerequest != null)
                            {
                                string status = _sendEmail.EmailSend(emailqueuerequest);
                                if (status == "success")
                                {
                                    EmailQueue EmailQueue = new EmailQueue();
                                    EmailQueue.UserCompanyID = objUserCompany._id;
                                    EmailQueue.From = emailSMTP.FromEmail;
                                    EmailQueue.To = objUserCompany.Email;
                                    EmailQueue.BCC = emailqueuerequest.BccEmail;
                                    EmailQueue.Name = objUserCompany.Name;
                                    EmailQueue.Email = objUserCompany.Email;
                                    EmailQueue.Subject = emailqueuerequest.Subject;
                                    EmailQueue.Body = emailqueuerequest.Body;
                                    EmailQueue.LastSendTryDate = DateTime.Now;
                                    bool status1 = _emailQueueService.SaveEmailDetail(EmailQueue);
                                }
                            }
                        }
                    }
                }
            }
            // Serialized as a bare JSON true or false rather than a ResponseModel.
            return Ok(result);
        }
        #endregion
        #region UpdateAllUserPackageSystemPackagePriceId

        /// <summary>
        /// Runs a bulk update of the SystemPackagePriceId on user packages through the service. It
        /// takes no input, and the ResponseModel reports only whether the service returned true.
        /// </summary>
        [Authorize]
        [Route("UpdateAllUserPackageSystemPackagePriceId")]
        [HttpPut]
        public IActionResult UpdateAllUserPackageSystemPackagePriceId()
        {

            ResponseModel objResponseModel = new ResponseModel();
            // A single boolean covers the whole batch, so a false result does not say how many
            // packages, if any, were updated.
            bool result1 = _userPackageService.UpdateAllUserPackageSystemPackagePriceId();
            if (result1)
            {
                objResponseModel.ResponseType = "Success";
                objResponseModel.Message = "Update All User Package SystemPackagePriceId is updated.";
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Update All User Package SystemPackagePriceId is not updated.";
            }


            // No _id is set on this response, since the operation is not tied to a single record.
            return Ok(objResponseModel);
        }
        #endregion
    }

}
