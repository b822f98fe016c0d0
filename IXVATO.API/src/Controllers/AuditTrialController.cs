/*
 * Provides authorized create, read, update and delete endpoints for audit trail records under
 * api/AuditTrial, delegating each one to AuditTrialService. Listing, lookup by id and deletion
 * need the userCompanyID header and pass its value to the service, returning NotFound without it.
 * Create and update map an AuditTrialDto to Entities.AuditTrial through AutoMapper. When an update
 * is refused, the action answers 200 with a message, as the attribute controllers do.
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
    [Route("api/AuditTrial")]
    [Authorize]
    [ApiController]
    public class AuditTrialController : ControllerBase
    {
        private readonly AuditTrialService _auditTrialService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        public AuditTrialController(AuditTrialService auditTrialService, IHostingEnvironment environment, IMapper mapper)
        {
            _auditTrialService = auditTrialService;
            _environment = environment;
            _mapper = mapper;
        }
        [HttpGet]
        public IActionResult Get()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var attributes = _auditTrialService.GetAllAuditTrial(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(attributes);
            }

            return NotFound();
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var attribute = _auditTrialService.GetAuditTrialByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(attribute);
            }

            return NotFound();
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(AuditTrialDto objAuditTrial)
        {
            if (objAuditTrial != null)
            {
                var attribute = _mapper.Map<Entities.AuditTrial>(objAuditTrial);
                var attributes = _auditTrialService.CreateAuditTrial(attribute);
                return Ok(attributes);
            }

            return NotFound();
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, AuditTrialDto objAuditTrial)
        {
            ResponseModel responseModel = new ResponseModel();
            // Rejects the update when the route id is empty or differs from the body _id,
            // answering 200 with "Data is Not Found." instead of an error status.
            if (id == objAuditTrial._id && !string.IsNullOrEmpty(id))
            {
                var attribute = _mapper.Map<Entities.AuditTrial>(objAuditTrial);
                var attributes = _auditTrialService.UpdateAuditTrial(attribute);
                return Ok(attributes);
            }
            responseModel.Message = "Data is Not Found.";
            return Ok(responseModel);
        }

        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // The id check runs before the header check, and failing either one returns NotFound.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var attribute = _auditTrialService.DeleteAuditTrial(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(attribute);
                }
            }

            return NotFound();
        }
    }
}
