/*
 * Stores uploaded files as blobs in an Azure Storage container and keeps a record for each one
 * through FileUploadService, scoped by the caller's "userCompanyID" request header. The form-based
 * endpoints (Create, Update, createBackgroundImage) pass each IFormFile to AddAllBlobFileAsync.
 * That method returns a generated blob name, which becomes both FilePath and FileName of the
 * record. The app endpoints take base64 bytes or names of existing blobs, then upload them through
 * AppAddAllBlobFileAsync or copy them server-side through BlobFileAsynccpoypaste. They check the
 * summed size against the company's storage allowance before saving all records in one call.
 * Deletes call RemovedBlobFileAsync before the record goes, and replacements subtract the old size
 * from the storage count and add the new size, charging the parent company when one is set.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using MongoDB.Bson;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// The class-level Authorize applies to every action here, including the blob helper methods,
    /// which are public and routed, so they can be reached over HTTP as well as called directly.
    /// CORS uses the policy registered under the name AllowOrigin.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [ApiController]
    [Authorize]
    [Route("api/FileUpload")]
    public class FileUploadController : ControllerBase
    {
        /// <summary>
        /// Reads, creates, updates and deletes the file records; every record this controller
        /// writes stores the blob name in both FilePath and FileName.
        /// </summary>
        private readonly FileUploadService _fileUploadService;
        /// <summary>
        /// Used only by Update, to find the company that owns an article product when the file type
        /// is a size table.
        /// </summary>
        private readonly ArticleProductService _articleProductService;
        /// <summary>
        /// Used only by SaveYouTubeLink, to take the owner of an article segment for segment
        /// videos.
        /// </summary>
        private readonly ArticleProductSegmentService _articleProductSegmentService;
        /// <summary>
        /// Resolves a company so storage can be charged to its ParentID when set, or to the company
        /// itself otherwise.
        /// </summary>
        private readonly UserCompanyService _userCompanyService;
        /// <summary>
        /// Adds to, subtracts from and checks the per-company data storage count; sizes passed in
        /// are byte counts from file records or uploads.
        /// </summary>
        private readonly UserPackageFeatureService _userPackageFeatureService;
        /// <summary>
        /// Only AppPostWithOutFileSize reads this, for WebRootPath.
        /// </summary>
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        /// <summary>
        /// Supplies BlobStorage:StorageConnectionString and BlobStorage:StorageContainerName, which
        /// are read again on every blob helper call.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// The blob helpers write caught exceptions here and then return an empty or false result
        /// instead of throwing.
        /// </summary>
        private readonly ErrorLogService _errorLogService;


        /// <summary>
        /// All dependencies come from dependency injection; the constructor only stores them and
        /// checks none of them.
        /// </summary>
        public FileUploadController(FileUploadService fileUploadService, ArticleProductService articleProductService,
            ArticleProductSegmentService articleProductSegmentService, UserPackageFeatureService userPackageFeatureService,
            UserCompanyService userCompanyService, IHostingEnvironment environment, IConfiguration iConfig,
            ErrorLogService errorLogService, IMapper mapper, ILogger<FileUploadController> logger)
        {
            _fileUploadService = fileUploadService;
            _articleProductService = articleProductService;
            _articleProductSegmentService = articleProductSegmentService;
            _userCompanyService = userCompanyService;
            _userPackageFeatureService = userPackageFeatureService;
            _environment = environment;
            _mapper = mapper;
            _logger = logger;
            _configuration = iConfig;
            _errorLogService = errorLogService;
        }
        /// <summary>
        /// Lists the records for the header's company, filtered by targetID and FileType as the
        /// service applies them. Without the header the action answers 404, not 400 or 401.
        /// </summary>
        [HttpGet]
        public IActionResult Get(string targetID, string FileType)
        {
            // Count > 0 only tests that the header was sent; an empty value passes. If the header
            // is sent several times, Convert.ToString yields the values joined by commas.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<FileUpload> objMenuList = _fileUploadService.GetAllFileUpload(Convert.ToString(Request.Headers["userCompanyID"]), targetID, FileType);
                return Ok(objMenuList);
            }
            return NotFound();
        }
        /// <summary>
        /// Returns the service's record for the id within the header's company as is, including
        /// when the lookup finds nothing.
        /// </summary>
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                FileUpload objMenu = _fileUploadService.GetFileUploadByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objMenu);
            }
            return NotFound();
        }

        /// <summary>
        /// Uploads each posted file to blob storage and creates one record per upload that returned
        /// a blob name while targetId is set. It answers with the list of created records, or with
        /// an empty FileUpload when none was created.
        /// </summary>
        [Route("Create")]
        [HttpPost]
        public async Task<IActionResult> Post([FromForm] IFormCollection form)
        {
            // Fallback body for every path that creates nothing: missing header, no files, no
            // record saved, or an exception.
            FileUpload objFile = new FileUpload();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                try
                {
                    if (HttpContext.Request.Form.Files.Count() > 0)
                    {
                        List<FileUpload> retval = new List<FileUpload>();
                        // These form fields are read once and shared by every file in the request.
                        // A missing key gives StringValues.Empty, whose ToString is an empty
                        // string, so none of these is null.
                        string Alt = form["alt"].ToString();
                        string TargetID = form["targetId"].ToString();
                        string FileType = form["fileType"].ToString();
                        string ExternalLink = form["externalLink"].ToString();
                        // A missing or empty displayOrder becomes 0, and "3" becomes 3. A
                        // non-numeric value such as "x" makes Convert.ToInt32 throw, which lands
                        // in the catch below and returns the empty object.
                        int DisplayOrder = !String.IsNullOrEmpty(form["displayOrder"]) ? Convert.ToInt32(form["displayOrder"]) : 0;
                        // Iterates HttpContext.Request.Form.Files, the same request form that was
                        // bound to the form parameter. Each file gets its own blob and record.
                        foreach (var file in HttpContext.Request.Form.Files)
                        {
                            if (file != null)
                            {
                                string newFileName = System.Guid.NewGuid().ToString();
                                // Path.GetExtension keeps the dot and the case, so "Photo.JPG"
                                // yields ".JPG", which is stored as FileExtension.
                                var extension = Path.GetExtension(file.FileName);

                                ///--------------Blob Upload----------------

                                string response = "";
                                // Returns the new blob name, such as "<guid>.JPG", or an empty
                                // string when the upload failed; the failure is already logged
                                // inside the helper.
                                var res = await AddAllBlobFileAsync(file);
                                response = res;

                                ///--------------Blob Upload----------------

                                if (!string.IsNullOrEmpty(TargetID) && !string.IsNullOrEmpty(response))
                                {
                                    // The blob name goes into both FilePath and FileName, while
                                    // the client's name is kept in OriginalFileName. FileSize is
                                    // the IFormFile length in bytes.
                                    FileUpload objFileUpload = new FileUpload();
                                    objFileUpload.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                    objFileUpload.FilePath = response;
                                    objFileUpload.FileName = response;
                                    objFileUpload.OriginalFileName = file.FileName;
                                    objFileUpload.FileSize = file.Length;
                                    objFileUpload.FileExtension = extension;
                                    objFileUpload.DisplayOrder = DisplayOrder;
                                    objFileUpload.FileType = FileType;
                                    objFileUpload.TargetID = TargetID;
                                    objFileUpload.ExternalLink = ExternalLink;
                                    objFileUpload.Alt = Alt;

                                    // A record counts as created only when the service returns it
                                    // with a non-empty _id.
                                    FileUpload objFul = _fileUploadService.CreateFileUpload(objFileUpload);
                                    if (objFul != null && !string.IsNullOrEmpty(objFul._id))
                                    {
                                        retval.Add(objFul);
                                    }
                                }

                            }
                        }

                        // If no file produced a record, control falls through to the empty-object
                        // response rather than an error status.
                        if (retval.Count > 0) { 
                            return Ok(retval);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a bad displayOrder, ends with the same empty object
                    // as the no-file case, and the client gets no message.
                    objFile = new FileUpload();
                }
            }
            return Ok(objFile);
        }



        /// <summary>
        /// Replaces the file behind an existing record, or creates a record when none is found, and
        /// keeps the storage count in step. The record is chosen by id when given, else by header
        /// company, targetId and fileType.
        /// </summary>
        [Route("Update")]
        [HttpPut]
        public async Task<IActionResult> Put(string id, [FromForm] IFormCollection form)
        {
            // Returned when nothing was written; after an exception it carries ResponseType
            // "Error" and the exception message.
            ResponseModel objResponseModel = new ResponseModel();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                try
                {
                    if (HttpContext.Request.Form.Files.Count() > 0)
                    {
                        FileUpload retval = new FileUpload();
                        // Reads Request.Form directly; the values are the same as in the bound
                        // form parameter, and missing keys give empty strings.
                        string Alt = Request.Form["alt"].ToString();
                        string TargetID = Request.Form["targetId"].ToString();
                        string FileType = Request.Form["fileType"].ToString();
                        string ExternalLink = Request.Form["externalLink"].ToString();
                        // Same rule as Create: empty gives 0, and non-numeric text throws into the
                        // catch block.
                        int DisplayOrder = !String.IsNullOrEmpty(Request.Form["displayOrder"]) ? Convert.ToInt32(Request.Form["displayOrder"]) : 0;
                        // The owner written to the record and charged for storage; it starts as
                        // the header's company and may change below.
                        string UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);

                        // ToLower makes the match case-insensitive, so "SizeTable" and "sizetable"
                        // both take this branch. A missing fileType is an empty string here, not
                        // null.
                        if (FileType.ToLower() == "sizetable")
                        {
                            // For size tables the owner becomes the company of the article product
                            // named by TargetID. If no product is found, the header's company
                            // stays the owner.
                            ArticleProduct articleProduct = _articleProductService.GetArticleProduct(TargetID);
                            if (articleProduct != null)
                            {
                                UserCompanyID = articleProduct.UserCompanyID;
                            }
                        }

                        // Each file repeats the lookup below. When it finds the record written for
                        // the previous file, that blob is removed and replaced, so with an id
                        // given the last file wins and retval holds its result.
                        foreach (var file in HttpContext.Request.Form.Files)
                        {
                            if (file != null)
                            {
                                var extension = Path.GetExtension(file.FileName);
                                string response = "";
                                // The new blob is uploaded before the old one is touched. If the
                                // upload fails, response is empty and the existing record and blob
                                // stay as they were.
                                var ress = await AddAllBlobFileAsync(file);
                                response = ress;
                                if (!string.IsNullOrEmpty(TargetID) && !string.IsNullOrEmpty(response))
                                {
                                    // An id takes precedence. Without one, the record is looked up
                                    // by the header's company, target and file type; both lookups
                                    // use the header company even when UserCompanyID was changed
                                    // for a size table.
                                    FileUpload objFileUpload = !string.IsNullOrEmpty(id) ? _fileUploadService.GetFileUploadByID(id, Convert.ToString(Request.Headers["userCompanyID"])) : _fileUploadService.GetFileUploadByFileType(Convert.ToString(Request.Headers["userCompanyID"]), TargetID, FileType);
                                    // A record with an _id is replaced in place; anything else
                                    // leads to the create branch below.
                                    if (objFileUpload != null && !string.IsNullOrEmpty(objFileUpload._id))
                                    {
                                        // Only a positive old size is subtracted. For example,
                                        // replacing a 2,000,000-byte file with a 500,000-byte one
                                        // under a company whose ParentID is P lowers P's count by
                                        // 2,000,000 here and raises it by 500,000 after the
                                        // update.
                                        if (objFileUpload.FileSize > 0)
                                        {
                                            // The company charged is UserCompanyID, which is the
                                            // product's company for size tables and the header's
                                            // company otherwise.
                                            UserCompany userCompany = _userCompanyService.GetUserCompanyByID(UserCompanyID);
                                            if (userCompany != null && !String.IsNullOrEmpty(userCompany._id))
                                            {
                                                if (!string.IsNullOrEmpty(userCompany.ParentID))
                                                {
                                                    bool canReduceDataStorageCountUsed = _userPackageFeatureService.ReduseDataStorageCountUsed(userCompany.ParentID, objFileUpload.FileSize);
                                                }
                                                else
                                                {
                                                    bool canReduceDataStorageCountUsed = _userPackageFeatureService.ReduseDataStorageCountUsed(userCompany._id, objFileUpload.FileSize);
                                                }
                                            }
                                        }

                                        // Removes the blob of the file being replaced. The result
                                        // is not checked, so the record is updated whether or not
                                        // the old blob was deleted.
                                        var res = await RemovedBlobFileAsync(objFileUpload.FilePath);

                                        // Every field is overwritten while _id stays, so
                                        // UpdateFileUpload writes to the same record. The owner
                                        // may change here to the size table's product company.
                                        objFileUpload.UserCompanyID = UserCompanyID;
                                        objFileUpload.FilePath = response;
                                        objFileUpload.FileName = response;
                                        objFileUpload.OriginalFileName = file.FileName;
                                        objFileUpload.FileSize = file.Length;
                                        objFileUpload.FileExtension = extension;
                                        objFileUpload.DisplayOrder = DisplayOrder;
                                        objFileUpload.FileType = FileType;
                                        objFileUpload.TargetID = TargetID;
                                        objFileUpload.ExternalLink = ExternalLink;
                                        objFileUpload.Alt = Alt;
                                        
                                        // retval now holds what the service returned, and only a
                                        // result with _id and UserCompanyID leads to the storage
                                        // increase below.
                                        retval = _fileUploadService.UpdateFileUpload(objFileUpload);
                                        if (retval != null && !String.IsNullOrEmpty(retval._id) && !String.IsNullOrEmpty(retval.UserCompanyID))
                                        {
                                            // The new size is charged to the updated record's
                                            // company, or to its parent when ParentID is set. This
                                            // mirrors the subtraction done before the update.
                                            UserCompany userCompany = _userCompanyService.GetUserCompanyByID(retval.UserCompanyID);
                                            if (userCompany != null && !String.IsNullOrEmpty(userCompany._id))
                                            {
                                                if (!string.IsNullOrEmpty(userCompany.ParentID))
                                                {
                                                    bool canAddDataStorageCountUsed = _userPackageFeatureService.AddDataStorageCountUsed(userCompany.ParentID, retval.FileSize);
                                                }
                                                else
                                                {
                                                    bool canAddDataStorageCountUsed = _userPackageFeatureService.AddDataStorageCountUsed(userCompany._id, retval.FileSize);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No existing record matched, so a new one is built from
                                        // the same form values and charged to UserCompanyID.
                                        FileUpload objNewFu = new FileUpload();
                                        objNewFu.UserCompanyID = UserCompanyID;
                                        objNewFu.FilePath = response;
                                        objNewFu.FileName = response;
                                        objNewFu.OriginalFileName = file.FileName;
                                        objNewFu.FileSize = file.Length;
                                        objNewFu.FileExtension = extension;
                                        objNewFu.DisplayOrder = DisplayOrder;
                                        objNewFu.FileType = FileType;
                                        objNewFu.TargetID = TargetID;
                                        objNewFu.ExternalLink = ExternalLink;
                                        objNewFu.Alt = Alt;
                                        FileUpload objFul = _fileUploadService.CreateFileUpload(objNewFu);
                                        if (objFul != null && !string.IsNullOrEmpty(objFul._id))
                                        {
                                            // retval is replaced only by a saved record; otherwise
                                            // it keeps its earlier value, such as the empty object
                                            // it started as.
                                            retval = objFul;
                                        }
                                        // The storage increase for a new record follows the same
                                        // parent-or-self rule as the update branch.
                                        if (retval != null && !String.IsNullOrEmpty(retval._id) && !String.IsNullOrEmpty(retval.UserCompanyID))
                                        {
                                            UserCompany userCompany = _userCompanyService.GetUserCompanyByID(retval.UserCompanyID);
                                            if (userCompany != null && !String.IsNullOrEmpty(userCompany._id))
                                            {
                                                if (!string.IsNullOrEmpty(userCompany.ParentID))
                                                {
                                                    bool canAddDataStorageCountUsed = _userPackageFeatureService.AddDataStorageCountUsed(userCompany.ParentID, retval.FileSize);
                                                }
                                                else
                                                {
                                                    bool canAddDataStorageCountUsed = _userPackageFeatureService.AddDataStorageCountUsed(userCompany._id, retval.FileSize);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // retval starts as an empty FileUpload, so an empty _id means no file was
                        // written. The response then falls through to the model, which has no type
                        // or message.
                        if (!string.IsNullOrEmpty(retval._id))
                            return Ok(retval);
                    }
                }
                catch (Exception ex)
                {
                    // The exception message goes back to the client inside a 200 response.
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = ex.Message;
                }
            }
            return Ok(objResponseModel);
        }


        /// <summary>
        /// Applies the display order of each posted item that has an _id. Unlike the other
        /// endpoints, it does not read the userCompanyID header.
        /// </summary>
        [Route("UpdateDisplayOrder")]
        [HttpPut]
        public IActionResult PutDisplayOrder(List<FileUploadDto> objFileUpload)
        {
            // ResponseType stays unset unless some update succeeds.
            ResponseModel objResponseModel = new ResponseModel();
            // A null or empty list only sets Message, to "Data is Not Found.", and leaves
            // ResponseType empty.
            if (objFileUpload != null && objFileUpload.Count>0)
            {
                foreach (FileUploadDto model in objFileUpload) { 
                    if (!string.IsNullOrEmpty(model._id))
                    {
                        // Each item is saved separately. One success is enough for "Success": with
                        // three items where only one update returns true, the response still says
                        // Success.
                        bool response = _fileUploadService.UpdateDisplayOrderNumber(model);
                        if (response)
                        {
                            objResponseModel.ResponseType = "Success";
                        }
                    }  
                
                }
            }else
            {
                objResponseModel.Message = "Data is Not Found.";
            }
            return Ok(objResponseModel);
        }
        /// <summary>
        /// Deletes one record and, for uploaded files, its blob. Returns true only when the record
        /// deletion succeeded; it returns false on an empty id, a missing header or an unknown id.
        /// </summary>
        [Route("Delete")]
        [HttpDelete]
        public async Task<IActionResult> Delete(string id)
        {
            bool retval = false;
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    // The record is found by id alone, while the deletion below is scoped to the
                    // header's company.
                    FileUpload objDetail = await _fileUploadService.GetFileDetailByID(id);
                    if (objDetail != null && !String.IsNullOrEmpty(objDetail._id))
                    {
                        // Records for YouTube links have no blob, so they skip the blob removal
                        // and go straight to record deletion.
                        if (!objDetail.IsYouTubeLink)
                        {
                            // The blob is removed first. If RemovedBlobFileAsync returns false,
                            // because of an exception, an empty FilePath or another company's
                            // record for that name, the record is kept and the result is false.
                            var removed = await RemovedBlobFileAsync(objDetail.FilePath);
                            if (removed)
                            {
                                bool response = await _fileUploadService.DeleteFileUpload(id, Convert.ToString(Request.Headers["userCompanyID"]));
                                if (response)
                                {
                                    retval = true;
                                }
                            }
                        }
                        else
                        {
                            bool response = await _fileUploadService.DeleteFileUpload(id, Convert.ToString(Request.Headers["userCompanyID"]));
                            if (response)
                            {
                                retval = true;
                            }
                        }



                    }
                }
            }
            return Ok(retval);
        }

        /// <summary>
        /// Saves a YouTube link record through the service and returns its result. Without the
        /// header, UserCompanyID is an empty string, since StringValues.Empty converts to "".
        /// </summary>
        [Route("SaveYouTubeLink")]
        [HttpPost]
        public IActionResult SaveYouTubeLink(SaveYouTubeModel objModel)
        {
            string UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);

            // The comparison is case-insensitive. For segment videos the owner is taken from the
            // segment, which is looked up by TargetID without any company filter.
            if (objModel.FileType.ToLower() == "articlesegmentvideo")
            {
                ArticleProductSegment articleProductSegment = _articleProductSegmentService.GetArticleProductSegmentByIDWithoutuserid(objModel.TargetID);
                if (articleProductSegment != null)
                {
                    UserCompanyID = articleProductSegment.UserCompanyID;
                }
            }

            // The owner is written onto the posted model before it is passed to the service.
            objModel.UserCompanyID = UserCompanyID;

            var resp = _fileUploadService.SaveYouTubeLink(objModel);
            return Ok(resp);
        }

        /// <summary>
        /// Passes a certificate mapping to the service and returns its result; a null body gives
        /// 404.
        /// </summary>
        [Route("UpdateArticleCertificate")]
        [HttpPost]
        public IActionResult UpdateArticleCertificate(ArticleCertificateMappingDto objModel)
        {
            if (objModel != null)
            {
                var response = _fileUploadService.UpdateArticleCertificateMapping(objModel);
                return Ok(response);
            }
            return NotFound();
        }

        /// <summary>
        /// Deletes every record for the target id, company and file type, then removes their blobs.
        /// Answers true when any record was deleted and false when none was; an empty id, or a
        /// missing header, gives 404.
        /// </summary>
        [Route("DeleteSizeTable")]
        [HttpDelete]
        public async Task<IActionResult> DeleteSizeTable(string id, string fileType)
        {
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    // The service returns the deleted records so their blob names are still known
                    // after the rows are gone.
                    List<FileUpload> objDetail = await _fileUploadService.DeleteFileUploadByTargetIdMaltiple(id, Convert.ToString(Request.Headers["userCompanyID"]), fileType);
                    if (objDetail.Count() > 0)
                    {
                        foreach (var item in objDetail)
                        {
                            // Blob removal results are ignored, so a blob that could not be
                            // removed does not change the true response.
                            await RemovedBlobFileAsync(item.FilePath);
                        }

                        return Ok(true);
                    }
                    return Ok(false);
                }
            }
            return NotFound();
        }


        /// <summary>
        /// Uploads one IFormFile as a new blob and returns its generated name, or an empty string
        /// on null input or failure. It is also an HTTP action at its own route.
        /// </summary>
        [HttpPost]
        [Route("AddAllBlobFileAsync")]
        public async Task<string> AddAllBlobFileAsync(IFormFile files)
        {
            string responseData = "";
            try
            {
                if (files != null)
                {
                    var extension = Path.GetExtension(files.FileName);
                    // Despite the variable name, this is the full storage connection string given
                    // to CloudStorageAccount.Parse.
                    string accountname = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    string containerName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");

                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(accountname);
                    CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                    CloudBlobContainer container = blobClient.GetContainerReference(containerName);
                    // BlobContainerPublicAccessType.Blob allows anonymous reads of individual
                    // blobs by name, but not listing of the container. It is applied to the
                    // container on every upload.
                    BlobContainerPermissions permissions = new BlobContainerPermissions
                    {
                        PublicAccess = BlobContainerPublicAccessType.Blob
                    };

                    // The blob name is a fresh GUID plus the original extension, so "report.pdf"
                    // is stored as "<guid>.pdf". Two uploads of the same file never share a blob.
                    string systemFileName = $"{Guid.NewGuid()}{extension}";
                    await container.SetPermissionsAsync(permissions);
                    byte[] dataFiles;
                    // The whole upload is buffered in memory. The byte array length equals the
                    // file's length, and that array is what gets uploaded.
                    using (var target = new MemoryStream())
                    {
                        files.CopyTo(target);
                        dataFiles = target.ToArray();
                    }
                    CloudBlockBlob blob = container.GetBlockBlobReference(systemFileName);
                    // The client's content type is kept so that the blob is served with it; when
                    // none is sent, the storage default applies.
                    if (files.ContentType != null && files.ContentType != "")
                    {
                        blob.Properties.ContentType = files.ContentType;
                    }
                    await blob.UploadFromByteArrayAsync(dataFiles, 0, dataFiles.Length);
                    string blobURL = "https://files.example/sampleimage/" + systemFileName;
                    // Only the blob name is returned, not an address. Callers store it as both
                    // FilePath and FileName of the record.
                    responseData = systemFileName;
                }
               
              
                return responseData;
            }
            catch (Exception ex)
            {
                // The error is recorded under this method's name with the message and any inner
                // exception text. The caller receives an empty string and treats it as a failed
                // upload.
                var errorLog = new ErrorLog();
                errorLog.ErrorSection = "AddAllBlobFileAsync";
                errorLog.ShortDescription = ex.Message.ToString();
                errorLog.FullDescription = ex.InnerException?.ToString();
                _errorLogService.CreateErrorLog(errorLog);
                responseData = "";
            }
            return responseData;
        }



        /// <summary>
        /// Deletes a blob by name and reports true when deletion went ahead, including when the
        /// blob did not exist. It returns false for an empty name, a name recorded for another
        /// company, or an exception. It is also a routed GET action.
        /// </summary>
        [HttpGet]
        [Route("RemovedBlobFileAsync")]
        public async Task<bool> RemovedBlobFileAsync(string fileName)
        {
            bool responseData = false;
            try
            {
                // A blob that a live file row of another company names is not removed.
                var fileDetail = _fileUploadService.AppGetFileDetailByFileName(fileName);
                // Allowed when the name is non-empty and either no record uses it or the record's
                // UserCompanyID equals the header value.
                if (!string.IsNullOrEmpty(fileName) && (fileDetail == null || fileDetail.UserCompanyID == Convert.ToString(Request.Headers["userCompanyID"])))
                {
                    // The connection and container are resolved on each call, the same way as in
                    // the upload helper.
                    string accountname = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(accountname);
                    CloudBlobClient myblobCient = storageAccount.CreateCloudBlobClient();
                    string containerName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    CloudBlobContainer container = myblobCient.GetContainerReference(containerName);
                    CloudBlob blob = container.GetBlobReference(fileName);
                    if (blob != null)
                    {
                        // DeleteIfExistsAsync does not fail on a missing blob, so a name that is
                        // already gone still yields true below.
                        var resid = await blob.DeleteIfExistsAsync();
                    }
                    responseData = true;
                }
            }
            catch (Exception ex)
            {
                var errorLog = new ErrorLog();
                errorLog.ErrorSection = "RemovedBlobFileAsync";
                errorLog.ShortDescription = ex.Message.ToString();
                errorLog.FullDescription = ex.InnerException?.ToString();
                _errorLogService.CreateErrorLog(errorLog);
                // Exceptions are logged and reported as false, which callers such as Delete and
                // AppDelete use to keep the record.
                return responseData = false;
            }
            return responseData;
        }

        /// <summary>
        /// Uploads raw bytes as a new blob named by a GUID plus the given extension and returns
        /// that name, or an empty string. It needs at least one byte and a non-empty extension.
        /// </summary>
        [HttpPost]
        [Route("AppAddAllBlobFileAsync")]
        public async Task<string> AppAddAllBlobFileAsync(byte[] bytesstring, string extension)
        {
            string imageurl = "";
            try
            {
                // The extension is appended as given, so it must include the dot, as
                // Path.GetExtension returns it: ".png" gives "<guid>.png". A null byte array
                // throws here and ends in the catch block, returning "".
                if (bytesstring.Length > 0 && !string.IsNullOrEmpty(extension))
                {

                    string accountname = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    string containerName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(accountname);
                    CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                    CloudBlobContainer container = blobClient.GetContainerReference(containerName);
                    // The container is set to anonymous blob-level reads, as in
                    // AddAllBlobFileAsync.
                    BlobContainerPermissions permissions = new BlobContainerPermissions
                    {
                        PublicAccess = BlobContainerPublicAccessType.Blob
                    };

                    string systemFileName = $"{Guid.NewGuid()}{extension}";
                    await container.SetPermissionsAsync(permissions);
                    // No content type is set on this blob, so it keeps the storage default.
                    CloudBlockBlob blob = container.GetBlockBlobReference(systemFileName);

                    using (var stream = new System.IO.MemoryStream(bytesstring))
                    {
                        // The byte array is wrapped in a MemoryStream and uploaded as a stream.
                        await blob.UploadFromStreamAsync(stream);
                    }

                    imageurl = systemFileName;
                    return imageurl;
                }
                return imageurl;
            }
            catch (Exception ex)
            {
                var errorLog = new ErrorLog();
                errorLog.ErrorSection = "AppAddAllBlobFileAsync";
                errorLog.ShortDescription = ex.Message.ToString();
                errorLog.FullDescription = ex.InnerException?.ToString();
                _errorLogService.CreateErrorLog(errorLog);
                return imageurl;
            }
        }


        /// <summary>
        /// Copies an existing blob, by name, to a new blob with a GUID name and the same extension,
        /// and returns the new name or an empty string. The copy runs server-side inside the same
        /// container.
        /// </summary>
        [HttpPost]
        [Route("BlobFileAsynccpoypaste")]
        public async Task<string> BlobFileAsynccpoypaste(string fileName)
        {
            string imageurl = "";
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {

                    // The extension of the source name is kept, so copying "<guid>.jpg" yields a
                    // new "<guid>.jpg" with a different GUID.
                    var extension = Path.GetExtension(fileName);
                    string accountname = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    string containerName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(accountname);
                    CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                    CloudBlobContainer container = blobClient.GetContainerReference(containerName);
                    BlobContainerPermissions permissions = new BlobContainerPermissions
                    {
                        PublicAccess = BlobContainerPublicAccessType.Blob
                    };

                    string systemFileName = $"{Guid.NewGuid()}{extension}";
                    await container.SetPermissionsAsync(permissions);
                    // This is a reference by name only; whether the source exists is decided by
                    // the copy request below.
                    CloudBlockBlob blob = container.GetBlockBlobReference(fileName);

                    if (blob != null)
                    {
                        CloudBlockBlob newblob = container.GetBlockBlobReference(systemFileName);
                        if (blob.Properties.ContentType != null && blob.Properties.ContentType !="")
                        {
                            newblob.Properties.ContentType = blob.Properties.ContentType;
                        }
                        // StartCopyAsync asks the service to begin the copy and returns a copy id.
                        // The new name is returned without waiting for the copy to finish.
                        string source = await newblob.StartCopyAsync(blob);
                        imageurl = systemFileName;
                    }
                }
                return imageurl;
            }
            catch (Exception ex)
            {
                // Failures are logged like the other helpers, and the caller gets an empty string,
                // which AppPost and AppPostWithOutFileSize use to skip that item.
                var errorLog = new ErrorLog();
                errorLog.ErrorSection = "BlobFileAsynccpoypaste";
                errorLog.ShortDescription = ex.Message.ToString();
                errorLog.FullDescription = ex.InnerException?.ToString();
                _errorLogService.CreateErrorLog(errorLog);
                imageurl = "";
            }
            return imageurl;
        }


        /// <summary>
        /// Takes files from an app request as base64 data, and blob names to copy, then saves
        /// records for all of them in one call if the company's storage allows their total size.
        /// </summary>
        [Route("AppCreate")]
        [HttpPost]
        public async Task<IActionResult> AppPost(APPFileUploadModel model)
        {
            // A single response model carries the outcome; every path, including exceptions,
            // answers with status 200.
            ResponseModel objResponseModel = new ResponseModel();
            try
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    if (model != null)
                    {
                        if (model.FileList != null && model.FileList.Count > 0)
                        {
                            // For a profile image, the existing one for this target is replaced:
                            // its size is subtracted, its blob removed and its record deleted.
                            // This only runs when FileList has entries, so a request that only
                            // copies through FilePathList keeps the old image.
                            if (model.TargerType.ToLower() == "profileimage")
                            {
                                FileUpload objDetail = _fileUploadService.GetFileUploadByFileType(Convert.ToString(Request.Headers["userCompanyID"]), model.TargetID, model.TargerType);
                                if (objDetail != null && !String.IsNullOrEmpty(objDetail._id) && !String.IsNullOrEmpty(objDetail.UserCompanyID))
                                {
                                    if (objDetail.FileSize > 0)
                                    {
                                        UserCompany userCompany = _userCompanyService.GetUserCompanyByID(objDetail.UserCompanyID);
                                        if (userCompany != null && !String.IsNullOrEmpty(userCompany._id))
                                        {
                                            if (!string.IsNullOrEmpty(userCompany.ParentID))
                                            {
                                                // The old size is credited back to the parent
                                                // company when ParentID is set, otherwise to the
                                                // owning company, as in Update.
                                                bool canReduceDataStorageCountUsed = _userPackageFeatureService.ReduseDataStorageCountUsed(userCompany.ParentID, objDetail.FileSize);
                                            }
                                            else
                                            {
                                                bool canReduceDataStorageCountUsed = _userPackageFeatureService.ReduseDataStorageCountUsed(userCompany._id, objDetail.FileSize);
                                            }
                                        }
                                    }

                                    var res = await RemovedBlobFileAsync(objDetail.FilePath);
                                    // Record deletion is started for the old profile image, scoped
                                    // to the header's company.
                                    Task<bool> canDeleteFile = _fileUploadService.DeleteFileUpload(objDetail._id, Convert.ToString(Request.Headers["userCompanyID"]));
                                }
                            }

                            foreach (var item in model.FileList)
                            {
                                // Items without base64 data are skipped entirely.
                                if (!string.IsNullOrEmpty(item.data))
                                {
                                    FileUploadDto objFileUpload = new FileUploadDto();
                                    // Invalid base64 makes FromBase64String throw FormatException.
                                    // The outer catch then returns "Error" with that message, and
                                    // no records are saved.
                                    byte[] data = System.Convert.FromBase64String(item.data);
                                    string filename = System.Guid.NewGuid().ToString();
                                    string imgcode = string.Empty;
                                    List<string> imgList = new List<string>();
                                    // Name and extension come from the client's path, so
                                    // "images/cat.png" gives "cat.png" and ".png". A path without
                                    // an extension is skipped.
                                    string originalFileName = Path.GetFileName(item.path);
                                    string myExtenstion = Path.GetExtension(item.path);
                                    string ext = myExtenstion.Replace('.', ' ');

                                    if (!string.IsNullOrEmpty(myExtenstion))
                                    {
                                        // The returned blob name is stored in FileName and
                                        // FilePath.
                                        var res = await AppAddAllBlobFileAsync(data, myExtenstion);
                                        string x = res;
                                        objFileUpload.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                        objFileUpload.FileName = x;
                                        objFileUpload.FilePath = x;
                                        objFileUpload.OriginalFileName = originalFileName;
                                        // FileSize is the size the client reports in item.size,
                                        // not the decoded byte count; a missing size counts as 0
                                        // toward the storage check.
                                        if (item.size != 0)
                                        {
                                            objFileUpload.FileSize = item.size;
                                        }
                                        else
                                        {
                                            objFileUpload.FileSize = 0;
                                        }
                                        objFileUpload.FileExtension = myExtenstion;
                                        objFileUpload.DisplayOrder = 0;
                                        objFileUpload.ExternalLink = "";
                                        objFileUpload.OtherText = "";
                                        objFileUpload.Alt = "";

                                        if (objFileUpload != null)
                                        {
                                            // Collected entries are saved together later; nothing
                                            // is written to the record store inside this loop.
                                            model.FileUploadList.Add(objFileUpload);
                                        }
                                    }
                                }
                            }
                        }
                        if (model.FilePathList != null && model.FilePathList.Count > 0)
                        {
                            foreach (string item in model.FilePathList)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    // Each entry names an existing blob. Only names that have a
                                    // record are copied, and that record is found by file name
                                    // without any company filter.
                                    FileUpload FileDetail = _fileUploadService.AppGetFileDetailByFileName(item);
                                    string originalFileName = Path.GetFileName(item);
                                    string filename = System.Guid.NewGuid().ToString();
                                    string myExtenstion = Path.GetExtension(item);

                                    if (!string.IsNullOrEmpty(myExtenstion) && FileDetail != null && !String.IsNullOrEmpty(FileDetail._id))
                                    {
                                        filename += myExtenstion;
                                        FileUploadDto objFileUpload = new FileUploadDto();
                                        if (!string.IsNullOrEmpty(FileDetail.FilePath))
                                        {
                                            // The copy reads the source record's FilePath, which
                                            // for records from this controller is the same blob
                                            // name.
                                            var res = await BlobFileAsynccpoypaste(FileDetail.FilePath);
                                            string x = res;
                                            if (!string.IsNullOrEmpty(x))
                                            {
                                                objFileUpload.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                                objFileUpload.FilePath = x;
                                                objFileUpload.FileName = x;
                                                objFileUpload.OriginalFileName = FileDetail.OriginalFileName;
                                                if (FileDetail != null)
                                                {
                                                    // The copy takes its size from the source record, so
                                                    // it counts against storage at the same size as the
                                                    // original.
                                                    objFileUpload.FileSize = FileDetail.FileSize;
                                                }
                                                else
                                                {
                                                    objFileUpload.FileSize = 0;
                                                }
                                                objFileUpload.FileExtension = myExtenstion;
                                                objFileUpload.DisplayOrder = 0;
                                                objFileUpload.ExternalLink = "";
                                                objFileUpload.OtherText = "";
                                                objFileUpload.Alt = "";

                                                if (objFileUpload != null)
                                                {
                                                    model.FileUploadList.Add(objFileUpload);
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        if (model != null && model.FileUploadList.Count > 0)
                        {
                            // Sizes are summed in bytes; for example, two files of 300,000 and
                            // 1,200,000 bytes give 1,500,000, which is checked against the header
                            // company's remaining allowance.
                            var totalFileSize = model.FileUploadList.Select(x => x.FileSize ).Sum();

                            bool canAddDataStorage = _userPackageFeatureService.AppCheckDataStorageLimitCount(Convert.ToString(Request.Headers["userCompanyID"]), totalFileSize);

                            if(canAddDataStorage)
                            {
                                // Every collected entry is written by one service call from the
                                // model; "Success" requires at least one record back.
                                List<FileUpload> objFileUploads = _fileUploadService.AppCreateFileUpload(model);
                                if (objFileUploads != null && objFileUploads.Count > 0)
                                {
                                    objResponseModel.ResponseType = "Success";
                                    objResponseModel.Message = "All file Uploaded Successfully.";
                                }
                                else
                                {
                                    objResponseModel.ResponseType = "Error";
                                    objResponseModel.Message = "File is not Uploaded.";
                                }

                            }
                            else
                            {
                                // The blobs stored above get no row, so they are removed again.
                                foreach (var item in model.FileUploadList)
                                {
                                    await RemovedBlobFileAsync(item.FilePath);
                                }
                                // The client gets ResponseType "Storage Error", not the generic
                                // "Error", so it can tell a full allowance apart from a failure.
                                objResponseModel.ResponseType = "Storage Error";
                                objResponseModel.Message = "File is not Uploaded beacause User data storage limit is not available.";
                            }
                        }
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Please! Fill all data.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please! Insert UserCompanyId.";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including bad base64 or a missing TargerType, is reported as
                // "Error" with the exception's message.
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = ex.Message;
            }

            return Ok(objResponseModel);
        }


        /// <summary>
        /// Works like AppPost, except that FileSize comes from the decoded data length rather than
        /// from the client. Items that decode to no bytes are skipped.
        /// </summary>
        [Route("AppCreateWithOutFileSize")]
        [HttpPost]
        public async Task<IActionResult> AppPostWithOutFileSize(APPFileUploadModel model)
        {
            ResponseModel objResponseModel = new ResponseModel();
            try
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    if (model != null)
                    {
                        string _imagepath;
                        if (model.FileList != null && model.FileList.Count > 0)
                        {
                            _imagepath = "";
                            string serverpath = "";

                            if (model.TargerType.ToLower() == "profileimage")
                            {
                                // For a profile image, the old record's size is credited back and
                                // its record deletion is started before the new files are handled.
                                FileUpload objDetail = _fileUploadService.GetFileUploadByFileType(Convert.ToString(Request.Headers["userCompanyID"]), model.TargetID, model.TargerType);
                                if (objDetail != null && !String.IsNullOrEmpty(objDetail._id) && !String.IsNullOrEmpty(objDetail.UserCompanyID))
                                {
                                    if (objDetail.FileSize > 0)
                                    {
                                        UserCompany userCompany = _userCompanyService.GetUserCompanyByID(objDetail.UserCompanyID);
                                        if (userCompany != null && !String.IsNullOrEmpty(userCompany._id))
                                        {
                                            if (!string.IsNullOrEmpty(userCompany.ParentID))
                                            {
                                                bool canReduceDataStorageCountUsed = _userPackageFeatureService.ReduseDataStorageCountUsed(userCompany.ParentID, objDetail.FileSize);
                                            }
                                            else
                                            {
                                                bool canReduceDataStorageCountUsed = _userPackageFeatureService.ReduseDataStorageCountUsed(userCompany._id, objDetail.FileSize);
                                            }
                                        }
                                    }
                                    Task<bool> candDAelete = _fileUploadService.DeleteFileUpload(objDetail._id, Convert.ToString(Request.Headers["userCompanyID"]));
                                }
                            }

                            foreach (var item in model.FileList)
                            {
                                FileUploadDto objFileUpload = new FileUploadDto();
                                _imagepath = "";
                                // FromBase64String("") returns an empty array, which the size
                                // check below rejects; a null item.data throws
                                // ArgumentNullException into the outer catch.
                                byte[] data = System.Convert.FromBase64String(item.data);
                                // A FilesUpload folder under the web root is created when missing,
                                // on each item. The file content itself goes to blob storage
                                // through the helper below.
                                serverpath = _environment.WebRootPath + "\\FilesUpload\\";
                                if (!Directory.Exists(serverpath))
                                {
                                    Directory.CreateDirectory(serverpath);
                                }
                                string filename = System.Guid.NewGuid().ToString();
                                string imgcode = string.Empty;
                                List<string> imgList = new List<string>();
                                string originalFileName = Path.GetFileName(item.path);
                                string myExtenstion = Path.GetExtension(item.path);
                                string ext = myExtenstion.Replace('.', ' ');

                                if (!string.IsNullOrEmpty(myExtenstion))
                                {
                                    // With zero bytes, the helper uploads nothing and returns an
                                    // empty string, and the size check below then skips the item.
                                    var res = await AppAddAllBlobFileAsync(data, myExtenstion);
                                    string x = res;
                                    string currentFileName = _environment.WebRootPath + _imagepath;
                                    if (currentFileName != null)
                                    {
                                        // Size is the decoded byte count: a four-character base64
                                        // block such as "AAAA" decodes to 3 bytes, giving FileSize
                                        // 3.
                                        var newFILESIZE = data.LongLength;
                                        if (newFILESIZE != 0 && newFILESIZE > 0)
                                        {
                                            objFileUpload.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            objFileUpload.FileName = x;
                                            objFileUpload.FilePath = x;
                                            objFileUpload.OriginalFileName = originalFileName;
                                            objFileUpload.FileSize = newFILESIZE;
                                            objFileUpload.FileExtension = myExtenstion;
                                            objFileUpload.DisplayOrder = 0;
                                            objFileUpload.ExternalLink = "";
                                            objFileUpload.OtherText = "";
                                            objFileUpload.Alt = "";

                                            if (objFileUpload != null)
                                            {
                                                model.FileUploadList.Add(objFileUpload);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (model.FilePathList != null && model.FilePathList.Count > 0)
                        {
                            foreach (string item in model.FilePathList)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    // Unlike AppPost, a missing record does not stop the copy
                                    // here. The blob named by the item itself is copied, and its
                                    // size and original name are then read from the record.
                                    FileUpload FileDetail = _fileUploadService.AppGetFileDetailByFileName(item);
                                    string originalFileName = Path.GetFileName(item);
                                    string filename = System.Guid.NewGuid().ToString();
                                    // _imagepath is reused here to hold the extension of the
                                    // source name, and that extension becomes FileExtension.
                                    _imagepath = Path.GetExtension(item);
                                    if (!string.IsNullOrEmpty(((_imagepath))))
                                    {
                                        filename += _imagepath;
                                        FileUploadDto objFileUpload = new FileUploadDto();

                                        var res = await BlobFileAsynccpoypaste(item);
                                        string x = res;
                                        if (!string.IsNullOrEmpty(x))
                                        {
                                            objFileUpload.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                            objFileUpload.FilePath = x;
                                            objFileUpload.FileName = x;
                                            objFileUpload.OriginalFileName = FileDetail.OriginalFileName;
                                            if (FileDetail != null)
                                            {
                                                objFileUpload.FileSize = FileDetail.FileSize;
                                            }
                                            else
                                            {
                                                objFileUpload.FileSize = 0;
                                            }
                                            objFileUpload.FileExtension = _imagepath;
                                            objFileUpload.DisplayOrder = 0;
                                            objFileUpload.ExternalLink = "";
                                            objFileUpload.OtherText = "";
                                            objFileUpload.Alt = "";

                                            if (objFileUpload != null)
                                            {
                                                model.FileUploadList.Add(objFileUpload);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (model != null && model.FileUploadList.Count > 0)
                        {
                            // Sizes here are the decoded byte counts from the loop above plus the
                            // recorded sizes of copied files.
                            var totalFileSize = model.FileUploadList.Select(x => x.FileSize).Sum();

                            bool canAddDataStorage = _userPackageFeatureService.AppCheckDataStorageLimitCount(Convert.ToString(Request.Headers["userCompanyID"]), totalFileSize);
                     

                            if (canAddDataStorage)
                            {
                                // All entries are saved in one call, as in AppPost, and the same
                                // messages report the outcome.
                                List<FileUpload> objFileUploads = _fileUploadService.AppCreateFileUpload(model);
                                if (objFileUploads != null && objFileUploads.Count > 0)
                                {
                                    objResponseModel.ResponseType = "Success";
                                    objResponseModel.Message = "All file Uploaded Successfully.";
                                }
                                else
                                {
                                    objResponseModel.ResponseType = "Error";
                                    objResponseModel.Message = "File is not Uploaded.";
                                }
                            }
                            else
                            {
                                // The blobs stored above get no row, so they are removed again.
                                foreach (var item in model.FileUploadList)
                                {
                                    await RemovedBlobFileAsync(item.FilePath);
                                }
                                // As in AppPost, a full allowance is reported as "Storage Error".
                                objResponseModel.ResponseType = "Storage Error";
                                objResponseModel.Message = "File is not Uploaded beacause User data storage limit is not available.";
                            }


                        }
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Please! Fill all data.";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please! Insert UserCompanyId.";
                }
            }
            catch (Exception ex)
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = ex.Message;
            }

            return Ok(objResponseModel);
        }



        /// <summary>
        /// Deletes one record and its blob, like Delete, but reports the outcome in a
        /// ResponseModel. An empty id or a missing header gives "Please Fill All Data.".
        /// </summary>
        [Route("AppDelete")]
        [HttpDelete]
        public async Task<IActionResult> AppDelete(string id)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                // The record is found by id alone; the deletion that follows is scoped to the
                // header's company.
                FileUpload objDetail = await _fileUploadService.GetFileDetailByID(id);
                if (objDetail != null && !String.IsNullOrEmpty(objDetail._id))
                {
                    if (!objDetail.IsYouTubeLink)
                    {
                        // If the blob could not be removed, the record is kept and the response
                        // carries neither type nor message. The same empty response is returned
                        // when no record matches the id.
                        var removed = await RemovedBlobFileAsync(objDetail.FilePath);
                        
                        if (removed)
                        {
                            bool response = _fileUploadService.AppDeleteFileUpload(id, Convert.ToString(Request.Headers["userCompanyID"]));
                            if (response)
                            {
                                objResponseModel.ResponseType = "Success";
                                objResponseModel.Message = "File is Deleted Successfully.";
                            }
                            else
                            {
                                objResponseModel.ResponseType = "Error";
                                objResponseModel.Message = "File is not Deleted.";
                            }
                        }
                    }
                    else
                    {
                        // YouTube link records have no blob, so only the record is deleted.
                        bool response = _fileUploadService.AppDeleteFileUpload(id, Convert.ToString(Request.Headers["userCompanyID"]));
                        if (response)
                        {
                            objResponseModel.ResponseType = "Success";
                            objResponseModel.Message = "File is Deleted Successfully.";
                        }
                        else
                        {
                            objResponseModel.ResponseType = "Error";
                            objResponseModel.Message = "File is not Deleted.";
                        }
                    }

                }

            }
            else
            {
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = "Please Fill All Data.";
            }
            return Ok(objResponseModel);
        }

        /// <summary>
        /// Uploads only the first posted file to blob storage and creates no record. The blob name
        /// is returned in ResponseUrl with ResponseType "Success".
        /// </summary>
        [Route("createBackgroundImage")]
        [HttpPost]
        public async Task<IActionResult> createBackgroundImage([FromForm] IFormCollection form)
        {
            ResponseModel objResponseModel = new ResponseModel();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                if (HttpContext.Request.Form.Files.Count() > 0)
                {
                    // Files after the first are ignored.
                    var file = HttpContext.Request.Form.Files[0];
                    if (file != null)
                    {
                        var extension = Path.GetExtension(file.FileName);

                        ///--------------Blob Upload----------------

                        string response = "";
                        var res = await AddAllBlobFileAsync(file);
                        response = res;

                        ///--------------Blob Upload----------------

                        if (!string.IsNullOrEmpty(response))
                        {
                            // ResponseUrl receives the bare blob name from the helper, not a full
                            // address. When the upload fails, the model is returned without type
                            // or url.
                            objResponseModel.ResponseUrl = response;
                            objResponseModel.ResponseType = "Success";
                        }
                    }
                }
            }
            return Ok(objResponseModel);
        }
    }
}
