/*
 * Serves create, read, update and delete endpoints for CMS pages under api/CmsPage, and only
 * authenticated callers reach them. Each endpoint passes its input to CmsPageService; reads and
 * Delete return the service result unchanged. Create and Update wrap the outcome in a
 * ResponseModel whose ResponseType and Message tell success from failure, always with HTTP 200.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/CmsPage")]
    [Authorize]
    [ApiController]
    public class CmsPageController : ControllerBase
    {
        private readonly CmsPageService _cmsPageService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private readonly IConfiguration configuration;

        public CmsPageController(CmsPageService cmsPageService,
            IHostingEnvironment environment,
            IMapper mapper,
            IConfiguration iConfig)
        {
            _cmsPageService = cmsPageService;
            _environment = environment;
            _mapper = mapper;
            configuration = iConfig;

        }

        [HttpGet]
        public IActionResult Get()
        {
            var cmsPage = _cmsPageService.GetAllCmsPage();
            return Ok(cmsPage);
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            // The service result is passed back unchanged; no not-found status is produced here
            // for an unknown id.
            var cmsPage = _cmsPageService.GetCmsPageByID(id);
            return Ok(cmsPage);
        }

        [Route("BySystemName")]
        [HttpGet]
        public IActionResult GetBySystemName(string systemName)
        {
            var cmsPage = _cmsPageService.GetCmsPageBySystemName(systemName);
            return Ok(cmsPage);
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(CmsPageDto objCmsPage)
        {
            ResponseModel jsonResponse = new ResponseModel();
            // Only a null body is rejected here; field checks rest with model binding, since
            // [ApiController] answers an invalid model with 400 before this method runs.
            if (objCmsPage != null)
            {
                var model = _cmsPageService.CreateCmsPage(objCmsPage);
                // Success is judged by the returned record having a non-empty _id, which is echoed
                // back in the response.
                if (model != null && !string.IsNullOrEmpty(model._id))
                {
                    jsonResponse._id = model._id;
                    jsonResponse.ResponseType = "Success";
                    jsonResponse.Message = "CMS Page Detail Saved Successfully.";
                }
                else
                {
                    jsonResponse.ResponseType = "Error";
                    jsonResponse.Message = "Sorry! CMS Page Detail Is Not Saved.";
                }
            }
            else
            {
                jsonResponse.ResponseType = "Error";
                jsonResponse.Message = "Please Insert All Fields.";
            }
            return Ok(jsonResponse);
        }
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, CmsPageDto objCmsPage)
        {
            ResponseModel jsonResponse = new ResponseModel();
            // Only the route id is checked before the update is attempted; an empty id gives the
            // "Data is Not Found." reply with HTTP 200.
            if (!string.IsNullOrEmpty(id))
            {
                var model = _cmsPageService.UpdateCmsPage(id, objCmsPage);
                if (model != null && !string.IsNullOrEmpty(model._id))
                {
                    jsonResponse._id = model._id;
                    jsonResponse.ResponseType = "Success";
                    jsonResponse.Message = "CMS Page Detail Updated Successfully.";
                }
                else
                {
                    jsonResponse.ResponseType = "Error";
                    jsonResponse.Message = "Sorry! CMS Page Detail Is Not Updated.";
                }
            }
            else
            {
                jsonResponse.ResponseType = "Error";
                jsonResponse.Message = "Data is Not Found.";
            }
            return Ok(jsonResponse);
        }

        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // Returns the service's delete result as is, without the ResponseModel wrapping that
            // Create and Update use.
            var model = _cmsPageService.DeleteCmsPage(id);
            return Ok(model);
        }


    }
}
