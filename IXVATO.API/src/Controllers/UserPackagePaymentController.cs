/*
 * Exposes three actions over UserPackagePaymentService: fetch a payment by id, delete a payment
 * together with the company id from the userCompanyID header, and run the service's bulk IsCash
 * update. Only Delete carries Authorize. The class has no such attribute, so the other two actions
 * have no authorization requirement declared here. Results of the write actions come back as a
 * ResponseModel inside 200 OK.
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
    [Route("api/UserPackagePayment")]
    [ApiController]
    [EnableCors("AllowOrigin")]
    public class UserPackagePaymentController : ControllerBase
    {
        private readonly UserPackagePaymentService _userPackagePaymentService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        public UserPackagePaymentController(UserPackagePaymentService userPackagePaymentService, IHostingEnvironment environment, IMapper mapper)
        {
            _userPackagePaymentService = userPackagePaymentService;
            _environment = environment;
            _mapper = mapper;
        }

        /// <summary>
        /// Returns the service's entity as is, without mapping it to a DTO. When the service
        /// returns null, the default output formatters send 204 No Content instead of a JSON body.
        /// </summary>
        [Route("GetCustomPaymentById")]
        [HttpGet]
        public IActionResult GetCustomPaymentById(string ID)
        {
            UserPackagePayment objUserPayment = _userPackagePaymentService.GetByID(ID);
            return Ok(objUserPayment);
        }

        [Authorize]
        [Route("Delete")]
        [HttpDelete]
        public async Task<IActionResult> Delete(string userPackagePaymentID)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // Both a non-empty id and the header must be present before the service is called. The
            // delete is awaited, and its boolean picks the Success or Error message.
            if (!string.IsNullOrEmpty(userPackagePaymentID) && Request.Headers["userCompanyID"].Count > 0)
            {
                bool IsDelete = await _userPackagePaymentService.DeleteUserPackagePaymentById(userPackagePaymentID, Convert.ToString(Request.Headers["userCompanyID"]));
                if (IsDelete)
                {
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "User package payment detail is deleted successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! User package payment Detail is not deleted.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert all field.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Takes nothing from the request, neither an id nor a company header, so the service call
        /// alone decides which records it touches. Its boolean selects the response message.
        /// </summary>
        [Route("UpdateAllUserPackagePaymentIsCash")]
        [HttpPut]
        public IActionResult UpdateAllUserPackagePaymentIsCash()
        {
            ResponseModel objResponseModel = new ResponseModel();
            bool IsSave = _userPackagePaymentService.UpdateAllUserPackagePaymentIsCash();
            if (IsSave)
            {
                objResponseModel.ResponseType = "Success";
                objResponseModel.Message = "Update All User Package IsCash is updated.";
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Update All User Package IsCash is not updated.";
            }
            return Ok(objResponseModel);
        }
    }
}
