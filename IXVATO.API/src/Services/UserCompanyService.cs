/*
 * Keeps user-company records in MongoDB and lets callers list, search, page, read, create, update
 * and soft-delete them. The constructor builds a client from the settings and binds one collection
 * handle per entity. Of these, the methods here use only the user-company, generic-listing and
 * role collections. Reads skip soft-deleted records, and the list, search, delete and password
 * methods also require an empty or null UUID. Country, industry type and role are checked against
 * their own collections and stored as embedded copies. Each method catches every exception and
 * returns a fresh empty object, an empty model or false instead of throwing.
 */
using AutoMapper;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class UserCompanyService
    {
        /// <summary>
        /// Each handle is bound once in the constructor from a collection name in the settings, and
        /// is kept for the life of the service.
        /// </summary>
        private readonly IMongoCollection<Category> _category;
        private readonly IConfiguration Configuration;
        private readonly IMongoCollection<FileUpload> _fileUpload;
        private readonly IMongoCollection<GenericListing> _genericListing;
        private readonly IMapper _mapper;
        private readonly IMongoCollection<Role> _roleDetail;
        private readonly IMongoCollection<SystemPackage> _systemPackage;
        private readonly IMongoCollection<SystemPackagePrice> _systemPackagePrice;
        private readonly IMongoCollection<UserCompany> _userCompany;
        private readonly IMongoCollection<UserPackage> _userPackage;
        private readonly IMongoCollection<UserPackageFeature> _userPackageFeature;
        private readonly IMongoCollection<UserPackagePayment> _userPackagePayment;
        private readonly IMongoCollection<Webhookslog> _webhookslog;
        private readonly IMongoCollection<ErrorLog> _errorLog;
		private readonly IMongoCollection<Notification> _notification;
		private readonly IMongoCollection<AlarmReminder> _alarmReminder;

		private readonly IMongoCollection<ArticleProduct> _articleProduct;
		private readonly IMongoCollection<ArticleProductSegment> _articleProductSegment;
		private readonly IMongoCollection<ArticleProductAttribute> _articleProductAttribute;
		private readonly IMongoCollection<AttributeValue> _attributeValue;
		private readonly IMongoCollection<AttributeValueMapping> _attributeValueMap;
		private readonly IMongoCollection<Certificate> _certificate;
		private readonly IMongoCollection<Label> _label;
		private readonly IMongoCollection<ExternalLink> _externalLink;
		private readonly IMongoCollection<QrCodeResource> _qrCodeResource;
		private readonly IMongoCollection<QRCodeScanHistory> _qrCodeScan;

		public UserCompanyService(ISTTDetailDatabaseSettings settings, IMapper mapper, IConfiguration _configuration)
		{
			// A new MongoClient is made for every instance of the service, so how often clients
			// are created depends on how the service is registered.
			var client = new MongoClient(settings.ConnectionString);
			var database = client.GetDatabase(settings.DatabaseName);

			_category = database.GetCollection<Category>(settings.CategoryCollectionName);
			Configuration = _configuration;
			_fileUpload = database.GetCollection<FileUpload>(settings.FileUploadCollectionName);
			_genericListing = database.GetCollection<GenericListing>(settings.GenericListingCollectionName);
			_mapper = mapper;
			_roleDetail = database.GetCollection<Role>(settings.RoleCollectionName);
			_systemPackage = database.GetCollection<SystemPackage>(settings.SystemPackageCollectionName);
			_systemPackagePrice = database.GetCollection<SystemPackagePrice>(settings.SystemPackagePriceCollectionName);
			_userCompany = database.GetCollection<UserCompany>(settings.UserCompanyCollectionName);
			_userPackage = database.GetCollection<UserPackage>(settings.UserPackageCollectionName);
			_userPackageFeature = database.GetCollection<UserPackageFeature>(settings.UserPackageFeatureCollectionName);
			_userPackagePayment = database.GetCollection<UserPackagePayment>(settings.UserPackagePaymentCollectionName);
			_webhookslog = database.GetCollection<Webhookslog>(settings.WebhookslogCollectionName);
			_errorLog = database.GetCollection<ErrorLog>(settings.ErrorLogCollectionName);
			_notification = database.GetCollection<Notification>(settings.NotificationCollectionName);
			_alarmReminder = database.GetCollection<AlarmReminder>(settings.AlarmReminderCollectionName);

			_articleProduct = database.GetCollection<ArticleProduct>(settings.ArticleProductCollectionName);
			_articleProductSegment = database.GetCollection<ArticleProductSegment>(settings.ArticleProductSegmentCollectionName);
			_articleProductAttribute = database.GetCollection<ArticleProductAttribute>(settings.ArticleProductAttributeCollectionName);
			_attributeValue = database.GetCollection<AttributeValue>(settings.AttributeValueCollectionName);
			_attributeValueMap = database.GetCollection<AttributeValueMapping>(settings.AttributeValueMappingCollectionName);
			_certificate = database.GetCollection<Certificate>(settings.CertificateCollectionName);
			_label = database.GetCollection<Label>(settings.LabelCollectionName);
			_externalLink = database.GetCollection<ExternalLink>(settings.ExternalLinkCollectionName);
			_qrCodeResource = database.GetCollection<QrCodeResource>(settings.QrCodeResourceCollectionName);
			_qrCodeScan = database.GetCollection<QRCodeScanHistory>(settings.QRCodeScanHistoryCollectionName);
		}

		/// <summary>
		/// Get all Branch UserCompany Details
		/// </summary>
		/// <returns></returns>
		public List<UserCompany> GetAllUserCompany()
		{

			// Records with a non-empty UUID are left out, just as in the search, delete and
			// password methods below, so only rows with no UUID are listed here.
			var filter = Builders<UserCompany>.Filter.Where(m => m.IsDeleted == false && (m.UUID == "" || m.UUID == null));
			// The filter runs on the server, but sorting happens in memory after ToList, so every
			// matching record is loaded first.
			var UserCompany = _userCompany.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
			return UserCompany;
		}

		/// <summary>
		/// Get User Company List By Search And Pagination
		/// </summary>
		/// <param name="sortingColumnName"></param>
		/// <param name="ascDesc"></param>
		/// <param name="pageNo"></param>
		/// <param name="pageSize"></param>
		/// <param name="userCompanyName"></param>
		/// <param name="owner"></param>
		/// <returns></returns>
		public UserCompanySearchPaginationModel UserCompanySearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string userCompanyName, string owner)
		{
			UserCompanySearchPaginationModel result = new UserCompanySearchPaginationModel();
			var UserCompanyList = new List<UserCompany>();
			try
			{
				bool isSearch = false;
				var filter = Builders<UserCompany>.Filter.Where(x => x.IsDeleted == false && (x.UUID == "" || x.UUID == null));
				// The base list is ordered by CreatedDate ascending, and it keeps that order when
				// sortingColumnName is empty or unknown, or when ascDesc is empty.
				var UserCompany = _userCompany.Find(filter).ToList().OrderBy(x => x.CreatedDate).ToList();
				if (UserCompany != null && UserCompany.Count > 0)
				{

					// Only "name" and "addeddate" are recognised, in any letter case. Any ascDesc
					// value other than "asc" sorts descending, so "DESC", "down" and "x" all give
					// descending order.
					if (!string.IsNullOrEmpty(sortingColumnName) && !string.IsNullOrEmpty(ascDesc))
					{
						sortingColumnName = sortingColumnName.ToLower();
						switch (sortingColumnName)
						{
							case "name":
								if (ascDesc.ToLower() == "asc")
								{
									UserCompany = UserCompany.OrderBy(x => x.Name).ToList();
								}
								else
								{
									UserCompany = UserCompany.OrderByDescending(x => x.Name).ToList();
								}
								break;
							case "addeddate":
								if (ascDesc.ToLower() == "asc")
								{
									UserCompany = UserCompany.OrderBy(x => x.CreatedDate).ToList();
								}
								else
								{
									UserCompany = UserCompany.OrderByDescending(x => x.CreatedDate).ToList();
								}
								break;
						}
					}
					// This count covers every undeleted, UUID-less record before searching. When a
					// search term is given it is overwritten further down.
					result.TotalCount = UserCompany.Count;
					if (!string.IsNullOrEmpty(userCompanyName))
					{
						isSearch = true;
						userCompanyName = userCompanyName.ToLower();
						// Matching is a case-insensitive substring test, so "co" matches "Acme
						// Corp". Records with a null Name never match.
						var segListByCategoryName = UserCompany.Where(x => x.Name != null && x.Name.ToLower().Contains(userCompanyName)).ToList();
						if (segListByCategoryName != null && segListByCategoryName.Count > 0)
						{
							UserCompanyList.AddRange(segListByCategoryName);
						}
					}
					if (!string.IsNullOrEmpty(owner))
					{
						isSearch = true;
						owner = owner.ToLower();
						// The owner term is tested against CreatedBy, not against a separate owner
						// field. The matches are appended after the name matches, so the sort
						// order holds within each group but not across the combined list.
						var segListByCreatedByName = UserCompany.Where(x => x.CreatedBy != null && x.CreatedBy.ToLower().Contains(owner)).ToList();
						if (segListByCreatedByName != null && segListByCreatedByName.Count > 0)
						{
							UserCompanyList.AddRange(segListByCreatedByName);
						}
					}
					// The two search terms are OR-ed, not AND-ed. A record that matches both terms
					// comes from the same in-memory list and is added twice, and Distinct then
					// reduces it under UserCompany's equality. If neither term matches, the list
					// stays empty and TotalCount becomes 0.
					if (isSearch)
					{
						if (UserCompanyList != null && UserCompanyList.Count > 0)
						{
							UserCompanyList = UserCompanyList.Distinct().ToList();
						}
						result.TotalCount = UserCompanyList.Count;
					}
					else
					{
						UserCompanyList = UserCompany;
					}
				}
				// Pages are 1-based. Any pageNo of 1 or less, including 0 and negative values,
				// skips nothing. For example, pageNo 3 with pageSize 10 gives skip 20 and returns
				// items 21 to 30.
				int skip = 0;
				if (pageNo > 1)
				{
					int lpageNo = pageNo - 1;
					skip = pageSize * lpageNo;
				}
				// When the filtered list is empty, result.UserCompanyList is never assigned and
				// keeps whatever default the model gives it. A skip past the end assigns an empty
				// list.
				if (UserCompanyList != null && UserCompanyList.Count > 0)
				{
					UserCompanyList = UserCompanyList.Skip(skip).Take(pageSize).ToList();
					result.UserCompanyList = UserCompanyList;
				}
			}
			catch (Exception)
			{

				// Any failure throws away the partial result, including TotalCount, and returns a
				// fresh model.
				result = new UserCompanySearchPaginationModel();
			}
			return result;
		}

		/// <summary>
		/// Get UserCompany Details By Id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public UserCompany GetUserCompanyByID(string id)
		{
			var objResponse = new UserCompany();
			try
			{
				// FirstOrDefault gives null when no undeleted record has this id. An empty
				// UserCompany comes back only when the query throws, so callers see null and an
				// empty object in different cases.
				objResponse = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
			}
			catch (Exception)
			{
				objResponse = new UserCompany();
			}
			return objResponse;
		}

		/// <summary>
		/// Add UserCompany
		/// </summary>
		/// <param name="objUserCompany"></param>
		/// <returns></returns>
		public UserCompany CreateUserCompany(UserCompanyDto objUserCompany)
		{
			var objReponse = new UserCompany();
			try
			{
				// Each reference id is stored only if it names an undeleted document in its
				// collection, and that document is embedded as a copy. An unknown or deleted id
				// leaves both the id field and its detail unset, without reporting an error.
				if (!string.IsNullOrEmpty(objUserCompany.Country))
				{
					var country = _genericListing.Find(x => x._id == objUserCompany.Country && x.IsDeleted == false).FirstOrDefault();
					if (country != null)
					{
						objReponse.Country = objUserCompany.Country;
						objReponse.CountryDetail = country;
					}
				}
				if (!string.IsNullOrEmpty(objUserCompany.RoleId))
				{
					var roleDocument = _roleDetail.Find(x => x._id == objUserCompany.RoleId && x.IsDeleted == false).FirstOrDefault();
					if (roleDocument != null)
					{
						objReponse.RoleId = objUserCompany.RoleId;
						objReponse.RoleDetail = roleDocument;
					}
				}

                if (!string.IsNullOrEmpty(objUserCompany.IndustryType))
                {
                    // Industry types are looked up in the same generic-listing collection as
                    // countries, so any undeleted listing id is accepted for either field.
                    var area = _genericListing.Find(x => x._id == objUserCompany.IndustryType && x.IsDeleted == false).FirstOrDefault();
                    if (area != null)
                    {
                        objReponse.IndustryType = objUserCompany.IndustryType;
                        objReponse.IndustryTypeDetail = area;
                    }
                }

                objReponse.Name = objUserCompany.Name;
				objReponse.LastName = objUserCompany.LastName;
				objReponse.Email = objUserCompany.Email;
				objReponse.RegistrationType = objUserCompany.RegistrationType;
                objReponse.Password = objUserCompany.Password;
				objReponse.ProfilePicture = objUserCompany.ProfilePicture;
				objReponse.LogoPath = objUserCompany.LogoPath;
				objReponse.Description = objUserCompany.Description;
				objReponse.ContactNo = objUserCompany.ContactNo;
				objReponse.Website = objUserCompany.Website;
				objReponse.HouseNo = objUserCompany.HouseNo;
				objReponse.Street = objUserCompany.Street;
				objReponse.Postcode = objUserCompany.Postcode;
				objReponse.City = objUserCompany.City;
				objReponse.State = objUserCompany.State;
				objReponse.Gender = objUserCompany.Gender;
				objReponse.DOB = objUserCompany.DOB;
				objReponse.RegistrationMethod = objUserCompany.RegistrationMethod;
				objReponse.UserType = objUserCompany.UserType;
				objReponse.CreatedBy = objUserCompany.CreatedBy;
				// CreatedDate and UpdatedDate both use local time from DateTime.Now.
				// GetAllUserCompany and the search sort by CreatedDate.
				objReponse.CreatedDate = DateTime.Now;
				objReponse.UpdatedBy = objUserCompany.UpdatedBy;
				objReponse.UpdatedDate = DateTime.Now;
				objReponse.IsDeleted = false;
                // A new record always starts with the logo unpublished, whatever the DTO says.
                // UpdateUserCompany copies IsPublishedLogo from its DTO.
                objReponse.IsPublishedLogo = false;
                objReponse.TransactionID = objUserCompany.TransactionID;
                objReponse.IsPayment = objUserCompany.IsPayment;
                objReponse.IsActive = objUserCompany.IsActive;

                // If the insert fails, the catch returns an empty UserCompany instead of the
                // partly filled object, so a returned object with no values means nothing was
                // stored.
                _userCompany.InsertOne(objReponse);
			}
			catch (Exception)
			{
				objReponse = new UserCompany();
			}
			return objReponse;
		}

		/// <summary>
		/// Update User Company
		/// </summary>
		/// <param name="id"></param>
		/// <param name="objUserCompany"></param>
		/// <returns></returns>
		public UserCompany UpdateUserCompany(string id, UserCompanyDto objUserCompany)
		{
			var objReponse = new UserCompany();
			try
			{
				// Unlike the delete and password methods, this lookup does not test UUID, so
				// records that have a UUID can also be updated. A missing or deleted id returns an
				// empty UserCompany, the same as a failure.
				var objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == id).FirstOrDefault();
				if (objDetail != null)
				{
					// An empty or unknown country or industry id keeps the stored value instead of
					// clearing it.
					if (!string.IsNullOrEmpty(objUserCompany.Country))
					{
						var country = _genericListing.Find(x => x._id == objUserCompany.Country && x.IsDeleted == false).FirstOrDefault();
						if (country != null)
						{
							objDetail.Country = objUserCompany.Country;
							objDetail.CountryDetail = country;
						}
					}

                    if (!string.IsNullOrEmpty(objUserCompany.IndustryType))
                    {
                        var industryType = _genericListing.Find(x => x._id == objUserCompany.IndustryType && x.IsDeleted == false).FirstOrDefault();
                        if (industryType != null)
                        {
                            objDetail.IndustryType = objUserCompany.IndustryType;
                            objDetail.IndustryTypeDetail = industryType;
                        }
                    }

					// Email, RoleId, CreatedBy, CreatedDate and IsActive are not copied from the
					// DTO, so this method cannot change them. Most other fields are overwritten
					// even when the DTO value is null.
					objDetail.Name = objUserCompany.Name;
					objDetail.LastName = objUserCompany.LastName;
					objDetail.RegistrationType = objUserCompany.RegistrationType;
					// A blank password keeps the stored one, so a profile edit that leaves the
					// password empty does not reset it.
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
                    objDetail.TransactionID = objUserCompany.TransactionID;
                    objDetail.IsPayment = objUserCompany.IsPayment;
					// Only records without a ParentID keep a white-labelling name. Any record with
					// a parent has it cleared to an empty string on every update.
					if(string.IsNullOrEmpty(objDetail.ParentID))
					{
						objDetail.WhiteLabellingName = objUserCompany.WhiteLabellingName;
					}
					else
					{
						objDetail.WhiteLabellingName = "";
					}

                    // The whole document is replaced with the in-memory copy read above, so every
                    // field, copied or not, is written back as it stood after that read.
                    _userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
					objReponse = objDetail;
				}
			}
			catch (Exception)
			{
				objReponse = new UserCompany();
			}
			return objReponse;
		}

		/// <summary>
		/// Delete User Company
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns> 
		public bool DeleteUserCompany(string id)
		{
			var objReponse = false;
			try
			{
				// Deletion is soft: the record stays in the collection with IsDeleted set, and
				// every read here filters it out. The method returns false when the id is unknown,
				// already deleted, has a UUID, or when an exception occurs.
				var objUserCompany = _userCompany.Find(m => m.IsDeleted == false && m._id == id && (m.UUID == "" || m.UUID == null)).FirstOrDefault();
				if (objUserCompany != null)
				{
					objUserCompany.IsDeleted = true;
					objUserCompany.UpdatedDate = DateTime.Now;
					_userCompany.ReplaceOne(m => m._id == objUserCompany._id, objUserCompany);
					objReponse = true;
				}
			}
			catch (Exception)
			{
				objReponse = false;
			}
			return objReponse;
		}
		public UserCompany UpdateUserCompanyPassword(UserCompanyDto objUserCompany)
		{
			var objReponse = new UserCompany();
			try
			{
				// The record is found by the _id carried inside the DTO, not by a separate id
				// parameter. Only the password and update fields change; all other stored values
				// are written back unchanged.
				var objDetail = _userCompany.Find(m => m.IsDeleted == false && m._id == objUserCompany._id && (m.UUID == "" || m.UUID == null)).FirstOrDefault();
				if (objDetail != null)
				{
					// Unlike UpdateUserCompany, this assigns the password even when it is empty.
					objDetail.Password = objUserCompany.Password;
					objDetail.UpdatedBy = objUserCompany.UpdatedBy;
					objDetail.UpdatedDate = DateTime.Now;
					objDetail.IsDeleted = false;
					_userCompany.ReplaceOne(m => m._id == objDetail._id, objDetail);
					objReponse = objDetail;
				}
			}
			catch (Exception)
			{
				// A failure and a missing record both return an empty UserCompany, so callers
				// cannot tell them apart from the result.
				objReponse = new UserCompany();
			}
			return objReponse;
		}
	}
}
