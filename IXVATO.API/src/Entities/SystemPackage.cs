/*
 * Defines a subscription package as a MongoDB document: a name, category, billing and feature
 * flags, and numeric limits for QR codes, scans, storage, sub-accounts and chat users.
 * UserPackageFeature repeats these limit and flag names, each numeric limit with a matching Used
 * counter. SystemPackagePrice points back here through SystemPackageID.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    public class SystemPackage
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string CategoryId { get; set; }
        public string PackageName { get; set; }
        public bool IsCustom { get; set; }
        public bool IsWeb { get; set; }
        public bool IsMonthly { get; set; }
        public bool IsAutoRenewal { get; set; }
        public bool IsAdsAllow { get; set; }
        public int ArticalSavingCount { get; set; }
        public int APDynamicQrCodeCount { get; set; }
        public int BulkQrCodeCount { get; set; }
        public int DynamicQrCodeCount { get; set; }
        public int StaticQrCodeCount { get; set; }
        /// <summary>
        /// Stored as long, like DataStorageCountUsed and UserCompany.TotalFileSize, so the limit
        /// can go past the int range of about 2.1 billion.
        /// </summary>
        public long DataStorageCount { get; set; }
        public int MonthlyScanCount { get; set; }
        public int SubAccountCount { get; set; }
        public bool IsChatEnabled { get; set; }
        public int NoOfChatUser { get; set; }
        public bool IsSSLCertificate { get; set; }
        public bool IsAdvanceQrCodeSearch { get; set; }
        public bool IsQrCodeSaveInWallet { get; set; }
        public bool IsQrCodeCategoryManaged { get; set; }
        public bool IsExportQrCode { get; set; }
        public bool IsEmailSupport { get; set; }
        public bool IsIndividualSupport { get; set; }
        public bool IsIndividualPhoneSupport { get; set; }
        public bool IsWhiteLabelling { get; set; }
        public bool IsYourBranding { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public string StripeProductID { get; set; }
        /// <summary>
        /// Only this flag has an initializer; every other bool starts false and every count starts
        /// at 0 by C# defaults until set.
        /// </summary>
        public bool IsDefault { get; set; } = false;
    }
}
