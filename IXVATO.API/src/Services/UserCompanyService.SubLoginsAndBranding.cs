/*
 * Manages sub-logins (user company records whose ParentID points to a parent company), plus
 * account publish, branding and password updates, all against MongoDB collections. Deleting a
 * sub-login removes its Auth0 user first, then soft-deletes the record, frees one sub-account slot
 * on the newest paid package, and soft-deletes the sub-login's uploads while returning their sizes
 * to that package's storage counter. The listing method loads the children of one company, maps
 * them to DTOs, sorts, filters by name and pages in memory, then attaches profile images and
 * running serial numbers. Each update method loads a non-deleted record by id, changes a few
 * fields, stamps UpdatedBy and UpdatedDate, and replaces the whole document. Three of the methods
 * catch every exception and return false or an empty object instead of throwing.
 */
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXVATO.API.Services
{
    public partial class UserCompanyService
    {
        public async Task<bool> DeleteSubLogInDetailBySubLogInId(string subLogInID, string userCompanyID)
        {
            bool retval = false;
            try
            {
                // Matching on ParentID as well as _id limits the delete to a sub-login owned by
                // userCompanyID. A missing, already deleted or foreign record, or one without an
                // Auth0ID, skips everything and returns false.
                UserCompany SubUserDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == subLogInID && m.ParentID == userCompanyID).FirstOrDefault();
                if (SubUserDetail != null && !string.IsNullOrEmpty(SubUserDetail._id) && !string.IsNullOrEmpty(SubUserDetail.Auth0ID))
                {
                    // The Auth0 account goes first. If that call reports failure, nothing in the
                    // database changes and false is returned.
                    var isDeleted = await DeleteAuth0User(SubUserDetail.Auth0ID);
                    if (isDeleted)
                    {
                        SubUserDetail.IsDeleted = true;
                        SubUserDetail.IsActive = false;
                        SubUserDetail.UpdatedDate = DateTime.Now;
                        SubUserDetail.UpdatedBy = userCompanyID;
                        // This is a soft delete: the document stays, flagged deleted and inactive.
                        // retval becomes true here, but an exception in any later step is caught
                        // and sets it back to false, even though the Auth0 deletion and this
                        // replace have already happened.
                        _userCompany.ReplaceOne(m => m._id == SubUserDetail._id, SubUserDetail);
                        retval = true;
                        // The parent is loaded to find which account's packages pay for the
                        // sub-login. If the parent itself has a ParentID, its own parent's
                        // packages are used instead.
                        UserCompany UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == userCompanyID).FirstOrDefault();
                        if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                        {
                            List<UserPackage> userPackagelist = new List<UserPackage>();
                            if (!string.IsNullOrEmpty(UserDetail.ParentID))
                            {
                                // Only packages whose PaymentStatus is exactly "Paid" count toward
                                // the slot and storage adjustments below.
                                userPackagelist = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail.ParentID && x.PaymentStatus == "Paid").ToListAsync();
                            }
                            else
                            {
                                userPackagelist = await _userPackage.Find(x => x.IsDeleted == false && x.UserCompanyID == UserDetail._id && x.PaymentStatus == "Paid").ToListAsync();
                            }
                            // Collects files uploaded for the sub-login (TargetID) or by it
                            // (CreatedBy).
                            List<FileUpload> ClientLogolist = _fileUpload.Find(m => m.IsDeleted == false && (m.TargetID == SubUserDetail._id || m.CreatedBy==SubUserDetail._id )).ToList();
                            // With no paid package, neither the sub-account counter nor the files
                            // are touched, because the file cleanup sits inside this branch too.
                            if (userPackagelist.Count() > 0)
                            {
                                // Takes the newest paid package by CreatedDate. For example, with
                                // one package created in March and one in June, the June one is
                                // used.
                                var userPackageDetailsub = userPackagelist.OrderByDescending(x => { return x.CreatedDate; }).FirstOrDefault();
                                if (userPackageDetailsub != null && !string.IsNullOrEmpty(userPackageDetailsub._id))
                                {
                                    var UPFDetailsub = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetailsub._id).FirstOrDefault();
                                    // The decrement only happens while the count is above zero, so
                                    // this step never drives it negative.
                                    if (UPFDetailsub.SubAccountCountUsed > 0)
                                    {
                                        UPFDetailsub.SubAccountCountUsed = UPFDetailsub.SubAccountCountUsed - 1;
                                        UPFDetailsub.UpdatedDate = DateTime.Now;
                                        _userPackageFeature.ReplaceOne(m => m._id == UPFDetailsub._id, UPFDetailsub);
                                    }
                                }
                                if (ClientLogolist.Count() > 0)
                                {
                                    // Picks the same newest package as above, so slot and storage
                                    // changes land on one package.
                                    UserPackage userPackageDetail = userPackagelist.OrderByDescending(x => { return x.CreatedDate; }).FirstOrDefault();
                                    foreach (var item in ClientLogolist)
                                    {
                                        // YouTube link entries have no stored blob, so they are
                                        // only flagged deleted and no storage is given back.
                                        if (item.IsYouTubeLink)
                                        {
                                            item.IsDeleted = true;
                                            item.UpdatedDate = DateTime.Now;
                                            _fileUpload.ReplaceOne(m => m._id == item._id, item);
                                        }
                                        else
                                        {
                                            UserPackageFeature UPFDetail = new UserPackageFeature();
                                            if (!string.IsNullOrEmpty(item.FilePath))
                                            {
                                                // The blob is removed before the record is flagged.
                                                // An exception here is caught by the outer handler,
                                                // which stops the loop and leaves the remaining
                                                // files untouched.
                                                await RemovedBlobFileAsync(item.FilePath);
                                            }
                                            if (userPackagelist.Count() > 0 && userPackageDetail != null && !string.IsNullOrEmpty(userPackageDetail._id))
                                            {
                                                // The feature record is read again for every file.
                                                // This way each file's subtraction starts from the
                                                // value the previous iteration wrote, instead of
                                                // overwriting it with a stale copy.
                                                UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.UserPackageId == userPackageDetail._id).FirstOrDefault();
                                            }
                                            item.IsDeleted = true;
                                            item.UpdatedDate = DateTime.Now;
                                            _fileUpload.ReplaceOne(m => m._id == item._id, item);
                                            // Storage is handed back only when a feature record
                                            // was found and the file has a positive size. For
                                            // example, DataStorageCountUsed 5000 and a FileSize of
                                            // 1200 leave 3800.
                                            if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id) && item.FileSize > 0)
                                            {
                                                UPFDetail.DataStorageCountUsed -= item.FileSize;
                                                UPFDetail.UpdatedDate = DateTime.Now;
                                                _userPackageFeature.ReplaceOne(m => m._id == UPFDetail._id, UPFDetail);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, whether from Auth0, blob removal or MongoDB, ends up as false. No
                // error detail reaches the caller.
                retval = false;
            }
            return retval;
        }
        /// <summary>
        /// Returns one page of a company's sub-logins. Filtering, sorting, searching and paging all
        /// run in memory on the full child list, and TotalCount reflects the filtered list before
        /// paging.
        /// </summary>
        public SubLoginPagination SubloginSearchPagination(string SortingColumnName, string AscDesc, int PageNo, int PageSize, string Name, string activeandanactive, string userCompanyID)
        {
            SubLoginPagination userList = new SubLoginPagination();
            try
            {
                List<UserCompanyDto> UserList = new List<UserCompanyDto>();
                bool isSearch = false;

                List<UserCompany> UserDetail = new List<UserCompany>();
                // activeandanactive is compared as text: "true" keeps only active children,
                // "false" only inactive ones, and any other value, null included, keeps both. Only
                // the last two branches order by CreatedDate; the "true" branch keeps the order
                // the database returns.
                if (activeandanactive == "true")
                {
                    UserDetail = _userCompany.Find(m => m.IsDeleted == false && m.ParentID != null && m.ParentID == userCompanyID && m.IsActive == true).ToList();
                }
                else if (activeandanactive == "false")
                {
                    UserDetail = _userCompany.AsQueryable().Where(m => m.IsDeleted == false && m.ParentID != null && m.ParentID == userCompanyID && m.IsActive == false).OrderBy(x => x.CreatedDate).ToList();
                }
                else
                {
                    UserDetail = _userCompany.AsQueryable().Where(m => m.IsDeleted == false && m.ParentID != null && m.ParentID == userCompanyID).OrderBy(x => x.CreatedDate).ToList();
                }
                List<UserCompanyDto> data = _mapper.Map<List<UserCompanyDto>>(UserDetail);
                if (data != null && data.Count > 0)
                {
                    // Sorting needs both a column and a direction. The column is matched
                    // case-insensitively, any AscDesc other than "asc" sorts descending, and an
                    // unknown column keeps the current order.
                    if (!string.IsNullOrEmpty(SortingColumnName) && !string.IsNullOrEmpty(AscDesc))
                    {
                        SortingColumnName = SortingColumnName.ToLower();
                        switch (SortingColumnName)
                        {
                            case "name":
                                {
                                    if (AscDesc.ToLower() == "asc")
                                    {
                                        data = data.OrderBy(s => s.Name).ToList();
                                    }
                                    else
                                    {
                                        data = data.OrderByDescending(s => s.Name).ToList();
                                    }
                                    break;
                                }
                            case "lastname":
                                {
                                    if (AscDesc.ToLower() == "asc")
                                    {
                                        data = data.OrderBy(s => s.LastName).ToList();
                                    }
                                    else
                                    {
                                        data = data.OrderByDescending(s => s.LastName).ToList();
                                    }
                                    break;
                                }
                            case "createddate":
                                {
                                    if (AscDesc.ToLower() == "asc")
                                    {
                                        data = data.OrderBy(s => s.CreatedDate).ToList();
                                    }
                                    else
                                    {
                                        data = data.OrderByDescending(s => s.CreatedDate).ToList();
                                    }
                                    break;
                                }
                            case "email":
                                {
                                    if (AscDesc.ToLower() == "asc")
                                    {
                                        data = data.OrderBy(s => s.Email).ToList();
                                    }
                                    else
                                    {
                                        data = data.OrderByDescending(s => s.Email).ToList();
                                    }
                                    break;
                                }
                            case "officerole":
                                {
                                    if (AscDesc.ToLower() == "asc")
                                    {
                                        data = data.OrderBy(s => s.RoleDetail.RoleName).ToList();
                                    }
                                    else
                                    {
                                        data = data.OrderByDescending(s => s.RoleDetail.RoleName).ToList();
                                    }
                                    break;
                                }
                        }
                    }
                    // The search is a case-insensitive substring match on Name only. It runs after
                    // sorting, so the chosen order carries through. When nothing matches, UserList
                    // stays empty and both totals are zero.
                    if (!string.IsNullOrEmpty(Name))
                    {
                        isSearch = true;
                        Name = Name.ToLower();
                        var UserList1 = data.Where(m => m.Name != null && m.Name.ToLower().Contains(Name)).ToList();
                        if (UserList1 != null && UserList1.Count > 0)
                        {
                            UserList.AddRange(UserList1);
                        }
                    }
                    //----Search Criteria----//
                    if (isSearch)
                    {
                        if (UserList != null && UserList.Count > 0)
                        {
                            UserList = UserList.Distinct().ToList();
                        }
                    }
                    else
                    {
                        UserList = data;
                    }
                    // TotalPublishedCount counts the active entries among the filtered results,
                    // not among all children.
                    userList.TotalCount = UserList.Count;
                    userList.TotalPublishedCount = UserList.Where(x => x.IsActive).ToList().Count();
                }
                // Rows skipped = PageSize × (PageNo − 1). For example, page 3 with size 10 skips
                // 20. A PageNo of 0 or 1 skips nothing.
                int int_SkipNoRecords = 0;
                if (PageNo > 1)
                {
                    var v3 = PageNo - 1;
                    int_SkipNoRecords = PageSize * v3;
                }
                if (UserList != null && UserList.Count > 0)
                {
                    // When the filtered list is empty, SubloginList is left as the new
                    // SubLoginPagination object set it.
                    UserList = UserList.Skip(int_SkipNoRecords).Take(PageSize).ToList();
                    userList.SubloginList = UserList;
                }
                if (userList.SubloginList != null && userList.SubloginList.Count > 0)
                {
                    int Sr = 1;
                    foreach (var item in userList.SubloginList)
                    {
                        // One query per row fetches that sub-login's profile image. FileType is
                        // lowercased on the query side and compared with "profileimage".
                        var filedetails = _fileUpload.Find(m => m.IsDeleted == false && m.TargetID == item._id && m.FileType.ToLower() == "profileimage").FirstOrDefault();
                        if (filedetails != null)
                        {
                            item.ProfilePicture = filedetails.FilePath;
                        }
                        // Sr numbers rows across pages. Page 1 gives 1, 2, 3, and page 3 with size
                        // 10 gives 21, 22, 23. For a PageNo below 1, the formula below yields
                        // values under 1; for example, PageNo 0 with size 10 starts at −9.
                        if (PageNo == 1)
                        {
                            item.Sr = Sr;
                            Sr++;
                        }
                        else
                        {
                            var v4 = ((PageNo - 1) * PageSize) + Sr;
                            item.Sr = v4;
                            Sr++;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception discards the partly filled result and returns an empty pagination
                // object.
                userList = new SubLoginPagination();
            }
            return userList;
        }
        /// <summary>
        /// Publishing here means setting IsActive. The method returns false for an empty id or
        /// caller id, or when no non-deleted record has that id; otherwise it replaces the whole
        /// document and returns true.
        /// </summary>
        public bool UpdateuserPublish(string id, string userCompanyID, bool isPublish)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID))
            {
                UserCompany objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsActive = isPublish;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = System.DateTime.Now;
                    objDetail.IsDeleted = false;
                    _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sets the white-label name and both branding flags in one write. The name is stored as
        /// given, so a null or empty value overwrites the existing one.
        /// </summary>
        public bool UpdateWhiteLabelling(string id, string userCompanyID,string WhiteLabellingName,bool IsPublishedBarding,bool IsPublishedTagLine)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID))
            {
                UserCompany objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.WhiteLabellingName = WhiteLabellingName;
                    objDetail.IsPublishedBarding = IsPublishedBarding;
                    objDetail.IsPublishedTagLine = IsPublishedTagLine;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = System.DateTime.Now;
                    _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Changes only the branding flag, leaving the tag-line flag and name as they are. It
        /// returns false under the same conditions as UpdateuserPublish.
        /// </summary>
        public bool UpdateIsPublishedBarding(string id, string userCompanyID,bool ISPublished)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID))
            {
                UserCompany objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsPublishedBarding = ISPublished;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = System.DateTime.Now;
                    _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Changes only the tag-line flag. It returns false for empty ids or an unknown or deleted
        /// record.
        /// </summary>
        public bool UpdateIsPublishedTagLine(string id, string userCompanyID, bool ISPublished)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(userCompanyID))
            {
                UserCompany objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsPublishedTagLine = ISPublished;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = System.DateTime.Now;
                    _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Changes the password in Auth0 first and writes it to the database only after Auth0
        /// reports success. A missing record, an Auth0 failure or any exception all return a fresh,
        /// empty UserCompany rather than null, so callers have to tell outcomes apart by its
        /// contents.
        /// </summary>
        public async Task<UserCompany> UpdateUserPassword(string id, UserCompanyDto objUserCompany)
        {
            UserCompany retval = new UserCompany();
            try
            {
                UserCompany objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    // The email comes from the stored record, but the Auth0ID comes from the
                    // incoming DTO, not from objDetail.
                    var ISPasswordUpdatedAuth0 = await UpdateAuth0Password(objDetail.Email, objUserCompany.Password, objUserCompany.Auth0ID);
                    if (ISPasswordUpdatedAuth0)
                    {
                        objDetail.Password = objUserCompany.Password;
                        objDetail.UpdatedBy = objUserCompany.UpdatedBy;
                        objDetail.UpdatedDate = System.DateTime.Now;
                        objDetail.IsDeleted = false;

                        _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
                        retval = objDetail;
                    }
                }
            }
            catch (Exception)
            {
                retval = new UserCompany();
            }
            return retval;
        }
    }
}
