/*
 * Serves attribute value mappings under api/AttributeValueMap through AttributeValueMapService,
 * with FileUploadService supplying image paths and AutoMapper converting between DTOs and
 * entities. Most actions scope reads, deletes and publish changes by the userCompanyID header and
 * return NotFound when it is missing. Two lookup actions bypass that scope. Export turns the
 * service's variation data into a downloadable CSV after dropping ids that the caller's company
 * cannot read. Refused updates report through a ResponseModel message with a 200 status.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System.Text;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Authorize is applied per action rather than on the class, so each new action needs its own
    /// attribute to require it.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/AttributeValueMap")]
    [ApiController]
    public class AttributeValueMapController : ControllerBase
    {
        private readonly AttributeValueMapService _attributeValueMapService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private readonly FileUploadService _fileUploadService;
        public AttributeValueMapController(AttributeValueMapService attributeValueMapService, IHostingEnvironment environment, IMapper mapper, FileUploadService fileUploadService)
        {
            _attributeValueMapService = attributeValueMapService;
            _environment = environment;
            _mapper = mapper;
            _fileUploadService = fileUploadService;
        }
        [Authorize]
        [HttpGet]
        public IActionResult Get(string articleProductID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var attributes = _attributeValueMapService.GetAllAttributeValueMapping(articleProductID, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(attributes);
            }

            return NotFound();
        }

        [Authorize]
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var attribute = _attributeValueMapService.GetAttributeValueMappingByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(attribute);
            }

            return NotFound();
        }

        [Route("ByIdwithoutUserid")]
        [HttpGet]
        public IActionResult ByIdwithoutUserid(string id)
        {
                var attribute = _attributeValueMapService.GetAttributeValueMappingBywithoutUserCompanyID(id);

            if (attribute != null)
            {
                var responseModel = _mapper.Map<AttributeValueMappingDto>(attribute);
                if (responseModel != null)
                {
                    var files = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(responseModel._id, "AttributeValueMappImage");
                    if (files.Count > 0)
                    {
                        responseModel.AttributeImagePath = files[0].FilePath;
                    }
                }

                return Ok(responseModel);
            }

            return NotFound();
        }

        [Authorize]
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(AttributeValueMappingDto objAttributeValueMapp)
        {
            if (objAttributeValueMapp != null)
            {
                var attribute = _mapper.Map<Entities.AttributeValueMapping>(objAttributeValueMapp);
                var attributes = _attributeValueMapService.CreateAttributeValueMapping(attribute);
                return Ok(attributes);
            }

            return NotFound();
        }

        [Authorize]
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, AttributeValueMappingDto objAttributeValueMapping)
        {
            ResponseModel responseModel = new ResponseModel();
            // The route id must match the body _id and be non-empty; otherwise the action answers
            // 200 with a message.
            if (id == objAttributeValueMapping._id && !string.IsNullOrEmpty(id))
            {
                var attribute = _mapper.Map<Entities.AttributeValueMapping>(objAttributeValueMapping);
                var attributes = _attributeValueMapService.UpdateAttributeValueMapping(attribute);
                return Ok(attributes);
            }
            responseModel.Message = "Data is Not Found.";
            return Ok(responseModel);
        }

        [Authorize]
        [Route("UpdateValueMapp")]
        [HttpPut]
        public IActionResult PutValueMapp(string id, AttributeValueMappingDto objAttributeValueMapping)
        {
            ResponseModel responseModel = new ResponseModel();
            if (id == objAttributeValueMapping._id && !string.IsNullOrEmpty(id))
            {
                // Unlike Update, this passes the DTO itself to UpdateProductAttributeValueMapping
                // with no AutoMapper step, so that service method works directly on DTO fields.
                var attributes = _attributeValueMapService.UpdateProductAttributeValueMapping(objAttributeValueMapping);
                return Ok(attributes);
            }
            responseModel.Message = "Data is Not Found.";
            return Ok(responseModel);
        }

        [Authorize]
        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // Requires both a non-empty id and the company header; otherwise it returns NotFound.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var attribute = _attributeValueMapService.DeleteAttributeValueMapping(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(attribute);
                }
            }

            return NotFound();
        }

        [Authorize]
        [Route("Export")]
        [HttpPost]
        public IActionResult Export(List<string> id)
        {
            try
            {
                string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                // Keeps only ids whose mapping is found for the caller's company, so ids from
                // other companies are dropped silently. A null list stays null through the ?. call
                // and is handed to the service as is.
                id = id?.FindAll(item => _attributeValueMapService.GetAttributeValueMappingByID(item, userCompanyID) != null);
                var attribute = _attributeValueMapService.ProductVariationsCSVFile(id);
                // With no headings, nothing is written and the action falls through to NotFound.
                // Any exception raised while filtering or building the file also ends in NotFound.
                if (attribute != null && attribute.HeadingList != null && attribute.HeadingList.Count > 0)
                {
                    // Headings and each row's cells are joined with a comma and a space: headings
                    // Name and Size give the line "Name, Size". Cell values are written as is,
                    // without quoting.
                    string firsrLine = string.Join(", ", attribute.HeadingList);
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(firsrLine);
                    foreach (var items in attribute.ResultList1)
                    {
                        string newresult = string.Join(", ", items.ResultList);
                        sb.AppendLine($"{newresult}");
                    }
                    String fileName = "ArticleVariationList.csv";

                    // The CSV text is encoded as UTF-8 and returned as a file download named
                    // ArticleVariationList.csv.
                    return File(Encoding.UTF8.GetBytes(sb.ToString()), "text/csv", fileName);
                }
            }
            catch (Exception)
            {
                return NotFound();
            }

            return NotFound();
        }

        [Authorize]
        [Route("UpdateIsPublish")]
        [HttpGet]
        public IActionResult UpdateIsPublish(string id, bool isPublish)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var attributes = _attributeValueMapService.UpdateVariantisPublish(id, Convert.ToString(Request.Headers["userCompanyID"]), isPublish);
                return Ok(attributes);
            }

            return NotFound();
        }

        [Authorize]
        [Route("AppByIdWithOutUserID")]
        [HttpGet]
        public IActionResult AppGetByIdWithOutUserID(string id)
        {
            // Returns whatever the unscoped lookup gives, including null, through Ok rather than
            // NotFound, in contrast to ByIdwithoutUserid. It also skips the image path lookup.
            var attribute = _attributeValueMapService.GetAttributeValueMappingBywithoutUserCompanyID(id);

            
                return Ok(attribute);
            
        }
    }
}
