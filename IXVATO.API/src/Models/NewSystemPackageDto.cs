/*
 * Definition of a subscription package: feature flags, quota counts, Stripe product and price ids,
 * and a list of prices per currency.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class NewSystemPackageDto
    {
        /// <summary>
        /// Only IsAutoRenewal and IsAdsAllow default to true. Every other flag starts false and
        /// every count starts at zero, so a new package begins inactive, non-custom and with no
        /// quotas until it is filled in.
        /// </summary>
        public NewSystemPackageDto() {
          
            IsCustom = false;
            IsWeb = false;
            IsAutoRenewal = true;
            IsAdsAllow = true;
            ArticalSavingCount = 0;
            IsActive = false;
            IsCash = false;
            PackagePriceList = new List<CurrencyPriceDto>();
        }
        public string _id { get; set; }
        public string? CategoryId { get; set; }
        public string? PackageName { get; set; }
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
        /// DataStorageCount is a long, unlike the int counts, so it can go past int.MaxValue
        /// (2,147,483,647).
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
        public string? CreatedBy { get; set; }
        public string? UpdatedBy { get; set; }
        /// <summary>
        /// An unset DateTime reads DateTime.MinValue, not null.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }



        public string? StripeProductID { get; set; }
        public string? StripePriceID { get; set; }
        public bool IsDefault { get; set; }
        public bool IsActive { get; set; }
        public string? UserID { get; set; }
        public bool IsMonthly { get; set; }
        public bool IsCash { get; set; }

        /// <summary>
        /// The constructor creates this list empty, so callers can add prices without a null check.
        /// </summary>
        public List<CurrencyPriceDto> PackagePriceList { get; set; }

    }
}
