/*
 * Binds four MongoDB collections (categories, generic listings, user companies and vendors) from
 * one database named in the settings, plus an AutoMapper instance. All are held in read-only
 * fields and set once in the constructor.
 */
using AutoMapper;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Security.Policy;
using static iTextSharp.text.pdf.AcroFields;

namespace IXVATO.API.Services
{
    public class QrCodeService
    {
        private readonly IMongoCollection<Category> _category;
        private readonly IMongoCollection<GenericListing> _genericListing;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<Vendor> _vendor;
        private readonly IMapper _mapper;

        /// <summary>
        /// Each instance creates its own MongoClient. Every collection name comes from the settings
        /// object, so a missing name there fails here at construction.
        /// </summary>
        public QrCodeService(ISTTDetailDatabaseSettings settings, IMapper mapper)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _category = database.GetCollection<Category>(settings.CategoryCollectionName);
            _genericListing = database.GetCollection<GenericListing>(settings.GenericListingCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _vendor = database.GetCollection<Vendor>(settings.VendorCollectionName);
            _mapper = mapper;
        }
    }
}
