/*
 * Builds a label scan report for one company over a range of days. Each row gives a label id and
 * name, a scan total, a product name and id, a QR code type and the first product image. Scans
 * that are not deleted and not flagged as mobile app are read from _qrCodeScan, grouped by QR code
 * id and counted. Each counted code is then traced through _qrCodeResource, _attributeValueMap and
 * _articleProduct to an article whose label equals LabelID, and _fileUpload and _label supply the
 * image and name. Three paths choose the scans: one variant, one article with its variant codes,
 * or every article code. Rows that reach the same label are folded into one by summing counts, the
 * list is sorted by total descending, and any exception gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Microsoft.WindowsAzure.Storage.Blob;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Gives an empty list whenever LabelID is null or empty, because no query runs in that
        /// case. PageCount limits how many grouped codes are read: Take in the two ArticleId paths,
        /// and a size check on the result list in the all-articles path. ArticleVariantId is read
        /// only when ArticleId is also non-empty. StartDate and EndDate are parsed as date strings,
        /// and only their day part is used.
        /// </summary>
        public List<LabelwisescansModel> ArticleLabelWiseReportScansDetailsNew(string StartDate, string EndDate, string LabelID, int PageCount,string ArticleId,string ArticleVariantId, string userCompanyID)
        {
            // The result list is also the store that each merge step searches for an earlier row
            // with the same label id, so it has to exist before any path adds to it.
            List<LabelwisescansModel> topScanedLabels = new List<LabelwisescansModel>();
            // Date parsing, every database call and the date arithmetic all run inside the try, so
            // a bad input or a failed query reaches the caller as an empty list and not as an
            // exception.
            try
            {
                // Convert.ToDateTime reads the string with the current culture. A null string
                // gives DateTime.MinValue, and an empty or unreadable string throws
                // FormatException, which the catch turns into an empty result.
                DateTime fromDate = Convert.ToDateTime(StartDate);
                DateTime toDate = Convert.ToDateTime(EndDate);
                // Both bounds are compared strictly with the date of the scan, so the window runs
                // from the day of StartDate through the day of EndDate. For example, StartDate
                // "2023-03-10 15:00" and EndDate "2023-03-12" take the scans of 10 to 12 March.
                // The time of day in either input is dropped.
                DateTime preDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                // If StartDate is null, the parsed value is DateTime.MinValue and the AddDays(-1)
                // for preDate throws ArgumentOutOfRangeException, so the call returns an empty
                // list. If EndDate is null, nextDate is 0001-01-02 and no scan date can fall in
                // the window.
                DateTime nextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;
                // Every row built below must come from an article whose LabelID equals this value,
                // and the label itself is looked up by that same id.
                if (!string.IsNullOrEmpty(LabelID))
                {
                    // Get Total Article and Item Scan List based on Label.
                    var qrCodeList = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID &&
                                            m.IsMobileAPP == false && m.ScanDate.Date > preDate && m.ScanDate.Date < nextDate).AsQueryable();
                    // Ordering by scan date leaves the per-code counts unchanged. The later
                    // GroupBy and count steps work on this query, and the order they return comes
                    // from their own OrderByDescending.
                    qrCodeList = qrCodeList.OrderBy(m => m.ScanDate);
                    #region Product Variant wise
                    // A non-empty ArticleId chooses one of the two single-article paths. Without
                    // it, the Product wise region counts every article code of the company.
                    if (!string.IsNullOrEmpty(ArticleId))
                    {
                        if (!string.IsNullOrEmpty(ArticleVariantId))
                        {
                            // The variant path matches scans by their own TargetID against the
                            // variant id and does not filter on TargetType, so any scan recorded
                            // against that id is counted.
                            var qrCodeArticleVariantList = qrCodeList.Where(x => x.TargetID == ArticleVariantId);
                            // Count() runs the filtered query on the server just to test for
                            // emptiness. The grouping below builds a new query from the same
                            // filter.
                            if (qrCodeArticleVariantList != null && qrCodeArticleVariantList.Count() > 0)
                            {
                                // One count per QR code id. For example, scans of codes A, A and B
                                // give A=2 and B=1, and with PageCount 1 only A is read further.
                                var qrCodeArticleVariantListGroup = qrCodeArticleVariantList.GroupBy(x => x.QrCodeID).Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() });
                                var TopQrCodeArticleVariantList = qrCodeArticleVariantListGroup.OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                                if (TopQrCodeArticleVariantList != null && TopQrCodeArticleVariantList.Count > 0)
                                {
                                    foreach (var item in TopQrCodeArticleVariantList)
                                    {
                                        // A scan whose code resource is missing or deleted is
                                        // skipped, and its count is dropped from the report.
                                        var prodQrCodeResource = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                        if (prodQrCodeResource != null && !string.IsNullOrEmpty(prodQrCodeResource._id))
                                        {
                                            // This lookup uses ArticleVariantId and not the code's
                                            // own target, so it returns the same record on every
                                            // pass. A missing or deleted variant means this path
                                            // adds no rows.
                                            var VariantDetail = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == ArticleVariantId).FirstOrDefault();
                                            if (VariantDetail != null && !string.IsNullOrEmpty(VariantDetail._id))
                                            {
                                                // The article must be live and carry exactly
                                                // LabelID. An article of another label, or with a
                                                // null or empty label, adds nothing, even if its
                                                // code was among those taken above.
                                                var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == VariantDetail.ArticleID && m.LabelID != null && m.LabelID != "" && m.LabelID == LabelID).FirstOrDefault();
                                                if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                {
                                                    string ProductimagePath = "";
                                                    // The image query is limited to the article's own
                                                    // company and to live uploads whose FileType
                                                    // lowercases to articleimage, so the stored case of
                                                    // the type does not matter. The uploads are ordered
                                                    // oldest first.
                                                    var getProductImaged = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID &&
                                                    x.TargetID == objArticleProductDetail._id &&
                                                    x.FileType.ToLower() == "articleimage" &&
                                                    x.IsDeleted == false).OrderBy(x=> x.CreatedDate).ToList();
                                                    if (getProductImaged != null && getProductImaged.Count > 0)
                                                    {
                                                        // The first entry is the upload with the earliest
                                                        // CreatedDate. When the article has no image,
                                                        // ProductimagePath stays an empty string and not
                                                        // null.
                                                        ProductimagePath = getProductImaged[0].FilePath;
                                                    }
                                                    // The label is fetched by id with no deletion
                                                    // filter, so a soft-deleted label still yields a
                                                    // row, just without its real name.
                                                    var objlabel = _label.Find(x => x._id == objArticleProductDetail.LabelID).FirstOrDefault();
                                                    if (objlabel != null && !string.IsNullOrEmpty(objlabel._id))
                                                    {
                                                        LabelwisescansModel objLablemodel = new LabelwisescansModel();
                                                        objLablemodel.LabelId = objlabel._id;
                                                        // A live label gives its own Name. A deleted one
                                                        // gives the fixed text shown below, while LabelId
                                                        // still holds the real id.
                                                        if (objlabel.IsDeleted == false)
                                                        {
                                                            objLablemodel.LableName = objlabel.Name;
                                                        }
                                                        else
                                                        {
                                                            objLablemodel.LableName = "No Found";
                                                        }
                                                        // The row starts with this one code's count. The
                                                        // merge step below may replace it with a running sum
                                                        // for the label.
                                                        objLablemodel.TotalScanCount = item.TotalCount;
                                                        objLablemodel.ProductName = objArticleProductDetail.ArticleName;
                                                        objLablemodel.ProductID = objArticleProductDetail._id;
                                                        // QrcodeType keeps the resource's TargetType as
                                                        // stored, in its original case, even though other
                                                        // branches compare it lowercased.
                                                        objLablemodel.QrcodeType = prodQrCodeResource.TargetType;
                                                        objLablemodel.ProductImagepath = ProductimagePath;
                                                        // Rows are kept one per label id. Earlier rows of
                                                        // this label are summed and removed, and the new row
                                                        // carries that sum plus this code's count. For
                                                        // example, codes with 5 and then 3 scans leave one
                                                        // row of 8, showing the product, type and image of
                                                        // the second code. Because every article here must
                                                        // carry LabelID, all rows share one label id and the
                                                        // list ends with at most one row.
                                                        if (topScanedLabels != null && topScanedLabels.Count > 0)
                                                        {
                                                            var vlable = topScanedLabels.Where(x => x.LabelId == objlabel._id).FirstOrDefault();
                                                            if (vlable != null)
                                                            {
                                                                var totalscan = topScanedLabels.Where(x => x.LabelId == objlabel._id).Sum(x => x.TotalScanCount);
                                                                // RemoveAll drops every earlier row with this label
                                                                // id, so after the Add below the label appears
                                                                // exactly once.
                                                                var remove = topScanedLabels.RemoveAll(x => x.LabelId == objlabel._id);
                                                                objLablemodel.TotalScanCount = totalscan + item.TotalCount;
                                                            }
                                                        }
                                                        topScanedLabels.Add(objLablemodel);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a variant, only scans whose TargetType lowercases to one of
                            // the two article code types are considered. Each of them is then
                            // tested against ArticleId one scan at a time.
                            var qrCodeArticleListApp = qrCodeList.Where(x => x.TargetType.ToLower()=="articleqrcode" || x.TargetType.ToLower() == "articleqrcodeattributes");
                            if (qrCodeArticleListApp != null && qrCodeArticleListApp.Count() > 0)
                            {
                                List<QRCodeScanHistory> qrCodeArticleList = new List<QRCodeScanHistory>();
                                // This loop walks single scans, not grouped codes. It queries the
                                // resource for each scan, and the variant too for variant codes,
                                // so the number of queries grows with the number of scans in the
                                // window.
                                foreach(var item in qrCodeArticleListApp)
                                {
                                    // The resource must be live and be an article code type
                                    // itself. A scan whose resource fails this test is left out of
                                    // the counts.
                                    var prodQrCodeResource = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m._id == item.QrCodeID && (m.TargetType.ToLower()=="articleqrcodeattributes" || m.TargetType.ToLower()=="articleqrcode")).FirstOrDefault();
                                    if (prodQrCodeResource != null && !string.IsNullOrEmpty(prodQrCodeResource._id))
                                    {
                                        // A variant code is kept when its live variant record
                                        // belongs to ArticleId. A plain article code is kept when
                                        // its resource targets ArticleId directly. Any other scan
                                        // is dropped.
                                        if (prodQrCodeResource.TargetType.ToLower() == "articleqrcodeattributes")
                                        {
                                            var VariantDetail = _attributeValueMap.AsQueryable().Where(x=> x.IsDeleted == false && x._id == prodQrCodeResource.TargetID && x.ArticleID == ArticleId).FirstOrDefault();
                                            if(VariantDetail != null)
                                            {
                                                qrCodeArticleList.Add(item);
                                            }
                                        }
                                        else if(prodQrCodeResource.TargetType.ToLower()=="articleqrcode" 
                                            && !string.IsNullOrEmpty(prodQrCodeResource.TargetID) && prodQrCodeResource.TargetID == ArticleId)
                                        {
                                            qrCodeArticleList.Add(item);
                                        }
                                    }
                                }
                                // The grouping below runs over this collected list.
                                if (qrCodeArticleList != null && qrCodeArticleList.Count > 0)
                                {
                                    // Here grouping and Take run in memory over the kept scans, so
                                    // PageCount limits how many distinct codes of this article are
                                    // read, busiest first. For example, kept scans on codes X, X,
                                    // Y, Z with PageCount 2 read X (2) and then Y or Z (1).
                                    var qrCodeArticleProductListGroup = qrCodeArticleList.GroupBy(x => x.QrCodeID).Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() });
                                    var TopQrCodeArticleProductList = qrCodeArticleProductListGroup.OrderByDescending(m => m.TotalCount).Take(PageCount).ToList();
                                    if (TopQrCodeArticleProductList != null && TopQrCodeArticleProductList.Count > 0)
                                    {
                                        foreach (var item in TopQrCodeArticleProductList)
                                        {
                                            // The resource is read again for each top code,
                                            // because the group entry holds only the code id and
                                            // its count.
                                            var QrCodeResourceDetail = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                            if (QrCodeResourceDetail != null && !string.IsNullOrEmpty(QrCodeResourceDetail._id))
                                            {
                                                // A plain article code already matched ArticleId in
                                                // the filter above, so the article is fetched by
                                                // ArticleId. It must still be live and carry
                                                // LabelID.
                                                if (QrCodeResourceDetail.TargetType.ToLower() == "articleqrcode")
                                                {
                                                    // If the article has a different label, this code is
                                                    // counted in the group but adds no row.
                                                    var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == ArticleId &&
                                                    m.LabelID != null && m.LabelID != "" && m.LabelID == LabelID).FirstOrDefault();
                                                    if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                    {
                                                        string ProductimagePath = "";
                                                        var getProductImaged = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID &&
                                                        x.TargetID == objArticleProductDetail._id &&
                                                        x.FileType.ToLower() == "articleimage" &&
                                                        x.IsDeleted == false).OrderBy(x=> x.CreatedDate).ToList();
                                                        if (getProductImaged != null && getProductImaged.Count > 0)
                                                        {
                                                            ProductimagePath = getProductImaged[0].FilePath;
                                                        }
                                                        // The label is found through the article's LabelID,
                                                        // which the query above has already forced to equal
                                                        // LabelID.
                                                        var objlabel = _label.Find(x => x._id == objArticleProductDetail.LabelID).FirstOrDefault();
                                                        if (objlabel != null && !string.IsNullOrEmpty(objlabel._id))
                                                        {
                                                            LabelwisescansModel objLablemodel = new LabelwisescansModel();
                                                            objLablemodel.LabelId = objlabel._id;
                                                            if (objlabel.IsDeleted == false)
                                                            {
                                                                objLablemodel.LableName = objlabel.Name;
                                                            }
                                                            else
                                                            {
                                                                objLablemodel.LableName = "No Found";
                                                            }
                                                            objLablemodel.TotalScanCount = item.TotalCount;
                                                            objLablemodel.ProductName = objArticleProductDetail.ArticleName;
                                                            objLablemodel.ProductID = objArticleProductDetail._id;
                                                            objLablemodel.QrcodeType = QrCodeResourceDetail.TargetType;
                                                            objLablemodel.ProductImagepath = ProductimagePath;
                                                            // This is the same one-row-per-label fold as in the
                                                            // variant path. Whichever code is processed last
                                                            // decides the product, type and image shown on the
                                                            // merged row.
                                                            if (topScanedLabels != null && topScanedLabels.Count > 0)
                                                            {
                                                                var vlable = topScanedLabels.Where(x => x.LabelId == objlabel._id).FirstOrDefault();
                                                                if (vlable != null)
                                                                {
                                                                    var totalscan = topScanedLabels.Where(x => x.LabelId == objlabel._id).Sum(x => x.TotalScanCount);
                                                                    var remove = topScanedLabels.RemoveAll(x => x.LabelId == objlabel._id);
                                                                    objLablemodel.TotalScanCount = totalscan + item.TotalCount;
                                                                }
                                                            }
                                                            topScanedLabels.Add(objLablemodel);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // A variant code leads through its variant record to
                                                    // the article. The filter above already tied that
                                                    // variant to ArticleId, so this lookup only adds the
                                                    // deletion and label checks.
                                                    var objAttributeValueMapDetail = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                                    if (objAttributeValueMapDetail != null)
                                                    {
                                                        // The article is looked up by the variant's
                                                        // ArticleID, with the same live and LabelID
                                                        // conditions as the plain-code branch.
                                                        var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == objAttributeValueMapDetail.ArticleID &&
                                                        m.LabelID != null && m.LabelID != "" && m.LabelID == LabelID).FirstOrDefault();
                                                        if (objArticleProductDetail != null)
                                                        {
                                                            string ProductimagePath = "";
                                                            var getProductImaged = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID &&
                                                            x.TargetID == objArticleProductDetail._id &&
                                                            x.FileType.ToLower() == "articleimage" &&
                                                            x.IsDeleted == false).OrderBy(x=> x.CreatedDate).ToList();
                                                            if (getProductImaged != null && getProductImaged.Count > 0)
                                                            {
                                                                ProductimagePath = getProductImaged[0].FilePath;
                                                            }
                                                            var objlabel = _label.Find(x => x._id == objArticleProductDetail.LabelID).FirstOrDefault();
                                                            // A label that is found but soft-deleted still
                                                            // produces a row here, named by the fixed fallback
                                                            // text.
                                                            if (objlabel != null)
                                                            {
                                                                LabelwisescansModel objLablemodel = new LabelwisescansModel();
                                                                objLablemodel.LabelId = objlabel._id;
                                                                if (objlabel.IsDeleted == false)
                                                                {
                                                                    objLablemodel.LableName = objlabel.Name;
                                                                }
                                                                else
                                                                {
                                                                    objLablemodel.LableName = "No Found";
                                                                }
                                                                objLablemodel.TotalScanCount = item.TotalCount;
                                                                objLablemodel.ProductName = objArticleProductDetail.ArticleName;
                                                                objLablemodel.ProductID = objArticleProductDetail._id;
                                                                objLablemodel.QrcodeType = QrCodeResourceDetail.TargetType;
                                                                objLablemodel.ProductImagepath = ProductimagePath;
                                                                // The fold runs again here, so mixed code types
                                                                // merge into one row. For example, an article code
                                                                // with 4 scans followed by a variant code with 2
                                                                // give one row of 6, whose QrcodeType is the variant
                                                                // code's type.
                                                                if (topScanedLabels.Count > 0)
                                                                {
                                                                    var vlable = topScanedLabels.Where(x => x.LabelId == objlabel._id).FirstOrDefault();
                                                                    if (vlable != null)
                                                                    {
                                                                        var totalscan = topScanedLabels.Where(x => x.LabelId == objlabel._id).Sum(x => x.TotalScanCount);
                                                                        var remove = topScanedLabels.RemoveAll(x => x.LabelId == objlabel._id);
                                                                        objLablemodel.TotalScanCount = totalscan + item.TotalCount;
                                                                    }
                                                                }
                                                                topScanedLabels.Add(objLablemodel);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion Product Variant wise
                    #region Product wise
                    else
                    {
                        // The all-articles path counts scans of both article code types across the
                        // whole company, with no article filter. The label filter is applied per
                        // code only after grouping.
                        var qrCodeArticleList = qrCodeList.Where(x => x.TargetType.ToLower()=="articleqrcode" || x.TargetType.ToLower() == "articleqrcodeattributes");
                        if (qrCodeArticleList != null && qrCodeArticleList.Count() > 0)
                        {
                            // This grouping is built as a query over the filtered scans. Unlike
                            // the ArticleId paths, no Take is applied, so every grouped code is
                            // listed before the loop.
                            var qrCodeArticleProductListGroup = qrCodeArticleList.GroupBy(x => x.QrCodeID).Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() });
                            // Codes are taken busiest first until PageCount rows of the label are
                            // listed, so codes of other labels use up no place.
                            var TopQrCodeArticleProductList = qrCodeArticleProductListGroup.OrderByDescending(m => m.TotalCount).ToList();
                            if (TopQrCodeArticleProductList != null && TopQrCodeArticleProductList.Count > 0)
                            {
                                foreach (var item in TopQrCodeArticleProductList)
                                {
                                    // The size check runs before each code, so PageCount 0 reads
                                    // nothing. Because rows fold into one per label id and all of
                                    // them carry LabelID, the list never holds more than one row.
                                    // With PageCount 1 the loop stops after the first row, and its
                                    // total covers that code only. With a larger PageCount every
                                    // code is read and summed into that row.
                                    if (topScanedLabels.Count >= PageCount) break;
                                    // A code whose resource is missing or deleted is skipped and
                                    // does not count toward PageCount.
                                    var QrCodeResourceDetail = _qrCodeResource.Find(m => m.IsDeleted == false && m._id == item.QrCodeID).FirstOrDefault();
                                    if (QrCodeResourceDetail != null && !string.IsNullOrEmpty(QrCodeResourceDetail._id))
                                    {
                                        // A plain article code points straight at its article
                                        // through the resource's TargetID. Any other type goes
                                        // through _attributeValueMap to the variant's ArticleID.
                                        if (QrCodeResourceDetail.TargetType.ToLower() == "articleqrcode")
                                        {
                                            // Only articles that are live and carry exactly
                                            // LabelID pass. Codes of other labels fall through
                                            // without adding a row.
                                            var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == QrCodeResourceDetail.TargetID &&
                                            m.LabelID != null && m.LabelID != "" && m.LabelID == LabelID).FirstOrDefault();
                                            if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                            {
                                                string ProductimagePath = "";
                                                var getProductImaged = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID &&
                                                x.TargetID == objArticleProductDetail._id &&
                                                x.FileType.ToLower() == "articleimage" &&
                                                x.IsDeleted == false).OrderBy(x=> x.CreatedDate).ToList();
                                                if (getProductImaged != null && getProductImaged.Count > 0)
                                                {
                                                    ProductimagePath = getProductImaged[0].FilePath;
                                                }
                                                // The label id comes from the matched article, so it
                                                // equals LabelID whenever this branch is reached.
                                                var objlabel = _label.Find(x => x._id == objArticleProductDetail.LabelID).FirstOrDefault();
                                                if (objlabel != null && !string.IsNullOrEmpty(objlabel._id))
                                                {
                                                    LabelwisescansModel objLablemodel = new LabelwisescansModel();
                                                    objLablemodel.LabelId = objlabel._id;
                                                    if (objlabel.IsDeleted == false)
                                                    {
                                                        objLablemodel.LableName = objlabel.Name;
                                                    }
                                                    else
                                                    {
                                                        objLablemodel.LableName = "No Found";
                                                    }
                                                    objLablemodel.TotalScanCount = item.TotalCount;
                                                    objLablemodel.ProductName = objArticleProductDetail.ArticleName;
                                                    objLablemodel.ProductID = objArticleProductDetail._id;
                                                    objLablemodel.QrcodeType = QrCodeResourceDetail.TargetType;
                                                    objLablemodel.ProductImagepath = ProductimagePath;
                                                    // Same fold by label id as above: earlier rows are
                                                    // summed and removed, and the new row takes the sum
                                                    // plus this code's count.
                                                    if (topScanedLabels != null && topScanedLabels.Count > 0)
                                                    {
                                                        var vlable = topScanedLabels.Where(x => x.LabelId == objlabel._id).FirstOrDefault();
                                                        if (vlable != null)
                                                        {
                                                            var totalscan = topScanedLabels.Where(x => x.LabelId == objlabel._id).Sum(x => x.TotalScanCount);
                                                            var remove = topScanedLabels.RemoveAll(x => x.LabelId == objlabel._id);
                                                            objLablemodel.TotalScanCount = totalscan + item.TotalCount;
                                                        }
                                                    }
                                                    topScanedLabels.Add(objLablemodel);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The variant record must be live and have a non-empty
                                            // id before its ArticleID is used to find the article.
                                            var objAttributeValueMapDetail = _attributeValueMap.Find(m => m.IsDeleted == false && m._id == QrCodeResourceDetail.TargetID).FirstOrDefault();
                                            if (objAttributeValueMapDetail != null && !string.IsNullOrEmpty(objAttributeValueMapDetail._id))
                                            {
                                                // The article must be live and carry LabelID. A
                                                // variant whose article has another label adds
                                                // nothing.
                                                var objArticleProductDetail = _articleProduct.Find(m => m.IsDeleted == false && m._id == objAttributeValueMapDetail.ArticleID &&
                                                m.LabelID != null && m.LabelID != "" && m.LabelID == LabelID).FirstOrDefault();
                                                if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                {
                                                    string ProductimagePath = "";
                                                    var getProductImaged = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID &&
                                                    x.TargetID == objArticleProductDetail._id &&
                                                    x.FileType.ToLower() == "articleimage" &&
                                                    x.IsDeleted == false).OrderBy(x=> x.CreatedDate).ToList();
                                                    if (getProductImaged != null && getProductImaged.Count > 0)
                                                    {
                                                        ProductimagePath = getProductImaged[0].FilePath;
                                                    }
                                                    var objlabel = _label.Find(x => x._id == objArticleProductDetail.LabelID).FirstOrDefault();
                                                    if (objlabel != null && !string.IsNullOrEmpty(objlabel._id))
                                                    {
                                                        LabelwisescansModel objLablemodel = new LabelwisescansModel();
                                                        objLablemodel.LabelId = objlabel._id;
                                                        if (objlabel.IsDeleted == false)
                                                        {
                                                            objLablemodel.LableName = objlabel.Name;
                                                        }
                                                        else
                                                        {
                                                            objLablemodel.LableName = "No Found";
                                                        }
                                                        objLablemodel.TotalScanCount = item.TotalCount;
                                                        objLablemodel.ProductName = objArticleProductDetail.ArticleName;
                                                        objLablemodel.ProductID = objArticleProductDetail._id;
                                                        objLablemodel.QrcodeType = QrCodeResourceDetail.TargetType;
                                                        objLablemodel.ProductImagepath = ProductimagePath;
                                                        // The merge keeps the newest code's product, QR code
                                                        // type and image on the single row for this label.
                                                        if (topScanedLabels != null && topScanedLabels.Count > 0)
                                                        {
                                                            var vlable = topScanedLabels.Where(x => x.LabelId == objlabel._id).FirstOrDefault();
                                                            if (vlable != null)
                                                            {
                                                                var totalscan = topScanedLabels.Where(x => x.LabelId == objlabel._id).Sum(x => x.TotalScanCount);
                                                                var remove = topScanedLabels.RemoveAll(x => x.LabelId == objlabel._id);
                                                                objLablemodel.TotalScanCount = totalscan + item.TotalCount;
                                                            }
                                                        }
                                                        topScanedLabels.Add(objLablemodel);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion 
                }
                // Rows are sorted by total scans, highest first. OrderByDescending in LINQ to
                // Objects is stable, so ties keep the order in which rows were added.
                if (topScanedLabels != null && topScanedLabels.Count > 0)
                {
                    topScanedLabels = topScanedLabels.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception)
            {
                // Any failure, from date parsing to a database error, discards partial rows. The
                // caller then gets the same empty list as for a window with no matching scans.
                topScanedLabels = new List<LabelwisescansModel>();
            }
            // The list is never null. It is empty when LabelID is empty, when no scan matches, or
            // after an exception.
            return topScanedLabels;
        }
    }
}
