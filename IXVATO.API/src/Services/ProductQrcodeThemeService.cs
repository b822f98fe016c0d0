/*
 * Reads and writes QR-code display themes for products in a MongoDB collection.
 * CreateOrUpdateProductQrcodeTheme inserts or updates depending on whether the request carries an
 * _id. The two getters look up live themes by id or by article product id and return an empty
 * theme rather than null. None of the methods catch exceptions, so database errors reach the
 * caller.
 */
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Linq;
using MongoDB.Driver;

namespace IXVATO.API.Services
{
    public class ProductQrcodeThemeService
    {
        private readonly MongoDB.Driver.IMongoCollection<ProductQrcodeTheme> _productQrcodeTheme;

        public ProductQrcodeThemeService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoDB.Driver.MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
             _productQrcodeTheme = database.GetCollection<ProductQrcodeTheme>(settings.ProductQrcodeThemeCollectionName);
        }
        /// <summary>
        /// A null or empty _id means insert. Any other _id means updating an existing document, and
        /// false comes back only when that id is not found.
        /// </summary>
        public bool CreateOrUpdateProductQrcodeTheme(ProductQrcodeTheme request)
        {
            bool retval = false;
            if (!string.IsNullOrEmpty(request._id))
            {
                // This lookup has no IsDeleted filter, so a soft-deleted theme can still be
                // updated.
                var oldProductQrcodeTheme = _productQrcodeTheme.AsQueryable().Where(x => x._id == request._id).FirstOrDefault();
                
                if (oldProductQrcodeTheme != null)
                {
                    // Only the styling fields, UpdatedDate and UpdatedBy are copied.
                    // ArticleProductId, IsDeleted and the creation fields keep their stored
                    // values, and UpdatedDate comes from the request, not the clock.
                    oldProductQrcodeTheme.DefaultThemeId = request.DefaultThemeId;
                    oldProductQrcodeTheme.IsBackgroundUrl = request.IsBackgroundUrl;
                    oldProductQrcodeTheme.Color1 = request.Color1;
                    oldProductQrcodeTheme.Color2 = request.Color2;
                    oldProductQrcodeTheme.Color3 = request.Color3;
                    oldProductQrcodeTheme.IsBackgroundUrl = request.IsBackgroundUrl;
                    oldProductQrcodeTheme.TitleFontSize = request.TitleFontSize;
                    oldProductQrcodeTheme.DescriptionFontSize = request.DescriptionFontSize;
                    oldProductQrcodeTheme.DropDownDetailDisciptionFontSize= request.DropDownDetailDisciptionFontSize;
                    oldProductQrcodeTheme.UpdatedDate = request.UpdatedDate;
                    oldProductQrcodeTheme.Sliderimground = request.Sliderimground;
                    oldProductQrcodeTheme.UpdatedBy = request.UpdatedBy;
                    oldProductQrcodeTheme.logoshadow = request.logoshadow;
                    
                    _productQrcodeTheme.ReplaceOne(m => m._id == oldProductQrcodeTheme._id, oldProductQrcodeTheme);
                    retval = true;

                }
                else
                {
                    retval = false;   
                }
            }
            else
            {
               
                // The request is stored exactly as given; no timestamps or IsDeleted are set here.
                _productQrcodeTheme.InsertOne(request);
                retval = true;
            }
            
            return retval;
        }


        public ProductQrcodeTheme GetProductQrcodeThemeById(string _id)
        {
            ProductQrcodeTheme retval = new ProductQrcodeTheme();
            // A missing or soft-deleted id yields a new empty theme, so callers test its fields
            // rather than null.
            var result = _productQrcodeTheme.AsQueryable().Where(x => x._id == _id && x.IsDeleted == false).FirstOrDefault();
            if (result != null)
            {
                retval = result;
            }
            
            return retval;
        }

        public ProductQrcodeTheme GetProductQrcodeThemeByArticleProductId(string ArticleProductId)
        {
            ProductQrcodeTheme retval = new ProductQrcodeTheme();
            // If several live themes share an ArticleProductId, the first one the query returns is
            // used.
            var result = _productQrcodeTheme.AsQueryable().Where(x => x.ArticleProductId == ArticleProductId && x.IsDeleted == false).FirstOrDefault();
            if (result != null)
            {
                retval = result;
            }
            return retval;
        }
    }
}
