/*
 * Serves the package-feature endpoints of the API. Every action forwards to
 * UserPackageFeatureService and wraps its answer in a 200 OK response. The list action reads the
 * company id from the userCompanyID request header. The Check, App, Add and Reduse actions take it
 * from the UserCompanyId query value instead, so callers must send it in a different place
 * depending on the endpoint. Create returns a ResponseModel whose ResponseType of Success or
 * Error, not the HTTP status, tells the outcome. The controller keeps no state of its own between
 * requests beyond the services injected into it.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// The route prefix and the Authorize attribute on the class cover every action below. Each
    /// endpoint therefore requires an authenticated caller, and its path is built as
    /// api/UserPackageFeature plus the action's own route.
    /// </summary>
    [Route("api/UserPackageFeature")]
    [ApiController]
    [EnableCors("AllowOrigin")]
    [Authorize]
    public class UserPackageFeatureController : ControllerBase
    {
        /// <summary>
        /// All package limits and usage figures come from this service; the controller only relays
        /// the boolean or entity it returns.
        /// </summary>
        private readonly UserPackageFeatureService _userPackageFeatureService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public UserPackageFeatureController(UserPackageFeatureService userPackageFeatureService, IHostingEnvironment environment, IMapper mapper)
        {
            _userPackageFeatureService = userPackageFeatureService;
            _environment = environment;
            _mapper = mapper;
        }

        /// <summary>
        /// Lists the package features of the company named by the userCompanyID header. When the
        /// header is absent or the service finds nothing, it answers with an empty JSON array
        /// rather than an error.
        /// </summary>
        [HttpGet]
        public IActionResult Get()
        {
            List<UserPackageFeature> lstAppUserPackageFeatureDetail = new List<UserPackageFeature>();
            // Count is greater than zero whenever the header is present at all, even with an empty
            // value, so an empty id still reaches the service.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Convert.ToString on the header's StringValues joins repeated values with commas.
                // For example, two userCompanyID headers with values a and b reach the service as
                // the single id a,b.
                List<UserPackageFeature> lstUserPackageFeature = _userPackageFeatureService.GetAllUserPackageFeature(Convert.ToString(Request.Headers["userCompanyID"]));

                // A null result from the service is treated the same as an empty one, leaving the
                // list empty instead of passing null to Ok.
                if (lstUserPackageFeature != null && lstUserPackageFeature.Count > 0)
                {
                    lstAppUserPackageFeatureDetail.AddRange(lstUserPackageFeature);
                }
            }
            else
            {
                lstAppUserPackageFeatureDetail = new List<UserPackageFeature>();
            }
            // The same empty list is returned on every path that finds nothing, so the response
            // body is always a JSON array.
            return Ok(lstAppUserPackageFeatureDetail);
        }

        /// <summary>
        /// Saves a new package feature from the posted DTO. Success is judged by the returned
        /// entity carrying a non-empty _id, which is then echoed to the caller.
        /// </summary>
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(UserPackageFeatureDto userPackageFeature)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // When the body binds to null, this branch answers with the fill-all-fields error
            // without calling the service.
            if (userPackageFeature != null)
            {
                UserPackageFeature objUserPackageFeature = _userPackageFeatureService.CreateUserPackageFeature(userPackageFeature);
                if (objUserPackageFeature != null && !string.IsNullOrEmpty(objUserPackageFeature._id))
                {
                    objResponseModel._id = objUserPackageFeature._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package feature detail is saved successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package feature detail is not saved.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please! fill all fields.";
            }
            // Every outcome, including both errors, returns 200 OK, so clients must read
            // ResponseType and Message to tell success from failure.
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Each Check action from here on follows one pattern: the UserCompanyId query value, null
        /// when omitted, goes straight to the matching service method, and its boolean is returned
        /// as a bare true or false body.
        /// </summary>
        [Route("CheckAPDynamicQrCodeCount")]
        [HttpGet]
        public IActionResult CheckAPDynamicQrCodeCount(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckAPDynamicQrCodeCount(UserCompanyId);
            return Ok(IsValid);
        }

        /// <summary>
        /// The storage check also takes UserFileSize as a long from the query string and passes it
        /// through to the service with no conversion or validation here.
        /// </summary>
        [Route("CheckStorageLimit")]
        [HttpGet]
        public IActionResult CheckDataStorageLimitCount(string UserCompanyId, long UserFileSize)
        {
            bool IsValid = _userPackageFeatureService.CheckDataStorageLimitCount(UserCompanyId, UserFileSize);
            return Ok(IsValid);
        }

        [Route("CheckMonthlyScansCount")]
        [HttpGet]
        public IActionResult CheckMonthlyScansCount(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckMonthlyScansCount(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckSubAccountCount")]
        [HttpGet]
        public IActionResult CheckSubAccountCount(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckSubAccountCount(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckNumberOfChatUserCount")]
        [HttpGet]
        public IActionResult CheckNumberOfChatUserCount(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckNumberOfChatUserCount(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckArticleProductChatEnabled")]
        [HttpGet]
        public IActionResult CheckArticleProductChatEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckArticleProductChatEnabled(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckSSLSecurityCertificateEnabled")]
        [HttpGet]
        public IActionResult CheckSSLSecurityCertificateEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckSSLSecurityCertificateEnabled(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckAdvanceQRCodeSearchEnabled")]
        [HttpGet]
        public IActionResult CheckAdvanceQRCodeSearchEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckAdvanceQRCodeSearchEnabled(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckSavingToIXVATOSmartWalletEnabled")]
        [HttpGet]
        public IActionResult CheckSavingToIXVATOSmartWalletEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckSavingToIXVATOSmartWalletEnabled(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckQRCodeCategoriesManagementEnabled")]
        [HttpGet]
        public IActionResult CheckQRCodeCategoriesManagementEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckQRCodeCategoriesManagementEnabled(UserCompanyId);
            return Ok(IsValid);
        }
        [Route("CheckExportQRCodeDataEnabled")]
        [HttpGet]
        public IActionResult CheckExportQRCodeDataEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckExportQRCodeDataEnabled(UserCompanyId);
            return Ok(IsValid);
        }
        [Route("CheckEmailSupportEnabled")]
        [HttpGet]
        public IActionResult CheckEmailSupportEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckEmailSupportEnabled(UserCompanyId);
            return Ok(IsValid);
        }
        [Route("CheckIndividualSupportEnabled")]
        [HttpGet]
        public IActionResult CheckIndividualSupportEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckIndividualSupportEnabled(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckIndividualPhoneSupportEnabled")]
        [HttpGet]
        public IActionResult CheckIndividualPhoneSupportEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckIndividualPhoneSupportEnabled(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckWhiteLabellingEnabled")]
        [HttpGet]
        public IActionResult CheckWhiteLabellingEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckWhiteLabellingEnabled(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckYourBrandingEnabled")]
        [HttpGet]
        public IActionResult CheckYourBrandingEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckYourBrandingEnabled(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckBulkQrCodeCount")]
        [HttpGet]
        public IActionResult CheckBulkQrCodeCount(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckBulkQrCodeCount(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckDynamicQRCodeCount")]
        [HttpGet]
        public IActionResult CheckDynamicQRCodeCount(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckDynamicQRCodeCount(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("CheckStaticQRCodeCount")]
        [HttpGet]
        public IActionResult CheckStaticQRCodeCount(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.CheckStaticQRCodeCount(UserCompanyId);
            return Ok(IsValid);
        }

        /// <summary>
        /// This action and the two Add actions below pass an amount to the service along with the
        /// company id: a long size, or an int count for bulk QR codes. All three are GET requests
        /// that return the service's boolean.
        /// </summary>
        [Route("ReduseDataStorageCountUsed")]
        [HttpGet]
        public IActionResult ReduseDataStorageCountUsed(string UserCompanyId, long UserReduseFileSize)
        {
            bool IsValid = _userPackageFeatureService.ReduseDataStorageCountUsed(UserCompanyId, UserReduseFileSize);
            return Ok(IsValid);
        }

        [Route("AddDataStorageCountUsed")]
        [HttpGet]
        public IActionResult AddDataStorageCountUsed(string UserCompanyId, long UserAddFileSize)
        {
            bool IsValid = _userPackageFeatureService.AddDataStorageCountUsed(UserCompanyId, UserAddFileSize);
            return Ok(IsValid);
        }

        [Route("AddBulkQrCodeCountUsed")]
        [HttpGet]
        public IActionResult AddBulkQrCodeCountUsed(string UserCompanyId, int BulkQrCodeCount)
        {
            bool IsValid = _userPackageFeatureService.AddBulkQrCodeCountUsed(UserCompanyId, BulkQrCodeCount);
            return Ok(IsValid);
        }

        /// <summary>
        /// The App-prefixed actions call separate service methods from their non-App counterparts,
        /// such as AppCheckDataStorageLimitCount here versus CheckDataStorageLimitCount above.
        /// Changing one check therefore does not change the other.
        /// </summary>
        [Route("AppCheckStorageLimit")]
        [HttpGet]
        public IActionResult AppCheckStorageLimitCount(string UserCompanyId, long UserFileSize)
        {
            bool IsValid = _userPackageFeatureService.AppCheckDataStorageLimitCount(UserCompanyId, UserFileSize);
            return Ok(IsValid);
        }

        [Route("AppCheckArticleProductSavingCount")]
        [HttpGet]
        public IActionResult AppCheckArticleProductSavingCount(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.AppCheckArticleProductSavingCount(UserCompanyId);
            return Ok(IsValid);
        }

        [Route("AppCheckAddEnabled")]
        [HttpGet]
        public IActionResult AppCheckAddEnabled(string UserCompanyId)
        {
            bool IsValid = _userPackageFeatureService.AppCheckAddEnabled(UserCompanyId);
            return Ok(IsValid);
        }
    }
}
