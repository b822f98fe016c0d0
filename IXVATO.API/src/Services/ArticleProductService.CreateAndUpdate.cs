/*
 * Creates and updates article/product records in a MongoDB collection, each scoped to a user
 * company. CreateArticleProduct builds a new record from a DTO. It looks up the referenced
 * company, category, subcategory, currency, label and article type documents and embeds copies of
 * them beside the raw IDs. When no category or subcategory ID is given, it finds or creates
 * default "UnCategorised" and "UnSubCategorised" categories. Each update method first loads a
 * record that is not deleted, not a customer wallet, and matches both the ID and the company; it
 * then changes one group of fields and replaces the whole stored document. Every method catches
 * all exceptions and returns an empty ArticleProduct, and updates return the same empty object
 * when no record matches.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;
using MongoDB.Driver.Core.Bindings;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        #region Mobile
        /// <summary>
        /// Builds and inserts a new article from the DTO and returns the inserted entity, or an
        /// empty one on failure. Lookups run before the insert, so the embedded detail objects are
        /// resolved at creation time.
        /// </summary>
        public ArticleProduct CreateArticleProduct(ArticleProductDto objArticleProduct)
        {
            // Starts empty so that any lookup that finds nothing just leaves its detail property
            // unset instead of failing.
            var articleDetail = new ArticleProduct();
            try
            {
                // Company lookup runs only for a non-empty ID; a missing or deleted company leaves
                // UserDetail unset, but UserCompanyID is still copied from the DTO further down.
                if (!string.IsNullOrEmpty(objArticleProduct.UserCompanyID))
                {
                    var usercompanydetail = _userCompany.Find(m => m._id == objArticleProduct.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (usercompanydetail != null)
                    {
                        articleDetail.UserDetail = usercompanydetail;
                    }
                }

                if (!string.IsNullOrEmpty(objArticleProduct.CategoryID))
                {
                    // The chosen category must belong to the same company, be non-deleted and not
                    // be flagged IsMobileAPP. If it is not found, CategoryID stays null, and with
                    // no SubCategoryID the default-subcategory search below then runs with a null
                    // parent.
                    var categorydetail = _category.Find(x => x._id == objArticleProduct.CategoryID && x.UserCompanyID == objArticleProduct.UserCompanyID && x.IsMobileAPP == false && x.IsDeleted == false).FirstOrDefault();
                    if (categorydetail != null)
                    {
                        articleDetail.CategoryID = categorydetail._id;
                        articleDetail.Categorydetail = categorydetail;
                    }
                }
                else
                {
                    // With no category given, the company's default root category is used:
                    // IsDefault true and ParentID "0", which marks a top-level category.
                    var categorydetail = _category.Find(x => x.IsDeleted == false && x.UserCompanyID == objArticleProduct.UserCompanyID && x.IsDefault == true && x.ParentID == "0" && x.IsMobileAPP == false).FirstOrDefault();
                    if (categorydetail == null)
                    {
                        // No default root exists yet for this company, so one is created. Later
                        // calls for the same company then find it through the query above instead
                        // of creating another.
                        var objCategory = new Category();
                        objCategory.UserCompanyID = objArticleProduct.UserCompanyID;
                        objCategory.Name = "UnCategorised";
                        objCategory.CreatedBy = objArticleProduct.UserCompanyID;
                        objCategory.UpdatedBy = objArticleProduct.UserCompanyID;
                        objCategory.ParentID = "0";
                        objCategory.CreatedDate = DateTime.Now;
                        objCategory.UpdatedDate = DateTime.Now;
                        objCategory.IsDeleted = false;
                        objCategory.IsDefault = true;
                        objCategory.IsMobileAPP = false;
                        // The check below relies on InsertOne having filled in objCategory._id; if
                        // it is still empty, no default subcategory is created here.
                        _category.InsertOne(objCategory);

                        if (!string.IsNullOrEmpty(objCategory._id))
                        {
                            // Creates the paired default subcategory under the new root. The
                            // default-subcategory search further down then finds it by ParentID
                            // and does not insert a second one.
                            var objCategorynew = new Category();
                            objCategorynew.UserCompanyID = objArticleProduct.UserCompanyID;
                            objCategorynew.Name = "UnSubCategorised";
                            objCategorynew.CreatedBy = objArticleProduct.UserCompanyID;
                            objCategorynew.UpdatedBy = objArticleProduct.UserCompanyID;
                            objCategorynew.ParentID = objCategory._id;
                            objCategorynew.CreatedDate = DateTime.Now;
                            objCategorynew.UpdatedDate = DateTime.Now;
                            objCategorynew.IsDeleted = false;
                            objCategorynew.IsDefault = true;
                            objCategorynew.IsMobileAPP = false;
                            _category.InsertOne(objCategorynew);
                        }
                        // The article points at the newly inserted root. Its ID is whatever
                        // InsertOne assigned, so it is null if none was assigned.
                        articleDetail.CategoryID = objCategory._id;
                        articleDetail.Categorydetail = objCategory;
                    }
                    else
                    {
                        articleDetail.CategoryID = categorydetail._id;
                        articleDetail.Categorydetail = categorydetail;
                    }
                }

                if (!string.IsNullOrEmpty(objArticleProduct.SubCategoryID))
                {
                    // An explicit subcategory only needs to belong to the company; nothing checks
                    // that its ParentID equals the chosen CategoryID.
                    var subcategorydetail = _category.Find(x => x._id == objArticleProduct.SubCategoryID && x.UserCompanyID == objArticleProduct.UserCompanyID && x.IsDeleted == false && x.IsMobileAPP == false).FirstOrDefault();
                    if (subcategorydetail != null)
                    {
                        articleDetail.SubCategoryID = subcategorydetail._id;
                        articleDetail.SubCategoryDetail = subcategorydetail;
                    }
                }
                else
                {
                    // With no subcategory given, the default subcategory under the article's
                    // resolved category is used. For example, a DTO with CategoryID C and no
                    // SubCategoryID picks the IsDefault child of C if one exists; otherwise the
                    // branch below inserts "UnSubCategorised" with ParentID C.
                    var subcategorydetail = _category.Find(x => x.IsDefault == true && x.ParentID == articleDetail.CategoryID && x.UserCompanyID == objArticleProduct.UserCompanyID && x.IsDeleted == false && x.IsMobileAPP == false).FirstOrDefault();
                    if (subcategorydetail != null)
                    {
                        articleDetail.SubCategoryID = subcategorydetail._id;
                        articleDetail.SubCategoryDetail = subcategorydetail;
                    }
                    else
                    {
                        // Created lazily when the category has no default child, for example a
                        // user-made category chosen without a subcategory.
                        var objCategorynew = new Category();
                        objCategorynew.UserCompanyID = objArticleProduct.UserCompanyID;
                        objCategorynew.Name = "UnSubCategorised";
                        objCategorynew.CreatedBy = objArticleProduct.UserCompanyID;
                        objCategorynew.UpdatedBy = objArticleProduct.UserCompanyID;
                        objCategorynew.ParentID = articleDetail.CategoryID;
                        objCategorynew.CreatedDate = DateTime.Now;
                        objCategorynew.UpdatedDate = DateTime.Now;
                        objCategorynew.IsDeleted = false;
                        objCategorynew.IsDefault = true;
                        objCategorynew.IsMobileAPP = false;
                        _category.InsertOne(objCategorynew);
                        articleDetail.SubCategoryID = objCategorynew._id;
                        articleDetail.SubCategoryDetail = objCategorynew;
                    }
                }

                if (!string.IsNullOrEmpty(objArticleProduct.CurrencyID))
                {
                    // Currency and article type (below) are both read from the generic listing
                    // collection by ID alone. Unlike UpdateArticleProductPrice, this lookup does
                    // not filter on the listing's Category.
                    var currencydetail = _genericListing.Find(x => x._id == objArticleProduct.CurrencyID && x.IsDeleted == false).FirstOrDefault();
                    if (currencydetail != null)
                    {
                        articleDetail.CurrencyDetail = currencydetail;
                    }
                }

                if (!string.IsNullOrEmpty(objArticleProduct.LabelID))
                {
                    // This label lookup filters only by ID and deletion, whereas
                    // UpdateArticleProductLabel also requires the label to belong to the company.
                    var labeldetail = _label.Find(x => x._id == objArticleProduct.LabelID && x.IsDeleted == false).FirstOrDefault();
                    if (labeldetail != null)
                    {
                        articleDetail.LabelDetail = labeldetail;
                    }
                }

                if (!string.IsNullOrEmpty(objArticleProduct.ArticleTypeID))
                {
                    var articletypedetail = _genericListing.Find(x => x._id == objArticleProduct.ArticleTypeID && x.IsDeleted == false).FirstOrDefault();
                    if (articletypedetail != null)
                    {
                        articleDetail.ArticleType = articletypedetail;
                    }
                }

                // The raw IDs below are copied straight from the DTO even when their lookups found
                // nothing. CurrencyID, LabelID or ArticleTypeID can therefore be set while the
                // matching detail object is left unset.
                articleDetail.UserCompanyID = objArticleProduct.UserCompanyID;
                articleDetail.ArticleNumber = objArticleProduct.ArticleNumber;
                articleDetail.IsNameAndCatDisplay = objArticleProduct.IsNameAndCatDisplay;
                articleDetail.ArticleName = objArticleProduct.ArticleName;
                articleDetail.IsCertificateDisplay = objArticleProduct.IsCertificateDisplay;
                articleDetail.IsPriceDisplay = objArticleProduct.IsPriceDisplay;
                articleDetail.CurrencyID = objArticleProduct.CurrencyID;
                articleDetail.RegularPrice = objArticleProduct.RegularPrice;
                articleDetail.SellPrice = objArticleProduct.SellPrice;
                articleDetail.IsLabelDisplay = objArticleProduct.IsLabelDisplay;
                articleDetail.LabelID = objArticleProduct.LabelID;
                articleDetail.IsSKUDisplay = objArticleProduct.IsSKUDisplay;
                articleDetail.IsSizeTabelDisplay = objArticleProduct.IsSizeTabelDisplay;
                articleDetail.SizeTabel = objArticleProduct.SizeTabel;
                articleDetail.IsArticleDescriptionDisplay = objArticleProduct.IsArticleDescriptionDisplay;
                articleDetail.IsArticleTypeDisplay = objArticleProduct.IsArticleTypeDisplay;
                articleDetail.IsArticleImageDisplay = objArticleProduct.IsArticleImageDisplay;
                articleDetail.IsArticleDocumentDisplay = objArticleProduct.IsArticleDocumentDisplay;
                articleDetail.IsArticleVideoDisplay = objArticleProduct.IsArticleVideoDisplay;
                articleDetail.IsArticleWebLinkDisplay = objArticleProduct.IsArticleWebLinkDisplay;
                articleDetail.IsTravelDistanceEnable = objArticleProduct.IsTravelDistanceEnable;
                articleDetail.IsArticleDistanceDisplay = objArticleProduct.IsArticleDistanceDisplay;
                articleDetail.IsEnableMadeIndisplay = objArticleProduct.IsEnableMadeIndisplay;
                articleDetail.ArticleSKU = objArticleProduct.ArticleSKU;
                articleDetail.ArticleTypeID = objArticleProduct.ArticleTypeID;
                articleDetail.ArticlePics = objArticleProduct.ArticlePics;
                articleDetail.IsArticleChatDisplay = objArticleProduct.IsArticleChatDisplay;
                articleDetail.IsRelatedProductDisplay = objArticleProduct.IsRelatedProductDisplay;
                articleDetail.IsShortDescriptionDisplay = objArticleProduct.IsShortDescriptionDisplay;
                articleDetail.ShortDescription = objArticleProduct.ShortDescription;
                articleDetail.IsProduct = objArticleProduct.IsProduct;
                // The company ID doubles as the creator and updater, and both timestamps use local
                // server time.
                articleDetail.CreatedBy = objArticleProduct.UserCompanyID;
                articleDetail.CreatedDate = DateTime.Now;
                articleDetail.UpdatedBy = objArticleProduct.UserCompanyID;
                articleDetail.UpdatedDate = DateTime.Now;
                articleDetail.IsDeleted = false;
                // The insert comes last, so a failure in any earlier lookup stops the article from
                // being stored. Default categories inserted before the failure remain in the
                // database.
                _articleProduct.InsertOne(articleDetail);
            }
            catch (Exception ex)
            {
                // The exception is discarded and a fresh empty entity is returned, so callers can
                // detect failure only by checking fields such as _id.
                articleDetail = new ArticleProduct();
            }
            return articleDetail;
        }

        /// <summary>
        /// Replaces a stored article with the caller's full entity. Only the creation audit fields
        /// are taken from the stored copy; all other fields, including embedded detail objects and
        /// IsCustomerWallet, are saved as the caller sent them.
        /// </summary>
        public ArticleProduct UpdateArticleProduct(ArticleProduct objArticleProduct)
        {
            var articledetail = new ArticleProduct();
            try
            {
                // The stored record must match both _id and UserCompanyID, and must not be deleted
                // or a customer wallet. A caller therefore cannot overwrite another company's
                // article or a wallet entry, and gets an empty entity back instead.
                var objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();
                if (objAttr != null)
                {
                    var usercompanydetail = _userCompany.Find(m => m._id == objAttr.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (usercompanydetail != null)
                    {
                        objAttr.UserDetail = usercompanydetail;
                    }

                    // CreatedBy and CreatedDate are restored from the stored record so a full
                    // replace cannot rewrite who created the article or when; UpdatedBy and
                    // UpdatedDate are refreshed.
                    objArticleProduct.UpdatedBy = objArticleProduct.UserCompanyID;
                    objArticleProduct.UpdatedDate = DateTime.Now;
                    objArticleProduct.CreatedBy = objAttr.CreatedBy;
                    objArticleProduct.CreatedDate = objAttr.CreatedDate;
                    objArticleProduct.IsDeleted = false;
                    // The filter uses the stored _id, which equals the incoming one because the
                    // query above matched on it.
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objArticleProduct);
                    articledetail = objArticleProduct;
                }
            }
            catch (Exception ex)
            {
                // Same as not found: the caller receives an empty entity with no error detail.
                articledetail = new ArticleProduct();
            }
            return articledetail;

        }

        /// <summary>
        /// Reassigns an article's category and subcategory, along with its name and the flag for
        /// displaying name and category. It applies the same defaulting rules as
        /// CreateArticleProduct, but to the loaded record.
        /// </summary>
        public ArticleProduct UpdateArticleProductCategory(ArticleProductDto objArticleProduct)
        {
            var articledetail = new ArticleProduct();
            try
            {
                var objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();
                if (objAttr != null)
                {
                    if (!string.IsNullOrEmpty(objArticleProduct.CategoryID))
                    {
                        // If the given category is not found, objAttr keeps its previously stored
                        // category and the subcategory step below works from that.
                        var categorydetail = _category.Find(m => m._id == objArticleProduct.CategoryID && m.UserCompanyID == objArticleProduct.UserCompanyID && m.IsDeleted == false && m.IsMobileAPP == false).FirstOrDefault();
                        if (categorydetail != null)
                        {
                            objAttr.CategoryID = categorydetail._id;
                            objAttr.Categorydetail = categorydetail;
                        }
                    }
                    else
                    {
                        // Same default-root lookup and lazy creation as in CreateArticleProduct,
                        // keyed on IsDefault and ParentID "0" for the company.
                        var categorydetail = _category.Find(x => x.IsDeleted == false && x.UserCompanyID == objArticleProduct.UserCompanyID && x.IsDefault == true && x.ParentID == "0" && x.IsMobileAPP == false).FirstOrDefault();
                        if (categorydetail == null)
                        {
                            var objCategory = new Category();
                            objCategory.UserCompanyID = objArticleProduct.UserCompanyID;
                            objCategory.Name = "UnCategorised";
                            objCategory.CreatedBy = objArticleProduct.UserCompanyID;
                            objCategory.UpdatedBy = objArticleProduct.UserCompanyID;
                            objCategory.ParentID = "0";
                            objCategory.CreatedDate = DateTime.Now;
                            objCategory.UpdatedDate = DateTime.Now;
                            objCategory.IsDeleted = false;
                            objCategory.IsDefault = true;
                            objCategory.IsMobileAPP = false;
                            _category.InsertOne(objCategory);

                            // The default subcategory is created only when InsertOne has produced
                            // an ID for the new root.
                            if (!string.IsNullOrEmpty(objCategory._id))
                            {
                                var objCategorynew = new Category();
                                objCategorynew.UserCompanyID = objArticleProduct.UserCompanyID;
                                objCategorynew.Name = "UnSubCategorised";
                                objCategorynew.CreatedBy = objArticleProduct.UserCompanyID;
                                objCategorynew.UpdatedBy = objArticleProduct.UserCompanyID;
                                objCategorynew.ParentID = objCategory._id;
                                objCategorynew.CreatedDate = DateTime.Now;
                                objCategorynew.UpdatedDate = DateTime.Now;
                                objCategorynew.IsDeleted = false;
                                objCategorynew.IsDefault = true;
                                objCategorynew.IsMobileAPP = false;
                                _category.InsertOne(objCategorynew);
                            }
                            objAttr.CategoryID = objCategory._id;
                            objAttr.Categorydetail = objCategory;
                        }
                        else
                        {
                            objAttr.CategoryID = categorydetail._id;
                            objAttr.Categorydetail = categorydetail;
                        }
                    }

                    if (!string.IsNullOrEmpty(objArticleProduct.SubCategoryID))
                    {
                        // An explicit subcategory that is not found leaves the stored
                        // SubCategoryID unchanged, even if the category was just changed.
                        var subcategorydetail = _category.Find(x => x._id == objArticleProduct.SubCategoryID && x.UserCompanyID == objArticleProduct.UserCompanyID && x.IsDeleted == false && x.IsMobileAPP == false).FirstOrDefault();
                        if (subcategorydetail != null)
                        {
                            objAttr.SubCategoryID = subcategorydetail._id;
                            objAttr.SubCategoryDetail = subcategorydetail;
                        }
                    }
                    else
                    {
                        // Searches under objAttr.CategoryID, which is the new category if it
                        // resolved, or the old stored one otherwise. For example, moving to
                        // category C without a subcategory picks C's default child, or creates one
                        // below.
                        var subcategorydetail = _category.Find(x => x.IsDefault == true && x.UserCompanyID == objArticleProduct.UserCompanyID && x.ParentID == objAttr.CategoryID && x.IsDeleted == false && x.IsMobileAPP == false).FirstOrDefault();
                        if (subcategorydetail != null)
                        {
                            objAttr.SubCategoryID = subcategorydetail._id;
                            objAttr.SubCategoryDetail = subcategorydetail;
                        }
                        else
                        {                         
                            var objCategorynew = new Category();
                            objCategorynew.UserCompanyID = objArticleProduct.UserCompanyID;
                            objCategorynew.Name = "UnSubCategorised";
                            objCategorynew.CreatedBy = objArticleProduct.UserCompanyID;
                            objCategorynew.UpdatedBy = objArticleProduct.UserCompanyID;
                            objCategorynew.ParentID = objAttr.CategoryID;
                            objCategorynew.CreatedDate = DateTime.Now;
                            objCategorynew.UpdatedDate = DateTime.Now;
                            objCategorynew.IsDeleted = false;
                            objCategorynew.IsDefault = true;
                            objCategorynew.IsMobileAPP = false;
                            _category.InsertOne(objCategorynew);
                            objAttr.SubCategoryID = objCategorynew._id;
                            objAttr.SubCategoryDetail = objCategorynew;
                        }
                    }

                    // Only these fields and the category fields above change; all other stored
                    // fields are written back unchanged by the full replace.
                    objAttr.ArticleName = objArticleProduct.ArticleName;
                    objAttr.IsNameAndCatDisplay = objArticleProduct.IsNameAndCatDisplay;
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;
                    // ReplaceOne writes the whole loaded document, so a concurrent change to
                    // another field between the Find and this call would be overwritten.
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    articledetail = objAttr;
                }
            }
            catch (Exception ex)
            {
                // Any default categories inserted before the exception stay in the category
                // collection.
                articledetail = new ArticleProduct();
            }
            return articledetail;

        }

        /// <summary>
        /// Updates price fields and the currency reference on an existing article and returns the
        /// saved entity.
        /// </summary>
        public ArticleProduct UpdateArticleProductPrice(ArticleProductDto objArticleProduct)
        {
            var articledetail = new ArticleProduct();
            try
            {
                var objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();
                if (objAttr != null)
                {
                    if (!string.IsNullOrEmpty(objArticleProduct.CurrencyID))
                    {
                        // Only a generic listing whose Category is "Currency" is accepted, so an
                        // article-type ID passed as CurrencyID is treated as unknown.
                        var currencydetail = _genericListing.Find(m => m._id == objArticleProduct.CurrencyID && m.IsDeleted == false && m.Category == "Currency").FirstOrDefault();
                        if (currencydetail != null)
                        {
                            objAttr.CurrencyID = currencydetail._id;
                            objAttr.CurrencyDetail = currencydetail;
                        }
                        else
                        {
                            // An unknown currency clears the reference: CurrencyID becomes null
                            // and CurrencyDetail becomes an empty object rather than null, the
                            // same result as sending no currency.
                            objAttr.CurrencyID = null;
                            objAttr.CurrencyDetail = new GenericListing();
                        }
                    }
                    else
                    {
                        objAttr.CurrencyID = null;
                        objAttr.CurrencyDetail = new GenericListing();
                    }

                    // Prices are copied as given, with no check that SellPrice relates in any way
                    // to RegularPrice.
                    objAttr.SellPrice = objArticleProduct.SellPrice;
                    objAttr.RegularPrice = objArticleProduct.RegularPrice;
                    objAttr.IsPriceDisplay = objArticleProduct.IsPriceDisplay;
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    articledetail = objAttr;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed and an empty entity is returned, exactly as when the
                // article is not found.
                articledetail = new ArticleProduct();
            }
            return articledetail;

        }

        /// <summary>
        /// Sets or clears an article's label and its display flag, then saves the whole record.
        /// </summary>
        public ArticleProduct UpdateArticleProductLabel(ArticleProductDto objArticleProduct)
        {
            var articledetail = new ArticleProduct();
            try
            {
                var objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();
                if (objAttr != null)
                {
                    if (!string.IsNullOrEmpty(objArticleProduct.LabelID))
                    {
                        // Unlike the create path, the label must also belong to the article's
                        // company, so another company's label is rejected.
                        var labeldetail = _label.Find(m => m._id == objArticleProduct.LabelID && m.IsDeleted == false && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();
                        if (labeldetail != null)
                        {
                            objAttr.LabelID = labeldetail._id;
                            objAttr.LabelDetail = labeldetail;
                        }
                        else
                        {
                            // A rejected or unknown label clears LabelID to null and sets
                            // LabelDetail to an empty Label instead of null, matching the empty-ID
                            // branch.
                            objAttr.LabelID = null;
                            objAttr.LabelDetail = new Label();
                        }
                    }
                    else
                    {
                        objAttr.LabelID = null;
                        objAttr.LabelDetail = new Label();
                    }
                    // The display flag is applied even when the label was cleared, so
                    // IsLabelDisplay can be true with no label set.
                    objAttr.IsLabelDisplay = objArticleProduct.IsLabelDisplay;
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    articledetail = objAttr;
                }
            }
            catch (Exception ex)
            {
                articledetail = new ArticleProduct();
            }
            return articledetail;

        }

        /// <summary>
        /// Updates the SKU text and its display flag. It also refreshes the embedded company
        /// details from the current company document before saving.
        /// </summary>
        public ArticleProduct UpdateArticleProductSKU(ArticleProductDto objArticleProduct)
        {
            var articledetail = new ArticleProduct();
            try
            {
                var objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();
                if (objAttr != null)
                {
                    // If the company is missing or deleted, the previously embedded UserDetail is
                    // kept as stored.
                    var usercompanydetail = _userCompany.Find(m => m._id == objAttr.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (usercompanydetail != null)
                    {
                        objAttr.UserDetail = usercompanydetail;
                    }
                    objAttr.ArticleSKU = objArticleProduct.ArticleSKU;
                    objAttr.IsSKUDisplay = objArticleProduct.IsSKUDisplay;
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;
                    // Whole-document replace keyed by the stored _id; every other field is written
                    // back as loaded.
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    articledetail = objAttr;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed and an empty entity is returned.
                articledetail = new ArticleProduct();
            }
            return articledetail;
        }
        #endregion
    }
}
