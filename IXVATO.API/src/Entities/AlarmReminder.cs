/*
 * Maps a stored reminder: a date with a separate time string, a repeat choice kept both as an ID
 * and as an embedded listing, and a target given by ID and type. New reminders start switched on
 * with an empty repeat listing.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    public class AlarmReminder
    {
        public AlarmReminder()
        {
            RepeatOptionDetail = new GenericListing();
            IsOn = true;
        }

        /// <summary>
        /// _id is a string in C# but is stored as a BSON ObjectId, so any value set here must be a
        /// valid ObjectId string.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string? _id { get; set; }
        public string UserCompanyID { get; set; }
        public string Name { get; set; }
        public DateTime AlarmDate { get; set; }
        public string AlarmTime { get; set; }
        public string RepeatOptionID { get; set; }
        public GenericListing RepeatOptionDetail { get; set; }
        public string TargetID { get; set; }
        public string TargetType { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }

        public bool IsOn { get; set; }
        public DateTimeOffset? AlarmServerDateTime { get; set; }
    }
}
