/*
 * Handles Stripe invoice data for subscription renewals, cancels a user company's account, and
 * clears the lock flag on every user company, all through the service's MongoDB collections.
 * InvoiceCreated reads the first invoice line's metadata and acts only on draft invoices whose
 * billing reason is a renewal cycle. For those, it writes a payment record, a new draft user
 * package linked to that payment, and a lock on the user. Any other billing reason, or an invoice
 * already recorded, goes to the error log instead of changing data. userCancelAccount ends the
 * newest active paid package, either locally for cash packages or through SubscriptionsCancel, and
 * then flags the account as cancelled.
 */
using AutoMapper;
using AutoMapper.Execution;
using CsvHelper;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using iTextSharp.text;
using Stripe;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using static MongoDB.Driver.WriteConcern;
using System;
using static iTextSharp.text.pdf.AcroFields;
using Stripe.Radar;

namespace IXVATO.API.Services
{
    public partial class UserCompanyService
    {
        /// <summary>
        /// Returns RESPONSE, which stays an empty UserPackage unless a renewal package is inserted.
        /// In that case it is the inserted document itself. Exceptions are logged and swallowed, so
        /// callers never see a throw from this method.
        /// </summary>
        public async Task<UserPackage> InvoiceCreated(LatestStripeEventDeSerilizeModel model)
        {
            UserPackage RESPONSE = new UserPackage();
            try
            {
                // Invoices in any other status skip all work and return the empty package.
                if (model.data.objectName.status == "draft")
                {
                    string PackageID = "";
                    string PackagePriceID = "";
                    bool IsAutoRenewal = true;
                    string COUPON_ID = "";
                    string UserID = "";

                    // Only the first invoice line carries the metadata read here. An invoice with
                    // no lines makes the [0] index throw, and the catch below logs it.
                    if (model.data.objectName.lines.data[0].Metadata != null && model.data.objectName.lines.data[0].Metadata.Count() > 0)
                    {
                        foreach (var item in model.data.objectName.lines.data[0].Metadata)
                        {
                            if (item.Key == "PackageID")
                            {
                                PackageID = item.Value;
                            }
                            if (item.Key == "PackagePriceID")
                            {
                                PackagePriceID = item.Value;
                            }
                            // Convert.ToBoolean accepts "true" or "false" in any letter case. Any
                            // other non-empty text throws FormatException, which the outer catch
                            // logs.
                            if (item.Key == "Isautorenewal" && !string.IsNullOrEmpty(item.Value))
                            {
                                IsAutoRenewal = Convert.ToBoolean(item.Value);
                            }
                            if (item.Key == "COUPON_ID")
                            {
                                COUPON_ID = item.Value;
                            }
                            if (item.Key == "UserID")
                            {
                                UserID = item.Value;
                            }
                        }
                    }
                    // If any of the three ids is missing, nothing is written, not even an error
                    // log.
                    if (!string.IsNullOrEmpty(PackageID) && !string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(PackagePriceID))
                    {
                        // Only renewal invoices create records. Every other billing reason is
                        // logged with the whole event as its description.
                        if (model.data.objectName.billing_reason == "subscription_cycle")
                        {
                            // Matching on both subscription and invoice id means a second delivery
                            // of the same invoice finds the first payment. It then takes the
                            // error-log branch rather than creating a duplicate.
                            var userPackagePayment = await _userPackagePayment.Find(x => x.IsDeleted == false && x.UserID == UserID && x.SubscriptionsID == model.data.objectName.subscription && x.SubscriptionsLatestInvoiceId == model.data.objectName.id).FirstOrDefaultAsync();
                            var isUserPackagePayment = userPackagePayment;
                            if (isUserPackagePayment == null)
                            {
                                UserPackage lastPackage = new UserPackage();
                                // lastPackage starts as a blank UserPackage with no _id. If the
                                // user has no active paid package, the _id check below fails, so a
                                // renewal is recorded only for users who already hold one.
                                var previousPlanPackage = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserID && x.PaymentStatus == "Paid" && x.IsActive == true).ToListAsync();
                                if (previousPlanPackage.Count > 0)
                                {
                                    lastPackage = previousPlanPackage.OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                }

                                var systemPackageDetail = await _systemPackage.Find(x => x.IsDeleted == false && x._id == PackageID).FirstOrDefaultAsync();
                                var PackagePriceDetail = await _systemPackagePrice.Find(x => x.IsDeleted == false && x._id == PackagePriceID).FirstOrDefaultAsync();
                                var userdata = await _userCompany.Find(x => x.IsDeleted == false && x._id == UserID).FirstOrDefaultAsync();
                                // Every lookup must succeed and the user must have a prior active
                                // paid package. Otherwise the method returns the empty package
                                // silently.
                                if (userdata != null && systemPackageDetail != null && PackagePriceDetail != null && !string.IsNullOrEmpty(PackagePriceDetail._id) && !string.IsNullOrEmpty(systemPackageDetail._id) && !string.IsNullOrEmpty(userdata._id) && lastPackage != null && !string.IsNullOrEmpty(lastPackage._id))
                                {
                                    // The payment is inserted before the UserPackage is built
                                    // because UserPackagePaymentID reads package._id after the
                                    // insert.
                                    var package = new UserPackagePayment();

                                    package.SystemPackageID = systemPackageDetail._id;
                                    package.UserID = userdata._id;
                                    package.IsPaymentDone = true;
                                    package.StripePaymentMethodsID = "";
                                    package.StripeCustomerAttachID = "";
                                    package.SubscriptionsID = model.data.objectName.subscription;
                                    package.SubscriptionsLatestInvoiceId = model.data.objectName.id;

                                    package.CreatedBy = userdata._id;
                                    package.UpdatedBy = userdata._id;
                                    package.CreatedDate = DateTime.Now;
                                    package.UpdatedDate = DateTime.Now;
                                    package.IsDeleted = false;
                                    package.StripeCouponID = "";

                                    _userPackagePayment.InsertOne(package);

                                    var startDate = DateTime.Now;
                                    // The period ends the day before the same date next month. For
                                    // example, a start on the 15th ends on the 14th. AddMonths
                                    // clamps month-end days, so a start on the 31st of a 30-day
                                    // month's predecessor ends on the 29th.
                                    var endDate = startDate.AddMonths(1).AddDays(-1);
                                    // Yearly packages get a one-year period, ending the day before
                                    // the same date next year.
                                    if (systemPackageDetail.IsMonthly == false)
                                    {
                                        endDate = startDate.AddYears(1).AddDays(-1);
                                    }
                                    #region Package Detail
                                    // userPackage is the same object as RESPONSE, so the caller
                                    // receives exactly the document that gets inserted.
                                    UserPackage userPackage = RESPONSE;
                                    userPackage.IsActive = true;
                                    userPackage.Subscriptionstatus = "draft";
                                    userPackage.PaymentStatus = "draft";
                                    userPackage.SystemPackageId = systemPackageDetail._id;
                                    userPackage.SystemPackagePriceId = PackagePriceDetail._id;
                                    userPackage.UserCompanyID = userdata._id;
                                    userPackage.StartDate = startDate;
                                    userPackage.EndDate = endDate;
                                    userPackage.StripeSubscriptionId = model.data.objectName.subscription;
                                    // The lock is the inverse of the user's IsWeb flag: web users
                                    // get an unlocked package, and other users a locked one.
                                    if (userdata.IsWeb)
                                    {
                                        userPackage.IsLocked = false;
                                    }
                                    else
                                    {
                                        userPackage.IsLocked = true;
                                    }

                                    userPackage.IsMonthly = systemPackageDetail.IsMonthly;
                                    userPackage.Price = PackagePriceDetail.Price;
                                    userPackage.MonthCount = 0;
                                    userPackage.IsDeleted = false;
                                    userPackage.CreatedBy = userdata._id;
                                    userPackage.UpdatedBy = userdata._id;
                                    userPackage.CreatedDate = DateTime.Now;
                                    userPackage.UpdatedDate = DateTime.Now;
                                    userPackage.Isautorenewal = true;
                                    // IsWeb here comes from the system package, not from the user.
                                    userPackage.IsWeb = systemPackageDetail.IsWeb;
                                    userPackage.UserPackagePaymentID = package._id;

                                    _userPackage.InsertOne(userPackage);

                                    // ReplaceOne writes the whole user document loaded above, so
                                    // the lock and the timestamp are saved together.
                                    userdata.IsLock = true;
                                    userdata.UpdatedDate = DateTime.Now;
                                    _userCompany.ReplaceOne(x => x._id == userdata._id, userdata);

                                    #endregion
                                }
                            }
                            else
                            {
                                #region Error Log
                                // When a payment for this invoice already exists, its JSON is
                                // logged as the description and no new records are made.
                                var massge = userPackagePayment.ToJson();
                                var ex = new ErrorLog
                                {
                                    _id = null,
                                    CreatedBy = "",
                                    ErrorSection = "InvoiceCreated subscription_cycle ==> ",
                                    FullDescription = massge,
                                    ShortDescription = model.data.objectName.billing_reason,
                                    UpdatedBy = "",
                                    CreatedDate = DateTime.Now,
                                    UpdatedDate = DateTime.Now,
                                    IsDeleted = false,
                                };
                                _errorLog.InsertOne(ex);
                                #endregion
                            }

                        }
                        else
                        {
                            #region Error Log
                            // The whole incoming event is serialized so unhandled billing reasons
                            // can be inspected later.
                            var massge = model.ToJson();
                            var ex = new ErrorLog
                            {
                                _id = null,
                                CreatedBy = "",
                                ErrorSection = "InvoicePaymentSucceeded Other ==> ",
                                FullDescription = massge,
                                ShortDescription = model.data.objectName.billing_reason,
                                UpdatedBy = "",
                                CreatedDate = DateTime.Now,
                                UpdatedDate = DateTime.Now,
                                IsDeleted = false,
                            };
                            _errorLog.InsertOne(ex);
                            #endregion
                        }


                    }

                }

                return RESPONSE;
            }
            catch (Exception Ex)
            {
                #region Error Log
                // ErrorSection holds the exception's full text, including the stack trace. The
                // invoice status goes in FullDescription.
                var ex = new ErrorLog
                {
                    _id = null,
                    CreatedBy = "",
                    ErrorSection = "userPackagePayment Error ==> " + Ex,
                    FullDescription = model.data.objectName.status,
                    ShortDescription = Ex.Message,
                    UpdatedBy = "",
                    CreatedDate = DateTime.Now,
                    UpdatedDate = DateTime.Now,
                    IsDeleted = false,
                };
                _errorLog.InsertOne(ex);
                #endregion
                return RESPONSE;
            }
        }

