/*
 * Builds a MongoDB client from the supplied settings and keeps handles to two collections in one
 * database, chat message rooms and user-company records.
 */
using Auth0.ManagementApi.Models;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class ChatMessageRoomService
    {
        private readonly IMongoCollection<ChatMessageRoom> _chatMessageRoom;
        private readonly IMongoCollection<UserCompany> _userCompany;

        /// <summary>
        /// Each instance creates its own MongoClient from the settings, so a connection string that
        /// cannot be parsed makes construction throw.
        /// </summary>
        public ChatMessageRoomService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);

            // Both collections come from the same database named by DatabaseName.
            _chatMessageRoom = database.GetCollection<ChatMessageRoom>(settings.ChatMessageRoomCollectionName);
            _userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
        }
    }
}
