/*
 * Summary of a notification send run: outcome text plus counts of total, fired and failed
 * notifications.
 */
using System;

namespace IXVATO.API.Models
{
    public class NotificationResponseModel
    {
      
        public NotificationResponseModel()
        {
            // Starts as Error, so a response reports failure unless the sender overwrites it.
            ResponseType = "Error";
        }
        public String ResponseType { get; set; }
        public String Message { get; set; }
        public int TotalNotificationCount { get; set; }
        public int FireNotificationCount { get; set; }
        public int FailureNotificationCount { get; set; }
    }
}
