/*
 * Produces a paged, filtered and sorted list of article or product records for one company, finds
 * non-product articles by article number, and builds CSV export rows from chosen record ids. The
 * paging method loads the company's records from the `_articleProduct` collection and maps them to
 * DTOs with `_mapper`. It then filters and sorts them in memory, pages them and numbers each row.
 * The supplier filter is the one step that queries a second collection, `_qrCodeResource`. Each of
 * the three methods catches any exception and returns an empty result instead of throwing.
 */
using AutoMapper;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{

    public partial class ArticleProductService
    {
        /// <summary>
        /// Builds one page of records plus counts. Filters are combined with AND, and each filter
        /// applies only when its argument is non-empty. If no records are loaded, the returned
        /// object keeps its default counts and list. Any exception, including an `isPublished`
        /// value that `bool.Parse` cannot read, yields a fresh empty `ArticleProductPagination`.
        /// </summary>
        public ArticleProductPagination ArticleSearchPagination(string SortingColumnName, string AscDesc, int PageNo, int PageSize, string articleName, string categoryId, string subcategoryId, string labelId, string supplierId, string articleTypeId, string isPublished, string user, string sku, string userCompanyID, string subUserCompanyID, bool isProduct)
        {
            var obj = new ArticleProductPagination();
            var articleProductList = new List<ArticleProductDto>();

            try
            {
                List<ArticleProductDto> mapperArticleResult = new List<ArticleProductDto>();
                bool search = false;

                var articleItems = new List<ArticleProduct>();
                // A non-empty `user` is matched against `UserCompanyID` and takes precedence over
                // `userCompanyID`. Deleted and customer-wallet records are excluded either way,
                // and `isProduct` chooses products or articles.
                if (!string.IsNullOrEmpty(user))
                {
                    var filter = Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == user && m.IsProduct == isProduct && m.IsCustomerWallet == false);
                    // The driver returns the matches and they are ordered by `CreatedDate` in
                    // memory. That order is what callers see when no valid sort is requested.
                    articleItems = _articleProduct.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                }
                else
                {
                    var filter = Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.IsProduct == isProduct && m.IsCustomerWallet == false);
                    var articleItems2 = _articleProduct.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();

                    if (articleItems2 != null && articleItems2.Count > 0)
                    {
                        articleItems.AddRange(articleItems2);
                    }
                }
                mapperArticleResult = _mapper.Map<List<ArticleProductDto>>(articleItems);

                if (mapperArticleResult != null && mapperArticleResult.Count > 0)
                {
                    if (!string.IsNullOrEmpty(isPublished))
                    {
                        // Accepts text such as "true" or "False" without regard to case; any other
                        // text throws and is handled by the catch below.
                        var ispub = bool.Parse(isPublished);
                        mapperArticleResult = mapperArticleResult.Where(m => m.IsPublished.Equals(ispub)).ToList();
                    }

                    // Sorting needs both arguments. An unrecognised column name leaves the
                    // created-date order in place. Any direction other than "asc", in any case,
                    // sorts descending.
                    if (!string.IsNullOrEmpty(SortingColumnName) && !string.IsNullOrEmpty(AscDesc))
                    {
                        SortingColumnName = SortingColumnName.ToLower();
                        switch (SortingColumnName)
                        {
                            case "name":
                                if (AscDesc.ToLower() == "asc")
                                {
                                    mapperArticleResult = mapperArticleResult.OrderBy(s => s.ArticleName).ToList();
                                }
                                else
                                {
                                    mapperArticleResult = mapperArticleResult.OrderByDescending(s => s.ArticleName).ToList();
                                }
                                break;

                            case "articlenumber":
                                if (AscDesc.ToLower() == "asc")
                                {
                                    mapperArticleResult = mapperArticleResult.OrderBy(s => s.ArticleNumber).ToList();
                                }
                                else
                                {
                                    mapperArticleResult = mapperArticleResult.OrderByDescending(s => s.ArticleNumber).ToList();
                                }
                                break;

                            case "createddate":
                                if (AscDesc.ToLower() == "asc")
                                {
                                    mapperArticleResult = mapperArticleResult.OrderBy(s => s.CreatedDate).ToList();
                                }
                                else
                                {
                                    mapperArticleResult = mapperArticleResult.OrderByDescending(s => s.CreatedDate).ToList();
                                }
                                break;

                            case "owner":
                                if (AscDesc.ToLower() == "asc")
                                {
                                    mapperArticleResult = mapperArticleResult.OrderBy(s => s.CreatedBy).ToList();
                                }
                                else
                                {
                                    mapperArticleResult = mapperArticleResult.OrderByDescending(s => s.CreatedBy).ToList();
                                }
                                break;
                        }
                    }

                    //filter
                    articleProductList = mapperArticleResult;

                    // The filters below only remove items and never reorder them, so the sort
                    // chosen above survives into the page.
                    if (!string.IsNullOrEmpty(articleName))
                    {
                        search = true;
                        articleName = articleName.ToLower();
                        // A case-insensitive substring match: "shi" matches "T-Shirt". Records
                        // with a null name are dropped.
                        articleProductList = articleProductList.Where(m => m.ArticleName != null && m.ArticleName.ToLower().Contains(articleName)).ToList();
                    }

                    if (!string.IsNullOrEmpty(categoryId))
                    {
                        // A subcategory is only considered when a category is also given. With
                        // both given, a record must match both ids exactly.
                        if (!string.IsNullOrEmpty(subcategoryId))
                        {
                            search = true;
                            articleProductList = articleProductList.Where(m => m.CategoryID != null && m.SubCategoryID != null && m.CategoryID != "" && m.SubCategoryID != "" && m.CategoryID == categoryId && m.SubCategoryID == subcategoryId).ToList();
                        }
                        else
                        {
                            search = true;
                            articleProductList = articleProductList.Where(m => m.CategoryID != null && m.CategoryID != "" && m.CategoryID == categoryId && m.CategoryID.Contains(categoryId)).ToList();
                        }
                    }

                    if (!string.IsNullOrEmpty(labelId))
                    {
                        search = true;
                        articleProductList = articleProductList.Where(m => m.LabelID != null && m.LabelID != "" && m.LabelID == labelId).ToList();
                    }

                    if (!string.IsNullOrEmpty(articleTypeId))
                    {
                        search = true;
                        articleProductList = articleProductList.Where(m => m.ArticleTypeID != null && m.ArticleTypeID != "" && m.ArticleTypeID == articleTypeId).ToList();
                    }

                    if (!string.IsNullOrEmpty(sku))
                    {
                        search = true;
                        sku = sku.ToLower();

                        var filterartsku = articleProductList.Where(m => m.ArticleSKU != null && m.ArticleSKU.ToLower().Contains(sku)).ToList();

                        articleProductList = filterartsku;
                    }

                    // This runs last, so it checks only the records that passed the earlier
                    // filters. It sends one query per remaining record.
                    if (!string.IsNullOrEmpty(supplierId))
                    {
                        search = true;

                        var articleSupplier = new List<ArticleProductDto>();

                        foreach (var item in articleProductList)
                        {
                            // A record is kept when a non-deleted QR code entry has this vendor
                            // and points at the record through either `TargetID` or
                            // `MainTargetID`.
                            var qrcodes = _qrCodeResource.AsQueryable().Where(x => x.VendorId == supplierId && x.IsDeleted == false && (x.TargetID == item._id || x.MainTargetID == item._id)).FirstOrDefault();

                            if (qrcodes != null && qrcodes._id != null && qrcodes._id != "")
                            {
                                articleSupplier.Add(item);
                            }
                        }
                        articleProductList = articleSupplier;
                    }

                    // With no filter applied the sorted list is used as it stands. Otherwise
                    // `Distinct` removes duplicates according to the DTO's equality.
                    if (search == true)
                    {
                        if (articleProductList != null && articleProductList.Count > 0)
                        {
                            articleProductList = articleProductList.Distinct().ToList();
                        }
                    }
                    else
                    {
                        articleProductList = mapperArticleResult;
                    }

                    // `TotalCount` counts the filtered records before paging, so the caller can
                    // compute the number of pages.
                    obj.TotalCount = articleProductList.Count;
                    // This counts published records among everything loaded for the company,
                    // ignoring the `isPublished` and search filters. It therefore need not match
                    // `TotalCount`.
                    obj.TotalPublishedCount = articleItems.Where(x => x.IsPublished == true).ToList().Count();
                }

                // A page number of 1 or less skips nothing. For `PageNo` 3 and `PageSize` 10, 20
                // records are skipped.
                var skipPages = 0;
                if (PageNo > 1)
                {
                    var no = PageNo - 1;
                    skipPages = PageSize * (no);
                }
                
                if (articleProductList != null && articleProductList.Count > 0)
                {
                    // A `PageSize` of 0 gives an empty page. A page beyond the end also gives an
                    // empty list, which still replaces the default list.
                    articleProductList = articleProductList.Skip(skipPages).Take(PageSize).ToList();
                    obj.ArticleProductList = articleProductList;
                }

                //Srno
                if (obj.ArticleProductList != null && obj.ArticleProductList.Count > 0)
                {
                    // `Sr` is the row's position in the full filtered list rather than within the
                    // page. For `PageNo` 3 and `PageSize` 10, the rows are numbered 21 to 30.
                    var srno = 1;
                    foreach (var item in obj.ArticleProductList)
                    {
                        if (PageNo == 1)
                        {
                            item.Sr = srno;
                            srno++;
                        }
                        else
                        {
                            var skip = ((PageNo - 1) * PageSize);
                            var nosr = skip + srno;
                            item.Sr = nosr;
                            srno++;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                obj = new ArticleProductPagination();
            }
            return obj;
        }

        /// <summary>
        /// Returns the company's non-deleted, non-wallet articles (`IsProduct` false) whose article
        /// number contains `articleNumber`, ignoring case, oldest first. An empty or null
        /// `articleNumber` returns an empty list without querying, and so does any exception.
        /// </summary>
        public List<ArticleProduct> ArticleSearch(string userCompanyID, string articleNumber)
        {
            var articleItems = new List<ArticleProduct>();

            try
            {
                if (!string.IsNullOrEmpty(articleNumber))
                {
                    // Both sides are lowercased inside the driver filter, so "ab" matches
                    // "AB-100". Null article numbers are excluded first.
                    var filter = Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.IsProduct == false && m.IsCustomerWallet == false && m.ArticleNumber != null && m.ArticleNumber.ToLower().Contains(articleNumber.ToLower()));
                    articleItems = _articleProduct.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                }
            }
            catch (Exception ex)
            {
                articleItems = new List<ArticleProduct>();
            }
            return articleItems;
        }

        /// <summary>
        /// Builds one CSV row per id, in the order the ids are given. Ids that are missing, deleted
        /// or customer-wallet records are skipped, and a repeated id yields a repeated row. Each id
        /// costs one query.
        /// </summary>
        public ArticleExportModel ArticleExportCSVFile(List<string> ExportIds)
        {
            var obj = new ArticleExportModel();

            try
            {

                // A null or empty id list returns an empty model without querying.
                if (ExportIds != null && ExportIds.Count > 0)
                {
                    foreach (var item in ExportIds)
                    {
                        var articleItem = _articleProduct.AsQueryable().Where(c => c.IsDeleted == false && c.IsCustomerWallet == false && item == c._id).FirstOrDefault();
                        if (articleItem != null)
                        {
                            // Related details that are null become empty strings so each column
                            // still has a value. The "/" in the date format is replaced by the
                            // current culture's date separator. The owner name joins first and
                            // last name with a space.
                            var articleData = new ArticleCSVDtoModel
                            {
                                Article_Number = articleItem.ArticleNumber,
                                Article_Name = articleItem.ArticleName,
                                Category_Name = articleItem.Categorydetail != null ? articleItem.Categorydetail.Name : "",
                                Sub_Category_Name = articleItem.SubCategoryDetail != null ? articleItem.SubCategoryDetail.Name : "",
                                Currency_Name = articleItem.CurrencyDetail != null ? articleItem.CurrencyDetail.Name : "",
                                Regular_Price = articleItem.RegularPrice,
                                Sell_Price = articleItem.SellPrice,
                                Label_Name = articleItem.LabelDetail != null ? articleItem.LabelDetail.Name : "",
                                Size_Tabel = articleItem.SizeTabel,
                                Article_SKU = articleItem.ArticleSKU,
                                Article_Type_Name = articleItem.ArticleType != null ? articleItem.ArticleType.Name : "",
                                Total_Scans = articleItem.TotalScans,
                                Created_Date = articleItem.CreatedDate.ToString("dd/MM/yyyy"),
                                Owner_Name = articleItem.UserDetail != null ? articleItem.UserDetail.Name + " " + articleItem.UserDetail.LastName : "",
                            };
                            if (articleData != null)
                            {
                                obj.articleDetailDtoLists.Add(articleData);
                            }
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                // An exception discards every row collected so far, and the caller receives an
                // empty model.
                obj = new ArticleExportModel();
            }

            return obj;
        }

    }//main bracket
}
