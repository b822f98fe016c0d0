/*
 * Exposes authenticated endpoints for error-log records: reads and deletes are filtered by the
 * tenant in the userCompanyID header, and writes are mapped from ErrorLogDto to ErrorLog through
 * AutoMapper. Each action returns the ErrorLogService result directly.
 */
using IXVATO.API.Models;
using IXVATO.API.Entities;
using IXVATO.API.Services;
using System.Collections.Generic;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using AutoMapper;
using System;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/ErrorLog")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [ApiController]
    public class ErrorLogController : ControllerBase
    {
        private readonly ErrorLogService _errorLogService;

        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public ErrorLogController(ErrorLogService errorLogService, IHostingEnvironment environment, IMapper mapper)
        {
            _errorLogService = errorLogService;
            _environment = environment;
            _mapper = mapper;
        }

        [HttpGet]
        public IActionResult Get()
        {
            // Without the header, the caller gets 404 instead of an unfiltered list; the header
            // value is passed as the tenant filter.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<ErrorLog> objErrorLog = _errorLogService.GetAllErrorLog(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objErrorLog);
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
                // An unknown id still answers 200 with whatever the service gives back; only a
                // missing header produces 404.
                ErrorLog objErrorLog = _errorLogService.GetErrorLogByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objErrorLog);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(ErrorLogDto objErrorLog)
        {
            // Creation does not read the tenant header; the stored record holds whatever the
            // mapper copies from the DTO, and the service's string result is returned.
            if (objErrorLog != null)
            {
                ErrorLog ErrorLog = _mapper.Map<ErrorLog>(objErrorLog);
                string res = _errorLogService.CreateErrorLog(ErrorLog);
                return Ok(res);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, ErrorLogDto objErrorLog)
        {
            ResponseModel response = new ResponseModel();
            // The query id must be non-empty and equal the DTO's _id; a mismatch answers 200 with
            // only Message set, not 404.
            if (id == objErrorLog._id && !string.IsNullOrEmpty(id))
            {
                ErrorLog ErrorLog = _mapper.Map<ErrorLog>(objErrorLog);
                string res = _errorLogService.UpdateErrorLog(ErrorLog);
                return Ok(res);
            }
            else
            {
                response.Message = "Data is Not Found.";
            }
            return Ok(response);
        }

        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // Both a non-empty id and the tenant header are required; if either is missing, the
            // answer is 404.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var DeleteImg = _errorLogService.DeleteErrorLog(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(DeleteImg);
                }
            }
            return NotFound();
        }
    }
}
