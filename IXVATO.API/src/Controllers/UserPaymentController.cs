/*
 * Handles a company's user payment records for the app through UserPaymentService, and every
 * action requires an authenticated caller. The list, single-read and delete actions pass the
 * userCompanyID header to the service, while create and update pass only the posted DTO and id.
 * Entities returned by the service are converted to UserPaymentDto with AutoMapper before leaving
 * the controller. Write actions answer with a ResponseModel whose ResponseType, not the HTTP
 * status, marks success.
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
    [Route("api/UserPayment")]
    [ApiController]
    [EnableCors("AllowOrigin")]
    [Authorize]
    public class UserPaymentController : ControllerBase
    {
        private readonly UserPaymentService _userPaymentService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        public UserPaymentController(UserPaymentService userPaymentService, IHostingEnvironment environment, IMapper mapper)
        {
            _userPaymentService = userPaymentService;
            _environment = environment;
            _mapper = mapper;
        }

        /// <summary>
        /// Returns the company's payments as DTOs. A missing header, or a null or empty service
        /// result, yields an empty JSON array.
        /// </summary>
        [Route("AppGetUserPaymentList")]
        [HttpGet]
        public IActionResult AppGetUserPaymentListByUserCompanyID()
        {
            List<UserPaymentDto> lstUserPaymentDetail = new List<UserPaymentDto>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<UserPayment> lstUserPayment = _userPaymentService.AppGetUserPaymentListByUserCompanyID(Convert.ToString(Request.Headers["userCompanyID"]));
                if (lstUserPayment != null && lstUserPayment.Count > 0)
                {
                    // The mapping needs an AutoMapper map from UserPayment to UserPaymentDto;
                    // without one, Map throws at runtime instead of returning a list.
                    List<UserPaymentDto> lstUserPaymentDto = _mapper.Map<List<UserPaymentDto>>(lstUserPayment);
                    lstUserPaymentDetail.AddRange(lstUserPaymentDto);
                }
                else
                {
                    lstUserPaymentDetail = new List<UserPaymentDto>();
                }
            }
            return Ok(lstUserPaymentDetail);
        }

        /// <summary>
        /// Creates a payment from the posted DTO with no company header involved. Success again
        /// means the returned entity has a non-empty _id, which the response carries back.
        /// </summary>
        [Route("AppCreate")]
        [HttpPost]
        public IActionResult AppCreate(UserPaymentDto objUserPayment)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // When the body binds to null, this branch answers with the insert-all-fields error
            // without touching the service.
            if (objUserPayment != null)
            {
                UserPayment objUserP = _userPaymentService.AppCreateUserPayment(objUserPayment);
                if (objUserP != null && !string.IsNullOrEmpty(objUserP._id))
                {
                    objResponseModel._id = objUserP._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User Payment detail is Saved Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "User Payment detail is not save.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please ! Insert all Field.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// When the header is missing or no payment matches, the body is a new default
        /// UserPaymentDto sent with 200 OK. Callers must therefore inspect its fields rather than
        /// the status to detect a miss. The id may be null and is passed on unchanged.
        /// </summary>
        [Route("AppByID")]
        [HttpGet]
        public IActionResult AppGetUserPaymentDetailByID(string? id)
        {
            UserPaymentDto obj = new UserPaymentDto();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                UserPayment objUserPayment = _userPaymentService.AppGetUserPaymentDetailByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (objUserPayment != null)
                {
                    UserPaymentDto objUserPaymentDto = _mapper.Map<UserPaymentDto>(objUserPayment);
                    obj = objUserPaymentDto;
                }
                else
                {
                    obj = new UserPaymentDto();
                }
            }
            return Ok(obj);
        }

        /// <summary>
        /// Only a non-empty id is required before the service is called. The body DTO is handed
        /// over as received, and unlike AppByID and AppDelete, no company header is read.
        /// </summary>
        [Route("AppUpdate")]
        [HttpPut]
        public IActionResult AppPut(string? id, UserPaymentDto objUserPayment)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id))
            {
                UserPayment objUserP = _userPaymentService.AppUpdateUserPayment(id, objUserPayment);
                if (objUserP != null && !string.IsNullOrEmpty(objUserP._id))
                {
                    objResponseModel._id = objUserP._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User Payment detail is updated Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "User Payment detail is not updated.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please ! Insert all Field.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// The header is the only precondition checked here. The id, possibly null or empty, is
        /// passed with the company id to the service, whose boolean chooses the message.
        /// </summary>
        [Route("AppDelete")]
        [HttpDelete]
        public IActionResult AppDelete(string? id)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool IsDelete = _userPaymentService.AppDeleteUserPaymentDetailByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (IsDelete)
                {
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User Payment detail is Deleted Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "User Payment detail is not Deleted.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert Data";
            }
            return Ok(objResponseModel);
        }
    }
}
