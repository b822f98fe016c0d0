/*
 * Handles the mobile-app side of UserCompany accounts stored in MongoDB: sign-up (social, plain
 * and external-auth), profile, password and push-token updates, email checks, credential lookup,
 * and admin user listings enriched with profile image and package name. The methods share the
 * partial class's collection fields (_userCompany, _roleDetail, _genericListing, _fileUpload,
 * _userPackage, _systemPackage) and _mapper, and every read shown filters out records with
 * IsDeleted set. The creation paths first resolve the "mobileuser" role and insert a document only
 * when that role exists. Every method catches all exceptions and returns an empty object, empty
 * string, false or empty list, so a caller cannot tell a failure from a not-found result.
 */
using System.Web;
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using EmailLayer;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using Newtonsoft.Json;
using Stripe;
using Stripe.Checkout;

namespace IXVATO.API.Services
{
    public partial class UserCompanyService
    {
        #region  Facebook SignUp

        /// <summary>
        /// Builds and inserts a mobile-user record from a social sign-up DTO, requiring a non-empty
        /// UUID. It returns the inserted instance on success, or a blank UserCompany when the UUID
        /// is missing, the role is absent or any step throws. Unlike the Instagram variant, it does
        /// not copy IsPublishedLogo, so that flag keeps the entity's default.
        /// </summary>
        public UserCompany AppCreateUserCompanyByFaceBook(UserCompanyDto objUserCompany)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                // A null or empty UUID skips everything, so no document is written and the blank
                // object from the line above is returned.
                if (!string.IsNullOrEmpty(objUserCompany.UUID))
                {
                    // The stored role name is lowercased before comparing, so "MobileUser" or
                    // "MOBILEUSER" in the role collection both match. When several match,
                    // FirstOrDefault takes whichever the driver returns first.
                    var RoleData = _roleDetail.Find(x => x.RoleName.ToLower() == "mobileuser" && x.IsDeleted == false).FirstOrDefault();
                    if (RoleData != null)
                    {
                        // Country is stored only if it names a non-deleted generic listing entry.
                        // An unknown id leaves both Country and CountryDetail at their defaults
                        // rather than saving the raw value.
                        if (!string.IsNullOrEmpty(objUserCompany.Country))
                        {
                            var CountryData = _genericListing.Find(x => x._id == objUserCompany.Country && x.IsDeleted == false).FirstOrDefault();
                            if (CountryData != null)
                            {
                                userCompanyDetail.Country = objUserCompany.Country;
                                userCompanyDetail.CountryDetail = CountryData;
                            }
                        }

                        // IndustryType follows the same rule as Country: it is copied together
                        // with its resolved listing document, or not copied at all.
                        if (!string.IsNullOrEmpty(objUserCompany.IndustryType))
                        {
                            var IndustryTypeData = _genericListing.Find(x => x._id == objUserCompany.IndustryType && x.IsDeleted == false).FirstOrDefault();
                            if (IndustryTypeData != null)
                            {
                                userCompanyDetail.IndustryType = objUserCompany.IndustryType;
                                userCompanyDetail.IndustryTypeDetail = IndustryTypeData;
                            }
                        }

                        // The role id and a full copy of the role document are both embedded. The
                        // listing methods below filter on RoleDetail.RoleName, so they rely on
                        // this embedded copy rather than a join.
                        userCompanyDetail.RoleId = RoleData._id;
                        userCompanyDetail.RoleDetail = RoleData;
                        userCompanyDetail.Name = objUserCompany.Name;
                        userCompanyDetail.LastName = objUserCompany.LastName;
                        userCompanyDetail.Email = objUserCompany.Email;
                        userCompanyDetail.RegistrationType = objUserCompany.RegistrationType;
                        // The password is stored exactly as received; GetUserByEmail later
                        // compares against this stored value with plain equality.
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
                        // CreatedDate and UpdatedDate both use local server time, not UTC, and may
                        // differ by the few ticks between the two calls.
                        userCompanyDetail.CreatedDate = DateTime.Now;
                        userCompanyDetail.UpdatedBy = objUserCompany.UpdatedBy;
                        userCompanyDetail.UpdatedDate = DateTime.Now;
                        userCompanyDetail.UUID = objUserCompany.UUID;
                        userCompanyDetail.IsDeleted = false;
                        userCompanyDetail.ParentID = objUserCompany.ParentID;
                        userCompanyDetail.TransactionID = objUserCompany.TransactionID;
                        userCompanyDetail.IsPayment = objUserCompany.IsPayment;

                        // The returned object is the same instance passed to InsertOne, so
                        // whatever the driver sets on it during the insert is visible to the
                        // caller.
                        _userCompany.InsertOne(userCompanyDetail);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception, including one after InsertOne succeeded, the caller gets a
                // fresh blank object even if a document was written.
                userCompanyDetail = new UserCompany();
            }

            return userCompanyDetail;
        }
        #endregion

