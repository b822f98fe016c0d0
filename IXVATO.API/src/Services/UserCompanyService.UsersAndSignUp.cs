/*
 * Looks up, creates and updates user accounts stored as UserCompany documents in the _userCompany
 * MongoDB collection, using the _roleDetail, _genericListing and _userPackage collections to fill
 * in related details. The read methods pick one non-deleted document by email, login-channel flag
 * (IsWeb) or id and copy it into a UserCompanyDto. They then attach the linked role, and in the
 * two fuller variants the industry and country listings, when those ids are set. The write methods
 * load a document, change a few fields in memory and store it back with ReplaceOne. Every method
 * catches all exceptions and returns an empty object, false, an error response or an empty list
 * instead of throwing.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Core.Configuration;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using IXVATO.API.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace IXVATO.API.Services
{
    public partial class UserCompanyService
    {

        /// <summary>
        /// Returns the first non-deleted account with IsWeb false whose email matches
        /// case-insensitively, plus its role. If no account matches or any exception occurs, the
        /// result is a new UserCompanyDto with default fields rather than null, so callers should
        /// test a field such as _id.
        /// </summary>
        public UserCompanyDto GetFullUserDetailByEmailAddress(string email)
        {
            UserCompanyDto objModel = new UserCompanyDto();
            try
            {
                UserCompanyDto retval = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n.Email.ToLower() == email.ToLower() && n.IsWeb == false).Select(n => new UserCompanyDto()
                {
                    _id = n._id,
                    Id = n._id,
                    Name = n.Name,
                    LastName = n.LastName,
                    Email = n.Email,
                    IndustryType = n.IndustryType,
                    RegistrationType = n.RegistrationType,
                    ProfilePicture = n.ProfilePicture,
                    LogoPath = n.LogoPath,
                    Description = n.Description,
                    ContactNo = n.ContactNo,
                    Website = n.Website,
                    HouseNo = n.HouseNo,
                    Street = n.Street,
                    Postcode = n.Postcode,
                    City = n.City,
                    State = n.State,
                    Country = n.Country,
                    Gender = n.Gender,
                    DOB = n.DOB,
                    RegistrationMethod = n.RegistrationMethod,
                    UserType = n.UserType,
                    RoleId = n.RoleId,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsDeleted = n.IsDeleted,
                    UUID = n.UUID,
                    IsPublishedLogo = n.IsPublishedLogo,
                    ParentID = n.ParentID,
                    TransactionID = n.TransactionID,
                    IsPayment = n.IsPayment
                }).FirstOrDefault();
                if (retval != null)
                {
                    // RoleDetail is attached only when RoleId is set and points to a non-deleted
                    // role; otherwise it is left unset while the rest of the account is still
                    // returned.
                    if (!string.IsNullOrEmpty(retval.RoleId))
                    {
                        RoleDto role = _roleDetail.AsQueryable().Where(n => n.IsDeleted == false && n._id == retval.RoleId).Select(n => new RoleDto()
                        {
                            _id = n._id,
                            RoleName = n.RoleName,
                            IsSystemRole = n.IsSystemRole,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDeleted = n.IsDeleted,
                            IsSubLoginUser = n.IsSubLoginUser
                        }).FirstOrDefault();
                        if (role != null)
                        {
                            retval.RoleDetail = role;
                        }
                    }
                    objModel = retval;
                }
            }
            catch (Exception)
            {
                objModel = new UserCompanyDto();
            }

            return objModel;
        }
        /// <summary>
        /// Despite the name, the lookup uses Email and IsWeb, and the email match is exact and
        /// case-sensitive. Besides the role, this variant also attaches the industry and country
        /// listings and computes IsPackageActive.
        /// </summary>
        public UserCompanyDto GetFullUserDetailByAuth0ID(string Email, bool IsWeb)
        {
            UserCompanyDto objModel = new UserCompanyDto();
            try
            {
                UserCompanyDto retval = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n.Email == Email && n.IsWeb == IsWeb).Select(n => new UserCompanyDto()
                {
                    _id = n._id,
                    Id = n._id,
                    Name = n.Name,
                    LastName = n.LastName,
                    Email = n.Email,
                    IndustryType = n.IndustryType,
                    RegistrationType = n.RegistrationType,
                    ProfilePicture = n.ProfilePicture,
                    LogoPath = n.LogoPath,
                    Description = n.Description,
                    ContactNo = n.ContactNo,
                    Website = n.Website,
                    HouseNo = n.HouseNo,
                    Street = n.Street,
                    Postcode = n.Postcode,
                    City = n.City,
                    State = n.State,
                    Country = n.Country,
                    Gender = n.Gender,
                    DOB = n.DOB,
                    RegistrationMethod = n.RegistrationMethod,
                    UserType = n.UserType,
                    RoleId = n.RoleId,
                    CreatedBy = n.CreatedBy,
                    UpdatedBy = n.UpdatedBy,
                    CreatedDate = n.CreatedDate,
                    UpdatedDate = n.UpdatedDate,
                    IsDeleted = n.IsDeleted,
                    UUID = n.UUID,
                    IsPublishedLogo = n.IsPublishedLogo,
                    ParentID = n.ParentID,
                    TransactionID = n.TransactionID,
                    IsPayment = n.IsPayment,
                    Auth0ID = n.Auth0ID,
                    IsActive = n.IsActive,
                    StripeCustomerID = n.StripeCustomerID,
                    IsWeb=n.IsWeb,
                    IsCancelAccount = n.IsCancelAccount
                }).FirstOrDefault();
                // The account is returned only when both _id and RoleId are non-empty. A matching
                // account with an empty RoleId falls through, and the caller gets the empty
                // default DTO as if nothing matched.
                if (retval != null && !string.IsNullOrEmpty(retval._id) && !string.IsNullOrEmpty(retval.RoleId))
                {
                    RoleDto role = _roleDetail.AsQueryable().Where(n => n.IsDeleted == false && n._id == retval.RoleId).Select(n => new RoleDto()
                    {
                        _id = n._id,
                        RoleName = n.RoleName,
                        IsSystemRole = n.IsSystemRole,
                        CreatedBy = n.CreatedBy,
                        UpdatedBy = n.UpdatedBy,
                        CreatedDate = n.CreatedDate,
                        UpdatedDate = n.UpdatedDate,
                        IsDeleted = n.IsDeleted,
                        IsSubLoginUser = n.IsSubLoginUser
                    }).FirstOrDefault();
                    if (role != null)
                    {
                        retval.RoleDetail = role;
                    }
                    if (!string.IsNullOrEmpty(retval.IndustryType))
                    {
                        // The industry listing must belong to this same account (UserCompanyID
                        // equals the account's _id) as well as match the stored IndustryType id. A
                        // listing owned by another account is not attached.
                        GenericListingDto IndustryDetail = _genericListing.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == retval._id && n._id == retval.IndustryType).Select(n => new GenericListingDto()
                        {
                            _id = n._id,
                            UserCompanyID = n.UserCompanyID,
                            Category = n.Category,
                            Name = n.Name,
                            OtherName = n.OtherName,
                            Description = n.Description,
                            ParentID = n.ParentID,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDefault = n.IsDefault,
                            IsDeleted = n.IsDeleted
                        }).FirstOrDefault();
                        if (IndustryDetail != null)
                        {
                            retval.IndustryTypeDetail = IndustryDetail;
                        }
                    }
                    if (!string.IsNullOrEmpty(retval.Country))
                    {
                        // The same ownership rule applies to the country listing: its
                        // UserCompanyID must equal this account's _id.
                        GenericListingDto CountryDetail = _genericListing.AsQueryable().Where(n => n.IsDeleted == false && n.UserCompanyID == retval._id && n._id == retval.Country).Select(n => new GenericListingDto()
                        {
                            _id = n._id,
                            UserCompanyID = n.UserCompanyID,
                            Category = n.Category,
                            Name = n.Name,
                            OtherName = n.OtherName,
                            Description = n.Description,
                            ParentID = n.ParentID,
                            CreatedBy = n.CreatedBy,
                            UpdatedBy = n.UpdatedBy,
                            CreatedDate = n.CreatedDate,
                            UpdatedDate = n.UpdatedDate,
                            IsDefault = n.IsDefault,
                            IsDeleted = n.IsDeleted
                        }).FirstOrDefault();
                        if (CountryDetail != null)
                        {
                            retval.CountryDetail = CountryDetail;
                        }
                    }
                    // IsPackageActive ends up false only for a top-level account (empty ParentID)
                    // whose role name is "admin" in any case and which has no active, non-deleted
                    // package. For example, an admin with two packages, both IsActive false, gets
                    // false. A child account, or a top-level account with any other role or no
                    // attached role, gets true without checking packages.
                    if (string.IsNullOrEmpty(retval.ParentID))
                    {
                        if (retval.RoleDetail != null && !string.IsNullOrEmpty(retval.RoleDetail.RoleName) && retval.RoleDetail.RoleName.ToLower() == "admin")
                        {
                            // All non-deleted packages of the account are loaded into memory, and
                            // the active-package filter below runs on that list rather than in the
                            // database.
                            List<UserPackage> lstUserPackage = _userPackage.AsQueryable().Where(x => x.UserCompanyID == retval._id && x.IsDeleted == false).ToList();
                            if (lstUserPackage.Count() > 0)
                            {
                                // Of the active packages, the one with the newest CreatedDate is
                                // taken. Any active package with a non-empty _id is enough to set
                                // the flag.
                                UserPackage ActivePacakge = lstUserPackage.Where(x => x.IsActive == true).OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                                if (ActivePacakge != null && !string.IsNullOrEmpty(ActivePacakge._id))
                                {
                                    retval.IsPackageActive = true;
                                }
                            }
                        }
                        else
                        {
                            retval.IsPackageActive = true;
                        }
                    }
                    else
                    {
                        retval.IsPackageActive = true;
                    }
                    objModel = retval;
                }
            }
            catch (Exception)
            {
                objModel = new UserCompanyDto();
            }

            return objModel;
        }

        /// <summary>
        /// Loads the account by its _id and attaches role, industry and country details, converting
        /// entities to DTOs through _mapper. A missing or deleted account, or any exception, yields
        /// an empty UserCompanyDto.
        /// </summary>
        public UserCompanyDto AppGetFullUserDetailByID(string id)
        {
            UserCompanyDto objModel = new UserCompanyDto();
            try
            {
                // Unlike the email lookups, this query applies no IsWeb filter, so accounts from
                // either login channel are found.
                UserCompany n = _userCompany.Find(x => x.IsDeleted == false && x._id == id).FirstOrDefault();
                if (n != null && !string.IsNullOrEmpty(n._id))
                {
                    UserCompanyDto retval = new UserCompanyDto()
                    {
                        _id = n._id,
                        Id = n._id,
                        Name = n.Name,
                        LastName = n.LastName,
                        Email = n.Email,
                        IndustryType = n.IndustryType,
                        RegistrationType = n.RegistrationType,
                        ProfilePicture = n.ProfilePicture,
                        LogoPath = n.LogoPath,
                        Description = n.Description,
                        ContactNo = n.ContactNo,
                        Website = n.Website,
                        HouseNo = n.HouseNo,
                        Street = n.Street,
                        Postcode = n.Postcode,
                        City = n.City,
                        State = n.State,
                        Country = n.Country,
                        Gender = n.Gender,
                        DOB = n.DOB,
                        RegistrationMethod = n.RegistrationMethod,
                        UserType = n.UserType,
                        RoleId = n.RoleId,
                        CreatedBy = n.CreatedBy,
                        UpdatedBy = n.UpdatedBy,
                        CreatedDate = n.CreatedDate,
                        UpdatedDate = n.UpdatedDate,
                        IsDeleted = n.IsDeleted,
                        UUID = n.UUID,
                        IsPublishedLogo = n.IsPublishedLogo,
                        ParentID = n.ParentID,
                        TransactionID = n.TransactionID,
                        IsPayment = n.IsPayment,
                        IsActive = n.IsActive,
                        IsWeb = n.IsWeb,
                        IsCancelAccount = n.IsCancelAccount
                    };
                    if (!string.IsNullOrEmpty(retval.RoleId))
                    {
                        // This uses the full Role entity and _mapper instead of an in-query
                        // projection, so which fields reach RoleDto depends on the mapper
                        // configuration.
                        Role role = _roleDetail.Find(x => x.IsDeleted == false && x._id == retval.RoleId).FirstOrDefault();
                        if (role != null)
                        {
                            retval.RoleDetail = _mapper.Map<RoleDto>(role);
                        }
                    }
                    if (!string.IsNullOrEmpty(retval.IndustryType))
                    {
                        // This industry lookup checks only the listing id and IsDeleted. Unlike
                        // GetFullUserDetailByAuth0ID, it does not require the listing to belong to
                        // this account.
                        GenericListing IndustryDetail = _genericListing.Find(x => x._id == retval.IndustryType && x.IsDeleted == false).FirstOrDefault();
                        if (IndustryDetail != null)
                        {
                            retval.IndustryTypeDetail = _mapper.Map<GenericListingDto>(IndustryDetail);
                        }
                    }
                    if (!string.IsNullOrEmpty(retval.Country))
                    {
                        GenericListing CountryDetail = _genericListing.Find(x => x._id == retval.Country && x.IsDeleted == false).FirstOrDefault();
                        if (CountryDetail != null)
                        {
                            retval.CountryDetail = _mapper.Map<GenericListingDto>(CountryDetail);
                        }
                    }
                    objModel = retval;
                }
            }
            catch (Exception)
            {
                objModel = new UserCompanyDto();
            }

            return objModel;
        }

        /// <summary>
        /// Creates a new web-login account with the first non-deleted role named "admin" in any
        /// case. It stores the account only after CreatstripeUser returns a non-empty id. When
        /// there is no such role or no id comes back, nothing is inserted and a blank UserCompany
        /// is returned, so callers need to check the returned fields.
        /// </summary>
        public async Task<UserCompany> AuthCreateUserCompany(AuthUserModel objAuthUserModel)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                Role RoleData = _roleDetail.Find(x => x.RoleName.ToLower() == "admin" && x.IsDeleted == false).FirstOrDefault();
                if (RoleData != null)
                {
                    // The external customer id is created before the database insert. If the
                    // insert later throws, that id has already been obtained, but the returned
                    // object is reset to blank.
                    string StriepCustomerID = await CreatstripeUser(objAuthUserModel.Email, objAuthUserModel.Name, RoleData.RoleName);
                    if (!string.IsNullOrEmpty(StriepCustomerID))
                    {
                        userCompanyDetail.RoleId = RoleData._id;
                        // The whole Role entity is stored inside the account document.
                        // getadminandallsubuser filters on this embedded RoleDetail.RoleName.
                        userCompanyDetail.RoleDetail = RoleData;
                        userCompanyDetail.Name = objAuthUserModel.Name;
                        userCompanyDetail.LastName = "";
                        userCompanyDetail.Email = objAuthUserModel.Email;
                        userCompanyDetail.IndustryType = "";
                        userCompanyDetail.RegistrationType = "";
                        // A random GUID string is stored as the password, so the account has no
                        // password the user knows until one is set, for example through
                        // SaveResetPasswordByEmail.
                        userCompanyDetail.Password = Guid.NewGuid().ToString();
                        userCompanyDetail.ProfilePicture = "";
                        userCompanyDetail.LogoPath = "";
                        userCompanyDetail.Description = "";
                        userCompanyDetail.ContactNo = "";
                        userCompanyDetail.Website = "";
                        userCompanyDetail.HouseNo = "";
                        userCompanyDetail.Street = "";
                        userCompanyDetail.Postcode = "";
                        userCompanyDetail.City = "";
                        userCompanyDetail.State = "";
                        userCompanyDetail.Country = "";
                        userCompanyDetail.Gender = "";
                        userCompanyDetail.RegistrationMethod = "";
                        userCompanyDetail.UserType = "";
                        userCompanyDetail.CreatedBy = "";
                        userCompanyDetail.CreatedDate = DateTime.Now;
                        userCompanyDetail.UpdatedBy = "";
                        userCompanyDetail.UpdatedDate = DateTime.Now;
                        userCompanyDetail.IsDeleted = false;
                        userCompanyDetail.UUID = "";
                        userCompanyDetail.IsPublishedLogo = false;
                        // ParentID is set to an empty string, so this account counts as top-level
                        // in the IsPackageActive rule and in any ParentID == "" query.
                        userCompanyDetail.ParentID = "";
                        userCompanyDetail.IsActive = true;
                        userCompanyDetail.FCMToken = objAuthUserModel.FCMToken;
                        userCompanyDetail.Auth0ID = objAuthUserModel.Auth0ID;
                        userCompanyDetail.StripeCustomerID = StriepCustomerID;
                        // IsWeb true keeps this account out of GetFullUserDetailByEmailAddress,
                        // which only matches IsWeb false.
                        userCompanyDetail.IsWeb = true;
                        userCompanyDetail.WhiteLabellingName = "";
                        userCompanyDetail.IsPublishedBarding = false;
                        userCompanyDetail.IsPublishedTagLine = false;
                        _userCompany.InsertOne(userCompanyDetail);
                    }
                }
            }
            catch (Exception)
            {
                userCompanyDetail = new UserCompany();
            }
            return userCompanyDetail;
        }
        /// <summary>
        /// Sets a new password on the first non-deleted account whose email matches
        /// case-insensitively, without regard to IsWeb. The result goes into a ResponseModel whose
        /// ResponseType is "Success" or "Error".
        /// </summary>
        public ResponseModel SaveResetPasswordByEmail(ResetPasswordModel objModel)
        {
            ResponseModel objResponseModel = new ResponseModel();
            try
            {
                if (objModel != null && !string.IsNullOrEmpty(objModel.Email))
                {
                    // If accounts with the same email exist for both login channels, only the
                    // first one returned by the query is updated.
                    UserCompany userDetail = _userCompany.Find(x => x.IsDeleted == false && x.Email.ToLower() == objModel.Email.ToLower()).FirstOrDefault();
                    if (userDetail != null)
                    {
                        // The password value is stored exactly as supplied in objModel.Password,
                        // with no transformation here.
                        userDetail.Password = objModel.Password;
                        userDetail.UpdatedDate = DateTime.Now;
                        // ReplaceOne writes back the whole document read above, so any field
                        // changed elsewhere between the Find and this call is replaced by the
                        // values read here.
                        _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                        objResponseModel._id = userDetail._id;
                        objResponseModel.ResponseType = "Success";
                        objResponseModel.Message = "Reset password Updated Successfully.";
                    }
                    else
                    {
                        objResponseModel.ResponseType = "Error";
                        objResponseModel.Message = "Please Enter Valid Email Address..";
                    }
                }
                else
                {
                    objResponseModel.ResponseType = "Error";
                    objResponseModel.Message = "Please insert all fields.";
                }
            }
            catch (Exception ex)
            {
                // Errors are not thrown. The exception message is passed back in the response for
                // the caller to show or log.
                objResponseModel.ResponseType = "Error";
                objResponseModel.Message = ex.Message;
            }
            return objResponseModel;
        }

        /// <summary>
        /// Sets IsActive on a non-deleted account and records userCompanyID as the updater. It
        /// returns true only when the account was found and the replace call did not throw. A
        /// deleted or unknown id returns false.
        /// </summary>
        public bool UpdateUserActiveAndDeActiveByUserID(string id, bool isActive, string userCompanyID)
        {
            bool retval = false;
            try
            {
                UserCompany UserDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (UserDetail != null)
                {
                    UserDetail.IsActive = isActive;
                    UserDetail.UpdatedDate = DateTime.Now;
                    UserDetail.UpdatedBy = userCompanyID;
                    _userCompany.ReplaceOne(m => m._id == UserDetail._id, UserDetail);
                    retval = true;
                }
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Builds value/label pairs (account _id and email) for a selection list. When isadmin is
        /// true, the account given by userCompanyID comes first. Its non-deleted children whose
        /// embedded role name is "subuser", in any case, follow in the order the database returns
        /// them.
        /// </summary>
        public List<SelectLabelandValue> getadminandallsubuser(string userCompanyID, bool isadmin)
        {
            List<SelectLabelandValue> retval = new List<SelectLabelandValue>();
            try
            {
                if (isadmin)
                {
                    // If the admin account is missing or deleted, only the child entries are
                    // returned.
                    SelectLabelandValue admin = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n._id == userCompanyID).Select(n => new SelectLabelandValue()
                    {
                        value = n._id,
                        label = n.Email
                    }).FirstOrDefault();
                    if (admin != null)
                    {
                        retval.Add(admin);
                    }
                }
                // The role test reads the RoleDetail stored inside each child document, not the
                // roles collection. A child whose embedded RoleDetail is missing or stale may not
                // be listed even if its RoleId is set.
                List<SelectLabelandValue> subuser = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && n.ParentID == userCompanyID && n.RoleId != null && n.RoleId != "" && n.RoleDetail.RoleName.ToLower() == "subuser").Select(n => new SelectLabelandValue()
                {
                    value = n._id,
                    label = n.Email
                }).ToList();
                if (subuser.Count > 0)
                {
                    retval.AddRange(subuser);
                }
            }
            catch (Exception)
            {
                retval = new List<SelectLabelandValue>();
            }
            return retval;
        }

        /// <summary>
        /// Returns true when a non-deleted account with exactly this email (case-sensitive) and
        /// IsWeb value exists. Any exception is reported as false, the same as not found.
        /// </summary>
        public bool checkUserbyEmail(string Email, bool IsWeb)
        {
            bool objModel = false;
            try
            {
                var UserDetail = _userCompany
                     .AsQueryable()
                     .Where(x => x.IsWeb == IsWeb && x.Email == Email && x.IsDeleted == false).FirstOrDefault();
                if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                {
                    objModel = true;
                }
            }
            catch (Exception)
            {
                objModel = false;
            }
            return objModel;
        }
        /// <summary>
        /// The return value is inverted relative to the name. It gives false only when a
        /// non-deleted account with this id has IsLock set to true, and true otherwise.
        /// </summary>
        public bool CheckUserIslock(string UserID)
        {
            // The default true also covers an unknown or deleted id and any exception, so only a
            // positively found lock produces false.
            bool objModel = true;
            try
            {
                var UserDetail = _userCompany
                     .AsQueryable()
                     .Where(x => x.IsDeleted == false && x._id == UserID && x.IsLock == true).FirstOrDefault();
                if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                {
                    objModel = false;
                }
            }
            catch (Exception)
            {
                objModel = true;
            }
            return objModel;
        }

        /// <summary>
        /// Cancels an account by marking it deleted rather than removing it, recording the
        /// account's own id as UpdatedBy.
        /// </summary>
        public bool usercancelaccount(string id)
        {
            bool retval = false;
            try
            {
                // The lookup ignores IsDeleted, so cancelling an already-cancelled account still
                // finds it, rewrites it and returns true.
                UserCompany userdetail = _userCompany.AsQueryable().Where(x => x._id == id).FirstOrDefault();
                if (userdetail != null && !string.IsNullOrEmpty(userdetail._id))
                {
                    userdetail.IsDeleted = true;
                    userdetail.UpdatedDate = DateTime.Now;
                    userdetail.UpdatedBy = id;
                    _userCompany.ReplaceOne(m => m._id == userdetail._id, userdetail);
                    retval = true;
                }
            }
            catch (Exception)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Returns every non-deleted account whose ParentID equals userCompanyID, whatever its
        /// role, oldest CreatedDate first. Passing an empty string matches top-level accounts such
        /// as those created by AuthCreateUserCompany, whose ParentID is "".
        /// </summary>
        public List<UserCompany> GetAllSubLogInUser(string userCompanyID)
        {
            List<UserCompany> lstUser = new List<UserCompany>();
            try
            {
                var filter = Builders<UserCompany>.Filter.Where(m => m.IsDeleted == false && m.ParentID == userCompanyID);
                // Sorting happens in memory after all matching documents are fetched, not in the
                // database query.
                List<UserCompany> SubUser = _userCompany.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
                if (SubUser != null && SubUser.Count > 0)
                {
                    lstUser.AddRange(SubUser);
                }
            }
            catch (Exception)
            {
                lstUser = new List<UserCompany>();
            }
            return lstUser;
        }
    }
}
