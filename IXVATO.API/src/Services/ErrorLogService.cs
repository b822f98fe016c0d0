/*
 * Stores error-log records in a MongoDB collection, scoped by company ID and soft-deleted through
 * an IsDeleted flag: reads and writes see only documents whose flag is false, and deletion sets
 * the flag instead of removing the document. The constructor opens the collection once from the
 * settings object, and every method then works through that one handle. Each method catches every
 * exception and turns it into a neutral return value (an empty list, null, an empty string or
 * false), so callers learn of a failure only from that value. A separate maintenance method strips
 * the IsDeleted field from every document.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Core.Operations;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class ErrorLogService
    {
        /// <summary>
        /// Shared by all methods; it is set once in the constructor and never replaced.
        /// </summary>
        private readonly IMongoCollection<ErrorLog> _errorLog;
        public ErrorLogService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            IMongoDatabase database = client.GetDatabase(settings.DatabaseName);
            _errorLog = database.GetCollection<ErrorLog>(settings.ErrorLogCollectionName);
        }

        public List<ErrorLog> GetAllErrorLog(string userCompanyID)
        {
            List<ErrorLog> objErrorLog = new List<ErrorLog>();
            try
            {
                // Both conditions apply, so logs from another company and logs already
                // soft-deleted are left out.
                var filter = Builders<ErrorLog>.Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                // The whole match set is fetched first and then sorted in memory, oldest
                // CreatedDate first; records created at t3, t1 and t2 come back as t1, t2, t3.
                objErrorLog = _errorLog.Find(filter).ToList().OrderBy(x => { return x.CreatedDate; }).ToList();
            }
            catch (Exception)
            {
                objErrorLog = new List<ErrorLog>();
            }
            return objErrorLog;
        }

        public ErrorLog GetErrorLogByID(string id, string userCompanyID)
        {
            var result = new ErrorLog();
            try
            {
                // Returns null when nothing matches or when the query throws.
                result = _errorLog.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        public string CreateErrorLog(ErrorLog objErrorLog)
        {
            string ErrorLogID = string.Empty;
            try
            {
                // Clearing _id keeps a caller-supplied id from being written; the value read back
                // after InsertOne is returned as the new record's id.
                objErrorLog._id = null;
                // Audit fields are taken from the company ID, whatever the caller put in them.
                objErrorLog.CreatedBy = objErrorLog.UserCompanyID;
                objErrorLog.UpdatedBy = objErrorLog.UserCompanyID;
                objErrorLog.CreatedDate = DateTime.Now;
                objErrorLog.UpdatedDate = DateTime.Now;
                objErrorLog.IsDeleted = false;
                _errorLog.InsertOne(objErrorLog);
                ErrorLogID = objErrorLog._id;
            }
            catch (Exception)
            {
                // An empty string tells the caller that nothing was inserted.
                ErrorLogID = string.Empty;
            }

            return ErrorLogID;
        }

        public string UpdateErrorLog(ErrorLog objErrorLog)
        {
            string ErrorLogID = string.Empty;
            try
            {
                // This lookup is also the ownership check: a record of another company, or one
                // already soft-deleted, yields null, and the method returns an empty string
                // without writing.
                ErrorLog objDetail = _errorLog.Find(x => x._id == objErrorLog._id && x.UserCompanyID == objErrorLog.UserCompanyID && x.IsDeleted == false).FirstOrDefault();

                if (objDetail != null)
                {
                    objErrorLog.UpdatedBy = objErrorLog.UserCompanyID;
                    objErrorLog.UpdatedDate = DateTime.Now;
                    // Creation audit fields are copied from the stored record, so an update cannot
                    // overwrite them.
                    objErrorLog.CreatedBy = objDetail.CreatedBy;
                    objErrorLog.CreatedDate = objDetail.CreatedDate;
                    objErrorLog.IsDeleted = false;

                    // Matching on _id alone is enough because the lookup above already confirmed
                    // the company and the deletion state.
                    _errorLog.ReplaceOne(x => x._id == objErrorLog._id, objErrorLog);
                    ErrorLogID = objErrorLog._id;
                }
            }
            catch (Exception)
            {
                ErrorLogID = string.Empty;
            }
            return ErrorLogID;
        }

        public bool DeleteErrorLog(string id, string userCompanyID)
        {
            bool ReturnValue = false;
            try
            {
                // True comes back only when an active record of this company was found and
                // replaced; an id that is missing, foreign or already deleted gives false.
                ErrorLog objErrorLog = _errorLog.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
                if (objErrorLog != null)
                {
                    objErrorLog.UpdatedBy = userCompanyID;
                    objErrorLog.UpdatedDate = DateTime.Now;
                    // Soft delete: the document stays in the collection but drops out of every
                    // IsDeleted == false query above.
                    objErrorLog.IsDeleted = true;
                    _errorLog.ReplaceOne(x => x._id == objErrorLog._id, objErrorLog);
                    ReturnValue = true;
                }
            }
            catch (Exception)
            {
                ReturnValue = false;
            }
            return ReturnValue;
        }

        public string RemoveErrorLogTableFieldFromDateBase()
        {
            string ReturnValue = "";
            try
            {
                var filter = Builders<ErrorLog>.Filter.Empty;
                var update = Builders<ErrorLog>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _errorLog.UpdateMany(filter, update);
                // ModifiedCount counts only documents that actually had the field. With 10
                // documents of which 2 lack IsDeleted, 10 are matched and 8 modified, so an empty
                // string is returned; an empty collection gives 0 and 0 and reports success.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    ReturnValue = "Successfully remove field." ;
                }
            }
            catch (Exception E)
            {
                // The exception message replaces the success text, so the caller always gets a
                // string.
                ReturnValue = E.Message;
            }

            return ReturnValue;
        }
    }
}
