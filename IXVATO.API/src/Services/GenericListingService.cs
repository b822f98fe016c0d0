/*
 * Stores and queries generic listing entries in MongoDB. Each entry carries a category, an owning
 * UserCompanyID and a soft-delete flag. Most reads skip entries flagged deleted. Some reads are
 * limited to one company, while the dropdown, repeat-option and currency lists span every company
 * by category. Creation marks a company's first live currency or articletype entry as default.
 * Update and delete first look up the live entry under the same company before replacing it, and
 * delete only sets the flag. Every method catches any exception and returns an empty object, list
 * or string, or false, instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using System;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    /// <summary>
    /// Many Operation Done on Generic Listing Service.
    /// </summary>
    public class GenericListingService
    {
        /// <summary>
        /// Collection of listing entries; every method reads or writes here.
        /// </summary>
        private readonly IMongoCollection<GenericListing> _genericListing;
        /// <summary>
        /// Read only by the owner search in GenericListingSearchAndPagination, to match an entry's
        /// company against an owner name.
        /// </summary>
        private readonly IMongoCollection<UserCompany> _userCompany;

        /// <summary>
        /// This method is used for get database connect string,database name and collection name from configuration file.
        /// </summary>
        public GenericListingService(ISTTDetailDatabaseSettings settings)
        {
            // Each instance builds its own MongoClient from configuration. The collection handles
            // are fixed for the lifetime of the instance.
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _genericListing = database.GetCollection<GenericListing>(settings.GenericListingCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
        }

        /// <summary>
        /// This method is used to get all generic listing.
        /// </summary>
        public List<GenericListing> GetAllGenericListing(string categoryName, string userCompanyID)
        {
            // Starts empty, so the method returns an empty list rather than null when nothing
            // matches.
            List<GenericListing> genericListingList = new List<GenericListing>();
            try
            {
                // Lowercasing both sides makes the category match case-insensitive, so "Currency"
                // matches an entry stored as "currency".
                FilterDefinition<GenericListing> filter = Builders<GenericListing>
                .Filter.Where(x => x.UserCompanyID == userCompanyID && x.Category.ToLower() == categoryName.ToLower() && x.IsDeleted == false);
                // The server returns the matches unordered; they are then sorted in memory, oldest
                // CreatedDate first.
                genericListingList = _genericListing.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                // A failure gives the same empty list as a query with no matches.
                genericListingList = new List<GenericListing>();
            }
            return genericListingList;
        }

        /// <summary>
        /// This method is used to search and pagination generic listing.
        /// </summary>
        public GenericListingSearchPaginationModel GenericListingSearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize,
         string genericName, string owner, string userCompanyID)
        {
            // Keeps its default values, with no list and the default TotalCount, when the company
            // has no live entries.
            GenericListingSearchPaginationModel objGenericListingSearchPaginationModel = new GenericListingSearchPaginationModel();
            List<GenericListing> genericListingList = new List<GenericListing>();
            try
            {
                // Records whether a name or owner filter was given. That decides below whether the
                // filtered results or the full list are paged.
                bool isSearch = false;
                FilterDefinition<GenericListing> filter = Builders<GenericListing>
                 .Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                // Every live entry of the company is fetched, oldest first. Sorting, searching and
                // paging below all work on this in-memory list.
                List<GenericListing> genericListing = _genericListing.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();


                if (genericListing != null && genericListing.Count > 0)
                {
                    // Sorting applies only when both column and direction are given. Only "name"
                    // and "addeddate" are recognised, in any letter case. Any other column keeps
                    // creation order.
                    if (!string.IsNullOrEmpty(sortingColumnName) && !string.IsNullOrEmpty(ascDesc))
                    {
                        switch (sortingColumnName.ToLower())
                        {
                            case "name":
                                // Any direction other than "asc" in any case sorts descending, so
                                // "ASC" sorts ascending while "up" sorts descending.
                                if (ascDesc.ToLower() == "asc")
                                {
                                    genericListing = genericListing.OrderBy(x => x.Name).ToList();
                                }
                                else
                                {
                                    genericListing = genericListing.OrderByDescending(x => x.Name).ToList();
                                }
                                break;
                            case "addeddate":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    genericListing = genericListing.OrderBy(x => x.CreatedDate).ToList();
                                }
                                else
                                {
                                    genericListing = genericListing.OrderByDescending(x => x.CreatedDate).ToList();
                                }
                                break;
                        }
                    }
                    // TotalCount starts as the count of all of the company's live entries and is
                    // replaced below by the number of entries left after the name and owner filters.
                    objGenericListingSearchPaginationModel.TotalCount = genericListing.Count;
                    // Case-insensitive substring match, so "ab" finds "Slab". Entries with a null
                    // Name never match.
                    if (!string.IsNullOrEmpty(genericName))
                    {
                        isSearch = true;
                        genericName = genericName.ToLower();
                        List<GenericListing> nameFilterList = genericListing.Where(x => x.Name != null && x.Name.ToLower().Contains(genericName)).ToList();
                        if (nameFilterList != null && nameFilterList.Count > 0)
                        {
                            // genericListingList collects the matches of both the name and the
                            // owner filter.
                            genericListingList.AddRange(nameFilterList);
                        }
                    }
                    if (!string.IsNullOrEmpty(owner))
                    {
                        isSearch = true;
                        owner = owner.ToLower();
                        // The owner search matches a substring of the owner's name, from the
                        // UserCompany record of the entry's UserCompanyID. Every entry here has the
                        // caller's UserCompanyID, so this search either matches all entries or none.
                        List<GenericListing> ownerFilterList = genericListing.Where(x => x.UserCompanyID != null && _userCompany.Find(m => m._id == x.UserCompanyID).ToList().Any(m => (m.Name + " " + m.LastName).ToLower().Contains(owner))).ToList();
                        if (ownerFilterList != null && ownerFilterList.Count > 0)
                        {
                            genericListingList.AddRange(ownerFilterList);
                        }
                    }
                    // With a filter given but no matches, genericListingList stays empty and
                    // TotalCount becomes 0.
                    if (isSearch)
                    {
                        if (genericListingList != null && genericListingList.Count > 0)
                        {
                            // Both filters add the same instances taken from genericListing, so an
                            // entry found by both searches appears once after Distinct.
                            genericListingList = genericListingList.Distinct().ToList();
                        }
                    }
                    else
                    {
                        // With no filter, the whole sorted list is paged.
                        genericListingList = genericListing;
                    }
                    objGenericListingSearchPaginationModel.TotalCount = genericListingList.Count;
                }
                // decPageSize is the number of rows to skip. For pageNo 3 and pageSize 10 it is 10
                // * 2 = 20, so rows 21 to 30 are returned. For pageNo 1, 0 or less, nothing is
                // skipped.
                int decPageSize = 0;
                if (pageNo > 1)
                {
                    int pageCount = pageNo - 1;
                    decPageSize = pageSize * pageCount;
                }
                if (genericListingList != null && genericListingList.Count > 0)
                {
                    // TotalCount was taken before this step, so it counts every match, not just
                    // this page. If the page starts past the end, the result is an empty list.
                    genericListingList = genericListingList.Skip(decPageSize).Take(pageSize).ToList();
                    objGenericListingSearchPaginationModel.GenericListingList = genericListingList;
                }
            }
            catch (Exception ex)
            {
                // Replaces any partly filled model, so TotalCount also returns to its default.
                objGenericListingSearchPaginationModel = new GenericListingSearchPaginationModel();
            }
            return objGenericListingSearchPaginationModel;
        }

        /// <summary>
        /// This method is used to get all generic listing for dropdown.
        /// </summary>
        public List<SelectListItemModel> GetAllGenericListingDDL(string categoryName)
        {
            List<SelectListItemModel> genericListingList = new List<SelectListItemModel>();
            try
            {
                // Not limited to any company. Entries with a null Category are excluded before
                // ToLower is applied. Each entry becomes a name/id pair, in the order the server
                // returns them.
                genericListingList = _genericListing.AsQueryable()
                                .Where(n => n.IsDeleted == false && n.Category != null && n.Category.ToLower() == categoryName.ToLower())
                                .Select(n => new SelectListItemModel { Text = n.Name, Value = n._id }).ToList();
            }
            catch (Exception ex)
            {
                genericListingList = new List<SelectListItemModel>();
            }
            return genericListingList;
        }

        /// <summary>
        /// This method is used to get generic listing details by id.
        /// </summary>
        public GenericListing GetGenericListingByID(string id, string userCompanyID)
        {
            // When no live entry matches, FirstOrDefault yields null. An exception instead gives
            // an empty GenericListing.
            GenericListing getGenericListingDetail = new GenericListing();
            try
            {
                // The UserCompanyID condition means an id owned by another company is not found.
                getGenericListingDetail = _genericListing.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception ex)
            {
                getGenericListingDetail = new GenericListing();
            }
            return getGenericListingDetail;
        }

        /// <summary>
        /// This method is used to create generic listing.
        /// </summary>
        public GenericListing CreateGenericListing(GenericListingDto objGenericListing)
        {
            GenericListing createGenericListingDetail = new GenericListing();
            try
            {
                // IsDefault is set only by the two checks below and otherwise keeps the entity's
                // default value.
                GenericListing objGenericListingDetail = new GenericListing();

                // A company's first live currency entry becomes its default. If the company
                // already has one, the new entry is not marked. The check is skipped when
                // UserCompanyID is empty. A null Category throws on ToLower, so nothing is
                // inserted and an empty object is returned.
                if (objGenericListing.Category.ToLower() == "currency" && !string.IsNullOrEmpty(objGenericListing.UserCompanyID))
                {
                    GenericListing getCurrencyDetail = _genericListing.Find(x => x.IsDeleted == false && x.UserCompanyID == objGenericListing.UserCompanyID &&
                      x.Category.ToLower() == "currency").FirstOrDefault();
                    if (getCurrencyDetail == null)
                    {
                        objGenericListingDetail.IsDefault = true;
                    }
                }

                // The same first-entry-is-default rule, applied on its own to the articletype
                // category.
                if (objGenericListing.Category.ToLower() == "articletype" && !string.IsNullOrEmpty(objGenericListing.UserCompanyID))
                {
                    GenericListing getCurrencyDetail = _genericListing.Find(x => x.IsDeleted == false && x.UserCompanyID == objGenericListing.UserCompanyID &&
                     x.Category.ToLower() == "articletype").FirstOrDefault();
                    if (getCurrencyDetail == null)
                    {
                        objGenericListingDetail.IsDefault = true;
                    }
                }

                objGenericListingDetail.UserCompanyID = objGenericListing.UserCompanyID;
                objGenericListingDetail.Category = objGenericListing.Category;
                objGenericListingDetail.Name = objGenericListing.Name;
                objGenericListingDetail.OtherName = objGenericListing.OtherName;
                objGenericListingDetail.Description = objGenericListing.Description;
                objGenericListingDetail.ParentID = objGenericListing.ParentID;
                // Creator and updater are both recorded as the company id, not a separate user id.
                objGenericListingDetail.CreatedBy = objGenericListing.UserCompanyID;
                objGenericListingDetail.UpdatedBy = objGenericListing.UserCompanyID;
                objGenericListingDetail.CreatedDate = DateTime.Now;
                objGenericListingDetail.UpdatedDate = DateTime.Now;
                objGenericListingDetail.IsDeleted = false;
                // The object that was inserted is the one returned. A failed insert returns an
                // empty GenericListing, not null.
                _genericListing.InsertOne(objGenericListingDetail);
                createGenericListingDetail = objGenericListingDetail;
            }
            catch (Exception ex)
            {
                createGenericListingDetail = new GenericListing();
            }
            return createGenericListingDetail;
        }

        /// <summary>
        /// This method is used to update generic listing.
        /// </summary>
        public string UpdateGenericListing(GenericListing objGenericListing)
        {
            string id = string.Empty;
            try
            {
                // Only a live entry under the same company may be updated. Otherwise nothing is
                // written and an empty string is returned.
                GenericListing objDetail = _genericListing.Find(x => x._id == objGenericListing._id && x.UserCompanyID == objGenericListing.UserCompanyID && x.IsDeleted == false).FirstOrDefault();
                if (objDetail != null)
                {
                    // The incoming object becomes the whole stored document. Creator and creation
                    // date are copied from the stored record so the caller cannot change them, and
                    // IsDeleted is forced to false.
                    objGenericListing.UpdatedBy = objGenericListing.UserCompanyID;
                    objGenericListing.UpdatedDate = DateTime.Now;
                    objGenericListing.CreatedBy = objDetail.CreatedBy;
                    objGenericListing.CreatedDate = objDetail.CreatedDate;
                    objGenericListing.IsDeleted = false;
                    // ReplaceOne swaps in the whole document rather than changing single fields,
                    // so every field's stored value comes from the incoming object.
                    _genericListing.ReplaceOne(x => x._id == objDetail._id && x.UserCompanyID == objDetail.UserCompanyID, objGenericListing);
                    // The entry id signals success. An empty string means the entry was not found
                    // or the write failed.
                    id = objGenericListing._id;
                }
            }
            catch (Exception ex)
            {
                id = string.Empty;
            }
            return id;
        }

        /// <summary>
        /// This method is used to delete generic listing.
        /// </summary>
        public bool DeleteGenericListing(string id, string userCompanyID)
        {
            bool result = false;
            try
            {
                // A soft delete: the live entry must belong to the given company.
                GenericListing objGenericListing = _genericListing.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
                if (objGenericListing != null)
                {
                    objGenericListing.UpdatedBy = userCompanyID;
                    objGenericListing.UpdatedDate = DateTime.Now;
                    objGenericListing.IsDeleted = true;
                    // The filter uses the id only, since the company was checked in the lookup.
                    // Deleting the same id twice returns false the second time, because the entry
                    // is no longer live.
                    _genericListing.ReplaceOne(x => x._id == objGenericListing._id, objGenericListing);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// This method is used to get all repeat option type for repeat journal setting and journal type setting.
        /// </summary>
        public List<GenericListing> GetAllRepeatOptionType(string categoryName)
        {
            List<GenericListing> genericListingList = new List<GenericListing>();
            try
            {
                // Spans all companies. Entries with a null or empty Category are excluded. Results
                // come back in server order.
                genericListingList = _genericListing.Find(x => x.IsDeleted == false && x.Category != null && x.Category != "" && x.Category.ToLower() == categoryName.ToLower()).ToList();
            }
            catch (Exception ex)
            {
                genericListingList = new List<GenericListing>();
            }
            return genericListingList;
        }

        /// <summary>
        /// This method is used to get all currency list.
        /// </summary>
        public List<GenericListingDto> GetAllCurrencyList(string categoryName)
        {
            List<GenericListingDto> genericListingCurrencyList = new List<GenericListingDto>();
            try
            {
                // The category comes from categoryName, not a fixed "currency". All companies are
                // included, each entry is copied field by field into a DTO, and the list is sorted
                // oldest first.
                List<GenericListingDto> outputList = _genericListing.AsQueryable()
                .Where(n => n.IsDeleted == false && n.Category != null && n.Category != "" && n.Category.ToLower() == categoryName.ToLower())
                .Select(n => new GenericListingDto
                {
                    _id = n._id,
                    UserCompanyID = n.UserCompanyID,
                    Category = n.Category,
                    Name = n.Name,
                    OtherName = n.OtherName,
                    Description = n.Description,
                    ParentID = n.ParentID,
                    IsDeleted = n.IsDeleted,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsDefault = n.IsDefault
                }).OrderBy(x => x.CreatedDate).ToList();

                // With no matches the pre-created empty list is returned.
                if (outputList != null && outputList.Count > 0)
                {
                    genericListingCurrencyList.AddRange(outputList);
                }
            }
            catch (Exception ex)
            {
                genericListingCurrencyList = new List<GenericListingDto>();
            }
            return genericListingCurrencyList;
        }

        /// <summary>
        /// This method is used to get admin all currency list only GBP,EUR,USD.
        /// </summary>
        public List<CurrencyDto> GetAdminAllCurrencyList()
        {
            List<CurrencyDto> currencyList = new List<CurrencyDto>();
            try
            {
                // Matches the names GBP, USD and EUR in any letter case, across all companies. The
                // price fields start as empty strings.
                List<CurrencyDto> genericListingCurrencyList = _genericListing.AsQueryable()
               .Where(n => n.IsDeleted == false && n.Category.ToLower() == "currency" && (n.Name.ToUpper() == "GBP" || n.Name.ToUpper() == "USD"
               || n.Name.ToUpper() == "EUR"))
               .Select(n => new CurrencyDto
               {
                   value = n._id,
                   label = n.Name,
                   OtherName = n.OtherName,
                   PriceValue = "",
                   PriceValueError = "",
               }).ToList();

                if (genericListingCurrencyList != null && genericListingCurrencyList.Count > 0)
                {
                    // The output order is fixed as EUR, GBP, USD, whatever order the query
                    // returns. Only the first match for each code is kept, so the list has at most
                    // three items even when several companies hold the same code.
                    var getEURDetail = genericListingCurrencyList.Where(x => x.label.ToUpper() == "EUR").FirstOrDefault();
                    // A match with an empty id is left out.
                    if (getEURDetail != null && !string.IsNullOrEmpty(getEURDetail.value))
                    {
                        currencyList.Add(getEURDetail);
                    }

                    var getGBPDetail = genericListingCurrencyList.Where(x => x.label.ToUpper() == "GBP").FirstOrDefault();
                    if (getGBPDetail != null && !string.IsNullOrEmpty(getGBPDetail.value))
                    {
                        currencyList.Add(getGBPDetail);
                    }

                    var getUSDDetail = genericListingCurrencyList.Where(x => x.label.ToUpper() == "USD").FirstOrDefault();
                    if (getUSDDetail != null && !string.IsNullOrEmpty(getUSDDetail.value))
                    {
                        currencyList.Add(getUSDDetail);
                    }
                }
            }
            catch (Exception ex)
            {
                currencyList = new List<CurrencyDto>();
            }
            return currencyList;
        }

        /// <summary>
        /// This method is used to get all currency dropdown.
        /// </summary>
        public List<CurrencyDto> GetAllCurrencyDropDownList()
        {
            List<CurrencyDto> currencyList = new List<CurrencyDto>();
            try
            {
                // Returns every live currency entry of all companies, oldest first. Unlike the
                // admin list, entries with the same name are not merged. CreatedDate is carried
                // into the DTO for the sort.
                List<CurrencyDto> genericListingCurrencyList = _genericListing.AsQueryable()
                .Where(n => n.IsDeleted == false && n.Category.ToLower() == "currency")
                .Select(n => new CurrencyDto
                {
                    value = n._id,
                    label = n.Name,
                    OtherName = n.OtherName,
                    PriceValue = "",
                    PriceValueError = "",
                    CreatedDate = n.CreatedDate,
                }).OrderBy(x => x.CreatedDate).ToList();

                if (genericListingCurrencyList != null && genericListingCurrencyList.Count > 0)
                {
                    currencyList.AddRange(genericListingCurrencyList);
                }
            }
            catch (Exception ex)
            {
                currencyList = new List<CurrencyDto>();
            }
            return currencyList;
        }

        /// <summary>
        /// This method is used to remove field from generic listing.
        /// </summary>
        public string RemoveGenericListingTableFieldFromDateBase()
        {
            string result = "";
            try
            {
                // The empty filter matches every document. Unset removes the IsDeleted field from
                // each one.
                var filter = Builders<GenericListing>.Filter.Empty;
                var update = Builders<GenericListing>.Update.Unset(u => u.IsDeleted);
                var updateModel = _genericListing.UpdateMany(filter, update);
                // The message is set only when every matched document changed. A document that
                // already lacks the field counts as matched but not modified, so a second run
                // returns an empty string.
                if (updateModel != null && updateModel.MatchedCount == updateModel.ModifiedCount)
                {
                    result = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                // An error returns the exception message in place of the success text.
                result = ex.Message;
            }
            return result;
        }
    }
}
