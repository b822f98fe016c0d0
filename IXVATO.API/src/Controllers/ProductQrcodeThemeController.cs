/*
 * Saves and fetches a QR code theme for an article product through ProductQrcodeThemeService. The
 * save endpoint requires authorization and the userCompanyID header. It stamps the audit fields
 * from that header and returns the service's boolean. The read endpoint carries no Authorize
 * attribute and takes the article product id from the query string.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/productQrcodeTheme")]
    [ApiController]
    public class ProductQrcodeThemeController : ControllerBase
    {
        private readonly ProductQrcodeThemeService _productQrcodeThemeService;

        public ProductQrcodeThemeController(ProductQrcodeThemeService productQrcodeThemeService)
        {
            _productQrcodeThemeService = productQrcodeThemeService;
        }

        [Authorize]
        [HttpPost]
        [Route("CreateOrUpdateProductQrcodeTheme")]
        public IActionResult CreateOrUpdateProductQrcodeTheme(ProductQrcodeTheme request)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Both dates get the same local time on every call, so CreatedDate in the request
                // is replaced even for an update.
                request.CreatedDate = DateTime.Now;
                request.UpdatedDate = DateTime.Now;
                // StringValues converts implicitly to string, so the header value becomes both the
                // creator and the updater id.
                request.UpdatedBy = Request.Headers["userCompanyID"];
                request.CreatedBy = Request.Headers["userCompanyID"];
                bool isSave = _productQrcodeThemeService.CreateOrUpdateProductQrcodeTheme(request);
                return Ok(isSave);
            }
            else
            {
                return BadRequest();
            }
        }

        [Route("GetProductQrcodeThemeByArticleProductId")]
        [HttpGet]
        public IActionResult GetProductQrcodeThemeByArticleProductId(string ArticleProductId)
        {
            var getProductQrcodeThemeByArticleProductId = _productQrcodeThemeService.GetProductQrcodeThemeByArticleProductId(ArticleProductId);
            return Ok(getProductQrcodeThemeByArticleProductId);
        }
    }
}
