/*
 * Keeps theme records in a MongoDB collection that the constructor opens from the database
 * settings. CreateOrUpdateDefaultTheme inserts the request as given when it has no _id. Otherwise
 * it copies a fixed set of style fields onto the stored record and replaces the whole document.
 * The two readers skip records flagged deleted. No method here catches exceptions, so driver
 * errors reach the caller.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace IXVATO.API.Services
{
    public class DefaultThemeService
    {

        private readonly IMongoCollection<DefaultTheme> _defaultTheme;

        public DefaultThemeService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _defaultTheme = database.GetCollection<DefaultTheme>(settings.DefaultThemeCollectionName);
        }

        /// <summary>
        /// Returns false when an _id is supplied but no stored theme has it; such a request is not
        /// inserted.
        /// </summary>
        public bool CreateOrUpdateDefaultTheme(DefaultTheme request)
        {
            bool results = false;
            if (!string.IsNullOrEmpty(request._id))
            {
                // This lookup ignores IsDeleted, so a deleted theme can still be updated.
                DefaultTheme old_defaultTheme = _defaultTheme.AsQueryable().Where(x => x._id == request._id).FirstOrDefault();
                if (old_defaultTheme != null && !string.IsNullOrEmpty(old_defaultTheme._id))
                {
                    // Only the fields assigned here come from the request; the rest keep their
                    // stored values. UpdatedDate and UpdatedBy are taken from the request, not
                    // from the server clock.
                    old_defaultTheme.ThemeName = request.ThemeName;
                    old_defaultTheme.Color1 = request.Color1;
                    old_defaultTheme.Color2 = request.Color2;
                    old_defaultTheme.Color3 = request.Color3;
                    old_defaultTheme.IsBackgroundUrl = request.IsBackgroundUrl;
                    old_defaultTheme.TitleFontSize = request.TitleFontSize;
                    old_defaultTheme.DescriptionFontSize = request.DescriptionFontSize;
                    old_defaultTheme.DropDownDetailDisciptionFontSize = request.DropDownDetailDisciptionFontSize;
                    old_defaultTheme.UpdatedDate = request.UpdatedDate;
                    old_defaultTheme.Sliderimground = request.Sliderimground;
                    old_defaultTheme.UpdatedBy = request.UpdatedBy;
                    old_defaultTheme.logoshadow = request.logoshadow;
                    _defaultTheme.ReplaceOne(m => m._id == old_defaultTheme._id, old_defaultTheme);
                    results = true;
                }
                else
                {
                    results = false;
                }
            }
            else
            {
                // Inserted unchanged, including whatever IsDeleted the caller set; the readers
                // skip it when that flag is true.
                _defaultTheme.InsertOne(request);
                results = true;
            }
            return results;
        }

        /// <summary>
        /// Returns null when the id is unknown or the theme is deleted; the empty object created
        /// first is always overwritten.
        /// </summary>
        public DefaultTheme GetDefaultQrcodeTheme(string _id)
        {
            DefaultTheme results = new DefaultTheme();
            results = _defaultTheme.AsQueryable().Where(x => x._id == _id && x.IsDeleted == false).FirstOrDefault();
            return results;
        }

        /// <summary>
        /// Returns every theme not flagged deleted, in the server's order.
        /// </summary>
        public List<DefaultTheme> GetAllDefaultQrcodeTheme()
        {
            List<DefaultTheme> results = new List<DefaultTheme>();
            results = _defaultTheme.AsQueryable().Where(x => x.IsDeleted == false).ToList();
            return results;
        }

    }
}
