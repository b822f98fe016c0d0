/*
 * Creates and lists QR code batch numbers through QrcodeBatchNumberService, behind authorization.
 * Both actions first check that a userCompanyID header is present, but neither passes the header
 * on. A missing header gives 404 on create and an empty list on read.
 */
using System.Collections.Generic;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/QrcodeBatchNumber")]
    [Authorize]
    [ApiController]
    public class QrcodeBatchNumberController : ControllerBase
    {
        private readonly QrcodeBatchNumberService _qrcodeBatchNumberService;
        private readonly ArticleProductService _articleProductService;
        private readonly AttributeValueMapService _attributeValueMapService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        /// <summary>
        /// The ASP.NET Core container resolves all five dependencies; the environment parameter is
        /// not stored in a field.
        /// </summary>
        public QrcodeBatchNumberController(QrcodeBatchNumberService QrcodeBatchNumberService, IHostingEnvironment environment, ArticleProductService articleProductService, AttributeValueMapService attributeValueMapService, IMapper mapper)
        {
            _qrcodeBatchNumberService = QrcodeBatchNumberService;
            _articleProductService = articleProductService;
            _attributeValueMapService = attributeValueMapService;
            _mapper = mapper;
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(QrcodeBatchNumber objqrcodeBatchNumber)
        {
            // The header is checked only for presence; its value is never read here.
            if ((Request.Headers["userCompanyID"].Count > 0))
            {
                // The service's result is returned as it is, so its shape decides what the client
                // sees.
                var responseData = _qrcodeBatchNumberService.CreateBatchnumber(objqrcodeBatchNumber);
                return Ok(responseData);
            }
            return NotFound();
        }

        [Route("GetallQrcodeBatchnumber")]
        [HttpGet]
        public IActionResult GetallQrcodeBatchnumber(string ProductID)
        {
            // Stays empty when the header is missing, so that case returns 200 with [] rather than
            // an error.
            List<QrcodeBatchNumberModel> responseModelList = new List<QrcodeBatchNumberModel>();
            if ((Request.Headers["userCompanyID"].Count > 0))
            {
                // ProductID goes from the query string straight to the service, and the returned
                // list replaces the empty default.
                responseModelList = _qrcodeBatchNumberService.GetallQrcodeBatchnumber(ProductID);
            }
            return Ok(responseModelList);
        }
    }
}
