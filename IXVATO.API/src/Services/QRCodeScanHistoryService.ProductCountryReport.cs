/*
 * Builds a per-city scan report for one company's product QR codes within one country and a
 * whole-day date range, read from MongoDB. The constructor opens every collection once. The report
 * method composes a deferred scan query, narrows it by variant, by product or by product QR type
 * alone, groups the matching scans by city without regard to case, and counts each city. Rows come
 * back sorted by count, highest first. Any failure gives an empty list.
 */
using AutoMapper;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;

using System.Linq;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Collection handles opened once in the constructor and held for the life of the service;
        /// in this file only scan history, QR code resources and attribute value mappings are read.
        /// </summary>
        private readonly IMongoCollection<QRCodeScanHistory> _qrCodeScan;
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
        private readonly IMongoCollection<AttributeValueMapping> _attributeValueMap;
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        private readonly IMongoCollection<FileUpload> _fileUpload;
        private readonly IMongoCollection<Label> _label;
        private readonly IMongoCollection<Category> _category;
        private readonly IMongoCollection<Vendor> _vendor;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        private readonly IMapper _mapper;

        /// <summary>
        /// Creates its own MongoClient from the configured connection string and looks up each
        /// collection by the name held in settings; the mapper is only stored.
        /// </summary>
        public QRCodeScanHistoryService(ISTTDetailDatabaseSettings settings, IMapper mapper)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _qrCodeScan = database.GetCollection<QRCodeScanHistory>(settings.QRCodeScanHistoryCollectionName);
            _qrCodeResource = database.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            _attributeValueMap = database.GetCollection<AttributeValueMapping>(settings.AttributeValueMappingCollectionName);
            _articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _label = database.GetCollection<Label>(settings.LabelCollectionName);
            _category = database.GetCollection<Category>(settings.CategoryCollectionName);
            _vendor = database.GetCollection<Vendor>(settings.VendorCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _mapper = mapper;
        }
        /// <summary>
        /// Returns one row per distinct city with its scan count. CountryName is required. With
        /// ProductId and ProductVariantId, only that variant's QR code counts. With only ProductId,
        /// codes of the product and of its attribute values count. With neither, every product QR
        /// scan counts.
        /// </summary>
        public List<LocationswiseModel> ProductLocationsCountryWiseReportScansDetailsNew(string StartDate, string EndDate, string CountryName, int PageCount, string ProductId, string ProductVariantId, string userCompanyID)
        {
            List<LocationswiseModel> res_lstloc = new List<LocationswiseModel>();
            try
            {
                DateTime FromScanDate = Convert.ToDateTime(StartDate);
                DateTime ToScanDate = Convert.ToDateTime(EndDate);
                // Only the day part is compared, so both ends are inclusive whole days: a start of
                // day 5 at 18:00 gives PreDate day 4, and a scan at 08:00 on day 5 still passes.
                DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;
                // Nothing runs yet; each branch below adds filters to this query, and the database
                // is hit only when Count, ToList or enumeration runs.
                IQueryable<QRCodeScanHistory> QRCodeScanHistory = (from m in _qrCodeScan.AsQueryable()

                                                                    where m.IsDeleted == false
                                                                    && m.ProductUserCompanyID == userCompanyID
                                                                    && m.IsMobileAPP == false
                                                                   && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate

                                                                   select m);

                // When CountryName is null or empty, no branch runs and the result is an empty
                // list.
                if (!string.IsNullOrEmpty(CountryName))
                {
                    if (!string.IsNullOrEmpty(ProductId))
                    {
                        if (!string.IsNullOrEmpty(ProductVariantId))
                        {
                            // FirstOrDefault keeps a single resource even if several match this
                            // variant, and ProductId is not consulted on this path.
                            var QrCodeResourceDetail = _qrCodeResource.Find(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.TargetID == ProductVariantId && x.TargetType.ToLower() == "productqrcodeattributes").FirstOrDefault();
                            if (QrCodeResourceDetail != null && !string.IsNullOrEmpty(QrCodeResourceDetail._id))
                            {
                                var scanHistItemsess = QRCodeScanHistory.Where(x => x.QrCodeID == QrCodeResourceDetail._id);
                                // The country match ignores case by lowering both sides; scans
                                // with a null or empty country are dropped.
                                var scanHistItemses = scanHistItemsess.Where(x => x.Country != null && x.Country != "" && x.Country.ToLower() == CountryName.ToLower());

                                // Ordering by scan date makes the case-insensitive Distinct below
                                // keep the spelling from each city's earliest scan.
                                scanHistItemses = scanHistItemses.OrderBy(m => m.ScanDate);


                                // Count() sends its own query to the server before the city list
                                // is fetched.
                                if (scanHistItemses != null && scanHistItemses.Count() > 0)
                                {

                                    // City values can be null and are kept as their own row.
                                    // Distinct ignores case, as the counts below do.
                                    List<string> DisObj = scanHistItemses.Select(x => x.City).ToList().Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                                    if (DisObj.Count > 0)
                                    {
                                        foreach (var itemCity in DisObj)
                                        {
                                            LocationswiseModel lstload = new LocationswiseModel();
                                            lstload.cityName = itemCity;
                                            lstload.CountryName = CountryName;
                                            lstload.TotalScanCount = 0;
                                            if (!string.IsNullOrEmpty(itemCity))
                                            {
                                                // Each count is a separate database query. For
                                                // example, scans with cities "Lyon", "lyon" and
                                                // "LYON" give one "Lyon" row with count 3.
                                                lstload.TotalScanCount = scanHistItemses.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
                                            }
                                            else
                                            {
                                                // Null and empty city names each take the count of
                                                // scans whose city matches exactly.
                                                lstload.TotalScanCount = scanHistItemses.Where(m => m.City == itemCity).Count();
                                            }
                                            res_lstloc.Add(lstload);
                                        }

                                    }

                                }
                            }

                        }
                        else
                        {
                            // Without a variant, scans are first narrowed by QR target type, and
                            // each one is then checked against ProductId in memory.
                            var scanHistItemsess = QRCodeScanHistory.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes");
                            var scanHistItemses = scanHistItemsess.Where(x => x.Country != null && x.Country != "" && x.Country.ToLower() == CountryName.ToLower());
                            scanHistItemses = scanHistItemses.OrderBy(m => m.ScanDate);
                            if (scanHistItemses != null && scanHistItemses.Count() > 0)
                            {


                                List<QRCodeScanHistory> Qrcode_lstImages = new List<QRCodeScanHistory>();
                                // Each scan costs one resource lookup, and attribute codes cost
                                // one more mapping lookup, so the work grows with the number of
                                // scans.
                                foreach (var item in scanHistItemses)
                                {
                                    var qrCodeResDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false
                                 && (m.TargetType.ToLower() == "productqrcode" || m.TargetType.ToLower() == "productqrcodeattributes"))
                                        .FirstOrDefault();
                                    if (qrCodeResDetail != null && !string.IsNullOrEmpty(qrCodeResDetail._id))
                                    {
                                        // An attribute QR code belongs to the product when its
                                        // mapping's ArticleID equals ProductId. A plain product
                                        // code belongs when its TargetID equals ProductId.
                                        if (qrCodeResDetail.TargetType.ToLower() == "productqrcodeattributes")
                                        {
                                            var varitM = _attributeValueMap.AsQueryable().Where(x => x.IsDeleted == false && x._id == qrCodeResDetail.TargetID && x.ArticleID == ProductId)
                                                .FirstOrDefault();
                                            if (varitM != null && !string.IsNullOrEmpty(varitM._id))
                                            {
                                                Qrcode_lstImages.Add(item);
                                            }
                                        }
                                        else if (qrCodeResDetail.TargetType.ToLower() == "productqrcode" && !string.IsNullOrEmpty(qrCodeResDetail.TargetID) && qrCodeResDetail.TargetID == ProductId)
                                        {
                                            Qrcode_lstImages.Add(item);
                                        }
                                    }
                                }
                                // From here the grouping and counting work on the in-memory list
                                // and make no further database calls.
                                if (Qrcode_lstImages != null && Qrcode_lstImages.Count > 0)
                                {
                                    // Null and empty cities stay as separate entries, because the
                                    // comparer does not treat them as equal.
                                    List<string> DisObj = Qrcode_lstImages.Select(x => x.City).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

                                    if (DisObj != null && DisObj.Count > 0)
                                    {
                                        foreach (var itemCity in DisObj)
                                        {
                                            LocationswiseModel lstload = new LocationswiseModel();
                                            lstload.cityName = itemCity;
                                            lstload.CountryName = CountryName;
                                            lstload.TotalScanCount = 0;
                                            if (!string.IsNullOrEmpty(itemCity))
                                            {
                                                lstload.TotalScanCount = Qrcode_lstImages.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
                                            }
                                            else
                                            {
                                                lstload.TotalScanCount = Qrcode_lstImages.Where(m => m.City == itemCity).Count();
                                            }
                                            res_lstloc.Add(lstload);
                                        }
                                    }
                                }

                            }
                        }
                    }
                    else
                    {

                        // Without a product, every product or attribute QR scan in the country
                        // counts, whatever it points to.
                        var scanHistItemsess = QRCodeScanHistory.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes");
                        var scanHistItemses = scanHistItemsess.Where(x => x.Country != null && x.Country != "" && x.Country.ToLower() == CountryName.ToLower());
                        var qrScanData = scanHistItemses.OrderBy(m => m.ScanDate);
                        if (qrScanData != null && qrScanData.Count() > 0)
                        {
                            List<string> DisObj = qrScanData.Select(x => x.City).ToList().Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                            if (DisObj.Count > 0)
                            {
                                foreach (var itemCity in DisObj)
                                {
                                    LocationswiseModel lstload = new LocationswiseModel();
                                    lstload.cityName = itemCity;
                                    lstload.CountryName = CountryName;
                                    lstload.TotalScanCount = 0;
                                    if (!string.IsNullOrEmpty(itemCity))
                                    {
                                        // Like the variant path, each non-empty city's count runs
                                        // as its own query against the server.
                                        lstload.TotalScanCount = qrScanData.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
                                    }
                                    else
                                    {
                                        lstload.TotalScanCount = qrScanData.Where(m => m.City == itemCity).Count();
                                    }
                                    res_lstloc.Add(lstload);
                                }

                            }

                        }
                    }
                }

                if (res_lstloc != null && res_lstloc.Count > 0)
                {
                    // OrderByDescending is stable, so cities with equal counts keep their
                    // first-seen order, earliest scan first.
                    res_lstloc = res_lstloc.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception)
            {
                res_lstloc = new List<LocationswiseModel>();
            }
            return res_lstloc;
        }
    }
}
