/*
 * Stores SMTP connection settings in MongoDB, with soft deletion through an IsDeleted flag. Reads
 * and updates consider only records whose IsDeleted is false. GetEmailSMTPDetail returns just the
 * first such record the server yields, so callers get one configuration even when several exist.
 * Create and update copy the same seven connection fields from a DTO, and delete marks the record
 * instead of removing it. After the constructor, each method catches exceptions and returns an
 * empty object, an empty string or false, except the field-removal method, which returns the
 * exception message.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public class EmailSMTPService
    {
        private readonly IMongoCollection<EmailSMTP> _emailSMTP;
        public EmailSMTPService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);

            _emailSMTP = database.GetCollection<EmailSMTP>(settings.EmailSMTPCollectionName);
        }
        public List<EmailSMTP> GetAllEmailSMTP()
        {
            List<EmailSMTP> lstEmailSMTP = new List<EmailSMTP>();
            try
            {
                // The filter runs in the database; sorting by CreatedDate ascending is done in
                // memory.
                FilterDefinition<EmailSMTP> filter = Builders<EmailSMTP>.Filter
                       .Where(m => m.IsDeleted == false);
                lstEmailSMTP = _emailSMTP.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {

                lstEmailSMTP = new List<EmailSMTP>();
            }
            return lstEmailSMTP;
        }
        public EmailSMTP GetEmailSMTPDetail()
        {
            EmailSMTP objEmailSMTP = new EmailSMTP();
            try
            {
                // No sort is applied, so with several active records the one returned depends on
                // server order. Null comes back when no record is active.
                objEmailSMTP = _emailSMTP.Find(x => x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception ex)
            {
                objEmailSMTP = new EmailSMTP();
            }
            return objEmailSMTP;
        }
        public EmailSMTP CreateEmailSMTP(EmailSMTPDto objEmailSMTP)
        {
            EmailSMTP objEmail = new EmailSMTP();
            try
            {
                objEmail.Username = objEmailSMTP.Username;
                objEmail.Hostname = objEmailSMTP.Hostname;
                objEmail.FromEmail = objEmailSMTP.FromEmail;
                objEmail.EmailPassword = objEmailSMTP.EmailPassword;
                objEmail.Port = objEmailSMTP.Port;
                objEmail.IsSSL = objEmailSMTP.IsSSL;
                objEmail.AddSSL = objEmailSMTP.AddSSL;
                // CreatedBy and UpdatedBy come from the DTO, while both dates are set to the
                // current local time.
                objEmail.CreatedBy = objEmailSMTP.CreatedBy;
                objEmail.CreatedDate = DateTime.Now;
                objEmail.UpdatedBy = objEmailSMTP.UpdatedBy;
                objEmail.UpdatedDate = DateTime.Now;
                objEmail.IsDeleted = false;
                _emailSMTP.InsertOne(objEmail);
            }
            catch (Exception ex)
            {
                objEmail = new EmailSMTP();
            }
            return objEmail;
        }
        public string UpdateEmailSMTP(EmailSMTPDto objEmailSMTP)
        {
            string strEmailSMTPId = string.Empty;
            try
            {
                // Only an active record can be updated; a deleted or unknown _id returns an empty
                // string.
                EmailSMTP objEmail = _emailSMTP.Find(m => m.IsDeleted == false && m._id == objEmailSMTP._id).FirstOrDefault();
                if (objEmail != null)
                {
                    // The stored record is edited in place, so CreatedBy and CreatedDate keep
                    // their stored values and IsDeleted stays false.
                    objEmail.Username = objEmailSMTP.Username;
                    objEmail.Hostname = objEmailSMTP.Hostname;
                    objEmail.FromEmail = objEmailSMTP.FromEmail;
                    objEmail.EmailPassword = objEmailSMTP.EmailPassword;
                    objEmail.Port = objEmailSMTP.Port;
                    objEmail.IsSSL = objEmailSMTP.IsSSL;
                    objEmail.AddSSL = objEmailSMTP.AddSSL;
                    objEmail.UpdatedBy = objEmailSMTP.UpdatedBy;
                    objEmail.UpdatedDate = DateTime.Now;
                    _emailSMTP.ReplaceOne(m => m._id == objEmail._id, objEmail);
                    strEmailSMTPId = objEmail._id;
                }
            }
            catch (Exception ex)
            {
                strEmailSMTPId = string.Empty;
            }
            return strEmailSMTPId;
        }
        public bool DeleteEmailSMTP(string id)
        {
            bool isEmailSMTPDeleted = false;
            try
            {
                // Soft delete: only UpdatedDate and IsDeleted change, and UpdatedBy is left as it
                // was. A repeated call returns false because the record is no longer active.
                var objEmailQueue = _emailSMTP.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objEmailQueue != null)
                {
                    objEmailQueue.UpdatedDate = DateTime.Now;
                    objEmailQueue.IsDeleted = true;
                    _emailSMTP.ReplaceOne(m => m._id == objEmailQueue._id, objEmailQueue);
                    isEmailSMTPDeleted = true;
                }
            }
            catch (Exception ex)
            {
                isEmailSMTPDeleted = false;
            }
            return isEmailSMTPDeleted;
        }
        public string RemoveEmailSMTPTableFieldFromDateBase()
        {
            string strRes = "";
            try
            {
                // As with the email queue, every document loses IsDeleted. After that, the
                // IsDeleted == false filters in this class match none of them.
                FilterDefinition<EmailSMTP> Filter = Builders<EmailSMTP>.Filter.Empty;
                UpdateDefinition<EmailSMTP> Update = Builders<EmailSMTP>.Update.Unset(u => u.IsDeleted);
                UpdateResult result = _emailSMTP.UpdateMany(Filter, Update);
                // The success text is returned only when the matched and modified counts are
                // equal. Otherwise the result is an empty string, or the exception message on
                // failure.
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
