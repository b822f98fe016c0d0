/*
 * Exposes authenticated endpoints for external-link records, scoping reads and deletes to the
 * tenant sent in the userCompanyID header. Besides lookup by id, a link can be fetched by article
 * segment id. Create passes the DTO straight to ExternalLinkService and returns the entity it
 * produces, while Update first maps the DTO to an ExternalLink through AutoMapper.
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
using Microsoft.AspNetCore.Http;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/ExternalLink")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [ApiController]
    public class ExternalLinkController : ControllerBase
    {
        private readonly ExternalLinkService _externalLinkService;

        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public ExternalLinkController(ExternalLinkService externalLinkService, IHostingEnvironment environment, IMapper mapper)
        {
            _externalLinkService = externalLinkService;
            _environment = environment;
            _mapper = mapper;
        }

        [HttpGet]
        public IActionResult Get()
        {
            // A missing header yields 404 rather than an unfiltered list.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<ExternalLink> objExternalLink = _externalLinkService.GetAllExternalLink(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objExternalLink);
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
                // An unknown id still answers 200 with the service's result; only a missing header
                // produces 404.
                ExternalLink objExternalLink = _externalLinkService.GetExternalLinkByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objExternalLink);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("ByArticleSegmentID")]
        [HttpGet]
        public IActionResult GetByArticleSegmentID(string articleSegmentId)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The lookup is typed to return a single ExternalLink per segment and is filtered
                // by the tenant header as well.
                ExternalLink objExternalLink = _externalLinkService.GetExternalLinkByArticleSegmentID(articleSegmentId, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objExternalLink);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(ExternalLinkDto objExternalLink)
        {
            // Unlike Update, creation hands the DTO to the service unmapped and does not read the
            // tenant header.
            if (objExternalLink != null)
            {
                ExternalLink ExternalLink = _externalLinkService.CreateExternalLink(objExternalLink);
                return Ok(ExternalLink);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, ExternalLinkDto objExternalLink)
        {
            ResponseModel response = new ResponseModel();
            // The query id must be non-empty and equal the DTO's _id; a mismatch answers 200 with
            // only Message set.
            if (id == objExternalLink._id && !string.IsNullOrEmpty(id))
            {
                ExternalLink ExternalLink = _mapper.Map<ExternalLink>(objExternalLink);
                string res = _externalLinkService.UpdateExternalLink(ExternalLink);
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
                    var DeleteImg = _externalLinkService.DeleteExternalLink(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(DeleteImg);
                }
            }
            return NotFound();
        }
    }
}
