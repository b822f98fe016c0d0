/*
 * Stores and reads HTML email templates in a MongoDB collection whose name comes from the settings
 * object. The constructor opens the collection once, and every method works on that handle.
 * Templates are looked up either by _id or by Identifier, ignoring case. Apart from the
 * constructor, no method throws: each catches any exception and returns an empty list, a new empty
 * template or an empty string. A lookup that finds nothing returns null rather than an empty
 * object.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public class EmailHtmlTemplateService
    {
        /// <summary>
        /// Collection handle shared by all methods; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly IMongoCollection<EmailHtmlTemplate> _emailHtmlTemplate;
        public EmailHtmlTemplateService(ISTTDetailDatabaseSettings settings)
        {
            // The client is built from the connection string, and the database and collection
            // names also come from settings.
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);

            _emailHtmlTemplate = database.GetCollection<EmailHtmlTemplate>(settings.EmailHtmlTemplateCollectionName);
        }
        public List<EmailHtmlTemplate> GetAllEmailHtmlTemplate()
        {
            List<EmailHtmlTemplate> lstEmailHtmlTemplate = new List<EmailHtmlTemplate>();
            try
            {
                // The whole collection is loaded, then sorted in memory by CreatedDate, oldest
                // first.
                lstEmailHtmlTemplate = _emailHtmlTemplate.AsQueryable().ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                lstEmailHtmlTemplate = new List<EmailHtmlTemplate>();
            }
            return lstEmailHtmlTemplate;
        }
        public EmailHtmlTemplate GetEmailHtmlTemplateDetailById(string id)
        {
            EmailHtmlTemplate objEmailHtmlTemplate = new EmailHtmlTemplate();
            try
            {
                // Returns null when no template has this _id; the empty object from the catch is
                // returned only on an exception.
                objEmailHtmlTemplate = _emailHtmlTemplate.Find(x => x._id == id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                objEmailHtmlTemplate = new EmailHtmlTemplate();
            }
            return objEmailHtmlTemplate;
        }
        public EmailHtmlTemplate CreateEmailHtmlTemplate(EmailHtmlTemplateDto objEmailHtmlTemplate)
        {
            EmailHtmlTemplate createEmailHtmlTemplate = new EmailHtmlTemplate();
            try
            {
                createEmailHtmlTemplate.Identifier = objEmailHtmlTemplate.Identifier;
                createEmailHtmlTemplate.FromName = objEmailHtmlTemplate.FromName;
                createEmailHtmlTemplate.FromEmail = objEmailHtmlTemplate.FromEmail;
                createEmailHtmlTemplate.Subject = objEmailHtmlTemplate.Subject;
                createEmailHtmlTemplate.Body = objEmailHtmlTemplate.Body;
                // Only CreatedDate is stamped here. The returned object is the same instance
                // passed to InsertOne.
                createEmailHtmlTemplate.CreatedDate = DateTime.Now;
                _emailHtmlTemplate.InsertOne(createEmailHtmlTemplate);
            }
            catch (Exception ex)
            {
                createEmailHtmlTemplate = new EmailHtmlTemplate();
            }
            return createEmailHtmlTemplate;
        }
        public string UpdateEmailHtmlTemplate(EmailHtmlTemplateDto objEmailHtmlTemplate)
        {
            string strEmailHtmlTemplateId = string.Empty;
            try
            {
                var objEmailTemplate = _emailHtmlTemplate.Find(m => m._id == objEmailHtmlTemplate._id).FirstOrDefault();
                // Only an existing template is updated; when none is found the result stays an
                // empty string, which callers can test for.
                if (objEmailTemplate != null && !string.IsNullOrEmpty(objEmailTemplate._id))
                {
                    objEmailTemplate.Identifier = objEmailHtmlTemplate.Identifier;
                    objEmailTemplate.FromName = objEmailHtmlTemplate.FromName;
                    objEmailTemplate.FromEmail = objEmailHtmlTemplate.FromEmail;
                    objEmailTemplate.Subject = objEmailHtmlTemplate.Subject;
                    objEmailTemplate.Body = objEmailHtmlTemplate.Body;
                    // The loaded document is written back after five fields are copied onto it, so
                    // CreatedDate keeps its stored value.
                    _emailHtmlTemplate.ReplaceOne(m => m._id == objEmailTemplate._id, objEmailTemplate);
                    strEmailHtmlTemplateId = objEmailTemplate._id;
                }
            }
            catch (Exception ex)
            {
                strEmailHtmlTemplateId = string.Empty;
            }
            return strEmailHtmlTemplateId;
        }
        public EmailHtmlTemplate GetEmailTemplateDetailByIdentifier(string identifier)
        {
            EmailHtmlTemplate objEmailHtmlTemplate = new EmailHtmlTemplate();
            try
            {
                // Both sides are lowercased, so an identifier of "Welcome" matches a stored
                // "welcome". When several templates match, the first one returned is used.
                objEmailHtmlTemplate = _emailHtmlTemplate.Find(x => x.Identifier.ToLower() == identifier.ToLower()).FirstOrDefault();
            }
            catch (Exception ex)
            {
                objEmailHtmlTemplate = new EmailHtmlTemplate();
            }
            return objEmailHtmlTemplate;
        }
    }
}
