/*
 * Serves read queries for a mobile app and runs a maintenance pass over stored product links. One
 * method loads a single non-deleted product by id. Another builds a two-level category tree for a
 * company and attaches subcategories and customer-wallet products, each with an image path. A
 * static check turns a string into an absolute http or https URI. The maintenance pass uses that
 * check to read a mapId query value from each product's OldScanURL and replaces the link with the
 * matching short-url record's Shortguid. The three instance methods catch any exception and return
 * an empty or false result instead of throwing.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Controllers;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        /// <summary>
        /// There is no UserCompanyID filter. When no non-deleted product has this id,
        /// FirstOrDefault returns null. When the query throws, the method returns a fresh empty
        /// ArticleProduct instead, so callers must handle both shapes.
        /// </summary>
        public ArticleProduct AppGetArticleProductDetailByIDWithOutUseCompanyID(string id)
        {
            ArticleProduct retval = new ArticleProduct();
            try
            {
                retval = _articleProduct.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
            }
            catch (Exception)
            {
                retval = new ArticleProduct();
            }
            return retval;
        }

        /// <summary>
        /// Top-level categories are those with ParentID "0", null or empty and IsMobileAPP true.
        /// Each gets its direct mobile-app subcategories and the company's wallet products whose
        /// CategoryID equals its id. Every category costs one subcategory query and one product
        /// query, and every product costs one image lookup, so round trips grow with categories
        /// times products. Any exception discards the partly built tree and returns an empty list.
        /// </summary>
        public List<CategoryArticleProductModel> AppGetArticleProductListWithCategoryListByUserCompanyID(string userCompanyID)
        {
            List<CategoryArticleProductModel> retval = new List<CategoryArticleProductModel>();
            try
            {
                // OrderByDescending on the bool IsDefault puts true first, and names then sort
                // ascending. For example, categories "B" (default), "C" and "A" come out as B, A,
                // C.
                var lstdata = _category.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && ((n.ParentID == "0") || (n.ParentID == null) || (n.ParentID == "")) && n.IsMobileAPP == true).Select(n => new CategoryArticleProductModel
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
                    IsDefault = n.IsDefault,
                    IsMobileAPP = n.IsMobileAPP
                }).OrderByDescending(x => x.IsDefault).ThenBy(x => x.Name).ToList();

                if (lstdata != null && lstdata.Count > 0)
                {
                    foreach (var category in lstdata)
                    {
                        if (!string.IsNullOrEmpty(category._id))
                        {
                            // Only direct children are loaded; deeper levels are not. Products are
                            // never attached to subcategories here, because they are matched on
                            // CategoryID alone.
                            var lstSubCat = _category.AsQueryable().Where(n => n.ParentID == category._id && n.IsDeleted == false && n.UserCompanyID == userCompanyID && n.IsMobileAPP == true).Select(n => new SubCategoryModel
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
                                IsDefault = n.IsDefault,
                                IsMobileAPP = n.IsMobileAPP
                            }).OrderByDescending(x => x.IsDefault).ThenBy(x => x.Name).ToList();
                            if (lstSubCat != null && lstSubCat.Count > 0)
                            {
                                // AddRange needs the model to have created this list already. A
                                // null list would throw, and the catch would then empty the whole
                                // result.
                                category.subCategoryModelList.AddRange(lstSubCat);
                            }

                            // Only products with IsCustomerWallet true are included, and the most
                            // recently updated come first.
                            var lstarticleproduct = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && n.IsCustomerWallet == true && n.CategoryID == category._id).Select(n => new ArticleProductDto
                            {
                                _id = n._id,
                                UserCompanyID = n.UserCompanyID,
                                ArticleNumber = n.ArticleNumber,
                                IsNameAndCatDisplay = n.IsNameAndCatDisplay,
                                ArticleName = n.ArticleName,
                                CategoryID = n.CategoryID,
                                SubCategoryID = n.SubCategoryID,
                                IsCertificateDisplay = n.IsCertificateDisplay,
                                IsPriceDisplay = n.IsPriceDisplay,
                                CurrencyID = n.CurrencyID,
                                RegularPrice = n.RegularPrice,
                                SellPrice = n.SellPrice,
                                IsLabelDisplay = n.IsLabelDisplay,
                                LabelID = n.LabelID,
                                IsSKUDisplay = n.IsSKUDisplay,
                                IsSizeTabelDisplay = n.IsSizeTabelDisplay,
                                IsArticleDescriptionDisplay = n.IsArticleDescriptionDisplay,
                                IsArticleTypeDisplay = n.IsArticleTypeDisplay,
                                IsArticleImageDisplay = n.IsArticleImageDisplay,
                                IsArticleDocumentDisplay = n.IsArticleDocumentDisplay,
                                IsArticleVideoDisplay = n.IsArticleVideoDisplay,
                                IsArticleWebLinkDisplay = n.IsArticleWebLinkDisplay,
                                IsTravelDistanceEnable = n.IsTravelDistanceEnable,
                                IsEnableMadeIndisplay = n.IsEnableMadeIndisplay,
                                IsArticleDistanceDisplay = n.IsArticleDistanceDisplay,
                                ArticleSKU = n.ArticleSKU,
                                ArticleTypeID = n.ArticleTypeID,
                                IsPublished = n.IsPublished,
                                ArticlePics = n.ArticlePics,
                                IsShortDescriptionDisplay = n.IsShortDescriptionDisplay,
                                ShortDescription = n.ShortDescription,
                                CreatedBy = n.CreatedBy,
                                UpdatedBy = n.UpdatedBy,
                                CreatedDate = n.CreatedDate,
                                UpdatedDate = n.UpdatedDate,
                                IsDeleted = n.IsDeleted,
                                IsProduct = n.IsProduct,
                                IsArticleChatDisplay = n.IsArticleChatDisplay,
                                IsRelatedProductDisplay = n.IsRelatedProductDisplay,
                                IsCustomerWallet = n.IsCustomerWallet,
                                IsAlarmSet = n.IsAlarmSet,
                                PurchaseDate = n.PurchaseDate,
                                WarrantyExpiryDate = n.WarrantyExpiryDate,
                                Remarks = n.Remarks,
                                IsMyWishList = n.IsMyWishList,
                                OldScanURL = n.OldScanURL
                            }).OrderByDescending(x => x.UpdatedDate).ToList();

                            if (lstarticleproduct != null && lstarticleproduct.Count > 0)
                            {
                                foreach (var objArticleProduct in lstarticleproduct)
                                {
                                    if (!string.IsNullOrEmpty(objArticleProduct._id))
                                    {
                                        // Takes the first non-deleted upload for this product
                                        // whose FileType, lower-cased, is "articleimage". If there
                                        // are several, which one is first depends on the store's
                                        // order.
                                        var lstArticleImage = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == objArticleProduct._id && m.FileType.ToLower() == "articleimage").FirstOrDefault();
                                        if (lstArticleImage != null)
                                        {
                                            // The stored ArticlePics value stays only when no such
                                            // upload exists.
                                            objArticleProduct.ArticlePics = lstArticleImage.FilePath;
                                        }
                                    }
                                }
                                category.ArticleProductList.AddRange(lstarticleproduct);
                            }
                        }
                    }
                    // Categories are returned even when they have no subcategories and no
                    // products.
                    retval.AddRange(lstdata);
                }
            }
            catch (Exception)
            {
                retval = new List<CategoryArticleProductModel>();
            }
            return retval;
        }

        public static bool ValidHttpURL(string s, out Uri resultURI)
        {
            if (!Regex.IsMatch(s, @"^https?:\/\/", RegexOptions.IgnoreCase))
                s = "http://" + s;

            if (Uri.TryCreate(s, UriKind.Absolute, out resultURI))
                return (resultURI.Scheme == Uri.UriSchemeHttp ||
                        resultURI.Scheme == Uri.UriSchemeHttps);
            else
                return false;
        }


        /// <summary>
        /// Sets each non-deleted product's non-empty OldScanURL to the Shortguid of the short-url
        /// record whose MapId equals the URL's mapId query value. Returns true if at least one
        /// product was rewritten. An exception ends the pass and returns false, but replacements
        /// already written stay in place.
        /// </summary>
        public bool UpdateAllProductServerDateTime()
        {
            bool retval = false;
            try
            {
                // All matching products are loaded into memory before any update starts.
                var lstArticleProducts = _articleProduct.AsQueryable().Where(x => x.OldScanURL != null && x.OldScanURL != "" && x.IsDeleted == false).ToList();
                if (lstArticleProducts != null && lstArticleProducts.Count > 0)
                {
                    foreach (var item in lstArticleProducts)
                    {
                        if (!string.IsNullOrEmpty(item.OldScanURL))
                        {
                            // When the link cannot be parsed as an http URI, the product is
                            // skipped and the pass goes on with the next one.
                            var isValid = ValidHttpURL(item.OldScanURL, out Uri result);
                            if (!isValid || result == null)
                                continue;
                            Uri uri1 = new Uri(result.ToString());
                            string mapid = HttpUtility.ParseQueryString(uri1.Query).Get("mapId");
                            if (!string.IsNullOrEmpty(mapid))
                            {
                                // If several records share a MapId, the first one the store
                                // returns wins.
                                var objShortURL = _shorturl.AsQueryable().FirstOrDefault(x => x.MapId == mapid);
                                if (objShortURL != null && objShortURL._id != null)
                                {
                                    // From here on OldScanURL holds a Shortguid, not the scanned
                                    // URL. A later run changes it again only if that value still
                                    // yields a mapId query that matches a record.
                                    item.OldScanURL = objShortURL.Shortguid;
                                    // ReplaceOne writes the whole loaded document back. Any change
                                    // made to this product's other fields after the load is
                                    // overwritten.
                                    _articleProduct.ReplaceOne(m => m._id == item._id, item);
                                    retval = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }

    }
}
