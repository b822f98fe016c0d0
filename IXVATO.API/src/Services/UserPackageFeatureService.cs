/*
 * Reads and updates per-company package feature records in MongoDB. It copies a system package's
 * limits and flags into a new company record, answers yes/no questions about whether a company may
 * still use a feature, and adjusts the usage counters after use. Every check and counter method
 * reads the first non-deleted, active record for a company id. CheckDataStorageLimitCount and the
 * App methods first look up the company and, for a sub-account with a ParentID, read the parent's
 * record instead. A limit of -1 passes any check, and each counted limit is compared against its
 * matching Used counter. Each method catches exceptions and returns false, an empty list or an
 * empty model instead of throwing.
 */
using System.Net.Mail;
using MongoDB.Driver;
using Microsoft.Extensions.Options;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    /// <summary>
    /// Holds no state between calls apart from the three collection handles, so its methods can be
    /// called in any order. The Used counters changed by the Add and Reduse methods are the values
    /// the Check methods compare against later.
    /// </summary>
    public class UserPackageFeatureService
    {
        /// <summary>
        /// Per-company feature records. Each one holds limit fields and flags copied from a system
        /// package, plus a Used counter for each counted limit, which the check methods compare
        /// against.
        /// </summary>
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        /// <summary>
        /// Template packages whose limits and flags CreateUserPackageFeature copies into a new
        /// company record. This service only reads this collection and never writes to it.
        /// </summary>
        private readonly IMongoCollection<SystemPackage> _systemPackage;
        /// <summary>
        /// Company records. They are read only to learn whether a company is a sub-account through
        /// ParentID, so the storage and App checks can read the parent's package record instead.
        /// </summary>
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly ILogger _logger;

        /// <summary>
        /// Builds a new MongoClient from the settings' connection string each time an instance is
        /// created, and binds all three collections to the same database. The collection names come
        /// from the settings, and GetCollection does not contact the server, so a wrong name shows
        /// up only later as queries that find nothing.
        /// </summary>
        public UserPackageFeatureService(ISTTDetailDatabaseSettings settings, ILogger<UserPackageFeatureService> logger)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _systemPackage = database.GetCollection<SystemPackage>(settings.SystemPackageCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _logger = logger;
        }

        /// <summary>
        /// Get All UserPackageFeature
        /// </summary>
        public List<UserPackageFeature> GetAllUserPackageFeature(string userCompanyID)
        {
            var userPackageFeatureList = new List<UserPackageFeature>();
            try
            {
                // Only soft-deleted records (IsDeleted true) are excluded, so inactive records are
                // returned as well. The check and counter methods are stricter and also require
                // IsActive to be true.
                var filterUserpackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.UserCompanyId == userCompanyID);
                // The first ToList loads every match from the server. OrderBy then sorts by
                // CreatedDate ascending in memory, so the oldest record comes first and the whole
                // set for the company is held before sorting.
                userPackageFeatureList = _userPackageFeature.Find(filterUserpackageFeature).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception msg)
            {
                // Any driver or query error is caught and an empty list is returned. An empty
                // result therefore covers both a company with no records and a failed query.
                userPackageFeatureList = new List<UserPackageFeature>();
            }
            return userPackageFeatureList;
        }

        /// <summary>
        /// add user package feature data
        /// </summary>
        /// <param name="userPackageFeature"></param>
        public UserPackageFeature CreateUserPackageFeature(UserPackageFeatureDto userPackageFeature)
        {
            // Returned unchanged when any of the three ids is empty or the system package is not
            // found. The caller then receives a model with default field values, not null.
            var userPackageFeatureModel = new UserPackageFeature();
            try
            {
                // All three ids must be non-null and non-empty. If any is missing, nothing is read
                // or inserted.
                if (!string.IsNullOrEmpty(userPackageFeature.SystemPackageId) && !string.IsNullOrEmpty(userPackageFeature.UserCompanyId) && !string.IsNullOrEmpty(userPackageFeature.UserPackageId))
                {
                    // Soft-deleted system packages are excluded. A missing or deleted package id
                    // leaves the model unfilled and skips the insert.
                    var filterSystemPackage = Builders<SystemPackage>.Filter.Where(m => m.IsDeleted == false && m._id == userPackageFeature.SystemPackageId);
                    // FirstOrDefault returns null when no package matches, which the next test
                    // handles. Because the filter compares _id for equality, at most one package
                    // is expected.
                    var systemPackageDetail = _systemPackage.Find(filterSystemPackage).FirstOrDefault();
                    if (systemPackageDetail != null)
                    {
                        // Taken from the fetched package, which equals the requested id because
                        // the filter matched on _id.
                        userPackageFeatureModel.SystemPackageId = systemPackageDetail._id;
                        userPackageFeatureModel.UserPackageId = userPackageFeature.UserPackageId;
                        userPackageFeatureModel.UserCompanyId = userPackageFeature.UserCompanyId;
                        // IsAdsAllow is the flag that AppCheckAddEnabled later reads, from the
                        // parent's record when the company is a sub-account.
                        userPackageFeatureModel.IsAdsAllow = systemPackageDetail.IsAdsAllow;

                        // Each counted feature gets its limit copied from the package and its Used
                        // counter set to 0. The check methods later pass while the limit is
                        // greater than Used, or always when the copied limit is -1. Because the
                        // values are copied, later edits to the system package do not change this
                        // record.
                        userPackageFeatureModel.ArticalSavingCount = systemPackageDetail.ArticalSavingCount;
                        userPackageFeatureModel.ArticalSavingCountUsed = 0;

                        // APDynamicQrCodeCount is read by CheckAPDynamicQrCodeCount for the id it
                        // is given, with no ParentID lookup.
                        userPackageFeatureModel.APDynamicQrCodeCount = systemPackageDetail.APDynamicQrCodeCount;
                        userPackageFeatureModel.APDynamicQrCodeCountUsed = 0;

                        // CheckBulkQrCodeCount reads BulkQrCodeCount, and AddBulkQrCodeCountUsed
                        // raises BulkQrCodeCountUsed by a batch size.
                        userPackageFeatureModel.BulkQrCodeCount = systemPackageDetail.BulkQrCodeCount;
                        userPackageFeatureModel.BulkQrCodeCountUsed = 0;

                        userPackageFeatureModel.DynamicQrCodeCount = systemPackageDetail.DynamicQrCodeCount;
                        userPackageFeatureModel.DynamicQrCodeCountUsed = 0;

                        userPackageFeatureModel.StaticQrCodeCount = systemPackageDetail.StaticQrCodeCount;
                        userPackageFeatureModel.StaticQrCodeCountUsed = 0;

                        // CheckDataStorageLimitCount subtracts the Used counter from this limit
                        // and compares the difference with a file size. The limit, the counter and
                        // the sizes passed to the storage methods must therefore all be in the
                        // same unit.
                        userPackageFeatureModel.DataStorageCount = systemPackageDetail.DataStorageCount;
                        userPackageFeatureModel.DataStorageCountUsed = 0;

                        // No method in this service resets MonthlyScanCountUsed.
                        // CheckMonthlyScansCount compares it against this limit as stored.
                        userPackageFeatureModel.MonthlyScanCount = systemPackageDetail.MonthlyScanCount;
                        userPackageFeatureModel.MonthlyScanCountUsed = 0;

                        // CheckSubAccountCount reads SubAccountCount for the id it is given
                        // directly, without the ParentID lookup.
                        userPackageFeatureModel.SubAccountCount = systemPackageDetail.SubAccountCount;
                        userPackageFeatureModel.SubAccountCountUsed = 0;

                        userPackageFeatureModel.IsChatEnabled = systemPackageDetail.IsChatEnabled;

                        // NoOfChatUser pairs with NoOfChatUserCountUsed. The field names follow a
                        // different pattern from the other limit pairs, but
                        // CheckNumberOfChatUserCount compares them the same way.
                        userPackageFeatureModel.NoOfChatUser = systemPackageDetail.NoOfChatUser;
                        userPackageFeatureModel.NoOfChatUserCountUsed = 0;

                        // Boolean features are copied straight across. The Check...Enabled methods
                        // later return true for any stored value other than false.
                        userPackageFeatureModel.IsSSLCertificate = systemPackageDetail.IsSSLCertificate;
                        userPackageFeatureModel.IsAdvanceQrCodeSearch = systemPackageDetail.IsAdvanceQrCodeSearch;
                        userPackageFeatureModel.IsQrCodeSaveInWallet = systemPackageDetail.IsQrCodeSaveInWallet;
                        userPackageFeatureModel.IsQrCodeCategoryManaged = systemPackageDetail.IsQrCodeCategoryManaged;
                        userPackageFeatureModel.IsExportQrCode = systemPackageDetail.IsExportQrCode;
                        userPackageFeatureModel.IsEmailSupport = systemPackageDetail.IsEmailSupport;
                        userPackageFeatureModel.IsIndividualSupport = systemPackageDetail.IsIndividualSupport;
                        userPackageFeatureModel.IsIndividualPhoneSupport = systemPackageDetail.IsIndividualPhoneSupport;
                        userPackageFeatureModel.IsWhiteLabelling = systemPackageDetail.IsWhiteLabelling;
                        userPackageFeatureModel.IsYourBranding = systemPackageDetail.IsYourBranding;

                        // IsActive comes from the caller, not from the package. A record inserted
                        // as inactive is invisible to every check and counter method, because they
                        // all filter on IsActive being true.
                        userPackageFeatureModel.IsActive = userPackageFeature.IsActive;
                        userPackageFeatureModel.IsDeleted = false;
                        // CreatedBy and UpdatedBy both record the company id, not a separate
                        // acting user.
                        userPackageFeatureModel.CreatedBy = userPackageFeature.UserCompanyId;
                        userPackageFeatureModel.UpdatedBy = userPackageFeature.UserCompanyId;
                        // DateTime.Now gives local server time. GetAllUserPackageFeature orders
                        // records by this CreatedDate.
                        userPackageFeatureModel.CreatedDate = DateTime.Now;
                        userPackageFeatureModel.UpdatedDate = DateTime.Now;
                        userPackageFeatureModel.IsWeb = systemPackageDetail.IsWeb;

                        // The insert runs only after every field is set. The same model object is
                        // then returned to the caller.
                        _userPackageFeature.InsertOne(userPackageFeatureModel);
                    }
                }
            }
            catch (Exception msg)
            {
                // On any exception, including one thrown by InsertOne, a fresh empty model
                // replaces the filled one. The caller therefore never receives partly copied
                // values after an error.
                userPackageFeatureModel = new UserPackageFeature();
            }
            return userPackageFeatureModel;
        }

        /// <summary>
        /// Check API Dynamic Qr Code count is left or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckAPDynamicQrCodeCount(string UserCompanyId)
        {
            // Starts as false, so an empty id, a missing record or an error all deny the feature.
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Queries by the given company id directly. Unlike the storage and App checks,
                    // no ParentID lookup is done, so a sub-account id is checked against its own
                    // record.
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    // FirstOrDefault takes the first match the server returns. If a company has
                    // several active, non-deleted records, this code does not decide which one is
                    // used.
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    // Also requires a non-empty _id, so a record returned without an id is treated
                    // the same as no record.
                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // -1 marks an unlimited allowance and passes whatever the Used counter
                        // holds.
                        if (userPackageFeatureDetail.APDynamicQrCodeCount == -1)
                        {
                            returnRespose = true;
                        }
                        else if (userPackageFeatureDetail.APDynamicQrCodeCount > userPackageFeatureDetail.APDynamicQrCodeCountUsed)
                        {
                            // The comparison is strictly greater, so with a limit of 10, 9 used
                            // passes and 10 used fails; the check answers whether one more may be
                            // created. Any other negative limit, such as -2, fails against a
                            // non-negative Used count.
                            returnRespose = true;
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                // Errors are reported as not allowed instead of being thrown.
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Data Storage Limit Count
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <param name="UserFileSize"></param>
        public bool CheckDataStorageLimitCount(string UserCompanyId, long UserFileSize)
        {
            // Starts as false; only the remaining-space test or an unlimited limit sets it to
            // true.
            var returnRespose = false;
            try
            {
                // A size of zero or less goes to the else branch and returns false without any
                // database call.
                if (!string.IsNullOrEmpty(UserCompanyId) && UserFileSize > 0)
                {
                    // The company itself is looked up first, excluding soft-deleted ones, to find
                    // out whether it is a sub-account. This lookup does not check IsActive on the
                    // company.
                    var filterUser = Builders<UserCompany>.Filter.Where(x => x.IsDeleted == false && x._id == UserCompanyId);
                    var UserDetail = _userCompany.Find(filterUser).FirstOrDefault();

                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        //Sub Account
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            // A sub-account's own feature record is not read here. The parent's
                            // active record is used instead, so the parent and any sub-account
                            // checked here share one storage allowance.
                            var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID);
                            var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                            if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                            {
                                // -1 means unlimited storage and skips the arithmetic.
                                if (userPackageFeatureDetail.DataStorageCount == -1)
                                {
                                    returnRespose = true;
                                }
                                else
                                {
                                    // Remaining space is the limit minus the used amount, held as
                                    // a long. With a limit of 1000 and 700 used, 300 remains, so a
                                    // 300 file passes and a 301 file fails because the test is >=.
                                    long UserRemainingSpace = userPackageFeatureDetail.DataStorageCount - userPackageFeatureDetail.DataStorageCountUsed;
                                    if (UserRemainingSpace >= UserFileSize)
                                    {
                                        returnRespose = true;
                                    }
                                }
                            }
                        }

                        //Normal Account or Parent Account
                        else
                        {
                            // An account with an empty ParentID reads its own record by _id, which
                            // equals the UserCompanyId passed in.
                            var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id);
                            var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                            if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                            {
                                if (userPackageFeatureDetail.DataStorageCount == -1)
                                {
                                    returnRespose = true;
                                }
                                else
                                {
                                    // Uses the same remaining-space rule as the sub-account
                                    // branch. A file exactly the size of the remaining space is
                                    // accepted and leaves zero.
                                    long UserRemainingSpace = userPackageFeatureDetail.DataStorageCount - userPackageFeatureDetail.DataStorageCountUsed;
                                    if (UserRemainingSpace >= UserFileSize)
                                    {
                                        returnRespose = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached for an empty id or a non-positive size. returnRespose is already
                    // false, so this only makes the outcome explicit.
                    returnRespose = false;
                }
            }
            catch (Exception Exc)
            {
                // A failed company or feature lookup is reported as no space available.
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Monthly Scans Count is left or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckMonthlyScansCount(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Uses the id passed in, without ParentID resolution.
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // -1 means unlimited scans. Otherwise the limit must exceed
                        // MonthlyScanCountUsed: a limit of 500 with 499 used passes, and with 500
                        // used it fails.
                        if (userPackageFeatureDetail.MonthlyScanCount == -1)
                        {
                            returnRespose = true;
                        }
                        else if (userPackageFeatureDetail.MonthlyScanCount > userPackageFeatureDetail.MonthlyScanCountUsed)
                        {
                            returnRespose = true;
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                // A query error returns false, the same result as an exhausted allowance.
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check SubAccount Count is left or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckSubAccountCount(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // The record read belongs to the id passed in, with no ParentID lookup.
                    // Passing a sub-account id checks that sub-account's own record.
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // -1 allows unlimited sub-accounts. With SubAccountCount 3 and 3 used, the
                        // strict comparison that follows returns false.
                        if (userPackageFeatureDetail.SubAccountCount == -1)
                        {
                            returnRespose = true;
                        }
                        else if (userPackageFeatureDetail.SubAccountCount > userPackageFeatureDetail.SubAccountCountUsed)
                        {
                            returnRespose = true;
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Number of Chat User Count is left or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckNumberOfChatUserCount(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Reads the record for the given id only. An inactive or soft-deleted record
                    // is treated as absent, which gives false.
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // -1 allows any number of chat users. Otherwise, with NoOfChatUser 5, a
                        // used count of 4 passes and 5 fails.
                        if (userPackageFeatureDetail.NoOfChatUser == -1)
                        {
                            returnRespose = true;
                        }
                        else if (userPackageFeatureDetail.NoOfChatUser > userPackageFeatureDetail.NoOfChatUserCountUsed)
                        {
                            returnRespose = true;
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Article Product Chat Enabled 
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckArticleProductChatEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Only IsChatEnabled is read here. The NoOfChatUser limit is checked
                    // separately by CheckNumberOfChatUserCount.
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // The comparison with false gives true for any value other than false, so
                        // the result mirrors the stored flag.
                        returnRespose = userPackageFeatureDetail.IsChatEnabled != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check SSL Security Certificate Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckSSLSecurityCertificateEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // No ParentID lookup is made, so a sub-account is answered from its own
                    // record, if it has one.
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // An inactive, soft-deleted or missing record leaves the result false,
                        // whatever IsSSLCertificate would hold.
                        returnRespose = userPackageFeatureDetail.IsSSLCertificate != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Advance QR Code Search Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckAdvanceQRCodeSearchEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Reads IsAdvanceQrCodeSearch, which was copied from the system package
                        // when the record was created.
                        returnRespose = userPackageFeatureDetail.IsAdvanceQrCodeSearch != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Saving To IXVATO Smart Wallet Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckSavingToIXVATOSmartWalletEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Reads IsQrCodeSaveInWallet. Like the other flag checks, a sub-account id
                        // is checked against its own record rather than its parent's.
                        returnRespose = userPackageFeatureDetail.IsQrCodeSaveInWallet != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check QR Code Categories Management Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckQRCodeCategoriesManagementEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                // An empty or null id returns false without a database call.
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Reads IsQrCodeCategoryManaged; any value other than false counts as
                        // enabled.
                        returnRespose = userPackageFeatureDetail.IsQrCodeCategoryManaged != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Export QR Code Data Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckExportQRCodeDataEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Reads IsExportQrCode. A query error returns false, the same as a
                        // disabled flag.
                        returnRespose = userPackageFeatureDetail.IsExportQrCode != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Email Support Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckEmailSupportEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Reads IsEmailSupport from the first active, non-deleted record found for
                        // the id.
                        returnRespose = userPackageFeatureDetail.IsEmailSupport != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Individual Support Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckIndividualSupportEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // IsIndividualSupport is a separate flag from IsIndividualPhoneSupport, so
                        // enabling one says nothing about the other.
                        returnRespose = userPackageFeatureDetail.IsIndividualSupport != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Individual Phone Support Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckIndividualPhoneSupportEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Reads only IsIndividualPhoneSupport, independently of
                        // IsIndividualSupport and IsEmailSupport.
                        returnRespose = userPackageFeatureDetail.IsIndividualPhoneSupport != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check White Labelling Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckWhiteLabellingEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Reads IsWhiteLabelling, which is stored separately from IsYourBranding.
                        returnRespose = userPackageFeatureDetail.IsWhiteLabelling != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Your Branding Enabled or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckYourBrandingEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Reads IsYourBranding; the result follows the stored flag for an active
                        // record and is false otherwise.
                        returnRespose = userPackageFeatureDetail.IsYourBranding != false ? true : false;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Bulk Qr Code Count is left or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckBulkQrCodeCount(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Takes no batch size. It returns true while the used count is below the
                        // limit, for example a limit of 100 with 98 used, and true always when the
                        // limit is -1.
                        if (userPackageFeatureDetail.BulkQrCodeCount == -1)
                        {
                            returnRespose = true;
                        }
                        else if (userPackageFeatureDetail.BulkQrCodeCount > userPackageFeatureDetail.BulkQrCodeCountUsed)
                        {
                            returnRespose = true;
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Dynamic Qr Code Count is left or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckDynamicQRCodeCount(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // -1 is unlimited. Otherwise the strict comparison allows one more only
                        // while DynamicQrCodeCountUsed is below DynamicQrCodeCount.
                        if (userPackageFeatureDetail.DynamicQrCodeCount == -1)
                        {
                            returnRespose = true;
                        }
                        else if (userPackageFeatureDetail.DynamicQrCodeCount > userPackageFeatureDetail.DynamicQrCodeCountUsed)
                        {
                            returnRespose = true;
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Check Static Qr Code Count is left or not
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <returns>bool</returns>
        public bool CheckStaticQRCodeCount(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // -1 is unlimited. Otherwise a limit of 50 with 50 used returns false, and
                        // with 49 used it returns true.
                        if (userPackageFeatureDetail.StaticQrCodeCount == -1)
                        {
                            returnRespose = true;
                        }
                        else if (userPackageFeatureDetail.StaticQrCodeCount > userPackageFeatureDetail.StaticQrCodeCountUsed)
                        {
                            returnRespose = true;
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Redues the data storage count used.
        /// </summary>
        /// <param name="UserCompanyId">The user company identifier.</param>
        /// <param name="UserReduseFileSize">Size of the user redues file.</param>
        public bool ReduseDataStorageCountUsed(string UserCompanyId,long UserReduseFileSize)
        {
            var returnRespose = false;
            try
            {
                // Only the id is validated here. The size is not range-checked, unlike
                // AddDataStorageCountUsed, which requires a positive size.
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Adjusts the record for the id given, with no ParentID lookup, so the usage
                    // changes on the record owned by the id passed.
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Subtracts the size from the stored Used counter: 700 used minus a 200
                        // file stores 500.
                        userPackageFeatureDetail.DataStorageCountUsed = userPackageFeatureDetail.DataStorageCountUsed - UserReduseFileSize;
                        userPackageFeatureDetail.UpdatedDate = DateTime.Now;
                        // Matches on _id, so only the record just read is replaced.
                        var filterTicketVersion = Builders<UserPackageFeature>.Filter.Eq(m => m._id, userPackageFeatureDetail._id);
                        // ReplaceOne writes the whole document back, so every field is saved as it
                        // was read, together with the new counter and UpdatedDate.
                        _userPackageFeature.ReplaceOne(filterTicketVersion, userPackageFeatureDetail);
                        // True means a record was found and the replace call returned without
                        // throwing. The replace result itself is not inspected.
                        returnRespose = true;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Adds the data storage count used.
        /// </summary>
        /// <param name="UserCompanyId">The user company identifier.</param>
        /// <param name="UserAddFileSize">Size of the user add file.</param>
        public bool AddDataStorageCountUsed(string UserCompanyId, long UserAddFileSize)
        {
            var returnRespose = false;
            try
            {
                // A size of zero or less is rejected and returns false without touching the
                // database.
                if (!string.IsNullOrEmpty(UserCompanyId) && UserAddFileSize > 0)
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Adds the size to the Used counter: 500 used plus a 300 file stores 800.
                        // This method does not compare against DataStorageCount; the limit is
                        // tested by CheckDataStorageLimitCount.
                        userPackageFeatureDetail.DataStorageCountUsed = userPackageFeatureDetail.DataStorageCountUsed + UserAddFileSize;
                        userPackageFeatureDetail.UpdatedDate = DateTime.Now;
                        var filterTicketVersion = Builders<UserPackageFeature>.Filter.Eq(m => m._id, userPackageFeatureDetail._id);
                        // Replaces the whole document by _id, saving the new counter and
                        // UpdatedDate along with every other field as read.
                        _userPackageFeature.ReplaceOne(filterTicketVersion, userPackageFeatureDetail);
                        returnRespose = true;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// Adds the bulk qr code count used.
        /// </summary>
        /// <param name="UserCompanyId">The user company identifier.</param>
        /// <param name="BulkQrCodeCount">The bulk qr code count.</param>
        public bool AddBulkQrCodeCountUsed(string UserCompanyId, int BulkQrCodeCount)
        {
            var returnRespose = false;
            try
            {
                // BulkQrCodeCount here is the parameter, the number to add, not the record's limit
                // field of the same name. It must be positive, or the method returns false with no
                // write.
                if (!string.IsNullOrEmpty(UserCompanyId) && BulkQrCodeCount > 0)
                {
                    var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserCompanyId);
                    var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                    if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                    {
                        // Adds the batch to the Used counter: 5 used plus a batch of 3 stores 8.
                        userPackageFeatureDetail.BulkQrCodeCountUsed = userPackageFeatureDetail.BulkQrCodeCountUsed + BulkQrCodeCount;
                        userPackageFeatureDetail.UpdatedDate = DateTime.Now;
                        var filterTicketVersion = Builders<UserPackageFeature>.Filter.Eq(m => m._id, userPackageFeatureDetail._id);
                        _userPackageFeature.ReplaceOne(filterTicketVersion, userPackageFeatureDetail);
                        // Set only after a record was found and the replace call completed without
                        // an exception.
                        returnRespose = true;
                    }
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        #region App Related Data
        /// <summary>
        /// Check Data Storage Limit Count
        /// </summary>
        /// <param name="UserCompanyId"></param>
        /// <param name="UserFileSize"></param>
        public bool AppCheckDataStorageLimitCount(string UserCompanyId, long UserFileSize)
        {
            // Follows the same steps and rules as CheckDataStorageLimitCount. It resolves the
            // company, reads the parent's record for a sub-account, passes on -1, and otherwise
            // requires remaining space to be at least the file size.
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId) && UserFileSize > 0)
                {
                    var filterUser = Builders<UserCompany>.Filter.Where(x => x.IsDeleted == false && x._id == UserCompanyId);
                    var UserDetail = _userCompany.Find(filterUser).FirstOrDefault();

                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        //Sub Account
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            // A sub-account is checked against its parent's active record, so both
                            // draw on the parent's DataStorageCount.
                            var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID);
                            var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                            if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                            {
                                if (userPackageFeatureDetail.DataStorageCount == -1)
                                {
                                    returnRespose = true;
                                }
                                else
                                {
                                    // With a limit of 2048 and 2000 used, 48 remains, so a 48 file
                                    // passes and a 49 file fails.
                                    long UserRemainingSpace = userPackageFeatureDetail.DataStorageCount - userPackageFeatureDetail.DataStorageCountUsed;
                                    if (UserRemainingSpace >= UserFileSize)
                                    {
                                        returnRespose = true;
                                    }
                                }
                            }
                        }

                        //Normal Account or Parent Account
                        else
                        {
                            // An account with an empty ParentID is checked against its own record,
                            // found through its _id.
                            var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id);
                            var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                            if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                            {
                                if (userPackageFeatureDetail.DataStorageCount == -1)
                                {
                                    returnRespose = true;
                                }
                                else
                                {
                                    long UserRemainingSpace = userPackageFeatureDetail.DataStorageCount - userPackageFeatureDetail.DataStorageCountUsed;
                                    if (UserRemainingSpace >= UserFileSize)
                                    {
                                        returnRespose = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An empty id or a non-positive size lands here with false.
                    returnRespose = false;
                }
            }
            catch (Exception Exc)
            {
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// AppCheckArticleProductSavingCount
        /// </summary>
        /// <param name="UserCompanyId"></param>
        public bool AppCheckArticleProductSavingCount(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Resolves the company first, so a sub-account is checked against its parent's
                    // ArticalSavingCount.
                    var filterUser = Builders<UserCompany>.Filter.Where(x => x.IsDeleted == false && x._id == UserCompanyId);
                    var UserDetail = _userCompany.Find(filterUser).FirstOrDefault();

                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        //Sub Account
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            // Reads the parent's active record. An inactive or missing parent
                            // record gives false.
                            var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID);
                            var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                            if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                            {
                                // -1 is unlimited. Otherwise the test is strictly greater, so a
                                // limit of 20 with 19 used passes and with 20 used fails.
                                if (userPackageFeatureDetail.ArticalSavingCount == -1)
                                {
                                    returnRespose = true;
                                }
                                else if (userPackageFeatureDetail.ArticalSavingCount > userPackageFeatureDetail.ArticalSavingCountUsed)
                                {
                                    returnRespose = true;
                                }
                            }
                        }

                        //Normal Account or Parent Account
                        else
                        {
                            // An account with an empty ParentID uses its own record, looked up by
                            // _id.
                            var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id);
                            var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                            if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                            {
                                if (userPackageFeatureDetail.ArticalSavingCount == -1)
                                {
                                    returnRespose = true;
                                }
                                else if (userPackageFeatureDetail.ArticalSavingCount > userPackageFeatureDetail.ArticalSavingCountUsed)
                                {
                                    returnRespose = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                // A query error returns false, the same as an exhausted allowance.
                returnRespose = false;
            }

            return returnRespose;
        }

        /// <summary>
        /// AppCheckAddEnabled
        /// </summary>
        /// <param name="UserCompanyId"></param>
        public bool AppCheckAddEnabled(string UserCompanyId)
        {
            var returnRespose = false;
            try
            {
                if (!string.IsNullOrEmpty(UserCompanyId))
                {
                    // Looks up the company so that a sub-account's answer comes from the parent's
                    // IsAdsAllow flag.
                    var filterUser = Builders<UserCompany>.Filter.Where(x => x.IsDeleted == false && x._id == UserCompanyId);
                    var UserDetail = _userCompany.Find(filterUser).FirstOrDefault();

                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        //Sub Account
                        if (!string.IsNullOrEmpty(UserDetail.ParentID))
                        {
                            var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail.ParentID);
                            var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                            if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                            {
                                // Any value other than false gives true.
                                returnRespose = userPackageFeatureDetail.IsAdsAllow != false ? true : false;
                            }
                        }

                        //Normal Account or Parent Account
                        else
                        {
                            var filterUserPackageFeature = Builders<UserPackageFeature>.Filter.Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id);
                            var userPackageFeatureDetail = _userPackageFeature.Find(filterUserPackageFeature).FirstOrDefault();

                            if (userPackageFeatureDetail != null && !string.IsNullOrEmpty(userPackageFeatureDetail._id))
                            {
                                // An account with an empty ParentID reads its own IsAdsAllow.
                                returnRespose = userPackageFeatureDetail.IsAdsAllow != false ? true : false;
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                // Any exception during either lookup returns false.
                returnRespose = false;
            }

            return returnRespose;
        }
        #endregion
    }
}
