/*
 * Serves HTTP endpoints for categories and their subcategories, passing each request to
 * CategoryService and wrapping what comes back in an action result. Most actions read the caller's
 * company ID from the "userCompanyID" request header and pass it to the service with the query or
 * body values to scope the query. The older actions return NotFound when that header is absent.
 * The "App" actions instead return an empty list, an empty model, or a ResponseModel whose
 * ResponseType is "Error". Export first keeps only the IDs the service finds for the header's
 * company, then builds a CSV file in memory.
 */
using System;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using AutoMapper;
using Microsoft.Extensions.Logging;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System.Collections.Generic;
using System.Text;
using MongoDB.Bson;

namespace IXVATO.API.Controllers
{
    /// <summary>
    /// Every action answers under the api/Category prefix, requires an authorized caller, and uses
    /// the CORS policy named AllowOrigin.
    /// </summary>
    [EnableCors("AllowOrigin")]
    [Route("api/Category")]
    [Authorize]
    [ApiController]
    public class CategoryController : ControllerBase
    {
        private readonly CategoryService _categoryService;
        private IHostingEnvironment _environment;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;

        /// <summary>
        /// All four dependencies come from the ASP.NET Core container, and CategoryService does all
        /// the data work for every action.
        /// </summary>
        public CategoryController(CategoryService categoryService, IHostingEnvironment environment, IMapper mapper, ILogger<CategoryController> logger) 
        {
           
            this._categoryService = categoryService;
            this._environment = environment;
            _mapper = mapper;
            this._logger = logger;
        }

