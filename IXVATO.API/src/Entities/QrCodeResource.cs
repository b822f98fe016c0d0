/*
 * Describes one QR code record as stored in MongoDB. It links to its owner, type, category,
 * subcategory, vendor and country, each held both as an ID string and as an embedded detail
 * object. It also carries contact, event, wifi, product-date, address and password fields. The
 * constructor fills all seven detail objects with fresh instances and resets several counters and
 * flags, so a nested property on a new record, or on one whose stored document lacks that field,
 * is not null.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    public class QrCodeResource
    {
        /// <summary>
        /// Property initializers run before this body, so where both set a value (TotalQrcode,
        /// IsMobileApp, QrCodePassword and others) the assignment here wins; change both together.
        /// </summary>
        public QrCodeResource()
        {
            UserDetail = new UserCompany();
            QrCodeTypeDetail = new GenericListing();
            WifiTypeDetail = new GenericListing();
            CategoryDetail = new Category();
            SubCategoryDetail = new Category();
            VendorDetail = new Vendor();
            CountryDetail = new GenericListing();
            TotalQrcode = 0;
            TotalScans = 0;
            IsMobileApp = false;
            IsPasswordShow = false;
            BulkQrCodeQuantity = 0;
            IsQrCodePasswordSet = false;
            QrCodePassword = string.Empty;
            SaltKey = string.Empty;
        }

        /// <summary>
        /// Kept in BSON as an ObjectId, so a non-null value must be a 24-hex-digit ObjectId string
        /// or serialization fails.
        /// </summary>
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        /// <summary>
        /// The ID string and its matching detail object are stored side by side; nothing in this
        /// class keeps them in step, so a writer must set both.
        /// </summary>
        public string UserCompanyID { get; set; }
        public UserCompany UserDetail { get; set; }
        public string TargetType { get; set; }
        public string TargetID { get; set; }
        public string MainTargetType { get; set; }
        public string MainTargetID { get; set; }
        public string CodeString { get; set; }
        public string QrCodeType { get; set; }
        public GenericListing QrCodeTypeDetail { get; set; }
        public string Name { get; set; }
        public string Website { get; set; }
        public string Desctiption { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// Without date options these are saved as BSON UTC datetimes at millisecond precision and
        /// read back with Kind set to Utc, so a local time comes back converted to UTC.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Location { get; set; }
        public string Password { get; set; }
        public string WifiType { get; set; }
        public GenericListing WifiTypeDetail { get; set; } 
        public string Organization { get; set; }
        public string Address { get; set; }
        public string PhoneNo { get; set; }
        public string Email { get; set; }
        public string CategoryID { get; set; }
        public Category CategoryDetail { get; set; }
        public string SubCategoryID { get; set; }
        public Category SubCategoryDetail { get; set; }
        public string VendorId { get; set; }
        public Vendor VendorDetail { get; set; }
        public string CountryId { get; set; }
        public GenericListing CountryDetail { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        /// <summary>
        /// Date-only storage keeps just the date, and the driver rejects a value whose time of day
        /// is not midnight; null is stored as null and read back as null.
        /// </summary>
        [BsonElement]
        [BsonDateTimeOptions(DateOnly = true)]
        public DateTime? Manufacturedate { get; set; } = null;
        [BsonElement]
        [BsonDateTimeOptions(DateOnly = true)]
        public DateTime? Expirydate { get; set; } = null;
        public bool EnableEWarranty { get; set; } = false;
        public bool isDuplicate { get; set; } = false;
        public string Batchnumber { get; set; } = string.Empty;
        public bool IsCategoryStatic { get; set; } = false;
        public bool isStatic { get; set; } = false;
        public bool isAllDays { get; set; } = false;
        public bool IsDeleted { get; set; } = false;
        public int TotalQrcode { get; set; } = 0;

        public bool IsMyWishList { get; set; } = false;
        public int TotalScans { get; set; } = 0;
        /// <summary>
        /// Unlike the other flags, this one starts true, so a new record counts as published until
        /// it is cleared.
        /// </summary>
        public bool IsPublished { get; set; } = true;
        public bool IsMobileApp { get; set; } = false;

        public string HouseNo { get; set; } = string.Empty;

        public string Street { get; set; } = string.Empty;

        public string Postcode { get; set; } = string.Empty;
        
        public string City { get; set; } = string.Empty;
        
        public string OfficeNo { get; set; } = string.Empty;

        /// <summary>
        /// These password-related values are plain properties with no logic here; a new record
        /// starts unflagged, with empty strings rather than null.
        /// </summary>
        public bool IsPasswordShow { get; set; } = false;

        public int BulkQrCodeQuantity { get; set; } = 0;

        public bool IsQrCodePasswordSet { get; set; } = false;

        public string QrCodePassword { get; set; } = string.Empty;

        public string SaltKey { get; set; } = string.Empty;
    }
}
