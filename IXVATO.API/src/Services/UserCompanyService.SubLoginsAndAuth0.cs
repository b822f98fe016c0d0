/*
 * Creates, reads and updates sub-login accounts in the user-company MongoDB collection, and
 * manages the Auth0 identity, Stripe customer and blob files tied to them. Creating a sub-login
 * first registers the user in Auth0, then creates a Stripe customer, then resolves the role,
 * country and industry lookups. It then inserts the document and raises the parent's used
 * sub-account count. Each Auth0 helper fetches its own management token from the configured Auth0
 * section, and blob removal uses the BlobStorage settings. Every method catches all exceptions and
 * reports failure through an empty string, false or a new empty UserCompany instead of throwing,
 * so callers must check these values.
 */
using AutoMapper;
using CsvHelper;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Security.Cryptography;
using System.Reflection.Metadata;
using System.Xml.Serialization;
using System.Net.Http.Headers;
using Auth0.ManagementApi;

namespace IXVATO.API.Services
{
    public partial class UserCompanyService
    {
        /// <summary>
        /// Returns the inserted entity, whose _id the code after the insert expects to be
        /// populated. An entity without _id signals failure: Auth0 gave no id, no "subuser" role
        /// exists when no RoleId is supplied, or an exception was thrown.
        /// </summary>
        public async Task<UserCompany> CreateSubLogInUserCompany(UserCompanyDto objUserCompany, string token)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                // The Auth0 account comes first, and an empty id skips everything below. In that
                // case no Stripe customer or database document is created and the empty entity is
                // returned.
                var auth0UserId = await Createauth0User(objUserCompany.Email, objUserCompany.Password, token);
                if (!string.IsNullOrEmpty(auth0UserId))
                {
                    // The Stripe result is not checked: if Stripe fails, an empty string is stored
                    // as StripeCustomerID and the insert still goes ahead.
                    var stripeUserId = await CreatstripeUser(objUserCompany.Email, objUserCompany.Name, "SubUser");
                    // A supplied RoleId is kept only if it matches a non-deleted role. If it
                    // matches nothing, RoleId and RoleDetail stay unset and the insert still
                    // proceeds.
                    if (!string.IsNullOrEmpty(objUserCompany.RoleId))
                    {
                        var RoleDetail = _roleDetail.Find(x => x._id == objUserCompany.RoleId  && x.IsDeleted == false).FirstOrDefault();
                        if (RoleDetail != null)
                        {
                            userCompanyDetail.RoleId = objUserCompany.RoleId;
                            userCompanyDetail.RoleDetail = RoleDetail;
                        }
                    }
                    else
                    {
                        // The default role is matched case-insensitively through ToLower, so a
                        // stored name such as "SubUser" matches. If none exists, the method
                        // returns before inserting, even though the Auth0 and Stripe records
                        // already exist.
                        var RoleDetail = _roleDetail.Find(x => x.RoleName.ToLower() == "subuser" && x.IsDeleted == false).FirstOrDefault();
                        if (RoleDetail == null)
                        {
                            return userCompanyDetail;
                        }
                        userCompanyDetail.RoleId = RoleDetail._id;
                        userCompanyDetail.RoleDetail = RoleDetail;
                    }
                    // Country and industry are both looked up by _id in the same generic listing
                    // collection. An id that resolves to no non-deleted entry is dropped, and both
                    // the id and its detail stay null.
                    if (!string.IsNullOrEmpty(objUserCompany.Country))
                    {
                        var CountryDetail = _genericListing.Find(x => x._id == objUserCompany.Country && x.IsDeleted == false).FirstOrDefault();
                        if (CountryDetail != null)
                        {
                            userCompanyDetail.Country = objUserCompany.Country;
                            userCompanyDetail.CountryDetail = CountryDetail;
                        }
                    }
                    if (!string.IsNullOrEmpty(objUserCompany.IndustryType))
                    {
                        var IndustryTypeDetail = _genericListing.Find(x => x._id == objUserCompany.IndustryType && x.IsDeleted == false).FirstOrDefault();
                        if (IndustryTypeDetail != null)
                        {
                            userCompanyDetail.IndustryType = objUserCompany.IndustryType;
                            userCompanyDetail.IndustryTypeDetail = IndustryTypeDetail;
                        }
                    }
                    userCompanyDetail.Name = objUserCompany.Name;
                    userCompanyDetail.LastName = objUserCompany.LastName;
                    userCompanyDetail.Email = objUserCompany.Email;
                    userCompanyDetail.RegistrationType = objUserCompany.RegistrationType;
                    userCompanyDetail.Password = objUserCompany.Password;
                    userCompanyDetail.ProfilePicture = objUserCompany.ProfilePicture;
                    userCompanyDetail.LogoPath = objUserCompany.LogoPath;
                    userCompanyDetail.Description = objUserCompany.Description;
                    userCompanyDetail.ContactNo = objUserCompany.ContactNo;
                    userCompanyDetail.Website = objUserCompany.Website;
                    userCompanyDetail.HouseNo = objUserCompany.HouseNo;
                    userCompanyDetail.Street = objUserCompany.Street;
                    userCompanyDetail.Postcode = objUserCompany.Postcode;
                    userCompanyDetail.City = objUserCompany.City;
                    userCompanyDetail.State = objUserCompany.State;
                    userCompanyDetail.Gender = objUserCompany.Gender;
                    userCompanyDetail.DOB = objUserCompany.DOB;
                    userCompanyDetail.RegistrationMethod = objUserCompany.RegistrationMethod;
                    userCompanyDetail.UserType = objUserCompany.UserType;
                    userCompanyDetail.CreatedBy = objUserCompany.CreatedBy;
                    // Created and updated timestamps use local time from two separate DateTime.Now
                    // calls, and the creator is also recorded as the first updater.
                    userCompanyDetail.CreatedDate = DateTime.Now;
                    userCompanyDetail.UpdatedBy = objUserCompany.CreatedBy;
                    userCompanyDetail.UpdatedDate = DateTime.Now;
                    userCompanyDetail.IsDeleted = false;
                    userCompanyDetail.IsPublishedLogo = false;
                    userCompanyDetail.IsActive = true;
                    userCompanyDetail.ParentID = objUserCompany.ParentID;
                    userCompanyDetail.Auth0ID = auth0UserId;
                    userCompanyDetail.StripeCustomerID = stripeUserId;
                    userCompanyDetail.IsWeb = objUserCompany.IsWeb;
                    // Sub-logins never carry a white-label name. UpdateSubLogInUserCompany applies
                    // the same rule whenever ParentID is set.
                    userCompanyDetail.WhiteLabellingName = "";
                    await _userCompany.InsertOneAsync(userCompanyDetail);
                    // The parent's count is touched only when the insert produced an _id and the
                    // DTO named a parent. Without a ParentID the new account is inserted without
                    // any package bookkeeping.
                    if (userCompanyDetail != null && !string.IsNullOrEmpty(userCompanyDetail._id) && !string.IsNullOrEmpty(userCompanyDetail.ParentID))
                    {
                        // Takes the first active, non-deleted package-feature row owned by the
                        // parent. Any further matching rows are left unchanged.
                        var UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == userCompanyDetail.ParentID).FirstOrDefault();
                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                        {
                            // Read, increment in memory, then replace the whole document: a stored
                            // count of 2 is written back as 3. No limit on the count is checked
                            // here.
                            UPFDetail.SubAccountCountUsed = UPFDetail.SubAccountCountUsed +1;
                            UPFDetail.UpdatedDate = DateTime.Now;
                            _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception at any step, including after InsertOneAsync or during the count
                // update, replaces the result with an empty entity. The caller then sees failure
                // even if the document was already stored.
                userCompanyDetail = new UserCompany();
            }
            return userCompanyDetail;
        }
        /// <summary>
        /// Returns the new Auth0 user id, or "" on any failure. It obtains a client-credentials
        /// token by posting to oauth/token at the configured BaseAddress, then calls the Management
        /// API with that token.
        /// </summary>
        public async Task<string> Createauth0User(string Email, string password ,string token)
        {
            string UserID = "";
            try
            {
                var baseAddress = Configuration.GetSection("Auth0").GetSection("BaseAddress").Value;
                var grant_type = Configuration.GetSection("Auth0").GetSection("grant_type").Value;
                var client_id = Configuration.GetSection("Auth0").GetSection("client_id").Value;
                var client_secret = Configuration.GetSection("Auth0").GetSection("client_secret").Value;
                var audience = Configuration.GetSection("Auth0").GetSection("audience").Value;
                var scope = Configuration.GetSection("Auth0").GetSection("scope").Value;
                var companyId = Configuration.GetSection("Auth0").GetSection("companyId").Value;
                var fakeId = Configuration.GetSection("Auth0").GetSection("fakeId").Value;
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);
                    // The body is form-encoded from five configuration values. The response status
                    // is not checked, so an error reply without access_token makes the read below
                    // throw, and the catch turns that into "".
                    var response = await client.PostAsync("oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        {"grant_type",grant_type},
                        {"client_id",client_id},
                        {"client_secret",client_secret},
                        {"audience",audience},
                        {"scope",scope}
                    }));
                    var content = await response.Content.ReadAsStringAsync();
                    dynamic tokenDetail = Newtonsoft.Json.Linq.JObject.Parse(content);
                    string authToken = tokenDetail["access_token"].Value;
                    // The configured audience serves both as the token audience and as the base
                    // URI of the Management API client.
                    using (var mgmtClient = new ManagementApiClient(authToken, new Uri(audience)))
                    {
                        // Every user goes into the fixed "Username-Password-Authentication"
                        // connection. Each user gets the same configured companyId and fakeId
                        // values in its app metadata.
                        var createUserRequest = new Auth0.ManagementApi.Models.UserCreateRequest()
                        {
                            Email = Email,
                            Password = password,
                            Connection = "Username-Password-Authentication",
                            AppMetadata = new Dictionary<string, string>
                            {
                                {"companyId", companyId},
                                {"fakeId", fakeId}
                            },
                        };
                        var user = await mgmtClient.Users.CreateAsync(createUserRequest);
                        UserID = user.UserId;
                    }
                }
            }
            catch (Exception ex)
            {
                UserID = "";
            }
            return UserID;
        }
        /// <summary>
        /// Returns the Stripe customer id, or "" on any failure. When no name is given, the email
        /// is used as the customer description.
        /// </summary>
        public async Task<string> CreatstripeUser(string Email, string name,string userType)
        {
            string UserID = "";
            try
            {
                if(string.IsNullOrEmpty(name))
                {
                    name = Email;
                }
                var Publishablekey = Configuration.GetSection("Stripe").GetSection("Publishablekey").Value;
                var Secretkey = Configuration.GetSection("Stripe").GetSection("Secretkey").Value;
                // StripeConfiguration.ApiKey is a static setting, so this assignment applies to
                // every Stripe call in the process, not just this one.
                Stripe.StripeConfiguration.ApiKey = Secretkey;
                var customerService = new Stripe.CustomerService();
                var createOptions = new Stripe.CustomerCreateOptions()
                {
                    Email = Email,
                    Description = name,
                    Metadata = new Dictionary<string, string>() { { "UserType", userType } },
                };
                var customer = await customerService.CreateAsync(createOptions);
                UserID = customer.Id;
            }
            catch (Exception ex)
            {
                UserID = "";
            }
            return UserID;
        }
        /// <summary>
        /// The filter requires both the sub-login id and the parent id, so a sub-login is found
        /// only under its own parent. No match returns null from FirstOrDefault, while an exception
        /// returns a new empty entity, so callers must handle both.
        /// </summary>
        public UserCompany GetSubLogInDetailBySubLogInId(string subLogInID,string userCompanyID)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                userCompanyDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == subLogInID && m.ParentID==userCompanyID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                userCompanyDetail = new UserCompany();
            }
            return userCompanyDetail;
        }
        /// <summary>
        /// Loads the record by id alone, without checking the parent, and overwrites it from the
        /// DTO. Returns the updated entity, or an empty one when no non-deleted record matches or
        /// an exception occurs.
        /// </summary>
        public UserCompany UpdateSubLogInUserCompany(string id, UserCompanyDto objUserCompany)
        {
            UserCompany objUser = new UserCompany();
            try
            {
                UserCompany objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objDetail != null && !string.IsNullOrEmpty(objDetail._id))
                {
                    // Same lookup rule as on create. An unresolvable country or industry id leaves
                    // the stored values untouched instead of clearing them.
                    if (!string.IsNullOrEmpty(objUserCompany.Country))
                    {
                        var CountryDetail = _genericListing.Find(x => x._id == objUserCompany.Country && x.IsDeleted == false).FirstOrDefault();
                        if (CountryDetail != null)
                        {
                            objDetail.Country = objUserCompany.Country;
                            objDetail.CountryDetail = CountryDetail;
                        }
                    }
                    if (!string.IsNullOrEmpty(objUserCompany.IndustryType))
                    {
                        var IndustryTypeDetail = _genericListing.Find(x => x._id == objUserCompany.IndustryType && x.IsDeleted == false).FirstOrDefault();
                        if (IndustryTypeDetail != null)
                        {
                            objDetail.IndustryType = objUserCompany.IndustryType;
                            objDetail.IndustryTypeDetail = IndustryTypeDetail;
                        }
                    }
                    // These fields are copied unconditionally, so a DTO that omits a value such as
                    // LastName clears it in the stored document.
                    objDetail.Name = objUserCompany.Name;
                    objDetail.LastName = objUserCompany.LastName;
                    objDetail.Email = objUserCompany.Email;
                    objDetail.RegistrationType = objUserCompany.RegistrationType;
                    // An empty password keeps the stored one. This changes only the database
                    // field; the Auth0 password is changed separately through UpdateAuth0Password.
                    if (!string.IsNullOrEmpty(objUserCompany.Password))
                    {
                        objDetail.Password = objUserCompany.Password;
                    }
                    objDetail.ProfilePicture = objUserCompany.ProfilePicture;
                    objDetail.LogoPath = objUserCompany.LogoPath;
                    objDetail.Description = objUserCompany.Description;
                    objDetail.ContactNo = objUserCompany.ContactNo;
                    objDetail.Website = objUserCompany.Website;
                    objDetail.HouseNo = objUserCompany.HouseNo;
                    objDetail.Street = objUserCompany.Street;
                    objDetail.Postcode = objUserCompany.Postcode;
                    objDetail.City = objUserCompany.City;
                    objDetail.State = objUserCompany.State;
                    objDetail.Gender = objUserCompany.Gender;
                    objDetail.DOB = objUserCompany.DOB;
                    objDetail.RegistrationMethod = objUserCompany.RegistrationMethod;
                    objDetail.UserType = objUserCompany.UserType;
                    objDetail.UpdatedBy = objUserCompany.UpdatedBy;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsDeleted = false;
                    objDetail.IsPublishedLogo = objUserCompany.IsPublishedLogo;
                    // ParentID comes from the DTO, so sending it empty turns the record into a
                    // top-level account, and the branch below then keeps the DTO's white-label
                    // name.
                    objDetail.ParentID = objUserCompany.ParentID;
                    objDetail.TransactionID = objUserCompany.TransactionID;
                    objDetail.IsPayment = objUserCompany.IsPayment;
                    objDetail.IsWeb = objUserCompany.IsWeb;
                    // For example, ParentID "" with WhiteLabellingName "Acme" stores "Acme", while
                    // any non-empty ParentID stores "".
                    if (string.IsNullOrEmpty(objDetail.ParentID))
                    {
                        objDetail.WhiteLabellingName = objUserCompany.WhiteLabellingName;
                    }
                    else
                    {
                        objDetail.WhiteLabellingName = "";
                    }
                    // The whole document is replaced. Auth0ID, StripeCustomerID, CreatedBy and
                    // CreatedDate survive only because objDetail was loaded from the database and
                    // never reassigned.
                    _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    objUser = objDetail;
                }
            }
            catch (Exception ex)
            {
                objUser = new UserCompany();
            }
            return objUser;
        }
        /// <summary>
        /// Returns true for any non-empty name once the delete call completes, whether or not the
        /// blob existed. Returns false for an empty name or on an exception, and exceptions are
        /// also written to the error log collection.
        /// </summary>
        public async Task<bool> RemovedBlobFileAsync(string fileName)
        {
            bool status = false;
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    var connectionString = Configuration.GetValue<string>("BlobStorage:StorageConnectionString");
                    var storageAccount = CloudStorageAccount.Parse(connectionString);
                    var blobClient = storageAccount.CreateCloudBlobClient();
                    var containerName = Configuration.GetValue<string>("BlobStorage:StorageContainerName");
                    var container = blobClient.GetContainerReference(containerName);
                    // GetBlobReference only builds a local reference; the storage service is
                    // contacted first by DeleteIfExistsAsync, whose true or false result is
                    // ignored.
                    var blob = container.GetBlobReference(fileName);
                    if (blob != null)
                    {
                        bool result = await blob.DeleteIfExistsAsync();
                    }
                    status = true;
                }
            }
            catch (Exception ex)
            {
                // The log entry records only the exception message and a fixed short description,
                // with an empty UpdatedBy.
                ErrorLog objError = new ErrorLog();
                objError.UpdatedBy = "";
                objError.UpdatedDate = DateTime.Now;
                objError.CreatedDate = DateTime.Now;
                objError.FullDescription = ex.Message.ToString();
                objError.ShortDescription = "Removed BlobFile Async Error Usercompany";
                _errorLog.InsertOne(objError);
                status = false;
            }
            return status;
        }
        /// <summary>
        /// Uses the same token flow as Createauth0User and returns true only when the Management
        /// API delete call completes without throwing.
        /// </summary>
        public async Task<bool> DeleteAuth0User(string Auth0UserID)
        {
            bool status = false;
            try
            {
                var baseAddress = Configuration.GetSection("Auth0").GetSection("BaseAddress").Value;
                var grant_type = Configuration.GetSection("Auth0").GetSection("grant_type").Value;
                var client_id = Configuration.GetSection("Auth0").GetSection("client_id").Value;
                var client_secret = Configuration.GetSection("Auth0").GetSection("client_secret").Value;
                var audience = Configuration.GetSection("Auth0").GetSection("audience").Value;
                var scope = Configuration.GetSection("Auth0").GetSection("scope").Value;
                var companyId = Configuration.GetSection("Auth0").GetSection("companyId").Value;
                var fakeId = Configuration.GetSection("Auth0").GetSection("fakeId").Value;
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);
                    var response = await client.PostAsync("oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        {"grant_type",grant_type},
                        {"client_id",client_id},
                        {"client_secret",client_secret},
                        {"audience",audience},
                        {"scope",scope}
                    }));
                    var content1 = await response.Content.ReadAsStringAsync();
                    dynamic tokenDetail = Newtonsoft.Json.Linq.JObject.Parse(content1);
                    string authToken = tokenDetail["access_token"].Value;
                    using (var mgmtClient = new ManagementApiClient(authToken, new Uri(audience)))
                    {
                        await mgmtClient.Users.DeleteAsync(Auth0UserID);
                    }
                    status = true;
                }
            }
            catch (Exception ex)
            {
                status = false;
            }
            return status;
        }
        /// <summary>
        /// Fetches a fresh management token in the same way and returns true once the update call
        /// completes, false on any exception.
        /// </summary>
        public async Task<bool> UpdateAuth0Password(string Email, string password, string Auth0UserID)
        {
            bool status = false;
            try
            {
                var baseAddress = Configuration.GetSection("Auth0").GetSection("BaseAddress").Value;
                var grant_type = Configuration.GetSection("Auth0").GetSection("grant_type").Value;
                var client_id = Configuration.GetSection("Auth0").GetSection("client_id").Value;
                var client_secret = Configuration.GetSection("Auth0").GetSection("client_secret").Value;
                var audience = Configuration.GetSection("Auth0").GetSection("audience").Value;
                var scope = Configuration.GetSection("Auth0").GetSection("scope").Value;
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseAddress);
                    var response = await client.PostAsync("oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        {"grant_type",grant_type},
                        {"client_id",client_id},
                        {"client_secret",client_secret},
                        {"audience",audience},
                        {"scope",scope}
                    }));
                    var content = await response.Content.ReadAsStringAsync();
                    dynamic tokenDetail = Newtonsoft.Json.Linq.JObject.Parse(content);
                    string authToken = tokenDetail["access_token"].Value;
                    using (var mgmtClient = new ManagementApiClient(authToken, new Uri(audience)))
                    {
                        // Only Password is set on the update request, so the Auth0 user's other
                        // attributes are left as they are.
                        await mgmtClient.Users.UpdateAsync(Auth0UserID, new Auth0.ManagementApi.Models.UserUpdateRequest() { Password = password });
                    }
                    status = true;
                }
            }
            catch (Exception ex)
            {
                status = false;
            }
            return status;
        }
    }
}
