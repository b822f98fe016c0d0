/*
 * Builds a per-product ranking of scans of one vendor's QR codes within a date range.
 * VendorWiseScansDetailsNew loads the vendor and its logo once, then counts non-mobile,
 * non-deleted scans of the company's products per QR code inside the window. It walks those codes
 * from most to fewest scans. Each code is resolved through its QR code resource to an attribute
 * value map or an article product, which supplies the product name, ID and first image. Entries
 * for the same product are merged by adding their counts, and the list is finally sorted by total
 * scans.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
    public partial class QRCodeScanHistoryService
    {
        /// <summary>
        /// Returns at most PageCount products, each with vendor name and logo, product name, image
        /// path, code type and scan total. Scans are filtered by company, not by vendor; the vendor
        /// only comes in when each code's resource is checked against VendorID. An empty VendorID,
        /// an unknown vendor, no scans in the window or a PageCount of zero or less all give an
        /// empty list.
        /// </summary>
        public List<VendorWiseScansModel> VendorWiseScansDetailsNew(string? StartDate, string? EndDate, string VendorID, string userCompanyID, int PageCount, string userid)
        {
            // The IDs are bundled so the query lambdas below read them through one captured
            // object; queryparams2 then nests this bundle together with the two date bounds.
            var queryparams = new
            {
                VendorID = VendorID,
                userid = userid,
                userCompanyID = userCompanyID
            };
            // Stays empty unless a vendor, scans in the window and matching resources are all
            // found; the catch replaces it with a new empty list on failure.
            List<VendorWiseScansModel> _Response = new List<VendorWiseScansModel>();
            // Every lookup and query below runs inside this block, so a date string
            // Convert.ToDateTime cannot parse or a database error ends in the catch and returns an
            // empty list rather than throwing.
            try
            {
                // The window is widened by one day on each side and the scan's date is compared
                // with strict < and >, so every scan from midnight of StartDate up to the end of
                // EndDate is kept. For StartDate 10th and EndDate 12th, PreDate is the 9th and
                // NextDate the 13th, so scans on the 10th, 11th and 12th count. Without a
                // StartDate the range has no lower bound.
                var queryparams2 = new
                {
                    queryparams = queryparams,
                    PreDate = StartDate == null ? DateTime.MinValue : Convert.ToDateTime(StartDate).Date.AddDays(-1).Date,
                    NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1).Date,
                };
                // Without a VendorID nothing is queried, and the method goes straight to the final
                // sort with an empty list.
                if (!string.IsNullOrEmpty(queryparams2.queryparams.VendorID))
                {
                    // The lookup is by ID only, so a vendor marked deleted is still found; its
                    // name is masked further down instead of the vendor being skipped.
                    var vendorDetail = _vendor.Find(x => x._id == queryparams2.queryparams.VendorID).FirstOrDefault();
                    if (vendorDetail != null && !string.IsNullOrEmpty(vendorDetail._id))
                    {
                        // The logo is fetched once here and copied onto every entry.
                        // FirstOrDefault with no ordering takes whichever matching non-deleted
                        // vendor file the query returns first, and a missing logo becomes an empty
                        // string later.
                        var vendorLogoDetail = _fileUpload.AsQueryable().Where(x => x.UserCompanyID == vendorDetail.UserCompanyID && x.TargetID == vendorDetail._id && x.FileType == "vendor" && x.IsDeleted == false).FirstOrDefault();
                        IQueryable<QRCodeScanHistory> PagingData;
                        // When userid is given, it replaces userCompanyID as the value matched
                        // against ProductUserCompanyID. The two filters are otherwise the same:
                        // both leave out deleted scans and scans with IsMobileAPP set.
                        if (!string.IsNullOrEmpty(queryparams2.queryparams.userid))
                        {

                            // ScanDate.Date is compared with the widened bounds, so time of day
                            // plays no part: a scan at 23:59 on EndDate has EndDate as its date,
                            // which is below NextDate, so it is kept.
                            PagingData = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == queryparams2.queryparams.userid && m.IsMobileAPP == false && m.ScanDate.Date > queryparams2.PreDate && m.ScanDate.Date < queryparams2.NextDate);
                        }
                        else
                        {
                            PagingData = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == queryparams2.queryparams.userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > queryparams2.PreDate && m.ScanDate.Date < queryparams2.NextDate);
                        }
                        PagingData = PagingData.AsQueryable().OrderBy(m => m.ScanDate);

                        // Count() sends its own query before the grouping runs, so an empty window
                        // stops here without running the grouping query.
                        if (PagingData != null && PagingData.Count() > 0)
                        {
                            // Grouping by QrCodeID yields one row per code with its number of
                            // scans in the window; nothing else from the scans is carried forward.
                            var groups = PagingData
                           .GroupBy(x => x.QrCodeID)
                           .Select(g => new
                           {
                               QrCodeID = g.Key,
                               TotalCount = g.Count()
                           });
                            // Codes are taken busiest first until PageCount products are
                            // listed, so codes that turn out not to belong to this vendor or to
                            // resolve to no product use up no slot.
                            var groups2 = groups.OrderByDescending(m => m.TotalCount).ToList();
                            if (groups2 != null && groups2.Count() > 0)
                            {
                                // Each code costs one resource query, and a match adds one product
                                // lookup and one image query, so the number of queries grows with
                                // the number of codes walked before PageCount entries exist.
                                foreach (var item in groups2)
                                {
                                    // A merge replaces an existing entry rather than adding one,
                                    // so it does not raise the count. With PageCount 3, the loop
                                    // may walk many more than three codes when several map to the
                                    // same product or fail to resolve.
                                    if (_Response.Count >= PageCount) break;
                                    // The resource must be non-deleted, belong to this vendor and
                                    // point at either an attribute mapping or an article product;
                                    // codes of other vendors or other target types are passed over
                                    // without using a slot.
                                    var qrCodeResourceDetail = _qrCodeResource.AsQueryable().FirstOrDefault(m => m.IsDeleted == false && m._id == item.QrCodeID && m.VendorId == vendorDetail._id && (m.TargetType.ToLower() == "productqrcodeattributes" || m.TargetType.ToLower() == "productqrcode"));
                                    if (qrCodeResourceDetail != null && !string.IsNullOrEmpty(qrCodeResourceDetail._id))
                                    {
                                        // This branch names the product from its attribute values
                                        // and takes its image from files of type
                                        // attributevaluemappimage, matched case-insensitively.
                                        if (qrCodeResourceDetail.TargetType == "productqrcodeattributes")
                                        {
                                            // The resource's TargetID is the ID of the attribute
                                            // value map; if no map is found, this code adds
                                            // nothing to the list.
                                            var objattributeProductDetail = _attributeValueMap.AsQueryable().FirstOrDefault(x => x._id == qrCodeResourceDetail.TargetID);
                                            if (objattributeProductDetail != null && !string.IsNullOrEmpty(objattributeProductDetail._id))
                                            {
                                                // Images are ordered by CreatedDate and only the
                                                // first one's path is used, so the earliest upload
                                                // becomes the product image; with no image, ProImage
                                                // stays an empty string.
                                                string ProImage = "";
                                                var ArticleAttrImage = _fileUpload.AsQueryable().Where(x => x.IsDeleted == false && x.UserCompanyID == objattributeProductDetail.UserCompanyID && x.TargetID == objattributeProductDetail._id && x.FileType.ToLower() == "attributevaluemappimage").AsQueryable().OrderBy(x => x.CreatedDate).ToList();

                                                if (ArticleAttrImage != null && ArticleAttrImage.Count > 0)
                                                {
                                                    ProImage = ArticleAttrImage[0].FilePath;
                                                }
                                                VendorWiseScansModel VendorWiseDetails = new VendorWiseScansModel();
                                                VendorWiseDetails.VendorId = vendorDetail._id;
                                                // A deleted vendor still gets entries, but with a
                                                // fixed placeholder text in place of its name.
                                                if (vendorDetail.IsDeleted == true)
                                                {
                                                    VendorWiseDetails.VendorName = "No Found";
                                                }
                                                else
                                                {
                                                    VendorWiseDetails.VendorName = vendorDetail.Name;
                                                }

                                                if (vendorLogoDetail != null && !string.IsNullOrEmpty(vendorLogoDetail.FilePath))
                                                {
                                                    VendorWiseDetails.VendorLogo = vendorLogoDetail.FilePath;
                                                }
                                                else
                                                {
                                                    VendorWiseDetails.VendorLogo = "";
                                                }
                                                // This is the count for this one code; it is raised
                                                // further down if the product already has an entry.
                                                VendorWiseDetails.TotalScanCount = item.TotalCount;
                                                // The name joins the attribute values in order and
                                                // stops at the first empty one when all values after
                                                // it are also empty. With a gap, such as value 2
                                                // empty and value 3 set, the last branch joins the
                                                // set values, so each entry keeps its own ProductID.
                                                if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                                        && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                                        && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    // For values A, B, C, D and E this gives "A/B /
                                                    // C/D/E", with spaces around the second separator
                                                    // only.
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/"
                                                           + objattributeProductDetail.AttributeValue2 + " / "
                                                           + objattributeProductDetail.AttributeValue3 + "/"
                                                           + objattributeProductDetail.AttributeValue4 + "/"
                                                           + objattributeProductDetail.AttributeValue5;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                    && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/"
                                                              + objattributeProductDetail.AttributeValue2 + " / "
                                                              + objattributeProductDetail.AttributeValue3 + "/"
                                                              + objattributeProductDetail.AttributeValue4;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                    && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    // With only A, B and C set, this gives "A/B / C".
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/"
                                                            + objattributeProductDetail.AttributeValue2 + " / "
                                                            + objattributeProductDetail.AttributeValue3;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && !string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    // With only the first two values set, this gives
                                                    // "A/B".
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1 + "/"
                                                             + objattributeProductDetail.AttributeValue2;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else if (!string.IsNullOrEmpty(objattributeProductDetail.AttributeValue1) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue2)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue3) && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue4)
                                                    && string.IsNullOrEmpty(objattributeProductDetail.AttributeValue5))
                                                {
                                                    // With only AttributeValue1 set, the name is that
                                                    // value alone.
                                                    VendorWiseDetails.ProductName = objattributeProductDetail.AttributeValue1;
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                else
                                                {
                                                    // With a gap among the values, the set ones are joined in order.
                                                    VendorWiseDetails.ProductName = string.Join("/", new[] { objattributeProductDetail.AttributeValue1, objattributeProductDetail.AttributeValue2, objattributeProductDetail.AttributeValue3, objattributeProductDetail.AttributeValue4, objattributeProductDetail.AttributeValue5 }.Where(v => !string.IsNullOrEmpty(v)));
                                                    // Five empty values also reach this branch, and the
                                                    // Join above then gives an empty product name; the
                                                    // entry is still added.
                                                    VendorWiseDetails.ProductID = objattributeProductDetail._id;
                                                }
                                                // QrcodeType carries the stored TargetType of the
                                                // code that produced this entry; after a merge, it
                                                // is that of the latest code.
                                                VendorWiseDetails.QrcodeType = qrCodeResourceDetail.TargetType;
                                                VendorWiseDetails.ProductImagepath = ProImage;
                                                // At most one entry per ProductID exists, because
                                                // older ones are removed before the new one is
                                                // added. Example: code X with 10 scans and code Y
                                                // with 4 both map to product P. After X, P has 10;
                                                // at Y, that entry is removed and a new one with 14
                                                // is added, taking its other fields from Y.
                                                if (_Response != null && _Response.Count > 0)
                                                {
                                                    var Productduplicate = _Response.Where(x => x.ProductID == VendorWiseDetails.ProductID).FirstOrDefault();
                                                    if (Productduplicate != null)
                                                    {
                                                        // The sum covers every entry for this product, which
                                                        // by the rule above is a single entry.
                                                        var sum = _Response.Where(x => x.ProductID == VendorWiseDetails.ProductID).Sum(x => x.TotalScanCount);
                                                        var RemoveExistItem = _Response.RemoveAll(r => r.ProductID == VendorWiseDetails.ProductID);
                                                        VendorWiseDetails.TotalScanCount = sum + item.TotalCount;
                                                    }
                                                }
                                                // A new or merged entry goes to the end of the list,
                                                // so list order no longer follows scan totals; the
                                                // sort after the loop restores that order.
                                                _Response.Add(VendorWiseDetails);
                                            }
                                        }
                                        else if (qrCodeResourceDetail.TargetType == "productqrcode" && !string.IsNullOrEmpty(qrCodeResourceDetail.TargetID))
                                        {
                                            // TargetID here is an article product ID. The branch
                                            // runs only when TargetID is non-empty, and a missing
                                            // product adds nothing.
                                            var articleProductDetail = _articleProduct.AsQueryable().FirstOrDefault(m => m._id == qrCodeResourceDetail.TargetID);
                                            if (articleProductDetail != null && !string.IsNullOrEmpty(articleProductDetail._id))
                                            {
                                                string ProImage = "";
                                                // Uses the same image rule as the attribute branch,
                                                // but with file type articleimage compared exactly:
                                                // the earliest upload by CreatedDate, or an empty
                                                // path.
                                                var ArticleImage = _fileUpload.AsQueryable().Where(x => x.IsDeleted == false && x.UserCompanyID == articleProductDetail.UserCompanyID && x.TargetID == articleProductDetail._id && x.FileType == "articleimage").AsQueryable().OrderBy(x => x.CreatedDate).ToList();
                                                if (ArticleImage != null && ArticleImage.Count > 0)
                                                {
                                                    ProImage = ArticleImage[0].FilePath;
                                                }
                                                VendorWiseScansModel VendorWiseDetails = new VendorWiseScansModel();
                                                VendorWiseDetails.VendorId = vendorDetail._id;
                                                if (vendorDetail.IsDeleted == true)
                                                {
                                                    VendorWiseDetails.VendorName = "No Found";
                                                }
                                                else
                                                {
                                                    VendorWiseDetails.VendorName = vendorDetail.Name;
                                                }

                                                if (vendorLogoDetail != null && !string.IsNullOrEmpty(vendorLogoDetail.FilePath))
                                                {
                                                    VendorWiseDetails.VendorLogo = vendorLogoDetail.FilePath;
                                                }
                                                else
                                                {
                                                    VendorWiseDetails.VendorLogo = "";
                                                }
                                                VendorWiseDetails.TotalScanCount = item.TotalCount;
                                                // The article's own name is used as the product
                                                // name, with no attribute values added.
                                                VendorWiseDetails.ProductName = articleProductDetail.ArticleName;
                                                VendorWiseDetails.ProductID = articleProductDetail._id;
                                                VendorWiseDetails.QrcodeType = qrCodeResourceDetail.TargetType;
                                                VendorWiseDetails.ProductImagepath = ProImage;
                                                // Merges the same way as the attribute branch, keyed
                                                // on the article product ID. Attribute map IDs and
                                                // article IDs share the ProductID field, so entries
                                                // from the two branches merge only if their IDs are
                                                // equal.
                                                if (_Response != null && _Response.Count > 0)
                                                {
                                                    var Productduplicate = _Response.Where(x => x.ProductID == VendorWiseDetails.ProductID).FirstOrDefault();
                                                    if (Productduplicate != null)
                                                    {
                                                        var sum = _Response.Where(x => x.ProductID == VendorWiseDetails.ProductID).Sum(x => x.TotalScanCount);
                                                        var RemoveExistItem = _Response.RemoveAll(r => r.ProductID == VendorWiseDetails.ProductID);
                                                        VendorWiseDetails.TotalScanCount = sum + item.TotalCount;
                                                    }
                                                }
                                                _Response.Add(VendorWiseDetails);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (_Response != null && _Response.Count > 0)
                {
                    // The sort is needed because merged entries were moved to the end. For
                    // example, codes with 10, 8 and 5 scans, where the 5 merges with the 10, give
                    // 8 then 15 before the sort and 15 then 8 after. OrderByDescending is stable,
                    // so ties keep their insertion order.
                    _Response = _Response.OrderByDescending(x => x.TotalScanCount).ToList();
                }
            }
            catch (Exception ex)
            {
                // The exception is discarded, so the caller cannot tell a failure from a range
                // with no scans.
                _Response = new List<VendorWiseScansModel>();
            }
            return _Response;
        }

    }
}
