/*
 * Stores one webhook log entry: a type label, the logged item as text and its creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace IXVATO.API.Entities
{
    public class Webhookslog
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string type { get; set; }
        public string logitem { get; set; }
        public DateTime createdate { get; set; }
    }
}
