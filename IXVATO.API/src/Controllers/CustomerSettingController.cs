/*
 * Exposes HTTP endpoints that read, create, update and delete customer setting records, each
 * delegating to CustomerSettingService. The read-by-tenant and delete actions take the company id
 * from the userCompanyID request header and pass it along with any id. The four flag and type
 * update actions take userCompanyID from the query string instead. Those four wrap their outcome
 * in a ResponseModel whose ResponseType is "Success" or "Error" and always answer 200, so callers
 * must check the body rather than the status code.
 */
using Auth0.ManagementApi.Models;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// The class-level Authorize attribute requires an authenticated caller for every action, and
    /// CORS uses the "AllowOrigin" policy.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/CustomerSetting")]
    [ApiController]
    [Authorize]
    public class CustomerSettingController : ControllerBase
    {
        private readonly CustomerSettingService _customerSettingService;
        private Microsoft.AspNetCore.Hosting.IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public CustomerSettingController(
            CustomerSettingService customerSettingService,
            Microsoft.AspNetCore.Hosting.IHostingEnvironment environment,
            IMapper mapper)
        {
            _customerSettingService = customerSettingService;
            _environment = environment;
            _mapper = mapper;
        }

        //GET api/CustomerSetting
        [HttpGet]
        public IActionResult Get()
        {
            // Only the presence of the header is checked. Convert.ToString on its StringValues
            // joins repeated values with commas, so headers "a" and "b" reach the service as
            // "a,b". Without the header the action answers 404 rather than returning an empty
            // list.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var customerSetting = _customerSettingService.GetAllCustomerSetting(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(customerSetting);
            }
            else
                return NotFound();
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The id is passed unchanged, even when null or empty. The header's company id
                // goes along so the lookup can be scoped to that tenant.
                var customerSetting = _customerSettingService.GetCustomerSettingByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(customerSetting);
            }
            else
            {
                return NotFound();
            }

        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(CustomerSettingDto objCustomerSetting)
        {
            // The DTO is handed to the service as received; this action does not read the
            // userCompanyID header.
            if (objCustomerSetting != null)
            {
                var resconstomerSetting = _customerSettingService.CreateCustomerSetting(objCustomerSetting);
                return Ok(resconstomerSetting);

            }
            else
                return NotFound();

        }
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, CustomerSettingDto objCustomerSetting)
        {
            var response = new ResponseModel();
            // The query id must be non-empty and equal the _id in the body, so one record cannot
            // be updated through another record's URL. For example, id "x" with body _id "x"
            // proceeds, while id "x" with body _id "y" returns the "Data is Not Found." message.
            if (id == objCustomerSetting._id && !String.IsNullOrEmpty(id))
            {
                var resconstomerSetting = _customerSettingService.UpdateCustomerSetting(objCustomerSetting);
                // When the service returns null, control falls through to the final Ok, which
                // returns a ResponseModel whose Message is still unset.
                if (resconstomerSetting != null)
                {
                    return Ok(resconstomerSetting);
                }
            }
            else
            {

                response.Message = "Data is Not Found.";
            }
            return Ok(response);
        }



        /// <summary>
        /// Unlike the header-based actions, this one takes userCompanyID from the query string, and
        /// it changes state over GET.
        /// </summary>
        [Route("UpdateIsPushNotification")]
        [HttpGet]
        public IActionResult PutIsPushNotification(string userCompanyID, bool isPushNotification)
        {
            var response = new ResponseModel();
            try
            {
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    var res = _customerSettingService.UpdateIsPushNotification(userCompanyID, isPushNotification);
                    // Success requires a returned record with a non-empty _id; a null or id-less
                    // result is reported as not found.
                    if (res != null && !string.IsNullOrEmpty(res._id))
                    {
                        response._id = res._id;
                        response.ResponseType = "Success";
                        response.Message = "Customer setting IsAllowPushNotification is Updated Successfully.";

                    }
                    else
                    {
                        response.ResponseType = "Error";
                        response.Message = "Customer setting Data is not found.";
                    }
                }
                else
                {
                    response.ResponseType = "Error";
                    response.Message = "Please! Fill all fields.";
                }

            }
            catch (Exception ex)
            {
                // Any exception from the service becomes an Error response carrying the exception
                // message, so the status stays 200.
                response.ResponseType = "Error";
                response.Message = ex.Message;
            }
            return Ok(response);
        }


        [Route("UpdateIsScanURL")]
        [HttpGet]
        public IActionResult PutIsScanURL(string userCompanyID, bool isScanUrl)
        {
            var response = new ResponseModel();
            try
            {
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    // Follows the same flow as PutIsPushNotification but sets the scan-URL flag
                    // instead.
                    var res = _customerSettingService.UpdateIsScanURL(userCompanyID, isScanUrl);
                    if (res != null && !string.IsNullOrEmpty(res._id))
                    {
                        response._id = res._id;
                        response.ResponseType = "Success";
                        response.Message = "Customer setting isScanUrl is Updated Successfully.";

                    }
                    else
                    {
                        response.ResponseType = "Error";
                        response.Message = "Customer setting Data is not found.";
                    }
                }
                else
                {
                    response.ResponseType = "Error";
                    response.Message = "Please! Fill all fields.";
                }

            }
            catch (Exception ex)
            {
                response.ResponseType = "Error";
                response.Message = ex.Message;
            }
            return Ok(response);
        }

        [Route("UpdateUponFirstPage")]
        [HttpGet]
        public IActionResult PutUponFirstPage(string userCompanyID, string typeName)
        {
            var response = new ResponseModel();
            try
            {
                // Both the company id and typeName must be non-empty; if either is missing, the
                // "Please! Fill all fields." error is returned.
                if (!string.IsNullOrEmpty(userCompanyID) && !string.IsNullOrEmpty(typeName))
                {
                    var res = _customerSettingService.UpdateUponFirstPage(userCompanyID, typeName);
                    if (res != null && !string.IsNullOrEmpty(res._id))
                    {
                        response._id = res._id;
                        response.ResponseType = "Success";
                        response.Message = "Customer setting Upon First Page is Updated Successfully.";

                    }
                    else
                    {
                        response.ResponseType = "Error";
                        response.Message = "Customer setting Data is not found.";
                    }
                }
                else
                {
                    response.ResponseType = "Error";
                    response.Message = "Please! Fill all fields.";
                }

            }
            catch (Exception ex)
            {
                response.ResponseType = "Error";
                response.Message = ex.Message;
            }
            return Ok(response);
        }

        [Route("UpdateUponScan")]
        [HttpGet]
        public IActionResult PutUponScan(string userCompanyID, string typeName)
        {
            var response = new ResponseModel();
            try
            {
                if (!string.IsNullOrEmpty(userCompanyID) && !string.IsNullOrEmpty(typeName))
                {
                    // Mirrors PutUponFirstPage, passing typeName to the upon-scan update.
                    var res = _customerSettingService.UpdateUponScan(userCompanyID, typeName);
                    if (res != null && !string.IsNullOrEmpty(res._id))
                    {
                        response._id = res._id;
                        response.ResponseType = "Success";
                        response.Message = "Customer setting Upon Scan is Updated Successfully.";

                    }
                    else
                    {
                        response.ResponseType = "Error";
                        response.Message = "Customer setting Data is not found.";
                    }
                }
                else
                {
                    response.ResponseType = "Error";
                    response.Message = "Please! Fill all fields.";
                }

            }
            catch (Exception ex)
            {
                response.ResponseType = "Error";
                response.Message = ex.Message;
            }
            return Ok(response);
        }

        [Route("ByUserCompanyId")]
        [HttpGet]
        public IActionResult GetByUserCompanyID()
        {
            // Starting from an empty DTO means a missing header and a missing record both return
            // 200 with an empty object, never 404.
            var chatUserList = new CustomerSettingDto();

            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objCustomerSetting = _customerSettingService.GetCustomerSettingByUserCompanyID(Convert.ToString(Request.Headers["userCompanyID"]));
                if (objCustomerSetting != null)
                {
                    chatUserList = objCustomerSetting;
                }

            }
            else
                chatUserList = new CustomerSettingDto();
            return Ok(chatUserList);
        }

        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // Returns 404 when the id is empty or the header is absent. Otherwise the service's
            // result is returned in the body as is.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var isChatRoomDeleted = _customerSettingService.DeleteCustomerSetting(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(isChatRoomDeleted);
                }
            }
            return NotFound();
        }
    }
}
