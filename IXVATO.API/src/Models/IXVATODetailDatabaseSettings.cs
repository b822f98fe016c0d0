/*
 * Holds one string setting per named collection, plus a connection string and a database name, as
 * a plain object with public getters and setters. No logic runs here. Nothing checks that a value
 * was supplied, and nothing checks that two names differ, so every property simply keeps whatever
 * was last assigned to it.
 */
namespace IXVATO.API.Models
{
	/// <summary>
	/// Implements ISTTDetailDatabaseSettings, so code that depends on that interface can be handed
	/// this object.
	/// </summary>
	public class IXVATODetailDatabaseSettings : ISTTDetailDatabaseSettings
    {
        /// <summary>
        /// Each `= null!` initializer leaves the property null while the nullable checker treats it
        /// as non-null. A setting that is never assigned therefore reads as null at run time, and
        /// the compiler gives no warning about it.
        /// </summary>
        public string QrcodeBatchNumber { get; set; } = null!;
        public string ArticleProductCollectionName { get; set; } = null!;

        public string ArticleProductSegmentCollectionName { get; set; } = null!;

        public string ArticleProductAttributeCollectionName { get; set; } = null!;

        public string AttributeValueCollectionName { get; set; } = null!;

        public string AttributeValueMappingCollectionName { get; set; } = null!;

        public string AuditTrialCollectionName { get; set; } = null!;

        public string CategoryCollectionName { get; set; } = null!;

        public string CertificateCollectionName { get; set; } = null!;
        public string ChatMessageCollectionName { get; set; } = null!;

        public string ConfigurationCollectionName { get; set; } = null!;

        public string EmailQueueCollectionName { get; set; } = null!;

        public string ErrorLogCollectionName { get; set; } = null!;

        public string ExternalLinkCollectionName { get; set; } = null!;

        public string FileUploadCollectionName { get; set; } = null!;

        public string GenericListingCollectionName { get; set; } = null!;

        public string LabelCollectionName { get; set; } = null!;

        public string LanguageCollectionName { get; set; } = null!;

        public string LocaleStringResourceCollectionName { get; set; } = null!;

        public string SystemPackageCollectionName { get; set; } = null!;

        public string RoleCollectionName { get; set; } = null!;

        public string UserCompanyCollectionName { get; set; } = null!;

        public string VendorCollectionName { get; set; } = null!;
        /// <summary>
        /// The properties below follow the same pattern. Adding a collection means adding another
        /// string property with the same `null!` default.
        /// </summary>
        public string QrCodeResourceCollectionName { get; set; } = null!;

        public string QrCodeExternalLinkCollectionName { get; set; } = null!;
        public string CustomerSettingCollectionName { get; set; } = null!;
        public string AlarmReminderCollectionName { get; set; } = null!;
        public string NotificationCollectionName { get; set; } = null!;
        public string FaqCollectionName { get; set; } = null!;
        public string LoginHistoryCollectionName { get; set; } = null!;
        public string CmsPageCollectionName { get; set; } = null!;
        public string QRCodeScanHistoryCollectionName { get; set; } = null!;

        public string UserPaymentCollectionName { get; set; } = null!;

        public string UserPaymentMethodCollectionName { get; set; } = null!;

        public string ChatMessageRoomCollectionName { get; set; } = null!;
        public string UserPackageCollectionName { get; set; } = null!;
        public string UserPackageFeatureCollectionName { get; set; } = null!;
        public string WebhookslogCollectionName { get; set; } = null!;
        public string UserPackagePaymentCollectionName { get; set; } = null!;
        public string EmailSMTPCollectionName { get; set; } = null!;
        public string SystemPackagePriceCollectionName { get; set; } = null!;
        public string EmailHtmlTemplateCollectionName { get; set; } = null!;
        public string EmailchatmessageCollectionName { get; set; } = null!;
        public string EmailchatMessageRoomCollectionName { get; set; } = null!;
        public string DefaultThemeCollectionName { get; set; } = null!;
        public string ProductQrcodeThemeCollectionName { get; set; } = null!;
        public string ShortUrlCollectionName { get; set; } = null!;
		/// <summary>
		/// ConnectionString and DatabaseName have the same `null!` default as the collection names.
		/// An unset connection string shows up only as a null at the point where it is used.
		/// </summary>
		public string ConnectionString { get; set; } = null!;

        public string DatabaseName { get; set; } = null!;

       
    }
}
