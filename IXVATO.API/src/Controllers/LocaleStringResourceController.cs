/*
 * Manages locale string resources through LocaleStringResourceService, using the same pattern as
 * the other tenant-scoped controllers. Listing, lookup by id and deletion pass the company id from
 * the userCompanyID header, and return 404 when that header is missing. Create and update map the
 * DTO to the LocaleStringResource entity with AutoMapper and return the service's string result.
 * Neither of them reads the header.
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
public class LocaleStringResourceController : ControllerBase
{
    private readonly LocaleStringResourceService _localeStringResourceService;
    private IHostingEnvironment _environment;
    private readonly IMapper _mapper;

    public LocaleStringResourceController(LocaleStringResourceService localeStringResourceService, IHostingEnvironment environment, IMapper mapper)
    {
        _localeStringResourceService = localeStringResourceService;
        _environment = environment;
        _mapper = mapper;
    }

    [HttpGet]
    public IActionResult Get()
    {
        // The header is required only to scope the query; its value is passed on as a string
        // without further checks.
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            List<LocaleStringResource> lstLocaleStringResource = _localeStringResourceService.GetAllLocaleStringResource(Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(lstLocaleStringResource);
        }
        else { return NotFound(); }
    }

    [Route("ById")]
    [HttpGet]
    public IActionResult GetByID(string id)
    {
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            // The service result is returned with 200 even when it is null.
            LocaleStringResource objLocaleStringResource = _localeStringResourceService.GetLocaleStringResourceByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(objLocaleStringResource);
        }
        else { return NotFound(); }
    }
    [Route("Create")]
    [HttpPost]
    public IActionResult Post([FromBody] LocaleStringResourceDto objLocaleStringResource)
    {
        if (objLocaleStringResource != null)
        {
            // The DTO is mapped to the entity first, so any field the AutoMapper profile leaves
            // out does not reach the service.
            LocaleStringResource objLocale = _mapper.Map<LocaleStringResource>(objLocaleStringResource);
            string response = _localeStringResourceService.CreateLocaleStringResource(objLocale);
            return Ok(response);
        }
        return NotFound();
    }

    [Route("Update")]
    [HttpPut]
    public IActionResult Put(string id, [FromBody] LocaleStringResourceDto objLocaleStringResource)
    {
        ResponseModel res = new ResponseModel();
        // Both conditions must hold: a non-empty id and an equal _id in the body.
        if (id == objLocaleStringResource._id && !string.IsNullOrEmpty(id))
        {
            LocaleStringResource localeStringResource = _mapper.Map<LocaleStringResource>(objLocaleStringResource);
            string responseI = _localeStringResourceService.UpdateLocaleStringResource(localeStringResource);
            // The service's string result is the response body.
            return Ok(responseI);
        }
        else { res.Message = "Data is Not Found."; }
        // An id mismatch still answers 200, with a ResponseModel that carries the "not found"
        // message.
        return Ok(res);
    }


    [Route("Delete")]
    [HttpDelete]
    public IActionResult Delete(string id)
    {
        // Deletion needs both a non-empty id and the company header; otherwise 404.
        if (!string.IsNullOrEmpty(id))
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool ret = _localeStringResourceService.DeleteLocaleStringResource(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(ret);
            }
        }
        return NotFound();
    }
}
