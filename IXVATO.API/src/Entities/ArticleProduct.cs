/*
 * Maps an article or product record in MongoDB that belongs to a user company. Each reference is
 * kept as an ID plus an embedded copy: category, sub-category, currency, label and article type.
 * Most sections are paired with an Is...Display flag that shows or hides them. The same type also
 * carries wallet and reminder state such as purchase date, warranty dates and remarks. The
 * constructor fills every embedded object and list, so a new instance has no null details.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;

namespace IXVATO.API.Entities
{
    public class ArticleProduct
    {
        /// <summary>
        /// The MongoDB driver builds a loaded object through this constructor and then overwrites
        /// only the fields the document holds, so these values also become the defaults for fields
        /// a stored document lacks.
        /// </summary>
        public ArticleProduct()
        {
            UserDetail = new UserCompany();
            Categorydetail = new Category();
            SubCategoryDetail = new Category();

            CertificateDetail = new List<Certificate>();

            CurrencyDetail = new GenericListing();
            LabelDetail = new Label();

            ArticleType = new GenericListing();

            IsPublished = true;

            TotalScans = 0;

            IsNotificationFire = false;

            _id = null;

            IsMyWishList = false;

            IsAlarmSet = false;

            Remarks = string.Empty;

            IsCustomerWallet = false;

            QrCodeContent = string.Empty;

            // DateTime.Now has Kind Local and is converted to UTC when written to BSON. Until it
            // is overwritten, it holds the time the object was constructed, not a stored time.
            AddedDate = DateTime.Now;

            IsOn = true;
            WarrantyExpiryDateList = new List<DateTime>();
        }

        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string? _id { get; set; }
        public string? UserCompanyID { get; set; }
        public UserCompany? UserDetail { get; set; }
        public string ArticleNumber { get; set; }
        public bool IsNameAndCatDisplay { get; set; }
        public string ArticleName { get; set; }
        public string CategoryID { get; set; }
        public Category Categorydetail { get; set; }
        public string SubCategoryID { get; set; }
        public Category SubCategoryDetail { get; set; }
        public bool IsCertificateDisplay { get; set; }
        public List<Certificate> CertificateDetail { get; set; }
        public bool IsPriceDisplay { get; set; }
        public string CurrencyID { get; set; }
        public GenericListing CurrencyDetail { get; set; }
        /// <summary>
        /// Both prices are plain decimals with no BSON representation mark, so they use the
        /// driver's default decimal storage, unlike the catalogue prices in the package feature
        /// detail model.
        /// </summary>
        public decimal RegularPrice { get; set; }
        public decimal SellPrice { get; set; }
        public bool IsLabelDisplay { get; set; }
        public string LabelID { get; set; }
        public Label LabelDetail { get; set; }
        public bool IsSKUDisplay { get; set; }
        public bool IsSizeTabelDisplay { get; set; }
        public string SizeTabel { get; set; }
        public bool IsArticleDescriptionDisplay { get; set; }

        public bool IsArticleTypeDisplay { get; set; }
        public bool IsArticleImageDisplay { get; set; }
        public bool IsArticleDocumentDisplay { get; set; }
        public bool IsArticleVideoDisplay { get; set; }
        public bool IsArticleWebLinkDisplay { get; set; }
        public bool IsTravelDistanceEnable { get; set; }
        public bool IsEnableMadeIndisplay { get; set; }
        public bool IsArticleDistanceDisplay { get; set; }




        public string? ArticleSKU { get; set; }
        public string? ArticleTypeID { get; set; }
        public GenericListing? ArticleType { get; set; }
        public string ArticlePics { get; set; }
        public bool IsShortDescriptionDisplay { get; set; }
        public string ShortDescription { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsProduct { get; set; }
        public bool IsPublished { get; set; }
        public int TotalScans { get; set; }
        public bool IsArticleChatDisplay { get; set; }
        public bool IsRelatedProductDisplay { get; set; }
        public bool IsCustomerWallet { get; set; }

        public bool IsAlarmSet { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DateTime WarrantyExpiryDate { get; set; }
        public string Remarks { get; set; }

        public bool IsMyWishList { get; set; }
        public int TotalQrcode { get; set; }
        public string OldScanURL { get; set; }

        public string QrCodeContent { get; set; }
        public DateTime AddedDate { get; set; }
        public bool IsOn { get; set; }

        public DateTimeOffset? ArticleServerDateTime { get; set; }


        /// <summary>
        /// A single WarrantyExpiryDate sits beside this type string and the date list. The class
        /// does not keep them in step, so code that sets one must update the others itself.
        /// </summary>
        public string WarrantyExpiryType { get; set; }
        public List<DateTime> WarrantyExpiryDateList { get; set; }

        public bool IsNotificationFire { get; set; }
    }
}
