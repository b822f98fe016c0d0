/*
 * Flattens one package and one of its prices into a single object. It carries the same quota
 * counts and feature flags as SystemPackageDto, plus a price ID, an amount and currency names.
 * There is no constructor, so every count is 0, every flag false and every string null until set.
 */
namespace IXVATO.API.Models
{
    public class SinglePagePackageModel
    {
        public string? _id { get; set; }
        public string? CategoryId { get; set; }
        public string? PackageName { get; set; }

        public string? PriceId { get; set; }
        /// <summary>
        /// Price is a decimal, which keeps money amounts exact instead of using binary floating
        /// point.
        /// </summary>
        public decimal Price { get; set; }
        public string? CurrencyID { get; set; }
        public string? CurrencyName { get; set; }
        public string? CurrencyOtherName { get; set; }
        public bool IsWeb { get; set; }
        public bool IsMonthly { get; set; }
        public int ArticalSavingCount { get; set; }
        public int APDynamicQrCodeCount { get; set; }
        public int BulkQrCodeCount { get; set; }
        public int DynamicQrCodeCount { get; set; }
        public int StaticQrCodeCount { get; set; }
        /// <summary>
        /// DataStorageCount is a long while the other quotas are int, so it can exceed int.MaxValue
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
    }
}
