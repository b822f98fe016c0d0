/*
 * Request body for an abuse report: a report type, the reporter's login email, the product link
 * and the reporter's location as latitude, longitude, country and city.
 */
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class AbusereportModels
    {
        [DefaultValue("1")]
        public string AbusereportTypes { get; set; }

        [DefaultValue("jane.doe@mail.example")]
        public string LoginEmail { get; set; }

        [DefaultValue("https://shop.example/")]
        public string productlink { get; set; }

        /// <summary>
        /// The coordinates are strings, so nothing here enforces a numeric format or range.
        /// </summary>
        [DefaultValue("21.2587186")]
        public string latitude { get; set; }

        [DefaultValue("81.6295007")]
        public string longitude { get; set; }

        [DefaultValue("India")]
        public string Country { get; set; }

        [DefaultValue("Surat")]
        public string City { get; set; }

    }
}
