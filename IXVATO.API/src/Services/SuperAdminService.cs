/*
 * Builds the super-admin dashboard figures from MongoDB collections of system packages, user
 * subscriptions, scans, QR code resources, companies and a generic listing in which country IDs
 * are resolved. The figures are package subscriber counts, QR code and scan totals, sales split
 * into a one-tenth VAT part and a net part, and several per-country breakdowns. Each report method
 * takes two date strings. If both are non-empty, it parses them, moves each forward by one day,
 * loads a broad set of documents and applies the date window in memory; otherwise it aggregates
 * over everything it loaded. Per-country results group records per company, fetch each company
 * with its own query, and fold the counts into one row per country ID, with companies lacking a
 * Country pooled under the literal "N/A". Every method catches all exceptions and returns an empty
 * result instead of throwing.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Entities;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Models;
using CsvHelper;
using System.Data;
using System.Linq;

namespace IXVATO.API.Services
{
    public class SuperAdminService
    {
        /// <summary>
        /// Handles for the six collections the reports read; no method in this class writes to any
        /// of them. UserCompany holds each company's Country ID, and GenericListing is where the
        /// last two methods look that ID up as a country document.
        /// </summary>
        private readonly IMongoCollection<UserPackage> _userPackage;
        private readonly IMongoCollection<QRCodeScanHistory> _qrCodeScan;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<SystemPackage> _systemPackage;
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
        private readonly IMongoCollection<GenericListing> _genericListing;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Opens one MongoClient per service instance and binds every collection handle by the name
        /// given in settings. GetCollection does not contact the server, so a wrong collection name
        /// surfaces later as queries that return no documents, not as a failure here.
        /// </summary>
        public SuperAdminService(ISTTDetailDatabaseSettings settings,
            IMapper mapper,
            ILogger<SuperAdminService> logger, IConfiguration configuration)
        {
            MongoClient mongoClient = new MongoClient(settings.ConnectionString);
            IMongoDatabase mongoDatabase = mongoClient.GetDatabase(settings.DatabaseName);

            _userPackage = mongoDatabase.GetCollection<UserPackage>(settings.UserPackageCollectionName);
            _qrCodeScan = mongoDatabase.GetCollection<QRCodeScanHistory>(settings.QRCodeScanHistoryCollectionName);
            _userCompany = mongoDatabase.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _systemPackage = mongoDatabase.GetCollection<SystemPackage>(settings.SystemPackageCollectionName);
            _qrCodeResource = mongoDatabase.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            _genericListing = mongoDatabase.GetCollection<GenericListing>(settings.GenericListingCollectionName);
            _mapper = mapper;
            _logger = logger;
            _configuration = configuration;
        }
        /// <summary>
        /// Returns, for each non-deleted, non-custom system package, how many paid subscription
        /// records it has, sorted from most to fewest, plus their sum in TotalUser. With a date
        /// window, a record is counted only if its subscription spans the whole window; without
        /// one, every paid record for the package is counted.
        /// </summary>
        public async Task<SuperAdminUserDetailsDto> SuperAdminPackageWiseDetails(string StartDate, string EndDate)
        {
            // Created before the try so that both branches fill the same object. The catch swaps
            // it for a fresh one, so an unparsable date string or a database error reaches the
            // caller as an empty DTO rather than an exception.
            SuperAdminUserDetailsDto? superadminUserdetailsdto = new SuperAdminUserDetailsDto();
            try
            {
                List<SuperAdminPackagesDto> superadminPackageslist = new List<SuperAdminPackagesDto>();
                if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                {
                    // Both bounds move one day forward before any comparison: inputs of day 10 and
                    // day 20 become bounds of day 11 and day 21. Convert.ToDateTime parses with
                    // the current culture, so the accepted text format depends on the server's
                    // culture, and text it cannot parse throws into the catch.
                    var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                    var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                    // The CreatedDate ordering affects ties. The final OrderByDescending is a
                    // stable sort, so in this branch packages with equal counts keep their
                    // creation order. The undated branch's Find has no sort, so its ties follow
                    // whatever order the server returned.
                    List<SystemPackage>? systemPackageList = await _systemPackage.AsQueryable().Where(x => x.IsDeleted == false && x.IsCustom == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (systemPackageList != null)
                    {
                        foreach (SystemPackage item in systemPackageList)
                        {
                            SuperAdminPackagesDto? obj = new SuperAdminPackagesDto();
                            obj.PackagesID = item._id;
                            obj.PackageName = item.PackageName;
                            obj.IsWeb = item.IsWeb;
                            obj.IsMonthly = item.IsMonthly;
                            // A synchronous query is issued once per package and loads every paid
                            // record for it; the window is applied afterwards in memory.
                            // PaymentStatus is lowercased before the comparison, so "Paid" and
                            // "PAID" match as well as "paid".
                            List<UserPackage> userpackageDetail = _userPackage.Find(x => x.PaymentStatus.ToLower() == "paid" && x.SystemPackageId == item._id).ToList();
                            // A package with no paid records skips this assignment, so its
                            // ActiveTotalUser keeps the DTO's default value, yet the package is
                            // still added to the list below.
                            if (userpackageDetail.Count > 0)
                            {
                                long count = 0;
                                // Both comparisons are strict and use the shifted bounds. With
                                // inputs day 10 and day 20 (bounds 11 and 21), a record running
                                // from day 5 to day 25 counts, and so does one from day 10 to day
                                // 22. A record ending on day 21 does not count, nor does any
                                // record that starts inside the window.
                                count = userpackageDetail.Where(x => x.StartDate.Date < startdate.Date && x.EndDate.Date > enddate.Date).Count();
                                obj.ActiveTotalUser = count;
                            }
                            superadminPackageslist.Add(obj);
                        }
                    }
                    // The raw input strings are echoed back, not the shifted dates used for
                    // filtering.
                    superadminUserdetailsdto.StartDate = StartDate;
                    superadminUserdetailsdto.EndDate = EndDate;
                    // The list placed in the DTO is sorted, and TotalUser is the sum of the same
                    // counts. For example, packages with 4, 0 and 7 records appear as 7, 4, 0,
                    // with TotalUser 11.
                    if (superadminPackageslist.Count > 0)
                    {
                        superadminUserdetailsdto.superAdminPackageslist.AddRange(superadminPackageslist.OrderByDescending(x => x.ActiveTotalUser).ToList());
                        var Totaluser = superadminPackageslist.Sum(x => x.ActiveTotalUser);
                        superadminUserdetailsdto.TotalUser = Totaluser;
                    }
                }
                else
                {
                    // Same package filter as the window branch, but through Find with no ordering.
                    // See the note on tie order in the window branch.
                    List<SystemPackage>? systemPackageList = await _systemPackage.Find(x => x.IsDeleted == false && x.IsCustom == false).ToListAsync();
                    if (systemPackageList != null)
                    {
                        foreach (SystemPackage item in systemPackageList)
                        {
                            SuperAdminPackagesDto? obj = new SuperAdminPackagesDto();
                            obj.PackagesID = item._id;
                            obj.PackageName = item.PackageName;
                            obj.IsWeb = item.IsWeb;
                            obj.IsMonthly = item.IsMonthly;
                            // The count is a server-side count of paid subscription records with
                            // no date or activity filter.
                            obj.ActiveTotalUser = _userPackage.Find(x => x.PaymentStatus.ToLower() == "paid" && x.SystemPackageId == item._id).Count();

                            superadminPackageslist.Add(obj);
                        }
                    }
                    // The dates are copied here too, so they carry the empty or null strings that
                    // selected this branch.
                    superadminUserdetailsdto.StartDate = StartDate;
                    superadminUserdetailsdto.EndDate = EndDate;
                    if (superadminPackageslist.Count > 0)
                    {
                        superadminUserdetailsdto.superAdminPackageslist.AddRange(superadminPackageslist.OrderByDescending(x => x.ActiveTotalUser).ToList());
                        var Totaluser = superadminPackageslist.Sum(x => x.ActiveTotalUser);
                        superadminUserdetailsdto.TotalUser = Totaluser;
                    }
                }



            }
            catch (Exception)
            {
                superadminUserdetailsdto = new SuperAdminUserDetailsDto();
            }
            return superadminUserdetailsdto;
        }
        /// <summary>
        /// Fills three totals: all scans, scans with IsSavedToIXVATO set, and QR code resources.
        /// Both collections are loaded whole (non-deleted documents only) and counted in memory.
        /// With a date window, each count is limited to documents whose UpdatedDate day lies
        /// between the shifted bounds, inclusive at both ends.
        /// </summary>
        public async Task<SuperAdminQrcodeAndScandDto> SuperAdminQrCodeAndScanIxvatoWallet(string StartDate, string EndDate)
        {
            SuperAdminQrcodeAndScandDto? superadminqrcodeandscanddto = new SuperAdminQrcodeAndScandDto();
            try
            {
                if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                {
                    // Inputs of day 10 and day 20 give bounds of day 11 and day 21, so a scan
                    // updated on day 21 is counted and one updated on day 10 is not.
                    var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                    var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                    List<QRCodeScanHistory>? Qrcodescan = await _qrCodeScan.Find(x => x.IsDeleted == false).ToListAsync();
                    List<QrCodeResource>? qrcodeResource = await _qrCodeResource.Find(x => x.IsDeleted == false).ToListAsync();
                    // If there are no non-deleted scans at all, TotalScans and TotalIXVATOWallet
                    // stay unset. If scans exist but none fall in the window, both are set to 0.
                    if (Qrcodescan.Count > 0)
                    {
                        long TotalScans = 0;
                        long TotalIXVATOWallet = 0;
                        TotalScans = Qrcodescan.Where(x => x.UpdatedDate.Date >= startdate.Date && x.UpdatedDate.Date <= enddate.Date).Count();
                        // A scan counts toward the wallet total only if it is inside the same date
                        // window as TotalScans and IsSavedToIXVATO is set, so the wallet figure never
                        // exceeds TotalScans.
                        TotalIXVATOWallet = Qrcodescan.Where(x => (x.UpdatedDate.Date >= startdate.Date && x.UpdatedDate.Date <= enddate.Date) ? x.IsSavedToIXVATO : false).Count();
                        superadminqrcodeandscanddto.TotalScans = TotalScans;
                        superadminqrcodeandscanddto.TotalIXVATOWallet = TotalIXVATOWallet;

                    }
                    // QR codes use the same UpdatedDate window, so a code created before the
                    // window but updated inside it is counted.
                    if (qrcodeResource.Count > 0)
                    {
                        long TotalQrcode = 0;
                        TotalQrcode = qrcodeResource.Where(x => x.UpdatedDate.Date >= startdate.Date && x.UpdatedDate.Date <= enddate.Date).Count();
                        superadminqrcodeandscanddto.TotalQrcode = TotalQrcode;
                    }
                }
                else
                {
                    List<QRCodeScanHistory>? Qrcodescan = await _qrCodeScan.Find(x => x.IsDeleted == false).ToListAsync();
                    // Counted by loading the whole list synchronously and taking its length.
                    // Unlike the scan totals, TotalQrcode is set in this branch whether or not any
                    // codes exist, so it is 0 when there are none.
                    int QrcodeCount = _qrCodeResource.Find(x => x.IsDeleted == false).ToList().Count();
                    if (Qrcodescan.Count > 0)
                    {
                        long TotalScans = 0;
                        long TotalIXVATOWallet = 0;
                        // Without a window every loaded scan counts, and the wallet figure is the
                        // subset with IsSavedToIXVATO set.
                        TotalScans = Qrcodescan.Count();
                        TotalIXVATOWallet = Qrcodescan.Where(x => x.IsSavedToIXVATO).Count();
                        superadminqrcodeandscanddto.TotalScans = TotalScans;
                        superadminqrcodeandscanddto.TotalIXVATOWallet = TotalIXVATOWallet;
                    }
                    superadminqrcodeandscanddto.TotalQrcode = QrcodeCount;
                }
            }
            catch (Exception)
            {
                // Any failure, including an unparsable date in the window branch, yields a DTO
                // with none of the totals filled in.
                superadminqrcodeandscanddto = new SuperAdminQrcodeAndScandDto();
            }
            return superadminqrcodeandscanddto;
        }
        /// <summary>
        /// Sums Price over subscription records and splits the total into a VAT part equal to one
        /// tenth and the remainder as NetSale. The selection keeps records that are both paid and
        /// active, plus every inactive record whatever its payment status. So an inactive unpaid
        /// record is included, and an active unpaid one is not.
        /// </summary>
        public async Task<SuperAdminSalesDto> SuperAdminSalesDetail(string StartDate, string EndDate)
        {
            SuperAdminSalesDto? superadminsalesdto = new SuperAdminSalesDto();
            try
            {
                if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                {
                    var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                    var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                    List<UserPackage>? userpackage = await _userPackage.AsQueryable().Where(x => (x.PaymentStatus.ToLower() == "paid" && x.IsActive == true) || x.IsActive == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (userpackage.Count > 0)
                    {
                        // Uses the same strict spanning test as the package report: only records
                        // that start before the day after StartDate and end after the day after
                        // EndDate are summed.
                        List<UserPackage>? userpackageList = userpackage.Where(x => x.StartDate.Date < startdate.Date && x.EndDate.Date > enddate.Date).ToList();
                        // StartDate and EndDate are echoed only when at least one record spans the
                        // window. When none does, every field of the DTO stays unset.
                        if (userpackageList.Count > 0)
                        {
                            decimal totalsales = Convert.ToDecimal(0);
                            totalsales = userpackageList.Sum(x => x.Price);
                            superadminsalesdto.TotalSale = totalsales;
                            // VAT is exactly one tenth of the gross, using decimal division. For
                            // example, a TotalSale of 1250 gives TotalIncludedVAT 125 and NetSale
                            // 1125.
                            superadminsalesdto.TotalIncludedVAT = totalsales / 10;
                            superadminsalesdto.NetSale = superadminsalesdto.TotalSale - superadminsalesdto.TotalIncludedVAT;
                            superadminsalesdto.StartDate = StartDate;
                            superadminsalesdto.EndDate = EndDate;
                        }
                    }
                }
                else
                {
                    // Same selection as the window branch, summed with no date test. The echoed
                    // dates are the empty inputs that chose this branch.
                    List<UserPackage>? userpackage = await _userPackage.AsQueryable().Where(x => (x.PaymentStatus.ToLower() == "paid" && x.IsActive == true) || x.IsActive == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (userpackage.Count > 0)
                    {
                        decimal totalsales = Convert.ToDecimal(0);
                        totalsales = userpackage.Sum(x => x.Price);
                        superadminsalesdto.TotalSale = totalsales;
                        superadminsalesdto.TotalIncludedVAT = totalsales / 10;
                        superadminsalesdto.NetSale = superadminsalesdto.TotalSale - superadminsalesdto.TotalIncludedVAT;
                        superadminsalesdto.StartDate = StartDate;
                        superadminsalesdto.EndDate = EndDate;
                    }
                }

            }
            catch (Exception)
            {
                superadminsalesdto = new SuperAdminSalesDto();
            }
            return superadminsalesdto;
        }
        /// <summary>
        /// Counts non-deleted QR code resources per country, where a code's country is the Country
        /// of the company that owns it. Codes are grouped by UserCompanyID, each company is fetched
        /// with its own query, and the per-company counts are folded into one row per country ID.
        /// Companies whose Country is null or empty share a single "N/A" row, and codes whose
        /// company document is not found are left out.
        /// </summary>
        public async Task<List<SuperAdminCountryWiseQrcodeDetailDto>> SuperAdminQrCodeCountryWiseDetail(string StartDate, string EndDate)
        {
            List<SuperAdminCountryWiseQrcodeDetailDto>? results = new List<SuperAdminCountryWiseQrcodeDetailDto>();
            try
            {
                if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                {
                    var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                    var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                    var qrcodeResourceList = await _qrCodeResource.AsQueryable().Where(x => x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (qrcodeResourceList.Count > 0)
                    {
                        // This window is on CreatedDate, inclusive at both shifted bounds, unlike
                        // the UpdatedDate window of the QR code total.
                        var qrcodeList = qrcodeResourceList.Where(x => x.CreatedDate.Date >= startdate.Date && x.CreatedDate.Date <= enddate.Date).ToList();
                        if (qrcodeList.Count > 0)
                        {

                            // The element selector keeps only the ID, since only the count per
                            // company is used. The query is lazy, so Count() below and ToList() in
                            // the loop each run the grouping again over the in-memory list.
                            var result = qrcodeList
                              .GroupBy(p => p.UserCompanyID, p => p.UserCompanyID)
                        .Select(g =>
                        {
                            var g_key = g.Key;
                            var count = g.Count();
                            return new
                            {
                                Userid = g_key,
                                TotalCount = count
                            };
                        });
                            if (result.Count() > 0)
                            {
                                foreach (var item in result.ToList())
                                {
                                    // A synchronous lookup runs once per company, so a window that
                                    // touches N companies costs N extra round trips.
                                    var userDetails = _userCompany.Find(x => x._id == item.Userid).FirstOrDefault();
                                    if (userDetails != null)
                                    {
                                        SuperAdminCountryWiseQrcodeDetailDto? qrcodescanddetailDto = new SuperAdminCountryWiseQrcodeDetailDto();

                                        // IsNullOrEmpty sends both a null and an empty Country to
                                        // the "N/A" bucket.
                                        if (!string.IsNullOrEmpty(userDetails.Country))
                                        {
                                            // The merge works by replacement. An existing row for
                                            // the country is removed, and a new row with the
                                            // summed count is added at the end. For example,
                                            // company A in country X with 3 codes adds X:3;
                                            // company B in X with 2 codes then removes that row
                                            // and adds X:5. Row order therefore depends on
                                            // processing order until the final sort.
                                            var countrydetailExist = results.Where(x => x.QrCodesCountryID == userDetails.Country).FirstOrDefault();
                                            if (countrydetailExist != null)
                                            {
                                                results.RemoveAll(x => x.QrCodesCountryID == userDetails.Country);
                                                qrcodescanddetailDto.QrCodesCountryID = userDetails.Country;
                                                // The name is read through the current company's
                                                // CountryDetail. If that is null, the resulting
                                                // exception is caught below and the whole report
                                                // comes back as an empty list.
                                                qrcodescanddetailDto.QrCodesCountryName = userDetails.CountryDetail.Name;
                                                qrcodescanddetailDto.TotalQrCodes = item.TotalCount + countrydetailExist.TotalQrCodes;
                                            }
                                            else
                                            {
                                                qrcodescanddetailDto.QrCodesCountryID = userDetails.Country;
                                                qrcodescanddetailDto.QrCodesCountryName = userDetails.CountryDetail.Name;
                                                qrcodescanddetailDto.TotalQrCodes = item.TotalCount;
                                            }
                                        }
                                        else
                                        {
                                            // Companies without a Country share one bucket whose
                                            // ID and name are both the literal "N/A".
                                            // GetUserDetailbyCountryIDAndPackageId accepts the
                                            // same literal as its CountryId to list those
                                            // companies.
                                            var countrydetailExist = results.Where(x => x.QrCodesCountryID == "N/A").FirstOrDefault();
                                            if (countrydetailExist != null)
                                            {
                                                results.RemoveAll(x => x.QrCodesCountryID == "N/A");
                                                qrcodescanddetailDto.QrCodesCountryID = "N/A";
                                                qrcodescanddetailDto.QrCodesCountryName = "N/A";
                                                qrcodescanddetailDto.TotalQrCodes = item.TotalCount + countrydetailExist.TotalQrCodes;

                                            }
                                            else
                                            {
                                                qrcodescanddetailDto.QrCodesCountryID = "N/A";
                                                qrcodescanddetailDto.QrCodesCountryName = "N/A";
                                                qrcodescanddetailDto.TotalQrCodes = item.TotalCount;
                                            }
                                        }
                                        results.Add(qrcodescanddetailDto);
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    var qrcodeResourceList = await _qrCodeResource.AsQueryable().Where(x => x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (qrcodeResourceList.Count > 0)
                    {
                        // Same grouping and per-country merge as the window branch, applied to
                        // every non-deleted code with no date test.
                        var result = qrcodeResourceList.GroupBy(p => p.UserCompanyID, p => p.UserCompanyID)
                    .Select(g =>
                    {
                        var g_key = g.Key;
                        var count = g.Count();
                        return new
                        {
                            Userid = g_key,
                            TotalCount = count
                        };
                    });
                        if (result.Count() > 0)
                        {
                            foreach (var item in result.ToList())
                            {
                                var userDetails = _userCompany.Find(x => x._id == item.Userid).FirstOrDefault();
                                if (userDetails != null)
                                {
                                    SuperAdminCountryWiseQrcodeDetailDto? qrcodescanddetailDto = new SuperAdminCountryWiseQrcodeDetailDto();

                                    if (!string.IsNullOrEmpty(userDetails.Country))
                                    {
                                        var countrydetailExist = results.Where(x => x.QrCodesCountryID == userDetails.Country).FirstOrDefault();
                                        if (countrydetailExist != null)
                                        {
                                            results.RemoveAll(x => x.QrCodesCountryID == userDetails.Country);
                                            qrcodescanddetailDto.QrCodesCountryID = userDetails.Country;
                                            qrcodescanddetailDto.QrCodesCountryName = userDetails.CountryDetail.Name;
                                            qrcodescanddetailDto.TotalQrCodes = item.TotalCount + countrydetailExist.TotalQrCodes;
                                        }
                                        else
                                        {
                                            qrcodescanddetailDto.QrCodesCountryID = userDetails.Country;
                                            qrcodescanddetailDto.QrCodesCountryName = userDetails.CountryDetail.Name;
                                            qrcodescanddetailDto.TotalQrCodes = item.TotalCount;
                                        }
                                    }
                                    else
                                    {
                                        var countrydetailExist = results.Where(x => x.QrCodesCountryID == "N/A").FirstOrDefault();
                                        if (countrydetailExist != null)
                                        {
                                            results.RemoveAll(x => x.QrCodesCountryID == "N/A");
                                            qrcodescanddetailDto.QrCodesCountryID = "N/A";
                                            qrcodescanddetailDto.QrCodesCountryName = "N/A";
                                            qrcodescanddetailDto.TotalQrCodes = item.TotalCount + countrydetailExist.TotalQrCodes;

                                        }
                                        else
                                        {
                                            qrcodescanddetailDto.QrCodesCountryID = "N/A";
                                            qrcodescanddetailDto.QrCodesCountryName = "N/A";
                                            qrcodescanddetailDto.TotalQrCodes = item.TotalCount;
                                        }
                                    }
                                    results.Add(qrcodescanddetailDto);
                                }
                            }

                        }
                    }
                }
                // The final ordering puts the highest code count first, because the merge leaves
                // rows in the order each country was last updated.
                if (results.Count > 0)
                {
                    results = results.OrderByDescending(x => x.TotalQrCodes).ToList();
                }
            }
            catch (Exception)
            {
                results = new List<SuperAdminCountryWiseQrcodeDetailDto>();
            }
            return results;
        }
        /// <summary>
        /// Counts non-deleted scans per country using the Country stored on each scan record
        /// itself, not on the owning company, so no company lookups are needed. The grouped value
        /// is returned in ScansCountryName as it stands; it is not mapped to a name anywhere.
        /// </summary>
        public async Task<List<SuperAdminCountryWiseScanDetailDto>> SuperAdminCountryWiseScanDetail(string StartDate, string EndDate)
        {
            List<SuperAdminCountryWiseScanDetailDto>? superadminsalesdtolist = new List<SuperAdminCountryWiseScanDetailDto>();
            try
            {
                if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                {
                    var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                    var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                    // Scans are filtered on CreatedDate here, while
                    // SuperAdminQrCodeAndScanIxvatoWallet uses UpdatedDate, so the two reports can
                    // disagree for the same range.
                    List<QRCodeScanHistory>? qrcodescan = await _qrCodeScan.AsQueryable().Where(x => x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (qrcodescan.Count > 0)
                    {
                        // Inclusive window on the scan's CreatedDate day, compared against the
                        // shifted bounds.
                        var qrcodeSScanList = qrcodescan.Where(x => x.CreatedDate.Date >= startdate.Date && x.CreatedDate.Date <= enddate.Date).ToList();
                        if (qrcodeSScanList.Count > 0)
                        {

                            // Grouping happens in memory by Country. LINQ GroupBy accepts a null
                            // key, so scans with a null Country form their own group and come out
                            // as a row with a null ScansCountryName, separate from any group with
                            // an empty string.
                            var maxUserIdByName = qrcodeSScanList.ToList()
                  .GroupBy(p => p.Country, p => p.Country)
            .Select(g =>
            {
                var g_key = g.Key;
                var count = g.Count();
                return new
                {
                    CountryName = g_key,
                    TotalCount = count
                };
            })
            .ToList().OrderByDescending(m => m.TotalCount).ToList();
                            if (maxUserIdByName.Count > 0)
                            {
                                foreach (var item in maxUserIdByName)
                                {
                                    SuperAdminCountryWiseScanDetailDto? obj = new SuperAdminCountryWiseScanDetailDto();
                                    obj.TotalScans = item.TotalCount;
                                    obj.ScansCountryName = item.CountryName;
                                    superadminsalesdtolist.Add(obj);
                                }
                            }
                        }
                    }
                }
                else
                {
                    List<QRCodeScanHistory>? qrcodescan = await _qrCodeScan.AsQueryable().Where(x => x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (qrcodescan.Count > 0)
                    {
                        var maxUserIdByName = qrcodescan
            .GroupBy(p => p.Country, p => p.Country)
            .Select(g =>
            {
                var g_key = g.Key;
                var count = g.Count();
                return new
                {
                    CountryName = g_key,
                    TotalCount = count
                };
            })
            .ToList().OrderByDescending(m => m.TotalCount).ToList();
                        if (maxUserIdByName.Count > 0)
                        {
                            foreach (var item in maxUserIdByName)
                            {
                                SuperAdminCountryWiseScanDetailDto? obj = new SuperAdminCountryWiseScanDetailDto();
                                obj.TotalScans = item.TotalCount;
                                obj.ScansCountryName = item.CountryName;
                                superadminsalesdtolist.Add(obj);
                            }
                        }
                    }
                }

                // Ties in TotalScans keep their grouping order, because OrderByDescending is a
                // stable sort.
                if (superadminsalesdtolist.Count > 0)
                {
                    superadminsalesdtolist = superadminsalesdtolist.OrderByDescending(x => x.TotalScans).ToList();
                }
            }
            catch (Exception)
            {
                superadminsalesdtolist = new List<SuperAdminCountryWiseScanDetailDto>();
            }
            return superadminsalesdtolist;
        }
        /// <summary>
        /// Works like SuperAdminCountryWiseScanDetail but counts only scans with IsSavedToIXVATO
        /// true, a filter applied in the database query itself. The per-country counts go into
        /// Totalwallet and walletCountry.
        /// </summary>
        public async Task<List<SuperAdminCountryWiseIxvatoWalletDetailDto>> SuperAdminCountryWiseScanSavedDetail(string StartDate, string EndDate)
        {
            List<SuperAdminCountryWiseIxvatoWalletDetailDto>? superadminsalesdtolist = new List<SuperAdminCountryWiseIxvatoWalletDetailDto>();
            try
            {
                if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                {
                    var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                    var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                    List<QRCodeScanHistory>? qrcodescan = await _qrCodeScan.AsQueryable().Where(x => x.IsDeleted == false && x.IsSavedToIXVATO == true).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (qrcodescan.Count > 0)
                    {
                        // The window is on CreatedDate, inclusive, while the overall wallet total
                        // in SuperAdminQrCodeAndScanIxvatoWallet filters on UpdatedDate. The
                        // per-country figures therefore need not add up to that total for the same
                        // range.
                        var qrcodeSScanList = qrcodescan.Where(x => x.CreatedDate.Date >= startdate.Date && x.CreatedDate.Date <= enddate.Date).ToList();
                        if (qrcodeSScanList.Count > 0)
                        {

                            var maxUserIdByName = qrcodeSScanList.ToList()
                  .GroupBy(p => p.Country, p => p.Country)
            .Select(g =>
            {
                var g_key = g.Key;
                var count = g.Count();
                return new
                {
                    CountryName = g_key,
                    TotalCount = count
                };
            })
            .ToList().OrderByDescending(m => m.TotalCount).ToList();
                            if (maxUserIdByName.Count > 0)
                            {
                                foreach (var item in maxUserIdByName)
                                {
                                    SuperAdminCountryWiseIxvatoWalletDetailDto? obj = new SuperAdminCountryWiseIxvatoWalletDetailDto();
                                    obj.Totalwallet = item.TotalCount;
                                    obj.walletCountry = item.CountryName;
                                    superadminsalesdtolist.Add(obj);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a window, every saved, non-deleted scan is grouped by its own
                    // Country value.
                    List<QRCodeScanHistory>? qrcodescan = await _qrCodeScan.AsQueryable().Where(x => x.IsDeleted == false && x.IsSavedToIXVATO == true).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (qrcodescan.Count > 0)
                    {
                        var maxUserIdByName = qrcodescan
            .GroupBy(p => p.Country, p => p.Country)
            .Select(g =>
            {
                var g_key = g.Key;
                var count = g.Count();
                return new
                {
                    CountryName = g_key,
                    TotalCount = count
                };
            })
            .ToList().OrderByDescending(m => m.TotalCount).ToList();
                        if (maxUserIdByName.Count > 0)
                        {
                            foreach (var item in maxUserIdByName)
                            {
                                SuperAdminCountryWiseIxvatoWalletDetailDto? obj = new SuperAdminCountryWiseIxvatoWalletDetailDto();
                                obj.Totalwallet = item.TotalCount;
                                obj.walletCountry = item.CountryName;
                                superadminsalesdtolist.Add(obj);
                            }
                        }
                    }

                }
                if (superadminsalesdtolist.Count > 0)
                {
                    superadminsalesdtolist = superadminsalesdtolist.OrderByDescending(x => x.Totalwallet).ToList();
                }
            }
            catch (Exception)
            {
                superadminsalesdtolist = new List<SuperAdminCountryWiseIxvatoWalletDetailDto>();
            }
            return superadminsalesdtolist;
        }
        /// <summary>
        /// For one system package, returns one row per country with the number of paid subscription
        /// records and the sum of their prices, sorted by record count. An empty package ID returns
        /// an empty list without any query, and an ID with no matching SystemPackage also yields an
        /// empty list. The package lookup does not check IsDeleted, so a deleted package still
        /// reports its subscriptions.
        /// </summary>
        public async Task<List<SuperAdminCountryPackagesDetailsDto>> SuperAdminPackageIDByCountryDetailAndUser(string PakageID, string StartDate, string EndDate)
        {
            List<SuperAdminCountryPackagesDetailsDto>? superadminpackagedetailbycountryanduserlist = new List<SuperAdminCountryPackagesDetailsDto>();
            try
            {
                if (!string.IsNullOrEmpty(PakageID))
                {
                    if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                    {
                        var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                        var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                        var systemPackageDetail = await _systemPackage.AsQueryable().Where(x => x._id == PakageID).FirstOrDefaultAsync();
                        if (systemPackageDetail != null)
                        {
                            // Loads every paid record for the package whole, matching
                            // PaymentStatus case-insensitively. The spanning window test is then
                            // applied in memory.
                            List<UserPackage>? userpackageDetail = await _userPackage.AsQueryable().Where(x => x.SystemPackageId == PakageID && x.PaymentStatus.ToLower() == "paid").OrderBy(x => x.CreatedDate).ToListAsync();
                            if (userpackageDetail.Count > 0)
                            {
                                List<UserPackage>? userpackageList = userpackageDetail.Where(x => x.StartDate.Date < startdate.Date && x.EndDate.Date > enddate.Date).ToList();
                                if (userpackageList.Count > 0)
                                {
                                    // Grouping per company gives each company's record count.
                                    // Prices are summed separately below by filtering the list
                                    // again for each company.
                                    var maxUserIdByName = userpackageList
                .GroupBy(p => p.UserCompanyID, p => p.UserCompanyID)
          .Select(g =>
          {
              var g_key = g.Key;
              var count = g.Count();
              return new
              {
                  UserCompanyID = g_key,
                  TotalCount = count
              };
          })
          .ToList().OrderByDescending(m => m.TotalCount).ToList();
                                    if (maxUserIdByName.Count > 0)
                                    {
                                        foreach (var item in maxUserIdByName)
                                        {
                                            SuperAdminCountryPackagesDetailsDto? userobj = new SuperAdminCountryPackagesDetailsDto();
                                            // The filtered list is scanned again for every
                                            // company, so cost grows with companies times records.
                                            // The sum covers only records that passed the window.
                                            var userinfo = userpackageList.Where(x => x.UserCompanyID == item.UserCompanyID).ToList();
                                            if (userinfo.Count > 0)
                                            {
                                                var Pricevalue = userinfo.Sum(x => x.Price);
                                                var userDetails = _userCompany.Find(x => x._id == item.UserCompanyID).FirstOrDefault();
                                                // A company document with an empty _id is skipped
                                                // here, while the undated branch checks only for
                                                // null.
                                                if (userDetails != null && !string.IsNullOrEmpty(userDetails._id))
                                                {
                                                    userobj.PackageID = systemPackageDetail._id;
                                                    userobj.PackageName = systemPackageDetail.PackageName;
                                                    if (!string.IsNullOrEmpty(userDetails.Country))
                                                    {
                                                        // Uses the same remove-and-re-add merge as the QR
                                                        // code report, carrying both totals. For example,
                                                        // company A in X with 2 records at 50 each, plus
                                                        // company B in X with 1 record at 80, gives one X
                                                        // row with TotalUser 3 and TotalPriceValue 180.
                                                        // TotalUser therefore counts records, not distinct
                                                        // companies.
                                                        var countryExist = superadminpackagedetailbycountryanduserlist.Where(x => x.CountryID == userDetails.Country).FirstOrDefault();
                                                        if (countryExist != null)
                                                        {
                                                            superadminpackagedetailbycountryanduserlist.RemoveAll(x => x.CountryID == userDetails.Country);
                                                            userobj.PackageCountryName = userDetails.CountryDetail.Name;
                                                            userobj.CountryID = userDetails.Country;
                                                            userobj.TotalUser = item.TotalCount + countryExist.TotalUser;
                                                            userobj.TotalPriceValue = Pricevalue + countryExist.TotalPriceValue;
                                                            superadminpackagedetailbycountryanduserlist.Add(userobj);
                                                        }
                                                        else
                                                        {
                                                            userobj.PackageCountryName = userDetails.CountryDetail.Name;
                                                            userobj.CountryID = userDetails.Country;
                                                            userobj.TotalUser = item.TotalCount;
                                                            userobj.TotalPriceValue = Pricevalue;
                                                            superadminpackagedetailbycountryanduserlist.Add(userobj);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        var countryExist = superadminpackagedetailbycountryanduserlist.Where(x => x.CountryID == "N/A").FirstOrDefault();
                                                        if (countryExist != null)
                                                        {
                                                            superadminpackagedetailbycountryanduserlist.RemoveAll(x => x.CountryID == "N/A");
                                                            userobj.CountryID = "N/A";
                                                            userobj.PackageCountryName = "N/A";
                                                            userobj.TotalUser = item.TotalCount + countryExist.TotalUser;
                                                            userobj.TotalPriceValue = Pricevalue + countryExist.TotalPriceValue;
                                                            superadminpackagedetailbycountryanduserlist.Add(userobj);
                                                        }
                                                        else
                                                        {
                                                            userobj.CountryID = "N/A";
                                                            userobj.PackageCountryName = "N/A";
                                                            userobj.TotalUser = item.TotalCount;
                                                            userobj.TotalPriceValue = Pricevalue;
                                                            superadminpackagedetailbycountryanduserlist.Add(userobj);
                                                        }
                                                    }


                                                }

                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        // Looked up with Find rather than AsQueryable, but with the same ID-only
                        // filter, so deleted packages are found here too.
                        var systemPackageDetail = await _systemPackage.Find(x => x._id == PakageID).FirstOrDefaultAsync();
                        if (systemPackageDetail != null)
                        {
                            List<UserPackage>? userpackageDetail = await _userPackage.AsQueryable().Where(x => x.SystemPackageId == PakageID && x.PaymentStatus.ToLower() == "paid").OrderBy(x => x.CreatedDate).ToListAsync();
                            if (userpackageDetail.Count > 0)
                            {
                                // Without a window, every paid record for the package is grouped
                                // per company.
                                var maxUserIdByName = userpackageDetail
              .GroupBy(p => p.UserCompanyID, p => p.UserCompanyID)
        .Select(g =>
        {
            var g_key = g.Key;
            var count = g.Count();
            return new
            {
                UserCompanyID = g_key,
                TotalCount = count
            };
        })
        .ToList().OrderByDescending(m => m.TotalCount).ToList();
                                if (maxUserIdByName.Count > 0)
                                {
                                    foreach (var item in maxUserIdByName)
                                    {
                                        SuperAdminCountryPackagesDetailsDto? userobj = new SuperAdminCountryPackagesDetailsDto();
                                        var userinfo = userpackageDetail.Where(x => x.UserCompanyID == item.UserCompanyID).ToList();
                                        if (userinfo.Count > 0)
                                        {
                                            var Pricevalue = userinfo.Sum(x => x.Price);
                                            var userDetails = _userCompany.Find(x => x._id == item.UserCompanyID).FirstOrDefault();
                                            if (userDetails != null)
                                            {
                                                userobj.PackageID = systemPackageDetail._id;
                                                userobj.PackageName = systemPackageDetail.PackageName;
                                                if (!string.IsNullOrEmpty(userDetails.Country))
                                                {
                                                    var countryExist = superadminpackagedetailbycountryanduserlist.Where(x => x.CountryID == userDetails.Country).FirstOrDefault();
                                                    if (countryExist != null)
                                                    {
                                                        superadminpackagedetailbycountryanduserlist.RemoveAll(x => x.CountryID == userDetails.Country);
                                                        userobj.PackageCountryName = userDetails.CountryDetail.Name;
                                                        userobj.CountryID = userDetails.Country;
                                                        userobj.TotalUser = item.TotalCount + countryExist.TotalUser;
                                                        userobj.TotalPriceValue = Pricevalue + countryExist.TotalPriceValue;
                                                        superadminpackagedetailbycountryanduserlist.Add(userobj);
                                                    }
                                                    else
                                                    {
                                                        userobj.PackageCountryName = userDetails.CountryDetail.Name;
                                                        userobj.CountryID = userDetails.Country;
                                                        userobj.TotalUser = item.TotalCount;
                                                        userobj.TotalPriceValue = Pricevalue;
                                                        superadminpackagedetailbycountryanduserlist.Add(userobj);
                                                    }
                                                }
                                                else
                                                {
                                                    var countryExist = superadminpackagedetailbycountryanduserlist.Where(x => x.CountryID == "N/A").FirstOrDefault();
                                                    if (countryExist != null)
                                                    {
                                                        superadminpackagedetailbycountryanduserlist.RemoveAll(x => x.CountryID == "N/A");
                                                        userobj.CountryID = "N/A";
                                                        userobj.PackageCountryName = "N/A";
                                                        userobj.TotalUser = item.TotalCount + countryExist.TotalUser;
                                                        userobj.TotalPriceValue = Pricevalue + countryExist.TotalPriceValue;
                                                        superadminpackagedetailbycountryanduserlist.Add(userobj);
                                                    }
                                                    else
                                                    {
                                                        userobj.CountryID = "N/A";
                                                        userobj.PackageCountryName = "N/A";
                                                        userobj.TotalUser = item.TotalCount;
                                                        userobj.TotalPriceValue = Pricevalue;
                                                        superadminpackagedetailbycountryanduserlist.Add(userobj);
                                                    }
                                                }


                                            }

                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Runs after either branch. Ties in TotalUser keep the order in which their
                    // rows were last added.
                    if (superadminpackagedetailbycountryanduserlist != null && superadminpackagedetailbycountryanduserlist.Count > 0)
                    {
                        superadminpackagedetailbycountryanduserlist = superadminpackagedetailbycountryanduserlist.OrderByDescending(x => x.TotalUser).ToList();
                    }
                }
            }
            catch (Exception)
            {
                superadminpackagedetailbycountryanduserlist = new List<SuperAdminCountryPackagesDetailsDto>();
            }
            return superadminpackagedetailbycountryanduserlist;
        }
        /// <summary>
        /// Lists one row per paid, non-deleted subscription record of a package whose company
        /// belongs to the given country, with the company's name and email and the record's dates
        /// and price. A company with two matching records appears twice. Both IDs must be
        /// non-empty, otherwise the list is empty.
        /// </summary>
        public async Task<List<CountryWiseUserAndUserPackageDetailDto>> GetUserDetailbyCountryIDAndPackageId(string CountryId, string PackageId, string StartDate, string EndDate)
        {
            List<CountryWiseUserAndUserPackageDetailDto>? retval = new List<CountryWiseUserAndUserPackageDetailDto>();
            try
            {
                if (!string.IsNullOrEmpty(CountryId) && !string.IsNullOrEmpty(PackageId))
                {
                    // The literal "N/A" matches the bucket ID the country reports emit for
                    // companies without a Country. Here it selects companies whose Country is null
                    // or empty.
                    if (CountryId == "N/A")
                    {
                        // The package must not be deleted, unlike in
                        // SuperAdminPackageIDByCountryDetailAndUser, so a deleted package gives no
                        // rows here even though that report still counts it.
                        var systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x._id == PackageId).FirstOrDefaultAsync();
                        if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id))
                        {
                            if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                            {
                                var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                                var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                                // Deleted subscription records are also excluded here, which the
                                // aggregate reports do not do, so this list can have fewer rows
                                // than the aggregate count it corresponds to.
                                List<UserPackage>? userpackageDetail = await _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.SystemPackageId == systemPackageDetail._id && x.PaymentStatus.ToLower() == "paid").OrderBy(x => x.CreatedDate).ToListAsync();
                                if (userpackageDetail != null)
                                {
                                    if (userpackageDetail.Count > 0)
                                    {
                                        // Uses the same strict spanning test on the shifted bounds
                                        // as the other reports.
                                        List<UserPackage>? userpackageList = userpackageDetail.Where(x => x.StartDate.Date < startdate.Date && x.EndDate.Date > enddate.Date).ToList();
                                        if (userpackageList != null)
                                        {
                                            if (userpackageList.Count > 0)
                                            {
                                                foreach (var userpackage in userpackageList)
                                                {
                                                    if (!string.IsNullOrEmpty(userpackage.UserCompanyID))
                                                    {
                                                        // The country condition is part of the query, so a
                                                        // company that has a Country is simply not found and
                                                        // its record is skipped. The lookup runs once per
                                                        // record, even when several records share a company.
                                                        var userDetail = await _userCompany.Find(x => x._id == userpackage.UserCompanyID && (x.Country == null || x.Country == "")).FirstOrDefaultAsync();
                                                        if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                                                        {
                                                            CountryWiseUserAndUserPackageDetailDto? userandcountryDetail = new CountryWiseUserAndUserPackageDetailDto();
                                                            userandcountryDetail.CountryId = "N/A";
                                                            userandcountryDetail.CountryName = "N/A";
                                                            userandcountryDetail.UserCompanyId = userDetail._id;
                                                            userandcountryDetail.UserName = userDetail.Name;
                                                            userandcountryDetail.UserEmail = userDetail.Email;
                                                            userandcountryDetail.SystemPackageId = systemPackageDetail._id;
                                                            userandcountryDetail.SystemPackageName = systemPackageDetail.PackageName;
                                                            userandcountryDetail.StartDate = userpackage.StartDate;
                                                            userandcountryDetail.EndDate = userpackage.EndDate;
                                                            userandcountryDetail.Price = userpackage.Price;
                                                            if (userandcountryDetail != null)
                                                            {
                                                                retval.Add(userandcountryDetail);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // Loads synchronously all paid, non-deleted records for the
                                // package, with no date test.
                                List<UserPackage>? userpackageDetail = _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.SystemPackageId == systemPackageDetail._id && x.PaymentStatus.ToLower() == "paid").OrderBy(x => x.CreatedDate).ToList();
                                if (userpackageDetail != null)
                                {
                                    if (userpackageDetail.Count > 0)
                                    {
                                        foreach (var userpackage in userpackageDetail)
                                        {
                                            if (!string.IsNullOrEmpty(userpackage.UserCompanyID))
                                            {
                                                var userDetail = await _userCompany.Find(x => x._id == userpackage.UserCompanyID && (x.Country == null || x.Country == "")).FirstOrDefaultAsync();
                                                if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                                                {
                                                    CountryWiseUserAndUserPackageDetailDto? userandcountryDetail = new CountryWiseUserAndUserPackageDetailDto();
                                                    userandcountryDetail.CountryId = "N/A";
                                                    userandcountryDetail.CountryName = "N/A";
                                                    userandcountryDetail.UserCompanyId = userDetail._id;
                                                    userandcountryDetail.UserName = userDetail.Name;
                                                    userandcountryDetail.UserEmail = userDetail.Email;
                                                    userandcountryDetail.SystemPackageId = systemPackageDetail._id;
                                                    userandcountryDetail.SystemPackageName = systemPackageDetail.PackageName;
                                                    userandcountryDetail.StartDate = userpackage.StartDate;
                                                    userandcountryDetail.EndDate = userpackage.EndDate;
                                                    userandcountryDetail.Price = userpackage.Price;
                                                    if (userandcountryDetail != null)
                                                    {
                                                        retval.Add(userandcountryDetail);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        // The country must exist as a non-deleted GenericListing document. If it
                        // has been deleted, even companies that still point at it yield no rows.
                        var countryDetail = await _genericListing.Find(x => x.IsDeleted == false && x._id == CountryId).FirstOrDefaultAsync();
                        if (countryDetail != null && !string.IsNullOrEmpty(countryDetail._id))
                        {
                            var systemPackageDetails = await _systemPackage.Find(x => x.IsDeleted == false && x._id == PackageId).FirstOrDefaultAsync();
                            if (systemPackageDetails != null && !string.IsNullOrEmpty(systemPackageDetails._id))
                            {
                                if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                                {
                                    var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                                    var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                                    List<UserPackage>? userpackageDetail = await _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.SystemPackageId == systemPackageDetails._id && x.PaymentStatus.ToLower() == "paid").OrderBy(x => x.CreatedDate).ToListAsync();
                                    if (userpackageDetail != null)
                                    {
                                        if (userpackageDetail.Count > 0)
                                        {
                                            List<UserPackage>? userpackageList = userpackageDetail.Where(x => x.StartDate.Date < startdate.Date && x.EndDate.Date > enddate.Date).ToList();
                                            if (userpackageList != null)
                                            {
                                                if (userpackageList.Count > 0)
                                                {
                                                    foreach (var userPackageDetail in userpackageList)
                                                    {
                                                        if (!string.IsNullOrEmpty(userPackageDetail.UserCompanyID))
                                                        {
                                                            // A company matches only if its Country equals the
                                                            // requested ID exactly.
                                                            var userDetails = await _userCompany.Find(x => x._id == userPackageDetail.UserCompanyID && x.Country == countryDetail._id).FirstOrDefaultAsync();
                                                            if (userDetails != null && !string.IsNullOrEmpty(userDetails._id))
                                                            {
                                                                CountryWiseUserAndUserPackageDetailDto? userandcountryDetail = new CountryWiseUserAndUserPackageDetailDto();
                                                                // CountryName comes from the GenericListing
                                                                // document, not from the company.
                                                                userandcountryDetail.CountryId = countryDetail._id;
                                                                userandcountryDetail.CountryName = countryDetail.Name;
                                                                userandcountryDetail.UserCompanyId = userDetails._id;
                                                                userandcountryDetail.UserName = userDetails.Name;
                                                                userandcountryDetail.UserEmail = userDetails.Email;
                                                                userandcountryDetail.SystemPackageId = systemPackageDetails._id;
                                                                userandcountryDetail.SystemPackageName = systemPackageDetails.PackageName;
                                                                userandcountryDetail.StartDate = userPackageDetail.StartDate;
                                                                userandcountryDetail.EndDate = userPackageDetail.EndDate;
                                                                userandcountryDetail.Price = userPackageDetail.Price;
                                                                if (userandcountryDetail != null)
                                                                {
                                                                    retval.Add(userandcountryDetail);
                                                                }
                                                            }
                                                        }

                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                                else
                                {
                                    List<UserPackage>? userpackageDetail = _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.SystemPackageId == systemPackageDetails._id && x.PaymentStatus.ToLower() == "paid").OrderBy(x => x.CreatedDate).ToList();
                                    if (userpackageDetail != null)
                                    {
                                        if (userpackageDetail.Count > 0)
                                        {
                                            foreach (var userPackageInfo in userpackageDetail)
                                            {
                                                if (!string.IsNullOrEmpty(userPackageInfo.UserCompanyID))
                                                {
                                                    var userDetails = await _userCompany.Find(x => x._id == userPackageInfo.UserCompanyID && x.Country == countryDetail._id).FirstOrDefaultAsync();
                                                    if (userDetails != null && !string.IsNullOrEmpty(userDetails._id))
                                                    {
                                                        CountryWiseUserAndUserPackageDetailDto? userandcountryDetail = new CountryWiseUserAndUserPackageDetailDto();
                                                        userandcountryDetail.CountryId = countryDetail._id;
                                                        userandcountryDetail.CountryName = countryDetail.Name;
                                                        userandcountryDetail.UserCompanyId = userDetails._id;
                                                        userandcountryDetail.UserName = userDetails.Name;
                                                        userandcountryDetail.UserEmail = userDetails.Email;
                                                        userandcountryDetail.SystemPackageId = systemPackageDetails._id;
                                                        userandcountryDetail.SystemPackageName = systemPackageDetails.PackageName;
                                                        userandcountryDetail.StartDate = userPackageInfo.StartDate;
                                                        userandcountryDetail.EndDate = userPackageInfo.EndDate;
                                                        userandcountryDetail.Price = userPackageInfo.Price;
                                                        if (userandcountryDetail != null)
                                                        {
                                                            retval.Add(userandcountryDetail);
                                                        }
                                                    }
                                                }

                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                retval = new List<CountryWiseUserAndUserPackageDetailDto>();
            }
            return retval;
        }
        /// <summary>
        /// Sums subscription prices per country, using the same record selection as
        /// SuperAdminSalesDetail (paid and active, or inactive) and the same spanning window.
        /// Records are grouped per company, then each company and its country are fetched and the
        /// totals merged into one row per country ID. The rows can sum to less than TotalSale,
        /// because a company or country that is not found contributes nothing.
        /// </summary>
        public async Task<List<CountryWiseSalesDetailDto>> GetCountryWiseSalesDetail(string StartDate, string EndDate)
        {
            List<CountryWiseSalesDetailDto>? retval = new List<CountryWiseSalesDetailDto>();
            try
            {
                if (!string.IsNullOrEmpty(StartDate) && !string.IsNullOrEmpty(EndDate))
                {
                    var startdate = Convert.ToDateTime(StartDate).AddDays(1);
                    var enddate = Convert.ToDateTime(EndDate).AddDays(1);
                    // No IsDeleted filter is applied to the subscription records, matching
                    // SuperAdminSalesDetail.
                    List<UserPackage>? userpackageDetail = await _userPackage.AsQueryable().Where(x => (x.PaymentStatus.ToLower() == "paid" && x.IsActive == true) || x.IsActive == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (userpackageDetail != null && userpackageDetail.Count > 0)
                    {
                        List<UserPackage>? userpackageList = userpackageDetail.Where(x => x.StartDate.Date < startdate.Date && x.EndDate.Date > enddate.Date).ToList();
                        if (userpackageList != null && userpackageList.Count > 0)
                        {
                            var maxUserIdByName = userpackageList
              .GroupBy(p => p.UserCompanyID, p => p.UserCompanyID)
        .Select(g =>
        {
            var g_key = g.Key;
            var count = g.Count();
            return new
            {
                UserCompanyID = g_key,
                TotalCount = count
            };
        })
        .ToList().OrderByDescending(m => m.TotalCount).ToList();
                            if (maxUserIdByName.Count > 0)
                            {
                                foreach (var item in maxUserIdByName)
                                {
                                    CountryWiseSalesDetailDto? userandcountryDetail = new CountryWiseSalesDetailDto();
                                    // Price sum over this company's records that passed the
                                    // window.
                                    var userpackages = userpackageList.Where(x => x.UserCompanyID == item.UserCompanyID).ToList();
                                    var userCompanyID = item.UserCompanyID;
                                    var sumOfPrice = userpackages.Sum(x => x.Price);

                                    // Each company costs one query here, plus one more below for
                                    // its country when it has one.
                                    var userCompanyDetail = await _userCompany.Find(x => x._id == userCompanyID).FirstOrDefaultAsync();
                                    if (userCompanyDetail != null && !string.IsNullOrEmpty(userCompanyDetail._id))
                                    {
                                        if (!string.IsNullOrEmpty(userCompanyDetail.Country))
                                        {
                                            // A company whose Country points to a missing or
                                            // deleted GenericListing document contributes nothing.
                                            // Only companies with no Country at all go to the
                                            // "N/A" bucket.
                                            var countryDetail = await _genericListing.Find(x => x.IsDeleted == false && x._id == userCompanyDetail.Country).FirstOrDefaultAsync();
                                            if (countryDetail != null && !string.IsNullOrEmpty(countryDetail._id))
                                            {
                                                var country = retval.Where(x => x.CountryId == userCompanyDetail.Country).FirstOrDefault();
                                                if (country != null)
                                                {
                                                    retval.RemoveAll(x => x.CountryId == userCompanyDetail.Country);
                                                    userandcountryDetail.CountryId = countryDetail._id;
                                                    userandcountryDetail.CountryName = countryDetail.Name;
                                                    userandcountryDetail.TotalSale = sumOfPrice + country.TotalSale;
                                                    // Rows carry the shifted DateTime bounds, not the
                                                    // input strings, so inputs of day 10 and day 20 show
                                                    // as day 11 and day 21.
                                                    userandcountryDetail.StartDate = startdate;
                                                    userandcountryDetail.EndDate = enddate;
                                                    retval.Add(userandcountryDetail);

                                                    // Skips the plain add below, which would otherwise
                                                    // place a second row for the same country after the
                                                    // merged one.
                                                    continue;
                                                }
                                                userandcountryDetail.CountryId = countryDetail._id;
                                                userandcountryDetail.CountryName = countryDetail.Name;
                                                userandcountryDetail.TotalSale = sumOfPrice;
                                                userandcountryDetail.StartDate = startdate;
                                                userandcountryDetail.EndDate = enddate;
                                                retval.Add(userandcountryDetail);
                                            }
                                        }
                                        else
                                        {
                                            // The "N/A" bucket is merged the same way, using
                                            // if/else instead of continue.
                                            var country = retval.Where(x => x.CountryId == "N/A").FirstOrDefault();
                                            if (country != null)
                                            {
                                                retval.RemoveAll(x => x.CountryId == "N/A");
                                                userandcountryDetail.CountryId = "N/A";
                                                userandcountryDetail.CountryName = "N/A";
                                                userandcountryDetail.TotalSale = sumOfPrice + country.TotalSale;
                                                userandcountryDetail.StartDate = startdate;
                                                userandcountryDetail.EndDate = enddate;
                                                retval.Add(userandcountryDetail);

                                            }
                                            else
                                            {
                                                userandcountryDetail.CountryId = "N/A";
                                                userandcountryDetail.CountryName = "N/A";
                                                userandcountryDetail.TotalSale = sumOfPrice;
                                                userandcountryDetail.StartDate = startdate;
                                                userandcountryDetail.EndDate = enddate;
                                                retval.Add(userandcountryDetail);

                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                else
                {
                    // Same selection with no window. Rows in this branch leave StartDate and
                    // EndDate unset.
                    List<UserPackage>? userpackageDetail = await _userPackage.AsQueryable().Where(x => (x.PaymentStatus.ToLower() == "paid" && x.IsActive == true) || x.IsActive == false).OrderBy(x => x.CreatedDate).ToListAsync();
                    if (userpackageDetail != null && userpackageDetail.Count > 0)
                    {
                        var maxUserIdByName = userpackageDetail
              .GroupBy(p => p.UserCompanyID, p => p.UserCompanyID)
        .Select(g =>
        {
            var g_key = g.Key;
            var count = g.Count();
            return new
            {
                UserCompanyID = g_key,
                TotalCount = count
            };
        })
        .ToList().OrderByDescending(m => m.TotalCount).ToList();
                        if (maxUserIdByName.Count > 0)
                        {
                            foreach (var item in maxUserIdByName)
                            {
                                CountryWiseSalesDetailDto? userandcountryDetail = new CountryWiseSalesDetailDto();
                                var userpackages = userpackageDetail.Where(x => x.UserCompanyID == item.UserCompanyID).ToList();
                                var userCompanyID = item.UserCompanyID;
                                var sumOfPrice = userpackages.Sum(x => x.Price);

                                var userCompanyDetail = await _userCompany.Find(x => x._id == userCompanyID).FirstOrDefaultAsync();
                                if (userCompanyDetail != null && !string.IsNullOrEmpty(userCompanyDetail._id))
                                {
                                    if (!string.IsNullOrEmpty(userCompanyDetail.Country))
                                    {
                                        var countryDetail = await _genericListing.Find(x => x.IsDeleted == false && x._id == userCompanyDetail.Country).FirstOrDefaultAsync();
                                        if (countryDetail != null && !string.IsNullOrEmpty(countryDetail._id))
                                        {
                                            var country = retval.Where(x => x.CountryId == userCompanyDetail.Country).FirstOrDefault();
                                            if (country != null)
                                            {
                                                retval.RemoveAll(x => x.CountryId == userCompanyDetail.Country);
                                                userandcountryDetail.CountryId = countryDetail._id;
                                                userandcountryDetail.CountryName = countryDetail.Name;
                                                userandcountryDetail.TotalSale = sumOfPrice + country.TotalSale;
                                                retval.Add(userandcountryDetail);

                                                continue;
                                            }
                                            userandcountryDetail.CountryId = countryDetail._id;
                                            userandcountryDetail.CountryName = countryDetail.Name;
                                            userandcountryDetail.TotalSale = sumOfPrice;
                                            retval.Add(userandcountryDetail);
                                        }
                                    }
                                    else
                                    {
                                        var country = retval.Where(x => x.CountryId == "N/A").FirstOrDefault();
                                        if (country != null)
                                        {
                                            retval.RemoveAll(x => x.CountryId == "N/A");
                                            userandcountryDetail.CountryId = "N/A";
                                            userandcountryDetail.CountryName = "N/A";
                                            userandcountryDetail.TotalSale = sumOfPrice + country.TotalSale;
                                            retval.Add(userandcountryDetail);

                                        }
                                        else
                                        {
                                            userandcountryDetail.CountryId = "N/A";
                                            userandcountryDetail.CountryName = "N/A";
                                            userandcountryDetail.TotalSale = sumOfPrice;
                                            retval.Add(userandcountryDetail);

                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }

            catch (Exception)
            {
                // Any failure, such as a bad date string or a failed query, discards the rows
                // gathered so far and returns an empty list.
                retval = new List<CountryWiseSalesDetailDto>();
            }
            return retval;
        }
    }
}
