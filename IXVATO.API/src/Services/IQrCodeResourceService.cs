/*
 * Declares the operations on QR code resources that a service implements: lookups by id, by target
 * or by filter values; create, update and delete; publishing; search with paging; CSV export and
 * import; bulk quantities; passwords; and short links. Many members take a userCompanyID next to
 * the id, while the WithOut variants take only the id.
 */
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    /// <summary>
    /// The QR code operations that QrCodeResourceService offers: web, app, import and export,
    /// short links, batch numbers and passwords.
    /// </summary>
    public interface IQrCodeResourceService
    {
        /// <summary>
        /// Both dates are nullable DateTime values, so a caller can leave either one out of the
        /// filter.
        /// </summary>
        QrCodeResource GetQrCodeStringfilter(string targetId, string BatchNumber, DateTime? ManufactureDate, string VendorsID, string productID, DateTime? Expirydate);
        QrCodeResource CreateQrCodestringDuplicate(QrCodeResourceDto objQrCodeResource);
        QrCodeResource UpdateQrcodestring(QrCodeResourceDto objQrCodeResource);
        /// <summary>
        /// These two members return Task&lt;bool&gt;, so callers must await them.
        /// </summary>
        Task<bool> RemovedBlobFileAsync(string fileName);
        Task<bool> DeleteQrCodeResource(string id, string userCompanyID);
        QrCodeResourceDto GetQrCodeByIDWithOutUserCompanyId(string id);
        bool UpdatePublish(string id, string userCompanyID, bool isPublish);
        List<QrCodeResource> GetAllQrCodepersonaldetails(string userCompanyID);
        /// <summary>
        /// The sort column and direction are passed as strings, with a page number and page size,
        /// and one QrCodeSearchPaginationModelResource comes back; isPublished is also a string
        /// here, not a bool.
        /// </summary>
        QrCodeSearchPaginationModelResource QrCodeSearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string qrCodeName, string categoryId, string subcategoryId, string ownerid, string isPublished,string userCompanyID,string subUserCompanyID);
        QrCodeResourceDto GetQrCodeByID(string id, string userCompanyID);
        QrCodeResourceDto WebGetQrCodeByIDWithOutUserID(string id);
        /// <summary>
        /// Export takes the ids to write out, while import takes whole QrCodeResource entities and
        /// answers an ImpoerResponseModel.
        /// </summary>
        List<QrCodeCSVDto> QrCodeExportCSVFile(List<string> ExportIds);
        ImpoerResponseModel ImportQrCodeDetail(List<QrCodeResource> qrCodeList);
        QrCodeResource CreateQrCode(QrCodeResourceDto objQrCode);
        QrCodeResource UpdatePersonalQrcode(QrCodeResourceDto objQrCode);
        List<QrCodeResourceDto> GetallQrcodeBatchnumber(string ProductID);
        List<QrCodeResourceDto> GetallQrcode(string ProductID);
        ResponseModel UpdateQrCodeResourceBulkQrCodeQuantity(string id, int bulkQrCodeQuantity, string userCompanyID);
        int GetTotalQrcode(string ProductID);
        QrCodeResource CheckIsQrCodePasswordSet(string mapId, string mapTarget);
        bool CheckQrCodePassword(string id, string QrCodePassword);
        bool UpdateQrCodePassword(QrCodePasswordModel qrCodePasswordModel);
        string CreateSalt();
        /// <summary>
        /// The salt is passed in as a string, so a value made by CreateSalt can be handed straight
        /// to this member.
        /// </summary>
        string CreatePasswordHash(string password, string salt);
        /// <summary>
        /// The App members take and return the QrCodeResource entity itself, while the web create
        /// and update members take a QrCodeResourceDto.
        /// </summary>
        QrCodeResource AppCreateQrCode(QrCodeResource objQrCode);
        QrCodeResource AppUpdateQrCode(QrCodeResource objQrCode);
        bool AppDeleteQrCode(string id, string userCompanyID);
        QrCodeResourceDto GetQrCodeByIDWithOutUserID(string id);
        /// <summary>
        /// Unlike QrCodeSearchAndPagination, this filters by ownername instead of ownerid and has
        /// no isPublished or subUserCompanyID argument.
        /// </summary>
        QrCodeSearchPaginationModelResource AppGetQrCodeSearchAndPagination(string sortingColumnName, string ascDesc, int pageNo, int pageSize, string qrCodeName, string categoryId, string subcategoryId, string ownername, string userCompanyID);
        bool UpdateAllIsPasswordShowTrue();
        string RemoveQrCodeResourceTableFieldFromDateBase();
        List<QrCodeResource> GetAllQrCodeResource(string userCompanyID);
        QrCodeResource GetQrCodeResourceByID(string id, string userCompanyID);
        QrCodeResource GetQrCodeResourceByTargetId(string targetId, string targetType, string userCompanyID);
        QrCodeResource GetQrCodeResourceByTargetIdAllnull(string targetId, string targetType, string userCompanyID);
        QrCodeResource CreateQrCodeResource(QrCodeResourceDto objQrCodeResource);
        /// <summary>
        /// The requesting user's id is passed separately from the ShortUrl request.
        /// </summary>
        ShortUrl Createshorturl(ShortUrl request, string Userid);
        QrCodeResource CreateQrCodestring(QrCodeResourceDto objQrCodeResource);
        QrCodeResource CreateQrCodestringproduct(QrCodeResourceDto objQrCodeResource);
        QrCodeResource GetQrCodeString(string targetId);
    }
}
