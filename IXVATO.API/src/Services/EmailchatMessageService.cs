/*
 * Stores and reads email-style chat in MongoDB between end users and the company that owns an
 * article, product or QR resource. An end user's first message to a target creates a room keyed by
 * a new GUID RoomID and counts one chat user against the owner's active package. Later messages
 * from the same sender to the same target reuse that room, and company replies are added to an
 * existing room by RoomID. The list, dropdown, history and export methods read rooms by the owning
 * company and messages by RoomID, while the delete methods only set IsDeleted flags. All methods
 * other than the constructor and UserAllEmailMessageDelete catch every exception and return an
 * empty result or false.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace IXVATO.API.Services
{
    /// <summary>
    /// Holds one collection handle per entity and no other state, so each call works on the current
    /// database contents.
    /// </summary>
    public class EmailchatMessageService
    {
        /// <summary>
        /// Message documents, each tied to its room only through the RoomID string, not through the
        /// room's _id.
        /// </summary>
        private readonly IMongoCollection<Emailchatmessage> _emailchatmessage;
        /// <summary>
        /// Room documents, looked up and reused per sender email and target while they are not
        /// soft-deleted.
        /// </summary>
        private readonly IMongoCollection<EmailchatMessageRoom> _emailchatMessageRoom;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<ArticleProduct> _articleProduct;
        private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
        /// <summary>
        /// Package records: NoOfChatUserCountUsed is raised when a room is created, and
        /// NoOfChatUser caps how many rooms the company list shows.
        /// </summary>
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        private readonly IMongoCollection<FileUpload> _fileUpload;
        public EmailchatMessageService(ISTTDetailDatabaseSettings settings)
        {
            // Each instance of this service builds its own MongoClient from the settings, and
            // every collection name comes from that same settings object.
            var clientt = new MongoClient(settings.ConnectionString);
            var databasee = clientt.GetDatabase(settings.DatabaseName);
            _emailchatmessage = databasee.GetCollection<Emailchatmessage>(settings.EmailchatmessageCollectionName);
            _userCompany = databasee.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
            _emailchatMessageRoom = databasee.GetCollection<EmailchatMessageRoom>(settings.EmailchatMessageRoomCollectionName);
            _articleProduct = databasee.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
            _qrCodeResource = databasee.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
            _userPackageFeature = databasee.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
            _fileUpload = databasee.GetCollection<FileUpload>(settings.FileUploadCollectionName);

        }

        /// <summary>
        /// Records an end user's message to the owner of a target and returns the details the
        /// caller needs to notify that owner. The method finds or creates the room, inserts the
        /// message, and fills the response only when every lookup succeeds.
        /// </summary>
        public async Task<AdminchatmessageResponse> CreateEmailChatMessageByEndUser(EmailchatmessageModel request)
        {
            AdminchatmessageResponse returnresult = new AdminchatmessageResponse();
            try
            {
                // Both the sender email and the target id must be present, or the method returns
                // an empty response without touching the database.
                if (!String.IsNullOrEmpty(request.FromUserEmail) && !String.IsNullOrEmpty(request.TargetID))
                {
                    string productId = "";
                    string productUserid = "";
                    string targetType = "";
                    string productname = "";
                    // With no TargetType, productId stays empty and the check further down ends
                    // the method, so the caller gets an empty response.
                    if (!String.IsNullOrEmpty(request.TargetType))
                    {

                        // 'article' and 'product' are compared case-insensitively, and any other
                        // non-empty value, whatever its text, falls through to the QR resource
                        // lookup.
                        if (request.TargetType.ToLower() == "article" || request.TargetType.ToLower() == "product")
                        {
                            var ArticleProduct = _articleProduct.Find(x => x.IsDeleted == false && x._id == request.TargetID).FirstOrDefault();
                            if (ArticleProduct != null)
                            {
                                productId = ArticleProduct._id;
                                productUserid = ArticleProduct.UserCompanyID;
                                productname = ArticleProduct.ArticleName;
                                // The stored room type comes from the document's IsProduct flag,
                                // not from the caller's word. A request that says 'product' for an
                                // article document still gets 'articleemailchat'.
                                if (ArticleProduct.IsProduct == false){
                                    targetType = "articleemailchat";
                                }
                                else{
                                    targetType = "productemailchat";
                                }
                            }
                        }
                        else
                        {
                            // QR resources become 'personalemailchat' rooms, and their Name is
                            // used as the product name in the response.
                            var qrResource = _qrCodeResource.Find(x => x.IsDeleted == false && x._id == request.TargetID).FirstOrDefault();
                            if (qrResource != null && qrResource._id != null)
                            {
                                productId = qrResource._id;
                                productUserid = qrResource.UserCompanyID;
                                targetType = "personalemailchat";
                                productname = qrResource.Name;
                            }
                        }
                    }

                    // All three derived values must be set. A missing or deleted target leaves
                    // them empty and stops the method here.
                    if (!String.IsNullOrEmpty(productId) && !String.IsNullOrEmpty(productUserid) && !String.IsNullOrEmpty(targetType))
                    {
                        // The company that owns the target receives the chat, so it must exist and
                        // must not be deleted.
                        var userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == productUserid).FirstOrDefault();
                        if (userDetail != null && userDetail._id != null)
                        {
                            Emailchatmessage retval = new Emailchatmessage();
                            EmailchatMessageRoom emailchatMessageRoom = new EmailchatMessageRoom();

                            // The room is matched on target and sender email, and deleted rooms
                            // are ignored. After a room is soft-deleted, the next message from
                            // that sender to that target starts a new room.
                            var roomDetail = await _emailchatMessageRoom.Find(x => x.IsDeleted == false && x.TargetID == request.TargetID && x.FromUserEmail == request.FromUserEmail).FirstOrDefaultAsync();
                            if (roomDetail != null && roomDetail._id != null)
                            {
                                retval.RoomID = roomDetail.RoomID;
                                retval.FromUserEmail = roomDetail.FromUserEmail;
                                emailchatMessageRoom = roomDetail;
                            }
                            else
                            {
                                // A new room takes a fresh GUID string as RoomID and records the
                                // owner company's email and id as the recipient.
                                emailchatMessageRoom.RoomID = Guid.NewGuid().ToString();
                                emailchatMessageRoom.TargetID = request.TargetID;
                                emailchatMessageRoom.TargetType = targetType;
                                emailchatMessageRoom.FromUserEmail = request.FromUserEmail;
                                emailchatMessageRoom.FromUserName = request.FromUserName;
                                emailchatMessageRoom.ToUserEmail = userDetail.Email;
                                emailchatMessageRoom.ToUserCompanyID = userDetail._id;
                                emailchatMessageRoom.UpdatedBy = "";
                                emailchatMessageRoom.CreatedDate = DateTime.Now;
                                emailchatMessageRoom.UpdatedDate = DateTime.Now;
                                emailchatMessageRoom.IsDeleted = false;
                                emailchatMessageRoom.QrCodeID = request.QrCodeID;
                                _emailchatMessageRoom.InsertOne(emailchatMessageRoom);
                                retval.RoomID = emailchatMessageRoom.RoomID;
                                retval.FromUserEmail = request.FromUserEmail;
                                // Usage is counted only when a room is created, so
                                // NoOfChatUserCountUsed grows by one per new sender-target room. A
                                // company with a ParentID is counted against its parent's active
                                // package. For example, three messages from one sender to one
                                // article add 1, while one message each from two senders adds 2.
                                if (!String.IsNullOrEmpty(userDetail.ParentID))
                                {
                                    var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userDetail.ParentID).FirstOrDefault();
                                    if (UPFDetail != null && !String.IsNullOrEmpty(UPFDetail._id))
                                    {
                                        UPFDetail.NoOfChatUserCountUsed += 1;
                                        UPFDetail.UpdatedDate = DateTime.Now;
                                        // The whole package document is replaced with the
                                        // incremented copy read just above.
                                        _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                    }
                                }
                                else
                                {
                                    var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userDetail._id).FirstOrDefault();
                                    if (UPFDetail != null && !String.IsNullOrEmpty(UPFDetail._id))
                                    {
                                        UPFDetail.NoOfChatUserCountUsed += 1;
                                        UPFDetail.UpdatedDate = DateTime.Now;
                                        _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                    }
                                }
                               
                            }
                            // RoomID is set on both paths above, so this guard only skips the
                            // insert when a stored room has an empty RoomID.
                            if (retval.RoomID != null && retval.RoomID != "")
                            {
                                retval.ToUserEmail = userDetail.Email;
                                retval.ToUserCompanyId = userDetail._id;
                                retval.TargetID = request.TargetID;
                                // The message keeps the caller's TargetType text, such as
                                // 'article', while the room keeps the derived type, such as
                                // 'articleemailchat'.
                                retval.TargetType = request.TargetType;
                                retval.FromUserEmail = request.FromUserEmail;
                                retval.Description = request.Description;
                                retval.IsRead = false;
                                retval.CreatedDate = DateTime.Now;
                                retval.UpdatedBy = "";
                                retval.UpdatedDate = DateTime.Now;
                                retval.IsDeleted = false;
                                _emailchatmessage.InsertOne(retval);

                                // The response is read from the room, not the request. For an
                                // existing room, Username is the name stored when the room was
                                // made, not request.FromUserName. _id is read after InsertOne, so
                                // it carries whatever id the insert left on the document.
                                returnresult.AdminEmail = emailchatMessageRoom.ToUserEmail;
                                returnresult.UserEmail = emailchatMessageRoom.FromUserEmail;
                                returnresult.Username = emailchatMessageRoom.FromUserName;
                                returnresult.BodyText = request.Description;
                                returnresult.RoomID = emailchatMessageRoom.RoomID;
                                returnresult.ProductName = productname;
                                returnresult._id = retval._id;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception yields an empty response. Writes already made, such as a new room
                // or a package increment, stay in the database.
                returnresult = new AdminchatmessageResponse();
            }
            return returnresult;
        }
        /// <summary>
        /// Adds a reply from the owning company to an existing room and returns the details needed
        /// to notify the end user. An empty response means the room was not found or an exception
        /// occurred.
        /// </summary>
        public async Task<AdminchatmessageResponse> adminsendEmailChatMessage(AdminEmailchatmessageModel request)
        {
            AdminchatmessageResponse returnresult = new AdminchatmessageResponse();
            try
            {
                if (!String.IsNullOrEmpty(request.RoomID))
                {
                    EmailchatMessageRoom emailchatMessageRoom = new EmailchatMessageRoom();
                    // This lookup has no IsDeleted filter, so a room soft-deleted by
                    // UserAllEmailMessageDelete is still found and receives the reply.
                    var roomDetail = await _emailchatMessageRoom.Find(x => x.RoomID == request.RoomID).FirstOrDefaultAsync();
                    emailchatMessageRoom = roomDetail;
                    if (emailchatMessageRoom != null && emailchatMessageRoom._id != null)
                    {
                        string targetName = "";
                        // These strings are the derived types that CreateEmailChatMessageByEndUser
                        // writes. A room of any other type gets an empty ProductName.
                        if (emailchatMessageRoom.TargetType == "articleemailchat" ||  emailchatMessageRoom.TargetType == "productemailchat")
                        {
                            var Article = _articleProduct.Find(x => x.IsDeleted == false && x._id == emailchatMessageRoom.TargetID).FirstOrDefault();
                            if (Article != null && !String.IsNullOrEmpty(Article._id))
                            {
                                targetName = Article.ArticleName;
                            }
                        }
                        else if (emailchatMessageRoom.TargetType == "personalemailchat")
                        {
                            var Article = _qrCodeResource.Find(x => x.IsDeleted == false && x._id == emailchatMessageRoom.TargetID).FirstOrDefault();
                            if (Article != null && !String.IsNullOrEmpty(Article._id))
                            {
                                targetName = Article.Name;
                            }
                        }


                        Emailchatmessage retval = new Emailchatmessage();
                        retval.RoomID = emailchatMessageRoom.RoomID;
                        retval.ToUserEmail = emailchatMessageRoom.ToUserEmail;
                        retval.ToUserCompanyId = emailchatMessageRoom.ToUserCompanyID;
                        retval.TargetID = emailchatMessageRoom.TargetID;
                        retval.TargetType = emailchatMessageRoom.TargetType;
                        // An empty FromUserEmail marks a company reply. Messages written by
                        // CreateEmailChatMessageByEndUser always carry the non-empty sender email
                        // checked there.
                        retval.FromUserEmail = "";
                        retval.Description = request.Description;
                        retval.IsRead = false;
                        retval.CreatedDate = DateTime.Now;
                        retval.UpdatedBy = "";
                        retval.UpdatedDate = DateTime.Now;
                        retval.IsDeleted = false;
                        _emailchatmessage.InsertOne(retval);

                        // AdminEmail is the owner and UserEmail is the end user, who is the
                        // recipient of this reply.
                        returnresult.AdminEmail = emailchatMessageRoom.ToUserEmail;
                        returnresult.UserEmail = emailchatMessageRoom.FromUserEmail;
                        returnresult.Username = emailchatMessageRoom.FromUserName;
                        returnresult.BodyText = request.Description;
                        returnresult.RoomID = emailchatMessageRoom.RoomID;
                        returnresult.ProductName = targetName;
                        returnresult._id = retval._id;
                    }
                }
            }
            catch (Exception ex)
            {
                returnresult = new AdminchatmessageResponse();
            }
            return returnresult;
        }
        /// <summary>
        /// Builds the company's conversation list: one entry per room, holding the sender, the
        /// company's own details and profile image, and the newest message. It returns an empty
        /// list when there are no rooms, when the company is missing, or when an exception occurs.
        /// </summary>
        public async Task<List<EmailChatUserListModel>> WebemailChatUserListByUserCompanyID(string userCompanyID)
        {
            List<EmailChatUserListModel>  chatMessages = new List<EmailChatUserListModel>();
            try
            {
                // Rooms where this company is the recipient, oldest first. The ascending order
                // matters because the package cap below keeps the first N rooms.
                var chatRooms = _emailchatMessageRoom.AsQueryable().Where(n => n.IsDeleted == false &&  n.ToUserCompanyID == userCompanyID)
                    .Select(n => new EmailChatMessageRoomDto
                    {
                        _id = n._id,
                        RoomID = n.RoomID,
                        TargetID = n.TargetID,
                        TargetType = n.TargetType,
                        IsDeleted = n.IsDeleted,
                        UpdatedBy = n.UpdatedBy,
                        CreatedDate = n.CreatedDate,
                        UpdatedDate = n.UpdatedDate,
                        FromUserName = n.FromUserName,
                        FromUserEmail =n.FromUserEmail,
                        ToUserCompanyID = n.ToUserCompanyID
                    }).OrderBy(x=>x.CreatedDate).ToList();
                if (chatRooms != null && chatRooms.Count > 0)
                {
                    // If the company itself is missing or deleted, no entries are built and an
                    // empty list comes back.
                    var userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                    if (userDetail != null && !String.IsNullOrEmpty(userDetail._id))
                    {
                        var fileDetail = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == userCompanyID && m.FileType.ToLower() == "profileimage").FirstOrDefault();

                        string adminpath = "";
                        if (fileDetail != null && fileDetail._id != null)
                        {
                            adminpath = fileDetail.FilePath;
                        }
                        // NoOfChatUser caps how many rooms are shown, using the parent's active
                        // package when ParentID is set. -1 means no cap, and a missing package
                        // also leaves the list uncut. For example, five rooms with NoOfChatUser 3
                        // keep the three oldest, so the two newer senders are hidden.
                        if (!string.IsNullOrEmpty(userDetail.ParentID))
                        {
                            var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userDetail.ParentID).FirstOrDefault();
                            if (UPFDetail != null && UPFDetail.NoOfChatUser != -1)
                            {
                                chatRooms = chatRooms.Take(UPFDetail.NoOfChatUser).ToList();
                            }
                        }
                        else
                        {
                            var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userDetail._id).FirstOrDefault();
                            if (UPFDetail != null && UPFDetail.NoOfChatUser != -1)
                            {
                                chatRooms = chatRooms.Take(UPFDetail.NoOfChatUser).ToList();
                            }
                        }
                        // Distinct runs after the cap, so it cannot bring back rooms the cap
                        // removed.
                        chatRooms = chatRooms.Distinct().ToList();
                        foreach (EmailChatMessageRoomDto chatRoom in chatRooms)
                        {
                            EmailChatUserListModel userDetailss = new EmailChatUserListModel();
                            if (chatRoom != null)
                            {

                                // A room with no sender email still produces an entry, with only
                                // the room and its newest message filled.
                                if (!String.IsNullOrEmpty(chatRoom.FromUserEmail))
                                {
                                    userDetailss.FromUserName = chatRoom.FromUserName;
                                    userDetailss.FromUserEmail = chatRoom.FromUserEmail;
                                    userDetailss.ToUserCompanyID = userDetail._id;
                                    userDetailss.ToUserEmail = userDetail.Email;
                                    userDetailss.ParentID = userDetail.ParentID;
                                    userDetailss.RoomID = chatRoom.RoomID;
                                    if (fileDetail != null && !String.IsNullOrEmpty(fileDetail.FilePath))
                                    {
                                        userDetailss.touserProfilePicture = fileDetail.FilePath;
                                    }
                                }
                                if (!String.IsNullOrEmpty(chatRoom.RoomID))
                                {

                                    // One query per room fetches only the newest non-deleted
                                    // message, by descending CreatedDate.
                                    EmailChatMessageDto messageDetail = _emailchatmessage.AsQueryable().Where(n => n.IsDeleted == false && n.RoomID == chatRoom.RoomID)
                                    .Select(n => new EmailChatMessageDto
                                    {
                                        _id = n._id,
                                        TargetID = n.TargetID,
                                        TargetType = n.TargetType,
                                        Description = n.Description,
                                        IsRead =n.IsRead,
                                        CreatedBy = n.CreatedBy,
                                        UpdatedBy = n.UpdatedBy,
                                        CreatedDate = n.CreatedDate,
                                        UpdatedDate = n.UpdatedDate,
                                        IsDeleted = n.IsDeleted,
                                        RoomID = n.RoomID
                                    }).OrderByDescending(x=>x.CreatedDate).FirstOrDefault();
                                    if(messageDetail != null)
                                    {
                                        userDetailss.emailChatMessageDetail = messageDetail;
                                    }
                                }
                                userDetailss.emailChatMessageRoomDetail = chatRoom;
                            }
                            chatMessages.Add(userDetailss);
                            
                        }
                    }
                }
                // Entries are finally ordered by the time of their newest message, most recent
                // first, which replaces the oldest-first order used for the cap.
                if (chatMessages != null && chatMessages.Count > 0)
                {
                    chatMessages = chatMessages.OrderByDescending(x => x.emailChatMessageDetail.CreatedDate).ToList();
                }
            }
            catch (Exception ex)
            {
                chatMessages = new List<EmailChatUserListModel>();
            }
            return chatMessages;
        }
        /// <summary>
        /// Lists the senders who wrote to this company as dropdown entries, optionally limited to
        /// rooms on the given target ids.
        /// </summary>
        public List<DropdownSelect> DropdownWebChatUserListByUserCompanyID(string userCompanyID, List<string> productIds)
        {
            List<DropdownSelect> mainlist = new List<DropdownSelect>();
            try
            {
                var chatRooms = new List<EmailChatMessageRoomDto>();
                // With target ids, one query runs per id and the results are appended in
                // productIds order, so CreatedDate order holds only within each id. This branch's
                // projection leaves ToUserCompanyID unset. With no ids, all of the company's rooms
                // are read in a single query.
                if(productIds != null && productIds.Count > 0)
                {
                    foreach(var item in productIds)
                    {
                       var chatproducts = _emailchatMessageRoom.AsQueryable().Where(n => n.IsDeleted == false && n.ToUserCompanyID == userCompanyID && n.TargetID == item)
                       .Select(n => new EmailChatMessageRoomDto
                       {
                           _id = n._id,
                           RoomID = n.RoomID,
                           TargetID = n.TargetID,
                           TargetType = n.TargetType,
                           IsDeleted = n.IsDeleted,
                           UpdatedBy = n.UpdatedBy,
                           CreatedDate = n.CreatedDate,
                           UpdatedDate = n.UpdatedDate,
                           FromUserName = n.FromUserName,
                           FromUserEmail = n.FromUserEmail
                       }).OrderBy(x => x.CreatedDate).ToList();
                        if(chatproducts != null)
                        {
                            chatRooms.AddRange(chatproducts);
                        }
                    }
                }
                else
                {
                     chatRooms = _emailchatMessageRoom.AsQueryable().Where(n => n.IsDeleted == false && n.ToUserCompanyID == userCompanyID)
                   .Select(n => new EmailChatMessageRoomDto
                       {
                           _id = n._id,
                           RoomID = n.RoomID,
                           TargetID = n.TargetID,
                           TargetType = n.TargetType,
                           IsDeleted = n.IsDeleted,
                           UpdatedBy = n.UpdatedBy,
                           CreatedDate = n.CreatedDate,
                           UpdatedDate = n.UpdatedDate,
                           FromUserName = n.FromUserName,
                           FromUserEmail = n.FromUserEmail,
                           ToUserCompanyID = n.ToUserCompanyID
                       }).OrderBy(x => x.CreatedDate).ToList();
                }
                if (chatRooms != null && chatRooms.Count > 0)
                {
                    chatRooms = chatRooms.Distinct().ToList();
                    // Each room gives one entry whose ID is the RoomID and whose label and value
                    // are the sender email. A sender with rooms on several targets therefore
                    // appears once per room, unless Distinct treats those entries as equal.
                    mainlist = chatRooms.Select(n => new DropdownSelect
                    {
                        ID = n.RoomID,
                        label = n.FromUserEmail,
                        value = n.FromUserEmail,
                    }).ToList();
                }
                if (mainlist.Count > 0)
                {
                    mainlist = mainlist.Distinct().ToList();
                }
            }
            catch (Exception ex)
            {
                mainlist = new List<DropdownSelect>();
            }
            return mainlist;
        }
        /// <summary>
        /// Lists the articles and products this company has been contacted about, optionally
        /// limited to rooms from the given sender emails in userIds.
        /// </summary>
        public List<DropdownSelect> DropdownWebChatproductByUserCompanyID(string userCompanyID, List<string> userIds)
        {
            List<DropdownSelect> mainlist = new List<DropdownSelect>();
            try
            {
                var chatRooms = new List<EmailChatMessageRoomDto>();
                // userIds are matched against each room's FromUserEmail. One query runs per email
                // and the results are appended in list order. With no emails, all of the company's
                // rooms are read.
                if (userIds != null && userIds.Count > 0)
                {
                    foreach (var item in userIds)
                    {
                        var chatproducts = _emailchatMessageRoom.AsQueryable().Where(n => n.IsDeleted == false && n.ToUserCompanyID == userCompanyID && n.FromUserEmail == item)
                        .Select(n => new EmailChatMessageRoomDto
                        {
                            _id = n._id,
                            RoomID = n.RoomID,
                            TargetID = n.TargetID,
                            TargetType = n.TargetType,
                            IsDeleted = n.IsDeleted,
                            UpdatedBy = n.UpdatedBy,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            FromUserName = n.FromUserName,
                            FromUserEmail = n.FromUserEmail,
                            ToUserCompanyID = n.ToUserCompanyID
                        }).OrderBy(x => x.CreatedDate).ToList();
                        if (chatproducts != null)
                        {
                            chatRooms.AddRange(chatproducts);
                        }
                    }
                }
                else
                {
                    chatRooms = _emailchatMessageRoom.AsQueryable().Where(n => n.IsDeleted == false && n.ToUserCompanyID == userCompanyID)
                  .Select(n => new EmailChatMessageRoomDto
                  {
                      _id = n._id,
                      RoomID = n.RoomID,
                      TargetID = n.TargetID,
                      TargetType = n.TargetType,
                      IsDeleted = n.IsDeleted,
                      UpdatedBy = n.UpdatedBy,
                      CreatedDate = n.CreatedDate,
                      UpdatedDate = n.UpdatedDate,
                      FromUserName = n.FromUserName,
                      FromUserEmail = n.FromUserEmail,
                      ToUserCompanyID = n.ToUserCompanyID
                  }).OrderBy(x => x.CreatedDate).ToList();
                }
                if (chatRooms != null && chatRooms.Count > 0)
                {
                    chatRooms = chatRooms.Distinct().ToList();
                    foreach (var chatRoom in chatRooms)
                    {
                        // The first room seen for a target decides that entry's ID, and the value
                        // check skips later rooms with the same TargetID. For example, rooms R1
                        // then R2 on article A give a single entry with ID R1.
                        if (chatRoom != null && !String.IsNullOrEmpty(chatRoom.TargetID))
                        {
                            DropdownSelect selectedModel = mainlist.Where(x => x.value == chatRoom.TargetID).FirstOrDefault();
                            if (selectedModel == null)
                            {
                                // Only article and product rooms produce entries, so personal QR
                                // rooms are left out. ToLower needs a non-null TargetType; a null
                                // value throws, and the catch then returns an empty list.
                                if (chatRoom.TargetType.ToLower() == "productemailchat" || chatRoom.TargetType.ToLower() == "articleemailchat")
                                {
                                    // The article must also belong to userCompanyID and must not
                                    // be deleted. The current room's RoomID is carried into the
                                    // projected entry.
                                    var articleinfo = _articleProduct.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == userCompanyID && n._id == chatRoom.TargetID)
                                    .Select(n => new DropdownSelect
                                    {
                                        ID = chatRoom.RoomID,
                                        label = n.ArticleName,
                                        value = n._id,
                                    }).FirstOrDefault();
                                    if (articleinfo != null && articleinfo.value != null && articleinfo.value != "")
                                    {
                                        mainlist.Add(articleinfo);
                                    }
                                }
                            }
                        }
                    }
                }
                if (mainlist.Count > 0)
                {
                    mainlist = mainlist.Distinct().ToList();
                }
            }
            catch (Exception ex)
            {
                mainlist = new List<DropdownSelect>();
            }
            return mainlist;
        }
        /// <summary>
        /// Returns one room's details, both parties and all its live messages, oldest first. It
        /// returns an empty model when an argument is empty, the room is missing, or an exception
        /// occurs.
        /// </summary>
        public EmailChatMessageResponseModel WebGetemailChatMessageListByRoomId(string roomId, string userCompanyID)
        {
            EmailChatMessageResponseModel retval = new EmailChatMessageResponseModel();
            try
            {
                if (!String.IsNullOrEmpty(roomId) && !String.IsNullOrEmpty(userCompanyID))
                {
                    // The room is found by RoomID alone. userCompanyID is used only for the
                    // company details and the profile image below.
                    var chatRoomDetail = _emailchatMessageRoom.AsQueryable().Where(n => n.IsDeleted == false && n.RoomID == roomId)
                       .Select(n => new EmailChatMessageRoomDto
                       {
                           _id = n._id,
                           RoomID = n.RoomID,
                           TargetID = n.TargetID,
                           TargetType = n.TargetType,
                           IsDeleted = n.IsDeleted,
                           UpdatedBy = n.UpdatedBy,
                           CreatedDate = n.CreatedDate,
                           UpdatedDate = n.UpdatedDate,
                           FromUserName = n.FromUserName,
                           FromUserEmail = n.FromUserEmail,
                           ToUserCompanyID = n.ToUserCompanyID,
                           QrCodeID = n.QrCodeID
                       }).FirstOrDefault();

                    if (chatRoomDetail != null)
                    {
                        if (!String.IsNullOrEmpty(chatRoomDetail.FromUserEmail)  && !String.IsNullOrEmpty(chatRoomDetail.ToUserCompanyID))
                        {
                            if (!string.IsNullOrEmpty(chatRoomDetail.FromUserEmail))
                            {
                                // The end user has no company record, so their details are built
                                // from the room with a null _id. The end user goes into
                                // ToUserCompanyDetail and the company goes into
                                // FromUserCompanyDetail.
                                ChatUserDetailModel fromUserCompanyDetail = new ChatUserDetailModel
                                {
                                    _id = null,
                                    Name = chatRoomDetail.FromUserName,
                                    Email = chatRoomDetail.FromUserEmail,
                                    CreatedDate = chatRoomDetail.CreatedDate,
                                    IsDeleted = false,
                                };
                                retval.ToUserCompanyDetail = fromUserCompanyDetail;
                            }
                            var toUserCompanyDetail = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n._id == userCompanyID)
                            .Select(n => new ChatUserDetailModel
                            {
                                _id = n._id,
                                Name = n.Name,
                                LastName = n.LastName,
                                Email = n.Email,
                                IsDeleted = n.IsDeleted
                            }).FirstOrDefault();
                            if (toUserCompanyDetail != null)
                            {
                                retval.FromUserCompanyDetail = toUserCompanyDetail;
                            }
                        }
                        // FileType is compared case-insensitively with 'profileimage'. The
                        // matching path is copied onto every message as touserProfilePicture, or
                        // left empty when no image is found.
                        var fileDetail = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m.TargetID == userCompanyID && m.FileType.ToLower() == "profileimage").FirstOrDefault();
                        string adminpath = "";
                        if (fileDetail != null && fileDetail._id != null)
                        {
                            adminpath = fileDetail.FilePath;
                        }
                        if (!String.IsNullOrEmpty(chatRoomDetail.RoomID))
                        {
                            // FromUserCompanyId is always empty in this projection. Company
                            // replies are the messages whose FromUserEmail is empty.
                            var messageList = _emailchatmessage.AsQueryable().Where(n => n.IsDeleted == false && n.RoomID == roomId)
                                .Select(n => new EmailChatMessageDto
                                {
                                    _id = n._id,
                                    FromUserCompanyId = "",
                                    ToUserCompanyId = n.ToUserCompanyId,
                                    ToUserEmail = n.ToUserEmail,
                                    FromUserEmail = n.FromUserEmail,
                                    RoomID = n.RoomID,
                                    TargetID = n.TargetID,
                                    TargetType = n.TargetType,
                                    Description = n.Description,
                                    IsRead = n.IsRead,
                                    CreatedDate = n.CreatedDate,
                                    UpdatedDate = n.UpdatedDate,
                                    IsDeleted = n.IsDeleted,
                                    touserProfilePicture = adminpath
                                }).OrderBy(c => c.CreatedDate).ToList();

                            if (messageList != null && messageList.Count > 0)
                            {
                                retval.ChatList.AddRange(messageList);
                            }
                        }
                        // RoomID and the room details are set whenever the room exists, even if
                        // the participant details above were skipped.
                        retval.RoomID = roomId;
                        retval.ChatMessageRoomDetail = chatRoomDetail;
                    }
                }
            }
            catch (Exception ex)
            {
                retval = new EmailChatMessageResponseModel();
            }

            return retval;
        }
        /// <summary>
        /// Produces one row per live message of a room, for CSV export, oldest first. It returns an
        /// empty list when the room is missing or on any exception.
        /// </summary>
        public List<ChatMessagesCSVDto> WebExportEmailChatMessagesByRoomId(string roomId)
        {
            List<ChatMessagesCSVDto> retVal = new List<ChatMessagesCSVDto>();
            try
            {
                if (!String.IsNullOrEmpty(roomId))
                {
                    var ChatMessageRoomDetail = _emailchatMessageRoom.Find(x => x.IsDeleted == false && x.RoomID == roomId).FirstOrDefault();
                    if (ChatMessageRoomDetail != null)
                    {
                        // Every row takes the room's FromUserName as sender, company replies
                        // included, so rows do not show which side wrote each line.
                        string fromUserName = ChatMessageRoomDetail.FromUserName;
                        var messageList = _emailchatmessage.AsQueryable().Where(n => n.IsDeleted == false && n.RoomID == roomId)
                        .Select(n => new ChatMessagesCSVDto
                        {
                            FromUserName = fromUserName,
                            ToUserName = n.ToUserEmail,
                            Description = n.Description,
                            Created_Date = n.CreatedDate.ToString(),
                            CreatedDate = n.CreatedDate

                        }).OrderBy(c => c.CreatedDate).ToList();
                        if (messageList != null && messageList.Count > 0)
                        {
                            foreach (var model in messageList)
                            {
                                // The date is turned into a string in the projection and parsed
                                // back here with the current culture. It is then rewritten as
                                // day/month/year, 24-hour time, and the AM/PM designator.
                                DateTime signupTime = Convert.ToDateTime(model.Created_Date);
                                model.Created_Date = signupTime.ToString("dd/MM/yyyy HH:mm:ss:tt");
                                // ToUserName starts as the recipient email but is always replaced.
                                // It becomes the owner's first and last name joined by a space, or
                                // an empty string when the room has no company id or the company
                                // is missing or deleted. The owner is looked up again for each
                                // message.
                                if (!String.IsNullOrEmpty(ChatMessageRoomDetail.ToUserCompanyID))
                                {
                                    var userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == ChatMessageRoomDetail.ToUserCompanyID).FirstOrDefault();
                                    if (userDetail != null)
                                    {
                                        model.ToUserName = userDetail.Name + " " + userDetail.LastName;
                                    }
                                    else
                                    {
                                        model.ToUserName = "";
                                    }
                                }
                                else
                                {
                                    model.ToUserName = "";
                                }
                            }
                            retVal.AddRange(messageList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = new List<ChatMessagesCSVDto>();
            }
            return retVal;
        }
        /// <summary>
        /// Soft-deletes a room and all its messages and stamps userCompanyID as UpdatedBy. It
        /// returns true when a live room was found. There is no try/catch, so database exceptions
        /// reach the caller. The room is marked first, so a failure part-way leaves the room
        /// deleted while some messages are still live.
        /// </summary>
        public bool UserAllEmailMessageDelete(string roomId, string userCompanyID)
        {
            bool retval = false;
            var chatMessageRoomDetail = _emailchatMessageRoom.Find(x => x.IsDeleted == false && x.RoomID == roomId).FirstOrDefault();
            if (chatMessageRoomDetail != null)
            {
                chatMessageRoomDetail.IsDeleted = true;
                chatMessageRoomDetail.UpdatedDate = DateTime.Now;
                chatMessageRoomDetail.UpdatedBy  = userCompanyID;
                _emailchatMessageRoom.ReplaceOne(m => m._id == chatMessageRoomDetail._id, chatMessageRoomDetail);

                // Each message is loaded, flagged and written back with its own ReplaceOne.
                var messageList = _emailchatmessage.Find(x => x.IsDeleted == false && x.RoomID == roomId).ToList();
                if (messageList != null && messageList.Count > 0)
                {
                    foreach (var item in messageList)
                    {
                        item.IsDeleted = true;
                        item.UpdatedDate = DateTime.Now;
                        item.UpdatedBy = userCompanyID;
                        _emailchatmessage.ReplaceOne(m => m._id == item._id, item);
                    }
                }
                retval = true;
            }
            return retval;
        }
        /// <summary>
        /// Soft-deletes a room's messages but leaves the room live, so later messages continue
        /// under the same RoomID. It returns true whenever the live room exists, even with no
        /// messages, and false when the room is missing or deleted or an exception occurs.
        /// </summary>
        public bool ClearEmailChatByadmin(string roomId, string userCompanyID)
        {
            bool retVal = false;
            try
            {
                var chatMessageRoomDetail = _emailchatMessageRoom.Find(x => x.IsDeleted == false && x.RoomID == roomId).FirstOrDefault();
                if (chatMessageRoomDetail != null)
                {
                    var messageLists = _emailchatmessage.Find(x => x.IsDeleted == false && x.RoomID == chatMessageRoomDetail.RoomID).ToList();
                    if (messageLists != null && messageLists.Count > 0)
                    {
                        foreach (var item in messageLists)
                        {
                            item.IsDeleted = true;
                            item.UpdatedDate = DateTime.Now;
                            item.UpdatedBy = userCompanyID;
                            _emailchatmessage.ReplaceOne(m => m._id == item._id, item);
                        }
                    }
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                retVal = false;
            }
            return retVal;
        }

    }
}
