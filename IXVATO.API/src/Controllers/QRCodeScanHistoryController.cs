/*
 * Exposes the HTTP endpoints for QR code scan history: recording scans, dashboard and per-article,
 * per-product and personal-code scan analytics, branding lookups, scan-count updates, and the
 * app's own history list. Each action is a thin pass-through: it reads query or body parameters,
 * and in most cases the userCompanyID request header, then calls one method on the injected
 * QRCodeScanHistoryService and wraps the outcome in Ok. The analytics actions return an empty list
 * or a freshly constructed model when the header is absent, so callers always get 200 with a body
 * of the expected shape. The App write actions report success or failure in a ResponseModel rather
 * than through HTTP status codes.
 */
using IXVATO.API.Entities;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using System;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using IXVATO.API.Services;
using IXVATO.API.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using DataTable = System.Data.DataTable;

namespace IXVATO.API.Controllers
{
    [EnableCors("AllowOrigin")]
    [Route("api/QRCodeScanHistory")]
    [ApiController]
    public class QRCodeScanHistoryController : ControllerBase
    {
        /// <summary>
        /// The one collaborator every action in this controller calls. Filtering, paging, company
        /// scoping and persistence all happen behind it.
        /// </summary>
        private readonly QRCodeScanHistoryService _qrCodeScanHistoryService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private readonly ArticleProductService _articleProductService;
        private readonly AttributeValueMapService _attributeValueMapService;
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        /// <summary>
        /// All arguments are supplied by ASP.NET Core dependency injection when a request is routed
        /// here. The typed ILogger&lt;QRCodeScanHistoryController&gt; is stored through the
        /// non-generic ILogger interface, so log entries keep this controller's category name.
        /// </summary>
        public QRCodeScanHistoryController(QRCodeScanHistoryService qrCodeScanHistoryService, IHostingEnvironment environment, IMapper mapper,
            ArticleProductService articleProductService, AttributeValueMapService attributeValueMapService, Microsoft.Extensions.Logging.ILogger<QRCodeScanHistoryController> logger)
        {
            _qrCodeScanHistoryService = qrCodeScanHistoryService;
            _environment = environment;
            _mapper = mapper;
            _articleProductService = articleProductService;
            _attributeValueMapService = attributeValueMapService;
            _logger = logger;
        }

        #region'' Create New QR Code Scan History''

        /// <summary>
        /// Because the controller carries [ApiController], the complex QRCodeScanHistory parameter
        /// is bound from the JSON request body. Unlike the analytics actions, this one reads no
        /// userCompanyID header, so any company association must come from the model itself or from
        /// the service. The service's return value is sent back unchanged.
        /// </summary>
        [Authorize]
        [Route("CreateQrCodeScanHistory")]
        [HttpPost]
        public IActionResult Create(QRCodeScanHistory model)
        {
            var result = _qrCodeScanHistoryService.Create(model);
            return Ok(result);
        }

        #endregion

