/*
 * Keeps queued email records in MongoDB, grouped by UserCompanyID and soft-deleted through an
 * IsDeleted flag. Reads, updates and deletes look records up with IsDeleted == false and the
 * caller's company. Records are inserted in two ways: CreateEmailQueue builds a fresh record from
 * a DTO and returns a DTO that also names the record as a file target, while SaveEmailDetail
 * stores the caller's own object after blanking some fields. After the constructor, each method
 * catches exceptions and returns an empty or false result, except
 * RemoveEmailQueueTableFieldFromDateBase, which returns the exception message and strips IsDeleted
 * from every document.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public class EmailQueueService
    {
        private readonly IMongoCollection<EmailQueue> _emailQueue;
        public EmailQueueService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);

            _emailQueue = database.GetCollection<EmailQueue>(settings.EmailQueueCollectionName);
        }
        public List<EmailQueue> GetAllEmailQueue(string userCompanyID)
        {
            List<EmailQueue> lstEmailQueue = new List<EmailQueue>();
            try
            {
                // Filtering is done in the database; ordering by CreatedDate ascending happens
                // afterwards in memory.
                FilterDefinition<EmailQueue> filter = Builders<EmailQueue>.Filter
                        .Where(m => m.IsDeleted == false && m.UserCompanyID==userCompanyID);
                lstEmailQueue = _emailQueue.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                lstEmailQueue = new List<EmailQueue>();
            }
            return lstEmailQueue;
        }
        public EmailQueue GetEmailQueueByID(string id,string userCompanyID)
        {
            EmailQueue objEmailQueue = new EmailQueue();
            try
            {
                // Null comes back when the record is missing, deleted or owned by another company;
                // an empty object comes back only on an exception.
                objEmailQueue = _emailQueue.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID==userCompanyID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                objEmailQueue = new EmailQueue();
            }
            return objEmailQueue;
        }
        public EmailQueueDto CreateEmailQueue(EmailQueueDto objEmailQueue)
        {
            EmailQueueDto strEmailQueue = new EmailQueueDto();
            try
            {
                EmailQueue createEmailQueue = new EmailQueue();
                createEmailQueue.UserCompanyID = objEmailQueue.UserCompanyID;
                createEmailQueue.From = objEmailQueue.From;
                createEmailQueue.To = objEmailQueue.To;
                createEmailQueue.CC = objEmailQueue.CC;
                createEmailQueue.BCC = objEmailQueue.BCC;
                createEmailQueue.Name = objEmailQueue.Name;
                createEmailQueue.Email = objEmailQueue.Email;
                createEmailQueue.Subject = objEmailQueue.Subject;
                createEmailQueue.Body = objEmailQueue.Body;
                // HTMLBody is filled from Body, not from the DTO's HTMLBody, so both stored fields
                // hold the same text.
                createEmailQueue.HTMLBody = objEmailQueue.Body;
                // A new record starts at TryCount 1 with LastSendTryDate set to now. The company
                // id also serves as CreatedBy and UpdatedBy.
                createEmailQueue.TryCount = 1;
                createEmailQueue.LastSendTryDate = DateTime.Now;
                createEmailQueue.CreatedBy = objEmailQueue.UserCompanyID;
                createEmailQueue.CreatedDate = DateTime.Now;
                createEmailQueue.UpdatedBy = objEmailQueue.UserCompanyID;
                createEmailQueue.UpdatedDate = DateTime.Now;
                createEmailQueue.IsDeleted = false;
                _emailQueue.InsertOne(createEmailQueue);
                // An empty _id after the insert is treated as a failure and yields an empty DTO.
                if (!string.IsNullOrEmpty(createEmailQueue._id))
                {
                    strEmailQueue._id = createEmailQueue._id;
                    strEmailQueue.UserCompanyID = createEmailQueue.UserCompanyID;
                    strEmailQueue.From = createEmailQueue.From;
                    strEmailQueue.To = createEmailQueue.To;
                    strEmailQueue.CC = createEmailQueue.CC;
                    strEmailQueue.BCC = createEmailQueue.BCC;
                    strEmailQueue.Name = createEmailQueue.Name;
                    strEmailQueue.Email = createEmailQueue.Email;
                    strEmailQueue.Subject = createEmailQueue.Subject;
                    strEmailQueue.Body = createEmailQueue.Body;
                    strEmailQueue.HTMLBody = createEmailQueue.Body;
                    strEmailQueue.TryCount = createEmailQueue.TryCount;
                    strEmailQueue.LastSendTryDate = createEmailQueue.LastSendTryDate;
                    strEmailQueue.CreatedBy = createEmailQueue.CreatedBy;
                    strEmailQueue.CreatedDate = createEmailQueue.CreatedDate;
                    strEmailQueue.UpdatedBy = createEmailQueue.UpdatedBy;
                    strEmailQueue.UpdatedDate = createEmailQueue.UpdatedDate;
                    strEmailQueue.IsDeleted = createEmailQueue.IsDeleted;
                    // TargetID repeats the new _id, and TargerType is fixed to "EmailQueueFile".
                    // AttachFileList is taken from the input DTO because it was not copied into
                    // the stored entity.
                    strEmailQueue.TargetID = createEmailQueue._id;
                    strEmailQueue.TargerType = "EmailQueueFile";
                    strEmailQueue.AttachFileList = objEmailQueue.AttachFileList;
                }
                else
                {
                    strEmailQueue = new EmailQueueDto();
                }
            }
            catch (Exception ex)
            {
                strEmailQueue = new EmailQueueDto();
            }
            return strEmailQueue;
        }
        public string UpdateEmailQueue(EmailQueue objEmailQueue)
        {
            string strEmailQueueId = string.Empty;
            try
            {
                // This lookup only confirms that the record exists, is not deleted and belongs to
                // the caller's company; its values are not merged into the update.
                var emailQueue = _emailQueue.Find(m => m.IsDeleted == false && m._id == objEmailQueue._id && m.UserCompanyID == objEmailQueue.UserCompanyID).FirstOrDefault();
                if (emailQueue != null)
                {
                    // The caller's object replaces the stored one whole, so all other fields take
                    // the caller's values. Only CreatedBy and CreatedDate are carried over from
                    // the stored record, and IsDeleted is forced back to false.
                    objEmailQueue.UpdatedBy = objEmailQueue.UserCompanyID;
                    objEmailQueue.UpdatedDate = DateTime.Now;
                    objEmailQueue.CreatedBy = emailQueue.CreatedBy;
                    objEmailQueue.CreatedDate = emailQueue.CreatedDate;
                    objEmailQueue.IsDeleted = false;
                    _emailQueue.ReplaceOne(m => m._id == emailQueue._id && m.UserCompanyID == emailQueue.UserCompanyID, objEmailQueue);
                    strEmailQueueId = objEmailQueue._id;
                }
            }
            catch (Exception ex)
            {
                strEmailQueueId = string.Empty;
            }
            return strEmailQueueId;
        }
        public bool DeleteEmailQueue(string id, string userCompanyID)
        {
            bool isEmailQueueDeleted = false;
            try
            {
                // Soft delete: the record stays in the collection with IsDeleted set to true. A
                // second call for the same id finds nothing and returns false.
                var objEmailQueue = _emailQueue.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID==userCompanyID).FirstOrDefault();
                if (objEmailQueue != null)
                {
                    objEmailQueue.UpdatedBy = userCompanyID;
                    objEmailQueue.UpdatedDate = DateTime.Now;
                    objEmailQueue.IsDeleted = true;
                    _emailQueue.ReplaceOne(m => m._id == objEmailQueue._id, objEmailQueue);
                    isEmailQueueDeleted = true;
                }
            }
            catch (Exception ex)
            {
                isEmailQueueDeleted = false;
            }
            return isEmailQueueDeleted;
        }
        public bool SaveEmailDetail(EmailQueue emailQueueDetail)
        {
            bool isEmailQueueCreated = false;
            try
            {
                // The caller's object is changed in place. CC and HTMLBody are cleared, and the
                // audit fields are set from UserCompanyID before the insert.
                emailQueueDetail.CC = "";
                emailQueueDetail.HTMLBody = "";
                emailQueueDetail.CreatedBy = emailQueueDetail.UserCompanyID;
                emailQueueDetail.CreatedDate = DateTime.Now;
                emailQueueDetail.UpdatedBy = emailQueueDetail.UserCompanyID;
                emailQueueDetail.UpdatedDate = DateTime.Now;
                emailQueueDetail.IsDeleted = false;
                _emailQueue.InsertOne(emailQueueDetail);
                if (!string.IsNullOrEmpty(emailQueueDetail._id))
                {
                    isEmailQueueCreated = true;
                }
            }
            catch (Exception ex)
            {
                isEmailQueueCreated = false;
            }
            return isEmailQueueCreated;
        }        
        public string RemoveEmailQueueTableFieldFromDateBase()
        {
            string strRes = "";
            try
            {
                // The empty filter matches every document, deleted or not. Unset removes IsDeleted
                // entirely, and MongoDB equality on false does not match a missing field, so
                // afterwards the IsDeleted == false lookups in this class no longer find those
                // documents.
                FilterDefinition<EmailQueue> Filter = Builders<EmailQueue>.Filter.Empty;
                UpdateDefinition<EmailQueue> Update = Builders<EmailQueue>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _emailQueue.UpdateMany(Filter, Update);
                // The success text is returned only when every matched document was modified. For
                // example, 10 matched and 8 modified (two already lacking the field) returns an
                // empty string.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    strRes = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                strRes = ex.Message;
            }
            return strRes;
        }
    }
}
