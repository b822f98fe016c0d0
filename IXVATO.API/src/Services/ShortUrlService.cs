/*
 * Creates, resolves and bulk-regenerates short codes for long URLs stored in MongoDB.
 * Createshorturl draws a random code of alternating letters and digits from configured character
 * sets and rejects it if any stored entry already uses it. Otherwise it inserts the caller's
 * ShortUrl stamped with that code. Getshorturl looks up an active entry by its code.
 * databaseupdate walks every active QR code resource, derives a front-end long URL from its target
 * type, creates a code through Createshorturl and saves the code back onto the resource.
 */
using AutoMapper;
using MongoDB.Driver;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.Ocsp;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using Microsoft.Extensions.Configuration;
using System.Runtime.Intrinsics.Arm;
using Microsoft.AspNetCore.Routing;
using System.Text;
using SkiaSharp;
namespace IXVATO.API.Services
{
    public class ShortUrlService
    {
        private readonly IMongoCollection<ShortUrl> _shorturl;
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
        /// <summary>
        /// Supplies the "ShortUrl" and "ForntUrl" sections read by the methods below.
        /// </summary>
        private readonly IConfiguration Configuration;


        public ShortUrlService(ISTTDetailDatabaseSettings settings, IConfiguration _configuration)
        {
            var client = new MongoClient(settings.ConnectionString);  
            var database = client.GetDatabase(settings.DatabaseName);
            _shorturl = database.GetCollection<ShortUrl>(settings.ShortUrlCollectionName);
            _qrCodeResource = database.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            this.Configuration = _configuration;         


        }
        /// <summary>
        /// Builds the code from the "ShortUrl" section. Even positions draw from letters and odd
        /// positions from digits, so length 5 gives letter, digit, letter, digit, letter. With, for
        /// example, 26 letters, 10 digits and length 6, there are 26^3 × 10^3 = 17,576,000 possible
        /// codes.
        /// </summary>
        public ShortUrl Createshorturl(ShortUrl request,String Userid)
        {
            string letters = Configuration.GetSection("ShortUrl").GetSection("letters").Value;
            string digits = Configuration.GetSection("ShortUrl").GetSection("digits").Value;
            // Convert.ToInt32 turns a missing (null) value into 0, which gives an empty code.
            // Non-numeric text throws FormatException.
            Int32 length = Convert.ToInt32(Configuration.GetSection("ShortUrl").GetSection("length").Value);
            var codeBuilder = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                if (i % 2 == 0) // Alternate between letters and digits
                {
                 
                    codeBuilder.Append(letters[random.Next(letters.Length)]);
                }
                else
                {
                    codeBuilder.Append(digits[random.Next(digits.Length)]);
                }
            }
          
               // The uniqueness check has no IsDeleted filter, so a code held by a deleted entry
               // also counts as taken.
               var _shorturlsRespo=  _shorturl.Find(x=>x.Shortguid== codeBuilder.ToString()).FirstOrDefault();
            if (_shorturlsRespo != null)
            {
                // A collision throws instead of drawing a new code, and nothing is inserted.
                throw new Exception("Short Url Allready Created");
            }
            else
            {
                // The caller's own object is stamped and inserted, so the returned value is the
                // same instance as request, with creator and updater both set to Userid.
                request.CreatedDate = DateTime.Now;
                request.UpdatedDate = DateTime.Now;
                request.CreatedBy = Userid;
                request.UpdatedBy = Userid;
                request.Shortguid = codeBuilder.ToString();
                request.IsDeleted = false;
                _shorturl.InsertOne(request);
            }
          
            return request;
        }

