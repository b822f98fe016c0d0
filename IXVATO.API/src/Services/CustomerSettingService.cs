/*
 * Stores per-company customer settings in one MongoDB collection, which the constructor opens from
 * the database settings and every method then shares. Records are soft-deleted: reads and updates
 * match only documents whose IsDeleted is false, and DeleteCustomerSetting sets that flag rather
 * than removing the document. Most lookups are scoped to a UserCompanyID, and the single-field
 * updaters change the first non-deleted record found for that company. Each method except the
 * field-removal one catches every exception and returns an empty object, an empty list or false,
 * so failures never reach callers as exceptions.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
namespace IXVATO.API.Services
{
    public class CustomerSettingService
    {

        /// <summary>
        /// Collection handle used by every method; each instance of the service builds its own
        /// client to reach it.
        /// </summary>
        private readonly IMongoCollection<CustomerSetting> _customerSetting;

        public CustomerSettingService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            // The collection name comes from CustomerSettingCollectionName in the injected
            // settings.
            _customerSetting = database.GetCollection<CustomerSetting>(settings.CustomerSettingCollectionName);
        }

        
        /// <summary>
        /// Returns the company's non-deleted settings, oldest first; on any error it returns an
        /// empty list rather than throwing.
        /// </summary>
        public List<CustomerSetting> GetAllCustomerSetting(string userCompanyID)
        {
            List<CustomerSetting> results = new List<CustomerSetting>();
            try
            {
                var filter = Builders<CustomerSetting>.Filter.Where(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID);

                // The sort runs in memory after the whole matched set has been loaded, not on the
                // server.
                results = _customerSetting.Find(filter).ToList().OrderBy(x=>x.CreatedDate).ToList();
            }
            catch (Exception)
            {
                results = new List<CustomerSetting>();
            }          
            return results;
        }

        /// <summary>
        /// Returns null when no non-deleted record matches both the id and the company, but a new
        /// empty CustomerSetting when the query throws, so callers must handle both.
        /// </summary>
        public CustomerSetting GetCustomerSettingByID(string id, string userCompanyID)
        {
            CustomerSetting results = new CustomerSetting();
            try
            {
                results=_customerSetting.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
            }
            catch (Exception)
            {
                results = new CustomerSetting();
            }
            return results;
        }

        /// <summary>
        /// Copies company, email, first page and scan action from the DTO, but always turns push
        /// notifications and scan URL opening on, whatever the DTO holds. The company id is
        /// recorded as both creator and updater, with local-time timestamps.
        /// </summary>
        public CustomerSetting CreateCustomerSetting(CustomerSettingDto objCustomerSetting)
        {
            CustomerSetting results = new CustomerSetting();
            try
            {               
                var obj = new CustomerSetting
                {
                    UserCompanyID = objCustomerSetting.UserCompanyID,
                    Email = objCustomerSetting.Email,
                    IsAllowPushNotification = true,
                    OpeningAPPNextPage = objCustomerSetting.OpeningAPPNextPage,
                    QrCodeScanAction = objCustomerSetting.QrCodeScanAction,
                    IsScanUrlOpen = true,
                    CreatedBy = objCustomerSetting.UserCompanyID,
                    CreatedDate = DateTime.Now,
                    UpdatedBy = objCustomerSetting.UserCompanyID,
                    UpdatedDate = DateTime.Now,
                    IsDeleted = false,
                };
                _customerSetting.InsertOne(obj);
                // The returned object is the same instance that was passed to InsertOne.
                results = obj;
            }
            catch (Exception)
            {
                results=new CustomerSetting();
            }
            return results;
        }

        /// <summary>
        /// Changes a record only if it matches both the DTO's id and its company. When none does,
        /// the empty CustomerSetting from the next line is returned. IsScanUrlOpen is not copied
        /// from the DTO; after creation it changes only through UpdateIsScanURL.
        /// </summary>
        public CustomerSetting UpdateCustomerSetting(CustomerSettingDto objCustomerSetting)
        {
            CustomerSetting results = new CustomerSetting();
            try
            {
                var objDetail = _customerSetting.Find(m => m.IsDeleted == false && m._id == objCustomerSetting._id && m.UserCompanyID == objCustomerSetting.UserCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.UserCompanyID = objCustomerSetting.UserCompanyID;
                    objDetail.Email = objCustomerSetting.Email;
                    objDetail.IsAllowPushNotification = objCustomerSetting.IsAllowPushNotification;
                    objDetail.OpeningAPPNextPage = objCustomerSetting.OpeningAPPNextPage;
                    objDetail.QrCodeScanAction = objCustomerSetting.QrCodeScanAction;
                    objDetail.UpdatedBy = objCustomerSetting.UserCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = false;
                    // ReplaceOne writes the whole loaded document back, so fields that were not
                    // assigned above keep the values just read.
                    _customerSetting.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    results = objDetail;
                }

            }
            catch (Exception)
            {
                results = new CustomerSetting();
            }
            return results;
        }

        /// <summary>
        /// Inserts the starting settings for a company and returns true on success. Nothing checks
        /// for an existing record, so a second call adds another document for the same company.
        /// </summary>
        public bool FirstCreateCustomerSetting(string UserCompanyID,string Email)
        {
            bool results = false;
            try
            {
                // The defaults "touchtoscan" and "mute" use the lowercase, space-free form that
                // UpdateUponFirstPage and UpdateUponScan store.
                var obj = new CustomerSetting
                {
                    UserCompanyID = UserCompanyID,
                    Email = Email,
                    IsAllowPushNotification = true,
                    OpeningAPPNextPage = "touchtoscan",
                    QrCodeScanAction = "mute",
                    IsScanUrlOpen = true,
                    CreatedBy = UserCompanyID,
                    CreatedDate = DateTime.Now,
                    UpdatedBy = UserCompanyID,
                    UpdatedDate = DateTime.Now,
                    IsDeleted = false,
                };
                _customerSetting.InsertOne(obj);
                results =true;
            }
            catch (Exception)
            {
                results = false;
            }
            return results;
        }

        /// <summary>
        /// Updates the first non-deleted record for the company. Find has no sort, so if a company
        /// has several records, the server's order decides which one changes. With no record, an
        /// empty CustomerSetting is returned.
        /// </summary>
        public CustomerSetting UpdateIsPushNotification(string userCompanyID, bool isPushNotification)
        {
            CustomerSetting results = new CustomerSetting();
            try
            {
                var objDetail = _customerSetting.Find(m => m.IsDeleted == false &&  m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsAllowPushNotification = isPushNotification;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _customerSetting.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    results = objDetail;
                }

            }
            catch (Exception)
            {
                results = new CustomerSetting();
            }
            return results;
        }

        /// <summary>
        /// Same lookup and return rules as UpdateIsPushNotification, but sets IsScanUrlOpen.
        /// </summary>
        public CustomerSetting UpdateIsScanURL(string userCompanyID, bool isScanUrl)
        {
            CustomerSetting results = new CustomerSetting();
            try
            {
                var objDetail = _customerSetting.Find(m => m.IsDeleted == false  && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsScanUrlOpen= isScanUrl;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _customerSetting.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    results = objDetail;
                }

            }
            catch (Exception)
            {
                results = new CustomerSetting();
            }
            return results;
        }

        /// <summary>
        /// A null typeName throws only once a record has been found, and the catch then returns an
        /// empty CustomerSetting.
        /// </summary>
        public CustomerSetting UpdateUponFirstPage(string userCompanyID, string typeName)
        {
            CustomerSetting results = new CustomerSetting();
            try
            {
                var objDetail = _customerSetting.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    // Spaces are removed and the text is lowercased, so "Touch To Scan" is stored
                    // as "touchtoscan".
                    typeName = typeName.Replace(" ", string.Empty);
                    objDetail.OpeningAPPNextPage = typeName.ToLower();
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _customerSetting.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    results = objDetail;
                }

            }
            catch (Exception)
            {
                results = new CustomerSetting();
            }
            return results;
        }

        /// <summary>
        /// Normalizes typeName like UpdateUponFirstPage, so "Mute" becomes "mute", and stores it as
        /// the scan action of the company's first non-deleted record.
        /// </summary>
        public CustomerSetting UpdateUponScan(string userCompanyID, string typeName)
        {
            CustomerSetting results = new CustomerSetting();
            try
            {
                var objDetail = _customerSetting.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    typeName = typeName.Replace(" ", string.Empty);
                    objDetail.QrCodeScanAction = typeName.ToLower();
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _customerSetting.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    results = objDetail;
                }

            }
            catch (Exception)
            {
                results = new CustomerSetting();
            }
            return results;
        }

        /// <summary>
        /// Projects the first non-deleted record into a DTO. Unlike GetCustomerSettingByID, it
        /// returns an empty DTO, not null, both when nothing matches and on error.
        /// </summary>
        public CustomerSettingDto GetCustomerSettingByUserCompanyID(string userCompanyID)
        {
            CustomerSettingDto results = new CustomerSettingDto();
            try
            {
                CustomerSettingDto find = _customerSetting.AsQueryable().Where(c => c.IsDeleted == false && c.UserCompanyID == userCompanyID)
                    .Select(c => new CustomerSettingDto
                    {
                        _id = c._id,
                        UserCompanyID=c.UserCompanyID,
                        Email=c.Email,
                        IsAllowPushNotification = c.IsAllowPushNotification,
                        OpeningAPPNextPage = c.OpeningAPPNextPage,
                        QrCodeScanAction = c.QrCodeScanAction,
                        IsScanUrlOpen = c.IsScanUrlOpen,
                        IsDeleted = c.IsDeleted,
                        CreatedBy = c.CreatedBy,
                        UpdatedBy = c.UpdatedBy,
                        CreatedDate = c.CreatedDate,
                        UpdatedDate = c.UpdatedDate,
                    })
                    .FirstOrDefault();
                if (find != null)
                {
                    results = find;
                }
            }
            catch (Exception)
            {
                results = new CustomerSettingDto();
            }
            return results;
        }

        /// <summary>
        /// Soft delete: returns false when no non-deleted record matches the id and company, so
        /// deleting an already deleted record also gives false.
        /// </summary>
        public bool DeleteCustomerSetting(string id, string userCompanyID)
        {
            bool results = false;
            try
            {
                var objCustomerSetting = _customerSetting.Find(m => m.IsDeleted == false && m._id ==id  && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objCustomerSetting != null)
                {
                    objCustomerSetting.UpdatedBy =userCompanyID;
                    objCustomerSetting.UpdatedDate = DateTime.Now;
                    objCustomerSetting.IsDeleted = true;
                    _customerSetting.ReplaceOne(m => m._id == objCustomerSetting._id, objCustomerSetting);
                    results = true;
                }

            }
            catch (Exception)
            {
                results = false;
            }
            return results;
        }


        /// <summary>
        /// Unsets IsDeleted on every document, since the filter is empty. It returns the success
        /// text only when the matched and modified counts are equal, and otherwise an empty string.
        /// Documents that already lack the field are matched but not modified, so their presence
        /// makes the counts differ.
        /// </summary>
        public string RemoveCustomerSettingTableFieldFromDateBase()
        {
            string results = "";
            try
            {
                var filter1 = Builders<CustomerSetting>.Filter.Empty;
                var update1 = Builders<CustomerSetting>.Update.Unset(u => u.IsDeleted);
                var result1 = _customerSetting.UpdateMany(filter1, update1);
                if (result1 != null && result1.MatchedCount == result1.ModifiedCount)
                {
                    results = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one passes the exception message back to the
                // caller.
                results = ex.Message;
            }
            return results;
        }

    }
}
