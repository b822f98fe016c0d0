/*
 * Stores and edits product variant records (attribute value mappings) in MongoDB and builds a
 * tabular export of selected variants. Reads, updates and deletes skip records whose IsDeleted
 * flag is true, and deletion only sets that flag. Most methods catch every exception and return an
 * empty list, a new empty object, false or a message, so callers get no exception from them. The
 * export joins each variant with its article product, the product's attribute definitions and the
 * owning user company. Publishing a variant also updates one matching QR code resource of a
 * product-type article.
 */
using CsvHelper;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;

namespace IXVATO.API.Services
{
    public class AttributeValueMapService
    {
        /// <summary>
        /// Variant documents, each tied to an article by ArticleID and to a company by
        /// UserCompanyID, with up to five attribute values, stock fields, a scan counter and
        /// soft-delete and publish flags.
        /// </summary>
        private readonly IMongoCollection<Entities.AttributeValueMapping> _attributeValueMap;
        private readonly IMongoCollection<Entities.ArticleProduct> _articleProduct;
        private readonly IMongoCollection<Entities.Category> _category;
        private readonly IMongoCollection<Entities.ArticleProductAttribute> _articleProductAttribute;
        private readonly IMongoCollection<Entities.UserCompany> _userCompany;
        private readonly IMongoCollection<Entities.UserPackageFeature> _userPackageFeature;
        private readonly IMongoCollection<Entities.QrCodeResource> _qrCodeResource;

        /// <summary>
        /// Each instance creates its own MongoClient from the settings connection string and binds
        /// all seven collections, so nothing is shared between instances.
        /// </summary>
        public AttributeValueMapService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);

