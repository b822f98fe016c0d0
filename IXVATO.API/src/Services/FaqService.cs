/*
 * Keeps FAQ entries in a MongoDB collection, soft-deleted through IsDeleted; unlike the other
 * services it has no company scoping, so every active entry is visible to every caller. Reads skip
 * deleted entries, updates keep the creation audit fields from the stored copy, and deletion only
 * sets the flag. Failures are swallowed and turned into an empty Faq, an empty list or false.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Core.Operations;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class FaqService
    {
        private readonly IMongoCollection<Faq> _faq;
        public FaqService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            IMongoDatabase database = client.GetDatabase(settings.DatabaseName);
            _faq = database.GetCollection<Faq>(settings.FaqCollectionName);
        }

        //fetch all Faq
        public List<Faq> GetAllFaq()
        {
            List<Faq> objFaq = new List<Faq>();
            try
            {
                var filter = Builders<Faq>.Filter.Where(x => x.IsDeleted == false);
                // All active FAQs are loaded and then ordered by CreatedDate in memory, oldest
                // first.
                objFaq = _faq.Find(filter).ToList().OrderBy(x => { return x.CreatedDate; }).ToList();
            }
            catch (Exception)
            {
                objFaq = new List<Faq>();
            }
            return objFaq;
        }

        //fetch Faq by id
        public Faq GetFaqByID(string id)
        {
            var result = new Faq();
            try
            {
                // The two "not found" results differ: a missing or deleted id gives null from
                // FirstOrDefault, while an exception gives an empty Faq from the catch.
                result = _faq.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception)
            {
                result = new Faq();
            }
            return result;
        }

        //create new Faq
        public Faq CreateFaq(Faq objFaq)
        {
            Faq result = new Faq();
            try
            {
                // Clearing _id makes each call insert a new document, and the inserted object
                // itself is returned.
                objFaq._id = null;
                objFaq.CreatedBy = objFaq.CreatedBy;
                // UpdatedBy starts equal to CreatedBy, which here comes from the caller rather
                // than from a company ID.
                objFaq.UpdatedBy = objFaq.CreatedBy;
                objFaq.CreatedDate = DateTime.Now;
                objFaq.UpdatedDate = DateTime.Now;
                objFaq.IsDeleted = false;
                _faq.InsertOne(objFaq);
                result = objFaq;
            }
            catch (Exception)
            {
                result = new Faq();
            }

            return result;
        }

        //edit Faq
        public Faq UpdateFaq(Faq objFaq)
        {
            Faq result = new Faq();
            try
            {
                // The update goes ahead only for an existing, non-deleted entry; otherwise an
                // empty Faq is returned.
                Faq objDetail = _faq.Find(x => x._id == objFaq._id && x.IsDeleted == false).FirstOrDefault();

                if (objDetail != null)
                {
                    objFaq.UpdatedBy = objFaq.UpdatedBy;
                    objFaq.UpdatedDate = DateTime.Now;
                    // Creation fields come from the stored copy, so they survive the replace.
                    objFaq.CreatedBy = objDetail.CreatedBy;
                    objFaq.CreatedDate = objDetail.CreatedDate;
                    objFaq.IsDeleted = false;

                    _faq.ReplaceOne(x => x._id == objDetail._id, objFaq);
                    result = objFaq;
                }
            }
            catch (Exception)
            {
                result = new Faq();
            }
            return result;
        }

        //delete an existing Faq
        public bool DeleteFaq(string id)
        {
            bool ReturnValue = false;
            try
            {
                Faq objFaq = _faq.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
                if (objFaq != null)
                {
                    objFaq.UpdatedBy = objFaq.UpdatedBy;
                    objFaq.UpdatedDate = DateTime.Now;
                    objFaq.IsDeleted = true;
                    // The entry stays in the collection with IsDeleted true, so GetAllFaq and
                    // GetFaqByID stop returning it, and deleting it again returns false.
                    _faq.ReplaceOne(x => x._id == objFaq._id, objFaq);
                    ReturnValue = true;

                }
            }
            catch (Exception)
            {
                ReturnValue = false;
            }
            return ReturnValue;
        }

        public string RemoveFaqTableFieldFromDateBase()
        {
            string ReturnValue = "";
            try
            {
                var filter = Builders<Faq>.Filter.Empty;
                var update = Builders<Faq>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _faq.UpdateMany(filter, update);
                // As in the other services, an entry already missing IsDeleted is matched but not
                // modified, which leaves the empty string instead of the success text.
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
