using MongoDB.Driver;
using IXVATO.API.Entities;
using System;

namespace IXVATO.API.Services
{
    public partial class QrCodeResourceService: IQrCodeResourceService
    {
        /// <summary>
        /// Removes the "IsDeleted" field from all QR code resource documents in the data base.
        /// </summary>
        /// <returns>A success message, or the error message if the update failed.</returns>
        public string RemoveQrCodeResourceTableFieldFromDateBase()
        {
            // Stays empty when the counts differ, so callers get neither the success text nor an
            // error message.
            string result = "";
            try
            {
                // An empty filter matches every document.
                var filter = Builders<QrCodeResource>.Filter.Empty;
                var update = Builders<QrCodeResource>.Update.Unset(u => u.IsDeleted);
                var updateResult = _qrCodeResource.UpdateMany(filter, update);

                // Documents that already lack the field are matched but not modified, so running
                // this a second time leaves the result empty.
                if (updateResult != null && updateResult.MatchedCount == updateResult.ModifiedCount)
                {                    
                    result = "Successfully remove field.";
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }
        private static Random random = new Random();
    }
}
