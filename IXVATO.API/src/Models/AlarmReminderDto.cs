/*
 * Reminder tied to an article or product. TargetID and TargetType say what it refers to, AlarmDate
 * and AlarmTime say when it fires, and RepeatOptionID with the optional RepeatOptionDetail says
 * how it repeats. It also carries audit fields and a nested ArticleProductDetail.
 */
using IXVATO.API.Entities;
using System;
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class AlarmReminderDto
    {
        /// <summary>
        /// New reminders start switched on; a bool would otherwise start false.
        /// ArticleProductDetail is allocated empty, and ArticleProductDto's own constructor creates
        /// only an empty reminder list, so this nesting does not recurse.
        /// </summary>
        public AlarmReminderDto()
        {
            ArticleProductDetail = new ArticleProductDto();
            IsOn = true;
        }
        [DefaultValue("6179cd821de2e56ff71e9006")]
        public string _id { get; set; }

        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string UserCompanyID { get; set; }

        [DefaultValue("First Reminder")]
        public string Name { get; set; }

        [DefaultValue("2021-09-12")]
        public DateTime AlarmDate { get; set; }
        /// <summary>
        /// AlarmTime is a string kept apart from AlarmDate; nothing here combines the two or checks
        /// the time's format.
        /// </summary>
        [DefaultValue("11:54")]
        public string AlarmTime { get; set; }

        [DefaultValue("65017b14b3bcb958076b4832")]
        public string RepeatOptionID { get; set; }

        public GenericListingDto? RepeatOptionDetail { get; set; }

        [DefaultValue("61829fb5b3bcb96531cfb14b")]
        public string TargetID { get; set; }

        [DefaultValue("Article / Product ")]
        public string TargetType { get; set; }
        [DefaultValue("false")]
        public bool IsDeleted { get; set; }
        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string CreatedBy { get; set; }
        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string UpdatedBy { get; set; }
        [DefaultValue("2021-09-12")]
        public DateTime CreatedDate { get; set; }
        [DefaultValue("2021-09-12")]
        public DateTime UpdatedDate { get; set; }

        [DefaultValue("true")]
        public bool IsOn { get; set; }

        public DateTimeOffset? AlarmServerDateTime { get; set; }

        public ArticleProductDto ArticleProductDetail { get; set; }
    }
}
