/*
 * Changes single groups of fields on stored article products in a MongoDB collection, each call
 * scoped to one document id and its owning company. Most methods load the document that is not
 * deleted, change a few fields, stamp audit fields and write the whole document back with
 * ReplaceOne. Lookups in the company, certificate, listing and QR code collections add embedded
 * data or copy a change across. Methods with a try block return an empty product or false on any
 * exception, while the display and publish toggles let exceptions propagate. The scan counter
 * instead runs one atomic FindOneAndUpdate.
 */
using AutoMapper.Internal;
using CsvHelper.Configuration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Numerics;
using System.Runtime;
using System.Runtime.Intrinsics.Arm;
using System.Web;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {


        /// <summary>
        /// Sets the size table content and its display flag on an article owned by the caller's
        /// company, and returns the stored document as written.
        /// </summary>
        public ArticleProduct UpdateArticleProductSizeTable(ArticleProduct objArticleProduct)
        {
            // Default result: callers get an empty product, not null, when no matching article
            // exists or the update throws.
            ArticleProduct articleProduct = new ArticleProduct();
            try
            {
                // The id and company must both match, so a company can only change its own
                // articles; customer wallet copies and soft-deleted documents are excluded.
                ArticleProduct objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();

                if (objAttr != null)
                {
                    // Refreshes the embedded company record from the company collection; if that
                    // company is missing or deleted, the previously embedded value is kept.
                    UserCompany UserDetail = _userCompany.Find(m => m._id == objAttr.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (UserDetail != null)
                    {
                        objAttr.UserDetail = UserDetail;
                    }

                    objAttr.SizeTabel = objArticleProduct.SizeTabel;
                    objAttr.IsSizeTabelDisplay = objArticleProduct.IsSizeTabelDisplay;
                    // UpdatedBy records the company id, not a user id, in every method here.
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    // Re-asserts the not-deleted state that the query filter already required.
                    objAttr.IsDeleted = false;


                    //Update Attribute in Product
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);

                    // Returning the stored object means the caller also sees the refreshed company
                    // details and every field not sent in the request.
                    articleProduct = objAttr;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the lookups or the replace is reported only as an empty product;
                // the exception is discarded.
                articleProduct = new ArticleProduct();
            }

            return articleProduct;
        }

        /// <summary>
        /// Copies three flags from the request (travel distance enabled, distance display, made-in
        /// display) onto the caller's article, following the same load, change and replace steps as
        /// the size table update.
        /// </summary>
        public ArticleProduct UpdateArticleProductDistance(ArticleProduct objArticleProduct)
        {
            ArticleProduct articleProduct = new ArticleProduct();
            try
            {
                ArticleProduct objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();

                if (objAttr != null)
                {
                    // Embedded company details are refreshed here as well, although the caller
                    // receives the request object below.
                    UserCompany UserDetail = _userCompany.Find(m => m._id == objAttr.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (UserDetail != null)
                    {
                        objAttr.UserDetail = UserDetail;
                    }

                    objAttr.IsTravelDistanceEnable = objArticleProduct.IsTravelDistanceEnable;
                    objAttr.IsArticleDistanceDisplay = objArticleProduct.IsArticleDistanceDisplay;
                    objAttr.IsEnableMadeIndisplay = objArticleProduct.IsEnableMadeIndisplay;
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;


                    //Update Attribute in Product
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);

                    // Returns the caller's own object, not the stored document, so the result
                    // holds only what the request carried and lacks the refreshed company details.
                    articleProduct = objArticleProduct;
                }
            }
            catch (Exception ex)
            {
                articleProduct = new ArticleProduct();
            }

            return articleProduct;
        }

        /// <summary>
        /// Replaces the article's embedded certificate list with the certificates whose ids are
        /// given. It returns true once the write is done and false when the article is missing or
        /// anything throws.
        /// </summary>
        public bool UpdateArticleProductCertificate(string id, List<string> CertificateIDList, string userCompanyID)
        {
            bool IsCertificatePublish = false;
            try
            {
                // Filters by the given company as well as the id, so only the company's own
                // non-wallet, non-deleted article can be found.
                ArticleProduct articleProduct = _articleProduct.Find(m => m._id == id && m.IsDeleted == false && m.IsCustomerWallet == false && m.UserCompanyID == userCompanyID).FirstOrDefault();

                // The company id check comes after the query, so an empty id still runs the lookup
                // but never leads to a write.
                if (articleProduct != null && !string.IsNullOrEmpty(userCompanyID))
                {
                    // The list is built from scratch, so an empty id list clears every certificate
                    // from the article.
                    List<Certificate> _listCertificate = new List<Certificate>();

                    // A null id list throws here, and the catch turns that into false.
                    if (CertificateIDList.Count > 0)
                    {
                        // Each id costs one query. Ids that are unknown, deleted or owned by
                        // another company are skipped silently, and a repeated id adds that
                        // certificate again.
                        foreach (string item in CertificateIDList)
                        {
                            //Certificate Detail
                            Certificate certificate = _certificate.Find(m => m.IsDeleted == false && m._id == item && m.UserCompanyID == userCompanyID).FirstOrDefault();
                            if (certificate != null)
                            {
                                _listCertificate.Add(certificate);
                            }
                        }
                    }

                    //upate certificate list
                    articleProduct.CertificateDetail = _listCertificate;
                    articleProduct.UpdatedBy = userCompanyID;
                    articleProduct.UpdatedDate = DateTime.Now;
                    articleProduct.IsDeleted = false;


                    //Update certificates in Product
                    _articleProduct.ReplaceOne(m => m._id == articleProduct._id, articleProduct);

                    // True means the write was issued, even if none of the ids resolved to a
                    // certificate.
                    IsCertificatePublish = true;
                }
            }
            catch (Exception ex)
            {
                IsCertificatePublish = false;
            }

            return IsCertificatePublish;
        }


        /// <summary>
        /// Sets or clears the article type from a listing entry chosen by id. The id must name a
        /// non-deleted generic listing in the "ArticleType" category.
        /// </summary>
        public ArticleProduct UpdateArticleType(ArticleProductDto objArticleProduct)
        {
            ArticleProduct articleProduct = new ArticleProduct();
            try
            {
                ArticleProduct objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();

                if (objAttr != null)
                {
                    // An empty type id clears the type in the same way as an unknown one: the id
                    // becomes null and the embedded listing becomes an empty object.
                    if (!string.IsNullOrEmpty(objArticleProduct.ArticleTypeID))
                    {
                        GenericListing genericListData = _genericListing.Find(m => m._id == objArticleProduct.ArticleTypeID && m.IsDeleted == false && m.Category == "ArticleType").FirstOrDefault();

                        if (genericListData != null)
                        {
                            // Stores both the id and a full copy of the listing entry, so reads
                            // need no join.
                            objAttr.ArticleTypeID = genericListData._id;
                            objAttr.ArticleType = genericListData;
                        }
                        else
                        {
                            objAttr.ArticleTypeID = null;
                            objAttr.ArticleType = new GenericListing();
                        }
                    }
                    else
                    {
                        objAttr.ArticleTypeID = null;
                        objAttr.ArticleType = new GenericListing();
                    }

                    // Unlike the sibling updates, this one does not refresh the embedded company
                    // details.
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;


                    //Update Attribute in Product
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);

                    // The stored document is returned with its resolved or cleared type.
                    articleProduct = objAttr;
                }
            }
            catch (Exception ex)
            {
                articleProduct = new ArticleProduct();
            }

            return articleProduct;
        }

        /// <summary>
        /// Sets the short description text and its display flag on the caller's article and returns
        /// the stored document, following the same steps as the size table update.
        /// </summary>
        public ArticleProduct UpdateArticleProductShortDescription(ArticleProduct objArticleProduct)
        {
            ArticleProduct articleProduct = new ArticleProduct();
            try
            {
                ArticleProduct objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == objArticleProduct._id && m.UserCompanyID == objArticleProduct.UserCompanyID).FirstOrDefault();

                if (objAttr != null)
                {
                    UserCompany UserDetail = _userCompany.Find(m => m._id == objAttr.UserCompanyID && m.IsDeleted == false).FirstOrDefault();
                    if (UserDetail != null)
                    {
                        objAttr.UserDetail = UserDetail;
                    }
                    objAttr.ShortDescription = objArticleProduct.ShortDescription;
                    objAttr.IsShortDescriptionDisplay = objArticleProduct.IsShortDescriptionDisplay;
                    objAttr.UpdatedBy = objArticleProduct.UserCompanyID;
                    objAttr.UpdatedDate = DateTime.Now;
                    objAttr.IsDeleted = false;


                    //Update Description in Product
                    _articleProduct.ReplaceOne(m => m._id == objAttr._id, objAttr);

                    articleProduct = objAttr;
                }
            }
            catch (Exception ex)
            {
                articleProduct = new ArticleProduct();
            }

            return articleProduct;
        }

        /// <summary>
        /// Switches one display flag, chosen by a case-insensitive type keyword, to isPublish.
        /// Empty arguments or a missing article give false. This query does not exclude customer
        /// wallet copies.
        /// </summary>
        public bool UpdateDisplaySetting(string id, string userCompanyID, string type, bool isPublish)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID) && !string.IsNullOrEmpty(type))
            {
                ArticleProduct objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();

                if (objArticleProductDetail != null)
                {
                    // For example, type "Price" with isPublish false lowers to "price" and hides
                    // the price. Note that "traveldistance" sets the enable flag while "distance"
                    // sets the distance display flag.
                    if (type.ToLower() == "nameandcat")
                    {
                        objArticleProductDetail.IsNameAndCatDisplay = isPublish;
                    }
                    else if (type.ToLower() == "price")
                    {
                        objArticleProductDetail.IsPriceDisplay = isPublish;
                    }
                    else if (type.ToLower() == "label")
                    {
                        objArticleProductDetail.IsLabelDisplay = isPublish;
                    }
                    else if (type.ToLower() == "sku")
                    {
                        objArticleProductDetail.IsSKUDisplay = isPublish;
                    }
                    else if (type.ToLower() == "sizetabel")
                    {
                        objArticleProductDetail.IsSizeTabelDisplay = isPublish;
                    }
                    else if (type.ToLower() == "certificate")
                    {
                        objArticleProductDetail.IsCertificateDisplay = isPublish;
                    }
                    else if (type.ToLower() == "traveldistance")
                    {
                        objArticleProductDetail.IsTravelDistanceEnable = isPublish;
                    }
                    else if (type.ToLower() == "enablemadein")
                    {
                        objArticleProductDetail.IsEnableMadeIndisplay = isPublish;
                    }
                    else if (type.ToLower() == "distance")
                    {
                        objArticleProductDetail.IsArticleDistanceDisplay = isPublish;
                    }
                    else if (type.ToLower() == "type")
                    {
                        objArticleProductDetail.IsArticleTypeDisplay = isPublish;
                    }
                    else if (type.ToLower() == "image")
                    {
                        objArticleProductDetail.IsArticleImageDisplay = isPublish;
                    }
                    else if (type.ToLower() == "shortdescription")
                    {
                        objArticleProductDetail.IsShortDescriptionDisplay = isPublish;
                    }
                    else if (type.ToLower() == "description")
                    {
                        objArticleProductDetail.IsArticleDescriptionDisplay = isPublish;
                    }
                    else if (type.ToLower() == "articlechat")
                    {
                        objArticleProductDetail.IsArticleChatDisplay = isPublish;
                    }
                    else if (type.ToLower() == "relatedproduct")
                    {
                        objArticleProductDetail.IsRelatedProductDisplay = isPublish;
                    }

                    //Update articke
                    objArticleProductDetail.UpdatedBy = userCompanyID;
                    objArticleProductDetail.UpdatedDate = DateTime.Now;
                    objArticleProductDetail.IsDeleted = false;
                    _articleProduct.ReplaceOne(m => m._id == objArticleProductDetail._id, objArticleProductDetail);
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Sets the article's published state and, for product articles, copies it onto the
        /// matching product QR code resource. Empty arguments or a missing article return false;
        /// exceptions are not caught.
        /// </summary>
        public bool UpdateArticlePublish(string id, string userCompanyID, bool isPublish)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID))
            {
                ArticleProduct objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();

                if (objArticleProductDetail != null)
                {
                    objArticleProductDetail.IsPublished = isPublish;

                    //Update articke
                    objArticleProductDetail.UpdatedBy = userCompanyID;
                    objArticleProductDetail.UpdatedDate = DateTime.Now;
                    objArticleProductDetail.IsDeleted = false;
                    // The article is saved before the QR code step, so a failure there leaves the
                    // article changed and throws to the caller.
                    _articleProduct.ReplaceOne(m => m._id == objArticleProductDetail._id, objArticleProductDetail);

                    // Update Publish Into Product
                    if (objArticleProductDetail.IsProduct == true)
                    {
                        // Both sides of the comparison are lowercased, so stored target types
                        // match whatever their case.
                        string targetType = "ProductQrCode";

                        //Get QR Code Resorce
                        QrCodeResource qrCodeResourceData = _qrCodeResource.Find(x => (x.TargetID == objArticleProductDetail._id || x.MainTargetID == objArticleProductDetail._id) && x.TargetType.ToLower() == targetType.ToLower() && x.UserCompanyID == userCompanyID && x.IsDeleted == false
                             && (x.VendorId == "" || x.VendorId == null) && x.Manufacturedate == null && (x.Batchnumber == null || x.Batchnumber == "")).FirstOrDefault();

                        // A product with no matching QR code resource still counts as success.
                        if (qrCodeResourceData != null)
                        {
                            qrCodeResourceData.IsPublished = isPublish;
                            qrCodeResourceData.UpdatedBy = userCompanyID;
                            qrCodeResourceData.UpdatedDate = DateTime.Now;
                            _qrCodeResource.ReplaceOne(m => m._id == qrCodeResourceData._id, qrCodeResourceData);
                        }
                    }

                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Adds one to the article's scan count and returns the updated document, or an empty
        /// product when the id or company is empty, nothing matches, or the call throws.
        /// </summary>
        public ArticleProduct UpdateArticleTotalScans(string id, string userCompanyID)
        {
            ArticleProduct articleProduct = new ArticleProduct();
            try
            {
                if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID))
                {
                    // No IsCustomerWallet filter, so scans on wallet copies are counted as well.
                    // The count is incremented in the database in one atomic update, and only
                    // the changed fields are written.
                    ArticleProduct objArticleProductDetail = _articleProduct.FindOneAndUpdate(
                        m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID,
                        Builders<ArticleProduct>.Update
                            .Inc(m => m.TotalScans, 1)
                            .Set(m => m.UpdatedBy, userCompanyID)
                            .Set(m => m.UpdatedDate, DateTime.Now)
                            .Set(m => m.IsDeleted, false),
                        new FindOneAndUpdateOptions<ArticleProduct> { ReturnDocument = ReturnDocument.After });

                    // A null result means no document matched the id, company and not-deleted
                    // filter, and the empty default is returned.
                    if (objArticleProductDetail != null)
                    {


                        articleProduct = objArticleProductDetail;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the driver are discarded and reported as an empty product, the
                // same as no match.
                articleProduct = new ArticleProduct();
            }

            return articleProduct;
        }

    }
}
