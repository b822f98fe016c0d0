/*
 * Holds one user's feature allowances under a package. Each limited feature has an allowance field
 * and a matching ...Used counter, and the remaining fields are on/off switches for chat, support,
 * branding and QR options. With no constructor, every count starts at 0, every switch at false and
 * every string at null.
 */
using System;

namespace IXVATO.API.Models
{
    public class UserPackageFeatureDto
    {
        public string _id { get; set; }
        public string SystemPackageId { get; set; }
        public string UserPackageId { get; set; }
        public string UserCompanyId { get; set; }
        public int APDynamicQrCodeCount { get; set; }
        public int APDynamicQrCodeCountUsed { get; set; }
        public int BulkQrCodeCount { get; set; }
        public int BulkQrCodeCountUsed { get; set; }
        public int DynamicQrCodeCount { get; set; }
        public int DynamicQrCodeCountUsed { get; set; }
        public int StaticQrCodeCount { get; set; }
        public int StaticQrCodeCountUsed { get; set; }
        /// <summary>
        /// Storage amounts are long while the other counters are int, so they can exceed
        /// 2,147,483,647. Assigning them to an int needs an explicit cast.
        /// </summary>
        public long DataStorageCount { get; set; }
        public long DataStorageCountUsed { get; set; }
        public int MonthlyScanCount { get; set; }
        public int MonthlyScanCountUsed { get; set; }
        public int SubAccountCount { get; set; }
        public int SubAccountCountUsed { get; set; }
        public bool IsChatEnabled { get; set; }
        /// <summary>
        /// The chat allowance breaks the naming pattern: NoOfChatUser is paired with
        /// NoOfChatUserCountUsed.
        /// </summary>
        public int NoOfChatUser { get; set; }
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
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsWeb { get; set; }

    }
}
