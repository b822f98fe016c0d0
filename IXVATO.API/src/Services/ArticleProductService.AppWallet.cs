/*
 * Serves a customer wallet for the mobile app from MongoDB collections. It reads one wallet
 * article, copies a wallet article with its attributes, attribute values and value mappings to
 * another user company, and lists a category's wallet articles with optional name and subcategory
 * filters. All three methods catch any exception and return a fresh empty model instead. The copy
 * method reads each child record by the source ids before replacing those ids, then points the
 * child at the newly inserted parent. The listing method builds one category view, enriches each
 * article with its image path and category details, and then filters in memory.
 */
using Auth0.ManagementApi.Models;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    

    public partial class ArticleProductService
    {

        /// <summary>
        /// Returns the non-deleted wallet article with the given id. When none matches,
        /// FirstOrDefault leaves null in place of the empty object created first. Only an exception
        /// yields an empty ArticleProduct.
        /// </summary>
        public ArticleProduct AppGetArticleProductByIDAllDetail(string articleProductID)
        {
            var detail = new ArticleProduct();
            try
            {
                detail = _articleProduct.Find(x => x.IsDeleted == false && x._id == articleProductID && x.IsCustomerWallet == true).FirstOrDefault();
            }
            catch (Exception e)
            {
                detail = new ArticleProduct();
            }
            return detail;
        }

        /// <summary>
        /// Copies the wallet article oldArticleProductID into the user company newUserCompanyID,
        /// with its attributes, their values and the article's value mappings, and returns the new
        /// article. Empty ids, a missing source article or a missing user company all return an
        /// empty ArticleProduct without writing anything.
        /// </summary>
        public ArticleProduct AppGenerateProductFromArticleByID(string newUserCompanyID, string oldArticleProductID)
        {
            var detailNew = new ArticleProduct();
            try
            {
                if (!string.IsNullOrEmpty(oldArticleProductID) && !string.IsNullOrEmpty(newUserCompanyID))
                {
                    var detail = _articleProduct.Find(x => x.IsDeleted == false && x._id == oldArticleProductID && x.IsCustomerWallet == true).FirstOrDefault();
                    if(detail != null)
                    {
                        var userDetails = _userCompany.Find(m => m.IsDeleted == false && m._id == newUserCompanyID).FirstOrDefault();
                        if (userDetails != null)
                        {
                            //create article product

                            detailNew = detail;
                            // detailNew is the same object just read, not a copy, so the source
                            // article held in memory is overwritten. Clearing _id lets InsertOne
                            // store a new document. The child copies below read detailNew._id
                            // after the insert as their ArticleID.
                            detailNew._id = null;
                            detailNew.UserCompanyID = newUserCompanyID;
                            detailNew.UserDetail = userDetails;
                            detailNew.IsCustomerWallet = true;
                            detailNew.CreatedBy = newUserCompanyID;
                            detailNew.CreatedDate = DateTime.Now;
                            detailNew.UpdatedBy = newUserCompanyID;
                            detailNew.UpdatedDate = DateTime.Now;
                            _articleProduct.InsertOne(detailNew);

                            // Attributes are loaded by the old article id and sorted by
                            // CreatedDate in memory, so the copies are inserted in the source's
                            // creation order.
                            var filterAttribute = Builders<ArticleProductAttribute>.Filter.Where(x => x.IsDeleted == false && x.ArticleID == oldArticleProductID);
                            var articleProductAttributeData = _articleProductAttribute.Find(filterAttribute).ToList().OrderBy(x => x.CreatedDate).ToList();
                            // create attribute
                            if (articleProductAttributeData != null && articleProductAttributeData.Count > 0)
                            {
                                foreach (var item in articleProductAttributeData)
                                {
                                    // Values are found by the source attribute id, so they are read
                                    // before the id is cleared below.
                                    var filterAttributeValue = Builders<AttributeValue>.Filter.Where(x => x.IsDeleted == false && x.ArticleID == oldArticleProductID && x.AttributeID == item._id);
                                    var articleValueList = _attributeValue.Find(filterAttributeValue).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    // From here the source attribute object is reused as the copy.
                                    // After InsertOne, its _id is the new attribute's id, which
                                    // the values below take as AttributeID.
                                    item._id = null;
                                    item.UserCompanyID = newUserCompanyID;
                                    item.ArticleID = detailNew._id;
                                    item.CreatedDate = DateTime.Now;
                                    item.UpdatedDate = DateTime.Now;
                                    _articleProductAttribute.InsertOne(item);

                                    //attribute value
                                    if (articleValueList != null && articleValueList.Count > 0)
                                    {
                                        foreach (var articleValue in articleValueList)
                                        {
                                            // Each value is moved from the old article and
                                            // attribute to the new ones. Every other field is
                                            // copied unchanged.
                                            articleValue._id = null;
                                            articleValue.ArticleID = detailNew._id;
                                            articleValue.UserCompanyID = newUserCompanyID;
                                            articleValue.AttributeID = item._id;
                                            articleValue.CreatedDate = DateTime.Now;
                                            articleValue.UpdatedDate = DateTime.Now;
                                            _attributeValue.InsertOne(articleValue);
                                        }
                                    }
                                }

                                // Mappings are looked up by the source article id and copied once.
                                var filterAttributeMap = Builders<AttributeValueMapping>.Filter.Where(x => x.IsDeleted == false && x.ArticleID == oldArticleProductID);
                                // This block sits inside the attribute check, so an article with
                                // no attributes gets no mapping copies. Each mapping keeps every
                                // field except _id, ArticleID, UserCompanyID and the dates.
                                var attributeValueMappingList = _attributeValueMap.Find(filterAttributeMap).ToList().OrderBy(x => x.CreatedDate).ToList();
                                // attribute value mapping
                                if (attributeValueMappingList != null && attributeValueMappingList.Count > 0)
                                {
                                    foreach (var attributeMapping in attributeValueMappingList)
                                    {
                                        attributeMapping._id = null;
                                        attributeMapping.ArticleID = detailNew._id;
                                        attributeMapping.UserCompanyID = newUserCompanyID;
                                        attributeMapping.CreatedDate = DateTime.Now;
                                        attributeMapping.UpdatedDate = DateTime.Now;
                                        _attributeValueMap.InsertOne(attributeMapping);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one part-way through the inserts, returns an empty
                // ArticleProduct. Documents inserted before the failure stay in their collections.
                detailNew = new ArticleProduct();
            }
            return detailNew;
        }

        /// <summary>
        /// Builds the wallet view of one mobile-app category for a user company: the category, its
        /// subcategories and its wallet articles, filtered by searchString and SubCategoryIds when
        /// they are given. An unknown category or any exception returns an empty
        /// CategoryArticleProductModel.
        /// </summary>
        public CategoryArticleProductModel AppWalletSearchListNew(string categoryId, string searchString ,List<string>? SubCategoryIds, string userCompanyID)
        {
            var walletDetails = new CategoryArticleProductModel();
            var articleList = new List<ArticleProductDto>();
            try
            {
                // Set when either filter is supplied. It decides between returning only the
                // matches, even if there are none, and returning every article.
                var isSubcategoryWhileSearch = false;
                var categoryDetail = _category.AsQueryable().Where(n => n.IsDeleted == false && n._id == categoryId && n.UserCompanyID == userCompanyID && n.IsMobileAPP == true).Select(n => new CategoryArticleProductModel { _id = n._id,UserCompanyID = n.UserCompanyID, Name = n.Name, CreatedBy = n.CreatedBy, UpdatedBy = n.UpdatedBy, ParentID = n.ParentID, CreatedDate = n.CreatedDate, UpdatedDate = n.UpdatedDate, IsDeleted = n.IsDeleted, IsDefault= n.IsDefault,IsMobileAPP = n.IsMobileAPP }).FirstOrDefault();
                if (categoryDetail != null)
                {
                    if (!string.IsNullOrEmpty(categoryDetail._id))
                    {
                        // Only direct children, whose ParentID equals this category's id, are
                        // listed, in creation order.
                        var subCategoryList = _category.AsQueryable().Where(n => n.ParentID == categoryDetail._id && n.IsDeleted == false && n.UserCompanyID == userCompanyID && n.IsMobileAPP == true).Select(n => new SubCategoryModel {_id = n._id,UserCompanyID = n.UserCompanyID, Name = n.Name, CreatedBy = n.CreatedBy, UpdatedBy = n.UpdatedBy, ParentID = n.ParentID, CreatedDate = n.CreatedDate, UpdatedDate = n.UpdatedDate, IsDeleted = n.IsDeleted, IsDefault = n.IsDefault, IsMobileAPP = n.IsMobileAPP }).OrderBy(x => x.CreatedDate).ToList();
                        if (subCategoryList != null && subCategoryList.Count > 0)
                        {
                            categoryDetail.subCategoryModelList.AddRange(subCategoryList);
                        }

                        // Articles are selected by CategoryID alone. An article is listed here
                        // only if its CategoryID is this category, whatever its SubCategoryID.
                        var articleProductList = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && n.IsCustomerWallet == true && n.CategoryID == categoryDetail._id).Select(n => new ArticleProductDto {
                            _id = n._id, UserCompanyID = n.UserCompanyID, ArticleNumber = n.ArticleNumber, IsNameAndCatDisplay = n.IsNameAndCatDisplay,
                            ArticleName = n.ArticleName, CategoryID = n.CategoryID, SubCategoryID = n.SubCategoryID, IsCertificateDisplay = n.IsCertificateDisplay,
                            IsPriceDisplay = n.IsPriceDisplay, CurrencyID = n.CurrencyID, RegularPrice = n.RegularPrice, SellPrice = n.SellPrice, IsLabelDisplay = n.IsLabelDisplay,
                            LabelID = n.LabelID, IsSKUDisplay = n.IsSKUDisplay, IsSizeTabelDisplay = n.IsSizeTabelDisplay, IsArticleDescriptionDisplay = n.IsArticleDescriptionDisplay,
                            IsArticleTypeDisplay = n.IsArticleTypeDisplay, IsArticleImageDisplay = n.IsArticleImageDisplay, IsArticleDocumentDisplay = n.IsArticleDocumentDisplay,
                            IsArticleVideoDisplay = n.IsArticleVideoDisplay, IsArticleWebLinkDisplay = n.IsArticleWebLinkDisplay, IsTravelDistanceEnable = n.IsTravelDistanceEnable,
                            IsEnableMadeIndisplay = n.IsEnableMadeIndisplay, IsArticleDistanceDisplay = n.IsArticleDistanceDisplay, ArticleSKU = n.ArticleSKU, ArticleTypeID = n.ArticleTypeID,
                            IsPublished = n.IsPublished, ArticlePics = n.ArticlePics, IsShortDescriptionDisplay = n.IsShortDescriptionDisplay, ShortDescription = n.ShortDescription,
                            CreatedBy = n.CreatedBy, UpdatedBy = n.UpdatedBy, CreatedDate = n.CreatedDate, UpdatedDate = n.UpdatedDate, 
                            IsDeleted = n.IsDeleted, IsProduct = n.IsProduct, IsArticleChatDisplay = n.IsArticleChatDisplay, IsRelatedProductDisplay = n.IsRelatedProductDisplay, IsCustomerWallet = n.IsCustomerWallet,
                            IsAlarmSet = n.IsAlarmSet, PurchaseDate = n.PurchaseDate , WarrantyExpiryDate = n.WarrantyExpiryDate , Remarks = n.Remarks, IsMyWishList = n.IsMyWishList,
                            OldScanURL = n.OldScanURL
                        }).OrderBy(x => x.CreatedDate).ToList();
                        if (articleProductList != null && articleProductList.Count > 0)
                        {
                            // Every article is enriched before any filtering, at a cost of up to
                            // three queries each. Its first non-deleted article image replaces
                            // ArticlePics, and its category and subcategory records are attached
                            // when they exist for this company.
                            foreach(var objArticleProduct in articleProductList)
                            {
                                if (!string.IsNullOrEmpty(objArticleProduct._id))
                                {
                                    // FileType is lower-cased before comparing, so a stored
                                    // "ArticleImage" also matches.
                                    var fileModel = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == objArticleProduct._id && m.FileType.ToLower() == "articleimage").FirstOrDefault();
                                    if (fileModel != null)
                                    {
                                        objArticleProduct.ArticlePics = fileModel.FilePath;
                                    }
                                }
                                if (!string.IsNullOrEmpty(objArticleProduct.CategoryID))
                                {
                                    var Categorydetail = _category.AsQueryable().Where(n => n.IsDeleted == false && n._id == objArticleProduct.CategoryID && n.UserCompanyID == userCompanyID && n.IsMobileAPP == true).Select(n => new CategoryDto { _id = n._id,UserCompanyID = n.UserCompanyID, Name = n.Name, CreatedBy = n.CreatedBy, UpdatedBy = n.UpdatedBy, ParentID = n.ParentID, CreatedDate = n.CreatedDate, UpdatedDate = n.UpdatedDate, IsDeleted = n.IsDeleted, IsDefault= n.IsDefault,IsMobileAPP = n.IsMobileAPP }).FirstOrDefault();
                                    if (Categorydetail != null)
                                    {
                                        objArticleProduct.Categorydetail = Categorydetail;
                                    }
                                }
                                if (!string.IsNullOrEmpty(objArticleProduct.SubCategoryID))
                                {
                                    var SubCategorydetail = _category.AsQueryable().Where(n => n.IsDeleted == false && n._id == objArticleProduct.SubCategoryID && n.UserCompanyID == userCompanyID && n.IsMobileAPP == true).Select(n => new CategoryDto { _id = n._id, UserCompanyID = n.UserCompanyID, Name = n.Name, CreatedBy = n.CreatedBy, UpdatedBy = n.UpdatedBy, ParentID = n.ParentID, CreatedDate = n.CreatedDate, UpdatedDate = n.UpdatedDate, IsDeleted = n.IsDeleted, IsDefault = n.IsDefault, IsMobileAPP = n.IsMobileAPP }).FirstOrDefault();
                                    if (SubCategorydetail != null)
                                    {
                                        objArticleProduct.SubCategoryDetail = SubCategorydetail;
                                    }
                                }
                            }
                            // Name search is a case-insensitive substring match. For example,
                            // searchString "Sho" becomes "sho" and matches ArticleName "Running
                            // Shoes". Articles with a null name are skipped.
                            if (!string.IsNullOrEmpty(searchString))
                            {
                                isSubcategoryWhileSearch = true;
                                searchString = searchString.ToLower();
                                var temparticleProductList = articleProductList.Where(m => m.ArticleName != null && m.ArticleName.ToLower().Contains(searchString)).ToList();
                                if (temparticleProductList.Count > 0 && temparticleProductList != null)
                                {
                                    articleList.AddRange(temparticleProductList);
                                }
                            }
                            // Each id adds the articles whose SubCategoryID contains it as text.
                            // Results of the search and of every id are added together, so
                            // supplying more filters widens the list rather than narrowing it.
                            if(SubCategoryIds != null && SubCategoryIds.Count > 0)
                            {
                                foreach(var subCategory in SubCategoryIds)
                                {
                                    isSubcategoryWhileSearch = true;
                                    var temparticleProductList = articleProductList.Where(x => x.SubCategoryID != null && x.SubCategoryID.Contains(subCategory)).ToList();
                                    if (temparticleProductList != null && temparticleProductList.Count > 0)
                                    {
                                        articleList.AddRange(temparticleProductList);
                                    }
                                }                               
                            }
                            // An article that matches both the search and a subcategory is added
                            // twice as the same instance, and Distinct drops the repeat. With no
                            // filter at all, the full enriched list is used.
                            if (isSubcategoryWhileSearch)
                            {
                                if(articleList != null && articleList.Count > 0)
                                {
                                    articleList = articleList.Distinct().ToList();
                                }
                            }
                            else
                            {
                                articleList = articleProductList;
                            }
                            // Matches keep the order in which they were added: search hits first,
                            // then the hits for each subcategory id in turn.
                            categoryDetail.ArticleProductList.AddRange(articleList);
                           
                        }
                       
                    }
                    // Returned even when no articles were found, so a known category with no
                    // wallet articles still yields its details and subcategories.
                    walletDetails = categoryDetail;
                }
            }
            catch (Exception e)
            {
                // A failure in any query discards the partly built view and returns an empty
                // model.
                walletDetails = new CategoryArticleProductModel();
            }
            return walletDetails;
        }
    }
}
