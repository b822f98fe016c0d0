/*
 * Soft-deletes one customer-wallet article product together with everything attached to it, and
 * gives back the storage and article quota it used. The caller's company is looked up first. The
 * newest paid package of that company, or of its parent company, supplies the feature record that
 * holds the quota counters. If the product is found, its dependent records are handled in a fixed
 * order. The article's short link, its segments with their files and links, size tables, images,
 * attributes, values, mappings, alarms, certificates and pending warranty notifications all come
 * before the product itself. That same in-memory feature record is reduced and rewritten along the
 * way.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;

namespace IXVATO.API.Services
{
    public partial class ArticleProductService
    {
        /// <summary>
        /// Returns true only when the product was found and fully processed. A missing company,
        /// package, feature record or product gives false, and so does any exception.
        /// </summary>
        public async Task<bool> AppDeleteArticleProduct(string id, string userCompanyID)
        {
            // Starts false, so every path that skips the final assignment, including the ones with
            // no else branch, returns false.
            bool retval = false;
            // Any exception ends the method with false. Writes already made before the failure are
            // not rolled back, because each ReplaceOne and DeleteOne is its own call.
            try
            {
                // A null or empty company id skips all lookups and returns false.
                if (!string.IsNullOrEmpty(userCompanyID))
                {
                    // Only a company that is not soft-deleted counts. FirstOrDefault gives null
                    // when none matches, which the next check handles.
                    UserCompany UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        // Default instance used when no paid package or feature record is found.
                        // FirstOrDefault below may also replace it with null, which is why the
                        // gate further down checks both null and _id.
                        UserPackageFeature UPFDetail = new();
                        // A company with a ParentID draws on its parent's package and quota. A
                        // company without one uses its own. Example: a child company whose
                        // ParentID is P reads the packages of P.
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            // Only non-deleted packages whose PaymentStatus is exactly "Paid" are
                            // considered.
                            var Packages = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID && x.PaymentStatus == "Paid").ToListAsync();
                            if (Packages.Count() > 0)
                            {
                                // With several paid packages the most recently created one wins.
                                // Example: packages created in March and June give the June one.
                                var userPackageDetail = Packages.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }
                            }
                        }
                        else
                        {
                            // Same selection as the parent branch, keyed on the company's own _id.
                            var Packages = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id && x.PaymentStatus == "Paid").ToListAsync();
                            if (Packages.Count() > 0)
                            {
                                var userPackageDetail = Packages.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                {
                                    UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                }

                            }
                        }

                        // The whole delete depends on a loaded feature record, because every quota
                        // adjustment below writes to it. Without one nothing is changed and false
                        // is returned.
                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                        {


                            // Ownership is checked against the caller's own userCompanyID, not the
                            // parent's. The product must also be active and flagged
                            // IsCustomerWallet, so other products with the same id are ignored.
                            var objAttr = _articleProduct.Find(m => m.IsDeleted == false && m.IsCustomerWallet == true && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                            // A missing or already deleted product leaves retval false without
                            // touching any data.
                            if (objAttr != null && !string.IsNullOrEmpty(objAttr._id))
                            {
                                // Only the first active short link pointing at the product is
                                // soft-deleted; any further ones with the same MapId stay
                                // active.
                                var articleshorturl = await _shorturl.Find(x => x.MapId == objAttr._id && x.IsDeleted == false).FirstOrDefaultAsync();
                                // The short link is soft-deleted by flag, so its record stays in
                                // the collection.
                                if (articleshorturl != null && !string.IsNullOrEmpty(articleshorturl._id))
                                {
                                    articleshorturl.IsDeleted = true;
                                    articleshorturl.UpdatedDate = DateTime.Now;
                                    articleshorturl.UpdatedBy = userCompanyID;
                                    _shorturl.ReplaceOne(x => x._id == articleshorturl._id, articleshorturl);
                                }
                                // Segments are limited to this article and this company, and only
                                // active ones are processed.
                                var filterArticleSegments = Builders<ArticleProductSegment>.Filter.Where(x => x.ArticleID == objAttr._id && x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                                // Sorting happens in memory after loading, so segments are
                                // processed oldest first by CreatedDate.
                                var segments = _articleProductSegment.Find(filterArticleSegments).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (segments != null && segments.Count > 0)
                                {
                                    foreach (var item in segments)
                                    {
                                        // FileType is lower-cased before comparing, so stored
                                        // values differing only in letter case still match
                                        // "articlesegmentimage".
                                        var imgFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentimage");
                                        var fileImgs = _fileUpload.Find(imgFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (fileImgs != null && fileImgs.Count > 0)
                                        {
                                            foreach (var image in fileImgs)
                                            {
                                                // The blob is removed before the quota and the file
                                                // record are updated.
                                                await RemovedBlobFileAsync(image.FilePath);
                                                // Only positive sizes change the counter, so
                                                // zero-size entries are just marked deleted.
                                                // Example: DataStorageCountUsed 5000 with images of
                                                // 1200 and 800 ends at 3000.
                                                if (image.FileSize > 0)
                                                {
                                                    UPFDetail.DataStorageCountUsed -= image.FileSize;
                                                    UPFDetail.UpdatedDate = DateTime.Now;
                                                    // The full in-memory feature object is written after
                                                    // each file. The stored counter therefore follows
                                                    // every step, and later loops keep subtracting from
                                                    // the same object.
                                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                }
                                                image.IsDeleted = true;
                                                image.UpdatedBy = userCompanyID;
                                                image.UpdatedDate = DateTime.Now;
                                                _fileUpload.ReplaceOne(x => x._id == image._id, image);
                                            }
                                        }
                                        // Videos are matched by the same segment TargetID with
                                        // type "articlesegmentvideo". Their sizes reduce the same
                                        // storage counter.
                                        var videoFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentvideo");
                                        var fileVideos = _fileUpload.Find(videoFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (fileVideos != null && fileVideos.Count > 0)
                                        {
                                            foreach (var video in fileVideos)
                                            {
                                                if (video.FileSize > 0)
                                                {
                                                    UPFDetail.DataStorageCountUsed -= video.FileSize;
                                                    UPFDetail.UpdatedDate = DateTime.Now;
                                                    _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                                }
                                                video.IsDeleted = true;
                                                video.UpdatedBy = userCompanyID;
                                                video.UpdatedDate = DateTime.Now;
                                                _fileUpload.ReplaceOne(x => x._id == video._id, video);
                                            }
                                        }

                                        // Documents reduce the storage counter first and then have
                                        // their blob removed.
                                        var documentFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == item._id && x.FileType.ToLower() == "articlesegmentdocument");
                                        var fileDocuments = _fileUpload.Find(documentFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (fileDocuments != null && fileDocuments.Count > 0)
                                        {
                                            foreach (var Document in fileDocuments)
                                            {
                                                if (Document.FileSize > 0)
                                                {
                                                    UPFDetail.DataStorageCountUsed -= Document.FileSize;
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
                                        // External links hold no stored files, so they are only
                                        // soft-deleted with no quota change.
                                        var linkFilter = Builders<ExternalLink>.Filter.Where(x => x.ArticleSegmentID == item._id && x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                                        var links = _externalLink.Find(linkFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (links != null && links.Count > 0)
                                        {
                                            foreach (var Link in links)
                                            {
                                                Link.IsDeleted = true;
                                                Link.UpdatedBy = userCompanyID;
                                                Link.UpdatedDate = DateTime.Now;
                                                _externalLink.ReplaceOne(x => x._id == Link._id, Link);
                                            }
                                        }
                                        // A segment is flagged deleted only after all its images,
                                        // videos, documents and links have been handled.
                                        item.IsDeleted = true;
                                        item.UpdatedBy = userCompanyID;
                                        item.UpdatedDate = DateTime.Now;
                                        _articleProductSegment.ReplaceOne(x => x._id == item._id, item);
                                    }
                                }
                                // Size tables hang off the product id rather than a segment. Their
                                // blob is removed only inside the positive-size branch, so a
                                // zero-size entry keeps its blob and is only flagged.
                                var sizeTableFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objAttr._id && x.FileType.ToLower() == "sizetable");
                                var sizeTables = _fileUpload.Find(sizeTableFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (sizeTables != null && sizeTables.Count > 0)
                                {
                                    foreach (var sizetable in sizeTables)
                                    {
                                        if (sizetable.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed -= sizetable.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                            await RemovedBlobFileAsync(sizetable.FilePath);
                                        }
                                        sizetable.IsDeleted = true;
                                        sizetable.UpdatedBy = userCompanyID;
                                        sizetable.UpdatedDate = DateTime.Now;
                                        _fileUpload.ReplaceOne(x => x._id == sizetable._id, sizetable);
                                    }
                                }
                                // Article images target the product id directly. Each blob is
                                // removed whatever the recorded size, and only positive sizes
                                // reduce the counter.
                                var ArticleImgFilter = Builders<FileUpload>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objAttr._id && x.FileType.ToLower() == "articleimage");
                                var articleImgs = _fileUpload.Find(ArticleImgFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (articleImgs != null && articleImgs.Count > 0)
                                {
                                    foreach (var articleImage in articleImgs)
                                    {
                                        if (articleImage.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed -= articleImage.FileSize;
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
                                // Attributes are soft-deleted with no quota effect. The
                                // UserCompanyID filter keeps this to the caller's own records.
                                var attributeFilter = Builders<ArticleProductAttribute>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objAttr._id);
                                var Attributes = _articleProductAttribute.Find(attributeFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (Attributes != null && Attributes.Count > 0)
                                {
                                    foreach (var attribute in Attributes)
                                    {
                                        attribute.IsDeleted = true;
                                        attribute.UpdatedBy = userCompanyID;
                                        attribute.UpdatedDate = DateTime.Now;
                                        _articleProductAttribute.ReplaceOne(x => x._id == attribute._id, attribute);
                                    }
                                }
                                // Attribute values of the article are flagged the same way, one
                                // ReplaceOne per record.
                                var attributevalueFilter = Builders<AttributeValue>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objAttr._id);
                                var AttributeValues = _attributeValue.Find(attributevalueFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (AttributeValues != null && AttributeValues.Count > 0)
                                {
                                    foreach (var attributeValue in AttributeValues)
                                    {
                                        attributeValue.IsDeleted = true;
                                        attributeValue.UpdatedBy = userCompanyID;
                                        attributeValue.UpdatedDate = DateTime.Now;
                                        _attributeValue.ReplaceOne(x => x._id == attributeValue._id, attributeValue);
                                    }
                                }
                                // Each mapping is soft-deleted, and then the first active short
                                // link whose MapId equals that mapping's _id is soft-deleted too.
                                var attributeValueMapFilter = Builders<AttributeValueMapping>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID && x.ArticleID == objAttr._id);
                                var attributeValueMaps = _attributeValueMap.Find(attributeValueMapFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (attributeValueMaps != null && attributeValueMaps.Count > 0)
                                {
                                    foreach (var attributeValueMapping in attributeValueMaps)
                                    {
                                        attributeValueMapping.IsDeleted = true;
                                        attributeValueMapping.UpdatedBy = userCompanyID;
                                        attributeValueMapping.UpdatedDate = DateTime.Now;
                                        _attributeValueMap.ReplaceOne(x => x._id == attributeValueMapping._id, attributeValueMapping);

                                        var articleattributeshorturl = await _shorturl.Find(x => x.MapId == attributeValueMapping._id && x.IsDeleted == false).FirstOrDefaultAsync();
                                        if (articleattributeshorturl != null && !string.IsNullOrEmpty(articleattributeshorturl._id))
                                        {
                                            articleattributeshorturl.IsDeleted = true;
                                            articleattributeshorturl.UpdatedDate = DateTime.Now;
                                            articleattributeshorturl.UpdatedBy = userCompanyID;
                                            _shorturl.ReplaceOne(x => x._id == articleattributeshorturl._id, articleattributeshorturl);
                                        }
                                    }
                                }
                                // Only alarms with TargetType "ArticleProductAlarm" that belong to
                                // this product and company are handled.
                                var alarmFilter = Builders<AlarmReminder>.Filter.Where(x => x.IsDeleted == false && x.TargetID == objAttr._id && x.TargetType == "ArticleProductAlarm" && x.UserCompanyID == userCompanyID);
                                var alarms = _alarmReminder.Find(alarmFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (alarms != null && alarms.Count > 0)
                                {
                                    foreach (var alarm in alarms)
                                    {
                                        // Only notifications not yet sent are removed for each
                                        // alarm. Sent ones are kept as they are.
                                        var notificationFilter = Builders<Notification>.Filter.Where(x => x.IsDeleted == false && x.IsSent == false && x.TargetID == alarm._id && x.TargetType == "ALARM_REMINDER");
                                        var notification = _notification.Find(notificationFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                        if (notification != null && notification.Count > 0)
                                        {
                                            foreach (var item in notification)
                                            {
                                                if (!string.IsNullOrEmpty(item._id))
                                                {
                                                    // Pending notifications are removed outright with
                                                    // DeleteOne, unlike the soft deletes used for
                                                    // everything else.
                                                    _notification.DeleteOne(x => x._id == item._id);
                                                }
                                            }
                                        }
                                        // The alarm is flagged deleted after its pending
                                        // notifications are gone.
                                        alarm.IsDeleted = true;
                                        alarm.UpdatedBy = userCompanyID;
                                        alarm.UpdatedDate = DateTime.Now;
                                        _alarmReminder.ReplaceOne(x => x._id == alarm._id, alarm);
                                    }
                                }
                                // Certificates are filtered by company as well as product. Their
                                // sizes reduce the storage counter before each record is flagged.
                                var certificateFilter = Builders<FileUpload>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == objAttr._id && m.FileType.ToLower() == "articleproductcertificate");
                                var certificates = _fileUpload.Find(certificateFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (certificates != null && certificates.Count > 0)
                                {
                                    foreach (var certificate in certificates)
                                    {
                                        if (certificate.FileSize > 0)
                                        {
                                            UPFDetail.DataStorageCountUsed -= certificate.FileSize;
                                            UPFDetail.UpdatedDate = DateTime.Now;
                                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                        }
                                        certificate.IsDeleted = true;
                                        certificate.UpdatedDate = DateTime.Now;
                                        certificate.UpdatedBy = userCompanyID;
                                        _fileUpload.ReplaceOne(x => x._id == certificate._id, certificate);
                                    }
                                }
                                // Matches pending "product_warranty" notifications of this
                                // product. The comparison is made on the lower-cased TargetType.
                                // objAttr.UserCompanyID equals userCompanyID here because the
                                // product lookup required it.
                                var metaFilter = Builders<Notification>.Filter.Where(x => x.IsDeleted == false && x.IsSent == false && x.UserCompanyID == objAttr.UserCompanyID && x.TargetID == objAttr._id && x.TargetType.ToLower() == "product_warranty");
                                var metaNotification = _notification.Find(metaFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                                if (metaNotification != null && metaNotification.Count > 0)
                                {
                                    foreach (var item in metaNotification)
                                    {
                                        if (!string.IsNullOrEmpty(item._id))
                                        {
                                            // These warranty notifications are removed outright,
                                            // like the alarm notifications above.
                                            _notification.DeleteOne(x => x._id == item._id);
                                        }
                                    }
                                }
                                // The product itself is flagged last, after all of its dependents.
                                objAttr.UpdatedBy = userCompanyID;
                                objAttr.UpdatedDate = DateTime.Now;
                                objAttr.IsDeleted = true;
                                _articleProduct.ReplaceOne(m => m._id == id, objAttr);

                                // One article slot is returned to the quota per deleted product.
                                // Example: ArticalSavingCountUsed 7 becomes 6.
                                UPFDetail.ArticalSavingCountUsed -= 1;
                                UPFDetail.UpdatedDate = DateTime.Now;
                                // This write also carries every storage reduction made above,
                                // because the same object is replaced each time.
                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);

                                // The only place true is set, reached after every step above has
                                // completed without an exception.
                                retval = true;
                            }
                        }


                    }
                    else
                    {
                        // The company was not found or is soft-deleted.
                        retval = false;
                    }
                }
                else
                {
                    // An empty userCompanyID gives false without any database access.
                    retval = false;
                }
            }
            catch (Exception)
            {
                // Swallows the exception, so callers only see false and cannot tell a failure from
                // "not found".
                retval = false;
            }
            // Returns true only when the product and all its dependents were processed. Every
            // other path leaves false.
            return retval;
        }
    }
}
