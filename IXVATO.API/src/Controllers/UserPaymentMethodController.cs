/*
 * Exposes HTTP endpoints for a company's user payment methods under api/UserPaymentMethod, which
 * require an authenticated caller and apply the AllowOrigin CORS policy. Each action reads the
 * company from the userCompanyID request header and passes it, with any id, to
 * UserPaymentMethodService, which does the lookup, delete or default-flag update. Every action
 * returns HTTP 200. The body is a list of entities, a mapped UserPaymentMethodDto, or a
 * ResponseModel whose ResponseType of Success or Error carries the outcome.
 */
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
    [Route("api/UserPaymentMethod")]
    [ApiController]
    [EnableCors("AllowOrigin")]
    [Authorize]
    public class UserPaymentMethodController : ControllerBase
    {
        private readonly UserPaymentMethodService _userPaymentMethodService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        /// <summary>
        /// The ASP.NET Core container injects these dependencies. AppByID uses the mapper to turn
        /// entities into DTOs.
        /// </summary>
        public UserPaymentMethodController(UserPaymentMethodService userPaymentMethodService, IHostingEnvironment environment, IMapper mapper)
        {
            _userPaymentMethodService = userPaymentMethodService;
            _environment = environment;
            _mapper = mapper;
        }

        [HttpGet]
        public IActionResult Get()
        {
            // Returns the entity objects themselves, not DTOs, for the company named in the
            // userCompanyID header.
            List<UserPaymentMethod> lstUserPaymentMethod = _userPaymentMethodService.GetAllUserPaymentMethod(Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(lstUserPaymentMethod);
        }


        [Route("AppByID")]
        [HttpGet]
        public IActionResult AppGetUserPaymentMethodDetailByID(string? id)
        {
            UserPaymentMethodDto obj = new UserPaymentMethodDto();
            // If the header is missing, or the service returns null, the caller still gets 200
            // with a blank DTO rather than a 404.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                UserPaymentMethod objUserPaymentMethod = _userPaymentMethodService.AppGetUserPaymentMethodDetailByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (objUserPaymentMethod != null)
                {
                    // AutoMapper builds the DTO from the entity using whatever mapping is
                    // configured between these two types.
                    UserPaymentMethodDto objUserPaymentMethodDto = _mapper.Map<UserPaymentMethodDto>(objUserPaymentMethod);
                    obj = objUserPaymentMethodDto;
                }
                else
                {
                    obj = new UserPaymentMethodDto();
                }
            }
            return Ok(obj);
        }

        [Route("AppDelete")]
        [HttpDelete]
        public IActionResult AppDelete(string? id)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // Only the header is checked here. The id may be null and is passed to the service
            // unchanged, and the service decides the bool result.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool IsDelete = _userPaymentMethodService.AppDeleteUserPaymentMethodDetailByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (IsDelete)
                {
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User Payment Method detail is Deleted Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "User Payment Method detail is not Deleted.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert Data";
            }
            // Failure is reported only in the body's ResponseType, so clients must read it rather
            // than the status code.
            return Ok(objResponseModel);
        }

        [Route("AppUpdateIsDefault")]
        [HttpGet]
        public IActionResult AppPutIsDefault(string? id, bool isDefault)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // Needs both a non-empty id and the header. For example, id "" returns the Error
            // response without calling the service.
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                bool IsUpdate = _userPaymentMethodService.AppUpdateIsDefault(id, isDefault, Convert.ToString(Request.Headers["userCompanyID"]));
                if (IsUpdate)
                {
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User Payment Method detail is updated Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "User Payment Method detail is not updated.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please ! Insert all Field.";
            }
            return Ok(objResponseModel);
        }
    }

}
