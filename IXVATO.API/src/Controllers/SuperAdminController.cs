/*
 * Serves super-admin dashboard reports under api/SuperAdmin. The class-level [Authorize] makes
 * every action need an authenticated caller. Each action then runs IsSuperAdmin, which finds the
 * caller's user company from the userCompanyID header and then that user's role. Only when the
 * role is super admin is the query forwarded to SuperAdminService and its result returned.
 * StartDate and EndDate arrive as raw query-string text and are passed to the service unparsed, so
 * any format checking happens there.
 */
using AutoMapper;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;

using System.Threading.Tasks;
using IHostingEnvironment = Microsoft.Extensions.Hosting.IHostingEnvironment;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/SuperAdmin")]
    [Authorize]
    [ApiController]
    public class SuperAdminController : ControllerBase
    {
        private readonly SuperAdminService _superAdminService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private readonly AttributeValueMapService _attributeValueMapService;
        private readonly ILogger _logger;
        private readonly UserCompanyService _userCompanyService;
        private readonly RoleService _roleService;


        public SuperAdminController(SuperAdminService superAdminService, IHostingEnvironment environment, IMapper mapper, ArticleProductService articleProductService, AttributeValueMapService attributeValueMapService, ILogger<QRCodeScanHistoryController> logger, UserCompanyService userCompanyService, RoleService roleService)
        {
            this._userCompanyService = userCompanyService;
            this._roleService = roleService;
            this._superAdminService = superAdminService;
            this._environment = environment;
            this._mapper = mapper;
            this._attributeValueMapService = attributeValueMapService;
            this._logger = logger;


        
        }


        // The reports answer only a user whose role is super admin.
        private bool IsSuperAdmin()
        {
            // A missing header converts to an empty string, not null, so the lookup still runs.
            // The outcome then depends on how GetUserCompanyByID treats that value.
            var objUser = _userCompanyService.GetUserCompanyByID(Convert.ToString(Request.Headers["userCompanyID"]));
            // The role is looked up only when a user was found and has a role ID. Otherwise
            // objrole stays null and the check fails.
            var objrole = objUser != null && !string.IsNullOrEmpty(objUser.RoleId) ? _roleService.GetRoleByID(objUser.RoleId) : null;
            // Lowering the stored name makes the match ignore case, so "SuperAdmin" and
            // "SUPERADMIN" pass while "Super Admin" does not. A null role or role name gives null,
            // which never equals the literal, so the method returns false.
            return objrole?.RoleName?.ToLower() == "superadmin";
        }


        [Route("SuperAdminDashboardUserDetails")]
        [HttpGet]

        public async Task<IActionResult> SuperAdminDashboardUserDetails( string StartDate, string EndDate)
        {
            // A caller who fails the role check gets 200 with an empty body, the same status as
            // success, so clients have to tell the two apart by the body. Every action below
            // follows this pattern.
            if (IsSuperAdmin())
            {
                // Reached as GET
                // api/SuperAdmin/SuperAdminDashboardUserDetails?StartDate=...&EndDate=..., and it
                // calls a service method with a different name, SuperAdminPackageWiseDetails.
                var response = await this._superAdminService.SuperAdminPackageWiseDetails(StartDate, EndDate);
                return Ok(response);
            }
            else
            {
                return Ok();
            }




        }




        [Route("SuperAdminQrCodeAndScanIxvatoWallet")]
        [HttpGet]

        public async Task<IActionResult> SuperAdminQrCodeAndScanIxvatoWallet(string StartDate, string EndDate)
        {
            if (IsSuperAdmin())
            {
                var response = await this._superAdminService.SuperAdminQrCodeAndScanIxvatoWallet(StartDate, EndDate);
                return Ok(response);
            }
            else
            {
                return Ok();
            }




        }

        [Route("SuperAdminSalesDetail")]
        [HttpGet]

        public async Task<IActionResult> SuperAdminSalesDetail(string StartDate, string EndDate)
        {
            if (IsSuperAdmin())
            {
                var response = await this._superAdminService.SuperAdminSalesDetail(StartDate, EndDate);
                return Ok(response);
            }
            else
            {
                return Ok();
            }




        }

        [Route("SuperAdminQrCodeCountryWiseDetail")]
        [HttpGet]

        public async Task<IActionResult> SuperAdminQrCodeCountryWiseDetail(string StartDate, string EndDate)
        {
            if (IsSuperAdmin())
            {
                var response = await this._superAdminService.SuperAdminQrCodeCountryWiseDetail(StartDate, EndDate);
                return Ok(response);
            }
            else
            {
                return Ok();
            }




        }


        [Route("SuperAdminCountryWiseScanDetail")]
        [HttpGet]

        public async Task<IActionResult> SuperAdminCountryWiseScanDetail(string StartDate, string EndDate)
        {
            if (IsSuperAdmin())
            {
                var response = await this._superAdminService.SuperAdminCountryWiseScanDetail(StartDate, EndDate);
                return Ok(response);
            }
            else
            {
                return Ok();
            }
        }


        [Route("SuperAdminCountryWiseScanSavedDetail")]
        [HttpGet]

        public async Task<IActionResult> SuperAdminCountryWiseScanSavedDetail(string StartDate, string EndDate)
        {
            if (IsSuperAdmin())
            {
                var response = await this._superAdminService.SuperAdminCountryWiseScanSavedDetail(StartDate, EndDate);
                return Ok(response);
            }
            else
            {
                return Ok();
            }




        }


        [Route("SuperAdminPackageIDByCountryDetailAndUser")]
        [HttpGet]

        public async Task<IActionResult> SuperAdminPackageIDByCountryDetailAndUser(string PackageID, string StartDate, string EndDate)
        {
            if (IsSuperAdmin())
            {
                // PackageID is an extra filter and is passed ahead of the date range.
                var response = await this._superAdminService.SuperAdminPackageIDByCountryDetailAndUser(PackageID, StartDate, EndDate);
                return Ok(response);
            }
            else
            {
                return Ok();
            }




        }



        [Route("GetUserDetailbyCountryIdAndPackageId")]
        [HttpGet]

        public async Task<IActionResult> GetUserDetailbyCountryIDAndPackageId(string PackageId, string CountryId, string StartDate, string EndDate)
        {
            if (IsSuperAdmin())
            {
                // The service call takes CountryId before PackageId, the reverse of the action's
                // parameter list. The query-string names, not their order, decide which value
                // binds to which parameter.
                var response = await this._superAdminService.GetUserDetailbyCountryIDAndPackageId(CountryId, PackageId, StartDate, EndDate);
                return Ok(response);

            }
            else
            {
                return Ok();
            }
        }




        /// <summary>
        /// Unlike most routes here, this name has no SuperAdmin prefix, so it is reached as GET
        /// api/SuperAdmin/GetCountryWiseSalesDetail.
        /// </summary>
        [Route("GetCountryWiseSalesDetail")]
        [HttpGet]
        public async Task<IActionResult> GetCountryWiseSalesDetail( string StartDate, string EndDate)
        {
            if (IsSuperAdmin())

            {
                var response = await this._superAdminService.GetCountryWiseSalesDetail(StartDate, EndDate);
                return Ok(response);

            }
            else
            {
                return Ok();
            }

        }




    }
}
