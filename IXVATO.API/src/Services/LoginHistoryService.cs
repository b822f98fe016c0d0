/*
 * Keeps login history records in a MongoDB collection using the same soft-delete pattern as the
 * locale resource service. Here, though, nothing is limited to a company, and create and update
 * return the record object rather than its id. Reads skip records with IsDeleted set to true.
 * Update looks up the live record first so that it can carry over the stored creation audit
 * values. All exceptions are swallowed and turned into blank objects, empty lists or false.
 */
using IXVATO.API.Models;
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using IXVATO.API.Entities;


namespace IXVATO.API.Services
{
    public class LoginHistoryService
    {
        private readonly IMongoCollection<LoginHistory> _loginHistory;

        public LoginHistoryService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _loginHistory = database.GetCollection<LoginHistory>(settings.LoginHistoryCollectionName);
        }

        /// <summary>
        /// Fetches all live records across the collection, then sorts them by CreatedDate in
        /// memory; it returns an empty list on error.
        /// </summary>
        public List<LoginHistory> GetAllLoginHistory()
        {
            List<LoginHistory> lstLoginHistory = new List<LoginHistory>();
            try
            {
                var filter = Builders<LoginHistory>.Filter.Where(x => x.IsDeleted == false);

                lstLoginHistory = _loginHistory.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                lstLoginHistory = new List<LoginHistory>();
            }
            return lstLoginHistory;
        }

        /// <summary>
        /// Returns null when no live record has this id, but a blank object when the query throws.
        /// </summary>
        public LoginHistory GetLoginHistoryByID(string id)
        {
            LoginHistory Modal = new LoginHistory();
            try
            {
                Modal = _loginHistory.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Modal = new LoginHistory();
            }
            return Modal;
        }

        /// <summary>
        /// Returns the caller's object after the insert, now holding its audit fields, or a blank
        /// object if the insert throws.
        /// </summary>
        public LoginHistory CreateLoginHistory(LoginHistory objLoginHistory)
        {
            LoginHistory Modal = new LoginHistory();
            try
            {
                objLoginHistory._id = null;
                // CreatedBy stays as the caller supplied it, and UpdatedBy is copied from it.
                objLoginHistory.CreatedBy = objLoginHistory.CreatedBy;
                objLoginHistory.UpdatedBy = objLoginHistory.CreatedBy;
                objLoginHistory.CreatedDate = DateTime.Now;
                objLoginHistory.UpdatedDate = DateTime.Now;
                objLoginHistory.IsDeleted = false;

                _loginHistory.InsertOne(objLoginHistory);
                Modal = objLoginHistory;
            }
            catch (Exception ex)
            {
                Modal = new LoginHistory();
            }
            return Modal;
        }

        /// <summary>
        /// Returns a blank object when no live record has the id or when an error occurs; otherwise
        /// it returns the caller's object as it was written.
        /// </summary>
        public LoginHistory UpdateLoginHistory(LoginHistory objLoginHistory)
        {
            LoginHistory Modal = new LoginHistory();
            try
            {
                LoginHistory objDetail = _loginHistory.Find(x => x._id == objLoginHistory._id && x.IsDeleted == false).FirstOrDefault();

                if (objDetail != null)
                {
                    // UpdatedBy keeps the caller's value, while the creation fields below come
                    // from the stored copy.
                    objLoginHistory.UpdatedBy = objLoginHistory.UpdatedBy;
                    objLoginHistory.UpdatedDate = DateTime.Now;
                    objLoginHistory.CreatedBy = objDetail.CreatedBy;
                    objLoginHistory.CreatedDate = objDetail.CreatedDate;
                    objLoginHistory.IsDeleted = false;

                    _loginHistory.ReplaceOne(x => x._id == objDetail._id, objLoginHistory);
                    Modal = objLoginHistory;
                }
            }
            catch (Exception ex)
            {
                Modal = new LoginHistory();
            }
            return Modal;
        }

        /// <summary>
        /// Marks a live record as deleted; it returns false when the id has no live record or the
        /// replace throws.
        /// </summary>
        public bool DeleteLoginHistory(string id)
        {
            bool Modal = false;
            try
            {
                LoginHistory objLoginHistory = _loginHistory.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();

                if (objLoginHistory != null)
                {
                    // UpdatedBy keeps the value already stored on the record.
                    objLoginHistory.UpdatedBy = objLoginHistory.UpdatedBy;
                    objLoginHistory.UpdatedDate = DateTime.Now;
                    objLoginHistory.IsDeleted = true;

                    _loginHistory.ReplaceOne(x => x._id == objLoginHistory._id, objLoginHistory);
                    Modal = true;
                }
            }
            catch (Exception ex)
            {
                Modal = false;
            }
            return Modal;
        }

        #region Remove Table Feild From Database
        /// <summary>
        /// Unsets IsDeleted on every document. It reports success only when the matched and
        /// modified counts are equal, and it returns the exception message on error.
        /// </summary>
        public string RemoveLoginHistoryTableFieldFromDateBase()
        {
            string data = "";
            try
            {
                var filter = Builders<LoginHistory>.Filter.Empty;
                var update = Builders<LoginHistory>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _loginHistory.UpdateMany(filter, update);

                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    data = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                data = ex.Message;
            }
            return data;
        }
        #endregion
    }
}
