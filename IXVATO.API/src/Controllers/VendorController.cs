/*
 * Serves vendor records over HTTP under api/Vendor to authenticated callers, handing each request
 * to VendorService. Most reads and deletes are scoped by a userCompanyID request header. Without
 * that header, the actions that check it answer 404 instead of an error message. The paged search
 * adds to each returned vendor a logo path and owner image from FileUploadService and an owner
 * name from UserCompanyService. Export turns the chosen vendors into a downloadable CSV, and
 * Create and Update pass the posted VendorDto to the service as sent.
 */
using IXVATO.API.AutoMapper;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System.Collections.Generic;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using MongoDB.Driver;
using System.IO;
using CsvHelper;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Applies the "AllowOrigin" CORS policy to every action, and Authorize requires an
    /// authenticated caller for each one.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/Vendor")]
    [ApiController]
    [Authorize]
    public class VendorController : ControllerBase
    {

        private readonly VendorService _vendorService;
        private readonly FileUploadService _fileUploadService;
        private readonly UserCompanyService _userCompanyService;
        private IHostingEnvironment _environment;
        private readonly global::AutoMapper.IMapper _mapper;

        /// <summary>
        /// All five dependencies come from the dependency injection container; the mapper and
        /// environment are stored but not read by any action here.
        /// </summary>
        public VendorController(VendorService vendorService, FileUploadService fileUploadService, UserCompanyService userCompanyService, IHostingEnvironment environment, global::AutoMapper.IMapper mapper)
        {
            _vendorService = vendorService;
            _fileUploadService = fileUploadService;
            _userCompanyService = userCompanyService;
            this._environment = environment;
            _mapper = mapper;

        }

        [HttpGet]
        public IActionResult Get()
        {
            // Count only tests that the header is present; its value is not checked here and goes
            // straight to the service.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                List<Vendor> allVendor = _vendorService.GetAllVendor(userCompanyID);
                return Ok(allVendor);
            }
            else
            {
                return NotFound();
            }

        }

        [Route("SearchPagination")]
        [HttpGet]
        public IActionResult GetSearchPagination(string? sortingColumnName, string ascDesc, int pageNo, int pageSize, string? vendorName, string? owner)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                VendorSearchPaginationModel searchVendorList = _vendorService.VendorSearchAndPagination(sortingColumnName, ascDesc, pageNo, pageSize, vendorName, owner, userCompanyID);
                if (searchVendorList != null)
                {
                    foreach (var vendor in searchVendorList.VendorList)
                    {
                        // Looks up files stored under the vendor's company and id with type
                        // "vendor". The loop leaves LogoPath at the last file's path, so with two
                        // uploads the second one wins.
                        List<FileUpload> allFileUploadLists = _fileUploadService.GetAllFileUpload(vendor.UserCompanyID, vendor._id, "vendor");
                        if (allFileUploadLists != null && allFileUploadLists.Count > 0)
                        {
                            foreach (var fileUpload in allFileUploadLists)
                            {
                                vendor.LogoPath = fileUpload.FilePath;
                            }
                        }

                        // CreatedBy is used as a UserCompany id. The owner image is then looked up
                        // with CreatedBy as both the company and the record id, under type
                        // "profileimage".
                        UserCompany userCompany = _userCompanyService.GetUserCompanyByID(vendor.CreatedBy);
                        if (userCompany != null)
                        {
                            vendor.OwnerName = userCompany.Name;

                            FileUpload ownerImage = _fileUploadService.GetFileUploadByFileType(vendor.CreatedBy, vendor.CreatedBy, "profileimage");
                            if (ownerImage != null)
                            {
                                vendor.OwnerImage = ownerImage.FilePath;
                            }
                        }
                    }
                }
                return Ok(searchVendorList);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Export")]
        [HttpPost]
        public IActionResult Export(List<string> id)
        {
            if (Request.Headers["userCompanyID"].Count == 0)
            {
                return NotFound();
            }
            string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
            // Keeps only ids whose vendor is found for the header's company, so ids from other
            // companies are left out of the export; a null list stays null.
            id = id?.FindAll(item => _vendorService.GetVendorByID(item, userCompanyID) != null);
            var vendorCSVListExport = _vendorService.VendorExportCSVFile(id);
            if (vendorCSVListExport != null)
            {
                // Numbers the rows from 1 in list order, so three vendors get Sr values 1, 2 and
                // 3.
                for (int i = 0; i < vendorCSVListExport.Count; i++)
                {
                    vendorCSVListExport[i].Sr = i + 1;
                }
                // The fixed en-US culture keeps numbers and dates in the same CSV format whatever
                // culture the server runs in.
                var config = new CsvHelper.Configuration.CsvConfiguration(new CultureInfo("en-US"))
                {
                };
                using (var memoryStream = new MemoryStream())
                using (var writer = new StreamWriter(memoryStream, new System.Text.UTF8Encoding(true)))
                {
                    // The CSV writer is disposed before the bytes are read, which flushes its
                    // buffered rows into memoryStream; reading earlier could return a truncated
                    // file.
                    using (var csvWriter = new CsvWriter(writer, config))
                    {
                        csvWriter.WriteRecords(vendorCSVListExport);
                    }
                    // The whole file is built in memory and sent as VendorList.csv with content
                    // type text/plain.
                    return File(memoryStream.ToArray(), "text/plain", "VendorList.csv");
                }
            }
            else
            {
                return NotFound();
            }
        }

        [Route("DropdownList")]
        [HttpGet]
        public IActionResult GetDropdownList()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                List<SelectListItemModel> allVendor = _vendorService.GetAllVendorDDL(userCompanyID);
                return Ok(allVendor);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetVendorByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
                // Returns 200 even when no vendor matches this id for the company, with the
                // service's result as the body.
                Vendor vendor = _vendorService.GetVendorByID(id, userCompanyID);
                return Ok(vendor);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(VendorDto objVendor)
        {

            // The posted DTO is passed to the service as it is; this action does not read the
            // userCompanyID header.
            if (objVendor != null)
            {
                Vendor vendor = _vendorService.CreateVendor(objVendor);
                return Ok(vendor);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, VendorDto objVendor)
        {
            ResponseModel response = new ResponseModel();
            // The query id must be non-empty and equal the DTO's _id. A mismatch gives a 200
            // response whose message says the data was not found.
            if (id == objVendor._id && !string.IsNullOrEmpty(id))
            {

                Vendor vendor = _vendorService.UpdateVendor(objVendor);
                // If the service returns null, control falls through to a 200 response whose
                // message is left unset.
                if (vendor != null)
                {

                    return Ok(vendor);
                }
            }
            else
            {
                response.Message = "Data is Not Found.";
            }
            return Ok(response);
        }

        [Route("Delete")]
        [HttpDelete]
        public async Task<IActionResult> Delete(string id)
        {
            // An empty id and a missing header both lead to the 404 at the end.
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    bool vendorDeleted = await _vendorService.DeleteVendor(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    return Ok(vendorDeleted);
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
                    bool vendorDeleted = false;
                    // Deletes run one after another, and the flag returned reflects only the final
                    // id: for ids a and b where a fails and b succeeds, the response is true.
                    foreach (var item in id)
                    {
                        vendorDeleted = await _vendorService.DeleteVendor(item, Convert.ToString(Request.Headers["userCompanyID"]));
                    }
                    return Ok(vendorDeleted);
                }
            }

            return NotFound();
        }
    }
}
