/*
 * Manages language documents in MongoDB, scoped by user-company id and soft-deleted through an
 * IsDeleted flag, following the same pattern as the label service. Reads, update and delete only
 * touch active documents of the caller's company. Create and update return the document id as a
 * string, which is empty on failure. All exceptions are swallowed and turned into empty or default
 * results.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class LanguageService
    {
        private readonly IMongoCollection<Language> _language;
        public LanguageService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _language = database.GetCollection<Language>(settings.LanguageCollectionName);
        }
        /// <summary>
        /// Sorts by CreatedDate in memory after the fetch, so the result runs oldest first. Returns
        /// an empty list on error.
        /// </summary>
        public List<Language> GetAllLanguage(string userCompanyID)
        {
            List<Language> obLanguage = new List<Language>();
            try
            {
                FilterDefinition<Language> languageFilter = Builders<Language>.Filter.Where(x => x.UserCompanyID == userCompanyID && x.IsDeleted == false);
                obLanguage = _language.Find(languageFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception) { obLanguage = new List<Language>(); }
            return obLanguage;
        }
        /// <summary>
        /// Returns null when no active language of that company has the id, but a blank Language
        /// when the query throws.
        /// </summary>
        public Language GetLanguageByID(string id, string userCompanyID)
        {
            Language objLanguage = new Language();
            try
            {
                objLanguage = _language.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception) { objLanguage = new Language(); }
            return objLanguage;
        }
        /// <summary>
        /// Mutates and inserts the caller's object. _id is cleared first so the insert always
        /// creates a new document instead of reusing a supplied id. The returned id is whatever _id
        /// the object holds after InsertOne, or empty when the insert throws.
        /// </summary>
        public string CreateLanguage(Language objLanguage)
        {
            string id = string.Empty;
            try
            {
                objLanguage._id = null;
                objLanguage.CreatedBy = objLanguage.UserCompanyID;
                objLanguage.UpdatedBy = objLanguage.UserCompanyID;
                objLanguage.CreatedDate = DateTime.Now;
                objLanguage.UpdatedDate = DateTime.Now;
                objLanguage.IsDeleted = false;
                _language.InsertOne(objLanguage);
                id = objLanguage._id;
            }
            catch (Exception) { id = string.Empty; }
            return id;
        }

        /// <summary>
        /// Replaces the whole stored document with the caller's object, so any field the caller
        /// leaves unset is overwritten. CreatedBy and CreatedDate are copied from the stored
        /// version first to keep the creation stamp. Returns empty when no active language of that
        /// company matches.
        /// </summary>
        public string UpdateLanguage(Language objLanguage)
        {
            string id = string.Empty;
            try
            {
                var updateResult = _language.Find(x => x._id == objLanguage._id && x.UserCompanyID == objLanguage.UserCompanyID && x.IsDeleted == false).FirstOrDefault();
                if (updateResult != null)
                {
                    objLanguage.UpdatedBy = objLanguage.UserCompanyID;
                    objLanguage.UpdatedDate = DateTime.Now;
                    objLanguage.CreatedBy = updateResult.CreatedBy;
                    objLanguage.CreatedDate = updateResult.CreatedDate;
                    objLanguage.IsDeleted = false;
                    _language.ReplaceOne(x => x._id == objLanguage._id, objLanguage);
                    id = objLanguage._id;
                }
            }
            catch (Exception) { id = string.Empty; }
            return id;
        }
        /// <summary>
        /// Soft delete: marks IsDeleted and stamps UpdatedBy with the company id. Returns false
        /// when nothing active matched or the write failed.
        /// </summary>
        public bool DeleteLanguage(string id, string userCompanyID)
        {

            bool isDeleted = false;
            try
            {
                Language objLanguage = _language.Find(x => x._id == id && x.UserCompanyID == userCompanyID && x.IsDeleted == false).FirstOrDefault();
                if (objLanguage != null)
                {
                    objLanguage.UpdatedBy = userCompanyID;
                    objLanguage.UpdatedDate = DateTime.Now;
                    objLanguage.IsDeleted = true;
                    _language.ReplaceOne(x => x._id == objLanguage._id, objLanguage);
                    isDeleted = true;
                }
            }
            catch (Exception) { isDeleted = false; }
            return isDeleted;
        }
        /// <summary>
        /// Unsets IsDeleted on every language document, since the filter is empty. Reports success
        /// only when matched and modified counts agree, returns an empty string otherwise, and
        /// returns the exception message on error.
        /// </summary>
        public string RemoveLanguageTableFieldFromDateBase()
        {
            string result = "";
            {
                try
                {
                    var empty = Builders<Language>.Filter.Empty;
                    var result1 = Builders<Language>.Update.Unset(u => u.IsDeleted);
                    var resultss = _language.UpdateMany(empty, result1);
                    if (resultss != null && resultss.MatchedCount == resultss.ModifiedCount)
                    {
                        result = "Successfully remove field.";
                    }
                }
                catch (Exception ex) { result = ex.Message; }
            }
            return result;
        }
    }
}
