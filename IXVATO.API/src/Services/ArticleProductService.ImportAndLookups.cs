/*
 * Imports article rows into the MongoDB article collection and serves article lookups, copies and
 * number checks for the ArticleProductService partial class. The import walks the rows in order
 * and skips any row whose article number already exists for the company. For every other row it
 * resolves the category, sub-category, currency, label and article type by case-insensitive name,
 * inserting each missing one, then inserts the article with its display flags switched on. The
 * lookup methods leave out deleted records and, depending on the method, customer-wallet entries
 * and other companies' records. GenerateProductFromArticleByID clones an article into a product
 * together with its attributes, their values and value mappings, re-pointing each copy to the new
 * ids. Every method catches all exceptions and returns an empty object, list or flag instead of
 * throwing.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        /// <summary>
        /// Processes rows one at a time with a synchronous find and insert per lookup, so each row
        /// sees the categories, labels, listings and articles inserted by earlier rows. Two rows in
        /// the same list with the same article number, such as "A1" and "a1", give one insert and
        /// one skip. Returns the row count, the inserted count, the skip count and one error entry
        /// per duplicate.
        /// </summary>
        public ImpoerResponseModel ImportArticleDetail(List<ArticleExcelDtoModel> articleExcelDtoModel)
        {
            ImpoerResponseModel objResponseModel = new ImpoerResponseModel();
            List<ImportErrorMessage> errormodel = new List<ImportErrorMessage>();
            // total doubles as the 1-based row number of the current row; inserted and skip count
            // the two outcomes.
            int total = 0;
            int inserted = 0;
            int skip = 0;
            try
            {
                foreach (var item in articleExcelDtoModel)
                {
                    total++;
                    // The duplicate check is case-insensitive and limited to the row's company,
                    // ignoring deleted and customer-wallet articles; products (IsProduct true)
                    // count as duplicates here, unlike in CheckArticleNumber.
                    var objArticlecheck = _articleProduct.Find(m => m.ArticleNumber != null && m.ArticleNumber.ToLower() == item.Article_Number.ToLower() && m.UserCompanyID == item.UserID && m.IsDeleted == false && m.IsCustomerWallet == false).FirstOrDefault();
                    if (objArticlecheck == null)
                    {
                        ArticleProduct objArticle = new ArticleProduct();
                        // The company document is embedded as UserDetail only when it exists and
                        // is not deleted; otherwise the article is still inserted, with
                        // UserCompanyID set from the row.
                        if (!string.IsNullOrEmpty(item.UserID))
                        {
                            var objUserDetail = _userCompany.Find(m => m._id == item.UserID && m.IsDeleted == false).FirstOrDefault();
                            if (objUserDetail != null)
                            {
                                objArticle.UserDetail = objUserDetail;
                            }
                        }
                        objArticle.ArticleNumber = item.Article_Number;
                        objArticle.ArticleName = item.Article_Name;
                        objArticle.UserCompanyID = item.UserID;
                        // Imported rows start as visible articles, not as products or wallet
                        // entries.
                        objArticle.IsNameAndCatDisplay = true;
                        objArticle.IsProduct = false;
                        objArticle.IsCustomerWallet = false;

                        #region Category
                        if (item.Category_Name != null)
                        {
                            // The match does not filter on ParentID, so any non-deleted category
                            // document of the company with that name qualifies, whatever its
                            // parent.
                            var objCategory = _category.Find(m => m.Name != null && m.Name.ToLower() == item.Category_Name.ToLower() && m.UserCompanyID == item.UserID && m.IsDeleted == false).FirstOrDefault();
                            if (objCategory == null)
                            {
                                Category objCategoryadd = new Category();
                                objCategoryadd.UserCompanyID = item.UserID;
                                objCategoryadd.Name = item.Category_Name;
                                objCategoryadd.CreatedBy = item.UserID;
                                objCategoryadd.UpdatedBy = item.UserID;
                                objCategoryadd.CreatedDate = DateTime.Now;
                                objCategoryadd.UpdatedDate = DateTime.Now;
                                objCategoryadd.IsDeleted = false;
                                objCategoryadd.IsMobileAPP = false;
                                // The new category's _id, read right after InsertOne, links the
                                // article, and the same object is embedded as Categorydetail.
                                _category.InsertOne(objCategoryadd);

                                objArticle.CategoryID = objCategoryadd._id;
                                objArticle.Categorydetail = objCategoryadd;
                            }
                            else
                            {
                                objArticle.CategoryID = objCategory._id;
                                objArticle.Categorydetail = objCategory;
                            }
                        }
                        #endregion

                        #region Sub-Category
                        // Sub-categories are resolved only when a category was set above; a row
                        // with a sub-category name but no category name leaves both empty.
                        if (item.Sub_Category_Name != null && objArticle.CategoryID != null)
                        {
                            // Matching is by name under the resolved parent, with no company
                            // filter; the parent itself was found or created for the row's
                            // company.
                            var objSubCategory = _category.Find(m => m.Name != null && m.Name.ToLower() == item.Sub_Category_Name.ToLower() && m.ParentID == objArticle.CategoryID && m.IsDeleted == false).FirstOrDefault();
                            if (objSubCategory == null)
                            {
                                Category objSubCategoryadd = new Category();
                                objSubCategoryadd.ParentID = objArticle.CategoryID;
                                objSubCategoryadd.Name = item.Sub_Category_Name;
                                objSubCategoryadd.UserCompanyID = item.UserID;
                                objSubCategoryadd.CreatedBy = item.UserID;
                                objSubCategoryadd.UpdatedBy = item.UserID;
                                objSubCategoryadd.CreatedDate = DateTime.Now;
                                objSubCategoryadd.UpdatedDate = DateTime.Now;
                                objSubCategoryadd.IsDeleted = false;
                                objSubCategoryadd.IsMobileAPP = false;
                                _category.InsertOne(objSubCategoryadd);

                                objArticle.SubCategoryID = objSubCategoryadd._id;
                                objArticle.SubCategoryDetail = objSubCategoryadd;
                            }
                            else
                            {
                                objArticle.SubCategoryID = objSubCategory._id;
                                objArticle.SubCategoryDetail = objSubCategory;
                            }
                        }
                        #endregion

                        objArticle.IsPriceDisplay = true;
                        #region Currency-Listing
                        if (item.Currency_Name != null)
                        {
                            // Currencies sit in the generic listing under Category "Currency" and
                            // are matched by name with no company filter, so a currency created by
                            // one company's import is reused by every other company.
                            var objCurrencyListing = _genericListing.Find(m => m.Category != null && m.Name != null && m.Name.ToLower() == item.Currency_Name.ToLower() && m.IsDeleted == false && m.Category == "Currency").FirstOrDefault();
                            if (objCurrencyListing == null)
                            {
                                GenericListing objCurrencyListingadd = new GenericListing();
                                objCurrencyListingadd.Category = "Currency";
                                objCurrencyListingadd.Name = item.Currency_Name;
                                // A created currency gets an empty OtherName, which
                                // GetAllArticleProductBycatrgory returns as CurrencySymbol, so
                                // such articles show no symbol there.
                                objCurrencyListingadd.OtherName = "";
                                objCurrencyListingadd.Description = "";
                                objCurrencyListingadd.ParentID = "";
                                objCurrencyListingadd.CreatedBy = item.UserID;
                                objCurrencyListingadd.UpdatedBy = item.UserID;
                                objCurrencyListingadd.CreatedDate = DateTime.Now;
                                objCurrencyListingadd.UpdatedDate = DateTime.Now;
                                objCurrencyListingadd.IsDeleted = false;
                                _genericListing.InsertOne(objCurrencyListingadd);

                                objArticle.CurrencyID = objCurrencyListingadd._id;
                                objArticle.CurrencyDetail = objCurrencyListingadd;
                            }
                            else
                            {
                                objArticle.CurrencyID = objCurrencyListing._id;
                                objArticle.CurrencyDetail = objCurrencyListing;
                            }
                        }
                        #endregion
                        objArticle.RegularPrice = item.Regular_Price;
                        objArticle.SellPrice = item.Sell_Price;


                        objArticle.IsLabelDisplay = true;

                        #region Label
                        if (item.Label_Name != null)
                        {
                            // Labels are matched by case-insensitive name within the row's
                            // company.
                            var objLabel = _label.Find(m => m.Name.ToLower() == item.Label_Name.ToLower() && m.UserCompanyID == item.UserID && m.IsDeleted == false).FirstOrDefault();
                            if (objLabel == null)
                            {
                                Label objLabeladd = new Label();
                                objLabeladd.UserCompanyID = item.UserID;
                                objLabeladd.Name = item.Label_Name;
                                objLabeladd.LogoPath = "";
                                objLabeladd.Description = "";
                                objLabeladd.CreatedBy = item.UserID;
                                objLabeladd.UpdatedBy = item.UserID;
                                objLabeladd.CreatedDate = DateTime.Now;
                                objLabeladd.UpdatedDate = DateTime.Now;
                                objLabeladd.IsDeleted = false;
                                _label.InsertOne(objLabeladd);

                                objArticle.LabelID = objLabeladd._id;
                                objArticle.LabelDetail = objLabeladd;
                            }
                            else
                            {
                                objArticle.LabelID = objLabel._id;
                                objArticle.LabelDetail = objLabel;
                            }
                        }
                        #endregion

                        objArticle.IsSKUDisplay = true;
                        objArticle.IsSizeTabelDisplay = true;
                        // Size table and SKU are copied straight from the row; neither is looked
                        // up.
                        objArticle.SizeTabel = item.Size_Tabel;


                        objArticle.IsArticleDescriptionDisplay = true;
                        objArticle.IsArticleTypeDisplay = true;
                        objArticle.IsArticleImageDisplay = true;
                        objArticle.IsArticleDocumentDisplay = true;
                        objArticle.IsArticleVideoDisplay = true;
                        objArticle.IsArticleWebLinkDisplay = true;

                        objArticle.ArticleSKU = item.Article_SKU;

                        #region Article-Type
                        if (item.Article_Type_Name != null)
                        {
                            // Article types share the generic listing with currencies, kept apart
                            // by Category "ArticleType", and are matched with no company filter,
                            // as currencies are.
                            var objArticleType = _genericListing.Find(m => m.Category != null && m.Name != null && m.Name.ToLower() == item.Article_Type_Name.ToLower() && m.IsDeleted == false && m.Category == "ArticleType").FirstOrDefault();
                            if (objArticleType == null)
                            {
                                GenericListing objArticleTypeadd = new GenericListing();
                                objArticleTypeadd.Category = "ArticleType";
                                objArticleTypeadd.Name = item.Article_Type_Name;
                                objArticleTypeadd.OtherName = "";
                                objArticleTypeadd.Description = "";
                                objArticleTypeadd.ParentID = "";
                                objArticleTypeadd.CreatedBy = item.UserID;
                                objArticleTypeadd.UpdatedBy = item.UserID;
                                objArticleTypeadd.CreatedDate = DateTime.Now;
                                objArticleTypeadd.UpdatedDate = DateTime.Now;
                                objArticleTypeadd.IsDeleted = false;
                                _genericListing.InsertOne(objArticleTypeadd);

                                objArticle.ArticleTypeID = objArticleTypeadd._id;
                                objArticle.ArticleType = objArticleTypeadd;
                            }
                            else
                            {
                                objArticle.ArticleTypeID = objArticleType._id;
                                objArticle.ArticleType = objArticleType;
                            }
                        }
                        #endregion
                        // Imported articles are published at once, so they appear in
                        // GetAllArticleProductBycatrgory results for their category.
                        objArticle.IsPublished = true;
                        objArticle.IsArticleChatDisplay = true;
                        objArticle.IsRelatedProductDisplay = true;
                        // Pictures and short description start empty; GetArticleProductByIDNew
                        // strips markup from ShortDescription when it reads it.
                        objArticle.ArticlePics = "";
                        objArticle.IsShortDescriptionDisplay = true;
                        objArticle.ShortDescription = "";


                        objArticle.CreatedBy = item.UserID;
                        objArticle.UpdatedBy = item.UserID;
                        objArticle.CreatedDate = DateTime.Now;
                        objArticle.UpdatedDate = DateTime.Now;
                        objArticle.IsDeleted = false;
                        _articleProduct.InsertOne(objArticle);
                        // inserted grows only after InsertOne returns, so a failure on this insert
                        // leaves the row out of the inserted count.
                        inserted++;
                    }
                    else
                    {
                        // A duplicate gets an error entry whose RowNumber is its 1-based position
                        // in the input list, so the third row gives 3; nothing is written for it.
                        ImportErrorMessage objNewerror = new ImportErrorMessage();
                        objNewerror.RowNumber = total;
                        objNewerror.Reason = "Article Number is Already Exist.";
                        errormodel.Add(objNewerror);
                        skip++;
                    }

                }
                // On normal completion total equals inserted plus skip: 10 rows with 2 duplicates
                // give 10, 8 and 2.
                objResponseModel.TotalRecords = total;
                objResponseModel.InsertedRecords = inserted;
                objResponseModel.SkipRecords = skip;
                objResponseModel.ErrorList = errormodel;
            }
            catch (Exception)
            {
                // Any exception ends the import with the counts and errors so far. Rows already
                // inserted and any categories, labels or listings created stay in the database.
                objResponseModel = new ImpoerResponseModel();
                objResponseModel.TotalRecords = total;
                objResponseModel.InsertedRecords = inserted;
                // Example: rows 1 and 2 are inserted and row 3 throws, giving total 3, inserted 2
                // and skip 1, so the failing row counts as skipped but has no entry in ErrorList.
                objResponseModel.SkipRecords = total - inserted;
                objResponseModel.ErrorList = errormodel;
            }
            return objResponseModel;
        }

        /// <summary>
        /// Returns the article only when it belongs to the given company, is not deleted and is not
        /// a customer-wallet entry. No match gives null from FirstOrDefault, while an exception
        /// gives a new empty ArticleProduct, so callers must handle both.
        /// </summary>
        public ArticleProduct GetArticleProductByID(string id, string userCompanyID)
        {

            ArticleProduct objArticleProduct = new ArticleProduct();
            try
            {
                objArticleProduct = _articleProduct
                                           .Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == id && m.UserCompanyID == userCompanyID)
                                            .FirstOrDefault();
            }
            catch (Exception)
            {
                objArticleProduct = new ArticleProduct();
            }
            return objArticleProduct;
        }
        /// <summary>
        /// Looks up by id alone, with no company filter and with customer-wallet entries included;
        /// deleted records are still excluded.
        /// </summary>
        public ArticleProduct GetArticleProduct(string id)
        {
            ArticleProduct objArticleProduct = new ArticleProduct();
            try
            {
                objArticleProduct = _articleProduct
                                           .Find(m => m.IsDeleted == false && m._id == id)
                                            .FirstOrDefault();
            }
            catch (Exception)
            {
                objArticleProduct = new ArticleProduct();
            }
            return objArticleProduct;
        }
        /// <summary>
        /// Runs the same query as GetArticleProduct, with the same null and empty-object results.
        /// </summary>
        public ArticleProduct GetArticleProductWithOutUserCompanyId(string id)
        {

            ArticleProduct objArticleProduct = new ArticleProduct();
            try
            {
                objArticleProduct = _articleProduct
                                           .Find(m => m.IsDeleted == false && m._id == id)
                                            .FirstOrDefault();
            }
            catch (Exception)
            {
                objArticleProduct = new ArticleProduct();
            }
            return objArticleProduct;
        }
        /// <summary>
        /// Lists published, non-deleted entries of one category that have the requested IsProduct
        /// flag, as related-product models, oldest CreatedDate first; any error yields an empty
        /// list. The id is compared with CategoryID only, so items filed under it as a sub-category
        /// are not included.
        /// </summary>
        public List<RelatedproductModel> GetAllArticleProductBycatrgory(string id, bool IsProduct)
        {
            List<RelatedproductModel> objListArticleProduct = new List<RelatedproductModel>();
            try
            {
                objListArticleProduct = (from c in _articleProduct.AsQueryable()
                                         where c.IsDeleted == false && c.CategoryID == id && c.IsProduct == IsProduct && c.IsPublished == true
                                         select new RelatedproductModel
                                         {
                                             // CurrencySymbol comes from the embedded currency's
                                             // OtherName and falls back to an empty string when
                                             // the article has no currency.
                                             IsProduct = c.IsProduct,
                                             IsPublished = c.IsPublished,
                                             RelatedproductID = c._id,
                                             RelatedproductName = c.ArticleName,
                                             RelatedproductRegularPrice = c.RegularPrice,
                                             RelatedproductSellPrice = c.SellPrice,
                                             CurrencySymbol = c.CurrencyDetail != null ? c.CurrencyDetail.OtherName : "",
                                             CreatedDate = c.CreatedDate,

                                         }).OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception)
            {
                objListArticleProduct = new List<RelatedproductModel>();
            }
            return objListArticleProduct;
        }
        /// <summary>
        /// Uses the same filter as GetArticleProductByID but returns the short description as plain
        /// text. When no article matches, or ShortDescription is null, the next lines throw, and
        /// the catch returns an empty ArticleProduct instead of null.
        /// </summary>
        public ArticleProduct GetArticleProductByIDNew(string id, string userCompanyID)
        {
            ArticleProduct objArticleProduct = new ArticleProduct();
            try
            {
                objArticleProduct = _articleProduct
                                           .Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == id && m.UserCompanyID == userCompanyID)
                                            .FirstOrDefault();
                var text = objArticleProduct.ShortDescription;
                // Removes HTML tags and &nbsp; entities without adding spaces, so
                // "<p>Red&nbsp;wine</p>" becomes "Redwine".
                var result = Regex.Replace(text, @"<[^>]+>|&nbsp;", string.Empty).Trim();
                // Only the returned object changes; the stored document keeps its markup.
                objArticleProduct.ShortDescription = result;
            }
            catch (Exception)
            {
                objArticleProduct = new ArticleProduct();
            }
            return objArticleProduct;
        }
        /// <summary>
        /// Runs the same filter as GetArticleProductByID and returns the stored document unchanged,
        /// embedded details included, with the same null and empty-object results.
        /// </summary>
        public ArticleProduct GetArticleProductByIDAllDetail(string id, string userCompanyID)
        {
            ArticleProduct objArticleProduct = new ArticleProduct();
            try
            {
                objArticleProduct = _articleProduct
                                           .Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == id && m.UserCompanyID == userCompanyID)
                                            .FirstOrDefault();
            }
            catch (Exception)
            {
                objArticleProduct = new ArticleProduct();
            }
            return objArticleProduct;
        }
        /// <summary>
        /// Clones an article into a new product. Only non-deleted, non-wallet articles of the
        /// company with IsProduct false qualify. An empty id returns a new empty ArticleProduct and
        /// no match returns null. A failure part-way returns an empty object, and the copies
        /// already inserted stay in the database.
        /// </summary>
        public ArticleProduct GenerateProductFromArticleByID(string userCompanyID, string id)
        {
            ArticleProduct objArticleProduct = new ArticleProduct();
            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    objArticleProduct = _articleProduct.Find(x => x.IsDeleted == false && x.IsCustomerWallet == false && x.UserCompanyID == userCompanyID && x._id == id && x.IsProduct == false).FirstOrDefault();
                    if (objArticleProduct != null)
                    {
                        // Clearing _id makes InsertOne store a new document instead of touching
                        // the source; the loaded object becomes the new product, so every later
                        // read of its _id gets the product's id.
                        objArticleProduct._id = null;
                        // Scan and QR counts start at zero for the copy; every other field,
                        // including category, prices and embedded details, is carried over as
                        // stored.
                        objArticleProduct.TotalQrcode = 0;
                        objArticleProduct.TotalScans = 0;
                        objArticleProduct.IsProduct = true;
                        objArticleProduct.CreatedDate = System.DateTime.Now;
                        objArticleProduct.UpdatedDate = System.DateTime.Now;
                        _articleProduct.InsertOne(objArticleProduct);
                        // Attributes are fetched by the source id, which the id parameter still
                        // holds after objArticleProduct._id has changed.
                        var filterdata = Builders<ArticleProductAttribute>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == id);
                        // Copies are inserted in the source's CreatedDate order.
                        var olddata = _articleProductAttribute.Find(filterdata).ToList().OrderBy(x => x.CreatedDate).ToList();
                        if (olddata != null && olddata.Count > 0)
                        {
                            foreach (var objProductAttribute in olddata)
                            {
                                // Values must be loaded before _id is cleared below, because this
                                // filter uses the attribute's source id.
                                var filterdataChile = Builders<AttributeValue>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.AttributeID == objProductAttribute._id);
                                var oldChiledata = _attributeValue.Find(filterdataChile).ToList().OrderBy(x => x.CreatedDate).ToList();

                                objProductAttribute._id = null;
                                // Each attribute copy is moved to the new product and inserted
                                // first, so its new _id is available to re-point its values.
                                objProductAttribute.ArticleID = objArticleProduct._id;
                                objProductAttribute.CreatedDate = System.DateTime.Now;
                                objProductAttribute.UpdatedDate = System.DateTime.Now;
                                _articleProductAttribute.InsertOne(objProductAttribute);
                                if (oldChiledata != null && oldChiledata.Count > 0)
                                {
                                    foreach (var item in oldChiledata)
                                    {
                                        item._id = null;
                                        item.ArticleID = objArticleProduct._id;
                                        // Value copies point at both the new product and the new
                                        // attribute.
                                        item.AttributeID = objProductAttribute._id;
                                        item.CreatedDate = System.DateTime.Now;
                                        item.UpdatedDate = System.DateTime.Now;
                                        _attributeValue.InsertOne(item);
                                    }
                                }
                            }
                            // Mappings are copied only inside this block, so a source article with
                            // no attributes gets none copied. Each copy moves to the new product
                            // with TotalScans reset and keeps its other fields as stored.
                            var mapfilterdata = Builders<AttributeValueMapping>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == id);
                            var oldmadaldata = _attributeValueMap.Find(mapfilterdata).ToList().OrderBy(x => x.CreatedDate).ToList();
                            if (oldmadaldata != null && oldmadaldata.Count > 0)
                            {
                                foreach (var item in oldmadaldata)
                                {
                                    item._id = null;
                                    item.ArticleID = objArticleProduct._id;
                                    item.TotalScans = 0;
                                    item.CreatedDate = System.DateTime.Now;
                                    item.UpdatedDate = System.DateTime.Now;
                                    _attributeValueMap.InsertOne(item);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                objArticleProduct = new ArticleProduct();
            }
            return objArticleProduct;
        }

        /// <summary>
        /// Returns true when a non-deleted, non-wallet article of the company with IsProduct false
        /// already uses the number, compared case-insensitively. An empty company id returns false
        /// without querying. Any exception returns true, so a failed check reads as a number that
        /// is taken.
        /// </summary>
        public bool CheckArticleNumber(string userCompanyID, string articleNumber)
        {
            bool CheckExist = false;
            try
            {
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    var Result = _articleProduct.Find(x => x.ArticleNumber.ToLower() == articleNumber.ToLower()
                                                && x.UserCompanyID == userCompanyID
                                                && x.IsDeleted == false
                                                && x.IsCustomerWallet == false
                                                && x.IsProduct == false
                                ).FirstOrDefault();
                    if (Result != null)
                    {
                        CheckExist = true;
                    }
                }
            }
            catch (Exception)
            {
                CheckExist = true;

            }
            return CheckExist;
        }
    }
}
