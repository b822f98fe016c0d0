/*
 * Exposes HTTP endpoints for notifications and passes the work to NotificationService. Most reads
 * and the delete are scoped by a userCompanyID request header. The list and by-id reads catch
 * failures and answer 200 with an empty list or a blank NotificationDto, so a client cannot tell a
 * missing header, no data and an exception apart. Create, update and delete answer 200 with a
 * ResponseModel whose ResponseType is "Success" or "Error", plus a message, instead of using HTTP
 * status codes. The last three endpoints return whatever the service yields for unread counts,
 * push sending and date-driven dispatch.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/Notification")]
    [ApiController]
    public class NotificationController : ControllerBase
    {
        /// <summary>
        /// Does all data access and push sending; the controller only reads the header, calls this
        /// service and shapes the reply.
        /// </summary>
        private readonly NotificationService _notificationService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public NotificationController(NotificationService notificationService, IHostingEnvironment environment, IMapper mapper)
        {
            _notificationService = notificationService;
            _environment = environment;
            _mapper = mapper;
        }

        [HttpGet]
        public IActionResult Get()
        {
            // Starts empty so that every failure path still serializes as an empty JSON array.
            var responseModel = new List<NotificationDto>();
            try
            {
                // StringValues.Count is 0 when the header is absent, which skips the service call
                // entirely.
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    // Convert.ToString on StringValues joins repeated header values with commas,
                    // so two userCompanyID headers "a" and "b" reach the service as "a,b".
                    var notification = _notificationService.GetAllNotification(Convert.ToString(Request.Headers["userCompanyID"]));
                    if (notification != null && notification.Count > 0)
                    {
                        // AutoMapper converts each returned entity to a NotificationDto using the
                        // configured mapping.
                        List<NotificationDto> objnotification = _mapper.Map<List<NotificationDto>>(notification);
                        responseModel.AddRange(objnotification);
                    }
                    else
                    {
                        responseModel = new List<NotificationDto>();
                    }
                }
                else
                {
                    responseModel = new List<NotificationDto>();
                }
            }
            catch (Exception)
            {
                // Any exception from the service or the mapper ends here and becomes an empty
                // list, so the caller still gets 200.
                responseModel = new List<NotificationDto>();
            }
            return Ok(responseModel);
        }

        /// <summary>
        /// The id comes from the query string and is sent to the service together with the company
        /// header; a null result leaves the blank DTO created first.
        /// </summary>
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            var responseModel = new NotificationDto();
            try
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var notification = _notificationService.GetNotificationByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    if (notification != null)
                    {
                        // The service already returns a NotificationDto, so this action has no
                        // mapping step, unlike Get.
                        responseModel = notification;
                    }
                }
                else
                {
                    responseModel = new NotificationDto();
                }
            }
            catch (Exception)
            {
                responseModel = new NotificationDto();
            }
            return Ok(responseModel);
        }

        /// <summary>
        /// A non-null body is passed to the service. It counts as saved only when the service
        /// returns an entity with a non-empty _id, and that id is echoed back to the caller.
        /// </summary>
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(NotificationDto objNotification)
        {
            var responseModel = new ResponseModel();
            if (objNotification != null)
            {
                Notification notification = _notificationService.CreateNotification(objNotification);
                if (notification != null && !string.IsNullOrEmpty(notification._id))
                {
                    responseModel._id = notification._id;
                    responseModel.ResponseType = "Success";
                    responseModel.Message = "Notification is saved successfully.";
                }
                else
                {
                    responseModel.ResponseType = "Error";
                    responseModel.Message = "Notification is not saved.";
                }
            }
            else
            {
                responseModel.ResponseType = "Error";
                responseModel.Message = "Please ! Insert all Field.";
            }
            return Ok(responseModel);
        }

        /// <summary>
        /// Only id is checked. The body goes to the service as received and no company header is
        /// read. Success again depends on a returned entity with a non-empty _id.
        /// </summary>
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, NotificationDto objNotification)
        {
            var responseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id))
            {
                Notification notification = _notificationService.UpdateNotification(id, objNotification);
                if (notification != null && !string.IsNullOrEmpty(notification._id))
                {
                    responseModel._id = notification._id;
                    responseModel.ResponseType = "Success";
                    responseModel.Message = "Notification is updated successfully.";
                }
                else
                {
                    responseModel.ResponseType = "Error";
                    responseModel.Message = "Notification is not updated.";
                }
            }
            else
            {
                responseModel.ResponseType = "Error";
                responseModel.Message = "Please! fill all fields.";
            }
            return Ok(responseModel);
        }

        /// <summary>
        /// Needs both a non-empty id and the company header, and both missing cases share one
        /// message. Unlike the reads, a caught exception's message is sent back in the body.
        /// </summary>
        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            var responseModel = new ResponseModel();
            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    if (Request.Headers["userCompanyID"].Count > 0)
                    {
                        var isDeleted = _notificationService.DeleteNotification(id, Convert.ToString(Request.Headers["userCompanyID"]));
                        if (isDeleted)
                        {
                            responseModel.ResponseType = "Success";
                            responseModel.Message = "Notification Detail is Deleted Successfully.";
                        }
                        else
                        {
                            responseModel.ResponseType = "Error";
                            responseModel.Message = "Notification Detail is not Deleted.";
                        }
                    }
                    else
                    {
                        responseModel.ResponseType = "Error";
                        responseModel.Message = "Please! Insert all Required Data.";
                    }
                }
                else
                {
                    responseModel.ResponseType = "Error";
                    responseModel.Message = "Please! Insert all Required Data.";
                }
            }
            catch (Exception ex)
            {
                responseModel.ResponseType = "Error";
                responseModel.Message = ex.Message;
            }
            return Ok(responseModel);
        }

        /// <summary>
        /// Returns a bare integer: 0 when the header is missing or the service reports zero or
        /// less, so a service result of -1 is sent as 0.
        /// </summary>
        [Route("AppGetUnReadCountByUserID")]
        [HttpGet]
        public IActionResult AppGetUnReadNotificationCountByUserID()
        {
            var count = 0;
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var unReadCount = _notificationService.AppGetUnReadNotificationCountByUserID(Convert.ToString(Request.Headers["userCompanyID"]));
                if (unReadCount > 0)
                {
                    count = unReadCount;
                }
            }
            return Ok(count);
        }

        /// <summary>
        /// All eight values come from the query string and go to the service unchanged. The boolean
        /// it returns is the whole response body.
        /// </summary>
        [Route("SendNotification")]
        [HttpGet]
        public IActionResult SendNotification(string FcmToken, string Message, string Title, string userCompanyID, string applicationKey, string senderId, string targetType, string targetId)
        {
            bool isApi = _notificationService.SendPushNotification(FcmToken, Message, Title, userCompanyID, applicationKey, senderId, targetType, targetId);
            return Ok(isApi);
        }

        /// <summary>
        /// Takes no input; whatever the service returns is serialized as it is.
        /// </summary>
        [Route("FireDateWiseAllNotification")]
        [HttpGet]
        public IActionResult FireDateWiseAllNotification()
        {
            var response = _notificationService.FireDateWiseAllNotification();
            return Ok(response);
        }
    }
}
