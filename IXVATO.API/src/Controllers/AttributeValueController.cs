/*
 * Exposes HTTP endpoints for attribute values under api/AttributeValue. Each action turns a
 * request into one call on AttributeValueService and wraps the result in Ok. Reads and deletes are
 * scoped by a userCompanyID request header and answer NotFound when that header is absent. Create
 * and update take an AttributeValueDto, map it to the entity with AutoMapper and pass it on. The
 * AppByAttributeID route lists values with no company scope.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/AttributeValue")]
    [Authorize]
    [ApiController]
    public class AttributeValueController : ControllerBase
    {
        private readonly AttributeValueService _attributeValueService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        public AttributeValueController(AttributeValueService attributeValueService, IHostingEnvironment environment, IMapper mapper)
        {
            _attributeValueService = attributeValueService;
            _environment = environment;
            _mapper = mapper;
        }
        /// <summary>
        /// The header's presence gates the call, not its content, so a present but empty header
        /// still passes Count &gt; 0. If several userCompanyID values are sent, Convert.ToString
        /// joins them with commas: "a" and "b" become "a,b".
        /// </summary>
        [HttpGet]
        public IActionResult Get(string attributeID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var attributes = _attributeValueService.GetAllAttributeValue(attributeID, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(attributes);
            }

            return NotFound();
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id, string attributeID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var attribute = _attributeValueService.GetAttributeValueByID(id, attributeID, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(attribute);
            }

            return NotFound();
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(AttributeValueDto objAttributeValue)
        {
            if (objAttributeValue != null)
            {
                var attribute = _mapper.Map<Entities.AttributeValue>(objAttributeValue);
               
                var attributes = _attributeValueService.CreateAttributeValue(attribute);
                return Ok(attributes);
            }

            return NotFound();
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, AttributeValueDto objAttributeValue)
        {
            ResponseModel responseModel = new ResponseModel();
            // The route id must equal the body's _id and be non-empty. A mismatch returns 200 with
            // a ResponseModel message rather than NotFound, so callers must inspect the body to
            // detect a refused update.
            if (id == objAttributeValue._id && !string.IsNullOrEmpty(id))
            {
                var attribute = _mapper.Map<Entities.AttributeValue>(objAttributeValue);
                var attributes = _attributeValueService.UpdateAttributeValue(attribute);
                return Ok(attributes);
            }
            responseModel.Message = "Data is Not Found."; 
            return Ok(responseModel);
        }

        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // Both a non-empty id and the company header are required, and missing either one
            // falls through to NotFound.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var attribute = _attributeValueService.DeleteAttributeValue(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(attribute);
                }
            }

            return NotFound();
        }

        [Route("AppByAttributeID")]
        [HttpGet]
        public IActionResult AppGetByAppByAttributeID(string attributeID)
        {
            var attributes = _attributeValueService.AppGetAllAttributeValueWithOutUserCompanyId(attributeID);
            return Ok(attributes);
        }
    }
}
