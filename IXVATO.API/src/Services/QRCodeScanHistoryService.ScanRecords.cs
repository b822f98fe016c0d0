using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    /// <summary>
    /// Records scans, answers the landing page's branding, keeps the app's scan history and
    /// wallet, and the upkeep of the scan history.
    /// </summary>
    public partial class QRCodeScanHistoryService
    {
        #region Record a scan

        /// <summary>
        /// Finds the scanned QR code the way the landing page addresses it: for an article
        /// (productType "article") id is the code's TargetID, otherwise its own _id. Null when no
        /// live code matches.
        /// </summary>
        private QrCodeResource FindScannedQrCode(string id, string productType)
        {
            QrCodeResource objQrCode = null;
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(productType))
            {
                if (productType.ToLower() == "article")
                {
                    objQrCode = _qrCodeResource.Find(x => x.IsDeleted == false && x.TargetID == id).FirstOrDefault();
                }
                else
                {
                    objQrCode = _qrCodeResource.Find(x => x.IsDeleted == false && x._id == id).FirstOrDefault();
                }
            }
            return objQrCode;
        }

        /// <summary>
        /// Stores one scan of a QR code with the code's owner and target, and raises the scan
        /// counters: the code's, and its article's (article and product codes) or its variant's
        /// (attribute codes).
        /// </summary>
        private QRCodeScanHistory SaveScan(QrCodeResource objQrCode, QRCodeScanHistory objScan)
        {
            objScan._id = null;
            objScan.QrCodeID = objQrCode._id;
            objScan.ProductUserCompanyID = objQrCode.UserCompanyID;
            objScan.TargetID = objQrCode.TargetID;
            objScan.TargetType = objQrCode.TargetType;
            if (objScan.ScanDate == DateTime.MinValue)
            {
                objScan.ScanDate = DateTime.Now;
            }
            objScan.CreatedDate = objScan.ScanDate;
            objScan.UpdatedDate = objScan.ScanDate;
            objScan.IsDeleted = false;
            _qrCodeScan.InsertOne(objScan);

            _qrCodeResource.UpdateOne(x => x._id == objQrCode._id, Builders<QrCodeResource>.Update.Inc(x => x.TotalScans, 1));
            if (!string.IsNullOrEmpty(objQrCode.TargetType) && !string.IsNullOrEmpty(objQrCode.TargetID))
            {
                string targetType = objQrCode.TargetType.ToLower();
                if (targetType == "articleqrcode" || targetType == "productqrcode")
                {
                    _articleProduct.UpdateOne(x => x._id == objQrCode.TargetID && x.IsDeleted == false, Builders<ArticleProduct>.Update.Inc(x => x.TotalScans, 1));
                }
                else if (targetType == "articleqrcodeattributes" || targetType == "productqrcodeattributes")
                {
                    _attributeValueMap.UpdateOne(x => x._id == objQrCode.TargetID && x.IsDeleted == false, Builders<AttributeValueMapping>.Update.Inc(x => x.TotalScans, 1));
                }
            }
            return objScan;
        }

        /// <summary>
        /// A scan from the public landing page (web, not the app). Returns false when no live QR
        /// code matches id and productType.
        /// </summary>
        public bool updateTotalScans(string id, string rendername, string productType, string city, string country, string zipCode)
        {
            bool result = false;
            try
            {
                QrCodeResource objQrCode = FindScannedQrCode(id, productType);
                if (objQrCode != null && !string.IsNullOrEmpty(objQrCode._id))
                {
                    QRCodeScanHistory objScan = new QRCodeScanHistory();
                    objScan.City = city;
                    objScan.Country = country;
                    objScan.IsMobileAPP = false;
                    objScan.IsSavedToIXVATO = false;
                    SaveScan(objQrCode, objScan);
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Stores a scan sent whole by the caller for the QR code named by its QrCodeID; the
        /// owner and target come from that code, and ScanDate defaults to now. An empty
        /// QRCodeScanHistory comes back when the code is not found.
        /// </summary>
        public QRCodeScanHistory Create(QRCodeScanHistory objQrCodeScanHistory)
        {
            QRCodeScanHistory result = new QRCodeScanHistory();
            try
            {
                if (objQrCodeScanHistory != null && !string.IsNullOrEmpty(objQrCodeScanHistory.QrCodeID))
                {
                    QrCodeResource objQrCode = _qrCodeResource.Find(x => x.IsDeleted == false && x._id == objQrCodeScanHistory.QrCodeID).FirstOrDefault();
                    if (objQrCode != null && !string.IsNullOrEmpty(objQrCode._id))
                    {
                        result = SaveScan(objQrCode, objQrCodeScanHistory);
                    }
                }
            }
            catch (Exception)
            {
                result = new QRCodeScanHistory();
            }
            return result;
        }

        #endregion

        #region Branding of the landing page

        /// <summary>
        /// The labelling name, logo and publish flags of the scanned code's owner (of the main
        /// account when the owner is a sub-user), with the white-labelling and branding features
        /// of that account's latest active plan. Empty when the code or its owner is not found.
        /// </summary>
        public BrandingAndLabellingDto GetBrandingLogoandWhiteLabelling(string id, string rendername, string productType)
        {
            BrandingAndLabellingDto result = new BrandingAndLabellingDto();
            try
            {
                QrCodeResource objQrCode = FindScannedQrCode(id, productType);
                if (objQrCode != null && !string.IsNullOrEmpty(objQrCode.UserCompanyID))
                {
                    UserCompany UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == objQrCode.UserCompanyID).FirstOrDefault();
                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail.ParentID))
                    {
                        UserDetail = _userCompany.Find(x => x.IsDeleted == false && x._id == UserDetail.ParentID).FirstOrDefault();
                    }
                    if (UserDetail != null && !string.IsNullOrEmpty(UserDetail._id))
                    {
                        result.Userid = UserDetail._id;
                        result.LabellingName = UserDetail.WhiteLabellingName;
                        result.BrandingLogo = UserDetail.LogoPath;
                        result.IsPublishedBarding = UserDetail.IsPublishedBarding;
                        result.IsPublishedTagLine = UserDetail.IsPublishedTagLine;
                        // The latest active plan of the account, as the purchase takes it.
                        UserPackageFeature UPFDetail = _userPackageFeature.Find(x => x.IsDeleted == false && x.IsActive == true && x.UserCompanyId == UserDetail._id).ToList().OrderByDescending(x => x.CreatedDate).FirstOrDefault();
                        if (UPFDetail != null && !string.IsNullOrEmpty(UPFDetail._id))
                        {
                            result.IsWhiteLabelling = UPFDetail.IsWhiteLabelling;
                            result.IsYourBranding = UPFDetail.IsYourBranding;
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = new BrandingAndLabellingDto();
            }
            return result;
        }

        #endregion

        #region Upkeep

        /// <summary>
        /// Clears the saved-to-IXVATO and wish-list flags of every live scan. False when there is
        /// none.
        /// </summary>
        public bool QrCodeScanUpdateIsSavedToIXVATO()
        {
            bool res = false;
            try
            {
                List<QRCodeScanHistory> lstScan = _qrCodeScan.Find(m => m.IsDeleted == false).ToList();
                if (lstScan != null && lstScan.Count > 0)
                {
                    foreach (QRCodeScanHistory item in lstScan)
                    {
                        item.IsSavedToIXVATO = false;
                        item.IsMywishlist = false;
                        _qrCodeScan.ReplaceOne(m => m._id == item._id, item);
                        res = true;
                    }
                }
            }
            catch (Exception)
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Marks every live scan deleted. False when there is none.
        /// </summary>
        public bool DeleteAllQrCodeScanHistoryDetail()
        {
            bool res = false;
            try
            {
                List<QRCodeScanHistory> lstScan = _qrCodeScan.Find(m => m.IsDeleted == false).ToList();
                if (lstScan != null && lstScan.Count > 0)
                {
                    foreach (QRCodeScanHistory item in lstScan)
                    {
                        item.IsDeleted = true;
                        item.UpdatedDate = DateTime.Now;
                        _qrCodeScan.ReplaceOne(m => m._id == item._id, item);
                        res = true;
                    }
                }
            }
            catch (Exception)
            {
                res = false;
            }
            return res;
        }

        #endregion

        #region App scan history and wallet

        private static QRCodeScanHistoryModel ToScanHistoryModel(QRCodeScanHistory item)
        {
            return new QRCodeScanHistoryModel
            {
                _id = item._id,
                UserCompanyID = item.UserCompanyID,
                QrCodeID = item.QrCodeID,
                TargetID = item.TargetID,
                TargetType = item.TargetType,
                ProductUserCompanyID = item.ProductUserCompanyID,
                HistoryName = item.HistoryName,
                ScanDate = item.ScanDate,
                City = item.City,
                Country = item.Country,
                DeviceOS = item.DeviceOS,
                IsMobileAPP = item.IsMobileAPP,
                IsSavedToIXVATO = item.IsSavedToIXVATO,
                IsMywishlist = item.IsMywishlist,
                IsDeleted = item.IsDeleted,
                CreatedBy = item.CreatedBy,
                UpdatedBy = item.UpdatedBy,
                CreatedDate = item.CreatedDate,
                UpdatedDate = item.UpdatedDate
            };
        }

        /// <summary>
        /// The app user's live scans, one entry per scan day, newest day first and newest scan
        /// first within a day.
        /// </summary>
        public List<DateWiseHistoryModel> AppGetAllScanHistoryList(string userCompanyID)
        {
            List<DateWiseHistoryModel> LstResult = new List<DateWiseHistoryModel>();
            try
            {
                var lstScan = _qrCodeScan.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID).ToList().OrderByDescending(x => x.ScanDate).ToList();
                foreach (var dayScans in lstScan.GroupBy(x => x.ScanDate.Date))
                {
                    DateWiseHistoryModel objDay = new DateWiseHistoryModel();
                    objDay.CurrentDate = dayScans.Key;
                    objDay.QrCodeScanHistoryList.AddRange(dayScans.Select(x => ToScanHistoryModel(x)));
                    LstResult.Add(objDay);
                }
            }
            catch (Exception)
            {
                LstResult = new List<DateWiseHistoryModel>();
            }
            return LstResult;
        }

        /// <summary>
        /// Stores a scan made in the app as the app sends it. When its QrCodeID names a live QR
        /// code, the owner and target are taken from that code; ScanDate defaults to now.
        /// </summary>
        private QRCodeScanHistory AppSaveScan(QRCodeScanHistoryModel model)
        {
            QRCodeScanHistory objScan = new QRCodeScanHistory();
            objScan.UserCompanyID = model.UserCompanyID;
            objScan.QrCodeID = model.QrCodeID;
            objScan.TargetID = model.TargetID;
            objScan.TargetType = model.TargetType;
            objScan.ProductUserCompanyID = model.ProductUserCompanyID;
            if (!string.IsNullOrEmpty(model.QrCodeID))
            {
                QrCodeResource objQrCode = _qrCodeResource.Find(x => x.IsDeleted == false && x._id == model.QrCodeID).FirstOrDefault();
                if (objQrCode != null && !string.IsNullOrEmpty(objQrCode._id))
                {
                    objScan.TargetID = objQrCode.TargetID;
                    objScan.TargetType = objQrCode.TargetType;
                    objScan.ProductUserCompanyID = objQrCode.UserCompanyID;
                }
            }
            objScan.HistoryName = model.HistoryName;
            objScan.ScanDate = model.ScanDate == DateTime.MinValue ? DateTime.Now : model.ScanDate;
            objScan.City = model.City;
            objScan.Country = model.Country;
            objScan.DeviceOS = model.DeviceOS;
            objScan.IsMobileAPP = model.IsMobileAPP;
            objScan.IsSavedToIXVATO = model.IsSavedToIXVATO;
            objScan.IsMywishlist = model.IsMywishlist;
            objScan.CreatedBy = model.UserCompanyID;
            objScan.UpdatedBy = model.UserCompanyID;
            objScan.CreatedDate = objScan.ScanDate;
            objScan.UpdatedDate = objScan.ScanDate;
            objScan.IsDeleted = false;
            _qrCodeScan.InsertOne(objScan);
            return objScan;
        }

        /// <summary>
        /// Saves a scan to the history of the app user named by UserCompanyID; without that user
        /// nothing is saved and an empty QRCodeScanHistory comes back.
        /// </summary>
        public QRCodeScanHistory AppCreate(QRCodeScanHistoryModel model)
        {
            QRCodeScanHistory result = new QRCodeScanHistory();
            try
            {
                if (model != null && !string.IsNullOrEmpty(model.UserCompanyID))
                {
                    result = AppSaveScan(model);
                }
            }
            catch (Exception)
            {
                result = new QRCodeScanHistory();
            }
            return result;
        }

        /// <summary>
        /// Saves a scan made in the app by a user who is not signed up, with whatever
        /// UserCompanyID is given (none at all is fine).
        /// </summary>
        public QRCodeScanHistory AppCreateWithOutUserCompanyId(QRCodeScanHistoryModel model)
        {
            QRCodeScanHistory result = new QRCodeScanHistory();
            try
            {
                if (model != null)
                {
                    result = AppSaveScan(model);
                }
            }
            catch (Exception)
            {
                result = new QRCodeScanHistory();
            }
            return result;
        }

        /// <summary>
        /// Updates what the app may change on one of its user's scans (the user named in the
        /// body): name, place, device and the wallet and wish-list flags. Null when not found.
        /// </summary>
        public QRCodeScanHistory AppUpdate(string id, QRCodeScanHistoryModel model)
        {
            QRCodeScanHistory result = null;
            try
            {
                var objDetail = _qrCodeScan.Find(m => m.IsDeleted == false && m.UserCompanyID == model.UserCompanyID && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.HistoryName = model.HistoryName;
                    objDetail.City = model.City;
                    objDetail.Country = model.Country;
                    objDetail.DeviceOS = model.DeviceOS;
                    objDetail.IsSavedToIXVATO = model.IsSavedToIXVATO;
                    objDetail.IsMywishlist = model.IsMywishlist;
                    objDetail.UpdatedBy = model.UserCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _qrCodeScan.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    result = objDetail;
                }
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        public bool AppUpdateQrCodeScanHistoryIsWishList(string id, bool isMywishlist, string userCompanyID)
        {
            var isResult = false;
            try
            {
                var objDetail = _qrCodeScan.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsMywishlist = isMywishlist;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _qrCodeScan.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    isResult = true;
                }
            }
            catch (Exception)
            {
                isResult = false;
            }
            return isResult;
        }

        /// <summary>
        /// The wallet flag is the scan's IsSavedToIXVATO, which the reports count as saved to the
        /// IXVATO wallet.
        /// </summary>
        public bool AppUpdateQrCodeScanHistoryIsSavedToIXVATOWallet(string id, bool isSavedToIXVATOWallet, string userCompanyID)
        {
            var isResult = false;
            try
            {
                var objDetail = _qrCodeScan.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsSavedToIXVATO = isSavedToIXVATOWallet;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _qrCodeScan.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    isResult = true;
                }
            }
            catch (Exception)
            {
                isResult = false;
            }
            return isResult;
        }

        /// <summary>
        /// One live scan of the app user; an empty model when not found.
        /// </summary>
        public QRCodeScanHistoryModel AppGetQrCodeScanHistoryByID(string id, string userCompanyID)
        {
            QRCodeScanHistoryModel objResult = new QRCodeScanHistoryModel();
            try
            {
                var objDetail = _qrCodeScan.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objResult = ToScanHistoryModel(objDetail);
                }
            }
            catch (Exception)
            {
                objResult = new QRCodeScanHistoryModel();
            }
            return objResult;
        }

        /// <summary>
        /// Renames one of the app user's scans; an empty QRCodeScanHistory when not found.
        /// </summary>
        public QRCodeScanHistory AppUpdateQrCodeScanHistoryName(string id, string historyName, string userCompanyID)
        {
            QRCodeScanHistory objResult = new QRCodeScanHistory();
            try
            {
                var objDetail = _qrCodeScan.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.HistoryName = historyName;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _qrCodeScan.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    objResult = objDetail;
                }
            }
            catch (Exception)
            {
                objResult = new QRCodeScanHistory();
            }
            return objResult;
        }

        /// <summary>
        /// Soft delete of one of the app user's scans.
        /// </summary>
        public bool AppDeleteScanHistoryByID(string id, string userCompanyID)
        {
            var isResult = false;
            try
            {
                var objDetail = _qrCodeScan.Find(m => m.IsDeleted == false && m.UserCompanyID == userCompanyID && m._id == id).FirstOrDefault();
                if (objDetail != null)
                {
                    objDetail.IsDeleted = true;
                    objDetail.UpdatedBy = userCompanyID;
                    objDetail.UpdatedDate = DateTime.Now;
                    _qrCodeScan.ReplaceOne(m => m._id == objDetail._id, objDetail);
                    isResult = true;
                }
            }
            catch (Exception)
            {
                isResult = false;
            }
            return isResult;
        }

        #endregion
    }
}
