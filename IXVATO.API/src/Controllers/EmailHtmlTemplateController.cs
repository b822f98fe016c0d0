/*
 * Exposes endpoints under api/EmailHtmlTemplate that list, fetch, create and update email HTML
 * templates, passing each request to the injected EmailHtmlTemplateService. Create and update
 * check their input first and report the outcome in a ResponseModel carrying a type and a message,
 * still sent with a 200 status. Only the identifier lookup returns NotFound.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Models;
using IXVATO.API.Services;
namespace IXVATO.API.Controllers;

[EnableCors("AllowOrigin")]
[Route("api/EmailHtmlTemplate")]
[ApiController]
public class EmailHtmlTemplateController : Controller
{
    private readonly EmailHtmlTemplateService _emailHtmlTemplateService;
    public EmailHtmlTemplateController(EmailHtmlTemplateService emailHtmlTemplateService)
    {
        _emailHtmlTemplateService = emailHtmlTemplateService;
    }

    [HttpGet]
    public IActionResult Index()
    {
        var result = _emailHtmlTemplateService.GetAllEmailHtmlTemplate();
        return Ok(result);
    }

    [Route("EmailTemplateDetailById")]
    [HttpGet]
    public IActionResult GetEmailTemplateDetail(string id)
    {
        var result = _emailHtmlTemplateService.GetEmailHtmlTemplateDetailById(id);
        return Ok(result);
    }

    [Route("Create")]
    [HttpPost]
    public IActionResult Post(EmailHtmlTemplateDto objEmailHtmlTemplate)
    {
        var response = new ResponseModel();
        if (objEmailHtmlTemplate != null)
        {
            var result = _emailHtmlTemplateService.CreateEmailHtmlTemplate(objEmailHtmlTemplate);
            // Success needs a non-null result with a non-empty _id. Anything else is reported as
            // not saved.
            if (result != null && !string.IsNullOrEmpty(result._id))
            {
                response._id = result._id;
                response.ResponseType = "Success";
                response.Message = "Email Html Template Detail is Saved.";
            }
            else
            {
                response.ResponseType = "Error";
                response.Message = "Email Html Template Detail is not Saved.";
            }

            return Ok(response);
        }
        else
        {
            // Reached only when the body binds to null. The error still goes out through Ok.
            response.ResponseType = "Error";
            response.Message = "Please! Insert all fields.";
        }

        return Ok(response);
    }

    [Route("Update")]
    [HttpPut]
    public IActionResult Put(string id, EmailHtmlTemplateDto objEmailHtmlTemplate)
    {
        var response = new ResponseModel();
        // The query id must equal the body's _id and be non-empty. For example, id "a1" with body
        // _id "a2" skips the update.
        if (id == objEmailHtmlTemplate._id && !string.IsNullOrEmpty(id))
        {
            var result = _emailHtmlTemplateService.UpdateEmailHtmlTemplate(objEmailHtmlTemplate);
            // The service result is returned as is, not wrapped in a ResponseModel, so success and
            // mismatch responses differ in shape.
            return Ok(result);
        }
        else
        {
            // ResponseType stays unset on this path.
            response.Message = "Data is Not Found.";
        }

        return Ok(response);
    }

    [Route("EmailTemplateDetailByIdentifier")]
    [HttpGet]
    public IActionResult GetEmailTemplateDetailByIdentifier(string identifier)
    {
        // A null or empty identifier gets NotFound without calling the service.
        if (!string.IsNullOrEmpty(identifier))
        {
            var result = _emailHtmlTemplateService.GetEmailTemplateDetailByIdentifier(identifier);
            return Ok(result);
        }

        return NotFound();
    }
}
