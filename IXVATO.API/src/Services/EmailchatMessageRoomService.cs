/*
 * Holds handles to three MongoDB collections, for email chat messages, message rooms and user
 * companies. All three are opened from one database through a single client that the constructor
 * builds from the injected settings.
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
using System.Net.Http;
using Newtonsoft.Json;
using MongoDB.Driver.Core.Events;

namespace IXVATO.API.Services
{
    public class EmailchatMessageRoomService
    {

        #region Global Declaration

        /// <summary>
        /// Each collection name is read from its own entry in the database settings.
        /// </summary>
        private readonly IMongoCollection<Emailchatmessage> _emailchatmessage;
        private readonly IMongoCollection<EmailchatMessageRoom> _emailchatMessageRoom;
        private readonly IMongoCollection<UserCompany> _userCompany;
        #endregion

        #region Constructor
        /// <summary>
        /// A new MongoClient is created for each instance of the service.
        /// </summary>
        public EmailchatMessageRoomService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _emailchatmessage = database.GetCollection<Emailchatmessage>(settings.EmailchatmessageCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _emailchatMessageRoom = database.GetCollection<EmailchatMessageRoom>(settings.EmailchatMessageRoomCollectionName);
        }
        #endregion
    }
}
