/*
 * Looks up one QR code resource record that is not deleted, using up to five optional criteria: a
 * target ID, batch number, vendor ID, manufacture date and expiry date, checked against the
 * _qrCodeResource collection. A one-day window for each date is worked out first. A long if/else
 * chain then checks which criteria are filled and runs the one query written for that exact
 * combination. Branches with only string criteria take the first match straight from the query.
 * Branches with a date load every candidate into a list and keep only those whose stored date
 * falls on the requested calendar day. Any exception ends in the same null as finding no match.
 */
using AutoMapper;
using MongoDB.Driver;
using Newtonsoft.Json;
using IXVATO.API.Entities;
using System;
using System.Linq;
namespace IXVATO.API.Services
{
    public partial class QrCodeResourceService : IQrCodeResourceService
    {
        /// <summary>
        /// Returns a record for productID narrowed by whichever filters are supplied. Each mix of
        /// empty and filled filters has its own branch, and any filter left empty requires the
        /// stored field to be empty too. A mix with no branch returns null, as a branch that finds
        /// nothing does.
        /// </summary>
        public QrCodeResource GetQrCodeStringfilter(string targetId, string BatchNumber, DateTime? ManufactureDate, string VendorsID, string productID, DateTime? Expirydate)
        {
            // This null is what comes back when no branch matches. Branches that run their query
            // replace it with the match or with null.
            QrCodeResource qrcode = null;
            // Everything below runs inside this try, including the date arithmetic and every
            // query, so a failure in any of them becomes a null result in the catch.
            try
            {
                // Both bounds start as DateTime.MinValue and keep that value when ManufactureDate
                // is null. Every comparison that reads them sits in a branch that requires
                // ManufactureDate to be filled, so the default is never compared with a stored
                // record.
                DateTime strtdate = new DateTime();
                DateTime Enddate = new DateTime();
                if (ManufactureDate != null)
                {
                     // The window reaches one day either side of the given value, and the filters
                     // below compare only the .Date parts with strict < and >, so exactly one
                     // calendar day gets through. For a ManufactureDate of day D at 15:30,
                     // strtdate becomes D+1 at 15:30 and Enddate becomes D-1 at 15:30. Their dates
                     // are D+1 and D-1, so only a stored date on day D lies strictly between them.
                     // A ManufactureDate of DateTime.MaxValue or DateTime.MinValue makes AddDays
                     // throw ArgumentOutOfRangeException, and the catch then returns null.
                     strtdate = Convert.ToDateTime(ManufactureDate).AddDays(1);
                     Enddate = Convert.ToDateTime(ManufactureDate).AddDays(-1);
                }

                // As with the manufacture bounds, these keep DateTime.MinValue when Expirydate is
                // null, and only branches that require an expiry date read them.
                DateTime Expirystrtdate = new DateTime();
                DateTime ExpiryEnddate = new DateTime();
                if (Expirydate != null) 
                {
                    // This builds the same one-day window as for the manufacture date: a requested
                    // expiry on day D lets through stored expiry dates on day D only. A MaxValue
                    // or MinValue input throws into the catch.
                    Expirystrtdate = Convert.ToDateTime(Expirydate).AddDays(1);
                    ExpiryEnddate = Convert.ToDateTime(Expirydate).AddDays(-1);
                }
               

                // Each condition tests all five criteria, so at most one branch can apply. A
                // string counts as empty only when it is null or "", so a value of only spaces
                // takes the filled path and must then equal the stored field. When every criterion
                // is empty, the record must have no dates, no vendor and no batch. No sort is
                // applied, so when several records match, the one returned depends on the order
                // the collection yields them.
                if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) && ManufactureDate == null && Expirydate == null)
                {
                    qrcode = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.Manufacturedate == null && m.Expirydate == null && (m.VendorId == null || m.VendorId == "") && (m.Batchnumber == "" || m.Batchnumber == null) && (m.MainTargetID == productID || m.TargetID == productID)).FirstOrDefault();
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate != null && Expirydate != null)
                {
                    // When targetId is filled, as here, the query compares only TargetID with
                    // targetId and productID plays no part. Branches with an empty targetId use
                    // productID instead and accept it in either TargetID or MainTargetID.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate != null && m.VendorId == VendorsID && m.Batchnumber == BatchNumber).ToList();
                    // ToList has already loaded every candidate into memory, and the calendar-day
                    // test runs on that list in the next step. The Count check and its else give
                    // the same null that FirstOrDefault would return on an empty list.
                    if (filteredqrcodes.Count > 0)
                    {
                        // Both stored dates must fall on their requested days. Because && stops at
                        // the first false test, the expiry checks run only for records whose
                        // manufacture day already matched.
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date && x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }

                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) && ManufactureDate == null && Expirydate == null)
                {
                    // This is a target-only search. The record must carry targetId and have no
                    // dates, vendor or batch, so a record with the right target that also has a
                    // batch number is not found here.
                    qrcode = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate == null && m.Expirydate == null && (m.VendorId == null || m.VendorId == "") && (m.Batchnumber == "" || m.Batchnumber == null)).FirstOrDefault();
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) && ManufactureDate == null && Expirydate == null)
                {
                    // With targetId empty, productID stands in for it and may equal either
                    // TargetID or MainTargetID. BatchNumber must equal the stored value exactly,
                    // and the other fields must be empty.
                    qrcode = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate == null && m.Expirydate == null && (m.VendorId == null || m.VendorId == "") && m.Batchnumber == BatchNumber).FirstOrDefault();
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate == null && Expirydate == null)
                {
                    qrcode = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID ||m.MainTargetID == productID) && m.Manufacturedate == null && m.Expirydate == null && m.VendorId == VendorsID && (m.Batchnumber == "" || m.Batchnumber == null)).FirstOrDefault();
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) && ManufactureDate != null && Expirydate == null)
                {
                    // The query excludes records that have an expiry date. A request giving only a
                    // manufacture date therefore never returns a record that also carries an
                    // expiry date, even if its manufacture day matches.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate != null && m.Expirydate == null && (m.VendorId == null || m.VendorId == "") && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        // For a request on day D, a record stored at D 00:00 or D 23:59 is kept.
                        // One stored at D-1 23:59 is dropped, because its date is not greater than
                        // Enddate.Date. The first kept record in list order is returned.
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }

                }
                else if(string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) && ManufactureDate == null && Expirydate != null)
                {
                    // This mirrors the manufacture-only branch. The stored manufacture date must
                    // be absent and the stored expiry present, and the day test runs in memory on
                    // the next lines.
                    var qrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate == null && m.Expirydate != null && (m.VendorId == null || m.VendorId == "") && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();

                    if (qrcodes.Count > 0)
                    {
                        // A record is kept only when its stored expiry falls on the requested
                        // calendar day; otherwise FirstOrDefault yields null.
                        qrcode = qrcodes.Where(x => x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();

                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) && ManufactureDate == null && Expirydate == null)
                {
                    // A filled string must equal its stored field, and an empty one requires that
                    // field to be null or "". Here target and batch must match while vendor and
                    // both dates must be empty.
                    qrcode = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate == null && m.Expirydate == null && (m.VendorId == null || m.VendorId == "") && m.Batchnumber == BatchNumber).FirstOrDefault();
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate == null && Expirydate == null)
                {
                    qrcode = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate == null && m.Expirydate == null && m.VendorId == VendorsID && (m.Batchnumber == "" || m.Batchnumber == null)).FirstOrDefault();
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) && ManufactureDate != null && Expirydate == null)
                {
                    // Records with an expiry date are ruled out here as well, so target plus
                    // manufacture date finds only records that store no expiry date.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate != null && m.Expirydate == null && (m.VendorId == null || m.VendorId == "") && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) && ManufactureDate == null && Expirydate != null)
                {
                    // The stored manufacture date must be null and the stored expiry present
                    // before the in-memory expiry-day test narrows the list.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate == null && m.Expirydate != null && (m.VendorId == null || m.VendorId == "") && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate == null && Expirydate == null)
                {
                    qrcode = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate == null && m.Expirydate == null && m.VendorId == VendorsID && m.Batchnumber == BatchNumber).FirstOrDefault();
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) && ManufactureDate != null && Expirydate == null)
                {
                    // VendorsID is empty in this branch, so records whose VendorId is null or an
                    // empty string match.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate != null && m.Expirydate == null && (m.VendorId == null || m.VendorId == "") && m.Batchnumber == BatchNumber).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) && ManufactureDate == null && Expirydate != null)
                {
                    // VendorsID is empty here as well, so the null-or-empty check found in other
                    // branches is used.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate == null && m.Expirydate != null && (m.VendorId == null || m.VendorId == "") && m.Batchnumber == BatchNumber).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate != null && Expirydate == null)
                {
                    // A filled VendorsID is compared by equality, so only records carrying exactly
                    // that vendor value pass. Batch and expiry date must be empty.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate != null && m.Expirydate == null && m.VendorId == VendorsID && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate == null && Expirydate != null)
                {
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate == null && m.Expirydate != null && m.VendorId == VendorsID && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) && ManufactureDate != null && Expirydate != null)
                {
                    // Both stored dates must exist here. The list is then narrowed on the next
                    // lines by testing the manufacture day and the expiry day together.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate != null && m.Expirydate != null && (m.VendorId == null || m.VendorId == "") && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        // A record passes only when both its manufacture date and its expiry date
                        // land on the two requested days. Matching just one of them is not enough.
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date && x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate != null && Expirydate == null)
                {
                    // Because targetId is filled, productID is ignored, and TargetID alone must
                    // equal targetId alongside the vendor and manufacture-day match.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate != null && m.Expirydate == null && m.VendorId == VendorsID && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate == null && Expirydate != null)
                {
                    // Batch and vendor must both match exactly, and only records with an expiry
                    // date and no manufacture date reach the expiry-day test.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate == null && m.Expirydate != null && m.VendorId == VendorsID && m.Batchnumber == BatchNumber).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate != null && Expirydate == null)
                {
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate != null && m.Expirydate == null && m.VendorId == VendorsID && m.Batchnumber == BatchNumber).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) && ManufactureDate != null && Expirydate != null)
                {
                    // Batch and both dates are required here while the vendor must be empty, so a
                    // record with any vendor value is excluded before the day tests run.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate != null && m.Expirydate != null && (m.VendorId == null || m.VendorId == "") && m.Batchnumber == BatchNumber).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date && x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate != null && Expirydate != null)
                {
                    // This is the same shape as the batch-and-dates branch, with the roles
                    // swapped: the vendor must match and the batch must be empty.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && (m.TargetID == productID || m.MainTargetID == productID) && m.Manufacturedate != null && m.Expirydate != null && m.VendorId == VendorsID && (m.Batchnumber == null || m.Batchnumber == "")).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date && x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate == null && Expirydate == null)
                {
                    // All three strings are filled but neither date is given, so both stored dates
                    // must be null. A record that has dates is reached only through a branch where
                    // the dates are supplied.
                    qrcode = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate == null && m.Expirydate == null && m.VendorId == VendorsID && m.Batchnumber == BatchNumber).FirstOrDefault();
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) && string.IsNullOrEmpty(VendorsID) && ManufactureDate != null && Expirydate != null)
                {
                    // The vendor checks appear in the reverse order of the other branches, but
                    // they accept the same null-or-empty values.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate != null && m.Expirydate != null && (m.VendorId == "" || m.VendorId == null) && (m.Batchnumber == "" || m.Batchnumber == null)).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date && x.Expirydate.Value.Date < Expirystrtdate.Date && x.Expirydate.Value.Date > ExpiryEnddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                else if (string.IsNullOrEmpty(targetId) == false && string.IsNullOrEmpty(BatchNumber) == false && string.IsNullOrEmpty(VendorsID) == false && ManufactureDate != null && Expirydate == null)
                {
                    // This is the last branch. Twenty-five of the 32 possible combinations have a
                    // branch. Seven have none and fall through with qrcode still null: target with
                    // batch and a manufacture date; target with batch and an expiry date; target
                    // with vendor and an expiry date; and the three four-criteria mixes that leave
                    // out vendor, batch or target. The seventh is the four-criteria mix that has
                    // both dates and leaves out the manufacture date's partner branch, so only
                    // target, batch, vendor and manufacture date is covered among them.
                    var filteredqrcodes = _qrCodeResource.AsQueryable().Where(m => m.IsDeleted == false && m.TargetID == targetId && m.Manufacturedate != null && m.Expirydate == null && m.VendorId == VendorsID && m.Batchnumber == BatchNumber).ToList();
                    if (filteredqrcodes.Count > 0)
                    {
                        // Only the manufacture day is tested, since this branch already requires
                        // the stored expiry date to be null.
                        qrcode = filteredqrcodes.Where(x => x.Manufacturedate.Value.Date < strtdate.Date && x.Manufacturedate.Value.Date > Enddate.Date).FirstOrDefault();
                    }
                    else
                    {
                        qrcode = null;
                    }
                }
                // Reached after any branch, or with the initial null when no branch applied.
                return qrcode;
            }
            catch (Exception ex)
            {
                // The exception is neither logged nor rethrown. A caller therefore gets the same
                // null for a failed query or bad date input as for a search that found nothing.
                qrcode = null;
                
            }
            // This line is reached only through the catch, because every path through the try that
            // finishes normally returns earlier.
            return qrcode;
        }
    }
}
