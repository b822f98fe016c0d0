/*
 * Manages label documents in MongoDB. It offers lookups, a paged search, CSV export rows, a
 * name-uniqueness check, create, update and soft delete. Reads skip documents whose IsDeleted is
 * true, and most also filter on UserCompanyID so that each company sees only its own labels. Every
 * public method catches all exceptions and returns an empty or default value instead of throwing,
 * so callers usually cannot tell a database failure from a result with no data. Deleting a label
 * also rewrites the active article products linked to it, so their embedded copy of the label
 * carries the deleted state.
 */
using AutoMapper;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class LabelService
    {
        private readonly IMongoCollection<Label> _label;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        private readonly IMapper _mapper;
        /// <summary>
        /// Each service instance builds its own MongoClient from the settings. It then binds three
        /// collections by their configured names: labels, user companies (read for export owner
        /// names) and article products (rewritten on delete).
        /// </summary>
        public LabelService(ISTTDetailDatabaseSettings settings, IMapper mapper)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _label = database.GetCollection<Label>(settings.LabelCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _mapper = mapper;
        }

        /// <summary>
        /// Filters on the server, but sorts by CreatedDate in memory after the fetch, so the result
        /// runs oldest first. On any error the caller gets an empty list rather than an exception.
        /// </summary>
        public List<Label> GetAllLabel(string userCompanyID)
        {
            List<Label> lstLabel = new List<Label>();
            try
            {
                var filter = Builders<Label>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID);
                lstLabel = _label.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception) { lstLabel = new List<Label>(); }
            return lstLabel;
        }
        /// <summary>
        /// Loads the company's whole active label set, then sorts, searches, counts and pages it in
        /// memory. The result carries the requested page, the total after the name search and a
        /// running serial number per row.
        /// </summary>
        public LabelSearchPaginationModel LabelSearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string labelName, string owner, string userCompanyID)
        {
            LabelSearchPaginationModel objLabel = new LabelSearchPaginationModel();
            List<LabelDto> labelList = new List<LabelDto>();
            try
            {
                bool isSearch = false;
                // No paging is pushed to the database, so the cost grows with the company's full
                // label count, whatever pageSize is.
                List<Label> combos = _label.Find(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false).ToList();
                List<LabelDto> lstLabel = _mapper.Map<List<LabelDto>>(combos);
                if (lstLabel != null && lstLabel.Count > 0)
                {
                    // Sorting applies only when both column and direction are given. Any column
                    // other than name, description or addeddate leaves the order the database
                    // returned. Any direction other than "asc" (case-insensitive) sorts
                    // descending.
                    if (!string.IsNullOrEmpty(sortingColumnName) && !string.IsNullOrEmpty(ascDesc))
                    {
                        sortingColumnName = sortingColumnName.ToLower();
                        switch (sortingColumnName)
                        {
                            case "name":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    lstLabel = lstLabel.OrderBy(x => x.Name).ToList();
                                }
                                else
                                {
                                    lstLabel = lstLabel.OrderByDescending(x => x.Name).ToList();
                                }
                                break;
                            case "description":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    lstLabel = lstLabel.OrderBy(x => x.Description).ToList();
                                }
                                else
                                {
                                    lstLabel = lstLabel.OrderByDescending(x => x.Description).ToList();
                                }
                                break;
                            case "addeddate":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    lstLabel = lstLabel.OrderBy(x => x.CreatedDate).ToList();
                                }
                                else
                                {
                                    lstLabel = lstLabel.OrderByDescending(x => x.CreatedDate).ToList();
                                }
                                break;
                        }
                    }
                    // TotalCount is overwritten further down with the post-search count, so the
                    // final value is the number of matches before paging, not the page length.
                    objLabel.TotalCount = lstLabel.Count;
                    // Case-insensitive substring match on Name, and labels with a null Name never
                    // match. For example, "ord" matches "Order" and "RECORD". A search with no
                    // hits leaves labelList empty.
                    if (!string.IsNullOrEmpty(labelName))
                    {
                        isSearch = true;
                        labelName = labelName.ToLower();
                        List<LabelDto> lstSearch = lstLabel.Where(x => x.Name != null && x.Name.ToLower().Contains(labelName)).ToList();
                        if (lstSearch != null && lstSearch.Count > 0)
                        {
                            labelList.AddRange(lstSearch);
                        }
                    }
                    if (isSearch)
                    {
                        if (labelList != null && labelList.Count > 0)
                        {
                            labelList = labelList.Distinct().ToList();
                        }
                    }
                    else
                    {
                        // Without a search term, the whole sorted list becomes the candidate set.
                        labelList = lstLabel;
                    }
                    objLabel.TotalCount = labelList.Count;
                }
                // Offset is pageSize times (pageNo minus one) and stays 0 for pageNo 1 or below.
                // For example, pageNo 3 with pageSize 10 skips 20 items and takes the next 10.
                var skipItem = 0;
                if (pageNo > 1)
                {
                    int pageNoData = pageNo - 1;
                    skipItem = pageSize * pageNoData;
                }
                // When nothing is left, LabelList is never assigned and keeps whatever the model's
                // default is.
                if (labelList != null && labelList.Count > 0)
                {
                    labelList = labelList.Skip(skipItem).Take(pageSize).ToList();
                    objLabel.LabelList = labelList;
                }
                if (objLabel.LabelList != null && objLabel.LabelList.Count > 0)
                {
                    // Sr numbers rows across pages, not within the page. For pageNo 1 it runs 1,
                    // 2, 3 and so on. For pageNo 3 with pageSize 10 the else branch gives
                    // (3-1)*10+1 = 21 up to 30.
                    int count = 1;
                    foreach (var item in objLabel.LabelList)
                    {
                        if (pageNo == 1)
                        {
                            item.Sr = count;
                            count++;
                        }
                        else
                        {
                            int num = ((pageNo - 1) * pageSize) + count;
                            item.Sr = num;
                            count++;
                        }
                    }
                }
            }
            catch (Exception) { objLabel = new LabelSearchPaginationModel(); }
            return objLabel;
        }
        /// <summary>
        /// Builds one CSV row per exported id, in the order of ExportIds. Ids that are missing or
        /// soft-deleted are silently skipped. This lookup is not restricted to a company, so any
        /// active label id is exported.
        /// </summary>
        public List<LabelCSVDto> LabelExportCSVFile(List<string> ExportIds)
        {
            List<LabelCSVDto> lstLabel = new List<LabelCSVDto>();
            try
            {
                if (ExportIds != null && ExportIds.Count > 0)
                {
                    foreach (var item in ExportIds)
                    {
                        // Each id costs a separate query for the label and another for its owner.
                        Label objLabel = _label.AsQueryable().Where(c => c.IsDeleted == false && item == c._id).FirstOrDefault();
                        if (objLabel != null)
                        {
                            // The owner is the user-company record whose _id equals the label's
                            // UserCompanyID. Its name and last name are joined with a space, and
                            // the owner name is empty when no active record exists. CreatedDate is
                            // formatted as two-digit day, two-digit month and four-digit year,
                            // separated by slashes.
                            UserCompany owner = _userCompany.Find(x => x.IsDeleted == false && x._id == objLabel.UserCompanyID).FirstOrDefault();
                            LabelCSVDto lstLabelCSV = new LabelCSVDto()
                            {
                                Label_Name = objLabel.Name,
                                LabelDescription = objLabel.Description,
                                Created_Date = objLabel.CreatedDate.ToString("dd/MM/yyyy"),
                                Owner_Name = owner != null ? owner.Name + " " + owner.LastName : "",
                            };
                            lstLabel.Add(lstLabelCSV);
                        }
                    }
                }
            }
            catch (Exception) { lstLabel = new List<LabelCSVDto>(); }
            return lstLabel;
        }
        /// <summary>
        /// Returns null when no active label of that company has the id, because FirstOrDefault
        /// yields null on no match. Returns a blank new Label only when the query itself throws.
        /// </summary>
        public Label GetLabelByID(string id, string userCompanyID)
        {
            Label objLabel = new Label();
            try
            {
                FilterDefinition<Label> filterLabel = Builders<Label>.Filter.Where(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID);
                objLabel = _label.Find(filterLabel).FirstOrDefault();
            }
            catch (Exception) { objLabel = new Label(); }
            return objLabel;
        }
        /// <summary>
        /// Returns true when the name is already taken within the company, comparing lower-cased
        /// names. With an empty id (the create case) any active match counts. With an id (the edit
        /// case) only matches belonging to other labels count, so renaming a label to its own name
        /// passes. A query error also returns true, which treats the name as taken.
        /// </summary>
        public bool CheckLabelName(string id, string labelName, string userCompanyID)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    Label objLabel = _label.Find(x => x.Name.ToLower() == labelName.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
                    if (objLabel != null)
                    {
                        result = true;
                    }
                }
                else
                {
                    List<Label> lstLabel = _label.Find(x => x.Name.ToLower() == labelName.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false).ToList();
                    if (lstLabel != null && lstLabel.Count > 0)
                    {
                        foreach (var item in lstLabel)
                        {
                            if (item._id != id)
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception) { result = true; }
            return result;
        }
        /// <summary>
        /// Feeds a drop-down list. It covers active company labels with a non-null Name, uses Name
        /// as text and _id as value, and orders them oldest first by CreatedDate.
        /// </summary>
        public List<SelectListItemModel> GetAllLabelDDL(string userCompanyID)
        {
            List<SelectListItemModel> lstLookup = new List<SelectListItemModel>();
            try
            {
                lstLookup = _label.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && n.Name != null).Select(n => new SelectListItemModel { Text = n.Name, Value = n._id, CreatedDate = n.CreatedDate }).OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception) { lstLookup = new List<SelectListItemModel>(); }
            return lstLookup;
        }
        /// <summary>
        /// Copies the DTO fields into a fresh entity, so any _id on the DTO is ignored and the
        /// insert creates a new document. CreatedBy and UpdatedBy are both set to the company id.
        /// Returns the inserted entity, or a blank Label if the insert fails.
        /// </summary>
        public Label CreateLabel(LabelDto objLabel)
        {
            Label objDetail = new Label();
            try
            {
                Label label = new Label();
                label.UserCompanyID = objLabel.UserCompanyID;
                label.Name = objLabel.Name;
                label.LogoPath = objLabel.LogoPath;
                label.Description = objLabel.Description;
                label.CreatedBy = objLabel.UserCompanyID;
                label.CreatedDate = DateTime.Now;
                label.UpdatedBy = objLabel.UserCompanyID;
                label.UpdatedDate = DateTime.Now;
                label.IsDeleted = false;
                _label.InsertOne(label);
                objDetail = label;
            }
            catch (Exception) { objDetail = new Label(); }
            return objDetail;
        }
        /// <summary>
        /// Updates only an existing active label owned by the same company. Because the stored
        /// document is modified and written back, CreatedBy and CreatedDate are kept. When no such
        /// label exists, or on error, a blank Label comes back, indistinguishable from a failure.
        /// </summary>
        public Label UpdateLabel(LabelDto objLabel)
        {
            Label result = new Label();
            try
            {
                var filter = Builders<Label>.Filter.Where(m => m.IsDeleted == false && m._id == objLabel._id && m.UserCompanyID == objLabel.UserCompanyID);
                Label objDetail = _label.Find(filter).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.UserCompanyID = objLabel.UserCompanyID;
                    objDetail.Name = objLabel.Name;
                    objDetail.LogoPath = objLabel.LogoPath;
                    objDetail.Description = objLabel.Description;
                    objDetail.UpdatedBy = objLabel.UserCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = false;
                    _label.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    result = objDetail;
                }
            }
            catch (Exception) { result = new Label(); }
            return result;
        }
        /// <summary>
        /// Soft delete: the label stays in the collection with IsDeleted set to true, so every
        /// filtered read here stops returning it. Returns false when no active label of that
        /// company matches. It also returns false if any later step throws, even after the label
        /// itself has already been marked.
        /// </summary>
        public bool DeleteLabel(string id, string userCompanyID)
        {
            bool isDeleted = false;
            try
            {
                FilterDefinition<Label> filterLabel = Builders<Label>.Filter.Where(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID);
                Label objLabel = _label.Find(filterLabel).FirstOrDefault();
                if (objLabel != null)
                {
                    objLabel.UpdatedBy = userCompanyID;
                    objLabel.UpdatedDate = DateTime.Now;
                    objLabel.IsDeleted = true;
                    _label.ReplaceOne(m => m._id == objLabel._id, objLabel);
                    // Finds active article products that point at this label, so their embedded
                    // label copy can be refreshed.
                    FilterDefinition<ArticleProduct> articleProductFilter = Builders<ArticleProduct>.Filter.Where(x => x.IsDeleted == false && x.LabelID == objLabel._id);
                    // The CreatedDate ordering only decides the order in which products are
                    // rewritten.
                    List<ArticleProduct> lstArticleProduct = _articleProduct.Find(articleProductFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (lstArticleProduct != null && lstArticleProduct.Count > 0)
                    {
                        foreach (var item in lstArticleProduct)
                        {
                            ArticleProduct articleProductDetail = item;
                            if (articleProductDetail != null && !string.IsNullOrEmpty(articleProductDetail._id))
                            {
                                // LabelID keeps the same value. LabelDetail is replaced with the
                                // just-deleted label, so each product's embedded copy now has
                                // IsDeleted true and the new update stamp.
                                articleProductDetail.LabelID = objLabel._id;
                                articleProductDetail.LabelDetail = objLabel;
                                articleProductDetail.UpdatedDate = DateTime.Now;
                                _articleProduct.ReplaceOne(x => x._id == articleProductDetail._id, articleProductDetail);
                            }
                        }
                    }
                    isDeleted = true;
                }
            }
            catch (Exception) { isDeleted = false; }
            return isDeleted;
        }
        /// <summary>
        /// Unsets the IsDeleted field on every label document of every company, since the filter is
        /// empty. Returns the success text when every matched document was modified, including the
        /// case of an empty collection (0 equals 0). Otherwise it returns an empty string, or the
        /// exception message on error.
        /// </summary>
        public string RemoveLabelTableFieldFromDateBase()
        {
            string result = "";
            {
                try
                {
                    var empty = Builders<Label>.Filter.Empty;
                    var result1 = Builders<Label>.Update.Unset(u => u.IsDeleted);
                    var resultss = _label.UpdateMany(empty, result1);
                    if (resultss != null && resultss.MatchedCount == resultss.ModifiedCount)
                    {
                        result = "Successfully remove field.";
                    }
                }
                catch (Exception ex) { result = ex.Message; }
            }
            return result;
        }
    }
}
