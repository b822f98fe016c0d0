/*
 * Serves label endpoints for the signed-in user's company, which is read from the userCompanyID
 * header on each call. Most actions forward to LabelService and return its result. The search
 * endpoint also fills each label with its logo path, owner name and owner image, taken from
 * FileUploadService and UserCompanyService. Export keeps only the ids that resolve for the
 * caller's company, numbers the rows and writes them into a CSV file in memory. Bulk delete calls
 * the single delete once for each id in turn.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Services;
using IXVATO.API.Entities;
using Microsoft.AspNetCore.Authorization;
using CsvHelper;
using System.Globalization;
using System.Text;
using AutoMapper;
using IXVATO.API.Models;

namespace IXVATO.API.Controllers;

/// <summary>
/// The class-level [Authorize] covers every action, so all label routes need an authenticated
/// caller.
/// </summary>
[EnableCors("AllowOrigin")]
[Route("api/[controller]")]
[Authorize]
[ApiController]
public class LabelController : ControllerBase
{
    private readonly LabelService _labelService;
    private readonly FileUploadService _fileUploadService;
    private readonly UserCompanyService _userCompanyService;
    private IHostingEnvironment _environment;
    private readonly IMapper _mapper;

    public LabelController(LabelService labelService, FileUploadService fileUploadService, UserCompanyService userCompanyService, IHostingEnvironment environment, IMapper mapper)
    {
        _labelService = labelService;
        _fileUploadService = fileUploadService;
        _userCompanyService = userCompanyService;
        _environment = environment;
        _mapper = mapper;
    }

    [HttpGet]
    public IActionResult Get()
    {
        // With no userCompanyID header the call returns 404.
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            List<Label> lstLabel = _labelService.GetAllLabel(Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(lstLabel);
        }
        else { return NotFound(); }
    }

    [Route("ById")]
    [HttpGet]
    public IActionResult GetByID(string id)
    {
        
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            Label objLabel = _labelService.GetLabelByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(objLabel);
        }
        else { return NotFound(); }
    }
    [Route("CheckLabel")]
    [HttpGet]
    public IActionResult CheckLabelName(string id, string labelName)
    {
        
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            // Returns the service's boolean for this id and name within the caller's company; the
            // controller adds no meaning of its own.
            bool ret = _labelService.CheckLabelName(id, labelName, Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(ret);
        }
        else { return NotFound(); }
    }
    [Route("DropdownList")]
    [HttpGet]
    public IActionResult GetDropdownList()
    {
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            List<SelectListItemModel> lstLabel = _labelService.GetAllLabelDDL(Convert.ToString(Request.Headers["userCompanyID"]));
            return Ok(lstLabel);
        }
        else { return NotFound(); }
    }

    [Route("SearchPagination")]
    [HttpGet]
    public IActionResult GetSearchPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string labelName, string owner)
    {
        if (Request.Headers["userCompanyID"].Count > 0)
        {
            LabelSearchPaginationModel objLabel = _labelService.LabelSearchAndPagination(sortingColumnName, ascDesc, pageNo, pageSize, labelName, owner, Convert.ToString(Request.Headers["userCompanyID"]));
            // Each label on the page costs up to three more service calls: one for its files, one
            // for its owner, and one for the owner's image.
            if (objLabel != null)
            {
                foreach (LabelDto item in objLabel.LabelList)
                {
                    List<FileUpload> lstFileUpload = _fileUploadService.GetAllFileUpload(item.UserCompanyID, item._id, "label");
                    if (lstFileUpload != null && lstFileUpload.Count > 0)
                    {
                        // Each pass overwrites LogoPath, so when a label has several "label"
                        // uploads the last one returned sets the logo.
                        foreach (FileUpload ele in lstFileUpload)
                        {
                            item.LogoPath = ele.FilePath;
                        }
                    }
                    // The owner is looked up by the label's CreatedBy value; if no company is
                    // found, OwnerName and OwnerImage stay as the service left them.
                    UserCompany objUserCompany = _userCompanyService.GetUserCompanyByID(item.CreatedBy);
                    if (objUserCompany != null)
                    {
                        item.OwnerName = objUserCompany.Name;
                        // CreatedBy is passed as both of the first two arguments when looking up
                        // the "profileimage" upload.
                        FileUpload objFileUpload = _fileUploadService.GetFileUploadByFileType(item.CreatedBy, item.CreatedBy, "profileimage");
                        if(objFileUpload != null) { item.OwnerImage = objFileUpload.FilePath; }
                    }
                }
            }
            return Ok(objLabel);
        }
        else { return NotFound(); }
    }

    [Route("Export")]
    [HttpPost]
    public IActionResult Export(List<string> id)
    {
        // The header is read without checking its count, so a missing header gives an empty
        // company id, and the filter below then depends on how the service handles that.
        string userCompanyID = Convert.ToString(Request.Headers["userCompanyID"]);
        // Drops every id that GetLabelByID cannot resolve for this company, so only the caller's
        // own labels reach the export; a null list stays null.
        id = id?.FindAll(item => _labelService.GetLabelByID(item, userCompanyID) != null);
        List<LabelCSVDto> lstLabelCSVDto = _labelService.LabelExportCSVFile(id);
        if (lstLabelCSVDto != null)
        {
            for (int i = 0; i < lstLabelCSVDto.Count; i++)
            {
                // Sr is a 1-based row number; three exported labels get 1, 2 and 3 in list order.
                lstLabelCSVDto[i].Sr = i + 1;
            }
            // A fixed en-US culture keeps number and date formatting the same whatever culture the
            // server runs in.
            var config = new CsvHelper.Configuration.CsvConfiguration(new System.Globalization.CultureInfo("en-US"));
            using (var memoryStream = new MemoryStream())
            {
                // UTF8Encoding(true) writes a byte order mark at the start of the file.
                using (var streamWriter = new StreamWriter(memoryStream, new UTF8Encoding(true)))
                {
                    using (var csvWriter = new CsvHelper.CsvWriter(streamWriter, config))
                    {
                        csvWriter.WriteRecords(lstLabelCSVDto);
                    }
                    var fileName = "LabelList.csv";
                    // The bytes are read after the CSV writer's using block has ended, so its
                    // buffered output has already been flushed into the stream.
                    return File(memoryStream.ToArray(), "text/plain", fileName);
                }
            }
        }
        else { return NotFound(); }
    }

    [Route("Create")]
    [HttpPost]
    public IActionResult Post([FromBody] LabelDto objLabel)
    {
        if (objLabel != null)
        {
            Label newLabel = _labelService.CreateLabel(objLabel);
            return Ok(newLabel);
        }
        return NotFound();
    }

    [Route("Update")]
    [HttpPut]
    public IActionResult Put(string id, [FromBody] LabelDto objLabel)
    {
        ResponseModel res = new ResponseModel();
        if (id == objLabel._id && !string.IsNullOrEmpty(id))
        {
            Label label = _labelService.UpdateLabel(objLabel);
            // If the service returns null, execution falls through to a 200 with a ResponseModel
            // whose Message was never set.
            if (label != null) { return Ok(label); }
        }
        else { res.Message = "Data is Not Found."; }
        return Ok(res);
    }


    [Route("Delete")]
    [HttpDelete]
    public IActionResult Delete(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool ret = _labelService.DeleteLabel(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(ret);
            }
        }
        return NotFound();
    }

    [Route("MultipleDelete")]
    [HttpDelete]
    public IActionResult MultipleDelete(List<string> id)
    {
        // A null or empty id list returns 404, as does a missing company header.
        if (id != null && id.Count > 0)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                bool ret = false;
                foreach (string item in id)
                {
                    // ret is overwritten on each pass, so the response reports only the last id;
                    // for ids [a, b] where a fails and b succeeds, the result is true.
                    ret = _labelService.DeleteLabel(item, Convert.ToString(Request.Headers["userCompanyID"]));
                }
                return Ok(ret);
            }
        }
        return NotFound();
    }
}
