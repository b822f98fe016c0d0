/*
 * Manages CMS pages in a MongoDB collection with soft deletion: records are never removed by the
 * delete method but get IsDeleted set to true, and every read and update only matches records
 * whose IsDeleted is false. The constructor binds the collection once from the database settings,
 * and every method uses that shared handle. Every method catches all exceptions and turns them
 * into an empty result (an empty list, a new blank CmsPage, false or a message string) instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Driver;
using System.Linq;
using MongoDB.Bson;

namespace IXVATO.API.Services
{
    public class CmsPageService
    {
        /// <summary>
        /// Shared by every method below; set once in the constructor and never reassigned.
        /// </summary>
        private readonly IMongoCollection<CmsPage> _cmsPage;

        public CmsPageService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _cmsPage = database.GetCollection<CmsPage>(settings.CmsPageCollectionName);
        }

        /// <summary>
        /// Returns an empty list both when no active page exists and when the query fails, so
        /// callers cannot tell the two apart.
        /// </summary>
        public List<CmsPage> GetAllCmsPage()
        {
            List<CmsPage> lstCmsPage = new List<CmsPage>();
            try
            {
                var filterConfig = Builders<CmsPage>.Filter.Where(x => x.IsDeleted == false);
                // Sorting by CreatedDate happens in memory after all active pages are fetched, not
                // in the database query.
                lstCmsPage = _cmsPage.Find(filterConfig).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception es)
            {
                lstCmsPage = new List<CmsPage>();
            }
            return lstCmsPage;
        }
        /// <summary>
        /// Returns null when no active page has this id, because FirstOrDefault yields null, but a
        /// new blank CmsPage when the query throws.
        /// </summary>
        public CmsPage GetCmsPageByID(string id)
        {
            CmsPage objCmsPage = new CmsPage();
            try
            {
                objCmsPage = _cmsPage.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception es)
            {
                objCmsPage = new CmsPage();
            }
            return objCmsPage;
        }
        public CmsPage GetCmsPageBySystemName(string systemName)
        {
            CmsPage objCmsPage = new CmsPage();
            try
            {
                // Both sides are lowercased, so "About" and "about" find the same page; among
                // several matches only the first is returned.
                objCmsPage = _cmsPage.Find(x => x.SystemName.ToLower() == systemName.ToLower() && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception es)
            {
                objCmsPage = new CmsPage();
            }
            return objCmsPage;
        }
        /// <summary>
        /// Builds a fresh entity from the DTO and ignores any id it carries; on failure a blank
        /// CmsPage comes back instead of the inserted one.
        /// </summary>
        public CmsPage CreateCmsPage(CmsPageDto objCmsPage)
        {
            CmsPage obj = new CmsPage();
            try
            {
                obj.SystemName = objCmsPage.SystemName;
                obj.Title = objCmsPage.Title;
                obj.Heading = objCmsPage.Heading;
                obj.SmallDescription = objCmsPage.SmallDescription;
                obj.FullDescription = objCmsPage.FullDescription;
                obj.CreatedBy = objCmsPage.CreatedBy;
                // At creation the updater is the creator, so both audit pairs start equal; the two
                // DateTime.Now calls are separate reads of local time.
                obj.UpdatedBy = objCmsPage.CreatedBy;
                obj.CreatedDate = DateTime.Now;
                obj.UpdatedDate = DateTime.Now;
                obj.IsDeleted = false;
                _cmsPage.InsertOne(obj);
            }
            catch (Exception es)
            {
                obj = new CmsPage();
            }
            return obj;
        }
        /// <summary>
        /// Returns a blank CmsPage both when no active page has this id and when an error occurs,
        /// so success shows only as a populated result.
        /// </summary>
        public CmsPage UpdateCmsPage(string id, CmsPageDto objCmsPage)
        {
            CmsPage objCms = new CmsPage();
            try
            {
                CmsPage objDetail = _cmsPage.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
                if (objDetail != null)
                {
                   objDetail.SystemName = objCmsPage.SystemName;
                   objDetail.Title = objCmsPage.Title;
                   objDetail.Heading = objCmsPage.Heading;
                   objDetail.SmallDescription = objCmsPage.SmallDescription;
                   objDetail.FullDescription = objCmsPage.FullDescription;                  
                   objDetail.UpdatedBy = objCmsPage.UpdatedBy;
                   objDetail.UpdatedDate = DateTime.Now;
                    // CreatedBy and CreatedDate are not touched above, so they survive the
                    // whole-document replace.
                    _cmsPage.ReplaceOne(x => x._id == objDetail._id, objDetail);
                    objCms = objDetail;
                }
            }
            catch (Exception es)
            {
                objCms = new CmsPage();
            }
            return objCms;
        }
        /// <summary>
        /// False means the page was missing, already soft-deleted or the write failed.
        /// </summary>
        public bool DeleteCmsPage(string id)
        {
            bool isDelete = false;
            try
            {
                CmsPage objCmsPage = _cmsPage.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
                if (objCmsPage != null)
                {
                    objCmsPage.UpdatedBy = objCmsPage.UpdatedBy;
                    objCmsPage.UpdatedDate = DateTime.Now;
                    objCmsPage.IsDeleted = true;
                    _cmsPage.ReplaceOne(x => x._id == objCmsPage._id, objCmsPage);
                    isDelete = true;
                }
            }
            catch (Exception es)
            {
                isDelete = false;
            }
            return isDelete;
        }
        /// <summary>
        /// Removes the IsDeleted field from every document, since the filter is empty. After that,
        /// documents no longer match the IsDeleted == false filters the other methods use.
        /// </summary>
        public string RemoveCmsPageTableFieldFromDateBase()
        {
            string strDetail = "";
            try
            {
                var filter = Builders<CmsPage>.Filter.Empty;
                var update = Builders<CmsPage>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _cmsPage.UpdateMany(filter, update);
                // Documents already lacking the field are matched but not modified: with 10
                // matched and 7 modified the counts differ and an empty string is returned.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    strDetail = "Successfully remove field.";
                }
            }
            catch (Exception Ex)
            {
                strDetail = Ex.Message;
            }
            return strDetail;
        }
    }
}
