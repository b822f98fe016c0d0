/*
 * Flattens a system package, a user's purchase of it and its feature allowances into one object
 * for MongoDB reads. It holds the catalogue prices, the chosen price and currency, the start and
 * end dates, and the same allowance-and-used pairs and switches as the package feature model.
 * CurrencyList starts as an empty list of SystemPackagePriceDto entries.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class UserSystemPackageFeatureDetail
    {
        public UserSystemPackageFeatureDetail()
        {
            CurrencyList = new List<SystemPackagePriceDto>();
        }

        public string _id { get; set; }
        public string SystemPackageId { get; set; }
        public string PackageName { get; set; }

        /// <summary>
        /// Both catalogue prices are forced to BSON Decimal128, which keeps decimal values exact in
        /// the database. Price below has no such mark, so it follows the driver's default decimal
        /// representation and may be stored differently.
        /// </summary>
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal MonthlyPrice { get; set; }
        [BsonRepresentation(BsonType.Decimal128)]
        public decimal AnnuallyPrice { get; set; }
        public bool IsCustom { get; set; }

        public string? UserPackageId { get; set; }
        public string? SystemPackagePriceId { get; set; }
        public decimal Price { get; set; }
        public bool IsMonthly { get; set; }
        public bool IsCash { get; set; } 
        public string? UserCompanyId { get; set; }
        public int APDynamicQrCodeCount { get; set; }
        public int APDynamicQrCodeCountUsed { get; set; }
        public int BulkQrCodeCount { get; set; }
        public int BulkQrCodeCountUsed { get; set; }
        public int DynamicQrCodeCount { get; set; }
        public int DynamicQrCodeCountUsed { get; set; }
        public int StaticQrCodeCount { get; set; }
        public int StaticQrCodeCountUsed { get; set; }
        public long DataStorageCount { get; set; }
        public long DataStorageCountUsed { get; set; }
        public int MonthlyScanCount { get; set; }
        public int MonthlyScanCountUsed { get; set; }
        public int SubAccountCount { get; set; }
        public int SubAccountCountUsed { get; set; }
        public bool IsChatEnabled { get; set; }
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
        public string? CreatedBy { get; set; }
        public string? UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }



        public string? UserPackagePaymentID { get; set; }
        public string? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyOtherName { get; set; }

        /// <summary>
        /// A BSON DateTime holds UTC milliseconds since the Unix epoch, so ticks below a
        /// millisecond are lost and values read back come as UTC.
        /// </summary>
        [BsonRepresentation(BsonType.DateTime)]
        public DateTime StartDate { get; set; }

        [BsonRepresentation(BsonType.DateTime)]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// DurationDays is a stored field, not computed from StartDate and EndDate, so nothing here
        /// keeps it in step with them.
        /// </summary>
        public int DurationDays { get; set; }

        public List<SystemPackagePriceDto> CurrencyList { get; set; }

    }
}