        /// <summary>
        /// Returns null when no active entry has this code; deleted entries are never resolved.
        /// </summary>
        public async Task<ShortUrl> Getshorturl(String shortguid)
        {
         
            
                 var _shorturlsRespo = await _shorturl.Find(sl =>sl.Shortguid== shortguid && sl.IsDeleted==false).FirstOrDefaultAsync();
                            

            return _shorturlsRespo;
        }
        /// <summary>
        /// Resources are processed one by one and each is saved separately. An exception, such as a
        /// code collision in Createshorturl, stops the loop with earlier resources already updated
        /// and later ones untouched.
        /// </summary>
        public async Task<bool> databaseupdate()
        {
            List<QrCodeResource> _qrCodeResources1 = await _qrCodeResource.Find(x => x.IsDeleted==false).ToListAsync();
            var _qrCodeResources = _qrCodeResources1;
            if (_qrCodeResources != null && _qrCodeResources.Count > 0)
            {
                foreach (var items in _qrCodeResources)
                {
                    string QrurlString = "";
                    // Both base values are reread on every iteration. DomainName is stored on each
                    // ShortUrl, while IXVATOUrl prefixes LongUrl.
                    string DomainName = Configuration.GetSection("ForntUrl").GetSection("DomainName").Value;
                    string strUIURl = Configuration.GetSection("ForntUrl").GetSection("IXVATOUrl").Value;
                    // Resources with a null or empty TargetType are skipped entirely: no short URL
                    // and no save.
                    if (!string.IsNullOrEmpty(items.TargetType))
                    {
                        ShortUrl request = new ShortUrl();
                        request.MapId = items.TargetID;
                        request.DomainName = DomainName;
                        // Target types are compared case-insensitively. Example: "ArticleQrCode"
                        // with TargetID "abc" gives UrlParameters
                        // "productdetails?mapId=abc&render=details&maptarget=article", and LongUrl
                        // is IXVATOUrl followed by that same text.
                        if (items.TargetType.ToLower() == "articleqrcode")
                        {
                            request.Render = "details";
                            request.Maptarget = "article";
                            request.UrlParameters = "productdetails?mapId=" + items.TargetID + "&render=" + request.Render + "&maptarget=" + request.Maptarget;
                            QrurlString = strUIURl;
                            request.LongUrl = strUIURl + "productdetails?mapId=" + items.TargetID + "&render=" + request.Render + "&maptarget=" + request.Maptarget;
                        }
                        else if (items.TargetType.ToLower() == "articleqrcodeattributes")
                        {
                            // The attribute variants differ from their base types only by render
                            // "Combination" instead of "details".
                            request.Render = "Combination";
                            request.Maptarget = "article";
                            request.UrlParameters = "productdetails?mapId=" + items.TargetID + "&render=" + request.Render + "&maptarget=" + request.Maptarget;
                            QrurlString = strUIURl;
                            request.LongUrl = strUIURl + "productdetails?mapId=" + items.TargetID + "&render=" + request.Render + "&maptarget=" + request.Maptarget;
                        }

                        else if (items.TargetType.ToLower() == "productqrcode")
                        {
                            request.Render = "details";
                            request.Maptarget = "product";
                            // A product's code maps to the code's own _id, as at its creation.
                            request.MapId = items._id;
                            request.UrlParameters = "productdetails?mapId=" + items._id + "&render=" + request.Render + "&maptarget=" + request.Maptarget;

                            QrurlString = strUIURl;
                            request.LongUrl = strUIURl + "productdetails?mapId=" + items._id + "&render=" + request.Render + "&maptarget=" + request.Maptarget;
                        }

                        else if (items.TargetType.ToLower() == "productqrcodeattributes")
                        {
                            request.Render = "Combination";
                            request.Maptarget = "product";
                            request.MapId = items._id;
                            request.UrlParameters = "productdetails?mapId=" + items._id + "&render=" + request.Render + "&maptarget=" + request.Maptarget;
                            request.LongUrl = strUIURl + "productdetails?mapId=" + items._id + "&render=" + request.Render + "&maptarget=" + request.Maptarget;

                            QrurlString = strUIURl;
                        }



                        else if (items.TargetType.ToLower() == "personalqrcode")
                        {

                            // Category-static personal codes get no URL fields here and are
                            // skipped below.
                            if (!items.IsCategoryStatic)
                            {
                                request.Render = "details";
                                request.Maptarget = "personal";
                                request.LongUrl = strUIURl + "PersonalQrCodedetails?mapId=" + items.TargetID + "&render=details&maptarget=personal";
                                request.UrlParameters = "PersonalQrCodedetails?mapId=" + items.TargetID + "&render=details&maptarget=personal";
                                QrurlString = strUIURl;
                            }


                        }
                        // A TargetType matching none of the branches still yields a request with
                        // MapId and DomainName but no LongUrl, Render or parameters, and a code is
                        // created for it unless the resource is static.
                        if (!items.IsCategoryStatic)
                        {
                            var _shorturlresponse = Createshorturl(request, items.CreatedBy);
                            if (_shorturlresponse != null && !items.IsCategoryStatic)
                            {
                                items.CodeString = _shorturlresponse.Shortguid;
                            }
                        }

                        // Runs even for static resources, replacing the whole stored document with
                        // the loaded copy, changed or not.
                        _qrCodeResource.ReplaceOne(x => x._id == items._id, items);
                        
                        
                    }

                }
            }
            // Returns true whenever the loop finishes, including when no active resources exist.
            // Failures surface as exceptions, never as false.
            return true;
        }
        /// <summary>
        /// One shared Random for the process; Random.Shared is safe under concurrent calls.
        /// </summary>
        private static Random random = Random.Shared;
    }
}
