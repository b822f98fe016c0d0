/*
 * Exposes authenticated endpoints for FAQ entries; nothing here reads a userCompanyID header, so
 * every caller sees and changes the same set. DTOs are mapped to Faq entities through AutoMapper
 * before create and update, and the service's saved result is returned.
 */
using IXVATO.API.Models;
using IXVATO.API.Entities;
using IXVATO.API.Services;
using System.Collections.Generic;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using AutoMapper;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/Faq")]
    [Microsoft.AspNetCore.Authorization.Authorize]
    [ApiController]
    public class FaqController : ControllerBase
    {
        private readonly FaqService _faqService;

        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public FaqController(FaqService faqService, IHostingEnvironment environment, IMapper mapper)
        {
            _faqService = faqService;
            _environment = environment;
            _mapper = mapper;
        }

        [HttpGet]
        public IActionResult Get()
        {
            List<Faq> objFaq = _faqService.GetAllFaq();
            return Ok(objFaq);
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            // An unknown id still answers 200 with whatever the service returns.
            Faq objFaq = _faqService.GetFaqByID(id);
            return Ok(objFaq);
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(FaqDto objFaq)
        {
            if (objFaq != null)
            {
                Faq Faq = _mapper.Map<Faq>(objFaq);

                Faq savedFaq = _faqService.CreateFaq(Faq);
                return Ok(savedFaq);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, FaqDto objFaq)
        {
            ResponseModel response = new ResponseModel();
            // A query id that is empty or differs from the DTO's _id gets 200 with only Message
            // set.
            if (id == objFaq._id && !string.IsNullOrEmpty(id))
            {
                Faq Faq = _mapper.Map<Faq>(objFaq);
                var savedFaq = _faqService.UpdateFaq(Faq);
                return Ok(savedFaq);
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
            // No id check is made here: an empty or unknown id goes straight to the service, and
            // its bool result comes back with 200.
            bool DeleteImg = _faqService.DeleteFaq(id);
            return Ok(DeleteImg);
        }
    }
}
