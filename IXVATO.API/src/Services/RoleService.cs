/*
 * Manages roles in a MongoDB collection with soft deletion: listing, lookups by id and name checks
 * see only documents whose IsDeleted is false, and DeleteRole sets that flag instead of removing
 * the document. Every method catches all exceptions and turns them into a fallback value: an empty
 * list, an empty Role, false, or true for the name check. A failure therefore looks like an
 * ordinary miss to callers. CreateRole and UpdateRole do not reject clashing names themselves;
 * CheckRoleName is the separate test for that.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public class RoleService
    {
        private readonly IMongoCollection<Role> _roleDetail;

        public RoleService(ISTTDetailDatabaseSettings settings)
        {
            var client = new MongoClient(settings.ConnectionString);
            var database = client.GetDatabase(settings.DatabaseName);
            _roleDetail = database.GetCollection<Role>(settings.RoleCollectionName);
        }

        /// <summary>
        /// Filters on the server but sorts in memory by CreatedDate, oldest first. Any error yields
        /// an empty list rather than an exception.
        /// </summary>
        public List<Role> GetAllRole()
        {
            List<Role> roleListing = new List<Role>();
            try
            {
                var filter = Builders<Role>.Filter.Where(x => x.IsDeleted == false);
                roleListing = _roleDetail.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                roleListing = new List<Role>();
            }
            return roleListing;
        }
        /// <summary>
        /// Returns null when no active role has this id, but an empty Role when the query throws,
        /// so callers need to handle both.
        /// </summary>
        public Role GetRoleByID(string id)
        {
            Role roleDetailFind = new Role();
            try
            {
                roleDetailFind = _roleDetail.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
            }
            catch (Exception ex)
            {
                roleDetailFind = new Role();
            }
            return roleDetailFind;
        }

        /// <summary>
        /// Returns true when another active role already uses roleName, compared
        /// case-insensitively. An empty id means a new role, so any match counts. With an id,
        /// matches carrying that same id are ignored: renaming role X from "Admin" to "admin" gives
        /// false, while a different role named "ADMIN" gives true.
        /// </summary>
        public bool CheckRoleName(string id, string roleName)
        {
            bool isRoleName = false;
            try
            {
               
                if (string.IsNullOrEmpty(id))
                {
                    Role objRole = _roleDetail.Find(x => x.RoleName.ToLower() == roleName.ToLower() && x.IsDeleted == false).FirstOrDefault();
                    if (objRole != null)
                    {
                        isRoleName = true;
                    }
                }
                else
                {

                    List<Role> objRole = _roleDetail.Find(x => x.RoleName.ToLower() == roleName.ToLower() && x.IsDeleted == false).ToList();
                    if (objRole != null && objRole.Count > 0)
                    {
                        foreach (var item in objRole)
                        {
                            if (item._id != id)
                            {
                                isRoleName = true;
                            }
                        }
                    }
                   
                }
            }
            catch (Exception ex)
            {
                // A failed query reports the name as taken, so an error blocks the name rather
                // than allowing it.
                isRoleName = true;
            }
            return isRoleName;
        }
        /// <summary>
        /// New roles always have IsSystemRole false and are created with UpdatedBy equal to
        /// CreatedBy. Both timestamps come from local DateTime.Now. On error an empty Role is
        /// returned instead of the inserted one.
        /// </summary>
        public Role CreateRole(RoleDto objRole)
        {
            Role roleDetails = new Role();
            try
            {
                Role roleInfo = new Role();

                roleInfo.RoleName = objRole.RoleName;
                roleInfo.IsSystemRole = false;
                roleInfo.CreatedBy = objRole.CreatedBy;
                roleInfo.UpdatedBy = objRole.CreatedBy;
                roleInfo.CreatedDate = DateTime.Now;
                roleInfo.UpdatedDate = DateTime.Now;
                roleInfo.IsSubLoginUser = objRole.IsSubLoginUser;
                roleInfo.IsDeleted = false;

                _roleDetail.InsertOne(roleInfo);
                roleDetails = roleInfo;
            }
            catch (Exception ex)
            {
                roleDetails = new Role();
            }
            return roleDetails;
        }
        /// <summary>
        /// Loads the active role, changes only name, updater, timestamp and sub-login flag, then
        /// replaces the whole document, so CreatedBy and CreatedDate survive. IsSystemRole is
        /// forced to false. A missing or deleted role returns an empty Role, not null.
        /// </summary>
        public Role UpdateRole(RoleDto objRole)
        {
            Role Tagdetails = new Role();
            try
            {
                var objDetail = _roleDetail.Find(x => x._id == objRole._id && x.IsDeleted == false).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.RoleName = objRole.RoleName;
                    objDetail.IsSystemRole = false;
                    objDetail.UpdatedBy = objRole.UpdatedBy;
                    objDetail.UpdatedDate = DateTime.Now;
                    objDetail.IsSubLoginUser = objRole.IsSubLoginUser;
                    objDetail.IsDeleted = false;

                    _roleDetail.ReplaceOne(x => x._id == objDetail._id, objDetail);
                    Tagdetails = (objDetail);
                }
            }
            catch (Exception ex)
            {
                Tagdetails = new Role();
            }
            return Tagdetails;
        }
        /// <summary>
        /// Returns true only when an active role was found and flagged deleted. An unknown or
        /// already-deleted id gives false.
        /// </summary>
        public bool DeleteRole(string id)
        {
            bool isDltTags = false;
            try
            {
                Role objRole = _roleDetail.Find(x => x._id == id && x.IsDeleted == false).FirstOrDefault();
                if (objRole != null)
                {
                    objRole.UpdatedBy = objRole.UpdatedBy;
                    objRole.UpdatedDate = DateTime.Now;
                    objRole.IsDeleted = true;
                    _roleDetail.ReplaceOne(x => x._id == objRole._id, objRole);
                    isDltTags = true;
                }
            }
            catch (Exception ex)
            {
                isDltTags = false;
            }
            return isDltTags;
        }
        /// <summary>
        /// Removes the IsDeleted field from every document in the collection. The success text is
        /// returned only when every matched document was modified. A first run over 10 roles
        /// matches 10 and modifies 10. A rerun matches 10 but modifies 0, since they no longer have
        /// the field, so it returns an empty string. On an empty collection, 0 equals 0 and the
        /// success text is returned. An exception returns its message.
        /// </summary>
        public string RemoveRoleTableFieldFromDateBase()
        {
            string isUpdated = "";
            try
            {
                var filter = Builders<Role>.Filter.Empty;
                var update = Builders<Role>.Update.Unset(u => u.IsDeleted);
                var result = _roleDetail.UpdateMany(filter, update);
                if (result != null)
                {
                    if (result.MatchedCount == result.ModifiedCount)
                    {
                        isUpdated = "Successfully remove field.";
                    }
                }
            }
            catch (Exception ex)
            {
                isUpdated = ex.Message;
            }
            return isUpdated;
        }
    }
}