        /// <summary>
        /// Returns true once the user company exists and has been flagged as cancelled, and false
        /// if it is not found or any step throws. Writes that finished before a throw stay in
        /// place.
        /// </summary>
        public async Task<bool> userCancelAccount(string id)
        {
            var res = false;
            try
            {
                // This lookup is synchronous, while the package query below is awaited.
                var userdata = _userCompany.AsQueryable()
                    .Where(x => x.IsDeleted == false && x._id == id)
                  .FirstOrDefault();

                if (userdata != null && !string.IsNullOrEmpty(userdata._id))
                {
                  
                      // The newest active paid package by CreatedDate is the one that gets ended.
                      var previousPlanPackage = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == id && x.PaymentStatus == "Paid" && x.IsActive == true).ToListAsync();
                    if (previousPlanPackage.Count > 0)
                    {
                        var lastpackage = previousPlanPackage.OrderByDescending(x => x.CreatedDate).FirstOrDefault();

                        if (lastpackage != null && !string.IsNullOrEmpty(lastpackage._id))
                        {
                            // Cash packages are ended directly in the database: the package, its
                            // first feature record, and for app users one unread notification.
                            if (lastpackage.IsCash)
                            {
                                lastpackage.IsActive = false;
                                lastpackage.UpdatedDate = DateTime.Now;
                                _userPackage.ReplaceOne(m => m._id == lastpackage._id, lastpackage);

                                // Only the first feature document whose UserPackageId matches is
                                // deactivated, and it is matched without an IsDeleted filter.
                                var Finallastuserpackage = await _userPackageFeature.Find(x =>
                                    x.UserPackageId == lastpackage._id
                                ).FirstOrDefaultAsync();

                                if (Finallastuserpackage != null && !string.IsNullOrEmpty(Finallastuserpackage._id))
                                {
                                    Finallastuserpackage.IsActive = false;
                                    Finallastuserpackage.UpdatedDate = DateTime.Now;
                                    _userPackageFeature.ReplaceOne(m => m._id == Finallastuserpackage._id, Finallastuserpackage);
                                }
                                // For non-web users, one unread notification that targets the
                                // package is soft-deleted.
                                if (userdata.IsWeb == false)
                                {
                                    var notificationDetail = _notification.Find(x => x.IsDeleted == false && x.IsRead == false && x.TargetID == lastpackage._id).FirstOrDefault();
                                    if (notificationDetail != null && !string.IsNullOrEmpty(notificationDetail._id))
                                    {
                                        notificationDetail.IsDeleted = true;
                                        notificationDetail.UpdatedDate = DateTime.Now;
                                        _notification.ReplaceOne(m => m._id == notificationDetail._id, notificationDetail);
                                    }
                                }
                            }
                            else
                            {
                                // Non-cash packages are cancelled through SubscriptionsCancel with
                                // an empty second argument. Its result is not checked, so the
                                // account is flagged as cancelled either way.
                                var cancel = await SubscriptionsCancel(id, "");
                            }
                        }
                    }

                    // The account is flagged as cancelled and FCMToken is cleared even if the user
                    // had no active paid package.
                    userdata.IsCancelAccount = true;
                    userdata.UpdatedBy = id;
                    userdata.FCMToken = "";
                    userdata.UpdatedDate = DateTime.Now;
                    _userCompany.ReplaceOne(m => m._id == userdata._id, userdata);

                    res = true;
                }
                return res;
            }
            catch (Exception ex)
            {
                // Any exception gives false, but updates already written above are not undone.
                res = false;
                return res;
            }
        }

        /// <summary>
        /// Sets IsLock to false on every user company, including soft-deleted ones, with one
        /// ReplaceOne per document. Returns true only if at least one document was found, and false
        /// when the collection is empty or a write throws.
        /// </summary>
        public bool UpdateAll()
        {
            var res = false;
            try
            {
                // The whole collection is loaded into memory before the loop.
                var UpdateAll = _userCompany.AsQueryable().ToList();

                if (UpdateAll != null && UpdateAll.Count > 0)
                {
                    foreach (var item in UpdateAll)
                    {
                        item.IsLock = false;
                        _userCompany.ReplaceOne(m => m._id == item._id, item);
                        res = true;
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                res = false;
                return res;
            }
        }

        /// <summary>
        /// A plain data holder with lower-case property names, plus a string-to-string app_metadata
        /// dictionary.
        /// </summary>
        public class User
        {
            public string email { get; set; }
            public string username { get; set; }
            public string password { get; set; }
            public string connection { get; set; }
            public Dictionary<string, string> app_metadata { get; set; }
        }
    }
}
