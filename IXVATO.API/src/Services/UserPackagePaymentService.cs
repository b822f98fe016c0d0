/*
 * Stores and changes user package payment records and their linked system packages in MongoDB, and
 * retires prices and deletes products through the Stripe API. The constructor opens both
 * collections from the one database named in the settings. The Stripe methods read the secret key
 * from the "Stripe" configuration section before each call. Lookups and deletions treat IsDeleted
 * as a soft-delete flag, while the two bulk methods rewrite every payment document. Each public
 * method apart from the constructor catches all exceptions and returns a default value instead of
 * throwing.
 */
using Microsoft.Extensions.Configuration;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using Stripe;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXVATO.API.Services
{
    public class UserPackagePaymentService
    {
        private readonly IMongoCollection<UserPackagePayment> _userPackagePayment;
        private readonly IConfiguration Configuration;
        private readonly IMongoCollection<SystemPackage> _systemPackage;

        public UserPackagePaymentService(ISTTDetailDatabaseSettings settings, IConfiguration configuration)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);

            _systemPackage = database.GetCollection<SystemPackage>(settings.SystemPackageCollectionName);

            _userPackagePayment = database.GetCollection<UserPackagePayment>(settings.UserPackagePaymentCollectionName);
            Configuration = configuration;
        }



        /// <summary>
        /// Matches only a payment that is neither soft-deleted nor already paid. If there is no
        /// match, or the query fails, it returns a new empty UserPackagePayment rather than null,
        /// so callers must check its fields.
        /// </summary>
        public UserPackagePayment GetByID(string id)
        {
            UserPackagePayment result = new UserPackagePayment();
            try
            {
                var data = _userPackagePayment.Find(x => x._id == id && x.IsDeleted == false && x.IsPaymentDone == false).FirstOrDefault();
                if (data != null)
                {
                    result = data;
                }
            }
            catch (Exception ex)
            {
                result = new UserPackagePayment();
            }
            return result;
        }

        /// <summary>
        /// Deactivates a Stripe price by setting Active to false and also assigns the given ID as
        /// its lookup key. It returns an empty string whether the update succeeds or throws.
        /// </summary>
        public async Task<String> DeleteStripePackagePrice(string priceID)
        {
            try
            {
                var Publishablekey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                var Secretkey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                // The key is set on the static StripeConfiguration, so it applies to every later
                // Stripe call in the process.
                StripeConfiguration.ApiKey = Secretkey;

                var options = new PriceUpdateOptions
                {
                    LookupKey = priceID,
                    Active = false,
                };

                var service = new PriceService();
                var updatedPrice = await service.UpdateAsync(priceID, options);

            }
            catch (Exception ex)
            {
                return "";
            }
            return "";

        }
        /// <summary>
        /// Deletes a Stripe product and returns the deleted product's ID. A null or empty ID, or
        /// any Stripe error, yields an empty string instead.
        /// </summary>
        public String DeleteStripePackage(string PackageID)
        {
            if (string.IsNullOrEmpty(PackageID))
            {
                return "";
            }
            var Publishablekey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
            var Secretkey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
            try
            {
                StripeConfiguration.ApiKey = Secretkey;

                var service = new ProductService();
                Stripe.Product deleted = service.Delete(PackageID);


                return deleted.Id;

            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Soft-deletes the payment, then the system package it references through SystemPackageID,
        /// stamping both with the caller's company ID and local time. It returns true once the
        /// payment is found and replaced, whether or not a live package exists. It returns false if
        /// the payment is missing or already deleted, or on error. An error after the first
        /// ReplaceOne also returns false, even though the payment is already marked deleted.
        /// </summary>
        public async Task<Boolean> DeleteUserPackagePaymentById(string userPackagePaymentID, string userCompanyID)
        {
            bool result = false;
            try
            {
                var objDetail = _userPackagePayment.Find(x => x.IsDeleted == false && x._id == userPackagePaymentID).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = System.DateTime.Now;
                    objDetail.IsDeleted = true;
                    _userPackagePayment.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    var objPackage = _systemPackage.Find(x => x._id == objDetail.SystemPackageID && x.IsDeleted == false).FirstOrDefault();
                    if (objPackage != null)
                    {
                        objPackage.UpdatedBy = userCompanyID;
                        objPackage.UpdatedDate = System.DateTime.Now;
                        objPackage.IsDeleted = true;
                        _systemPackage.ReplaceOne(x => x._id == objPackage._id, objPackage);
                        result = true;
                    };
                    result = true;
                }

            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Loads every payment document, including soft-deleted ones, and writes each back with
        /// StripeCouponID blanked, one ReplaceOne per document. It returns true if at least one
        /// document was written, and false for an empty collection or on error. A failure partway
        /// leaves the earlier documents already changed.
        /// </summary>
        public Boolean UpdateAllUserPackagePaymentIsCash()
        {
            bool result = false;
            try
            {
                List<UserPackagePayment> list = _userPackagePayment.AsQueryable().ToList();
                if (list != null && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        item.StripeCouponID = "";
                        _userPackagePayment.ReplaceOne(m => m._id == item._id, item);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Removes the IsDeleted field from every document using an empty filter. The success
        /// message is set only when the matched and modified counts are equal, for example 10 and
        /// 10, or 0 and 0 for an empty collection. A document that already lacks the field matches
        /// but is not modified, which leaves the message empty. On an exception, the exception's
        /// message is returned.
        /// </summary>
        public string RemoveUserPackagePaymentTableFieldFromDateBase()
        {
            string message = "";
            try
            {
                var filter = MongoDB.Driver.Builders<UserPackagePayment>.Filter.Empty;
                var update = Builders<UserPackagePayment>.Update.Unset(u => u.IsDeleted);
                var updateResult = _userPackagePayment.UpdateMany(filter, update);
                if (updateResult != null)
                {
                    if (updateResult.MatchedCount == updateResult.ModifiedCount)
                    {
                        message = "Successfully remove field.";
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return message;
        }

    }
}
