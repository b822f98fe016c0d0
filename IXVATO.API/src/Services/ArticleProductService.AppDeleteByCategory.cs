/*
 * Soft-deletes every customer-wallet article that a company holds in one category, along with the
 * records attached to each article, and hands back the storage and article quota those records
 * used. It first loads the company, then the feature record of its newest paid package, which
 * belongs to the parent company when one is set. Nothing is deleted unless that feature record is
 * found. For each article it clears the segments and their files and links first, then the
 * article's own files, attributes, values, mappings, alarms and certificates, and finally the
 * article itself. A single in-memory feature record is decremented and written back after each
 * sized file and after each article.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        /// <summary>
        /// Returns true only when at least one article was soft-deleted and no exception was
        /// thrown. It returns false when userCompanyID is empty, the company is missing or deleted,
        /// no feature record is found, or the category has no matching articles.
        /// </summary>
        public async Task<bool> AppDeleteArticleProductByCategoryId(string categoryId, string userCompanyID)
        {
            // Only the loop body sets this to true, after an article and its quota update have
            // been saved. With no matching articles it stays false.
            bool retval = false;
            // Each record is saved as soon as it changes, so an exception part-way through leaves
            // the earlier replacements in the database even though the method then returns false.
            try
            {
                //App side
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    // Soft-deleted companies are excluded, so a deleted company gets the false
                    // result and nothing changes.
                    UserCompany UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        // This fresh instance is kept unless a feature record is found below. The
                        // check before the deletion loop needs a non-null record with a non-empty
                        // _id before any data is touched.
                        UserPackageFeature UPFDetail = new UserPackageFeature();
                        // A company with a ParentID draws on its parent's package, so the quota
                        // that gets refunded is the parent's. A company without one uses its own
                        // package.
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            // Only packages with PaymentStatus exactly "Paid" count. Unpaid or
                            // deleted packages give an empty list, so no feature record is picked.
                            var userPackage = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID && x.PaymentStatus == "Paid").ToListAsync();
                            if (userPackage.Count() > 0)
                            {
                                // When there are several paid packages, the one with the latest
                                // CreatedDate wins. For example, with packages created in March
                                // and June, the June package's feature record is used.
                                var userPackageDetail = userPackage.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    // FirstOrDefault can return null here. That null then fails
                                    // the check before the deletion loop, and the method ends with
                                    // false.
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }
                        }
                        else
                        {
                            // This is the same lookup as the parent branch, keyed on the company's
                            // own _id.
                            var userPackage = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id && x.PaymentStatus == "Paid").ToListAsync();
                            if (userPackage.Count() > 0)
                            {
                                var userPackageDetail = userPackage.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }
                        }
                        // This is the gate for all deletions. Without a usable feature record, no
                        // article, file or link is changed.
                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                        {
                            // Articles are matched by category and by the calling company, and
                            // only those flagged IsCustomerWallet are included. Articles already
                            // soft-deleted are skipped, so running the method again only affects
                            // articles added since the last run.
                            var filters = (Builders<ArticleProduct>.Filter.Where(m => m.IsDeleted == false && m.IsCustomerWallet == true && m.CategoryID == categoryId && m.UserCompanyID == userCompanyID));
                            // The query returns the documents, and they are then sorted oldest
                            // first in memory. Articles are therefore processed, and the quota
                            // reduced, in creation order.
                            var articles = _articleProduct.Find(filters).ToList().OrderBy(x => x.CreatedDate).ToList();
                            if (articles != null && articles.Count > 0)
                            {
                                // Every child record gets IsDeleted = true and UpdatedBy set to
                                // userCompanyID. Each one is saved whole with ReplaceOneAsync, so
                                // nothing is physically removed.
                                foreach (ArticleProduct objArticle in articles)
                                {
                                    //Update ArticleProductSegment
                                    var fltrArticleProductSegment = Builders<ArticleProductSegment>.Filter.Where(x => x.ArticleID == objArticle._id && x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                                    // Segments are matched by ArticleID and company. Their files
                                    // and links are soft-deleted before each segment itself.
                                    var articleSegments = _articleProductSegment.Find(fltrArticleProductSegment).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (articleSegments != null && articleSegments.Count > 0)
                                    {
                                        foreach (var item in articleSegments)
                                        {
                                            // FileType is lowercased before it is compared with a
                                            // lowercase literal, so a stored type of any letter
                                            // case still matches. Segment files are matched by
                                            // TargetID only, with no company condition.
                                            var fltrImages = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentimage");
                                            var images = _fileUpload.Find(fltrImages).ToList().OrderBy(x => x.CreatedDate).ToList();
                                            if (images != null && images.Count > 0)
                                            {
                                                foreach (var image in images)
                                                {
                                                    // Only files with a positive FileSize reduce
                                                    // DataStorageCountUsed. A file of size 0 is still
                                                    // marked deleted but leaves the counter as it is.
                                                    // For example, images of 100, 0 and 250 reduce the
                                                    // counter by 350 in two writes.
                                                    if (image.FileSize > 0)
                                                    {
                                                        // The counter is changed on the shared UPFDetail
                                                        // object, so later subtractions build on this value
                                                        // rather than on the stored one.
                                                        UPFDetail.DataStorageCountUsed -= image.FileSize;
                                                        UPFDetail.UpdatedDate = DateTime.Now;
                                                        // The whole feature record is written back after
                                                        // each subtraction, not once at the end. If a later
                                                        // step throws, the stored counter already matches
                                                        // the files deleted up to that point.
                                                        await _userPackageFeature.ReplaceOneAsync(m => m._id == UPFDetail._id, UPFDetail);
                                                    }
                                                    image.IsDeleted = true;
                                                    image.UpdatedBy = userCompanyID;
                                                    image.UpdatedDate = DateTime.Now;
                                                    // The file record is replaced only after the quota
                                                    // has been reduced for it.
                                                    await _fileUpload.ReplaceOneAsync(x => x._id == image._id, image);
                                                }
                                            }
                                            // Videos follow the same pattern as the images: refund
                                            // any positive size, then mark the record deleted.
                                            var fltrVideos = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentvideo");
                                            var videos = _fileUpload.Find(fltrVideos).ToList().OrderBy(x => x.CreatedDate).ToList();
                                            if (videos != null && videos.Count > 0)
                                            {
                                                foreach (var video in videos)
                                                {
                                                    if (video.FileSize > 0)
                                                    {
                                                        UPFDetail.DataStorageCountUsed -= video.FileSize;
                                                        UPFDetail.UpdatedDate = DateTime.Now;
                                                        await _userPackageFeature.ReplaceOneAsync(m => m._id == UPFDetail._id, UPFDetail);
                                                    }
                                                    video.IsDeleted = true;
                                                    video.UpdatedBy = userCompanyID;
                                                    video.UpdatedDate = DateTime.Now;
                                                    await _fileUpload.ReplaceOneAsync(x => x._id == video._id, video);
                                                }
                                            }
                                            // Documents are handled the same way, matched on the
                                            // "articlesegmentdocument" type for this segment.
                                            var fltrDocs = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentdocument");
                                            var documents = _fileUpload.Find(fltrDocs).ToList().OrderBy(x => x.CreatedDate).ToList();
                                            if (documents != null && documents.Count > 0)
                                            {
                                                foreach (var Document in documents)
                                                {
                                                    if (Document.FileSize > 0)
                                                    {
                                                        UPFDetail.DataStorageCountUsed -= Document.FileSize;
                                                        UPFDetail.UpdatedDate = DateTime.Now;
                                                        await _userPackageFeature.ReplaceOneAsync(m => m._id == UPFDetail._id, UPFDetail);
                                                    }
                                                    Document.IsDeleted = true;
                                                    Document.UpdatedBy = userCompanyID;
                                                    Document.UpdatedDate = DateTime.Now;
                                                    await _fileUpload.ReplaceOneAsync(x => x._id == Document._id, Document);
                                                }
                                            }
                                            //External link
                                            var filterLink = Builders<ExternalLink>.Filter.Where(x => x.ArticleSegmentID == item._id && x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                                            // External links are matched by segment and company.
                                            // They carry no file size, so the storage counter is
                                            // not touched here.
                                            var Links = _externalLink.Find(filterLink).ToList().OrderBy(x => x.CreatedDate).ToList();
                                            if (Links != null && Links.Count > 0)
                                            {
                                                foreach (var Link in Links)
                                                {
                                                    Link.IsDeleted = true;
                                                    Link.UpdatedBy = userCompanyID;
                                                    Link.UpdatedDate = DateTime.Now;
                                                    await _externalLink.ReplaceOneAsync(x => x._id == Link._id, Link);
                                                }
                                            }

                                            // The segment is marked deleted only after its images,
                                            // videos, documents and links have been handled.
                                            item.IsDeleted = true;
                                            item.UpdatedBy = userCompanyID;
                                            item.UpdatedDate = DateTime.Now;
                                            await _articleProductSegment.ReplaceOneAsync(x => x._id == item._id, item);
                                        }
                                    }

                                    //Update SizeTable
                                    var fltrSizeTableImage = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objArticle._id && x.FileType.ToLower() == "sizetable");
                                    // Size-table files are attached to the article itself through
                                    // TargetID, not to a segment, and their sizes are refunded
                                    // like other files.
                                    var sizetableImages = _fileUpload.Find(fltrSizeTableImage).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (sizetableImages != null && sizetableImages.Count > 0)
                                    {
                                        foreach (var sizetable in sizetableImages)
                                        {
                                            if (sizetable.FileSize > 0)
                                            {
                                                UPFDetail.DataStorageCountUsed -= sizetable.FileSize;
                                                UPFDetail.UpdatedDate = DateTime.Now;
                                                await _userPackageFeature.ReplaceOneAsync(m => m._id == UPFDetail._id, UPFDetail);
                                            }
                                            sizetable.IsDeleted = true;
                                            sizetable.UpdatedBy = userCompanyID;
                                            sizetable.UpdatedDate = DateTime.Now;
                                            await _fileUpload.ReplaceOneAsync(x => x._id == sizetable._id, sizetable);
                                        }
                                    }
                                    //Update FileUpload
                                    var fltrArticleImage = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objArticle._id && x.FileType.ToLower() == "articleimage");
                                    // Article images are also matched on the article's _id. As
                                    // with segment files, there is no company condition in this
                                    // filter.
                                    var articleImages = _fileUpload.Find(fltrArticleImage).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (articleImages != null && articleImages.Count > 0)
                                    {
                                        foreach (var articleImage in articleImages)
                                        {
                                            if (articleImage.FileSize > 0)
                                            {
                                                UPFDetail.DataStorageCountUsed -= articleImage.FileSize;
                                                UPFDetail.UpdatedDate = DateTime.Now;
                                                await _userPackageFeature.ReplaceOneAsync(m => m._id == UPFDetail._id, UPFDetail);
                                            }
                                            articleImage.IsDeleted = true;
                                            articleImage.UpdatedBy = userCompanyID;
                                            articleImage.UpdatedDate = DateTime.Now;
                                            await _fileUpload.ReplaceOneAsync(x => x._id == articleImage._id, articleImage);
                                        }
                                    }
                                    //Update ArticleProductAttribute
                                    var fltrArticleProductAttribute = Builders<ArticleProductAttribute>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objArticle._id);
                                    // Attributes, attribute values and value mappings are only
                                    // flagged as deleted. They carry no file size, so the quota
                                    // does not change.
                                    var articleAttributes = _articleProductAttribute.Find(fltrArticleProductAttribute).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (articleAttributes != null && articleAttributes.Count > 0)
                                    {
                                        foreach (var attribute in articleAttributes)
                                        {
                                            attribute.IsDeleted = true;
                                            attribute.UpdatedBy = userCompanyID;
                                            attribute.UpdatedDate = DateTime.Now;
                                            await _articleProductAttribute.ReplaceOneAsync(x => x._id == attribute._id, attribute);
                                        }
                                    }
                                    //Update AttributeValue
                                    var fltrArticleAttribute = Builders<AttributeValue>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objArticle._id);
                                    // Attribute values are matched by ArticleID and company, the
                                    // same way as the attributes above.
                                    var attributeValue = _attributeValue.Find(fltrArticleAttribute).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (attributeValue != null && attributeValue.Count > 0)
                                    {
                                        foreach (var attributeValues in attributeValue)
                                        {
                                            attributeValues.IsDeleted = true;
                                            attributeValues.UpdatedBy = userCompanyID;
                                            attributeValues.UpdatedDate = DateTime.Now;
                                            await _attributeValue.ReplaceOneAsync(x => x._id == attributeValues._id, attributeValues);
                                        }
                                    }
                                    //Update AttributeValueMapping
                                    var fltrArticleAttributeMapping = Builders<AttributeValueMapping>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objArticle._id);
                                    // Value mappings are read from _attributeValueMap and matched
                                    // on the same article and company.
                                    var articleAttributeValueMapping = _attributeValueMap.Find(fltrArticleAttributeMapping).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (articleAttributeValueMapping != null && articleAttributeValueMapping.Count > 0)
                                    {
                                        foreach (var attributeValueMapping in articleAttributeValueMapping)
                                        {
                                            attributeValueMapping.IsDeleted = true;
                                            attributeValueMapping.UpdatedBy = userCompanyID;
                                            attributeValueMapping.UpdatedDate = DateTime.Now;
                                            await _attributeValueMap.ReplaceOneAsync(x => x._id == attributeValueMapping._id, attributeValueMapping);
                                        }
                                    }
                                    //delete Alarm reminder
                                    var filterAlarm = Builders<AlarmReminder>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objArticle._id && x.TargetType == "ArticleProductAlarm" && x.UserCompanyID == userCompanyID);
                                    // Only alarms with TargetType exactly "ArticleProductAlarm"
                                    // that point at this article are affected. This comparison is
                                    // case-sensitive, unlike the FileType checks.
                                    var alarms = _alarmReminder.Find(filterAlarm).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (alarms != null && alarms.Count > 0)
                                    {
                                        foreach (var alarm in alarms)
                                        {
                                            alarm.IsDeleted = true;
                                            alarm.UpdatedBy = userCompanyID;
                                            alarm.UpdatedDate = DateTime.Now;
                                            await _alarmReminder.ReplaceOneAsync(x => x._id == alarm._id, alarm);
                                        }
                                    }
                                    //Update certificates
                                    var fltrCertificate = Builders<FileUpload>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == objArticle._id && m.FileType.ToLower() == "articleproductcertificate");
                                    // Unlike the other file filters, certificates must also belong
                                    // to the calling company. Any positive size is refunded in the
                                    // same way.
                                    var certificates = _fileUpload.Find(fltrCertificate).ToList().OrderBy(x => x.CreatedDate).ToList();
                                    if (certificates != null && certificates.Count > 0)
                                    {
                                        foreach (var certificate in certificates)
                                        {
                                            if (certificate.FileSize > 0)
                                            {
                                                UPFDetail.DataStorageCountUsed -= certificate.FileSize;
                                                UPFDetail.UpdatedDate = DateTime.Now;
                                                await _userPackageFeature.ReplaceOneAsync(m => m._id == UPFDetail._id, UPFDetail);
                                            }
                                            certificate.IsDeleted = true;
                                            certificate.UpdatedDate = DateTime.Now;
                                            certificate.UpdatedBy = userCompanyID;
                                            await _fileUpload.ReplaceOneAsync(x => x._id == certificate._id, certificate);
                                        }
                                    }
                                    // The article is marked deleted only after all of its
                                    // dependent records have been processed.
                                    objArticle.UpdatedBy = userCompanyID;
                                    objArticle.UpdatedDate = DateTime.Now;
                                    objArticle.IsDeleted = true;
                                    // The article is saved before the article counter is reduced.
                                    // An exception between these two writes would leave the
                                    // article deleted without its count refunded.
                                    await _articleProduct.ReplaceOneAsync(m => m._id == objArticle._id, objArticle);

                                    // Each deleted article frees one unit of the article-saving
                                    // quota. For example, four matching articles lower
                                    // ArticalSavingCountUsed by 4, written back four times.
                                    UPFDetail.ArticalSavingCountUsed -= 1;
                                    UPFDetail.UpdatedDate = DateTime.Now;
                                    await _userPackageFeature.ReplaceOneAsync(m => m._id == UPFDetail._id, UPFDetail);
                                    // Setting this inside the loop means it stays true only if
                                    // every later article also completes. An exception on a later
                                    // article still ends with false.
                                    retval = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception is discarded and the caller only sees false. Records already
                // replaced before the failure are not rolled back.
                retval = false;
            }
            // At this point the result is true only if the articles, their dependents and the
            // quota updates were all saved without an exception.
            return retval;

        }
    }
}
