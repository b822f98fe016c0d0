/*
 * Soft-deletes one article or product and everything attached to it, and gives back the storage
 * and QR code allowances it used. DeleteArticleProduct first resolves the caller's company and the
 * feature record of its newest paid package, using the parent company's package for a
 * sub-organization. It then loads the article and works through its short URL, segments with their
 * files and links, size tables, images, attributes, attribute values, value mappings with their QR
 * codes and scans, and certificates, setting IsDeleted, UpdatedBy and UpdatedDate on each. One
 * UserPackageFeature instance is shared by all these steps: each freed file or QR code lowers its
 * counters in memory, and the whole record is written back right away, so the stored counters
 * follow the running total. Any failure returns false, and nothing here undoes the writes already
 * made.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using MongoDB.Bson;
using IXVATO.API.Models;
using IXVATO.API.Entities;
using System.Security.Claims;
using System.Data;
#pragma warning disable

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        /// <summary>
        /// Returns true only when a live company, a usable package feature record and a matching
        /// article owned by that company are all found and every cascading step finishes. Every
        /// other outcome, including a thrown exception, yields false. The id is the article's _id,
        /// and userCompanyID is both the owner filter and the value stamped into UpdatedBy on each
        /// flagged record.
        /// </summary>
        public async Task<bool> DeleteArticleProduct(string id, string userCompanyID)
        {
            // Starts false so that each early exit and the catch block simply leave or reset it;
            // only the full success path sets it to true.
            bool retval = false;
            try
            {
                // A null or empty company id stops here with false, before any database read.
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    // Only non-deleted company records are considered, so a company that is itself
                    // flagged as deleted finds nothing and gets false.
                    UserCompany UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        // Starts as an empty instance whose _id is unset. If neither branch below
                        // finds a paid package, that unset _id makes the check after the branches
                        // fail, and the method returns false. When a package is found, this is
                        // replaced by the Find result, which may be null.
                        UserPackageFeature UPFDetail = new UserPackageFeature();
                        ///////-------For sub organizartion-------//////////
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            // A company with a ParentID is treated as a sub-organization and has
                            // no quota of its own here. The parent's paid packages are loaded
                            // instead, so every counter freed by this deletion is returned to the
                            // parent's feature record.
                            var userPackageResult = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID && x.PaymentStatus == "Paid")
                              .ToListAsync();

                            var userPackageDetails = userPackageResult;
                            if (userPackageDetails.Count() > 0)
                            {
                                // When several paid packages exist, the one with the latest
                                // CreatedDate wins. For example, of two packages created one after
                                // the other, the second is chosen, and only its feature record is
                                // adjusted.
                                var userPackageDetail = userPackageDetails.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    // Takes the first non-deleted feature record linked to that
                                    // package; only one is used even if several match.
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }
                        }
                        else
                        {
                            // A top-level company uses its own paid packages, chosen the same way:
                            // the newest by CreatedDate, then that package's first live feature
                            // record.
                            var userPackageResult = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id && x.PaymentStatus == "Paid")
                              .ToListAsync();
                            var userPackageDetails = userPackageResult;
                            if (userPackageDetails.Count() > 0)
                            {
                                var userPackageDetail = userPackageDetails.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }
                        }
                        // Without a feature record that has an _id, there are no counters to give
                        // back, so the article is left untouched and the method falls through to
                        // false.
                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                        {
                            // The article must be live, must not be a customer wallet entry, and
                            // must be owned by the calling company itself. A sub-organization
                            // therefore cannot remove its parent's articles this way, and a wallet
                            // article gives false.
                            ArticleProduct objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                            if (objAttr != null && !string.IsNullOrEmpty(objAttr._id))
                            {
                                // Only the first live short URL mapped to the article is flagged;
                                // if several share this MapId, the rest stay active.
                                var articleshorturl = await _shorturl.Find(x => x.MapId == objAttr._id && x.IsDeleted == false)
                           .FirstOrDefaultAsync();
                                if (articleshorturl != null && !string.IsNullOrEmpty(articleshorturl._id))
                                {
                                    articleshorturl.IsDeleted = true;
                                    articleshorturl.UpdatedDate = DateTime.Now;
                                    articleshorturl.UpdatedBy = userCompanyID;
                                    _shorturl.ReplaceOne(x => x._id == articleshorturl._id, articleshorturl);
                                }
                                // Segments are matched on ArticleID and owner. Each segment's
                                // images, videos, documents and external links are soft-deleted
                                // before the segment itself is flagged.
                                var filtersegment = Builders<ArticleProductSegment>.Filter.Where(x => x.ArticleID == objAttr._id && x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                                // The query returns all matches, and the oldest-first ordering is
                                // applied in memory; that order only decides which segments are
                                // processed first.
                                var arSeg = _articleProductSegment.Find(filtersegment).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (arSeg != null && arSeg.Count > 0)
                                {
                                    foreach (var item in arSeg)
                                    {

                                        // FileType is lower-cased before the comparison, so a
                                        // stored type in any casing matches the lower-case
                                        // literal. The same matching is used for every file type
                                        // below.
                                        var filterimage = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentimage");
                                        var segmentimage = _fileUpload.Find(filterimage).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (segmentimage != null && segmentimage.Count > 0)
                                        {
                                            foreach (var image in segmentimage)
                                            {
                                                // A file with a FileSize of zero or less leaves the
                                                // counter unchanged but is still removed and
                                                // flagged. Example: with DataStorageCountUsed at
                                                // 5000 and an image of 1200, the record becomes 3800
                                                // and is written back at once.
                                                if (image.FileSize > 0)
                                                {
                                                    UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - image.FileSize;
                                                    UPFDetail.UpdatedDate = DateTime.Now;
                                                    // The whole feature record is replaced after each
                                                    // file, so the stored counter tracks the running
                                                    // total rather than being saved once at the end.
                                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                }
                                                // The blob is removed before the file record is
                                                // flagged. If this call throws, the method ends in
                                                // the catch block with the record still live but its
                                                // size already subtracted and saved.
                                                await RemovedBlobFileAsync(image.FilePath);
                                                image.IsDeleted = true;
                                                image.UpdatedBy = userCompanyID;
                                                image.UpdatedDate = DateTime.Now;
                                                _fileUpload.ReplaceOne(x => x._id == image._id, image);
                                            }
                                        }
                                        // Videos follow the same steps as images: subtract
                                        // FileSize when it is positive, remove the blob, then flag
                                        // and save the record.
                                        var filtervideo = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentvideo");
                                        var segmentvideo = _fileUpload.Find(filtervideo).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (segmentvideo != null && segmentvideo.Count > 0)
                                        {
                                            foreach (var video in segmentvideo)
                                            {
                                                if (video.FileSize > 0)
                                                {
                                                    UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - video.FileSize;
                                                    UPFDetail.UpdatedDate = DateTime.Now;
                                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                }
                                                await RemovedBlobFileAsync(video.FilePath);
                                                video.IsDeleted = true;
                                                video.UpdatedBy = userCompanyID;
                                                video.UpdatedDate = DateTime.Now;
                                                _fileUpload.ReplaceOne(x => x._id == video._id, video);
                                            }
                                        }
                                        // Documents attached to the segment are handled the same
                                        // way, again lowering the shared feature record one file
                                        // at a time.
                                        var filterdocument = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentdocument");
                                        var segmentdocument = _fileUpload.Find(filterdocument).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (segmentdocument != null && segmentdocument.Count > 0)
                                        {
                                            foreach (var Document in segmentdocument)
                                            {
                                                if (Document.FileSize > 0)
                                                {
                                                    UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - Document.FileSize;
                                                    UPFDetail.UpdatedDate = DateTime.Now;
                                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                }
                                                await RemovedBlobFileAsync(Document.FilePath);
                                                Document.IsDeleted = true;
                                                Document.UpdatedBy = userCompanyID;
                                                Document.UpdatedDate = DateTime.Now;
                                                _fileUpload.ReplaceOne(x => x._id == Document._id, Document);
                                            }
                                        }
                                        // External links carry no storage size, so they are only
                                        // flagged. They are matched on the segment id and the
                                        // owner.
                                        var filterlink = Builders<ExternalLink>.Filter.Where(x => x.ArticleSegmentID == item._id && x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                                        var externallinks = _externalLink.Find(filterlink).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (externallinks != null && externallinks.Count > 0)
                                        {
                                            foreach (var Link in externallinks)
                                            {
                                                Link.IsDeleted = true;
                                                Link.UpdatedBy = userCompanyID;
                                                Link.UpdatedDate = DateTime.Now;
                                                _externalLink.ReplaceOne(x => x._id == Link._id, Link);
                                            }
                                        }
                                        // The segment is flagged last, after all its file and link
                                        // children have been processed.
                                        item.IsDeleted = true;
                                        item.UpdatedBy = userCompanyID;
                                        item.UpdatedDate = DateTime.Now;
                                        _articleProductSegment.ReplaceOne(x => x._id == item._id, item);
                                    }
                                }

                                // Size tables and article images point at the article itself
                                // through TargetID, not at a segment. They are freed with the same
                                // steps: subtract the size, remove the blob, flag the record.
                                var filtersizetable = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objAttr._id && x.FileType.ToLower() == "sizetable");
                                var sizetables = _fileUpload.Find(filtersizetable).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (sizetables != null && sizetables.Count > 0)
                                {
                                    foreach (var sizetable in sizetables)
                                    {
                                        if (sizetable.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - sizetable.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        await RemovedBlobFileAsync(sizetable.FilePath);
                                        sizetable.IsDeleted = true;
                                        sizetable.UpdatedBy = userCompanyID;
                                        sizetable.UpdatedDate = DateTime.Now;
                                        _fileUpload.ReplaceOne(x => x._id == sizetable._id, sizetable);
                                    }
                                }
                                // Article images keep lowering the same DataStorageCountUsed value
                                // that the segment files already reduced.
                                var filterarticleimage = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objAttr._id && x.FileType.ToLower() == "articleimage");
                                var articleimages = _fileUpload.Find(filterarticleimage).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (articleimages != null && articleimages.Count > 0)
                                {
                                    foreach (var articleImage in articleimages)
                                    {
                                        if (articleImage.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - articleImage.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        await RemovedBlobFileAsync(articleImage.FilePath);
                                        articleImage.IsDeleted = true;
                                        articleImage.UpdatedBy = userCompanyID;
                                        articleImage.UpdatedDate = DateTime.Now;
                                        _fileUpload.ReplaceOne(x => x._id == articleImage._id, articleImage);
                                    }
                                }
                                // Attributes and attribute values hold no files or quota, so they
                                // are only flagged. Both are limited to the caller's company and
                                // this article.
                                var filterAttr = Builders<ArticleProductAttribute>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objAttr._id);
                                var attributes = _articleProductAttribute.Find(filterAttr).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (attributes != null && attributes.Count > 0)
                                {
                                    foreach (var attribute in attributes)
                                    {
                                        attribute.IsDeleted = true;
                                        attribute.UpdatedBy = userCompanyID;
                                        attribute.UpdatedDate = DateTime.Now;
                                        _articleProductAttribute.ReplaceOne(x => x._id == attribute._id, attribute);
                                    }
                                }
                                var filterAttrVal = Builders<AttributeValue>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objAttr._id);
                                var attributeValues = _attributeValue.Find(filterAttrVal).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (attributeValues != null && attributeValues.Count > 0)
                                {
                                    foreach (var attributeValue in attributeValues)
                                    {
                                        attributeValue.IsDeleted = true;
                                        attributeValue.UpdatedBy = userCompanyID;
                                        attributeValue.UpdatedDate = DateTime.Now;
                                        _attributeValue.ReplaceOne(x => x._id == attributeValue._id, attributeValue);
                                    }
                                }
                                // Each attribute value mapping is flagged first. Then its short
                                // URL, QR code resources and scan history are cleaned up, all
                                // found through the mapping's own _id.
                                var filterAttrValMap = Builders<AttributeValueMapping>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objAttr._id);
                                var attributeValueMappings = _attributeValueMap.Find(filterAttrValMap).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (attributeValueMappings != null && attributeValueMappings.Count > 0)
                                {
                                    foreach (var attributeValueMapping in attributeValueMappings)
                                    {

                                        attributeValueMapping.IsDeleted = true;
                                        attributeValueMapping.UpdatedBy = userCompanyID;
                                        attributeValueMapping.UpdatedDate = DateTime.Now;
                                        _attributeValueMap.ReplaceOne(x => x._id == attributeValueMapping._id, attributeValueMapping);
                                        // As with the article, only the first live short URL whose
                                        // MapId is the mapping id is flagged.
                                        var articleattributeshorturl = await _shorturl.Find(x => x.MapId == attributeValueMapping._id && x.IsDeleted == false)
                           .FirstOrDefaultAsync();
                                        if (articleattributeshorturl != null && !string.IsNullOrEmpty(articleattributeshorturl._id))
                                        {
                                            articleattributeshorturl.IsDeleted = true;
                                        articleattributeshorturl.UpdatedDate = DateTime.Now;
                                        articleattributeshorturl.UpdatedBy = userCompanyID;
                                            _shorturl.ReplaceOne(x => x._id == articleattributeshorturl._id, articleattributeshorturl);
                                        }
                                        // The article's IsProduct flag decides how scan history is
                                        // found. For a non-product, scans are matched on the
                                        // mapping through TargetID. For a product, scans are
                                        // matched through each QR resource's id in QrCodeID.
                                        if (!objAttr.IsProduct)
                                        {

                                            // A resource matches whether the mapping is its
                                            // TargetID or its MainTargetID. A resource with both
                                            // fields pointing at the mapping is still returned
                                            // only once, so it is counted once.
                                            var qrocderesorcefilterArticleAttribute = Builders<QrCodeResource>.Filter.Where(x => x.IsDeleted == false && (x.TargetID == attributeValueMapping._id || x.MainTargetID == attributeValueMapping._id));
                                            var allscanqrcodeitemArticleAttributes = _qrCodeResource.Find(qrocderesorcefilterArticleAttribute).ToList().OrderBy(x => x.CreatedDate).ToList();
                                          
                                            if (allscanqrcodeitemArticleAttributes.Count() > 0)
                                            {
                                                foreach (var Qrocderesorceitem in allscanqrcodeitemArticleAttributes)
                                                {
                                                    if (Qrocderesorceitem != null)
                                                    {
                                                        // Each live QR resource gives back one dynamic QR
                                                        // code, plus its bulk quantity when that is
                                                        // positive. Example: with APDynamicQrCodeCountUsed
                                                        // 10, BulkQrCodeCountUsed 200 and a resource with
                                                        // BulkQrCodeQuantity 50, the record becomes 9 and
                                                        // 150.
                                                        UPFDetail.APDynamicQrCodeCountUsed = UPFDetail.APDynamicQrCodeCountUsed - 1;
                                                        UPFDetail.UpdatedDate = DateTime.Now;
                                                        if (Qrocderesorceitem.BulkQrCodeQuantity > 0)
                                                        {
                                                            UPFDetail.BulkQrCodeCountUsed = UPFDetail.BulkQrCodeCountUsed - Qrocderesorceitem.BulkQrCodeQuantity;
                                                        }
                                                        _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                        // QR resources get only the flag and UpdatedDate
                                                        // here; UpdatedBy is not set on them.
                                                        Qrocderesorceitem.IsDeleted = true;
                                                        Qrocderesorceitem.UpdatedDate = DateTime.Now;
                                                        _qrCodeResource.ReplaceOne(m => m._id == Qrocderesorceitem._id, Qrocderesorceitem);
                                                    }
                                                }
                                            }
                                            // Scan history is keyed on the mapping id in TargetID,
                                            // regardless of which QR resources were found above.
                                            var scanqrcodeitemfilterArticleAttribute = Builders<QRCodeScanHistory>.Filter.Where(m => m.IsDeleted == false && m.TargetID == attributeValueMapping._id);
                                            var scanqrcodeitemfingsArticleAttribute = _qrCodeScan.Find(scanqrcodeitemfilterArticleAttribute).ToList().OrderBy(x => x.CreatedDate).ToList();
                                           
                                            if (scanqrcodeitemfingsArticleAttribute.Count > 0)
                                            {
                                                foreach (var scanqrcodeitem in scanqrcodeitemfingsArticleAttribute)
                                                {
                                                    scanqrcodeitem.UpdatedBy = userCompanyID;
                                                    scanqrcodeitem.UpdatedDate = DateTime.Now;
                                                    scanqrcodeitem.IsDeleted = true;
                                                    _qrCodeScan.ReplaceOne(m => m._id == scanqrcodeitem._id, scanqrcodeitem);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // For a product, the same resources are matched and
                                            // counted as in the non-product branch; the difference
                                            // lies in the scan lookup inside the loop.
                                            var qrocderesorcefilterNewArticleAttribute = Builders<QrCodeResource>.Filter.Where(x => x.IsDeleted == false && (x.TargetID == attributeValueMapping._id || x.MainTargetID == attributeValueMapping._id));
                                            var qrocderesorce = _qrCodeResource.Find(qrocderesorcefilterNewArticleAttribute).ToList().OrderBy(x => x.CreatedDate).ToList();
                                          
                                            if (qrocderesorce.Count() > 0)
                                            {
                                                foreach (var Qrocderesorceitem in qrocderesorce)
                                                {
                                                    if (Qrocderesorceitem != null)
                                                    {
                                                        UPFDetail.APDynamicQrCodeCountUsed = UPFDetail.APDynamicQrCodeCountUsed - 1;
                                                        UPFDetail.UpdatedDate = DateTime.Now;
                                                        if (Qrocderesorceitem.BulkQrCodeQuantity > 0)
                                                        {
                                                            UPFDetail.BulkQrCodeCountUsed = UPFDetail.BulkQrCodeCountUsed - Qrocderesorceitem.BulkQrCodeQuantity;
                                                        }
                                                        _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                        Qrocderesorceitem.IsDeleted = true;
                                                        Qrocderesorceitem.UpdatedDate = DateTime.Now;
                                                        _qrCodeResource.ReplaceOne(m => m._id == Qrocderesorceitem._id, Qrocderesorceitem);
                                                    }
                                                    // Scans are found per resource through QrCodeID, so
                                                    // the scans of each QR code tied to the mapping are
                                                    // flagged along with that code.
                                                    var scanqrcodeitemfilterNewArticleAttribute = Builders<QRCodeScanHistory>.Filter.Where(m => m.IsDeleted == false && m.QrCodeID == Qrocderesorceitem._id);
                                                    var scanqrcodeitemfingsNewArticleAttribute = _qrCodeScan.Find(scanqrcodeitemfilterNewArticleAttribute).ToList().OrderBy(x => x.CreatedDate).ToList();
                                                   
                                                    if (scanqrcodeitemfingsNewArticleAttribute.Count > 0)
                                                    {
                                                        foreach (var scanqrcodeitemnew in scanqrcodeitemfingsNewArticleAttribute)
                                                        {
                                                            scanqrcodeitemnew.UpdatedBy = userCompanyID;
                                                            scanqrcodeitemnew.UpdatedDate = DateTime.Now;
                                                            scanqrcodeitemnew.IsDeleted = true;
                                                            _qrCodeScan.ReplaceOne(m => m._id == scanqrcodeitemnew._id, scanqrcodeitemnew);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Certificates are limited to the caller's company as well as to
                                // the article. Their size is subtracted and the record is flagged,
                                // but no RemovedBlobFileAsync call is made for them.
                                var filtercertificate = Builders<FileUpload>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == objAttr._id && m.FileType.ToLower() == "articleproductcertificate");
                                var certificatefingss = _fileUpload.Find(filtercertificate).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (certificatefingss != null && certificatefingss.Count > 0)
                                {
                                    foreach (var certificate in certificatefingss)
                                    {
                                        if (certificate.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed = UPFDetail.DataStorageCountUsed - certificate.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        certificate.IsDeleted = true;
                                        certificate.UpdatedDate = DateTime.Now;
                                        certificate.UpdatedBy = userCompanyID;
                                        _fileUpload.ReplaceOne(x => x._id == certificate._id, certificate);
                                    }
                                }
                                // The article itself is flagged only after all its dependents. It
                                // is replaced by the id passed in, which equals objAttr._id from
                                // the lookup above.
                                objAttr.UpdatedBy = userCompanyID;
                                objAttr.UpdatedDate = DateTime.Now;
                                objAttr.IsDeleted = true;
                                _articleProduct.ReplaceOne(m => m._id == id, objAttr);
                                // Article-level QR cleanup mirrors the mapping-level one but
                                // matches differently. A non-product matches resources by TargetID
                                // only and scans by TargetID. A product matches resources by
                                // TargetID or MainTargetID, and scans by each resource's QrCodeID.
                                if (!objAttr.IsProduct)
                                {
                                    // Any resource flagged earlier in this call, during the
                                    // mapping step, no longer passes IsDeleted == false, so it is
                                    // not counted a second time.
                                    var qrocderesorcefilter = Builders<QrCodeResource>.Filter.Where(x => x.IsDeleted == false && x.TargetID == id);
                                    var qrocderesorceitem = _qrCodeResource.Find(qrocderesorcefilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                   
                                    if (qrocderesorceitem.Count() > 0)
                                    {
                                        foreach (var Qrocderesorceitem in qrocderesorceitem)
                                        {
                                            if (Qrocderesorceitem != null)
                                            {
                                                // Same counter rule as for mappings: one dynamic
                                                // code less per resource, minus its bulk quantity
                                                // when positive, with the record written back after
                                                // each resource.
                                                UPFDetail.APDynamicQrCodeCountUsed = UPFDetail.APDynamicQrCodeCountUsed - 1;
                                                UPFDetail.UpdatedDate = DateTime.Now;
                                                if (Qrocderesorceitem.BulkQrCodeQuantity > 0)
                                                {
                                                    UPFDetail.BulkQrCodeCountUsed = UPFDetail.BulkQrCodeCountUsed - Qrocderesorceitem.BulkQrCodeQuantity;
                                                }
                                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                Qrocderesorceitem.IsDeleted = true;
                                                Qrocderesorceitem.UpdatedDate = DateTime.Now;
                                                _qrCodeResource.ReplaceOne(m => m._id == Qrocderesorceitem._id, Qrocderesorceitem);
                                            }
                                        }
                                    }
                                    // Scan records are matched on the article id in TargetID and
                                    // are only flagged; they change no counter.
                                    var scanqrcodeitemfilter = Builders<QRCodeScanHistory>.Filter.Where(m => m.IsDeleted == false && m.TargetID == id);
                                    var scanqrcodeitemfings = _qrCodeScan.Find(scanqrcodeitemfilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (scanqrcodeitemfings.Count > 0)
                                    {
                                        foreach (var scanqrcodeitem in scanqrcodeitemfings)
                                        {
                                            scanqrcodeitem.UpdatedBy = userCompanyID;
                                            scanqrcodeitem.UpdatedDate = DateTime.Now;
                                            scanqrcodeitem.IsDeleted = true;
                                            _qrCodeScan.ReplaceOne(m => m._id == scanqrcodeitem._id, scanqrcodeitem);
                                        }
                                    }
                                }
                                else
                                {
                                   
                                    // Including MainTargetID means resources whose main target is
                                    // this article are freed along with those that target it
                                    // directly.
                                    var qrocderesorcefilterNw = Builders<QrCodeResource>.Filter.Where(x => x.IsDeleted == false && (x.TargetID == id || x.MainTargetID == id));
                                    var allscanqrcodeitemsNw = _qrCodeResource.Find(qrocderesorcefilterNw).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (allscanqrcodeitemsNw.Count() > 0)
                                    {
                                        foreach (var allscanqrcodeitem in allscanqrcodeitemsNw)
                                        {
                                            if (allscanqrcodeitem != null)
                                            {
                                                UPFDetail.APDynamicQrCodeCountUsed = UPFDetail.APDynamicQrCodeCountUsed - 1;
                                                UPFDetail.UpdatedDate = DateTime.Now;
                                                if (allscanqrcodeitem.BulkQrCodeQuantity > 0)
                                                {
                                                    UPFDetail.BulkQrCodeCountUsed = UPFDetail.BulkQrCodeCountUsed - allscanqrcodeitem.BulkQrCodeQuantity;
                                                }
                                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                allscanqrcodeitem.IsDeleted = true;
                                                allscanqrcodeitem.UpdatedDate = DateTime.Now;
                                                _qrCodeResource.ReplaceOne(m => m._id == allscanqrcodeitem._id, allscanqrcodeitem);
                                            }
                                            // Scans are looked up by the current resource's _id in
                                            // QrCodeID.
                                            var scanqrcodeitemfilter = Builders<QRCodeScanHistory>.Filter.Where(m => m.IsDeleted == false && m.QrCodeID == allscanqrcodeitem._id
                                          );
                                            var scanqrcodeitemfings = _qrCodeScan.Find(scanqrcodeitemfilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                            if (scanqrcodeitemfings.Count > 0)
                                            {
                                                foreach (var scanqrcodeitemnew in scanqrcodeitemfings)
                                                {
                                                    scanqrcodeitemnew.UpdatedBy = userCompanyID;
                                                    scanqrcodeitemnew.UpdatedDate = DateTime.Now;
                                                    scanqrcodeitemnew.IsDeleted = true;
                                                    _qrCodeScan.ReplaceOne(m => m._id == scanqrcodeitemnew._id, scanqrcodeitemnew);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Reached only when every cascading step has finished without
                                // throwing.
                                retval = true;
                            }
                            else
                            {
                                // No matching article: it is missing, already deleted, a wallet
                                // entry, or owned by another company.
                                retval = false;
                            }
                        }
                        else
                        {
                            // No usable feature record: either there is no paid package, or the
                            // newest one has no live feature record.
                            retval = false;
                        }
                    }
                    else
                    {
                        // The company id matched no live company record.
                        retval = false;
                    }
                }
                else
                {
                    // The company id was null or empty.
                    retval = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a query, a replace or a blob removal ends here, and the
                // exception is discarded. Writes made before it stay in the database, so counters
                // and flags can be left partly updated.
                retval = false;
            }
            return retval;
        }
    }
}
