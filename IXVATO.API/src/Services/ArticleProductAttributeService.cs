/*
 * Stores and reads an article's attributes, the values allowed for each attribute, and the value
 * combinations (variants), each with its own price, quantity, SKU and image. These live in three
 * MongoDB collections, and every record is keyed by ArticleID and UserCompanyID. Nothing is
 * physically removed: deleting sets IsDeleted, and reads filter on IsDeleted == false.
 * GenerateCombinationList returns the same AttributesCombinationModel shape that
 * CreateArticleMappingAttributeList saves, UpdateAttributeValueMappList edits by mapping id, and
 * LoadArticleAttributeList rebuilds. Each public method catches every exception and returns a
 * default (empty list, new object, empty string or false) rather than throwing.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    /// <summary>
    /// The service holds no per-request state beyond the four collection handles, so its methods
    /// can be called in any order.
    /// </summary>
    public class ArticleProductAttributeService
    {
        /// <summary>
        /// Attribute definitions such as a name, one document per attribute of an article.
        /// </summary>
        private readonly IMongoCollection<ArticleProductAttribute> _articleProductAttribute;
        /// <summary>
        /// Individual values of an attribute; each points back to its attribute through
        /// AttributeID.
        /// </summary>
        private readonly IMongoCollection<AttributeValue> _attributeValue;
        /// <summary>
        /// Variant rows holding up to five attribute values plus price, quantity, SKU and image
        /// path.
        /// </summary>
        private readonly IMongoCollection<AttributeValueMapping> _attributeValueMap;
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        /// <summary>
        /// Each instance builds its own MongoClient from the settings and resolves all four
        /// collections once, using the collection names from the settings object.
        /// </summary>
        public ArticleProductAttributeService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _articleProductAttribute = database.GetCollection<ArticleProductAttribute>(settings.ArticleProductAttributeCollectionName);
            _attributeValue = database.GetCollection<AttributeValue>(settings.AttributeValueCollectionName);
            _attributeValueMap = database.GetCollection<AttributeValueMapping>(settings.AttributeValueMappingCollectionName);
            _articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
        }
        /// <summary>
        /// Returns the live attributes of one article for one company, oldest first; an exception
        /// yields an empty list.
        /// </summary>
        public List<ArticleProductAttribute> GetAllArticleAttribute(string articleProductID, string userCompanyID)
        {
            var objList = new List<ArticleProductAttribute>();
            try
            {
                var filter = Builders<ArticleProductAttribute>.Filter.Where(m => m.IsDeleted == false && m.ArticleID == articleProductID && m.UserCompanyID == userCompanyID);
                // Sorting is done in memory after ToList, so the whole matching set is fetched
                // before ordering by CreatedDate.
                objList = _articleProductAttribute.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception)
            {
                objList = new List<ArticleProductAttribute>();
            }
            return objList;
        }
        /// <summary>
        /// Returns the matching live attribute, or null when no document matches, because
        /// FirstOrDefault gives null; only an exception yields a blank new object.
        /// </summary>
        public ArticleProductAttribute GetArticleAttributeByID(string id, string userCompanyID)
        {
            var objList = new ArticleProductAttribute();
            try
            {
                objList = _articleProductAttribute.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception)
            {
                objList = new ArticleProductAttribute();
            }
            return objList;
        }
        /// <summary>
        /// Inserts the caller's object after stamping audit fields and returns that same instance;
        /// on failure it returns a blank object instead.
        /// </summary>
        public ArticleProductAttribute CreateArticleAttribute(ArticleProductAttribute objArticleProductAttribute)
        {
            var outResult = new ArticleProductAttribute();
            try
            {
                // Clearing the id means an id sent by the caller is not reused for the new
                // document.
                objArticleProductAttribute._id = null;
                // Audit fields record the company id, not a user id, as the author.
                objArticleProductAttribute.CreatedBy = objArticleProductAttribute.UserCompanyID;
                objArticleProductAttribute.CreatedDate = DateTime.Now;
                objArticleProductAttribute.UpdatedBy = objArticleProductAttribute.UserCompanyID;
                objArticleProductAttribute.UpdatedDate = DateTime.Now;
                objArticleProductAttribute.IsDeleted = false;
                _articleProductAttribute.InsertOne(objArticleProductAttribute);
                outResult = objArticleProductAttribute;
            }
            catch (Exception)
            {
                outResult = new ArticleProductAttribute();
            }
            return outResult;
        }
        /// <summary>
        /// Returns the attribute's id when a live document with that id and company was replaced,
        /// and an empty string when none was found or the write failed.
        /// </summary>
        public string UpdateArticleAttribute(ArticleProductAttribute objArticleProductAttribute)
        {
            var result = string.Empty;
            try
            {
                // The stored copy is read first so its creation stamps can be carried over; a
                // missing, deleted or other-company document means no write happens.
                var objAttr = _articleProductAttribute.Find(m => m.IsDeleted == false && m._id == objArticleProductAttribute._id && m.UserCompanyID == objArticleProductAttribute.UserCompanyID).FirstOrDefault();
                if (objAttr != null)
                {
                    objArticleProductAttribute.UpdatedBy = objArticleProductAttribute.UserCompanyID;
                    objArticleProductAttribute.UpdatedDate = DateTime.Now;
                    // Creation fields come from the stored document, so values sent by the caller
                    // for them are ignored.
                    objArticleProductAttribute.CreatedBy = objAttr.CreatedBy;
                    objArticleProductAttribute.CreatedDate = objAttr.CreatedDate;
                    // Forcing IsDeleted false means an update can never soft-delete through this
                    // path.
                    objArticleProductAttribute.IsDeleted = false;
                    _articleProductAttribute.ReplaceOne(m => m._id == objArticleProductAttribute._id && m.UserCompanyID == objAttr.UserCompanyID, objArticleProductAttribute);
                    result = objArticleProductAttribute._id;
                }
            }
            catch (Exception)
            {
                result = string.Empty;
            }
            return result;
        }
        /// <summary>
        /// Soft-deletes one attribute by setting IsDeleted, returning true only when a live
        /// matching document was found and replaced.
        /// </summary>
        public bool DeleteArticleAttribute(string id, string userCompanyID)
        {
            var result = false;
            try
            {
                // The company check happens in this lookup; the replace below matches on id alone.
                var objAttr = _articleProductAttribute.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objAttr != null)
                {
                    objAttr.UpdatedBy = userCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = true;
                    _articleProductAttribute.ReplaceOne(m => m._id == objAttr._id, objAttr);
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Builds every combination of the value lists in objList, one list per attribute slot, and
        /// returns them as blank variants together with the input list.
        /// </summary>
        public AttributesCombinationModel GenerateCombinationList(List<AttributeModel> objList)
        {
            var outResult = new AttributesCombinationModel();
            // The input list is attached before the try, so the caller gets it back even if
            // combination building fails.
            outResult.AttributeMappingList = objList;
            try
            {
                var Attribute1List = new List<string>();
                var Attribute2List = new List<string>();
                var Attribute3List = new List<string>();
                var Attribute4List = new List<string>();
                var Attribute5List = new List<string>();

                if (objList != null && objList.Count > 0)
                {
                    // The slot is the item's position in objList, counted from 1, and it advances
                    // even for items without values.
                    int i = 1;
                    foreach (var item in objList)
                    {
                        // An item with a null or empty otherList leaves its slot list empty; for
                        // example, if the second item has no values, only the single-attribute
                        // branch below can match even when items three to five have values.
                        if (item.otherList != null && item.otherList.Count > 0)
                        {
                            if (i == 1)
                            {
                                Attribute1List = item.otherList.ToList();
                            }
                            else if (i == 2)
                            {
                                Attribute2List = item.otherList.ToList();
                            }
                            else if (i == 3)
                            {
                                Attribute3List = item.otherList.ToList();
                            }
                            else if (i == 4)
                            {
                                Attribute4List = item.otherList.ToList();
                            }
                            else if (i == 5)
                            {
                                // Items after the fifth are counted but never stored, so at most
                                // five attributes take part.
                                Attribute5List = item.otherList.ToList();
                            }
                        }
                        i = i + 1;
                    }

                    // Stays empty when the first slot has no values, because every branch below
                    // requires Attribute1List to be non-empty.
                    var combinationlist = new List<AttrCombination>();

                    // Branches are tried from five slots down to one; the first one whose leading
                    // slots are all non-empty wins, and any later non-empty slots are ignored.
                    if (Attribute1List.Count > 0 && Attribute2List.Count > 0 && Attribute3List.Count > 0 && Attribute4List.Count > 0 && Attribute5List.Count > 0)
                    {
                        // Nested from clauses form the cross product with the first list as the
                        // outer loop; for example, sizes [S, M] and colours [Red, Blue] give
                        // S/Red, S/Blue, M/Red, M/Blue. Null values in any slot drop their
                        // combinations.
                        combinationlist = (from attr1 in Attribute1List.Where(attr1 => attr1 != null)
                                           from attr2 in Attribute2List
                                           from attr3 in Attribute3List
                                           from attr4 in Attribute4List
                                           from attr5 in Attribute5List
                                           select new { attr1, attr2, attr3, attr4, attr5 })
                            .Where(c => c.attr2 != null && c.attr3 != null && c.attr4 != null && c.attr5 != null)
                                 .Select(c => new AttrCombination
                                 {
                                     AttributeValue1 = c.attr1,
                                     AttributeValue2 = c.attr2,
                                     AttributeValue3 = c.attr3,
                                     AttributeValue4 = c.attr4,
                                     AttributeValue5 = c.attr5,
                                     id = "",
                                     AttributeImagePath = "",
                                     Price = "0.00",
                                     QTY = 0,
                                     SKU = "0",
                                     Barcode="0"
                                 }).ToList();
                    }
                    else if (Attribute1List.Count > 0 && Attribute2List.Count > 0 && Attribute3List.Count > 0 && Attribute4List.Count > 0)
                    {
                        // Four slots in use; the fifth value is set to an empty string so saved
                        // rows have no null slot.
                        combinationlist = (from attr1 in Attribute1List.Where(attr1 => attr1 != null)
                                           from attr2 in Attribute2List
                                           from attr3 in Attribute3List
                                           from attr4 in Attribute4List
                                           select new { attr1, attr2, attr3, attr4 })
                            .Where(c => c.attr2 != null && c.attr3 != null && c.attr4 != null)
                                 .Select(c => new AttrCombination
                                 {
                                     AttributeValue1 = c.attr1,
                                     AttributeValue2 = c.attr2,
                                     AttributeValue3 = c.attr3,
                                     AttributeValue4 = c.attr4,
                                     AttributeValue5 = "",
                                     id = "",
                                     AttributeImagePath = "",
                                     Price = "0.00",
                                     QTY = 0,
                                     SKU = "0",
                                     Barcode = "0"
                                 }).ToList();
                    }
                    else if (Attribute1List.Count > 0 && Attribute2List.Count > 0 && Attribute3List.Count > 0)
                    {
                        // Three slots in use; slots four and five become empty strings.
                        combinationlist = (from attr1 in Attribute1List.Where(attr1 => attr1 != null)
                                           from attr2 in Attribute2List
                                           from attr3 in Attribute3List
                                           select new { attr1, attr2, attr3 })
                            .Where(c => c.attr2 != null && c.attr3 != null)
                                 .Select(c => new AttrCombination
                                 {
                                     AttributeValue1 = c.attr1,
                                     AttributeValue2 = c.attr2,
                                     AttributeValue3 = c.attr3,
                                     AttributeValue4 = "",
                                     AttributeValue5 = "",
                                     id = "",
                                     AttributeImagePath = "",
                                     Price = "0.00",
                                     QTY = 0,
                                     SKU = "0",
                                     Barcode = "0"
                                 }).ToList();
                    }
                    else if (Attribute1List.Count > 0 && Attribute2List.Count > 0)
                    {
                        // Two slots in use; three times two values, for example, give six rows.
                        combinationlist = (from attr1 in Attribute1List.Where(attr1 => attr1 != null)
                                           from attr2 in Attribute2List
                                           select new { attr1, attr2 })
                            .Where(c => c.attr2 != null)
                                 .Select(c => new AttrCombination
                                 {
                                     AttributeValue1 = c.attr1,
                                     AttributeValue2 = c.attr2,
                                     AttributeValue3 = "",
                                     AttributeValue4 = "",
                                     AttributeValue5 = "",
                                     id = "",
                                     AttributeImagePath = "",
                                     Price = "0.00",
                                     QTY = 0,
                                     SKU = "0",
                                     Barcode = "0"
                                 }).ToList();
                    }
                    else if (Attribute1List.Count > 0)
                    {
                        // A single slot gives one variant per non-null value, with no cross
                        // product.
                        combinationlist = (from attr1 in Attribute1List.Where(attr1 => attr1 != null)
                                           select new { attr1 })
                                 .Select(c => new AttrCombination
                                 {
                                     AttributeValue1 = c.attr1,
                                     AttributeValue2 = "",
                                     AttributeValue3 = "",
                                     AttributeValue4 = "",
                                     AttributeValue5 = "",
                                     id = "",
                                     AttributeImagePath = "",
                                     Price = "0.00",
                                     QTY = 0,
                                     SKU = "0",
                                     Barcode = "0"
                                 }).ToList();
                    }

                    // Only assigned when objList was non-empty; with a null or empty input the
                    // combination list is left at the model's default.
                    outResult.AttributeCombinationList = combinationlist;
                }
            }
            catch (Exception)
            {
                outResult.AttributeMappingList = objList;
            }
            return outResult;
        }
        /// <summary>
        /// Replaces the article's whole attribute setup: it soft-deletes all live attributes,
        /// values and mappings for the article and company, then inserts new ones from the model.
        /// </summary>
        public AttributesCombinationModel CreateArticleMappingAttributeList(AttributesCombinationModel objList)
        {
            var outList = new AttributesCombinationModel();
            try
            {
                // A null AttributeMappingList skips every step, including the deletions, and an
                // empty model is returned.
                if (objList.AttributeMappingList != null)
                {
                    var itemFilter = Builders<ArticleProductAttribute>.Filter.Where(x => x.ArticleID == objList.ArticleID && x.UserCompanyID == objList.UserCompanyID && x.IsDeleted == false);
                    // Every live attribute of the article is retired here, regardless of whether
                    // the new list still contains it, so ids from earlier saves no longer resolve
                    // afterwards.
                    var itemListDeleted = _articleProductAttribute.Find(itemFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (itemListDeleted != null)
                    {
                        foreach (var item in itemListDeleted)
                        {
                            item.UpdatedDate = DateTime.Now;
                            item.IsDeleted = true;
                            // Each write is a separate call with no session, so an exception
                            // partway through leaves earlier deletions and inserts in the database
                            // while an empty model is returned.
                            _articleProductAttribute.ReplaceOne(x => x._id == item._id, item);
                        }
                    }
                    var itemFilter1 = Builders<AttributeValue>.Filter.Where(x => x.ArticleID == objList.ArticleID && x.UserCompanyID == objList.UserCompanyID && x.IsDeleted == false);
                    // Values are matched by ArticleID rather than AttributeID, so every value of
                    // the article is retired in one pass.
                    var valueListDeleted = _attributeValue.Find(itemFilter1).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (valueListDeleted != null)
                    {
                        foreach (var item in valueListDeleted)
                        {
                            item.UpdatedDate = DateTime.Now;
                            item.IsDeleted = true;
                            _attributeValue.ReplaceOne(x => x._id == item._id, item);
                        }
                    }
                    var itemFilter2 = Builders<AttributeValueMapping>.Filter.Where(x => x.ArticleID == objList.ArticleID && x.UserCompanyID == objList.UserCompanyID && x.IsDeleted == false);
                    // Existing variant rows are retired the same way before new rows are written.
                    var mapDeleted = _attributeValueMap.Find(itemFilter2).ToList().OrderBy(x => x.CreatedDate).ToList();
                    if (valueListDeleted != null)
                    {
                        foreach (var item in mapDeleted)
                        {
                            item.UpdatedDate = DateTime.Now;
                            item.IsDeleted = true;
                            _attributeValueMap.ReplaceOne(x => x._id == item._id, item);
                        }
                    }

                    // One attribute document is inserted per entry in AttributeMappingList, with
                    // creation and update stamps set to the same moment.
                    foreach (var item in objList.AttributeMappingList)
                    {
                        ArticleProductAttribute attr = new ArticleProductAttribute();
                        attr.UserCompanyID = objList.UserCompanyID;
                        attr.AttributeName = item.name;
                        attr.ArticleID = objList.ArticleID;
                        attr.CreatedBy = objList.UserCompanyID;
                        attr.CreatedDate = DateTime.Now;
                        attr.UpdatedBy = objList.UserCompanyID;
                        attr.UpdatedDate = DateTime.Now;
                        attr.IsDeleted = false;
                        _articleProductAttribute.InsertOne(attr);
                        // Entries without values still get an attribute document but no value
                        // documents.
                        var otherList = item.otherList?.ToList();
                        if (otherList != null && otherList.Count > 0)
                        {
                            foreach (var value in otherList)
                            {
                                AttributeValue at = new AttributeValue();
                                at.UserCompanyID = objList.UserCompanyID;
                                at.AttributeID = attr._id;
                                // When the insert has left an id on attr, the just-inserted
                                // attribute is read back and embedded in each value document;
                                // otherwise a blank attribute object is embedded.
                                if (!String.IsNullOrEmpty(attr._id))
                                    at.ArticleProductAttribute = _articleProductAttribute.Find(m => m._id == attr._id && m.IsDeleted == false).FirstOrDefault();
                                else
                                    at.ArticleProductAttribute = new ArticleProductAttribute();
                                // Each value string becomes its own document linked to the new
                                // attribute through AttributeID.
                                at.Value = value;
                                at.ArticleID = objList.ArticleID;
                                at.CreatedBy = objList.UserCompanyID;
                                at.CreatedDate = DateTime.Now;
                                at.UpdatedBy = objList.UserCompanyID;
                                at.UpdatedDate = DateTime.Now;
                                at.IsDeleted = false;
                                _attributeValue.InsertOne(at);
                            }
                        }
                    }
                    // Variant rows are written only when a combination list is present; without
                    // one the attributes and values above are still saved, but an empty model is
                    // returned.
                    if (objList.AttributeCombinationList != null)
                    {
                        foreach (var item in objList.AttributeCombinationList)
                        {
                            AttributeValueMapping map = new AttributeValueMapping();
                            map.AttributeValue1 = item.AttributeValue1;
                            map.AttributeValue2 = item.AttributeValue2;
                            map.AttributeValue3 = item.AttributeValue3;
                            map.AttributeValue4 = item.AttributeValue4;
                            map.AttributeValue5 = item.AttributeValue5;
                            map.AttributeImagePath = item.AttributeImagePath;
                            map.ArticleID = objList.ArticleID;
                            map.UserCompanyID = objList.UserCompanyID;
                            // New variants are marked published as soon as they are saved.
                            map.IsPublished = true;
                            map.SKU = item.SKU;
                            map.Qty = item.QTY;
                            map.Price = item.Price;
                            map.IsDeleted = false;
                            map.CreatedBy = objList.UserCompanyID;
                            map.CreatedDate = DateTime.Now;
                            map.UpdatedBy = objList.UserCompanyID;
                            map.UpdatedDate = DateTime.Now;
                            _attributeValueMap.InsertOne(map);
                            // The new mapping id is written back into the caller's combination
                            // item, so the returned model can be passed straight to
                            // UpdateAttributeValueMappList.
                            item.id = map._id;
                        }
                        // The return value is the same model instance that was passed in, now
                        // carrying the mapping ids.
                        outList = objList;
                    }


                }
            }
            catch (Exception)
            {
                outList = new AttributesCombinationModel();
            }
            return outList;
        }
        /// <summary>
        /// Edits existing variant rows in place, matching each combination by its id and the
        /// model's company.
        /// </summary>
        public AttributesCombinationModel UpdateAttributeValueMappList(AttributesCombinationModel objModel)
        {
            var result = new AttributesCombinationModel();
            try
            {
                if (objModel.AttributeCombinationList != null && objModel.AttributeCombinationList.Count > 0)
                {
                    foreach (var item in objModel.AttributeCombinationList)
                    {
                        // Only live rows of this company are matched; an item whose id matches
                        // none is skipped without error.
                        var valueMapDetail = _attributeValueMap.Find(x => x.IsDeleted == false && x._id == item.id && x.UserCompanyID == objModel.UserCompanyID)
                            .FirstOrDefault();
                        if (valueMapDetail != null)
                        {
                            // All five value slots, the image, SKU, quantity and price are
                            // overwritten from the item, while creation stamps and IsPublished
                            // keep their stored values.
                            valueMapDetail.AttributeValue1 = item.AttributeValue1;
                            valueMapDetail.AttributeValue2 = item.AttributeValue2;
                            valueMapDetail.AttributeValue3 = item.AttributeValue3;
                            valueMapDetail.AttributeValue4 = item.AttributeValue4;
                            valueMapDetail.AttributeValue5 = item.AttributeValue5;
                            valueMapDetail.AttributeImagePath = item.AttributeImagePath;
                            valueMapDetail.SKU = item.SKU;
                            valueMapDetail.Qty = item.QTY;
                            valueMapDetail.Price = item.Price;
                            valueMapDetail.UpdatedBy = objModel.UserCompanyID;
                            valueMapDetail.UpdatedDate = DateTime.Now;
                            _attributeValueMap.ReplaceOne(x => x._id == valueMapDetail._id && x.UserCompanyID == valueMapDetail.UserCompanyID, valueMapDetail);
                        }
                        // The input model is returned as soon as the list is non-empty, whether or
                        // not any row matched; a null or empty list returns an empty model.
                        result = objModel;
                    }
                }
            }
            catch (Exception)
            {
                result = new AttributesCombinationModel();
            }
            return result;
        }
        /// <summary>
        /// Rebuilds the model that CreateArticleMappingAttributeList saved: attributes with their
        /// value lists, plus the live variant rows with their ids.
        /// </summary>
        public AttributesCombinationModel LoadArticleAttributeList(string ArticleID, string ArticleTypeID, string userCompanyID)
        {
            var outResult = new AttributesCombinationModel();
            try
            {
                var itemFilter = Builders<ArticleProductAttribute>.Filter.Where(m => m.ArticleID == ArticleID && m.IsDeleted == false && m.UserCompanyID == userCompanyID);
                // Attributes are ordered by CreatedDate in memory, which fixes the order used as
                // slot positions in GenerateCombinationList.
                var attributeList = _articleProductAttribute.Find(itemFilter).ToList<ArticleProductAttribute>().OrderBy(x => x.CreatedDate).ToList();

                // When the article has no live attributes the result is an empty model, without
                // ArticleID or variants, even if variant rows exist.
                if (attributeList != null && attributeList.Count > 0)
                {
                    var aList = new List<AttributeModel>();
                    foreach (var item in attributeList)
                    {
                        var attributeModel = new AttributeModel();
                        attributeModel.id = item._id;
                        attributeModel.name = item.AttributeName;

                        // One extra query per attribute loads its live values, ordered by creation
                        // time, from the server.
                        var valueList = _attributeValue.AsQueryable().Where(m => m.AttributeID == item._id && m.IsDeleted == false && m.UserCompanyID == userCompanyID).OrderBy(x => x.CreatedDate).ToList();
                        if (valueList != null && valueList.Count > 0)
                        {
                            var valList = new List<string>();
                            foreach (var value in valueList)
                            {
                                valList.Add(value.Value);
                            }
                            // otherList is only set when at least one value exists; otherwise it
                            // keeps the model's default.
                            attributeModel.otherList = valList;
                        }
                        aList.Add(attributeModel);
                    }

                    outResult.ArticleID = ArticleID;
                    // ArticleTypeID is not used in any query; it is only copied into the result.
                    outResult.ArticleTypeID = ArticleTypeID;
                    outResult.AttributeMappingList = aList;
                    // Variant rows are projected into AttrCombination inside the query and
                    // returned in database order; mapping id becomes id so later updates can find
                    // each row.
                    var mapList = _attributeValueMap.AsQueryable().Where(m => m.ArticleID == ArticleID && m.UserCompanyID == userCompanyID && m.IsDeleted == false).Select(m => new AttrCombination
                    {
                        AttributeValue1 = m.AttributeValue1,
                        AttributeValue2 = m.AttributeValue2,
                        AttributeValue3 = m.AttributeValue3,
                        AttributeValue4 = m.AttributeValue4,
                        AttributeValue5 = m.AttributeValue5,
                        AttributeImagePath = m.AttributeImagePath,
                        Price = m.Price,
                        QTY = m.Qty,
                        SKU = m.SKU,
                        id = m._id
                    }).ToList();

                    // The combination list is left at its default when the article has no live
                    // variant rows.
                    if (mapList != null && mapList.Count > 0)
                    {
                        outResult.AttributeCombinationList = mapList;
                    }

                }
            }
            catch (Exception)
            {
                outResult = new AttributesCombinationModel();
            }
            return outResult;
        }
        /// <summary>
        /// Same as GetAllArticleAttribute but without the company filter, so it returns the live
        /// attributes of the article for every company, oldest first.
        /// </summary>
        public List<ArticleProductAttribute> AppGetAllArticleAttributeWithOutUserCompanyId(string articleProductID)
        {
            var objList = new List<ArticleProductAttribute>();
            try
            {
                var filter = Builders<ArticleProductAttribute>.Filter.Where(m => m.IsDeleted == false && m.ArticleID == articleProductID);
                // As in the company-scoped version, all matches are loaded before sorting by
                // CreatedDate in memory.
                objList = _articleProductAttribute.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception)
            {
                objList = new List<ArticleProductAttribute>();
            }
            return objList;
        }
    }
}
