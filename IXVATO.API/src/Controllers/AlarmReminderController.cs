/*
 * Exposes alarm reminder operations under api/AlarmReminder behind a CORS policy. The owner id
 * comes from the userCompanyID request header instead of being resolved from auth headers. Each
 * action requires authorization and forwards to AlarmReminderService. Create and Update convert
 * the client's AlarmServerDateTime to the server's local offset before saving. Most write actions
 * wrap the outcome in a ResponseModel whose ResponseType is "Success" or "Error" with a message,
 * while reads answer NotFound or an empty object when the header is absent, depending on the
 * action.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using IXVATO.API.Entities;
using IXVATO.API.Services;
using IXVATO.API.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using AutoMapper;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/AlarmReminder")]
    [ApiController]
    public class AlarmReminderController : ControllerBase
    {
        private readonly AlarmReminderService _alarmReminderService;
        private readonly NotificationService _notificationService;
        private readonly UserCompanyService _userCompanyService;
        IConfiguration configuration;
        string senderId = string.Empty;
        string applicationKey = string.Empty;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;

        public AlarmReminderController(AlarmReminderService alarmReminderService, NotificationService notificationService, UserCompanyService userCompanyService, IConfiguration iConfig,
            IHostingEnvironment environment,
            IMapper mapper)
        {
            _alarmReminderService = alarmReminderService;
            _notificationService = notificationService;
            _userCompanyService = userCompanyService;
            configuration = iConfig;
            _environment = environment;
            _mapper = mapper;
            // Both FCM settings are read once per controller instance; GetValue returns null when
            // a key is missing.
            senderId = configuration.GetValue<string>("FcmNotification:SenderId");
            applicationKey = configuration.GetValue<string>("FcmNotification:ApplicationKey");
        }
        [Authorize]
        [HttpGet]
        public IActionResult Get()
        {

            // The header only has to be present. Its value goes through Convert.ToString, so
            // repeated header values are joined with commas before they reach the service.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<AlarmReminder> lst = _alarmReminderService.GetAllAlarmReminder(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(lst);
            }
            else
                return NotFound();
        }
        [Authorize]
        [Route("AppAlarmReminderSearch")]
        [HttpPost]
        public IActionResult AppAlarmReminderSearch(string searchString, List<string> categoryIds, string byDate)
        {
            // A null service result and a missing header both produce an empty list, so the
            // response body is never null.
            List<AlarmReminderDto> lst = new List<AlarmReminderDto>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var list = _alarmReminderService.AppAlarmReminderSearchList(searchString, categoryIds, byDate, Convert.ToString(Request.Headers["userCompanyID"]));
                if (list != null)
                {
                    lst.AddRange(list);
                }
            }
            else
            {
                lst = new List<AlarmReminderDto>();
            }
            return Ok(lst);
        }
        [Authorize]
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            // Starts from an empty DTO, so a missing header or no match returns a default object
            // with 200, not 404; callers must test its _id.
            AlarmReminderDto objAlarmReminder = new AlarmReminderDto();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                AlarmReminderDto retObj = _alarmReminderService.GetAlarmReminderByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (retObj != null)
                {
                    objAlarmReminder = retObj;
                }
            }
            else
            {
                objAlarmReminder = new AlarmReminderDto();
            }
            return Ok(objAlarmReminder);
        }
        [Authorize]
        [Route("GetAllByTargetId")]
        [HttpGet]
        public IActionResult GetAllByTargetId(string TargetId)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<AlarmReminder> lst = _alarmReminderService.GetAllAlarmByTargetId(TargetId, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(lst);
            }
            else
                return NotFound();
        }

        [Authorize]
        [Route("ByTargetID")]
        [HttpGet]
        public IActionResult GetByTargetID(string targetId)
        {
            // Same empty-object pattern as GetByID, for the single reminder the service returns
            // for a target id.
            AlarmReminder objAlarmReminder = new AlarmReminder();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                AlarmReminder retObj = _alarmReminderService.GetAlarmReminderByTargetID(targetId, Convert.ToString(Request.Headers["userCompanyID"]));
                if (retObj != null)
                {
                    objAlarmReminder = retObj;
                }
            }
            else
            {
                objAlarmReminder = new AlarmReminder();
            }
            return Ok(objAlarmReminder);
        }

        [Authorize]
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(AlarmReminderDto objAlarmReminder)
        {
            // The response is returned with 200 in every branch; only ResponseType and Message
            // tell success from failure.
            ResponseModel objResponse = new ResponseModel();
            try
            {
                if (objAlarmReminder != null)
                {
                    // Throws when AlarmServerDateTime is null; the catch then reports the
                    // exception message as an Error response.
                    objAlarmReminder.AlarmServerDateTime = objAlarmReminder.AlarmServerDateTime.Value.ToUniversalTime();
                    // Rebuilding from the parts drops sub-second precision: 10:15:30.250 at +02:00
                    // becomes 08:15:30 UTC after ToUniversalTime, and the .250 is lost.
                    DateTime serverDateTime = new DateTime(objAlarmReminder.AlarmServerDateTime.Value.Year, objAlarmReminder.AlarmServerDateTime.Value.Month, objAlarmReminder.AlarmServerDateTime.Value.Day, objAlarmReminder.AlarmServerDateTime.Value.Hour, objAlarmReminder.AlarmServerDateTime.Value.Minute, objAlarmReminder.AlarmServerDateTime.Value.Second);
                    serverDateTime = DateTime.SpecifyKind(serverDateTime, DateTimeKind.Utc);
                    TimeZoneInfo localZone = TimeZoneInfo.Local;
                    // SpecifyKind marks the rebuilt value as UTC so that ConvertTime shifts it
                    // into the server's zone. On a server at +01:00 the example becomes 09:15:30
                    // +01:00, the same instant carrying the local offset.
                    var _alarmServerDateTime = (DateTimeOffset)TimeZoneInfo.ConvertTime(serverDateTime, localZone);
                    objAlarmReminder.AlarmServerDateTime = _alarmServerDateTime;
                    AlarmReminder obj = _alarmReminderService.CreateAlarmReminder(objAlarmReminder);
                    // Success requires a returned entity with a non-empty _id, which is echoed
                    // back in the response.
                    if (obj != null && !string.IsNullOrEmpty(obj._id))
                    {
                        objResponse._id = obj._id;
                        objResponse.ResponseType = "Success";
                        objResponse.Message = "Alarm Reminder is Saved Successfully.";
                    }
                    else
                    {
                        objResponse.ResponseType = "Error";
                        objResponse.Message = "Alarm Reminder is not save.";
                    }
                }
                else
                {
                    objResponse.ResponseType = "Error";
                    objResponse.Message = "Please ! Insert all Field.";
                }
            }
            catch (Exception ex)
            {
                objResponse.ResponseType = "Error";
                objResponse.Message = ex.Message;

            }
            return Ok(objResponse);
        }
        [Authorize]
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, AlarmReminderDto objAlarmReminder)
        {
            ResponseModel objResponse = new ResponseModel();
            // The route id must equal the body's _id and be non-empty; the userCompanyID header is
            // not read, so the DTO reaches the service as sent.
            if (id == objAlarmReminder._id && !string.IsNullOrEmpty(id))
            {
                // Same conversion as Create, but without a try block, so a null
                // AlarmServerDateTime or a service exception propagates out of the action instead
                // of becoming an Error response.
                objAlarmReminder.AlarmServerDateTime = objAlarmReminder.AlarmServerDateTime.Value.ToUniversalTime();
                DateTime serverDateTime = new DateTime(objAlarmReminder.AlarmServerDateTime.Value.Year, objAlarmReminder.AlarmServerDateTime.Value.Month, objAlarmReminder.AlarmServerDateTime.Value.Day, objAlarmReminder.AlarmServerDateTime.Value.Hour, objAlarmReminder.AlarmServerDateTime.Value.Minute, objAlarmReminder.AlarmServerDateTime.Value.Second);
                serverDateTime = DateTime.SpecifyKind(serverDateTime, DateTimeKind.Utc);
                TimeZoneInfo localZone = TimeZoneInfo.Local;
                var _alarmServerDateTime = (DateTimeOffset)TimeZoneInfo.ConvertTime(serverDateTime, localZone);
                objAlarmReminder.AlarmServerDateTime = _alarmServerDateTime;
                AlarmReminder obj = _alarmReminderService.UpdateAlarmReminder(objAlarmReminder);
                if (obj != null && !string.IsNullOrEmpty(obj._id))
                {
                    objResponse._id = obj._id;
                    objResponse.ResponseType = "Success";
                    objResponse.Message = "Alarm Reminder is updated Successfully.";
                }
                else
                {
                    objResponse.ResponseType = "Error";
                    objResponse.Message = "Alarm reminder is not updated.";
                }
            }
            else
            {
                objResponse.ResponseType = "Error";
                objResponse.Message = "Please ! Insert all Field.";
            }
            return Ok(objResponse);
        }

        [Authorize]
        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            ResponseModel objResponse = new ResponseModel();
            // Both the id and the header must be present; if either is missing the caller gets the
            // same "Please insert Data" error.
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                bool del = _alarmReminderService.DeleteAlarmReminder(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (del)
                {
                    objResponse.ResponseType = "Success";
                    objResponse.Message = "Alarm reminder is deleted successfully.";
                }
                else
                {
                    objResponse.ResponseType = "Error";
                    objResponse.Message = "Alarm reminder is not deleted.";
                }
            }
            else
            {
                objResponse.ResponseType = "Error";
                objResponse.Message = "Please insert Data";
            }
            return Ok(objResponse);
        }

        [Authorize]
        [Route("DeletebyTargetId")]
        [HttpDelete]
        public IActionResult DeletebyTargetId(string id)
        {
            // NotFound covers both an empty id and a missing header; a false result from the
            // service still returns 200 with false.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    bool del = _alarmReminderService.DeleteAlarmReminderByTargetId(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(del);
                }
            }
            return NotFound();
        }

        [Authorize]
        [Route("UpdateNotificationIsOn")]
        [HttpPut]
        public IActionResult UpdateNotificationIsOn(string id, bool isPublish)
        {
            ResponseModel objResponse = new ResponseModel();
            // Same checks and ResponseModel handling as Delete, with isPublish passed through.
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                bool upd = _alarmReminderService.UpdateNotificationIsOn(id, isPublish, Convert.ToString(Request.Headers["userCompanyID"]));
                if (upd)
                {
                    objResponse.ResponseType = "Success";
                    objResponse.Message = "Alarm reminder is updated successfully.";
                }
                else
                {
                    objResponse.ResponseType = "Error";
                    objResponse.Message = "Alarm reminder is not updated.";
                }
            }
            else
            {
                objResponse.ResponseType = "Error";
                objResponse.Message = "Please ! Insert all Field.";
            }
            return Ok(objResponse);
        }
        [Authorize]
        [Route("UpdateAlarmServerDateTime")]
        [HttpGet]
        public IActionResult UpdateAlarmServerDateTime()
        {
            // Takes no owner id or header; the parameterless service call decides which reminders
            // it touches, and only its boolean is returned.
            bool updateserverDateTime = _alarmReminderService.UpdateAlarmServerDateTime();
            return Ok(updateserverDateTime);
        }
    }
}