        #region'' Dashboard Category Wise Scanning ''
        /// <summary>
        /// PageCount and userid are optional query values, defaulting to 0 and an empty string. For
        /// example, GET
        /// .../DashboardAnalyticsCategoryWiseScanning?StartDate=a&amp;EndDate=b&amp;CategoryID=c
        /// with no userCompanyID header skips the service and returns [].
        /// </summary>
        [Authorize]
        [Route("DashboardAnalyticsCategoryWiseScanning")]
        [HttpGet]
        public IActionResult DashboardAnalyticsCategorywisescanning(string StartDate, string EndDate, string CategoryID, int PageCount = 0, string userid = "")
        {
            List<CategorywisescanningModel> data = new List<CategorywisescanningModel>();
            // The header is only checked for presence. Header lookup in ASP.NET Core ignores case,
            // so a header named usercompanyid also passes.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Convert.ToString on the header's StringValues yields the values joined by
                // commas. A header sent twice as x and y would reach the service as "x,y". ToList
                // materialises whatever sequence the service returns, so deferred queries run
                // here, inside the request.
                data = _qrCodeScanHistoryService.DashboardAnalyticsCategoryWiseScanningDetailNew(StartDate, EndDate, CategoryID, Convert.ToString(Request.Headers["userCompanyID"]), PageCount, userid).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Dashboard SubCategory Wise Scanning ''
        /// <summary>
        /// Same contract as the category endpoint, with a subCategoryID added. Both IDs are passed
        /// through as raw strings, and any parsing or empty-value handling is left to the service.
        /// </summary>
        [Authorize]
        [Route("DashboardAnalyticsSubCategoryWiseScanning")]
        [HttpGet]
        public IActionResult DashboardAnalyticssubCategorywisescanning(string StartDate, string EndDate, string CategoryID, string subCategoryID, int PageCount = 0, string userid = "")
        {
            List<CategorywisescanningModel> data = new List<CategorywisescanningModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The argument order is dates, category, subcategory, company, page, user. Adding
                // a parameter means keeping this order in step with the service signature, because
                // every argument is a string and a swap would still compile.
                data = _qrCodeScanHistoryService.DashboardAnalyticsSubCategoryWiseScanningDetailNew(StartDate, EndDate, CategoryID, subCategoryID, Convert.ToString(Request.Headers["userCompanyID"]), PageCount, userid).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Locations Country Wise Scans Details ''
        /// <summary>
        /// Country-level location breakdown for the company dashboard. CountryName is a free-text
        /// query value passed through unchanged.
        /// </summary>
        [Authorize]
        [Route("LocationsCountryWiseScansDetails")]
        [HttpGet]
        public IActionResult LocationsCountryWiseScansDetails(string StartDate, string EndDate, string CountryName, int PageCount = 0, string userid = "")
        {
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The method name says "Locationswise" while the endpoint is country-wise. The
                // country filter is simply the third argument.
                data = _qrCodeScanHistoryService.DashboardAnalyticsLocationswiseDetailNew(StartDate, EndDate, CountryName, Convert.ToString(Request.Headers["userCompanyID"]), PageCount, userid).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Locations City Wise Scans Details ''
        /// <summary>
        /// This adds a cityName filter to the country endpoint. Both names are needed to narrow to
        /// one city, and each is forwarded as given, including null when the query omits it.
        /// </summary>
        [Authorize]
        [Route("LocationsCityWiseScansDetails")]
        [HttpGet]
        public IActionResult LocationsCityWiseScansDetails(string StartDate, string EndDate, string CountryName, string cityName, int PageCount = 0, string userid = "")
        {
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The result shares LocationswiseModel with the country endpoint, so a client can
                // render both with the same row shape.
                data = _qrCodeScanHistoryService.DashboardAnalyticsLocationCityswiseDetailNew(StartDate, EndDate, CountryName, cityName, Convert.ToString(Request.Headers["userCompanyID"]), PageCount, userid).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Label Wise Scans Details ''
        /// <summary>
        /// Label-level scan breakdown, scoped by LabelID, company header, page and optional user
        /// id.
        /// </summary>
        [Authorize]
        [Route("LabelWiseScansDetails")]
        [HttpGet]
        public IActionResult LabelWiseScansDetails(string StartDate, string EndDate, string LabelID, int PageCount = 0, string userid = "")
        {
            List<LabelwisescansModel> data = new List<LabelwisescansModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // With no header the service is never called, so the empty list declared above is
                // what the client receives.
                data = _qrCodeScanHistoryService.LabelWiseScansDetailNew(StartDate, EndDate, LabelID, Convert.ToString(Request.Headers["userCompanyID"]), PageCount, userid).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Vendor Wise Scans Details ''
        /// <summary>
        /// Vendor-level scan breakdown. Its parameters and header gate mirror the label endpoint,
        /// with VendorID in place of LabelID.
        /// </summary>
        [Authorize]
        [Route("VendorWiseScansDetails")]
        [HttpGet]
        public IActionResult VendorWiseScansDetails(string StartDate, string EndDate, string VendorID, int PageCount = 0, string userid = "")
        {
            List<VendorWiseScansModel> data = new List<VendorWiseScansModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The VendorWiseScansModel rows returned here are also the shape used by the
                // product vendor report further down.
                data = _qrCodeScanHistoryService.VendorWiseScansDetailsNew(StartDate, EndDate, VendorID, Convert.ToString(Request.Headers["userCompanyID"]), PageCount, userid).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Header Dashboard Analytics ''
        /// <summary>
        /// Unlike the breakdown endpoints, PageCount and userid have no defaults here. Model
        /// binding still leaves a missing PageCount at 0, because int is a non-nullable value type
        /// and no [BindRequired] is present. The result is a single QrCodeScanHistoryDto rather
        /// than a list.
        /// </summary>
        [Authorize]
        [Route("DashboardAnalytics")]
        [HttpGet]
        public IActionResult DashboardAnalytics(string StartDate, string EndDate, int PageCount, string userid)
        {
            // This empty DTO is serialized as the response when the userCompanyID header is
            // missing, so clients get the DTO's default field values instead of an error.
            QrCodeScanHistoryDto data = new QrCodeScanHistoryDto();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Here PageCount comes before the company id and userid comes last, unlike the
                // breakdown calls above. When editing, follow this service signature rather than
                // copying another call.
                data = _qrCodeScanHistoryService.DashboardAnalyticsDetail(StartDate, EndDate, PageCount, Convert.ToString(Request.Headers["userCompanyID"]), userid);
            }
            return Ok(data);
        }
        #endregion

        #region'' Product Scanning Analytic Report ''

        /// <summary>
        /// This action sits in a region labelled Product, but it reports on an article identified
        /// by ArticleId and ArticleVariantId. There is no userid parameter, so scoping is by
        /// company and article alone.
        /// </summary>
        [Authorize]
        [Route("ArticleScanningAnalyticReport")]
        [HttpGet]
        public IActionResult ArticleScanningAnalyticReport(string StartDate, string EndDate, int PageCount, string ArticleId, string ArticleVariantId)
        {
            ArticleScanningAnalyticReportModel result = new ArticleScanningAnalyticReportModel();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The service returns a ready-made report model, so no ToList is applied. With the
                // header absent, the default-constructed model above is returned.
                result = _qrCodeScanHistoryService.GetArticleScanningAnalyticReportDetailNew(StartDate, EndDate, PageCount, ArticleId, ArticleVariantId, Convert.ToString(Request.Headers["userCompanyID"]));
            }
            return Ok(result);
        }
        #endregion

        #region'' Product Time Wise Scanning Analytic Report ''

        /// <summary>
        /// Time-bucketed counterpart to the article report, taking the same five query parameters
        /// plus the company header.
        /// </summary>
        [Authorize]
        [Route("ArticleTimeWiseScanningAnalyticReport")]
        [HttpGet]
        public IActionResult ArticleTimeWiseScanningAnalyticReport(string StartDate, string EndDate, int PageCount, string ArticleId, string ArticleVariantId)
        {
            List<TimeWiseReportArticle> result = new List<TimeWiseReportArticle>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The service already returns a List, so it is assigned directly. If it returned
                // null, Ok(null) would produce a 204 No Content under ASP.NET Core's default
                // output formatters rather than an empty array.
                result = _qrCodeScanHistoryService.GetArticleTimeWiseScanningAnalyticReportDetailNew(StartDate, EndDate, PageCount, ArticleId, ArticleVariantId, Convert.ToString(Request.Headers["userCompanyID"]));
            }
            return Ok(result);
        }
        #endregion

        #region'' Product Locations Country Wise Scans Details ''
        /// <summary>
        /// Country breakdown restricted to one article and variant. The parameter order puts
        /// CountryName before PageCount, unlike the dashboard country endpoint.
        /// </summary>
        [Authorize]
        [Route("ArticleLocationsCountryWiseReportScansDetails")]
        [HttpGet]
        public IActionResult ArticleLocationsCountryWiseReportScansDetails(string StartDate, string EndDate, string CountryName, int PageCount, string ArticleId, string ArticleVariantId)
        {
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The service call passes PageCount before the article ids and the company id
                // last. This differs from the dashboard variant, which puts the company id before
                // the page.
                data = _qrCodeScanHistoryService.ArticleLocationsCountryWiseReportScansDetailsNew(StartDate, EndDate, CountryName, PageCount, ArticleId, ArticleVariantId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Product Locations City Wise Scans Details ''
        /// <summary>
        /// This extends the article country breakdown with CityName. Both location names and both
        /// article ids are forwarded unchanged.
        /// </summary>
        [Authorize]
        [Route("ArticleLocationsCityWiseReportScansDetails")]
        [HttpGet]
        public IActionResult ArticleLocationsCityWiseReportScansDetails(string StartDate, string EndDate, string CountryName, string CityName, int PageCount, string ArticleId, string ArticleVariantId)
        {
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // ToList would throw ArgumentNullException if the service returned null instead of
                // an empty sequence, so the endpoint relies on the service always returning a
                // sequence.
                data = _qrCodeScanHistoryService.ArticleLocationsCityWiseReportScansDetailsNew(StartDate, EndDate, CountryName, CityName, PageCount, ArticleId, ArticleVariantId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Product Label Wise Scans Details ''
        /// <summary>
        /// Label breakdown for a single article and variant, using the same LabelwisescansModel
        /// rows as the company-wide label endpoint.
        /// </summary>
        [Authorize]
        [Route("ArticleLabelWiseReportScansDetails")]
        [HttpGet]
        public IActionResult ArticleLabelWiseReportScansDetails(string StartDate, string EndDate, string LabelID, int PageCount, string ArticleId, string ArticleVariantId)
        {
            List<LabelwisescansModel> data = new List<LabelwisescansModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Company id is again the last argument, matching the other article-scoped service
                // calls.
                data = _qrCodeScanHistoryService.ArticleLabelWiseReportScansDetailsNew(StartDate, EndDate, LabelID, PageCount, ArticleId, ArticleVariantId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Product Scanning Analytic Report ''

        /// <summary>
        /// Product-scoped report, keyed by ProductId and ProductVariantId instead of the article
        /// ids. It is otherwise shaped like the article report endpoint.
        /// </summary>
        [Authorize]
        [Route("ProductScanningAnalyticReport")]
        [HttpGet]
        public IActionResult ProductScanningAnalyticReport(string StartDate, string EndDate, int PageCount, string ProductId, string ProductVariantId)
        {
            ProductScanningAnalyticReportModel result = new ProductScanningAnalyticReportModel();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The header-missing case returns the empty ProductScanningAnalyticReportModel
                // constructed above.
                result = _qrCodeScanHistoryService.GetProductScanningAnalyticReportDetailNew(StartDate, EndDate, PageCount, ProductId, ProductVariantId, Convert.ToString(Request.Headers["userCompanyID"]));
            }
            return Ok(result);
        }
        #endregion

        #region'' Product Time Wise Scanning Analytic Report ''

        /// <summary>
        /// Time-bucketed product report, returning ProductTimeWiseModel rows in a list.
        /// </summary>
        [Authorize]
        [Route("ProductTimeWiseScanningAnalyticReport")]
        [HttpGet]
        public IActionResult ProductTimeWiseScanningAnalyticReport(string StartDate, string EndDate, int PageCount, string ProductId, string ProductVariantId)
        {
            List<ProductTimeWiseModel> result = new List<ProductTimeWiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The result is assigned without a null check, unlike the personal time-wise
                // endpoint below.
                result = _qrCodeScanHistoryService.GetProductTimeWiseScanningAnalyticReportDetailNew(StartDate, EndDate, PageCount, ProductId, ProductVariantId, Convert.ToString(Request.Headers["userCompanyID"]));
            }
            return Ok(result);
        }
        #endregion

        #region'' Product Vendor Report Scans Details''
        /// <summary>
        /// Vendor breakdown restricted to a product and variant. There is no article-scoped vendor
        /// endpoint in this controller.
        /// </summary>
        [Authorize]
        [Route("ProductVendorReportScansDetails")]
        [HttpGet]
        public IActionResult ProductVendorReportScansDetails(string StartDate, string EndDate, string VendorID, int PageCount, string ProductId, string ProductVariantId)
        {
            List<VendorWiseScansModel> data = new List<VendorWiseScansModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The argument order is dates, vendor, page, product ids, then company. The
                // product id strings are not validated here.
                data = _qrCodeScanHistoryService.ProductVendorReportScansDetailsNew(StartDate, EndDate, VendorID, PageCount, ProductId, ProductVariantId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Product Locations Country Wise Scans Details ''
        /// <summary>
        /// Country breakdown for one product and variant. It mirrors the article country endpoint
        /// but calls the product-specific service method.
        /// </summary>
        [Authorize]
        [Route("ProductLocationsCountryWiseReportScansDetails")]
        [HttpGet]
        public IActionResult ProductLocationsCountryWiseReportScansDetails(string StartDate, string EndDate, string CountryName, int PageCount, string ProductId, string ProductVariantId)
        {
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Returns LocationswiseModel rows like every other location endpoint here.
                data = _qrCodeScanHistoryService.ProductLocationsCountryWiseReportScansDetailsNew(StartDate, EndDate, CountryName, PageCount, ProductId, ProductVariantId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Product Locations City Wise Scans Details ''
        /// <summary>
        /// City breakdown for one product and variant. CountryName and CityName are both forwarded
        /// unchanged.
        /// </summary>
        [Authorize]
        [Route("ProductLocationsCityWiseReportScansDetails")]
        [HttpGet]
        public IActionResult ProductLocationsCityWiseReportScansDetails(string StartDate, string EndDate, string CountryName, string CityName, int PageCount, string ProductId, string ProductVariantId)
        {
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // An absent header skips this call, leaving the empty list declared above.
                data = _qrCodeScanHistoryService.ProductLocationsCityWiseReportScansDetailsNew(StartDate, EndDate, CountryName, CityName, PageCount, ProductId, ProductVariantId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Personal Qr Code Scanning Analytic Report ''

        /// <summary>
        /// Report for a personal QR code, identified only by PersonalQrCodeId plus the company
        /// header. There are no variant or user parameters.
        /// </summary>
        [Authorize]
        [Route("PersonalQrCodeScanningAnalyticReport")]
        [HttpGet]
        public IActionResult PersonalQrCodeScanningAnalyticReport(string StartDate, string EndDate, int PageCount, string PersonalQrCodeId)
        {
            PersonalQrCodeScanningAnalyticReportModel result = new PersonalQrCodeScanningAnalyticReportModel();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Whatever the service returns is sent as is, including its default values when
                // nothing matches.
                result = _qrCodeScanHistoryService.GetPersonalQrCodeScanningAnalyticReportDetailNew(StartDate, EndDate, PageCount, PersonalQrCodeId, Convert.ToString(Request.Headers["userCompanyID"]));
            }
            return Ok(result);
        }
        #endregion

        #region'' Personal Time Wise Scanning Analytic Report ''

        /// <summary>
        /// Time-wise report for a personal QR code, the one report endpoint here that guards
        /// against a null service result.
        /// </summary>
        [Authorize]
        [Route("PersonalTimeWiseScanningAnalyticReport")]
        [HttpGet]
        public IActionResult PersonalTimeWiseScanningAnalyticReport(string StartDate, string EndDate, int PageCount, string PersonalQrCodeId)
        {
            List<PersonalTimeWiseModel> result = new List<PersonalTimeWiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The service method called here lacks the New suffix that most other report calls
                // carry. It is a separate method on the service.
                var dataAll = _qrCodeScanHistoryService.GetPersonalTimeWiseScanningAnalyticReportDetail(StartDate, EndDate, PageCount, PersonalQrCodeId, Convert.ToString(Request.Headers["userCompanyID"]));
                // Replacing null with an empty list keeps the JSON response an array. Without
                // this, Ok(null) would yield 204 No Content and clients expecting [] would see no
                // body.
                if (dataAll != null)
                {
                    result = dataAll;
                }
                else
                {
                    result = new List<PersonalTimeWiseModel>();
                }
            }
            return Ok(result);
        }
        #endregion

        #region'' Personal Locations Country Wise Scans Details ''
        /// <summary>
        /// Country breakdown for a personal QR code, using PersonalQrCodeId in place of the article
        /// or product id pair.
        /// </summary>
        [Authorize]
        [Route("PersonalLocationsCountryWiseReportScansDetails")]
        [HttpGet]
        public IActionResult PersonalLocationsCountryWiseReportScansDetails(string StartDate, string EndDate, string CountryName, int PageCount, string PersonalQrCodeId)
        {
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // ToList forces the service's sequence into a list before serialization, so any
                // query the service deferred runs within this request.
                data = _qrCodeScanHistoryService.PersonalLocationsCountryWiseReportScansDetails(StartDate, EndDate, CountryName, PageCount, PersonalQrCodeId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Personal Locations City Wise Scans Details ''
        /// <summary>
        /// City-level version of the personal-code location breakdown. CountryName and CityName are
        /// passed through together.
        /// </summary>
        [Authorize]
        [Route("PersonalLocationsCityWiseReportScansDetails")]
        [HttpGet]
        public IActionResult PersonalLocationsCityWiseReportScansDetails(string StartDate, string EndDate, string CountryName, string CityName, int PageCount, string PersonalQrCodeId)
        {
            List<LocationswiseModel> data = new List<LocationswiseModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The company id comes last, consistent with the other personal-code service
                // calls.
                data = _qrCodeScanHistoryService.PersonalLocationsCityWiseReportScansDetails(StartDate, EndDate, CountryName, CityName, PageCount, PersonalQrCodeId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Personal Qr Code Category Wise Scans Details ''
        /// <summary>
        /// Category breakdown for one personal QR code. It reuses CategorywisescanningModel from
        /// the dashboard category endpoint.
        /// </summary>
        [Authorize]
        [Route("PersonalQrCodeCategoryWiseReportScansDetails")]
        [HttpGet]
        public IActionResult PersonalQrCodeCategoryWiseReportScansDetails(string StartDate, string EndDate, string CategoryID, int PageCount, string PersonalQrCodeId)
        {
            List<CategorywisescanningModel> data = new List<CategorywisescanningModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // CategoryID is passed as a string without parsing, so format rules belong to the
                // service.
                data = _qrCodeScanHistoryService.PersonalQrCodeCategoryWiseReportScansDetails(StartDate, EndDate, CategoryID, PageCount, PersonalQrCodeId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Personal Qr Code SubCategory Wise Scans Details ''
        /// <summary>
        /// Subcategory breakdown for one personal QR code. It requires both CategoryID and
        /// SubCategoryID to narrow results.
        /// </summary>
        [Authorize]
        [Route("PersonalQrCodeSubCategoryWiseReportScansDetails")]
        [HttpGet]
        public IActionResult PersonalQrCodeSubCategoryWiseReportScansDetails(string StartDate, string EndDate, string CategoryID, string SubCategoryID, int PageCount, string PersonalQrCodeId)
        {
            List<CategorywisescanningModel> data = new List<CategorywisescanningModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The argument order is dates, category, subcategory, page, personal code id,
                // company.
                data = _qrCodeScanHistoryService.PersonalQrCodeSubCategoryWiseReportScansDetails(StartDate, EndDate, CategoryID, SubCategoryID, PageCount, PersonalQrCodeId, Convert.ToString(Request.Headers["userCompanyID"])).ToList();
            }
            return Ok(data);
        }
        #endregion

        #region'' Qr Code Scan Update IsSavedToIXVATO IsMywishlist ''
        /// <summary>
        /// A parameterless GET that triggers a bulk update in the service. It reads neither the
        /// userCompanyID header nor any id, so which records change is decided entirely by the
        /// service.
        /// </summary>
        [Authorize]
        [Route("QrCodeScanUpdateIsSavedToIXVATO")]
        [HttpGet]
        public IActionResult QrCodeScanUpdateIsSavedToIXVATO()
        {
            ResponseModel result = new ResponseModel();
            // The service's boolean becomes the ResponseType string. Either way the HTTP status
            // stays 200, so clients must inspect ResponseType to detect failure.
            bool IsSaved = _qrCodeScanHistoryService.QrCodeScanUpdateIsSavedToIXVATO();
            if (IsSaved == true)
            {
                result.ResponseType = "Success";
                result.Message = "All QrCode Sacan history  are Updated Successfully.";
            }
            else
            {
                result.ResponseType = "Error";
                result.Message = "All QrCode Sacan history is not Update.";
            }
            return Ok(result);
        }
        #endregion

        #region'' Delete All Qr Code Scan History Detail ''
        /// <summary>
        /// Bulk delete with no id and no header. As with the bulk update, scope is decided inside
        /// the service, and the outcome is only visible through ResponseType.
        /// </summary>
        [Authorize]
        [Route("DeleteAllQrCodeScanHistoryDetail")]
        [HttpDelete]
        public IActionResult DeleteAllQrCodeScanHistoryDetail()
        {
            ResponseModel result = new ResponseModel();
            // The variable is named IsSaved, but it holds the delete outcome reported by the
            // service.
            bool IsSaved = _qrCodeScanHistoryService.DeleteAllQrCodeScanHistoryDetail();
            if (IsSaved == true)
            {
                result.ResponseType = "Success";
                result.Message = "All QrCode Sacan history  are Deleted Successfully.";
            }
            else
            {
                result.ResponseType = "Error";
                result.Message = "All QrCode Sacan history is not Deleted.";
            }
            return Ok(result);
        }
        #endregion
        #region'' GetBrandingLogoandWhiteLabelling ''
        /// <summary>
        /// This action has no [Authorize] attribute of its own. It forwards id, rendername and
        /// ProductType straight to the service and returns the BrandingAndLabellingDto, or an empty
        /// body if the service returns null.
        /// </summary>
        [Route("GetBrandingLogoandWhiteLabelling")]
        [HttpGet]
        public IActionResult GetBrandingLogoandWhiteLabelling(string id, string rendername, string ProductType)
        {
            BrandingAndLabellingDto dataAll = _qrCodeScanHistoryService.GetBrandingLogoandWhiteLabelling(id, rendername, ProductType);
            return Ok(dataAll);
        }
        #endregion
        #region'' updatecount ''
        /// <summary>
        /// The route is updateTotalScans while the C# method is iscountupdate. Clients must use the
        /// route name. This action also carries no [Authorize] attribute, and passes the location
        /// fields city, Country and ZipCode through with the identifying triple.
        /// </summary>
        [Route("updateTotalScans")]
        [HttpGet]
        public IActionResult iscountupdate(string id, string rendername, string ProductType, string city, string Country, string ZipCode)
        {
            // The service's result is returned unchanged, whatever its type, so the response shape
            // is defined by the service method.
            var arr = _qrCodeScanHistoryService.updateTotalScans(id, rendername, ProductType, city, Country, ZipCode);
            return Ok(arr);
        }
        #endregion

        #region''App Api Save And Local Analytic Get Api ''

        /// <summary>
        /// Lists the app's scan history grouped as DateWiseHistoryModel entries for the company in
        /// the header. A null or empty service result and a missing header all produce [].
        /// </summary>
        [Authorize]
        [Route("AppGetAllScanHistoryList")]
        [HttpGet]
        public IActionResult AppGetAllScanHistoryList()
        {
            List<DateWiseHistoryModel> result = new List<DateWiseHistoryModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var data = _qrCodeScanHistoryService.AppGetAllScanHistoryList(Convert.ToString(Request.Headers["userCompanyID"]));
                // This guard makes a null result and an empty list look the same to the client.
                // AddRange copies the items into the list created above, rather than exposing the
                // service's list itself.
                if (data != null && data.Count > 0)
                {
                    result.AddRange(data);
                }
            }
            else
            {
                // This reassignment has the same effect as the initial empty list. Both paths
                // return an empty array.
                result = new List<DateWiseHistoryModel>();
            }
            return Ok(result);
        }
        /// <summary>
        /// The model is bound from the JSON body. The header is not read here, so the service must
        /// take any company association from the model or its own context.
        /// </summary>
        [Authorize]
        [Route("AppCreateQrCodeScanHistory")]
        [HttpPost]
        public IActionResult AppCreate(QRCodeScanHistoryModel model)
        {
            ResponseModel result = new ResponseModel();
            // Any exception from the service is caught and its Message is returned to the client
            // as an Error response, still with HTTP 200.
            try
            {
                var data = _qrCodeScanHistoryService.AppCreate(model);
                // Success requires both a non-null result and a non-empty _id. A model returned
                // without an id counts as not saved.
                if (data != null && !string.IsNullOrEmpty(data._id))
                {
                    result._id = data._id;
                    result.ResponseType = "Success";
                    result.Message = "QrCode Scan History is Saved Successfully.";
                }
                else
                {
                    result.ResponseType = "Error";
                    result.Message = "QrCode Scan History is Not Saved.";
                }
            }
            catch (Exception ex)
            {
                result.ResponseType = "Error";
                result.Message = ex.Message;
            }
            return Ok(result);
        }
        /// <summary>
        /// Same request and response contract as AppCreate. The only difference is the service
        /// method called, so both must be changed together if the response format changes.
        /// </summary>
        [Authorize]
        [Route("AppCreateQrCodeScanHistoryWithOutUserCompanyId")]
        [HttpPost]
        public IActionResult AppCreateWithOutUserCompanyId(QRCodeScanHistoryModel model)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                var data = _qrCodeScanHistoryService.AppCreateWithOutUserCompanyId(model);
                // The same _id check as AppCreate decides success, so a saved record is always
                // reported with its id.
                if (data != null && !string.IsNullOrEmpty(data._id))
                {
                    result._id = data._id;
                    result.ResponseType = "Success";
                    result.Message = "QrCode Scan History is Saved Successfully.";
                }
                else
                {
                    result.ResponseType = "Error";
                    result.Message = "QrCode Scan History is Not Saved.";
                }
            }
            catch (Exception ex)
            {
                result.ResponseType = "Error";
                result.Message = ex.Message;
            }
            return Ok(result);
        }
        /// <summary>
        /// id is a simple type bound from the query string, and model is bound from the body under
        /// [ApiController] conventions. The userCompanyID header is not consulted.
        /// </summary>
        [Authorize]
        [Route("AppUpdateQrCodeScanHistory")]
        [HttpPut]
        public IActionResult AppUpdate(string id, QRCodeScanHistoryModel model)
        {
            ResponseModel result = new ResponseModel();
            try
            {
                // An empty or missing id short-circuits with an Error response before the service
                // is called.
                if (!string.IsNullOrEmpty(id))
                {
                    var data = _qrCodeScanHistoryService.AppUpdate(id, model);
                    // Unlike the create actions, success only needs a non-null result. A returned
                    // model with an empty _id is still reported as saved, and its empty _id is
                    // echoed back.
                    if (data != null)
                    {
                        result._id = data._id;
                        result.ResponseType = "Success";
                        result.Message = "QrCode Scan History is Saved Successfully.";
                    }
                    else
                    {
                        result.ResponseType = "Error";
                        result.Message = "Data is Not Found.";
                    }
                }
                else
                {
                    result.ResponseType = "Error";
                    result.Message = "Plese ensert all fields";
                }
            }
            catch (Exception ex)
            {
                result.ResponseType = "Error";
                result.Message = ex.Message;
            }
            return Ok(result);
        }
        /// <summary>
        /// Both id and the userCompanyID header must be present, otherwise the service is never
        /// called. A missing isMywishlist query value binds to false, so omitting it clears the
        /// flag instead of failing validation.
        /// </summary>
        [Authorize]
        [Route("AppUpdateQrCodeScanHistoryIsWishList")]
        [HttpGet]
        public IActionResult AppUpdateQrCodeScanHistoryIsWishList(string id, bool isMywishlist)
        {
            ResponseModel result = new ResponseModel();
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                // The company id is passed alongside the record id, so the service can limit the
                // change to that company's record.
                var data = _qrCodeScanHistoryService.AppUpdateQrCodeScanHistoryIsWishList(id, isMywishlist, Convert.ToString(Request.Headers["userCompanyID"]));
                if (data == true)
                {
                    result.ResponseType = "Success";
                    result.Message = "QrCode Scan history Is Wish List is Updated Successfully.";
                }
                else
                {
                    result.ResponseType = "Error";
                    result.Message = "QrCode Scan history Is Wish List is Not Updated.";
                }
            }
            else
            {
                result.ResponseType = "Error";
                result.Message = "Please insert all fields";
            }
            return Ok(result);
        }
        /// <summary>
        /// Same shape as the wishlist toggle but for the wallet flag. An omitted
        /// isSavedToIXVATOWallet also binds to false.
        /// </summary>
        [Authorize]
        [Route("AppUpdateQrCodeScanHistoryIsSavedToIXVATOWallet")]
        [HttpGet]
        public IActionResult AppUpdateQrCodeScanHistoryIsSavedToIXVATOWallet(string id, bool isSavedToIXVATOWallet)
        {
            ResponseModel result = new ResponseModel();
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                // The service returns a bool. Any value other than true, including a record not
                // found, is reported as Error.
                var data = _qrCodeScanHistoryService.AppUpdateQrCodeScanHistoryIsSavedToIXVATOWallet(id, isSavedToIXVATOWallet, Convert.ToString(Request.Headers["userCompanyID"]));
                if (data == true)
                {
                    result.ResponseType = "Success";
                    result.Message = "QrCode Scan history Is Saved To IXVATO Wallet is Updated Successfully.";
                }
                else
                {
                    result.ResponseType = "Error";
                    result.Message = "QrCode Scan history Is Saved To IXVATO Wallet is Not Updated.";
                }
            }
            else
            {
                result.ResponseType = "Error";
                result.Message = "Please insert all fields";
            }
            return Ok(result);
        }
        /// <summary>
        /// Returns one history entry for the company in the header. When the id is empty, the
        /// header is missing or nothing matches, the client receives an empty
        /// QRCodeScanHistoryModel with 200, so callers detect absence by an empty _id.
        /// </summary>
        [Authorize]
        [Route("AppbyID")]
        [HttpGet]
        public IActionResult AppGetByID(string id)
        {
            QRCodeScanHistoryModel result = new QRCodeScanHistoryModel();
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                var data = _qrCodeScanHistoryService.AppGetQrCodeScanHistoryByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                // The result is replaced only when the service returns a model carrying an id. A
                // model without an id is discarded in favour of the empty one.
                if (data != null && !string.IsNullOrEmpty(data._id))
                {
                    result = data;
                }
            }
            else
            {
                // This branch only re-creates the empty model already assigned above. The response
                // is the same either way.
                result = new QRCodeScanHistoryModel();
            }
            return Ok(result);
        }
        /// <summary>
        /// Only id and the header are checked. historyName is forwarded even when null or empty, so
        /// any rules on the name are left to the service.
        /// </summary>
        [Authorize]
        [Route("AppUpdateQrCodeScanHistoryName")]
        [HttpGet]
        public IActionResult AppUpdateQrCodeScanHistoryName(string id, string historyName)
        {
            ResponseModel result = new ResponseModel();
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                var data = _qrCodeScanHistoryService.AppUpdateQrCodeScanHistoryName(id, historyName, Convert.ToString(Request.Headers["userCompanyID"]));
                // Success requires a returned model with a non-empty _id, matching the create
                // actions rather than AppUpdate.
                if (data != null && !string.IsNullOrEmpty(data._id))
                {
                    result._id = data._id;
                    result.ResponseType = "Success";
                    result.Message = "QrCode Scan history HistoryName is Updated Successfully.";
                }
                else
                {
                    result.ResponseType = "Error";
                    result.Message = "Data is Not Found.";
                }
            }
            else
            {
                result.ResponseType = "Error";
                result.Message = "Please insert all fields";
            }
            return Ok(result);
        }
        /// <summary>
        /// Deletes one entry via an HTTP GET. Both id and the userCompanyID header are required
        /// before the service is called.
        /// </summary>
        [Authorize]
        [Route("AppDelete")]
        [HttpGet]
        public IActionResult AppDelete(string id)
        {
            ResponseModel result = new ResponseModel();
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                // The company id goes to the service together with the record id, so a delete is
                // attempted only within the caller's company as the service defines it. A false
                // result is reported as Error with HTTP 200.
                var data = _qrCodeScanHistoryService.AppDeleteScanHistoryByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (data == true)
                {
                    result.ResponseType = "Success";
                    result.Message = "Scan history is Deleted Successfully.";
                }
                else
                {
                    result.ResponseType = "Error";
                    result.Message = "Scan History Detail is not Deleted.";
                }
            }
            else
            {
                result.ResponseType = "Error";
                result.Message = "Please insert all fields";
            }
            return Ok(result);
        }
        #endregion
    }

}
