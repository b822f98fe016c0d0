/*
 * Deserialization shape for a push-send reply. Its snake_case names match the JSON keys, and a
 * results list holds the error text.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class NotificationSendResponse
    {


         
        public NotificationSendResponse() {
            // results starts empty, so a reply without it still gives a list to iterate.
            results = new List<NotificationResponseErrorModel>();
        }

        public string multicast_id { get; set; }
        public bool success { get; set; }
        public bool failure { get; set; }
        public string canonical_ids { get; set; }
        public List<NotificationResponseErrorModel> results { get; set; }
    }

    public class NotificationResponseErrorModel
    {
        
        public string Error { get; set; }
    }
}
