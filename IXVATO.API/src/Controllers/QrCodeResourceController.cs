/*
 * Serves the HTTP endpoints for QR code resources: creating, reading, searching, updating,
 * publishing, password handling, deleting, CSV export and Excel import. Storage and lookup go
 * through QrCodeResourceService, and the other injected services add display data: uploaded
 * images, owner names, product names and attribute labels. Many actions are scoped by a
 * userCompanyID request header. Its presence gates the call and its value is passed to the service
 * as the owning company; a few actions take a company id from the query string or use none. Web
 * and App variants sit side by side, and the App ones turn DTOs into entities with AutoMapper
 * before handing them on. Import checks each spreadsheet row against a layout chosen by QR code
 * type and sends the valid rows to the service in one batch.
 */
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using OfficeOpenXml;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Routes use the literal segment api/QrCodeResourceController, so renaming the class does not
    /// change any URL. Each action adds its own sub-route, except Get, which answers the bare base
    /// path. The AllowOrigin CORS policy named here applies to every action in the class, including
    /// the few that carry no [Authorize] attribute.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/QrCodeResourceController")]
    [ApiController]
    public class QrCodeResourceController : ControllerBase
    {
        /// <summary>
        /// Every action calls this service, whether it reads, writes, deletes, publishes, checks
        /// passwords or imports. The controller only adds header checks, id matching and display
        /// fields on top of what the service returns.
        /// </summary>
        private readonly QrCodeResourceService _qrCodeResourceService;
        private Microsoft.AspNetCore.Hosting.IHostingEnvironment _environment;
        /// <summary>
        /// Used only by AppPost and AppPut, which turn the incoming QrCodeResourceDto into a
        /// QrCodeResource entity before calling the service. The web write actions hand the DTO
        /// itself to the service.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Used only by GetAllQrcodeList, which reads the product's article name once per request
        /// and copies it onto every listed code.
        /// </summary>
        private readonly ArticleProductService _articleProductService;
        /// <summary>
        /// Used only by GetAllQrcodeList, which looks up the attribute value mapping that a code's
        /// TargetID points at and builds a slash-joined label from it.
        /// </summary>
        private readonly AttributeValueMapService _attributeValueMapService;
        /// <summary>
        /// Looks up a stored upload by company id, target id and file type. Actions here request
        /// MyQrCodeImage files keyed by a code's own id, and profileimage files keyed by the
        /// owner's company id used for both company and target.
        /// </summary>
        private readonly FileUploadService _fileUploadService;
        /// <summary>
        /// All collaborators arrive through dependency injection. ASP.NET Core creates a controller
        /// per request, so these references live only for that request, and no action builds a
        /// service of its own.
        /// </summary>
        public QrCodeResourceController(QrCodeResourceService qrCodeResourceService, Microsoft.AspNetCore.Hosting.IHostingEnvironment environment
            , IMapper mapper,
          ArticleProductService articleProductService,
          FileUploadService fileUploadService,
          AttributeValueMapService attributeValueMapService      )
        {
            _qrCodeResourceService = qrCodeResourceService;
            _environment = environment;
            this._mapper = mapper;
            this._articleProductService = articleProductService;
            this._attributeValueMapService = attributeValueMapService;
            this._fileUploadService = fileUploadService;
        }

        /// <summary>
        /// Passes the posted DTO straight to the service's string-creation path and returns
        /// whatever it produces. A null body gives 404. The userCompanyID header is not read, so
        /// nothing here ties the new record to the calling company.
        /// </summary>
        [Authorize]
        [Route("CreateQrcodestring")]
        [HttpPost]
        public IActionResult CreateQrcodestring(QrCodeResourceDto objQrCodeResource)
        {
            // This guards only against a missing body. The DTO's fields are not validated at this
            // level, so empty or malformed values reach the service unchanged.
            if (objQrCodeResource != null)
            {
                var QrCodeResource = _qrCodeResourceService.CreateQrCodestring(objQrCodeResource);
                return Ok(QrCodeResource);
            }
            else
            {
                return NotFound();
            }
        }


        /// <summary>
        /// Same shape as CreateQrcodestring, but routed to the service's product-specific creation
        /// method. The controller makes no product or ownership check of its own before calling it.
        /// </summary>
        [Authorize]
        [Route("CreateQrcodestringproduct")]
        [HttpPost]
        public IActionResult CreateQrcodestringproduct(QrCodeResourceDto objQrCodeResource)
        {
            if (objQrCodeResource != null)
            {
                var QrCodeResource = _qrCodeResourceService.CreateQrCodestringproduct(objQrCodeResource);
                return Ok(QrCodeResource);
            }
            else
            {
                return NotFound();
            }

        }

        /// <summary>
        /// The userCompanyID header must be present, but only targetId reaches the service. The
        /// header therefore gates the call without narrowing the lookup to the caller's company. A
        /// missing header yields 404, while an unknown targetId returns whatever the service
        /// produces.
        /// </summary>
        [Authorize]
        [Route("GetQrcodestring")]
        [HttpGet]
        public IActionResult GetQrcodestring(string targetId)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var QrCode = _qrCodeResourceService.GetQrCodeString(targetId);
                return Ok(QrCode);
            }
            else
            {
                return NotFound();
            }
        }

        /// <summary>
        /// Filtered lookup of QR code strings. Empty date strings stay null so the service gets no
        /// date bound for them, and the text filters are passed through as received, including null
        /// when the query parameter is absent.
        /// </summary>
        [Authorize]
        [Route("GetQrcodestringfilter")]
        [HttpGet]
        public IActionResult GetQrcodestringfilter(string targetId,string BatchNumber, string ManufactureDate, string VendorsID, string productID, string Expirydate)
        {

            DateTime? Prod_date;
            Prod_date = null;
            DateTime? Exp_Date;
            Exp_Date = null;
            // Convert.ToDateTime parses with the server's current culture. The same day-month text
            // can therefore mean different dates on servers with different regional settings. A
            // value it cannot parse throws FormatException and fails the request.
            if (!string.IsNullOrEmpty(ManufactureDate))
            {
                Prod_date = Convert.ToDateTime(ManufactureDate);
            }
            if (!string.IsNullOrEmpty(Expirydate))
            {
                Exp_Date = Convert.ToDateTime(Expirydate);
            }
            // The header check runs only after both dates have been parsed. A malformed date
            // string therefore fails the request even for a caller without the header, who would
            // otherwise have received 404.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var QrCode = _qrCodeResourceService.GetQrCodeStringfilter(targetId,BatchNumber, Prod_date, VendorsID, productID, Exp_Date);
                return Ok(QrCode);
            }
            else
            {
                return NotFound();
            }
        }
        /// <summary>
        /// Carries no [Authorize] attribute and needs no userCompanyID header, so the lookup is by
        /// id alone and open to callers without a token. When found, the MyQrCodeImage upload
        /// stored under the resource's own company and id supplies ImagePath and Image_id.
        /// </summary>
        [Route("GetQrcodeQrCodeResourceWithOutUserCompanyId")]
        [HttpGet]
        public IActionResult GetQrcodeQrCodeResourceWithOutUserCompanyId(string id)
        {
            
                var qrCodeResourceDto = _qrCodeResourceService.GetQrCodeByIDWithOutUserCompanyId(id);
                if (qrCodeResourceDto != null)
                {
                    var fileUpload = _fileUploadService.GetFileUploadByFileType(qrCodeResourceDto.UserCompanyID, qrCodeResourceDto._id, "MyQrCodeImage");
                    // With no upload, the DTO is returned with ImagePath and Image_id as the
                    // service left them. Only a missing resource produces 404.
                    if (fileUpload != null)
                    {
                        qrCodeResourceDto.ImagePath = fileUpload.FilePath;
                        qrCodeResourceDto.Image_id = fileUpload._id;
                    }
                    return Ok(qrCodeResourceDto);
                }
                else
                {
                    return NotFound();
                }
            } 
        /// <summary>
        /// Uses GET even though it changes the published flag. The header's company id is passed
        /// with id and isPublish, and whatever the service returns is sent back unchanged. A
        /// missing header gives 404.
        /// </summary>
        [Authorize]
        [Route("UpdatePublish")]
        [HttpGet]
        public IActionResult UpdatePublish(string id,bool isPublish)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var qrCode = _qrCodeResourceService.UpdatePublish(id,Convert.ToString(Request.Headers["userCompanyID"]), isPublish);
                return Ok(qrCode);
            }
            else
            {
                return NotFound();
            }
        }

        /// <summary>
        /// Answers GET on the bare controller route. It returns the QrCodeResource entities, not
        /// DTOs, that the service lists for the header's company.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IActionResult Get()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                System.Collections.Generic.List<QrCodeResource> qrCodeResources = _qrCodeResourceService.GetAllQrCodepersonaldetails(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(qrCodeResources);
            }
            else
            {
                return NotFound();
            }
        }
        /// <summary>
        /// Paged search that needs both the userCompanyID and subUserCompanyID headers; missing
        /// either gives 404. After the service sorts, filters and pages, each returned row with an
        /// owner company id gets an owner display name and profile image.
        /// </summary>
        [Authorize]
        [Route("SearchPagination")]
        [HttpGet]
        public IActionResult GetSearchPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string qrCodeName, string categoryId,string ownerid, string subcategoryId,string isPublished)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                if (Request.Headers["subUserCompanyID"].Count > 0)
                {
                    string subuserCompanyID = Convert.ToString(Request.Headers["subUserCompanyID"]);
                    // Arguments are passed with subcategoryId before ownerid, which is a different
                    // order from this action's own parameter list. When editing either signature,
                    // keep each argument lined up with the position the service expects.
                    QrCodeSearchPaginationModelResource qrCodeListResource = _qrCodeResourceService.QrCodeSearchAndPagination(sortingColumnName, ascDesc, pageNo, pageSize, qrCodeName, categoryId, subcategoryId,ownerid,isPublished, Convert.ToString(Request.Headers["userCompanyID"]), subuserCompanyID);
                    // Enrichment runs only over the rows of the returned page. The number of
                    // profile-image lookups is therefore at most the number of rows on that page,
                    // not the total number of matches.
                    if (qrCodeListResource.QrCodeListResource.Count >0)
                    {
                        foreach (var qrcode in qrCodeListResource.QrCodeListResource)
                        {

                            if (!string.IsNullOrEmpty(qrcode.UserCompanyID))
                            {
                                // The owner's company id is used as both owner and target of the
                                // lookup, which is how profile images are keyed. OwnerName joins
                                // first and last name with one space, so an empty last name leaves
                                // a trailing space: first name X with no last name gives "X ".
                                var fileUpload = _fileUploadService.GetFileUploadByFileType(qrcode.UserCompanyID, qrcode.UserCompanyID, "profileimage");
                                qrcode.OwnerName = qrcode.UserDetail.Name + " " + qrcode.UserDetail.LastName;
                                if (fileUpload != null)
                                {
                                    qrcode.OwnerImage = fileUpload.FilePath;
                                }
                                // Whenever an owner filter was supplied, every enriched row is
                                // marked isshow false, whichever owner it belongs to. Rows without
                                // an owner company id are never touched and keep their isshow
                                // value.
                                if (!string.IsNullOrEmpty(ownerid))
                                {
                                    qrcode.isshow = false;
                                }
                            }
                        }
                    }
                    return Ok(qrCodeListResource);
                }
                else
                {
                    return NotFound();
                }
            }
            else
            {
                return NotFound();
            }
        }
        /// <summary>
        /// Company-scoped fetch: the header value goes to the service together with the id, and a
        /// null result or a missing header both give 404. The found resource then gets the file
        /// path and id of its MyQrCodeImage upload, looked up with the resource's own company and
        /// id.
        /// </summary>
        [Authorize]
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var qrCodeResourceDto = _qrCodeResourceService.GetQrCodeByID(id,Convert.ToString(Request.Headers["userCompanyID"]));
                if (qrCodeResourceDto != null)
                {
                    var fileUpload = _fileUploadService.GetFileUploadByFileType(qrCodeResourceDto.UserCompanyID, qrCodeResourceDto._id, "MyQrCodeImage");
                    if (fileUpload != null)
                    {
                        qrCodeResourceDto.ImagePath = fileUpload.FilePath;
                        qrCodeResourceDto.Image_id = fileUpload._id;
                    }
                    return Ok(qrCodeResourceDto);
                }
                else
                {
                    return NotFound();
                }
            }
            else
            {
                return NotFound();
            }
        }

        /// <summary>
        /// Requires a token but not the userCompanyID header. The service result is returned as is,
        /// even when nothing is found, because there is no NotFound branch.
        /// </summary>
        [Authorize]
        [Route("WebByIdWithOutUserID")]
        [HttpGet]
        public IActionResult WebGetByIDWithOutUserID(string id)
        {
                var qrCode = _qrCodeResourceService.WebGetQrCodeByIDWithOutUserID(id);
                return Ok(qrCode);
           
        }


        /// <summary>
        /// Creates through the service's general CreateQrCode path with the posted DTO. No header
        /// is read here, and a null body gives 404.
        /// </summary>
        [Authorize]
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(QrCodeResourceDto objQrCode)
        {
            if (objQrCode != null)
            {
                var QrCode = _qrCodeResourceService.CreateQrCode(objQrCode);
                return Ok(QrCode);
            }
            else
            {
                return NotFound();
            }
        }


        /// <summary>
        /// The route id must equal the body's _id and be non-empty, and the userCompanyID header
        /// must be present. If any condition fails, control falls through to a 200 response whose
        /// ResponseModel says Data is Not Found, not to a 404.
        /// </summary>
        [Authorize]
        [Route("UpdateQrcodestring")]
        [HttpPut]
        public IActionResult Put(string id, QrCodeResourceDto objQrCode)
        {
            ResponseModel responseModel = new ResponseModel();
            if (id == objQrCode._id && (!string.IsNullOrEmpty(id)))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                    // UpdatedBy records the header's company id and UpdatedDate takes the server's
                    // local clock. This overwrites any values the client sent in those fields
                    // before the DTO reaches the service.
                    objQrCode.UpdatedBy = userCompanyID;
                    objQrCode.UpdatedDate = DateTime.Now;
                    var QrCode = _qrCodeResourceService.UpdateQrcodestring(objQrCode);
                    return Ok(QrCode);
                }
            }

            responseModel.Message = "Data is Not Found.";

            return Ok(responseModel);
        }

        /// <summary>
        /// Deletes one resource for the header's company and returns the service's boolean. An
        /// empty id or a missing header gives 404, so a 200 false means the service ran and
        /// reported failure.
        /// </summary>
        [Authorize]
        [Route("Delete")]
        [HttpDelete]
        public async Task<IActionResult> Delete(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    bool result = await _qrCodeResourceService.DeleteQrCodeResource(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(result);
                }
            }
            return NotFound();
        }

        /// <summary>
        /// Deletes each listed id in turn under the header's company, awaiting each call before
        /// starting the next. Duplicate ids are deleted again, not collapsed.
        /// </summary>
        [Authorize]
        [Route("MultipleDelete")]
        [HttpDelete]
        public async Task<IActionResult> MultipleDelete(List<string> id)
        {
            ResponseModel responseModel = new ResponseModel();

            if (id != null && id.Count > 0)
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    bool result = false;
                    foreach (var item in id)
                    {
                        bool res = await _qrCodeResourceService.DeleteQrCodeResource(item, Convert.ToString(Request.Headers["userCompanyID"]));
                        // Each result overwrites the previous one, so the response reflects only
                        // the last id. For [a, b], a true and b false gives false, while a false
                        // and b true gives true. An early failure is therefore hidden by a later
                        // success.
                        result = res;
                    }
                    return Ok(result);
                }
            }

            // A null or empty list, or a missing header, returns 200 with a ResponseModel message
            // instead of a 404. This matches Put rather than the single Delete.
            responseModel.Message = "Data is Not Found.";

            return Ok(responseModel);
        }


        /// <summary>
        /// The header is read without a presence check. An absent header converts to an empty
        /// string, which is then used as the company for the ownership filter below.
        /// </summary>
        [Authorize]
        [Route("Export")]
        [HttpPost]
        public IActionResult Export(List<string> id)
        {
            string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
            // Keeps only ids for which a company-scoped lookup finds a resource, so ids of other
            // companies drop out without an error. A null list stays null and reaches the service
            // as null. Each id costs one lookup: ten ids mean ten service calls before the export
            // query runs.
            id = id?.FindAll(item => _qrCodeResourceService.GetQrCodeResourceByID(item, userCompanyID) != null);
            var returnQrCode = _qrCodeResourceService.QrCodeExportCSVFile(id);

            if (returnQrCode != null)
            {
                // Sr is a 1-based running number in the order the service returned the rows: the
                // first record gets 1, the third gets 3. It does not carry any stored value.
                for (int i = 0; i < returnQrCode.Count; i++)
                {
                    returnQrCode[i].Sr = i + 1;
                }
                // A fixed en-US culture keeps number and date formatting in the CSV the same
                // whatever culture the server itself runs under.
                CsvConfiguration config = new CsvConfiguration(new CultureInfo("en-US"));

                using (var stream = new MemoryStream())
                {
                    // UTF8Encoding(true) writes a byte-order mark at the start of the file, which
                    // lets spreadsheet programs recognise the content as UTF-8.
                    using (var xlWriter = new StreamWriter(stream, new UTF8Encoding(true)))
                    {
                        using (var xlexpoter = new CsvWriter(xlWriter, config))
                        {
                            xlexpoter.WriteRecords(returnQrCode);
                        }
                        // The bytes are taken after the CsvWriter block has ended, so its buffered
                        // rows are already flushed into the stream. MemoryStream.ToArray returns
                        // the contents even after the stream has been closed. The download is
                        // served as text/plain under the name QrCodeList.csv.
                        var fileName = "QrCodeList.csv";
                        return File(stream.ToArray(), "text/plain", fileName);
                    }
                }
            }
            // Reached only when the service returns null for the filtered id list.
            return NotFound();
        }

        /// <summary>
        /// Bulk import from an uploaded Excel workbook. The form field QrCode_Type selects the
        /// column layout. An empty type or a missing userCompanyID header gives 404, and with no
        /// file attached the response is a fresh ImpoerResponseModel without any counts filled in.
        /// </summary>
        [Authorize]
        [Route("Import")]
        [HttpPost]
        public IActionResult Import([FromForm] IFormCollection form)
        {
            var QrCodeType = form["QrCode_Type"].ToString();
            if (!string.IsNullOrEmpty(QrCodeType))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    // iresult and errormesg are declared before the try, so the catch can fill
                    // them and the single Ok after the try can return them whichever way the
                    // import ended.
                    ImpoerResponseModel iresult = new ImpoerResponseModel();
                    List<ImportErrorMessage> errormesg = new List<ImportErrorMessage>();
                    if (HttpContext.Request.Form.Files.Count() > 0)
                    {
                        #region Read Excel
                        // Only the first uploaded file is read and any others are ignored. Within
                        // it, only the first worksheet is used.
                        var file = HttpContext.Request.Form.Files[0];

                        try
                        {
                            // skipCount counts rows rejected by the checks below and feeds the
                            // SkipRecords figure reported at the end.
                            int skipCount = 0;
                            int totalCount = 0;
                            // The package reads straight from the upload stream and stays open
                            // until the service call below has returned, so every cell read
                            // happens while it is available.
                            using (var package = new ExcelPackage(file.OpenReadStream()))
                            {
                                ExcelWorksheet workSheet = package.Workbook.Worksheets.FirstOrDefault();
                                // A workbook with no worksheet ends the request with an empty 200
                                // body instead of an error list.
                                if (workSheet == null)
                                {
                                    return Ok();
                                }

                                // Row 1 holds the headers, so data starts at row 2. This index
                                // keeps advancing through every row, accepted or rejected, and is
                                // later reported as TotalRecords.
                                int excelRowIndex = 2;
                                System.Collections.Generic.List<QrCodeResource> qrCodeResources = new System.Collections.Generic.List<QrCodeResource>();
                                #region  URL Type

                                // Each type branch first compares the sheet's last used column
                                // with a fixed width and returns an empty 200 if it differs, then
                                // walks rows until one is blank across the branch's listed
                                // columns. For url the sheet must be exactly 6 columns wide, but
                                // only the 5 listed columns are read and used in the blank-row
                                // test.
                                if (QrCodeType.ToLower() == "url")
                                {
                                    if (workSheet.Dimension.End.Column != 6)
                                    {
                                        return Ok();
                                    }

                                    string[] properties = { "QrCode_Name", "QrCode_Website", "Category_Name", "Sub_Category_Name", "Is_Category_Static" };
                                    // The loop has no row limit. It ends only at the first row
                                    // whose checked cells are all null or empty, so a blank row in
                                    // the middle of the data stops the import there and later rows
                                    // are never read.
                                    while (true)
                                    {
                                        string rowNotEmpty = null;
                                        // rowNotEmpty works as a flag: null means every checked
                                        // cell is empty, and setting it to an empty string marks
                                        // that at least one cell has content.
                                        for (int i = 1; i <= properties.Length; i++)
                                        {
                                            if (workSheet.Cells[excelRowIndex, i].Value != null && !string.IsNullOrEmpty(workSheet.Cells[excelRowIndex, i].Value.ToString()))
                                            {
                                                rowNotEmpty = "";
                                                break;
                                            }
                                        }
                                        if (rowNotEmpty == null)
                                        {
                                            break;
                                        }
                                        // Cells are found by header name through GetColumnIndex,
                                        // so the order of names in properties fixes the expected
                                        // column order, not the header text in row 1. Null cells
                                        // become empty strings through Convert.ToString before
                                        // Trim, so Trim never sees null.
                                        string qrCodeName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Name")].Value).Trim();
                                        string qrCodeWebsite = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Website")].Value).Trim();
                                        string categoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                        string subCategoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                        string isCategoryStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Category_Static")].Value).Trim();

                                        // Required fields are checked in column order and only the
                                        // first missing one is reported. A row lacking both name
                                        // and website yields one error, QrCode Name is empty,
                                        // whose RowNumber is the sheet row. The rejected row then
                                        // counts once in skipCount.
                                        if (string.IsNullOrEmpty(qrCodeName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeWebsite))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode WebSite is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(categoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(subCategoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Sub Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isCategoryStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category isSatic or dynamic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else
                                        {
                                            // Valid rows become entities owned by the header's
                                            // company. The Category_Name and Sub_Category_Name
                                            // cell texts are stored as CategoryID and
                                            // SubCategoryID without any lookup. QrCodeType keeps
                                            // the caller's spelling, so URL stays URL even though
                                            // matching ignored case.
                                            QrCodeResource qrCodeResource = new QrCodeResource();
                                            qrCodeResource.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            qrCodeResource.Name = qrCodeName;
                                            qrCodeResource.QrCodeType = QrCodeType;
                                            qrCodeResource.Website = qrCodeWebsite;
                                            qrCodeResource.CategoryID = categoryName;
                                            qrCodeResource.SubCategoryID = subCategoryName;
                                            if (!string.IsNullOrEmpty(isCategoryStatic))
                                            {
                                                // Only the text static, in any letter case, sets
                                                // IsCategoryStatic to true. Any other non-empty
                                                // value, such as dynamic or yes, sets it to false.
                                                if (isCategoryStatic.ToLower() == "static")
                                                {
                                                    qrCodeResource.IsCategoryStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.IsCategoryStatic = false;
                                                }
                                            }
                                            qrCodeResources.Add(qrCodeResource);
                                            excelRowIndex++;
                                        }
                                    }
                                }
                                #endregion
                                #region Text Type

                                else if (QrCodeType.ToLower() == "text")
                                {
                                    // Text sheets must be exactly 6 columns wide, and all 6 are
                                    // read, including Total_Scan in the last column.
                                    if (workSheet.Dimension.End.Column != 6)
                                    {
                                        return Ok();
                                    }

                                    string[] properties = { "QrCode_Name", "QrCode_Desctiption", "Category_Name", "Sub_Category_Name", "Is_Category_Static", "Total_Scan" };
                                    while (true)
                                    {
                                        string rowNotEmpty = null;
                                        for (int i = 1; i <= properties.Length; i++)
                                        {
                                            if (workSheet.Cells[excelRowIndex, i].Value != null && !string.IsNullOrEmpty(workSheet.Cells[excelRowIndex, i].Value.ToString()))
                                            {
                                                rowNotEmpty = "";
                                                break;
                                            }
                                        }
                                        if (rowNotEmpty == null)
                                        {
                                            break;
                                        }
                                        string qrCodeName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Name")].Value).Trim();
                                        string qrCodeDesctiption = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Desctiption")].Value).Trim();
                                        string categoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                        string subCategoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                        string isCategoryStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Category_Static")].Value).Trim();
                                        // Convert.ToInt32 turns an empty cell into 0, which a
                                        // later check rejects. Non-numeric text throws
                                        // FormatException, which the outer catch turns into a
                                        // whole-import failure with nothing sent to the service.
                                        int totalScan = Convert.ToInt32(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Total_Scan")].Value);
                                        if (string.IsNullOrEmpty(qrCodeName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeDesctiption))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Desctiption is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(categoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(subCategoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Sub Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isCategoryStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category isSatic or dynamic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (totalScan == 0)
                                        {
                                            // A Total_Scan of 0 is treated the same as a missing
                                            // value, so a row cannot be imported with zero scans.
                                            // This check runs last, after every text field has
                                            // passed.
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = " Qrcode totalScan is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else
                                        {
                                            QrCodeResource qrCodeResource = new QrCodeResource();
                                            qrCodeResource.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            qrCodeResource.Name = qrCodeName;
                                            qrCodeResource.QrCodeType = QrCodeType;
                                            qrCodeResource.Desctiption = qrCodeDesctiption;
                                            qrCodeResource.CategoryID = categoryName;
                                            qrCodeResource.SubCategoryID = subCategoryName;
                                            if (!string.IsNullOrEmpty(isCategoryStatic))
                                            {
                                                if (isCategoryStatic.ToLower() == "static")
                                                {
                                                    qrCodeResource.IsCategoryStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.IsCategoryStatic = false;
                                                }
                                            }
                                            qrCodeResources.Add(qrCodeResource);
                                            excelRowIndex++;
                                        }
                                    }
                                }
                                #endregion
                                #region Email Type

                                else if (QrCodeType.ToLower() == "email")
                                {
                                    // Email sheets must be exactly 8 columns wide. The blank-row
                                    // test covers all 8 listed names, while the field reads below
                                    // take the first 7.
                                    if (workSheet.Dimension.End.Column != 8)
                                    {
                                        return Ok();
                                    }

                                    string[] properties = { "QrCode_Name", "QrCode_Website", "QrCode_Subject", "QrCode_Desctiption", "Category_Name", "Sub_Category_Name", "Is_Category_Static", "Total_Scan" };
                                    while (true)
                                    {
                                        string rowNotEmpty = null;
                                        for (int i = 1; i <= properties.Length; i++)
                                        {
                                            if (workSheet.Cells[excelRowIndex, i].Value != null && !string.IsNullOrEmpty(workSheet.Cells[excelRowIndex, i].Value.ToString()))
                                            {
                                                rowNotEmpty = "";
                                                break;
                                            }
                                        }
                                        if (rowNotEmpty == null)
                                        {
                                            break;
                                        }
                                        string qrCodeName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Name")].Value).Trim();
                                        string qrCodeWebsite = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Website")].Value).Trim();
                                        string qrCodeSubject = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Subject")].Value).Trim();
                                        string qrCodeDesctiption = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Desctiption")].Value).Trim();
                                        string categoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                        string subCategoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                        string isCategoryStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Category_Static")].Value).Trim();
                                        if (string.IsNullOrEmpty(qrCodeName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeWebsite))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode WebSite is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeSubject))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Subject is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeDesctiption))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Desctiption is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(categoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(subCategoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Sub Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isCategoryStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category isSatic or dynamic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else
                                        {
                                            // Website, Subject and Desctiption carry the
                                            // email-specific values into the entity. Ownership,
                                            // type and category handling are the same as in the
                                            // url branch.
                                            QrCodeResource qrCodeResource = new QrCodeResource();
                                            qrCodeResource.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            qrCodeResource.Name = qrCodeName;
                                            qrCodeResource.QrCodeType = QrCodeType;
                                            qrCodeResource.Website = qrCodeWebsite;
                                            qrCodeResource.Subject = qrCodeSubject;
                                            qrCodeResource.Desctiption = qrCodeDesctiption;
                                            qrCodeResource.CategoryID = categoryName;
                                            qrCodeResource.SubCategoryID = subCategoryName;
                                            if (!string.IsNullOrEmpty(isCategoryStatic))
                                            {
                                                if (isCategoryStatic.ToLower() == "static")
                                                {
                                                    qrCodeResource.IsCategoryStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.IsCategoryStatic = false;
                                                }
                                            }
                                            qrCodeResources.Add(qrCodeResource);
                                            excelRowIndex++;
                                        }
                                    }
                                }
                                #endregion

                                #region Phone Number

                                else if (QrCodeType.ToLower() == "phone")
                                {
                                    // Phone sheets must be exactly 6 columns wide with 5 read: the
                                    // url layout, but with QrCode_PhoneNo in column 2.
                                    if (workSheet.Dimension.End.Column != 6)
                                    {
                                        return Ok();
                                    }

                                    string[] properties = { "QrCode_Name", "QrCode_PhoneNo", "Category_Name", "Sub_Category_Name", "Is_Category_Static" };
                                    while (true)
                                    {
                                        string rowNotEmpty = null;
                                        for (int i = 1; i <= properties.Length; i++)
                                        {
                                            if (workSheet.Cells[excelRowIndex, i].Value != null && !string.IsNullOrEmpty(workSheet.Cells[excelRowIndex, i].Value.ToString()))
                                            {
                                                rowNotEmpty = "";
                                                break;
                                            }
                                        }
                                        if (rowNotEmpty == null)
                                        {
                                            break;
                                        }
                                        string qrCodeName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Name")].Value).Trim();
                                        string qrCodePhoneNo = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_PhoneNo")].Value).Trim();
                                        string categoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                        string subCategoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                        string isCategoryStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Category_Static")].Value).Trim();
                                        if (string.IsNullOrEmpty(qrCodeName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodePhoneNo))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Phone Number is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(categoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(subCategoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Sub Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isCategoryStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category isSatic or dynamic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else
                                        {
                                            QrCodeResource qrCodeResource = new QrCodeResource();
                                            qrCodeResource.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            qrCodeResource.Name = qrCodeName;
                                            qrCodeResource.QrCodeType = QrCodeType;
                                            // The phone number text is stored as typed, apart from
                                            // trimming. No format or digit check is applied, so
                                            // any non-empty text passes.
                                            qrCodeResource.PhoneNo = qrCodePhoneNo;
                                            qrCodeResource.CategoryID = categoryName;
                                            qrCodeResource.SubCategoryID = subCategoryName;
                                            if (!string.IsNullOrEmpty(isCategoryStatic))
                                            {
                                                if (isCategoryStatic.ToLower() == "static")
                                                {
                                                    qrCodeResource.IsCategoryStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.IsCategoryStatic = false;
                                                }
                                            }
                                            qrCodeResources.Add(qrCodeResource);
                                            excelRowIndex++;
                                        }
                                    }
                                }
                                #endregion
                                #region SMS

                                else if (QrCodeType.ToLower() == "sms")
                                {
                                    // SMS sheets must be exactly 7 columns wide with 6 read: name,
                                    // website and description, then the three category columns.
                                    if (workSheet.Dimension.End.Column != 7)
                                    {
                                        return Ok();
                                    }

                                    string[] properties = { "QrCode_Name", "QrCode_Website", "QrCode_Desctiption", "Category_Name", "Sub_Category_Name", "Is_Category_Static" };
                                    while (true)
                                    {
                                        string rowNotEmpty = null;
                                        for (int i = 1; i <= properties.Length; i++)
                                        {
                                            if (workSheet.Cells[excelRowIndex, i].Value != null && !string.IsNullOrEmpty(workSheet.Cells[excelRowIndex, i].Value.ToString()))
                                            {
                                                rowNotEmpty = "";
                                                break;
                                            }
                                        }
                                        if (rowNotEmpty == null)
                                        {
                                            break;
                                        }
                                        string qrCodeName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Name")].Value).Trim();
                                        string qrCodeWebsite = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Website")].Value).Trim();
                                        string qrCodeDesctiption = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Desctiption")].Value).Trim();
                                        string categoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                        string subCategoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                        string isCategoryStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Category_Static")].Value).Trim();
                                        if (string.IsNullOrEmpty(qrCodeName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeWebsite))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Website is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeDesctiption))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Desctiption Number is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(categoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(subCategoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Sub Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isCategoryStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category isSatic or dynamic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else
                                        {
                                            QrCodeResource qrCodeResource = new QrCodeResource();
                                            qrCodeResource.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            qrCodeResource.Name = qrCodeName;
                                            qrCodeResource.QrCodeType = QrCodeType;
                                            // The SMS branch reuses the Website and Desctiption
                                            // fields for its two text values instead of having
                                            // dedicated properties.
                                            qrCodeResource.Website = qrCodeWebsite;
                                            qrCodeResource.Desctiption = qrCodeDesctiption;
                                            qrCodeResource.CategoryID = categoryName;
                                            qrCodeResource.SubCategoryID = subCategoryName;
                                            if (!string.IsNullOrEmpty(isCategoryStatic))
                                            {
                                                if (isCategoryStatic.ToLower() == "static")
                                                {
                                                    qrCodeResource.IsCategoryStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.IsCategoryStatic = false;
                                                }
                                            }
                                            qrCodeResources.Add(qrCodeResource);
                                            excelRowIndex++;
                                        }
                                    }
                                }
                                #endregion

                                #region Calendar

                                else if (QrCodeType.ToLower() == "calender")
                                {

                                    // The form value is matched against the lowercase text
                                    // calender, while the saved QrCodeType is set to Calendar
                                    // further down. Calendar sheets must be exactly 11 columns
                                    // wide with 10 read.
                                    if (workSheet.Dimension.End.Column != 11)
                                    {
                                        return Ok();
                                    }

                                    string[] properties = { "QrCode_Name", "QrCode_Event_Name", "Start_Date", "End_Date", "Location", "QrCode_Desctiption", "Is_All_Day_Event", "Category_Name", "Sub_Category_Name", "Is_Category_Static" };
                                    while (true)
                                    {
                                        string rowNotEmpty = null;
                                        for (int i = 1; i <= properties.Length; i++)
                                        {
                                            if (workSheet.Cells[excelRowIndex, i].Value != null && !string.IsNullOrEmpty(workSheet.Cells[excelRowIndex, i].Value.ToString()))
                                            {
                                                rowNotEmpty = "";
                                                break;
                                            }
                                        }
                                        if (rowNotEmpty == null)
                                        {
                                            break;
                                        }
                                        string qrCodeName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Name")].Value).Trim();
                                        string qrCodeEventName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Event_Name")].Value).Trim();
                                        // Dates are read as text first. A date-typed Excel cell
                                        // becomes its DateTime.ToString form under the server
                                        // culture, and Convert.ToDateTime later parses it back
                                        // under that same culture.
                                        string startDate = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Start_Date")].Value).Trim();
                                        string endDate = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "End_Date")].Value).Trim();
                                        string location = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Location")].Value).Trim();
                                        string qrCodeDesctiption = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Desctiption")].Value).Trim();
                                        string isAllDayEvent = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_All_Day_Event")].Value).Trim();
                                        string categoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                        string subCategoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                        string isCategoryStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Category_Static")].Value).Trim();

                                        if (string.IsNullOrEmpty(qrCodeName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeEventName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Event Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(startDate))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Start Date is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(endDate))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode End Date is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(location))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Location is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(qrCodeDesctiption))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Desctiption Number is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isAllDayEvent))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Is All Day Event is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(categoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(subCategoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Sub Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isCategoryStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category isSatic or dynamic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else
                                        {
                                            QrCodeResource qrCodeResource = new QrCodeResource();
                                            qrCodeResource.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            qrCodeResource.Name = qrCodeName;
                                            // QrCodeType is fixed to Calendar here instead of
                                            // being copied from the form value, unlike every other
                                            // branch.
                                            qrCodeResource.QrCodeType = "Calendar";
                                            qrCodeResource.Subject = qrCodeEventName;
                                            if (!string.IsNullOrEmpty(startDate))
                                            {
                                                // Both dates were required above, so these blocks
                                                // always run. Convert.ToDateTime throws on text it
                                                // cannot parse, and the exception goes to the outer
                                                // catch, so one bad date aborts the whole import
                                                // with RowNumber 0. No start-before-end comparison
                                                // is made.
                                                DateTime sDate = Convert.ToDateTime(startDate);
                                                qrCodeResource.StartDate = sDate;
                                            }
                                            if (!string.IsNullOrEmpty(endDate))
                                            {
                                                DateTime endtDate = Convert.ToDateTime(endDate);
                                                qrCodeResource.EndDate = endtDate;
                                            }
                                            qrCodeResource.Location = location;
                                            qrCodeResource.Desctiption = qrCodeDesctiption;
                                            if (!string.IsNullOrEmpty(isAllDayEvent))
                                            {
                                                // Only the text true, in any letter case, marks an
                                                // all-day event. Values such as yes or 1 leave
                                                // isAllDays false.
                                                if (isAllDayEvent.ToLower() == "true")
                                                {
                                                    qrCodeResource.isAllDays = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.isAllDays = false;
                                                }
                                            }
                                            qrCodeResource.CategoryID = categoryName;
                                            qrCodeResource.SubCategoryID = subCategoryName;
                                            if (!string.IsNullOrEmpty(isCategoryStatic))
                                            {
                                                if (isCategoryStatic.ToLower() == "static")
                                                {
                                                    qrCodeResource.IsCategoryStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.IsCategoryStatic = false;
                                                }
                                            }
                                            qrCodeResources.Add(qrCodeResource);
                                            excelRowIndex++;
                                        }
                                    }
                                }
                                #endregion

                                #region Wifi

                                else if (QrCodeType.ToLower() == "wifi")
                                {
                                    // Wifi sheets must be exactly 9 columns wide with 8 read.
                                    // Password and Wifi_Type are required like every other column
                                    // in this layout.
                                    if (workSheet.Dimension.End.Column != 9)
                                    {
                                        return Ok();
                                    }

                                    string[] properties = { "QrCode_Name", "SSID_Network_Name", "Password", "Wifi_Type", "Is_Static", "Category_Name", "Sub_Category_Name", "Is_Category_Static" };
                                    while (true)
                                    {
                                        string rowNotEmpty = null;
                                        for (int i = 1; i <= properties.Length; i++)
                                        {
                                            if (workSheet.Cells[excelRowIndex, i].Value != null && !string.IsNullOrEmpty(workSheet.Cells[excelRowIndex, i].Value.ToString()))
                                            {
                                                rowNotEmpty = "";
                                                break;
                                            }
                                        }
                                        if (rowNotEmpty == null)
                                        {
                                            break;
                                        }
                                        string qrCodeName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Name")].Value).Trim();
                                        string sSIDNetworkName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "SSID_Network_Name")].Value).Trim();
                                        string wifiPassword = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Password")].Value).Trim();
                                        string wifiType = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Wifi_Type")].Value).Trim();
                                        string wifiisStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Static")].Value).Trim();
                                        string categoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                        string subCategoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                        string isCategoryStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Category_Static")].Value).Trim();

                                        if (string.IsNullOrEmpty(qrCodeName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(sSIDNetworkName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode SSID Network Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(wifiPassword))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Wifi Password is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(wifiType))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode WifiType is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(wifiisStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Wifi IsStatic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(categoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(subCategoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Sub Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isCategoryStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category isSatic or dynamic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else
                                        {
                                            QrCodeResource qrCodeResource = new QrCodeResource();
                                            qrCodeResource.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            qrCodeResource.Name = qrCodeName;
                                            qrCodeResource.QrCodeType = QrCodeType;
                                            // The network name goes into Subject, the same field
                                            // that holds the calendar event name and the MyQr
                                            // contact name.
                                            qrCodeResource.Subject = sSIDNetworkName;
                                            qrCodeResource.Password = wifiPassword;
                                            qrCodeResource.WifiType = wifiType;

                                            if (!string.IsNullOrEmpty(wifiisStatic))
                                            {
                                                // Is_Static accepts only true, the same rule as the
                                                // all-day flag, while Is_Category_Static looks for
                                                // the word static. Putting static in Is_Static, or
                                                // true in Is_Category_Static, sets that flag to
                                                // false.
                                                if (wifiisStatic.ToLower() == "true")
                                                {
                                                    qrCodeResource.isStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.isStatic = false;
                                                }
                                            }
                                            qrCodeResource.CategoryID = categoryName;
                                            qrCodeResource.SubCategoryID = subCategoryName;
                                            if (!string.IsNullOrEmpty(isCategoryStatic))
                                            {
                                                if (isCategoryStatic.ToLower() == "static")
                                                {
                                                    qrCodeResource.IsCategoryStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.IsCategoryStatic = false;
                                                }
                                            }
                                            qrCodeResources.Add(qrCodeResource);
                                            excelRowIndex++;
                                        }
                                    }
                                }
                                #endregion


                                #region My QrCode

                                else if (QrCodeType.ToLower() == "myqr")
                                {
                                    // MyQr sheets must be exactly 17 columns wide and all 17 are
                                    // read. Every column is required, so a single empty cell
                                    // anywhere rejects the row, and the error names only the first
                                    // empty column.
                                    if (workSheet.Dimension.End.Column != 17)
                                    {
                                        return Ok();
                                    }

                                    string[] properties = { "QrCode_Name", "Name", "Street", "House_Number", "PostCode", "City", "Country", "Organization", "Email", "Office_Number", "Phone_Number", "Web_Link_Name", "Web_Link_URL", "Notes", "Category_Name", "Sub_Category_Name", "Is_Category_Static" };
                                    while (true)
                                    {
                                        string rowNotEmpty = null;
                                        for (int i = 1; i <= properties.Length; i++)
                                        {
                                            if (workSheet.Cells[excelRowIndex, i].Value != null && !string.IsNullOrEmpty(workSheet.Cells[excelRowIndex, i].Value.ToString()))
                                            {
                                                rowNotEmpty = "";
                                                break;
                                            }
                                        }
                                        if (rowNotEmpty == null)
                                        {
                                            break;
                                        }
                                        string qrCodeName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "QrCode_Name")].Value).Trim();
                                        string myQrName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Name")].Value).Trim();
                                        string street = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Street")].Value).Trim();
                                        string houseNumber = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "House_Number")].Value).Trim();
                                        string postCode = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "PostCode")].Value).Trim();
                                        string city = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "City")].Value).Trim();
                                        string country = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Country")].Value).Trim();

                                        string orgainzation = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Organization")].Value).Trim();

                                        string email = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Email")].Value).Trim();

                                        string officeNumber = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Office_Number")].Value).Trim();
                                        string phoneNumber = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Phone_Number")].Value).Trim();
                                        string webLinkName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Web_Link_Name")].Value).Trim();
                                        string webLinkUrl = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Web_Link_URL")].Value).Trim();
                                        string notes = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Notes")].Value).Trim();
                                        string categoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Category_Name")].Value).Trim();
                                        string subCategoryName = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Sub_Category_Name")].Value).Trim();
                                        string isCategoryStatic = Convert.ToString(workSheet.Cells[excelRowIndex, GetColumnIndex(properties, "Is_Category_Static")].Value).Trim();

                                        if (string.IsNullOrEmpty(qrCodeName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "QrCode Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(myQrName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(street))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Street is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(houseNumber))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "House Number is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(postCode))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Post Code is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(city))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "City is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(country))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Country is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(orgainzation))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Organization is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(email))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Email is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(officeNumber))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Office Number is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(phoneNumber))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Phone Number is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(webLinkName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Web Link Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(webLinkUrl))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Web Link URL is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(notes))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Notes is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(categoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(subCategoryName))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Sub Category Name is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else if (string.IsNullOrEmpty(isCategoryStatic))
                                        {
                                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                                            _ierrormsg.RowNumber = excelRowIndex;
                                            _ierrormsg.Reason = "Category isSatic or dynamic is empty.";
                                            errormesg.Add(_ierrormsg);
                                            skipCount++;
                                            excelRowIndex++;
                                        }
                                        else
                                        {
                                            QrCodeResource qrCodeResource = new QrCodeResource();
                                            qrCodeResource.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            qrCodeResource.Name = qrCodeName;
                                            qrCodeResource.QrCodeType = QrCodeType;
                                            // The contact's Name goes into Subject, Country into
                                            // CountryId and Notes into Desctiption. The entity's
                                            // Name keeps the QR code's own name from column 1.
                                            qrCodeResource.Subject = myQrName;
                                            qrCodeResource.Street = street;
                                            qrCodeResource.HouseNo = houseNumber;
                                            qrCodeResource.Postcode = postCode;
                                            qrCodeResource.City = city;
                                            qrCodeResource.CountryId = country;
                                            qrCodeResource.Organization = orgainzation;
                                            qrCodeResource.Email = email;
                                            qrCodeResource.OfficeNo = officeNumber;
                                            qrCodeResource.PhoneNo = phoneNumber;
                                            qrCodeResource.Desctiption = notes;
                                            qrCodeResource.CategoryID = categoryName;
                                            qrCodeResource.SubCategoryID = subCategoryName;
                                            if (!string.IsNullOrEmpty(isCategoryStatic))
                                            {
                                                if (isCategoryStatic.ToLower() == "static")
                                                {
                                                    qrCodeResource.IsCategoryStatic = true;
                                                }
                                                else
                                                {
                                                    qrCodeResource.IsCategoryStatic = false;
                                                }
                                            }
                                            qrCodeResources.Add(qrCodeResource);
                                            excelRowIndex++;
                                        }
                                    }
                                   
                                }
                                #endregion

                                if (qrCodeResources.Count > 0)
                                {
                                    // Imported codes are personal codes, as the personal-code create makes them.
                                    qrCodeResources.ForEach(q => q.TargetType = "PersonalQrCode");
                                    // The service saves the batch and reports InsertedRecords.
                                    // SkipRecords adds the validation rejects to the valid rows
                                    // the service did not insert: 2 rejected, 5 valid and 4
                                    // inserted gives 2 + 5 - 4 = 3.
                                    iresult = _qrCodeResourceService.ImportQrCodeDetail(qrCodeResources);
                                    iresult.SkipRecords = skipCount + qrCodeResources.Count - iresult.InsertedRecords;
                                    // TotalRecords is the sheet index of the first blank row, not
                                    // a count of data rows. Data in rows 2 to 6 stops the loop at
                                    // 7, so 7 is reported for 5 rows.
                                    iresult.TotalRecords = excelRowIndex;
                                    iresult.ErrorList = errormesg;
                                }
                                else
                                {
                                    // With no valid rows the service is not called and
                                    // InsertedRecords is 0. For an unknown QrCode_Type no branch
                                    // runs at all, giving 0 skipped, TotalRecords 2 and an empty
                                    // error list.
                                    iresult.InsertedRecords = qrCodeResources.Count;
                                    iresult.SkipRecords = skipCount;
                                    iresult.TotalRecords = excelRowIndex;
                                    iresult.ErrorList = errormesg;
                                    return Ok(iresult);
                                }


                            }
                        }


                        catch (Exception ex)
                        {
                            // Any exception, whether from a bad date or number, an unreadable file
                            // or the service itself, zeroes all three counts. It appends one entry
                            // with RowNumber 0 that holds the exception's full text, stack trace
                            // included. Row errors collected before the failure stay in the list
                            // ahead of it.
                            ImportErrorMessage _ierrormsg = new ImportErrorMessage();
                            _ierrormsg.RowNumber =0;
                            _ierrormsg.Reason = ex.ToString() ;
                            errormesg.Add(_ierrormsg);
                            iresult.InsertedRecords = 0;
                            iresult.SkipRecords = 0;
                            iresult.TotalRecords = 0;
                            iresult.ErrorList = errormesg;
                        }


                        #endregion
                    }
                    // Also reached when no file was attached. It then returns the iresult created
                    // above, with whatever defaults ImpoerResponseModel has.
                    return Ok(iresult);
                }

            }
            // Reached when QrCode_Type is empty or the userCompanyID header is absent.
            return NotFound();
        }

        /// <summary>
        /// Maps a header name to a sheet column by its position in properties, ignoring case under
        /// the invariant culture. In the url layout, Category_Name sits at array index 2 and so
        /// maps to column 3. An unknown name returns 0, outside Excel's 1-based column range, and
        /// null arguments throw ArgumentNullException.
        /// </summary>
        protected virtual int GetColumnIndex(string[] properties, string columnName)
        {
            if (properties == null)
                throw new ArgumentNullException("properties");

            if (columnName == null)
                throw new ArgumentNullException("columnName");

            for (int i = 0; i < properties.Length; i++)
                if (properties[i].Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return i + 1; //excel indexes start from 1


            return 0;
        }

        /// <summary>
        /// Uses the same id-match rule as Put, but needs no header and does not stamp UpdatedBy or
        /// UpdatedDate. The DTO goes to the service's personal-code update as received, and a
        /// mismatch returns 200 with a message.
        /// </summary>
        [Authorize]
        [Route("UpdatePersonalQrcode")]
        [HttpPut]
        public IActionResult UpdatePersonalQrcode(string id, QrCodeResourceDto objQrCode)
        {
            ResponseModel responseModel = new ResponseModel();
            if (id == objQrCode._id && (!string.IsNullOrEmpty(id)))
            {
                var QrCode = _qrCodeResourceService.UpdatePersonalQrcode(objQrCode);
                return Ok(QrCode);
            }
            else
            {
                responseModel.Message = "Data is Not Found.";

                return Ok(responseModel);
            }
        }
        /// <summary>
        /// A missing header returns 200 with an empty list instead of 404, so the reply looks the
        /// same as a product with no batch numbers. The header only gates the call, and ProductID
        /// alone reaches the service.
        /// </summary>
        [Authorize]
        [Route("GetallQrcodeBatchnumber")]
        [HttpGet]
        public IActionResult GetallQrcodeBatchnumber(string ProductID)
        {
            System.Collections.Generic.List<QrCodeResourceDto> obj_QR = new System.Collections.Generic.List<QrCodeResourceDto>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                obj_QR = _qrCodeResourceService.GetallQrcodeBatchnumber(ProductID);
            }
            return Ok(obj_QR);
        }
        /// <summary>
        /// Lists the QR codes of a product and adds ownership, product name and attribute label to
        /// each. A missing header returns an empty list with 200.
        /// </summary>
        [Authorize]
        [Route("GetAllQrcodeList")]
        [HttpGet]
        public IActionResult GetAllQrcodeList(string ProductID)
        {
            System.Collections.Generic.List<QrCodeResourceDto> obj_QR = new System.Collections.Generic.List<QrCodeResourceDto>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                 obj_QR = _qrCodeResourceService.GetallQrcode(ProductID);
                // A null or empty result skips every lookup and is returned as the service
                // produced it.
                if (obj_QR!=null && obj_QR.Count>0)
                {
                    // The product is fetched once for the whole list, scoped to the header's
                    // company. If nothing is found, or the product has no id, ProductName stays as
                    // the service set it on every code.
                    var obj_Product = _articleProductService.GetArticleProductByID(ProductID,Convert.ToString(Request.Headers["userCompanyID"]));
                    foreach (var QRcode in obj_QR)
                    {
                        // isshow is true only for codes owned by the calling company. The list can
                        // therefore mix in other companies' codes, which come back flagged as not
                        // owned.
                        if(QRcode.UserCompanyID== Convert.ToString(Request.Headers["userCompanyID"]))
                        {
                            QRcode.isshow = true;
                        }
                        else
                        {
                            QRcode.isshow = false;
                        }
                        if (obj_Product!=null && obj_Product._id!=null)
                        {
                            QRcode.ProductName = obj_Product.ArticleName;
                        }
                        // A non-empty TargetID marks the code as tied to a product attribute
                        // combination. The mapping is looked up under the code's own company, not
                        // the caller's.
                        if (!string.IsNullOrEmpty(QRcode.TargetID))
                        {
                            QRcode.isProductAttribute = true;
                            var obj_AttributeValueMap = _attributeValueMapService.GetAttributeValueMappingByID(QRcode.TargetID, QRcode.UserCompanyID);
                            // If no mapping is found, or its id is empty, ProductAttributeName is
                            // left as the service set it, while isProductAttribute has already
                            // become true.
                            if (obj_AttributeValueMap != null && obj_AttributeValueMap._id != null && obj_AttributeValueMap._id != "")
                            {
                                // The label joins the filled values with slashes only when they
                                // run from AttributeValue1 onward without gaps. Red and XL with
                                // the rest empty give Red/XL. Red, then empty, then Cotton matches
                                // no pattern and gives an empty label, as does an all-empty
                                // mapping.
                                if(!string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue1) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue2) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue3) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue4) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue5))
                                {
                                    QRcode.ProductAttributeName = obj_AttributeValueMap.AttributeValue1 + "/" + obj_AttributeValueMap.AttributeValue2 + "/" + obj_AttributeValueMap.AttributeValue3 + "/" + obj_AttributeValueMap.AttributeValue4 + "/" + obj_AttributeValueMap.AttributeValue5;
                                }
                                else if (!string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue1) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue2) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue3) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue4) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue5))
                                {
                                    QRcode.ProductAttributeName = obj_AttributeValueMap.AttributeValue1 + "/" + obj_AttributeValueMap.AttributeValue2 + "/" + obj_AttributeValueMap.AttributeValue3 + "/" + obj_AttributeValueMap.AttributeValue4;
                                }
                                else if (!string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue1) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue2) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue3) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue4) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue5))
                                {
                                    QRcode.ProductAttributeName = obj_AttributeValueMap.AttributeValue1 + "/" + obj_AttributeValueMap.AttributeValue2 + "/" + obj_AttributeValueMap.AttributeValue3 ;
                                }
                                else if (!string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue1) && !string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue2) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue3) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue4) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue5))
                                {
                                    QRcode.ProductAttributeName = obj_AttributeValueMap.AttributeValue1 + "/" + obj_AttributeValueMap.AttributeValue2 ;
                                }
                                else if (!string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue1) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue2) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue3) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue4) && string.IsNullOrEmpty(obj_AttributeValueMap.AttributeValue5))
                                {
                                    QRcode.ProductAttributeName =  obj_AttributeValueMap.AttributeValue1;
                                }
                                else 
                                {
                                    QRcode.ProductAttributeName = "";
                                }
                            }
                        }
                    }
                }
            }
            return Ok(obj_QR);
        }

        /// <summary>
        /// Takes the company id from the query string rather than the userCompanyID header, and
        /// uses GET to change a stored quantity. The service result is returned without checks on
        /// id or quantity.
        /// </summary>
        [Authorize]
        [Route("UpdateQrCodeResourceBulkQrCodeQuantity")]
        [HttpGet]
        public IActionResult UpdateQrCodeResourceBulkQrCodeQuantity(string id,int bulkQrCodeQuantity, string userCompanyID)
        {

                var QrCode = _qrCodeResourceService.UpdateQrCodeResourceBulkQrCodeQuantity(id, bulkQrCodeQuantity, userCompanyID);
                return Ok(QrCode);
            
        }

        /// <summary>
        /// Has no [Authorize] attribute, so it answers callers without a token. It returns whatever
        /// the service reports for the mapId and mapTarget pair.
        /// </summary>
        [Route("CheckIsQrCodePasswordSet")]
        [HttpGet]
        public IActionResult CheckIsQrCodePasswordSet(string mapId, string mapTarget)
        {
            var qrCodeResource = _qrCodeResourceService.CheckIsQrCodePasswordSet(mapId, mapTarget);
            return Ok(qrCodeResource);
        }

        /// <summary>
        /// Also open without a token. The candidate password arrives as a query string value, and
        /// only the service's boolean verdict is returned, never the stored value.
        /// </summary>
        [Route("CheckQrCodePassword")]
        [HttpGet]
        public IActionResult CheckQrCodePassword(string id, string QrCodePassword)
        {
            bool result = _qrCodeResourceService.CheckQrCodePassword(id, QrCodePassword);
            return Ok(result);
        }
        /// <summary>
        /// The route id must match QRCodeID in the body and be non-empty. Every outcome is a 200
        /// whose ResponseModel carries Success or Error in ResponseType, so callers must read that
        /// field rather than the status code.
        /// </summary>
        [Authorize]
        [Route("UpdateQrCodePassword")]
        [HttpPut]
        public IActionResult UpdateQrCodePassword(string id, QrCodePasswordModel qrCodePasswordModel)
        {
            ResponseModel responseModel = new ResponseModel();
            if (id == qrCodePasswordModel.QRCodeID && (!string.IsNullOrEmpty(id)))
            {
                var result = _qrCodeResourceService.UpdateQrCodePassword(qrCodePasswordModel);
                if (result)
                {
                    responseModel.ResponseType = "Success";
                    responseModel.Message = "QrCode password is updated successfully.";
                }
                else
                {
                    responseModel.ResponseType = "Error";
                    responseModel.Message = "QrCode password is not updated.";
                }
            }
            else
            {
                responseModel.ResponseType = "Error";
                responseModel.Message = "Please insert valid data.";
            }
           
            return Ok(responseModel);
        }





        /// <summary>
        /// App-side create: AutoMapper turns the DTO into a QrCodeResource entity, which goes to
        /// AppCreateQrCode. The web Create passes the DTO itself instead. A null body gives 404,
        /// and no header is read.
        /// </summary>
        [Authorize]
        [Route("AppCreate")]
        [HttpPost]
        public IActionResult AppPost(QrCodeResourceDto objQrCode)

        {
            if (objQrCode != null)
            {
                var Rest_qrcode = _mapper.Map<QrCodeResource>(objQrCode);
                
                var Mapped_qrcode = _qrCodeResourceService.AppCreateQrCode(Rest_qrcode);
                return Ok(Mapped_qrcode);
            }
            else
            {
                return NotFound();
            }
        }

      

        /// <summary>
        /// App-side update with the same id-match rule as Put, but without a header check or
        /// UpdatedBy stamping. The mapped entity goes to AppUpdateQrCode, and a mismatch returns
        /// 200 with a Data is Not Found message.
        /// </summary>
        [Authorize]
        [Route("AppUpdate")]
        [HttpPut]
        public IActionResult AppPut(string id, QrCodeResourceDto objQrCode)
        {
            ResponseModel responseModel = new ResponseModel();
            if (id == objQrCode._id && (!string.IsNullOrEmpty(id)))
            {
                var Rest_qrcode = _mapper.Map<QrCodeResource>(objQrCode);
                
                var Mapped_qrcode = _qrCodeResourceService.AppUpdateQrCode(Rest_qrcode);
                return Ok(Mapped_qrcode);
            }

            responseModel.Message = "Data is Not Found.";

            return Ok(responseModel);
        }




        /// <summary>
        /// Synchronous counterpart of Delete for app clients. The same empty-id and header rules
        /// apply, with 404 on either failure and the service's boolean otherwise.
        /// </summary>
        [Authorize]
        [Route("AppDelete")]
        [HttpDelete]
        public IActionResult AppDelete(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    bool result =  _qrCodeResourceService.AppDeleteQrCode(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(result);
                }
            }
            return NotFound();
        }

        /// <summary>
        /// Needs a token but no header. Unlike GetByID, it fills only ImagePath from the
        /// MyQrCodeImage upload and leaves Image_id as the service returned it.
        /// </summary>
        [Authorize]
        [Route("AppByIdWithOutUserID")]
        [HttpGet]
        public IActionResult AppGetByIDWithOutUserID(string id)
        {

            var qrCodeResourceDto = _qrCodeResourceService.GetQrCodeByIDWithOutUserID(id);
            if (qrCodeResourceDto != null)
            {
                var fileUpload = _fileUploadService.GetFileUploadByFileType(qrCodeResourceDto.UserCompanyID, qrCodeResourceDto._id, "MyQrCodeImage");
                if (fileUpload != null)
                {
                    qrCodeResourceDto.ImagePath = fileUpload.FilePath;
                }
                return Ok(qrCodeResourceDto);
            }
            else
            {
                return NotFound();
            }
        }


        /// <summary>
        /// The app search needs only userCompanyID, not subUserCompanyID. It returns the service
        /// result without the owner-name and profile-image enrichment that the web search adds, and
        /// it passes ownername after subcategoryId.
        /// </summary>
        [Authorize]
        [Route("APPSearchPagination")]
        [HttpGet]
        public IActionResult AppGetSearchPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string qrCodeName, string categoryId,string ownername, string subcategoryId)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var qrCodeListResource = _qrCodeResourceService.AppGetQrCodeSearchAndPagination(sortingColumnName, ascDesc, pageNo, pageSize, qrCodeName, categoryId, subcategoryId, ownername, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(qrCodeListResource);
            }
            else
            {
                return NotFound();
            } 
        }
    }
}
