/*
 * Stores and reads audit-trail records in one MongoDB collection, with every lookup scoped by the
 * caller's company ID. Records are soft-deleted: deletion sets IsDeleted, and update and delete
 * act only on records whose IsDeleted is false. Each method catches every exception and returns a
 * neutral value (empty list, empty string, false or a new object) instead of throwing, so callers
 * must check results. The collection handle is built once in the constructor and shared by all
 * methods.
 */
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Driver;
namespace IXVATO.API.Services
{
    public class AuditTrialService
    {
        private readonly IMongoCollection<AuditTrial> _auditTrial;
        /// <summary>
        /// Opens the client, database and collection from the settings' connection string, database
        /// name and collection name.
        /// </summary>
        public AuditTrialService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _auditTrial = database.GetCollection<AuditTrial>(settings.AuditTrialCollectionName);
        }
        public List<AuditTrial> GetAllAuditTrial(string userCompanyID)
        {
            List<AuditTrial> list = new List<AuditTrial>();
            try
            {
                var builder = Builders<AuditTrial>.Filter;
                var filter = builder.Where(m => m.UserCompanyID == userCompanyID);
                // Sorting by CreatedDate happens in memory after the company's whole result set is
                // loaded; records marked IsDeleted are included.
                list = _auditTrial.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                
            }
            catch (Exception ex) { list = new List<AuditTrial>(); };
            return list;
        }

        public AuditTrial GetAuditTrialByID(string id, string userCompanyID)
        {
            AuditTrial list = new AuditTrial();
            try
            {
                // Yields null when no record matches both id and company, but a new empty
                // AuditTrial when the query throws.
                list = _auditTrial.Find(m => m.UserCompanyID == userCompanyID && m._id == id).FirstOrDefault();
            }
            catch (Exception ex) { list = new AuditTrial(); }
            return list;
        }

        public string CreateAuditTrial(AuditTrial objAuditTrial)
        {
            string res = string.Empty;
            try
            {
                // _id is cleared before InsertOne and read back after it, so the caller gets the
                // id as it stands after the insert; created and updated stamps both take the
                // company ID and local time.
                objAuditTrial._id = null;
                objAuditTrial.CreatedBy = objAuditTrial.UserCompanyID;
                objAuditTrial.CreatedDate = System.DateTime.Now;
                objAuditTrial.UpdatedBy = objAuditTrial.UserCompanyID;
                objAuditTrial.UpdatedDate = System.DateTime.Now;
                objAuditTrial.IsDeleted = false;
                _auditTrial.InsertOne(objAuditTrial);
                res = objAuditTrial._id;
            }
            catch (Exception ex) { res = string.Empty; };
            return res;
        }

        public string UpdateAuditTrial(AuditTrial objAuditTrial)
        {
            string res = string.Empty;
            try
            {
                // A live record with this id and company must already exist; otherwise nothing is
                // written and an empty string is returned.
                var objOld = _auditTrial.Find(m => m.IsDeleted == false && m._id == objAuditTrial._id && m.UserCompanyID == objAuditTrial.UserCompanyID).FirstOrDefault();
                if (objOld != null)
                {
                    objAuditTrial.UpdatedBy = objAuditTrial.UserCompanyID;
                    objAuditTrial.UpdatedDate = System.DateTime.Now;
                    // Creation fields come from the stored record, so values sent by the caller
                    // are discarded; IsDeleted is forced back to false.
                    objAuditTrial.CreatedBy = objOld.CreatedBy;
                    objAuditTrial.CreatedDate = objOld.CreatedDate;
                    objAuditTrial.IsDeleted = false;


                    var result = _auditTrial.ReplaceOne(m => m._id == objAuditTrial._id, objAuditTrial);
                    res = objAuditTrial._id;
                }
            }
            catch (Exception ex) { res = string.Empty; };
            return res;
        }

        public bool DeleteAuditTrial(string id, string userCompanyID)
        {
            bool res = false;
            try
            {
                // The record is rewritten with IsDeleted true and fresh update stamps; false is
                // returned when no live record of that company matches.
                var objAudit = _auditTrial.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objAudit != null)
                {
                    objAudit.UpdatedBy = userCompanyID;
                    objAudit.UpdatedDate = System.DateTime.Now;
                    objAudit.IsDeleted = true;
                    var result = _auditTrial.ReplaceOne(m => m._id == objAudit._id, objAudit);
                    res = true;
                }
            }
            catch (Exception ex) { res = false; }
            return res;
        }

        public string RemoveAuditTrialTableFieldFromDateBase()
        {
            string res = "";
            try
            {
                // Unsets IsDeleted on every document in the collection, across all companies. The
                // success text is returned only when matched and modified counts agree, e.g. 10
                // and 10; otherwise an empty string, and on an exception its message.
                var filter = Builders<AuditTrial>.Filter.Empty;
                var update = Builders<AuditTrial>.Update.Unset(u => u.IsDeleted);
                var result = _auditTrial.UpdateMany(filter, update);
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    res = "Successfully remove field.";
                }
            }
            catch (Exception ex) { res = ex.Message; }
            return res;
        }
    }
}
