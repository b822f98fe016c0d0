/*
 * Exposes HTTP endpoints under api/ShortUrl that pass requests to ShortUrlService and
 * ArticleProductService and turn their results into status codes. Creating a short URL needs an
 * authenticated caller and the userCompanyID header. Reading one by its key is open to anyone. Two
 * authenticated GET actions trigger bulk updates and report success as 200 and failure as 400.
 */
using AutoMapper;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json.Linq;

using IXVATO.API.Entities;
using IXVATO.API.Services;

using System.Threading.Tasks;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/ShortUrl")]
    [ApiController]
    public class ShortUrlController : ControllerBase
    {
        private readonly ShortUrlService _shortUrlService;
        private readonly ArticleProductService _articleProductService;
        
        

        public ShortUrlController(ShortUrlService shortUrlService, ArticleProductService articleProductService)
        {
            this._shortUrlService = shortUrlService;
            this._articleProductService = articleProductService;
        }

        [Route("create/shorturl")]
        [HttpPost]
        [Authorize]
        public IActionResult Createshorturl(ShortUrl request)
        {
            // The header only has to be present. A header sent with an empty value still has a
            // count of one and passes. A missing header returns 400 without calling the service.
            if(Request.Headers["userCompanyID"].Count > 0)
            {
                var UserCompanyID = Request.Headers["userCompanyID"];
                var response = this._shortUrlService.Createshorturl(request, UserCompanyID);
                return Ok(response);
            }
            else
            {
                return BadRequest();
            }
           
        }
        /// <summary>
        /// This action has no [Authorize], so any caller can resolve a key. The service result is
        /// returned as it comes back, with no further checks.
        /// </summary>
        [Route("get/shorturl/{shortguid}")]
        [HttpGet]

        public async Task<IActionResult> Getshorturl(string shortguid)
        {
            if (!string.IsNullOrEmpty(shortguid))
            {
                var ShortUrlData = await this._shortUrlService.Getshorturl(shortguid);
                return Ok(ShortUrlData);
            }
            else
            {
                return BadRequest();
            }
            
        }
        [Route("get/databaseupdate")]
        [HttpGet]
        [Authorize]

        public async Task<IActionResult> databaseupdate()
        {
           
                // The service reports its outcome as a bool: true comes back as 200 with the body
                // true, and false comes back as 400 with no body.
                var response = await this._shortUrlService.databaseupdate();
                if (response)
                {
                    return Ok(response);
                }
                else
                {
                    return BadRequest();
                }
            

        }

        [Route("get/databaseupdatearticleProduct")]
        [HttpGet]
        [Authorize]
        public IActionResult databaseupdatearticleProduct()
        {
           
                // Uses the same bool-to-status mapping as databaseupdate, but the call is
                // synchronous and holds the request until the service returns.
                var response = this._articleProductService.UpdateAllProductServerDateTime();
                if (response)
                {
                    return Ok(response);
                }
                else
                {
                    return BadRequest();
                }
            

        }

    }
}