        [HttpGet]
        public IActionResult Get()
        {
            // Count is above zero once the header was sent. Convert.ToString on the StringValues
            // joins repeated header values with commas, so a header sent twice reaches the service
            // as one comma-joined string.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The header value is the only company scope given to the service, and the
                // resulting list is returned unchanged.
                List<Category> objCategory = _categoryService.GetAllCategory(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objCategory);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("CategoryDrodownList")]
        [HttpGet]
        public IActionResult GetCategoryDDL()
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Same header rule as Get, but the service shapes the result as
                // SelectListItemModel entries for a drop-down.
                List<SelectListItemModel> objCategory = _categoryService.GetAllCategoryDDL(Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objCategory);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("Search")]
        [HttpGet]
        public IActionResult Search(string categoryName, string ownerName)
        {
            // Both filters come from the query string and reach the service as null when omitted.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var Category_List = _categoryService.CategorySearch(categoryName, ownerName, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(Category_List);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("SearchPagination")]
        [HttpGet]
        public IActionResult GetSearchPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string categoryName, string owner)
        {
            // pageNo and pageSize are non-nullable ints, so they bind as 0 when missing from the
            // query string. Sorting and filter strings pass through unchecked, and the service
            // interprets them.
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                CategorySearchPaginationModel objSearchPagination = _categoryService.CategorySearchAndPagination(sortingColumnName, ascDesc, pageNo, pageSize, categoryName, owner, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objSearchPagination);
            }
            else
            {
                return NotFound();
            }
        }

        /// <summary>
        /// With ApiController, the List&lt;string&gt; parameter is bound from the request body as a
        /// JSON array of category IDs.
        /// </summary>
        [Route("Export")]
        [HttpPost]
        public IActionResult Export(List<string> id)
        {
            List<string> ownIds = new List<string>();
            // An ID is kept only if GetCategoryByID finds it for the header's company. IDs the
            // service returns null for are silently dropped, and so is every ID when the header or
            // body is missing.
            if (id != null && Request.Headers["userCompanyID"].Count > 0)
            {
                foreach (var item in id)
                {
                    if (_categoryService.GetCategoryByID(item, Convert.ToString(Request.Headers["userCompanyID"])) != null)
                    {
                        ownIds.Add(item);
                    }
                }
            }
            // An empty filtered list, from no body, no header or no matching IDs, ends the request
            // with NotFound before the service is asked to export.
            if (ownIds.Count == 0)
            {
                return NotFound();
            }
            // Only the filtered IDs are passed on, so the export call itself needs no company ID.
            List<CategoryCSVDto> objCategory = _categoryService.CategoryExportCSVFile(ownIds);
           
            // Any exception while building the CSV is turned into NotFound rather than a server
            // error.
            try
            {
                if (objCategory != null && objCategory.Count > 0)
                {
                    var csv = new StringBuilder();
                    csv.AppendLine("Sr,Category Name, Sub Category Name, Created Date,Owner Name");
                    // incn counts categories, not rows, so the Sr column numbers each category
                    // once however many subcategory rows it spans.
                    int incn = 0;
                    foreach (var item in objCategory)
                    {
                        string date = "";
                        // Only the date part is kept, formatted day first, so 2024-03-05 14:30
                        // becomes 05/03/2024.
                        date = item.Created_Date.Date.ToString("dd/MM/yyyy");
                        // A category with subcategories writes its first subcategory on the same
                        // row as its name, date and owner, and each later one on its own row with
                        // leading fields empty. Categories A with subcategories X and Y, then B
                        // with none, give rows starting "1,A,X", ",,Y" and "2,B,,".
                        if (item.Sub_Category_List != null && item.Sub_Category_List.Count > 0)
                        {
                            for (int i = 0; i < item.Sub_Category_List.Count; i++)
                            {
                                if (i == 0)
                                {
                                    csv.AppendLine($"{incn + 1},{item.Category_Name},{item.Sub_Category_List[i]},{date},{item.Owner_Name}");
                                }
                                else
                                {
                                    csv.AppendLine($"{""},{""},{item.Sub_Category_List[i]},{""}");
                                }
                            }
                            incn = incn + 1;
                        }
                        else
                        {
                            // A category without subcategories still gets one numbered row, with
                            // an empty subcategory field.
                            csv.AppendLine($"{incn + 1},{item.Category_Name},{""},{date},{item.Owner_Name}");
                            incn = incn + 1;
                        }
                    }

                    // The text is encoded as UTF-8 without a byte-order mark and sent with the
                    // file name CategoryList.csv.
                    return File(Encoding.UTF8.GetBytes(csv.ToString()), "text/csv", "CategoryList.csv");
                }
            }
            catch (Exception)
            {
                return NotFound();
            }
            // Reached when the service returned null or an empty list for the filtered IDs.
            return NotFound();
        }

        [Route("SubCategory")]
        [HttpGet]
        public IActionResult SubCategoryList(string categoryID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // categoryID comes from the query string and is passed with the company ID. The
                // service decides which entries count as subcategories of it.
                List<Category> objCategory = _categoryService.GetAllSubCategory(categoryID, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objCategory);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("SubCategoryDrodownList")]
        [HttpGet]
        public IActionResult GetSubCategoryDDL(string categoryID)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Drop-down variant of SubCategoryList, using the same categoryID and header
                // scoping.
                List<SelectListItemModel> objCategory = _categoryService.GetAllSubCategoryDDL(categoryID, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objCategory);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("ById")]
        [HttpGet]
        public IActionResult GetByID(string id)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Whatever the service returns, null included, is passed straight to Ok.
                Category objCategory = _categoryService.GetCategoryByID(id, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(objCategory);
            }
            else
            {
                return NotFound();
            }
        }

        [Route("CheckCategory")]
        [HttpGet]
        public IActionResult CheckCategoryName(string id, string categoryName)
        {
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // The service's result for the name check is returned as is. The id is passed
                // along with the name and company ID.
                var CategoryResult = _categoryService.CheckCategoryName(id, categoryName, Convert.ToString(Request.Headers["userCompanyID"]));
                return Ok(CategoryResult);
            }
            else
            {
                return NotFound();
            }

        }

        [Route("Create")]
        [HttpPost]
        public IActionResult Post(CategoryDto objCategory)
        {
            // AutoMapper turns the DTO into a Category entity before it is stored, and the created
            // entity is returned.
            var mapdata = _mapper.Map<Category>(objCategory);
            Category objcategory = _categoryService.CreateCategory(mapdata);
            return Ok(objcategory);
        }

        [Route("CreateCategory")]
        [HttpPost]
        public IActionResult PostCategory(CategoryDto objCategory)
        {            
            // The DTO is handed to the service unmapped, and the service creates the category
            // together with its subcategories.
            var objRes = _categoryService.CreateCategoryWithSubCategory(objCategory);
            return Ok(objRes);
        }

        [Route("Update")]
        [HttpPut]
        public IActionResult Put(string id, CategoryDto objCategory)
        {
            ResponseModel model = new ResponseModel();
            // The route id must equal the body's _id and be non-empty. Two nulls compare equal,
            // but IsNullOrEmpty then rejects them, so an update always names a real ID.
            if (id == objCategory._id && !string.IsNullOrEmpty(id))
            {
                var mapdata = _mapper.Map<Category>(objCategory);
                var objRes = _categoryService.UpdateCategory(mapdata);
                // A null result means the service did not update the category. The response is
                // still 200, and the outcome is carried in ResponseType and Message.
                if (objRes != null)
                {
                    model._id = objRes._id;
                    model.ResponseType = "Success";
                    model.Message = "Category is Updated Successfully.";
                }
                else
                {
                    model.ResponseType = "Error";
                    model.Message = "Category is not Updated.";
                }               
            }
            else
            {
                model.ResponseType = "Error";
                model.Message = "Please insert all data";
            }

            return Ok(model);
        }       
        

        [Route("UpdateCategory")]
        [HttpPut]
        public IActionResult PutCategory(string id, CategoryDto objCategory)
        {
            // Starts as an empty Category, which is returned unchanged when the IDs disagree or
            // the service returns null. Callers tell failure from success by the fields of the
            // returned object.
            Category objcat = new Category();
            if (id == objCategory._id && !string.IsNullOrEmpty(id))
            {
                Category objRes = _categoryService.UpdateCategoryWithSubCategory(objCategory);
                if (objRes != null)
                {
                    objcat = objRes;
                }
            }
            else
            {
                objcat = new Category();
            }

            return Ok(objcat);
        }

        [Route("Delete")]
        [HttpDelete]
        public IActionResult Delete(string id)
        {
            // The response is false when the id is empty or the header is missing. Otherwise it is
            // the service's own delete result.
            bool res = false;
            if (!string.IsNullOrEmpty(id))
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    var deletepost = _categoryService.DeleteCategory(id, Convert.ToString(Request.Headers["userCompanyID"]));
                    if (deletepost) { res = deletepost; }
                    else { res = deletepost; }
                }
            }
            else
            {
                res = false;
            }
            
            return Ok(res);
        }

        [Route("MultipleDelete")]
        [HttpDelete]
        public IActionResult MultipleDelete(List<string> id)
        {
            // The IDs are bound from the request body, and an empty list, null body or missing
            // header gives NotFound.
            if (id != null && id.Count > 0)
            {
                if (Request.Headers["userCompanyID"].Count > 0)
                {
                    bool result = false;
                    foreach (var item in id)
                    {
                        // Each ID is deleted in turn and result is overwritten every time, so the
                        // returned value reflects only the last ID in the list.
                        result = _categoryService.DeleteCategory(item, Convert.ToString(Request.Headers["userCompanyID"]));
                    }
                    return Ok(result);
                }
            }

            return NotFound();
        }

        [Route("CategoryListwithsubcategory")]
        [HttpGet]
        public IActionResult CategoryListwithsubcategory()
        {
            // Starting from an empty list means the response is always a JSON array. The array is
            // empty when the header is missing or the service returns null or nothing.
            List<CategoryDto> objRes = new List<CategoryDto>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                List<CategoryDto> objQA = _categoryService.CategoryListwithsubcategory(Convert.ToString(Request.Headers["userCompanyID"]));
                if (objQA != null && objQA.Count > 0)
                {
                    objRes.AddRange(objQA);
                }
            }
            return Ok(objRes);
        }

        //----App-------

        [Route("AppCategoryList")]
        [HttpGet]
        public IActionResult AppCategoryList(string searchString)
        {
            List<CategoryDto> objRes = new List<CategoryDto>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // searchString comes from the query string and is passed unchanged with the
                // company ID. The same empty-array fallback applies as in the list above.
                List<CategoryDto> objCategory = _categoryService.AppCategoryWithSubCategoryList(searchString, Convert.ToString(Request.Headers["userCompanyID"]));
                if (objCategory != null && objCategory.Count > 0)
                {
                    objRes.AddRange(objCategory);
                }
            }
            return Ok(objRes);
        }

        [Route("AppCategoryListwithsubcategory")]
        [HttpGet]
        public IActionResult AppCategoryListwithsubcategory()
        {
            List<CategoryDto> objRes = new List<CategoryDto>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                // Same empty-array fallback as CategoryListwithsubcategory, backed by the
                // service's App variant.
                List<CategoryDto> objQA = _categoryService.AppCategoryListwithsubcategory(Convert.ToString(Request.Headers["userCompanyID"]));
                if (objQA != null && objQA.Count > 0)
                {
                    objRes.AddRange(objQA);
                }
            }
            return Ok(objRes);
        }

        [Route("AppCreateCategory")]
        [HttpPost]
        public IActionResult AppPostCategory(CategoryDto objCategory)
        {
            ResponseModel model = new ResponseModel();
            if (objCategory != null)
            {
                var objRes = _categoryService.AppCreateCategoryWithSubCategory(objCategory);
                // Success needs both a non-null result and a non-empty _id on it. A returned
                // object without an ID is reported as not saved.
                if (objRes != null && !string.IsNullOrEmpty(objRes._id))
                {
                    model._id = objRes._id;
                    model.ResponseType = "Success";
                    model.Message = "Category and SubCategory is saved Successfully.";
                }
                else
                {
                    model.ResponseType = "Error";
                    model.Message = "Category and SubCategory is not saved.";
                }
            }
            else
            {
                model.ResponseType = "Error";
                model.Message = "Please Insert All Data.";
            }
            return Ok(model);
        }

        [Route("AppUpdateCategory")]
        [HttpPut]
        public IActionResult AppPutCategory(string id, CategoryDto objCategory)
        {
            ResponseModel model = new ResponseModel();
            // Same ID agreement rule as Put. The service's result must also carry a non-empty _id
            // to count as updated.
            if (id == objCategory._id && !string.IsNullOrEmpty(id))
            {
                var objRes = _categoryService.AppUpdateCategoryWithSubCategory(objCategory);
                if (objRes != null && !string.IsNullOrEmpty(objRes._id))
                {
                    model._id = objRes._id;
                    model.ResponseType = "Success";
                    model.Message = "Category and SubCategory is Updated Successfully.";
                }
                else
                {
                    model.ResponseType = "Error";
                    model.Message = "Category and SubCategory is not Updated.";
                }
            }
            else
            {
                model.ResponseType = "Error";
                model.Message = "Please Insert All Data.";
            }

            return Ok(model);
        }

        [Route("AppCategoryDeleteByUserCompanyId")]
        [HttpDelete]
        public IActionResult AppCategoryDeleteByUserCompanyId(string userCompanyID)
        {
            ResponseModel model = new ResponseModel();
            // The query userCompanyID must be non-empty and equal, with an exact ordinal
            // comparison, to the header value. A query of "abc" with a header of "abc" proceeds,
            // while a different case or a missing header falls to the error branch.
            if (!string.IsNullOrEmpty(userCompanyID) && Request.Headers["userCompanyID"].Count > 0 && userCompanyID == Convert.ToString(Request.Headers["userCompanyID"]))
            {
                // Removes every category of that company in one service call, and the bool result
                // selects the message.
                var objRes = _categoryService.AppDeleteAllCategoryByUserCompanyID(userCompanyID);
                if (objRes)
                {
                    model.ResponseType = "Success";
                    model.Message = "All Category are Deleted Successfully.";
                }
                else
                {
                    model.ResponseType = "Error";
                    model.Message = "Category is not Deleted.";
                }
            }
            else
            {
                model.ResponseType = "Error";
                model.Message = "Please Insert UsercompanyID.";
            }
            return Ok(model);
        }

        [Route("AppDeleteSubCategoryBySubCategoryId")]
        [HttpDelete]
        public IActionResult AppDeleteSubCategoryBySubCategoryId(string subCategoryID)
        {
            ResponseModel model = new ResponseModel();
            // The subcategory ID alone is not enough. The header's company is also passed so the
            // service can scope the delete.
            if (!string.IsNullOrEmpty(subCategoryID) && Request.Headers["userCompanyID"].Count > 0)
            {
                var objRes = _categoryService.DeleteSubCategoryBySubCategoryID(subCategoryID, Convert.ToString(Request.Headers["userCompanyID"]));
                if(objRes)
                {
                    model.ResponseType = "Success";
                    model.Message = "SubCategory is Deleted Successfully.";
                }
                else
                {
                    model.ResponseType = "Error";
                    model.Message = "SubCategory is not Deleted.";
                }
            }
            else
            {
                model.ResponseType = "Error";
                model.Message = "Please Insert All Data.";
            }
            return Ok(model);
        }

        [Route("AppDelete")]
        [HttpDelete]
        public IActionResult AppDelete(string id)
        {
            ResponseModel model = new ResponseModel();
            if (!string.IsNullOrEmpty(id) && Request.Headers["userCompanyID"].Count > 0)
            {
                // Deletes one category scoped by the header's company. The success message covers
                // subcategories because the service is called with the category ID only.
                var objRes = _categoryService.AppDeleteCategory(id, Convert.ToString(Request.Headers["userCompanyID"]));
                if (objRes)
                {
                    model.ResponseType = "Success";
                    model.Message = "Category and SubCategory is Deleted Successfully.";
                }
                else
                {
                    model.ResponseType = "Error";
                    model.Message = "Category is not Deleted.";
                }
            }
            else
            {
                model.ResponseType = "Error";
                model.Message = "Please Insert all fields.";
            }
            return Ok(model);
        }

        [Route("AppCategorySubCategoryProductList")]
        [HttpGet]
        public IActionResult AppGetCategorySubCategoryProductList(string CategoryId)
        { 
            // The model starts empty and is replaced by the service result only when that result
            // is non-null. The response body is never null, even when the header is missing.
            CategorySubCategoryProductListModel model = new CategorySubCategoryProductListModel();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objRes = _categoryService.AppGetCategoryDetailSubCategoryProductList(CategoryId, Convert.ToString(Request.Headers["userCompanyID"]));
                if (objRes != null)
                {
                    model = objRes;
                }
                else
                {
                    model = new CategorySubCategoryProductListModel();
                }
            }
            else
            {
                model = new CategorySubCategoryProductListModel();
            }
            return Ok(model);
        }

        [Route("AppCategoryProductDropDownList")]
        [HttpGet]
        public IActionResult AppCategoryProductDropDownList(string CategoryId)
        {
            // Like the model above, this list is replaced only by a non-empty service result, so
            // callers always receive a JSON array.
            List<CategoryProductDropDownModel> model = new List<CategoryProductDropDownModel>();
            if (Request.Headers["userCompanyID"].Count > 0)
            {
                var objRes = _categoryService.AppGetCategoryProductDropDownList(CategoryId, Convert.ToString(Request.Headers["userCompanyID"]));
                if (objRes != null && objRes.Count > 0)
                {
                    model = objRes;
                }
                else
                {
                    model = new List<CategoryProductDropDownModel>();
                }
            }
            else
            {
                model = new List<CategoryProductDropDownModel>();
            }
            return Ok(model);
        }

    }
}
