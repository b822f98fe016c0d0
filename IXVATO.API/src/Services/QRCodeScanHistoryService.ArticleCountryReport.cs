/*
 * Builds a per-city scan report for one country, restricted to a company's non-deleted,
 * non-mobile-app scans within a whole-day date range. The date window becomes a base query, and
 * the requested country is then filtered on in one of three ways: by article variant ID, by
 * article through QR code resources and attribute mappings, or across all article-type scans. Each
 * branch de-duplicates city names case-insensitively and counts the scans for each city into one
 * LocationswiseModel row. Rows are then sorted by count, and any exception yields an empty list.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        public List<LocationswiseModel> ArticleLocationsCountryWiseReportScansDetailsNew(string StartDate, string EndDate, string CountryName, int PageCount, string ArticleId, string ArticleVariantId, string userCompanyID)
        {
            List<LocationswiseModel> ScanDetails = new List<LocationswiseModel>();
            try
            {
                DateTime StartDateNew = Convert.ToDateTime(StartDate);
                DateTime EndDateNew = Convert.ToDateTime(EndDate);
                IQueryable<QRCodeScanHistory> ScansHistoryData1;
                // The window is one day wider on both sides with strict comparisons, so any scan
                // on the start or end day is kept whatever its time. For a start day D and end day
                // E, D-1 and E+1 are excluded.
                DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;
                // Nothing runs against the collection yet. Each later Where adds to this query,
                // and the query runs only when Count, ToList or enumeration is reached.
                ScansHistoryData1 = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                // With no country name, no rows are added and the method returns an empty list.
                if (!string.IsNullOrEmpty(CountryName))
                {
                    if (!string.IsNullOrEmpty(ArticleId))
                    {
                        // In this branch the variant ID alone selects the scans through TargetID.
                        // ArticleId only needs to be non-empty to reach it.
                        if (!string.IsNullOrEmpty(ArticleVariantId))
                        {
                            var ScansHistoryData = ScansHistoryData1.Where(x => x.TargetID == ArticleVariantId).Where(x => x.Country != null && x.Country != "" && x.Country.ToLower() == CountryName.ToLower());
                            ScansHistoryData = ScansHistoryData.AsQueryable().OrderBy(m => m.ScanDate);
                            // Count() runs a query here, and ToList below runs another. Each
                            // per-city Count inside the loop is also a separate query.
                            if (ScansHistoryData != null && ScansHistoryData.Count() > 0)
                            {
                                // Distinct ignores case, as the counts below do, so spellings
                                // like "Paris" and "paris" share one row.
                                List<string> UniqueCity = ScansHistoryData.Select(x => x.City).ToList().Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                                if (UniqueCity != null && UniqueCity.Count > 0)
                                {
                                    foreach (var itemCity in UniqueCity)
                                    {
                                        LocationswiseModel ob = new LocationswiseModel();
                                        ob.cityName = itemCity;
                                        ob.CountryName = CountryName;
                                        ob.TotalScanCount = 0;
                                        // An empty city and a null city both fall into this else
                                        // branch, and each row counts the scans whose city matches
                                        // it exactly.
                                        if (!string.IsNullOrEmpty(itemCity))
                                        {
                                            // Matching is case-insensitive, so a row for "Paris"
                                            // also counts scans stored as "PARIS".
                                            ob.TotalScanCount = ScansHistoryData.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
                                        }
                                        else
                                        {
                                            ob.TotalScanCount = ScansHistoryData.Where(m => m.City == itemCity).Count();
                                        }
                                        ScanDetails.Add(ob);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Keeps only scans of plain article codes and article-attribute codes,
                            // compared in lower case.
                            var ScansHistoryData1Article = ScansHistoryData1.Where(x => x.TargetType.ToLower() == "articleqrcode" || x.TargetType.ToLower() == "articleqrcodeattributes");
                            var ScansHistoryData = ScansHistoryData1Article.Where(x => x.Country != null && x.Country != "" && x.Country.ToLower() == CountryName.ToLower());
                            // The list is sorted by scan date. The per-scan loop below relies on
                            // it already being loaded into memory.
                            List<QRCodeScanHistory> finalscanhistorylist = ScansHistoryData.AsQueryable().OrderBy(m => m.ScanDate).ToList();
                            if (finalscanhistorylist != null && finalscanhistorylist.Count > 0)
                            {
                                List<QRCodeScanHistory> articlescanlist = new List<QRCodeScanHistory>();
                                // Each scan causes one resource lookup, plus a mapping lookup for
                                // attribute codes. Database round trips therefore grow with the
                                // number of scans in the window.
                                foreach (QRCodeScanHistory item in finalscanhistorylist)
                                {
                                    // The resource must be non-deleted and of an article type. A
                                    // scan whose QR code has no matching resource is dropped.
                                    QrCodeResource ArticleProduct = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false && (m.TargetType.ToLower() == "articleqrcodeattributes" || m.TargetType.ToLower() == "articleqrcode")).FirstOrDefault();
                                    if (ArticleProduct != null && !string.IsNullOrEmpty(ArticleProduct._id))
                                    {
                                        if (ArticleProduct.TargetType.ToLower() == "articleqrcodeattributes")
                                        {
                                            // An attribute code belongs to the article only when
                                            // its TargetID names a non-deleted mapping whose
                                            // ArticleID equals ArticleId.
                                            AttributeValueMapping av = _attributeValueMap.AsQueryable().Where(x => x.IsDeleted == false && x._id == ArticleProduct.TargetID && x.ArticleID == ArticleId).FirstOrDefault();
                                            if (av != null && !string.IsNullOrEmpty(av._id))
                                            {
                                                articlescanlist.Add(item);
                                            }
                                        }
                                        else if (ArticleProduct.TargetType.ToLower() == "articleqrcode")
                                        {
                                            // A plain article code belongs to the article when the
                                            // resource's TargetID is the article ID itself.
                                            if (!string.IsNullOrEmpty(ArticleProduct.TargetID) && ArticleProduct.TargetID == ArticleId)
                                            {
                                                articlescanlist.Add(item);
                                            }
                                        }
                                    }
                                }
                                if (articlescanlist != null && articlescanlist.Count > 0)
                                {
                                    // Distinct keeps the first spelling it meets. Because scans
                                    // are in date order, each row uses the city spelling from its
                                    // earliest scan.
                                    List<string> UniqueCity = articlescanlist.Select(x => x.City).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                                    if (UniqueCity != null && UniqueCity.Count > 0)
                                    {
                                        foreach (var itemCity in UniqueCity)
                                        {
                                            LocationswiseModel ob = new LocationswiseModel();
                                            ob.cityName = itemCity;
                                            ob.CountryName = CountryName;
                                            ob.TotalScanCount = 0;
                                            if (!string.IsNullOrEmpty(itemCity))
                                            {
                                                ob.TotalScanCount = articlescanlist.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
                                            }
                                            else
                                            {
                                                ob.TotalScanCount = articlescanlist.Where(m => m.City == itemCity).Count();
                                            }
                                            ScanDetails.Add(ob);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without an article ID, every article-type scan in the country is
                        // counted. No resource or mapping check is made.
                        var ScansHistoryDataScanTypes = ScansHistoryData1.Where(x => x.TargetType.ToLower() == "articleqrcode" || x.TargetType.ToLower() == "articleqrcodeattributes");
                        var ScansHistoryData = ScansHistoryDataScanTypes.Where(x => x.Country != null && x.Country != "" && x.Country.ToLower() == CountryName.ToLower());
                        List<QRCodeScanHistory> finalscanhistorylist = ScansHistoryData.AsQueryable().OrderBy(m => m.ScanDate).ToList();
                        // Unlike the other two branches, this one has no empty-list check first.
                        // Distinct on an empty list simply gives no cities.
                        List<string> UniqueCity = finalscanhistorylist.Select(x => x.City).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                        if (UniqueCity != null && UniqueCity.Count > 0)
                        {
                            foreach (var itemCity in UniqueCity)
                            {
                                LocationswiseModel ob = new LocationswiseModel();
                                ob.cityName = itemCity;
                                ob.CountryName = CountryName;
                                ob.TotalScanCount = 0;
                                // Null and empty city values take the exact-match branch below, so
                                // each counts only scans with that same value.
                                if (!string.IsNullOrEmpty(itemCity))
                                {
                                    ob.TotalScanCount = finalscanhistorylist.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
                                }
                                else
                                {
                                    ob.TotalScanCount = finalscanhistorylist.Where(m => m.City == itemCity).Count();
                                }
                                ScanDetails.Add(ob);
                            }
                        }
                    }
                }

                if (ScanDetails != null && ScanDetails.Count > 0)
                {
                    // OrderByDescending is stable, so cities with equal counts keep their earlier
                    // order, which is the order of their first scan. For example, counts 3, 5, 3
                    // become 5, 3, 3, and the two 3s keep their original relative order.
                    ScanDetails = ScanDetails.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception)
            {
                // Any failure is swallowed here and returns an empty report, so callers cannot
                // tell an error from no scans. Examples include date strings that
                // Convert.ToDateTime cannot parse, which throw a FormatException, and a failed
                // database query.
                ScanDetails = new List<LocationswiseModel>();
            }
            // The result is either the sorted rows or an empty list. It is never null.
            return ScanDetails;
        }

    }
}
