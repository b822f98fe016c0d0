/*
 * Stores per-company notifications in MongoDB and pushes due ones to mobile devices through an FCM
 * HTTP endpoint. The read, update and delete methods match on notification id and UserCompanyID,
 * and treat IsDeleted as a soft-delete flag, so a deleted record drops out of reads, updates,
 * counts and sending. FireDateWiseAllNotification is the scheduled path. It picks unsent
 * notifications whose NotificationDate matches the current minute, or today's date for warranty
 * items during the midnight hour. It then resolves each owner's device token and push preference
 * from the user-company and customer-setting collections, calls SendPushNotification, and marks
 * each success as sent. Every public method catches its own exceptions and returns an empty or
 * default result instead of throwing.
 */
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Configuration;

namespace IXVATO.API.Services
{
    public class NotificationService
    {
        /// <summary>
        /// Holds the notifications, the user-company records that carry device tokens, and the
        /// per-company settings that carry the push opt-in. All three come from the one database
        /// opened in the constructor.
        /// </summary>
        private readonly MongoDB.Driver.IMongoCollection<CustomerSetting> _customerSetting;
        private readonly MongoDB.Driver.IMongoCollection<Notification> _notification;
        private readonly MongoDB.Driver.IMongoCollection<UserCompany> _userCompany;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// These are readonly and set only in the constructor. fcmUrl is the POST target in
        /// SendPushNotification, while the key and sender id reach that method as arguments from
        /// FireDateWiseAllNotification.
        /// </summary>
        private readonly string senderID = string.Empty;
        private readonly string applicationKEY = string.Empty;
        private readonly string fcmUrl = string.Empty;

