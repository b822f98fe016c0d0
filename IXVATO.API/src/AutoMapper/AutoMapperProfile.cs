using IXVATO.API.Entities;
using IXVATO.API.Models;
using AutoMapper;

namespace IXVATO.API.AutoMapper
{
    /// <summary>
    /// entity to Model and vice versa
    /// </summary>
    public class AutoMapperProfile : Profile
    {
        /// <summary>
        /// Configure AutoMapper
        /// </summary>
        public AutoMapperProfile()
        {
            // AutoMapper maps run in one direction only, so each type needs both a DTO-to-entity
            // and an entity-to-DTO line. Dropping either one makes mapping in that direction throw
            // at run time, because no type map is registered for it.
            CreateMap<ArticleProductAttributeDto, ArticleProductAttribute>(); // Model to Entity
            CreateMap<ArticleProductAttribute, ArticleProductAttributeDto>(); // Entity to Model

            // Each pair below follows the same rule: one registration per direction, no member
            // configuration. A new entity/DTO pair needs both lines added here before either side
            // can be mapped.
            CreateMap<ArticleProductDto, ArticleProduct>(); // Model to Entity
            CreateMap<ArticleProduct, ArticleProductDto>(); // Entity to Model

            CreateMap<ArticleProductSegmentDto, ArticleProductSegment>(); // Model to Entity
            CreateMap<ArticleProductSegment, ArticleProductSegmentDto>(); // Entity to Model

            CreateMap<AttributeValueDto, AttributeValue>(); // Model to Entity
            CreateMap<AttributeValue, AttributeValueDto>(); // Entity to Model

            CreateMap<AttributeValueMappingDto, AttributeValueMapping>(); // Model to Entity
            CreateMap<AttributeValueMapping, AttributeValueMappingDto>(); // Entity to Model

            CreateMap<AuditTrialDto, AuditTrial>(); // Model to Entity
            CreateMap<AuditTrial, AuditTrialDto>(); // Entity to Model

            CreateMap<CategoryDto, Category>(); // Model to Entity
            CreateMap<Category, CategoryDto>(); // Entity to Model

            CreateMap<CertificateDto, Certificate>(); // Model to Entity
            CreateMap<Certificate, CertificateDto>(); // Entity to Model

            CreateMap<ChatMessageDto, ChatMessage>(); // Model to Entity
            CreateMap<ChatMessage, ChatMessageDto>(); // Entity to Model

            CreateMap<ConfigurationDto, Configuration>(); // Model to Entity
            CreateMap<Configuration, ConfigurationDto>(); // Entity to Model

            CreateMap<EmailQueueDto, EmailQueue>(); // Model to Entity
            CreateMap<EmailQueue, EmailQueueDto>(); // Entity to Model

            CreateMap<ErrorLogDto, ErrorLog>(); // Model to Entity
            CreateMap<ErrorLog, ErrorLogDto>(); // Entity to Model

            CreateMap<ExternalLinkDto, ExternalLink>(); // Model to Entity
            CreateMap<ExternalLink, ExternalLinkDto>(); // Entity to Model

            CreateMap<FileUploadDto, FileUpload>(); // Model to Entity
            CreateMap<FileUpload, FileUploadDto>(); // Entity to Model

            CreateMap<GenericListingDto, GenericListing>(); // Model to Entity
            CreateMap<GenericListing, GenericListingDto>(); // Entity to Model

            CreateMap<LabelDto, Label>(); // Model to Entity
            CreateMap<Label, LabelDto>(); // Entity to Model

            CreateMap<LanguageDto, Language>(); // Model to Entity
            CreateMap<Language, LanguageDto>(); // Entity to Model

            CreateMap<LocaleStringResourceDto, LocaleStringResource>(); // Model to Entity
            CreateMap<LocaleStringResource, LocaleStringResourceDto>(); // Entity to Model

            CreateMap<SystemPackageDto, SystemPackage>(); // Model to Entity
            CreateMap<SystemPackage, SystemPackageDto>(); // Entity to Model

            CreateMap<RoleDto, Role>(); // Model to Entity
            CreateMap<Role, RoleDto>(); // Entity to Model

            CreateMap<QrCodeResourceDto, QrCodeResource>(); // Model to Entity
            CreateMap<QrCodeResource, QrCodeResourceDto>(); // Entity to Model

            // This DTO type is spelled with an upper-case "DTO" suffix. The generic arguments must
            // name that exact type.
            CreateMap<QrCodeExternalLinkDTO, QrCodeExternalLink>(); // Model to Entity
            CreateMap<QrCodeExternalLink, QrCodeExternalLinkDTO>(); // Entity to Model

            CreateMap<UserCompanyDto, UserCompany>(); // Model to Entity
            CreateMap<UserCompany, UserCompanyDto>(); // Entity to Model

            CreateMap<VendorDto, Vendor>(); // Model to Entity
            CreateMap<Vendor, VendorDto>(); // Entity to Model

            CreateMap<CustomerSettingDto, CustomerSetting>(); // Model to Entity
            CreateMap<CustomerSetting, CustomerSettingDto>(); // Entity to Model

            CreateMap<AlarmReminderDto, AlarmReminder>(); // Model to Entity
            CreateMap<AlarmReminder, AlarmReminderDto>(); // Entity to Model

            CreateMap<NotificationDto, Notification>(); // Model to Entity
            CreateMap<Notification, NotificationDto>(); // Entity to Model

            CreateMap<FaqDto, Faq>(); // Model to Entity
            CreateMap<Faq, FaqDto>(); // Entity to Model

            CreateMap<LoginHistoryDto, LoginHistory>(); // Model to Entity
            CreateMap<LoginHistory, LoginHistoryDto>(); // Entity to Model

            CreateMap<CmsPageDto, CmsPage>(); // Model to Entity
            CreateMap<CmsPage, CmsPageDto>(); // Entity to Model

            CreateMap<UserPaymentDto, UserPayment>(); // Model to Entity
            CreateMap<UserPayment, UserPaymentDto>(); // Entity to Model

            CreateMap<UserPaymentMethodDto, UserPaymentMethod>(); // Model to Entity
            CreateMap<UserPaymentMethod, UserPaymentMethodDto>(); // Entity to Model

            CreateMap<ChatMessageRoomDto, ChatMessageRoom>(); // Model to Entity
            CreateMap<ChatMessageRoom, ChatMessageRoomDto>(); // Entity to Model

            CreateMap<UserPackageDto, UserPackage>(); // Model to Entity
            CreateMap<UserPackage, UserPackageDto>(); // Entity to Model

            CreateMap<UserPackageFeatureDto, UserPackageFeature>(); // Model to Entity
            CreateMap<UserPackageFeature, UserPackageFeatureDto>(); // Entity to Model

            CreateMap<SystemPackagePriceDto, SystemPackagePrice>(); // Model to Entity
            CreateMap<SystemPackagePrice, SystemPackagePriceDto>(); // Entity to Model

            CreateMap<EmailSMTPDto, EmailSMTP>(); // Model to Entity
            CreateMap<EmailSMTP, EmailSMTPDto>(); // Entity to Model

            CreateMap<EmailHtmlTemplateDto, EmailHtmlTemplate>(); // Model to Entity
            CreateMap<EmailHtmlTemplate, EmailHtmlTemplateDto>(); // Entity to Model
        }
    }
}
