/*
 * Describes the database settings the API reads: a connection string, a database name and one
 * collection name for each kind of stored record. This lets each record type be pointed at a
 * collection through configuration instead of being fixed in code. Every member is a string that
 * can be read and written.
 */
using IXVATO.API.Entities;

namespace IXVATO.API.Models
{
    public interface ISTTDetailDatabaseSettings
    {
        /// <summary>
        /// Each member ending in CollectionName holds the collection name for the record type named
        /// by its prefix; for example, VendorCollectionName is the one for vendors.
        /// </summary>
        string ArticleProductCollectionName { get; set; }
        string ArticleProductSegmentCollectionName { get; set; }
        string ArticleProductAttributeCollectionName { get; set; }
        string AttributeValueCollectionName { get; set; }
        string AttributeValueMappingCollectionName { get; set; }
        string AuditTrialCollectionName { get; set; }
        string CategoryCollectionName { get; set; }
        string CertificateCollectionName { get; set; }
        string ChatMessageCollectionName { get; set; }
        string ConfigurationCollectionName { get; set; }
        string EmailQueueCollectionName { get; set; }
        string ErrorLogCollectionName { get; set; }
        string ExternalLinkCollectionName { get; set; }
        string FileUploadCollectionName { get; set; }
        string GenericListingCollectionName { get; set; }
        string LabelCollectionName { get; set; }
        string LanguageCollectionName { get; set; }
        string LocaleStringResourceCollectionName { get; set; }
        string SystemPackageCollectionName { get; set; }
        string RoleCollectionName { get; set; }
        string UserCompanyCollectionName { get; set; }
        string VendorCollectionName { get; set; }
        string QrCodeResourceCollectionName { get; set; }
        string QrCodeExternalLinkCollectionName { get; set; }
        string CustomerSettingCollectionName { get; set; }
        string AlarmReminderCollectionName { get; set; }
        string NotificationCollectionName { get; set; }
        string FaqCollectionName { get; set; }
        string LoginHistoryCollectionName { get; set; }
        string CmsPageCollectionName { get; set; }
        string QRCodeScanHistoryCollectionName { get; set; }
        string UserPaymentCollectionName { get; set; }
        string UserPaymentMethodCollectionName { get; set; }
        string ChatMessageRoomCollectionName { get; set; }
        string UserPackageCollectionName { get; set; }
        string UserPackageFeatureCollectionName { get; set; }
        string WebhookslogCollectionName { get; set; }
        string UserPackagePaymentCollectionName { get; set; }
        string EmailSMTPCollectionName { get; set; }//SMTP
        string SystemPackagePriceCollectionName { get; set; }
        string EmailHtmlTemplateCollectionName { get; set; }//email html template
        /// <summary>
        /// This is a separate setting from ChatMessageCollectionName and
        /// ChatMessageRoomCollectionName, so the two can be given different collections.
        /// </summary>
        string EmailchatmessageCollectionName { get; set; }//chatmessage
        string EmailchatMessageRoomCollectionName { get; set; }//chatMessageRoom
        string DefaultThemeCollectionName { get; set; }
        string ProductQrcodeThemeCollectionName { get; set; }
        string ShortUrlCollectionName { get; set; }

        /// <summary>
        /// QrcodeBatchNumber is the only member that neither ends in CollectionName nor locates the
        /// database.
        /// </summary>
        string QrcodeBatchNumber { get; set; }
        /// <summary>
        /// ConnectionString and DatabaseName locate the data store itself, beside the per-record
        /// collection names above.
        /// </summary>
        string ConnectionString { get; set; }
        string DatabaseName { get; set; }


    }
}
