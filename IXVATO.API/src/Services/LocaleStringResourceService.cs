/*
 * Stores locale string resources in a MongoDB collection, with every read and change limited to
 * one UserCompanyID and to records whose IsDeleted flag is false. The constructor opens the
 * collection once, and all methods share that handle. Create and update fill in the audit fields.
 * Update keeps the stored creation values, and delete only sets IsDeleted to true. Each method
 * catches every exception and returns an empty list, a blank object, an empty string or false, so
 * callers never see the error itself.
 */
using IXVATO.API.Models;
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using IXVATO.API.Entities;


namespace IXVATO.API.Services
{
    public class LocaleStringResourceService
    {
        private readonly IMongoCollection<LocaleStringResource> _localeStringResource;

        /// <summary>
        /// Builds its own MongoClient from the connection settings each time an instance is
        /// constructed.
        /// </summary>
        public LocaleStringResourceService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _localeStringResource = database.GetCollection<LocaleStringResource>(settings.LocaleStringResourceCollectionName);
        }

        /// <summary>
        /// Returns an empty list both when the company has no live records and when the query
        /// throws.
        /// </summary>
        public List<LocaleStringResource> GetAllLocaleStringResource(string userCompanyID)
        {
            List<LocaleStringResource> lstRegionalSeting = new List<LocaleStringResource>();
            try
            {
                var filter = Builders<LocaleStringResource>.Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false);

                // The sort by CreatedDate, oldest first, runs in memory after all matching
                // documents are fetched.
                lstRegionalSeting = _localeStringResource.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                lstRegionalSeting = new List<LocaleStringResource>();
            }
            return lstRegionalSeting;
        }

        /// <summary>
        /// Gives null when no live record matches the id and company, but a blank new object when
        /// the query throws.
        /// </summary>
        public LocaleStringResource GetLocaleStringResourceByID(string id, string userCompanyID)
        {
            LocaleStringResource Modal = new LocaleStringResource();
            try
            {
                Modal = _localeStringResource.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Modal = new LocaleStringResource();
            }
            return Modal;
        }

        /// <summary>
        /// Returns the id the record holds after insertion, or an empty string if the insert
        /// throws.
        /// </summary>
        public string CreateLocaleStringResource(LocaleStringResource objLocaleStringResource)
        {
            string strID = string.Empty;
            try
            {
                // Clearing _id makes the id depend on the insert rather than on the caller, and
                // the value is read back from the same object afterwards.
                objLocaleStringResource._id = null;
                // Both audit user fields are set to the company id, not to a user.
                objLocaleStringResource.CreatedBy = objLocaleStringResource.UserCompanyID;
                objLocaleStringResource.UpdatedBy = objLocaleStringResource.UserCompanyID;
                objLocaleStringResource.CreatedDate = DateTime.Now;
                objLocaleStringResource.UpdatedDate = DateTime.Now;
                objLocaleStringResource.IsDeleted = false;

                _localeStringResource.InsertOne(objLocaleStringResource);
                strID = objLocaleStringResource._id;
            }
            catch (Exception ex)
            {
                strID = string.Empty;
            }
            return strID;
        }

        /// <summary>
        /// Returns the record's id only when a live record with the same id and company exists and
        /// the replace runs; otherwise it returns an empty string.
        /// </summary>
        public string UpdateLocaleStringResource(LocaleStringResource objLocaleStringResource)
        {
            string strID = string.Empty;
            try
            {
                LocaleStringResource objDetail = _localeStringResource.Find(x => x._id == objLocaleStringResource._id && x.UserCompanyID == objLocaleStringResource.UserCompanyID && x.IsDeleted == false).FirstOrDefault();

                if (objDetail != null)
                {
                    objLocaleStringResource.UpdatedBy = objLocaleStringResource.UserCompanyID;
                    objLocaleStringResource.UpdatedDate = DateTime.Now;
                    // Creation audit values come from the stored document, so the caller's values
                    // for them are discarded.
                    objLocaleStringResource.CreatedBy = objDetail.CreatedBy;
                    objLocaleStringResource.CreatedDate = objDetail.CreatedDate;
                    objLocaleStringResource.IsDeleted = false;

                    // The replace filter repeats the company check with the stored document's
                    // values.
                    _localeStringResource.ReplaceOne(x => x._id == objDetail._id && x.UserCompanyID == objDetail.UserCompanyID, objLocaleStringResource);
                    strID = objLocaleStringResource._id;
                }
            }
            catch (Exception ex)
            {
                strID = string.Empty;
            }
            return strID;
        }

        /// <summary>
        /// Soft delete: true only when a live record with this id and company was found and
        /// replaced.
        /// </summary>
        public bool DeleteLocaleStringResource(string id, string userCompanyID)
        {
            bool strID = false;
            try
            {
                LocaleStringResource objLocaleStringResource = _localeStringResource.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();

                if (objLocaleStringResource != null)
                {
                    objLocaleStringResource.UpdatedBy = userCompanyID;
                    objLocaleStringResource.UpdatedDate = DateTime.Now;
                    objLocaleStringResource.IsDeleted = true;

                    // This filter matches on _id alone; the company check was already done by the
                    // lookup above.
                    _localeStringResource.ReplaceOne(x => x._id == objLocaleStringResource._id, objLocaleStringResource);
                    strID = true;
                }
            }
            catch (Exception ex)
            {
                strID = false;
            }
            return strID;
        }

        #region Remove Table Feild From Database
        /// <summary>
        /// Removes the IsDeleted field from every document in the collection and returns a status
        /// string.
        /// </summary>
        public string RemoveLocaleStringResourceTableFieldFromDateBase()
        {
            string data = "";
            try
            {
                var filter = Builders<LocaleStringResource>.Filter.Empty;
                var update = Builders<LocaleStringResource>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _localeStringResource.UpdateMany(filter, update);

                // The message is set only when every matched document changed. For example, if 10
                // documents match and 3 already lack the field, then 7 are modified and the method
                // returns an empty string.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    data = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                // On failure the exception text itself is returned in place of the success
                // message.
                data = ex.Message;
            }
            return data;
        }
        #endregion
    }
}
