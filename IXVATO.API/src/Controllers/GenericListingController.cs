/*
 * Exposes HTTP endpoints for generic listing records and currency lists, and passes each call to
 * GenericListingService. Company-scoped endpoints read the caller's company from the userCompanyID
 * request header and return 404 when it is missing. Create and update results come straight from
 * the service. The dropdown, repeat-option and currency endpoints take no header and carry no
 * [Authorize], so they are served without a signed-in user.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Services;
using IXVATO.API.Entities;
using AutoMapper;
using IXVATO.API.Models;
using Swashbuckle.AspNetCore.SwaggerUI;

namespace IXVATO.API.Controllers;

/// <summary>
/// The class has no [Authorize], so only actions marked with it need an authenticated caller; route
/// segments are added to api/GenericListing.
/// </summary>
[EnableCors("AllowOrigin")]
[Route("api/[controller]")]
[ApiController]
public class GenericListingController : ControllerBase
{
    private readonly GenericListingService _genericListingService;
    private IHostingEnvironment _environment;
    private readonly IMapper _mapper;

    public GenericListingController(GenericListingService genericListingService, IHostingEnvironment environment, IMapper mapper)
    {
        _genericListingService = genericListingService;
        _environment = environment;
        _mapper = mapper;
    }

    [Authorize]
    [HttpGet]
    public IActionResult Get(string categoryName)
    {
        // The userCompanyID header is the only source of the tenant here; if it is absent the call
        // returns 404, not 400 or 401.
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            List<GenericListing> lstGenericListing = _genericListingService.GetAllGenericListing(categoryName, Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(lstGenericListing);
        }
        else { return NotFound(); }
    }

    [Route("SearchPagination")]
    [Authorize]
    [HttpGet]
    public IActionResult GetSearchPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string genericName, string owner)
    {
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            // Sorting, direction and paging values are passed through unchanged, so any checks on
            // pageNo, pageSize or the column name happen in the service.
            GenericListingSearchPaginationModel objGenericListing = _genericListingService.GenericListingSearchAndPagination(sortingColumnName, ascDesc, pageNo, pageSize, genericName, owner, Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(objGenericListing);
        }
        else { return NotFound(); }
    }

    /// <summary>
    /// Takes no company header, so the list depends only on categoryName.
    /// </summary>
    [Route("DropdownList")]
    [HttpGet]
    public IActionResult GetDropdownList(string categoryName)
    {
        List<SelectListItemModel> lstGenericListing = _genericListingService.GetAllGenericListingDDL(categoryName);
        return Ok(lstGenericListing);
    }

    [Route("GetAllRepeatOptionType")]
    [HttpGet]
    public IActionResult GetRepeatOptionType(string categoryName)
    {
        // Like the dropdown endpoint, this takes no company header and needs no authentication.
        List<GenericListing> lstGenericListing = _genericListingService.GetAllRepeatOptionType(categoryName);
        return Ok(lstGenericListing);
    }

    [Route("ById")]
    [Authorize]
    [HttpGet]
    public IActionResult GetByID(string id)
    {
        
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            // The id is forwarded as given, together with the header company, and whatever the
            // service returns, including null, is sent back with 200.
            GenericListing objGenericListing = _genericListingService.GetGenericListingByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(objGenericListing);
        }
        else { return NotFound(); }
    }
    [Route("Create")]
    [Authorize]
    [HttpPost]
    public IActionResult Post([FromBody] GenericListingDto objGenericListing)
    {
        // The DTO goes to the service unmapped, whereas Update first maps it to the entity with
        // AutoMapper.
        if (objGenericListing != null)
        {
            GenericListing newGenericListing = _genericListingService.CreateGenericListing(objGenericListing);
            return Ok(newGenericListing);
        }
        return NotFound();
    }

    [Route("Update")]
    [Authorize]
    [HttpPut]
    public IActionResult Put(string id, [FromBody] GenericListingDto objGenericListing)
    {
        ResponseModel res = new ResponseModel();
        // The route id must be non-empty and equal the body's _id; for example id "a1" with body
        // _id "a2" skips the update.
        if (id == objGenericListing._id && !string.IsNullOrEmpty(id))
        {
            GenericListing genericListing = _mapper.Map<GenericListing>(objGenericListing);
            // The service's string result is returned with 200 as is.
            string responseI = _genericListingService.UpdateGenericListing(genericListing);
            return Ok(responseI);
        }
        else { res.Message = "Data is Not Found."; }
        // A mismatched id also returns 200, carrying a ResponseModel whose Message says the data
        // was not found.
        return Ok(res);
    }


    [Route("Delete")]
    [Authorize]
    [HttpDelete]
    public IActionResult Delete(string id)
    {
        // An empty id or a missing company header both fall through to the single 404 below.
        if (!string.IsNullOrEmpty(id))
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool ret = _genericListingService.DeleteGenericListing(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(ret);
            }

        }
        return NotFound();
    }

    [Route("GetAllCurrencyList")]
    [HttpGet]
    public IActionResult GetAllCurrencyList(string categoryName)
    {
        // Returns GenericListingDto items, not CurrencyDto, filtered only by categoryName.
        List<GenericListingDto> lstGenericListing = _genericListingService.GetAllCurrencyList(categoryName);
        return Ok(lstGenericListing);
    }

    [Route("GetAdminAllCurrencyList")]
    [HttpGet]
    public IActionResult GetAdminAllCurrencyList()
    {
        List<CurrencyDto> lstGenericListing = _genericListingService.GetAdminAllCurrencyList();
        return Ok(lstGenericListing);
    }

    [Route("GetAllCurrencyDropDownList")]
    [HttpGet]
    public IActionResult GetAllCurrencyDropDownList()
    {
        List<CurrencyDto> lstGenericListing = _genericListingService.GetAllCurrencyDropDownList();
        return Ok(lstGenericListing);
    }

    [Route("GetPackageCurrencyList")]
    [HttpGet]
    public IActionResult GetPackageCurrencyList()
    {
        // Calls the same service method as GetAdminAllCurrencyList, so both routes return the same
        // list.
        List<CurrencyDto> lstGenericListing = _genericListingService.GetAdminAllCurrencyList();
        return Ok(lstGenericListing);
    }
}
