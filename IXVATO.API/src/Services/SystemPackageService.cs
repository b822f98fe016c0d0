/*
 * Manages subscription packages stored in MongoDB and mirrors them in Stripe as products and
 * recurring prices. Read methods filter the package collection on soft-delete and on the IsWeb,
 * IsCustom, IsDefault and IsMonthly flags. Several of them then join each package to its rows in
 * the price collection, one query per package, to build a currency list. Create methods first make
 * a Stripe product, then insert the package that stores the product id, then create a Stripe price
 * and insert a price row for each requested currency found in the generic listing collection.
 * Failures are swallowed by catch-all handlers that return an empty list, a new empty object, an
 * empty string or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using Microsoft.Extensions.Configuration;

using Stripe;

using IXVATO.API.Models;
using IXVATO.API.Entities;

namespace IXVATO.API.Services
{
    /// <summary>
    /// Each instance opens its own MongoClient in the constructor and keeps only collection handles
    /// and configuration. Stripe's API key, by contrast, is a static setting shared by the whole
    /// process, and each Stripe method assigns it again before calling.
    /// </summary>
    public class SystemPackageService
    {
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        private readonly IMongoCollection<ChatMessageRoom> _chatMessageRoom;
        /// <summary>
        /// Read only under the "Stripe" section, by exact child names such as Secretkey, Currency
        /// and logo. A missing key yields a null Value rather than an exception.
        /// </summary>
        private readonly IConfiguration Configuration;
        private readonly IMongoCollection<FileUpload> _fileUpload;
        /// <summary>
        /// Used as the currency catalogue. A price entry's CurrencyID is looked up here by _id, and
        /// the listing's Name, lower-cased, becomes both the Stripe currency code and the stored
        /// CurrencyName.
        /// </summary>
        private readonly IMongoCollection<GenericListing> _genericListing;
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
        private readonly IMongoCollection<QRCodeScanHistory> _qRCodeScanHistory;
        /// <summary>
        /// Package documents are soft-deleted through IsDeleted. Nearly every query below filters
        /// IsDeleted == false; the package lookup at the end of GetUserPackage and the lookup in
        /// prieadd do not.
        /// </summary>
        private readonly IMongoCollection<SystemPackage> _systemPackage;
        /// <summary>
        /// One row per package and currency, linked by SystemPackageID. Each row holds the amount
        /// in major units and the Stripe PriceID created for it, and its IsMonthly is copied from
        /// the package at insert time.
        /// </summary>
        private readonly IMongoCollection<SystemPackagePrice> _systemPackagePrice;
        /// <summary>
        /// Read only by GetUserPackage, to check that the company id exists before its subscription
        /// is looked up.
        /// </summary>
        private readonly IMongoCollection<UserCompany> _userCompany;
        /// <summary>
        /// Company subscriptions. UserCompanyID identifies the company, SystemPackageId points at a
        /// package, and IsActive, IsLocked and IsWeb decide which subscription counts as current.
        /// </summary>
        private readonly IMongoCollection<UserPackage> _userPackage;
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        /// <summary>
        /// Receives a pending payment row, with IsPaymentDone false, each time a user custom
        /// package is created.
        /// </summary>
        private readonly IMongoCollection<UserPackagePayment> _userPackagePayment;
        private readonly IMongoCollection<EmailSMTP> _emailSMTP;
        private readonly IMongoCollection<EmailQueue> _emailQueue;

        /// <summary>
        /// GetDatabase and GetCollection only build handles; every collection name comes from the
        /// settings object, so renaming a collection is a settings change.
        /// </summary>
        public SystemPackageService(ISTTDetailDatabaseSettings settings, IConfiguration configuration)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);

            _articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _chatMessageRoom = database.GetCollection<ChatMessageRoom>(settings.ChatMessageRoomCollectionName);
            Configuration = configuration;
            _fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _genericListing = database.GetCollection<GenericListing>(settings.GenericListingCollectionName);
            _qrCodeResource = database.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            _qRCodeScanHistory = database.GetCollection<QRCodeScanHistory>(settings.QRCodeScanHistoryCollectionName);
            _systemPackage = database.GetCollection<SystemPackage>(settings.SystemPackageCollectionName);
            _systemPackagePrice = database.GetCollection<SystemPackagePrice>(settings.SystemPackagePriceCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _userPackage = database.GetCollection<UserPackage>(settings.UserPackageCollectionName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _userPackagePayment = database.GetCollection<UserPackagePayment>(settings.UserPackagePaymentCollectionName);
            _emailSMTP = database.GetCollection<EmailSMTP>(settings.EmailSMTPCollectionName);
            _emailQueue = database.GetCollection<EmailQueue>(settings.EmailQueueCollectionName);
        }

        public List<SystemPackage> GetAllPackage()
        {
            // Starts as an empty list, and Find(...).ToList() never yields null, so callers always
            // get a list.
            var obj = new List<SystemPackage>();
            try
            {
                // Default and custom packages are included; only soft-deleted ones are dropped.
                obj = _systemPackage.Find(x => x.IsDeleted == false).ToList();
                if (obj.Count > 0)
                {
                    // Sorting runs in memory after the whole result is loaded, newest UpdatedDate
                    // first. The Count guard only skips sorting an empty list.
                    obj = obj.OrderByDescending(x => x.UpdatedDate).ToList();
                }
            }
            catch (Exception)
            {
                // On any database error the caller gets an empty list, never a partial one.
                obj = new List<SystemPackage>();
            }

            return obj;
        }

        /// <summary>
        /// Lists catalogue plans for one channel. IsWeb must equal the argument, while custom and
        /// default packages are excluded. True gives web plans and false gives app plans, in both
        /// cases with the most recently updated first.
        /// </summary>
        public List<SystemPackage> GetPreDefinedPackageListByIsWeb(bool IsWeb)
        {
            var obj = new List<SystemPackage>();
            try
            {
                obj = _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == IsWeb && x.IsCustom == false && x.IsDefault == false).ToList();
                if (obj.Count > 0)
                {
                    obj = obj.OrderByDescending(x => x.UpdatedDate).ToList();
                }
            }
            catch (Exception)
            {
                obj = new List<SystemPackage>();
            }

            return obj;
        }
        /// <summary>
        /// Uses the same filter as GetPreDefinedPackageListByIsWeb without the IsWeb condition, so
        /// web and app plans come back together.
        /// </summary>
        public List<SystemPackage> GetWithOutCustomPackageList()
        {
            var retval = new List<SystemPackage>();
            try
            {
                retval = _systemPackage.Find(x => x.IsDeleted == false && x.IsCustom == false && x.IsDefault == false).ToList();
                if (retval.Count > 0)
                {
                    retval = retval.OrderByDescending(x => x.UpdatedDate).ToList();
                }
            }
            catch (Exception)
            {
                retval = new List<SystemPackage>();
            }

            return retval;
        }

        /// <summary>
        /// Keeps custom packages and drops default ones. Web and app packages are both included,
        /// sorted newest update first.
        /// </summary>
        public List<SystemPackage> GetAllPackageListWithOutDefault()
        {
            var retval = new List<SystemPackage>();
            try
            {
                retval = _systemPackage.Find(x => x.IsDeleted == false && x.IsDefault == false).ToList();
                if (retval != null && retval.Count > 0)
                {
                    retval = retval.OrderByDescending(x => x.UpdatedDate).ToList();
                }
            }
            catch (Exception)
            {
                retval = new List<SystemPackage>();
            }

            return retval;
        }

        /// <summary>
        /// Builds the web plan list for a company. It covers non-custom, non-default web packages
        /// of the requested billing period, each with its live price rows as CurrencyList. When the
        /// company has a usable web subscription, IsActive marks the package it uses. A null or
        /// empty company id returns an empty list without any query.
        /// </summary>
        public List<SystemPackageDto> GetAllPackageListWithActivePackage(string UserCompanyId, bool IsMonthly)
        {
            var retval = new List<SystemPackageDto>();
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Picks the company's newest unlocked, active, non-deleted web subscription by
                    // CreatedDate. It may be null, and that case is handled below.
                    var objUserPackage = _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.IsWeb == true && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == UserCompanyId).OrderByDescending(x => x.CreatedDate).FirstOrDefault();

                    // Filtering, projection to SystemPackageDto and the UpdatedDate sort all run
                    // as one MongoDB LINQ query. The most recently edited plan comes first.
                    var obj = _systemPackage.AsQueryable().Where(n => n.IsDeleted == false && n.IsDefault == false && n.IsWeb == true && n.IsCustom == false && n.IsMonthly == IsMonthly).Select(n => new SystemPackageDto
                    {
                        _id = n._id,
                        CategoryId = n.CategoryId,
                        PackageName = n.PackageName,
                        IsCustom = n.IsCustom,
                        IsWeb = n.IsWeb,
                        IsAutoRenewal = n.IsAutoRenewal,
                        IsAdsAllow = n.IsAdsAllow,
                        ArticalSavingCount = n.ArticalSavingCount,
                        APDynamicQrCodeCount = n.APDynamicQrCodeCount,
                        BulkQrCodeCount = n.BulkQrCodeCount,
                        DynamicQrCodeCount = n.DynamicQrCodeCount,
                        StaticQrCodeCount = n.StaticQrCodeCount,
                        DataStorageCount = n.DataStorageCount,
                        MonthlyScanCount = n.MonthlyScanCount,
                        SubAccountCount = n.SubAccountCount,
                        IsChatEnabled = n.IsChatEnabled,
                        NoOfChatUser = n.NoOfChatUser,
                        IsSSLCertificate = n.IsSSLCertificate,
                        IsAdvanceQrCodeSearch = n.IsAdvanceQrCodeSearch,
                        IsQrCodeSaveInWallet = n.IsQrCodeSaveInWallet,
                        IsQrCodeCategoryManaged = n.IsQrCodeCategoryManaged,
                        IsExportQrCode = n.IsExportQrCode,
                        IsEmailSupport = n.IsEmailSupport,
                        IsIndividualSupport = n.IsIndividualSupport,
                        IsIndividualPhoneSupport = n.IsIndividualPhoneSupport,
                        IsWhiteLabelling = n.IsWhiteLabelling,
                        IsYourBranding = n.IsYourBranding,
                        IsDefault = n.IsDefault,
                        IsDeleted = n.IsDeleted,
                        CreatedBy = n.CreatedBy,
                        UpdatedBy = n.UpdatedBy,
                        CreatedDate = n.CreatedDate,
                        UpdatedDate = n.UpdatedDate
                    })
                    .OrderByDescending(x => x.UpdatedDate)
                    .ToList();
                    // When no package matches, nothing is added and the result stays empty
                    // whatever the subscription state.
                    if (obj != null && obj.Count > 0)
                    {
                        // A subscription counts only if it has both its own id and a package id.
                        // Otherwise the else branch attaches prices without setting IsActive,
                        // which leaves the DTO's default value.
                        if (objUserPackage != null && !string.IsNullOrEmpty(objUserPackage._id) && !string.IsNullOrEmpty(objUserPackage.SystemPackageId))
                        {
                            foreach (var item in obj)
                            {
                                // Runs one price query per package: its non-deleted price rows,
                                // oldest first. Each row maps to a CurrencyDto whose value is the
                                // price row id, label the stored lower-case currency name,
                                // PriceValue the amount as text, and PriceValueError an empty
                                // string.
                                var objPackagePriceList = _systemPackagePrice
                                   .AsQueryable()
                                   .Where(n => n.IsDeleted == false && n.SystemPackageID == item._id)
                                   .Select(n => new CurrencyDto
                                   {
                                       value = n._id,
                                       CurrencyID = n.CurrencyID,
                                       label = n.CurrencyName,
                                       OtherName = n.CurrencyOtherName,
                                       PriceValue = n.Price.ToString(),
                                       PriceValueError = "",
                                       IsMonthly = n.IsMonthly,
                                       CreatedDate = n.CreatedDate
                                   })
                                   .OrderBy(x => x.CreatedDate)
                                   .ToList();

                                if (objPackagePriceList != null && objPackagePriceList.Count > 0)
                                {
                                    // Rows are appended to the DTO's existing CurrencyList, so
                                    // each package carries every live price it owns in any
                                    // currency or period.
                                    item.CurrencyList.AddRange(objPackagePriceList);
                                }

                                // Example: if the subscription's SystemPackageId is B among
                                // packages A, B and C, only B gets IsActive true. If it points at
                                // a package filtered out above, such as a custom one, another
                                // period or a deleted one, no package is marked.
                                if (item._id == objUserPackage.SystemPackageId)
                                {
                                    item.IsActive = true;
                                }
                                else
                                {
                                    item.IsActive = false;
                                }
                            }
                        }
                        else
                        {
                            // With no usable subscription, prices are still attached so the list
                            // can be shown, but no package is marked active.
                            foreach (var systemPackageDetail in obj)
                            {
                                var objPackagePriceList = _systemPackagePrice
                                    .AsQueryable()
                                    .Where(n => n.IsDeleted == false && n.SystemPackageID == systemPackageDetail._id)
                                    .Select(n => new CurrencyDto
                                    {
                                        value = n._id,
                                        CurrencyID = n.CurrencyID,
                                        label = n.CurrencyName,
                                        OtherName = n.CurrencyOtherName,
                                        PriceValue = n.Price.ToString(),
                                        PriceValueError = "",
                                        IsMonthly = n.IsMonthly,
                                        CreatedDate = n.CreatedDate
                                    })
                                    .OrderBy(x => x.CreatedDate)
                                    .ToList();

                                if (objPackagePriceList != null && objPackagePriceList.Count > 0)
                                {
                                    systemPackageDetail.CurrencyList.AddRange(objPackagePriceList);
                                }
                            }
                        }

                        // The DTOs were changed in place during the loop, so adding obj here
                        // returns them with their currency lists filled.
                        retval.AddRange(obj);
                    }
                }
            }
            catch (Exception)
            {
                // An exception anywhere, including during a price query, discards packages already
                // built and returns an empty list.
                retval = new List<SystemPackageDto>();
            }

            return retval;
        }

        /// <summary>
        /// Looks up one non-deleted package by id. A missing or deleted id makes FirstOrDefault
        /// return null, which is returned as is; only an exception yields the empty SystemPackage.
        /// </summary>
        public SystemPackage GetPackageByID(string id)
        {
            var obj = new SystemPackage();
            try
            {
                obj = _systemPackage.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception)
            {
                obj = new SystemPackage();
            }
            return obj;
        }

        /// <summary>
        /// Returns the system package of the company's active package, or an empty package.
        /// </summary>
        public SystemPackage GetUserPackage(string UserCompanyId)
        {
            var obj = new SystemPackage();
            try
            {
                // The company is matched by _id only, with no deleted check. An unknown id leaves
                // the empty package as the result.
                var objUserCompany = _userCompany.Find(m => m._id == UserCompanyId).FirstOrDefault();
                if (objUserCompany != null)
                {
                    // Takes the first unlocked, active, non-deleted subscription in server order,
                    // with no sort and no web or app filter. A company with several qualifying
                    // subscriptions gets whichever one the server returns first.
                    var objUserPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == objUserCompany._id).FirstOrDefault();
                    if (objUserPackage != null)
                    {
                        // The package is fetched by id without an IsDeleted filter, so a
                        // soft-deleted package still comes back. The ?? keeps the empty package
                        // when the id no longer exists.
                        obj = _systemPackage.Find(x => x._id == objUserPackage.SystemPackageId).FirstOrDefault() ?? obj;
                    }
                }
            }
            catch (Exception)
            {
                obj = new SystemPackage();
            }
            return obj;
        }

        /// <summary>
        /// Creates a recurring Stripe price in the configured currency and returns its id, or an
        /// empty string on any Stripe error. The decimal is cast to long before scaling, so any
        /// fraction is dropped: 12.75 becomes 12 and is sent as a UnitAmount of 1200.
        /// </summary>
        public string CreatStripePackagePrice(decimal price, string productID, string Interval = "month")
        {
            long _price = (long)price;
            string PublishableKey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            string SecretKey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
            // The currency for this method comes from configuration; the NewCreat... methods take
            // it per call instead.
            string currency = Configuration.GetSection("Stripe").GetSection("Currency").Value;

            try
            {
                // StripeConfiguration.ApiKey is static, so this assignment affects every Stripe
                // call in the process, not just this one.
                StripeConfiguration.ApiKey = SecretKey;
                // Interval defaults to "month". The price is attached to the given product id, and
                // a product id that Stripe does not know makes Create throw, which ends in the
                // empty return.
                var options = new PriceCreateOptions
                {
                    Active = true,
                    UnitAmount = _price * 100,
                    Currency = currency,
                    Recurring = new PriceRecurringOptions
                    {
                        Interval = Interval
                    },
                    Product = productID
                };
                var service = new PriceService();
                Price result = service.Create(options);
                return result.Id;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Creates a recurring price in an explicit currency, with Interval chosen by the caller.
        /// The amount sent as UnitAmountDecimal is price × addPercentage, so callers pass 100 to
        /// turn major units into minor ones: 19.99 × 100 gives 1999. With the default of 0 the
        /// amount sent is 0.
        /// </summary>
        public string NewCreatStripePackagePrice(decimal price, string productID, string currencyKey, string Interval = "month", int addPercentage = 0)
        {
            long _price = (long)price;
            string PublishableKey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            string SecretKey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
            try
            {
                StripeConfiguration.ApiKey = SecretKey;
                // UnitAmountDecimal keeps the decimal product as it is, so 19.99 is sent as
                // exactly 1999 with no truncation before scaling.
                var options = new PriceCreateOptions
                {
                    Active = true,
                    UnitAmountDecimal = price * addPercentage,
                    Currency = currencyKey,
                    Recurring = new PriceRecurringOptions
                    {
                        Interval = Interval
                    },
                    Product = productID
                };

                var service = new PriceService();
                // The returned Stripe price id is what the create methods store as PriceID on the
                // price row. An empty string there means this call failed.
                Price result = service.Create(options);
                return result.Id;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Applies the same amount rule as NewCreatStripePackagePrice. The recurring interval is
        /// the literal "day", so every price created through this method bills daily.
        /// </summary>
        public string NewCreatStripePackagePrice1Days(decimal price, string productID, string currencyKey, string Interval = "month", int addPercentage = 0)
        {
            long _price = (long)price;
            string PublishableKey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            string SecretKey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
            try
            {
                StripeConfiguration.ApiKey = SecretKey;
                var options = new PriceCreateOptions
                {
                    Active = true,
                    UnitAmountDecimal = price * addPercentage,
                    Currency = currencyKey,
                    Recurring = new PriceRecurringOptions
                    {
                        Interval = "day"
                    },
                    Product = productID
                };

                var service = new PriceService();
                Price result = service.Create(options);
                return result.Id;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Creates a Stripe product named after the package and returns its id. A null or empty
        /// name returns an empty string before any Stripe call, and Stripe errors return empty too.
        /// Every create method treats an empty result as the signal to write nothing.
        /// </summary>
        public string CreatStripePackage(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }

            string PublishableKey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            string SecretKey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
            string logo = Configuration.GetSection("Stripe").GetSection("logo").Value;

            try
            {
                // Stripe takes a list of image URLs; this list always holds just the configured
                // logo value.
                var imageList = new List<string>();
                imageList.Add(logo);

                StripeConfiguration.ApiKey = SecretKey;
                var options = new ProductCreateOptions
                {
                    Name = name,
                    Images = imageList
                };
                var service = new ProductService();
                Product result = service.Create(options);
                // This id is stored as StripeProductID on the package. DeleteStripePackage and
                // prieadd later use it to reach the same product.
                return result.Id;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Creates a catalogue package in three steps: a Stripe product, the package document
        /// holding its id, then a Stripe price and a price row for each requested currency. The
        /// request needs a CategoryId and at least one price entry, otherwise the empty package is
        /// returned. Steps already done are not undone when a later one fails.
        /// </summary>
        public SystemPackage CreatePackageNew(NewSystemPackageDto systemPackage)
        {
            var obj = new SystemPackage();
            try
            {
                // PackagePriceList.Count is read without a separate null check, so a null list
                // throws here and the catch returns the empty package.
                if (systemPackage != null && !string.IsNullOrEmpty(systemPackage.CategoryId) && systemPackage.PackagePriceList.Count > 0)
                {
                    // The Stripe product is created first so its id can be stored on the package.
                    // An empty id means Stripe failed, and the database is not touched.
                    var _stripeProductCreate = CreatStripePackage(systemPackage.PackageName);
                    if (!string.IsNullOrEmpty(_stripeProductCreate))
                    {
                        // Fields are copied one by one from the request. The request's own _id is
                        // never copied, so the new document gets a fresh id on insert.
                        obj.CategoryId = systemPackage.CategoryId;
                        obj.PackageName = systemPackage.PackageName;
                        obj.IsCustom = systemPackage.IsCustom;
                        obj.IsWeb = systemPackage.IsWeb;
                        obj.IsMonthly = systemPackage.IsMonthly;
                        obj.IsAutoRenewal = systemPackage.IsAutoRenewal;
                        // IsAdsAllow is forced to false whatever the request says.
                        obj.IsAdsAllow = false;
                        obj.ArticalSavingCount = systemPackage.APDynamicQrCodeCount;
                        obj.APDynamicQrCodeCount = systemPackage.APDynamicQrCodeCount;
                        obj.BulkQrCodeCount = systemPackage.BulkQrCodeCount;
                        obj.DynamicQrCodeCount = systemPackage.DynamicQrCodeCount;
                        obj.StaticQrCodeCount = systemPackage.StaticQrCodeCount;
                        obj.DataStorageCount = systemPackage.DataStorageCount;
                        obj.MonthlyScanCount = systemPackage.MonthlyScanCount;
                        obj.SubAccountCount = systemPackage.SubAccountCount;
                        obj.IsChatEnabled = systemPackage.IsChatEnabled;
                        obj.NoOfChatUser = systemPackage.NoOfChatUser;
                        obj.IsSSLCertificate = systemPackage.IsSSLCertificate;
                        obj.IsAdvanceQrCodeSearch = systemPackage.IsAdvanceQrCodeSearch;
                        obj.IsQrCodeSaveInWallet = systemPackage.IsQrCodeSaveInWallet;
                        obj.IsQrCodeCategoryManaged = systemPackage.IsQrCodeCategoryManaged;
                        obj.IsExportQrCode = systemPackage.IsExportQrCode;
                        obj.IsEmailSupport = systemPackage.IsEmailSupport;
                        obj.IsIndividualSupport = systemPackage.IsIndividualSupport;
                        obj.IsIndividualPhoneSupport = systemPackage.IsIndividualPhoneSupport;
                        obj.IsWhiteLabelling = systemPackage.IsWhiteLabelling;
                        obj.IsYourBranding = systemPackage.IsYourBranding;
                        // IsDeleted and IsDefault are forced to false below, so the new package
                        // appears in the non-default listings. UpdatedBy starts equal to
                        // CreatedBy.
                        obj.IsDeleted = false;
                        obj.CreatedBy = systemPackage.CreatedBy;
                        obj.UpdatedBy = systemPackage.CreatedBy;
                        // Both dates use local server time, so the new package sorts first in the
                        // listings that order by UpdatedDate descending.
                        obj.CreatedDate = DateTime.Now;
                        obj.UpdatedDate = DateTime.Now;
                        obj.StripeProductID = _stripeProductCreate;
                        obj.IsDefault = false;
                        // The _id check below relies on the driver having filled the id into obj
                        // during InsertOne. If the id stays empty, no prices are written, but the
                        // package is still returned.
                        _systemPackage.InsertOne(obj);

                        if (!string.IsNullOrEmpty(obj._id))
                        {
                            // Each price entry is resolved against the currency listing. Entries
                            // whose currency is missing, deleted or nameless are skipped with no
                            // error, so a package can end up with fewer price rows than requested,
                            // or none.
                            foreach (var packagePriceDto in systemPackage.PackagePriceList)
                            {
                                var packagePrice = new SystemPackagePrice();
                                // SystemPackageID is set before the currency check, but a row for
                                // a skipped currency is never inserted.
                                packagePrice.SystemPackageID = obj._id;

                                var objGenericListing = _genericListing.Find(x => x.IsDeleted == false && x._id == packagePriceDto.CurrencyID).FirstOrDefault();
                                if (objGenericListing != null && !string.IsNullOrEmpty(objGenericListing._id) && !string.IsNullOrEmpty(objGenericListing.Name))
                                {
                                    // The package's IsMonthly picks the Stripe interval: month
                                    // when true, year otherwise. The 100 multiplier turns 9.50
                                    // into 950 minor units.
                                    if (obj.IsMonthly)
                                    {
                                        packagePrice.PriceID = NewCreatStripePackagePrice(packagePriceDto.Price, _stripeProductCreate, objGenericListing.Name.ToLower(), "month", 100);
                                    }
                                    else
                                    {
                                        packagePrice.PriceID = NewCreatStripePackagePrice(packagePriceDto.Price, _stripeProductCreate, objGenericListing.Name.ToLower(), "year", 100);
                                    }

                                    // The row stores the requested amount in major units next to
                                    // the Stripe id. If the Stripe call failed, PriceID is an
                                    // empty string, but the row is still inserted.
                                    packagePrice.Price = packagePriceDto.Price;
                                    packagePrice.CurrencyID = packagePriceDto.CurrencyID;
                                    // Lower-casing here keeps CurrencyName identical to the
                                    // currency code sent to Stripe.
                                    packagePrice.CurrencyName = objGenericListing.Name.ToLower();
                                    packagePrice.CurrencyOtherName = objGenericListing.OtherName;
                                    packagePrice.IsMonthly = obj.IsMonthly;
                                    packagePrice.IsDeleted = false;
                                    packagePrice.CreatedBy = obj.CreatedBy;
                                    packagePrice.CreatedDate = DateTime.Now;
                                    packagePrice.UpdatedBy = obj.UpdatedBy;
                                    packagePrice.UpdatedDate = DateTime.Now;
                                    // One insert per accepted currency, so price rows for one
                                    // package share SystemPackageID and differ by CurrencyID.
                                    _systemPackagePrice.InsertOne(packagePrice);
                                }
                            }
                        }
                    }
                }
                else
                {
                    obj = new SystemPackage();
                }
            }
            catch (Exception)
            {
                obj = new SystemPackage();
            }
            return obj;
        }

        /// <summary>
        /// Follows the same validation, field copying and insert order as CreatePackageNew and
        /// differs only in the price call. Every currency gets a daily recurring Stripe price, and
        /// the package's IsMonthly sets only the stored flags.
        /// </summary>
        public SystemPackage CreatePackageNew1Days(NewSystemPackageDto systemPackage)
        {
            var obj = new SystemPackage();
            try
            {
                if (systemPackage != null && !string.IsNullOrEmpty(systemPackage.CategoryId) && systemPackage.PackagePriceList.Count > 0)
                {
                    var _stripeProductCreate = CreatStripePackage(systemPackage.PackageName);
                    if (!string.IsNullOrEmpty(_stripeProductCreate))
                    {
                        obj.CategoryId = systemPackage.CategoryId;
                        obj.PackageName = systemPackage.PackageName;
                        obj.IsCustom = systemPackage.IsCustom;
                        obj.IsWeb = systemPackage.IsWeb;
                        obj.IsMonthly = systemPackage.IsMonthly;
                        obj.IsAutoRenewal = systemPackage.IsAutoRenewal;
                        obj.IsAdsAllow = false;
                        obj.ArticalSavingCount = systemPackage.APDynamicQrCodeCount;
                        obj.APDynamicQrCodeCount = systemPackage.APDynamicQrCodeCount;
                        obj.BulkQrCodeCount = systemPackage.BulkQrCodeCount;
                        obj.DynamicQrCodeCount = systemPackage.DynamicQrCodeCount;
                        obj.StaticQrCodeCount = systemPackage.StaticQrCodeCount;
                        obj.DataStorageCount = systemPackage.DataStorageCount;
                        obj.MonthlyScanCount = systemPackage.MonthlyScanCount;
                        obj.SubAccountCount = systemPackage.SubAccountCount;
                        obj.IsChatEnabled = systemPackage.IsChatEnabled;
                        obj.NoOfChatUser = systemPackage.NoOfChatUser;
                        obj.IsSSLCertificate = systemPackage.IsSSLCertificate;
                        obj.IsAdvanceQrCodeSearch = systemPackage.IsAdvanceQrCodeSearch;
                        obj.IsQrCodeSaveInWallet = systemPackage.IsQrCodeSaveInWallet;
                        obj.IsQrCodeCategoryManaged = systemPackage.IsQrCodeCategoryManaged;
                        obj.IsExportQrCode = systemPackage.IsExportQrCode;
                        obj.IsEmailSupport = systemPackage.IsEmailSupport;
                        obj.IsIndividualSupport = systemPackage.IsIndividualSupport;
                        obj.IsIndividualPhoneSupport = systemPackage.IsIndividualPhoneSupport;
                        obj.IsWhiteLabelling = systemPackage.IsWhiteLabelling;
                        obj.IsYourBranding = systemPackage.IsYourBranding;
                        obj.IsDeleted = false;
                        obj.CreatedBy = systemPackage.CreatedBy;
                        obj.UpdatedBy = systemPackage.CreatedBy;
                        obj.CreatedDate = DateTime.Now;
                        obj.UpdatedDate = DateTime.Now;
                        obj.StripeProductID = _stripeProductCreate;
                        obj.IsDefault = false;
                        _systemPackage.InsertOne(obj);

                        if (!string.IsNullOrEmpty(obj._id))
                        {
                            foreach (var packagePriceDto in systemPackage.PackagePriceList)
                            {
                                var packagePrice = new SystemPackagePrice();
                                packagePrice.SystemPackageID = obj._id;

                                var objGenericListing = _genericListing.Find(x => x.IsDeleted == false && x._id == packagePriceDto.CurrencyID).FirstOrDefault();
                                if (objGenericListing != null && !string.IsNullOrEmpty(objGenericListing._id) && !string.IsNullOrEmpty(objGenericListing.Name))
                                {
                                    // IsMonthly stored on the row below still comes from the
                                    // package, so queries filtering on IsMonthly treat this
                                    // daily-billed price as monthly or yearly according to the
                                    // package.
                                    packagePrice.PriceID = NewCreatStripePackagePrice1Days(packagePriceDto.Price, _stripeProductCreate, objGenericListing.Name.ToLower(), "month", 100);
                                    packagePrice.Price = packagePriceDto.Price;
                                    packagePrice.CurrencyID = packagePriceDto.CurrencyID;
                                    packagePrice.CurrencyName = objGenericListing.Name.ToLower();
                                    packagePrice.CurrencyOtherName = objGenericListing.OtherName;
                                    packagePrice.IsMonthly = obj.IsMonthly;
                                    packagePrice.IsDeleted = false;
                                    packagePrice.CreatedBy = obj.CreatedBy;
                                    packagePrice.CreatedDate = DateTime.Now;
                                    packagePrice.UpdatedBy = obj.UpdatedBy;
                                    packagePrice.UpdatedDate = DateTime.Now;
                                    _systemPackagePrice.InsertOne(packagePrice);
                                }
                            }
                        }
                    }
                }
                else
                {
                    obj = new SystemPackage();
                }
            }
            catch (Exception)
            {
                obj = new SystemPackage();
            }
            return obj;
        }

        /// <summary>
        /// Replaces a Stripe price in two calls: it deactivates the old one, then creates a new
        /// recurring price on the same product in the configured currency and returns the new id.
        /// The amount follows CreatStripePackagePrice, with the fraction dropped and the result
        /// multiplied by 100.
        /// </summary>
        public string UpdateStripePackagePrice(decimal price, string productID, string priceID, string Interval = "month")
        {
            string PublishableKey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            string SecretKey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
            string currency = Configuration.GetSection("Stripe").GetSection("Currency").Value;

            try
            {
                StripeConfiguration.ApiKey = SecretKey;
                // Example: a price of 20.49 becomes 20 here and is sent as 2000.
                long _price = (long)price;

                // The old price is sent with Active false and its own id as LookupKey. If this
                // update throws, no new price is created, the old price is left unchanged, and an
                // empty string is returned.
                var updateoptions = new PriceUpdateOptions
                {
                    LookupKey = priceID,
                    Active = false,
                };
                var service = new PriceService();
                service.Update(priceID, updateoptions);

                var options = new PriceCreateOptions
                {
                    Active = true,
                    UnitAmount = _price * 100,
                    Currency = currency,
                    Recurring = new PriceRecurringOptions
                    {
                        Interval = Interval
                    },
                    Product = productID
                };
                var service1 = new PriceService();
                Price result = service.Create(options);
                return result.Id;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Renames a Stripe product and returns its id. An empty name or product id returns an
        /// empty string with no Stripe call, and so does any Stripe error.
        /// </summary>
        public string UpdateStripePackage(string name, string ProductID)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(ProductID))
            {
                return "";
            }

            string PublishableKey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            string SecretKey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
            try
            {
                StripeConfiguration.ApiKey = SecretKey;
                var updateoptions = new ProductUpdateOptions
                {
                    Name = name
                };
                var service = new ProductService();
                // Only the name is sent, so the images and other product fields stay as they are
                // on Stripe.
                Product result = service.Update(ProductID, updateoptions);
                return result.Id;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Copies only PackageName from the request. Every other stored field, UpdatedDate
        /// included, keeps its value, and Stripe is not contacted; the Stripe product name changes
        /// only through UpdateStripePackage.
        /// </summary>
        public SystemPackage UpdatePackageNew(NewSystemPackageDto systemPackage)
        {
            var obj = new SystemPackage();
            try
            {
                // A deleted or unknown id leaves the empty package as the result. A null request
                // throws on systemPackage._id and is caught the same way.
                var objDetail = _systemPackage.Find(x => x.IsDeleted == false && x._id == systemPackage._id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.PackageName = systemPackage.PackageName;
                    // ReplaceOne writes back the whole document read above, so a change made to
                    // other fields between the read and this write is overwritten.
                    _systemPackage.ReplaceOne(x => x._id == objDetail._id, objDetail);
                    obj = objDetail;
                }
            }
            catch (Exception)
            {
                obj = new SystemPackage();
            }

            return obj;
        }

        /// <summary>
        /// Deletes the Stripe product with the given id and returns the id Stripe reports. Empty
        /// input or any Stripe error returns an empty string.
        /// </summary>
        public string DeleteStripePackage(string PackageID)
        {
            if (string.IsNullOrEmpty(PackageID))
            {
                return "";
            }

            string PublishableKey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            string SecretKey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;

            try
            {
                StripeConfiguration.ApiKey = SecretKey;
                var service = new ProductService();
                Product result = service.Delete(PackageID);

                return result.Id;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Soft-deletes a non-default package. Default packages, already deleted ones and unknown
        /// ids return false. Price rows keep IsDeleted false, but the queries that start from
        /// prices also filter the package's IsDeleted, so the package drops out of them.
        /// </summary>
        public bool DeletePackage(string id)
        {
            var _isSuccessful = false;
            try
            {
                var objPackage = _systemPackage.Find(x => x._id == id && x.IsDeleted == false && x.IsDefault == false).FirstOrDefault();
                if (objPackage != null)
                {
                    // The Stripe result is not checked. DeleteStripePackage returns an empty
                    // string instead of throwing, so the soft delete below goes ahead even when
                    // Stripe refused.
                    DeleteStripePackage(objPackage.StripeProductID);

                    objPackage.UpdatedBy = objPackage.UpdatedBy;
                    objPackage.UpdatedDate = DateTime.Now;
                    objPackage.IsDeleted = true;
                    // The whole document is replaced with IsDeleted true and a new UpdatedDate;
                    // the record stays in the collection.
                    _systemPackage.ReplaceOne(x => x._id == objPackage._id, objPackage);

                    _isSuccessful = true;
                }
            }
            catch (Exception)
            {
                _isSuccessful = false;
            }

            return _isSuccessful;
        }
        /// <summary>
        /// Creates a package for one user and opens a pending payment for it. Validation, Stripe
        /// product and price creation follow CreatePackageNew. ArticalSavingCount is 0, UpdatedBy
        /// comes from the request, and IsDefault keeps the model's default value.
        /// </summary>
        public SystemPackage CreateUserCustomPackageNew(NewSystemPackageDto systemPackage)
        {
            var obj = new SystemPackage();
            try
            {
                if (systemPackage != null && !string.IsNullOrEmpty(systemPackage.CategoryId) && systemPackage.PackagePriceList.Count > 0)
                {
                    var _stripeProductCreate = CreatStripePackage(systemPackage.PackageName);

                    if (!string.IsNullOrEmpty(_stripeProductCreate))
                    {
                        obj.CategoryId = systemPackage.CategoryId;
                        obj.PackageName = systemPackage.PackageName;
                        obj.IsCustom = systemPackage.IsCustom;
                        obj.IsWeb = systemPackage.IsWeb;
                        obj.IsMonthly = systemPackage.IsMonthly;
                        obj.IsAutoRenewal = systemPackage.IsAutoRenewal;
                        obj.IsAdsAllow = false;
                        // ArticalSavingCount is fixed at 0 for user custom packages whatever the
                        // request holds.
                        obj.ArticalSavingCount = 0;
                        obj.APDynamicQrCodeCount = systemPackage.APDynamicQrCodeCount;
                        obj.BulkQrCodeCount = systemPackage.BulkQrCodeCount;
                        obj.DynamicQrCodeCount = systemPackage.DynamicQrCodeCount;
                        obj.StaticQrCodeCount = systemPackage.StaticQrCodeCount;
                        obj.DataStorageCount = systemPackage.DataStorageCount;
                        obj.MonthlyScanCount = systemPackage.MonthlyScanCount;
                        obj.SubAccountCount = systemPackage.SubAccountCount;
                        obj.IsChatEnabled = systemPackage.IsChatEnabled;
                        obj.NoOfChatUser = systemPackage.NoOfChatUser;
                        obj.IsSSLCertificate = systemPackage.IsSSLCertificate;
                        obj.IsAdvanceQrCodeSearch = systemPackage.IsAdvanceQrCodeSearch;
                        obj.IsQrCodeSaveInWallet = systemPackage.IsQrCodeSaveInWallet;
                        obj.IsQrCodeCategoryManaged = systemPackage.IsQrCodeCategoryManaged;
                        obj.IsExportQrCode = systemPackage.IsExportQrCode;
                        obj.IsEmailSupport = systemPackage.IsEmailSupport;
                        obj.IsIndividualSupport = systemPackage.IsIndividualSupport;
                        obj.IsIndividualPhoneSupport = systemPackage.IsIndividualPhoneSupport;
                        obj.IsWhiteLabelling = systemPackage.IsWhiteLabelling;
                        obj.IsYourBranding = systemPackage.IsYourBranding;
                        obj.IsDeleted = false;
                        obj.CreatedBy = systemPackage.CreatedBy;
                        obj.UpdatedBy = systemPackage.UpdatedBy;
                        obj.CreatedDate = DateTime.Now;
                        obj.UpdatedDate = DateTime.Now;
                        obj.StripeProductID = _stripeProductCreate;
                        // StripeProductID is already set, so the stored package can be linked back
                        // to its Stripe product.
                        _systemPackage.InsertOne(obj);

                        if (!string.IsNullOrEmpty(obj._id))
                        {
                            foreach (var packagePriceDto in systemPackage.PackagePriceList)
                            {
                                var packagePrice = new SystemPackagePrice();
                                packagePrice.SystemPackageID = obj._id;

                                var objGenericListing = _genericListing.Find(x => x.IsDeleted == false && x._id == packagePriceDto.CurrencyID).FirstOrDefault();
                                if (objGenericListing != null && !string.IsNullOrEmpty(objGenericListing._id) && !string.IsNullOrEmpty(objGenericListing.Name))
                                {
                                    if (obj.IsMonthly)
                                    {
                                        packagePrice.PriceID = NewCreatStripePackagePrice(packagePriceDto.Price, _stripeProductCreate, objGenericListing.Name.ToLower(), "month", 100);
                                    }
                                    else
                                    {
                                        packagePrice.PriceID = NewCreatStripePackagePrice(packagePriceDto.Price, _stripeProductCreate, objGenericListing.Name.ToLower(), "year", 100);
                                    }
                                    packagePrice.Price = packagePriceDto.Price;
                                    packagePrice.CurrencyID = packagePriceDto.CurrencyID;
                                    packagePrice.CurrencyName = objGenericListing.Name.ToLower();
                                    packagePrice.CurrencyOtherName = objGenericListing.OtherName;
                                    packagePrice.IsMonthly = obj.IsMonthly;
                                    packagePrice.IsDeleted = false;
                                    packagePrice.CreatedBy = obj.CreatedBy;
                                    packagePrice.CreatedDate = DateTime.Now;
                                    packagePrice.UpdatedBy = obj.UpdatedBy;
                                    packagePrice.UpdatedDate = DateTime.Now;
                                    _systemPackagePrice.InsertOne(packagePrice);
                                }
                            }

                            // The payment row is written only when the package received an id,
                            // however many price rows succeeded. It links request.UserID to the
                            // new package with IsPaymentDone false.
                            var objUserPackagePayment = new UserPackagePayment();
                            objUserPackagePayment.IsPaymentDone = false;
                            objUserPackagePayment.CreatedDate = DateTime.Now;
                            objUserPackagePayment.UpdatedDate = DateTime.Now;
                            objUserPackagePayment.IsDeleted = false;
                            objUserPackagePayment.CreatedBy = systemPackage.CreatedBy;
                            objUserPackagePayment.UpdatedBy = systemPackage.UpdatedBy;
                            objUserPackagePayment.UserID = systemPackage.UserID;
                            objUserPackagePayment.SystemPackageID = obj._id;
                            _userPackagePayment.InsertOne(objUserPackagePayment);

                            // The returned object's CreatedBy is overwritten with the payment
                            // row's id after all inserts, so the caller receives the payment id
                            // there. The stored package keeps the original creator because nothing
                            // is written afterwards.
                            obj.CreatedBy = objUserPackagePayment._id;
                        }
                    }
                }
                else
                {
                    obj = new SystemPackage();
                }
            }
            catch (Exception)
            {
                obj = new SystemPackage();
            }
            return obj;
        }
        /// <summary>
        /// Works like CreateUserCustomPackageNew but needs no price entries and copies IsCash onto
        /// the payment row. With an empty PackagePriceList, the package and payment are still
        /// created without price rows. A null list throws at the loop after the package insert, so
        /// the Stripe product and the package document remain while an empty package is returned.
        /// </summary>
        public SystemPackage CreateUserCustomPackageCashNew(NewSystemPackageDto systemPackage)
        {
            var obj = new SystemPackage();
            try
            {
                // Only the request and its CategoryId are checked here; the price list count is
                // not.
                if (systemPackage != null && !string.IsNullOrEmpty(systemPackage.CategoryId))
                {
                    var _stripeProductCreate = CreatStripePackage(systemPackage.PackageName);
                    if (!string.IsNullOrEmpty(_stripeProductCreate))
                    {
                        obj.CategoryId = systemPackage.CategoryId;
                        obj.PackageName = systemPackage.PackageName;
                        obj.IsCustom = systemPackage.IsCustom;
                        obj.IsWeb = systemPackage.IsWeb;
                        obj.IsAutoRenewal = systemPackage.IsAutoRenewal;
                        obj.IsAdsAllow = false;
                        obj.ArticalSavingCount = 0;
                        obj.APDynamicQrCodeCount = systemPackage.APDynamicQrCodeCount;
                        obj.BulkQrCodeCount = systemPackage.BulkQrCodeCount;
                        obj.DynamicQrCodeCount = systemPackage.DynamicQrCodeCount;
                        obj.StaticQrCodeCount = systemPackage.StaticQrCodeCount;
                        obj.DataStorageCount = systemPackage.DataStorageCount;
                        obj.MonthlyScanCount = systemPackage.MonthlyScanCount;
                        obj.SubAccountCount = systemPackage.SubAccountCount;
                        obj.IsChatEnabled = systemPackage.IsChatEnabled;
                        obj.NoOfChatUser = systemPackage.NoOfChatUser;
                        obj.IsSSLCertificate = systemPackage.IsSSLCertificate;
                        obj.IsAdvanceQrCodeSearch = systemPackage.IsAdvanceQrCodeSearch;
                        obj.IsQrCodeSaveInWallet = systemPackage.IsQrCodeSaveInWallet;
                        obj.IsQrCodeCategoryManaged = systemPackage.IsQrCodeCategoryManaged;
                        obj.IsExportQrCode = systemPackage.IsExportQrCode;
                        obj.IsEmailSupport = systemPackage.IsEmailSupport;
                        obj.IsIndividualSupport = systemPackage.IsIndividualSupport;
                        obj.IsIndividualPhoneSupport = systemPackage.IsIndividualPhoneSupport;
                        obj.IsWhiteLabelling = systemPackage.IsWhiteLabelling;
                        obj.IsYourBranding = systemPackage.IsYourBranding;
                        obj.IsDeleted = false;
                        obj.CreatedBy = systemPackage.CreatedBy;
                        obj.UpdatedBy = systemPackage.UpdatedBy;
                        obj.CreatedDate = DateTime.Now;
                        obj.UpdatedDate = DateTime.Now;
                        // IsMonthly is set before the insert, as in the other create methods,
                        // because the price loop reads it to choose month or year.
                        obj.IsMonthly = systemPackage.IsMonthly;
                        obj.StripeProductID = _stripeProductCreate;
                        _systemPackage.InsertOne(obj);

                        if (!string.IsNullOrEmpty(obj._id))
                        {
                            foreach (var packagePriceDto in systemPackage.PackagePriceList)
                            {
                                var packagePrice = new SystemPackagePrice();
                                packagePrice.SystemPackageID = obj._id;

                                var objGenericListing = _genericListing.Find(x => x.IsDeleted == false && x._id == packagePriceDto.CurrencyID).FirstOrDefault();
                                if (objGenericListing != null && !string.IsNullOrEmpty(objGenericListing._id) && !string.IsNullOrEmpty(objGenericListing.Name))
                                {
                                    if (obj.IsMonthly)
                                    {
                                        packagePrice.PriceID = NewCreatStripePackagePrice(packagePriceDto.Price, _stripeProductCreate, objGenericListing.Name.ToLower(), "month", 100);
                                    }
                                    else
                                    {
                                        packagePrice.PriceID = NewCreatStripePackagePrice(packagePriceDto.Price, _stripeProductCreate, objGenericListing.Name.ToLower(), "year", 100);
                                    }
                                    packagePrice.Price = packagePriceDto.Price;
                                    packagePrice.CurrencyID = packagePriceDto.CurrencyID;
                                    packagePrice.CurrencyName = objGenericListing.Name.ToLower();
                                    packagePrice.CurrencyOtherName = objGenericListing.OtherName;
                                    packagePrice.IsMonthly = obj.IsMonthly;
                                    packagePrice.IsDeleted = false;
                                    packagePrice.CreatedBy = obj.CreatedBy;
                                    packagePrice.CreatedDate = DateTime.Now;
                                    packagePrice.UpdatedBy = obj.UpdatedBy;
                                    packagePrice.UpdatedDate = DateTime.Now;
                                    _systemPackagePrice.InsertOne(packagePrice);
                                }
                            }

                            var objUserPackagePayment = new UserPackagePayment();
                            objUserPackagePayment.IsPaymentDone = false;
                            objUserPackagePayment.CreatedDate = DateTime.Now;
                            objUserPackagePayment.UpdatedDate = DateTime.Now;
                            objUserPackagePayment.IsDeleted = false;
                            objUserPackagePayment.CreatedBy = systemPackage.CreatedBy;
                            objUserPackagePayment.UpdatedBy = systemPackage.UpdatedBy;
                            objUserPackagePayment.UserID = systemPackage.UserID;
                            objUserPackagePayment.SystemPackageID = obj._id;
                            // IsCash is copied from the request; the other custom-package method
                            // leaves it unset on the payment row.
                            objUserPackagePayment.IsCash = systemPackage.IsCash;
                            _userPackagePayment.InsertOne(objUserPackagePayment);

                            // As in CreateUserCustomPackageNew, the caller receives the payment id
                            // in CreatedBy on the returned object only.
                            obj.CreatedBy = objUserPackagePayment._id;
                        }
                    }
                }
                else
                {
                    obj = new SystemPackage();
                }
            }
            catch (Exception)
            {
                obj = new SystemPackage();
            }
            return obj;
        }

        /// <summary>
        /// Works as a two-step join: first the distinct package ids that have a live price in the
        /// given currency and period, then the web packages among those ids with the same period,
        /// oldest created first. Custom and default packages are not excluded.
        /// </summary>
        public List<SystemPackage> GetAllPackageListByCurrencyIdAndIsMonthly(string CurrencyId, bool IsMonthly)
        {
            var obj = new List<SystemPackage>();
            try
            {
                // Distinct collapses a package with several price rows in that currency to one id.
                // The final order comes from the second query's CreatedDate sort.
                var packageIDList = _systemPackagePrice.AsQueryable().Where(x => x.IsDeleted == false && x.IsMonthly == IsMonthly && x.CurrencyID == CurrencyId).OrderBy(x => x.CreatedDate).Select(x => x.SystemPackageID).Distinct().ToList();

                // With no matching prices, the package query is skipped and the list stays empty.
                if (packageIDList.Count > 0)
                {
                    // The in-memory id list is sent to the server with the query, so the package
                    // filter and the sort run there.
                    var objWeb = _systemPackage.AsQueryable().Where(x => x.IsDeleted == false && x.IsWeb == true && x.IsMonthly == IsMonthly && packageIDList.Contains(x._id)).OrderBy(x => x.CreatedDate).ToList();
                    if (objWeb != null && objWeb.Count > 0)
                    {
                        obj.AddRange(objWeb);
                    }
                }
            }
            catch (Exception)
            {
                obj = new List<SystemPackage>();
            }
            return obj;
        }
        /// <summary>
        /// Loads one non-deleted package as a DTO whose CurrencyList holds all its live price rows,
        /// in every currency and period, oldest first. An unknown or deleted id returns null from
        /// FirstOrDefault; only an exception yields an empty DTO.
        /// </summary>
        public SystemPackageDto GetPackageDetailWithCurrencyList(string systemPackageId)
        {
            var retval_Package = new SystemPackageDto();
            try
            {
                retval_Package = _systemPackage.AsQueryable().Where(n => n.IsDeleted == false && n._id == systemPackageId).Select(n => new SystemPackageDto
                {
                    _id = n._id,
                    CategoryId = n.CategoryId,
                    PackageName = n.PackageName,
                    IsCustom = n.IsCustom,
                    IsWeb = n.IsWeb,
                    IsMonthly = n.IsMonthly,
                    IsAutoRenewal = n.IsAutoRenewal,
                    IsAdsAllow = n.IsAdsAllow,
                    ArticalSavingCount = n.ArticalSavingCount,
                    APDynamicQrCodeCount = n.APDynamicQrCodeCount,
                    BulkQrCodeCount = n.BulkQrCodeCount,
                    DynamicQrCodeCount = n.DynamicQrCodeCount,
                    StaticQrCodeCount = n.StaticQrCodeCount,
                    DataStorageCount = n.DataStorageCount,
                    MonthlyScanCount = n.MonthlyScanCount,
                    SubAccountCount = n.SubAccountCount,
                    IsChatEnabled = n.IsChatEnabled,
                    NoOfChatUser = n.NoOfChatUser,
                    IsSSLCertificate = n.IsSSLCertificate,
                    IsAdvanceQrCodeSearch = n.IsAdvanceQrCodeSearch,
                    IsQrCodeSaveInWallet = n.IsQrCodeSaveInWallet,
                    IsQrCodeCategoryManaged = n.IsQrCodeCategoryManaged,
                    IsExportQrCode = n.IsExportQrCode,
                    IsEmailSupport = n.IsEmailSupport,
                    IsIndividualSupport = n.IsIndividualSupport,
                    IsIndividualPhoneSupport = n.IsIndividualPhoneSupport,
                    IsWhiteLabelling = n.IsWhiteLabelling,
                    IsYourBranding = n.IsYourBranding,
                    IsDefault = n.IsDefault,
                    IsDeleted = n.IsDeleted,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate
                })
                        .FirstOrDefault();

                // Prices are fetched only once the package is found, using its stored id.
                if (retval_Package != null && !string.IsNullOrEmpty(retval_Package._id))
                {
                    var objPackagePriceList = _systemPackagePrice
                                                .AsQueryable()
                                                .Where(n => n.IsDeleted == false && n.SystemPackageID == retval_Package._id)
                                                .Select(n => new CurrencyDto
                                                {
                                                    value = n._id,
                                                    CurrencyID = n.CurrencyID,
                                                    label = n.CurrencyName,
                                                    OtherName = n.CurrencyOtherName,
                                                    PriceValue = n.Price.ToString(),
                                                    PriceValueError = "",
                                                    IsMonthly = n.IsMonthly,
                                                    CreatedDate = n.CreatedDate
                                                })
                                                .OrderBy(x => x.CreatedDate)
                                                .ToList();

                    if (objPackagePriceList != null && objPackagePriceList.Count > 0)
                    {
                        // CurrencyDto.value is the price row's database id, not the Stripe price
                        // id.
                        retval_Package.CurrencyList.AddRange(objPackagePriceList);
                    }
                }
            }
            catch (Exception)
            {
                retval_Package = new SystemPackageDto();
            }
            return retval_Package;
        }

        /// <summary>
        /// Returns non-default packages matching all three flags exactly, newest update first. Each
        /// gets its price rows attached as in GetAllPackageListWithActivePackage, with no
        /// subscription marking.
        /// </summary>
        public List<SystemPackageDto> GetYearlyAndMonthlyPackageListWithCurrencyList(bool IsMonthly, bool IsWeb, bool IsCustom)
        {
            var retval = new List<SystemPackageDto>();
            try
            {
                var list = _systemPackage.AsQueryable()
                                         .Where(n => n.IsDeleted == false && n.IsDefault == false && n.IsMonthly == IsMonthly && n.IsWeb == IsWeb && n.IsCustom == IsCustom)
                                         .Select(n => new SystemPackageDto
                                         {
                                             _id = n._id,
                                             CategoryId = n.CategoryId,
                                             PackageName = n.PackageName,
                                             IsCustom = n.IsCustom,
                                             IsWeb = n.IsWeb,
                                             IsMonthly = n.IsMonthly,
                                             IsAutoRenewal = n.IsAutoRenewal,
                                             IsAdsAllow = n.IsAdsAllow,
                                             ArticalSavingCount = n.ArticalSavingCount,
                                             APDynamicQrCodeCount = n.APDynamicQrCodeCount,
                                             BulkQrCodeCount = n.BulkQrCodeCount,
                                             DynamicQrCodeCount = n.DynamicQrCodeCount,
                                             StaticQrCodeCount = n.StaticQrCodeCount,
                                             DataStorageCount = n.DataStorageCount,
                                             MonthlyScanCount = n.MonthlyScanCount,
                                             SubAccountCount = n.SubAccountCount,
                                             IsChatEnabled = n.IsChatEnabled,
                                             NoOfChatUser = n.NoOfChatUser,
                                             IsSSLCertificate = n.IsSSLCertificate,
                                             IsAdvanceQrCodeSearch = n.IsAdvanceQrCodeSearch,
                                             IsQrCodeSaveInWallet = n.IsQrCodeSaveInWallet,
                                             IsQrCodeCategoryManaged = n.IsQrCodeCategoryManaged,
                                             IsExportQrCode = n.IsExportQrCode,
                                             IsEmailSupport = n.IsEmailSupport,
                                             IsIndividualSupport = n.IsIndividualSupport,
                                             IsIndividualPhoneSupport = n.IsIndividualPhoneSupport,
                                             IsWhiteLabelling = n.IsWhiteLabelling,
                                             IsYourBranding = n.IsYourBranding,
                                             IsDefault = n.IsDefault,
                                             IsDeleted = n.IsDeleted,
                                             CreatedBy = n.CreatedBy,
                                             UpdatedBy = n.UpdatedBy,
                                             CreatedDate = n.CreatedDate,
                                             UpdatedDate = n.UpdatedDate
                                         })
                                         .OrderByDescending(x => x.UpdatedDate)
                                         .ToList();

                // Price rows are not filtered by IsMonthly, so each CurrencyList holds every live
                // price row the package owns.
                if (list != null && list.Count > 0)
                {
                    foreach (var systemPackageDetail in list)
                    {
                        var objPackagePriceList = _systemPackagePrice
                                                    .AsQueryable()
                                                    .Where(n => n.IsDeleted == false && n.SystemPackageID == systemPackageDetail._id)
                                                    .Select(n => new CurrencyDto
                                                    {
                                                        value = n._id,
                                                        CurrencyID = n.CurrencyID,
                                                        label = n.CurrencyName,
                                                        OtherName = n.CurrencyOtherName,
                                                        PriceValue = n.Price.ToString(),
                                                        PriceValueError = "",
                                                        IsMonthly = n.IsMonthly,
                                                        CreatedDate = n.CreatedDate
                                                    })
                                                    .OrderBy(x => x.CreatedDate)
                                                    .ToList();

                        if (objPackagePriceList != null && objPackagePriceList.Count > 0)
                        {
                            systemPackageDetail.CurrencyList.AddRange(objPackagePriceList);
                        }
                    }

                    // The DTOs were filled in place, so the sorted order from the package query is
                    // kept.
                    retval.AddRange(list);
                }
            }
            catch (Exception)
            {
                retval = new List<SystemPackageDto>();
            }

            return retval;
        }

        /// <summary>
        /// Returns every non-deleted package, custom and default included, with all its live price
        /// rows. This costs one package query plus one price query per package.
        /// </summary>
        public List<SystemPackageDto> GetPackageListWithCurrencyList()
        {
            var retval = new List<SystemPackageDto>();
            try
            {
                var list = _systemPackage.AsQueryable()
                                         .Where(n => n.IsDeleted == false)
                                         .Select(n => new SystemPackageDto
                                         {
                                             _id = n._id,
                                             CategoryId = n.CategoryId,
                                             PackageName = n.PackageName,
                                             IsCustom = n.IsCustom,
                                             IsWeb = n.IsWeb,
                                             IsMonthly = n.IsMonthly,
                                             IsAutoRenewal = n.IsAutoRenewal,
                                             IsAdsAllow = n.IsAdsAllow,
                                             ArticalSavingCount = n.ArticalSavingCount,
                                             APDynamicQrCodeCount = n.APDynamicQrCodeCount,
                                             BulkQrCodeCount = n.BulkQrCodeCount,
                                             DynamicQrCodeCount = n.DynamicQrCodeCount,
                                             StaticQrCodeCount = n.StaticQrCodeCount,
                                             DataStorageCount = n.DataStorageCount,
                                             MonthlyScanCount = n.MonthlyScanCount,
                                             SubAccountCount = n.SubAccountCount,
                                             IsChatEnabled = n.IsChatEnabled,
                                             NoOfChatUser = n.NoOfChatUser,
                                             IsSSLCertificate = n.IsSSLCertificate,
                                             IsAdvanceQrCodeSearch = n.IsAdvanceQrCodeSearch,
                                             IsQrCodeSaveInWallet = n.IsQrCodeSaveInWallet,
                                             IsQrCodeCategoryManaged = n.IsQrCodeCategoryManaged,
                                             IsExportQrCode = n.IsExportQrCode,
                                             IsEmailSupport = n.IsEmailSupport,
                                             IsIndividualSupport = n.IsIndividualSupport,
                                             IsIndividualPhoneSupport = n.IsIndividualPhoneSupport,
                                             IsWhiteLabelling = n.IsWhiteLabelling,
                                             IsYourBranding = n.IsYourBranding,
                                             IsDefault = n.IsDefault,
                                             IsDeleted = n.IsDeleted,
                                             CreatedBy = n.CreatedBy,
                                             UpdatedBy = n.UpdatedBy,
                                             CreatedDate = n.CreatedDate,
                                             UpdatedDate = n.UpdatedDate
                                         })
                                         .OrderByDescending(x => x.UpdatedDate)
                                         .ToList();

                if (list != null && list.Count > 0)
                {
                    foreach (var systemPackageDetail in list)
                    {
                        var objPackagePriceList = _systemPackagePrice
                                                    .AsQueryable()
                                                    .Where(n => n.IsDeleted == false && n.SystemPackageID == systemPackageDetail._id)
                                                    .Select(n => new CurrencyDto
                                                    {
                                                        value = n._id,
                                                        CurrencyID = n.CurrencyID,
                                                        label = n.CurrencyName,
                                                        OtherName = n.CurrencyOtherName,
                                                        PriceValue = n.Price.ToString(),
                                                        PriceValueError = "",
                                                        IsMonthly = n.IsMonthly,
                                                        CreatedDate = n.CreatedDate
                                                    })
                                                    .OrderBy(x => x.CreatedDate)
                                                    .ToList();

                        if (objPackagePriceList != null && objPackagePriceList.Count > 0)
                        {
                            systemPackageDetail.CurrencyList.AddRange(objPackagePriceList);
                        }
                    }

                    // An exception in any price query empties the whole result.
                    retval.AddRange(list);
                }
            }
            catch (Exception)
            {
                retval = new List<SystemPackageDto>();
            }

            return retval;
        }

        /// <summary>
        /// Builds a price table for one currency and period, limited to plans named exactly Starter
        /// and Premium. It walks the matching price rows, oldest first, loads the public web
        /// package of the same period for each, and copies the row's id, amount and currency onto
        /// the model.
        /// </summary>
        public List<SinglePagePackageModel> GetPackageListByCurrencyIdAndIsMonthly(string CurrencyId, bool IsMonthly)
        {
            var retval = new List<SinglePagePackageModel>();
            var obj = new List<SinglePagePackageModel>();
            try
            {

                // Starting from prices rather than packages means a package with two price rows in
                // that currency produces two entries in retval.
                var objPackagePriceList = _systemPackagePrice.AsQueryable().Where(x => x.IsDeleted == false && x.IsMonthly == IsMonthly && x.CurrencyID == CurrencyId).OrderBy(x => x.CreatedDate).ToList();
                if (objPackagePriceList.Count > 0)
                {
                    foreach (var item in objPackagePriceList)
                    {
                        // Each price row costs one package query. Rows whose package is custom,
                        // default, app-only, deleted or of the other period give null and are
                        // skipped.
                        var objWeb = _systemPackage.AsQueryable().Where(n => n.IsDeleted == false && n.IsCustom == false && n.IsDefault == false && n.IsWeb == true && n.IsMonthly == IsMonthly && n._id == item.SystemPackageID).Select(n => new SinglePagePackageModel
                        {
                            _id = n._id,
                            CategoryId = n.CategoryId,
                            PackageName = n.PackageName,
                            IsWeb = n.IsWeb,
                            IsMonthly = n.IsMonthly,
                            ArticalSavingCount = n.ArticalSavingCount,
                            APDynamicQrCodeCount = n.APDynamicQrCodeCount,
                            BulkQrCodeCount = n.BulkQrCodeCount,
                            DynamicQrCodeCount = n.DynamicQrCodeCount,
                            StaticQrCodeCount = n.StaticQrCodeCount,
                            DataStorageCount = n.DataStorageCount,
                            MonthlyScanCount = n.MonthlyScanCount,
                            SubAccountCount = n.SubAccountCount,
                            IsChatEnabled = n.IsChatEnabled,
                            NoOfChatUser = n.NoOfChatUser,
                            IsSSLCertificate = n.IsSSLCertificate,
                            IsAdvanceQrCodeSearch = n.IsAdvanceQrCodeSearch,
                            IsQrCodeSaveInWallet = n.IsQrCodeSaveInWallet,
                            IsQrCodeCategoryManaged = n.IsQrCodeCategoryManaged,
                            IsExportQrCode = n.IsExportQrCode,
                            IsEmailSupport = n.IsEmailSupport,
                            IsIndividualSupport = n.IsIndividualSupport,
                            IsIndividualPhoneSupport = n.IsIndividualPhoneSupport,
                            IsWhiteLabelling = n.IsWhiteLabelling,
                            IsYourBranding = n.IsYourBranding
                        }).FirstOrDefault();

                        if (objWeb != null)
                        {
                            // PriceId holds the price row's database id, not the Stripe PriceID;
                            // Price is the stored amount in major units.
                            objWeb.PriceId = item._id;
                            objWeb.Price = item.Price;
                            objWeb.CurrencyID = item.CurrencyID;
                            objWeb.CurrencyName = item.CurrencyName;
                            objWeb.CurrencyOtherName = item.CurrencyOtherName;

                            retval.Add(objWeb);
                        }
                    }
                }

                // Only the first entry named exactly "Starter" and the first named exactly
                // "Premium" are kept, in that order, so the result has zero, one or two items.
                // Names are compared case-sensitively. Example: entries for Starter, Business and
                // Premium yield [Starter, Premium].
                if (retval.Count() > 0)
                {
                    var starter = retval.Where(x => x.PackageName == "Starter").FirstOrDefault();
                    if (starter != null)
                    {
                        obj.Add(starter);
                    }
                    var premium = retval.Where(x => x.PackageName == "Premium").FirstOrDefault();
                    if (premium != null)
                    {
                        obj.Add(premium);
                    }
                }
            }
            catch (Exception)
            {
                obj = new List<SinglePagePackageModel>();
            }

            return obj;
        }
        /// <summary>
        /// Works like GetPackageListByCurrencyIdAndIsMonthly, but with IsWeb as a parameter and
        /// without the Starter and Premium selection. Each matching price row yields one entry,
        /// ordered by the row's CreatedDate, so a package priced twice in that currency appears
        /// twice.
        /// </summary>
        public List<SinglePagePackageModel> GetPackageListByCurrencyIdAndIsMonthlyAndISWeb(string CurrencyId, bool IsMonthly,bool isweb)
        {
            var obj = new List<SinglePagePackageModel>();
            try
            {

                var objPackagePriceList = _systemPackagePrice.AsQueryable().Where(x => x.IsDeleted == false && x.IsMonthly == IsMonthly && x.CurrencyID == CurrencyId).OrderBy(x => x.CreatedDate).ToList();
                if (objPackagePriceList.Count > 0)
                {
                    foreach (var item in objPackagePriceList)
                    {
                        var objWeb = _systemPackage.AsQueryable().Where(n => n.IsDeleted == false && n.IsCustom == false && n.IsDefault == false && n.IsWeb == isweb && n.IsMonthly == IsMonthly && n._id == item.SystemPackageID).Select(n => new SinglePagePackageModel
                        {
                            _id = n._id,
                            CategoryId = n.CategoryId,
                            PackageName = n.PackageName,
                            IsWeb = n.IsWeb,
                            IsMonthly = n.IsMonthly,
                            ArticalSavingCount = n.ArticalSavingCount,
                            APDynamicQrCodeCount = n.APDynamicQrCodeCount,
                            BulkQrCodeCount = n.BulkQrCodeCount,
                            DynamicQrCodeCount = n.DynamicQrCodeCount,
                            StaticQrCodeCount = n.StaticQrCodeCount,
                            DataStorageCount = n.DataStorageCount,
                            MonthlyScanCount = n.MonthlyScanCount,
                            SubAccountCount = n.SubAccountCount,
                            IsChatEnabled = n.IsChatEnabled,
                            NoOfChatUser = n.NoOfChatUser,
                            IsSSLCertificate = n.IsSSLCertificate,
                            IsAdvanceQrCodeSearch = n.IsAdvanceQrCodeSearch,
                            IsQrCodeSaveInWallet = n.IsQrCodeSaveInWallet,
                            IsQrCodeCategoryManaged = n.IsQrCodeCategoryManaged,
                            IsExportQrCode = n.IsExportQrCode,
                            IsEmailSupport = n.IsEmailSupport,
                            IsIndividualSupport = n.IsIndividualSupport,
                            IsIndividualPhoneSupport = n.IsIndividualPhoneSupport,
                            IsWhiteLabelling = n.IsWhiteLabelling,
                            IsYourBranding = n.IsYourBranding
                        }).FirstOrDefault();

                        if (objWeb != null)
                        {
                            // As above, PriceId is the price row's database id and the currency
                            // fields come from the row, not the package.
                            objWeb.PriceId = item._id;
                            objWeb.Price = item.Price;
                            objWeb.CurrencyID = item.CurrencyID;
                            objWeb.CurrencyName = item.CurrencyName;
                            objWeb.CurrencyOtherName = item.CurrencyOtherName;

                            obj.Add(objWeb);
                        }
                    }
                }
            }
            catch (Exception)
            {
                obj = new List<SinglePagePackageModel>();
            }

            return obj;
        }



        /// <summary>
        /// Lists app packages that are non-deleted, non-web, non-default and non-custom, oldest
        /// created first.
        /// </summary>
        public List<SystemPackage> AppGetAllPackageList()
        {
            var retval = new List<SystemPackage>();
            try
            {
                var fieldDefinitionFilter = Builders<SystemPackage>.Filter;
                // The filter is built with Builders and runs on the server.
                var actualFilter = fieldDefinitionFilter.Where(x => x.IsDeleted == false && x.IsWeb == false && x.IsDefault == false && x.IsCustom == false);

                // The CreatedDate sort runs in memory after the whole result is loaded.
                retval = _systemPackage.Find(actualFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception)
            {
                retval = new List<SystemPackage>();
            }

            return retval;
        }

        /// <summary>
        /// Lists app packages without defaults but with custom ones, newest update first.
        /// </summary>
        public List<SystemPackage> AppGetAllPackageListWithOutDefault()
        {
            var retval = new List<SystemPackage>();
            try
            {
                retval = _systemPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsDefault == false).ToList();
                if (retval.Count > 0)
                {
                    retval = retval.OrderByDescending(x => x.UpdatedDate).ToList();
                }
            }
            catch (Exception)
            {
                retval = new List<SystemPackage>();
            }

            return retval;
        }

        /// <summary>
        /// Works as the app counterpart of GetAllPackageListWithActivePackage. The subscription
        /// lookup ignores IsLocked and takes the first match without sorting, and the package list
        /// keeps custom packages. Active marking and price attachment work the same way.
        /// </summary>
        public List<SystemPackageDto> AppGetAllPackageListWithActivePackage(string UserCompanyId, bool IsMonthly)
        {
            var retval = new List<SystemPackageDto>();
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Takes the first non-deleted, active app subscription in server order; a
                    // locked subscription can be chosen here.
                    var objUserPackage = _userPackage.Find(x => x.IsDeleted == false && x.IsWeb == false && x.IsActive == true && x.UserCompanyID == UserCompanyId).FirstOrDefault();

                    var obj = _systemPackage.AsQueryable().Where(n => n.IsDeleted == false && n.IsDefault == false && n.IsWeb == false && n.IsMonthly == IsMonthly).Select(n => new SystemPackageDto
                    {
                        _id = n._id,
                        CategoryId = n.CategoryId,
                        PackageName = n.PackageName,
                        IsCustom = n.IsCustom,
                        IsWeb = n.IsWeb,
                        IsAutoRenewal = n.IsAutoRenewal,
                        IsAdsAllow = n.IsAdsAllow,
                        ArticalSavingCount = n.ArticalSavingCount,
                        APDynamicQrCodeCount = n.APDynamicQrCodeCount,
                        BulkQrCodeCount = n.BulkQrCodeCount,
                        DynamicQrCodeCount = n.DynamicQrCodeCount,
                        StaticQrCodeCount = n.StaticQrCodeCount,
                        DataStorageCount = n.DataStorageCount,
                        MonthlyScanCount = n.MonthlyScanCount,
                        SubAccountCount = n.SubAccountCount,
                        IsChatEnabled = n.IsChatEnabled,
                        NoOfChatUser = n.NoOfChatUser,
                        IsSSLCertificate = n.IsSSLCertificate,
                        IsAdvanceQrCodeSearch = n.IsAdvanceQrCodeSearch,
                        IsQrCodeSaveInWallet = n.IsQrCodeSaveInWallet,
                        IsQrCodeCategoryManaged = n.IsQrCodeCategoryManaged,
                        IsExportQrCode = n.IsExportQrCode,
                        IsEmailSupport = n.IsEmailSupport,
                        IsIndividualSupport = n.IsIndividualSupport,
                        IsIndividualPhoneSupport = n.IsIndividualPhoneSupport,
                        IsWhiteLabelling = n.IsWhiteLabelling,
                        IsYourBranding = n.IsYourBranding,
                        IsDefault = n.IsDefault,
                        IsDeleted = n.IsDeleted,
                        CreatedBy = n.CreatedBy,
                        UpdatedBy = n.UpdatedBy,
                        CreatedDate = n.CreatedDate,
                        UpdatedDate = n.UpdatedDate
                    })
                    .OrderByDescending(x => x.UpdatedDate)
                    .ToList();

                    // With no matching app packages, the result stays empty whatever the
                    // subscription state.
                    if (obj != null && obj.Count > 0)
                    {
                        if (objUserPackage != null && !string.IsNullOrEmpty(objUserPackage._id) && !string.IsNullOrEmpty(objUserPackage.SystemPackageId))
                        {
                            foreach (var item in obj)
                            {
                                var objPackagePriceList = _systemPackagePrice
                                   .AsQueryable()
                                   .Where(n => n.IsDeleted == false && n.SystemPackageID == item._id)
                                   .Select(n => new CurrencyDto
                                   {
                                       value = n._id,
                                       CurrencyID = n.CurrencyID,
                                       label = n.CurrencyName,
                                       OtherName = n.CurrencyOtherName,
                                       PriceValue = n.Price.ToString(),
                                       PriceValueError = "",
                                       IsMonthly = n.IsMonthly,
                                       CreatedDate = n.CreatedDate
                                   })
                                   .OrderBy(x => x.CreatedDate)
                                   .ToList();

                                if (objPackagePriceList != null && objPackagePriceList.Count > 0)
                                {
                                    item.CurrencyList.AddRange(objPackagePriceList);
                                }

                                // As on the web path, only the package whose id equals the
                                // subscription's SystemPackageId is marked active, and every other
                                // package is set to false.
                                if (item._id == objUserPackage.SystemPackageId)
                                {
                                    item.IsActive = true;
                                }
                                else
                                {
                                    item.IsActive = false;
                                }
                            }
                        }
                        else
                        {
                            foreach (var systemPackageDetail in obj)
                            {
                                var objPackagePriceList = _systemPackagePrice
                                    .AsQueryable()
                                    .Where(n => n.IsDeleted == false && n.SystemPackageID == systemPackageDetail._id)
                                    .Select(n => new CurrencyDto
                                    {
                                        value = n._id,
                                        CurrencyID = n.CurrencyID,
                                        label = n.CurrencyName,
                                        OtherName = n.CurrencyOtherName,
                                        PriceValue = n.Price.ToString(),
                                        PriceValueError = "",
                                        IsMonthly = n.IsMonthly,
                                        CreatedDate = n.CreatedDate
                                    })
                                    .OrderBy(x => x.CreatedDate)
                                    .ToList();

                                if (objPackagePriceList != null && objPackagePriceList.Count > 0)
                                {
                                    systemPackageDetail.CurrencyList.AddRange(objPackagePriceList);
                                }
                            }
                        }

                        // The in-place changes made in either branch are returned together here.
                        retval.AddRange(obj);
                    }
                }
            }
            catch (Exception)
            {
                retval = new List<SystemPackageDto>();
            }

            return retval;
        }

        /// <summary>
        /// Adds three monthly price rows, for the gbp, eur and usd currency listings, to the
        /// package named Premium with IsMonthly true, each with a fixed amount and a new Stripe
        /// price. It always returns an empty SystemPackage, whether or not anything was inserted.
        /// </summary>
        public SystemPackage prieadd()
        {
            var obj = new SystemPackage();
            try
            {
                var obj_AU = new SystemPackagePrice();
                var obj_GB = new SystemPackagePrice();
                var obj_US = new SystemPackagePrice();

                // The package is found by name and period only, with no deleted check. If none
                // exists, PackageObj is null and the first currency branch that runs throws; the
                // catch then returns with nothing written.
                var PackageObj = _systemPackage.Find(x => x.PackageName == "Premium" && x.IsMonthly == true).FirstOrDefault();

                // Currencies are matched on Name compared in lower case, and each lookup takes the
                // first match.
                var currencyListGBP = _genericListing.Find(x => x.IsDeleted == false && x.Name.ToLower() == "gbp").FirstOrDefault();
                var currencyListEUR = _genericListing.Find(x => x.IsDeleted == false && x.Name.ToLower() == "eur").FirstOrDefault();
                var currencyListUSD = _genericListing.Find(x => x.IsDeleted == false && x.Name.ToLower() == "usd").FirstOrDefault();
                // obj_US receives the gbp row: 18.32 × 100 is sent to Stripe as 1832 minor units
                // on the package's product.
                if (currencyListGBP != null && !string.IsNullOrEmpty(currencyListGBP._id) && !string.IsNullOrEmpty(currencyListGBP.Name))
                {
                    // The interval is fixed at month; the IsMonthly copied below is true because
                    // of the package lookup filter.
                    obj_US.PriceID = NewCreatStripePackagePrice(Convert.ToDecimal(18.32), PackageObj.StripeProductID, currencyListGBP.Name.ToLower(), "month", 100);

                    obj_US.Price = Convert.ToDecimal(18.32);
                    obj_US.CurrencyID = currencyListGBP._id;
                    obj_US.CurrencyName = currencyListGBP.Name.ToLower();
                    obj_US.CurrencyOtherName = currencyListGBP.OtherName;
                    obj_US.IsMonthly = PackageObj.IsMonthly;

                    obj_US.IsDeleted = false;
                    obj_US.CreatedBy = PackageObj.CreatedBy;
                    obj_US.CreatedDate = DateTime.Now;
                    obj_US.UpdatedBy = PackageObj.UpdatedBy;
                    obj_US.UpdatedDate = DateTime.Now;
                    obj_US.SystemPackageID = PackageObj._id;
                    _systemPackagePrice.InsertOne(obj_US);
                }

                // obj_GB receives the eur row: 19.99 × 100 is sent as 1999.
                if (currencyListEUR != null && !string.IsNullOrEmpty(currencyListEUR._id) && !string.IsNullOrEmpty(currencyListEUR.Name))
                {
                    obj_GB.PriceID = NewCreatStripePackagePrice(Convert.ToDecimal(19.99), PackageObj.StripeProductID, currencyListEUR.Name.ToLower(), "month", 100);

                    obj_GB.Price = Convert.ToDecimal(19.99);
                    obj_GB.CurrencyID = currencyListEUR._id;
                    obj_GB.CurrencyName = currencyListEUR.Name.ToLower();
                    obj_GB.CurrencyOtherName = currencyListEUR.OtherName;
                    obj_GB.IsMonthly = PackageObj.IsMonthly;

                    obj_GB.IsDeleted = false;
                    obj_GB.CreatedBy = PackageObj.CreatedBy;
                    obj_GB.CreatedDate = DateTime.Now;
                    obj_GB.UpdatedBy = PackageObj.UpdatedBy;
                    obj_GB.UpdatedDate = DateTime.Now;
                    obj_GB.SystemPackageID = PackageObj._id;
                    _systemPackagePrice.InsertOne(obj_GB);
                }

                // obj_AU receives the usd row: 21.65 × 100 is sent as 2165. Its SystemPackageID is
                // set before the Stripe call, which gives the same stored result.
                if (currencyListUSD != null && !string.IsNullOrEmpty(currencyListUSD._id) && !string.IsNullOrEmpty(currencyListUSD.Name))
                {
                    obj_AU.SystemPackageID = PackageObj._id;
                    obj_AU.PriceID = NewCreatStripePackagePrice(Convert.ToDecimal(21.65), PackageObj.StripeProductID, currencyListUSD.Name.ToLower(), "month", 100);

                    obj_AU.Price = Convert.ToDecimal(21.65);
                    obj_AU.CurrencyID = currencyListUSD._id;
                    obj_AU.CurrencyName = currencyListUSD.Name.ToLower();
                    obj_AU.CurrencyOtherName = currencyListUSD.OtherName;
                    obj_AU.IsMonthly = PackageObj.IsMonthly;

                    obj_AU.IsDeleted = false;
                    obj_AU.CreatedBy = PackageObj.CreatedBy;
                    obj_AU.CreatedDate = DateTime.Now;
                    obj_AU.UpdatedBy = PackageObj.UpdatedBy;
                    obj_AU.UpdatedDate = DateTime.Now;
                    _systemPackagePrice.InsertOne(obj_AU);
                }
            }
            catch (Exception)
            {
                // Rows inserted before an exception are not removed, so calling this again after a
                // partial run can add duplicate price rows for the same currency.
                obj = new SystemPackage();
            }
            return obj;
        }
    }
}
