/*
 * Deserialization target for Stripe webhook event JSON, read through Newtonsoft.Json. The event
 * wraps data, whose object field holds Stripe object fields such as subscription, invoice and
 * payment fields, all in one LatestobjectModel. Fields that a given event type lacks stay at their
 * defaults. The constructors pre-create the nested data, object, items, plan and price objects, so
 * when JSON omits one of them an empty instance remains rather than null. Some invoice payloads
 * carry the subscription id only under parent, and the subscription property resolves it from
 * there.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace IXVATO.API.Models
{
    public class LatestStripeEventDeSerilizeModel
    {
        public LatestStripeEventDeSerilizeModel() {

            data = new LatestdataModel();
        }
        public string id { get; set; }
        public string? api_version { get; set; }
        public LatestdataModel? data { get; set; }
        public string? type { get; set; }

    }




    public class LatestdataModel
    {
        public LatestdataModel()
        {
            objectName = new LatestobjectModel();
            livemode = false;
            pending_webhooks = 0;
        }

        /// <summary>
        /// The JSON key object is a C# keyword, so this attribute maps it onto objectName.
        /// </summary>
        [JsonProperty("object")]
        public LatestobjectModel objectName { get; set; }
       
        public bool livemode { get; set; }
       
        public int pending_webhooks { get; set; }
    }

    public class LatestobjectModel
    {
        public LatestobjectModel() {

            items = new ItemsModel();
        }
        public string customer { get; set; }

        public string? id { get; set; }

        public ItemsModel? items { get; set; }

        public string? invoice { get; set; }


        public string latest_invoice { get; set; }
        public bool livemode { get; set; }

        public string? default_payment_method { get; set; }

        public string? payment_method { get; set; }

        [JsonProperty("metadata")]

        public Dictionary<string, string>? Metadata { get; set; }

        public string? status { get; set; }

        public string failure_message { get; set; }

        public string billing_reason
        {
            get;
            set;
        }

        /// <summary>
        /// Since Stripe API version 2025-03-31.basil an invoice names its subscription under
        /// parent.subscription_details.subscription; it is read from there when not given here.
        /// </summary>
        public string subscription
        {
            // A top-level value wins when set. Otherwise each ?. step yields null if parent or
            // subscription_details is absent. Example: with no top-level subscription and
            // parent.subscription_details.subscription = "sub_A", the getter returns "sub_A".
            get => _subscription ?? parent?.subscription_details?.subscription;
            // Writes only the backing field. A JSON null here still lets the getter fall back to
            // parent.
            set => _subscription = value;
        }
        private string _subscription;

        public ParentModel? parent { get; set; }

        public string invoice_pdf
        {
            get;
            set;
        }
        public CancellationModel? cancellation_details { get; set; }

        public Line? lines { get; set; }


    }

    public class ParentModel
    {
        public SubscriptionDetailsModel? subscription_details { get; set; }
    }

    public class SubscriptionDetailsModel
    {
        public string? subscription { get; set; }
    }

    public class CancellationModel
    {
        public string? comment { get; set; }
        public string? reason { get; set; }
    }

    public class ItemsModel
    {
        public ItemsModel() { 
        data = new List<ItemsdataModel>();
        }
    public string? url { get; set; }
    public bool has_more { get; set; }
    public List<ItemsdataModel>? data { get; set; }
    }
    public class ItemsdataModel
    {
        public ItemsdataModel() {
            plan = new PlanModel();
            price = new PriceModel();
        }
        public string? id { get; set; }
    public string? billing_thresholds { get; set; }
    public string? created { get; set; }
    public PlanModel? plan { get; set; }
    public PriceModel price { get; set; }
    public int quantity { get; set; }
    public string? subscription { get; set; }
}

public class PlanModel
{
    public string? active { get; set; }
    public string? currency { get; set; }
    public string? id { get; set; }
    public string? interval { get; set; }
    public string? interval_count { get; set; }
    [JsonProperty("metadata")]
    public Dictionary<string, string>? Metadata { get; set; }
    public string? product { get; set; }
}

public class PriceModel
{
    public string? id { get; set; }
    public string? active { get; set; }
    /// <summary>
    /// Stripe gives unit_amount in the currency's smallest unit. For example, 1999 is 19.99 in a
    /// two-decimal currency. unit_amount_decimal holds the same price with fractional precision.
    /// </summary>
    public long unit_amount { get; set; }
    public decimal unit_amount_decimal { get; set; }
}
/// <summary>
/// Holds an invoice's line list, whose entries sit under data.
/// </summary>
public class Line
    {

        [JsonProperty("object")]
        public string? objectName { get; set; }


        public List<LineItem> data { get; set; }


    }

  
    public class LineItem
    {

        [JsonProperty("object")]
        public string? objectName { get; set; }


        public string? amount { get; set; }

        public string? currency { get; set; }

        /// <summary>
        /// This property has no JsonProperty, but Newtonsoft matches names case-insensitively when
        /// reading, so the JSON metadata key still binds here.
        /// </summary>
        public Dictionary<string, string>? Metadata { get; set; }

        public string? subscription { get; set; }

    }

}
