/*
 * Serves the HTTP API under api/UserCompany for user accounts: sign-up and login, profile and
 * password changes, sub-login users owned by a parent account, white-label flags, package lookups,
 * transactional email, blob uploads and Stripe webhooks. Each action is a thin layer over
 * UserCompanyService and the other injected services. The controller chains their results and
 * turns them into Ok, NotFound, NoContent or BadRequest responses, often as a ResponseModel whose
 * ResponseType is "Success" or "Error". Many actions take the acting account from the
 * userCompanyID request header and pass it on as the owner scope. Outgoing mail follows one order
 * throughout: load the stored SMTP settings and an HTML template by identifier, fill an
 * EmailQueueRequest, call SendEmail.EmailSend, and save an EmailQueue record only when that call
 * returns "success".
 */
using AutoMapper;
using EmailLayer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage;
using MongoDB.Driver.Linq;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using Stripe;
using Events = Stripe.EventTypes;
using System.IO;
using System.Security.Cryptography;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Route attributes on the actions are appended to this prefix, so Route("Create") is served at
    /// api/UserCompany/Create. [ApiController] turns on attribute-routing rules and
    /// parameter-source inference for every action, and EnableCors applies the CORS policy named
    /// AllowOrigin to all of them.
    /// </summary>
    [Route("api/UserCompany")]
    [ApiController]
    [EnableCors("AllowOrigin")]
    public class UserCompanyController : ControllerBase
    {
        /// <summary>
        /// The main data service; nearly every action delegates its reads and writes of accounts,
        /// sub-logins, package views and webhook logs to it, and the controller only checks and
        /// reshapes what it returns.
        /// </summary>
        private readonly UserCompanyService _userCompanyService;
        private readonly UserPackageService _userPackageService;
        private readonly UserPackageFeatureService _userPackageFeatureService;
        private readonly CustomerSettingService _customerSettingService;
        private readonly CategoryService _categoryService;
        /// <summary>
        /// Read directly for the keys ReportMailReceive:ReportEmail, Stripe:endpointSecretKey,
        /// BlobStorage:StorageConnectionString, BlobStorage:StorageContainerName and
        /// ForntUrl:DomainName; a missing key comes back as null from GetValue&lt;string&gt;.
        /// </summary>
        private readonly IConfiguration configuration;
        private readonly RoleService _roleService;
        private readonly EmailHtmlTemplateService _emailHtmlTemplateService;
        /// <summary>
        /// Supplies the stored SMTP host, port, credentials, sender and SSL flag that every mail
        /// path copies into an EmailQueueRequest; a result without an _id is treated as "no SMTP
        /// configured" and the mail is skipped.
        /// </summary>
        private readonly EmailSMTPService _emailSMTPService;
        private readonly EmailQueueService _emailQueueService;
        /// <summary>
        /// Performs the actual delivery; every caller in this controller treats only the exact
        /// returned string "success" as a sent message.
        /// </summary>
        private readonly SendEmail _sendEmail;
        private readonly QRCodeScanHistoryService _qrCodeScanHistoryService;
        private IHostingEnvironment _environment;

        private readonly IMapper _mapper;
        /// <summary>
        /// The container injects ILogger&lt;UserCompanyController&gt;, which is stored here through
        /// the non-generic ILogger interface it implements.
        /// </summary>
        private readonly ILogger _logger;
        private readonly FileUploadService _fileUploadService;
        /// <summary>
        /// All dependencies are resolved by the dependency-injection container per controller
        /// instance and only stored here, so a service that is not registered makes activation fail
        /// for every route of this controller, not just the actions that use it.
        /// </summary>
        public UserCompanyController(
            UserCompanyService userCompanyService
            , UserPackageService userPackageService
            , UserPackageFeatureService userPackageFeatureService
            , CustomerSettingService customerSettingService
            , CategoryService categoryService
            , RoleService roleService
            , FileUploadService fileUploadService
            , EmailHtmlTemplateService emailHtmlTemplateService
            , EmailSMTPService emailSMTPService
            , EmailQueueService emailQueueService
            , SendEmail sendEmail
            , QRCodeScanHistoryService qrCodeScanHistoryService
            , IHostingEnvironment environment
            , IMapper mapper
            , ILogger<UserCompanyController> logger
            , IConfiguration iConfig
                )
        {
            _userCompanyService = userCompanyService;
            _userPackageService = userPackageService;
            _userPackageFeatureService = userPackageFeatureService;
            _customerSettingService = customerSettingService;
            _roleService = roleService;
            _emailHtmlTemplateService = emailHtmlTemplateService;
            _emailSMTPService = emailSMTPService;
            _emailQueueService = emailQueueService;
            _sendEmail = sendEmail;
            _environment = environment;
            _qrCodeScanHistoryService = qrCodeScanHistoryService;
            _mapper = mapper;
            _logger = logger;
            _fileUploadService = fileUploadService;
            _categoryService = categoryService;
            configuration = iConfig;
        }

        /// <summary>
        /// Returns the full list from GetAllUserCompany with no paging or filtering; whatever the
        /// service yields is passed straight to Ok.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IActionResult Get()
        {
            var userCompanyDetails = _userCompanyService.GetAllUserCompany();
            return Ok(userCompanyDetails);
        }


        /// <summary>
        /// Forwards sorting, paging and the two text filters unchanged; how ascDesc is interpreted,
        /// where page numbering starts and what an empty filter means are all decided by
        /// UserCompanySearchAndPagination.
        /// </summary>
        [Authorize]
        [Route("SearchPagination")]
        [HttpGet]
        public IActionResult GetSearchPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string userCompanyName, string owner)

        {
            var userCompanyDetails = _userCompanyService.UserCompanySearchAndPagination(sortingColumnName, ascDesc, pageNo, pageSize, userCompanyName, owner);
            return Ok(userCompanyDetails);

        }

        /// <summary>
        /// There is no NotFound branch: an unknown id still reaches Ok with whatever
        /// GetUserCompanyByID returned.
        /// </summary>
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            var userCompany = _userCompanyService.GetUserCompanyByID(id);
            return Ok(userCompany);
        }

        /// <summary>
        /// A null body or an empty Email skips everything and returns a blank ResponseModel.
        /// Otherwise AppGetUserCompanyByEmail is consulted first: true lets CreateUserCompany run
        /// and its created entity is returned as the body, while false yields the "already exists"
        /// message. Callers therefore receive either the created entity or a ResponseModel, two
        /// different response shapes.
        /// </summary>
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(UserCompanyDto? objUserCompany)
        {
            var objResponseModel = new ResponseModel();
            if (objUserCompany != null && !string.IsNullOrEmpty(objUserCompany.Email))
            {
                var objEmailcheck = _userCompanyService.AppGetUserCompanyByEmail(objUserCompany);
                if (objEmailcheck)
                {
                    var userCompany = _userCompanyService.CreateUserCompany(objUserCompany);
                    return Ok(userCompany);
                }
                else
                {
                    objResponseModel.Message = "This email address is already exists";
                }
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Validation runs in a fixed order, id first, then Email, then the update result, and each
        /// failure sets its own Error message. On success the stored record's _id is copied into
        /// the response so the caller can confirm which record changed; every outcome is returned
        /// with status 200.
        /// </summary>
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, UserCompanyDto objUserCompany)
        {
            var objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id))
            {
                if (!string.IsNullOrEmpty(objUserCompany.Email))
                {
                    var objdata = _userCompanyService.UpdateUserCompany(id, objUserCompany);
                    // An update counts as successful only when the service returns a record with a
                    // non-empty _id; a null or id-less result is reported as "not Updated".
                    if (objdata != null && !string.IsNullOrEmpty(objdata._id))
                    {
                        objResponseModel._id = objdata._id.ToString();
                        objResponseModel.ResponseType = "Success";
                        objResponseModel.Message = "User is Updated Successfully.";
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Sorry! User is not Updated.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please! Insert Email.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! Insert all Required Data.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// An empty id yields 404 before the service is called; otherwise DeleteUserCompany's
        /// return value is returned as-is with status 200, whatever it contains.
        /// </summary>
        [Authorize]
        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                var retval = _userCompanyService.DeleteUserCompany(id);
                return Ok(retval);
            }
            return NotFound();
        }

        /// <summary>
        /// The query-string id must be non-empty and equal the _id inside the body; a mismatch,
        /// like a null result from UpdateUserCompanyPassword, ends in 404. The service receives
        /// only the body object, so it is the body's _id that selects the record.
        /// </summary>
        [Route("UpdatePassword")]
        [HttpPut]
        public IActionResult PutPassword(string id, UserCompanyDto objUserCompany)
        {
            if (id == objUserCompany._id && !string.IsNullOrEmpty(id))
            {
                var retval = _userCompanyService.UpdateUserCompanyPassword(objUserCompany);
                if (retval != null)
                {
                    return Ok(retval);
                }
            }
            return NotFound();
        }

        /// <summary>
        /// After the user lookup, the profile image is fetched by passing the user's id as both id
        /// arguments with file type "profileimage". ProfilePicture is overwritten only when that
        /// upload record has an _id; otherwise the value the service returned is left in place.
        /// </summary>
        [Route("GetFullUserDetailByEmailAddress")]
        [HttpGet]

        public IActionResult GetFullUserDetailByEmailAddress(string email)
        {
            var objdata = _userCompanyService.GetFullUserDetailByEmailAddress(email);
            if (objdata != null && !string.IsNullOrEmpty(objdata._id))
            {
                var objfileupload = _fileUploadService.GetFileUploadByFileType(objdata._id, objdata._id, "profileimage");
                if (objfileupload != null && !string.IsNullOrEmpty(objfileupload._id))
                {
                    objdata.ProfilePicture = objfileupload.FilePath;
                }
            }
            return Ok(objdata);
        }

        /// <summary>
        /// Loads an existing web user by email or signs a new one up, returning the same flat
        /// UserDetals shape either way. Any failed step in the sign-up chain falls through to the
        /// final return of an empty UserDetals with status 200, so callers have to read a null Id
        /// as failure because no error status is produced.
        /// </summary>
        [Route("AuthCreateUserCompany")]
        [HttpPost]
        public async Task<IActionResult> AuthCreateUserCompany(AuthUserModel objAuthUserModel)
        {
            UserDetals user = new UserDetals();
            if (objAuthUserModel != null && !string.IsNullOrEmpty(objAuthUserModel.Email))
            {
                // IsWeb is true on this path and false in APPAuthCreateUserCompany; here it is
                // passed both to the account lookup and to CreateFreeUserPackageAndStripe.
                var IsWeb = true;
                // The value passed to GetFullUserDetailByAuth0ID is the request's Email.
                var retval = _userCompanyService.GetFullUserDetailByAuth0ID(objAuthUserModel.Email, IsWeb);
                if (retval != null && !string.IsNullOrEmpty(retval._id))
                {
                    // If the existing account's role cannot be found, no fields are filled and the
                    // empty UserDetals is returned.
                    var objRole = _roleService.GetRoleByID(retval.RoleId);
                    if (objRole != null)
                    {
                        FileUpload objFileUpload = new FileUpload();
                        // RoleName is lowercased before comparing, so "SubUser" and "subuser" both
                        // match. A sub-user with a ParentID gets its image from the two-argument
                        // GetUserFileByFileType keyed on its own id; every other account uses
                        // GetFileUploadByFileType with its own id in both positions.
                        if (objRole != null && objRole.RoleName.ToLower() == "subuser" && !string.IsNullOrEmpty(retval.ParentID))
                        {
                            objFileUpload = _fileUploadService.GetUserFileByFileType(retval._id, "profileimage");
                        }
                        else
                        {
                            objFileUpload = _fileUploadService.GetFileUploadByFileType(retval._id, retval._id, "profileimage");
                        }

                        // IsPackageActive is copied from the stored account on this path, whereas
                        // the sign-up path below sets it to true directly.
                        user.IsPackageActive = retval.IsPackageActive;
                        user.Id = retval._id;
                        user.Email = retval.Email;
                        user.Name = retval.Name;
                        user.RoleName = objRole.RoleName;
                        user.FCMToken = retval.FCMToken;
                        user.Auth0ID = retval.Auth0ID;
                        user.IsActive = retval.IsActive;

                        // UserImage stays null when no upload record is found; unlike
                        // GetFullUserDetailByEmailAddress, no _id check is made on the returned
                        // record here.
                        if (objFileUpload != null)
                        {
                            user.UserImage = objFileUpload.FilePath;
                        }
                        // ParentID falls back to the account's own id, so it is never empty when
                        // _id is set: a sub-user reports its owner and a top-level account reports
                        // itself.
                        if (!string.IsNullOrEmpty(retval.ParentID))
                        {
                            user.ParentID = retval.ParentID;
                        }
                        else
                        {
                            user.ParentID = retval._id;
                        }
                    }
                }
                else
                {
                    // New-account path. The steps run in this order because each needs the
                    // previous result: the account supplies _id and StripeCustomerID for the free
                    // package, the package supplies its _id and SystemPackageId for the feature
                    // row, and the welcome mail, customer settings and response are attempted only
                    // after the feature row exists.
                    var data = await _userCompanyService.AuthCreateUserCompany(objAuthUserModel);
                    if (data != null && !string.IsNullOrEmpty(data._id))
                    {
                        // The request's currencyID is forwarded only on this web path; the mobile
                        // variant MobileAppCreateFreeUserPackageAndStripe takes no currency
                        // argument.
                        var retvalpackage = await _userPackageService.CreateFreeUserPackageAndStripe(data._id, data.StripeCustomerID, IsWeb, objAuthUserModel.currencyID);
                        if (retvalpackage != null && !string.IsNullOrEmpty(retvalpackage._id))
                        {
                            // The feature row links the new package, its system package and the
                            // account, and takes its IsActive flag from the package just created.
                            var userPackageFeature = new UserPackageFeatureDto();
                            userPackageFeature.UserPackageId = retvalpackage._id;
                            userPackageFeature.SystemPackageId = retvalpackage.SystemPackageId;
                            userPackageFeature.UserCompanyId = data._id;
                            userPackageFeature.IsActive = retvalpackage.IsActive;
                            var retvaluserpackage = _userPackageFeatureService.CreateUserPackageFeature(userPackageFeature);
                            if (retvaluserpackage != null && !string.IsNullOrEmpty(retvaluserpackage._id))
                            {
                                // A missing SMTP record or template skips only the welcome mail;
                                // sign-up still continues to customer settings and the response.
                                var emailsmtp = _emailSMTPService.GetEmailSMTPDetail();
                                if (emailsmtp != null && !string.IsNullOrEmpty(emailsmtp._id))
                                {
                                    EmailHtmlTemplate retvalemailtemplate = new EmailHtmlTemplate();
                                    // The template is chosen by the IsWeb flag stored on the
                                    // created account, not by the local IsWeb variable, so
                                    // FreePackageWeb versus FreePackageMobile depends on what
                                    // AuthCreateUserCompany saved.
                                    if (data.IsWeb)
                                    {
                                        retvalemailtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("FreePackageWeb");
                                    }
                                    else
                                    {
                                        retvalemailtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("FreePackageMobile");
                                    }

                                    if (retvalemailtemplate != null && !string.IsNullOrEmpty(retvalemailtemplate._id))
                                    {
                                        var objRequestmodel = new EmailQueueRequest();
                                        objRequestmodel.Hostname = emailsmtp.Hostname;
                                        objRequestmodel.Port = emailsmtp.Port;
                                        objRequestmodel.Username = emailsmtp.Username;
                                        objRequestmodel.FromEmail = emailsmtp.FromEmail;
                                        objRequestmodel.EmailPassword = emailsmtp.EmailPassword;
                                        objRequestmodel.IsSSL = emailsmtp.IsSSL;
                                        objRequestmodel.Subject = retvalemailtemplate.Subject;
                                        objRequestmodel.Body = retvalemailtemplate.Body;
                                        objRequestmodel.ToEmail = data.Email;

                                        if (objRequestmodel != null)
                                        {
                                            var responsevalue = _sendEmail.EmailSend(objRequestmodel);
                                            // Only the exact string "success" records the mail as
                                            // an EmailQueue entry; any other result leaves no
                                            // record, and in both cases sign-up carries on.
                                            if (responsevalue == "success")
                                            {
                                                EmailQueue objEnEmailQueue = new EmailQueue();
                                                objEnEmailQueue.UserCompanyID = data._id;
                                                objEnEmailQueue.From = emailsmtp.FromEmail;
                                                objEnEmailQueue.To = data.Email;
                                                objEnEmailQueue.BCC = objRequestmodel.BccEmail;
                                                objEnEmailQueue.Name = data.Name;
                                                objEnEmailQueue.Email = data.Email;
                                                objEnEmailQueue.Subject = objRequestmodel.Subject;
                                                objEnEmailQueue.Body = objRequestmodel.Body;
                                                // DateTime.Now is server local time, so
                                                // LastSendTryDate carries no time-zone offset.
                                                objEnEmailQueue.LastSendTryDate = DateTime.Now;
                                                var result = _emailQueueService.SaveEmailDetail(objEnEmailQueue);

                                            }
                                        }
                                    }
                                }
                                // Customer settings are created whether or not the welcome mail
                                // was sent, and the boolean they return is not checked before
                                // continuing.
                                var responsevalueone = _customerSettingService.FirstCreateCustomerSetting(data._id, data.Email);
                                // If the new account's role is missing or has no name, the success
                                // return is skipped and the empty UserDetals is returned, although
                                // the account, package, feature row and settings already exist.
                                var role = _roleService.GetRoleByID(data.RoleId);
                                if (role != null && !string.IsNullOrEmpty(role.RoleName))
                                {
                                    var objFileUpload = _fileUploadService.GetFileUploadByFileType(data._id, data._id, "profileimage");

                                    // IsPackageActive is set to true directly instead of being
                                    // read from the stored account.
                                    user.IsPackageActive = true;
                                    user.Id = data._id;
                                    user.Email = data.Email;
                                    user.Name = data.Name;
                                    user.RoleName = role.RoleName;
                                    user.FCMToken = data.FCMToken;
                                    user.Auth0ID = data.Auth0ID;
                                    user.IsActive = data.IsActive;

                                    if (objFileUpload != null)
                                    {
                                        user.UserImage = objFileUpload.FilePath;
                                    }
                                    // Same parent rule as for existing users: an empty ParentID is
                                    // replaced by the account's own id.
                                    if (!string.IsNullOrEmpty(data.ParentID))
                                    {
                                        user.ParentID = data.ParentID;
                                    }
                                    else
                                    {
                                        user.ParentID = data._id;
                                    }

                                    return Ok(user);
                                }
                            }
                        }
                    }
                }
            }
            return Ok(user);
        }

        /// <summary>
        /// Every outcome, including an unexpected exception, is returned as status 200 with a
        /// ResponseModel; the catch block copies the exception's Message into the response.
        /// </summary>
        [Route("SendOTPByEmail")]
        [HttpGet]
        public async Task<IActionResult> SendOTPByEmailForgetPassword(string email)
        {
            var objResponseModel = new ResponseModel();
            try
            {
                if (!string.IsNullOrEmpty(email))
                {
                    // The account must exist by email before any code is generated; an unknown
                    // address gets the "valid email" error and no mail is sent.
                    var objdata = _userCompanyService.GetFullUserDetailByEmailAddress(email);
                    if (objdata != null && !string.IsNullOrEmpty(objdata._id))
                    {
                        // GetInt32's upper bound is exclusive, so the value lies between 0 and
                        // 999999; "D6" left-pads it to six digits, for example 4217 becomes
                        // "004217", so every code has exactly six characters.
                        var OTP = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                        var retemail = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("ForgetPassword");
                        if (retemail != null && !string.IsNullOrEmpty(retemail._id))
                        {
                            // Every "{OTP}" placeholder in the template body is replaced; the code
                            // is inserted only where that exact, case-sensitive token appears.
                            retemail.Body = retemail.Body.Replace("{OTP}", OTP);
                            // SendMail is called as an ordinary method of this controller, so it
                            // reuses the SMTP and queue logic without another HTTP request, and
                            // its false result covers every failure inside it.
                            var retval = await SendMail(retemail.Body, objdata.Email, retemail.Subject);
                            if (retval)
                            {
                                objResponseModel._id = objdata._id;
                                objResponseModel.ResponseType = "Success";
                                objResponseModel.Message = "OTP Send Successfully By Email.";
                                objResponseModel.Other = OTP;
                            }
                            else
                            {
                                objResponseModel.ResponseType = "Error";
                                objResponseModel.Message = "Sorry! Something went wrong.";
                            }
                        }
                        else
                        {
                            objResponseModel.ResponseType = "Error";
                            objResponseModel.Message = "Sorry! Forget Password html template is not found.";
                        }
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Please Enter Valid Email Address..";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please insert Email.";
                }
            }
            catch (Exception ex)
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = ex.Message;
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Also called directly by SendOTPByEmailForgetPassword and Updateuserpassword. The result
        /// is true only when SMTP settings exist, EmailSend returns "success" and the queue save
        /// has been called; every exception, including a null email reaching Trim, is caught and
        /// reported as false.
        /// </summary>
        [Route("SendMail")]
        [HttpGet]
        public async Task<bool> SendMail(string Html, string email, string SUBJECT)
        {
            bool retvalsend = false;

            try
            {
                // The SMTP settings are reloaded on every call, so changes to the stored record
                // apply to the next mail without a restart.
                var emailsmtp = _emailSMTPService.GetEmailSMTPDetail();
                if (emailsmtp != null && !string.IsNullOrEmpty(emailsmtp._id))
                {

                    var objRequestmodel = new EmailQueueRequest();
                    objRequestmodel.Hostname = emailsmtp.Hostname;
                    objRequestmodel.Port = emailsmtp.Port;
                    objRequestmodel.Username = emailsmtp.Username;
                    objRequestmodel.FromEmail = emailsmtp.FromEmail;
                    objRequestmodel.EmailPassword = emailsmtp.EmailPassword;
                    objRequestmodel.IsSSL = emailsmtp.IsSSL;
                    objRequestmodel.Subject = SUBJECT;
                    objRequestmodel.Body = Html;
                    // The address is trimmed of surrounding whitespace and that trimmed form is
                    // used for both delivery and the saved record.
                    objRequestmodel.ToEmail = email.Trim().ToString();
                    if (objRequestmodel != null)
                    {
                        var responsevalue = _sendEmail.EmailSend(objRequestmodel);
                        if (responsevalue == "success")
                        {
                            EmailQueue objEnEmailQueue = new EmailQueue();
                            // With no user context in this method, the record's UserCompanyID and
                            // Name are stored as empty strings.
                            objEnEmailQueue.UserCompanyID = "";
                            objEnEmailQueue.From = emailsmtp.FromEmail;
                            objEnEmailQueue.To = email.Trim().ToString();
                            objEnEmailQueue.BCC = objRequestmodel.BccEmail;
                            objEnEmailQueue.Name = "";
                            objEnEmailQueue.Email = email.Trim().ToString();
                            objEnEmailQueue.Subject = objRequestmodel.Subject;
                            objEnEmailQueue.Body = objRequestmodel.Body;
                            objEnEmailQueue.LastSendTryDate = DateTime.Now;
                            var result = _emailQueueService.SaveEmailDetail(objEnEmailQueue);
                            retvalsend = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retvalsend = false;
            }
            return retvalsend;
        }

        /// <summary>
        /// Checking the reset data and building the response are both done by
        /// SaveResetPasswordByEmail; its ResponseModel is returned unchanged.
        /// </summary>
        [Route("ResetPasswordByEmail")]
        [HttpPost]
        public IActionResult ResetPasswordByEmail(ResetPasswordModel objModel)
        {
            var objResponseModel = _userCompanyService.SaveResetPasswordByEmail(objModel);
            return Ok(objResponseModel);
        }

        /// <summary>
        /// The caller comes from the userCompanyID header and must pass four checks in order: the
        /// header is present, the user exists, it has a RoleId, and that role's lowercased name is
        /// "superadmin". Each failed check returns its own Error message with status 200; only then
        /// is the target id updated.
        /// </summary>
        [Authorize]
        [Route("UpdateUserActiveAndDeActiveByUserID")]
        [HttpGet]
        public IActionResult UpdateUserActiveAndDeActiveByUserID(string id, bool isActive)
        {
            var objResponseModel = new ResponseModel();
            // Count > 0 means the header was sent at least once. Convert.ToString on StringValues
            // joins repeated values with commas, so two userCompanyID headers "a" and "b" arrive
            // as "a,b".
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objUser = _userCompanyService.GetUserCompanyByID(Convert.ToString(Request.Headers["userCompanyID"]));
                if (objUser != null && !string.IsNullOrEmpty(objUser._id))
                {
                    if (!string.IsNullOrEmpty(objUser.RoleId))
                    {
                        var objrole = _roleService.GetRoleByID(objUser.RoleId);
                        if (objrole != null)
                        {
                            if (objrole.RoleName.ToLower() == "superadmin")
                            {
                                // The target account comes from the query id and the caller's id
                                // is passed as the third argument, so the service receives both
                                // the account being changed and who changed it.
                                var retvalue = _userCompanyService.UpdateUserActiveAndDeActiveByUserID(id, isActive, Convert.ToString(Request.Headers["userCompanyID"]));
                                if (retvalue)
                                {
                                    objResponseModel.ResponseType = "Success";
                                    objResponseModel.Message = "User is De-Activated Successfully.";
                                }
                                else
                                {
                                    objResponseModel.ResponseType = "Error";
                                    objResponseModel.Message = "User is not De-Activated.";
                                }
                            }
                            else
                            {
                                objResponseModel.ResponseType = "Error";
                                objResponseModel.Message = "User Role is not Super admin.";
                            }
                        }
                        else
                        {
                            objResponseModel.ResponseType = "Error";
                            objResponseModel.Message = "Role Detail is Not Found.";
                        }
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "The Role is not assign to user.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "User Detail is Not Found.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert all fields";
            }
            return Ok(objResponseModel);
        }


        /// <summary>
        /// Without the userCompanyID header an empty list is returned; otherwise the header id and
        /// isadmin are forwarded to getadminandallsubuser.
        /// </summary>
        [Route("GetadminaandAllsubuser")]
        [HttpGet]
        public IActionResult GetadminandAllsubuser(bool isadmin)
        {
            var subuser = new List<SelectLabelandValue>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                subuser = _userCompanyService.getadminandallsubuser(Convert.ToString(Request.Headers["userCompanyID"]), isadmin);
            }
            return Ok(subuser);
        }

        /// <summary>
        /// Returns whatever checkUserbyEmail yields for the address and channel flag, with no
        /// validation of its own.
        /// </summary>
        [Route("checkUserbyEmail")]
        [HttpGet]
        public IActionResult CheckUserbyEmail(string email, bool IsWeb)
        {
            var isCheck = _userCompanyService.checkUserbyEmail(email, IsWeb);
            return Ok(isCheck);
        }

        /// <summary>
        /// Passes UserID to CheckUserIslock and returns the result unchanged.
        /// </summary>
        [Route("checkUserIslock")]
        [HttpGet]
        public IActionResult checkUserIslock(string UserID)
        {
            var isLockuser = _userCompanyService.CheckUserIslock(UserID);
            return Ok(isLockuser);

        }




        /// <summary>
        /// Takes the owning account id from the query string, whereas GetAllSubLogInUser below
        /// takes it from the userCompanyID header.
        /// </summary>
        [Route("SuperAdminGetAllSubLogInUser")]
        [HttpGet]
        public IActionResult SuperAdminGetAllSubLogInUser(string userCompanyID)
        {
            var retval = _userCompanyService.GetAllSubLogInUser(userCompanyID);
            return Ok(retval);
        }

        /// <summary>
        /// Results are copied into a fresh list, so a null or empty service result produces an
        /// empty JSON array rather than null.
        /// </summary>
        [Route("GetAllSubLogInUser")]
        [HttpGet]
        public IActionResult GetAllSubLogInUser()
        {
            var objresponse = new List<UserCompany>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = _userCompanyService.GetAllSubLogInUser(Convert.ToString(Request.Headers["userCompanyID"]));
                if (retval != null && retval.Count > 0)
                {
                    objresponse.AddRange(retval);
                }
            }
            else
            {
                objresponse = new List<UserCompany>();
            }
            return Ok(objresponse);
        }

        /// <summary>
        /// Checks run in order: body present, Email present, email free according to
        /// AppGetUserCompanyByEmail, accesstoken header present, then creation. When the header is
        /// missing, no branch sets ResponseType or Message, so the default ResponseModel comes
        /// back.
        /// </summary>
        [Route("CreateSubLogInUser")]
        [HttpPost]
        public async Task<IActionResult> PostSubLogInUser(UserCompanyDto? objUserCompany)
        {
            var objResponseModel = new ResponseModel();
            if (objUserCompany != null)
            {
                if (!string.IsNullOrEmpty(objUserCompany.Email))
                {
                    var objEmailcheck = _userCompanyService.AppGetUserCompanyByEmail(objUserCompany);
                    if (objEmailcheck)
                    {
                        StringValues AccessToken = "";
                        if (Request.Headers["accesstoken"].Count > 0)
                        {
                            // The raw accesstoken header is forwarded to CreateSubLogInUserCompany
                            // together with the new user's data; this controller does not inspect
                            // it.
                            AccessToken = Request.Headers["accesstoken"];

                            var userCompany = await _userCompanyService.CreateSubLogInUserCompany(objUserCompany, AccessToken);
                            if (userCompany != null && !string.IsNullOrEmpty(userCompany._id))
                            {
                                objResponseModel._id = userCompany._id;
                                objResponseModel.ResponseType = "Success";
                                objResponseModel.Message = "Your sub login account has been successfully created.";
                            }
                            else
                            {
                                objResponseModel.ResponseType = "Error";
                                objResponseModel.Message = "Sorry, your sub login account has been not created.";
                            }
                        }
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "This email address is already exists";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please! Insert all Required Data.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! Insert all Required Data.";
            }

            return Ok(objResponseModel);
        }



        /// <summary>
        /// The sub-login is looked up together with the caller's id from the header, so the service
        /// can limit it to that owner; without the header, or when nothing is found, an empty
        /// UserCompany is returned.
        /// </summary>
        [Route("GetSubLogInDetailBySubLogInId")]
        [HttpGet]
        public IActionResult GetSubLogInDetailBySubLogInId(string subLogInID)
        {

            UserCompany objresponse = new UserCompany();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = _userCompanyService.GetSubLogInDetailBySubLogInId(subLogInID, Convert.ToString(Request.Headers["userCompanyID"]));
                if (retval != null)
                {
                    objresponse = retval;
                }
            }
            else
            {
                objresponse = new UserCompany();
            }
            return Ok(objresponse);
        }

        /// <summary>
        /// Mirrors Put but calls UpdateSubLogInUserCompany; the checks run in order id, then Email,
        /// then the returned record's _id.
        /// </summary>
        [Route("UpdateSubLogInUserDetail")]
        [HttpPut]
        public IActionResult PutSubLogInUserDetail(string id, UserCompanyDto objUserCompany)
        {
            var objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id))
            {
                if (!string.IsNullOrEmpty(objUserCompany.Email))
                {
                    var objdata = _userCompanyService.UpdateSubLogInUserCompany(id, objUserCompany);
                    if (objdata != null && !string.IsNullOrEmpty(objdata._id))
                    {
                        objResponseModel._id = objdata._id.ToString();
                        objResponseModel.ResponseType = "Success";
                        objResponseModel.Message = "Sub LogIn User Detail is Updated Successfully.";
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Sorry! Sub LogIn User Detail is not Updated.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please! Insert all Required Data.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! Insert all Required Data.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// The deletion is scoped by the caller's header id; the service's boolean alone decides
        /// between the Deleted and not Deleted messages.
        /// </summary>
        [Route("DeleteSubLogInUserBySubLogInId")]
        [HttpDelete]
        public async Task<IActionResult> DeleteSubLogInDetailBySubLogInId(string subLogInID)
        {
            var objResponseModel = new ResponseModel();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = await _userCompanyService.DeleteSubLogInDetailBySubLogInId(subLogInID, Convert.ToString(Request.Headers["userCompanyID"]));
                if (retval)
                {
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "Sub LogIn User Detail is Deleted Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sub LogIn User Detail is not Deleted.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert all fields";
            }
            return Ok(objResponseModel);
        }


        /// <summary>
        /// Every argument is forwarded unchanged along with the header id; without the header the
        /// response is an empty 200.
        /// </summary>
        [Authorize]
        [Route("GetAllSubLogInUserSearchPagination")]
        [HttpGet]
        public IActionResult GetAllSubLogInUserSearch(string SortingColumnName, string AscDesc, int PageNo, int PageSize, string Name, string activeandanactive)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = _userCompanyService.SubloginSearchPagination(SortingColumnName, AscDesc, PageNo, PageSize, Name, activeandanactive, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(retval);
            }
            return Ok();
        }

        /// <summary>
        /// Deletions run one at a time in list order, each awaited before the next and scoped by
        /// the header id. Once the loop finishes the endpoint answers true whatever each call
        /// returned; an empty list or a missing header returns the "Data is Not Found" message
        /// instead.
        /// </summary>
        [Authorize] 
        [Route("MultipleDeletesublogin")]
        [HttpDelete]
        public async Task<IActionResult> MultipleDelete(List<string> id)
        {
            var objResponseModel = new ResponseModel();
            if (id != null && id.Count > 0)
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var retval = true;
                    foreach (var item in id)
                    {
                        var retDeletePos = await _userCompanyService.DeleteSubLogInDetailBySubLogInId(item, Convert.ToString(Request.Headers["userCompanyID"]));
                    }
                    return Ok(retval);
                }
            }
            objResponseModel.Message = "Data is Not Found.";
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Sets a publish flag on the account given by id through UpdateuserPublish, passing the
        /// caller's header id; without the header it answers false.
        /// </summary>
        [Authorize] 
        [Route("UpdatesublogindisableOrActive")]
        [HttpGet]
        public IActionResult UpdateArticlePublish(string id, bool isPublish)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = _userCompanyService.UpdateuserPublish(id, Convert.ToString(Request.Headers["userCompanyID"]), isPublish);
                return Ok(retval);
            }
            return Ok(false);
        }

        /// <summary>
        /// The password change is awaited first, and a "PasswordUpdate" template mail is attempted
        /// only when the returned record has an _id. The mail result does not change the response,
        /// which is the updated record, or false when the header is missing.
        /// </summary>
        [Authorize] 
        [Route("Updateuserpassword")]
        [HttpPut]
        public async Task<IActionResult> Updateuserpassword(string id, UserCompanyDto objUserCompany)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objdata = await _userCompanyService.UpdateUserPassword(id, objUserCompany);
                if (objdata != null && !string.IsNullOrEmpty(objdata._id))
                {
                    var objtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PasswordUpdate");
                    if (objtemplate != null && !string.IsNullOrEmpty(objtemplate._id))
                    {
                        var objemail = await SendMail(objtemplate.Body, objdata.Email, objtemplate.Subject);
                    }
                }
                return Ok(objdata);
            }
            return Ok(false);
        }

        /// <summary>
        /// Returns a plain bool instead of an IActionResult, so the body is just true or false. The
        /// report is mailed to the address configured under ReportMailReceive:ReportEmail; any
        /// exception gives false.
        /// </summary>
        [Route("SendMailOfAbusereport")]
        [HttpPost]
        public bool SendMailOfAbusereport(AbusereportModels abusereportModels)
        {
            bool retvalsend = false;

            try
            {
                string countrycity;
                // Builds the location text from whichever parts are present: "France" and "Lyon"
                // give "France / Lyon", country only gives "France", city only gives "N/A / Lyon",
                // and neither gives an empty string.
                if (!string.IsNullOrEmpty(abusereportModels.Country) && !string.IsNullOrEmpty(abusereportModels.City))
                {
                    countrycity = abusereportModels.Country + " / " + abusereportModels.City; ;
                }
                else if (!string.IsNullOrEmpty(abusereportModels.Country) && string.IsNullOrEmpty(abusereportModels.City))
                {
                    countrycity = abusereportModels.Country;
                }
                else if (string.IsNullOrEmpty(abusereportModels.Country) && !string.IsNullOrEmpty(abusereportModels.City))
                {
                    countrycity = "N/A" + " / " + abusereportModels.City;
                }
                else
                {
                    countrycity = "";
                }
                var SUBJECT = configuration.GetValue<string>("ReportMailReceive:Subject");
                var email = configuration.GetValue<string>("ReportMailReceive:ReportEmail");
                // Without an "Abusereport" template no mail is sent and false is returned.
                var emailtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("Abusereport");
                if (emailtemplate != null && !string.IsNullOrEmpty(emailtemplate._id))
                {


                    var Todate = DateTime.Now;

                    // The placeholders are bare tokens, not braced ones, and Replace changes every
                    // case-sensitive occurrence; a null replacement such as a missing productlink
                    // removes the token. The date uses server local time in the current culture's
                    // default format.
                    emailtemplate.Body = emailtemplate.Body.Replace("report_Date", Todate.ToString());
                    emailtemplate.Body = emailtemplate.Body.Replace("sender_link", abusereportModels.productlink);
                    emailtemplate.Body = emailtemplate.Body.Replace("type_of_abuse", abusereportModels.AbusereportTypes);
                    emailtemplate.Body = emailtemplate.Body.Replace("country_city", countrycity);
                    var emailsmtp = _emailSMTPService.GetEmailSMTPDetail();

                    if (emailsmtp != null && !string.IsNullOrEmpty(emailsmtp._id))
                    {

                        var objRequestmodel = new EmailQueueRequest();
                        objRequestmodel.Hostname = emailsmtp.Hostname;
                        objRequestmodel.Port = emailsmtp.Port;
                        objRequestmodel.Username = emailsmtp.Username;
                        objRequestmodel.FromEmail = emailsmtp.FromEmail;
                        objRequestmodel.EmailPassword = emailsmtp.EmailPassword;
                        objRequestmodel.IsSSL = emailsmtp.IsSSL;
                        objRequestmodel.Subject = emailtemplate.Subject;
                        objRequestmodel.Body = emailtemplate.Body;
                        // A missing ReportMailReceive:ReportEmail value makes Trim throw here,
                        // which the catch turns into false.
                        objRequestmodel.ToEmail = email.Trim().ToString();

                        if (objRequestmodel != null)
                        {
                            var responsevalue = _sendEmail.EmailSend(objRequestmodel);
                            if (responsevalue == "success")
                            {
                                EmailQueue objEnEmailQueue = new EmailQueue();
                                objEnEmailQueue.UserCompanyID = "";
                                objEnEmailQueue.From = emailsmtp.FromEmail;
                                objEnEmailQueue.To = email.Trim().ToString();
                                objEnEmailQueue.BCC = objRequestmodel.BccEmail;
                                objEnEmailQueue.Name = "";
                                objEnEmailQueue.Email = email.Trim().ToString();
                                objEnEmailQueue.Subject = objRequestmodel.Subject;
                                objEnEmailQueue.Body = objRequestmodel.Body;
                                objEnEmailQueue.LastSendTryDate = DateTime.Now;
                                var saveresult = _emailQueueService.SaveEmailDetail(objEnEmailQueue);
                                retvalsend = true;

                            }
                        }
                    }
                }
                // Reached whenever no exception was thrown, whether or not the mail went out; the
                // return after the catch is used only after an exception.
                return retvalsend;
            }
            catch (Exception ex)
            {
                retvalsend = false;
            }
            return retvalsend;
        }

        /// <summary>
        /// Updates the white-label name and both publish flags in one service call, scoped by the
        /// header id; without the header it answers false.
        /// </summary>
        [Authorize]
        [Route("UpdateWhiteLabelling")]
        [HttpGet]
        public IActionResult UpdateWhiteLabelling(string id, string WhiteLabellingName,bool IsPublishedBarding,bool IsPublishedTagLine)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = _userCompanyService.UpdateWhiteLabelling(id, Convert.ToString(Request.Headers["userCompanyID"]), WhiteLabellingName, IsPublishedBarding, IsPublishedTagLine);
                return Ok(retval);
            }
            return Ok(false);
        }
        /// <summary>
        /// Changes only the branding publish flag, scoped by the caller's header id; without the
        /// header it answers false.
        /// </summary>
        [Authorize]
        [Route("UpdateIsPublishedBarding")]
        [HttpGet]
        public IActionResult UpdateIsPublishedBarding(string id, bool ISPublished)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = _userCompanyService.UpdateIsPublishedBarding(id, Convert.ToString(Request.Headers["userCompanyID"]), ISPublished);
                return Ok(retval);
            }
            return Ok(false);
        }

        /// <summary>
        /// Changes only the tag-line publish flag, with the same header scoping and the same false
        /// response when the header is missing.
        /// </summary>
        [Authorize]
        [Route("UpdateIsPublishedTagLine")]
        [HttpGet]
        public IActionResult UpdateIsPublishedTagLine(string id, bool ISPublished)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = _userCompanyService.UpdateIsPublishedTagLine(id, Convert.ToString(Request.Headers["userCompanyID"]), ISPublished);
                return Ok(retval);
            }
            return Ok(false);
        }


        /// <summary>
        /// Same lookup as GetFullUserDetailByEmailAddress but without the profile-image step, so
        /// ProfilePicture is whatever the service returned.
        /// </summary>
        [Route("GetFullMobileUserDetailByEmailAddress")]
        [HttpGet]

        public IActionResult GetFullMobileUserDetailByEmailAddress(string email)
        {
            var objdata = _userCompanyService.GetFullUserDetailByEmailAddress(email);
            return Ok(objdata);
        }

        /// <summary>
        /// GetUserByEmail receives the whole model, so matching the credentials is done in the
        /// service. Outcomes: an invalid model gives 204, no user or no RoleId gives 404, an
        /// unknown role gives 204, and a found role gives 200 with UserDetals. Only roles "admin"
        /// and "subuser" fill any fields; any other role gets an empty UserDetals with an empty
        /// SubUserIDList.
        /// </summary>
        [Route("Login")]
        [HttpPost]
        public IActionResult Login(UserCompanyDto model)
        {
            if (ModelState.IsValid)
            {
                var userDetals = _userCompanyService.GetUserByEmail(model);
                if (userDetals != null && !string.IsNullOrEmpty(userDetals._id) && !string.IsNullOrEmpty(userDetals.RoleId))
                {
                    var objrole = _roleService.GetRoleByID(userDetals.RoleId);
                    if (objrole != null)
                    {
                        UserDetals user = new UserDetals();

                        if (objrole.RoleName.ToLower() == "admin")
                        {
                            var objfileupload = _fileUploadService.GetFileUploadByFileType(userDetals._id, userDetals._id, "profileimage");
                            user.Id = userDetals._id;
                            user.Email = userDetals.Email;
                            user.Name = userDetals.Name;
                            user.RoleName = objrole.RoleName;
                            if (objfileupload != null)
                            {
                                user.UserImage = objfileupload.FilePath;
                            }
                            // For an admin the ids of its sub-logins are collected, keeping only
                            // those whose RoleDetail.RoleName lowercases to "subuser"; for example
                            // three sub-logins of which two are sub-users yield a list of two ids.
                            // Each item needs RoleDetail set for the filter to evaluate.
                            var sublogin = _userCompanyService.GetAllSubLogInUser(userDetals._id);
                            if (sublogin != null && sublogin.Count > 0)
                            {
                                sublogin = sublogin.Where(x => x.RoleDetail.RoleName.ToLower() == "subuser").ToList();
                                foreach (var item in sublogin)
                                {
                                    string useridstring;
                                    useridstring = item._id;
                                    if (!string.IsNullOrEmpty(useridstring))
                                    {
                                        user.SubUserIDList.Add(useridstring);
                                    }
                                }
                            }
                        }
                        else if (objrole.RoleName.ToLower() == "subuser")
                        {
                            var objfileupload = _fileUploadService.GetFileUploadByFileType(userDetals._id, userDetals._id, "profileimage");
                            user.Id = userDetals._id;
                            user.Email = userDetals.Email;
                            user.Name = userDetals.Name;
                            user.RoleName = objrole.RoleName;
                            if (objfileupload != null)
                            {
                                user.UserImage = objfileupload.FilePath;
                            }
                        }
                        return Ok(user);
                    }
                }
                else
                {
                    return NotFound();
                }
            }
            return NoContent();
        }

        /// <summary>
        /// Returns AppGetUserCompanyByID's result unchanged; no header is required.
        /// </summary>
        [Route("AppById")]
        [HttpGet]
        public IActionResult AppGetByID(string id)
        {
            var objcustomer = _userCompanyService.AppGetUserCompanyByID(id);
            return Ok(objcustomer);
        }
        /// <summary>
        /// The header is checked only for presence; the account actually loaded is the query-string
        /// id. ProfilePicture is replaced only when an upload record with an _id exists.
        /// </summary>
        [Route("AppGetFullUserDetailByID")]
        [HttpGet]
        public IActionResult AppGetFullUserDetailByID(string id)
        {
            UserCompanyDto objresponse = new UserCompanyDto();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var retval = _userCompanyService.AppGetFullUserDetailByID(id);
                if (retval != null && !string.IsNullOrEmpty(retval._id))
                {
                    var objfileupload = _fileUploadService.GetFileUploadByFileType(retval._id, retval._id, "profileimage");
                    if (objfileupload != null && !string.IsNullOrEmpty(objfileupload._id))
                    {
                        retval.ProfilePicture = objfileupload.FilePath;
                    }
                    objresponse = retval;
                }
            }
            else
            {
                objresponse = new UserCompanyDto();
            }
            return Ok(objresponse);
        }

        /// <summary>
        /// Like Post, but creates through AppCreateUserCompany and then creates the first customer
        /// settings. When those settings fail, the response is still an Error yet carries the new
        /// _id, because the account itself already exists.
        /// </summary>
        [Route("AppCreate")]
        [HttpPost]
        public IActionResult AppPost(UserCompanyDto? objUserCompany)
        {
            var objResponseModel = new ResponseModel();
            if (objUserCompany != null)
            {
                if (!string.IsNullOrEmpty(objUserCompany.Email))
                {
                    var objEmailcheck = _userCompanyService.AppGetUserCompanyByEmail(objUserCompany);
                    if (objEmailcheck)
                    {
                        var objdata = _userCompanyService.AppCreateUserCompany(objUserCompany);
                        if (objdata != null && !string.IsNullOrEmpty(objdata._id))
                        {
                            var response = _customerSettingService.FirstCreateCustomerSetting(objdata._id, objdata.Email);
                            if (response)
                            {
                                objResponseModel._id = objdata._id.ToString();
                                objResponseModel.ResponseType = "Success";
                                objResponseModel.Message = "User Created with Category and First Customer Setting Successfully.";
                            }
                            else
                            {
                                objResponseModel._id = objdata._id.ToString();
                                objResponseModel.ResponseType = "Error";
                                objResponseModel.Message = "User Created But Category and First Customer Setting are not Created.";
                            }
                        }
                        else
                        {
                            objResponseModel.ResponseType = "Error";
                            objResponseModel.Message = "User is not Created.";
                        }
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "This email address is already exists";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please! Insert email address.";
                }
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Mirrors Put with AppUpdateUserCompany: the checks run id, then Email, then the returned
        /// record's _id, and every outcome comes back as 200.
        /// </summary>
        [Route("AppUpdate")]
        [HttpPut]
        public IActionResult AppPut(string id, UserCompanyDto objUserCompany)
        {
            var objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id))
            {
                if (!string.IsNullOrEmpty(objUserCompany.Email))
                {
                    var objdata = _userCompanyService.AppUpdateUserCompany(id, objUserCompany);
                    if (objdata != null && !string.IsNullOrEmpty(objdata._id))
                    {
                        objResponseModel._id = objdata._id.ToString();
                        objResponseModel.ResponseType = "Success";
                        objResponseModel.Message = "User is Updated Successfully.";
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Sorry! User is not Updated.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please! Insert all Required Data.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! Insert all Required Data.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Requires both a non-empty id and a body; a null or id-less result from
        /// AppUpdateUserCompanyPassword is reported as "User Detail is not found".
        /// </summary>
        [Route("AppUpdatePassword")]
        [HttpPut]
        public IActionResult AppPutPassword(string id, UserCompanyDto objUserCompany)
        {
            var objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id) && objUserCompany != null)
            {
                var objdata = _userCompanyService.AppUpdateUserCompanyPassword(id, objUserCompany);
                if (objdata != null && !string.IsNullOrEmpty(objdata._id))
                {
                    objResponseModel._id = objdata._id.ToString();
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User Password Updated Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "User Detail is not found.";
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
        /// Mobile counterpart of AuthCreateUserCompany: it returns a UserCompanyDto instead of
        /// UserDetals and passes IsWeb as false. An existing account only gets its FCM token
        /// refreshed, while a new one runs the same chain of account, free package, feature row,
        /// welcome mail and customer settings.
        /// </summary>
        [Route("APPAuthCreateUserCompany")]
        [HttpPost]
        public async Task<IActionResult> APPAuthCreateUserCompany(AuthUserModel objAuthUserModel)
        {
            UserCompanyDto retval = new UserCompanyDto();
            if (objAuthUserModel != null && !string.IsNullOrEmpty(objAuthUserModel.Email))
            {
				var IsWeb = false;
				var retvalauth0 = _userCompanyService.GetFullUserDetailByAuth0ID(objAuthUserModel.Email, IsWeb);
                if (retvalauth0 != null && !string.IsNullOrEmpty(retvalauth0._id))
                {
                    // AppUpdateFCMToken returns the stored token; if it comes back empty, retval
                    // stays the blank DTO and the existing account's data is not returned.
                    var objupdate = _userCompanyService.AppUpdateFCMToken(retvalauth0._id, objAuthUserModel.FCMToken);
                    if (!string.IsNullOrEmpty(objupdate))
                    {
                        retval = retvalauth0;
                        // Id is filled from _id so the response carries the identifier in both
                        // properties.
                        retval.Id = retvalauth0._id;
                        retval.FCMToken = objupdate;
                    }
                }
                else
                {
                    var data = await _userCompanyService.AppAuthCreateUserCompany(objAuthUserModel);
                    if (data != null && !string.IsNullOrEmpty(data._id))
                    {
                        // The mobile package call takes no currency argument, unlike the web path.
                        var retvalpackage = await _userPackageService.MobileAppCreateFreeUserPackageAndStripe(data._id, data.StripeCustomerID, IsWeb);
                        if (retvalpackage != null && !string.IsNullOrEmpty(retvalpackage._id))
                        {
                            var userPackageFeature = new UserPackageFeatureDto();
                            userPackageFeature.UserPackageId = retvalpackage._id;
                            userPackageFeature.SystemPackageId = retvalpackage.SystemPackageId;
                            userPackageFeature.UserCompanyId = data._id;
                            userPackageFeature.IsActive = retvalpackage.IsActive;
                            var retvaluserpackage = _userPackageFeatureService.CreateUserPackageFeature(userPackageFeature);
                            if (retvaluserpackage != null && !string.IsNullOrEmpty(retvaluserpackage._id))
                            {
                                var emailsmtp = _emailSMTPService.GetEmailSMTPDetail();
                                if (emailsmtp != null && !string.IsNullOrEmpty(emailsmtp._id))
                                {
                                    EmailHtmlTemplate retvalemailtemplate = new EmailHtmlTemplate();
                                    // As on the web path, the template follows the stored
                                    // account's IsWeb flag, not the local variable.
                                    if (data.IsWeb)
                                    {
                                        retvalemailtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("FreePackageWeb");
                                    }
                                    else
                                    {
                                        retvalemailtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("FreePackageMobile");
                                    }

                                    if (retvalemailtemplate != null && !string.IsNullOrEmpty(retvalemailtemplate._id))
                                    {
                                        var objRequestmodel = new EmailQueueRequest();
                                        objRequestmodel.Hostname = emailsmtp.Hostname;
                                        objRequestmodel.Port = emailsmtp.Port;
                                        objRequestmodel.Username = emailsmtp.Username;
                                        objRequestmodel.FromEmail = emailsmtp.FromEmail;
                                        objRequestmodel.EmailPassword = emailsmtp.EmailPassword;
                                        objRequestmodel.IsSSL = emailsmtp.IsSSL;
                                        objRequestmodel.Subject = retvalemailtemplate.Subject;
                                        objRequestmodel.Body = retvalemailtemplate.Body;
                                        objRequestmodel.ToEmail = data.Email;

                                        if (objRequestmodel != null)
                                        {
                                            var responsevalue = _sendEmail.EmailSend(objRequestmodel);
                                            if (responsevalue == "success")
                                            {
                                                EmailQueue objEnEmailQueue = new EmailQueue();
                                                objEnEmailQueue.UserCompanyID = data._id;
                                                objEnEmailQueue.From = emailsmtp.FromEmail;
                                                objEnEmailQueue.To = data.Email;
                                                objEnEmailQueue.BCC = objRequestmodel.BccEmail;
                                                objEnEmailQueue.Name = data.Name;
                                                objEnEmailQueue.Email = data.Email;
                                                objEnEmailQueue.Subject = objRequestmodel.Subject;
                                                objEnEmailQueue.Body = objRequestmodel.Body;
                                                objEnEmailQueue.LastSendTryDate = DateTime.Now;
                                                var result = _emailQueueService.SaveEmailDetail(objEnEmailQueue);

                                            }
                                        }
                                    }
                                }
                                // Customer settings are created even if no welcome mail was sent,
                                // and their result is not checked.
                                var responsevalueone = _customerSettingService.FirstCreateCustomerSetting(data._id, data.Email);

                                // AutoMapper converts the stored entity into the DTO; IsActive is
                                // then forced to true and Id copied from _id before the DTO is
                                // returned.
                                var retvalresponse = _mapper.Map<UserCompanyDto>(data);
                                if (retvalresponse != null)
                                {
                                    retval = retvalresponse;
                                    retval.IsActive = true;
                                    retval.Id = retvalresponse._id;
                                }

                            }
                        }
                    }
                }
            }

            // Runs for both the existing-account and new-account paths; a blank DTO without _id
            // skips the image lookup and is returned as it is.
            if (retval != null && !string.IsNullOrEmpty(retval._id))
            {
                var objfileupload = _fileUploadService.GetFileUploadByFileType(retval._id.ToString(), retval._id.ToString(), "profileimage");
                if (objfileupload != null)
                {
                    retval.ProfilePicture = objfileupload.FilePath;
                }
            }

            return Ok(retval);
        }


        /// <summary>
        /// Returns every account joined with its system package detail, with no paging.
        /// </summary>
        [Authorize] 
        [Route("GetAllUserCompanyWithSystemPackageDetail")]
        [HttpGet]
        public IActionResult GetAllUserCompanyWithSystemPackageDetail()
        {
            var objresponse = _userCompanyService.GetAllUserCompanyWithSystemPackageDetail();
            return Ok(objresponse);
        }

        /// <summary>
        /// All four filters arrive as strings, IsWeb and SystemPackageId included, and are
        /// forwarded unchanged for the service to parse or ignore.
        /// </summary>
        [Authorize] 
        [Route("GetAllUserCompanyWithSystemPackageDetailNew")]
        [HttpGet]
        public IActionResult GetAllUserCompanyWithSystemPackageDetailNew(string Email,string Name, string IsWeb, string SystemPackageId)
        {
            var objresponse = _userCompanyService.GetAllUserCompanyWithSystemPackageDetailNew(Email, Name, IsWeb, SystemPackageId);
            return Ok(objresponse);
        }

        /// <summary>
        /// Loads the caller's own account and package detail by the header id; without the header
        /// the response is 404.
        /// </summary>
        [Authorize]
        [Route("GetUserCompanyDetailWithSystemPackageDetail")]
        [HttpGet]
        public async Task<IActionResult> GetUserCompanyDetailWithSystemPackageDetail()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objresponse = await _userCompanyService.GetUserCompanyDetailWithSystemPackageDetail(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objresponse);
            }
            return NotFound();
        }


        /// <summary>
        /// Synchronous app variant of the previous action, with the same header requirement and 404
        /// when it is missing.
        /// </summary>
        [Authorize]
        [Route("AppGetUserCompanyDetailWithSystemPackageDetail")]
        [HttpGet]
        public IActionResult AppGetUserCompanyDetailWithSystemPackageDetail()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objresponse = _userCompanyService.AppGetUserCompanyDetailWithSystemPackageDetail(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objresponse);
            }
            return NotFound();
        }


        /// <summary>
        /// The header must be present, but the detail list is loaded for the UserID query
        /// parameter, not for the header id.
        /// </summary>
        [Authorize]
        [Route("GetUserDetailWithSystemPackageDetailList")]
        [HttpGet]
        public IActionResult GetUserDetailWithSystemPackageDetailList(string UserID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {

                var objresponse = _userCompanyService.GetUserDetailWithSystemPackageDetailList(UserID);
                return Ok(objresponse);
            }
            return NotFound();
        }

        /// <summary>
        /// Same pattern: the header is only checked for presence and UserID selects whose package
        /// details are returned.
        /// </summary>
        [Authorize] 
        [Route("GetUserDetailWithAllPackageDetailList")]
        [HttpGet]
        public IActionResult GetUserDetailWithAllPackageDetailList(string UserID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objresponse = _userCompanyService.GetUserDetailWithAllPackageDetailList(UserID);
                return Ok(objresponse);
            }
            return NotFound();
        }


        /// <summary>
        /// Looks up one package feature by packageFeatureId once the header is present; otherwise
        /// 404.
        /// </summary>
        [Authorize] 
        [Route("GetUserPackageFeatureDetailByID")]
        [HttpGet]
        public IActionResult GetUserPackageFeatureDetailByID(string packageFeatureId)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objresponse = _userCompanyService.GetUserPackageFeatureDetailByID(packageFeatureId);
                return Ok(objresponse);
            }
            return NotFound();
        }



        /// <summary>
        /// An empty id returns false without calling the service; otherwise the awaited result of
        /// userCancelAccount is returned.
        /// </summary>
        [Authorize] 
        [Route("UserCancelAccount")]
        [HttpGet]
        public async Task<IActionResult> UserCancelAccount(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                var response = await _userCompanyService.userCancelAccount(id);
                return Ok(response);
            }
            return Ok(false);
        }


        /// <summary>
        /// Runs one bulk update across all accounts and reports only whether the service returned
        /// true.
        /// </summary>
        [Authorize]
        [Route("UpdateAllUserIsWeb")]
        [HttpPut]
        public IActionResult UpdateAllUserIsWeb()
        {
            var objResponseModel = new ResponseModel();
            var result = _userCompanyService.UpdateAllUserIsWeb();
            if (result)
            {
                objResponseModel.ResponseType = "Success";
                objResponseModel.Message = "User All IsWeb is updated.";
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "User All IsWeb is not updated.";
            }
            return Ok(objResponseModel);
        }



        /// <summary>
        /// The body is read raw as a string because the signature is checked over the exact
        /// payload. ConstructEvent verifies the Stripe-Signature header against the configured
        /// secret, rejects timestamps more than 300 seconds off, and the final true makes it throw
        /// on an API version mismatch; any StripeException gives 400. Every verified event gets
        /// 200, whether or not its type is listed.
        /// </summary>
        [Route("WebhookAll")]
        [HttpPost]
        public async Task<IActionResult> WebhookAll()
        {
            string json = await new StreamReader(HttpContext.Request.Body).ReadToEndAsync();
            try
            {
                var stripeEvent = EventUtility.ConstructEvent(
                    json,
                    Request.Headers["Stripe-Signature"],
                    configuration.GetValue<string>("Stripe:endpointSecretKey"),
                    300,
                    true
                );

                // Listed types are acknowledged with no processing. Most are matched through the
                // EventTypes constants; a few are compared as literal type strings such as
                // "invoiceitem.created".
                if (stripeEvent.Type == Events.AccountUpdated
                || stripeEvent.Type == Events.AccountApplicationAuthorized
                || stripeEvent.Type == Events.AccountApplicationDeauthorized
                || stripeEvent.Type == Events.AccountExternalAccountCreated
                || stripeEvent.Type == Events.AccountExternalAccountDeleted
                || stripeEvent.Type == Events.AccountExternalAccountUpdated
                || stripeEvent.Type == Events.ApplicationFeeCreated
                || stripeEvent.Type == Events.ApplicationFeeRefunded
                || stripeEvent.Type == Events.ApplicationFeeRefundUpdated
                || stripeEvent.Type == Events.BalanceAvailable
                || stripeEvent.Type == Events.BillingPortalConfigurationCreated
                || stripeEvent.Type == Events.BillingPortalConfigurationUpdated
                || stripeEvent.Type == Events.CapabilityUpdated
                || stripeEvent.Type == Events.CashBalanceFundsAvailable
                || stripeEvent.Type == Events.ChargeCaptured
                || stripeEvent.Type == Events.ChargeExpired
                || stripeEvent.Type == Events.ChargeFailed
                || stripeEvent.Type == Events.ChargePending
                || stripeEvent.Type == Events.ChargeRefunded
                || stripeEvent.Type == Events.ChargeSucceeded
                || stripeEvent.Type == Events.ChargeUpdated
                || stripeEvent.Type == Events.ChargeDisputeClosed
                || stripeEvent.Type == Events.ChargeDisputeCreated
                || stripeEvent.Type == Events.ChargeDisputeFundsReinstated
                || stripeEvent.Type == Events.ChargeDisputeFundsWithdrawn
                || stripeEvent.Type == Events.ChargeDisputeUpdated
                || stripeEvent.Type == Events.ChargeRefundUpdated
                || stripeEvent.Type == Events.CheckoutSessionAsyncPaymentFailed
                || stripeEvent.Type == Events.CheckoutSessionAsyncPaymentSucceeded
                || stripeEvent.Type == Events.CheckoutSessionCompleted
                || stripeEvent.Type == Events.CheckoutSessionExpired
                || stripeEvent.Type == Events.CouponCreated
                || stripeEvent.Type == Events.CouponDeleted
                || stripeEvent.Type == Events.CouponUpdated
                || stripeEvent.Type == Events.CreditNoteCreated
                || stripeEvent.Type == Events.CreditNoteUpdated
                || stripeEvent.Type == Events.CreditNoteVoided
                || stripeEvent.Type == Events.CustomerCreated
                || stripeEvent.Type == Events.CustomerDeleted
                || stripeEvent.Type == Events.CustomerUpdated
                || stripeEvent.Type == Events.CustomerDiscountCreated
                || stripeEvent.Type == Events.CustomerDiscountDeleted
                || stripeEvent.Type == Events.CustomerDiscountUpdated
                || stripeEvent.Type == Events.CustomerSourceCreated
                || stripeEvent.Type == Events.CustomerSourceDeleted
                || stripeEvent.Type == Events.CustomerSourceExpiring
                || stripeEvent.Type == Events.CustomerSourceUpdated
                || stripeEvent.Type == Events.CustomerSubscriptionCreated
                || stripeEvent.Type == Events.CustomerSubscriptionDeleted
                || stripeEvent.Type == Events.CustomerSubscriptionPendingUpdateApplied
                || stripeEvent.Type == Events.CustomerSubscriptionPendingUpdateExpired
                || stripeEvent.Type == Events.CustomerSubscriptionTrialWillEnd
                || stripeEvent.Type == Events.CustomerSubscriptionUpdated
                || stripeEvent.Type == Events.CustomerTaxIdCreated
                || stripeEvent.Type == Events.CustomerTaxIdDeleted
                || stripeEvent.Type == Events.CustomerTaxIdUpdated
                || stripeEvent.Type == Events.FileCreated
                || stripeEvent.Type == Events.IdentityVerificationSessionCanceled
                || stripeEvent.Type == Events.IdentityVerificationSessionCreated
                || stripeEvent.Type == Events.IdentityVerificationSessionProcessing
                || stripeEvent.Type == Events.IdentityVerificationSessionRequiresInput
                || stripeEvent.Type == Events.IdentityVerificationSessionVerified
                || stripeEvent.Type == Events.InvoiceCreated
                || stripeEvent.Type == Events.InvoiceDeleted
                || stripeEvent.Type == Events.InvoiceFinalizationFailed
                || stripeEvent.Type == Events.InvoiceFinalized
                || stripeEvent.Type == Events.InvoiceMarkedUncollectible
                || stripeEvent.Type == Events.InvoicePaid
                || stripeEvent.Type == Events.InvoicePaymentActionRequired
                || stripeEvent.Type == Events.InvoicePaymentFailed
                || stripeEvent.Type == Events.InvoicePaymentSucceeded
                || stripeEvent.Type == Events.InvoiceSent
                || stripeEvent.Type == Events.InvoiceUpcoming
                || stripeEvent.Type == Events.InvoiceUpdated
                || stripeEvent.Type == Events.InvoiceVoided
                || stripeEvent.Type == "invoiceitem.created"
                || stripeEvent.Type == "invoiceitem.deleted"
                || stripeEvent.Type == "invoiceitem.updated"
                || stripeEvent.Type == Events.IssuingAuthorizationCreated
                || stripeEvent.Type == Events.IssuingAuthorizationUpdated
                || stripeEvent.Type == Events.IssuingCardCreated
                || stripeEvent.Type == Events.IssuingCardUpdated
                || stripeEvent.Type == Events.IssuingCardholderCreated
                || stripeEvent.Type == Events.IssuingCardholderUpdated
                || stripeEvent.Type == Events.IssuingDisputeClosed
                || stripeEvent.Type == Events.IssuingDisputeCreated
                || stripeEvent.Type == Events.IssuingDisputeFundsReinstated
                || stripeEvent.Type == Events.IssuingDisputeSubmitted
                || stripeEvent.Type == Events.IssuingDisputeUpdated
                || stripeEvent.Type == Events.IssuingTransactionCreated
                || stripeEvent.Type == Events.IssuingTransactionUpdated
                || stripeEvent.Type == Events.MandateUpdated
                || stripeEvent.Type == "order.created"
                || stripeEvent.Type == Events.PaymentIntentAmountCapturableUpdated
                || stripeEvent.Type == Events.PaymentIntentCanceled
                || stripeEvent.Type == Events.PaymentIntentCreated
                || stripeEvent.Type == Events.PaymentIntentPartiallyFunded
                || stripeEvent.Type == Events.PaymentIntentPaymentFailed
                || stripeEvent.Type == Events.PaymentIntentProcessing
                || stripeEvent.Type == Events.PaymentIntentRequiresAction
                || stripeEvent.Type == Events.PaymentIntentSucceeded
                || stripeEvent.Type == Events.PaymentLinkCreated
                || stripeEvent.Type == Events.PaymentLinkUpdated
                || stripeEvent.Type == Events.PaymentMethodAttached
                || stripeEvent.Type == Events.PaymentMethodAutomaticallyUpdated
                || stripeEvent.Type == Events.PaymentMethodDetached
                || stripeEvent.Type == Events.PaymentMethodUpdated
                || stripeEvent.Type == Events.PayoutCanceled
                || stripeEvent.Type == Events.PayoutCreated
                || stripeEvent.Type == Events.PayoutFailed
                || stripeEvent.Type == Events.PayoutPaid
                || stripeEvent.Type == Events.PayoutUpdated
                || stripeEvent.Type == Events.PersonCreated
                || stripeEvent.Type == Events.PersonDeleted
                || stripeEvent.Type == Events.PersonUpdated
                || stripeEvent.Type == Events.PlanCreated
                || stripeEvent.Type == Events.PlanDeleted
                || stripeEvent.Type == Events.PlanUpdated
                || stripeEvent.Type == Events.PriceCreated
                || stripeEvent.Type == Events.PriceDeleted
                || stripeEvent.Type == Events.PriceUpdated
                || stripeEvent.Type == Events.ProductCreated
                || stripeEvent.Type == Events.ProductDeleted
                || stripeEvent.Type == Events.ProductUpdated
                || stripeEvent.Type == Events.PromotionCodeCreated
                || stripeEvent.Type == Events.PromotionCodeUpdated
                || stripeEvent.Type == Events.QuoteAccepted
                || stripeEvent.Type == Events.QuoteCanceled
                || stripeEvent.Type == Events.QuoteCreated
                || stripeEvent.Type == Events.QuoteFinalized
                || stripeEvent.Type == Events.RadarEarlyFraudWarningCreated
                || stripeEvent.Type == Events.RadarEarlyFraudWarningUpdated
                || stripeEvent.Type == "recipient.created"
                || stripeEvent.Type == "recipient.deleted"
                || stripeEvent.Type == "recipient.updated"
                || stripeEvent.Type == Events.ApplicationFeeRefunded
                || stripeEvent.Type == Events.ApplicationFeeRefundUpdated
                || stripeEvent.Type == Events.ReportingReportRunFailed
                || stripeEvent.Type == Events.ReportingReportRunSucceeded
                || stripeEvent.Type == Events.ReviewClosed
                || stripeEvent.Type == Events.ReviewOpened
                || stripeEvent.Type == Events.SetupIntentCanceled
                || stripeEvent.Type == Events.SetupIntentCreated
                || stripeEvent.Type == Events.SetupIntentRequiresAction
                || stripeEvent.Type == Events.SetupIntentSetupFailed
                || stripeEvent.Type == Events.SetupIntentSucceeded
                || stripeEvent.Type == Events.SigmaScheduledQueryRunCreated
                || stripeEvent.Type == "sku.created"
                || stripeEvent.Type == "sku.deleted"
                || stripeEvent.Type == "sku.updated"
                || stripeEvent.Type == Events.SourceCanceled
                || stripeEvent.Type == Events.SourceChargeable
                || stripeEvent.Type == Events.SourceFailed
                || stripeEvent.Type == Events.SourceMandateNotification
                || stripeEvent.Type == Events.SourceRefundAttributesRequired
                || stripeEvent.Type == Events.SourceTransactionCreated
                || stripeEvent.Type == Events.SourceTransactionUpdated
                || stripeEvent.Type == Events.SubscriptionScheduleAborted
                || stripeEvent.Type == Events.SubscriptionScheduleCanceled
                || stripeEvent.Type == Events.SubscriptionScheduleCompleted
                || stripeEvent.Type == Events.SubscriptionScheduleCreated
                || stripeEvent.Type == Events.SubscriptionScheduleExpiring
                || stripeEvent.Type == Events.SubscriptionScheduleReleased
                || stripeEvent.Type == Events.SubscriptionScheduleUpdated
                || stripeEvent.Type == Events.TaxRateCreated
                || stripeEvent.Type == Events.TaxRateUpdated
                || stripeEvent.Type == Events.TerminalReaderActionFailed
                || stripeEvent.Type == Events.TerminalReaderActionSucceeded
                || stripeEvent.Type == Events.TestHelpersTestClockAdvancing
                || stripeEvent.Type == Events.TestHelpersTestClockCreated
                || stripeEvent.Type == Events.TestHelpersTestClockDeleted
                || stripeEvent.Type == Events.TestHelpersTestClockInternalFailure
                || stripeEvent.Type == Events.TestHelpersTestClockReady
                || stripeEvent.Type == Events.TopupCanceled
                || stripeEvent.Type == Events.TopupCreated
                || stripeEvent.Type == Events.TopupFailed
                || stripeEvent.Type == Events.TopupReversed
                || stripeEvent.Type == Events.TopupSucceeded
                || stripeEvent.Type == Events.TransferCreated
                || stripeEvent.Type == Events.TransferReversed
                || stripeEvent.Type == Events.TransferUpdated)
                {
                }
                else
                {
                    // Types outside the list are only written to the console, not to the injected
                    // logger, and are still answered with 200.
                    Console.WriteLine("Unhandled event type: {0}", stripeEvent.Type);
                }
                return Ok();
            }
            catch (StripeException e)
            {
                return BadRequest();
            }
        }



        /// <summary>
        /// [Obsolete] only produces compiler warnings for code that calls this method; the route
        /// stays active. Four event types are processed, each writing a Webhookslog entry through
        /// WebhookSubscriptionSchedule after its handling, and any other type is logged as
        /// unhandled.
        /// </summary>
        [Obsolete]
        [Route("RPWebhookCustomerSubscription")]
        [HttpPost]
        public async Task<IActionResult> RPWebhookCustomerSubscription()
        {
            string json = await new StreamReader(HttpContext.Request.Body).ReadToEndAsync();
            try
            {
                // An empty body returns 200 without signature verification or logging.
                if (!string.IsNullOrEmpty(json))
                {
                    // Uses the same secret key, 300-second tolerance and version check as
                    // WebhookAll.
                    var StripeKeyOne = configuration.GetValue<string>("Stripe:endpointSecretKey");
                    var stripeEvent = EventUtility.ConstructEvent(
                                    json,
                                    Request.Headers["Stripe-Signature"],
                                    StripeKeyOne,
                                    300,
                                    true);

                    if (stripeEvent.Type == Events.CustomerSubscriptionDeleted)
                    {
                        var webhooksLog = new Webhookslog();
                        webhooksLog.type = stripeEvent.Type;
                        webhooksLog.createdate = DateTime.Now;
                        webhooksLog.logitem = stripeEvent.ToJson();

                        // The event is serialized back to JSON and read into
                        // LatestStripeEventDeSerilizeModel so the handlers can reach fields under
                        // data.objectName as plain properties; a failure here is not a
                        // StripeException and so is not caught below.
                        var latestlogjson = stripeEvent.ToJson();
                        var deseriaLizeDetail = JsonConvert.DeserializeObject<LatestStripeEventDeSerilizeModel>(latestlogjson);
                        var StripeId = deseriaLizeDetail.data.objectName.id;
                        // The value read is data.objectName.latest_invoice, and it is passed as
                        // the third argument of DeActiveUserPackageBySubscriptionId.
                        var cancel_at = deseriaLizeDetail.data.objectName.latest_invoice;
                        string cancel_at_period_end_comment = "";

                        if (!string.IsNullOrEmpty(StripeId))
                        {
                            // cancellation_details may be absent; the comment then stays an empty
                            // string.
                            if (deseriaLizeDetail.data.objectName.cancellation_details != null)
                            {
                                cancel_at_period_end_comment = deseriaLizeDetail.data.objectName.cancellation_details.comment;
                            }
                            var retByid = await _userCompanyService.DeActiveUserPackageBySubscriptionId(StripeId, cancel_at_period_end_comment, cancel_at);
                        }
                        // The log entry is written after the subscription handling and is written
                        // even when StripeId is empty.
                        var retwebhook = await _userCompanyService.WebhookSubscriptionSchedule(webhooksLog);
                    }

                    else if (stripeEvent.Type == Events.ChargeFailed)
                    {
                        var webhooksLog = new Webhookslog();
                        webhooksLog.type = stripeEvent.Type;
                        webhooksLog.createdate = DateTime.Now;
                        webhooksLog.logitem = stripeEvent.ToJson();

                        var latestlogjson = stripeEvent.ToJson();
                        var deseriaLizeDetail = JsonConvert.DeserializeObject<LatestStripeEventDeSerilizeModel>(latestlogjson);

                        //Customer Failure Mssage from Stripe

                        var retId = await _userCompanyService.WebhookSubscriptionChargeFailed(deseriaLizeDetail);
                        // WebhookSubscriptionChargeFailed returns the affected account id; an
                        // empty result skips the notification but the event is still logged below.
                        if (!string.IsNullOrEmpty(retId))
                        {
                            //SendsMailNotificationToCustomer
                            var user = _userCompanyService.GetUserCompanyByID(retId);
                            if (user != null)
                            {
                                var emailsmtp = _emailSMTPService.GetEmailSMTPDetail();
                                if (emailsmtp != null && !string.IsNullOrEmpty(emailsmtp._id))
                                {
                                    // The "PackageUpgrade" template must exist for this mail to be
                                    // sent, but its subject and body are not used: the subject is
                                    // fixed text and the body is the event's failure_message.
                                    var retvalemailtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                                    if (retvalemailtemplate != null && !string.IsNullOrEmpty(retvalemailtemplate._id))
                                    {
                                        var objRequestmodel = new EmailQueueRequest();
                                        objRequestmodel.Hostname = emailsmtp.Hostname;
                                        objRequestmodel.Port = emailsmtp.Port;
                                        objRequestmodel.Username = emailsmtp.Username;
                                        objRequestmodel.FromEmail = emailsmtp.FromEmail;
                                        objRequestmodel.EmailPassword = emailsmtp.EmailPassword;
                                        objRequestmodel.IsSSL = emailsmtp.IsSSL;
                                        objRequestmodel.Subject = "Your Payment Failed";
                                        objRequestmodel.Body = deseriaLizeDetail.data.objectName.failure_message;
                                        objRequestmodel.ToEmail = user.Email;

                                        if (objRequestmodel != null)
                                        {
                                            var responsevalue = _sendEmail.EmailSend(objRequestmodel);
                                            if (responsevalue == "success")
                                            {
                                                EmailQueue objEnEmailQueue = new EmailQueue();
                                                objEnEmailQueue.UserCompanyID = user._id;
                                                objEnEmailQueue.From = emailsmtp.FromEmail;
                                                objEnEmailQueue.To = user.Email;
                                                objEnEmailQueue.BCC = objRequestmodel.BccEmail;
                                                objEnEmailQueue.Name = user.Name;
                                                objEnEmailQueue.Email = user.Email;
                                                objEnEmailQueue.Subject = objRequestmodel.Subject;
                                                objEnEmailQueue.Body = objRequestmodel.Body;
                                                objEnEmailQueue.LastSendTryDate = DateTime.Now;
                                                var result = _emailQueueService.SaveEmailDetail(objEnEmailQueue);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        var retwebhook = await _userCompanyService.WebhookSubscriptionSchedule(webhooksLog);
                    }
                    else if (stripeEvent.Type == Events.InvoiceCreated)
                    {
                        var webhooksLog = new Webhookslog();
                        webhooksLog.type = stripeEvent.Type;
                        webhooksLog.createdate = DateTime.Now;
                        webhooksLog.logitem = stripeEvent.ToJson();

                        var latestlogjson = stripeEvent.ToJson();
                        var deseriaLizeDetail = JsonConvert.DeserializeObject<LatestStripeEventDeSerilizeModel>(latestlogjson);

                        var retId = await _userCompanyService.InvoiceCreated(deseriaLizeDetail);
                        // A notification is sent only when InvoiceCreated returns a record with
                        // both its own _id and a UserCompanyID; that account's email is the
                        // recipient.
                        if (retId != null && !string.IsNullOrEmpty(retId._id) && !string.IsNullOrEmpty(retId.UserCompanyID))
                        {
                            //SendsMailNotificationToCustomer
                            var user = _userCompanyService.GetUserCompanyByID(retId.UserCompanyID);
                            if (user != null)
                            {
                                var emailsmtp = _emailSMTPService.GetEmailSMTPDetail();
                                if (emailsmtp != null && !string.IsNullOrEmpty(emailsmtp._id))
                                {
                                    var retvalemailtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                                    if (retvalemailtemplate != null && !string.IsNullOrEmpty(retvalemailtemplate._id))
                                    {
                                        var objRequestmodel = new EmailQueueRequest();
                                        objRequestmodel.Hostname = emailsmtp.Hostname;
                                        objRequestmodel.Port = emailsmtp.Port;
                                        objRequestmodel.Username = emailsmtp.Username;
                                        objRequestmodel.FromEmail = emailsmtp.FromEmail;
                                        objRequestmodel.EmailPassword = emailsmtp.EmailPassword;
                                        objRequestmodel.IsSSL = emailsmtp.IsSSL;
                                        objRequestmodel.Subject = retvalemailtemplate.Subject;
                                        objRequestmodel.Body = retvalemailtemplate.Body;
                                        objRequestmodel.ToEmail = user.Email;

                                        if (objRequestmodel != null)
                                        {
                                            var responsevalue = _sendEmail.EmailSend(objRequestmodel);
                                            if (responsevalue == "success")
                                            {
                                                EmailQueue objEnEmailQueue = new EmailQueue();
                                                objEnEmailQueue.UserCompanyID = user._id;
                                                objEnEmailQueue.From = emailsmtp.FromEmail;
                                                objEnEmailQueue.To = user.Email;
                                                objEnEmailQueue.BCC = objRequestmodel.BccEmail;
                                                objEnEmailQueue.Name = user.Name;
                                                objEnEmailQueue.Email = user.Email;
                                                objEnEmailQueue.Subject = objRequestmodel.Subject;
                                                objEnEmailQueue.Body = objRequestmodel.Body;
                                                objEnEmailQueue.LastSendTryDate = DateTime.Now;
                                                var result = _emailQueueService.SaveEmailDetail(objEnEmailQueue);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        var retwebhook = await _userCompanyService.WebhookSubscriptionSchedule(webhooksLog);
                    }
                    else if (stripeEvent.Type == Events.InvoicePaymentSucceeded)
                    {
                        var webhooksLog = new Webhookslog();
                        webhooksLog.type = stripeEvent.Type;
                        webhooksLog.createdate = DateTime.Now;
                        webhooksLog.logitem = stripeEvent.ToJson();

                        var latestlogjson = stripeEvent.ToJson();
                        var deseriaLizeDetail = JsonConvert.DeserializeObject<LatestStripeEventDeSerilizeModel>(latestlogjson);

                        var retId = await _userCompanyService.InvoicePaymentSucceeded(deseriaLizeDetail);
                        // Same as the invoice-created branch, with the extra requirement that the
                        // returned record's IsActive is true.
                        if (retId != null && !string.IsNullOrEmpty(retId._id) && !string.IsNullOrEmpty(retId.UserCompanyID) && retId.IsActive)
                        {
                            //SendsMailNotificationToCustomer
                            var user = _userCompanyService.GetUserCompanyByID(retId.UserCompanyID);
                            if (user != null)
                            {
                                var emailsmtp = _emailSMTPService.GetEmailSMTPDetail();
                                if (emailsmtp != null && !string.IsNullOrEmpty(emailsmtp._id))
                                {
                                    var retvalemailtemplate = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier("PackageUpgrade");
                                    if (retvalemailtemplate != null && !string.IsNullOrEmpty(retvalemailtemplate._id))
                                    {
                                        var objRequestmodel = new EmailQueueRequest();
                                        objRequestmodel.Hostname = emailsmtp.Hostname;
                                        objRequestmodel.Port = emailsmtp.Port;
                                        objRequestmodel.Username = emailsmtp.Username;
                                        objRequestmodel.FromEmail = emailsmtp.FromEmail;
                                        objRequestmodel.EmailPassword = emailsmtp.EmailPassword;
                                        objRequestmodel.IsSSL = emailsmtp.IsSSL;
                                        objRequestmodel.Subject = retvalemailtemplate.Subject;
                                        objRequestmodel.Body = retvalemailtemplate.Body;
                                        objRequestmodel.ToEmail = user.Email;

                                        if (objRequestmodel != null)
                                        {
                                            var responsevalue = _sendEmail.EmailSend(objRequestmodel);
                                            if (responsevalue == "success")
                                            {
                                                EmailQueue objEnEmailQueue = new EmailQueue();
                                                objEnEmailQueue.UserCompanyID = user._id;
                                                objEnEmailQueue.From = emailsmtp.FromEmail;
                                                objEnEmailQueue.To = user.Email;
                                                objEnEmailQueue.BCC = objRequestmodel.BccEmail;
                                                objEnEmailQueue.Name = user.Name;
                                                objEnEmailQueue.Email = user.Email;
                                                objEnEmailQueue.Subject = objRequestmodel.Subject;
                                                objEnEmailQueue.Body = objRequestmodel.Body;
                                                objEnEmailQueue.LastSendTryDate = DateTime.Now;
                                                var result = _emailQueueService.SaveEmailDetail(objEnEmailQueue);
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        var retwebhook = await _userCompanyService.WebhookSubscriptionSchedule(webhooksLog);
                    }
                    else
                    {
                        var webhooksLog = new Webhookslog();
                        // Unhandled types are still logged, with the text "  Unhandled event type"
                        // (two leading spaces) appended to the type.
                        webhooksLog.type = stripeEvent.Type + "  Unhandled event type";
                        webhooksLog.createdate = DateTime.Now;
                        webhooksLog.logitem = stripeEvent.ToJson();

                        var latestlogjson = stripeEvent.ToJson();

                        var retwebhook = await _userCompanyService.WebhookSubscriptionSchedule                              (webhooksLog);
                    }
                }
                return Ok();
            }
            catch (StripeException e)
            {
                // Signature and parse failures from ConstructEvent are logged with type "Error"
                // and the exception message before the 400 is returned; other exception types are
                // not caught here.
                var webhooksLogex = new Webhookslog();
                webhooksLogex.type = "Error";
                webhooksLogex.createdate = DateTime.Now;
                webhooksLogex.logitem = e.Message;
                var retwebhook = await _userCompanyService.WebhookSubscriptionSchedule(webhooksLogex);
                return BadRequest();
            }
        }


        /// <summary>
        /// Only the first file of the multipart form is read from HttpContext.Request.Form and
        /// uploaded; no file gives an empty 200, and any exception gives 500 with the exception
        /// message.
        /// </summary>
        [Authorize]
        [Route("upload")]
        [HttpPost]
        public async Task<IActionResult> UploadBlobFileAsync(IFormCollection collection)
        {
            var formCollection = HttpContext.Request.Form;
            var files = formCollection.Files;
            try
            {

                if (files.Count > 0)
                {
                    var file = files[0];
                    var azureStorageConnectionString = configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    var azureContainerName = configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    // Parse throws on a missing or malformed connection string, which falls into
                    // the 500 branch.
                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(azureStorageConnectionString);
                    CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                    CloudBlobContainer container = blobClient.GetContainerReference(azureContainerName);

                    // Blob-level public access makes each blob readable through its URL, which is
                    // what the returned ImageUrl relies on; this setting does not permit listing
                    // the container.
                    BlobContainerPermissions permissions = new BlobContainerPermissions()
                    {
                        PublicAccess = BlobContainerPublicAccessType.Blob
                    };

                    // A new GUID prefix keeps uploads with the same client file name apart, for
                    // example two "logo.png" files become "<guid1>_logo.png" and
                    // "<guid2>_logo.png".
                    var systemFileName = $"{Guid.NewGuid().ToString()}_{file.FileName}";

                    // The permission is written on every upload, before the blob itself.
                    await container.SetPermissionsAsync(permissions);

                    //Get the reference to block blob
                    CloudBlockBlob blob = container.GetBlockBlobReference(systemFileName);


                    byte[] dataFiles;

                    // The whole file is buffered in memory before upload, so memory use per
                    // request grows with the file size.
                    await using (var tagetStream = new MemoryStream())
                    {
                        file.CopyTo(tagetStream);
                        dataFiles = tagetStream.ToArray();
                    }
                    //Upload stream content to blob
                    await blob.UploadFromByteArrayAsync(dataFiles, 0, dataFiles.Length);

                    // The blob's full URI is returned inside a JSON string built with JsonConvert,
                    // so the response body is that serialized text rather than an object.
                    var imageurl = blob.Uri.ToString();

                    return Ok(JsonConvert.SerializeObject(new { Success = true, ImageUrl = imageurl }));
                }
                else
                {
                    return Ok();
                }
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message);
            }

        }


        /// <summary>
        /// Sends a fixed test subject and body to a fixed recipient through the stored SMTP
        /// settings. EmailSend's result is discarded and the response is always an empty 200; only
        /// a null SMTP record skips the send.
        /// </summary>
        [HttpGet]
        [Route("TestTempMil")]
        public async Task<IActionResult> TestTempMil()
        {

            var emailsmtp = _emailSMTPService.GetEmailSMTPDetail();
            if (emailsmtp != null)
            {
                var objRequestmodel = new EmailQueueRequest();
                objRequestmodel.Hostname = emailsmtp.Hostname;
                objRequestmodel.Port = emailsmtp.Port;
                objRequestmodel.Username = emailsmtp.Username;
                objRequestmodel.FromEmail = emailsmtp.FromEmail;
                objRequestmodel.EmailPassword = emailsmtp.EmailPassword;
                objRequestmodel.IsSSL = emailsmtp.IsSSL;
                objRequestmodel.Subject = "Test123";
                objRequestmodel.Body = "Test132";
                objRequestmodel.ToEmail = "test.user@mail.example";

                if (objRequestmodel != null)
                {
                    var responsevalue = _sendEmail.EmailSend(objRequestmodel);
                }
            }

            return Ok();
        }


        /// <summary>
        /// Calls UpdateAll and answers with an empty 200 whatever it returned.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("UpdateAllUser")]
        public IActionResult UpdateAllUser()
        {
            var retval = _userCompanyService.UpdateAll();
            return Ok();
        }



        /// <summary>
        /// Returns the configured ForntUrl:DomainName; a missing or empty value leaves DomainName
        /// at the default of a new ConfigurationResponse.
        /// </summary>
        [HttpGet]
        [Route("GetDominUrl")]
        public IActionResult GetDominUrl()
        {
            ConfigurationResponse objResponse = new ConfigurationResponse();
            var retval = configuration.GetValue<string>("ForntUrl:DomainName");
            if (!string.IsNullOrEmpty(retval))
            {
                objResponse.DomainName = retval;
            }
            return Ok(objResponse);
        }


        /// <summary>
        /// Response shape built by Login and AuthCreateUserCompany; each action fills only the
        /// properties it sets, and the rest stay at their defaults.
        /// </summary>
        public class UserDetals
        {
            public UserDetals()
            {
                // The list is created up front so Login can Add sub-user ids without a null check
                // and the JSON output always contains an array, empty for non-admin roles.
                SubUserIDList = new List<string>();
            }
            public string Id { get; set; }
            public string Email { get; set; }
            public string Name { get; set; }
            public string Token { get; set; }
            public string RoleName { get; set; }
            public string UserImage { get; set; }
            public string ParentID { get; set; }
            public string FCMToken { get; set; }
            public string Auth0ID { get; set; }
            public bool IsActive { get; set; }
            public string StripeCustomerID { get; set; }
            public bool IsPackageActive { get; set; }
            public List<string> SubUserIDList { get; set; }
        }


    }
}
