/*
 * Full description of a package: quota counts, feature flags, audit fields, Stripe product and
 * price IDs, and currency data. The constructor sets only some defaults. A new package is
 * non-custom, not web, inactive and not cash, with auto-renewal and ads allowed and an empty
 * currency list. Every other count is 0 and every other flag is false.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class SystemPackageDto
    {
        public SystemPackageDto() 
        {
            IsCustom = false;
            IsWeb = false;
            IsAutoRenewal = true;
            IsAdsAllow = true;
            ArticalSavingCount = 0;
            IsActive = false;
            IsCash = false;
            CurrencyList = new List<CurrencyDto>();
        }

        public string _id { get; set; }
        public string CategoryId { get; set; }
        public string PackageName { get; set; }
        public bool IsCustom { get; set; }
        public bool IsWeb { get; set; }
        public bool IsAutoRenewal { get; set; }
        public bool IsAdsAllow { get; set; }
        public int ArticalSavingCount { get; set; }
        public int APDynamicQrCodeCount { get; set; }
        public int BulkQrCodeCount { get; set; }
        public int DynamicQrCodeCount { get; set; }
        public int StaticQrCodeCount { get; set; }
        /// <summary>
        /// DataStorageCount is a long, unlike the int quotas around it.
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

        /// <summary>
        /// StripeProductID and StripePriceID are plain strings with no default, so they stay null
        /// until set.
        /// </summary>
        public string StripeProductID { get; set; }

        public string StripePriceID { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; }

        public string UserID { get; set; }

        public bool IsMonthly { get; set; }

        public bool IsCash { get; set; }

        /// <summary>
        /// CurrencyID holds a single currency ID, while CurrencyList holds full currency entries.
        /// Nothing here keeps the two consistent.
        /// </summary>
        public string CurrencyID { get; set; }
        public List<CurrencyDto> CurrencyList { get; set; }
    }
}
