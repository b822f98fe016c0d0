/*
 * Declares a CORS-enabled, authorized controller under api/QrCode. It receives QrCodeService, the
 * hosting environment and AutoMapper through its constructor and keeps them in fields. It defines
 * no actions, so no route resolves to it.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/QrCode")]
    [Authorize]
    [ApiController]
    public class QrCodeController : ControllerBase
    {
        private readonly QrCodeService _qrCodeService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private string? _rootdirectory;

        public QrCodeController(QrCodeService qrCodeService, IHostingEnvironment environment, IMapper mapper)
        {
            _qrCodeService = qrCodeService;
            _environment = environment;
            _mapper = mapper;
        }
    }
}
