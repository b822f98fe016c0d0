/*
 * ASP.NET Core controller that serves the package catalogue under api/SystemPackage. Most actions
 * pass query or body values straight to SystemPackageService and wrap its return in a 200
 * response. Two actions also email a custom-package payment link. They build the link from the
 * configured front-end URL and choose a web or mobile HTML template by the company's IsWeb flag.
 * They send with the SMTP settings from EmailSMTPService, and after a "success" reply they store a
 * copy through EmailQueueService. The injected services are held in readonly fields, and no other
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Authorization;
using AutoMapper;
using EmailLayer;
using Microsoft.Extensions.Configuration;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// The CORS policy is looked up by the name "AllowOrigin" in the app's CORS configuration.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/SystemPackage")]
    [ApiController]
    public class SystemPackageController : ControllerBase
    {
        /// <summary>
        /// The package service does all reading and writing of packages; every action in this
        /// controller calls it except CustomPackagelinksend.
        /// </summary>
        private readonly IXVATO.API.Services.SystemPackageService _systemPackageService;
        /// <summary>
        /// Used only by CustomPackagelinksend, to load the payment record whose _id goes into the
        /// emailed link.
        /// </summary>
        private readonly IXVATO.API.Services.UserPackagePaymentService _userPackagePaymentService;
        private readonly IMapper _mapper;
        private readonly EmailHtmlTemplateService _emailHtmlTemplateService;
        /// <summary>
        /// EmailSend returns a status string, and only the exact value "success" leads to the
        /// message being stored in the email queue.
        /// </summary>
        private readonly SendEmail _sendEmail;
        private readonly EmailSMTPService _emailSMTPService;
        /// <summary>
        /// Stores a record of each email that SendEmail reported as sent.
        /// </summary>
        private readonly EmailQueueService _emailQueueService;
        /// <summary>
        /// Read for the ForntUrl:IXVATOUrl value, which is used as the prefix of the payment links.
        /// </summary>
        private readonly IConfiguration configuration;
        IHostingEnvironment _environment;
        private readonly IXVATO.API.Services.UserCompanyService _userCompanyService;
        /// <summary>
        /// The dependency injection container supplies every parameter, so each type must be
        /// registered or the controller cannot be created.
        /// </summary>
        public SystemPackageController(SystemPackageService systemPackageService, SendEmail sendEmail, EmailHtmlTemplateService emailHtmlTemplateService, IXVATO.API.Services.UserPackagePaymentService userPackagePaymentService, EmailSMTPService emailSMTPService, EmailQueueService emailQueueService, IXVATO.API.Services.UserCompanyService userCompanyService, IHostingEnvironment environment, IMapper mapper, IConfiguration iConfig)
        {
            _systemPackageService = systemPackageService;
            _environment = environment;
            _userPackagePaymentService = userPackagePaymentService;
            _mapper = mapper;
            _emailHtmlTemplateService = emailHtmlTemplateService;
            _emailSMTPService = emailSMTPService;
            _emailQueueService = emailQueueService;
            _sendEmail = sendEmail;
            _userCompanyService = userCompanyService;
            this.configuration = iConfig;
        }


        [Authorize]
        [HttpGet]
        public IActionResult Get()
        {
            // The empty list is overwritten by the service result, so a null from the service
            // reaches Ok unchanged.
            List<SystemPackage> systemPackageList = new List<SystemPackage>();
            systemPackageList = _systemPackageService.GetAllPackage();

            return Ok(systemPackageList);
        }


        [Authorize]
        [Route("GetPreDefinedPackageListByIsWeb")]
        [HttpGet]
        public IActionResult GetPreDefinedPackageListByIsWeb(bool IsWeb)
        {
            List<SystemPackage> systemPackageList = new List<SystemPackage>();

            // IsWeb comes from the query string and is handed to the service unchanged to filter
            // the predefined packages.
            systemPackageList = _systemPackageService.GetPreDefinedPackageListByIsWeb(IsWeb);


            return Ok(systemPackageList);
        }


        [Authorize]
        [Route("GetWithOutCustomPackageList")]
        [HttpGet]
        public IActionResult GetWithOutCustomPackageList()
        {
            List<SystemPackage> systemPackageList = new List<SystemPackage>();

            // The service decides which packages count as custom; this action only forwards its
            // list.
            systemPackageList = _systemPackageService.GetWithOutCustomPackageList();


            return Ok(systemPackageList);
        }

        [Authorize]
        [Route("GetAllPackageListWithOutDefault")]
        [HttpGet]
        public IActionResult GetAllPackageListWithOutDefault()
        {
            List<SystemPackage> systemPackageList = new List<SystemPackage>();

            // Forwards the service's list unchanged; the service decides which package counts as
            // the default.
            systemPackageList = _systemPackageService.GetAllPackageListWithOutDefault();


            return Ok(systemPackageList);
        }

        [Authorize]
        [Route("GetAllPackageListWithActivePackage")]
        [HttpGet]
        public IActionResult GetAllPackageListWithActivePackage(Boolean IsMonthly)
        {
            List<SystemPackageDto> systemPackageList = new List<SystemPackageDto>();
            // The company id comes from the userCompanyID request header, not from the query. If
            // the header is absent, or the service returns null, the response is an empty JSON
            // array. If several header values are sent, Convert.ToString joins them with commas,
            // so "a" and "b" arrive as "a,b".
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<SystemPackageDto>? systemPackageListTemp = _systemPackageService.GetAllPackageListWithActivePackage(Convert.ToString(Request.Headers["userCompanyID"]), IsMonthly);

                if (systemPackageListTemp != null)
                {
                    systemPackageList = systemPackageListTemp;
                }
            }
            else
            {
                systemPackageList = new List<SystemPackageDto>();
            }

            return Ok(systemPackageList);
        }

        /// <summary>
        /// This action has no [Authorize] attribute, unlike most actions in this controller. The id
        /// is passed to the service as given.
        /// </summary>
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {


            var systemPackage = _systemPackageService.GetPackageByID(id);


            return Ok(systemPackage);
        }

        [Authorize]
        [Route("ByUserCompanyId")]
        [HttpGet]
        public IActionResult GetUserPackage(string UserCompanyId)
        {


            // The company id comes from the query here, while the ...WithActivePackage actions
            // read it from a header.
            var systemPackage = _systemPackageService.GetUserPackage(UserCompanyId);


            return Ok(systemPackage);
        }

        [Authorize]
        [Route("CreateNewPackage")]
        [HttpPost]
        public IActionResult PostNewPackage(NewSystemPackageDto systemPackage)
        {
            // A null DTO yields 404, and anything else yields 200 with whatever package the
            // service created.
            if (systemPackage != null)
            {

                SystemPackage result = _systemPackageService.CreatePackageNew(systemPackage);



                return Ok(result);
            }

            return NotFound();


        }

        [Authorize]
        [Route("CreateNewPackage1Days")]
        [HttpPost]
        public IActionResult CreateNewPackage1Days(NewSystemPackageDto systemPackage)
        {
            if (systemPackage != null)
            {

                // Same shape as PostNewPackage, but it calls CreatePackageNew1Days, so the service
                // decides the one-day terms.
                SystemPackage result = _systemPackageService.CreatePackageNew1Days(systemPackage);



                return Ok(result);
            }

            return NotFound();


        }

        [Authorize]
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, NewSystemPackageDto systemPackage)
        {

            SystemPackage objData = new SystemPackage();
            // The id in the route query must equal the DTO's _id and must not be empty. Otherwise,
            // or when the service returns null, the caller still gets 200 with a blank
            // SystemPackage. For example, id "a" with body _id "b" returns an empty object.
            if (id == systemPackage._id && !string.IsNullOrEmpty(id))
            {
                var objResult = _systemPackageService.UpdatePackageNew(systemPackage);
                if (objResult != null)
                {
                    objData = objResult;
                }
            }
            else
            {
                objData = new SystemPackage();
            }
            return Ok(objData);


        }

        [Authorize]
        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // The service's success flag is the response body, and the status is 200 whether or
            // not the delete succeeded.
            bool isComplate = _systemPackageService.DeletePackage(id);
            return Ok(isComplate);

        }
        [Authorize]
        [Route("CreateUserCustomPackageNew")]
        [HttpPost]
        public IActionResult CreateUserCustomPackageNew(NewSystemPackageDto systemPackage)
        {
            // The link is built by plain string concatenation, so the configured URL needs its
            // trailing "/" for the path to join correctly.
            string url = configuration.GetSection("ForntUrl").GetSection("IXVATOUrl").Value;


            // The package is created before any email work, so it exists even if the email step is
            // skipped or fails. The returned CreatedBy value becomes the CustomMapID in the link.
            var result = _systemPackageService.CreateUserCustomPackageNew(systemPackage);


            // An email is attempted only when CreatedBy is non-empty and the package is not a cash
            // package.
            if (!string.IsNullOrEmpty(result.CreatedBy) && systemPackage.IsCash == false)
            {
                // The DTO's UserID is used as the user-company id for the recipient lookup.
                UserCompany userCompany = _userCompanyService.GetUserCompanyByID(systemPackage.UserID);
                EmailSMTP emailSMTPDetail = _emailSMTPService.GetEmailSMTPDetail();
                // If the company or the SMTP settings are missing or have no _id, no email is
                // sent, but the created package is still returned.
                if (emailSMTPDetail != null && userCompany != null && !string.IsNullOrEmpty(userCompany._id) && !string.IsNullOrEmpty(emailSMTPDetail._id))
                {


                    
                    EmailHtmlTemplate emailHtmlTemplate = new EmailHtmlTemplate();
                    // The template identifier depends on the company's IsWeb flag.
                    // CustomPackagelinksend uses the same two identifiers.
                    if (userCompany.IsWeb)
                    {
                        emailHtmlTemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("CustomePackageWeb");
                    }
                    else
                    {
                        emailHtmlTemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("CustomePackageMobile");
                    }
                    if (emailHtmlTemplate != null && !string.IsNullOrEmpty(emailHtmlTemplate._id))
                    {


                        // Every "{Link}" placeholder in the template body is replaced. For
                        // example, with URL "U/" and CreatedBy "42", the link becomes
                        // "U/customPackagepayment?CustomMapID=42".
                        emailHtmlTemplate.Body = emailHtmlTemplate.Body.Replace("{Link}", url + "customPackagepayment?CustomMapID=" + result.CreatedBy);


                        // SMTP settings are copied into the request field by field. BccEmail is
                        // never set here, so the stored BCC keeps the request's default value.
                        EmailQueueRequest emailQueueRequest = new EmailQueueRequest();
                        emailQueueRequest.Hostname = emailSMTPDetail.Hostname;
                        emailQueueRequest.Port = emailSMTPDetail.Port;
                        emailQueueRequest.Username = emailSMTPDetail.Username;
                        emailQueueRequest.FromEmail = emailSMTPDetail.FromEmail;
                        emailQueueRequest.EmailPassword = emailSMTPDetail.EmailPassword;
                        emailQueueRequest.IsSSL = emailSMTPDetail.IsSSL;
                        emailQueueRequest.Subject = emailHtmlTemplate.Subject;
                        emailQueueRequest.Body = emailHtmlTemplate.Body;
                        emailQueueRequest.ToEmail = userCompany.Email;
                        if (emailQueueRequest != null)
                        {
                            // Sending happens inside the request, so the HTTP response waits for
                            // the SMTP attempt. Any status other than "success" skips the queue
                            // record silently.
                            string strFlag1 = _sendEmail.EmailSend(emailQueueRequest);
                            if (strFlag1 == "success")
                            {
                                EmailQueue emailQueueAdmin = new EmailQueue();
                                emailQueueAdmin.UserCompanyID = userCompany._id;
                                emailQueueAdmin.From = emailSMTPDetail.FromEmail;
                                emailQueueAdmin.To = userCompany.Email;
                                emailQueueAdmin.BCC = emailQueueRequest.BccEmail;
                                emailQueueAdmin.Name = userCompany.Name;
                                emailQueueAdmin.Email = userCompany.Email;
                                emailQueueAdmin.Subject = emailQueueRequest.Subject;
                                emailQueueAdmin.Body = emailQueueRequest.Body;
                                // The attempt time uses DateTime.Now, which is server local time.
                                emailQueueAdmin.LastSendTryDate = DateTime.Now;
                                bool saveEmail1 = _emailQueueService.SaveEmailDetail(emailQueueAdmin);
                            }
                        }

                    }
                }
            }

            // The response is the created package whatever the outcome of the email step.
            return Ok(result);


        }

        [Authorize]
        [Route("CreateUserCustomPackageCashNew")]
        [HttpPost]
        public IActionResult CreateUserCustomPackageCashNew(NewSystemPackageDto systemPackage)
        {
            string url = configuration.GetSection("ForntUrl").GetSection("IXVATOUrl").Value;
            // The cash variant only creates the package and sends no payment email.
            var result = _systemPackageService.CreateUserCustomPackageCashNew(systemPackage);
            return Ok(result);
        }
        [Authorize]
        [Route("CustomPackagelinksend")]
        [HttpGet]
        public IActionResult CustomPackagelinksend(string UserID, string PackagePaymentID, string? PackagePriceID)
        {
            bool result = false;
            string url = configuration.GetSection("ForntUrl").GetSection("IXVATOUrl").Value;
            // Both UserID and PackagePaymentID are required; without them the response is false
            // and nothing is looked up.
            if (!string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(PackagePaymentID))
            {
                UserCompany userCompany = _userCompanyService.GetUserCompanyByID(UserID);
                var userPackagePaymentDetail = _userPackagePaymentService.GetByID(PackagePaymentID);
                EmailSMTP emailSMTPDetail = _emailSMTPService.GetEmailSMTPDetail();
                // A missing price id becomes "", so the link then ends with "&CustomPID=" and no
                // value.
                if (string.IsNullOrEmpty(PackagePriceID))
                {
                    PackagePriceID = "";
                }
                // The company, the payment record and the SMTP settings must all exist with
                // non-empty ids before any template is loaded.
                if (emailSMTPDetail != null && userCompany != null && userPackagePaymentDetail != null && !string.IsNullOrEmpty(userCompany._id) && !string.IsNullOrEmpty(userPackagePaymentDetail._id) && !string.IsNullOrEmpty(emailSMTPDetail._id))
                {

                    EmailHtmlTemplate emailHtmlTemplate = new EmailHtmlTemplate();
                    if (userCompany.IsWeb)
                    {
                        emailHtmlTemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("CustomePackageWeb");
                    }
                    else
                    {
                        emailHtmlTemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("CustomePackageMobile");
                    }
                    if (emailHtmlTemplate != null && !string.IsNullOrEmpty(emailHtmlTemplate._id))
                    {
                        // For example, with URL "U/", payment _id "p1" and price id "c9", the link
                        // is "U/customPackagepayment?CustomMapID=p1&CustomPID=c9".
                        emailHtmlTemplate.Body = emailHtmlTemplate.Body.Replace("{Link}", url + "customPackagepayment?CustomMapID=" + userPackagePaymentDetail._id + "&CustomPID=" + PackagePriceID);
                        EmailQueueRequest emailQueueRequest = new EmailQueueRequest();
                        emailQueueRequest.Hostname = emailSMTPDetail.Hostname;
                        emailQueueRequest.Port = emailSMTPDetail.Port;
                        emailQueueRequest.Username = emailSMTPDetail.Username;
                        emailQueueRequest.FromEmail = emailSMTPDetail.FromEmail;
                        emailQueueRequest.EmailPassword = emailSMTPDetail.EmailPassword;
                        emailQueueRequest.IsSSL = emailSMTPDetail.IsSSL;
                        emailQueueRequest.Subject = emailHtmlTemplate.Subject;
                        emailQueueRequest.Body = emailHtmlTemplate.Body;
                        emailQueueRequest.ToEmail = userCompany.Email;
                        if (emailQueueRequest != null)
                        {
                            string strFlag1 = _sendEmail.EmailSend(emailQueueRequest);
                            if (strFlag1 == "success")
                            {
                                EmailQueue emailQueueAdmin = new EmailQueue();
                                emailQueueAdmin.UserCompanyID = userCompany._id;
                                emailQueueAdmin.From = emailSMTPDetail.FromEmail;
                                emailQueueAdmin.To = userCompany.Email;
                                emailQueueAdmin.BCC = emailQueueRequest.BccEmail;
                                emailQueueAdmin.Name = userCompany.Name;
                                emailQueueAdmin.Email = userCompany.Email;
                                emailQueueAdmin.Subject = emailQueueRequest.Subject;
                                emailQueueAdmin.Body = emailQueueRequest.Body;
                                emailQueueAdmin.LastSendTryDate = DateTime.Now;
                                bool saveEmail1 = _emailQueueService.SaveEmailDetail(emailQueueAdmin);
                            }
                        }

                    }
                    // True means the three lookups succeeded, not that mail went out. A missing
                    // template or a failed send still returns true.
                    result = true;
                }

            }

            return Ok(result);


        }


        [Authorize]
        [Route("GetAllPackageListByCurrencyIdAndIsMonthly")]
        [HttpGet]
        public IActionResult GetAllPackageListByCurrencyIdAndIsMonthly(string CurrencyId, Boolean IsMonthly)
        {
            // CurrencyId and IsMonthly are forwarded unchanged; the service does the filtering.
            List<SystemPackage> packageList = _systemPackageService.GetAllPackageListByCurrencyIdAndIsMonthly(CurrencyId, IsMonthly);

            return Ok(packageList);
        }

        /// <summary>
        /// This action has no [Authorize] attribute. It returns a single package DTO with its
        /// currency list for the given id.
        /// </summary>
        [Route("GetPackageDetailWithCurrencyList")]
        [HttpGet]
        public IActionResult GetPackageDetailWithCurrencyList(string systemPackageId)
        {
            SystemPackageDto systemPackageDto = _systemPackageService.GetPackageDetailWithCurrencyList(systemPackageId);


            return Ok(systemPackageDto);
        }

        [Authorize]
        [Route("GetYearlyAndMonthlyPackageListWithCurrencyList")]
        [HttpGet]
        public IActionResult GetYearlyAndMonthlyPackageListWithCurrencyList(Boolean IsMonthly,Boolean IsWeb,Boolean IsCustom)
        {
            // The three query flags go to the service in the order IsMonthly, IsWeb, IsCustom.
            List<SystemPackageDto> systemPackageList = _systemPackageService.GetYearlyAndMonthlyPackageListWithCurrencyList(IsMonthly, IsWeb,IsCustom);

            return Ok(systemPackageList);
        }

        [Authorize]
        [Route("GetPackageListWithCurrencyList")]
        [HttpGet]
        public IActionResult GetPackageListWithCurrencyList()
        {
            List<SystemPackageDto> packageList = _systemPackageService.GetPackageListWithCurrencyList();

            return Ok(packageList);
        }

        /// <summary>
        /// This action has no [Authorize] attribute. It runs the service's prieadd and replies 200
        /// with no body; the returned package is not sent.
        /// </summary>
        [Route("prieadd")]
        [HttpGet]
        public IActionResult prieadd()
        {
            SystemPackage systemPackageDto = _systemPackageService.prieadd();

            return Ok();
        }




        [Authorize]
        [Route("AppGetAllPackageList")]
        [HttpGet]
        public IActionResult AppGetAllPackageList()
        {
            List<SystemPackage> packageList = new List<SystemPackage>();
            // This is the App counterpart of Get. It calls a separate service method, so its list
            // may differ from the web list.
            packageList = _systemPackageService.AppGetAllPackageList();

            return Ok(packageList);
        }

        [Authorize]
        [Route("AppGetAllPackageListWithOutDefault")]
        [HttpGet]
        public IActionResult AppGetAllPackageListWithOutDefault()
        {
            List<SystemPackage> systemPackageList = new List<SystemPackage>();

            // App counterpart of GetAllPackageListWithOutDefault, backed by its own service
            // method.
            systemPackageList = _systemPackageService.AppGetAllPackageListWithOutDefault();


            return Ok(systemPackageList);
        }


        [Authorize]
        [Route("AppGetAllPackageListWithActivePackage")]
        [HttpGet]
        public IActionResult AppGetAllPackageListWithActivePackage(Boolean IsMonthly)
        {
            List<SystemPackageDto> systemPackageList = new List<SystemPackageDto>();
            // This reads the same userCompanyID header and applies the same empty-array fallback
            // as GetAllPackageListWithActivePackage, but it calls the App service method.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<SystemPackageDto>? systemPackageListTemp = _systemPackageService.AppGetAllPackageListWithActivePackage(Convert.ToString(Request.Headers["userCompanyID"]), IsMonthly);

                if (systemPackageListTemp != null)
                {
                    systemPackageList = systemPackageListTemp;
                }
            }
            else
            {
                systemPackageList = new List<SystemPackageDto>();
            }

            return Ok(systemPackageList);
        }



        /// <summary>
        /// This action has no [Authorize] attribute. It returns SinglePagePackageModel items rather
        /// than SystemPackage entities.
        /// </summary>
        [Route("GetPackageListByCurrencyIdAndIsMonthly")]
        [HttpGet]
        public IActionResult GetPackageListByCurrencyIdAndIsMonthly(string CurrencyId, Boolean IsMonthly)
        {
            List<SinglePagePackageModel> packageList = _systemPackageService.GetPackageListByCurrencyIdAndIsMonthly(CurrencyId, IsMonthly);

            return Ok(packageList);
        }


        [Route("GetPackageListByCurrencyIdAndIsMonthlyAndISWeb")]
        [HttpGet]
        public IActionResult GetPackageListByCurrencyIdAndIsMonthlyAndISWeb(string CurrencyId, Boolean IsMonthly, Boolean isweb)
        {
            // Like the action above, but with an extra isweb filter passed through to the service.
            List<SinglePagePackageModel> packageList = _systemPackageService.GetPackageListByCurrencyIdAndIsMonthlyAndISWeb(CurrencyId, IsMonthly, isweb);

            return Ok(packageList);
        }

    }
}
