/*
 * Maps one short link as a MongoDB document, storing a domain and short identifier next to the
 * long target URL, its parameters and a static flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace IXVATO.API.Entities
{
    public class ShortUrl 
    {

        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string DomainName { get; set; }

        public string MapId { get; set; }

        public string Render { get; set; }

        public string Maptarget { get; set; }

        public string Shortguid { get; set; }

        public string LongUrl { get; set; }

        public bool Static { get; set; }

        public string UrlParameters { get; set; }
        /// <summary>
        /// System.Text.Json skips the soft-delete flag and the audit fields below when writing or
        /// reading JSON, but MongoDB still stores them because BSON mapping ignores this attribute.
        /// </summary>
        [JsonIgnore]
        public bool IsDeleted { get; set; } = false;

        [JsonIgnore]
        public string CreatedBy { get; set; }

        [JsonIgnore]
        public string UpdatedBy { get; set; }
        [JsonIgnore]
        public DateTime CreatedDate { get; set; }

        [JsonIgnore]
        public DateTime UpdatedDate { get; set; }

    }
}
