/*
 * Reads and edits article products held in MongoDB collections. One method builds a variation view
 * of a single article by loading the article, then its top-level category and subcategory, then
 * its attribute-value mappings, which it orders and numbers. Another blanks an article's SKU and
 * writes the whole document back. The App methods serve customer-wallet articles (IsCustomerWallet
 * true) of one company: all of them, by category, by search and category filter, or by id. Each
 * method catches any exception and returns a default value instead: false, an empty list or a new
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        /// <summary>
        /// Matches only a non-deleted, non-wallet article that has a Categorydetail and whose
        /// IsProduct equals the flag. Returns null when nothing matches, and an empty model if any
        /// step throws. The isshow flag is true only when the article belongs to the caller's
        /// company.
        /// </summary>
        public ProductVariationModel GetProductAllvariationList(string id, string userCompanyID, bool isProduct = false)
        {
            ProductVariationModel retval = new ProductVariationModel();

            try
            {
                retval = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.IsCustomerWallet == false && n.Categorydetail != null && n._id == id && n.IsProduct == isProduct).Select(n => new ProductVariationModel
                {
                    articleId = n._id,
                    ArticleName = n.ArticleName,
                    ArticleNumber = n.ArticleNumber,
                    ProductImage = n.ArticlePics,
                    CategoryID = n.CategoryID,
                    isshow = n.UserCompanyID == userCompanyID ? true : false,
                    SubCategoryID = n.SubCategoryID,
                    UserCompanyID = n.UserCompanyID
                }).FirstOrDefault();
                if (retval != null)
                {
                    if (!string.IsNullOrEmpty(retval.CategoryID))
                    {
                        // Only a top-level category is accepted (ParentID "0", null or empty, and
                        // not IsMobileAPP). If CategoryID points at a child category,
                        // Categorydetail stays null.
                        retval.Categorydetail = _category.AsQueryable().Where(c => c.IsDeleted == false && c._id == retval.CategoryID && c.IsMobileAPP == false && (c.ParentID == "0" || c.ParentID == null || c.ParentID == "")).Select(c => new CategoryDto
                        {
                            _id = c._id,
                            UserCompanyID = c.UserCompanyID,
                            Name = c.Name,
                            CreatedBy = c.CreatedBy,
                            UpdatedBy = c.UpdatedBy,
                            ParentID = c.ParentID,
                            CreatedDate = c.CreatedDate,
                            UpdatedDate = c.UpdatedDate,
                            IsDeleted = c.IsDeleted,
                            IsMobileAPP = c.IsMobileAPP
                        }).FirstOrDefault();

                        // Nested under the category check, so the subcategory is looked up only
                        // when CategoryID is also set.
                        if (!string.IsNullOrEmpty(retval.SubCategoryID))
                        {
                            retval.Subcategorydetail = _category.AsQueryable().Where(c => c.IsDeleted == false && c._id == retval.SubCategoryID && c.IsMobileAPP == false).Select(c => new CategoryDto
                            {
                                _id = c._id,
                                UserCompanyID = c.UserCompanyID,
                                Name = c.Name,
                                CreatedBy = c.CreatedBy,
                                UpdatedBy = c.UpdatedBy,
                                ParentID = c.ParentID,
                                CreatedDate = c.CreatedDate,
                                UpdatedDate = c.UpdatedDate,
                                IsDeleted = c.IsDeleted,
                                IsMobileAPP = c.IsMobileAPP
                            }).FirstOrDefault();
                        }
                    }
                    if (!string.IsNullOrEmpty(retval.articleId))
                    {
                        // Mappings from every company are loaded for the article, and isshow marks
                        // those owned by the caller. The sort on CreatedDate runs after the
                        // projection, which copies that field.
                        retval.attributeValueMappingList = _attributeValueMap.AsQueryable().Where(m => m.IsDeleted == false && m.ArticleID == retval.articleId).Select(m => new AttributeValueMappingDto
                        {
                            _id = m._id,
                            UserCompanyID = m.UserCompanyID,
                            ArticleID = m.ArticleID,
                            AttributeValue1 = m.AttributeValue1,
                            AttributeValue2 = m.AttributeValue2,
                            AttributeValue3 = m.AttributeValue3,
                            AttributeValue4 = m.AttributeValue4,
                            AttributeValue5 = m.AttributeValue5,
                            isshow = m.UserCompanyID == userCompanyID ? true : false,
                            SKU = m.SKU,
                            Qty = m.Qty,
                            Price = m.Price,
                            CreatedBy = m.CreatedBy,
                            UpdatedBy = m.UpdatedBy,
                            CreatedDate = m.CreatedDate,
                            UpdatedDate = m.UpdatedDate,
                            AttributeImagePath = m.AttributeImagePath,
                            TotalScans = m.TotalScans,
                            IsDeleted = m.IsDeleted,
                            IsPublished = m.IsPublished
                        }).OrderBy(x => x.CreatedDate).ToList();

                        // Counts every mapping loaded, whether or not it is published or owned by
                        // the caller.
                        retval.TotalCount = retval.attributeValueMappingList.Count();
                    }
                    if (retval.attributeValueMappingList != null && retval.attributeValueMappingList.Count > 0)
                    {
                        // Numbers the mappings in CreatedDate order starting at 1, so three
                        // mappings get Sr values 1, 2 and 3.
                        int sr = 1;
                        foreach (var p in retval.attributeValueMappingList)
                        {
                            p.Sr = sr;
                            sr++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure, the category and mapping data already gathered is discarded and
                // an empty model is returned.
                retval = new ProductVariationModel();
            }
            return retval;
        }
        /// <summary>
        /// Does not remove the document. It clears ArticleSKU on an article that is not deleted and
        /// belongs to the caller's company, then returns true. It returns false when no such
        /// article exists or the write throws.
        /// </summary>
        public bool DeleteArticleProductSKU(string Id, string userCompanyID)
        {
            bool r = false;
            try
            {
                var articleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == Id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (articleProductDetail != null && !string.IsNullOrEmpty(articleProductDetail._id))
                {

                    articleProductDetail.ArticleSKU = string.Empty;
                    // The company id, not a user id, is recorded as the updater, and the time is
                    // local time from DateTime.Now.
                    articleProductDetail.UpdatedBy = userCompanyID;
                    articleProductDetail.UpdatedDate = DateTime.Now;
                    // Replaces the full stored document by _id with the copy loaded above,
                    // including the changed fields.
                    _articleProduct.ReplaceOne(m => m._id == articleProductDetail._id, articleProductDetail);
                    r = true;
                }
            }
            catch (Exception ex)
            {
                r = false;

            }
            return r;
        }
        public List<ArticleProduct> AppGetAllArticleProduct(string userCompanyID)
        {
            List<ArticleProduct> retval = new List<ArticleProduct>();
            try
            {
                var filter = MongoDB.Driver.Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.IsCustomerWallet == true);
                // Sorting by CreatedDate happens in memory after every matching document has been
                // fetched.
                retval = _articleProduct.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                retval = new List<ArticleProduct>();

            }
            return retval;
        }
        public List<ArticleProduct> AppGetAllArticleProductByCategoryID(string categoryID, string userCompanyID)
        {
            List<ArticleProduct> retval = new List<ArticleProduct>();
            try
            {
                var filter = MongoDB.Driver.Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.IsCustomerWallet == true && m.UserCompanyID == userCompanyID && m.CategoryID == categoryID);
                retval = _articleProduct.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                retval = new List<ArticleProduct>();

            }
            return retval;
        }

        /// <summary>
        /// Loads every wallet article of the company, then sorts it by UpdatedDate. A byDate of
        /// "asc" in any case gives ascending order, and any other value or an empty one gives
        /// descending. Because LINQ OrderBy is stable, the earlier CreatedDate order breaks ties.
        /// The search and the category ids are joined as OR filters: an article is kept if its name
        /// contains the search text or its CategoryID contains any given id. With no search and no
        /// ids, all loaded articles are returned.
        /// </summary>
        public List<ArticleProduct> AppMyStuffSearchAndFilterList(List<string> categoryIds, string searchString, string byDate, string userCompanyID)
        {
            List<ArticleProduct> retval = new List<ArticleProduct>();
            try
            {
                // Records whether any filter was supplied, so that a filter matching nothing
                // yields an empty list rather than the full set.
                bool isAdded = false;
                var filter= MongoDB.Driver.Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.IsCustomerWallet == true && m.UserCompanyID == userCompanyID);
                var data = _articleProduct.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                if (data != null && data.Count>0)
                {
                    if (!string.IsNullOrEmpty(byDate))
                    {
                        if (byDate.ToLower()=="asc")
                        {
                            data = data.OrderBy(x => x.UpdatedDate).ToList();

                        }else
                        {
                            data = data.OrderByDescending(x => x.UpdatedDate).ToList();
                        }
                    }else
                    {
                        data = data.OrderByDescending(x => x.UpdatedDate).ToList();
                    }

                    if (!string.IsNullOrEmpty(searchString))
                    {
                        isAdded = true;
                        searchString = searchString.ToLower();
                        // Matching ignores case because both the name and the search text are
                        // lowered. Articles with a null name never match.
                        List<ArticleProduct> tretval = data.Where(m => m.ArticleName != null && m.ArticleName.ToLower().Contains(searchString)).ToList();
                        if(tretval.Count>0 && tretval!=null)
                        {
                            retval.AddRange(tretval);
                        }
                    }
                    if (categoryIds != null && categoryIds.Count > 0)
                    {
                        foreach (var item in categoryIds)
                        {
                            isAdded = true;
                            // String.Contains tests for a substring, so an id of "1" also matches
                            // a CategoryID of "11".
                            List<ArticleProduct> tretval = data.Where(m => m.CategoryID != null && m.CategoryID.Contains(item)).ToList();
                            if (tretval.Count > 0 && tretval != null)
                            {
                                retval.AddRange(tretval);
                            }
                        }

                    }
                    // Results come grouped as name matches first, then category matches in the
                    // order of categoryIds, each group in the date order chosen above.
                    if (isAdded)
                    {
                        if (retval != null && retval.Count > 0)
                        {
                            // One article can be added by both the search and several ids. For
                            // example, "Desk Lamp" in category c1, with search "lamp" and ids
                            // [c1], is added twice. Distinct drops the repeats and keeps the first
                            // position.
                            retval = retval.Distinct().ToList();
                        }
                    }else
                    {
                        retval.AddRange(data);
                    }
                }
            }
            catch (Exception ex)
            {
                retval = new List<ArticleProduct>();

            }
            return retval;
        }

        public ArticleProduct AppGetArticleProductByID(string id, string userCompanyID)
        {
            ArticleProduct retval = new ArticleProduct();
            try
            {
                // Returns null when no wallet article with this id belongs to the company. A new
                // empty ArticleProduct is returned only when the query throws.
                retval = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet==true && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                retval = new ArticleProduct();
            }
            return retval;
        }
    }

}
