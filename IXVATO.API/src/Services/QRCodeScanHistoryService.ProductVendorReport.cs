/*
 * Builds a per-vendor scan report. It counts one company's QR code scans over a range of whole
 * days, ranks the codes by scan count, and turns each code owned by the given vendor into a row
 * with the vendor's name and logo, a product or variant name, the earliest image and a scan total.
 * The inputs choose which codes qualify. With ProductId and ProductVariantId, only that variant's
 * codes and the product's own codes count. With ProductId alone, any variant of that product and
 * the product itself count. With neither, any product or variant code of the vendor whose target
 * is found counts. Codes that land on the same ProductID are merged by summing their counts, and
 * the loop stops once PageCount rows are listed. A missing vendor or product, or any exception,
 * yields an empty list.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;


namespace IXVATO.API.Services
{
    /// <summary>
    /// Logic written related to QR code scan history
    /// </summary>
    public partial class QRCodeScanHistoryService
    { 
      
        /// <summary>
        /// Product with vendor wise report
        /// </summary>
        public List<VendorWiseScansModel> ProductVendorReportScansDetailsNew(string StartDate, string EndDate, string VendorID, int PageCount, string ProductId, string ProductVariantId, string userCompanyID)
        {
            // Holds the report rows and also acts as running state. The PageCount check reads its
            // size, and each merge step searches it for an earlier row with the same ProductID
            // before adding. It is returned unchanged on every path that does not throw, so a
            // missing vendor, product or matching scan gives an empty list, never null.
            List<VendorWiseScansModel> objDetailsList = new List<VendorWiseScansModel>();
            // All of the work sits inside this try, including date parsing and every database
            // query, so any exception ends the call with the empty list from the catch.
            try
            {
                // Convert.ToDateTime parses the string using the server's current culture, so
                // whether the day or the month comes first depends on that setting. A string it
                // cannot parse throws here, before any query runs, and the method returns an empty
                // list.
                DateTime dtstartDate = Convert.ToDateTime(StartDate);
                DateTime dtEndDate = Convert.ToDateTime(EndDate);
                // The scan filter uses strict bounds on whole-day values. With start day D and end
                // day E, the date of ScanDate must be after day D-1 and before day E+1. A null StartDate converts to DateTime.MinValue, and AddDays(-1)
                // on that value throws, which also ends in an empty list.
                DateTime dtPreviousDate = Convert.ToDateTime(StartDate).Date.AddDays(-1).Date;
                // Taking .Date drops the time part, so the window covers whole days. A scan at
                // 18:30 on end day E has date E, which is below E+1, so it counts. An EndDate on
                // the last day a DateTime can hold makes AddDays(1) throw, which also gives an
                // empty list.
                DateTime dtNextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date;
                // A null or empty VendorID skips every query and returns the empty list. Every row
                // the method builds carries this vendor's id.
                if (!string.IsNullOrEmpty(VendorID))
                {
                    // Only the id is matched, so a vendor marked deleted is still found, and the
                    // rows below give it a placeholder name. An unknown id makes FirstOrDefault
                    // return null, and the next check turns that into an empty result.
                    var vendor = _vendor.Find(x => x._id == VendorID).FirstOrDefault();
                    if (vendor != null && !string.IsNullOrEmpty(vendor._id))
                    {


                        // This query is deferred. It is only built here and is sent to the
                        // database when a mode below groups or counts it, so each mode can add its
                        // own filters first. It keeps scans that are not deleted, belong to the
                        // caller's company through ProductUserCompanyID, did not come from the
                        // mobile app and fall inside the day window. Vendor scoping happens later,
                        // through the QR resource lookup.
                        IQueryable<QRCodeScanHistory> objDetails = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > dtPreviousDate && m.ScanDate.Date < dtNextDate).OrderBy(m => m.ScanDate);
                        // The logo is read once per call and shared by every row, since all rows
                        // belong to this vendor. The file must carry the vendor's own
                        // UserCompanyID, the vendor's id as TargetID and the type "vendor", and
                        // must not be deleted. When several such files exist, no order is given,
                        // so which one FirstOrDefault returns is not fixed.
                        FileUpload objVendorImage = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == vendor.UserCompanyID && x.TargetID == vendor._id && x.FileType == "vendor" && x.IsDeleted == false).FirstOrDefault();
                        // This path is emptied for each ranked code and only assigned when an image
                        // is found, so an item with no image reports an empty string.
                        string stringProductImagepath = "";
                        // The inputs select one of three modes: ProductId with ProductVariantId,
                        // ProductId alone, or neither. When ProductId is empty, ProductVariantId
                        // is ignored.
                        if (!string.IsNullOrEmpty(ProductId))
                        {
                            // The product must exist, must not be deleted and must be flagged
                            // IsProduct. Otherwise both product modes end with an empty list. Its
                            // _id is used later to check that attribute maps belong to this
                            // product.
                            var objArticle = _articleProduct.Find(x => x.IsDeleted == false && x._id == ProductId && x.IsProduct == true).FirstOrDefault();
                            if (objArticle != null && !string.IsNullOrEmpty(objArticle._id))
                            {
                                // Variant mode. Only codes that target this one variant, or that
                                // target the product itself, can produce rows.
                                if (!string.IsNullOrEmpty(ProductVariantId))
                                {

                                    // Codes are taken busiest first until PageCount rows are
                                    // listed, so codes that fail the vendor and product checks
                                    // below use up no place. A PageCount of zero always gives an
                                    // empty list. Ties in TotalCount have no defined order.
                                    var groupedScans = objDetails.GroupBy(x => x.QrCodeID).Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).ToList();
                                    // The grouping runs on the database and ToList returns a list.
                                    // With no scans in the window the count is zero, the block is
                                    // skipped and the empty list is returned.
                                    if (groupedScans != null && groupedScans.Count > 0)
                                    {
                                        // Each code costs at least one resource query, plus map or
                                        // article and file queries when it matches. A long ranking
                                        // with few matching codes is therefore walked to its end.
                                        foreach (var item in groupedScans)
                                        {
                                            // The limit counts report rows, not codes, so a code
                                            // that merges into an existing row does not raise the
                                            // count. The check runs before the code is read. With
                                            // PageCount 2 and codes ranked A (variant, 9 scans), B
                                            // (product, 5) and C (variant, 2), the loop stops
                                            // after B, and C's 2 scans are never added to the
                                            // variant's row. A negative PageCount also returns an
                                            // empty list.
                                            if (objDetailsList.Count >= PageCount) break;
                                            stringProductImagepath = "";
                                            // Both resource types are accepted here, so the
                                            // product's own codes count beside the variant's.
                                            var objQRCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false && m.VendorId == vendor._id && (m.TargetType.ToLower() == "productqrcodeattributes" || m.TargetType.ToLower() == "productqrcode")).FirstOrDefault();
                                            // A null result means the code is deleted, belongs to
                                            // another vendor, or has neither product type. Such a
                                            // code is skipped and takes no row.
                                            if (objQRCodeResourceDetail != null && !string.IsNullOrEmpty(objQRCodeResourceDetail._id))
                                            {
                                                if (objQRCodeResourceDetail.TargetType == "productqrcodeattributes")
                                                {
                                                    // Every attribute code that passes this check has
                                                    // TargetID equal to ProductVariantId. All of them
                                                    // therefore merge into one row keyed on that
                                                    // variant.
                                                    if (objQRCodeResourceDetail.TargetID == ProductVariantId)
                                                    {
                                                        // The ArticleID condition ties the variant to
                                                        // ProductId. If ProductVariantId belongs to a
                                                        // different product, no map matches and the code
                                                        // adds nothing.
                                                        var objattributeProductDetail = _attributeValueMap.AsQueryable().Where(x => x._id == objQRCodeResourceDetail.TargetID && x.ArticleID == objArticle._id).FirstOrDefault();
                                                        if (objattributeProductDetail != null && !string.IsNullOrEmpty(objattributeProductDetail._id))
                                                        {

                                                            // Only files under the map's own UserCompanyID are
                                                            // considered, with a type that matches in any case
                                                            // and that are not deleted. They are sorted by
                                                            // CreatedDate ascending, so the first entry is the
                                                            // earliest upload.
                                                            var objQRImages = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objattributeProductDetail.UserCompanyID && x.TargetID == objattributeProductDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(m => m.CreatedDate).ToList();
                                                            if (objQRImages != null && objQRImages.Count > 0)
                                                            {
                                                                stringProductImagepath = objQRImages[0].FilePath;
                                                            }
                                                            // A new row is built for every matching code. If a
                                                            // row for the same ProductID already exists, the
                                                            // merge step below replaces it with this one.
                                                            VendorWiseScansModel VendorWiseDetails = new VendorWiseScansModel();

                                                            VendorWiseDetails.VendorId = vendor._id;
                                                            // The vendor lookup does not skip deleted vendors,
                                                            // so this placeholder name marks their rows.
                                                            if (vendor.IsDeleted)
                                                            {
                                                                VendorWiseDetails.VendorName = "No Found";

                                                            }
                                                            else
                                                            {
                                                                VendorWiseDetails.VendorName = vendor.Name;
                                                            }
                                                            // VendorLogo becomes an empty string, never null,
                                                            // when no logo file was found or its path is empty.
                                                            if (objVendorImage != null)
                                                            {
                                                                if (!string.IsNullOrEmpty(objVendorImage.FilePath))
                                                                {
                                                                    VendorWiseDetails.VendorLogo = objVendorImage.FilePath;
                                                                }
                                                                else
                                                                {
                                                                    VendorWiseDetails.VendorLogo = "";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                VendorWiseDetails.VendorLogo = "";
                                                            }
                                                            // The count starts as this code's own scans. The
                                                            // merge step raises it when earlier codes already
                                                            // produced a row for the same ProductID.
                                                            VendorWiseDetails.TotalScanCount = item.TotalCount;
                                                            // The name is built only when the filled attribute
                                                            // values form an unbroken run starting at
                                                            // AttributeValue1. For example, "Red", "L" and
                                                            // "Cotton" with 4 and 5 empty give "Red/L / Cotton":
                                                            // the join between values 2 and 3 has spaces, the
                                                            // others do not. With a gap, such as value 1 empty
                                                            // and value 2 set, the last branch joins the set
                                                            // values.
                                                            if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                                && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3 + "/" + objattributeProductDetail.AttributeValue4 + "/" + objattributeProductDetail.AttributeValue5;
                                                                // ProductID is the attribute map's _id, which in
                                                                // this mode equals ProductVariantId. The merge step
                                                                // keys on this value.
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                                && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3 + "/" + objattributeProductDetail.AttributeValue4;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3)
                                                                && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                                && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                                && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else
                                                            {
                                                                // With a gap among the values, the set ones are joined in order.
                                                                VendorWiseDetails.ProductName = string.Join("/", new[] { objattributeProductDetail.AttributeValue1, objattributeProductDetail.AttributeValue2, objattributeProductDetail.AttributeValue3, objattributeProductDetail.AttributeValue4, objattributeProductDetail.AttributeValue5 }.Where(v => !string.IsNullOrEmpty(v)));
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }

                                                            // QrcodeType copies the resource's TargetType
                                                            // exactly as it is stored.
                                                            VendorWiseDetails.QrcodeType = objQRCodeResourceDetail.TargetType;
                                                            VendorWiseDetails.ProductImagepath = stringProductImagepath;
                                                            // Scans are summed per ProductID across codes.
                                                            // Suppose code A has 7 scans and code B, for the
                                                            // same variant, has 3. After A the list holds one
                                                            // row with 7. B then removes that row and adds a new
                                                            // one with 10. The new row's name, image and QR type
                                                            // come from the later code.
                                                            if (objDetailsList != null && objDetailsList.Count > 0)
                                                            {
                                                                var FounDetails = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).FirstOrDefault();
                                                                if (FounDetails != null)
                                                                {
                                                                    // Each add first removes any earlier row with the
                                                                    // same ProductID, so at most one such row exists.
                                                                    // This sum therefore equals that row's count, and it
                                                                    // would still be correct if several rows matched.
                                                                    int addscancount = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).Sum(x => x.TotalScanCount);
                                                                    // RemoveAll drops the old row so the list never
                                                                    // holds two rows for one ProductID. The count it
                                                                    // returns is not read.
                                                                    int removemacingproductlist = objDetailsList.RemoveAll(r => r.ProductID == VendorWiseDetails.ProductID);
                                                                    VendorWiseDetails.TotalScanCount = addscancount + item.TotalCount;
                                                                }
                                                            }

                                                            // In this mode every variant row uses
                                                            // ProductVariantId as its ProductID and every
                                                            // product row uses ProductId. The list therefore
                                                            // holds at most two rows, so a PageCount above two
                                                            // never ends the loop early.
                                                            objDetailsList.Add(VendorWiseDetails);
                                                        }


                                                    }
                                                }
                                                else if (objQRCodeResourceDetail.TargetType == "productqrcode")
                                                {
                                                    // The checks are kept the same as in the other modes.
                                                    if (!string.IsNullOrEmpty(objQRCodeResourceDetail.TargetID))
                                                    {
                                                        // A product code counts only when it points at
                                                        // ProductId itself. Codes for the vendor's other
                                                        // products are skipped.
                                                        if (objQRCodeResourceDetail.TargetID == ProductId)
                                                        {
                                                            // TargetID equals ProductId here, so this finds the
                                                            // same product record that was already checked as
                                                            // not deleted and flagged IsProduct.
                                                            var objArticleProductDetail = _articleProduct.AsQueryable().Where(m => m._id == objQRCodeResourceDetail.TargetID).FirstOrDefault();
                                                            if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                            {
                                                                // Article images are matched on the exact type
                                                                // "articleimage" and limited to the article's
                                                                // UserCompanyID. They are sorted earliest first, so
                                                                // the first entry is the oldest upload.
                                                                var objQRImages = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID && x.TargetID == objArticleProductDetail._id && x.FileType == "articleimage" && x.IsDeleted == false).OrderBy(m => m.CreatedDate).ToList();
                                                                if (objQRImages != null && objQRImages.Count > 0)
                                                                {
                                                                    stringProductImagepath = objQRImages[0].FilePath;
                                                                }
                                                                // Every product code in this mode carries ProductId
                                                                // as its ProductID, so all of them merge into one
                                                                // row.
                                                                VendorWiseScansModel VendorWiseDetails = new VendorWiseScansModel();

                                                                VendorWiseDetails.VendorId = vendor._id;
                                                                VendorWiseDetails.VendorName = vendor.Name;
                                                                if (objVendorImage != null)
                                                                {
                                                                    if (!string.IsNullOrEmpty(objVendorImage.FilePath))
                                                                    {
                                                                        VendorWiseDetails.VendorLogo = objVendorImage.FilePath;
                                                                    }
                                                                    else
                                                                    {
                                                                        VendorWiseDetails.VendorLogo = "";
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    VendorWiseDetails.VendorLogo = "";
                                                                }
                                                                // The row starts with this code's scan count and
                                                                // takes the article's name as its product name.
                                                                VendorWiseDetails.TotalScanCount = item.TotalCount;
                                                                VendorWiseDetails.ProductName = objArticleProductDetail.ArticleName;
                                                                VendorWiseDetails.ProductID = objArticleProductDetail._id;

                                                                VendorWiseDetails.QrcodeType = objQRCodeResourceDetail.TargetType;
                                                                VendorWiseDetails.ProductImagepath = stringProductImagepath;

                                                                // This works like the variant merge. An earlier row
                                                                // for ProductId is removed, and its count is added
                                                                // to this code's count.
                                                                if (objDetailsList != null && objDetailsList.Count > 0)
                                                                {
                                                                    var FounDetails = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).FirstOrDefault();
                                                                    if (FounDetails != null)
                                                                    {
                                                                        int addscancount = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).Sum(x => x.TotalScanCount);
                                                                        int removemacingproductlist = objDetailsList.RemoveAll(r => r.ProductID == VendorWiseDetails.ProductID);
                                                                        VendorWiseDetails.TotalScanCount = addscancount + item.TotalCount;
                                                                    }
                                                                }
                                                                // The new or merged product row is added at the end
                                                                // of the list, after the variant row if one exists.
                                                                objDetailsList.Add(VendorWiseDetails);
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

                                    // Product mode. Scans are first filtered on the scan's own
                                    // TargetType, compared in lower case, so only product and
                                    // variant scans are grouped. The filter is deferred and adds
                                    // to the query built above.
                                    var scanData = objDetails.Where(x => x.TargetType.ToLower() == "productqrcode" || x.TargetType.ToLower() == "productqrcodeattributes");
                                    // Count() sends its own count query to the database, and the
                                    // grouping below sends the query again. With no matching scans
                                    // the method returns the empty list.
                                    if (scanData != null && scanData.Count() > 0)
                                    {
                                        // Codes are taken busiest first until PageCount rows
                                        // are listed, so other vendors' codes use up no place.
                                        var groupedScans = scanData.GroupBy(x => x.QrCodeID).Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).ToList();
                                        if (groupedScans != null && groupedScans.Count > 0)
                                        {
                                            foreach (var item in groupedScans)
                                            {
                                                if (objDetailsList.Count >= PageCount) break;
                                                stringProductImagepath = "";
                                                // The resource must belong to this vendor and have
                                                // one of the two product types, compared in lower
                                                // case. Otherwise the code adds no row.
                                                var objQRCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false && m.VendorId == vendor._id && (m.TargetType.ToLower() == "productqrcodeattributes" || m.TargetType.ToLower() == "productqrcode")).FirstOrDefault();
                                                if (objQRCodeResourceDetail != null && !string.IsNullOrEmpty(objQRCodeResourceDetail._id))
                                                {
                                                    // The type is lowered before the comparison, so a
                                                    // resource type stored in any case reaches this
                                                    // block.
                                                    if (objQRCodeResourceDetail.TargetType.ToLower() == "productqrcodeattributes")
                                                    {
                                                        // Any variant map of the product qualifies here, so
                                                        // each variant gets its own row keyed on its map
                                                        // _id. A code whose map belongs to another product
                                                        // adds nothing.
                                                        var objattributeProductDetail = _attributeValueMap.AsQueryable().Where(x => x._id == objQRCodeResourceDetail.TargetID && x.ArticleID == objArticle._id).FirstOrDefault();
                                                        if (objattributeProductDetail != null && !string.IsNullOrEmpty(objattributeProductDetail._id))
                                                        {
                                                            // Picks the earliest non-deleted image of the map
                                                            // under the map's own UserCompanyID, the same way as
                                                            // the variant mode.
                                                            var objQRImages = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objattributeProductDetail.UserCompanyID && x.TargetID == objattributeProductDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(m => m.CreatedDate).ToList();
                                                            if (objQRImages != null && objQRImages.Count > 0)
                                                            {
                                                                stringProductImagepath = objQRImages[0].FilePath;
                                                            }
                                                            VendorWiseScansModel VendorWiseDetails = new VendorWiseScansModel();

                                                            VendorWiseDetails.VendorId = vendor._id;
                                                            // Deleted vendors get the placeholder name here as
                                                            // well, because the vendor lookup did not filter
                                                            // them out.
                                                            if (vendor.IsDeleted)
                                                            {
                                                                VendorWiseDetails.VendorName = "No Found";

                                                            }
                                                            else
                                                            {
                                                                VendorWiseDetails.VendorName = vendor.Name;
                                                            }
                                                            if (objVendorImage != null)
                                                            {
                                                                if (!string.IsNullOrEmpty(objVendorImage.FilePath))
                                                                {
                                                                    VendorWiseDetails.VendorLogo = objVendorImage.FilePath;
                                                                }
                                                                else
                                                                {
                                                                    VendorWiseDetails.VendorLogo = "";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                VendorWiseDetails.VendorLogo = "";
                                                            }
                                                            // The count starts as this code's scans. The merge
                                                            // step adds the scans of earlier codes for the same
                                                            // variant.
                                                            VendorWiseDetails.TotalScanCount = item.TotalCount;
                                                            // Naming follows the same ladder as the variant
                                                            // mode. Two values "Red" and "L" give "Red/L", and a
                                                            // single value is used as it is. When all five
                                                            // values are empty, the last branch runs and the
                                                            // joined name is an empty string.
                                                            if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                                && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3 + "/" + objattributeProductDetail.AttributeValue4 + "/" + objattributeProductDetail.AttributeValue5;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                                && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3 + "/" + objattributeProductDetail.AttributeValue4;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3)
                                                                && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                                && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                                && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                            {
                                                                VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1;
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            else
                                                            {
                                                                // With a gap among the values, the set ones are joined in order.
                                                                VendorWiseDetails.ProductName = string.Join("/", new[] { objattributeProductDetail.AttributeValue1, objattributeProductDetail.AttributeValue2, objattributeProductDetail.AttributeValue3, objattributeProductDetail.AttributeValue4, objattributeProductDetail.AttributeValue5 }.Where(v => !string.IsNullOrEmpty(v)));
                                                                VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                            }
                                                            // QrcodeType keeps the resource's TargetType in the
                                                            // case it was stored, even though the comparison
                                                            // above ignored case.
                                                            VendorWiseDetails.QrcodeType = objQRCodeResourceDetail.TargetType;
                                                            VendorWiseDetails.ProductImagepath = stringProductImagepath;
                                                            // The merge is keyed on the variant's map _id. Codes
                                                            // for the same variant combine, while different
                                                            // variants stay in separate rows.
                                                            if (objDetailsList != null && objDetailsList.Count > 0)
                                                            {
                                                                var FounDetails = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).FirstOrDefault();
                                                                if (FounDetails != null)
                                                                {
                                                                    int addscancount = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).Sum(x => x.TotalScanCount);
                                                                    int removemacingproductlist = objDetailsList.RemoveAll(r => r.ProductID == VendorWiseDetails.ProductID);
                                                                    VendorWiseDetails.TotalScanCount = addscancount + item.TotalCount;
                                                                }
                                                            }

                                                            // Adding at the end moves a merged row to the back
                                                            // of the list, so rows are ordered by their last
                                                            // contributing code, not by their total. Codes
                                                            // ranked A (variant X, 9 scans), B (variant Y, 5)
                                                            // and C (variant X, 2) give the list X 9, then X 9
                                                            // and Y 5, then Y 5 and X 11.
                                                            objDetailsList.Add(VendorWiseDetails);
                                                        }


                                                    }
                                                    else if (objQRCodeResourceDetail.TargetType.ToLower() == "productqrcode")
                                                    {
                                                        // Only product codes that target ProductId itself
                                                        // make the product row. Codes for the vendor's other
                                                        // products are skipped.
                                                        if (!string.IsNullOrEmpty(objQRCodeResourceDetail.TargetID) && objQRCodeResourceDetail.TargetID == ProductId)
                                                        {
                                                            // The lookup matches on id alone. TargetID equals
                                                            // ProductId here, so this is the product that was
                                                            // checked when the mode began.
                                                            var objArticleProductDetail = _articleProduct.AsQueryable().Where(m => m._id == objQRCodeResourceDetail.TargetID).FirstOrDefault();
                                                            if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                            {
                                                                // Picks the article's earliest non-deleted image
                                                                // with the exact type "articleimage" under the
                                                                // article's own UserCompanyID.
                                                                var objQRImages = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID && x.TargetID == objArticleProductDetail._id && x.FileType == "articleimage" && x.IsDeleted == false).OrderBy(m => m.CreatedDate).ToList();
                                                                if (objQRImages != null && objQRImages.Count > 0)
                                                                {
                                                                    stringProductImagepath = objQRImages[0].FilePath;
                                                                }
                                                                // Every product code carries ProductId as its
                                                                // ProductID, so the product takes at most one row,
                                                                // beside one row per variant.
                                                                VendorWiseScansModel VendorWiseDetails = new VendorWiseScansModel();

                                                                VendorWiseDetails.VendorId = vendor._id;
                                                                if (vendor.IsDeleted)
                                                                {
                                                                    VendorWiseDetails.VendorName = "No Found";

                                                                }
                                                                else
                                                                {
                                                                    VendorWiseDetails.VendorName = vendor.Name;
                                                                }
                                                                if (objVendorImage != null)
                                                                {
                                                                    if (!string.IsNullOrEmpty(objVendorImage.FilePath))
                                                                    {
                                                                        VendorWiseDetails.VendorLogo = objVendorImage.FilePath;
                                                                    }
                                                                    else
                                                                    {
                                                                        VendorWiseDetails.VendorLogo = "";
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    VendorWiseDetails.VendorLogo = "";
                                                                }
                                                                // The row is named by the article's ArticleName and
                                                                // starts with this code's scan count before any
                                                                // merge.
                                                                VendorWiseDetails.TotalScanCount = item.TotalCount;
                                                                VendorWiseDetails.ProductName = objArticleProductDetail.ArticleName;
                                                                VendorWiseDetails.ProductID = objArticleProductDetail._id;

                                                                VendorWiseDetails.QrcodeType = objQRCodeResourceDetail.TargetType;
                                                                VendorWiseDetails.ProductImagepath = stringProductImagepath;

                                                                // An earlier product row is removed and its count is
                                                                // added to this code's count, leaving one row for
                                                                // ProductId.
                                                                if (objDetailsList != null && objDetailsList.Count > 0)
                                                                {
                                                                    var FounDetails = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).FirstOrDefault();
                                                                    if (FounDetails != null)
                                                                    {
                                                                        int addscancount = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).Sum(x => x.TotalScanCount);
                                                                        int removemacingproductlist = objDetailsList.RemoveAll(r => r.ProductID == VendorWiseDetails.ProductID);
                                                                        VendorWiseDetails.TotalScanCount = addscancount + item.TotalCount;
                                                                    }
                                                                }
                                                                // Like the variant rows, the product row moves to
                                                                // the end of the list whenever another of its codes
                                                                // is merged.
                                                                objDetailsList.Add(VendorWiseDetails);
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
                        else
                        {
                            // With no ProductId, the scans are grouped without first filtering on
                            // the scan's TargetType. Codes are taken busiest first until PageCount
                            // rows are listed, so codes the resource lookup drops use up no place.
                            var groupedScans = objDetails.GroupBy(x => x.QrCodeID).Select(g => new { QrCodeID = g.Key, TotalCount = g.Count() }).OrderByDescending(m => m.TotalCount).ToList();
                            // With no scans in the window the grouping is empty, the loop never
                            // runs and the empty list is returned.
                            if (groupedScans != null && groupedScans.Count > 0)
                            {
                                foreach (var item in groupedScans)
                                {
                                    // Rows here are one per distinct variant map or article. Codes
                                    // that merge or are skipped do not fill the page, and once it
                                    // is full any later codes are not read.
                                    if (objDetailsList.Count >= PageCount) break;
                                    stringProductImagepath = "";
                                    // The lookup limits results to this vendor. A top-ranked code
                                    // that belongs to another vendor adds no row.
                                    var objQRCodeResourceDetail = _qrCodeResource.AsQueryable().Where(m => m._id == item.QrCodeID && m.IsDeleted == false && m.VendorId == vendor._id && (m.TargetType.ToLower() == "productqrcodeattributes" || m.TargetType.ToLower() == "productqrcode")).FirstOrDefault();
                                    if (objQRCodeResourceDetail != null && !string.IsNullOrEmpty(objQRCodeResourceDetail._id))
                                    {
                                        // The comparison is exact-case. In this mode each code
                                        // becomes a row for its variant map or its article.
                                        if (objQRCodeResourceDetail.TargetType == "productqrcodeattributes")
                                        {
                                            // There is no ArticleID condition here, so a variant
                                            // map of any product qualifies, as long as the code
                                            // itself belongs to this vendor.
                                            var objattributeProductDetail = _attributeValueMap.AsQueryable().Where(x => x._id == objQRCodeResourceDetail.TargetID).FirstOrDefault();
                                            if (objattributeProductDetail != null && !string.IsNullOrEmpty(objattributeProductDetail._id))
                                            {
                                                // The first entry of the list is the map's earliest
                                                // non-deleted image of the attribute type, compared
                                                // in any case.
                                                var objQRImages = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objattributeProductDetail.UserCompanyID && x.TargetID == objattributeProductDetail._id && x.FileType.ToLower() == "attributevaluemappimage" && x.IsDeleted == false).OrderBy(m => m.CreatedDate).ToList();
                                                if (objQRImages != null && objQRImages.Count > 0)
                                                {
                                                    stringProductImagepath = objQRImages[0].FilePath;
                                                }
                                                VendorWiseScansModel VendorWiseDetails = new VendorWiseScansModel();

                                                VendorWiseDetails.VendorId = vendor._id;
                                                // Rows for a deleted vendor get the placeholder name
                                                // instead of the stored Name.
                                                if (vendor.IsDeleted)
                                                {
                                                    VendorWiseDetails.VendorName = "No Found";

                                                }
                                                else
                                                {
                                                    VendorWiseDetails.VendorName = vendor.Name;
                                                }
                                                if (objVendorImage != null)
                                                {
                                                    if (!string.IsNullOrEmpty(objVendorImage.FilePath))
                                                    {
                                                        VendorWiseDetails.VendorLogo = objVendorImage.FilePath;
                                                    }
                                                    else
                                                    {
                                                        VendorWiseDetails.VendorLogo = "";
                                                    }
                                                }
                                                else
                                                {
                                                    VendorWiseDetails.VendorLogo = "";
                                                }
                                                // The count starts as this code's scans, and the
                                                // merge step adds the counts of earlier codes that
                                                // share the same map.
                                                VendorWiseDetails.TotalScanCount = item.TotalCount;
                                                // Four values "A", "B", "C" and "D" give "A/B /
                                                // C/D". If only values 2 and 3 are set, "L" and
                                                // "Cotton", the last branch runs and gives
                                                // "L/Cotton" with no spaces.
                                                if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                    && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3 + "/" + objattributeProductDetail.AttributeValue4 + "/" + objattributeProductDetail.AttributeValue5;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3 + "/" + objattributeProductDetail.AttributeValue4;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2 + " / " + objattributeProductDetail.AttributeValue3;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/" + objattributeProductDetail.AttributeValue2;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else
                                                {
                                                    // With a gap among the values, the set ones are joined in order.
                                                    VendorWiseDetails.ProductName = string.Join("/", new[] { objattributeProductDetail.AttributeValue1, objattributeProductDetail.AttributeValue2, objattributeProductDetail.AttributeValue3, objattributeProductDetail.AttributeValue4, objattributeProductDetail.AttributeValue5 }.Where(v => !string.IsNullOrEmpty(v)));
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                // QrcodeType tells the caller whether the row came
                                                // from a variant code or a product code.
                                                VendorWiseDetails.QrcodeType = objQRCodeResourceDetail.TargetType;
                                                VendorWiseDetails.ProductImagepath = stringProductImagepath;
                                                // Codes for the same variant map merge into one row.
                                                // Maps of different products never share a
                                                // ProductID, so they stay in separate rows.
                                                if (objDetailsList != null && objDetailsList.Count > 0)
                                                {
                                                    var FounDetails = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).FirstOrDefault();
                                                    if (FounDetails != null)
                                                    {
                                                        int addscancount = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).Sum(x => x.TotalScanCount);
                                                        int removemacingproductlist = objDetailsList.RemoveAll(r => r.ProductID == VendorWiseDetails.ProductID);
                                                        VendorWiseDetails.TotalScanCount = addscancount + item.TotalCount;
                                                    }
                                                }

                                                // The row is added at the end of the list, after any
                                                // row it replaced was removed.
                                                objDetailsList.Add(VendorWiseDetails);
                                            }


                                        }
                                        else if (objQRCodeResourceDetail.TargetType == "productqrcode")
                                        {
                                            // A product code with no TargetID has no article to
                                            // look up and is skipped.
                                            if (!string.IsNullOrEmpty(objQRCodeResourceDetail.TargetID))
                                            {
                                                // The lookup matches on id alone, and in this mode
                                                // no earlier check looked at the article. Its
                                                // IsDeleted and IsProduct values therefore do not
                                                // decide whether a row is made.
                                                var objArticleProductDetail = _articleProduct.AsQueryable().Where(m => m._id == objQRCodeResourceDetail.TargetID).FirstOrDefault();
                                                if (objArticleProductDetail != null && !string.IsNullOrEmpty(objArticleProductDetail._id))
                                                {
                                                    // The first entry, if any, is the article's earliest
                                                    // non-deleted "articleimage" file under its own
                                                    // UserCompanyID.
                                                    var objQRImages = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == objArticleProductDetail.UserCompanyID && x.TargetID == objArticleProductDetail._id && x.FileType == "articleimage" && x.IsDeleted == false).OrderBy(m => m.CreatedDate).ToList();
                                                    if (objQRImages != null && objQRImages.Count > 0)
                                                    {
                                                        stringProductImagepath = objQRImages[0].FilePath;
                                                    }
                                                    // A new row is built for this article code, and it
                                                    // may replace an earlier row for the same article.
                                                    VendorWiseScansModel VendorWiseDetails = new VendorWiseScansModel();
                                                    VendorWiseDetails.VendorId = vendor._id;
                                                    if (vendor.IsDeleted)
                                                    {
                                                        VendorWiseDetails.VendorName = "No Found";

                                                    }
                                                    else
                                                    {
                                                        VendorWiseDetails.VendorName = vendor.Name;
                                                    }
                                                    if (objVendorImage != null)
                                                    {
                                                        if (!string.IsNullOrEmpty(objVendorImage.FilePath))
                                                        {
                                                            VendorWiseDetails.VendorLogo = objVendorImage.FilePath;
                                                        }
                                                        else
                                                        {
                                                            VendorWiseDetails.VendorLogo = "";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        VendorWiseDetails.VendorLogo = "";
                                                    }
                                                    // The article's name and _id fill the row. Codes of
                                                    // the same article merge, while different articles
                                                    // keep separate rows.
                                                    VendorWiseDetails.TotalScanCount = item.TotalCount;
                                                    VendorWiseDetails.ProductName = objArticleProductDetail.ArticleName;
                                                    VendorWiseDetails.ProductID = objArticleProductDetail._id;

                                                    VendorWiseDetails.QrcodeType = objQRCodeResourceDetail.TargetType;
                                                    VendorWiseDetails.ProductImagepath = stringProductImagepath;

                                                    // The merge is keyed on the article _id. An earlier
                                                    // row for this article is removed and its count is
                                                    // added.
                                                    if (objDetailsList != null && objDetailsList.Count > 0)
                                                    {
                                                        var FounDetails = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).FirstOrDefault();
                                                        if (FounDetails != null)
                                                        {
                                                            int addscancount = objDetailsList.Where(x => x.ProductID == VendorWiseDetails.ProductID).Sum(x => x.TotalScanCount);
                                                            int removemacingproductlist = objDetailsList.RemoveAll(r => r.ProductID == VendorWiseDetails.ProductID);
                                                            VendorWiseDetails.TotalScanCount = addscancount + item.TotalCount;
                                                        }
                                                    }
                                                    // The row is appended at the end of the list, so its
                                                    // position reflects the last code that touched it.
                                                    objDetailsList.Add(VendorWiseDetails);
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
            catch (Exception ex)
            {
                // Any exception from parsing or a query is dropped and an empty list is returned,
                // and rows built before the failure are discarded too. An empty result can
                // therefore mean no matches or a failure.
                objDetailsList = new List<VendorWiseScansModel>();
            }


            // The list holds one row per ProductID, at most PageCount rows when PageCount is
            // positive, in the order each row was last added.
            return objDetailsList;
        }

      
    }
}
