/*
 * Full view of an article or product as the API exchanges it. It holds the stored IDs and the
 * detail object looked up for each, pricing, many Is...Display switches, QR-code and owner data,
 * and child collections for attributes, images, certificates, segments, variant mappings and
 * reminders. RelatedproductModel is a slim summary of another product, used in the Relatedproduct
 * list. The constructor creates every nested object and list, though not the strings, so code can
 * read into them without null checks.
 */
using IXVATO.API.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXVATO.API.Models
{

    public class ArticleProductDto
    {
        /// <summary>
        /// The nested detail objects are allocated up front, so a read such as Categorydetail.Name
        /// works on a fresh instance even when no lookup has filled it.
        /// </summary>
        public ArticleProductDto()
        {
            UserDetail = new UserCompanyDto();
            Relatedproduct = new List<RelatedproductModel>();
            Categorydetail = new CategoryDto();
            SubCategoryDetail = new CategoryDto();
            CertificateDetail = new List<CertificateDto>();
            CurrencyDetail = new GenericListingDto();
            LabelDetail = new LabelDto();
            ArticleType = new GenericListingDto();

            // These three set defaults that differ from C#'s zero values: published, shown and
            // switched on. The false, zero and null assignments after them only restate what the
            // types would give anyway.
            IsPublished = true;
            isshow = true;
            TotalScans = 0;
            _id = null;
            IsMyWishList = false;
            IsCustomerWallet = false;
            IsAlarmSet = false;
            // Remarks and QrCodeContent start as empty strings, not null.
            Remarks = string.Empty;
            QrCodeContent = string.Empty;
            // AddedDate takes the server's local clock at construction and keeps that value unless
            // a setter overwrites it later.
            AddedDate = DateTime.Now;
            IsOn = true;
            IsPasswordProtected = false;
            IsNotificationFire = false;
            ArticleAttribute = new List<ArticleProductAttributeDto>();
            ArticleImage = new List<FileUploadDto>();
            ArticleCertificate = new List<FileUploadDto>();
            AarticleSegment = new List<ArticleProductSegmentDto>();
            AarticleProductSegment = new List<ArticleProductSegmentDto>();
            AttributeValueMappingList = new List<AttributeValueMappingDto>();
            alarmReminderList = new List<AlarmReminderDto>();
            WarrantyExpiryDateList = new List<DateTime>();
        }


        [DefaultValue("60cf5db619a735af508byu99")]
        public int Sr { get; set; }

        [DefaultValue("60cf5db619a735af508byu99")]
        public string? _id { get; set; }

        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string UserCompanyID { get; set; }
        /// <summary>
        /// The owner company's details are allocated empty and are set separately from
        /// UserCompanyID.
        /// </summary>
        public UserCompanyDto UserDetail { get; set; }

        [DefaultValue("1111111")]
        public string? ArticleNumber { get; set; }

        /// <summary>
        /// The Is...Display flags are plain bools that the constructor never sets. The
        /// DefaultValue("true") attributes only describe them, so a newly built instance has every
        /// display flag false.
        /// </summary>
        [DefaultValue("true")]
        public bool IsNameAndCatDisplay { get; set; }

        [DefaultValue("Sample Article")]
        public string? ArticleName { get; set; }

        /// <summary>
        /// Each ID here has a matching detail object: CategoryID with Categorydetail, SubCategoryID
        /// with SubCategoryDetail, CurrencyID with CurrencyDetail, LabelID with LabelDetail, and
        /// ArticleTypeID with ArticleType. The two halves are set separately, and nothing in this
        /// class keeps them consistent.
        /// </summary>
        [DefaultValue("612e224c678b3c71385d9cbf")]
        public string? CategoryID { get; set; }
        public CategoryDto? Categorydetail { get; set; }

        [DefaultValue("612e24c3678b3c71385d9cc3")]
        public string? SubCategoryID { get; set; }
        public CategoryDto? SubCategoryDetail { get; set; }

        [DefaultValue("true")]
        public bool IsCertificateDisplay { get; set; }
        public List<CertificateDto>? CertificateDetail { get; set; }

        [DefaultValue("true")]
        public bool IsPriceDisplay { get; set; }

        [DefaultValue("70cf5db619a735af508byu97")]
        public string? CurrencyID { get; set; }
        public GenericListingDto? CurrencyDetail { get; set; }

        /// <summary>
        /// RegularPrice and SellPrice are decimals, so amounts keep exact fractional digits; the
        /// currency that applies is given by CurrencyID.
        /// </summary>
        [DefaultValue("5000")]
        public decimal RegularPrice { get; set; }

        [DefaultValue("5000")]
        public decimal SellPrice { get; set; }

        [DefaultValue("true")]
        public bool IsLabelDisplay { get; set; }

        [DefaultValue("70cf5db619a735af508byu78")]
        public string? LabelID { get; set; }
        public LabelDto? LabelDetail { get; set; }

        [DefaultValue("true")]
        public bool IsSKUDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsSizeTabelDisplay { get; set; }
        public string? SizeTabel { get; set; }

        [DefaultValue("true")]
        public bool IsArticleDescriptionDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsArticleTypeDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsArticleImageDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsArticleDocumentDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsArticleVideoDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsArticleWebLinkDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsTravelDistanceEnable { get; set; }

        [DefaultValue("true")]
        public bool IsArticleDistanceDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsEnableMadeIndisplay { get; set; }

        [DefaultValue("1010101")]
        public string? ArticleSKU { get; set; }

        [DefaultValue("7f4f6db619a735af50abdf98")]
        public string? ArticleTypeID { get; set; }
        public GenericListingDto? ArticleType { get; set; }

        public string? ArticlePics { get; set; }

        [DefaultValue("true")]
        public bool IsShortDescriptionDisplay { get; set; }

        [DefaultValue("The Sample Solution is a suite of planned  preventative maintenance programs covering all of the major building systems. ")]
        public string? ShortDescription { get; set; }

        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string? CreatedBy { get; set; }

        [DefaultValue("703b98c352c544bdf1501ac08")]
        public string? UpdatedBy { get; set; }
        /// <summary>
        /// CreatedDate and UpdatedDate are not initialised, so they stay at DateTime.MinValue until
        /// set.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsProduct { get; set; }
        public bool IsPublished { get; set; }

        [DefaultValue("true")]
        public int TotalScans { get; set; }

        [DefaultValue("true")]
        public bool IsArticleChatDisplay { get; set; }

        [DefaultValue("true")]
        public bool IsRelatedProductDisplay { get; set; }

        /// <summary>
        /// The constructor sets IsCustomerWallet, IsAlarmSet and IsMyWishList to false, whatever
        /// their DefaultValue attributes say.
        /// </summary>
        [DefaultValue("true")]
        public bool IsCustomerWallet { get; set; }

        [DefaultValue("true")]
        public bool IsAlarmSet { get; set; }

        /// <summary>
        /// PurchaseDate and WarrantyExpiryDate also stay at DateTime.MinValue until set.
        /// WarrantyExpiryDateList is a separate list of dates that starts empty.
        /// </summary>
        public DateTime PurchaseDate { get; set; }

        public DateTime WarrantyExpiryDate { get; set; }

        public string? Remarks { get; set; }

        [DefaultValue("false")]
        public bool IsMyWishList { get; set; }

        [DefaultValue("4")]
        public int TotalQrcode { get; set; }
        public string? QrCodeContent { get; set; }
        public DateTime AddedDate { get; set; }
        public bool IsOn { get; set; }
        /// <summary>
        /// ArticleServerDateTime is a DateTimeOffset, so it keeps a UTC offset that AddedDate, a
        /// local DateTime, does not.
        /// </summary>
        public DateTimeOffset ArticleServerDateTime { get; set; }
        public List<RelatedproductModel> Relatedproduct { get; set; }
        public string? productLogoPath { get; set; }
        public string? QrCodePath { get; set; }
        public string? OldScanURL { get; set; }
        public string? OwnerName { get; set; }

        public string? OwnerImage { get; set; }
        public bool isshow { get; set; }
        public bool IsPasswordProtected { get; set; }
        public string? QrCodeResourceID { get; set; }
        public string? QrCodeResourcePassword { get; set; }

        [DefaultValue("Months")]
        public string? WarrantyExpiryType { get; set; }
        [DefaultValue("5")]
        public List<DateTime>? WarrantyExpiryDateList { get; set; }
        [DefaultValue("false")]
        public bool IsNotificationFire { get; set; }

        /// <summary>
        /// The collections declared as ICollection are created as List instances by the
        /// constructor, so items can be added straight away. Code that needs indexing must convert
        /// or cast them first.
        /// </summary>
        public ICollection<ArticleProductAttributeDto> ArticleAttribute { get; set; }

        public ICollection<FileUploadDto> ArticleImage { get; set; }
        public ICollection<FileUploadDto> ArticleCertificate { get; set; }
        public ICollection<ArticleProductSegmentDto> AarticleSegment { get; set; }
        /// <summary>
        /// AarticleSegment and AarticleProductSegment are two independent segment lists of the same
        /// type; nothing here syncs them.
        /// </summary>
        public List<ArticleProductSegmentDto> AarticleProductSegment { get; set; }
        public List<AttributeValueMappingDto> AttributeValueMappingList { get; set; }
        /// <summary>
        /// Each AlarmReminderDto in this list carries its own ArticleProductDto, but this
        /// constructor only creates the empty list.
        /// </summary>
        public List<AlarmReminderDto>? alarmReminderList { get; set; }
    }

    /// <summary>
    /// Summary of a related product: name, image, ID, both prices with a currency symbol, the
    /// product and publication flags, and the creation date.
    /// </summary>
    public class RelatedproductModel
    {
        public string RelatedproductName { get; set; }
        public string RelatedproductImage { get; set; }
        public string RelatedproductID { get; set; }
        public decimal RelatedproductRegularPrice { get; set; }
        public decimal RelatedproductSellPrice { get; set; }
        public bool IsProduct { get; set; }
        public bool IsPublished { get; set; }
        public string CurrencySymbol { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