        #region  Instagram SignUp

        /// <summary>
        /// Same flow as the Facebook sign-up, also requiring a non-empty UUID; the only extra field
        /// copied is IsPublishedLogo.
        /// </summary>
        public UserCompany AppCreateUserCompanyByInstagram(UserCompanyDto objUserCompany)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                // Without a UUID nothing is looked up or inserted, and a blank UserCompany is
                // returned.
                if (!string.IsNullOrEmpty(objUserCompany.UUID))
                {
                    var RoleData = _roleDetail.Find(x => x.RoleName.ToLower() == "mobileuser" && x.IsDeleted == false).FirstOrDefault();
                    if (RoleData != null)
                    {
                        if (!string.IsNullOrEmpty(objUserCompany.Country))
                        {
                            var CountryData = _genericListing.Find(x => x._id == objUserCompany.Country && x.IsDeleted == false).FirstOrDefault();
                            if (CountryData != null)
                            {
                                userCompanyDetail.Country = objUserCompany.Country;
                                userCompanyDetail.CountryDetail = CountryData;
                            }
                        }

                        if (!string.IsNullOrEmpty(objUserCompany.IndustryType))
                        {
                            var IndustryTypeData = _genericListing.Find(x => x._id == objUserCompany.IndustryType && x.IsDeleted == false).FirstOrDefault();
                            if (IndustryTypeData != null)
                            {
                                userCompanyDetail.IndustryType = objUserCompany.IndustryType;
                                userCompanyDetail.IndustryTypeDetail = IndustryTypeData;
                            }
                        }

                        userCompanyDetail.RoleId = RoleData._id;
                        userCompanyDetail.RoleDetail = RoleData;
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
                        userCompanyDetail.CreatedDate = DateTime.Now;
                        userCompanyDetail.UpdatedBy = objUserCompany.UpdatedBy;
                        userCompanyDetail.UpdatedDate = DateTime.Now;
                        userCompanyDetail.UUID = objUserCompany.UUID;
                        userCompanyDetail.IsDeleted = false;
                        userCompanyDetail.ParentID = objUserCompany.ParentID;
                        userCompanyDetail.TransactionID = objUserCompany.TransactionID;
                        userCompanyDetail.IsPayment = objUserCompany.IsPayment;
                        // This assignment is the one line that differs from the Facebook path.
                        userCompanyDetail.IsPublishedLogo = objUserCompany.IsPublishedLogo;

                        _userCompany.InsertOne(userCompanyDetail);
                    }
                }
            }
            catch (Exception ex)
            {
                userCompanyDetail = new UserCompany();
            }

