/*
 * Mirrors the outer shape of a Stripe webhook event for Newtonsoft.Json. It holds the event id,
 * API version and type, plus a data block with the affected object's id, status, start date and
 * latest invoice.
 */
using Newtonsoft.Json;

namespace IXVATO.API.Models
{
    public class StripeEventDeSerilizeModel
    {

        public string id { get; set; }

        public string api_version { get; set; }

        public dataModel data { get; set; }

        public string type { get; set; }
    }

    public class dataModel
    {
        /// <summary>
        /// The JSON key "object" is a C# keyword, so it is mapped onto objectName here.
        /// </summary>
        [JsonProperty("object")]
        public objectModel objectName { get; set; }

        public bool livemode { get; set; }

        public int pending_webhooks { get; set; }
    }

    public class objectModel
    {
        public string id { get; set; }

        public string status { get; set; }

        public string start_date { get; set; }  

        public string latest_invoice { get; set; }  

    }


}
