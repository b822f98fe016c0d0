/*
 * Counts web (non-mobile) QR scans for one label over a date range and returns them as label rows.
 * The company's scans in the inclusive day range are grouped per QR code and walked busiest first.
 * Each code is resolved through its resource record, and for attribute codes an attribute mapping,
 * to an article product that must carry the requested label. The row is then filled with the label
 * name and the article's earliest image. A code whose label is already listed is folded into that
 * row by summing counts, and any exception yields an empty list.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// An empty LabelID skips all queries and returns an empty list.
        /// </summary>
        public List<LabelwisescansModel> LabelWiseScansDetailNew(string StartDate, string EndDate, string LabelID, string userCompanyID, int PageCount, string userid)
        {
            List<LabelwisescansModel> model = new List<LabelwisescansModel>();
            try
            {
                // Moving the start back a day and the end forward a day, with strict comparisons
                // below, makes both end days inclusive: a scan on start day S passes because S >
                // S-1. A date string that cannot be parsed throws here and ends in the catch.
                DateTime PreDate = (Convert.ToDateTime(StartDate)).Date.AddDays(-1).Date;
                DateTime NextDate = (Convert.ToDateTime(EndDate)).Date.AddDays(1).Date;
                if (!string.IsNullOrEmpty(LabelID))
                {
                    IQueryable<QRCodeScanHistory> ScanDetail;
                    // When userid is given it replaces userCompanyID as the value matched against
                    // ProductUserCompanyID.
                    if (!string.IsNullOrEmpty(userid))
                    {
                        ScanDetail = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userid 
                        && m.IsMobileAPP == false
                        && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                    }
                    else
                    {
                        ScanDetail = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID 
                        && m.IsMobileAPP == false
                        && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
                    }

                    // The grouping below reorders by count, so this date order does not shape the
                    // result.
                    ScanDetail = ScanDetail.AsQueryable().OrderBy(m => m.ScanDate);
                    // Count() runs the filter as a separate query so grouping is skipped when no
                    // scan falls in range.
                    if (ScanDetail != null && ScanDetail.Count() > 0)
                    {
                        // Codes are taken busiest first until PageCount rows are listed, so codes
                        // that fail the later checks take up no place.
                        var QrCodeScan = ScanDetail.GroupBy(x => x.QrCodeID)
                          .Select((g) => new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).ToList();
                        if (QrCodeScan != null && QrCodeScan.Count > 0)
                        {
                            foreach (var item in QrCodeScan)
                            {
                                // A PageCount of zero or less stops before the first code and
                                // leaves the list empty.
                                if (model.Count >= PageCount) break;
                                QrCodeResource qrCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false).FirstOrDefault();
                                if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                {
                                    // ToLower makes the type check case-insensitive, and other
                                    // target types are skipped. A null TargetType throws, and the
                                    // catch then empties the whole result.
                                    if (qrCodeResourceDetail.TargetType.ToLower() == "productqrcodeattributes" || qrCodeResourceDetail.TargetType.ToLower() == "productqrcode" || qrCodeResourceDetail.TargetType.ToLower() == "articleqrcode" || qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes")
                                    {
                                        if (!string.IsNullOrEmpty(qrCodeResourceDetail.TargetID))
                                        {
                                            if (qrCodeResourceDetail.TargetType.ToLower() == "articleqrcodeattributes" || qrCodeResourceDetail.TargetType.ToLower() == "productqrcodeattributes")
                                            {
                                                AttributeValueMapping AttributeMapping = _attributeValueMap.AsQueryable().Where(m => m._id == qrCodeResourceDetail.TargetID).FirstOrDefault();
                                                if (AttributeMapping != null && !string.IsNullOrEmpty(AttributeMapping._id))
                                                {
                                                    // This replaces TargetID only on the fetched
                                                    // in-memory object, so the product lookup below
                                                    // searches by the mapped article id. This method
                                                    // does not write the change back.
                                                    qrCodeResourceDetail.TargetID = AttributeMapping.ArticleID;
                                                }
                                            }
                                            // The product must carry exactly the requested
                                            // LabelID, so every row built below has the same
                                            // LabelId.
                                            ArticleProduct articleProductDetail = _articleProduct.AsQueryable().Where(m =>
                                            m._id == qrCodeResourceDetail.TargetID
                                            && m.LabelID != null && m.LabelID != "" && m.LabelID == LabelID).FirstOrDefault();
                                            if (articleProductDetail != null && !string.IsNullOrEmpty(articleProductDetail._id))
                                            {
                                                string artlceImage = "";
                                                // The product image comes from its own company's
                                                // non-deleted article images, oldest first. It stays
                                                // an empty string when there is none.
                                                var fileTypeData = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == articleProductDetail.UserCompanyID
                                                && x.TargetID == articleProductDetail._id && x.FileType == "articleimage"
                                                && x.IsDeleted == false).OrderBy(x => x.CreatedDate).ToList();
                                                if (fileTypeData != null && fileTypeData.Count > 0)
                                                {
                                                    artlceImage = fileTypeData[0].FilePath;
                                                }

                                                LabelwisescansModel tt = new LabelwisescansModel();
                                                tt.LabelId = articleProductDetail.LabelID;
                                                // The label is looked up even if it is deleted, and
                                                // a deleted or missing label shows "No Found".
                                                Label ll = _label.Find(x => x._id == articleProductDetail.LabelID).FirstOrDefault();
                                                if (ll != null && ll.IsDeleted == false)
                                                {
                                                    tt.LableName = ll.Name;
                                                }
                                                else
                                                {
                                                    tt.LableName = "No Found";
                                                }
                                                tt.TotalScanCount = item.TotalCount;
                                                tt.ProductName = articleProductDetail.ArticleName;
                                                tt.ProductID = articleProductDetail._id;
                                                tt.QrcodeType = qrCodeResourceDetail.TargetType;
                                                tt.ProductImagepath = artlceImage;
                                                // Because all rows share one LabelId, the list holds
                                                // at most one row. For example, codes A (5 scans)
                                                // and B (3 scans) first give a row of 5. B's row
                                                // then removes that row and takes the total 8, with
                                                // B's product name, id and image. With PageCount 1
                                                // the loop stops after A, leaving 5.
                                                if (model != null && model.Count > 0)
                                                {
                                                    LabelwisescansModel putalloflabel = model.Where(x => x.LabelId == articleProductDetail.LabelID).FirstOrDefault();
                                                    if (putalloflabel != null)
                                                    {
                                                        int totalcount = model.Where(x => x.LabelId == articleProductDetail.LabelID).Sum(x => x.TotalScanCount);
                                                        int mm = model.RemoveAll(x => x.LabelId == articleProductDetail.LabelID);
                                                        tt.TotalScanCount = totalcount + item.TotalCount;
                                                    }
                                                }
                                                model.Add(tt);
                                            }
                                        }
                                    }
                                }


                            }
                        }
                    }
                }
                if (model != null && model.Count > 0)
                {
                    // Orders the rows by total scans, highest first.
                    model = model.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception)
            {
                // A failure at any step discards rows already built rather than returning a
                // partial list.
                model = new List<LabelwisescansModel>();
            }
            return model;
        }
    }
}
