/*
 * Serves certificate records over an authorised HTTP API, with most endpoints reading the caller's
 * company from a userCompanyID request header. The list endpoints get certificates from
 * CertificateService and then fill in each one's logo, document, selection flag or owner details,
 * one lookup at a time, from FileUploadService and UserCompanyService. Create, update, delete and
 * generate calls pass their input straight to CertificateService and return its result. Export
 * keeps only the ids found for the caller's company and streams them as a numbered CSV file.
 * Deleting a certificate's document removes the upload record first and then the stored blob
 * through RemovedBlobFileAsync, which reads its storage settings from configuration.
 */
#region "Namespace"
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
#endregion
namespace IXVATO.API.Controllers

{
    #region "CertificateController"
    /// <summary>
    /// Every action needs an authorised caller, and cross-origin calls are governed by the
    /// "AllowOrigin" policy.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Authorize]
    [Route("api/Certificate")]
    [ApiController]
    public class CertificateController : ControllerBase
    {
        private readonly CertificateService _CertificateService;
        private readonly FileUploadService _fileUploadService;
        private readonly UserCompanyService _userCompanyService;
        private IHostingEnvironment _environment;
        private readonly IConfiguration _configuration;
        private readonly ErrorLogService _errorLogService;
        private readonly IMapper _mapper;
        public CertificateController(CertificateService CertificateService,
            FileUploadService fileUploadService,
            UserCompanyService userCompanyService,
            IHostingEnvironment environment, IConfiguration iConfig,ErrorLogService errorLogService, IMapper mapper)
        {
            _CertificateService = CertificateService;
            _fileUploadService = fileUploadService;
            _userCompanyService = userCompanyService;
            _environment = environment;
            _errorLogService = errorLogService;
            _configuration = iConfig;
            _mapper=mapper;

        }
        [HttpGet]
        public IActionResult Get()
        {
            // A request without the header gets 404 rather than an empty list, so callers can tell
            // a missing company from a company with no certificates.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var CertificateList = _CertificateService.GetAllCertificate(Request.Headers["userCompanyID"]);
                if (CertificateList != null)
                {
                    foreach (var objCertificate in CertificateList)
                    {
                        // Each certificate costs one upload lookup, keyed by its own company and
                        // id, so a list of n certificates makes n extra queries.
                        var certificatelogo = _fileUploadService.GetAllFileUpload(objCertificate.UserCompanyID, objCertificate._id, "certificatelogo");
                        if (certificatelogo != null && certificatelogo.Count > 0)
                        {
                            // When several logos exist the loop overwrites _LogoPath each time, so
                            // the last upload returned wins: with logos A then B, the path is B's.
                            foreach (var logodoc in certificatelogo)
                            {
                                objCertificate._LogoPath = logodoc.FilePath;
                            }
                        }
                    }
                }
                return Ok(CertificateList);
            }
            return NotFound();
        }
        [Route("GetAllCertificateweb")]
        [HttpGet]
        public IActionResult GetAllCertificateweb(string ArticaleID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var CertificateList = _CertificateService.GetAllCertificate(Request.Headers["userCompanyID"]);
                if (CertificateList != null)
                {
                    List<FileUpload> Files = new List<FileUpload>();
                    // With no ArticaleID, Files stays empty, so isCertificateselect is never set
                    // and only logos are filled in.
                    if (!string.IsNullOrEmpty(ArticaleID))
                    {
                        Files = _fileUploadService.GetAllFileUploadWithOutUserCompanyId(ArticaleID, "ArticleProductCertificate");
                    }
                    foreach (var objCertificate in CertificateList)
                    {
                        if (Files.Count > 0)
                        {

                            // A certificate is marked selected when any of the article's
                            // certificate uploads has OtherText equal to its id.
                            var FileData = Files.Find(x => x.OtherText == objCertificate._id);
                            if (FileData != null)
                            {
                                objCertificate.isCertificateselect = true;
                            }
                        }

                        var certificatelogo = _fileUploadService.GetAllFileUpload(objCertificate.UserCompanyID, objCertificate._id, "certificatelogo");
                        if (certificatelogo != null && certificatelogo.Count > 0)
                        {
                            foreach (var logodoc in certificatelogo)
                            {
                                objCertificate._LogoPath = logodoc.FilePath;
                            }
                        }

                    }
                }
                return Ok(CertificateList);
            }
            return NotFound();
        }
        [Route("SearchPagination")]
        [HttpGet]
        public IActionResult GetSearchPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize,string certificateName,string owner)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The service returns a wrapper; only its CertificateList is enriched, and the
                // whole wrapper is sent back unchanged otherwise.
                var CertificateList = _CertificateService.CertificateSearchAndPagination(sortingColumnName, ascDesc, pageNo, pageSize, certificateName, owner, Request.Headers["userCompanyID"]);
                if (CertificateList != null)
                {
                    foreach (var objCertificate in CertificateList.CertificateList)
                    {                      
                        var certificatelogo=_fileUploadService.GetAllFileUpload(objCertificate.UserCompanyID, objCertificate._id, "certificatelogo");
                        if(certificatelogo != null && certificatelogo.Count > 0)
                        {
                            foreach(var logodoc in certificatelogo)
                            {
                                objCertificate._LogoPath = logodoc.FilePath;
                            }
                        }
                        var CertificatedocumentList=_fileUploadService.GetAllFileUpload(objCertificate.UserCompanyID, objCertificate._id, "certificate");
                        if (CertificatedocumentList != null && CertificatedocumentList.Count > 0)
                        {
                            foreach(var doc in CertificatedocumentList)
                            {
                                // Path and name are set together in each pass, so after the loop
                                // both come from the same, last, document.
                                objCertificate.DocumentPath = doc.FilePath;
                                objCertificate.DocumentUserName = doc.FileName;
                            }
                        }
                        // The certificate's CreatedBy is used as a user-company id, both to find
                        // the owner's name and, passed twice, to find their "profileimage" upload;
                        // no owner means no image is looked up.
                        var OwnerinfoCertificate = _userCompanyService.GetUserCompanyByID((objCertificate.CreatedBy));
                        if (OwnerinfoCertificate != null)
                        {
                            objCertificate.OwnerName = OwnerinfoCertificate.Name;
                            var ownerImage = _fileUploadService.GetFileUploadByFileType(objCertificate.CreatedBy, objCertificate.CreatedBy, "profileimage");
                            if (ownerImage != null )
                            {
                                objCertificate.OwnerImage = ownerImage.FilePath;
                            }
                        }
                    }
                }
                return Ok(CertificateList);
            }
            return NotFound();

        }
        [Route("Export")]
        [HttpPost]
        public IActionResult Export(List<string> id)
        {
            // The header is read without the presence check the other actions make.
            string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
            // Ids that don't resolve for this company are dropped before export; a null list stays
            // null through the ?. operator.
            id = id?.FindAll(item => _CertificateService.GetCertificateByID(item, userCompanyID) != null);
            var results = _CertificateService.CertificateExportCSVFile(id);
            if (results != null)
            {
                // Sr numbers rows from 1 in the order the service returned them, e.g. three
                // results get 1, 2, 3.
                for (int i = 0; i < results.Count; i++)
                {
                    results[i].Sr = i + 1;
                }
                // A fixed en-US culture keeps number and date formatting in the CSV the same
                // whatever the server's culture is.
                var csvConfig = new CsvConfiguration(new System.Globalization.CultureInfo("en-US"));
                using (var memoryStream = new MemoryStream())
                using (var streamWriter = new StreamWriter(memoryStream, new UTF8Encoding(true)))
                {
                    // Disposing the CsvWriter here also flushes and disposes the StreamWriter,
                    // pushing all buffered text into memoryStream before ToArray reads it;
                    // MemoryStream.ToArray still works after the stream is closed.
                    using (var csv = new CsvWriter(streamWriter, csvConfig))
                    {
                        csv.WriteRecords(results);
                    }
                    string FileName = "CertificateList.csv";
                    // The bytes go out as text/plain, with the file name telling clients it is a
                    // CSV.
                    return File(memoryStream.ToArray(), "text/plain", FileName);
                }
            }
            return NotFound();
        }
        [Route("ById")]
        [HttpGet]
        public IActionResult GetCertificateByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // A certificate not found for this company still returns 200, with whatever the
                // service gives back.
                var objCertificate = _CertificateService.GetCertificateByID(id, Request.Headers["userCompanyID"]);
                return Ok(objCertificate);
            }
            return NotFound();
        }
        [Route("CheckCertificate")]
        [HttpGet]
        public IActionResult CheckCertificateName(string id, string certificateName)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objResponse = _CertificateService.CheckCertificateName(id, certificateName, Request.Headers["userCompanyID"]);
                return Ok(objResponse);
            }
            return NotFound();
        }
        [Route("Create")]
        [HttpPost]
        public IActionResult Post(CertificateDto objCertificate)
        {
            if (objCertificate != null)
            {
                // The DTO goes to the service without the header check the read actions make.
                var CertificateDto = _CertificateService.CreateCertificate(objCertificate);
                return Ok(CertificateDto);
            }
            return NotFound();
        }
        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, CertificateDto objCertificate)
        {
            ResponseModel objResponse = new ResponseModel();
            // The route id must be non-empty and equal the body's _id; otherwise the response
            // carries a "not found" message.
            if (id == objCertificate._id && !string.IsNullOrEmpty(id))
            {
                var CertificateDto = _CertificateService.UpdateCertificate(objCertificate);

                if (CertificateDto != null)
                {
                    return Ok(CertificateDto);
                }
            }
            else
            {
                objResponse.Message = "Data is Not Found.";
            }
            // Every path ends with 200: a null update result falls through to an empty
            // ResponseModel with no message set.
            return Ok(objResponse);
        }
        [Route("Delete")]
        [HttpDelete]
        public async Task<IActionResult> Delete(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var objResponse = false;
                    // The service's boolean is returned as the body, so false means the delete did
                    // not happen, not a 404.
                    var isCertificateDeleted = await _CertificateService.DeleteCertificate(id, Request.Headers["userCompanyID"]);
                    objResponse = isCertificateDeleted;
                    return Ok(objResponse);
                }
            }
            return NotFound();
        }
        [Route("MultipleDelete")]
        [HttpDelete]
        public async Task<IActionResult> MultipleDelete(List<string> id)
        {
            if (id != null && id.Count > 0)
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var objResponse = false;
                    // Deletes run one after another, and objResponse keeps only the last outcome:
                    // for ids [a, b] where a fails and b succeeds, the answer is true.
                    foreach (var item in id)
                    {
                        var isCertificateDeleted = await _CertificateService.DeleteCertificate(item, Request.Headers["userCompanyID"]);
                        objResponse = isCertificateDeleted;
                    }
                    return Ok(objResponse);
                }
            }
            return NotFound();
        }
        [Route("DeleteDocument")]
        [HttpDelete]
        public async Task<IActionResult> DeleteDocumentById(string certificateId)
        {
            if (!string.IsNullOrEmpty(certificateId))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    // The upload record is removed first and its FilePath is then used as the blob
                    // name; the blob result is ignored, so the answer is true once the record is
                    // gone.
                    var uploadFile = await _fileUploadService.DeleteFileUploadByTargetId(certificateId, Request.Headers["userCompanyID"], "certificate");
                    if (uploadFile != null &&!string.IsNullOrEmpty(uploadFile._id))
                    {
                        bool isDelete = await RemovedBlobFileAsync(uploadFile.FilePath);
                        return Ok(true);
                    }
                    return Ok(false);
                }
            }
            return NotFound();
        }

        [Route("AppGenerateCertificate")]
        [HttpPost]
        public IActionResult AppGenerateCertificate(Certificate objCertificate)
        {
            // A null request, or a null result from the service, both yield an empty Certificate
            // rather than an error status.
            Certificate objCertificateData = new Certificate();
            if (objCertificate != null)
            {
                var CertificateDto = _CertificateService.AppGenerateCertificate(objCertificate);
                if (CertificateDto != null)
                {
                    objCertificateData = CertificateDto;
                }
            }
            else
            {
                objCertificateData = new Certificate();
            }
            return Ok(objCertificateData);
        }
        /// <summary>
        /// NonAction keeps this public helper from being routed as an endpoint.
        /// </summary>
        [NonAction]
        public async Task<bool> RemovedBlobFileAsync(string fileName)
        {
            bool isDelete = false;
            try
            {
                // An empty name returns false without touching storage.
                if (!string.IsNullOrEmpty(fileName))
                {
                    var connection = _configuration.GetValue<string>("BlobStorage:StorageConnectionString"); 
                    CloudStorageAccount cloudStorageAccount = CloudStorageAccount.Parse(connection);
                    CloudBlobClient cloudBlobClient = cloudStorageAccount.CreateCloudBlobClient();
                    var container = _configuration.GetValue<string>("BlobStorage:StorageContainerName");//container name in azure 
                    CloudBlobContainer blobContainer = cloudBlobClient.GetContainerReference(container);
                    var blob = blobContainer.GetBlobReference(fileName); //FileName is file name with file extension wich is to be deleted.
                    // DeleteIfExistsAsync's flag is not checked, so true is returned whether or
                    // not the blob existed.
                    var b = await blob.DeleteIfExistsAsync();
                    isDelete = true;
                }
            }
            catch(Exception ex)
            {
                // Any storage or configuration failure is logged under this method's name and
                // reported as false instead of being thrown.
                ErrorLog objErrorLog = new ErrorLog();
                objErrorLog.ErrorSection = "RemovedBlobFileAsync";
                objErrorLog.ShortDescription = ex.Message.ToString();
                // FullDescription is null when the exception has no inner exception.
                objErrorLog.FullDescription = ex.InnerException?.ToString();
                _errorLogService.CreateErrorLog(objErrorLog);
                return isDelete=false;
            }
            return isDelete; ;
        }


    }
    #endregion
}
