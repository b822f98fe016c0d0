/*
 * Provides authenticated endpoints that save a default theme and read one or all default QR-code
 * themes through DefaultThemeService. The save action stamps audit fields from the userCompanyID
 * header before delegating. The read actions pass their input straight to the service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/defaultTheme")]
    [ApiController]
    [Authorize]
    public class DefaultThemeController : ControllerBase
    {


        private readonly DefaultThemeService _defaultThemeService;
        public DefaultThemeController(DefaultThemeService defaultThemeService)
        {
            _defaultThemeService = defaultThemeService;
        }

        /// <summary>
        /// Create or Update Default Theme
        /// </summary>
        [HttpPost]
        [Route("CreateOrUpdateDefaultTheme")]
        public IActionResult CreateOrUpdateDefaultTheme(DefaultTheme request)
        {
            // Without the header the request is rejected with 400 before any audit field is set.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // On every call the controller stamps both the created and updated fields with the
                // same local time and the header's company id.
                request.CreatedDate = DateTime.Now;
                request.UpdatedDate = DateTime.Now;
                request.UpdatedBy = Request.Headers["userCompanyID"];
                request.CreatedBy = Request.Headers["userCompanyID"];
                var result = _defaultThemeService.CreateOrUpdateDefaultTheme(request);
                return Ok(result);
            }
            else
                return BadRequest();
        }

        /// <summary>
        /// get Default Theme for Qrcode
        /// </summary>
        [HttpGet]
        [Route("GetDefaultQrcodeTheme")]
        public IActionResult GetDefaultQrcodeTheme(string _id)
        {
            // _id is not checked here, so a null or empty value reaches the service unchanged.
            var result = _defaultThemeService.GetDefaultQrcodeTheme(_id);
            return Ok(result);
        }

        /// <summary>
        /// get Default Theme for Qrcode
        /// </summary>
        [HttpGet]
        [Route("GetAllDefaultQrcodeTheme")]
        public IActionResult GetAllDefaultQrcodeTheme()
        {
            var result = _defaultThemeService.GetAllDefaultQrcodeTheme();
            return Ok(result);
        }
    }
}