        public NotificationService(ISTTDetailDatabaseSettings settings,IConfiguration configuration)
        {
            // Each service instance creates its own MongoClient from the shared connection
            // settings, and the collection names come from those settings too.
            var client = new MongoDB.Driver.MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _customerSetting = database.GetCollection<CustomerSetting>(settings.CustomerSettingCollectionName);
            _notification = database.GetCollection<Notification>(settings.NotificationCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _configuration = configuration;

            // FCM send URL, sender id and key come from configuration once at construction; a missing
            // key leaves these null and FireDateWiseAllNotification then sends with empty credentials.
            senderID = _configuration.GetValue<string>("FcmNotification:SenderId");
            applicationKEY = _configuration.GetValue<string>("FcmNotification:ApplicationKey");
            fcmUrl = _configuration.GetValue<string>("FcmNotification:Url");
        }

        public List<Notification> GetAllNotification(string userCompanyID)
        {
            List<Notification> retval = new List<Notification>();
            try
            {
                // Only live notifications of the given company are matched in the database.
                // Ordering is then done in memory, oldest CreatedDate first.
                var filter = MongoDB.Driver.Builders<Notification>.Filter.Where(c => c.IsDeleted == false && c.UserCompanyID == userCompanyID);
                retval = _notification.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                // On any query error the caller gets an empty list, which looks the same as a
                // company with no notifications.
                retval = new List<Notification>();
            }
            return retval;
        }

        public NotificationDto GetNotificationByID(string id, string userCompanyID)
        {
            NotificationDto retval = new NotificationDto();
            try
            {
                // The projection to NotificationDto is part of the query, so only the listed
                // fields are copied. NotificationExpiryDate, NotificationSentDate and IsSent stay
                // at their defaults in the result.
                var result = _notification.AsQueryable().Where(n => n.IsDeleted == false && n._id == id && n.UserCompanyID == userCompanyID)
                 .Select(n => new NotificationDto()
                 {
                     _id = n._id,
                     UserCompanyID = n.UserCompanyID,
                     Title = n.Title,
                     Description = n.Description,
                     NotificationDate = n.NotificationDate,
                     TargetID = n.TargetID,
                     TargetType = n.TargetType,
                     CreatedBy = n.CreatedBy,
                     UpdatedBy = n.UpdatedBy,
                     CreatedDate = n.CreatedDate,
                     UpdatedDate = n.UpdatedDate,
                     IsDeleted = n.IsDeleted,
                     IsRead = n.IsRead
                 }).FirstOrDefault();
                // No match (wrong id, another company or soft-deleted) leaves the freshly built
                // empty DTO, so callers must check its _id rather than test for null.
                if (result != null)
                {
                    retval = result;
                }
            }
            catch (Exception ex)
            {
                retval = new NotificationDto();
            }
            return retval;
        }

        /// <summary>
        /// Builds a new entity field by field instead of storing the DTO, so the caller cannot set
        /// IsDeleted, CreatedDate or UpdatedDate. CreatedBy and UpdatedBy are both taken from
        /// UserCompanyID.
        /// </summary>
        public Notification CreateNotification(NotificationDto objNotification)
        {
            Notification retval = new Notification();
            try
            {
                // A null DTO inserts nothing and returns an empty Notification with no _id.
                if (objNotification != null)
                {
                    retval.UserCompanyID = objNotification.UserCompanyID;
                    retval.Title = objNotification.Title;
                    retval.Description = objNotification.Description;
                    retval.NotificationExpiryDate = objNotification.NotificationExpiryDate;
                    retval.NotificationDate = objNotification.NotificationDate;
                    retval.NotificationSentDate = objNotification.NotificationSentDate;
                    retval.TargetID = objNotification.TargetID;
                    retval.TargetType = objNotification.TargetType;
                    retval.CreatedBy = objNotification.UserCompanyID;
                    retval.UpdatedBy = objNotification.UserCompanyID;
                    retval.IsRead = objNotification.IsRead;
                    retval.IsSent = objNotification.IsSent;
                    retval.CreatedDate = DateTime.Now;
                    retval.UpdatedDate = DateTime.Now;
                    retval.IsDeleted = false;
                    _notification.InsertOne(retval);
                }
            }
            catch (Exception ex)
            {
                // On an insert error the caller gets an empty Notification, the same result as a
                // null DTO.
                retval = new Notification();
            }
            return retval;
        }

        /// <summary>
        /// Returns the stored document after editing. It returns null when no live notification has
        /// this id for the DTO's company, because FirstOrDefault yields null and retval is returned
        /// unchanged.
        /// </summary>
        public Notification UpdateNotification(string id, NotificationDto objNotification)
        {
            Notification retval = new Notification();
            try
            {
                // Reading UserCompanyID first means a null DTO throws here, and the catch then
                // returns an empty Notification.
                var userCompanyID = objNotification.UserCompanyID;
                retval = _notification.Find(x => x.IsDeleted == false && x._id == id && x.UserCompanyID == userCompanyID).FirstOrDefault();
                // UserCompanyID, CreatedBy and CreatedDate are not copied from the DTO, so
                // updating a notification cannot move it to another company.
                if (retval != null && !string.IsNullOrEmpty(retval._id))
                {
                    retval.Title = objNotification.Title;
                    retval.Description = objNotification.Description;
                    retval.NotificationExpiryDate = objNotification.NotificationExpiryDate;
                    retval.NotificationDate = objNotification.NotificationDate;
                    retval.NotificationSentDate = objNotification.NotificationSentDate;
                    retval.TargetID = objNotification.TargetID;
                    retval.TargetType = objNotification.TargetType;
                    retval.IsRead = objNotification.IsRead;
                    retval.IsSent = objNotification.IsSent;
                    retval.UpdatedBy = objNotification.UserCompanyID;
                    retval.UpdatedDate = DateTime.Now;
                    retval.IsDeleted = false;
                    // Replaces the whole document by _id. IsSent comes from the DTO, so an update
                    // can turn a sent notification back to unsent, and it becomes eligible for
                    // firing again if its date still matches.
                    _notification.ReplaceOne(x => x._id == retval._id, retval);
                }
            }
            catch (Exception ex)
            {
                retval = new Notification();
            }
            return retval;
        }

        /// <summary>
        /// Soft delete: the document stays in the collection with IsDeleted set to true. The result
        /// is true only when a live notification with this id and company was found and replaced. A
        /// missing, already deleted or foreign record, or any error, gives false.
        /// </summary>
        public bool DeleteNotification(string id, string userCompanyID)
        {
            bool retval = false;
            try
            {
                Notification objNotification = _notification.Find(m => m.IsDeleted == false && m._id == id
                && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objNotification != null)
                {
                    objNotification.UpdatedBy = userCompanyID;
                    objNotification.UpdatedDate = DateTime.Now;
                    objNotification.IsDeleted = true;
                    _notification.ReplaceOne(m => m._id == objNotification._id, objNotification);
                    retval = true;
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }

        public int AppGetUnReadNotificationCountByUserID(string userCompanyID)
        {
            int retval = 0;
            try
            {
                // ToList loads every unread live document of the company and counts them in
                // memory. The method returns 0 when there are none and also on error.
                var totalCount = _notification.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsRead == false).ToList().Count();
                if (totalCount > 0)
                {
                    retval = totalCount;
                }
            }
            catch (Exception ex)
            {
                retval = 0;
            }
            return retval;
        }

        /// <summary>
        /// Posts one FCM message and returns true only when the HTTP status is OK and the JSON
        /// reply deserializes with success set. The URL comes from the fcmUrl field, while the key
        /// and sender id come from the arguments.
        /// </summary>
        public bool SendPushNotification(string FcmToken, string Message, string Title, string userCompanyID, string applicationKey, string senderId, string targetType, string targetId)
        {
            bool retval = false;
            try
            {
                // With no device token nothing is sent and false is returned.
                if (string.IsNullOrEmpty(FcmToken))
                {
                    return retval;
                }
                var deviceToken = FcmToken;

                WebRequest tRequest = WebRequest.Create(fcmUrl);
                tRequest.Method = "post";
                tRequest.ContentType = "application/json";
                // In the payload, to is the device token. data carries targetType, targetId and
                // userCompanyID for the app to route on, and notification carries the visible
                // title and body.
                var data = new
                {
                    to = deviceToken,
                    data = new
                    {
                        targetType = targetType,
                        targetId = targetId,
                        userCompanyID = userCompanyID
                    },
                    notification = new
                    {
                        body = Message,
                        title = Title
                    }
                };

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                byte[] byteArray = Encoding.UTF8.GetBytes(json);

                // Headers.Add with a single "Name: value" string splits at the colon, which adds
                // the Authorization and Sender headers.
                tRequest.Headers.Add(string.Format("Authorization: key={0}", applicationKey));
                tRequest.Headers.Add(string.Format("Sender: id={0}", senderId));
                // ContentLength is the UTF-8 byte count, not the string length, and it must be set
                // before the request stream is opened.
                tRequest.ContentLength = byteArray.Length;

                using (Stream dataStream = tRequest.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);

                    // For HttpWebRequest, an error status such as 401 makes GetResponse throw a
                    // WebException. That lands in the outer catch and yields false.
                    using (WebResponse tResponse = tRequest.GetResponse())
                    {
                        try
                        {
                            var httpResponse = ((HttpWebResponse)tResponse);
                            string sResponseDescription = httpResponse.StatusDescription;

                            // Compares the enum name, so only HttpStatusCode.OK (200) goes on. Any
                            // other success code leaves retval false.
                            if (httpResponse.StatusCode.ToString() == "OK")
                            {
                                using (Stream dataStreamResponse = tResponse.GetResponseStream())
                                {
                                    using (StreamReader tReader = new StreamReader(dataStreamResponse))
                                    {
                                        var response = tReader.ReadToEnd();
                                        string htmlResponse = response;
                                        if (!string.IsNullOrEmpty(htmlResponse))
                                        {
                                            // The success value in the reply body decides the
                                            // result. An empty body or a null deserialization
                                            // keeps false.
                                            NotificationSendResponse values = Newtonsoft.Json.JsonConvert.DeserializeObject<NotificationSendResponse>(htmlResponse);
                                            if (values != null)
                                            {
                                                retval = values.success;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            retval = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }

        public NotificationResponseModel FireDateWiseAllNotification()
        {
            NotificationResponseModel retval = new NotificationResponseModel();
            try
            {
                List<Notification> notifications = new List<Notification>();
                
                // currentDate is today at the current hour and minute with seconds dropped: a run
                // at 14:37:52 gives 14:37:00. Alarm reminders must have NotificationDate exactly
                // equal to that, so only a run within the matching minute picks them up.
                var currentDateTime = DateTime.Now;
                var hours = currentDateTime.Hour;
                var minutes = currentDateTime.Minute;

                var currentDate = Convert.ToDateTime(currentDateTime.Date.AddHours(hours).AddMinutes(minutes));
                // Warranty notifications are collected only during the midnight hour (00:00 to
                // 00:59). They must have NotificationDate equal to today's midnight, since they
                // are compared with the date and not with the minute.
                if (hours == 0)
                {
                    var expiredNotifications = _notification.Find(x => x.IsDeleted == false && x.IsSent == false && x.TargetType.ToLower() == "product_warranty" && x.NotificationDate == currentDate.Date).ToList();
                    if (expiredNotifications != null && expiredNotifications.Count > 0)
                    {
                        notifications.AddRange(expiredNotifications);
                    }
                }

                // Alarm reminders are checked on every run. Both queries require IsSent to be
                // false, so a notification already sent is not picked again by a later run in the
                // same minute.
                var productNotifications = _notification.Find(x => x.IsDeleted == false && x.IsSent == false && x.TargetType.ToLower() == "alarm_reminder" 
                                           && x.NotificationDate == currentDate).ToList();
                if (productNotifications != null && productNotifications.Count > 0)
                {
                    notifications.AddRange(productNotifications);
                }

                if (notifications != null && notifications.Count > 0)
                {
                    // The distinct id list only decides whether to continue; the counts use the
                    // full list.
                    var notificationIDs = notifications.Select(x => x._id).Distinct().ToList();
                    if (notificationIDs != null && notificationIDs.Count > 0)
                    {
                        // TotalNotificationCount counts every collected notification. Each one
                        // later adds one to either FireNotificationCount or
                        // FailureNotificationCount, so after a full loop the two sum to the total.
                        retval.TotalNotificationCount = notifications.Count();
                        retval.FireNotificationCount = 0;
                        retval.FailureNotificationCount = 0;

                        foreach (var notification in notifications)
                        {
                            if (!string.IsNullOrEmpty(notification.UserCompanyID))
                            {
                                // Only live, non-web user-company records are looked up, so a
                                // notification owned by a web account, or one whose owner has no
                                // FCM token, counts as a failure.
                                var userDetail = _userCompany.Find(x => x.IsDeleted == false && x.IsWeb == false && x._id == notification.UserCompanyID).FirstOrDefault();
                                if (userDetail != null && !string.IsNullOrEmpty(userDetail._id) && !string.IsNullOrEmpty(userDetail.FCMToken))
                                {
                                    var customerSetting = _customerSetting.Find(x => x.IsDeleted == false && x.UserCompanyID == userDetail._id).FirstOrDefault();
                                    // The company needs a live customer setting with
                                    // IsAllowPushNotification true. Without it the notification
                                    // stays unsent and counts as failed.
                                    if (customerSetting != null && !string.IsNullOrEmpty(customerSetting._id) && customerSetting.IsAllowPushNotification)
                                    {
                                        var res = SendPushNotification(userDetail.FCMToken, notification.Description, notification.Title, userDetail._id, applicationKEY, senderID, notification.TargetType, notification.TargetID);
                                        if (res == true)
                                        {
                                            // Only successful sends are marked IsSent and saved,
                                            // so failed ones stay eligible for a later run while
                                            // their date still matches.
                                            notification.IsSent = true;
                                            notification.UpdatedDate = DateTime.Now;
                                            _notification.ReplaceOne(x => x._id == notification._id, notification);
                                            retval.FireNotificationCount = retval.FireNotificationCount + 1;
                                        }
                                        else
                                        {
                                            retval.FailureNotificationCount = retval.FailureNotificationCount + 1;
                                        }
                                    }
                                    else
                                    {
                                        retval.FailureNotificationCount = retval.FailureNotificationCount + 1;
                                    }
                                }
                                else
                                {
                                    retval.FailureNotificationCount = retval.FailureNotificationCount + 1;
                                }
                            }
                            else
                            {
                                retval.FailureNotificationCount = retval.FailureNotificationCount + 1;
                            }
                        }
                        // Success needs every collected notification to have fired: with 5
                        // collected and 4 fired, ResponseType is "Error".
                        if (retval.TotalNotificationCount == retval.FireNotificationCount)
                        {
                            retval.ResponseType = "Success";
                            retval.Message = "Today's all notifications are fired.";
                        }
                        else
                        {
                            retval.ResponseType = "Error";
                            retval.Message = "Sorry! Today's all notifications are not fired.";
                        }
                    }
                }
                else
                {
                    // Reached when neither query found anything due for this run.
                    retval.ResponseType = "Error";
                    retval.Message = "Sorry! Today's notifications data are not found.";
                }
            }
            catch (Exception ex)
            {
                // An exception replaces the partial counts with a fresh model that carries only
                // the exception message. Sends already saved before the error stay saved.
                retval = new NotificationResponseModel();
                retval.Message = ex.Message;
            }
            return retval;
        }
    }
}
