/*
 * Manages a two-level tree of categories stored in one MongoDB collection, kept apart per company
 * by UserCompanyID. A record is top-level when ParentID is "0", empty or null, and a sub-category
 * when ParentID holds its parent's _id. Records are soft-deleted by setting IsDeleted rather than
 * being removed. App-prefixed methods that touch categories use records with IsMobileAPP true,
 * while most other methods use false. Methods that create a category together with sub-categories
 * insert the parent first, because each child's ParentID is read from the _id the parent's insert
 * leaves on the object. Every method except the constructor and CategorySearch catches all
 * exceptions and returns a fallback: an empty object or list, false, true in CheckCategoryName, or
 * the exception message in RemoveCategoryTableFieldFromDateBase.
 */
using System;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using System.Collections;

namespace IXVATO.API.Services
{
    public class CategoryService
    {
        /// <summary>
        /// Holds both levels of the tree. IsDefault marks the UnCategorised/UnSubCategorised pair.
        /// The soft-delete filters in this class exclude IsDefault records, so the pair survives
        /// every delete path. The category delete methods move orphaned products onto that pair.
        /// </summary>
        private readonly IMongoCollection<Category> _category;
        /// <summary>
        /// Article products carry CategoryID and SubCategoryID plus embedded copies of the category
        /// records (Categorydetail, SubCategoryDetail). The delete methods rewrite all four
        /// together when they move products to the default pair.
        /// </summary>
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        /// <summary>
        /// Read only for image paths. Owner profile images have FileType "profileimage" and product
        /// images have "articleimage". Both are matched to their owner through TargetID.
        /// </summary>
        private readonly IMongoCollection<FileUpload> _fileUpload;
        /// <summary>
        /// Used for owner details. A category's UserCompanyID or CreatedBy is matched against _id
        /// here to get Name and LastName.
        /// </summary>
        private readonly IMongoCollection<UserCompany> _userCompany;
        /// <summary>
        /// Written only by DeleteCategory. That method moves the QR code resources of a deleted
        /// category onto the default pair, just as it does with article products.
        /// </summary>
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;


        public CategoryService(ISTTDetailDatabaseSettings settings)
        {
            // Each service instance opens its own MongoClient from the settings. The five
            // collections share one database, but each has its own configured collection name.
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _qrCodeResource = database.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            _category = database.GetCollection<Category>(settings.CategoryCollectionName);
            _articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
        }
        /// <summary>
        /// Returns the company's non-deleted top-level categories with IsMobileAPP false, oldest
        /// first. Sorting happens in memory after the whole result has been fetched. Any exception
        /// yields an empty list, so a caller cannot tell a failure apart from a company with no
        /// categories.
        /// </summary>
        public List<Category> GetAllCategory(string userCompanyID)
        {
            List<Category> categories = new List<Category>();
            try
            {
                var filter = Builders<Category>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.IsMobileAPP == false && (m.ParentID == "0" || m.ParentID == "" || m.ParentID == null));
                categories = _category.Find(filter).ToList().OrderBy(x =>x.CreatedDate).ToList();

            }
            catch (Exception ex)
            {
                categories = new List<Category>();
            }
            return categories;
        }

       

