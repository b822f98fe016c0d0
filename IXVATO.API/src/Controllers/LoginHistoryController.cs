/*
 * Handles login history records through LoginHistoryService. Unlike the other controllers here, no
 * action reads the userCompanyID header, so reads and deletes are not limited to a company. Create
 * and update map the DTO to the entity with AutoMapper and return the entity the service hands
 * back.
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
public class LoginHistoryController : ControllerBase
{
    private readonly LoginHistoryService _loginHistoryService;
    private IHostingEnvironment _environment;
    private readonly IMapper _mapper;

    public LoginHistoryController(LoginHistoryService loginHistoryService, IHostingEnvironment environment, IMapper mapper)
    {
        _loginHistoryService = loginHistoryService;
        _environment = environment;
        _mapper = mapper;
    }

    [HttpGet]
    public IActionResult Get()
    {
        
        // Returns every login history record, with no company filter.
        List<LoginHistory> lstLoginHistory = _loginHistoryService.GetAllLoginHistory();
        return Ok(lstLoginHistory);
    }

    [Route("ById")]
    [HttpGet]
    public IActionResult GetByID(string id)
    {
        
        // The id is forwarded unchecked, and the service result is returned with 200 even when it
        // is null.
        LoginHistory objLoginHistory = _loginHistoryService.GetLoginHistoryByID(id);
        return Ok(objLoginHistory);
    }
    [Route("Create")]
    [HttpPost]
    public IActionResult Post([FromBody] LoginHistoryDto objLoginHistory)
    {
        if (objLoginHistory != null)
        {
            // Mapped before saving; the service's returned entity is sent back.
            LoginHistory history = _mapper.Map<LoginHistory>(objLoginHistory);
            LoginHistory newLoginHistory = _loginHistoryService.CreateLoginHistory(history);
            return Ok(newLoginHistory);
        }
        return NotFound();
    }

    [Route("Update")]
    [HttpPut]
    public IActionResult Put(string id, [FromBody] LoginHistoryDto objLoginHistory)
    {
        ResponseModel res = new ResponseModel();
        // Updates only when the route id is non-empty and equals the body's _id; otherwise a 200
        // is returned with a "not found" message.
        if (id == objLoginHistory._id && !string.IsNullOrEmpty(id))
        {
            LoginHistory loginHistory = _mapper.Map<LoginHistory>(objLoginHistory);
            LoginHistory loginHistoryI = _loginHistoryService.UpdateLoginHistory(loginHistory);
            return Ok(loginHistoryI);
        }
        else { res.Message = "Data is Not Found."; }
        return Ok(res);
    }


    [Route("Delete")]
    [HttpDelete]
    public IActionResult Delete(string id)
    {
        // The id goes to the service unchecked, and its boolean is returned with 200 whether or
        // not anything was deleted.
        bool ret = _loginHistoryService.DeleteLoginHistory(id);
        return Ok(ret);
    }
}
