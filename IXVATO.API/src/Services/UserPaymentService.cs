/*
 * Records payments made by a company in MongoDB, reading the company and payment-method
 * collections to check and attach related data. A payment is created only for an existing,
 * non-deleted company; its payment method is optional and attached only when it belongs to that
 * company and is not deleted. Reads, updates and deletes all match on id, owning company and
 * IsDeleted == false, and deletion is soft. Every method swallows exceptions and returns a blank
 * UserPayment, an empty list, false, or the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MongoDB.Driver;

using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class UserPaymentService
    {
        private readonly IMongoCollection<UserPayment> _userPayment;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<UserPaymentMethod> _userPaymentMethod;

        /// <summary>
        /// One client binds three collections from the settings: payments are written, while
        /// companies and payment methods are only read here.
        /// </summary>
        public UserPaymentService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _userPayment = database.GetCollection<UserPayment>(settings.UserPaymentCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _userPaymentMethod = database.GetCollection<UserPaymentMethod>(settings.UserPaymentMethodCollectionName);
        }
        /// <summary>
        /// The company's non-deleted payments, sorted oldest first in memory after loading; any
        /// failure gives an empty list, which looks the same as having no payments.
        /// </summary>
        public List<UserPayment> AppGetUserPaymentListByUserCompanyID(string userCompanyID)
        {
            var LstResult = new List<UserPayment>();
            try
            {
                var builderFilter = Builders<UserPayment>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID);
                var getLstResult = _userPayment.Find(builderFilter).ToList().OrderBy(x => x.CreatedDate).ToList();
                if (getLstResult != null && getLstResult.Count > 0)
                {
                    LstResult.AddRange(getLstResult);
                }
            }
            catch (Exception ex)
            {
                LstResult = new List<UserPayment>();
            }

            return LstResult;
        }
        /// <summary>
        /// Returns the inserted payment, or a blank one when the DTO's company ID is null or empty,
        /// names no live company, or anything throws; nothing is inserted in those cases.
        /// </summary>
        public UserPayment AppCreateUserPayment(UserPaymentDto objUserPayment)
        {
            UserPayment objResult = new UserPayment();
            try
            {
                if (!String.IsNullOrEmpty(objUserPayment.UserCompanyID))
                {
                    var builderUserCompany = Builders<UserCompany>.Filter.Where(m => m._id == objUserPayment.UserCompanyID && m.IsDeleted == false);
                    var objUserCompany = _userCompany.Find(builderUserCompany).FirstOrDefault();
                    if (objUserCompany != null)
                    {
                        // The company document itself is attached as UserDetail alongside its ID.
                        objResult.UserCompanyID = objUserCompany._id;
                        objResult.UserDetail = objUserCompany;

                        // A method ID that is empty, deleted, or owned by another company is
                        // ignored rather than rejected: the payment is still saved without a
                        // method.
                        if (!String.IsNullOrEmpty(objUserPayment.UserPaymentMethodID))
                        {
                            var builderFilter = Builders<UserPaymentMethod>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == objUserCompany._id && x._id == objUserPayment.UserPaymentMethodID);
                            var objUserPaymentMethod = _userPaymentMethod.Find(builderFilter).FirstOrDefault();

                            if (objUserPaymentMethod != null)
                            {
                                objResult.UserPaymentMethodID = objUserPaymentMethod._id;
                                objResult.UserPaymentMethodDetail = objUserPaymentMethod;
                            }
                        }

                        objResult.IsAPP = objUserPayment.IsAPP;
                        objResult.Amount = objUserPayment.Amount;
                        objResult.TransactionID = objUserPayment.TransactionID;
                        objResult.CreatedBy = objUserPayment.UserCompanyID;
                        objResult.CreatedDate = System.DateTime.Now;

                        objResult.UpdatedBy = objUserPayment.UserCompanyID;
                        objResult.UpdatedDate = System.DateTime.Now;
                        objResult.IsDeleted = false;

                        _userPayment.InsertOne(objResult);
                    }
                }
            }
            catch (Exception ex)
            {
                objResult = new UserPayment();
            }
            return objResult;
        }
        
        /// <summary>
        /// Returns the live payment matching id and company, or a new blank UserPayment, never
        /// null, when none matches or an error occurs.
        /// </summary>
        public UserPayment AppGetUserPaymentDetailByID(string id, string userCompanyID)
        {
            var objResult = new UserPayment();
            try
            {
                var builderFilter = Builders<UserPayment>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id);
                var objDetail = _userPayment.Find(builderFilter).FirstOrDefault();
                if (objDetail != null)
                {
                    objResult = objDetail;
                }
            }
            catch (Exception ex)
            {
                objResult = new UserPayment();
            }
            return objResult;
        }

        /// <summary>
        /// Edits a live payment found by id and the DTO's company ID; CreatedBy and CreatedDate
        /// keep their stored values. Returns the edited record, or a blank UserPayment when none
        /// matched or on error.
        /// </summary>
        public UserPayment AppUpdateUserPayment(string id, UserPaymentDto objUserPayment)
        {
            var objResult = new UserPayment();
            try
            {
                var builderFilter = Builders<UserPayment>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == objUserPayment.UserCompanyID && m._id == id);
                var objDetail = _userPayment.Find(builderFilter).FirstOrDefault();
                if (objDetail != null)
                {
                    // An empty or unmatched method ID leaves the stored method ID and its attached
                    // detail unchanged.
                    if (!String.IsNullOrEmpty(objUserPayment.UserPaymentMethodID))
                    {
                        // objDetail.UserCompanyID equals the DTO's company ID here, because the
                        // lookup above filtered on it.
                        var builderFilter1 = Builders<UserPaymentMethod>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyID == objDetail.UserCompanyID && x._id == objUserPayment.UserPaymentMethodID);
                        var objUserPaymentMethod = _userPaymentMethod.Find(builderFilter1).FirstOrDefault();

                        if (objUserPaymentMethod != null)
                        {
                            objDetail.UserPaymentMethodID = objUserPaymentMethod._id;
                            objDetail.UserPaymentMethodDetail = objUserPaymentMethod;
                        }
                    }

                    // Amount, TransactionID and IsAPP are copied from the DTO unconditionally, so
                    // any the caller leaves unset overwrite stored values with their defaults.
                    objDetail.IsAPP = objUserPayment.IsAPP;
                    objDetail.Amount = objUserPayment.Amount;
                    objDetail.TransactionID = objUserPayment.TransactionID;

                    objDetail.UpdatedBy = objUserPayment.UserCompanyID;
                    objDetail.UpdatedDate = System.DateTime.Now;
                    objDetail.IsDeleted = false;
                    // The replace result is discarded; the object returned is the in-memory edit,
                    // whatever the replace matched.
                    _ = _userPayment.ReplaceOne((Builders<UserPayment>.Filter.Where(m => m._id == objDetail._id)), objDetail);
                    objResult = objDetail;
                }
            }
            catch (Exception ex)
            {
                objResult = new UserPayment();
            }
            return objResult;
        }

        /// <summary>
        /// Soft delete by id within the company: true once a live match is found and its
        /// replacement sent, false when none matches, it was already deleted, or anything throws.
        /// </summary>
        public bool AppDeleteUserPaymentDetailByID(string id, string userCompanyID)
        {
            var isResult = false;
            try
            {
                var builderFilter = Builders<UserPayment>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id);
                var userPaymentDetail = _userPayment.Find(builderFilter).FirstOrDefault();
                if (userPaymentDetail != null)
                {
                    userPaymentDetail.IsDeleted = true;
                    userPaymentDetail.UpdatedBy = userCompanyID;
                    userPaymentDetail.UpdatedDate = DateTime.Now;
                    _ = _userPayment.ReplaceOne((Builders<UserPayment>.Filter.Where(m => m._id == userPaymentDetail._id)), userPaymentDetail);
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
        /// Unsets IsDeleted on every payment document through an empty filter; the reads here
        /// filter on IsDeleted == false, and in MongoDB that equality does not match a document
        /// lacking the field.
        /// </summary>
        public string RemoveUserPaymentTableFieldFromDateBase()
        {
            string Response = "";
            try
            {
                var filter = Builders<UserPayment>.Filter.Empty;
                var update = Builders<UserPayment>.Update
                       .Unset(u => u.IsDeleted);

                var result = _userPayment.UpdateMany(filter, update);

                // Success text only when matched and modified counts agree; documents already
                // without the field count as matched but not modified, so a repeat run returns the
                // initial empty response.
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
