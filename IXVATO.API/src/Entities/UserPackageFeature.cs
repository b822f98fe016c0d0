/*
 * Holds the feature allowance granted to one account under one subscription, tied together by
 * SystemPackageId, UserPackageId and UserCompanyId. It carries the same limit and flag names as
 * SystemPackage and stores a Used counter beside each numeric limit.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    public class UserPackageFeature
    {        
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string SystemPackageId { get; set; }
        public string UserPackageId { get; set; }
        public string UserCompanyId { get; set; }
        /// <summary>
        /// No property has an initializer, so on a new object every counter starts at 0, every flag
        /// at false and every ID at null.
        /// </summary>
        public bool IsAdsAllow { get; set; }
        public int ArticalSavingCount { get; set; }
        public int ArticalSavingCountUsed { get; set; }
        public int APDynamicQrCodeCount { get; set; }
        public int APDynamicQrCodeCountUsed { get; set; }
        public int BulkQrCodeCount { get; set; }
        public int BulkQrCodeCountUsed { get; set; }
        public int DynamicQrCodeCount { get; set; }
        public int DynamicQrCodeCountUsed { get; set; }
        public int StaticQrCodeCount { get; set; }
        public int StaticQrCodeCountUsed { get; set; }
        /// <summary>
        /// Both storage figures are long, matching SystemPackage.DataStorageCount.
        /// </summary>
        public long DataStorageCount { get; set; }
        public long DataStorageCountUsed { get; set; }
        public int MonthlyScanCount { get; set; }
        public int MonthlyScanCountUsed { get; set; }
        public int SubAccountCount { get; set; }
        public int SubAccountCountUsed { get; set; }
        public bool IsChatEnabled { get; set; }
        public int NoOfChatUser { get; set; }
        /// <summary>
        /// The chat counter is named NoOfChatUserCountUsed and pairs with NoOfChatUser, breaking
        /// the Count and CountUsed naming used by the other limits.
        /// </summary>
        public int NoOfChatUserCountUsed { get; set; }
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
        /// <summary>
        /// IsActive and IsDeleted are independent; nothing in this class ties them, so a record can
        /// be inactive without being deleted.
        /// </summary>
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsWeb { get; set; }
    }
}
