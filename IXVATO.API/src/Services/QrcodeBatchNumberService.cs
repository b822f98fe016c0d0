/*
 * Keeps QR-code batch number records per product in MongoDB. CreateBatchnumber stamps and inserts
 * a record. GetallQrcodeBatchnumber returns the distinct batch numbers of a product's live
 * records. RemoveQrcodeBatchNumberTableFieldFromDateBase strips the IsDeleted field from every
 * document in the collection.
 */
using AutoMapper;
using MongoDB.Driver;
using MongoDB.Bson.Serialization;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public class QrcodeBatchNumberService
    {
        private readonly MongoDB.Driver.IMongoCollection<QrcodeBatchNumber> _qrcodeBatchNumber;

        public QrcodeBatchNumberService(ISTTDetailDatabaseSettings settings, IMapper mapper)
        {
            var client = new MongoDB.Driver.MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);

            _qrcodeBatchNumber = database.GetCollection<QrcodeBatchNumber>(settings.QrcodeBatchNumber);
        }

        /// <summary>
        /// The caller's object is stamped, inserted and returned as the same instance. On failure
        /// an empty record is returned instead.
        /// </summary>
        public QrcodeBatchNumber CreateBatchnumber(QrcodeBatchNumber objQrcodeBatchNumber)
        {
            QrcodeBatchNumber retval = new QrcodeBatchNumber();
            try
            {
                objQrcodeBatchNumber.CreatedDate = DateTime.Now;
                objQrcodeBatchNumber.UpdatedDate = DateTime.Now;
                objQrcodeBatchNumber.IsDeleted = false;
                _qrcodeBatchNumber.InsertOne(objQrcodeBatchNumber);
                retval = objQrcodeBatchNumber;
            }
            catch (Exception)
            {
                retval = new QrcodeBatchNumber();
            }
            return retval;
        }

        public List<QrcodeBatchNumberModel> GetallQrcodeBatchnumber(string ProductID)
        {
            List<QrcodeBatchNumberModel> retval = new List<QrcodeBatchNumberModel>();
            // Matching records are loaded and sorted by CreatedBy in memory, then reduced to
            // distinct BatchNumber strings.
            var Qrbatchnumber = _qrcodeBatchNumber.AsQueryable().Where(c => c.IsDeleted == false && c.ProductID == ProductID).ToList().OrderBy(x=>x.CreatedBy).Select(m=>m.BatchNumber).Distinct().ToList();
            if (Qrbatchnumber != null && Qrbatchnumber.Count > 0)
            {
                // Each batch number string fills both _id and BatchNumber. Records with batches
                // "B7", "B7" and "C2" give two models: ("B7", "B7") and ("C2", "C2").
                retval = Qrbatchnumber.Select(c => new QrcodeBatchNumberModel() { _id = c, BatchNumber = c }).ToList();
            }
            return retval;
        }

        public string RemoveQrcodeBatchNumberTableFieldFromDateBase()
        {
            string retvalue = "";

            try
            {
                // The call to filter the documents
                var myfilter = Builders<QrcodeBatchNumber>.Filter.Empty;

                // The empty filter together with Unset removes the IsDeleted field from every
                // document in the collection.
                var myupdate = Builders<QrcodeBatchNumber>.Update.Unset(u => u.IsDeleted);

                var result = _qrcodeBatchNumber.UpdateMany(myfilter, myupdate);

                // A document that already lacks the field is matched but not modified. With 10
                // matched and 7 modified, the method returns an empty string instead of the
                // success text.
                if (result != null && result.MatchedCount == result.ModifiedCount)
                {
                    retvalue = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                // Errors come back as the exception message text rather than being thrown.
                retvalue = ex.Message;
            }
            return retvalue;
        }
    }
}