            return userCompanyDetail;
        }
        #endregion

        #region App Create User Company

        /// <summary>
        /// Plain app registration: the same field mapping as the social paths, but with no UUID
        /// requirement, so a record is inserted whenever the mobileuser role exists.
        /// </summary>
        public UserCompany AppCreateUserCompany(UserCompanyDto objUserCompany)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                // If the role lookup finds nothing, the method returns a blank UserCompany and
                // writes nothing, which callers see the same as an exception.
                var RoleData = _roleDetail.Find(x => x.RoleName.ToLower() == "mobileuser" && x.IsDeleted == false).FirstOrDefault();
                if (RoleData != null)
                {
                    if (!string.IsNullOrEmpty(objUserCompany.Country))
                    {
                        var CountryData = _genericListing.Find(x => x._id == objUserCompany.Country && x.IsDeleted == false).FirstOrDefault();
                        if (CountryData != null)
                        {
                            userCompanyDetail.Country = objUserCompany.Country;
                            userCompanyDetail.CountryDetail = CountryData;
                        }
                    }

                    if (!string.IsNullOrEmpty(objUserCompany.IndustryType))
                    {
                        var IndustryTypeData = _genericListing.Find(x => x._id == objUserCompany.IndustryType && x.IsDeleted == false).FirstOrDefault();
                        if (IndustryTypeData != null)
                        {
                            userCompanyDetail.IndustryType = objUserCompany.IndustryType;
                            userCompanyDetail.IndustryTypeDetail = IndustryTypeData;
                        }
                    }

                    userCompanyDetail.RoleId = RoleData._id;
                    userCompanyDetail.RoleDetail = RoleData;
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
                    userCompanyDetail.CreatedDate = DateTime.Now;
                    userCompanyDetail.UpdatedBy = objUserCompany.UpdatedBy;
                    userCompanyDetail.UpdatedDate = DateTime.Now;
                    // UUID is copied even when null or empty. The admin listings below include
                    // only records whose UUID is null or "", so records created with a UUID do not
                    // appear there.
                    userCompanyDetail.UUID = objUserCompany.UUID;
                    userCompanyDetail.IsDeleted = false;
                    userCompanyDetail.ParentID = objUserCompany.ParentID;
                    userCompanyDetail.TransactionID = objUserCompany.TransactionID;
                    userCompanyDetail.IsPayment = objUserCompany.IsPayment;
                    // IsPublishedLogo is copied here as in the Instagram path.
                    userCompanyDetail.IsPublishedLogo = objUserCompany.IsPublishedLogo;

                    _userCompany.InsertOne(userCompanyDetail);
                }
            }
            catch (Exception ex)
            {
                userCompanyDetail = new UserCompany();
            }

            return userCompanyDetail;
        }
        #endregion

        #region Update User Company

        /// <summary>
        /// Overwrites six profile fields (name, last name, email, contact number, gender, DOB) on a
        /// non-deleted record with the given id, then replaces the whole document. UpdatedBy and
        /// UpdatedDate are left untouched. It returns the updated entity, or a blank one when the
        /// id is not found or an error occurs.
        /// </summary>
        public UserCompany AppUpdateUserCompany(string id, UserCompanyDto objUserCompany)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                UserCompany objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    // Values are copied unconditionally, so a null Name or Email in the DTO clears
                    // the stored value. Email uniqueness is not checked here;
                    // AppGetUserCompanyByEmailID does that check.
                    objDetail.Name = objUserCompany.Name;
                    objDetail.LastName = objUserCompany.LastName;
                    objDetail.Email = objUserCompany.Email;
                    objDetail.ContactNo = objUserCompany.ContactNo;
                    objDetail.Gender = objUserCompany.Gender;
                    objDetail.DOB = objUserCompany.DOB;
                    // ReplaceOne writes the full in-memory document back, so every other field
                    // keeps the value read by the Find above.
                    _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    userCompanyDetail = objDetail;
                }
            }
            catch (Exception ex)
            {
                userCompanyDetail = new UserCompany();
            }

            return userCompanyDetail;
        }
        #endregion

        #region Update User Company Password

        /// <summary>
        /// Sets a new password and the update audit fields on a non-deleted record, then replaces
        /// the document. It returns the updated entity or a blank one when the id is missing or an
        /// error occurs.
        /// </summary>
        public UserCompany AppUpdateUserCompanyPassword(string id, UserCompanyDto objUserCompany)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                UserCompany objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    // The password is stored as supplied in the DTO, matching how the create paths
                    // store it.
                    objDetail.Password = objUserCompany.Password;
                    objDetail.UpdatedBy = objUserCompany.UpdatedBy;
                    objDetail.UpdatedDate = DateTime.Now;
                    // The record was already found with IsDeleted false; this keeps that value in
                    // the replaced document.
                    objDetail.IsDeleted = false;
                    _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    userCompanyDetail = objDetail;
                }
            }
            catch (Exception ex)
            {
                userCompanyDetail = new UserCompany();
            }

            return userCompanyDetail;
        }
        #endregion

        #region Auth Create User Company
        /// <summary>
        /// Creates a mobile-user record for an externally authenticated user (Auth0ID plus FCM
        /// token). It inserts a document only after CreatstripeUser returns a non-empty customer
        /// id, which is stored on the record.
        /// </summary>
        public async Task<UserCompany> AppAuthCreateUserCompany(AuthUserModel objAuthUserModel)
        {
            UserCompany userCompanyDetail = new UserCompany();
            try
            {
                var RoleData = _roleDetail.Find(x => x.RoleName.ToLower() == "mobileuser" && x.IsDeleted == false).FirstOrDefault();
                if (RoleData != null)
                {
                    // The Stripe customer call runs before anything is inserted. When it returns
                    // null or empty, no document is written and the caller receives a blank
                    // UserCompany.
                    string StripeCustomerID = await CreatstripeUser(objAuthUserModel.Email, objAuthUserModel.Name, RoleData.RoleName);
                    if (!string.IsNullOrEmpty(StripeCustomerID))
                    {
                        userCompanyDetail.RoleId = RoleData._id;
                        userCompanyDetail.RoleDetail = RoleData;
                        userCompanyDetail.Name = objAuthUserModel.Name;
                        // Unused text fields are set to "" rather than null. The admin listings
                        // treat UUID "" the same as null, so these accounts are included there.
                        userCompanyDetail.LastName = "";
                        userCompanyDetail.Email = objAuthUserModel.Email;
                        userCompanyDetail.IndustryType = "";
                        userCompanyDetail.RegistrationType = "";
                        // The password is a random GUID string that the user never chooses, so
                        // GetUserByEmail matches this account only if that exact GUID is sent.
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
                        userCompanyDetail.ParentID = "";
                        // New auth accounts start active and marked as non-web (IsWeb false). The
                        // listing filter on IsWeb therefore groups them with other app users.
                        userCompanyDetail.IsActive = true;
                        userCompanyDetail.FCMToken = objAuthUserModel.FCMToken;
                        userCompanyDetail.Auth0ID = objAuthUserModel.Auth0ID;
                        userCompanyDetail.StripeCustomerID = StripeCustomerID;
                        userCompanyDetail.IsWeb = false;
                        userCompanyDetail.IsPublishedBarding = false;
                        userCompanyDetail.IsPublishedTagLine = false;
                        userCompanyDetail.WhiteLabellingName = "";

                        // DOB, CountryDetail and IndustryTypeDetail are not set on this path and
                        // keep the entity defaults in the stored document.
                        _userCompany.InsertOne(userCompanyDetail);
                    }
                }
            }
            catch (Exception ex)
            {
                userCompanyDetail = new UserCompany();
            }

            return userCompanyDetail;
        }
        #endregion

        #region Update FCMToken
        /// <summary>
        /// Stores a new push token on a non-deleted user and returns the stored token. It returns
        /// "" when the user is not found or an error occurs, and also when the new token itself is
        /// empty, so an empty result does not by itself signal failure.
        /// </summary>
        public string AppUpdateFCMToken(string Id, string FCMToken)
        {
            string sResult = "";
            try
            {
                UserCompany userDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == Id).FirstOrDefault();
                // The _id check guards against a matched document without an id before it is used
                // as the ReplaceOne filter.
                if (userDetail != null && !string.IsNullOrEmpty(userDetail._id))
                {
                    userDetail.FCMToken = FCMToken;
                    // The user is recorded as updating their own record, with their id written as
                    // UpdatedBy.
                    userDetail.UpdatedBy = Id;
                    userDetail.UpdatedDate = DateTime.Now;
                    _userCompany.ReplaceOne(m => m._id == userDetail._id, userDetail);
                    sResult = userDetail.FCMToken;
                }
            }
            catch (Exception ex)
            {
                sResult = "";
            }
            return sResult;
        }
        #endregion

        #region Get User Company By Email
        public bool AppGetUserCompanyByEmail(UserCompanyDto objUserCompany)
        {
            bool sResult = false;
            try
            {
                // Both sides are lowercased, so the stored Email and the incoming one are compared
                // without regard to case.
                UserCompany objDetail = _userCompany.Find(x => x.IsDeleted == false && x.Email.ToLower() == objUserCompany.Email.ToLower()).FirstOrDefault();
                if (objDetail == null)
                {
                    sResult = true;
                }
            }
            catch (Exception ex)
            {
                sResult = false;
            }
            return sResult;
        }
        #endregion

        #region Get User Company By EmailID
        /// <summary>
        /// Same availability check as above, but excludes the record whose _id equals the DTO's
        /// _id. A user keeping their own current email therefore gets true, while an email held by
        /// any other non-deleted user gives false.
        /// </summary>
        public bool AppGetUserCompanyByEmailID(UserCompanyDto objUserCompany)
        {
            bool sResult = false;
            try
            {
                // The _id inequality is what lets an edit form re-submit an unchanged email
                // without it being reported as taken.
                UserCompany objDetail = _userCompany.Find(x => x.IsDeleted == false && x._id != objUserCompany._id && x.Email.ToLower() == objUserCompany.Email.ToLower()).FirstOrDefault();
                if (objDetail == null)
                {
                    sResult = true;
                }
            }
            catch (Exception ex)
            {
                sResult = false;
            }
            return sResult;
        }
        #endregion

        #region Get User Company By ID
        /// <summary>
        /// Loads a non-deleted user by id and maps it to a DTO through AutoMapper. It returns an
        /// empty DTO, not null, when the id is unknown or mapping throws.
        /// </summary>
        public UserCompanyDto AppGetUserCompanyByID(string id)
        {
            UserCompanyDto objModel = new UserCompanyDto();
            try
            {
                UserCompany objDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objModel = _mapper.Map<UserCompanyDto>(objDetail);
                }
            }
            catch (Exception ex)
            {
                objModel = new UserCompanyDto();
            }
            return objModel;
        }
        #endregion

        #region Get User By Email
        /// <summary>
        /// Credential lookup: matches a non-deleted user by case-insensitive email and exact stored
        /// password. A wrong email or password returns null from FirstOrDefault, while an exception
        /// returns a blank UserCompany, so callers must handle both.
        /// </summary>
        public UserCompany GetUserByEmail(UserCompanyDto objUserCompany)
        {
            UserCompany objDetail = new UserCompany();
            try
            {
                objDetail = _userCompany.Find(x => x.IsDeleted == false && x.Email.ToLower() == objUserCompany.Email.ToLower() && x.Password == objUserCompany.Password).FirstOrDefault();
            }
            catch (Exception ex)
            {
                objDetail = new UserCompany();
            }
            return objDetail;
        }
        #endregion

        /// <summary>
        /// Admin listing of users who have no UUID and whose embedded role is neither superadmin
        /// nor subuser, newest UpdatedDate first. Each row is enriched with its profile image path
        /// and, if present, the package name and IsCash flag of its active user package.
        /// </summary>
        public List<UserPackageDetailDTO> GetAllUserCompanyWithSystemPackageDetail()
        {
            List<UserPackageDetailDTO> UserPackageDetailDTO = new List<UserPackageDetailDTO>();
            try
            {
                // The filter, projection and ordering are built on the MongoDB LINQ provider and
                // materialized by ToList. Role names are lowercased, so stored "SuperAdmin" is
                // excluded as well.
                UserPackageDetailDTO = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && (n.UUID == "" || n.UUID == null) && n.RoleDetail.RoleName.ToLower() != "superadmin" && n.RoleDetail.RoleName.ToLower() != "subuser")
                    .Select(n => new UserPackageDetailDTO
                    {
                        _id = n._id,
                        Name = n.Name,
                        LastName = n.LastName,
                        Email = n.Email,
                        PhoneNumber = n.ContactNo,
                        IsWeb = n.IsWeb,
                        CreatedDate = n.CreatedDate,
                        UpdatedDate = n.UpdatedDate
                    }).OrderByDescending(x => x.UpdatedDate).ToList();

                if (UserPackageDetailDTO != null && UserPackageDetailDTO.Count > 0)
                {
                    foreach (var item in UserPackageDetailDTO)
                    {
                        // The enrichment runs separate queries for each user: one for the profile
                        // image, one for the package and one for the system package. A list of 50
                        // users can therefore cost up to 150 extra round trips.
                        var UserProfilePicture = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == item._id && m.TargetID == item._id && m.FileType.ToLower() == "profileimage").FirstOrDefault();
                        // A profile image counts only when it is a non-deleted upload whose owner
                        // and target are both this user and whose FileType is "profileimage" in
                        // any case. Otherwise Image keeps its default.
                        if (UserProfilePicture != null && UserProfilePicture._id != null)
                        {
                            item.Image = UserProfilePicture.FilePath;
                        }

                        // The first active package is taken with no ordering and no IsLocked
                        // check, so a locked package can supply the name here. SystemPackageId is
                        // not copied onto the row in this version.
                        var UserPackageDetail = _userPackage.AsQueryable().Where(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyID == item._id).FirstOrDefault();
                        if (UserPackageDetail != null && !string.IsNullOrEmpty(UserPackageDetail.SystemPackageId))
                        {
                            // IsCash is set as soon as an active package with a SystemPackageId
                            // exists, even when the matching system package is missing or deleted
                            // and PackageName stays unset.
                            item.IsCash = UserPackageDetail.IsCash;
                            var SystemPackageData = _systemPackage.Find(x => x.IsDeleted == false && x._id == UserPackageDetail.SystemPackageId).FirstOrDefault();
                            if (SystemPackageData != null)
                            {
                                item.PackageName = SystemPackageData.PackageName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UserPackageDetailDTO = new List<UserPackageDetailDTO>();
            }
            return UserPackageDetailDTO;
        }

        /// <summary>
        /// Filtered variant of the listing above. It loads the same base set (now also projecting
        /// IsActive), then narrows it by optional email, name, IsWeb and system-package filters,
        /// where an empty filter string means no filtering. Package lookup here skips locked
        /// packages and records SystemPackageId on each row.
        /// </summary>
        public List<UserPackageDetailDTO> GetAllUserCompanyWithSystemPackageDetailNew(string Email, string Name, string IsWeb, string SystemPackageId)
        {
            List<UserPackageDetailDTO> UserPackageDetailDTO = new List<UserPackageDetailDTO>();
            try
            {
                // The whole base set is loaded into memory first; the email, name and IsWeb
                // filters below then run over that list rather than in the database query.
                var UserDetailList = _userCompany.AsQueryable().Where(n => n.IsDeleted == false && (n.UUID == "" || n.UUID == null) && n.RoleDetail.RoleName.ToLower() != "superadmin" && n.RoleDetail.RoleName.ToLower() != "subuser")
                    .Select(n => new UserPackageDetailDTO
                    {
                        _id = n._id,
                        Name = n.Name,
                        LastName = n.LastName,
                        Email = n.Email,
                        PhoneNumber = n.ContactNo,
                        IsWeb = n.IsWeb,
                        IsActive = n.IsActive,
                        CreatedDate = n.CreatedDate,
                        UpdatedDate = n.UpdatedDate
                    }).OrderByDescending(x => x.UpdatedDate).ToList();

                if (UserDetailList != null && UserDetailList.Count > 0 && !string.IsNullOrEmpty(Email))
                {
                    UserDetailList = UserDetailList.Where(x => x.Email != null && x.Email.ToLower().Contains(Email.ToLower())).ToList();
                }

                if (UserDetailList != null && UserDetailList.Count > 0 && !string.IsNullOrEmpty(Name))
                {
                    // Name uses the same substring rule and matches only the first name; LastName
                    // is not searched.
                    UserDetailList = UserDetailList.Where(x => x.Name != null && x.Name.ToLower().Contains(Name.ToLower())).ToList();
                }

                if (UserDetailList != null && UserDetailList.Count > 0 && !string.IsNullOrEmpty(IsWeb))
                {
                    // Any IsWeb value other than "false" in any case means true. For example,
                    // "FALSE" selects app users, while "no" or "0" select web users.
                    bool isweb = true;
                    if (IsWeb.ToLower() == "false")
                    {
                        isweb = false;
                    }
                    UserDetailList = UserDetailList.Where(x => x.IsWeb == isweb).ToList();
                }

                // Enrichment runs only on rows that survived the text filters, which keeps the
                // per-user queries down when a filter is given.
                if (UserDetailList != null && UserDetailList.Count > 0)
                {
                    foreach (var userDetail in UserDetailList)
                    {
                        var UserProfilePicture = _fileUpload.Find(m => m.IsDeleted == false && m.UserCompanyID == userDetail._id && m.TargetID == userDetail._id && m.FileType.ToLower() == "profileimage").FirstOrDefault();
                        if (UserProfilePicture != null && UserProfilePicture._id != null)
                        {
                            userDetail.Image = UserProfilePicture.FilePath;
                        }

                        // Unlike the older listing, locked packages are skipped, so a user whose
                        // only active package is locked gets no package name, IsCash or
                        // SystemPackageId.
                        var UserPackageDetail = _userPackage.Find(x => x.IsDeleted == false && x.IsActive == true && x.IsLocked == false && x.UserCompanyID == userDetail._id).FirstOrDefault();
                        if (UserPackageDetail != null && !string.IsNullOrEmpty(UserPackageDetail.SystemPackageId))
                        {
                            userDetail.IsCash = UserPackageDetail.IsCash;
                            var SystemPackageData = _systemPackage.Find(x => x.IsDeleted == false && x._id == UserPackageDetail.SystemPackageId).FirstOrDefault();
                            if (SystemPackageData != null)
                            {
                                // SystemPackageId is set only when the system package document
                                // exists and is not deleted. The filter below depends on this
                                // value.
                                userDetail.SystemPackageId = SystemPackageData._id;
                                userDetail.PackageName = SystemPackageData.PackageName;
                            }
                        }
                    }
                }

                // This filter must run after the enrichment loop because SystemPackageId is known
                // only after the package lookups. Users with no qualifying package have it null
                // and are dropped whenever a package id is requested.
                if (UserDetailList != null && UserDetailList.Count > 0 && !string.IsNullOrEmpty(SystemPackageId))
                {
                    UserDetailList = UserDetailList.Where(x => x.SystemPackageId != null && x.SystemPackageId == SystemPackageId).ToList();
                }

                if (UserDetailList != null && UserDetailList.Count > 0)
                {
                    // The filtered rows are appended to the list created at the top, so an empty
                    // result returns that empty list rather than null.
                    UserPackageDetailDTO.AddRange(UserDetailList);
                }
            }
            catch (Exception ex)
            {
                UserPackageDetailDTO = new List<UserPackageDetailDTO>();
            }
            return UserPackageDetailDTO;
        }
    }
}
