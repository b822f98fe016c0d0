/*
 * Serves authenticated REST endpoints under api/Attribute for article product attributes and their
 * value combinations, mostly scoped to the company named in the userCompanyID request header.
 * Plain create, read, update and delete calls hand off to ArticleProductAttributeService, with
 * AutoMapper turning DTOs into entities. The combination endpoints build an
 * AttributesCombinationModel and let the service save it. They then store each combination's
 * uploaded image, on local disk in one endpoint and in Azure Blob Storage in the others, and
 * record it through FileUploadService with file type "AttributeValueMappImage" and the combination
 * id as target. Listing later reads those records back to attach the image id and path to each
 * combination.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using AutoMapper;
using System;
using System.Collections.Generic;
using IXVATO.API.Services;
using IXVATO.API.Models;
using IXVATO.API.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;
using System.IO;
using System.Threading.Tasks;
using System.Linq;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Class-level attributes apply to every action: the "AllowOrigin" CORS policy, the
    /// api/Attribute route prefix, authentication through [Authorize], and the model-binding and
    /// validation conventions of [ApiController].
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/Attribute")]
    [Authorize]
    [ApiController]
    public class AttributeController : ControllerBase
    {
        /// <summary>
        /// Owns persistence of attributes and combinations; every action except the blob helpers
        /// goes through it.
        /// </summary>
        private readonly ArticleProductAttributeService _articleProductAttributeService;
        /// <summary>
        /// Writes, looks up and deletes the file records that link an image to a combination
        /// through TargetID and FileType.
        /// </summary>
        private readonly FileUploadService _fileUploadService;
        /// <summary>
        /// Only used for WebRootPath, where SaveAttributeCombination writes images to disk.
        /// </summary>
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the BlobStorage:StorageConnectionString and BlobStorage:StorageContainerName
        /// values that both blob helpers read on every call.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Receives an ErrorLog entry when a blob upload or delete throws, so those failures are
        /// recorded and not sent to the client.
        /// </summary>
        private readonly ErrorLogService _errorLogService;
        public AttributeController(ArticleProductAttributeService articleProductAttributeService, FileUploadService fileUploadService, IConfiguration iConfig, ErrorLogService errorLogService, IHostingEnvironment environment, IMapper mapper)
        {
            _articleProductAttributeService = articleProductAttributeService;
            _fileUploadService = fileUploadService;
            _errorLogService = errorLogService;
            _configuration = iConfig;
            _environment = environment;
            _mapper = mapper;
        }

        /// <summary>
        /// Lists attributes for an article product; without a userCompanyID header it returns 404
        /// and does no lookup.
        /// </summary>
        [HttpGet]
        public IActionResult Get(string articleProductID)
        {
            // Count is above zero only when the header is present, so this checks presence, not
            // whether the value is non-empty.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var result = _articleProductAttributeService.GetAllArticleAttribute(articleProductID, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(result);
            }

            return NotFound();
        }

        /// <summary>
        /// Full route is api/Attribute/ById; the id comes from the query string and the lookup is
        /// limited to the caller's company.
        /// </summary>
        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var result = _articleProductAttributeService.GetArticleAttributeByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(result);
            }
            return NotFound();
        }
        /// <summary>
        /// Maps the DTO onto the entity and returns whatever the service's create call returns; the
        /// company header is not read here.
        /// </summary>
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(ArticleProductAttributeDto objAttribute)
        {
            if (objAttribute != null)
            {
                var config = _mapper.Map<ArticleProductAttribute>(objAttribute);
                var objResult = _articleProductAttributeService.CreateArticleAttribute(config);
                return Ok(objResult);
            }

            return NotFound();
        }

        /// <summary>
        /// The id comes from the query and must equal the body's _id, so a body cannot update a
        /// record other than the one named in the URL.
        /// </summary>
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, ArticleProductAttributeDto objAttribute)
        {
            ResponseModel objResponse = new ResponseModel();
            // A mismatch or an empty id still answers 200 OK, carrying a ResponseModel whose
            // Message says the data was not found.
            if (id == objAttribute._id && !string.IsNullOrEmpty(id))
            {
                var model = _mapper.Map<ArticleProductAttribute>(objAttribute);
                var result = _articleProductAttributeService.UpdateArticleAttribute(model);
                return Ok(result);
            }
            else
            {
                objResponse.Message = "Data is Not Found.";
                return Ok(objResponse);
            }
        }

        /// <summary>
        /// Deletes nothing and returns 404 unless both a non-empty id and the company header are
        /// present; the service also gets the company id to scope the delete.
        /// </summary>
        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var result = _articleProductAttributeService.DeleteArticleAttribute(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(result);
                }
            }
            return NotFound();
        }

        /// <summary>
        /// Passes the posted attributes to the service, which builds the candidate value
        /// combinations; nothing is saved and no header is needed.
        /// </summary>
        [Route("GenerateAttributeCombination")]
        [HttpPost]
        public IActionResult GenerateAttributeCombination(List<AttributeModel> attributes)
        {
            AttributesCombinationModel objNewAttrCombination = _articleProductAttributeService.GenerateCombinationList(attributes);
            return Ok(objNewAttrCombination);
        }

        /// <summary>
        /// Saves combinations from a bound model, then writes each combination's image file to disk
        /// under the web root and records it.
        /// </summary>
        [Route("SaveAttributeCombination")]
        [HttpPost]
        public ActionResult SaveAttributeCombination(AttributesCombinationModel attributesCombination)
        {
            AttributesCombinationModel objNewAttrCombination = _articleProductAttributeService.CreateArticleMappingAttributeList(attributesCombination);

            // Images are stored only for combinations the service returned, so each file record's
            // TargetID is that saved combination's id.
            if (objNewAttrCombination != null && objNewAttrCombination.AttributeCombinationList != null && objNewAttrCombination.AttributeCombinationList.Count > 0)
            {
                // Starts at 1 and goes up once per combination, including ones without an image.
                // With three combinations where only the third has an image, that image gets
                // DisplayOrder 3.
                int DisplayOrder = 1;
                foreach (var item in objNewAttrCombination.AttributeCombinationList)
                {
                    if (item.ProfileImage != null)
                    {
                        // Folder path is built with backslashes and lives under WebRootPath; it is
                        // created on first use.
                        var FilesUploadFolderPath = _environment.WebRootPath + "\\FilesUpload\\";
                        if (!Directory.Exists(FilesUploadFolderPath))
                        {
                            Directory.CreateDirectory(FilesUploadFolderPath);
                        }

                        // A new GUID name with the upload's own extension keeps stored files from
                        // overwriting each other; for example "shoe.png" is stored as
                        // "<guid>.png".
                        var fileName = Guid.NewGuid().ToString();
                        var extension = Path.GetExtension(item.ProfileImage.FileName);

                        using (var fileStream = new FileStream(Path.Combine(FilesUploadFolderPath, fileName + extension), FileMode.Create))
                        {
                            item.ProfileImage.CopyTo(fileStream);
                        }
                        var file = new FileUpload();
                        file.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                        // The stored path is web-relative with forward slashes, unlike the disk
                        // path above; FileName keeps the GUID name and OriginalFileName keeps the
                        // client's name.
                        file.FilePath = "/FilesUpload/" + fileName + extension;
                        file.FileName = fileName + extension;
                        file.OriginalFileName = item.ProfileImage.FileName;
                        file.FileSize = item.ProfileImage.Length;
                        file.FileExtension = extension;
                        file.DisplayOrder = DisplayOrder;
                        file.FileType = "AttributeValueMappImage";
                        file.TargetID = item.id;
                        file.ExternalLink = "";
                        file.Alt = "";
                        var objresponsefile = _fileUploadService.CreateFileUpload(file);

                    }
                    DisplayOrder++;
                }
            }
            return Ok(objNewAttrCombination);
        }

        /// <summary>
        /// Same save flow as SaveAttributeCombination, but it reads a multipart form with indexed
        /// keys and uploads images to blob storage. Returns 404 without the company header.
        /// </summary>
        [Route("SaveAttributeCombination1")]
        [HttpPost]
        public async Task<ActionResult> SaveAttributeCombination1(IFormCollection form)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                AttributesCombinationModel objAttrMappCombination = new AttributesCombinationModel();
                var articleID = form["ArticleID"].ToString();
                var articleTypeID = form["ArticleTypeID"].ToString();
                // Both counts say how many indexed key sets to read. A missing or non-numeric
                // value makes Convert.ToInt32 throw a FormatException, which this action does not
                // catch.
                int combinationCount = Convert.ToInt32(form["combinationCount"].ToString());
                int selectedAttributeCount = Convert.ToInt32(form["selectedAttributeCount"].ToString());
                objAttrMappCombination.ArticleTypeID = articleTypeID;
                objAttrMappCombination.ArticleID = articleID;
                objAttrMappCombination.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                List<AttrCombination> AttributeCombinationList = new List<AttrCombination>();
                List<AttributeModel> AttributeMappingList = new List<AttributeModel>();

                // Each combination's fields come from keys with the index as suffix; for i = 2
                // they are "AttributeCombinationList_sku2", "AttributeCombinationList_price2" and
                // so on, and its image is the file part "profileImage2". Keys not present in the
                // form give no value.
                for (int i = 0; i < combinationCount; i++)
                {
                    AttrCombination objAttrCombination = new AttrCombination();
                    var id = "AttributeCombinationList_id" + i.ToString();
                    var AttributeValue1 = "AttributeCombinationList_attributeValue1" + i.ToString();
                    var AttributeValue2 = "AttributeCombinationList_attributeValue2" + i.ToString();
                    var AttributeValue3 = "AttributeCombinationList_attributeValue3" + i.ToString();
                    var AttributeValue4 = "AttributeCombinationList_attributeValue4" + i.ToString();
                    var AttributeValue5 = "AttributeCombinationList_attributeValue5" + i.ToString();
                    var Sku = "AttributeCombinationList_sku" + i.ToString();
                    var Price = "AttributeCombinationList_price" + i.ToString();
                    var Barcode = "AttributeCombinationList_barcode" + i.ToString();
                    var ProfileImage = "profileImage" + i.ToString();
                    objAttrCombination.id = form[id];
                    objAttrCombination.Price = form[Price];
                    objAttrCombination.SKU = form[Sku];
                    objAttrCombination.AttributeValue1 = form[AttributeValue1];
                    objAttrCombination.AttributeValue2 = form[AttributeValue2];
                    objAttrCombination.AttributeValue3 = form[AttributeValue3];
                    objAttrCombination.AttributeValue4 = form[AttributeValue4];
                    objAttrCombination.AttributeValue5 = form[AttributeValue5];
                    objAttrCombination.Barcode = form[Barcode];
                    // Files[...] returns null when no file part has that name, which marks a
                    // combination without a new image.
                    objAttrCombination.ProfileImage = form.Files[ProfileImage];
                    AttributeCombinationList.Add(objAttrCombination);
                }

                // Reads the selected attributes the same indexed way; for i = 0 the keys are
                // "AttributeMapping_id0", "AttributeMapping_name0" and "AttributeMapping_other0".
                for (int i = 0; i < selectedAttributeCount; i++)
                {
                    AttributeModel objAttrMapp = new AttributeModel();
                    var id = "AttributeMapping_id" + i.ToString();
                    var name = "AttributeMapping_name" + i.ToString();
                    var other = "AttributeMapping_other" + i.ToString();

                    objAttrMapp.id = form[id];
                    objAttrMapp.name = form[name];
                    objAttrMapp.other = form[other];
                    if (!string.IsNullOrEmpty(objAttrMapp.other))
                    {
                        // The "other" value is a comma-separated list of values, so "Red,Blue"
                        // becomes ["Red", "Blue"]; an empty or missing value leaves otherList
                        // unset.
                        objAttrMapp.otherList = objAttrMapp.other.Split(',').ToList();
                    }
                    AttributeMappingList.Add(objAttrMapp);
                }


                if (AttributeCombinationList.Count > 0)
                {
                    // AddRange adds into the lists the new model already holds, so the model must
                    // create them itself.
                    objAttrMappCombination.AttributeCombinationList.AddRange(AttributeCombinationList);
                }
                if (AttributeMappingList.Count > 0)
                {
                    objAttrMappCombination.AttributeMappingList.AddRange(AttributeMappingList);
                }

                // The service saves the mapping and combinations and returns the model whose
                // combination ids are used as TargetID below.
                AttributesCombinationModel ObjData = _articleProductAttributeService.CreateArticleMappingAttributeList(objAttrMappCombination);


                if (ObjData != null && ObjData.AttributeCombinationList != null && ObjData.AttributeCombinationList.Count > 0)
                {
                    int DisplayOrder = 0;
                    foreach (var item in ObjData.AttributeCombinationList)
                    {
                        if (item.ProfileImage != null)
                        {
                            var fileName = Guid.NewGuid().ToString();
                            var extension = Path.GetExtension(item.ProfileImage.FileName);
                            // Uploads the image and gets back the generated blob name, or an empty
                            // string when there was no file or the upload failed.
                            var systemFileName = await AddAllBlobFileAsync(item.ProfileImage);

                            // A file record is written only when the blob upload succeeded, and
                            // both FilePath and FileName hold the blob name.
                            if (!string.IsNullOrEmpty(systemFileName))
                            {
                                var file = new FileUpload();
                                file.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                                file.FilePath = systemFileName;
                                file.FileName = systemFileName;
                                file.OriginalFileName = item.ProfileImage.FileName;
                                file.FileSize = item.ProfileImage.Length;
                                file.FileExtension = extension;
                                file.DisplayOrder = DisplayOrder;
                                file.FileType = "AttributeValueMappImage";
                                file.TargetID = item.id;
                                file.ExternalLink = "";
                                file.Alt = "";
                                var objresponsefile = _fileUploadService.CreateFileUpload(file);
                            }
                        }
                    }
                }
                return Ok(ObjData);
            }
            return NotFound();
        }

        /// <summary>
        /// Uses the same form layout as SaveAttributeCombination1, but updates existing
        /// combinations. Each newly posted image replaces the combination's current one.
        /// </summary>
        [Route("UpdateAttributeValueMapp")]
        [HttpPost]
        public async Task<IActionResult> UpdateAttributeValueMapp(IFormCollection form)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                AttributesCombinationModel objAttrMappCombination = new AttributesCombinationModel();
                var articleID = form["ArticleID"].ToString();
                var articleTypeID = form["ArticleTypeID"].ToString();
                int combinationCount = Convert.ToInt32(form["combinationCount"].ToString());
                int selectedAttributeCount = Convert.ToInt32(form["selectedAttributeCount"].ToString());
                objAttrMappCombination.ArticleTypeID = articleTypeID;
                objAttrMappCombination.ArticleID = articleID;
                objAttrMappCombination.UserCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                List<AttrCombination> AttributeCombinationList = new List<AttrCombination>();
                List<AttributeModel> AttributeMappingList = new List<AttributeModel>();

                for (int i = 0; i < combinationCount; i++)
                {
                    AttrCombination objAttrCombination = new AttrCombination();
                    var id = "AttributeCombinationList_id" + i.ToString();
                    var AttributeValue1 = "AttributeCombinationList_attributeValue1" + i.ToString();
                    var AttributeValue2 = "AttributeCombinationList_attributeValue2" + i.ToString();
                    var AttributeValue3 = "AttributeCombinationList_attributeValue3" + i.ToString();
                    var AttributeValue4 = "AttributeCombinationList_attributeValue4" + i.ToString();
                    var AttributeValue5 = "AttributeCombinationList_attributeValue5" + i.ToString();
                    var Sku = "AttributeCombinationList_sku" + i.ToString();
                    var Price = "AttributeCombinationList_price" + i.ToString();
                    var Barcode = "AttributeCombinationList_barcode" + i.ToString();
                    var ProfileImage = "profileImage" + i.ToString();
                    objAttrCombination.id = form[id];
                    objAttrCombination.Price = form[Price];
                    objAttrCombination.SKU = form[Sku];
                    objAttrCombination.AttributeValue1 = form[AttributeValue1];
                    objAttrCombination.AttributeValue2 = form[AttributeValue2];
                    objAttrCombination.AttributeValue3 = form[AttributeValue3];
                    objAttrCombination.AttributeValue4 = form[AttributeValue4];
                    objAttrCombination.AttributeValue5 = form[AttributeValue5];
                    objAttrCombination.Barcode = form[Barcode];
                    objAttrCombination.ProfileImage = form.Files[ProfileImage];
                    AttributeCombinationList.Add(objAttrCombination);
                }

                for (int i = 0; i < selectedAttributeCount; i++)
                {
                    AttributeModel objAttrMapp = new AttributeModel();
                    var id = "AttributeMapping_id" + i.ToString();
                    var name = "AttributeMapping_name" + i.ToString();
                    var other = "AttributeMapping_other" + i.ToString();

                    objAttrMapp.id = form[id];
                    objAttrMapp.name = form[name];
                    objAttrMapp.other = form[other];
                    if (!string.IsNullOrEmpty(objAttrMapp.other))
                    {
                        objAttrMapp.otherList = objAttrMapp.other.Split(',').ToList();
                    }
                    AttributeMappingList.Add(objAttrMapp);
                }
                if (AttributeCombinationList.Count > 0)
                {
                    objAttrMappCombination.AttributeCombinationList.AddRange(AttributeCombinationList);
                }
                if (AttributeMappingList.Count > 0)
                {
                    objAttrMappCombination.AttributeMappingList.AddRange(AttributeMappingList);
                }

                // The service applies the updates. The returned model, not the header, supplies
                // the company id for the file calls below.
                var objData = _articleProductAttributeService.UpdateAttributeValueMappList(objAttrMappCombination);

                if (objData != null && objData.AttributeCombinationList != null && objData.AttributeCombinationList.Count > 0)
                {
                    int DisplayOrder = 0;
                    foreach (var item in objData.AttributeCombinationList)
                    {
                        if (item.ProfileImage != null)
                        {
                            // For each combination with a new image, the current file record for
                            // that target and company is deleted first and returned, so its blob
                            // can be removed next.
                            var objImg = await _fileUploadService.DeleteFileUploadByTargetId(item.id, objData.UserCompanyID, "AttributeValueMappImage");
                            if (objImg != null)
                            {
                                // FilePath is passed as the blob name, which matches how the
                                // blob-based endpoints store it; the result of the delete is not
                                // checked before the upload.
                                var objBlobRemove = await RemovedBlobFileAsync(objImg.FilePath);
                            }
                            var fileName = Guid.NewGuid().ToString();
                            var extension = Path.GetExtension(item.ProfileImage.FileName);

                            // The replacement is uploaded under a new GUID name, so it never
                            // collides with the blob just removed.
                            var systemFileName = await AddAllBlobFileAsync(item.ProfileImage);

                            if (!string.IsNullOrEmpty(systemFileName))
                            {
                                var file = new FileUpload();
                                file.UserCompanyID = objData.UserCompanyID;
                                file.FilePath = systemFileName;
                                file.FileName = systemFileName;
                                file.OriginalFileName = item.ProfileImage.FileName;
                                file.FileSize = item.ProfileImage.Length;
                                file.FileExtension = extension;
                                file.DisplayOrder = DisplayOrder;
                                file.FileType = "AttributeValueMappImage";
                                file.TargetID = item.id;
                                file.ExternalLink = "";
                                file.Alt = "";
                                var objresponsefile = _fileUploadService.CreateFileUpload(file);
                            }
                        }

                    }
                }
                return Ok(objData);
            }
            return NotFound();
        }
        /// <summary>
        /// Loads the attribute mapping and combinations for an article and article type within the
        /// caller's company, then attaches each combination's image.
        /// </summary>
        [Route("ArticleAttributeList")]
        [HttpGet]
        public ActionResult ArticleAttributeList(string ArticleID, string ArticleTypeID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                AttributesCombinationModel ObjData = _articleProductAttributeService.LoadArticleAttributeList(ArticleID, ArticleTypeID, Convert.ToString(Request.Headers["userCompanyID"]));

                if (ObjData != null && ObjData.AttributeCombinationList != null && ObjData.AttributeCombinationList.Count > 0)
                {
                    foreach (var item in ObjData.AttributeCombinationList)
                    {
                        // Combinations without an id cannot match a file record, since the lookup
                        // is by TargetID.
                        if (!string.IsNullOrEmpty(item.id))
                        {
                            // Finds the "AttributeValueMappImage" record targeting this
                            // combination in the caller's company; when there is none, the image
                            // fields stay as the service returned them.
                            var FileImage = _fileUploadService.GetFileUploadByFileType(Convert.ToString(Request.Headers["userCompanyID"]), item.id, "AttributeValueMappImage");
                            if (FileImage != null)
                            {
                                item.AttributeImageId = FileImage._id;
                                item.AttributeImagePath = FileImage.FilePath;
                            }

                        }
                    }
                }
                return Ok(ObjData);
            }
            return NotFound();
        }

        /// <summary>
        /// Also routed as an action, but mostly called by the combination endpoints. It stores one
        /// form file in the configured blob container and returns the generated blob name, or an
        /// empty string when there is no file or on any error.
        /// </summary>
        [HttpPost]
        [Route("AddAllBlobFileAsync")]
        public async Task<string> AddAllBlobFileAsync(IFormFile files)
        {
            string getFileName = "";
            try
            {
                if (files != null)
                {
                    // Despite the variable name, this holds only the extension, including the dot,
                    // and it becomes the suffix of the blob name.
                    string filename = Path.GetExtension(files.FileName);

                    var conString = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    var ContentName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");

                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(conString);
                    CloudBlobClient cloudBlobClient = storageAccount.CreateCloudBlobClient();
                    CloudBlobContainer cloudBlobContainer = cloudBlobClient.GetContainerReference(ContentName);


                    // Sets public read access for blobs (not container listing) on every upload,
                    // before the blob is written, so stored images can be fetched by URL without
                    // credentials.
                    BlobContainerPermissions permissions = new BlobContainerPermissions
                    {
                        PublicAccess = BlobContainerPublicAccessType.Blob
                    };
                    string systemFileName = $"{Guid.NewGuid()}{filename}";

                    await cloudBlobContainer.SetPermissionsAsync(permissions);

                    CloudBlockBlob blob1;
                    byte[] dataFiles;
                    // The whole upload is buffered in memory and copied to a byte array before
                    // sending, so memory use grows with file size.
                    await using (MemoryStream memoryStream = new MemoryStream())
                    {
                        files.CopyTo(memoryStream);
                        dataFiles = memoryStream.ToArray();
                    }
                    blob1 = cloudBlobContainer.GetBlockBlobReference(systemFileName);
                    await blob1.UploadFromByteArrayAsync(dataFiles, 0, dataFiles.Length);
                    getFileName = systemFileName;
                }
            }
            catch (Exception bex)
            {
                ErrorLog objERROR = new ErrorLog();
                objERROR.ErrorSection = "AddAllBlobFileAsync";
                objERROR.ShortDescription = bex.Message.ToString();
                objERROR.FullDescription = bex.InnerException?.ToString();
                _errorLogService.CreateErrorLog(objERROR);
                getFileName = "";
            }
            return getFileName;
        }

        /// <summary>
        /// Also routed as a GET action. It deletes a blob by name and returns true once the delete
        /// call finishes, or false on error or when the guard below blocks it.
        /// </summary>
        [HttpGet]
        [Route("RemovedBlobFileAsync")]
        public async Task<bool> RemovedBlobFileAsync(string fileName)
        {
            bool result = false;
            try
            {
                // A blob that a live file row of another company names is not removed.
                var fileDetail = _fileUploadService.AppGetFileDetailByFileName(fileName);
                // The file lookup runs before the empty-name check. Deletion goes ahead when no
                // record names the blob, or when the record's company equals the request's
                // userCompanyID header.
                if (!string.IsNullOrEmpty(fileName) && (fileDetail == null || fileDetail.UserCompanyID == Convert.ToString(Request.Headers["userCompanyID"])))
                {
                    var con_String = _configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    var storageAccount = CloudStorageAccount.Parse(con_String);
                    var blobClient = storageAccount.CreateCloudBlobClient();
                    var ContentName = _configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    var containerName = blobClient.GetContainerReference(ContentName);
                    CloudBlob blob = containerName.GetBlobReference(fileName);
                    // DeleteIfExistsAsync does not throw when the blob is already gone; its result
                    // is ignored, so the method reports true either way.
                    var flag = await blob.DeleteIfExistsAsync();
                    result = true;
                }
            }
            catch (Exception bex)
            {
                ErrorLog objERROR = new ErrorLog();
                objERROR.ErrorSection = "RemovedBlobFileAsync";
                objERROR.ShortDescription = bex.Message.ToString();
                objERROR.FullDescription = bex.InnerException?.ToString();
                _errorLogService.CreateErrorLog(objERROR);
                return result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns all attributes of an article product without reading or applying the company
        /// header; only authentication from the class-level [Authorize] applies.
        /// </summary>
        [Route("AppByIdArticleProductID")]
        [HttpGet]
        public IActionResult AppGetByIdArticleProductID(string articleProductID)
        {
            var result = _articleProductAttributeService.AppGetAllArticleAttributeWithOutUserCompanyId(articleProductID);
            return Ok(result);
        }
    }
}
