/*
 * Builds per-city scan counts for one country for a dashboard. It loads non-deleted,
 * non-mobile-app scans for one company within a date range and keeps those whose country matches
 * case-insensitively. It then counts scans for each distinct city and returns the rows sorted by
 * count, highest first. Any exception yields an empty list.
 */
using MongoDB.Driver;
using IXVATO.API.Entities;
using IXVATO.API.Models;

namespace IXVATO.API.Services
{
	public partial class QRCodeScanHistoryService
	{

		public List<LocationswiseModel> DashboardAnalyticsLocationswiseDetailNew(string StartDate, string EndDate, string CountryName, string userCompanyID, int PageCount, string userid)
		{
			List<LocationswiseModel> objqrcodecounter = new List<LocationswiseModel>();
			try
			{
				DateTime Sdate = Convert.ToDateTime(StartDate);
				DateTime Edate = Convert.ToDateTime(EndDate);
				// These bounds sit one day outside the range, so the strict comparisons keep every
				// scan from StartDate through EndDate inclusive; for example, 1 to 3 March admits
				// 1, 2 and 3 March.
				DateTime PreDate = Convert.ToDateTime(StartDate).Date.AddDays(-1);
				DateTime NextDate = Convert.ToDateTime(EndDate).Date.AddDays(1);
				// An empty CountryName skips all querying and returns an empty list.
				if (!string.IsNullOrEmpty(CountryName))
				{
					IQueryable<QRCodeScanHistory> QRCodeScanList = null;
					// A non-empty userid takes the place of userCompanyID as the company filter.
					if (!string.IsNullOrEmpty(userid))
					{
						QRCodeScanList = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userid && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
					}
					else
					{
						QRCodeScanList = _qrCodeScan.AsQueryable().Where(m => m.IsDeleted == false && m.ProductUserCompanyID == userCompanyID && m.IsMobileAPP == false && m.ScanDate.Date > PreDate && m.ScanDate.Date < NextDate);
					}

					var ScanList = QRCodeScanList.Where(x =>
					x.Country != null &&
					x.Country != "" &&
					x.Country.ToLower() == CountryName.ToLower()
					).OrderBy(x => x.ScanDate).ToList();

					if (ScanList != null && ScanList.Count > 0)
					{
						// Cities are deduplicated ignoring case, so "Paris" and "paris" give one
						// row. Null and empty may both survive as separate values.
						List<string> lstCities = ScanList.Select(x => x.City).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
						if (lstCities != null && lstCities.Count > 0)
						{
							foreach (string itemCity in lstCities)
							{
								// Null and empty cities are merged into a single row, counted by
								// the IsNullOrEmpty branch below.
								if (string.IsNullOrEmpty(itemCity) && objqrcodecounter.Any(x => string.IsNullOrEmpty(x.cityName)))
								{
									continue;
								}
								LocationswiseModel objLocationswiseModel = new LocationswiseModel();
								objLocationswiseModel.cityName = itemCity;
								objLocationswiseModel.CountryName = CountryName;
								objLocationswiseModel.TotalScanCount = 0;
								if (!string.IsNullOrEmpty(itemCity))
								{
									objLocationswiseModel.TotalScanCount = ScanList.Where(m => m.City != null && m.City.ToLower() == itemCity.ToLower()).Count();
								}
								else
								{
									objLocationswiseModel.TotalScanCount = ScanList.Where(m => string.IsNullOrEmpty(m.City)).Count();
								}
								objqrcodecounter.Add(objLocationswiseModel);
							}
						}
					}
				}
				if (objqrcodecounter != null && objqrcodecounter.Count > 0)
				{
					objqrcodecounter = objqrcodecounter.OrderByDescending(x => x.TotalScanCount).ToList();
				}
			}
			catch (Exception)
			{
				objqrcodecounter = new List<LocationswiseModel>();
			}
			return objqrcodecounter;
		}
	}
}