            _attributeValueMap = database.GetCollection<Entities.AttributeValueMapping>(settings.AttributeValueMappingCollectionName);
            _articleProduct = database.GetCollection<Entities.ArticleProduct>(settings.ArticleProductCollectionName);
            _category = database.GetCollection<Entities.Category>(settings.CategoryCollectionName);
            _articleProductAttribute = database.GetCollection<Entities.ArticleProductAttribute>(settings.ArticleProductAttributeCollectionName);
            _userCompany = database.GetCollection<Entities.UserCompany>(settings.UserCompanyCollectionName);
            _userPackageFeature = database.GetCollection<Entities.UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _qrCodeResource = database.GetCollection<Entities.QrCodeResource>(settings.QrCodeResourceCollectionName);
        }

        /// <summary>
        /// Returns the caller company's non-deleted variants of one article, oldest first; any
        /// failure yields an empty list rather than an exception.
        /// </summary>
        public List<Entities.AttributeValueMapping> GetAllAttributeValueMapping(string articleProductID, string userCompanyID)
        {
            List<Entities.AttributeValueMapping> lstData = new List<Entities.AttributeValueMapping>();
            try
            {
                var filteru = Builders<Entities.AttributeValueMapping>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.ArticleID == articleProductID);
                // The driver query is materialised first and then sorted by CreatedDate in memory,
                // so the whole match set is loaded before ordering.
                lstData = _attributeValueMap.Find(filteru).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception)
            {
                lstData = new List<Entities.AttributeValueMapping>();
            }
            return lstData;
        }

        /// <summary>
        /// Same lookup as GetAllAttributeValueMapping but without the company filter, so it returns
        /// every company's variants of the article.
        /// </summary>
        public List<Entities.AttributeValueMapping> GetAllAttributeValueMappingWithOutUserCompanyId(string articleProductID)
        {
            List<Entities.AttributeValueMapping> lstData = new List<Entities.AttributeValueMapping>();
            try
            {
                var filteru = Builders<Entities.AttributeValueMapping>.Filter.Where(m => m.IsDeleted == false && m.ArticleID == articleProductID);
                lstData = _attributeValueMap.Find(filteru).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception)
            {
                lstData = new List<Entities.AttributeValueMapping>();
            }
            return lstData;
        }

        /// <summary>
        /// Returns null when no non-deleted record has this id for this company, and a new empty
        /// object only when the query throws, so callers must handle both outcomes.
        /// </summary>
        public Entities.AttributeValueMapping GetAttributeValueMappingByID(string id, string userCompanyID)
        {
            Entities.AttributeValueMapping objData = new Entities.AttributeValueMapping();
            try
            {
                objData = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception)
            {
                objData = new Entities.AttributeValueMapping();
            }
            return objData;
        }

        /// <summary>
        /// Same as GetAttributeValueMappingByID without the ownership check; null when nothing
        /// matches, an empty object on an exception.
        /// </summary>
        public Entities.AttributeValueMapping GetAttributeValueMappingBywithoutUserCompanyID(string id)
        {
            Entities.AttributeValueMapping objData = new Entities.AttributeValueMapping();
            try
            {
                objData = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
            }
            catch (Exception)
            {
                objData = new Entities.AttributeValueMapping();
            }
            return objData;
        }

        /// <summary>
        /// Inserts a new variant and stamps audit fields, using the owning company id as both
        /// creator and updater.
        /// </summary>
        public Entities.AttributeValueMapping CreateAttributeValueMapping(Entities.AttributeValueMapping objAttributeValueMapping)
        {
            Entities.AttributeValueMapping objData = new Entities.AttributeValueMapping();
            try
            {
                // Clears any caller-supplied id so the insert does not reuse it.
                objAttributeValueMapping._id = null;
                objAttributeValueMapping.CreatedBy = objAttributeValueMapping.UserCompanyID;
                // CreatedDate and UpdatedDate come from two separate DateTime.Now calls in local
                // time, so they can differ by a few ticks.
                objAttributeValueMapping.CreatedDate = DateTime.Now;
                objAttributeValueMapping.UpdatedBy = objAttributeValueMapping.UserCompanyID;
                objAttributeValueMapping.UpdatedDate = DateTime.Now;
                objAttributeValueMapping.IsDeleted = false;
                _attributeValueMap.InsertOne(objAttributeValueMapping);
                objData = objAttributeValueMapping;
            }
            catch (Exception)
            {
                // An insert failure returns a fresh empty object instead of the caller's instance,
                // so a caller can check the returned id to see whether the insert happened.
                objData = new Entities.AttributeValueMapping();
            }
            return objData;
        }

        /// <summary>
        /// Replaces the whole stored document with the caller's object, so every field the caller
        /// leaves unset is overwritten too; only the creation audit fields are carried over.
        /// </summary>
        public Entities.AttributeValueMapping UpdateAttributeValueMapping(Entities.AttributeValueMapping objAttributeValueMapping)
        {
            Entities.AttributeValueMapping objData = new Entities.AttributeValueMapping();
            try
            {
                // The lookup is by id alone with no company filter; if no live record exists,
                // nothing is written and the initial empty object is returned.
                Entities.AttributeValueMapping objDetail = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == objAttributeValueMapping._id).FirstOrDefault();
                if (objDetail != null)
                {
                    objAttributeValueMapping.UpdatedBy = objAttributeValueMapping.UserCompanyID;
                    objAttributeValueMapping.UpdatedDate = DateTime.Now;
                    // Copying CreatedBy and CreatedDate from the stored record keeps the original
                    // creation stamp through the full replace.
                    objAttributeValueMapping.CreatedBy = objDetail.CreatedBy;
                    objAttributeValueMapping.CreatedDate = objDetail.CreatedDate;
                    objAttributeValueMapping.IsDeleted = false;
                    _attributeValueMap.ReplaceOne(m => m._id == objAttributeValueMapping._id, objAttributeValueMapping);
                    objData = objAttributeValueMapping;
                }
            }
            catch (Exception)
            {
                objData = new Entities.AttributeValueMapping();
            }
            return objData;
        }

        /// <summary>
        /// Partial update from a DTO: only company, article, image path, SKU, quantity and price
        /// are copied onto the stored document, so attribute values, scan counts and publish state
        /// survive.
        /// </summary>
        public Entities.AttributeValueMapping UpdateProductAttributeValueMapping(Models.AttributeValueMappingDto objAttributeValueMapping)
        {
            Entities.AttributeValueMapping objData = new Entities.AttributeValueMapping();
            try
            {
                Entities.AttributeValueMapping objDetail = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == objAttributeValueMapping._id).FirstOrDefault();
                if (objDetail != null)
                {
                    // Edits the loaded document in place and writes it back, so fields the DTO
                    // does not carry keep their stored values.
                    objDetail.UserCompanyID = objAttributeValueMapping.UserCompanyID;
                    objDetail.ArticleID = objAttributeValueMapping.ArticleID;
                    objDetail.AttributeImagePath = objAttributeValueMapping.AttributeImagePath;
                    objDetail.SKU = objAttributeValueMapping.SKU;
                    objDetail.Qty = objAttributeValueMapping.Qty;
                    objDetail.Price = objAttributeValueMapping.Price;
                    objDetail.UpdatedBy = objAttributeValueMapping.UserCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = false;
                    _attributeValueMap.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    objData = objDetail;
                }
            }
            catch (Exception)
            {
                objData = new Entities.AttributeValueMapping();
            }
            return objData;
        }

        /// <summary>
        /// Soft delete: flags the record as deleted instead of removing it, and returns false when
        /// the id is missing, already deleted or owned by another company.
        /// </summary>
        public bool DeleteAttributeValueMapping(string id, string userCompanyID)
        {
            bool returnData = false;
            try
            {
                Entities.AttributeValueMapping objAttributeValueMapping = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objAttributeValueMapping != null)
                {
                    objAttributeValueMapping.UpdatedBy = userCompanyID;
                    objAttributeValueMapping.UpdatedDate = DateTime.Now;
                    objAttributeValueMapping.IsDeleted = true;
                    _attributeValueMap.ReplaceOne(m => m._id == objAttributeValueMapping._id, objAttributeValueMapping);
                    returnData = true;
                }
            }
            catch (Exception)
            {
                returnData = false;
            }
            return returnData;
        }

        #region CSV File
        /// <summary>
        /// Builds an export table for the given variant ids: one heading list and one row of string
        /// cells per exportable variant. Ids that are missing or deleted, or that point to no live
        /// article, are skipped without a row. Any exception discards everything built so far and
        /// returns an empty model.
        /// </summary>
        public ArticleProductExportStringModel ProductVariationsCSVFile(List<string> ExportIds)
        {
            ArticleProductExportStringModel objRes = new ArticleProductExportStringModel();
            try
            {
                if(ExportIds != null && ExportIds.Count > 0)
                {
                    // HeadingIndex works as a one-time switch: headings are written for the first
                    // variant whose article has attribute definitions, and never again.
                    int HeadingIndex = 1;
                    // SrIndex counts emitted rows, not input ids, so skipped ids leave no gaps;
                    // for ids [a, b, c] where b is deleted, a gets Sr 1 and c gets Sr 2.
                    int SrIndex = 0;

                    foreach (string item in ExportIds)
                    {
                        Entities.AttributeValueMapping objAttributeValueMapp = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == item).FirstOrDefault();
                        if (objAttributeValueMapp != null && !string.IsNullOrEmpty(objAttributeValueMapp.ArticleID))
                        {
                            Entities.ArticleProduct objArticleProduct = _articleProduct.Find(x => x.IsDeleted == false && x._id == objAttributeValueMapp.ArticleID).FirstOrDefault();
                            if (objArticleProduct != null)
                            {
                                #region  Attributes

                                var filteru1 = Builders<Entities.ArticleProductAttribute>.Filter.Where(x => x.IsDeleted == false && x.ArticleID == objAttributeValueMapp.ArticleID);
                                // Attribute definitions are sorted by creation date so their
                                // positions line up with AttributeValue1 to AttributeValue5 of the
                                // variant.
                                List<Entities.ArticleProductAttribute> lstDataAttributesData = _articleProductAttribute.Find(filteru1).ToList().OrderBy(x => x.CreatedDate).ToList();
                                // Variants before the first article with definitions still produce
                                // rows, but headings come only from that first article.
                                if (lstDataAttributesData != null && lstDataAttributesData.Count > 0 && HeadingIndex == 1)
                                {
                                    objRes.HeadingList.Add("Sr");
                                    objRes.HeadingList.Add("Product Name");
                                    objRes.HeadingList.Add("Article Number");
                                    objRes.HeadingList.Add("Category Name");
                                    objRes.HeadingList.Add("Sub Category Name");
                                    objRes.HeadingList.Add("Owner Name");

                                    // Heading names are picked by position; when a value slot is
                                    // set but the article has fewer definitions than that
                                    // position, the indexer throws and the catch returns an empty
                                    // export.
                                    if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue1))
                                    {
                                        objRes.HeadingList.Add(lstDataAttributesData[0].AttributeName);
                                    }
                                    if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue2))
                                    {
                                        objRes.HeadingList.Add(lstDataAttributesData[1].AttributeName);
                                    }
                                    if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue3))
                                    {
                                        objRes.HeadingList.Add(lstDataAttributesData[2].AttributeName);
                                    }
                                    if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue4))
                                    {
                                        objRes.HeadingList.Add(lstDataAttributesData[3].AttributeName);
                                    }
                                    if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue5))
                                    {
                                        objRes.HeadingList.Add(lstDataAttributesData[4].AttributeName);
                                    }
                                    objRes.HeadingList.Add("Total scans");
                                    objRes.HeadingList.Add("Created Date");
                                    HeadingIndex++;
                                }
                                ArticleProductExportResultStringModel objExportResult = new ArticleProductExportResultStringModel();
                                // Sr is one-based: the first emitted row gets "1".
                                objExportResult.ResultList.Add(Convert.ToString(SrIndex + 1));
                                if (!string.IsNullOrEmpty(objArticleProduct.ArticleName))
                                {
                                    objExportResult.ResultList.Add(objArticleProduct.ArticleName);
                                }
                                else
                                {
                                    objExportResult.ResultList.Add("");
                                }
                                if (!string.IsNullOrEmpty(objArticleProduct.ArticleNumber))
                                {
                                    objExportResult.ResultList.Add(objArticleProduct.ArticleNumber);
                                }
                                else
                                {
                                    objExportResult.ResultList.Add("");
                                }
                                // The subcategory is read only when a category is present, so a
                                // missing category always gives two empty cells and every row
                                // keeps the category and subcategory columns.
                                if(objArticleProduct.Categorydetail != null)
                                {
                                    objExportResult.ResultList.Add(objArticleProduct.Categorydetail.Name);
                                    if (objArticleProduct.SubCategoryDetail != null)
                                    {
                                        objExportResult.ResultList.Add(objArticleProduct.SubCategoryDetail.Name);
                                    }
                                    else
                                    {
                                        objExportResult.ResultList.Add("");
                                    }
                                }
                                else
                                {
                                    objExportResult.ResultList.Add("");
                                    objExportResult.ResultList.Add("");
                                }
                                // The owner is looked up per row among non-deleted user companies;
                                // a missing owner gives an empty cell, otherwise first name and
                                // last name joined by a space.
                                var owner = _userCompany.Find(x => x.IsDeleted == false && x._id == objArticleProduct.UserCompanyID).FirstOrDefault();
                                objExportResult.ResultList.Add(owner != null ? owner.Name + " " + owner.LastName : "");
                                // Empty attribute values add no cell, so the cell count of a row
                                // depends on how many of the five values are set.
                                if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue1))
                                {
                                    objExportResult.ResultList.Add(objAttributeValueMapp.AttributeValue1);
                                }
                                if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue2))
                                {
                                    objExportResult.ResultList.Add(objAttributeValueMapp.AttributeValue2);
                                }
                                if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue3))
                                {
                                    objExportResult.ResultList.Add(objAttributeValueMapp.AttributeValue3);
                                }
                                if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue4))
                                {
                                    objExportResult.ResultList.Add(objAttributeValueMapp.AttributeValue4);
                                }
                                if (!string.IsNullOrEmpty(objAttributeValueMapp.AttributeValue5))
                                {
                                    objExportResult.ResultList.Add(objAttributeValueMapp.AttributeValue5);
                                }
                                objExportResult.ResultList.Add(Convert.ToString(objAttributeValueMapp.TotalScans));
                                // ToShortDateString formats with the current culture, so the date
                                // text depends on the server locale.
                                objExportResult.ResultList.Add(objAttributeValueMapp.CreatedDate.ToShortDateString());
                                objRes.ResultList1.Add(objExportResult);
                                SrIndex++;

                                #endregion
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                objRes = new ArticleProductExportStringModel();
            }
            return objRes;
        }

        #endregion

        /// <summary>
        /// Sets the publish flag on one of the company's variants and mirrors it onto the parent
        /// product's default QR code resource. There is no try/catch here, so database exceptions
        /// reach the caller.
        /// </summary>
        public bool UpdateVariantisPublish(string id, string userCompanyID, bool isPublish)
        {
            // An empty id or company id returns false without querying.
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID))
            {
                var objData = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == id && x.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objData != null)
                {
                    objData.IsPublished = isPublish;
                    objData.UpdatedBy = userCompanyID;
                    objData.UpdatedDate = DateTime.Now;
                    // IsDeleted is reset to false, though the lookup already matched only
                    // non-deleted records.
                    objData.IsDeleted = false;
                    _attributeValueMap.ReplaceOne(x => x._id == objData._id, objData);

                    Entities.ArticleProduct objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == objData.ArticleID && m.UserCompanyID == userCompanyID).FirstOrDefault();
                    // Returns true once the variant is saved, whether or not a parent article or
                    // QR resource was found and updated.
                    if (objArticleProductDetail != null)
                    {
                        // Only articles flagged IsProduct propagate the flag to a QR code
                        // resource.
                        if (objArticleProductDetail.IsProduct)
                        {
                            string targetType = "ProductQrCodeAttributes";
                            // Matches a resource pointing at the article through either TargetID
                            // or MainTargetID, with a case-insensitive target type and no vendor,
                            // manufacture date or batch number; when several match, only the first
                            // is updated.
                            Entities.QrCodeResource qrCodeResourceData = _qrCodeResource.Find(x => (x.TargetID == objArticleProductDetail._id || x.MainTargetID == objArticleProductDetail._id) && x.TargetType.ToLower() == targetType.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false && (x.VendorId == "" || x.VendorId == null) && x.Manufacturedate == null && (x.Batchnumber == null || x.Batchnumber == "")).FirstOrDefault();
                            if (qrCodeResourceData != null)
                            {
                                qrCodeResourceData.IsPublished = isPublish;
                                qrCodeResourceData.UpdatedBy = userCompanyID;
                                qrCodeResourceData.UpdatedDate = DateTime.Now;
                                _qrCodeResource.ReplaceOne(m => m._id == qrCodeResourceData._id, qrCodeResourceData);
                            }
                        }
                    }

                    return true;
                }
            }
            return false;

        }

        #region TotalScansUpdate
        /// <summary>
        /// Resets the scan counter to zero on every non-deleted variant and returns true once at
        /// least one document was written.
        /// </summary>
        public bool UpdateAllAttributeTotalScans()
        {
            bool res = false;
            try
            {
                // Loads every live variant into memory, then replaces each one separately, so
                // large collections mean one round trip per document.
                List<Entities.AttributeValueMapping> lstAttributeValueMapping = _attributeValueMap.Find(m => m.IsDeleted == false).ToList();
                if (lstAttributeValueMapping != null && lstAttributeValueMapping.Count > 0)
                {
                    foreach (Entities.AttributeValueMapping item in lstAttributeValueMapping)
                    {
                        item.TotalScans = 0;
                        // Each write is independent; if one throws, the method returns false but
                        // the counters already reset stay at zero.
                        _attributeValueMap.ReplaceOne(m => m._id == item._id, item);
                        res = true;
                    }
                }
            }
            catch (Exception)
            {
                res = false;
            }
            return res;
        }

        #endregion

        /// <summary>
        /// Removes the IsDeleted field from every document in the variant collection, deleted or
        /// not. After this, the IsDeleted == false filters used elsewhere no longer match those
        /// documents unless the field is written again.
        /// </summary>
        public string RemoveAttributeValueMapTableFieldFromDateBase()
        {
            string Response = "";
            try
            {
                // An empty filter matches all documents, so the unset is collection-wide.
                var filter = Builders<Entities.AttributeValueMapping>.Filter.Empty;
                var update = Builders<Entities.AttributeValueMapping>.Update.Unset(u => u.IsDeleted);
               UpdateResult result = _attributeValueMap.UpdateMany(filter, update);
                // Success is reported only when every matched document was modified; for example,
                // 10 matched with 7 modified (3 already without the field) leaves the response
                // empty.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    Response = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                // The exception message itself is returned as the response text instead of being
                // thrown.
                Response = ex.Message;
            }
            return Response;
        }
    }
}
