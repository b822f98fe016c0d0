/*
 * Reads and edits a company's saved payment methods in one MongoDB collection. Every lookup by id
 * also matches the owning company ID and skips records flagged deleted, so a company reaches only
 * its own live methods. Deletion is soft: the record stays with IsDeleted set to true and is then
 * hidden from the other reads and edits here. Each method catches every exception and returns an
 * empty list, a blank object, false, or the exception message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MongoDB.Driver;

using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class UserPaymentMethodService
    {
        private readonly IMongoCollection<UserPaymentMethod> _userPaymentMethod;
        /// <summary>
        /// Builds its own MongoClient from the settings and binds the collection named there.
        /// </summary>
        public UserPaymentMethodService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _userPaymentMethod = database.GetCollection<UserPaymentMethod>(settings.UserPaymentMethodCollectionName);
        }

        /// <summary>
        /// Returns the company's non-deleted methods, oldest first; any failure yields an empty
        /// list, so callers cannot tell an error from no data.
        /// </summary>
        public List<UserPaymentMethod> GetAllUserPaymentMethod(string userCompanyID)
        {
            var lstResult = new List<UserPaymentMethod>();
            try
            {
                var builderFilter = Builders<UserPaymentMethod>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID);
                // All matches are loaded first and only then sorted by CreatedDate in memory.
                var getLstResult = _userPaymentMethod.Find(builderFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                if (getLstResult != null && getLstResult.Count > 0)
                {
                    lstResult.AddRange(getLstResult);
                }
            }
            catch (Exception ex)
            {
                lstResult = new List<UserPaymentMethod>();
            }

            return lstResult;
        }

        /// <summary>
        /// Returns the method only when id, company and not-deleted all match; on no match or any
        /// error it returns a new blank UserPaymentMethod, never null.
        /// </summary>
        public UserPaymentMethod AppGetUserPaymentMethodDetailByID(string id, string userCompanyID)
        {
            var objResult = new UserPaymentMethod();
            try
            {
                var builderFilter = Builders<UserPaymentMethod>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id);
                var objDetail = _userPaymentMethod.Find(builderFilter).FirstOrDefault();
                if (objDetail != null)
                {
                    objResult = objDetail;
                }
            }
            catch (Exception ex)
            {
                objResult = new UserPaymentMethod();
            }
            return objResult;
        }

        /// <summary>
        /// Soft delete: true when a live method of this company with this id was found and its
        /// replacement sent; false when none matched, it was already deleted, or anything threw.
        /// </summary>
        public bool AppDeleteUserPaymentMethodDetailByID(string id, string userCompanyID)
        {
            var isResult = false;
            try
            {
                var builderFilter = Builders<UserPaymentMethod>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id);
                var userPaymentMethodDetail = _userPaymentMethod.Find(builderFilter).FirstOrDefault();
                if (userPaymentMethodDetail != null)
                {
                    userPaymentMethodDetail.IsDeleted = true;
                    userPaymentMethodDetail.UpdatedBy = userCompanyID;
                    userPaymentMethodDetail.UpdatedDate = DateTime.Now;
                    // The replace result is discarded, so the true below rests on the record
                    // having been found, not on the matched count.
                    _ = _userPaymentMethod.ReplaceOne((Builders<UserPaymentMethod>.Filter.Where(m => m._id == userPaymentMethodDetail._id)), userPaymentMethodDetail);
                    isResult = true;
                }
                else
                {
                    isResult = false;
                }
            }
            catch (Exception ex)
            {
                isResult = false;
            }

            return isResult;
        }

        /// <summary>
        /// Sets IsDefault on this one method only; the flags on the company's other methods are not
        /// touched by this call. Returns true or false on the same terms as the delete above.
        /// </summary>
        public bool AppUpdateIsDefault(string id, bool isDefault, string userCompanyID)
        {
            var isResult = false;
            try
            {
                var builderFilter = Builders<UserPaymentMethod>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id);
                var userPaymentMethodDetail = _userPaymentMethod.Find(builderFilter).FirstOrDefault();
                if (userPaymentMethodDetail != null)
                {
                    userPaymentMethodDetail.IsDefault = isDefault;
                    userPaymentMethodDetail.UpdatedBy = userCompanyID;
                    userPaymentMethodDetail.UpdatedDate = DateTime.Now;
                    _ = _userPaymentMethod.ReplaceOne((Builders<UserPaymentMethod>.Filter.Where(m => m._id == userPaymentMethodDetail._id)), userPaymentMethodDetail);
                    isResult = true;
                }
                else
                {
                    isResult = false;
                }
            }
            catch (Exception ex)
            {
                isResult = false;
            }

            return isResult;
        }

        #region "Remove if field Not Exist"

        /// <summary>
        /// Removes the IsDeleted field from every document through an empty filter. The IsDeleted
        /// == false filters above become a MongoDB equality on that field, which does not match a
        /// document lacking it.
        /// </summary>
        public string RemoveUserPaymentMethodTableFieldFromDateBase()
        {
            string Response = "";
            try
            {
                var filter = Builders<UserPaymentMethod>.Filter.Empty;
                var update = Builders<UserPaymentMethod>.Update
                       .Unset(u => u.IsDeleted);

                var result = _userPaymentMethod.UpdateMany(filter, update);

                // The success text is set only when every matched document was modified; documents
                // already without the field match the empty filter but are not modified, so a
                // repeat run leaves the response empty.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    Response = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                Response = ex.Message;
            }

            return Response;
        }

        #endregion "Remove if field Not Exist"
    }
}
