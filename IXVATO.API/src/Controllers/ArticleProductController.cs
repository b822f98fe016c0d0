/*
 * Serves the HTTP API for articles and products: listing, searching, paging, creating, updating
 * single fields, deleting, importing rows from an Excel sheet, exporting a CSV, copying an article
 * into a new record, and assembling full detail views for web and mobile clients. Most actions
 * read the caller's company ID from the userCompanyID request header, and the listing and paging
 * actions also need subUserCompanyID. They pass it to ArticleProductService, then decorate each
 * returned record with files, QR code resources, segments, attributes, certificates and owner
 * details fetched one call at a time from the other injected services. The copy actions first
 * create the new article through the service and only then duplicate each related blob through
 * BlobFileAsynccpoypaste, re-creating file, segment, link and certificate records that point at
 * the new IDs. Every field is set in the constructor, so per-request data lives only in locals,
 * headers and the injected services.
 */
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using OfficeOpenXml;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Routes every action under api/ArticleProduct with the "AllowOrigin" CORS policy, and
    /// [ApiController] returns a 400 automatically when model validation fails.
    /// GetArticleAllInformationWithOutUserCompanyId is the one action here declared without an
    /// [Authorize] attribute.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/ArticleProduct")]
    [ApiController]
    public class ArticleProductController : ControllerBase
    {
        /// <summary>
        /// Data services for articles and each related entity kind (attributes, attribute values
        /// and mappings, segments, files, QR codes, certificates, vendors, users). Apart from the
        /// blob copy done directly against storage, every read and write of stored records in this
        /// controller goes through one of them.
        /// </summary>
        private readonly ArticleProductService _articleProductService;
        private readonly ArticleProductAttributeService _articleProductAttributeService;
        private readonly AttributeValueService _attributeValueService;
        private readonly AttributeValueMapService _attributeValueMapService;
        private readonly ArticleProductSegmentService _articleProductSegmentService;
        private readonly AlarmReminderService _alarmReminderService;
        private readonly GenericListingService _genericListingService;
        private readonly CategoryService _categoryService;
        private readonly CertificateService _CertificateService;
        private readonly ExternalLinkService _externalLinkService;
        private readonly LabelService _labelService;
        private readonly QrCodeResourceService _qrCodeResourceService;
        private readonly VendorService _vendorService;
        private readonly UserCompanyService _userCompanyService;
        private readonly UserPackageFeatureService _userPackageFeatureService;
        private readonly FileUploadService _fileUploadService;
        private readonly QrcodeBatchNumberService _qrcodeBatchNumberService;
        private readonly SystemPackageService _packageService;
        private Microsoft.AspNetCore.Hosting.IHostingEnvironment _environment;
        /// <summary>
        /// Converts ArticleProduct entities to and from their DTOs. In the copy actions it also
        /// maps an entity onto a new ArticleProduct, which gives a separate instance from the one
        /// the service loaded.
        /// </summary>
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        /// <summary>
        /// Supplies the blob storage connection string and container name that
        /// BlobFileAsynccpoypaste reads from the BlobStorage section.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Used only by BlobFileAsynccpoypaste, to persist an error record when a blob copy throws.
        /// </summary>
        private readonly ErrorLogService _errorLogService;
        /// <summary>
        /// All dependencies arrive through constructor injection and none is checked for null. The
        /// typed logger is stored in a field of the non-generic ILogger type.
        /// </summary>
        public ArticleProductController( ArticleProductService articleProductService, ArticleProductAttributeService articleProductAttributeService, AttributeValueService attributeValueService, AttributeValueMapService attributeValueMapService, ArticleProductSegmentService articleProductSegmentService, AlarmReminderService alarmReminderService, CategoryService categoryService, CertificateService CertificateService, ExternalLinkService externalLinkService, Microsoft.AspNetCore.Hosting.IHostingEnvironment environment, GenericListingService genericListingService, FileUploadService fileUploadService, LabelService labelService, QrCodeResourceService qrCodeResourceService, QrcodeBatchNumberService qrcodeBatchNumberService, SystemPackageService packageService, IMapper mapper, IConfiguration iConfig, ErrorLogService errorLogService, VendorService vendorService, UserCompanyService userCompanyService, UserPackageFeatureService userPackageFeatureService, ILogger<ArticleProductController> logger)
        {
            _articleProductService = articleProductService;
            _articleProductAttributeService = articleProductAttributeService;
            _attributeValueService = attributeValueService;
            _attributeValueMapService = attributeValueMapService;
            _articleProductSegmentService = articleProductSegmentService;
            _alarmReminderService = alarmReminderService;
            _categoryService = categoryService;
            _CertificateService = CertificateService;
            _externalLinkService = externalLinkService;
            _environment = environment;
            _genericListingService = genericListingService;
            _fileUploadService = fileUploadService;
            _qrcodeBatchNumberService = qrcodeBatchNumberService;
            _labelService = labelService;
            _qrCodeResourceService = qrCodeResourceService;
            _packageService = packageService;
            _mapper = mapper;
            _vendorService = vendorService;
            _userCompanyService = userCompanyService;
            _userPackageFeatureService = userPackageFeatureService;
            _logger = logger;
            _configuration = iConfig;
            _errorLogService = errorLogService;
        }

        /// <summary>
        /// Returns every article for the caller's company and sub-company, passing false as the
        /// service's third argument (Products passes true). If either header is absent the response
        /// is a 200 with no body, not the 404 most other actions here return.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IActionResult Get()
        {
            // Count > 0 only proves the header was sent, so an empty value still passes.
            // Convert.ToString on the header's StringValues joins repeated values with commas, so
            // a header sent twice becomes one comma-separated ID.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                if (Request.Headers["subUserCompanyID"].Count > 0)
                {
                    string subUserCompanyID = Convert.ToString(Request.Headers["subUserCompanyID"]);
                    List<ArticleProduct> articleProductList = _articleProductService.GetAllArticleProduct(Convert.ToString(Request.Headers["userCompanyID"]), subUserCompanyID, false);

                    return Ok(articleProductList);
                }
            }
            return Ok();
        }
        /// <summary>
        /// Looks up articles matching SearchQuery for the caller's company. Only userCompanyID is
        /// required here, and the service returns DTOs rather than entities.
        /// </summary>
        [Authorize]
        [Route("GetAllArticlesNumberPagination")]
        [HttpGet]
        public IActionResult GetAllArticlesNumberPagination(string SearchQuery)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                IEnumerable<ArticleProductDto> articleProductList = _articleProductService.GetAllArticleNumberPagination(SearchQuery, Convert.ToString(Request.Headers["userCompanyID"]), false);
                return Ok(articleProductList);
            }
            return NotFound();
        }

        /// <summary>
        /// Same lookup as Get but with true as the service's third argument, and it answers 404
        /// instead of an empty 200 when either header is missing.
        /// </summary>
        [Authorize]
        [Route("Products")]
        [HttpGet]
        public IActionResult Products()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                if (Request.Headers["subUserCompanyID"].Count > 0)
                {
                    string subUserCompanyID = Convert.ToString(Request.Headers["subUserCompanyID"]);
                    List<ArticleProduct> articleProductList = _articleProductService.GetAllArticleProduct(Convert.ToString(Request.Headers["userCompanyID"]), subUserCompanyID, true);

                    return Ok(articleProductList);
                }
            }
            return NotFound();
        }

        /// <summary>
        /// Runs the article search with every filter taken from the query string. None is checked
        /// or defaulted here, no company header is read, and userId comes from the query rather
        /// than a header.
        /// </summary>
        [Authorize]
        [Route("Search")]
        [HttpGet]
        public IActionResult Search(string articleName, string categoryId, string labelId, string supplierId, string articleTypeId, string userId)
        {
                var listResult = _articleProductService.ArticleListSearch(articleName, categoryId, labelId, supplierId, articleTypeId, userId);
                return Ok(listResult);
        }
        /// <summary>
        /// Product counterpart of Search: identical parameters, routed to ProductListSearch instead
        /// of ArticleListSearch.
        /// </summary>
        [Authorize]
        [Route("ProductSearch")]
        [HttpGet]
        public IActionResult ProductSearch(string articleName, string categoryId, string labelId, string supplierId, string articleTypeId, string userId)
        {
            var listResult = _articleProductService.ProductListSearch(articleName, categoryId, labelId, supplierId, articleTypeId, userId);
            return Ok(listResult);
        }
        /// <summary>
        /// Returns one page of articles for the caller's company and sub-company, then fills
        /// display fields on each row: thumbnail, article QR code, owner name and avatar, and scan
        /// totals. Paging, sorting and filtering all happen in ArticleSearchPagination; this action
        /// only adds per-row lookups, so each row on the page costs several extra service calls.
        /// </summary>
        [Authorize]
        [Route("Pagination")]
        [HttpGet]
        public IActionResult Pagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string articleName, string categoryId, string subcategoryId, string labelId, string supplierId, string articleTypeId, string isPublished, string user, string sku)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                if (Request.Headers["subUserCompanyID"].Count > 0)
                {
                    string subUserCompanyID = Convert.ToString(Request.Headers["subUserCompanyID"]);
                    ArticleProductPagination listResule = _articleProductService.ArticleSearchPagination(sortingColumnName, ascDesc, pageNo, pageSize, articleName, categoryId, subcategoryId, labelId, supplierId, articleTypeId, isPublished, user, sku, Convert.ToString(Request.Headers["userCompanyID"]), subUserCompanyID, false);
                    // Rows are decorated only when the page exists and has rows; a null or empty
                    // page goes back unchanged.
                    if (listResule != null && listResule.ArticleProductList.Count() > 0)
                    {
                        // The owner is looked up once, from the first row's UserCompanyID, and
                        // that one name is written onto every row of the page.
                        UserCompany userDetail = _userCompanyService.GetUserCompanyByID(listResule.ArticleProductList[0].UserCompanyID);
                        foreach (var article in listResule.ArticleProductList)
                        {
                            // Rows lacking an ID or company ID skip all lookups, but still have
                            // isshow cleared below when a user filter is set.
                            if (!string.IsNullOrEmpty(article._id) && !string.IsNullOrEmpty(article.UserCompanyID))
                            {
                                // Takes the first "articleimage" file in whatever order the
                                // service returns them; ProductListPagination sorts by creation
                                // date before picking, this action does not.
                                List<FileUpload> ImageList = _fileUploadService.GetAllFileUpload(article.UserCompanyID, article._id, "articleimage");
                                if (ImageList != null && ImageList.Count > 0)
                                {
                                    // The first image's FilePath becomes the row's thumbnail
                                    // reference.
                                    article.ArticlePics = ImageList[0].FilePath;
                                }

                                // Articles use the "ArticleQrCode" resource type through
                                // GetQrCodeResourceByTargetId; the product listing uses
                                // "ProductQrCode" through a different lookup method.
                                QrCodeResource qrCodeResource = _qrCodeResourceService.GetQrCodeResourceByTargetId(article._id, "ArticleQrCode", article.UserCompanyID);


                                if (qrCodeResource != null)
                                {
                                    // The row receives the QR code string, the resource ID and
                                    // whether the resource has a password set.
                                    article.QrCodePath = qrCodeResource.CodeString;
                                    article.QrCodeResourceID = qrCodeResource._id;
                                    article.IsPasswordProtected = qrCodeResource.IsQrCodePasswordSet;
                                    if (qrCodeResource.IsQrCodePasswordSet)
                                    {
                                        var EnPsd = _qrCodeResourceService.CreatePasswordHash(qrCodeResource.QrCodePassword, qrCodeResource.SaltKey);
                                    }
                                }

                                // The owner's avatar is a "profileimage" file whose target is the
                                // company itself, so the company ID is passed both as owner and as
                                // target.
                                FileUpload profileImage = _fileUploadService.GetFileUploadByFileType(article.UserCompanyID, article.UserCompanyID, "profileimage");
                                article.OwnerName = userDetail.Name + " " + userDetail.LastName;
                                if (profileImage != null)
                                {
                                    article.OwnerImage = profileImage.FilePath;
                                }



                                // A row's displayed scan count is its own TotalScans plus the
                                // scans of every attribute value mapping: a stored 5 with mappings
                                // of 2 and 3 shows 10. Nothing is saved; the sum exists only in
                                // the response.
                                List<AttributeValueMapping> attributeValueMapping = _attributeValueMapService.GetAllAttributeValueMapping(article._id, article.UserCompanyID);
                                if (attributeValueMapping != null && attributeValueMapping.Count > 0)
                                {
                                    int Scans = attributeValueMapping.Select(x => x.TotalScans).Sum();
                                    article.TotalScans = article.TotalScans+ Scans;
                                }
                            }

                            // When a user filter is given, isshow is set false on every row of the
                            // page.
                            if(!string.IsNullOrEmpty(user))
                            {
                                article.isshow = false;
                            }

                        }

                    }
                    return Ok(listResule);
                }
            }
            return NotFound();
        }
        /// <summary>
        /// Product version of Pagination: the same service call with true as the last argument,
        /// plus a per-row QR code count. Images are ordered oldest first before the thumbnail is
        /// taken, and the QR lookup uses "ProductQrCode" through
        /// GetQrCodeResourceByTargetIdAllnull. The PascalCase query parameter names make no
        /// difference to callers, since ASP.NET Core binds query names case-insensitively.
        /// </summary>
        [Authorize]
        [Route("ProductPagination")]
        [HttpGet]
        public IActionResult ProductListPagination(string SortingColumnName, string AscDesc, int PageNo, int PageSize, string articleName, string categoryId, string subcategoryId, string labelId, string supplierId, string articleTypeId,string isPublished, string user, string sku)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                if (Request.Headers["subUserCompanyID"].Count > 0)
                {
                    string subUserCompanyID = Convert.ToString(Request.Headers["subUserCompanyID"]);
                    ArticleProductPagination listResule = _articleProductService.ArticleSearchPagination(SortingColumnName, AscDesc, PageNo, PageSize, articleName, categoryId, subcategoryId, labelId, supplierId, articleTypeId,isPublished, user, sku, Convert.ToString(Request.Headers["userCompanyID"]), subUserCompanyID, true);
                    if (listResule != null && listResule.ArticleProductList.Count > 0)
                    {
                        UserCompany userDetail = _userCompanyService.GetUserCompanyByID(listResule.ArticleProductList[0].UserCompanyID);
                        foreach (var article in listResule.ArticleProductList)
                        {
                            if (!string.IsNullOrEmpty(article._id) && !string.IsNullOrEmpty(article.UserCompanyID))
                            {
                                // TotalQrcode is fetched by the article ID alone, without the
                                // company ID that the other lookups pass.
                                article.TotalQrcode =  _qrCodeResourceService.GetTotalQrcode(article._id);
                                List<FileUpload> ImageList = _fileUploadService.GetAllFileUpload(article.UserCompanyID, article._id, "articleimage");
                                if (ImageList != null && ImageList.Count>0)
                                {
                                    // Ascending CreatedDate makes the oldest upload the thumbnail:
                                    // of images created on the third and the first day, the
                                    // first-day one is shown.
                                    ImageList = ImageList.OrderBy(x => x.CreatedDate).ToList();
                                    article.ArticlePics = ImageList[0].FilePath;
                                }


                               QrCodeResource qrCodeResource = _qrCodeResourceService.GetQrCodeResourceByTargetIdAllnull(article._id, "ProductQrCode", article.UserCompanyID);
                                if (qrCodeResource != null)
                                {
                                    article.QrCodePath = qrCodeResource.CodeString;
                                    article.QrCodeResourceID = qrCodeResource._id;
                                    article.IsPasswordProtected = qrCodeResource.IsQrCodePasswordSet;
                                    article.QrCodeResourcePassword = qrCodeResource.QrCodePassword;
                                }

                                FileUpload profileImage = _fileUploadService.GetFileUploadByFileType(article.UserCompanyID, article.UserCompanyID, "profileimage");
                                article.OwnerName = userDetail.Name + " " + userDetail.LastName;
                                if (profileImage != null)
                                {
                                    article.OwnerImage = profileImage.FilePath;
                                }

                                // Same scan aggregation as in Pagination: stored TotalScans plus
                                // the sum over the attribute value mappings.
                                List<AttributeValueMapping> attributeValueMapping = _attributeValueMapService.GetAllAttributeValueMapping(article._id, article.UserCompanyID);
                                if (attributeValueMapping != null && attributeValueMapping.Count > 0)
                                {
                                    int Scans = attributeValueMapping.Select(x => x.TotalScans).Sum();
                                    article.TotalScans = article.TotalScans + Scans;
                                }
                            }

                            if (!string.IsNullOrEmpty(user))
                            {
                                article.isshow = false;
                            }
                        }

                    }
                    return Ok(listResule);
                }
            }
            return NotFound();
        }
        /// <summary>
        /// Exports the requested articles as a CSV download named ArticleProductList.csv. IDs the
        /// service cannot find for the caller's company are dropped first, the remaining IDs go to
        /// ArticleExportCSVFile, and each returned row is numbered from 1 in its Sr column. A null
        /// result from the service gives 404.
        /// </summary>
        [Authorize]
        [Route("Export")]
        [HttpPost]
        public IActionResult Export(List<string> id)
        {
            string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
            // The null-conditional keeps a null list null; otherwise only IDs that
            // GetArticleProductByID resolves for the caller's company survive, so an ID the
            // service does not return for that company is removed rather than exported.
            id = id?.FindAll(item => _articleProductService.GetArticleProductByID(item, userCompanyID) != null);
            var result = _articleProductService.ArticleExportCSVFile(id);
            if (result != null)
            {
                // Sr is assigned by position after the service builds the list, so rows read 1, 2,
                // 3 no matter which IDs were filtered out.
                for (int i = 0; i < result.articleDetailDtoLists.Count; i++)
                {
                    result.articleDetailDtoLists[i].Sr = i + 1;
                }
                // A fixed en-US culture keeps decimal points and date formats in the file the same
                // whatever the server's own culture is.
                CsvConfiguration csvconfig = new CsvConfiguration(new System.Globalization.CultureInfo("en-US"));
                using (var memoryStream = new MemoryStream())
                {

                    // UTF8Encoding(true) writes a byte order mark, which lets spreadsheet programs
                    // detect UTF-8 when they open the CSV.
                    using (var streamWriter = new StreamWriter(memoryStream, new System.Text.UTF8Encoding(true)))
                    {
                        using (var csvWriter = new CsvWriter(streamWriter, csvconfig))
                        {
                            // WriteRecords emits a header row built from the record type's
                            // members, followed by one line per row.
                            csvWriter.WriteRecords(result.articleDetailDtoLists);
                        }

                        string fileName = "ArticleProductList.csv";
                        // The bytes are read after the CsvWriter block has been disposed, which
                        // flushes the buffered text into the MemoryStream; ToArray still works on
                        // a closed MemoryStream. The response is sent with the text/plain content
                        // type.
                        return File(memoryStream.ToArray(), Text.Plain, fileName);
                    }
                }
            }
            return NotFound();
        }
        #region Import/Export Excel file

        /// <summary>
        /// Imports articles from the first worksheet of the first uploaded Excel file. Row 1 is a
        /// header; data starts at row 2 and ends at the first row whose eleven cells are all blank.
        /// Each row is checked field by field in column order; a row with a missing field is
        /// rejected with its Excel row number and a reason, and all valid rows are sent together to
        /// ImportArticleDetail. The response combines the service's counts with the local
        /// rejections.
        /// </summary>
        [Authorize]
        [Route("Import")]
        [HttpPost]
        public IActionResult Import(IFormCollection form)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Stays at its defaults when the form carries no file, and in that case this
                // default object is what the client receives.
                var result = new ImpoerResponseModel();
                List<ImportErrorMessage> importResponse = new List<ImportErrorMessage>();
                if (HttpContext.Request.Form.Files.Count() > 0)
                {
                    // Only the first file of the multipart form is read; any further files are
                    // ignored.
                    var file = HttpContext.Request.Form.Files[0];

                    try
                    {
                        int TotalRecord = 0;
                        int RejectRecord = 0;
                        // EPPlus reads the workbook from the upload stream, and the package is
                        // disposed when the using block ends, including on the early returns
                        // below.
                        using (var package = new ExcelPackage(file.OpenReadStream()))
                        {
                            var worksheet = package.Workbook.Worksheets.FirstOrDefault();

                            // A workbook without a sheet, and a sheet whose used range is not
                            // exactly eleven columns wide, both return a 200 with no body, so the
                            // client gets no counts or errors in these cases.
                            if (worksheet == null)
                            {
                                return Ok();
                            }
                            // Dimension covers the whole used range, so a filled cell to the right
                            // of the eleventh column changes the width and the file is refused
                            // even if the first eleven columns are right.
                            if (worksheet.Dimension.End.Column != 11)
                            {
                                return Ok();
                            }

                            // The position of each name in this array is its Excel column through
                            // GetColumnIndex, so reordering the array changes which column each
                            // field is read from.
                            string[] properties = new string[]
                            {
                            "Article_Number",
                            "Article_Name",
                            "Category_Name",
                            "Sub_Category_Name",
                            "Currency_Name",
                            "Regular_Price",
                            "Sell_Price",
                            "Label_Name",
                            "Size_Tabel",
                            "Article_SKU",
                            "Article_Type_Name"
                            };


                            // Starts directly below the header row.
                            var rowCount = 2;
                            List<ArticleExcelDtoModel> lst = new List<ArticleExcelDtoModel>();
                            // Runs until an all-blank row; every branch below advances rowCount
                            // exactly once per row, which is what moves the loop forward and lets
                            // it end.
                            while (true)
                            {
                                bool isFinish = true;
                                // A row counts as data if any of its eleven cells holds a
                                // non-empty value, so a row containing only a price is still
                                // validated and then rejected for the first empty required field.
                                for (int i = 1; i <= properties.Length; i++)
                                {
                                    if (worksheet.Cells[rowCount, i].Value != null && !string.IsNullOrEmpty(worksheet.Cells[rowCount, i].Value.ToString()))
                                    {
                                        isFinish = false;
                                        break;
                                    }
                                }
                                if (isFinish)
                                {
                                    break;
                                }

                                // Cells are read through Convert.ToString, so an empty cell yields
                                // an empty string instead of null before Trim, and numeric cells
                                // arrive in their string form.
                                var articleNumber = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Article_Number")].Value).Trim();
                                var articleName = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Article_Name")].Value).Trim();
                                var categoryName = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                var subCategoryName = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                var currencyName = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Currency_Name")].Value).Trim();
                                var regularPrice = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Regular_Price")].Value).Trim();
                                var sellPrice = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Sell_Price")].Value).Trim();
                                var labelName = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Label_Name")].Value).Trim();
                                var sizeTable = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Size_Tabel")].Value).Trim();
                                var articleSKU = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Article_SKU")].Value).Trim();
                                var articleTypeName = Convert.ToString(worksheet.Cells[rowCount, this.GetColumnIndex(properties, "Article_Type_Name")].Value).Trim();
                                // Both prices start at zero and are replaced only once the
                                // matching price text is known to be present.
                                decimal regPrice = Convert.ToDecimal("0.00");
                                decimal selPrice = Convert.ToDecimal("0.00");

                                // Checks run in column order and stop at the first failure, so a
                                // row missing both its name and its SKU is reported only for the
                                // name.
                                if (string.IsNullOrEmpty(articleNumber))
                                {
                                    ImportErrorMessage errorModel = new ImportErrorMessage();
                                    errorModel.RowNumber = rowCount;
                                    errorModel.Reason = "Article Number is empty.";
                                    importResponse.Add(errorModel);
                                    RejectRecord += 1;
                                    rowCount++;
                                }
                                else if (string.IsNullOrEmpty(articleName))
                                {
                                    ImportErrorMessage errorModel = new ImportErrorMessage();
                                    errorModel.RowNumber = rowCount;
                                    errorModel.Reason = "Article Name is empty.";
                                    importResponse.Add(errorModel);
                                    RejectRecord += 1;
                                    rowCount++;
                                }
                                else if (string.IsNullOrEmpty(categoryName))
                                {
                                    ImportErrorMessage errorModel = new ImportErrorMessage();
                                    errorModel.RowNumber = rowCount;
                                    errorModel.Reason = "Category Name is empty.";
                                    importResponse.Add(errorModel);
                                    RejectRecord += 1;
                                    rowCount++;
                                }
                                else if (string.IsNullOrEmpty(subCategoryName))
                                {
                                    ImportErrorMessage errorModel = new ImportErrorMessage();
                                    errorModel.RowNumber = rowCount;
                                    errorModel.Reason = "Sub Category Name is empty.";
                                    importResponse.Add(errorModel);
                                    RejectRecord += 1;
                                    rowCount++;
                                }
                                else if (string.IsNullOrEmpty(currencyName))
                                {
                                    ImportErrorMessage errorModel = new ImportErrorMessage();
                                    errorModel.RowNumber = rowCount;
                                    errorModel.Reason = "Currency Name is empty.";
                                    importResponse.Add(errorModel);
                                    RejectRecord += 1;
                                    rowCount++;
                                }
                                else if (string.IsNullOrEmpty(regularPrice))
                                {
                                    ImportErrorMessage errorModel = new ImportErrorMessage();
                                    errorModel.RowNumber = rowCount;
                                    errorModel.Reason = "Regular Price is empty.";
                                    importResponse.Add(errorModel);
                                    RejectRecord += 1;
                                    rowCount++;
                                }
                                else
                                {
                                    // Parsed with the server's current culture. Text that is not a
                                    // number throws, and the outer catch turns that into a failure
                                    // of the whole import rather than a rejection of this one row.
                                    regPrice = Convert.ToDecimal(regularPrice);
                                    if (string.IsNullOrEmpty(sellPrice))
                                    {
                                        ImportErrorMessage errorModel = new ImportErrorMessage();
                                        errorModel.RowNumber = rowCount;
                                        errorModel.Reason = "Sell Price is empty.";
                                        importResponse.Add(errorModel);
                                        RejectRecord += 1;
                                        rowCount++;
                                    }
                                    else
                                    {
                                        // Same culture-dependent parsing as the regular price,
                                        // with the same whole-import failure on bad text.
                                        selPrice = Convert.ToDecimal(sellPrice);
                                        if (string.IsNullOrEmpty(labelName))
                                        {
                                            ImportErrorMessage errorModel = new ImportErrorMessage();
                                            errorModel.RowNumber = rowCount;
                                            errorModel.Reason = "Label Name is empty.";
                                            importResponse.Add(errorModel);
                                            RejectRecord += 1;
                                            rowCount++;
                                        }
                                        else if (string.IsNullOrEmpty(sizeTable))
                                        {
                                            ImportErrorMessage errorModel = new ImportErrorMessage();
                                            errorModel.RowNumber = rowCount;
                                            errorModel.Reason = "Size Table is empty.";
                                            importResponse.Add(errorModel);
                                            RejectRecord += 1;
                                            rowCount++;
                                        }
                                        else if (string.IsNullOrEmpty(articleSKU))
                                        {
                                            ImportErrorMessage errorModel = new ImportErrorMessage();
                                            errorModel.RowNumber = rowCount;
                                            errorModel.Reason = "Article SKU is empty.";
                                            importResponse.Add(errorModel);
                                            RejectRecord += 1;
                                            rowCount++;
                                        }
                                        else if (string.IsNullOrEmpty(articleTypeName))
                                        {
                                            ImportErrorMessage errorModel = new ImportErrorMessage();
                                            errorModel.RowNumber = rowCount;
                                            errorModel.Reason = "Article Type Name is empty.";
                                            importResponse.Add(errorModel);
                                            RejectRecord += 1;
                                            rowCount++;
                                        }

                                        else
                                        {
                                            // Reached only when all eleven values are present; the
                                            // row becomes an import model.
                                            ArticleExcelDtoModel auctionExcel = new ArticleExcelDtoModel();

                                            auctionExcel.Article_Number = articleNumber;
                                            auctionExcel.Article_Name = articleName;
                                            auctionExcel.Category_Name = categoryName;
                                            auctionExcel.Sub_Category_Name = subCategoryName;
                                            auctionExcel.Currency_Name = currencyName;
                                            auctionExcel.Regular_Price = regPrice;
                                            auctionExcel.Sell_Price = selPrice;
                                            auctionExcel.Label_Name = labelName;
                                            auctionExcel.Size_Tabel = sizeTable;
                                            auctionExcel.Article_SKU = articleSKU;
                                            // Each imported row is stamped with the caller's
                                            // company ID from the header as its UserID.
                                            auctionExcel.UserID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            auctionExcel.Article_Type_Name = articleTypeName;
                                            lst.Add(auctionExcel);
                                            rowCount++;
                                        }
                                    }
                                }
                            }

                            // Valid rows go to the service in one batch; it returns its own totals
                            // and error list, which are then merged with the local rejections.
                            if (lst.Count > 0)
                            {
                                result = this._articleProductService.ImportArticleDetail(lst);
                                // Local rejections are appended after the service's own errors and
                                // added to both counts. For example, with 10 data rows, 3 rejected
                                // here and 7 sent, a service report of 7 total and 1 skipped
                                // becomes 10 total and 4 skipped.
                                result.ErrorList?.AddRange(importResponse);
                                result.SkipRecords += RejectRecord;
                                result.TotalRecords += RejectRecord;
                            }
                            else
                            {
                                // With no valid row the service is not called, so the response
                                // carries zero inserts and the local rejections as its error list.
                                result.InsertedRecords = lst.Count;
                                result.SkipRecords = RejectRecord;
                                result.TotalRecords = rowCount;
                                result.ErrorList = importResponse;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while reading, parsing or importing discards the per-row
                        // results and reports one error with row number 0 and the full exception
                        // text, with every count set to zero.
                        ImportErrorMessage errorModel = new ImportErrorMessage();
                        errorModel.RowNumber = 0;
                        errorModel.Reason = e.ToString();
                        importResponse.Add(errorModel);
                        result.InsertedRecords = 0;
                        result.SkipRecords = 0;
                        result.TotalRecords = 0;
                        result.ErrorList = importResponse;
                    }
                }
                // Reached after an import, after a caught failure, and when the form had no file
                // at all.
                return Ok(result);
            }

            return NotFound();
        }

        /// <summary>
        /// Returns the four option lists an article form needs: categories, labels and vendors for
        /// the caller's company, and the shared "ArticleType" generic listing, which is fetched
        /// without any company ID.
        /// </summary>
        [Authorize]
        [Route("AllDropdwon")]
        [HttpGet]
        public IActionResult AllDropdwonArticle()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                AllDropdownlistArticleModel articleDrop = new AllDropdownlistArticleModel();
                articleDrop.Categorydetail = _categoryService.GetAllCategoryDDL(Convert.ToString(Request.Headers["userCompanyID"]));
                articleDrop.LabelDetail = _labelService.GetAllLabelDDL(Convert.ToString(Request.Headers["userCompanyID"]));
                articleDrop.Articletype = _genericListingService.GetAllGenericListingDDL("ArticleType");
                articleDrop.Supplierdetail = _vendorService.GetAllVendorDDL(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(articleDrop);
            }
            
            return NotFound();
        }
        #endregion

        /// <summary>
        /// Fetches one article by ID for the caller's company and passes whatever the service
        /// returns through Ok.
        /// </summary>
        [Authorize]
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                ArticleProduct articleProduct = _articleProductService.GetArticleProductByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(articleProduct);
            }
            return NotFound();
        }
        /// <summary>
        /// Returns the caller's articles matching an article number, as the service filters them.
        /// </summary>
        [Authorize]
        [Route("ArticleNumberSearch")]
        [HttpGet]
        public IActionResult ArticleSearch(string articleNumber)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<ArticleProduct> article = _articleProductService.ArticleSearch(Convert.ToString(Request.Headers["userCompanyID"]), articleNumber);
                return Ok(article);
            }
            return NotFound();
        }
        /// <summary>
        /// Turns an existing article into a new record in the caller's company. The source must
        /// load with all its details and map to a copy with a non-empty ID; the service then
        /// creates the new record, and only after that are size tables, images and segments copied,
        /// because each copied child needs the new article's _id as its target.
        /// </summary>
        [Authorize]
        [Route("GenerateProductFromArticle")]
        [HttpGet]
        public async Task<IActionResult> GenerateProductFromArticle(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The source lookup and every later file and segment lookup use the query ID
                // together with the caller's company ID.
                ArticleProduct ArticleProductObject = _articleProductService.GetArticleProductByIDAllDetail(id, Convert.ToString(Request.Headers["userCompanyID"]));
                ArticleProduct ArticleProduct = _mapper.Map<ArticleProduct>(ArticleProductObject);
                if (ArticleProduct != null)
                {
                    if (!string.IsNullOrEmpty(ArticleProduct._id))
                    {
                        ArticleProduct objNewArticle = _articleProductService.GenerateProductFromArticleByID(Convert.ToString(Request.Headers["userCompanyID"]), id);
                        // If the service creates nothing with an ID, no files or segments are
                        // copied and its result is still returned with a 200.
                        if (objNewArticle != null && !string.IsNullOrEmpty(objNewArticle._id))
                        {
                            // Article Size Table
                            //---------------------------------------
                            List<FileUpload> SizeTabelList = _fileUploadService.GetAllFileUpload(Convert.ToString(Request.Headers["userCompanyID"]), id, "sizetable");
                            if (SizeTabelList != null && SizeTabelList.Count > 0)
                            {
                                // The storage quota is checked per group against the summed byte
                                // size: three images of 200, 300 and 500 bytes ask for 1000. If
                                // the check fails none of that group is copied, while the other
                                // groups are still checked independently.
                                long Allfilesize = SizeTabelList.Select(x => x.FileSize).Sum();
                                bool Result =  _userPackageFeatureService.CheckDataStorageLimitCount(Convert.ToString(Request.Headers["userCompanyID"]), Allfilesize);
                                if (Result)
                                {
                                    // Awaited, so the size tables finish copying before the images
                                    // start.
                                    await SaveFilesFromArticle(SizeTabelList, objNewArticle._id);
                                }

                            }

                            //Article Image
                            //---------------------------------------
                            List<FileUpload> ArticleImageList = _fileUploadService.GetAllFileUpload(Convert.ToString(Request.Headers["userCompanyID"]), id, "articleimage");
                            if (ArticleImageList != null && ArticleImageList.Count > 0)
                            {
                                long Allfilesize = ArticleImageList.Select(x => x.FileSize).Sum();
                                bool Result =  _userPackageFeatureService.CheckDataStorageLimitCount(Convert.ToString(Request.Headers["userCompanyID"]),Allfilesize );
                                if (Result)
                                {
                                    await SaveFilesFromArticle(ArticleImageList, objNewArticle._id);
                                }
                            }

                            // Article Segment
                            //---------------------------------------
                            List<ArticleProductSegment> SegmentList = _articleProductSegmentService.GetAllArticleProductSegment(id, Convert.ToString(Request.Headers["userCompanyID"]));
                            // Segments come last; SaveArticleSegmentList creates each new segment
                            // and then copies its media and links.
                            if (SegmentList != null && SegmentList.Count > 0)
                            {
                                await SaveArticleSegmentList(SegmentList, objNewArticle._id);
                            }
                        }
                        return Ok(objNewArticle);
                    }
                    return NotFound();
                }
                return NotFound();
            }
            return NotFound();
        }


        /// <summary>
        /// Copies one blob inside the configured container under a new name and returns that name,
        /// or an empty string when fileName is empty or anything throws. The new name is a fresh
        /// GUID plus the source's extension, so "logo.PNG" becomes "&lt;guid&gt;.PNG". The copy
        /// helpers pass a file record's FilePath here and then store the returned name back into
        /// FilePath.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("BlobFileAsynccpoypaste")]
        public async Task<string> BlobFileAsynccpoypaste(string fileName)
        {
            string retval = "";
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Path.GetExtension keeps the leading dot and the original case; a name
                    // without an extension yields a bare GUID.
                    string currentFileExtention = Path.GetExtension(fileName);
                    #region Upload file on Blob storage
                    string Blob_connection_string = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    string Container_name = _configuration.GetValue<string>("BlobStorage:StorageContainerName");

                    // Parse throws on a malformed connection string, and the catch below turns
                    // that into an empty result.
                    CloudStorageAccount CSAcc = CloudStorageAccount.Parse(Blob_connection_string);
                    CloudBlobClient CBC = CSAcc.CreateCloudBlobClient();
                    CloudBlobContainer Container = CBC.GetContainerReference(Container_name);

                    // Set the permissions.
                    BlobContainerPermissions permissions = new BlobContainerPermissions
                    {
                        PublicAccess = BlobContainerPublicAccessType.Blob
                    };

                    string systemFileName = $"{Guid.NewGuid()}{currentFileExtention}";
                    // Sets the container to allow anonymous read access to individual blobs on
                    // every call, before the copy begins.
                    await Container.SetPermissionsAsync(permissions);
                    CloudBlockBlob oldBlob = Container.GetBlockBlobReference(fileName);
                    if (oldBlob != null)
                    {
                        CloudBlockBlob newBlob = Container.GetBlockBlobReference(systemFileName);
                        if (oldBlob.Properties.ContentType != null && oldBlob.Properties.ContentType != "")
                            newBlob.Properties.ContentType = oldBlob.Properties.ContentType;

                        // StartCopyAsync only starts a server-side copy and returns a copy ID; the
                        // new blob may still be copying when this method returns its name.
                        var result = await newBlob.StartCopyAsync(oldBlob);
                        retval = systemFileName;
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Failures are recorded under the section name "BlobFileAsynccpoypaste", with the
                // exception message and, when present, the inner exception's text.
                ErrorLog error = new ErrorLog();
                error.ErrorSection = "BlobFileAsynccpoypaste";
                error.ShortDescription = ex.Message.ToString();
                error.FullDescription = ex.InnerException?.ToString();
                _errorLogService.CreateErrorLog(error);
                retval = "";
            }
            return retval;
        }

        /// <summary>
        /// Copies each file record onto a new target: duplicates its blob, then creates a record
        /// carrying the new blob name, TargetID and fresh audit fields. Returns true after a
        /// non-empty list has been processed; false for a null or empty list or when any step
        /// throws, and records created before a failure remain.
        /// </summary>
        [Authorize]
        [Route("SaveFilesFromArticle")]
        [HttpGet]
        public async Task<bool> SaveFilesFromArticle(ICollection<FileUpload> model, string TargetID)
        {
            bool retval = false;
            try
            {
                if (model != null && model.Count > 0)
                {
                    foreach (var item in model)
                    {
                        // The blob copy runs first so the new record can carry the copied blob's
                        // name in both FileName and FilePath.
                        string fileid = await BlobFileAsynccpoypaste(item.FilePath);
                        if (!string.IsNullOrEmpty(fileid))
                        {
                            item._id = null;
                        }
                        // The passed-in objects are modified in place, so afterwards the caller's
                        // list describes the copies, not the originals. Each record's
                        // UserCompanyID is left as loaded.
                        item.TargetID = TargetID;
                        item.FileName = fileid;
                        item.FilePath  = fileid;
                        item.IsDeleted = false;
                        item.CreatedDate = DateTime.Now;
                        // Audit fields take the caller's company ID from the request header, so
                        // this method has to run inside a request.
                        item.CreatedBy = Convert.ToString(Request.Headers["userCompanyID"]);
                        item.UpdatedDate = DateTime.Now;
                        item.UpdatedBy = Convert.ToString(Request.Headers["userCompanyID"]);
                        FileUpload uploadAttachResult = _fileUploadService.CreateFileUpload(item);
                    }

                    retval = true;
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Copies every segment of a source article onto newArticleId. Each segment is re-created
        /// for the caller's company; its images, uploaded videos and documents are then duplicated
        /// through SaveFilesFromArticle, subject to the storage quota, while its video links and
        /// external links are re-created as plain records without any blob copy.
        /// </summary>
        [Authorize]
        [Route("SaveArticleSegmentList")]
        [HttpGet]
        public async Task<bool> SaveArticleSegmentList(ICollection<ArticleProductSegment> model, string newArticleId)
        {
            bool retval = false;
            try
            {
                if (model != null && model.Count > 0)
                {
                    foreach (var ArticleSegment in model)
                    {
                        // All four lookups run before the segment object is changed, because they
                        // key on the segment's original _id and UserCompanyID, which are
                        // overwritten below.
                        List<FileUpload> ArticleSegmentImageList = _fileUploadService.GetAllFileUpload(ArticleSegment.UserCompanyID, ArticleSegment._id, "articlesegmentimage");
                        List<FileUpload> ArticleSegmentVideoList = _fileUploadService.GetAllFileUpload(ArticleSegment.UserCompanyID, ArticleSegment._id, "articlesegmentvideo");
                        List<FileUpload> ArticleSegmentDocumentList = _fileUploadService.GetAllFileUpload(ArticleSegment.UserCompanyID, ArticleSegment._id, "articlesegmentdocument");
                        List<ExternalLink> ExternalLinkList = _externalLinkService.GetExternalLinkByOldArticleSegmentID(ArticleSegment._id, ArticleSegment.UserCompanyID);
                        // Videos are split by IsYouTubeLink: uploaded files need a blob copy and
                        // count against storage, while link entries are re-created as records
                        // only.
                        var oldSegmentVideo = ArticleSegmentVideoList.Where(x=>!x.IsYouTubeLink).ToList();
                        var oldSegmentVideolinks = ArticleSegmentVideoList.Where(x=>x.IsYouTubeLink).ToList();

                        // This is the same object as the loop item, so the source list is changed
                        // in place and the new segment is created from these overwritten values.
                        ArticleProductSegment ArticleSegmentObject = ArticleSegment;
                        ArticleSegmentObject._id = null;
                        ArticleSegmentObject.ArticleID = newArticleId;
                        ArticleSegmentObject.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                        ArticleSegmentObject.CreatedDate = DateTime.Now;
                        ArticleSegmentObject.CreatedBy = Convert.ToString(Request.Headers["userCompanyID"]);
                        ArticleSegmentObject.UpdatedDate = DateTime.Now;
                        ArticleSegmentObject.UpdatedBy = Convert.ToString(Request.Headers["userCompanyID"]);
                        // The created segment's _id becomes the target of every copied child
                        // below.
                        ArticleProductSegment tempRetval = _articleProductSegmentService.CreateProductSegment(ArticleSegmentObject);

                        if (ArticleSegmentImageList != null && ArticleSegmentImageList.Count > 0)
                        {
                            // Each media group is checked against the storage quota separately, by
                            // its own total size, and skipped as a whole when the check fails.
                            long Allfilesize = ArticleSegmentImageList.Select(x => x.FileSize).Sum();
                            bool Result = _userPackageFeatureService.CheckDataStorageLimitCount(Convert.ToString(Request.Headers["userCompanyID"]), Allfilesize);
                            if (Result)
                            {
                                await SaveFilesFromArticle(ArticleSegmentImageList, tempRetval._id);
                            }
                        }
                        if (oldSegmentVideo != null && oldSegmentVideo.Count > 0)
                        {
                            long Allfilesize = oldSegmentVideo.Select(x => x.FileSize).Sum();
                            bool Result = _userPackageFeatureService.CheckDataStorageLimitCount(Convert.ToString(Request.Headers["userCompanyID"]), Allfilesize);
                            if (Result)
                            {
                                await SaveFilesFromArticle(oldSegmentVideo, tempRetval._id);
                            }
                        }
                        if (ArticleSegmentDocumentList != null && ArticleSegmentDocumentList.Count > 0)
                        {
                            long Allfilesize = ArticleSegmentDocumentList.Select(x => x.FileSize).Sum();
                            bool Result = _userPackageFeatureService.CheckDataStorageLimitCount(Convert.ToString(Request.Headers["userCompanyID"]), Allfilesize);
                            if (Result)
                            {
                                await SaveFilesFromArticle(ArticleSegmentDocumentList, tempRetval._id);
                            }
                        }
                        if (oldSegmentVideolinks != null && oldSegmentVideolinks.Count>0)
                        {
                            // Link-type videos become new records that target the new segment and
                            // belong to the caller's company; no blob is copied and no quota is
                            // checked for them.
                            foreach (var item in oldSegmentVideolinks)
                            {
                                item._id = null;
                                item.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                item.TargetID = tempRetval._id;
                                item.CreatedBy = Convert.ToString(Request.Headers["userCompanyID"]);
                                item.UpdatedBy = Convert.ToString(Request.Headers["userCompanyID"]);
                                item.CreatedDate = DateTime.Now;
                                item.UpdatedDate = DateTime.Now;

                                FileUpload uploadAttachResult = _fileUploadService.CreateFileUpload(item);
                            }
                        }

                        if (ExternalLinkList != null && ExternalLinkList.Count > 0)
                        {
                            // External links hang off a segment through ArticleSegmentID, so that
                            // field is re-pointed rather than a TargetID.
                            foreach (var item in ExternalLinkList)
                            {
                                item._id = null;
                                item.ArticleSegmentID = tempRetval._id;
                                item.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                item.CreatedBy = Convert.ToString(Request.Headers["userCompanyID"]);
                                item.CreatedDate = DateTime.Now;
                                item.UpdatedBy = Convert.ToString(Request.Headers["userCompanyID"]);
                                item.UpdatedDate = DateTime.Now;
                                var ArticleSegmentLink = _externalLinkService.CreateProductExternalLink(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }


        /// <summary>
        /// Asks the service to check the article number for the caller's company and returns its
        /// boolean as is.
        /// </summary>
        [Authorize]
        [Route("CheckArticleNumber")]
        [HttpGet]
        public IActionResult CheckArticleNumber(string articleNumber)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool obj = _articleProductService.CheckArticleNumber(Convert.ToString(Request.Headers["userCompanyID"]), articleNumber);

                return Ok(obj);
            }
            return NotFound();
        }

        /// <summary>
        /// Creates an article from the posted DTO. A company ID already in the body is kept; the
        /// header's value is used only when the body leaves it empty. A null body or a missing
        /// header returns 404.
        /// </summary>
        [Authorize]
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(ArticleProductDto objArticleProduct)
        {
            if (objArticleProduct != null)
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    if (string.IsNullOrEmpty(objArticleProduct.UserCompanyID))
                    {
                        objArticleProduct.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                    }
                    ArticleProduct objNewArticleProduct = _articleProductService.CreateArticleProduct(objArticleProduct);
                    return Ok(objNewArticleProduct);
                }
            }
            return NotFound();
        }
        /// <summary>
        /// Replaces an article from the posted DTO after mapping it to the entity. The route ID
        /// must equal the body's _id and be non-empty; otherwise the response is a 200 with the
        /// "Data is Not Found." message, the same pattern the other single-field updates below
        /// follow.
        /// </summary>
        [Authorize]
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            // The body's _id is read before any null check, so this comparison relies on a body
            // being present.
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objArticle = _mapper.Map<ArticleProduct>(objArticleProduct);

                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleProduct(objArticle);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }

        /// <summary>
        /// Updates only the category fields, passing the DTO to the service without mapping it.
        /// </summary>
        [Authorize]
        [Route("UpdateCatrgory")]
        [HttpPut]
        public IActionResult UpdateCatrgory(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleProductCategory(objArticleProduct);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }

        /// <summary>
        /// Updates only the price fields, with the same ID-match rule as Put and the DTO passed
        /// unmapped.
        /// </summary>
        [Authorize]
        [Route("UpdatePrice")]
        [HttpPut]
        public IActionResult UpdatePrice(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleProductPrice(objArticleProduct);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }
        /// <summary>
        /// Updates only the label, passing the DTO unmapped.
        /// </summary>
        [Authorize]
        [Route("UpdateLabel")]
        [HttpPut]
        public IActionResult UpdateLabel(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleProductLabel(objArticleProduct);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }


        /// <summary>
        /// Updates only the SKU, passing the DTO unmapped.
        /// </summary>
        [Authorize]
        [Route("UpdateSKU")]
        [HttpPut]
        public IActionResult UpdateSKU(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleProductSKU(objArticleProduct);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }
        /// <summary>
        /// Updates the size table from the mapped entity; unlike its sibling updates, this action
        /// is an HTTP POST.
        /// </summary>
        [Authorize]
        [Route("UpdateSizeTable")]
        [HttpPost]
        public IActionResult UpdateSizeTable(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objArticle = _mapper.Map<ArticleProduct>(objArticleProduct);
                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleProductSizeTable(objArticle);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }


        /// <summary>
        /// Updates the distance fields from the mapped entity.
        /// </summary>
        [Authorize]
        [Route("UpdateDistance")]
        [HttpPut]
        public IActionResult UpdateDistance(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objArticle = _mapper.Map<ArticleProduct>(objArticleProduct);

                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleProductDistance(objArticle);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }

        /// <summary>
        /// Updates the article type, passing the DTO unmapped.
        /// </summary>
        [Authorize]
        [Route("UpdateType")]
        [HttpPut]
        public IActionResult UpdateArticleType(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleType(objArticleProduct);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }

        /// <summary>
        /// Replaces the certificates linked to an article with the given ID list for the caller's
        /// company and returns the service's boolean. With a valid ID but no header it falls
        /// through to an empty response model; with an empty ID the model carries the "Data is Not
        /// Found." message.
        /// </summary>
        [Authorize]
        [Route("UpdateCertificate")]
        [HttpPost]
        public IActionResult UpdateArticleCertificate(string id, List<string> CertificateIDList)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {

                    bool obj = _articleProductService.UpdateArticleProductCertificate(id, CertificateIDList, Convert.ToString(Request.Headers["userCompanyID"]));

                    return Ok(obj);
                }
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
            }
            return Ok(objResponseModel);
        }


        /// <summary>
        /// Updates the short description from the mapped entity.
        /// </summary>
        [Authorize]
        [Route("UpdateShortDescription")]
        [HttpPut]
        public IActionResult UpdateShortDescription(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objArticle = _mapper.Map<ArticleProduct>(objArticleProduct);
                ArticleProduct objUpdateArticleProduct = _articleProductService.UpdateArticleProductShortDescription(objArticle);

                return Ok(objUpdateArticleProduct);
            }
            else
            {
                objResponseModel.Message = "Data is Not Found.";
                return Ok(objResponseModel);
            }
        }

        /// <summary>
        /// Sets the display setting named by type to isPublish for one of the caller's articles and
        /// returns the service's boolean. Exposed as a GET.
        /// </summary>
        [Authorize]
        [Route("UpdatePublish")]
        [HttpGet]
        public IActionResult UpdateDisplaySetting(string id, string type, bool isPublish)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool objArticle = _articleProductService.UpdateDisplaySetting(id, Convert.ToString(Request.Headers["userCompanyID"]), type, isPublish);

                return Ok(objArticle);
            }
            return NotFound();
        }
        /// <summary>
        /// Publishes or unpublishes one of the caller's articles and returns the service's boolean.
        /// </summary>
        [Authorize]
        [Route("UpdateArticlePublish")]
        [HttpGet]
        public IActionResult UpdateArticlePublish(string id, bool isPublish)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool objArticle = _articleProductService.UpdateArticlePublish(id, Convert.ToString(Request.Headers["userCompanyID"]), isPublish);

                return Ok(objArticle);
            }
            return NotFound();
        }

        /// <summary>
        /// Asks the service to update an article's scan total for the caller's company and returns
        /// the entity it gives back.
        /// </summary>
        [Route("UpdateTotalScans")]
        [Authorize]
        [HttpPut]
        public IActionResult UpdateArticleTotalScans(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                ArticleProduct objArticle = _articleProductService.UpdateArticleTotalScans(id, Convert.ToString(Request.Headers["userCompanyID"]));

                return Ok(objArticle);
            }
            return NotFound();
        }
        /// <summary>
        /// Deletes one article for the caller's company and returns the service's boolean; an empty
        /// ID or a missing header returns 404.
        /// </summary>
        [Route("Delete")]
        [Authorize]
        [HttpDelete]
        public async Task<IActionResult> Delete(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    bool result = await _articleProductService.DeleteArticleProduct(id, Convert.ToString(Request.Headers["userCompanyID"]));

                    return Ok(result);
                }
            }
            return NotFound();
        }
        /// <summary>
        /// Deletes each listed ID in turn for the caller's company, awaiting each deletion before
        /// starting the next.
        /// </summary>
        [Authorize]
        [Route("MultipleDelete")]
        [HttpDelete]
        public async Task<IActionResult> MultipleDelete(List<string> id)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if ((id != null && id.Count > 0))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    bool Result = false;
                    foreach (var item in id)
                    {
                        // Result is overwritten on every pass, so the response reports only the
                        // last deletion: for IDs a, b, c where a fails and b and c succeed, the
                        // response is true.
                        Result = await _articleProductService.DeleteArticleProduct(item, Convert.ToString(Request.Headers["userCompanyID"]));
                    }

                    return Ok(Result);
                }
            }
            // An empty list and a missing header both end here, with a 200 and the message.
            objResponseModel.Message = "Data is Not Found.";
            return Ok(objResponseModel);
        }

        // for product variation API

        [Authorize]
        [Route("GetArticleAllvariation")]
        [HttpGet]
        public IActionResult GetArticleAllvariation(string id)
        {
            // Returns an article's attribute variations (false passed to the service) with the
            // article's image and, for each value mapping, its own image and its
            // "ArticleQrCodeAttributes" QR code. A missing header or a null model returns 404.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                ProductVariationModel productVariationModel = _articleProductService.GetProductAllvariationList(id, Convert.ToString(Request.Headers["userCompanyID"]), false);
                if (productVariationModel != null)
                {
                    if (!string.IsNullOrEmpty(productVariationModel.articleId))
                    {
                        // The image is the "articleimage" file targeting the model's articleId,
                        // looked up under the model's company.
                        FileUpload FileUploadArticleID = _fileUploadService.GetFileUploadByFileType(productVariationModel.UserCompanyID, productVariationModel.articleId, "articleimage");
                        if (FileUploadArticleID != null)
                        {
                            productVariationModel.ProductImage = FileUploadArticleID.FilePath;
                        }
                    }

                    if (productVariationModel.attributeValueMappingList != null && productVariationModel.attributeValueMappingList.Count > 0)
                    {
                        foreach (var item in productVariationModel.attributeValueMappingList)
                        {
                            // Mappings without an ID keep whatever image path and QR code the
                            // service supplied.
                            if (!string.IsNullOrEmpty(item._id))
                            {
                                FileUpload AttributeValueMappImage = _fileUploadService.GetFileUploadByFileType(item.UserCompanyID, item._id, "attributevaluemappimage");
                                if (AttributeValueMappImage != null)
                                {
                                    item.AttributeImagePath = AttributeValueMappImage.FilePath;
                                }
                                // Article variations look up QR codes with
                                // GetQrCodeResourceByTargetId; the product action uses
                                // GetQrCodeResourceByTargetIdAllnull with
                                // "ProductQrCodeAttributes".
                                QrCodeResource qrCodeResource = _qrCodeResourceService.GetQrCodeResourceByTargetId(item._id, "ArticleQrCodeAttributes", item.UserCompanyID);
                                if (qrCodeResource != null)
                                {
                                    item.QRCode = qrCodeResource.CodeString;
                                }
                            }
                        }
                    }

                    return Ok(productVariationModel);
                }
                return NotFound();
            }
            return NotFound();
        }

        [Authorize]
        [Route("GetProductAllvariation")]
        [HttpGet]
        public IActionResult GetProductAllvariation(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Product counterpart of GetArticleAllvariation: true is passed to the service and
                // product-specific QR resources are used; otherwise the decoration is the same.
                ProductVariationModel productVariationModel = _articleProductService.GetProductAllvariationList(id, Convert.ToString(Request.Headers["userCompanyID"]), true);
                if (productVariationModel != null)
                {
                if (!string.IsNullOrEmpty(productVariationModel.articleId))
                {
                    FileUpload FileUploadArticleID = _fileUploadService.GetFileUploadByFileType( productVariationModel.UserCompanyID, productVariationModel.articleId , "articleimage");
                        if (FileUploadArticleID != null)
                        {
                            productVariationModel.ProductImage = FileUploadArticleID.FilePath;
                        }
                }

                if (productVariationModel.attributeValueMappingList != null && productVariationModel.attributeValueMappingList.Count > 0)
                {
                    foreach (var item in productVariationModel.attributeValueMappingList)
                    {
                        if (!string.IsNullOrEmpty(item._id))
                        {
                            FileUpload AttributeValueMappImage = _fileUploadService.GetFileUploadByFileType(item.UserCompanyID, item._id, "attributevaluemappimage");
                            if (AttributeValueMappImage != null)
                            {
                                item.AttributeImagePath = AttributeValueMappImage.FilePath;
                            }

                            QrCodeResource qrCodeResource = _qrCodeResourceService.GetQrCodeResourceByTargetIdAllnull(item._id, "ProductQrCodeAttributes", item.UserCompanyID);
                            if (qrCodeResource != null)
                            {
                                item.QRCode = qrCodeResource.CodeString;
                            }
                        }
                    }
                }

                return Ok(productVariationModel);
                }
                return NotFound();
            }
            return NotFound();
        }


        /// <summary>
        /// Builds a full detail view of one article for the caller's company: owner flag, QR code,
        /// label logo, segments, size table, certificates, images, attributes with their values,
        /// and value mappings. Any exception during assembly yields an empty DTO with a 200; a
        /// missing header returns 404.
        /// </summary>
        [Authorize]
        [Route("GetArticleAllInformation")]
        [HttpGet]
        public IActionResult GetArticleAllInformation(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                ArticleProductDto articleDetailDto = new ArticleProductDto();
                try
                {
                    ArticleProduct objArticleProduct = _articleProductService.GetArticleProductByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    if (objArticleProduct != null)
                    {
                        if (!string.IsNullOrEmpty(objArticleProduct.ShortDescription))
                        {
                            objArticleProduct.ShortDescription = objArticleProduct.ShortDescription;
                        }
                        if (!string.IsNullOrEmpty(objArticleProduct._id))
                        {
                            ArticleProductDto articleDetailMapp = _mapper.Map<ArticleProductDto>(objArticleProduct);
                            if (articleDetailMapp != null)
                            {
                                //---------------------------this check user Or Guest

                                if (articleDetailMapp.UserCompanyID == Convert.ToString(Request.Headers["userCompanyID"]))
                                {
                                    // isshow is true only when the article's company matches the
                                    // caller's header.
                                    articleDetailMapp.isshow = true;
                                }
                                else
                                {
                                    articleDetailMapp.isshow = false;
                                }

                                // The QR resource type follows IsProduct: "ArticleQrCode" for
                                // articles, "ProductQrCode" for products.
                                if (!articleDetailMapp.IsProduct)
                                {
                                    QrCodeResource qrCodeResource = _qrCodeResourceService.GetQrCodeResourceByTargetId(articleDetailMapp._id, "ArticleQrCode", articleDetailMapp.UserCompanyID);
                                    if (qrCodeResource != null)
                                    {
                                        articleDetailMapp.QrCodePath = qrCodeResource.CodeString;
                                    }
                                }
                                else
                                {
                                    QrCodeResource qrCodeResource = _qrCodeResourceService.GetQrCodeResourceByTargetId(articleDetailMapp._id, "ProductQrCode", articleDetailMapp.UserCompanyID);
                                    if (qrCodeResource != null)
                                    {
                                        articleDetailMapp.QrCodePath = qrCodeResource.CodeString;
                                    }
                                }

                                // Label logos are "label" files whose target is the label's ID,
                                // and the first one found is used.
                                List<FileUpload> Logolabel = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp.LabelID, "label");
                                if (Logolabel.Count > 0)
                                {
                                        articleDetailMapp.LabelDetail.LogoPath = Logolabel[0].FilePath;
                                    

                                }

                                List<ArticleProductSegment> Articlesegment = _articleProductSegmentService.GetAllArticleProductSegment(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                                if (Articlesegment != null && Articlesegment.Count > 0)
                                {
                                    articleDetailMapp.AarticleProductSegment = _mapper.Map<List<ArticleProductSegmentDto>>(Articlesegment);
                                }

                                List<FileUpload> SizeTabelList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "sizetable");
                                if (SizeTabelList != null && SizeTabelList.Count > 0)
                                {
                                    // Each size table path is assigned in turn, so the last one
                                    // returned wins: with files A then B the DTO shows B.
                                    foreach (var item in SizeTabelList)
                                    {
                                        articleDetailMapp.SizeTabel = item.FilePath;
                                    }
                                }

                                // Certificate attachments are file records of type
                                // "ArticleProductCertificate" whose OtherText holds a certificate
                                // ID.
                                List<FileUpload> CertificateImageList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "ArticleProductCertificate");
                                if (CertificateImageList != null && CertificateImageList.Count > 0)
                                {
                                    articleDetailMapp.ArticleCertificate = _mapper.Map<List<FileUploadDto>>(CertificateImageList);
                                    List<Certificate> certificClist = new  List<Certificate>();
                                    foreach (var item in articleDetailMapp.ArticleCertificate)
                                    {
                                        // Attachments without a certificate ID, or whose
                                        // certificate is not found, stay in ArticleCertificate but
                                        // add nothing to CertificateDetail.
                                        if (!string.IsNullOrEmpty(item.OtherText))
                                        {
                                            var cer = _CertificateService.GetCertificateByID(item.OtherText, articleDetailMapp.UserCompanyID);
                                            if(cer != null)
                                            {

                                                // A certificate's logo and document are separate
                                                // file records targeting the certificate's ID, typed
                                                // "certificatelogo" and "certificate".
                                                var logo = _fileUploadService.GetFileUploadByFileType(articleDetailMapp.UserCompanyID, cer._id, "certificatelogo");
                                                if (logo != null)
                                                {
                                                    cer._LogoPath = logo.FilePath;

                                                }
                                                var img = _fileUploadService.GetFileUploadByFileType(articleDetailMapp.UserCompanyID, cer._id, "certificate");
                                                if (img != null)
                                                {
                                                    cer.DocumentPath = img.FilePath;

                                                }

                                                certificClist.Add(cer);
                                            }
                                           
                                        }
                                    }

                                    articleDetailMapp.CertificateDetail = _mapper.Map<List<CertificateDto>>(certificClist);
                                }

                                List<FileUpload> ImageList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "articleimage");
                                if (ImageList != null && ImageList.Count > 0)
                                {
                                    articleDetailMapp.ArticleImage = _mapper.Map<List<FileUploadDto>>(ImageList);
                                }

                                List<ArticleProductAttribute> articleProductAttribute = _articleProductAttributeService.GetAllArticleAttribute(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                                if (articleProductAttribute != null && articleProductAttribute.Count > 0)
                                {
                                    articleDetailMapp.ArticleAttribute = _mapper.Map<List<ArticleProductAttributeDto>>(articleProductAttribute);
                                }
                                // Values are loaded per attribute type after mapping, so each
                                // attribute DTO carries its own value list.
                                if (articleDetailMapp.ArticleAttribute != null && articleDetailMapp.ArticleAttribute.Count > 0)
                                {
                                    foreach (var attributetype in articleDetailMapp.ArticleAttribute)
                                    {
                                        List<AttributeValue> AttributeObject = _attributeValueService.GetAllAttributeValue(attributetype._id, articleDetailMapp.UserCompanyID);
                                        if (AttributeObject != null && AttributeObject.Count > 0)
                                        {
                                            attributetype.ArticleAttributeValue = _mapper.Map<List<AttributeValueDto>>(AttributeObject);
                                        }
                                    }
                                }

                                List<AttributeValueMapping> attributeValueMappingList = _attributeValueMapService.GetAllAttributeValueMapping(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                                if (attributeValueMappingList != null && attributeValueMappingList.Count > 0)
                                {
                                    articleDetailMapp.AttributeValueMappingList = _mapper.Map<List<AttributeValueMappingDto>>(attributeValueMappingList);
                                }
                            }
                            // Assigned only when the article has an ID; otherwise the empty DTO
                            // created at the start is returned.
                            articleDetailDto = articleDetailMapp;
                        }
                    }
                }
                catch (Exception ex)
                {
                    articleDetailDto = new ArticleProductDto();
                }
                return Ok(articleDetailDto);
            }
            return NotFound();
        }
        /// <summary>
        /// Detail view of an article looked up by ID alone, with no header read and no [Authorize]
        /// attribute. It adds the owner's full profile, related items from the same category, the
        /// creator's profile image, and trims segment content according to each segment's display
        /// flags.
        /// </summary>
        [Route("GetArticleAllInformationWithOutUserCompanyId")]
        [HttpGet]
        public IActionResult GetArticleAllInformationWithOutUserCompanyId(string id)
        {
            ArticleProductDto articleDetailDto = new ArticleProductDto();
            try
            {
                ArticleProduct objArticleProduct = _articleProductService.GetArticleProductWithOutUserCompanyId(id);
                if (objArticleProduct != null)
                {
                    if (!string.IsNullOrEmpty(objArticleProduct.ShortDescription))
                    {
                        objArticleProduct.ShortDescription = objArticleProduct.ShortDescription;
                    }
                    if (!string.IsNullOrEmpty(objArticleProduct._id))
                    {
                        ArticleProductDto articleDetailMapp = _mapper.Map<ArticleProductDto>(objArticleProduct);
                        if (articleDetailMapp != null)
                        {
                            if (!string.IsNullOrEmpty(articleDetailMapp.UserCompanyID))
                            {
                                // The owner profile is attached only when the service returns one
                                // with an ID.
                                UserCompanyDto GetUserCompany = _userCompanyService.AppGetFullUserDetailByID(articleDetailMapp.UserCompanyID);
                                if (GetUserCompany != null && !string.IsNullOrEmpty(GetUserCompany._id))
                                {
                                    articleDetailMapp.UserDetail = GetUserCompany;
                                }
                            }

                            if (!string.IsNullOrEmpty(articleDetailMapp.CategoryID))
                            {
                                // Related items are those in the same category with the same
                                // IsProduct value; each gets its first "articleimage", looked up
                                // by ID alone.
                                List<RelatedproductModel> AllProductByCategory = _articleProductService.GetAllArticleProductBycatrgory(articleDetailMapp.CategoryID, articleDetailMapp.IsProduct);
                                if (AllProductByCategory.Count>0 && AllProductByCategory!=null)
                                {
                                    foreach(var item in AllProductByCategory)
                                    {
                                        List<FileUpload> ArticleProductFileUploadByProduct = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(item.RelatedproductID, "articleimage");
                                        if (ArticleProductFileUploadByProduct!=null && ArticleProductFileUploadByProduct.Count>0 )
                                        {
                                            item.RelatedproductImage = ArticleProductFileUploadByProduct[0].FilePath;
                                        }
                                    }
                                    // The article itself is removed after the image lookups, so
                                    // its own image is fetched and then dropped with it.
                                    var a= AllProductByCategory.Where(x=>x.RelatedproductID != articleDetailMapp._id).ToList() ;
                                    if (a!=null && a.Count>0)
                                    {
                                        // Appends to the DTO's existing related list rather than
                                        // replacing it.
                                        articleDetailMapp.Relatedproduct.AddRange(a);

                                    }
                                    
                                }
                            }


                            // The creator's profile image is looked up by CreatedBy without a
                            // company ID, and the first file found becomes productLogoPath.
                            List<FileUpload> UserImageUserUpload = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(articleDetailMapp.CreatedBy, "profileimage");
                            if (UserImageUserUpload.Count > 0 && UserImageUserUpload != null)
                            {
                                articleDetailMapp.productLogoPath = UserImageUserUpload[0].FilePath;
                            }

                            List<FileUpload> Logolabel =  _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp.LabelID, "label");
                            if(Logolabel.Count>0)
                            {
                                articleDetailMapp.LabelDetail.LogoPath = Logolabel[0].FilePath;

                            }
                           

                            List<ArticleProductSegment> Articlesegment = _articleProductSegmentService.GetAllArticleProductSegment(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                            if (Articlesegment != null && Articlesegment.Count > 0)
                            {
                                articleDetailMapp.AarticleProductSegment = _mapper.Map<List<ArticleProductSegmentDto>>(Articlesegment);
                                if (articleDetailMapp.AarticleProductSegment != null && articleDetailMapp.AarticleProductSegment.Count > 0)
                                {
                                    
                                    foreach (var item in articleDetailMapp.AarticleProductSegment)
                                    {
                                        // A description is kept only when it is non-empty and its
                                        // display flag is set; otherwise it is cleared to null.
                                        // Images, videos, documents and web links below are
                                        // likewise loaded only when their own flag is set.
                                        if (!string.IsNullOrEmpty(item.Description) && item.IsArticleSegmentDescriptionDisplay)
                                        {
                                            item.Description = item.Description;
                                        }
                                        else
                                        {
                                            item.Description = null;
                                        }
                                        if (item.IsArticleSegmentImageDisplay)
                                        {
                                            List<FileUpload> getArticleSegmentImage = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, item._id, "articlesegmentimage");
                                            if (getArticleSegmentImage != null && getArticleSegmentImage.Count > 0)
                                            {
                                                item.ArticleSegmentImageList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentImage);
                                            }
                                        }
                                        if (item.IsArticleSegmentVideoDisplay)
                                        {
                                            List<FileUpload> getArticleSegmentVideo = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, item._id, "articlesegmentvideo");
                                            if (getArticleSegmentVideo != null && getArticleSegmentVideo.Count > 0)
                                            {
                                                item.ArticleVideoList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentVideo);
                                            }
                                        }
                                        if (item.IsArticleSegmentDocumentDisplay)
                                        {
                                            List<FileUpload> getArticleSegmentDocument = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, item._id, "articlesegmentdocument");
                                            if (getArticleSegmentDocument != null && getArticleSegmentDocument.Count > 0)
                                            {
                                                item.ArticleDocumentList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentDocument);
                                            }
                                        }
                                        if (item.IsArticleSegmentWebLinkDisplay)
                                        {
                                            List<ExternalLink> getArticleSegmentWebLink = _externalLinkService.GetExternalLinkByOldArticleSegmentID(item._id, articleDetailMapp.UserCompanyID);
                                            if (getArticleSegmentWebLink != null && getArticleSegmentWebLink.Count > 0)
                                            {
                                                item.ArticleExternalLinkList = _mapper.Map<List<ExternalLinkDto>>(getArticleSegmentWebLink);
                                            }
                                        }
                                    }
                                }
                            }

                            List<FileUpload> SizeTabelList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "sizetable");
                            if (SizeTabelList != null && SizeTabelList.Count > 0)
                            {
                                foreach (var item in SizeTabelList)
                                {
                                    articleDetailMapp.SizeTabel = item.FilePath;
                                }
                            }

                            List<FileUpload> CertificateImageList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "ArticleProductCertificate");
                            if (CertificateImageList != null && CertificateImageList.Count > 0)
                            {
                                articleDetailMapp.ArticleCertificate = _mapper.Map<List<FileUploadDto>>(CertificateImageList);
                                List<Certificate> certificClist = new List<Certificate>();
                                foreach (var item in articleDetailMapp.ArticleCertificate)
                                {
                                    if (!string.IsNullOrEmpty(item.OtherText))
                                    {
                                        var cer = _CertificateService.GetCertificateByID(item.OtherText, articleDetailMapp.UserCompanyID);
                                        if (cer != null)
                                        {

                                            // Certificate logos and documents here are looked up
                                            // by certificate ID alone, and the first match of each
                                            // is used.
                                            var logo = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(cer._id, "certificatelogo");
                                            if (logo != null && logo.Count > 0)
                                            {
                                                cer._LogoPath = logo[0].FilePath;

                                            }
                                            var img = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(cer._id, "certificate");
                                            if (img != null && img.Count > 0)
                                            {
                                                cer.DocumentPath = img[0].FilePath;
                                            }

                                            certificClist.Add(cer);
                                        }

                                    }
                                }
                                articleDetailMapp.CertificateDetail = _mapper.Map<List<CertificateDto>>(certificClist);
                            }

                            // Article images here are looked up by article ID alone, unlike the
                            // header-based detail view.
                            List<FileUpload> ImageList = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(articleDetailMapp._id, "articleimage");
                            if (ImageList != null && ImageList.Count > 0)
                            {
                                articleDetailMapp.ArticleImage = _mapper.Map<List<FileUploadDto>>(ImageList);
                            }

                            List<ArticleProductAttribute> articleProductAttribute = _articleProductAttributeService.GetAllArticleAttribute(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                            if (articleProductAttribute != null && articleProductAttribute.Count > 0)
                            {
                                articleDetailMapp.ArticleAttribute = _mapper.Map<List<ArticleProductAttributeDto>>(articleProductAttribute);
                            }
                            if (articleDetailMapp.ArticleAttribute != null && articleDetailMapp.ArticleAttribute.Count > 0)
                            {
                                foreach (var attributetype in articleDetailMapp.ArticleAttribute)
                                {
                                    List<AttributeValue> AttributeObject = _attributeValueService.GetAllAttributeValue(attributetype._id, articleDetailMapp.UserCompanyID);
                                    if (AttributeObject != null && AttributeObject.Count > 0)
                                    {
                                        attributetype.ArticleAttributeValue = _mapper.Map<List<AttributeValueDto>>(AttributeObject);
                                    }
                                }

                            }

                            List<AttributeValueMapping> attributeValueMappingList = _attributeValueMapService.GetAllAttributeValueMapping(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                            if (attributeValueMappingList != null && attributeValueMappingList.Count > 0)
                            {
                                List<AttributeValueMappingDto> attributeValueMappingDtoList = _mapper.Map<List<AttributeValueMappingDto>>(attributeValueMappingList);
                                if (attributeValueMappingDtoList != null && attributeValueMappingDtoList.Count > 0)
                                {
                                    foreach (var attributeValueMappingDto in attributeValueMappingDtoList)
                                    {
                                        // Each value mapping's image is the first
                                        // "AttributeValueMappImage" file targeting the mapping's
                                        // ID.
                                        List<FileUpload> FileUploadAttribute = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(attributeValueMappingDto._id, "AttributeValueMappImage");
                                        if (FileUploadAttribute != null && FileUploadAttribute.Count > 0)
                                        {
                                            attributeValueMappingDto.AttributeImagePath = FileUploadAttribute[0].FilePath;
                                        }
                                    }
                                    // The mapped list is assigned only after its images have been
                                    // filled in.
                                    articleDetailMapp.AttributeValueMappingList = attributeValueMappingDtoList;
                                }
                            }
                        }
                        articleDetailDto = articleDetailMapp;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception produces an empty DTO with a 200.
                articleDetailDto = new ArticleProductDto();
            }

            return Ok(articleDetailDto);
        }

        /// <summary>
        /// Returns a light article view for chat: the entity plus its images. TargetType is
        /// compared lower-cased against "articlechat" and "productchat"; any other value gives an
        /// empty DTO, and a null TargetType throws inside the try and also ends as an empty DTO.
        /// </summary>
        [Authorize]
        [Route("GetArticlebychat")]
        [HttpGet]
        public IActionResult GetArticlebychat(string id, string TargetType)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                ArticleProductDto articleDetailDto = new ArticleProductDto();
                try
                {
                    if(TargetType.ToLower() == "articlechat" || TargetType.ToLower() == "productchat")
                    {
                        ArticleProduct objArticleProduct = _articleProductService.GetArticleProductByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                        if (objArticleProduct != null && !string.IsNullOrEmpty(objArticleProduct._id))
                        {
                            ArticleProductDto articleDetailMapp = _mapper.Map<ArticleProductDto>(objArticleProduct);
                            if (articleDetailMapp != null)
                            { 
                            List<FileUpload> ImageList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "articleimage");
                            if (ImageList != null && ImageList.Count > 0)
                            {
                                articleDetailMapp.ArticleImage = _mapper.Map<List<FileUploadDto>>(ImageList);
                            }
                        }
                            articleDetailDto = articleDetailMapp;
                        }

                    }

                }
                catch (Exception ex)
                {
                    articleDetailDto = new ArticleProductDto();
                }
                return Ok(articleDetailDto);
            }
            return NotFound();
        }

        /// <summary>
        /// Removes an article SKU through the service for the caller's company and returns its
        /// result; exposed as a GET.
        /// </summary>
        [Authorize]
        [Route("DeleteArticleProductSKU")]
        [HttpGet]
        public IActionResult DeleteArticleProductSKU(string Id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {

                var result = _articleProductService.DeleteArticleProductSKU(Id, Convert.ToString(Request.Headers["userCompanyID"]));

                return Ok(result);
            }
            return NotFound();
        }



        /// <summary>
        /// Maps a column name to its 1-based Excel column by its position in properties, compared
        /// case-insensitively with invariant culture: with the import's array, "article_name" gives
        /// 2 and "Sell_Price" gives 7. A name not in the array returns 0, and a null argument
        /// throws ArgumentNullException.
        /// </summary>
        protected virtual int GetColumnIndex(string[] properties, string columnName)
        {
            if (properties == null)
                throw new ArgumentNullException("properties");

            if (columnName == null)
                throw new ArgumentNullException("columnName");

            // Linear scan; the first matching entry wins if a name appears twice.
            for (int i = 0; i < properties.Length; i++)
                if (properties[i].Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return i + 1; //excel indexes start from 1
            return 0;
        }

        #region mobile API's


        /// <summary>
        /// Mobile list of the caller's articles, each with its first "articleimage" as ArticlePics.
        /// An empty or null result returns 404, not an empty list.
        /// </summary>
        [Authorize]
        [Route("AppArticleProduct")]
        [HttpGet]
        public IActionResult AppArticleProduct()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<ArticleProduct> articleProductList = _articleProductService.AppGetAllArticleProduct(Convert.ToString(Request.Headers["userCompanyID"]));

                if (articleProductList != null && articleProductList.Count > 0)
                {
                    foreach (var item in articleProductList)
                    {
                        FileUpload articleUploadFile = _fileUploadService.GetFileUploadByFileType(item.UserCompanyID, item._id, "articleimage");
                        if (articleUploadFile != null)
                        {
                            item.ArticlePics = articleUploadFile.FilePath;
                        }
                    }

                    return Ok(articleProductList);
                }
            }
            return NotFound();
        }


        /// <summary>
        /// Mobile view of the caller's articles in one category, each expanded into a full DTO:
        /// size table, the caller's alarm reminders, images, segments with all their media and
        /// links regardless of display flags, attributes with values, and value mappings. A missing
        /// header returns 404.
        /// </summary>
        [Authorize]
        [Route("AppByCategoryId")]
        [HttpGet]
        public IActionResult AppByCategoryID(string categoryId)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<ArticleProductDto> articleProductList = new List<ArticleProductDto>();
                try
                {
                    List<ArticleProduct> AllProductByCategory = _articleProductService.AppGetAllArticleProductByCategoryID(categoryId, Convert.ToString(Request.Headers["userCompanyID"]));
                    if (AllProductByCategory != null && AllProductByCategory.Count > 0)
                    {
                       List <ArticleProductDto> addList =  _mapper.Map<List<ArticleProductDto>>(AllProductByCategory);
                        if (addList != null && addList.Count > 0)
                        {
                            foreach (ArticleProductDto articleProduct in addList)
                            {
                                // Size table: the last returned path wins, as in the other detail
                                // views.
                                List<FileUpload> SizeTabelList = _fileUploadService.GetAllFileUpload(articleProduct.UserCompanyID, articleProduct._id, "sizetable");
                                if (SizeTabelList != null && SizeTabelList.Count > 0)
                                {
                                    foreach (var item in SizeTabelList)
                                    {
                                        articleProduct.SizeTabel = item.FilePath;
                                    }
                                }

                                // Reminders are filtered by the caller's company from the header,
                                // not by the article's owner.
                                List<AlarmReminder> alarmReminderList = _alarmReminderService.GetAllAlarmByTargetId(articleProduct._id, Convert.ToString(Request.Headers["userCompanyID"]));
                                if (alarmReminderList != null && alarmReminderList.Count > 0)
                                {
                                    articleProduct.alarmReminderList = _mapper.Map<List<AlarmReminderDto>>(alarmReminderList);
                                }

                                List<FileUpload> ImageList = _fileUploadService.GetAllFileUpload(articleProduct.UserCompanyID, articleProduct._id, "articleimage");
                                if (ImageList != null && ImageList.Count > 0)
                                {
                                    articleProduct.ArticleImage = _mapper.Map<List<FileUploadDto>>(ImageList);
                                }

                                List<ArticleProductSegment> Articlesegment = _articleProductSegmentService.GetAllArticleProductSegment(articleProduct._id, Convert.ToString(Request.Headers["userCompanyID"]));
                                if (Articlesegment != null && Articlesegment.Count > 0)
                                {
                                    List<ArticleProductSegmentDto> Listsegment = _mapper.Map<List<ArticleProductSegmentDto>>(Articlesegment);
                                    // Appends to the segment list the mapper produced instead of
                                    // replacing it.
                                    articleProduct.AarticleProductSegment.AddRange(Listsegment);
                                    if (articleProduct.AarticleProductSegment != null && articleProduct.AarticleProductSegment.Count > 0)
                                    {
                                        foreach (var item in articleProduct.AarticleProductSegment)
                                        {
                                            List<FileUpload> getArticleSegmentImage = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentimage");

                                            if (getArticleSegmentImage != null && getArticleSegmentImage.Count > 0)
                                            {
                                                item.ArticleSegmentImageList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentImage);
                                            }

                                            List<FileUpload> getArticleSegmentVideo = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentvideo");

                                            if (getArticleSegmentVideo != null && getArticleSegmentVideo.Count > 0)
                                            {
                                                item.ArticleVideoList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentVideo);
                                            }

                                            List<FileUpload> getArticleSegmentDocument = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentdocument");

                                            if (getArticleSegmentDocument != null && getArticleSegmentDocument.Count > 0)
                                            {
                                                item.ArticleDocumentList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentDocument);
                                            }

                                            List<ExternalLink> getArticleSegmentWebLink = _externalLinkService.GetExternalLinkByOldArticleSegmentID(item._id, item.UserCompanyID);

                                            if (getArticleSegmentWebLink != null && getArticleSegmentWebLink.Count > 0)
                                            {
                                                item.ArticleExternalLinkList = _mapper.Map<List<ExternalLinkDto>>(getArticleSegmentWebLink);
                                            }
                                        }
                                       
                                    }
                                }

                                List<ArticleProductAttribute> articleProductAttribute = _articleProductAttributeService.GetAllArticleAttribute(articleProduct._id, articleProduct.UserCompanyID);
                                if (articleProductAttribute != null && articleProductAttribute.Count > 0)
                                {
                                    articleProduct.ArticleAttribute = _mapper.Map<List<ArticleProductAttributeDto>>(articleProductAttribute);
                                }

                                if (articleProduct.ArticleAttribute != null && articleProduct.ArticleAttribute.Count > 0)
                                {
                                    foreach (var attributetype in articleProduct.ArticleAttribute)
                                    {
                                        List<AttributeValue> AttributeObject = _attributeValueService.GetAllAttributeValue(attributetype._id, articleProduct.UserCompanyID);
                                        if (AttributeObject != null && AttributeObject.Count > 0)
                                        {
                                            attributetype.ArticleAttributeValue = _mapper.Map<List<AttributeValueDto>>(AttributeObject);
                                        }
                                    }
                                }

                                List<AttributeValueMapping> attributeValueMappingList = _attributeValueMapService.GetAllAttributeValueMapping(articleProduct._id, articleProduct.UserCompanyID);
                                if (attributeValueMappingList != null && attributeValueMappingList.Count > 0)
                                {
                                    articleProduct.AttributeValueMappingList = _mapper.Map<List<AttributeValueMappingDto>>(attributeValueMappingList);
                                }
                                if (articleProduct != null)
                                {
                                    articleProductList.Add(articleProduct);
                                }
                            }
                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on any one article discards every entry built so far and returns
                    // an empty list.
                    articleProductList = new List<ArticleProductDto>();
                }

                return Ok(articleProductList);
            }
            return NotFound();
        }


        /// <summary>
        /// Mobile search over the caller's articles by text, category IDs and a date filter, adding
        /// each hit's first image. A missing header or no hits returns an empty list with a 200.
        /// </summary>
        [Authorize]
        [Route("AppMyStuffSearchAndFilter")]
        [HttpPost]
        public IActionResult AppMyStuffSearchAndFilterList(string searchString,List<string> categoryIds ,string byDate)
        {
            List<ArticleProduct> articleProductList = new List<ArticleProduct>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<ArticleProduct> SearchFilterList = _articleProductService.AppMyStuffSearchAndFilterList(categoryIds, searchString, byDate, Convert.ToString(Request.Headers["userCompanyID"]));
                if (SearchFilterList != null && SearchFilterList.Count > 0)
                {
                    foreach (var item in SearchFilterList)
                    {
                        // Images are looked up with the header's company ID rather than each
                        // article's UserCompanyID.
                        FileUpload articleUploadFile = _fileUploadService.GetFileUploadByFileType(Convert.ToString(Request.Headers["userCompanyID"]), item._id, "articleimage");
                        if (articleUploadFile != null)
                        {
                            item.ArticlePics = articleUploadFile.FilePath;
                        }
                    }
                    articleProductList.AddRange(SearchFilterList);
                }
                else
                {
                    articleProductList = new List<ArticleProduct>();
                }
            }
            else
            {
                articleProductList = new List<ArticleProduct>();
            }

            return Ok(articleProductList);
        }
        /// <summary>
        /// Mobile detail view of one of the caller's articles: related items, segments with all
        /// media and links, size table, the caller's alarms, images, certificates, attributes and
        /// value mappings. A missing header or any exception returns an empty DTO with a 200.
        /// </summary>
        [Authorize]
        [Route("AppById")]
        [HttpGet]
        public IActionResult AppGetByID(string id)
        {
            ArticleProductDto articleDetailDto = new ArticleProductDto();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                try
                {
                    ArticleProduct objArticleProduct = _articleProductService.AppGetArticleProductByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    if (objArticleProduct != null && !string.IsNullOrEmpty(objArticleProduct._id))
                    {
                        ArticleProductDto articleDetailMapp = _mapper.Map<ArticleProductDto>(objArticleProduct);
                        if (articleDetailMapp != null)
                        {
                            // Related items share the category and IsProduct value; each gets its
                            // first image, and the article itself is filtered out afterwards.
                            if (!string.IsNullOrEmpty(articleDetailMapp.CategoryID))
                            {
                                List<RelatedproductModel> AllProductByCategory = _articleProductService.GetAllArticleProductBycatrgory(articleDetailMapp.CategoryID, articleDetailMapp.IsProduct);
                                if (AllProductByCategory.Count > 0 && AllProductByCategory != null)
                                {
                                    foreach (var item in AllProductByCategory)
                                    {
                                        List<FileUpload> ArticleProductFileUploadByProduct = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(item.RelatedproductID, "articleimage");
                                        if (ArticleProductFileUploadByProduct != null && ArticleProductFileUploadByProduct.Count > 0)
                                        {
                                            item.RelatedproductImage = ArticleProductFileUploadByProduct[0].FilePath;
                                        }
                                    }
                                    var a = AllProductByCategory.Where(x => x.RelatedproductID != articleDetailMapp._id).ToList();
                                    if (a != null && a.Count > 0)
                                    {
                                        articleDetailMapp.Relatedproduct.AddRange(a);

                                    }
                                }
                            }

                            // Segments are fetched with the header's company ID, while their media
                            // are then looked up under each segment's own UserCompanyID.
                            List<ArticleProductSegment> Articlesegment = _articleProductSegmentService.GetAllArticleProductSegment(articleDetailMapp._id, Convert.ToString(Request.Headers["userCompanyID"]));
                            if (Articlesegment != null && Articlesegment.Count > 0)
                            {
                                articleDetailMapp.AarticleProductSegment = _mapper.Map<List<ArticleProductSegmentDto>>(Articlesegment);
                                if (articleDetailMapp.AarticleProductSegment != null && articleDetailMapp.AarticleProductSegment.Count > 0)
                                {
                                    foreach (var item in articleDetailMapp.AarticleProductSegment)
                                    {
                                        List<FileUpload> getArticleSegmentImage = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentimage");

                                        if (getArticleSegmentImage != null && getArticleSegmentImage.Count > 0)
                                        {
                                            item.ArticleSegmentImageList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentImage);
                                        }

                                        List<FileUpload> getArticleSegmentVideo = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentvideo");

                                        if (getArticleSegmentVideo != null && getArticleSegmentVideo.Count > 0)
                                        {
                                            item.ArticleVideoList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentVideo);
                                        }

                                        List<FileUpload> getArticleSegmentDocument = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentdocument");

                                        if (getArticleSegmentDocument != null && getArticleSegmentDocument.Count > 0)
                                        {
                                            item.ArticleDocumentList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentDocument);
                                        }

                                        List<ExternalLink> getArticleSegmentWebLink = _externalLinkService.GetExternalLinkByOldArticleSegmentID(item._id, item.UserCompanyID);

                                        if (getArticleSegmentWebLink != null && getArticleSegmentWebLink.Count > 0)
                                        {
                                            item.ArticleExternalLinkList = _mapper.Map<List<ExternalLinkDto>>(getArticleSegmentWebLink);
                                        }
                                    }
                                }
                                
                            }

                            List<FileUpload> SizeTabelList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "sizetable");
                            if (SizeTabelList != null && SizeTabelList.Count > 0)
                            {
                                foreach (var item in SizeTabelList)
                                {
                                    articleDetailMapp.SizeTabel = item.FilePath;
                                }
                            }

                            // Reminders are those of the caller's company for this article.
                            List<AlarmReminder> alarmReminderList = _alarmReminderService.GetAllAlarmByTargetId(articleDetailMapp._id, Convert.ToString(Request.Headers["userCompanyID"]));
                            if (alarmReminderList != null && alarmReminderList.Count > 0)
                            {
                                articleDetailMapp.alarmReminderList = _mapper.Map<List<AlarmReminderDto>>(alarmReminderList);
                            }

                            List<FileUpload> ImageList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "articleimage");
                            if (ImageList != null && ImageList.Count > 0)
                            {
                                articleDetailMapp.ArticleImage = _mapper.Map<List<FileUploadDto>>(ImageList);
                            }

                            List<FileUpload> CertificateImageList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "ArticleProductCertificate");
                            if (CertificateImageList != null && CertificateImageList.Count > 0)
                            {
                                articleDetailMapp.ArticleCertificate = _mapper.Map<List<FileUploadDto>>(CertificateImageList);
                                List<Certificate> certificClist = new List<Certificate>();
                                foreach (var item in articleDetailMapp.ArticleCertificate)
                                {
                                    if (!string.IsNullOrEmpty(item.OtherText))
                                    {
                                        var cer = _CertificateService.GetCertificateByID(item.OtherText, articleDetailMapp.UserCompanyID);
                                        if (cer != null)
                                        {

                                            var logo = _fileUploadService.GetFileUploadByFileType(articleDetailMapp.UserCompanyID, cer._id, "certificatelogo");
                                            if (logo != null)
                                            {
                                                cer._LogoPath = logo.FilePath;

                                            }
                                            var img = _fileUploadService.GetFileUploadByFileType(articleDetailMapp.UserCompanyID, cer._id, "certificate");
                                            if (img != null)
                                            {
                                                cer.DocumentPath = img.FilePath;

                                            }

                                            certificClist.Add(cer);
                                        }

                                    }
                                }

                                articleDetailMapp.CertificateDetail = _mapper.Map<List<CertificateDto>>(certificClist);
                            }

                            List<ArticleProductAttribute> articleProductAttribute = _articleProductAttributeService.GetAllArticleAttribute(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                            if (articleProductAttribute != null && articleProductAttribute.Count > 0)
                            {
                                articleDetailMapp.ArticleAttribute = _mapper.Map<List<ArticleProductAttributeDto>>(articleProductAttribute);
                            }

                            if (articleDetailMapp.ArticleAttribute != null && articleDetailMapp.ArticleAttribute.Count > 0)
                            {
                                foreach (var attributetype in articleDetailMapp.ArticleAttribute)
                                {
                                    List<AttributeValue> AttributeObject = _attributeValueService.GetAllAttributeValue(attributetype._id, articleDetailMapp.UserCompanyID);
                                    if (AttributeObject != null && AttributeObject.Count > 0)
                                    {
                                        attributetype.ArticleAttributeValue = _mapper.Map<List<AttributeValueDto>>(AttributeObject);
                                    }
                                }
                            }

                            List<AttributeValueMapping> attributeValueMappingList = _attributeValueMapService.GetAllAttributeValueMapping(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                            if (attributeValueMappingList != null && attributeValueMappingList.Count > 0)
                            {
                                articleDetailMapp.AttributeValueMappingList = _mapper.Map<List<AttributeValueMappingDto>>(attributeValueMappingList);
                            }
                            articleDetailDto = articleDetailMapp;
                        }
                    }
                }
                catch (Exception ex)
                {
                    articleDetailDto = new ArticleProductDto();
                }
            }
            else
            {
                articleDetailDto = new ArticleProductDto();
            }

            return Ok(articleDetailDto);
        }


        /// <summary>
        /// Mobile create: passes the DTO straight to the service with no header or null check here
        /// and returns whatever the service creates.
        /// </summary>
        [Authorize]
        [Route("AppCreate")]
        [HttpPost]
        public IActionResult AppPost(ArticleProductDto objArticleProduct)
        {
            ArticleProduct objArticleProductDto = _articleProductService.AppCreateArticleProduct(objArticleProduct);
            return Ok(objArticleProductDto);
        }

        /// <summary>
        /// Mobile update: an ID mismatch and a null service result both return an empty
        /// ArticleProduct with a 200.
        /// </summary>
        [Authorize]
        [Route("AppUpdate")]
        [HttpPut]
        public IActionResult AppPut(string id, ArticleProductDto objArticleProduct)
        {
            ArticleProduct objArticleProductDto = new ArticleProduct();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objUpdateArticleProductObj = _articleProductService.AppUpdateArticleProduct(objArticleProduct);
                if (objUpdateArticleProductObj != null)
                {
                    objArticleProductDto = objUpdateArticleProductObj;
                }
            }
            else
            {
                objArticleProductDto = new ArticleProduct();
            }
            return Ok(objArticleProductDto);
        }



        /// <summary>
        /// Mobile wish list for the caller, each item with its first article image; a missing
        /// header returns an empty list.
        /// </summary>
        [Authorize]
        [Route("AppGetAllWishList")]
        [HttpGet]
        public IActionResult AppGetAllWishList()
        {
            List<ArticleProduct> articleProductList = new List<ArticleProduct>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<ArticleProduct> WishList = _articleProductService.AppGetAllProductWishList(Convert.ToString(Request.Headers["userCompanyID"]));

                if (WishList != null && WishList.Count > 0)
                {
                    foreach (var item in WishList)
                    {
                        FileUpload articleUploadFile = _fileUploadService.GetFileUploadByFileType(Convert.ToString(Request.Headers["userCompanyID"]), item._id, "articleimage");
                        if (articleUploadFile != null)
                        {
                            item.ArticlePics = articleUploadFile.FilePath;
                        }
                    }
                    articleProductList.AddRange(WishList);
                }
                else
                {
                    articleProductList = new List<ArticleProduct>();
                }
            }

            return Ok(articleProductList);
        }


        //delete article product
        [Authorize]
        [Route("AppDelete")]
        [HttpDelete]
        public async Task<IActionResult> AppDelete(string id)
        {
            // Mobile delete reports through a ResponseModel with ResponseType "Success" or "Error"
            // instead of a bare boolean; an empty ID and a missing header share the "Please insert
            // Data" message.
            ResponseModel objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                bool result = await _articleProductService.AppDeleteArticleProduct(id, Convert.ToString(Request.Headers["userCompanyID"]));

                if (result)
                {
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "Article Product is Deleted Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Article Product is not Deleted.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert Data";
            }

            return Ok(objResponseModel);
        }


        /// <summary>
        /// Passes the ID and DTO to the notification update. Unlike the other updates, the route ID
        /// is not compared with the body's _id; an empty ID or a null result returns an empty
        /// ArticleProduct.
        /// </summary>
        [Authorize]
        [Route("AppNotificationFireUpdate")]
        [HttpPut]
        public IActionResult AppNotificationFireUpdate(string id, ArticleProductDto objArticleProduct)
        {
            ArticleProduct objArticleProductDto = new ArticleProduct();
            if (!string.IsNullOrEmpty(id))
            {
                ArticleProduct objUpdateArticleProductObj = _articleProductService.AppNotificationFireUpdate(id, objArticleProduct);
                if (objUpdateArticleProductObj != null)
                {
                    objArticleProductDto = objUpdateArticleProductObj;
                }
            }
            else
            {
                objArticleProductDto = new ArticleProduct();
            }

            return Ok(objArticleProductDto);
        }



        /// <summary>
        /// Mobile wallet search for the caller within a category, narrowed by sub-category IDs and
        /// text. Returns the service's model, or an empty one when the header is missing or the
        /// service returns null.
        /// </summary>
        [Authorize]
        [Route("AppWalletSearch")]
        [HttpPost]
        public IActionResult AppWalletSearch(string categoryId, string searchString, List<string> SubCategoryIds)
        {
            CategoryArticleProductModel articleProductList = new CategoryArticleProductModel();

            if (Request.Headers["userCompanyID"].Count > 0)
            {
                CategoryArticleProductModel AllProductByCategory = _articleProductService.AppWalletSearchListNew(categoryId, searchString, SubCategoryIds, Convert.ToString(Request.Headers["userCompanyID"]));
                if (AllProductByCategory != null)
                {
                    articleProductList = AllProductByCategory;
                }
            }
            else
            {
                articleProductList = new CategoryArticleProductModel();
            }

            return Ok(articleProductList);
        }




        /// <summary>
        /// Deletes the caller's articles in a category through the service and reports the outcome
        /// as a ResponseModel; an empty category ID or a missing header gets an error message.
        /// </summary>
        [Authorize]
        [Route("AppWalletDeleteByCategoryId")]
        [HttpDelete]
        public async Task<IActionResult> AppWalletDeleteByCategoryID(string categoryId)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(categoryId) && Request.Headers["userCompanyID"].Count > 0)
            {
                bool result = await _articleProductService.AppDeleteArticleProductByCategoryId(categoryId, Convert.ToString(Request.Headers["userCompanyID"]));

                if (result)
                {
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "Article Product is Deleted Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Article Product is not Deleted.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert all fields";
            }

            return Ok(objResponseModel);
        }

        /// <summary>
        /// Mobile detail view by ID alone, with no header read. It adds related items, segments
        /// with all media and links, size table, owner profile, alarms, the creator's image,
        /// images, certificates, attributes and value mappings. Segment file extensions are
        /// lower-cased before mapping, so "MP4" reaches the client as "mp4". Any exception returns
        /// an empty DTO.
        /// </summary>
        [Authorize]
        [Route("AppGetByIdWithOutUserId")]
        [HttpGet]
        public IActionResult AppArticleProductGetByID(string id)
        {
            ArticleProductDto articleDetailDto = new ArticleProductDto();
            try
            {
                ArticleProduct objArticleProduct = _articleProductService.AppGetArticleProductDetailByIDWithOutUseCompanyID(id);
                if (objArticleProduct != null && !string.IsNullOrEmpty(objArticleProduct._id))
                {
                    ArticleProductDto articleDetailMapp = _mapper.Map<ArticleProductDto>(objArticleProduct);
                    if (articleDetailMapp != null)
                    {

                        if (!string.IsNullOrEmpty(articleDetailMapp.CategoryID))
                        {
                            List<RelatedproductModel> AllProductByCategory = _articleProductService.GetAllArticleProductBycatrgory(articleDetailMapp.CategoryID, articleDetailMapp.IsProduct);
                            if (AllProductByCategory.Count > 0 && AllProductByCategory != null)
                            {
                                foreach (var item in AllProductByCategory)
                                {
                                    List<FileUpload> ArticleProductFileUploadByProduct = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(item.RelatedproductID, "articleimage");
                                    if (ArticleProductFileUploadByProduct != null && ArticleProductFileUploadByProduct.Count > 0)
                                    {
                                        item.RelatedproductImage = ArticleProductFileUploadByProduct[0].FilePath;
                                    }
                                }
                                var a = AllProductByCategory.Where(x => x.RelatedproductID != articleDetailMapp._id).ToList();
                                if (a != null && a.Count > 0)
                                {
                                    articleDetailMapp.Relatedproduct.AddRange(a);

                                }
                            }
                        }
                        List<ArticleProductSegment> Articlesegment = _articleProductSegmentService.GetAllArticleProductSegment(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                        if (Articlesegment != null && Articlesegment.Count > 0)
                        {
                            articleDetailMapp.AarticleProductSegment = _mapper.Map<List<ArticleProductSegmentDto>>(Articlesegment);
                            if (articleDetailMapp.AarticleProductSegment != null && articleDetailMapp.AarticleProductSegment.Count > 0)
                            {
                                foreach (var item in articleDetailMapp.AarticleProductSegment)
                                {
                                    List<FileUpload> getArticleSegmentImage = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentimage");

                                    if (getArticleSegmentImage != null && getArticleSegmentImage.Count > 0)
                                    {
                                        // Lower-casing is applied to the loaded entities just
                                        // before mapping; nothing here writes them back.
                                        foreach (var fileupload in getArticleSegmentImage)
                                        {
                                            if (!string.IsNullOrEmpty(fileupload.FileExtension))
                                            {
                                                fileupload.FileExtension = fileupload.FileExtension.ToLower();
                                            }
                                        }
                                        item.ArticleSegmentImageList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentImage);
                                    }

                                    List<FileUpload> getArticleSegmentVideo = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentvideo");

                                    if (getArticleSegmentVideo != null && getArticleSegmentVideo.Count > 0)
                                    {
                                        foreach (var fileupload in getArticleSegmentVideo)
                                        {
                                            if (!string.IsNullOrEmpty(fileupload.FileExtension))
                                            {
                                                fileupload.FileExtension = fileupload.FileExtension.ToLower();
                                            }
                                        }
                                        item.ArticleVideoList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentVideo);
                                    }

                                    List<FileUpload> getArticleSegmentDocument = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "articlesegmentdocument");

                                    if (getArticleSegmentDocument != null && getArticleSegmentDocument.Count > 0)
                                    {
                                        foreach (var fileupload in getArticleSegmentDocument)
                                        {
                                            if (!string.IsNullOrEmpty(fileupload.FileExtension))
                                            {
                                                fileupload.FileExtension = fileupload.FileExtension.ToLower();
                                            }
                                        }
                                        item.ArticleDocumentList = _mapper.Map<List<FileUploadDto>>(getArticleSegmentDocument);
                                    }

                                    List<ExternalLink> getArticleSegmentWebLink = _externalLinkService.GetExternalLinkByOldArticleSegmentID(item._id, item.UserCompanyID);

                                    if (getArticleSegmentWebLink != null && getArticleSegmentWebLink.Count > 0)
                                    {
                                        item.ArticleExternalLinkList = _mapper.Map<List<ExternalLinkDto>>(getArticleSegmentWebLink);
                                    }

                                }
                            }


                        }

                        List<FileUpload> SizeTabelList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "sizetable");
                        if (SizeTabelList != null && SizeTabelList.Count > 0)
                        {
                            foreach (var item in SizeTabelList)
                            {
                                articleDetailMapp.SizeTabel = item.FilePath;
                            }
                        }
                        if (!string.IsNullOrEmpty(articleDetailMapp.UserCompanyID))
                        {
                            UserCompanyDto GetUserCompany = _userCompanyService.AppGetFullUserDetailByID(articleDetailMapp.UserCompanyID);
                            if (GetUserCompany != null && !string.IsNullOrEmpty(GetUserCompany._id))
                            {
                                articleDetailMapp.UserDetail = GetUserCompany;
                            }
                        }

                        // Reminders here are scoped to the article's owner company, not to the
                        // caller.
                        List<AlarmReminder> alarmReminderList = _alarmReminderService.GetAllAlarmByTargetId(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                        if (alarmReminderList != null && alarmReminderList.Count > 0)
                        {
                            articleDetailMapp.alarmReminderList = _mapper.Map<List<AlarmReminderDto>>(alarmReminderList);
                        }

                        // The creator's profile image is looked up by CreatedBy alone, and the
                        // first one found is used.
                        List<FileUpload> UserImageUserUpload = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(articleDetailMapp.CreatedBy, "profileimage");
                        if (UserImageUserUpload.Count > 0 && UserImageUserUpload != null)
                        {
                            articleDetailMapp.productLogoPath = UserImageUserUpload[0].FilePath;
                        }

                        List<FileUpload> ImageList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "articleimage");
                        if (ImageList != null && ImageList.Count > 0)
                        {
                            articleDetailMapp.ArticleImage = _mapper.Map<List<FileUploadDto>>(ImageList);
                        }

                        List<FileUpload> CertificateImageList = _fileUploadService.GetAllFileUpload(articleDetailMapp.UserCompanyID, articleDetailMapp._id, "ArticleProductCertificate");
                        if (CertificateImageList != null && CertificateImageList.Count > 0)
                        {
                            articleDetailMapp.ArticleCertificate = _mapper.Map<List<FileUploadDto>>(CertificateImageList);
                            List<Certificate> certificClist = new List<Certificate>();
                            foreach (var item in articleDetailMapp.ArticleCertificate)
                            {
                                if (!string.IsNullOrEmpty(item.OtherText))
                                {
                                    var cer = _CertificateService.GetCertificateByID(item.OtherText, articleDetailMapp.UserCompanyID);
                                    if (cer != null)
                                    {

                                        var logo = _fileUploadService.GetFileUploadByFileType(articleDetailMapp.UserCompanyID, cer._id, "certificatelogo");
                                        if (logo != null)
                                        {
                                            cer._LogoPath = logo.FilePath;

                                        }
                                        var img = _fileUploadService.GetFileUploadByFileType(articleDetailMapp.UserCompanyID, cer._id, "certificate");
                                        if (img != null)
                                        {
                                            cer.DocumentPath = img.FilePath;

                                        }

                                        certificClist.Add(cer);
                                    }

                                }
                            }

                            articleDetailMapp.CertificateDetail = _mapper.Map<List<CertificateDto>>(certificClist);
                        }

                        List<ArticleProductAttribute> articleProductAttribute = _articleProductAttributeService.GetAllArticleAttribute(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                        if (articleProductAttribute != null && articleProductAttribute.Count > 0)
                        {
                            articleDetailMapp.ArticleAttribute = _mapper.Map<List<ArticleProductAttributeDto>>(articleProductAttribute);
                        }

                        if (articleDetailMapp.ArticleAttribute != null && articleDetailMapp.ArticleAttribute.Count > 0)
                        {
                            foreach (var attributetype in articleDetailMapp.ArticleAttribute)
                            {
                                List<AttributeValue> AttributeObject = _attributeValueService.GetAllAttributeValue(attributetype._id, articleDetailMapp.UserCompanyID);
                                if (AttributeObject != null && AttributeObject.Count > 0)
                                {
                                    attributetype.ArticleAttributeValue = _mapper.Map<List<AttributeValueDto>>(AttributeObject);
                                }
                            }
                        }

                        List<AttributeValueMapping> attributeValueMappingList = _attributeValueMapService.GetAllAttributeValueMapping(articleDetailMapp._id, articleDetailMapp.UserCompanyID);
                        if (attributeValueMappingList != null && attributeValueMappingList.Count > 0)
                        {
                            List<AttributeValueMappingDto> attributeValueMappingDtoList = _mapper.Map<List<AttributeValueMappingDto>>(attributeValueMappingList);
                            if (attributeValueMappingDtoList != null && attributeValueMappingDtoList.Count > 0)
                            {
                                foreach (var attributeValueMappingDto in attributeValueMappingDtoList)
                                {
                                    List<FileUpload> FileUploadAttribute = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(attributeValueMappingDto._id, "AttributeValueMappImage");
                                    if (FileUploadAttribute != null && FileUploadAttribute.Count > 0)
                                    {
                                        attributeValueMappingDto.AttributeImagePath = FileUploadAttribute[0].FilePath;
                                    }
                                }
                                articleDetailMapp.AttributeValueMappingList = attributeValueMappingDtoList;
                            }

                        }

                    }
                    articleDetailDto = articleDetailMapp;
                }
            }
            catch (Exception ex)
            {
                articleDetailDto = new ArticleProductDto();
            }

            return Ok(articleDetailDto);
        }

        /// <summary>
        /// Mobile wish-list update: maps the DTO and reports success with the updated ID, or an
        /// error when the route ID does not match or the service returns nothing with an ID.
        /// </summary>
        [Authorize]
        [Route("AppUpdateIsWishList")]
        [HttpPut]
        public IActionResult AppUpdateIsWishList(string id, ArticleProductDto objArticleProduct)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (id == objArticleProduct._id && !string.IsNullOrEmpty(id))
            {
                ArticleProduct objArticle = _mapper.Map<ArticleProduct>(objArticleProduct);
                ArticleProduct objUpdateArticleProduct = _articleProductService.AppUpdateArticleProductIsWishList(objArticle);
                if (objUpdateArticleProduct != null && !string.IsNullOrEmpty(objUpdateArticleProduct._id))
                {
                    objResponseModel._id = objUpdateArticleProduct._id;
                    objResponseModel.ResponseType = "Success";
                    objResponseModel.Message = "Product is Wish List Updated Successfully.";
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Data is Not Found.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert all fields";
            }

            return Ok(objResponseModel);
        }

        /// <summary>
        /// Returns the caller's articles grouped by category as the service builds them; a missing
        /// header returns an empty list.
        /// </summary>
        [Authorize]
        [Route("AppGetArticleProductListByCategoryList")]
        [HttpGet]
        public IActionResult AppGetArticleProductListByCategoryList()
        {
            List<CategoryArticleProductModel> articleProduct = new List<CategoryArticleProductModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<CategoryArticleProductModel> AllProductByCategory = _articleProductService.AppGetArticleProductListWithCategoryListByUserCompanyID(Convert.ToString(Request.Headers["userCompanyID"]));
                if (AllProductByCategory != null && AllProductByCategory.Count > 0)
                {
                    articleProduct.AddRange(AllProductByCategory);
                }
            }
            else
            {
                articleProduct = new List<CategoryArticleProductModel>();
            }

            return Ok(articleProduct);
        }

        ////Generate Article Product by ArticleProductId

        [Authorize]
        [Route("AppGenerateArticleProductByID")]
        [HttpGet]
        public IActionResult AppGenerateArticleProductByID(string articleProductID)
        {
            // Copies an article, loaded by ID alone, into a new article owned by the caller's
            // company, then copies its size tables, images, segments and certificate attachments
            // synchronously through the App helpers. No storage quota is checked here and the
            // helpers' boolean results are not inspected: success is reported whenever the new
            // article has an ID.
            ResponseModel objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(articleProductID) && Request.Headers["userCompanyID"].Count > 0)
            {
                // The source is fetched by ID alone; every child lookup below uses the source's
                // own UserCompanyID, while the copies are stamped with the new article's
                // UserCompanyID.
                ArticleProduct ArticleProductObject = _articleProductService.AppGetArticleProductByIDAllDetail(articleProductID);
                ArticleProduct ArticleProduct = _mapper.Map<ArticleProduct>(ArticleProductObject);
                if (ArticleProduct != null)
                {
                    if (!string.IsNullOrEmpty(ArticleProduct._id))
                    {
                        ArticleProduct objNewArticle = _articleProductService.AppGenerateProductFromArticleByID(Convert.ToString(Request.Headers["userCompanyID"]), ArticleProduct._id);
                        if (objNewArticle != null)
                        {
                            if (!string.IsNullOrEmpty(objNewArticle._id))
                            {
                                List<FileUpload> SizeTabelList = _fileUploadService.GetAllFileUpload(ArticleProduct.UserCompanyID, ArticleProduct._id, "sizetable");
                                if (SizeTabelList != null && SizeTabelList.Count > 0)
                                {
                                    // Calls the synchronous helper, which blocks on each blob copy
                                    // in turn.
                                    AppSaveFilesFromArticle(SizeTabelList, objNewArticle._id, objNewArticle.UserCompanyID);
                                }
                                List<FileUpload> ArticleImageList = _fileUploadService.GetAllFileUpload(ArticleProduct.UserCompanyID, ArticleProduct._id, "articleimage");
                                if (ArticleImageList != null && ArticleImageList.Count > 0)
                                {
                                    AppSaveFilesFromArticle(ArticleImageList, objNewArticle._id, objNewArticle.UserCompanyID);
                                }
                                List<ArticleProductSegment> SegmentList = _articleProductSegmentService.GetAllArticleProductSegment(ArticleProduct._id, ArticleProduct.UserCompanyID);
                                if (SegmentList != null && SegmentList.Count > 0)
                                {
                                    AppSaveArticleSegmentList(SegmentList, objNewArticle._id, objNewArticle.UserCompanyID);
                                }
                                List<FileUpload> CertificateList = _fileUploadService.GetAllFileUpload(ArticleProduct.UserCompanyID, ArticleProduct._id, "ArticleProductCertificate");
                                if (CertificateList != null && CertificateList.Count > 0)
                                {
                                    // Certificate attachments are copied as well, unlike in
                                    // GenerateProductFromArticle, so the new owner gets its own
                                    // certificate records and files.
                                    AppSaveCertificateFromArticle(CertificateList, objNewArticle._id, objNewArticle.UserCompanyID);
                                }
                                objResponseModel._id = objNewArticle._id;
                                objResponseModel.ResponseType = "Success";
                                objResponseModel.Message = "New Article Product is Created SuccessdFully.";
                            }
                            else
                            {
                                objResponseModel.ResponseType = "Error";
                                objResponseModel.Message = "Sorry! New article Product object Id is Not Found.";
                            }
                        }
                        else
                        {
                            objResponseModel.ResponseType = "Error";
                            objResponseModel.Message = "Sorry! New article Product is Not Created.";
                        }
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Sorry! Old article Product object Id is Not Found.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Sorry! Old article Product Detail is Not Found.";
                }
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please insert Data";
            }

            return Ok(objResponseModel);
        }

        /// <summary>
        /// Synchronous copy of file records onto TargetID for userCompanyID: each blob is
        /// duplicated and a record is created with the new blob name, owner, target and audit
        /// fields. Returns true after a non-empty list has been processed; false for null or empty
        /// input or any exception, and records created before a failure remain.
        /// </summary>
        [Authorize]
        [Route("AppSaveFilesFromArticle")]
        [HttpGet]
        public bool AppSaveFilesFromArticle(ICollection<FileUpload> model, string TargetID, string userCompanyID)
        {
            bool retval = false;
            try
            {
                if (model != null && model.Count > 0)
                {
                    #region Copied File In Blob Storage

                    foreach (var item in model)
                    {
                        // GetAwaiter().GetResult() blocks the request thread until
                        // BlobFileAsynccpoypaste returns, which waits only for the copy to start,
                        // not to finish.
                        string fileid = BlobFileAsynccpoypaste(item.FilePath).GetAwaiter().GetResult();

                        // The loaded objects are reused: clearing _id and replacing owner and
                        // target turns each one into the description of its copy.
                        item._id = null;
                        // UserCompanyID is overwritten here, unlike in SaveFilesFromArticle, so
                        // the copied files belong to the new owner.
                        item.UserCompanyID = userCompanyID;
                        item.TargetID = TargetID;
                        item.FileName = fileid;
                        item.FilePath = fileid;
                        item.IsDeleted = false;
                        item.CreatedDate = DateTime.Now;
                        item.CreatedBy = userCompanyID;
                        item.UpdatedDate = DateTime.Now;
                        item.UpdatedBy = userCompanyID;
                        FileUpload uploadAttachResult = _fileUploadService.CreateFileUpload(item);
                    }
                    #endregion

                    retval = true;
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Synchronous segment copy used by AppGenerateArticleProductByID: each segment is
        /// re-created under newArticleId and newUserCompanyID, its images, videos and documents are
        /// copied through AppSaveFilesFromArticle, and its external links are re-created. Videos
        /// are not split into uploads and links here, and no quota is checked.
        /// </summary>
        [Authorize]
        [Route("AppSaveArticleSegmentList")]
        [HttpGet]
        public bool AppSaveArticleSegmentList(ICollection<ArticleProductSegment> model, string newArticleId, string newUserCompanyID)
        {
            bool retval = false;
            try
            {
                if (model != null && model.Count > 0)
                {
                    foreach (var ArticleSegment in model)
                    {
                        // The four lookups use the segment's original IDs, so they must run before
                        // those fields are overwritten below.
                        List<FileUpload> ArticleSegmentImageList = _fileUploadService.GetAllFileUpload(ArticleSegment.UserCompanyID, ArticleSegment._id, "articlesegmentimage");
                        List<FileUpload> ArticleSegmentVideoList = _fileUploadService.GetAllFileUpload(ArticleSegment.UserCompanyID, ArticleSegment._id, "articlesegmentvideo");
                        List<FileUpload> ArticleSegmentDocumentList = _fileUploadService.GetAllFileUpload(ArticleSegment.UserCompanyID, ArticleSegment._id, "articlesegmentdocument");
                        List<ExternalLink> ExternalLinkList = _externalLinkService.GetExternalLinkByOldArticleSegmentID(ArticleSegment._id, ArticleSegment.UserCompanyID);

                        // Same object as the loop item, so the caller's segment list is changed in
                        // place.
                        ArticleProductSegment ArticleSegmentObject = ArticleSegment;
                        ArticleSegmentObject._id = null;
                        ArticleSegmentObject.ArticleID = newArticleId;
                        ArticleSegmentObject.UserCompanyID = newUserCompanyID;
                        ArticleSegmentObject.CreatedDate = DateTime.Now;
                        ArticleSegmentObject.CreatedBy = newUserCompanyID;
                        ArticleSegmentObject.UpdatedDate = DateTime.Now;
                        ArticleSegmentObject.UpdatedBy = newUserCompanyID;
                        ArticleProductSegment tempRetval = _articleProductSegmentService.CreateProductSegment(ArticleSegmentObject);

                        if (ArticleSegmentImageList != null && ArticleSegmentImageList.Count > 0)
                        {
                            // Children take the created segment's _id and UserCompanyID as their
                            // target and owner.
                            AppSaveFilesFromArticle(ArticleSegmentImageList, tempRetval._id, tempRetval.UserCompanyID);
                        }
                        if (ArticleSegmentVideoList != null && ArticleSegmentVideoList.Count > 0)
                        {
                            AppSaveFilesFromArticle(ArticleSegmentVideoList, tempRetval._id, tempRetval.UserCompanyID);
                        }
                        if (ArticleSegmentDocumentList != null && ArticleSegmentDocumentList.Count > 0)
                        {
                            AppSaveFilesFromArticle(ArticleSegmentDocumentList, tempRetval._id, tempRetval.UserCompanyID);
                        }
                        if (ExternalLinkList != null && ExternalLinkList.Count > 0)
                        {
                            foreach (var item in ExternalLinkList)
                            {
                                // Links are re-created under the new segment and owner, reusing
                                // the loaded objects.
                                item._id = null;
                                item.ArticleSegmentID = tempRetval._id;
                                item.UserCompanyID = newUserCompanyID;
                                item.CreatedBy = newUserCompanyID;
                                item.CreatedDate = DateTime.Now;
                                item.UpdatedBy = newUserCompanyID;
                                item.UpdatedDate = DateTime.Now;
                                var ArticleSegmentLink = _externalLinkService.CreateProductExternalLink(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }

            return retval;
        }


        /// <summary>
        /// Copies certificate attachments to a new article and owner. Each attachment's OtherText
        /// names a certificate; that certificate is cloned for newUserCompanyID, its logo and
        /// document files are copied to the clone, and the attachment is re-created pointing at
        /// newArticleId with OtherText set to the clone's ID. Attachments whose certificate is not
        /// found are skipped.
        /// </summary>
        [Authorize]
        [Route("AppSaveCertificateFromArticle")]
        [HttpGet]
        public bool AppSaveCertificateFromArticle(ICollection<FileUpload> certificateModel, string newArticleId, string newUserCompanyID)
        {
            bool retval = false;
            try
            {
                if (certificateModel != null && certificateModel.Count > 0)
                {
                    foreach (var model in certificateModel)
                    {
                        // The certificate is looked up under the attachment's original owner,
                        // before any field of the attachment is changed.
                        Certificate certificate = _CertificateService.GetCertificateByID(model.OtherText, model.UserCompanyID);
                        if (certificate != null)
                        {
                            // The file lookups run before the certificate's _id is cleared, since
                            // they key on the source certificate's ID.
                            List<FileUpload> certificateLogoList = _fileUploadService.GetAllFileUpload(certificate.UserCompanyID, certificate._id, "certificatelogo");
                            List<FileUpload> certificateImageList = _fileUploadService.GetAllFileUpload(certificate.UserCompanyID, certificate._id, "certificate");
                            var certificateObj = certificate;
                            certificateObj._id = null;
                            certificateObj.UserCompanyID = newUserCompanyID;
                            // The clone is created from the same object as the loaded certificate,
                            // with its _id cleared and owner replaced.
                            Certificate tempCertificate = _CertificateService.AppGenerateCertificate(certificateObj);
                            if (tempCertificate != null)
                            {
                                if (certificateLogoList != null && certificateLogoList.Count > 0)
                                {
                                    AppSaveFilesFromArticle(certificateLogoList, tempCertificate._id, tempCertificate.UserCompanyID);
                                }
                                if (certificateImageList != null && certificateImageList.Count > 0)
                                {
                                    AppSaveFilesFromArticle(certificateImageList, tempCertificate._id, tempCertificate.UserCompanyID);
                                }
                            }

                            var certificateModels = model;
                            certificateModels._id = null;
                            certificateModels.UserCompanyID = newUserCompanyID;
                            certificateModels.TargetID = newArticleId;
                            // Re-pointing OtherText links the new attachment to the cloned
                            // certificate instead of the source one.
                            certificateModels.OtherText = tempCertificate._id;
                            certificateModels.CreatedBy = newUserCompanyID;
                            certificateModels.CreatedDate = DateTime.Now;
                            certificateModels.UpdatedBy = newUserCompanyID;
                            certificateModels.UpdatedDate = DateTime.Now;
                            certificateModels.IsDeleted = false;
                            FileUpload uploadAttachResult = _fileUploadService.CreateFileUpload(certificateModels);
                        }
                    }
                    // Set once the loop completes, including when some attachments were skipped
                    // because their certificate was not found.
                    retval = true;
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }

            return retval;
        }
        /// <summary>
        /// Calls the service's UpdateAllProductServerDateTime, which takes no company ID or other
        /// argument; no header is read. The service's boolean becomes a "Success" or "Error"
        /// ResponseModel.
        /// </summary>
        [Authorize]
        [Route("UpdateAllProductServerDateTime")]
        [HttpPut]
        public IActionResult UpdateAllProductServerDateTime()
        {
            ResponseModel objResponseModel = new ResponseModel();

            bool objArticleProductList = _articleProductService.UpdateAllProductServerDateTime();
            if (objArticleProductList)
            {
                objResponseModel.ResponseType = "Success";
                objResponseModel.Message = "Article product Server Date Time is updated.";
            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Article product Server Date Time is not updated.";
            }
            return Ok(objResponseModel);
        }

        #endregion
    }
}
