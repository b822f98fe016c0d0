/*
 * Manages external-link records tied to an article segment and a company ID, kept in a MongoDB
 * collection and soft-deleted through an IsDeleted flag. Reads leave out deleted records and,
 * except in one cross-company lookup, records of other companies; lists are sorted by CreatedDate
 * in memory after the query. Both create paths build a fresh entity and take only the name, URL,
 * segment and company from the caller's object, while the audit fields and the deletion flag are
 * set here. Update and delete first load the active record for the same company and write back
 * only when one exists. Every method swallows exceptions and returns an empty or default value
 * instead.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Core.Operations;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class ExternalLinkService
    {
        /// <summary>
        /// Opened in the constructor and shared by every method below.
        /// </summary>
        private readonly IMongoCollection<ExternalLink> _externalLink;
        private readonly IMongoCollection<ArticleProductSegment> _articleProductSegment;
        public ExternalLinkService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            IMongoDatabase database = client.GetDatabase(settings.DatabaseName);
            _externalLink = database.GetCollection<ExternalLink>(settings.ExternalLinkCollectionName);
            _articleProductSegment = database.GetCollection<ArticleProductSegment>(settings.ArticleProductSegmentCollectionName);
        }

        //fetch all external link                                   
        public List<ExternalLink> GetAllExternalLink(string userCompanyID)
        {
            List<ExternalLink> objExternalLink = new List<ExternalLink>();
            try
            {
                // Deleted records and those of other companies are filtered out on the server,
                // before the in-memory sort by CreatedDate.
                var filter = Builders<ExternalLink>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID);
                objExternalLink = _externalLink.Find(filter).ToList().OrderBy(x => { return x.CreatedDate; }).ToList();
            }
            catch (Exception)
            {
                objExternalLink = new List<ExternalLink>();
            }
            return objExternalLink;
        }

        //fetch external link by id
        public ExternalLink GetExternalLinkByID(string id, string userCompanyID)
        {
            var result = new ExternalLink();
            try
            {
                // Returns null when no match is found or when the query throws.
                result = _externalLink.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        //fetch external link by article segment id
        public ExternalLink GetExternalLinkByArticleSegmentID(string articleSegmentID, string userCompanyID)
        {
            // Follows the same pattern as the ID lookup: null when no active link of this company
            // has this segment ID, or when the query throws.
            var result = new ExternalLink();
            try
            {
                // FirstOrDefault with no sort returns a single document; when several links share
                // the segment ID, this code does not decide which one comes back.
                result = _externalLink.Find(m => m.IsDeleted == false && m.ArticleSegmentID == articleSegmentID && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        //fetch external link by article segment id
        public List<ExternalLink> GetExternalLinkByOldArticleSegmentID(string articleSegmentID, string userCompanyID)
        {
            List<ExternalLink> objExternalLink = new List<ExternalLink>();
            try
            {
                // Unlike the single lookup above, this returns every active link of this company
                // with the segment ID, oldest first, or an empty list on failure.
                var filter = Builders<ExternalLink>.Filter.Where(m => m.IsDeleted == false && m.ArticleSegmentID == articleSegmentID && m.UserCompanyID == userCompanyID);
                objExternalLink = _externalLink.Find(filter).ToList().OrderBy(x => { return x.CreatedDate; }).ToList();
            }
            catch (Exception)
            {
                objExternalLink = new List<ExternalLink>();
            }
            return objExternalLink;
        }


        //fetch all external link without userCompanyID                                 
        public List<ExternalLink> GetExternalLinkByOldArticleSegmentIDWithOutUserCompanyId(string articleSegmentID)
        {
            List<ExternalLink> objExternalLink = new List<ExternalLink>();
            try
            {
                // There is no company filter, so links of every company that share this segment ID
                // come back together in one list.
                var filter = Builders<ExternalLink>.Filter.Where(m => m.IsDeleted == false && m.ArticleSegmentID == articleSegmentID);
                objExternalLink = _externalLink.Find(filter).ToList().OrderBy(x => { return x.CreatedDate; }).ToList();
            }
            catch (Exception)
            {
                objExternalLink = new List<ExternalLink>();
            }
            return objExternalLink;
        }

        //create new external link
        public ExternalLink CreateExternalLink(ExternalLinkDto objExternalLink)
        {
            // Only the four fields below are taken from the DTO; everything else is set here or
            // left at the entity's defaults.
            var objCreateExternalLink = new ExternalLink();
            try
            {
                objCreateExternalLink.UserCompanyID = objExternalLink.UserCompanyID;
                objCreateExternalLink.ArticleSegmentID = objExternalLink.ArticleSegmentID;
                objCreateExternalLink.Name = objExternalLink.Name;
                objCreateExternalLink.LinkURL = objExternalLink.LinkURL;
                objCreateExternalLink.CreatedBy = objExternalLink.UserCompanyID;
                objCreateExternalLink.CreatedDate = DateTime.Now;
                objCreateExternalLink.UpdatedBy = objExternalLink.UserCompanyID;
                objCreateExternalLink.UpdatedDate = DateTime.Now;
                objCreateExternalLink.IsDeleted = false;
                // The inserted object itself is returned, so the caller sees the timestamps and
                // flags set here.
                _externalLink.InsertOne(objCreateExternalLink);
            }
            catch (Exception)
            {
                // On failure the caller gets a blank entity rather than null, so a null check does
                // not detect the failure.
                objCreateExternalLink = new ExternalLink();
            }

            return objCreateExternalLink;
        }

        //create new external link for product
        public ExternalLink CreateProductExternalLink(ExternalLink objExternalLink)
        {
            // Takes an entity rather than a DTO but copies the same four fields, so any _id, audit
            // value or IsDeleted on the argument is ignored.
            var objCreateExternalLink = new ExternalLink();
            try
            {
                objCreateExternalLink.UserCompanyID = objExternalLink.UserCompanyID;
                objCreateExternalLink.ArticleSegmentID = objExternalLink.ArticleSegmentID;
                objCreateExternalLink.Name = objExternalLink.Name;
                objCreateExternalLink.LinkURL = objExternalLink.LinkURL;
                objCreateExternalLink.CreatedBy = objExternalLink.UserCompanyID;
                objCreateExternalLink.CreatedDate = DateTime.Now;
                objCreateExternalLink.UpdatedBy = objExternalLink.UserCompanyID;
                objCreateExternalLink.UpdatedDate = DateTime.Now;
                objCreateExternalLink.IsDeleted = false;
                _externalLink.InsertOne(objCreateExternalLink);
            }
            catch (Exception)
            {
                objCreateExternalLink = new ExternalLink();
            }

            return objCreateExternalLink;
        }

        //edit external link
        public string UpdateExternalLink(ExternalLink objExternalLink)
        {
            string ExternalLinkID = string.Empty;
            try
            {
                // Loading the stored record confirms that the link exists, is active and belongs
                // to the caller's company; otherwise nothing is written and an empty string comes
                // back.
                ExternalLink objDetail = _externalLink.Find(m => m.IsDeleted == false && m._id == objExternalLink._id && m.UserCompanyID == objExternalLink.UserCompanyID).FirstOrDefault();

                if (objDetail != null)
                {
                    objExternalLink.UpdatedBy = objExternalLink.UserCompanyID;
                    objExternalLink.UpdatedDate = DateTime.Now;
                    // Creation audit fields come from the stored copy, so an update cannot change
                    // who created the link or when.
                    objExternalLink.CreatedBy = objDetail.CreatedBy;
                    objExternalLink.CreatedDate = objDetail.CreatedDate;
                    objExternalLink.IsDeleted = false;

                    // The replace matches on _id only; the company and the deletion state were
                    // already confirmed by the lookup above.
                    _externalLink.ReplaceOne(m => m._id == objExternalLink._id, objExternalLink);
                    // A returned id means the replace ran; an empty string means the link was not
                    // found, belongs to another company, or an exception occurred.
                    ExternalLinkID = objExternalLink._id;
                }
            }
            catch (Exception)
            {
                ExternalLinkID = string.Empty;
            }
            return ExternalLinkID;
        }

        //delete an existing external link
        public bool DeleteExternalLink(string id, string userCompanyID)
        {
            bool ReturnValue = false;
            try
            {
                // Only an active link of this company can be deleted; a second call with the same
                // id finds nothing and returns false.
                ExternalLink objExternalLink = _externalLink.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objExternalLink != null)
                {
                    objExternalLink.UpdatedBy = userCompanyID;
                    objExternalLink.UpdatedDate = DateTime.Now;
                    // Soft delete keeps the document but hides it from every query in this class,
                    // including the cross-company list.
                    objExternalLink.IsDeleted = true;
                    _externalLink.ReplaceOne(m => m._id == objExternalLink._id, objExternalLink);
                    ReturnValue = true;
                }
            }
            catch (Exception)
            {
                ReturnValue = false;
            }
            return ReturnValue;
        }

        public string RemoveExternalLinkTableFieldFromDateBase()
        {
            string ReturnValue = "";
            try
            {
                var filter = Builders<ExternalLink>.Filter.Empty;
                // Unsets IsDeleted across the whole collection, with no company or state filter.
                var update = Builders<ExternalLink>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _externalLink.UpdateMany(filter, update);
                // The success text is reported only when every matched document was changed. With
                // 5 documents, one of them already missing IsDeleted, 5 are matched and 4
                // modified, so the result is an empty string.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    ReturnValue = "Successfully remove field.";
                }
            }
            catch (Exception E)
            {
                // On an exception, its message is returned in place of the success text.
                ReturnValue = E.Message;
            }

            return ReturnValue;
        }
    }

}
