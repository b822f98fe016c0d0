/*
 * Serves alarm reminders to callers identified by the x-company-id and x-auth-value headers, not
 * by an owner id in the route or query. Each action resolves those headers through
 * CommonService.GetUserContext and stops with an empty 200 response when no user is found.
 * Otherwise it passes that user's _id to AlarmReminderService as the owner. Read actions turn the
 * stored UTC alarm instant into a device-local display date and fill in a default time; write
 * actions build that instant from the device's date, time and time zone before saving. Any
 * exception also ends in a 200 response with a null body.
 */
using AutoMapper;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using System.Text.Json;
using MongoDB.Driver;
using Microsoft.Extensions.Configuration;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// The class-level [Authorize] applies to every action not marked [AllowAnonymous]; those
    /// actions still return null unless the headers resolve to a user.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    [ApiController]
    public class AlarmReminderController : ControllerBase
    {
        private IMapper _mapper;
        private readonly AlarmReminderService _alarmReminderService;
        private readonly UserService _UserService;
        private readonly GenericListingService _GenericListingService;
        private IHostEnvironment _hostEnvironment;
        /// <summary>
        /// Passed to GetUserContext, which every action calls with the two request headers.
        /// </summary>
        private readonly IConfiguration _configuration;
        public AlarmReminderController(AlarmReminderService alarmReminderService, UserService userService, GenericListingService genericListingService, IMapper mapper, IHostEnvironment hostEnvironment, IConfiguration configuration)
        {
            _alarmReminderService = alarmReminderService;
            _UserService = userService;
            _GenericListingService = genericListingService;
            _mapper = mapper;
            _hostEnvironment = hostEnvironment;
            _configuration = configuration;
        }
        #region Alarm Reminder
        /// <summary>
        /// Lists the resolved user's reminders that match the search text and category ids, in the
        /// order byDate selects in the service, and returns them as DTOs.
        /// </summary>
        [HttpGet("AppAlarmReminderSearchList")]
        public IActionResult AppAlarmReminderSearchList(string? searchString, string byDate /* asc, dsc*/, List<string>? categoryIds, string devicetimezone)
        {
            try
            {
                var CompanyHeaderDetail = Request.Headers["x-company-id"];
                var AuthHeaderDetail = Request.Headers["x-auth-value"];
                // The context is rebuilt from both headers on each request; a null UserDetail
                // makes the action return Ok(null) before the service is called, so an
                // unidentified caller gets the same response as a failure.
                CommonService.UserContext context = CommonService.GetUserContext(_configuration, AuthHeaderDetail.ToString(), CompanyHeaderDetail.ToString(), _UserService);
                if (context.UserDetail == null)
                    return Ok(null);

                List<AlarmReminderDto> resourcedata = new List<AlarmReminderDto>();
                resourcedata = _alarmReminderService.AppAlarmReminderSearchList(searchString, categoryIds, byDate, context.UserDetail._id);
                if (resourcedata != null && resourcedata.Count > 0)
                {
                    foreach (AlarmReminderDto alarmReminderDto in resourcedata)
                    {
                        // AlarmDate is tested rather than AlarmServerDateTime because Create and
                        // Update here set both together; a record with AlarmDate but no server
                        // time makes .Value throw, and the catch then returns null for the whole
                        // list.
                        if (!string.IsNullOrEmpty(devicetimezone) && !string.IsNullOrEmpty(alarmReminderDto.AlarmDate))
                        {
                            // Only the calendar date of the converted value goes into displayDate;
                            // the time of day travels separately in AlarmTime, so the client
                            // rebuilds the full moment from the two fields.
                            DateTimeOffset? tempdatetime = CommonService.ConvertUTCtodevicetime(alarmReminderDto.AlarmServerDateTime.Value.UtcDateTime, devicetimezone);
                            if (tempdatetime != null && tempdatetime.HasValue)
                                alarmReminderDto.displayDate = tempdatetime.Value.Date;

                        }
                        // The "12:00" default is set on the returned objects only; nothing here
                        // writes it back to the database.
                        if (string.IsNullOrEmpty(alarmReminderDto.AlarmTime))
                            alarmReminderDto.AlarmTime = "12:00";
                    }
                }

                return Ok(resourcedata);
            }
            catch (Exception ex)
            {
                return Ok(null);
            }
        }

        /// <summary>
        /// Returns one reminder by id for the resolved user, with the same display-date and
        /// default-time adjustments as the search list.
        /// </summary>
        [HttpGet("GetAlarmReminderByID")]
        [AllowAnonymous]
        public IActionResult GetAlarmReminderByID(string id, string devicetimezone)
        {
            try
            {

                var CompanyHeaderDetail = Request.Headers["x-company-id"];
                var AuthHeaderDetail = Request.Headers["x-auth-value"];
                CommonService.UserContext context = CommonService.GetUserContext(_configuration, AuthHeaderDetail.ToString(), CompanyHeaderDetail.ToString(), _UserService);
                if (context.UserDetail == null)
                    return Ok(null);

                AlarmReminderDto resourceDetail = _alarmReminderService.GetAlarmReminderByID(id, context.UserDetail._id);
                if (resourceDetail != null)
                {
                    if (!string.IsNullOrEmpty(devicetimezone) && !string.IsNullOrEmpty(resourceDetail.AlarmDate))
                    {
                        DateTimeOffset? tempdatetime = CommonService.ConvertUTCtodevicetime(resourceDetail.AlarmServerDateTime.Value.UtcDateTime, devicetimezone);
                        if (tempdatetime != null && tempdatetime.HasValue)
                            resourceDetail.displayDate = tempdatetime.Value.Date;

                    }
                    if (string.IsNullOrEmpty(resourceDetail.AlarmTime))
                        resourceDetail.AlarmTime = "12:00";
                }
                return Ok(resourceDetail);
            }
            catch (Exception ex)
            {
                return Ok(null);
            }
        }

        /// <summary>
        /// Returns AlarmReminder entities for one target rather than DTOs; displayDate and
        /// AlarmTime are changed on these entity objects, which are only serialized here, not
        /// saved.
        /// </summary>
        [HttpGet("GetAllAlarmByTargetId")]
        [AllowAnonymous]
        public IActionResult GetAllAlarmByTargetId(string TargetId, string devicetimezone)
        {
            try
            {

                var CompanyHeaderDetail = Request.Headers["x-company-id"];
                var AuthHeaderDetail = Request.Headers["x-auth-value"];
                CommonService.UserContext context = CommonService.GetUserContext(_configuration, AuthHeaderDetail.ToString(), CompanyHeaderDetail.ToString(), _UserService);
                if (context.UserDetail == null)
                    return Ok(null);

                List<AlarmReminder> resourceList = _alarmReminderService.GetAllAlarmByTargetId(TargetId, context.UserDetail._id);
                if (resourceList != null && resourceList.Count > 0)
                {
                    foreach (AlarmReminder alarmReminder in resourceList)
                    {
                        if (!string.IsNullOrEmpty(devicetimezone) && !string.IsNullOrEmpty(alarmReminder.AlarmDate))
                        {
                            DateTimeOffset? tempdatetime = CommonService.ConvertUTCtodevicetime(alarmReminder.AlarmServerDateTime.Value.UtcDateTime, devicetimezone);
                            if (tempdatetime != null && tempdatetime.HasValue)
                                alarmReminder.displayDate = tempdatetime.Value.Date;

                        }
                        if (string.IsNullOrEmpty(alarmReminder.AlarmTime))
                            alarmReminder.AlarmTime = "12:00";
                    }
                }
                return Ok(resourceList);


            }
            catch (Exception ex)
            {
                return Ok(null);
            }
        }

        /// <summary>
        /// The server instant is built only when displayDate is set and not MinValue and both
        /// AlarmTime and devicetimezone are present; otherwise AlarmDate and AlarmServerDateTime
        /// keep what the client sent.
        /// </summary>
        [HttpPost("CreateAlarmReminder")]
        public IActionResult CreateAlarmReminder(AlarmReminderDto objAlarmReminder)
        {
            try
            {
                var CompanyHeaderDetail = Request.Headers["x-company-id"];
                var AuthHeaderDetail = Request.Headers["x-auth-value"];
                CommonService.UserContext context = CommonService.GetUserContext(_configuration, AuthHeaderDetail.ToString(), CompanyHeaderDetail.ToString(), _UserService);
                if (context.UserDetail == null)
                    return Ok(null);

                if (objAlarmReminder.displayDate != null && objAlarmReminder.displayDate != DateTime.MinValue && !string.IsNullOrEmpty(objAlarmReminder.AlarmTime) && !string.IsNullOrEmpty(objAlarmReminder.devicetimezone))
                {
                    // AlarmDate holds displayDate as text in the server's current culture format,
                    // not in the dd-MM-yyyy form used for parsing below.
                    objAlarmReminder.AlarmDate = Convert.ToString(objAlarmReminder.displayDate);
                    if (string.IsNullOrEmpty(objAlarmReminder.AlarmTime))
                        objAlarmReminder.AlarmTime = "12:00";

                    System.DateTimeOffset convertedDate;
                    // The date is formatted as dd-MM-yyyy and joined with the time, e.g.
                    // "…T09:30", matching "dd-MM-yyyyTH:mm" or the seconds variant. With no offset
                    // in the text and DateTimeStyles.None, the parsed value takes the server's
                    // local offset. A failed parse leaves convertedDate at
                    // default(DateTimeOffset), which flows on into the offset step.
                    DateTimeOffset.TryParseExact($"{objAlarmReminder.displayDate.Value.ToString("dd-MM-yyyy")}T{objAlarmReminder.AlarmTime}", new[] { "dd-MM-yyyyTH:mm", "dd-MM-yyyyTH:mm:ss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out convertedDate);
                    // FindSystemTimeZoneById throws for an unknown zone id, and the catch turns
                    // that into a null response. GetUtcOffset reads the zone's offset at that
                    // wall-clock time, so daylight saving on the alarm's date is included.
                    TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(objAlarmReminder.devicetimezone).GetUtcOffset(convertedDate.DateTime);
                    // Subtracting the offset shifts the clock time: 09:30 in a zone at +02:00
                    // becomes 07:30. The value keeps the offset assigned by parsing, so it names
                    // 07:30 UTC only when that offset is zero.
                    convertedDate = convertedDate.Subtract(offset);

                    objAlarmReminder.AlarmServerDateTime = convertedDate;
                }
                // The owner is always overwritten with the resolved user's id, so any
                // UserCompanyID in the request body is ignored.
                objAlarmReminder.UserCompanyID = context.UserDetail._id;
                AlarmReminder resourcedata = new AlarmReminder();
                resourcedata = _alarmReminderService.CreateAlarmReminder(objAlarmReminder);
                return Ok(resourcedata);
            }
            catch (Exception ex)
            {
                return Ok(null);
            }
        }

        /// <summary>
        /// Repeats Create's time conversion and owner overwrite, then passes the whole DTO to the
        /// service, which chooses the record to change.
        /// </summary>
        [HttpPost("UpdateAlarmReminder")]
        [AllowAnonymous]
        public IActionResult UpdateAlarmReminder(AlarmReminderDto objAlarmReminder)
        {
            try
            {
                var CompanyHeaderDetail = Request.Headers["x-company-id"];
                var AuthHeaderDetail = Request.Headers["x-auth-value"];
                CommonService.UserContext context = CommonService.GetUserContext(_configuration, AuthHeaderDetail.ToString(), CompanyHeaderDetail.ToString(), _UserService);
                if (context.UserDetail == null)
                    return Ok(null);

                if (objAlarmReminder.displayDate != null && objAlarmReminder.displayDate != DateTime.MinValue && !string.IsNullOrEmpty(objAlarmReminder.AlarmTime) && !string.IsNullOrEmpty(objAlarmReminder.devicetimezone))
                {
                    objAlarmReminder.AlarmDate = Convert.ToString(objAlarmReminder.displayDate);
                    if (string.IsNullOrEmpty(objAlarmReminder.AlarmTime))
                        objAlarmReminder.AlarmTime = "12:00";

                    System.DateTimeOffset convertedDate;
                    DateTimeOffset.TryParseExact($"{objAlarmReminder.displayDate.Value.ToString("dd-MM-yyyy")}T{objAlarmReminder.AlarmTime}", new[] { "dd-MM-yyyyTH:mm", "dd-MM-yyyyTH:mm:ss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out convertedDate);
                    TimeSpan offset = TimeZoneInfo.FindSystemTimeZoneById(objAlarmReminder.devicetimezone).GetUtcOffset(convertedDate.DateTime);
                    convertedDate = convertedDate.Subtract(offset);

                    objAlarmReminder.AlarmServerDateTime = convertedDate;
                }

                objAlarmReminder.UserCompanyID = context.UserDetail._id;
                AlarmReminder resourceDetail = _alarmReminderService.UpdateAlarmReminder(objAlarmReminder);
                return Ok(resourceDetail);
            }
            catch (Exception ex)
            {
                return Ok(null);
            }
        }

        /// <summary>
        /// The service's boolean is returned unchanged; a null body instead means no user was
        /// resolved or an exception occurred.
        /// </summary>
        [HttpPost("DeleteAlarmReminder")]
        [AllowAnonymous]
        public IActionResult DeleteAlarmReminder(string id)
        {
            try
            {
                var CompanyHeaderDetail = Request.Headers["x-company-id"];
                var AuthHeaderDetail = Request.Headers["x-auth-value"];
                CommonService.UserContext context = CommonService.GetUserContext(_configuration, AuthHeaderDetail.ToString(), CompanyHeaderDetail.ToString(), _UserService);
                if (context.UserDetail == null)
                    return Ok(null);

                bool resourceFlag = _alarmReminderService.DeleteAlarmReminder(id, context.UserDetail._id);
                return Ok(resourceFlag);
            }
            catch (Exception ex)
            {
                return Ok(null);
            }
        }

        /// <summary>
        /// Here id is passed to the service as a target id, together with the resolved owner.
        /// </summary>
        [HttpPost("DeleteAlarmReminderByTargetId")]
        [AllowAnonymous]
        public IActionResult DeleteAlarmReminderByTargetId(string id)
        {
            try
            {
                var CompanyHeaderDetail = Request.Headers["x-company-id"];
                var AuthHeaderDetail = Request.Headers["x-auth-value"];
                CommonService.UserContext context = CommonService.GetUserContext(_configuration, AuthHeaderDetail.ToString(), CompanyHeaderDetail.ToString(), _UserService);
                if (context.UserDetail == null)
                    return Ok(null);

                bool resourceFlag = _alarmReminderService.DeleteAlarmReminderByTargetId(id, context.UserDetail._id);
                return Ok(resourceFlag);
            }
            catch (Exception ex)
            {
                return Ok(null);
            }
        }

        /// <summary>
        /// Passes isPublish and the owner to the service and returns its boolean unchanged.
        /// </summary>
        [HttpPost("UpdateNotificationIsOn")]
        [AllowAnonymous]
        public IActionResult UpdateNotificationIsOn(string id, bool isPublish)
        {
            try
            {

                var CompanyHeaderDetail = Request.Headers["x-company-id"];
                var AuthHeaderDetail = Request.Headers["x-auth-value"];
                CommonService.UserContext context = CommonService.GetUserContext(_configuration, AuthHeaderDetail.ToString(), CompanyHeaderDetail.ToString(), _UserService);
                if (context.UserDetail == null)
                    return Ok(null);
                bool r = _alarmReminderService.UpdateNotificationIsOn(id, isPublish, context.UserDetail._id);
                return Ok(r);
            }
            catch (Exception ex)
            {
                return Ok(null);
            }
        }
        #endregion
    }
}
