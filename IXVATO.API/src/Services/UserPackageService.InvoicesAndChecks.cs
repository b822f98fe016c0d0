/*
 * Reads and writes a company's package records through the MongoDB collections held by this
 * partial class. It builds invoice rows by joining paid packages with company, system package and
 * price data, and fetches a single package or the latest paid one as a DTO. It also updates or
 * soft-deletes a package, pre-creates inactive follow-on period records, and checks whether a
 * company (or its parent) holds an active package or a given package and price. Most lookups
 * filter on IsDeleted == false, and reads by package id also match the company id. Most methods
 * catch every exception and return false or a fresh default object, so callers cannot tell "not
 * found" from a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using System.Threading.Tasks;
using MongoDB.Bson;
using Microsoft.Extensions.Options;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class UserPackageService
    {
        /// <summary>
        /// Builds one invoice row for each paid, unlocked, non-deleted package of the company,
        /// leaving out packages of the default web system package. Rows are ordered newest
        /// UpdatedDate first and numbered from 1. There is no try/catch here, so a query exception
        /// reaches the caller.
        /// </summary>
        public List<UserInvoicesModels> GetUserInvoices(string userCompanyID)
        {
            // Returned even when a lookup below finds nothing, so the caller gets an empty list
            // rather than null.
            List<UserInvoicesModels> allList = new List<UserInvoicesModels>();

            // A missing or soft-deleted company leaves companyData null, and the method then
            // returns the empty list.
            UserCompany companyData = _userCompany.AsQueryable().Where(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
            // Only web packages are kept, so the package names resolved for each row can only come
            // from web packages. Count and Where on this IQueryable each run a fresh server query.
            var systemPackageList = _systemPackage.AsQueryable().Where(x => x.IsDeleted == false && x.IsWeb == true);
            string DefaultsystemPackageID = "";
            if (systemPackageList != null && companyData != null)
            {
                var systemPackageDetail = systemPackageList.AsQueryable().OrderByDescending(x => x.UpdatedDate).ToList();

                // All non-deleted prices; each row looks up its currency names here by the
                // package's SystemPackagePriceId.
                var pricesList = _systemPackagePrice.AsQueryable().Where(m => m.IsDeleted == false);
                if (pricesList != null)
                {
                    pricesList.AsQueryable().OrderByDescending(x => x.UpdatedDate).ToList();
                }
                if (systemPackageList.Count() > 0)
                {
                    // Id of the first web package flagged IsDefault. If there is none, the result
                    // is null and no invoice rows are produced.
                    DefaultsystemPackageID = systemPackageList.AsQueryable().Where(x => x.IsDefault == true).Select(x => x._id).FirstOrDefault();

                }
                if (!string.IsNullOrEmpty(DefaultsystemPackageID))
                {
                    // ToLower makes the status match case-insensitive, so "Paid" and "PAID" both
                    // count. The default web package is excluded, so it never produces an invoice
                    // row.
                    var userPackageList = _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.IsLocked == false && x.UserCompanyID == userCompanyID && x.SystemPackageId != DefaultsystemPackageID && x.PaymentStatus.ToLower() == "paid");
                    if (userPackageList != null)
                    {
                        // The newest UpdatedDate becomes Sr 1. PaymentDate below is taken from
                        // that same UpdatedDate, not from a separate payment record.
                        List<UserPackage> userPackageName = userPackageList.AsQueryable().OrderByDescending(x => x.UpdatedDate).ToList();
                        // Running row number: three matching packages give Sr 1, 2 and 3 in the
                        // order sorted above.
                        int sr = 1;
                        foreach (var item in userPackageName)
                        {
                            UserInvoicesModels obj = new UserInvoicesModels();
                            obj.IsWeb = item.IsWeb;
                            obj.Sr = sr;
                            obj.IsCash = item.IsCash;
                            obj.SystemPackageID = item.SystemPackageId;
                            obj.InvoicePath = "";
                            obj.Amount = item.Price;
                            obj.PaymentDate = item.UpdatedDate;
                            obj.UserCity = companyData.City;
                            obj.UserEmail = companyData.Email;
                            obj.IsMonthly = item.IsMonthly;
                            obj.UserPackageID = item._id;
                            // UserCountry is only filled from CountryDetail.Name when the company
                            // has a Country value; otherwise it keeps the model's default.
                            if (!string.IsNullOrEmpty(companyData.Country))
                            {
                                obj.UserCountry = companyData.CountryDetail.Name;
                            } 
                            obj.UserName = companyData.Name;
                            obj.UserStreet = companyData.Street;
                            obj.UserState = companyData.State;
                            // A package whose SystemPackageId is not among the web packages gets a
                            // null PackageName.
                            if (systemPackageList.Count() > 0)
                            {
                                obj.PackageName = systemPackageList.Where(x => x._id == item.SystemPackageId).Select(x => x.PackageName).FirstOrDefault();
                            }
                            // CurrencyName and CurrencyOtherName come from the price whose _id
                            // equals the package's SystemPackagePriceId, and stay null when no
                            // price matches. Every Count and Where here runs its own query, once
                            // per row.
                            if (pricesList.Count() > 0)
                            {
                                obj.CurrencyName = pricesList.Where(x => x._id == item.SystemPackagePriceId).Select(x => x.CurrencyName).FirstOrDefault();
                            }
                            if (pricesList.Count() > 0)
                            {
                                obj.CurrencyOtherName = pricesList.Where(x => x._id == item.SystemPackagePriceId).Select(x => x.CurrencyOtherName).FirstOrDefault();
                            }
                            allList.Add(obj);
                            sr = sr + 1;
                        }
                    }
                }
            }
            return allList;
        }

        /// <summary>
        /// Builds the same invoice fields as one row of GetUserInvoices, for a single package id
        /// owned by the company. There is no paid, locked or default-package filter here, and no Sr
        /// number. If the package or company is missing, it returns a model with every field at its
        /// default.
        /// </summary>
        public UserInvoicesModels GetExportUserInvoices(string userCompanyID, string userPackageID)
        {
            UserInvoicesModels obj = new UserInvoicesModels();
            UserCompany companyData = _userCompany.AsQueryable().Where(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
            // Matching on both package id and company id means a package id belonging to another
            // company yields the empty model.
            UserPackage userpackage = _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x._id == userPackageID && x.UserCompanyID == userCompanyID).FirstOrDefault();
            if (userpackage != null && companyData != null)
            {
                obj.IsWeb = userpackage.IsWeb;
                obj.IsCash = userpackage.IsCash;
                obj.SystemPackageID = userpackage.SystemPackageId;
                obj.InvoicePath = "";
                obj.Amount = userpackage.Price;
                obj.PaymentDate = userpackage.UpdatedDate;
                obj.UserCity = companyData.City;
                obj.UserEmail = companyData.Email;
                obj.IsMonthly = userpackage.IsMonthly;
                obj.UserPackageID = userpackage._id;
                if (!string.IsNullOrEmpty(companyData.Country))
                {
                    obj.UserCountry = companyData.CountryDetail.Name;
                }
                obj.UserName = companyData.Name;
                obj.UserStreet = companyData.Street;
                obj.UserState = companyData.State;
                // The name is looked up by id alone, without the IsWeb or IsDeleted filters used
                // by the list version. So a deleted or non-web package still supplies its name
                // here.
                string systemPackageName = _systemPackage.AsQueryable().Where(x => x._id == userpackage.SystemPackageId).Select(x => x.PackageName).FirstOrDefault();
                // The price row is also read without an IsDeleted filter. Both currency names are
                // copied only when it exists.
                SystemPackagePrice systemPackagePrice = _systemPackagePrice.AsQueryable().Where(x => x._id == userpackage.SystemPackagePriceId).FirstOrDefault();
                if (!string.IsNullOrEmpty(systemPackageName))
                {
                    obj.PackageName = systemPackageName;
                }
                if (systemPackagePrice != null)
                {
                    obj.CurrencyName = systemPackagePrice.CurrencyName;
                }
                if (systemPackagePrice != null)
                {
                    obj.CurrencyOtherName = systemPackagePrice.CurrencyOtherName;
                }
            }
            return obj;
        }

        /// <summary>
        /// Projects the active, non-deleted package with this id and company straight into a DTO
        /// inside the query. SystemPackagePriceId is not part of the projection, so it stays at its
        /// default. No match or any exception gives an empty DTO, never null, so callers should
        /// test _id.
        /// </summary>
        public UserPackageDto GetActiveUserPackageByID(string id, string userCompanyID)
        {
            UserPackageDto userPackageDetail = new UserPackageDto();
            try
            {
                var presult = _userPackage.AsQueryable().Where(n => n.IsDeleted == false && n._id == id && n.UserCompanyID == userCompanyID && n.IsActive == true).Select(n => new UserPackageDto
                {
                    _id = n._id,
                    SystemPackageId = n.SystemPackageId,
                    UserCompanyID = n.UserCompanyID,
                    StartDate = n.StartDate,
                    EndDate = n.EndDate,
                    StripeSubscriptionId = n.StripeSubscriptionId,
                    IsActive = n.IsActive,
                    IsLocked = n.IsLocked,
                    IsMonthly = n.IsMonthly,
                    Price = n.Price,
                    MonthCount = n.MonthCount,
                    PaymentStatus = n.PaymentStatus,
                    IsDeleted = n.IsDeleted,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                }).FirstOrDefault();
                // With no match, the empty DTO created above is returned unchanged.
                if (presult != null)
                {
                    userPackageDetail = presult;
                }
            }
            catch (Exception ex)
            {
                userPackageDetail = new UserPackageDto();
            }
            return userPackageDetail;
        }

        /// <summary>
        /// Returns the company's most recently created, non-deleted package whose status is exactly
        /// "Paid", matched case-sensitively unlike GetUserInvoices. IsActive and IsLocked are not
        /// checked. The DTO is filled, adding package name, price id and currency id, only when the
        /// linked system package and price both exist and are not deleted; otherwise an empty DTO
        /// is returned.
        /// </summary>
        public async Task<UserPackageDto> GetActivePackageByuserid(string userCompanyID)
        {
            UserPackageDto retval = new UserPackageDto();
            try
            {
                List<UserPackage> userPackageData;
                UserPackage userPackageDetail = new UserPackage();
                // Every paid package of the company is loaded into memory, then sorted in memory
                // by CreatedDate.
                userPackageData = await _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.UserCompanyID == userCompanyID
                && (x.PaymentStatus == "Paid")).ToListAsync();
                if (userPackageData.Count() > 0)
                {
                    // With packages created on day 5 and day 40 of a span, the day 40 one is
                    // chosen.
                    userPackageDetail = userPackageData.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                }
                // userPackageDetail starts as an empty entity with no _id, so with zero paid
                // packages this check fails and the empty DTO is returned.
                if (userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                {
                    SystemPackagePrice systemPackagePriceDetail = await _systemPackagePrice.AsQueryable().Where(x => x.IsDeleted == false && x._id == userPackageDetail.SystemPackagePriceId).FirstOrDefaultAsync();

                    SystemPackage systemPackage1Detail = await _systemPackage.AsQueryable().Where(x => x.IsDeleted == false && x._id == userPackageDetail.SystemPackageId).FirstOrDefaultAsync();

                    SystemPackage systemPackageDetail = systemPackage1Detail;
                    // If either the price or the system package is deleted or missing, the result
                    // is empty even though the paid package itself exists.
                    if (systemPackageDetail != null && !string.IsNullOrEmpty(systemPackageDetail._id) && systemPackagePriceDetail != null && !string.IsNullOrEmpty(systemPackagePriceDetail._id))
                    {
                        retval._id = userPackageDetail._id;
                        retval.SystemPackageId = userPackageDetail.SystemPackageId;
                        retval.UserCompanyID = userPackageDetail.UserCompanyID;
                        retval.StartDate = userPackageDetail.StartDate;
                        retval.EndDate = userPackageDetail.EndDate;
                        retval.StripeSubscriptionId = userPackageDetail.StripeSubscriptionId;
                        retval.IsActive = userPackageDetail.IsActive;
                        retval.IsLocked = userPackageDetail.IsLocked;
                        retval.IsMonthly = userPackageDetail.IsMonthly;
                        retval.Price = userPackageDetail.Price;
                        retval.MonthCount = userPackageDetail.MonthCount;
                        retval.PaymentStatus = userPackageDetail.PaymentStatus;
                        retval.IsDeleted = userPackageDetail.IsDeleted;
                        retval.CreatedBy = userPackageDetail.CreatedBy;
                        retval.UpdatedBy = userPackageDetail.UpdatedBy;
                        retval.CreatedDate = userPackageDetail.CreatedDate;
                        retval.UpdatedDate = userPackageDetail.UpdatedDate;
                        retval.SystemPackageName = systemPackageDetail.PackageName;
                        retval.SystemPackagePriceId = systemPackagePriceDetail._id;
                        retval.currencyID = systemPackagePriceDetail.CurrencyID;
                    }
                }
            }
            catch (Exception ex)
            {
                retval = new UserPackageDto();
            }
            return retval;
        }

        /// <summary>
        /// Finds the non-deleted package by id, limited to the company id carried in the DTO, and
        /// overwrites its schedule, status and price fields. It then writes the whole document back
        /// with ReplaceOne. SystemPackagePriceId, IsWeb, IsCash, Isautorenewal and the Created
        /// fields are not copied, so they keep their stored values. Returns the updated entity, or
        /// an empty UserPackage when nothing matched or an exception occurred.
        /// </summary>
        public UserPackage UpdateUserPackageMapping(string id, UserPackageDto objUserPackageMapping)
        {
            UserPackage retval = new Entities.UserPackage();
            try
            {
                var objDetail = _userPackage.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == objUserPackageMapping.UserCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.SystemPackageId = objUserPackageMapping.SystemPackageId;
                    objDetail.StartDate = objUserPackageMapping.StartDate;
                    objDetail.EndDate = objUserPackageMapping.EndDate;
                    objDetail.StripeSubscriptionId = objUserPackageMapping.StripeSubscriptionId;
                    objDetail.IsActive = objUserPackageMapping.IsActive;
                    objDetail.IsLocked = objUserPackageMapping.IsLocked;
                    objDetail.IsMonthly = objUserPackageMapping.IsMonthly;
                    objDetail.Price = objUserPackageMapping.Price;
                    objDetail.MonthCount = objUserPackageMapping.MonthCount;
                    objDetail.PaymentStatus = objUserPackageMapping.PaymentStatus;
                    // UpdatedBy records the company id from the DTO, not a user id. UpdatedDate
                    // uses local server time.
                    objDetail.UpdatedBy = objUserPackageMapping.UserCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _userPackage.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    retval = objDetail;
                }
            }
            catch (Exception ex)
            {
                retval = new UserPackage();
            }
            return retval;
        }

        /// <summary>
        /// Soft delete: setting IsDeleted hides the package from every lookup here that filters on
        /// IsDeleted == false. Returns true only when a matching record was found and replaced. It
        /// returns false when the record is missing, already deleted, owned by another company, or
        /// an exception occurs.
        /// </summary>
        public bool DeleteUserPackage(string id, string userCompanyID)
        {
            bool retval = false;
            try
            {
                var objDetail = _userPackage.Find(m => m.IsDeleted == false && m._id == id && m.UserCompanyID == userCompanyID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = true;
                    _userPackage.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    retval = true;
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Starting from a saved package (non-empty _id), inserts future period records one after
        /// another. IsMonthly packages get 35 monthly records; all others get 2 yearly ones. Each
        /// new record is inactive, has an empty Stripe id and status "Not OverDue", and copies the
        /// package, price, company, amount and flags. Returns true only when every insert produced
        /// an id.
        /// </summary>
        public bool UserPackageMonthAndYearEntry(UserPackage userPackageRequest)
        {
            bool retVal = false;
            int entryCounter = 0;
            try
            {
                if (userPackageRequest != null && !string.IsNullOrEmpty(userPackageRequest._id))
                {
                    if (userPackageRequest.IsMonthly == true)
                    {
                        for (int i = 1; i <= 35; i++)
                        {
                            if (i < 36)
                            {
                                // Each period starts one month after the previous record's start,
                                // because userPackageRequest is replaced by each inserted record.
                                // A start on the 1st gives periods running from the 1st to the
                                // last day of each following month. A start on the 31st becomes
                                // the 28th or 29th in February, and later periods keep that
                                // smaller day.
                                DateTime startDate = userPackageRequest.StartDate.AddMonths(1);
                                DateTime endDate = startDate.AddMonths(1).AddDays(-1);
                                UserPackage userPackageObj = new UserPackage();
                                userPackageObj.SystemPackageId = userPackageRequest.SystemPackageId;
                                userPackageObj.SystemPackagePriceId = userPackageRequest.SystemPackagePriceId;
                                userPackageObj.UserCompanyID = userPackageRequest.UserCompanyID;
                                userPackageObj.StartDate = startDate;
                                userPackageObj.EndDate = endDate;
                                userPackageObj.StripeSubscriptionId = "";
                                userPackageObj.IsActive = false;
                                userPackageObj.IsLocked = userPackageRequest.IsLocked;
                                userPackageObj.IsMonthly = userPackageRequest.IsMonthly;
                                userPackageObj.Price = userPackageRequest.Price;
                                userPackageObj.MonthCount = userPackageRequest.MonthCount;
                                userPackageObj.PaymentStatus = "Not OverDue";
                                userPackageObj.IsDeleted = false;
                                userPackageObj.CreatedBy = userPackageRequest.UserCompanyID;
                                userPackageObj.UpdatedBy = userPackageRequest.UserCompanyID;
                                userPackageObj.CreatedDate = DateTime.Now;
                                userPackageObj.UpdatedDate = DateTime.Now;

                                userPackageObj.Isautorenewal = userPackageRequest.Isautorenewal;
                                userPackageObj.IsWeb = userPackageRequest.IsWeb;
                                userPackageObj.UserPackagePaymentID = ""; //Here it should be empty as it is not payment done thats why we are creating new entry default
                                userPackageObj.IsCash = userPackageRequest.IsCash;

                                _userPackage.InsertOne(userPackageObj);
                                // A non-empty _id after InsertOne counts as success; only then
                                // does the chain move on and the counter rise. If _id stays empty,
                                // the next pass computes the same period again from the unchanged
                                // request.
                                if (!string.IsNullOrEmpty(userPackageObj._id))
                                {
                                    userPackageRequest = userPackageObj;
                                    entryCounter = entryCounter + 1;
                                }
                            }
                        }
                        // Anything under 35 returns false, but records already inserted in this
                        // run stay in the collection.
                        if (entryCounter == 35)
                        {
                            retVal = true;
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                    else
                    {
                        // Yearly branch: a start in year Y gives periods starting in Y+1 and Y+2.
                        // Each ends the day before the next anniversary.
                        for (int i = 1; i <= 2; i++)
                        {
                            if (i < 3)
                            {
                                // AddYears moves a February 29 start to February 28 in a non-leap
                                // year, and later periods chain from that date.
                                DateTime startDate = userPackageRequest.StartDate.AddYears(1);
                                DateTime endDate = startDate.AddYears(1).AddDays(-1);
                                UserPackage userPackageObj = new UserPackage();
                                userPackageObj.SystemPackageId = userPackageRequest.SystemPackageId;
                                userPackageObj.SystemPackagePriceId = userPackageRequest.SystemPackagePriceId;
                                userPackageObj.UserCompanyID = userPackageRequest.UserCompanyID;
                                userPackageObj.StartDate = startDate;
                                userPackageObj.EndDate = endDate;
                                userPackageObj.StripeSubscriptionId = "";
                                userPackageObj.IsActive = false;
                                userPackageObj.IsLocked = userPackageRequest.IsLocked;
                                userPackageObj.IsMonthly = userPackageRequest.IsMonthly;
                                userPackageObj.Price = userPackageRequest.Price;
                                userPackageObj.MonthCount = userPackageRequest.MonthCount;
                                userPackageObj.PaymentStatus = "Not OverDue";
                                userPackageObj.IsDeleted = false;
                                userPackageObj.CreatedBy = userPackageRequest.UserCompanyID;
                                userPackageObj.UpdatedBy = userPackageRequest.UserCompanyID;
                                userPackageObj.CreatedDate = DateTime.Now;
                                userPackageObj.UpdatedDate = DateTime.Now;

                                userPackageObj.Isautorenewal = userPackageRequest.Isautorenewal;
                                userPackageObj.IsWeb = userPackageRequest.IsWeb;
                                userPackageObj.UserPackagePaymentID = ""; //Here it should be empty as it is not payment done thats why we are creating new entry default
                                userPackageObj.IsCash = userPackageRequest.IsCash;

                                _userPackage.InsertOne(userPackageObj);
                                if (!string.IsNullOrEmpty(userPackageObj._id))
                                {
                                    userPackageRequest = userPackageObj;
                                    entryCounter = entryCounter + 1;
                                }
                            }
                        }
                        if (entryCounter == 2)
                        {
                            retVal = true;
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// Returns true when the company has any non-deleted, unlocked, active package. A company
        /// with a ParentID is checked against its parent's packages instead of its own. Only one
        /// parent level is followed. A missing company or an exception gives false.
        /// </summary>
        public bool IsCheckUserPackageIsActiveOrNotByUserCompanyID(string userCompanyID)
        {
            bool retVal = false;
            try
            {
                var userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                {
                    // A sub-company's own packages are never consulted when it has a ParentID.
                    if (!string.IsNullOrEmpty(userDetail.ParentID))
                    {
                        var userPackageData = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail.ParentID).FirstOrDefault();
                        if (userPackageData != null && !string.IsNullOrEmpty(userPackageData._id))
                        {
                            retVal = true;
                        }
                    }
                    else
                    {
                        var userPackageData = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userDetail._id).FirstOrDefault();
                        if (userPackageData != null && !string.IsNullOrEmpty(userPackageData._id))
                        {
                            retVal = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// True once the company's active, unlocked, non-deleted package is the given system
        /// package (and, when a price id is given, that price), that is when the purchase of it has
        /// gone through.
        /// </summary>
        public bool IsCheckUserPackageUpgradeOrNot(string userCompanyID, string systemPackageId, string systemPackagePriceID)
        {
            // False unless the query below finds a match, and also on any exception.
            bool retVal = false;
            try
            {
                // Takes the first active, unlocked package of the company for this system package.
                // An empty systemPackagePriceID skips the price comparison. Example: the stored
                // price id is P1, so a check with P2 returns false, while a check with P1 or an
                // empty value returns true.
                var userPackageData = _userPackage.Find(x => x.IsDeleted == false && x.IsLocked == false && x.IsActive == true && x.UserCompanyID == userCompanyID && x.SystemPackageId == systemPackageId).FirstOrDefault();
                if (userPackageData != null && !string.IsNullOrEmpty(userPackageData._id) && (string.IsNullOrEmpty(systemPackagePriceID) || userPackageData.SystemPackagePriceId == systemPackagePriceID))
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }
    }
}
