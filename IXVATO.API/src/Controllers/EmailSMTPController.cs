/*
 * Provides authenticated create, read, update and delete endpoints for the SMTP settings that the
 * email-sending code loads through EmailSMTPService. No userCompanyID header is consulted, and
 * SMTPDetail returns the record that the send methods use.
 */
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System.Collections.Generic;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/EmailSMTP")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [ApiController]
    public class EmailSMTPController : Controller
    {
        private readonly EmailSMTPService _emailSMTPService;

        public EmailSMTPController(EmailSMTPService emailSMTPService)
        {
            _emailSMTPService = emailSMTPService;
        }

        [HttpGet]
        public IActionResult Index()
        {
            List<EmailSMTP> emailSMTPList = _emailSMTPService.GetAllEmailSMTP();
            return Ok(emailSMTPList);
        }

        [Route("SMTPDetail")]
        [HttpGet]
        public IActionResult GetSMTPDetail()
        {
            // GetEmailSMTPDetail is the same call the EmailQueueController send methods use, so
            // editing this record changes the host and credentials of outgoing mail.
            EmailSMTP emailSMTP = _emailSMTPService.GetEmailSMTPDetail();
            return Ok(emailSMTP);
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(EmailSMTPDto objEmailSMTPDto)
        {
            ResponseModel response = new ResponseModel();
            // Success is judged by the returned entity carrying a non-empty _id, which is echoed
            // back in the response.
            if (objEmailSMTPDto != null)
            {
                var emailSMTP = _emailSMTPService.CreateEmailSMTP(objEmailSMTPDto);
                if (emailSMTP != null && !string.IsNullOrEmpty(emailSMTP._id))
                {
                    response._id = emailSMTP._id;
                    response.ResponseType = "Success";
                    response.Message = "EmailSMTP Detail is Saved.";
                }
                else
                {
                    response.ResponseType = "Error";
                    response.Message = "EmailSMTP Detail is not Saved.";
                }
            }
            else
            {
                response.ResponseType = "Error";
                response.Message = "Please! Insert all fields.";
            }

            return Ok(response);
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, EmailSMTPDto objEmailSMTP)
        {
            ResponseModel response = new ResponseModel();
            // The query id must be non-empty and equal the DTO's _id; otherwise the answer is
            // still 200, with only Message set.
            if (id == objEmailSMTP._id && !string.IsNullOrEmpty(id))
            {
                string res = _emailSMTPService.UpdateEmailSMTP(objEmailSMTP);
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
            // An empty id gives 404; otherwise the service's result is returned as it is.
            if (!string.IsNullOrEmpty(id))
            {
                var DeleteImg = _emailSMTPService.DeleteEmailSMTP(id);
                return Ok(DeleteImg);
            }
            return NotFound();
        }
    }
}
