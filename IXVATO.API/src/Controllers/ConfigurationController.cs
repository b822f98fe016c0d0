/*
 * Exposes configuration records scoped by a userCompanyID request header. Reads and Delete pass
 * that header's value with the id to ConfigurationService and return 404 when the header is
 * absent. Create and Update map the ConfigurationDto to the Configuration entity with AutoMapper,
 * hand it to the service and return the service result directly.
 */
using System;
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
    [EnableCors("AllowOrigin")]
    [Route("api/Configuration")]
    [Authorize]
    [ApiController]
    public class ConfigurationController : ControllerBase
    {
        private readonly ConfigurationService _configurationService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        public ConfigurationController(ConfigurationService configurationService,
            IHostingEnvironment environment,
            IMapper mapper)
        {
            _configurationService = configurationService;
            _environment = environment;
            _mapper = mapper;

        }
        [HttpGet]
        public IActionResult Get()
        {
            // Count is 0 only when the header is missing; a header sent with an empty value still
            // counts. When several values are sent, Convert.ToString joins them with commas.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var configuration = _configurationService.GetAllConfiguration(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(configuration);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var configuration = _configurationService.GetConfigurationByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(configuration);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(ConfigurationDto objConfiguration)
        {
            if (objConfiguration != null)
            {
                // The entity comes from the AutoMapper profile; Create does not read the
                // userCompanyID header.
                var configurationData = _mapper.Map<Configuration>(objConfiguration);
                var CreateConfiguration = _configurationService.CreateConfiguration(configurationData);
                return Ok(CreateConfiguration);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, ConfigurationDto objConfiguration)
        {
            ResponseModel jsonResponse = new ResponseModel();
            // The route id must equal the body's _id and be non-empty; a mismatch returns HTTP 200
            // with "Data is Not Found." rather than 404. [ApiController] rejects a missing body
            // with 400 first, so objConfiguration is non-null here.
            if (id == objConfiguration._id && !string.IsNullOrEmpty(id))
            {
                var configurationData = _mapper.Map<Configuration>(objConfiguration);
                var UpdateConfiguration = _configurationService.UpdateConfiguration(configurationData);
                return Ok(UpdateConfiguration);
            }
            else
            {
                jsonResponse.Message = "Data is Not Found.";
                return Ok(jsonResponse);
            }
        }
        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // Both the id and the header are required; if either is missing, the result is 404.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var UserColors = _configurationService.DeleteConfiguration(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(UserColors);
                }
                else
                {
                    return NotFound();
                }
            }
            else
            {
                return NotFound();
            }
        }
    }
}
