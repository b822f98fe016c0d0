/*
 * Manages configuration records in MongoDB, scoped by UserCompanyID so each lookup, update and
 * delete only touches records belonging to the given company. Deletion is soft: IsDeleted is set
 * to true and all reads filter on IsDeleted being false. Create and update return the record's id
 * as a string, with an empty string meaning not found or failed, and all exceptions are swallowed
 * into these empty results. The constructor opens the collection once and every method shares it.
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
    public class ConfigurationService
    {
        /// <summary>
        /// Set once in the constructor; every method reads and writes through it.
        /// </summary>
        private readonly IMongoCollection<Configuration> _configurationDetail;

        public ConfigurationService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _configurationDetail = database.GetCollection<Configuration>(settings.ConfigurationCollectionName);
        }

        /// <summary>
        /// Only active records of this company are returned, sorted by CreatedDate in memory after
        /// the fetch; an empty list means none found or a failed query.
        /// </summary>
        public List<Configuration> GetAllConfiguration(string userCompanyID)
        {
            List<Configuration> lstConfiguration = new List<Configuration>();
            try
            {
                var filterConfig = Builders<Configuration>.Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                lstConfiguration = _configurationDetail.Find(filterConfig).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception es)
            {
                lstConfiguration = new List<Configuration>();
            }
            return lstConfiguration;
        }
        /// <summary>
        /// Null when nothing matches this id within this company, but a new blank Configuration
        /// when the query throws.
        /// </summary>
        public Configuration GetConfigurationByID(string id, string userCompanyID)
        {
            Configuration objConfiguration = new Configuration();
            try
            {
                objConfiguration = _configurationDetail.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception es)
            {
                objConfiguration = new Configuration();
            }
            return objConfiguration;
        }
        /// <summary>
        /// Mutates the caller's object in place, so after the call it carries the stored audit
        /// fields and id.
        /// </summary>
        public string CreateConfiguration(Configuration objConfiguration)
        {
            string strDetail = string.Empty;
            try
            {
                // Clearing _id stops a caller-supplied id from being written; the value read back
                // after InsertOne is what the method returns.
                objConfiguration._id = null;
                // The company id doubles as the creator and updater recorded on the record.
                objConfiguration.CreatedBy = objConfiguration.UserCompanyID;
                objConfiguration.UpdatedBy = objConfiguration.UserCompanyID;
                objConfiguration.CreatedDate = DateTime.Now;
                objConfiguration.UpdatedDate = DateTime.Now;
                objConfiguration.IsDeleted = false;
                _configurationDetail.InsertOne(objConfiguration);
                strDetail = objConfiguration._id;
            }
            catch (Exception es)
            {
                strDetail = string.Empty;
            }
            return strDetail;
        }
        /// <summary>
        /// The caller's object must carry both _id and UserCompanyID; a record is only updated when
        /// both match an active stored record.
        /// </summary>
        public string UpdateConfiguration(Configuration objConfiguration)
        {
            string strDetail = string.Empty;
            try
            {
                Configuration objDetail = _configurationDetail.Find(x => x._id == objConfiguration._id && x.UserCompanyID == objConfiguration.UserCompanyID && x.IsDeleted == false).FirstOrDefault();
                if (objDetail != null)
                {
                    objConfiguration.UpdatedBy = objConfiguration.UserCompanyID;
                    objConfiguration.UpdatedDate = DateTime.Now;
                    // Audit creator and creation date are kept from the stored record.
                    objConfiguration.CreatedBy = objDetail.CreatedBy;
                    objConfiguration.CreatedDate = objDetail.CreatedDate;
                    // Forcing false stops an update from soft-deleting the record through the
                    // incoming IsDeleted value.
                    objConfiguration.IsDeleted = false;
                    // The incoming object replaces the stored one whole; fields the caller left
                    // out are lost.
                    _configurationDetail.ReplaceOne(x => x._id == objDetail._id && x.UserCompanyID == objDetail.UserCompanyID, objConfiguration);
                    // An empty string is returned both when no matching active record exists and
                    // when an error occurs.
                    strDetail = objConfiguration._id;
                }
            }
            catch (Exception es)
            {
                strDetail = string.Empty;
            }
            return strDetail;
        }
        /// <summary>
        /// False means no active record with this id exists for this company, or the write failed.
        /// </summary>
        public bool DeleteConfiguration(string id, string userCompanyID)
        {
            bool isDelete = false;
            try
            {
                Configuration objConfiguration = _configurationDetail.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
                if (objConfiguration != null)
                {
                    objConfiguration.UpdatedBy = userCompanyID;
                    objConfiguration.UpdatedDate = DateTime.Now;
                    objConfiguration.IsDeleted = true;
                    // The replace filter uses _id alone; the company check already happened in the
                    // lookup above.
                    _configurationDetail.ReplaceOne(x => x._id == objConfiguration._id, objConfiguration);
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
        /// Unsets IsDeleted on every configuration of every company, after which the IsDeleted ==
        /// false filters above no longer match those documents.
        /// </summary>
        public string RemoveConfigurationTableFieldFromDateBase()
        {
            string strDetail = "";
            try
            {
                var filter = Builders<Configuration>.Filter.Empty;
                var update = Builders<Configuration>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _configurationDetail.UpdateMany(filter, update);
                // Success text appears only if each matched document was modified; documents
                // already lacking the field make the counts differ, giving an empty string, while
                // an exception gives its message.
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
