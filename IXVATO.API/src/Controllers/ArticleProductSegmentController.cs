/*
 * Exposes HTTP endpoints for article product segments, with each action forwarding its inputs to
 * ArticleProductSegmentService and wrapping the result in Ok. Most actions read the company from
 * the userCompanyID request header and pass it to the service with the ids from the query, and
 * answer 404 when that header is absent. Create and UpdateDescription take only a body, skip the
 * header check and return 404 only for a null body. The two Update actions compare the route id
 * with the body's _id and report a mismatch as a 200 message rather than a 404.
 */
using AutoMapper;
using MongoDB.Bson;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Every action needs an authorized caller and is open to cross-origin calls under the
    /// "AllowOrigin" CORS policy.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/ArticleProductSegment")]
    [Authorize]
    [ApiController]
    public class ArticleProductSegmentController : ControllerBase
    {
        /// <summary>
        /// Does all of the segment data work, and each action makes exactly one call on it.
        /// </summary>
        private readonly ArticleProductSegmentService _articleProductSegmentService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public ArticleProductSegmentController(ArticleProductSegmentService articleProductSegmentService, IHostingEnvironment environment, IMapper mapper)
        {
            _articleProductSegmentService = articleProductSegmentService;
            _environment = environment;
            _mapper = mapper;
        }

        [HttpGet]
        public IActionResult Get(string articleProductID)
        {
            // A header count of zero means the client sent no userCompanyID, so the service is
            // never reached and the caller gets 404.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Convert.ToString on the header's StringValues joins repeated header values with
                // commas, so the service receives a single string.
                List<Entities.ArticleProductSegment> objArticleProductSegmentList = this._articleProductSegmentService.GetAllArticleProductSegment(articleProductID, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objArticleProductSegmentList);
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
                Entities.ArticleProductSegment objArticleProductSegmentList = this._articleProductSegmentService.GetArticleProductSegmentByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objArticleProductSegmentList);
            }
            else
            {
                return NotFound();
            }
        }

        /// <summary>
        /// Takes the segment id under the query name segmentid, not id, and hands back the single
        /// entity the service returns.
        /// </summary>
        [Route("SegmentFileById")]
        [HttpGet]
        public IActionResult GetSegmentFileByID(string segmentid)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                Entities.ArticleProductSegment objArticleProductSegmentList = this._articleProductSegmentService.GetAllSegmentFileByID(segmentid, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objArticleProductSegmentList);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("CheckSegment")]
        [HttpGet]
        public IActionResult CheckSegmentName(string id, string segmentName)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Returns the service's Boolean as is, so the meaning of true or false for this
                // name check comes from the service.
                Boolean result = this._articleProductSegmentService.CheckArticleProductSegmentName(id, segmentName, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(result);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(ArticleProductSegmentDto objArticleProductSegment)
        {
            // Only a null DTO is rejected here, and the body goes to the service without the
            // company header.
            if (objArticleProductSegment != null)
            {
                Entities.ArticleProductSegment objModel = this._articleProductSegmentService.CreateArticleProductSegment(objArticleProductSegment);
                return Ok(objModel);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("GenerateDefault")]
        [HttpPost]
        public IActionResult GenerateDefault(String articleId, List<String> titleList)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Passes the article id, the title list and the company to the service, then
                // returns the list of segments it builds.
                List<Entities.ArticleProductSegment> temp = this._articleProductSegmentService.GenerateDefaultSegments(articleId, titleList, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(temp);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("WebGenerateDefault")]
        [HttpPost]
        public IActionResult WebGenerateDefault(String articleId, List<String> titleList)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Same inputs and checks as GenerateDefault, but the call goes to the service's
                // web variant instead.
                List<Entities.ArticleProductSegment> temp = this._articleProductSegmentService.WebGenerateDefaultSegments(articleId, titleList, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(temp);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, ArticleProductSegmentDto objArticleProductSegment)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // Both conditions must hold. For example, id "a1" with body _id "a1" updates, while
            // "a1" with "b2", or an empty id, falls to the message branch.
            if (id == objArticleProductSegment._id && !string.IsNullOrEmpty(id))
            {
                // The DTO is mapped to the entity with AutoMapper before the update, unlike
                // PutName, which passes the DTO straight to the service.
                Entities.ArticleProductSegment model = _mapper.Map<Entities.ArticleProductSegment>(objArticleProductSegment);
                Entities.ArticleProductSegment objModel = this._articleProductSegmentService.UpdateArticleProductSegment(model);
                return Ok(objModel);
            }
            else
            {
                // A mismatch still returns 200, so clients must inspect Message rather than the
                // status code.
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }

        [Route("UpdateName")]
        [HttpPut]
        public IActionResult PutName(string id, ArticleProductSegmentDto objArticleProductSegment)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProductSegment._id && !string.IsNullOrEmpty(id))
            {
                // Uses the same id and _id match rule as Put, but sends the DTO itself to the
                // service's name-only update.
                Entities.ArticleProductSegment objModel = this._articleProductSegmentService.UpdateArticleProductSegmentName(objArticleProductSegment);
                return Ok(objModel);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }

        [Route("UpdateDescription")]
        [HttpPost]
        public IActionResult PutDescription(ArticleProductSegmentDto objArticleProductSegment)
        {
            // Although this route is named for an update, it accepts POST, and, as with Create,
            // only a null body is refused.
            if (objArticleProductSegment != null)
            {
                Entities.ArticleProductSegment objModel = this._articleProductSegmentService.UpdateArticleProductSegmentDescription(objArticleProductSegment);
                return Ok(objModel);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("UpdatePublish")]
        [HttpGet]
        public IActionResult UpdateDisplaySetting(string id, string type, bool isPublish)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Takes the segment id, company, type and publish flag from a GET query and
                // returns the service's Boolean result.
                Boolean objModel = this._articleProductSegmentService.UpdateDisplaySetting(id, Convert.ToString(Request.Headers["userCompanyID"]), type, isPublish);
                return Ok(objModel);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Delete")]
        [HttpDelete]
        public async Task<IActionResult> Delete(string id)
        {
            // Checks the id before the header, so a missing id or a missing company header both
            // reach the single NotFound at the end.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    // Awaits the asynchronous delete and returns its Boolean result.
                    Boolean objModel = await this._articleProductSegmentService.DeleteArticleProductSegment(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(objModel);
                }
            }
            return NotFound();
        }
    }
}