        /// <summary>
        /// Unlike the other list methods, this one has no exception handling. It also places no
        /// ParentID restriction, so sub-categories appear alongside top-level categories. The two
        /// filters narrow the list one after the other (AND): a category must match the name term
        /// and also the owner term when one is given.
        /// </summary>
        public IEnumerable<Category> CategorySearch(string categoryName, string ownerName, string userCompanyID)
        {
            var filter = Builders<Category>.Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false && x.IsMobileAPP == false);
            List<Category> categoryModelList = _category.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            // Matching is a case-insensitive substring test, so "ven" matches "Events". A null or
            // empty term leaves the list unfiltered. The Count check skips further work once an
            // earlier filter has emptied the list.
            if (!String.IsNullOrEmpty(categoryName) && categoryModelList != null && categoryModelList.Count > 0)
            {
                categoryName = categoryName.ToLower();
                categoryModelList = categoryModelList.Where(x => x.Name != null && x.Name.ToLower().Contains(categoryName)).ToList();
            }
            if (!String.IsNullOrEmpty(ownerName) && categoryModelList != null && categoryModelList.Count > 0)
            {
                ownerName = ownerName.ToLower();
                // Every candidate has the same UserCompanyID, so each one triggers a query for the
                // same company user and tests the lowercased "Name LastName". For example, Name
                // "Ann" and LastName "Lee" give "ann lee", which contains "n l". This costs one
                // database round-trip per remaining category.
                categoryModelList = categoryModelList.Where(x => x.UserCompanyID != null && _userCompany.Find(m => m._id == x.UserCompanyID).ToList().Any(m => (m.Name + " " + m.LastName).ToLower().Contains(ownerName))).ToList();
            }
            return categoryModelList;
        }
        /// <summary>
        /// Builds one page of top-level IsMobileAPP false categories in five steps: load, optional
        /// sort, optional search, page slice, then per-row enrichment. Enrichment adds
        /// sub-categories, owner name and image, and a running serial number. Totalcount is the
        /// count after searching but before paging, which lets the caller work out the number of
        /// pages.
        /// </summary>
        public CategorySearchPaginationModel CategorySearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string categoryName, string owner, string userCompanyID)
        {
            CategorySearchPaginationModel categorySearchPaginationModel = new CategorySearchPaginationModel();
            List<CategoryDto> categoryModelFinalList = new List<CategoryDto>();
            try
            {
                // Declaration
                bool IsSearch = false;

                // Projected to CategoryDto on the server and first ordered by CreatedBy. That
                // order stands unless sortingColumnName matches one of the cases below.
                List<CategoryDto> categoryModelList = _category.AsQueryable().Where(n =>  n.IsDeleted == false && n.UserCompanyID == userCompanyID && (n.ParentID == "0" || n.ParentID == null || n.ParentID == "") && n.IsMobileAPP == false).Select(n => new CategoryDto()
                {
                    _id = n._id,
                    UserCompanyID = n.UserCompanyID,
                    Name = n.Name,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    ParentID = n.ParentID,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsDeleted = n.IsDeleted,
                    IsMobileAPP = n.IsMobileAPP,
                }).OrderBy(x => x.CreatedBy).ToList();
                // With no categories at all, the sort and search steps are skipped and Totalcount
                // keeps its default value.
                if (categoryModelList != null && categoryModelList.Count > 0)
                {
                    // Sorting needs both arguments. An unrecognised column name leaves the
                    // CreatedBy order in place. Any ascDesc other than "asc" (case-insensitive)
                    // sorts in descending order.
                    if(!String.IsNullOrEmpty(sortingColumnName) && !String.IsNullOrEmpty(ascDesc))
                    {
                        sortingColumnName = sortingColumnName.ToLower();
                        switch(sortingColumnName)
                        {
                            case "maincategory":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    categoryModelList = categoryModelList.OrderBy(x => x.Name).ToList();
                                }
                                else
                                {
                                    categoryModelList = categoryModelList.OrderByDescending(x => x.Name).ToList();
                                }
                                break;

                            case "addeddate":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    categoryModelList = categoryModelList.OrderBy(x => x.CreatedDate).ToList();
                                }
                                else
                                {
                                    categoryModelList = categoryModelList.OrderByDescending(x => x.CreatedDate).ToList();
                                }
                                break;


                        }
                    }
                  
                    // Provisional total, overwritten once the search step below has finished.
                    categorySearchPaginationModel.Totalcount = categoryModelList.Count;
                    // Name and owner searches are combined as a union (OR), unlike CategorySearch.
                    // Each matching list is appended to the final list, so a category that matches
                    // both terms is added twice.
                    if (!String.IsNullOrEmpty(categoryName))
                    {
                        IsSearch = true;
                        categoryName = categoryName.ToLower();
                        List<CategoryDto> filterCategoryName = categoryModelList.Where(x => x.Name != null && x.Name.ToLower().Contains(categoryName)).ToList();
                        if (filterCategoryName != null && filterCategoryName.Count > 0)
                        {
                            categoryModelFinalList.AddRange(filterCategoryName);
                        }
                    }
                    if (!String.IsNullOrEmpty(owner))
                    {
                        IsSearch = true;
                        owner = owner.ToLower();
                        // All candidates belong to userCompanyID, so this queries the same user
                        // once per category and matches against the lowercased "Name LastName".
                        List<CategoryDto> filterOwner = categoryModelList.Where(x => x.UserCompanyID != null && _userCompany.Find(m => m._id == x.UserCompanyID).ToList().Any(m => (m.Name + " " + m.LastName).ToLower().Contains(owner))).ToList();
                        if (filterOwner != null && filterOwner.Count > 0)
                        {
                            categoryModelFinalList.AddRange(filterOwner);
                        }
                    }
                    // If a search term was given but nothing matched, the final list stays empty
                    // and Totalcount becomes 0. With no search terms, the whole sorted list is
                    // used.
                    if (IsSearch)
                    {
                        if (categoryModelFinalList != null && categoryModelFinalList.Count > 0)
                        {
                            // Collapses entries that were added by both searches. Both search
                            // lists hold the same instances taken from categoryModelList.
                            categoryModelFinalList = categoryModelFinalList.Distinct().ToList();
                        }
                    }
                    else
                    {
                        categoryModelFinalList = categoryModelList;
                    }
                    categorySearchPaginationModel.Totalcount = categoryModelFinalList.Count;
                }
                // Converts the 1-based page number into a skip count. For example, pageNo 3 with
                // pageSize 10 skips 20 rows and returns rows 21 to 30. A pageNo of 1 or less skips
                // nothing.
                int skip = 0;
                if (pageNo > 1)
                {
                    int prepageNO = pageNo - 1;
                    skip = pageSize * prepageNO;
                }
                if (categoryModelFinalList != null && categoryModelFinalList.Count > 0)
                {
                    // A page past the end produces an empty slice. CategoryList is then set to
                    // that empty list, and the owner step below does nothing.
                    categoryModelFinalList = categoryModelFinalList.Skip(skip).Take(pageSize).ToList();
                    if (categoryModelFinalList != null && categoryModelFinalList.Count > 0)
                    {
                        foreach (var item in categoryModelFinalList)
                        {
                            List<SubCategoryListModel> subCategoryModelListData = new List<SubCategoryListModel>();
                            // Runs one query per category on the page. It fetches that category's
                            // non-deleted IsMobileAPP false sub-categories, oldest first, and
                            // appends them to the DTO's subCategoryModelList.
                            subCategoryModelListData = _category.AsQueryable().Where(n => n.ParentID == item._id && n.IsDeleted == false && n.IsMobileAPP == false).Select(n => new SubCategoryListModel()
                            {
                                _id = n._id,
                                UserCompanyID = n.UserCompanyID,
                                Name = n.Name,
                                CreatedBy = n.CreatedBy,
                                UpdatedBy = n.UpdatedBy,
                                ParentID = n.ParentID,
                                CreatedDate = n.CreatedDate,
                                UpdatedDate = n.UpdatedDate,
                                IsDeleted = n.IsDeleted,
                                IsMobileAPP = n.IsMobileAPP,
                            }).OrderBy(x => x.CreatedDate).ToList();
                            if (subCategoryModelListData != null && subCategoryModelListData.Count > 0)
                            {
                                item.subCategoryModelList.AddRange(subCategoryModelListData);
                            }
                        }
                    }
                    categorySearchPaginationModel.CategoryList = categoryModelFinalList;
                }

                // Get Owner user Detail

                if (categorySearchPaginationModel.CategoryList != null && categorySearchPaginationModel.CategoryList.Count > 0)
                {
                    // Sr numbers rows across the whole result rather than within one page.
                    int sr = 1;
                    foreach (var item in categorySearchPaginationModel.CategoryList)
                    {

                        // The owner is found by CreatedBy, which the create methods set to the
                        // company id. A missing or deleted user leaves OwnerName and OwnerImage
                        // unset.
                        var UserDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == item.CreatedBy).FirstOrDefault();
                        if (UserDetail !=null)
                        {
                            item.OwnerName = UserDetail.Name;
                            // The profile image is the first non-deleted upload of type
                            // "profileimage" whose UserCompanyID and TargetID both equal the
                            // user's _id.
                            var image = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == UserDetail._id && m.TargetID == UserDetail._id && m.FileType.ToLower() == "profileimage").FirstOrDefault();
                            if(image != null)
                            {
                                item.OwnerImage = image.FilePath;
                            }
                        }
                        // Serial number = (pageNo - 1) * pageSize + position on the page. For
                        // example, on page 3 with pageSize 10 the first row gets 21. Page 1 takes
                        // this branch and yields the same 1, 2, 3… the formula would give.
                        if(pageNo == 1)
                        {
                            item.Sr = sr;
                            sr++;
                        }
                        else
                        {
                            int countingss = (pageNo - 1) * pageSize + sr;
                            item.Sr = countingss;
                            sr++;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception discards partial work and returns an empty model with default
                // Totalcount and CategoryList.
                categorySearchPaginationModel = new CategorySearchPaginationModel();
            }
            return categorySearchPaginationModel;
        }
        /// <summary>
        /// Builds one CSV row per requested id, in the order of ExportIds. Ids that don't resolve
        /// to a non-deleted top-level IsMobileAPP false category are skipped silently, so the
        /// result can be shorter than the input. Duplicate ids produce duplicate rows. Any
        /// exception empties the whole result.
        /// </summary>
        public List<CategoryCSVDto> CategoryExportCSVFile(List<string> ExportIds)
        {
            List<CategoryCSVDto> categoryCSVlist = new List<CategoryCSVDto>();
            try
            {
                if(ExportIds !=null && ExportIds.Count>0)
                {
                    foreach (var item in ExportIds)
                    {
                        CategoryCSVDto categoryDetail =_category.AsQueryable().Where(c => c.IsDeleted == false && item == c._id && (c.ParentID == "0" || c.ParentID == null || c.ParentID == "") && c.IsMobileAPP == false).Select(c => new CategoryCSVDto()
                        {
                            _Id=c._id,
                            Category_Name=c.Name,
                            Created_Date=c.CreatedDate,
                            // The owner's id, replaced by the owner's name below.
                            Owner_Name=c.UserCompanyID
                        }
                        ).FirstOrDefault();
                        if(categoryDetail!=null)
                        {
                            // Collects only sub-category names, in server order. When there are
                            // none, Sub_Category_List keeps whatever value CategoryCSVDto gives it
                            // by default.
                            var subcategoryname = _category.AsQueryable().Where(n => n.ParentID == categoryDetail._Id && n.IsDeleted == false && n.IsMobileAPP == false).Select(n => n.Name).ToList();
                            if(subcategoryname != null && subcategoryname.Count>0)
                            {
                                categoryDetail.Sub_Category_List = subcategoryname;
                            }
                            // Owner_Name still holds the company id at this point. It becomes
                            // "Name LastName" when the user is found, or an empty string when the
                            // user is missing or deleted, rather than keeping the id.
                            var owner = _userCompany.Find(m => m.IsDeleted == false && m._id == categoryDetail.Owner_Name).FirstOrDefault();
                            categoryDetail.Owner_Name = owner != null ? owner.Name + " " + owner.LastName : "";
                            categoryCSVlist.Add(categoryDetail);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                categoryCSVlist = new List<CategoryCSVDto>();
            }
            return categoryCSVlist;
        }
        /// <summary>
        /// Drop-down items for the company's top-level IsMobileAPP false categories, with Value as
        /// the _id and Text as the name. No ordering is applied, so items come in the server's
        /// natural order.
        /// </summary>
        public List<SelectListItemModel> GetAllCategoryDDL(string userCompanyID)
        {
            List<SelectListItemModel> selectListItemModelList = new List<SelectListItemModel>();
            try
            {
                
                selectListItemModelList = _category.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && (n.ParentID == "0" || n.ParentID == "" || n.ParentID == null) && n.IsMobileAPP == false).Select(n => new SelectListItemModel()
                {
                    Value = n._id,
                    Text = n.Name
                }).ToList();
            }
            catch (Exception ex)
            {
                selectListItemModelList = new List<SelectListItemModel>();
            }
            return selectListItemModelList;
        }


        /// <summary>
        /// Drop-down items for the sub-categories of categoryID. The company is checked as well, so
        /// an id from another company returns nothing. The parent itself is not checked for
        /// deletion.
        /// </summary>
        public List<SelectListItemModel> GetAllSubCategoryDDL(string categoryID,string userCompanyID)
        {
            List<SelectListItemModel> selectListItemModelList = new List<SelectListItemModel>();
            try
            {

                selectListItemModelList = _category.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && n.ParentID == categoryID && n.IsMobileAPP == false).Select(n => new SelectListItemModel()
                {
                    Value = n._id,
                    Text = n.Name
                }).ToList();
            }
            catch (Exception ex)
            {
                selectListItemModelList = new List<SelectListItemModel>();
            }
            return selectListItemModelList;
        }







        /// <summary>
        /// Returns full Category records for the sub-categories of CategoryID, oldest first. The
        /// filter matches GetAllSubCategoryDDL, but here the result is sorted in memory after
        /// fetching.
        /// </summary>
        public List<Category> GetAllSubCategory(string CategoryID,string userCompanyID)
        {
            List<Category> subCategory = new List<Category>();
            try
            {
                var filter = Builders<Category>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.ParentID == CategoryID && m.IsMobileAPP == false && m.IsMobileAPP == false);
                subCategory = _category.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                subCategory = new List<Category>();
            }
            return subCategory;
        }

        /// <summary>
        /// Returns null when no record matches (FirstOrDefault), but a new empty Category when the
        /// query throws, so callers must handle both. Only top-level records match, so a
        /// sub-category id returns null.
        /// </summary>
        public Category GetCategoryByID(string id, string userCompanyID)
        {
            Category category = new Category();
            try
            {
                category = _category.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID && m.IsMobileAPP == false && (m.ParentID == "0" || m.ParentID == null || m.ParentID == "")).FirstOrDefault();
            }
            catch (Exception ex)
            {
                category = new Category();
            }
            return category;
        }

        /// <summary>
        /// Checks for a duplicate name among the company's non-deleted top-level categories. No
        /// IsMobileAPP filter is applied, so app and non-app categories can collide. When an error
        /// occurs the method returns true, so failures are treated as a conflict.
        /// </summary>
        public bool CheckCategoryName(string id, string categoryName, string userCompanyID)
        {
            bool isExist = false;
            try
            {
                // With no id (the create case), any match counts as a duplicate.
                if (String.IsNullOrEmpty(id))
                {
                    // Both sides are lower-cased, so "Books" and "books" count as the same name.
                    var categoryData = _category.Find(x => x.Name.ToLower() == categoryName.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false && (x.ParentID=="0" || x.ParentID ==null || x.ParentID=="")).FirstOrDefault();
                    if (categoryData != null)
                    {
                        isExist = true;
                    }
                }
                else
                {
                    // With an id (the edit case), only a match with a different _id counts.
                    // Renaming a category to its own current name therefore passes.
                    var filter = Builders<Category>.Filter.Where(x => x.Name.ToLower() == categoryName.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false && (x.ParentID == "0" || x.ParentID == null || x.ParentID == ""));
                    List<Category> categoryList = _category.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (categoryList != null && categoryList.Count > 0)
                    { 
                        // Every match is scanned. If the edited category and another one share the
                        // name, the other one sets isExist.
                        foreach (var item in categoryList)
                        {
                            if (item._id != id)
                            {
                                isExist = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isExist = true;
            }
            return isExist;
        }
        /// <summary>
        /// Inserts the caller's object after clearing _id, so a caller-supplied id is never reused.
        /// Both the Created and Updated stamps are set to the company id and the current local
        /// time. ParentID is taken from the caller unchanged. Returns the same instance after the
        /// insert, or an empty Category on failure.
        /// </summary>
        public Category CreateCategory(Category objCategory)
        {
            Category cat = new Category();
            try
            {
                objCategory._id = null;
                objCategory.CreatedBy = objCategory.UserCompanyID;
                objCategory.CreatedDate = DateTime.Now;
                objCategory.UpdatedBy = objCategory.UserCompanyID;
                objCategory.UpdatedDate = DateTime.Now;
                objCategory.IsDeleted = false;
                objCategory.IsMobileAPP = false;
                _category.InsertOne(objCategory);
                cat = objCategory;
            }
            catch (Exception ex)
            {
                cat = new Category();
            }
            return cat;
        }

        /// <summary>
        /// Creates a top-level category with ParentID "0", plus one sub-category for each string in
        /// SubCategoryList. The inserts are separate calls, so an exception after the parent is
        /// stored leaves the stored records in place while the caller receives an empty Category. A
        /// null DTO or an empty UserCompanyID returns an empty Category without writing anything.
        /// </summary>
        public Category CreateCategoryWithSubCategory(CategoryDto objCategory)
        {
            Category cat = new Category();
            try
            {
                if(objCategory != null && !String.IsNullOrEmpty(objCategory.UserCompanyID))
                {
                    var category = _category.Find(x => x.IsDeleted == false && x.UserCompanyID == objCategory.UserCompanyID).FirstOrDefault();

                    // Create Category First 
                    cat.UserCompanyID = objCategory.UserCompanyID;
                    cat.Name = objCategory.Name;
                    cat.CreatedBy = objCategory.UserCompanyID;
                    cat.UpdatedBy = objCategory.UserCompanyID;
                    cat.ParentID = "0";
                    cat.CreatedDate = DateTime.Now;
                    cat.UpdatedDate = DateTime.Now;
                    cat.IsDeleted = false;
                    cat.IsMobileAPP = false;
                    _category.InsertOne(cat);

                    // Create subcategory
                    if (objCategory.SubCategoryList != null && objCategory.SubCategoryList.Count > 0)
                    {
                       
                        foreach (var item in objCategory.SubCategoryList)
                        {
                            Category subCat = new Category();
                            subCat.Name = item;
                            // Nothing checks uniqueness, so a name repeated in SubCategoryList
                            // produces repeated sub-categories under the same parent.
                            subCat.ParentID = cat._id;
                            subCat.UserCompanyID = cat.UserCompanyID;
                            subCat.CreatedBy = cat.UserCompanyID;
                            subCat.UpdatedBy = cat.UserCompanyID;
                            subCat.CreatedDate = DateTime.Now;
                            subCat.UpdatedDate = DateTime.Now;
                            subCat.IsDeleted = false;
                            subCat.IsMobileAPP = false;
                            _category.InsertOne(subCat);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cat = new Category();
            }
            return cat;
        }

        /// <summary>
        /// Replaces the whole stored document with the caller's object. It does so only after
        /// confirming that a non-deleted, IsMobileAPP false record with that _id exists for the
        /// same company. Creation stamps come from the stored copy; every other field, including
        /// ParentID, IsDefault and IsMobileAPP, comes from the caller. A missing record returns an
        /// empty Category and writes nothing.
        /// </summary>
        public Category UpdateCategory(Category objCategory)
        {
            Category cat = new Category();
            try
            {
                var category = _category.Find(m => m.IsDeleted == false && m._id == objCategory._id && m.UserCompanyID == objCategory.UserCompanyID && m.IsMobileAPP == false).FirstOrDefault();
                if (category != null)
                {
                    objCategory.UpdatedBy = objCategory.UserCompanyID;
                    objCategory.UpdatedDate = DateTime.Now;
                    objCategory.CreatedBy = category.CreatedBy;
                    objCategory.CreatedDate = category.CreatedDate;
                    objCategory.IsDeleted = false;
                    _category.ReplaceOne(m => m._id == objCategory._id, objCategory);
                    cat = objCategory;
                }
            }
            catch (Exception ex)
            {
                cat = new Category();
            }
            return cat;
        }
        /// <summary>
        /// Renames the parent, then syncs its sub-categories with subCategoryModelList. Entries
        /// without an _id are inserted, entries with an _id are renamed, and stored sub-categories
        /// missing from the list are soft-deleted. On the parent, only Name and the update stamps
        /// change; CreatedBy, CreatedDate and IsDefault stay as stored.
        /// </summary>
        public Category UpdateCategoryWithSubCategory(CategoryDto objCategory)
        {
            Category cat = new Category();
            try
            {
                var objCat = _category.Find(m => m.IsDeleted == false && m._id == objCategory._id && m.UserCompanyID == objCategory.UserCompanyID && m.IsMobileAPP == false).FirstOrDefault();
                if (objCat != null)
                {
                    objCat.UserCompanyID = objCategory.UserCompanyID;
                    objCat.Name = objCategory.Name;
                    objCat.UpdatedBy = objCategory.UserCompanyID;
                    objCat.UpdatedDate = DateTime.Now;
                    objCat.IsDeleted = false;
                    objCat.IsMobileAPP = false;
                    _category.ReplaceOne(x => x._id == objCat._id, objCat);
                    cat = objCat;

                    // The snapshot of current sub-categories is taken before any inserts.
                    // Sub-categories added in this call are therefore never candidates for the
                    // deletion pass below.
                    var filterS = Builders<Category>.Filter.Where(m => m.IsDeleted == false && m.IsMobileAPP == false && m.ParentID != null && m.ParentID != "0" && m.ParentID == objCat._id);
                    List<Category> oldSubCategory = _category.Find(filterS).ToList().OrderBy(x => x.CreatedDate).ToList();

                    if (objCategory.subCategoryModelList != null && objCategory.subCategoryModelList.Count > 0)
                    {

                        // Create subcategory
                        foreach (var item in objCategory.subCategoryModelList)
                        {
                            if (String.IsNullOrEmpty(item._id))
                            {
                                Category subCat = new Category();
                                subCat.Name = item.Name;
                                subCat.ParentID = cat._id;
                                subCat.UserCompanyID = objCategory.UserCompanyID;
                                subCat.CreatedBy = objCategory.UserCompanyID;
                                subCat.UpdatedBy = objCategory.UserCompanyID;
                                subCat.CreatedDate = DateTime.Now;
                                subCat.UpdatedDate = DateTime.Now;
                                subCat.IsDeleted = false;
                                subCat.IsMobileAPP = false;
                                _category.InsertOne(subCat);
                            }
                            else
                            {
                                // The existing record is looked up by id and company only, not by
                                // parent. An id that belongs to another category is moved under
                                // this one by the ParentID assignment below. Unknown or deleted
                                // ids are ignored.
                                Category newSubCat = _category.Find(m => m.IsDeleted == false && m._id == item._id && m.UserCompanyID == objCategory.UserCompanyID && m.IsMobileAPP == false).FirstOrDefault();
                                if (newSubCat != null)
                                {
                                    newSubCat.Name = item.Name;
                                    newSubCat.ParentID = cat._id;
                                    newSubCat.UserCompanyID = objCategory.UserCompanyID;
                                    newSubCat.UpdatedBy = objCategory.UserCompanyID;
                                    newSubCat.UpdatedDate = DateTime.Now;
                                    _category.ReplaceOne(x => x._id == newSubCat._id, newSubCat);

                                }
                            }
                        }
                    }

                    // Deletion pass: each old id that is absent from the submitted list is
                    // soft-deleted, unless it is a default record. For example, stored {A, B, C}
                    // with submitted {A, new D} inserts D, renames A, and marks B and C deleted.
                    // An empty submitted list soft-deletes every non-default old sub-category.
                    HashSet<string> oldIds = new HashSet<string>(oldSubCategory.Select(s => s._id));

                    HashSet<string> newIds = new HashSet<string>(objCategory.subCategoryModelList.Select(s => s._id));

                    if (oldIds.Count > 0)
                    {
                        foreach (string item in oldIds)
                        {
                            var oldsubcategory = objCategory.subCategoryModelList.Where(x => x._id == item).FirstOrDefault();
                            if (oldsubcategory == null)
                            {
                                Category newSubCat = oldSubCategory.Where(x => x._id == item && x.IsDeleted == false && x.IsDefault == false && x.IsMobileAPP == false).FirstOrDefault();
                                if(newSubCat != null)
                                {
                                    newSubCat.IsDeleted = true;
                                    newSubCat.UpdatedBy = objCategory.UserCompanyID;
                                    newSubCat.UpdatedDate = DateTime.Now;
                                    _category.ReplaceOne(x => x._id == newSubCat._id, newSubCat);
                                }

                            }


                        }
                    }
                }

            }

            catch (Exception ex)
            {
                cat = new Category();
            }
            return cat;
        }
        /// <summary>
        /// Soft-deletes a non-default IsMobileAPP false category and its non-default
        /// sub-categories. It then moves article products and QR code resources whose CategoryID is
        /// the deleted id onto the company's default pair. Default categories, unknown ids and
        /// other companies' ids return false.
        /// </summary>
        public bool DeleteCategory(string id, string userCompanyID)
        {
            bool isDelete = false;
            try
            {
                Category objCat = _category.Find(m =>m.IsDeleted == false && m.IsMobileAPP == false &&  m._id == id && m.UserCompanyID == userCompanyID && m.IsDefault == false).FirstOrDefault();
                if (objCat != null)
                {
                    var filter = Builders<Category>.Filter.Where(m => m.ParentID == id && m.IsMobileAPP == false && m.UserCompanyID == userCompanyID && m.IsDeleted == false && m.IsDefault == false);
                    List<Category> subCatList = _category.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    // Children are marked before the parent, each with its own ReplaceOne. An
                    // exception part-way leaves the earlier records deleted and returns false.
                    if (subCatList != null && subCatList.Count > 0)
                    {
                        foreach (var item in subCatList)
                        {
                            item.UpdatedBy = userCompanyID;
                            item.UpdatedDate = DateTime.Now;
                            item.IsDeleted = true;
                            _category.ReplaceOne(m => m._id == item._id, item);
                        }
                    }
                    objCat.UpdatedBy = userCompanyID;
                    objCat.UpdatedDate = DateTime.Now;
                    objCat.IsDeleted = true;
                    _category.ReplaceOne(m => m._id == objCat._id, objCat);


                    // Default UnCategorised
                    var uncategorydata =  _category.Find(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false && x.IsMobileAPP == false && x.IsDefault == true && x.ParentID == "0").FirstOrDefault();
                    // The default parent must have ParentID exactly "0" and IsDefault true, and
                    // the default child is the first IsDefault record under it. If either is
                    // missing, nothing is moved, those records keep pointing at the deleted ids,
                    // and the method still returns true.
                    if (uncategorydata != null)
                    {
                        var subuncategory = _category.Find(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false && x.IsMobileAPP == false && x.IsDefault == true && x.ParentID == uncategorydata._id).FirstOrDefault();
                        if (subuncategory != null)
                        {
                            // Products are matched by CategoryID only. Every product in the
                            // deleted category therefore moves, whatever its sub-category, and
                            // receives the default parent and child both as ids and as embedded
                            // copies.
                            var filterAr = Builders<ArticleProduct>.Filter.Where(x => x.CategoryID == id && x.IsDeleted == false && x.UserCompanyID == userCompanyID);
                           
                            List<ArticleProduct> articleProductList = _articleProduct.Find(filterAr).ToList().OrderBy(x => x.CreatedDate).ToList();

                            var filterQrCodeRe = Builders<QrCodeResource>.Filter.Where(x => x.CategoryID == id && x.IsDeleted == false && x.UserCompanyID == userCompanyID);

                            List<QrCodeResource> qrCodeResourceList = _qrCodeResource.Find(filterQrCodeRe).ToList().OrderBy(x => x.CreatedDate).ToList();
                            if (articleProductList.Count > 0)
                            {
                                foreach (var item in articleProductList)
                                {
                                    item.CategoryID = uncategorydata._id;
                                    item.SubCategoryID = subuncategory._id;
                                    item.Categorydetail = uncategorydata;
                                    item.SubCategoryDetail = subuncategory;
                                    item.UpdatedDate = DateTime.Now;
                                    item.UpdatedBy = userCompanyID;
                                    _articleProduct.ReplaceOne(m => m._id == item._id, item);
                                }
                            }
                            // QR code resources get the same reassignment, including their
                            // embedded CategoryDetail and SubCategoryDetail copies and the update
                            // stamps.
                            if (qrCodeResourceList.Count > 0)
                            {
                                foreach(var itempersonal in qrCodeResourceList)
                                {
                                    itempersonal.CategoryID = uncategorydata._id;
                                    itempersonal.SubCategoryID = subuncategory._id;
                                    itempersonal.CategoryDetail = uncategorydata;
                                    itempersonal.SubCategoryDetail = subuncategory;
                                    itempersonal.UpdatedDate = DateTime.Now;
                                    itempersonal.UpdatedBy= userCompanyID;
                                    _qrCodeResource.ReplaceOne(m => m._id == itempersonal._id, itempersonal);

                                }


                            }

                        } 
                    }
                    isDelete = true;
                }
            }
            catch (Exception ex)
            {
                isDelete = false;
            }
            return isDelete;
        }
        /// <summary>
        /// Seeds the default UnCategorised parent and UnSubCategorised child only when the company
        /// has no non-deleted category at all. The existence check has no IsMobileAPP or ParentID
        /// filter, so any surviving record blocks seeding. Returns the new parent, or an empty
        /// Category when seeding was skipped, no id was produced, or an exception occurred.
        /// </summary>
        public Category CreateByDefaultCategoryWithByDefaultSubCategory(string UserCompanyID)
        {
            Category cat = new Category();
            try
            {
                if (!String.IsNullOrEmpty(UserCompanyID))
                {
                    var defaultuncategorydata = _category.Find(x => x.IsDeleted == false && x.UserCompanyID == UserCompanyID).FirstOrDefault();
                    if (defaultuncategorydata == null)
                    {
                        Category newCat = new Category();
                        newCat.UserCompanyID = UserCompanyID;
                        newCat.Name = "UnCategorised";
                        newCat.CreatedBy = UserCompanyID;
                        newCat.UpdatedBy = UserCompanyID;
                        newCat.ParentID = "0";
                        newCat.CreatedDate = DateTime.Now;
                        newCat.UpdatedDate = DateTime.Now;
                        newCat.IsDeleted = false;
                        newCat.IsDefault = true;
                        _category.InsertOne(newCat);

                        // Create subcategory
                        if (!String.IsNullOrEmpty(newCat._id))
                        {
                            // The child is written only when the parent insert produced an _id,
                            // because the child's ParentID needs that value.
                            Category subCat = new Category();
                            subCat.UserCompanyID = UserCompanyID;
                            subCat.Name = "UnSubCategorised";
                            subCat.CreatedBy = UserCompanyID;
                            subCat.UpdatedBy = UserCompanyID;
                            subCat.ParentID = newCat._id;
                            subCat.CreatedDate = DateTime.Now;
                            subCat.UpdatedDate = DateTime.Now;
                            subCat.IsDeleted = false;
                            subCat.IsDefault = true;
                            _category.InsertOne(subCat);
                            cat = newCat;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cat = new Category();
            }
            return cat;
        }
        /// <summary>
        /// Returns top-level IsMobileAPP false categories, oldest first, each with its
        /// sub-categories assigned to subCategoryModelList (replacing whatever the list held). One
        /// extra query runs per category, so the cost grows with the number of categories.
        /// </summary>
        public List<CategoryDto> CategoryListwithsubcategory(string userCompanyID)
        {
            List<CategoryDto> categoriesList = new List<CategoryDto>();
            try
            {
                categoriesList = _category.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && (n.ParentID == "0" || n.ParentID == null || n.ParentID == "") && n.IsMobileAPP == false).Select(n => new CategoryDto()
                {
                    _id = n._id,
                    UserCompanyID = n.UserCompanyID,
                    Name = n.Name,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    ParentID = n.ParentID,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsDeleted = n.IsDeleted,
                    IsMobileAPP = n.IsMobileAPP,


                }).OrderBy(c => c.CreatedDate).ToList();
                if (categoriesList != null && categoriesList.Count > 0)
                {
                    foreach (var item in categoriesList)
                    {
                        item.subCategoryModelList = _category.AsQueryable().Where(n => n.ParentID == item._id && n.IsDeleted == false && n.IsMobileAPP == false).Select(n => new SubCategoryListModel()
                        {
                            _id = n._id,
                            UserCompanyID = n.UserCompanyID,
                            Name = n.Name,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            ParentID = n.ParentID,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDeleted = n.IsDeleted,
                            IsMobileAPP = n.IsMobileAPP,
                        }).OrderBy(c => c.CreatedDate).ToList();
                    }
                }
                
            }
            catch (Exception ex)
            {
                categoriesList = new List<CategoryDto>();
            }
            return categoriesList;
        }

        /// <summary>
        /// Filters top-level app categories by a case-insensitive substring of the name. It then
        /// fills SubCategoryList with sub-category names rather than full records. An empty
        /// searchString returns every category; a search with no match returns an empty list.
        /// </summary>
        public List<CategoryDto> AppCategoryWithSubCategoryList(string searchString, string userCompanyID)
        {
            List<CategoryDto> categoryList = new List<CategoryDto>();
            try
            {
                bool IsSearch = false;
                var CategoryList = _category.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && (n.ParentID == "0" || n.ParentID == null || n.ParentID == "") && n.IsMobileAPP == true).Select(n => new CategoryDto()
                {
                    _id = n._id,
                    UserCompanyID = n.UserCompanyID,
                    Name = n.Name,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    ParentID = n.ParentID,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsDeleted = n.IsDeleted,
                    IsMobileAPP = n.IsMobileAPP,
                }).OrderBy(c => c.CreatedDate).ToList();
                if (CategoryList != null && CategoryList.Count > 0)
                {
                    if (!String.IsNullOrEmpty(searchString))
                    {
                        IsSearch = true;
                        searchString = searchString.ToLower();
                        var filterCategoryName = CategoryList.Where(x => x.Name != null && x.Name.ToLower().Contains(searchString)).ToList();
                        if (filterCategoryName != null && filterCategoryName.Count > 0)
                        {
                            categoryList.AddRange(filterCategoryName);
                        }
                    }
                    if (IsSearch)
                    {
                        if (categoryList != null && categoryList.Count > 0)
                        {
                            categoryList = categoryList.Distinct().ToList();
                        }
                    }
                    else
                    {
                        categoryList = CategoryList;
                    }
                }
                if (categoryList != null && categoryList.Count > 0)
                {
                    foreach (var item in categoryList)
                    {
                        List<string> subCategoryList = new List<string>();
                        subCategoryList = _category.AsQueryable().Where(n => n.ParentID == item._id && n.IsDeleted == false && n.IsMobileAPP == true).Select(n => n.Name).ToList();
                        if (subCategoryList != null && subCategoryList.Count > 0)
                        {
                            // Appends the names in the order the server returns them. Categories
                            // without sub-categories keep SubCategoryList as the DTO provides it.
                            item.SubCategoryList.AddRange(subCategoryList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                categoryList = new List<CategoryDto>();
            }
            return categoryList;
        }

        /// <summary>
        /// Returns app categories with full sub-category records. Both levels put IsDefault records
        /// first, because sorting a bool descending places true before false, and then sort by
        /// Name. UnCategorised and UnSubCategorised therefore lead their lists.
        /// </summary>
        public List<CategoryDto> AppCategoryListwithsubcategory(string userCompanyID)
        {
            List<CategoryDto> categoriesList = new List<CategoryDto>();
            try
            {
                categoriesList = _category.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && (n.ParentID == "0" || n.ParentID == null || n.ParentID == "") && n.IsMobileAPP == true).Select(n => new CategoryDto()
                {
                    _id = n._id,
                    UserCompanyID = n.UserCompanyID,
                    Name = n.Name,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    ParentID = n.ParentID,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsDeleted = n.IsDeleted,
                    IsMobileAPP = n.IsMobileAPP,
                    IsDefault =n.IsDefault
                }).OrderByDescending(x=>x.IsDefault).ThenBy(x=>x.Name).ToList();
                if (categoriesList != null && categoriesList.Count > 0)
                {
                    foreach (var item in categoriesList)
                    {
                        item.subCategoryModelList = _category.AsQueryable().Where(n => n.ParentID == item._id && n.IsDeleted == false && n.IsMobileAPP == true).Select(n => new SubCategoryListModel()
                        {
                            _id = n._id,
                            UserCompanyID = n.UserCompanyID,
                            Name = n.Name,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            ParentID = n.ParentID,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDeleted = n.IsDeleted,
                            IsMobileAPP = n.IsMobileAPP,
                            IsDefault = n.IsDefault
                        }).OrderByDescending(x=>x.IsDefault).ThenBy(x=>x.Name).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                categoriesList = new List<CategoryDto>();
            }
            return categoriesList;
        }

        /// <summary>
        /// Follows the same flow as CreateCategoryWithSubCategory but marks the parent and every
        /// child IsMobileAPP true. No duplicate-name check is made here.
        /// </summary>
        public Category AppCreateCategoryWithSubCategory(CategoryDto objCategory)
        {
            Category cat = new Category();
            try
            {
                if (objCategory != null && !String.IsNullOrEmpty(objCategory.UserCompanyID))
                {
                    // Create Category First 
                    cat.UserCompanyID = objCategory.UserCompanyID;
                    cat.Name = objCategory.Name;
                    cat.CreatedBy = objCategory.UserCompanyID;
                    cat.UpdatedBy = objCategory.UserCompanyID;
                    cat.ParentID = "0";
                    cat.CreatedDate = DateTime.Now;
                    cat.UpdatedDate = DateTime.Now;
                    cat.IsDeleted = false;
                    cat.IsMobileAPP = true;
                    _category.InsertOne(cat);

                    // Create subcategory
                    if (objCategory.SubCategoryList != null && objCategory.SubCategoryList.Count > 0)
                    {

                        foreach (var item in objCategory.SubCategoryList)
                        {
                            Category subCat = new Category();
                            subCat.Name = item;
                            subCat.ParentID = cat._id;
                            subCat.UserCompanyID = cat.UserCompanyID;
                            subCat.CreatedBy = cat.UserCompanyID;
                            subCat.UpdatedBy = cat.UserCompanyID;
                            subCat.CreatedDate = DateTime.Now;
                            subCat.UpdatedDate = DateTime.Now;
                            subCat.IsDeleted = false;
                            subCat.IsMobileAPP = true;
                            _category.InsertOne(subCat);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cat = new Category();
            }
            return cat;
        }

        /// <summary>
        /// App version of UpdateCategoryWithSubCategory. It runs the same insert, rename and
        /// soft-delete pass over subCategoryModelList, restricted to IsMobileAPP true records.
        /// </summary>
        public Category AppUpdateCategoryWithSubCategory(CategoryDto objCategory)
        {
            Category cat = new Category();
            try
            {
               
                var objCat = _category.Find(m => m.IsDeleted == false && m._id == objCategory._id && m.UserCompanyID == objCategory.UserCompanyID && m.IsMobileAPP == true).FirstOrDefault();
                if (objCat != null)
                {
                    objCat.UserCompanyID = objCategory.UserCompanyID;
                    objCat.Name = objCategory.Name;
                    objCat.UpdatedBy = objCategory.UserCompanyID;
                    objCat.UpdatedDate = DateTime.Now;
                    objCat.IsDeleted = false;
                    objCat.IsMobileAPP = true;
                    _category.ReplaceOne(x => x._id == objCat._id, objCat);
                    cat = objCat;
                    // Unlike the non-app version, this snapshot has no IsMobileAPP filter and no
                    // ordering. The deletion pass below still deletes only records with
                    // IsMobileAPP true.
                    List<Category> oldSubCategory = _category.Find(m => m.IsDeleted == false && m.ParentID != null && m.ParentID != "0" && m.ParentID == objCat._id).ToList();

                    if (objCategory.subCategoryModelList != null && objCategory.subCategoryModelList.Count > 0)
                    {

                        // Create subcategory
                        foreach (var item in objCategory.subCategoryModelList)
                        {
                            if (String.IsNullOrEmpty(item._id))
                            {
                                Category subCat = new Category();
                                subCat.Name = item.Name;
                                subCat.ParentID = cat._id;
                                subCat.UserCompanyID = objCategory.UserCompanyID;
                                subCat.CreatedBy = objCategory.UserCompanyID;
                                subCat.UpdatedBy = objCategory.UserCompanyID;
                                subCat.CreatedDate = DateTime.Now;
                                subCat.UpdatedDate = DateTime.Now;
                                subCat.IsDeleted = false;
                                subCat.IsMobileAPP = true;
                                _category.InsertOne(subCat);
                            }
                            else
                            {
                                // Looked up by id and company only. A record found here is moved
                                // under this category by the ParentID assignment.
                                Category newSubCat = _category.Find(m => m.IsDeleted == false && m._id == item._id && m.UserCompanyID == objCategory.UserCompanyID && m.IsMobileAPP == true).FirstOrDefault();
                                if (newSubCat != null)
                                {
                                    newSubCat.Name = item.Name;
                                    newSubCat.ParentID = cat._id;
                                    newSubCat.UserCompanyID = objCategory.UserCompanyID;
                                    newSubCat.UpdatedBy = objCategory.UserCompanyID;
                                    newSubCat.UpdatedDate = DateTime.Now;
                                    _category.ReplaceOne(x => x._id == newSubCat._id, newSubCat);

                                }
                            }
                        }
                    }

                    HashSet<string> oldIds = new HashSet<string>(oldSubCategory.Select(s => s._id));

                    HashSet<string> newIds = new HashSet<string>(objCategory.subCategoryModelList.Select(s => s._id));

                    if (oldIds.Count > 0)
                    {
                        // For example, stored {A, B} with submitted {B, new C} inserts C, renames
                        // B, and soft-deletes A unless A is a default record.
                        foreach (string item in oldIds)
                        {
                            var oldsubcategory = objCategory.subCategoryModelList.Where(x => x._id == item).FirstOrDefault();
                            if (oldsubcategory == null)
                            {
                                Category newSubCat = oldSubCategory.Where(x => x._id == item && x.IsDeleted == false && x.IsDefault == false && x.IsMobileAPP == true).FirstOrDefault();
                                if (newSubCat != null)
                                {
                                    newSubCat.IsDeleted = true;
                                    newSubCat.UpdatedBy = objCategory.UserCompanyID;
                                    newSubCat.UpdatedDate = DateTime.Now;
                                    _category.ReplaceOne(x => x._id == newSubCat._id, newSubCat);
                                }

                            }


                        }
                    }

                  

                }

            }

            catch (Exception ex)
            {
                cat = new Category();
            }
            return cat;
        }

        /// <summary>
        /// Clears a company's app categories in three steps. First it makes sure a default
        /// UnCategorised/UnSubCategorised app pair exists, creating whichever part is missing. It
        /// then moves every non-deleted wallet product (IsCustomerWallet) of the company onto that
        /// pair. Finally it soft-deletes every non-default top-level app category and its
        /// non-default sub-categories. With no top-level app categories nothing changes, and the
        /// method still returns true.
        /// </summary>
        public bool AppDeleteAllCategoryByUserCompanyID(string userCompanyID)
        {
            bool isDelete = false;
            try
            {
               // The product list is collected before any category changes, so it covers every
               // wallet product regardless of its current category.
               var filterAr = Builders<ArticleProduct>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCustomerWallet == true);

                List<ArticleProduct> articleProductList = _articleProduct.Find(filterAr).ToList().OrderBy(x => x.CreatedDate).ToList();

                var filter = Builders<Category>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.IsMobileAPP == true && (m.ParentID == "0" || m.ParentID == "" || m.ParentID == null));
                List<Category> categoryList = _category.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();

                if (categoryList!=null && categoryList.Count > 0)
                {
                    // Get User default category and subcategory
                    var isDefultCategory = categoryList.Where(x => x.IsDefault && x.IsMobileAPP && x.UserCompanyID == userCompanyID).FirstOrDefault();
                    // Case 1, no default parent: create the parent and child, then move the
                    // products. A parent created here is not in categoryList, so the delete loop
                    // below leaves it alone.
                    if (isDefultCategory == null)
                    {
                        // Create category First
                        Category cat = new Category();
                        cat.UserCompanyID = userCompanyID;
                        cat.Name = "UnCategorised";
                        cat.CreatedBy = userCompanyID;
                        cat.UpdatedBy = userCompanyID;
                        cat.ParentID = "0";
                        cat.CreatedDate = DateTime.Now;
                        cat.UpdatedDate = DateTime.Now;
                        cat.IsDeleted = false;
                        cat.IsDefault = true;
                        cat.IsMobileAPP = true;
                        _category.InsertOne(cat);

                        // Each later step needs the previous insert to have produced an _id. If
                        // either id is empty, the products stay where they are.
                        if (!String.IsNullOrEmpty(cat._id))
                        {
                            // Create subcategory
                            Category subCat = new Category();
                            subCat.UserCompanyID = userCompanyID;
                            subCat.Name = "UnSubCategorised";
                            subCat.CreatedBy = userCompanyID;
                            subCat.UpdatedBy = userCompanyID;
                            subCat.ParentID = cat._id;
                            subCat.CreatedDate = DateTime.Now;
                            subCat.UpdatedDate = DateTime.Now;
                            subCat.IsDeleted = false;
                            subCat.IsDefault = true;
                            subCat.IsMobileAPP = true;
                            _category.InsertOne(subCat);

                            if (!String.IsNullOrEmpty(subCat._id))
                            {
                                if(articleProductList!=null && articleProductList.Count >0)
                                {
                                    foreach (var articleProduct in articleProductList)
                                    {
                                        if (articleProduct != null && !String.IsNullOrEmpty(articleProduct._id))
                                        {
                                            articleProduct.CategoryID = cat._id;
                                            articleProduct.Categorydetail = cat;
                                            articleProduct.SubCategoryID = subCat._id;
                                            articleProduct.SubCategoryDetail = subCat;
                                            // Products receive new category ids and embedded
                                            // copies, but their UpdatedDate and UpdatedBy are left
                                            // unchanged.
                                            _articleProduct.ReplaceOne(m => m._id == articleProduct._id, articleProduct);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {

                        // Case 2, default parent exists: reuse its default child if there is one,
                        // otherwise create one, then move the products onto that pair.
                        var issubdefultCategory = _category.Find(x => x.IsDeleted == false && x.IsMobileAPP == true && x.IsDefault == true && x.ParentID == isDefultCategory._id && x.UserCompanyID == userCompanyID).FirstOrDefault();
                        if(issubdefultCategory == null)
                        {
                            Category subCat = new Category();
                            subCat.UserCompanyID = userCompanyID;
                            subCat.Name = "UnSubCategorised";
                            subCat.CreatedBy = userCompanyID;
                            subCat.UpdatedBy = userCompanyID;
                            subCat.ParentID = isDefultCategory._id;
                            subCat.CreatedDate = DateTime.Now;
                            subCat.UpdatedDate = DateTime.Now;
                            subCat.IsDeleted = false;
                            subCat.IsDefault = true;
                            subCat.IsMobileAPP = true;
                            _category.InsertOne(subCat);
                            if (!String.IsNullOrEmpty(subCat._id))
                            {
                                if (articleProductList != null && articleProductList.Count > 0)
                                {
                                    foreach (var articleProduct in articleProductList)
                                    {
                                        if (articleProduct != null && !String.IsNullOrEmpty(articleProduct._id))
                                        {
                                            articleProduct.CategoryID = isDefultCategory._id;
                                            articleProduct.Categorydetail = isDefultCategory;
                                            articleProduct.SubCategoryID = subCat._id;
                                            articleProduct.SubCategoryDetail = subCat;
                                            _articleProduct.ReplaceOne(m => m._id == articleProduct._id, articleProduct);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (articleProductList != null && articleProductList.Count > 0)
                            {
                                foreach (var articleProduct in articleProductList)
                                {
                                    if (articleProduct != null && !String.IsNullOrEmpty(articleProduct._id))
                                    {
                                        articleProduct.CategoryID = isDefultCategory._id;
                                        articleProduct.Categorydetail = isDefultCategory;
                                        articleProduct.SubCategoryID = issubdefultCategory._id;
                                        articleProduct.SubCategoryDetail = issubdefultCategory;
                                        _articleProduct.ReplaceOne(m => m._id == articleProduct._id, articleProduct);
                                    }
                                }
                            }
                        } 
                    }

                    // Default top-level categories are skipped entirely, so every sub-category
                    // under them survives, default or not. Under other categories, only default
                    // sub-categories survive.
                    foreach (var objCat in categoryList)
                    {
                        if (!objCat.IsDefault)
                        {
                            var filterdefaultsubcat = Builders<Category>.Filter.Where(m => m.ParentID == objCat._id && m.UserCompanyID == userCompanyID && m.IsDeleted == false && m.IsMobileAPP == true);
                            List<Category> defaultsubCatList = _category.Find(filterdefaultsubcat).ToList().OrderBy(x => x.CreatedDate).ToList();
                            if (defaultsubCatList != null && defaultsubCatList.Count > 0)
                            {
                                foreach (var item in defaultsubCatList)
                                {

                                    if (!item.IsDefault)
                                    {
                                        item.UpdatedBy = userCompanyID;
                                        item.UpdatedDate = DateTime.Now;
                                        item.IsDeleted = true;
                                        _category.ReplaceOne(m => m._id == item._id, item);
                                    }
                                }

                            }

                            objCat.UpdatedBy = userCompanyID;
                            objCat.UpdatedDate = DateTime.Now;
                            objCat.IsDeleted = true;
                            _category.ReplaceOne(m => m._id == objCat._id, objCat);
                        }
                    }
                }
                isDelete = true;
            }
            catch (Exception ex)
            {
                isDelete = false;
            }
            return isDelete;
        }

        /// <summary>
        /// Soft-deletes one non-default app record by id. The filter does not check ParentID, so a
        /// top-level id also matches. Products whose SubCategoryID points at the record are not
        /// moved. Returns false when no matching record exists.
        /// </summary>
        public bool DeleteSubCategoryBySubCategoryID(string subCategoryID, string userCompanyID)
        {
            bool isDelete = false;
            try
            {
                var SubCategoryDetail = _category.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == subCategoryID && m.IsDefault == false && m.IsMobileAPP == true).FirstOrDefault();
                if (SubCategoryDetail != null)
                {
                   
                    SubCategoryDetail.IsDeleted = true;
                    SubCategoryDetail.UpdatedBy = userCompanyID;
                    SubCategoryDetail.UpdatedDate = DateTime.Now;
                    _category.ReplaceOne(m => m._id == SubCategoryDetail._id, SubCategoryDetail);


                    isDelete = true;
                }

            }
            catch(Exception ex)
            {
                isDelete = false;
            }
            return isDelete;
        }


        /// <summary>
        /// App counterpart of DeleteCategory. It soft-deletes a non-default app category and its
        /// non-default children, then moves wallet products whose CategoryID is the deleted id onto
        /// the default app pair. QR code resources are not touched here.
        /// </summary>
        public bool AppDeleteCategory(string id, string userCompanyID)
        {
            bool isDelete = false;
            try
            {
                Category objCat = _category.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID && m.IsDefault == false && m.IsMobileAPP == true).FirstOrDefault();
                if (objCat != null)
                {
                    // The parent's changes are made in memory first but are written only after the
                    // children, by the ReplaceOne further down.
                    objCat.UpdatedBy = userCompanyID;
                    objCat.UpdatedDate = DateTime.Now;
                    objCat.IsDeleted = true;

                    var filter = Builders<Category>.Filter.Where(m => m.ParentID == id && m.UserCompanyID == userCompanyID && m.IsDeleted == false && m.IsMobileAPP == true&& m.IsDefault == false);
                    List<Category> subCatList = _category.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (subCatList != null && subCatList.Count > 0)
                    {
                        foreach (var item in subCatList)
                        {
                            item.UpdatedBy = userCompanyID;
                            item.UpdatedDate = DateTime.Now;
                            item.IsDeleted = true;
                            _category.ReplaceOne(m => m._id == item._id, item);
                        }
                    }
                    _category.ReplaceOne(m => m._id == objCat._id, objCat);
                    // Default UnCategorised
                    var uncategorydata = _category.Find(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false && x.IsMobileAPP == true && x.IsDefault == true && x.ParentID == "0").FirstOrDefault();
                    // Returns true even when no default pair is found; in that case products keep
                    // their old ids.
                    if (uncategorydata != null)
                    {
                        var subuncategory = _category.Find(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false && x.IsMobileAPP == true && x.IsDefault == true && x.ParentID == uncategorydata._id).FirstOrDefault();
                        if (subuncategory != null)
                        {
                            // Only wallet products (IsCustomerWallet) are moved. Other products in
                            // the deleted category are left as they are.
                            var filterAr = Builders<ArticleProduct>.Filter.Where(x => x.CategoryID == id && x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.IsCustomerWallet == true);

                            List<ArticleProduct> articleProductList = _articleProduct.Find(filterAr).ToList().OrderBy(x => x.CreatedDate).ToList();
                            if (articleProductList.Count > 0)
                            {
                                foreach (var item in articleProductList)
                                {
                                    item.CategoryID = uncategorydata._id;
                                    item.SubCategoryID = subuncategory._id;
                                    item.Categorydetail = uncategorydata;
                                    item.SubCategoryDetail = subuncategory;
                                    item.UpdatedDate = DateTime.Now;
                                    item.UpdatedBy = userCompanyID;
                                    _articleProduct.ReplaceOne(m => m._id == item._id, item);
                                }
                            }
                        }
                    }

                    isDelete = true;
                }
            }
            catch(Exception ex)
            {
                isDelete = false;
            }
            return isDelete;
        }
        /// <summary>
        /// Seeds the default app pair only when the company has no non-deleted app record at any
        /// level. Returns true only when both inserts ran, and false when seeding was skipped, the
        /// parent got no id, or an error occurred.
        /// </summary>
        public bool AppCreateByDefaultCategoryWithByDefaultSubCategory(string UserCompanyID)
        {
            bool isCreated = false;
            try
            {
                if (!String.IsNullOrEmpty(UserCompanyID))
                {
                    var defaultuncategorydata = _category.Find(x => x.IsDeleted == false && x.UserCompanyID == UserCompanyID && x.IsMobileAPP == true).FirstOrDefault();
                    if (defaultuncategorydata == null)
                    {
                        Category cat = new Category();
                        cat.UserCompanyID = UserCompanyID;
                        cat.Name = "UnCategorised";
                        cat.CreatedBy = UserCompanyID;
                        cat.UpdatedBy = UserCompanyID;
                        cat.ParentID = "0";
                        cat.CreatedDate = DateTime.Now;
                        cat.UpdatedDate = DateTime.Now;
                        cat.IsDeleted = false;
                        cat.IsDefault = true;
                        cat.IsMobileAPP = true;
                        _category.InsertOne(cat);

                        // Create subcategory
                        if (!String.IsNullOrEmpty(cat._id))
                        {
                            Category subCat = new Category();
                            subCat.UserCompanyID = UserCompanyID;
                            subCat.Name = "UnSubCategorised";
                            subCat.CreatedBy = UserCompanyID;
                            subCat.UpdatedBy = UserCompanyID;
                            subCat.ParentID = cat._id;
                            subCat.CreatedDate = DateTime.Now;
                            subCat.UpdatedDate = DateTime.Now;
                            subCat.IsDeleted = false;
                            subCat.IsDefault = true;
                            subCat.IsMobileAPP = true;
                            _category.InsertOne(subCat);
                            isCreated = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isCreated = false;
            }
            return isCreated;

           
        }

        /// <summary>
        /// Builds a detail view of one app category. It lists the category's sub-categories oldest
        /// first, each with its wallet products (most recently updated first) and their image
        /// paths, plus product counts per sub-category and in total. The id is not restricted to
        /// top-level records. A category that isn't found yields an empty model.
        /// </summary>
        public CategorySubCategoryProductListModel AppGetCategoryDetailSubCategoryProductList(string CategoryId, string UserCompanyID)
        {
            CategorySubCategoryProductListModel categorySubCategoryProductListModel = new CategorySubCategoryProductListModel();
            try
            {
                var CategoryDetail = _category.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == UserCompanyID && n._id == CategoryId && n.IsMobileAPP ==true).Select(n => new CategorySubCategoryProductListModel()
                {
                    _id = n._id,
                    UserCompanyID = n.UserCompanyID,
                    Name = n.Name,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    ParentID = n.ParentID,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsDeleted = n.IsDeleted,
                    IsMobileAPP = n.IsMobileAPP
                }).FirstOrDefault();
                if (CategoryDetail != null)
                {
                    var subcategorydetail = _category.AsQueryable().Where(n => n.ParentID == CategoryDetail._id && n.IsDeleted == false && n.IsMobileAPP ==true).Select(n => new SubCategoryModelList()
                    {
                        _id = n._id,
                        UserCompanyID = n.UserCompanyID,
                        Name = n.Name,
                        CreatedBy = n.CreatedBy,
                        UpdatedBy = n.UpdatedBy,
                        ParentID = n.ParentID,
                        CreatedDate = n.CreatedDate,
                        UpdatedDate = n.UpdatedDate,
                        IsDeleted = n.IsDeleted,
                        IsMobileAPP = n.IsMobileAPP
                    }).OrderBy(x => x.CreatedDate).ToList();
                    if (subcategorydetail != null && subcategorydetail.Count > 0)
                    {
                        
                        foreach (var subCategory in subcategorydetail)
                        {
                           
                            // Products are matched by SubCategoryID and IsCustomerWallet only,
                            // with no UserCompanyID filter. Products that don't sit under one of
                            // these sub-categories are not counted.
                            var articleList = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.SubCategoryID == subCategory._id && n.IsCustomerWallet == true).Select(n => new ArticleProductDetailDTO()
                            {
                                ArticleProductID = n._id,
                                Name = n.ArticleName,
                                CategoryID = CategoryDetail._id,
                                CategoryName = CategoryDetail.Name,
                                SubCategoryID = subCategory._id,
                                SubCategoryName = subCategory.Name,
                                Remarks = n.Remarks,
                                IsAlarmSet = n.IsAlarmSet,
                                OldScanURL = n.OldScanURL,
                                QrCodeContent = n.QrCodeContent,
                                AddedDate = n.AddedDate,
                                UpdatedDate = n.UpdatedDate

                            }).OrderByDescending(x => x.UpdatedDate).ToList();
                            if (articleList != null && articleList.Count > 0)
                            {
                                foreach (var articleProduct in articleList)
                                {
                                    // The image is the first non-deleted "articleimage" upload
                                    // that targets the product within this company. A product
                                    // without one keeps ImagePath unset.
                                    var fileUpload = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == UserCompanyID && m.TargetID == articleProduct.ArticleProductID && m.FileType.ToLower() == "articleimage").FirstOrDefault();                                   
                                        if (fileUpload != null)
                                        {
                                            articleProduct.ImagePath =fileUpload.FilePath;
                                        }
                                }
                                subCategory.ArticleProductList = articleList;
                                subCategory.SubCategoryProductTotalCount = articleList.Count;
                                // Totals accumulate per sub-category, so counts of 3 and 2 raise
                                // CategoryProductTotalCount by 5. Sub-categories with no products
                                // leave ArticleProductList and their own count untouched.
                                CategoryDetail.CategoryProductTotalCount = CategoryDetail.CategoryProductTotalCount + articleList.Count;
                            }
                           
                        }
                        CategoryDetail.SubCategoriesList = subcategorydetail;
                    }
                    categorySubCategoryProductListModel = CategoryDetail;
                }
            }
            catch (Exception ex)
            {
                categorySubCategoryProductListModel = new CategorySubCategoryProductListModel();
            }
            return categorySubCategoryProductListModel;
        }

        /// <summary>
        /// Drop-down of the company's non-deleted wallet products in a category. Matching is on
        /// CategoryID only, so products in any of its sub-categories are included. Each entry gets
        /// the path of its first "articleimage" upload when one exists, and no ordering is applied.
        /// </summary>
        public List<CategoryProductDropDownModel> AppGetCategoryProductDropDownList(string CategoryId, string UserCompanyID)
        {
            List<CategoryProductDropDownModel>  categoryProductDropDownModelList = new List<CategoryProductDropDownModel>();
            try
            {
                 categoryProductDropDownModelList = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.IsCustomerWallet ==true && n.CategoryID == CategoryId && n.UserCompanyID ==UserCompanyID).Select(n => new CategoryProductDropDownModel()
                {
                    ArticleProductId = n._id,
                    ArticleProductName =n.ArticleName
                }).ToList();
                if(categoryProductDropDownModelList !=null && categoryProductDropDownModelList.Count>0)
                {
                    foreach(var articleProduct in categoryProductDropDownModelList)
                    {
                        var fileDetail=  _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == UserCompanyID && m.TargetID == articleProduct.ArticleProductId && m.FileType.ToLower() == "articleimage").FirstOrDefault();
                        if(fileDetail != null)
                        {
                            articleProduct.ImagePath = fileDetail.FilePath;
                        }
                    }
                }
               
            }
            catch(Exception ex)
            {
                categoryProductDropDownModelList = new List<CategoryProductDropDownModel>();
            }
            return categoryProductDropDownModelList;
        }


        /// <summary>
        /// Sets IsMobileAPP false and refreshes UpdatedDate on every non-deleted category of every
        /// company, one ReplaceOne per record. Returns true if at least one record was written. An
        /// exception part-way leaves the earlier records changed and returns false. Afterwards,
        /// records that were flagged IsMobileAPP true no longer appear in the App-prefixed category
        /// queries.
        /// </summary>
        public bool CategoryUpdateIsMobileAPP()
        {
            bool isCreated = false;
            try
            {
                List<Category> categoryList = _category.Find(m => m.IsDeleted == false).ToList();
                if (categoryList != null && categoryList.Count > 0)
                {
                    foreach (var category in categoryList)
                    {
                        category.IsMobileAPP = false;
                        category.UpdatedDate = DateTime.Now;
                        _category.ReplaceOne(m => m._id == category._id, category);
                        isCreated = true;

                    }
                }

            }
            catch (Exception ex)
            {
                isCreated = false;
            }
            return isCreated;
        }

        /// <summary>
        /// Removes the IsDeleted field from every category document. MongoDB equality on a missing
        /// field does not match false, so afterwards no record matches the IsDeleted == false
        /// filters used throughout this class.
        /// </summary>
        public string RemoveCategoryTableFieldFromDateBase()
        {
            string msg = "";
            try
            {
                var filter = Builders<Category>.Filter.Empty;
                var update = Builders<Category>.Update
                    .Unset(u => u.IsDeleted);

                var result = _category.UpdateMany(filter, update);
                // Reports success only when every matched document was modified. Documents that
                // already lacked the field are matched but not changed, so 10 matched and 8
                // modified returns an empty string. An exception returns its message instead.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    msg = "Successfully remove field.";
                }
            }
            catch(Exception ex)
            {
                msg = ex.Message;
            }
            return msg;
        }
    }
}
