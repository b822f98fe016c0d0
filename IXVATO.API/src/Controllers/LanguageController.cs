/*
 * Provides read, create, update and delete endpoints for languages, each forwarding to
 * LanguageService. Reads, get-by-id and delete are scoped by the userCompanyID header. Create and
 * update map the incoming DTO to the Language entity with AutoMapper, then return the service's
 * string response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Services;
using IXVATO.API.Entities;
using Microsoft.AspNetCore.Authorization;
using AutoMapper;
using IXVATO.API.Models;

namespace IXVATO.API.Controllers;

[EnableCors("AllowOrigin")]
[Route("api/[controller]")]
[Authorize]
[ApiController]
public class LanguageController : ControllerBase
{
    private readonly LanguageService _languageService;
    private IHostingEnvironment _environment;
    private readonly IMapper _mapper;

    public LanguageController(LanguageService languageService, IHostingEnvironment environment, IMapper mapper)
    {
        _languageService = languageService;
        _environment = environment;
        _mapper = mapper;
    }

    [HttpGet]
    public IActionResult Get()
    {
        // Without the userCompanyID header the list is not fetched and 404 is returned.
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            List<Language> lstLanguage = _languageService.GetAllLanguage(Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(lstLanguage);
        }
        else { return NotFound(); }
        
    }

    [Route("ById")]
    [HttpGet]
    public IActionResult GetByID(string id)
    {
        
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            // A null result from the service is still returned with 200.
            Language objLanguage = _languageService.GetLanguageByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(objLanguage);
        }
        else { return NotFound(); }
    }
    [Route("Create")]
    [HttpPost]
    public IActionResult Post([FromBody] LanguageDto objLanguage)
    {
        if (objLanguage != null)
        {
            // The service takes the mapped entity, not the DTO, and its string result is the whole
            // response body.
            Language language = _mapper.Map<Language>(objLanguage);
            string response = _languageService.CreateLanguage(language);
            return Ok(response);
        }
        return NotFound();
    }

    [Route("Update")]
    [HttpPut]
    public IActionResult Put(string id, [FromBody] LanguageDto objLanguage)
    {
        ResponseModel res = new ResponseModel();
        // The route id must be non-empty and match the body's _id; otherwise a 200 carrying a "not
        // found" message is sent.
        if (id == objLanguage._id && !string.IsNullOrEmpty(id))
        {
            Language language = _mapper.Map<Language>(objLanguage);
            string responseI = _languageService.UpdateLanguage(language);
            return Ok(responseI);
        }
        else { res.Message = "Data is Not Found."; }
        return Ok(res);
    }


    [Route("Delete")]
    [HttpDelete]
    public IActionResult Delete(string id)
    {
        // Both an empty id and a missing company header lead to the shared 404 below.
        if (!string.IsNullOrEmpty(id))
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool ret = _languageService.DeleteLanguage(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(ret);
            }
        }
        return NotFound();
    }
}
