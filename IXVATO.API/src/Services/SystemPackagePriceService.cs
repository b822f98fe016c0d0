/*
 * Stores and maintains package price records in a MongoDB collection, using an IsDeleted flag for
 * soft deletion. The constructor resolves the collection once, and every read, update and delete
 * then ignores records whose IsDeleted is true. Each method catches any exception and returns a
 * blank object, an empty list or false instead of throwing. Create stamps both timestamps, update
 * keeps the stored creator and creation date, and delete only flips the flag and stamps
 * UpdatedDate.
 */
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public class SystemPackagePriceService
    {
        /// <summary>
        /// Shared by every method; set once in the constructor and never reassigned.
        /// </summary>
        private readonly IMongoCollection<SystemPackagePrice> _systemPackagePrice;

        /// <summary>
        /// Builds its own MongoClient from the connection string and resolves the collection named
        /// in settings.
        /// </summary>
        public SystemPackagePriceService(ISTTDetailDatabaseSettings settings, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _systemPackagePrice = database.GetCollection<SystemPackagePrice>(settings.SystemPackagePriceCollectionName);
        }

        public List<SystemPackagePrice> GetAllSystemPackagePriceBySystemPackageId(string systemPackageId)
        {
            List<SystemPackagePrice> result = new List<SystemPackagePrice>();
            try
            {
                // Matches only live records of the given package.
                var filter = Builders<SystemPackagePrice>.Filter.Where(x => x.IsDeleted == false && x.SystemPackageID == systemPackageId);

                // Sorting runs in memory after every match is loaded, oldest CreatedDate first.
                result = _systemPackagePrice.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                result = new List<SystemPackagePrice>();
            }
            return result;

        }
        public SystemPackagePrice GetSystemPackagePriceByID(string id)
        {
            SystemPackagePrice result = new SystemPackagePrice();
            try
            {
                // Gives null when no live record matches, but a blank new instance if the query
                // throws.
                result = _systemPackagePrice.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                result = new SystemPackagePrice();
            }
            return result;
        }

        public SystemPackagePrice CreateSystemPackagePrice(SystemPackagePriceDto objSystemPackagePrice)
        {
            SystemPackagePrice result = new SystemPackagePrice();
            try
            {
                // The caller's _id is not copied, so the inserted record's identity does not come
                // from the DTO.
                result.SystemPackageID = objSystemPackagePrice.SystemPackageID;
                result.PriceID = objSystemPackagePrice.PriceID;
                result.Price = objSystemPackagePrice.Price;
                result.CurrencyID = objSystemPackagePrice.CurrencyID;
                result.CurrencyName = objSystemPackagePrice.CurrencyName;
                result.IsDeleted = false;
                result.CreatedBy = objSystemPackagePrice.CreatedBy;
                result.UpdatedBy = objSystemPackagePrice.UpdatedBy;
                // Local time, read in two separate calls, so the two stamps can differ slightly.
                result.CreatedDate = DateTime.Now;
                result.UpdatedDate = DateTime.Now;
                _systemPackagePrice.InsertOne(result);
            }
            catch (Exception ex)
            {
                result = new SystemPackagePrice();
            }
            return result;
        }

        public SystemPackagePrice UpdateSystemPackagePrice(SystemPackagePrice objSystemPackagePrice)
        {
            SystemPackagePrice result = new SystemPackagePrice();
            try
            {
                // A missing or soft-deleted id leaves result as a blank new instance, not null.
                var data = _systemPackagePrice.Find(m => m.IsDeleted == false && m._id == objSystemPackagePrice._id).FirstOrDefault();
                if (data != null)
                {
                    objSystemPackagePrice.UpdatedDate = DateTime.Now;
                    // ReplaceOne swaps the whole document, so the stored creator and creation date
                    // are copied back in and the caller's values for them are dropped. IsDeleted
                    // is forced back to false.
                    objSystemPackagePrice.CreatedBy = data.CreatedBy;
                    objSystemPackagePrice.CreatedDate = data.CreatedDate;
                    objSystemPackagePrice.IsDeleted = false;
                    // This filter has no IsDeleted check; the lookup above already confirmed the
                    // record is live.
                    _systemPackagePrice.ReplaceOne(m => m._id == objSystemPackagePrice._id, objSystemPackagePrice);
                    result = objSystemPackagePrice;
                }
            }
            catch (Exception ex)
            {
                result = new SystemPackagePrice();
            }
            return result;
        }

        public bool DeleteSystemPackagePrice(string id)
        {
            bool result = false;
            try
            {
                // Returns false for an unknown id or one already deleted.
                var systemDetail = _systemPackagePrice.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (systemDetail != null)
                {
                    systemDetail.IsDeleted = true;
                    systemDetail.UpdatedDate = DateTime.Now;
                    // The document stays in the collection; only the flag hides it from the reads
                    // above.
                    _systemPackagePrice.ReplaceOne(m => m._id == systemDetail._id, systemDetail);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }
    }
}
