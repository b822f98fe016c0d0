/*
 * Reads, searches, exports and publishes QR code resource records held in MongoDB collections,
 * mapping stored entities to DTOs through AutoMapper. Single-record lookups fetch one undeleted QR
 * code by id, sometimes also limited to a company, and may attach its undeleted external links.
 * The search method loads a company's personal QR codes, sorts and filters them in memory, then
 * cuts one page and numbers its rows. Publishing updates the QR code and, for certain product
 * targets, the linked product or attribute record too. Most methods catch every exception and
 * return an empty DTO or list in place of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class QrCodeResourceService : IQrCodeResourceService
    {
        /// <summary>
        /// Looks up an undeleted QR code by id alone, with no company check, and attaches its
        /// undeleted external links oldest first; returns an empty DTO when the id is not found or
        /// any step throws.
        /// </summary>
        public QrCodeResourceDto GetQrCodeByIDWithOutUserCompanyId(string id)
        {
            var retval = new QrCodeResourceDto();
            try
            {

                var queryResult = _qrCodeResource
                    .Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
                if (queryResult != null)
                {
                    retval = _mapper.Map<QrCodeResourceDto>(queryResult);
                    // Links are matched on the mapped DTO's id, so they are only queried when
                    // mapping yielded a non-empty id.
                    if (!string.IsNullOrEmpty(retval._id))
                    {
                        // The projection copies each stored link field by field into a DTO, and
                        // the ordering by CreatedDate puts the oldest link first.
                        var externalLink = _qrCodeExternalLink.AsQueryable().Where(n => n.IsDeleted == false && n.QrCodeID == retval._id).Select(n => new QrCodeExternalLinkDTO
                        {
                            _id = n._id,
                            UserCompanyID = n.UserCompanyID,
                            QrCodeID = n.QrCodeID,
                            Name = n.Name,
                            LinkURL = n.LinkURL,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDeleted = n.IsDeleted
                        }).OrderBy(x => x.CreatedDate).ToList();
                        if (externalLink != null && externalLink.Count > 0)
                        {
                            // Appending rather than assigning keeps any links the mapper may
                            // already have placed on the DTO.
                            retval.ExternalLink.AddRange(externalLink);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one after mapping, discards partial data so callers get a
                // blank DTO, not a half-filled one.
                retval = new QrCodeResourceDto();
            }
            return retval;
        }
        /// <summary>
        /// Sets the published flag on a company's QR code and, in some cases, on the record it
        /// points to. Returns true once the QR code is found and saved, even if no linked record is
        /// updated; returns false for an empty id or company, or when no undeleted match exists.
        /// </summary>
        public bool UpdatePublish(string id, string userCompanyID, bool isPublish)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID))
            {
                var objDetail = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsPublished = isPublish;
                    // The company id is written as the updater, since no user id is passed in.
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = System.DateTime.Now;
                    objDetail.IsDeleted = false;
                    // ReplaceOne swaps in the whole modified document, so every field loaded above
                    // is written back together with the changes.
                    _qrCodeResource.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    // Publishing only carries over to the target when the code has no manufacture
                    // date, vendor or batch number; if any of these is set, only the QR code
                    // itself changes.
                    if (!objDetail.Manufacturedate.HasValue)
                    {
                        if (objDetail.VendorId == null || objDetail.VendorId == "")
                        {
                            if (objDetail.Batchnumber == null || objDetail.Batchnumber == "")
                            {
                                var ProductQrCode = "ProductQrCode";
                                var ProductQrCodeAttributes = "ProductQrCodeAttributes";
                                // Both sides are lower-cased, so "productqrcode" and
                                // "ProductQRCode" both select the article product branch.
                                if (objDetail.TargetType.ToLower() == ProductQrCode.ToLower())
                                {
                                    // The product may match either the QR code's TargetID or its
                                    // MainTargetID, and must belong to the same company and not be
                                    // deleted; the first match is updated.
                                    var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && (m._id == objDetail.TargetID || m._id == objDetail.MainTargetID) && m.UserCompanyID == userCompanyID).FirstOrDefault();
                                    if (objArticleProductDetail != null)
                                    {
                                        objArticleProductDetail.IsPublished = isPublish;
                                        objArticleProductDetail.UpdatedBy = userCompanyID;
                                        objArticleProductDetail.UpdatedDate = System.DateTime.Now;
                                        _articleProduct.ReplaceOne(m => m._id == objArticleProductDetail._id, objArticleProductDetail);
                                    }
                                }
                                else if (objDetail.TargetType.ToLower() == ProductQrCodeAttributes.ToLower())
                                {
                                    // Same matching rule as for products, applied to attribute
                                    // value maps when the target type is the attribute variant.
                                    var objData = _attributeValueMap.Find(x => x.IsDeleted == false && (x._id == objDetail.TargetID || x._id == objDetail.MainTargetID) && x.UserCompanyID == userCompanyID).FirstOrDefault();
                                    if (objData != null)
                                    {
                                        objData.IsPublished = isPublish;
                                        objData.UpdatedBy = userCompanyID;
                                        objData.UpdatedDate = DateTime.Now;
                                        objData.IsDeleted = false;
                                        _attributeValueMap.ReplaceOne(x => x._id == objData._id, objData);
                                    }
                                }
                            }
                        }
                    }


                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns a company's undeleted personal QR codes that are neither from the mobile app nor
        /// static-category, oldest first; an empty list on any error.
        /// </summary>
        public List<QrCodeResource> GetAllQrCodepersonaldetails(string userCompanyID)
        {
            var queryResult = new List<QrCodeResource>();
            try
            {
                // The target type is lower-cased before comparing with "personalqrcode", so stored
                // casing does not matter; sorting by CreatedDate happens in memory after the
                // fetch.
                queryResult = _qrCodeResource.Find(Builders<QrCodeResource>.Filter.Where(x => x.IsDeleted == false && x.IsMobileApp == false && x.IsCategoryStatic == false && x.TargetType.ToLower() == "personalqrcode" && x.UserCompanyID == userCompanyID)).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                queryResult = new List<QrCodeResource>();
            }
            return queryResult;
        }
        /// <summary>
        /// Builds one page of a company's personal QR codes. Records are loaded, mapped, optionally
        /// sorted, then filtered by publish state, name and category, and finally paged and
        /// numbered. Any error, such as an unparsable isPublished, returns an empty result.
        /// </summary>
        public QrCodeSearchPaginationModelResource QrCodeSearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string qrCodeName, string categoryId, string subcategoryId, string ownerid, string isPublished,string userCompanyID,string subUserCompanyID)
        {
            var retval = new QrCodeSearchPaginationModelResource();
            var QrCodeResourceDto = new List<QrCodeResourceDto>();
            try
            {
                var queryResult = new List<QrCodeResource>();               
                // A non-empty ownerid takes the place of userCompanyID as the company whose codes
                // are listed.
                if (!string.IsNullOrEmpty(ownerid))
                {
                    var filter = Builders<QrCodeResource>.Filter.Where(x => x.UserCompanyID == ownerid && x.IsMobileApp == false && x.IsDeleted == false && x.TargetType.ToLower() == "personalqrcode");
                    queryResult = _qrCodeResource.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                }
                else
                {
                    var filter = Builders<QrCodeResource>.Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsMobileApp == false && x.IsDeleted == false && x.TargetType.ToLower() == "personalqrcode");
                    var queryResult01 = _qrCodeResource.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (queryResult01 != null && queryResult01.Count > 0)
                    {
                        queryResult.AddRange(queryResult01);
                    }
                }
                // Records whether a name or category filter was applied; only then is Distinct run
                // on the result.
                var isTrue = false;
                var QrCodeResourceList1 = _mapper.Map<List<QrCodeResourceDto>>(queryResult);
                if (QrCodeResourceList1 != null && QrCodeResourceList1.Count > 0)
                {

                    // Sorting runs before filtering; the Where calls below keep this order. An
                    // unknown column name, or a missing column or direction, leaves the
                    // CreatedDate order from the query.
                    if (!string.IsNullOrEmpty(sortingColumnName) && !string.IsNullOrEmpty(ascDesc))
                    {
                        sortingColumnName = sortingColumnName.ToLower();
                        switch (sortingColumnName)
                        {
                            case "name":
                                // Any direction other than "asc" (in any case) sorts descending.
                                if (ascDesc.ToLower() == "asc")
                                {
                                    QrCodeResourceList1 = QrCodeResourceList1.OrderBy(x => x.Name).ToList();
                                }
                                else
                                {
                                    QrCodeResourceList1 = QrCodeResourceList1.OrderByDescending(x => x.Name).ToList();
                                }
                                break;
                            case "qrcodetype":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    QrCodeResourceList1 = QrCodeResourceList1.OrderBy(x => x.QrCodeType).ToList();
                                }
                                else
                                {
                                    QrCodeResourceList1 = QrCodeResourceList1.OrderByDescending(x => x.QrCodeType).ToList();
                                }
                                break;
                            case "addeddate":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    QrCodeResourceList1 = QrCodeResourceList1.OrderBy(x => x.CreatedDate).ToList();
                                }
                                else
                                {
                                    QrCodeResourceList1 = QrCodeResourceList1.OrderByDescending(x => x.CreatedDate).ToList();
                                }
                                break;
                            case "dynamicstatic":
                                if (ascDesc.ToLower() == "asc")
                                {
                                    // Ordering a bool ascending puts false (dynamic) before true
                                    // (static).
                                    QrCodeResourceList1 = QrCodeResourceList1.OrderBy(x => x.IsCategoryStatic).ToList();
                                }
                                else
                                {
                                    QrCodeResourceList1 = QrCodeResourceList1.OrderByDescending(x => x.IsCategoryStatic).ToList();
                                }
                                break;
                        }
                    }
                    if (!string.IsNullOrEmpty(isPublished))
                    {
                        // bool.Parse accepts only "true" or "false" in any case; other text throws
                        // and the catch below returns an empty result.
                        bool IsPublishd = bool.Parse(isPublished);
                        QrCodeResourceList1 = QrCodeResourceList1.Where(m => (m.IsPublished == IsPublishd)).ToList();
                    }
                    if (!string.IsNullOrEmpty(qrCodeName))
                    {
                        isTrue = true;
                        qrCodeName = qrCodeName.ToLower();
                        // Case-insensitive substring match, so "men" finds a code named "Menu
                        // Card"; codes with no name are dropped.
                        QrCodeResourceList1 = QrCodeResourceList1.Where(x => x.Name != null && x.Name.ToLower().Contains(qrCodeName)).ToList();
                    }
                    if (!string.IsNullOrEmpty(categoryId))
                    {
                        // With a subcategory, both ids must match; without one, only the category
                        // must match.
                        if (!string.IsNullOrEmpty(subcategoryId))
                        {
                            isTrue = true;
                            QrCodeResourceList1 = QrCodeResourceList1.Where(m => (m.CategoryID != null && m.SubCategoryID != null && m.CategoryID != "" && m.SubCategoryID != "" && m.CategoryID == categoryId && m.SubCategoryID == subcategoryId)).ToList();
                        }
                        else
                        {
                            isTrue = true;
                            QrCodeResourceList1 = QrCodeResourceList1.Where(m => (m.CategoryID != null && m.CategoryID != "" && m.CategoryID == categoryId && m.CategoryID == categoryId)).ToList();
                        }
                    }
                    if (isTrue)
                    {
                        QrCodeResourceDto = QrCodeResourceList1.Distinct().ToList();
                    }
                    else
                    {
                        QrCodeResourceDto = QrCodeResourceList1;
                    }
                }


                // TotalCount is the number of records left after all filters, before paging, so
                // clients can work out the page count.
                retval.TotalCount = QrCodeResourceList1.Count;
                // The published total is taken from the unfiltered query result, so it ignores
                // name, category and publish filters.
                var QrCodePublishedList = queryResult.Where(x => x.IsPublished == true).ToList();
                retval.TotalPublishedCount = QrCodePublishedList.Count();
                
                var countstart = 0;
                // Rows to skip are pageSize times (pageNo - 1); for pageNo 3 and pageSize 10 that
                // is 20. A pageNo of 1, 0 or less skips nothing.
                if (pageNo > 1)
                {
                    var sum = pageNo - 1;
                    countstart = pageSize * sum;
                }
                
                if (QrCodeResourceDto != null && QrCodeResourceDto.Count > 0)
                {
                    // Skip past the end of the list yields an empty page, which leaves
                    // QrCodeListResource at its default.
                    QrCodeResourceDto = QrCodeResourceDto.Skip(countstart).Take(pageSize).ToList();
                    retval.QrCodeListResource = QrCodeResourceDto;
                }

                
                if (retval.QrCodeListResource != null && retval.QrCodeListResource.Count > 0)
                {
                    // Sr is the row's position across the whole result, not within the page: with
                    // pageNo 3 and pageSize 10, the first row gets (3 - 1) * 10 + 1 = 21 and the
                    // tenth gets 30.
                    var index = 1;
                    foreach (var item in retval.QrCodeListResource)
                    {
                        if (pageNo == 1)
                        {
                            item.Sr = index;
                            index++;
                        }
                        else
                        {
                            int totalCount = (pageNo - 1) * pageSize + index;
                            item.Sr = totalCount;
                            index++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A fresh result object drops any counts already set, so a failure reports zero
                // totals and no rows.
                retval = new QrCodeSearchPaginationModelResource();
            }
            return retval;
        }
        /// <summary>
        /// Same as the id-only lookup above, but the record must also belong to userCompanyID, and
        /// the attached external links are left in query order instead of sorted by creation date.
        /// </summary>
        public QrCodeResourceDto GetQrCodeByID(string id, string userCompanyID)
        {
            var retval = new QrCodeResourceDto();
            try
            {

                var queryResult = _qrCodeResource
                    .Find(x => (x.UserCompanyID == userCompanyID && x._id == id && x.IsDeleted == false)).FirstOrDefault();
                if (queryResult != null)
                {
                    retval = _mapper.Map<QrCodeResourceDto>(queryResult);
                    if (!string.IsNullOrEmpty(retval._id))
                    {
                        // Links are matched only on QR code id and deleted state, not on company.
                        var externalLink = _qrCodeExternalLink.AsQueryable().Where(n => n.IsDeleted == false && n.QrCodeID == retval._id).Select(n => new QrCodeExternalLinkDTO
                        {
                            _id = n._id,
                            UserCompanyID = n.UserCompanyID,
                            QrCodeID = n.QrCodeID,
                            Name = n.Name,
                            LinkURL = n.LinkURL,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDeleted = n.IsDeleted
                        }).ToList();
                        if(externalLink!= null && externalLink.Count > 0)
                        {
                            retval.ExternalLink.AddRange(externalLink);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retval = new QrCodeResourceDto();
            }
            return retval;
        }
        /// <summary>
        /// Id-only lookup of an undeleted QR code that returns the mapped DTO without fetching
        /// external links; an empty DTO if not found or on error.
        /// </summary>
        public QrCodeResourceDto WebGetQrCodeByIDWithOutUserID(string id)
        {
            var retval = new QrCodeResourceDto();
            try
            {

                var queryResult = _qrCodeResource
                    .Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
                if (queryResult != null)
                {
                    retval = _mapper.Map<QrCodeResourceDto>(queryResult);
                }
            }
            catch (Exception ex)
            {
                retval = new QrCodeResourceDto();
            }
            return retval;
        }
        /// <summary>
        /// Builds CSV rows for the given QR code ids, one query per id. Rows follow the order of
        /// ExportIds; ids that are missing or deleted are skipped, and a repeated id gives a
        /// repeated row. Any exception discards all rows built so far and returns an empty list.
        /// </summary>
        public List<QrCodeCSVDto> QrCodeExportCSVFile(List<string> ExportIds)
        {
            List<QrCodeCSVDto> QrCodeResourceDto = new List<QrCodeCSVDto>();
            try
            {
                if (ExportIds != null && ExportIds.Count > 0)
                {
                    foreach (var item in ExportIds)
                    {
                        var queryResult = _qrCodeResource.AsQueryable().Where(c => c.IsDeleted == false && c._id == item).FirstOrDefault();
                        if (queryResult != null)
                        {
                            // Category text is "Category/SubCategory" only when both ids are set;
                            // if either is empty the column reads "N/A".
                            if (!string.IsNullOrEmpty(queryResult.CategoryID) && !string.IsNullOrEmpty(queryResult.SubCategoryID))
                            {

                                // Creation dates are written as two-digit day, two-digit month and
                                // four-digit year separated by slashes. Published codes show
                                // "Play", others "Paused"; owner name is first and last name
                                // joined by a space, or empty when no user detail is stored.
                                var item1 = new QrCodeCSVDto
                                {
                                    QrCode_Name = queryResult.Name,
                                    QrCode_Type = queryResult.QrCodeTypeDetail.Name,
                                    Category_SubCategory_Name = queryResult.CategoryDetail.Name + "/" + queryResult.SubCategoryDetail.Name,
                                    Dynamic_Static = queryResult.IsCategoryStatic == true ? "Static" : "Dynamic",
                                    Created_Date = queryResult.CreatedDate.ToString("dd/MM/yyyy"),
                                    Total_Scan = queryResult.TotalScans,
                                    Action = queryResult.IsPublished == true ? "Play" : "Paused",
                                    Owner_Name = queryResult.UserDetail != null ? queryResult.UserDetail.Name + " " + queryResult.UserDetail.LastName : ""
                                };
                                QrCodeResourceDto.Add(item1);
                            }
                            else
                            {
                                // Same row layout as above except for the fixed "N/A" category
                                // text.
                                var item2 = new QrCodeCSVDto
                                {
                                    QrCode_Name = queryResult.Name,
                                    QrCode_Type = queryResult.QrCodeTypeDetail.Name,
                                    Category_SubCategory_Name = "N/A",
                                    Dynamic_Static = queryResult.IsCategoryStatic == true ? "Static" : "Dynamic",
                                    Created_Date = queryResult.CreatedDate.ToString("dd/MM/yyyy"),
                                    Total_Scan = queryResult.TotalScans,
                                    Action = queryResult.IsPublished == true ? "Play" : "Paused",
                                    Owner_Name = queryResult.UserDetail != null ? queryResult.UserDetail.Name + " " + queryResult.UserDetail.LastName : ""
                                };
                                QrCodeResourceDto.Add(item2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Returning an empty list on failure means callers cannot tell an error from an
                // export with no valid ids.
                QrCodeResourceDto = new List<QrCodeCSVDto>();
            }
            return QrCodeResourceDto;
        }
    }
}
