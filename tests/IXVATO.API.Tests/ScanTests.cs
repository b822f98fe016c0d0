/*
 * Integration tests that drive the scan-history routes over HTTP through clients from the shared
 * ApiFactory, checking both the JSON answers and, in places, the stored MongoDB documents
 * directly. Each test builds its own data through the API: a company and its client, personal
 * codes, categories, and a catalogue of labels, vendors, articles or products with their codes. It
 * then records scans, either as the public page does (stamped today) or whole on a fixed day at
 * noon UTC, and reads reports over a date range. Helpers return ids that later steps chain, so a
 * scan helper must run after the code it names exists. The fixture and its database are shared by
 * every test in the class, so data is kept apart by fresh random emails and ids, and by
 * before-and-after differences.
 */
using System.Net.Http.Json;
using System.Text.Json;
using MongoDB.Bson;
using MongoDB.Driver;

namespace IXVATO.API.Tests
{
    /// <summary>
    /// Scans of QR codes: recording them, the landing page's branding, the company dashboard, the
    /// article, product and personal-code reports, the app's scan history and wallet, upkeep, and
    /// the platform reports.
    /// </summary>
    public class ScanTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// The fixture is built once for the class and handed to each test, so its database keeps
        /// what earlier tests stored; the helpers below therefore make every email and article
        /// number fresh.
        /// </summary>
        private readonly ApiFactory factory;
        public ScanTests(ApiFactory factory) => this.factory = factory;

        /// <summary>
        /// Route prefix of the scan-history controller; every scan and report URL below is built on
        /// it, while the package, user, category and super-admin routes are written in full.
        /// </summary>
        private const string Scans = "api/QRCodeScanHistory";

        /// <summary>
        /// A newly generated ObjectId string, used where a test needs an id that matches no stored
        /// code or document.
        /// </summary>
        private static string NewId() => ObjectId.GenerateNewId().ToString();
        private static string Email(string name = "scan") => $"{name}-{Guid.NewGuid():N}@scan.test";

        /// <summary>A company signed up on the web (with its trial package) and a client acting for it.</summary>
        private async Task<(string id, HttpClient client)> Company(string email = null)
        {
            // Registers with the given email or a fresh one and returns the new company's id; the
            // factory then gives a client tied to that id, so calls made with it act as that
            // company.
            string id = await factory.RegisterCompany(email ?? Email());
            return (id, await factory.Client(id));
        }

        /// <summary>A user signed up in the mobile app (api/UserCompany/APPAuthCreateUserCompany); answers its id.</summary>
        private async Task<string> AppUser()
        {
            string email = Email("app");
            // The sign-in id and the token are both built from the same fresh email, so each call
            // makes a distinct app user.
            var user = await (await factory.Client()).PostAsJsonAsync("api/UserCompany/APPAuthCreateUserCompany", new { Email = email, Name = "App", Auth0ID = "auth0|" + email, FCMToken = "fcm-" + email });
            // The created user's _id is read from the answer; an answer without that property
            // makes GetProperty throw, failing the test at this point.
            return (await user.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("_id").GetString();
        }

        /// <summary>The company's profile as its profile screen saves it (api/UserCompany/Update).</summary>
        private static async Task Profile(HttpClient client, string id, object profile) =>
            Assert.Equal("Success", Outcome(await (await client.PutAsJsonAsync($"api/UserCompany/Update?id={id}", profile)).Content.ReadFromJsonAsync<JsonElement>()));

        /// <summary>
        /// Reads the fixture's database directly, so tests can check what the API stored and not
        /// only what it answers.
        /// </summary>
        private IMongoCollection<BsonDocument> Collection(string name) => factory.Database.GetCollection<BsonDocument>(name);

        /// <summary>
        /// Scans of one code that are not soft-deleted; the equality filter on IsDeleted false
        /// leaves out documents where the flag is true or missing, so rows removed by the delete
        /// routes are not counted.
        /// </summary>
        private List<BsonDocument> StoredScans(string qrCodeId) =>
            Collection("QRCodeScanHistory").Find(new BsonDocument { { "QrCodeID", qrCodeId }, { "IsDeleted", false } }).ToList();

        /// <summary>
        /// Reads the running TotalScans counter of the document with that _id in the named
        /// collection (QrCodeResource for personal codes, ArticleProduct for articles or products,
        /// AttributeValueMapping for variants); First throws when no document matches and AsInt32
        /// throws when the field is not a 32-bit integer.
        /// </summary>
        private int TotalScans(string collection, string id) =>
            Collection(collection).Find(new BsonDocument("_id", ObjectId.Parse(id))).First()["TotalScans"].AsInt32;

        /// <summary>
        /// A company's personal QR code, made through the web's QR code routes (counted in its
        /// package): created, then given its landing-page target (its own id) and short code as the
        /// web page does.
        /// </summary>
        private async Task<string> PersonalCode(HttpClient client, string company, string name, string categoryId = null, string subCategoryId = null)
        {
            // The code is created published, with PersonalQrCode as its target type and optionally
            // a category and sub-category; null ids send the code without one, as the Jam and
            // Honey codes do.
            var created = await (await client.PostAsJsonAsync("api/QrCodeResourceController/Create", new
            {
                UserCompanyID = company, QrCodeType = "Url", TargetType = "PersonalQrCode", Name = name, Website = "http://shop.test", IsPublished = true,
                CategoryID = categoryId, SubCategoryID = subCategoryId,
            })).Content.ReadFromJsonAsync<JsonElement>();
            // After creation the code is updated so that its TargetID is its own id, and the first
            // test checks that scans of the code carry that TargetID; EnsureSuccessStatusCode
            // stops the test if this second call fails.
            string id = created.GetProperty("_id").GetString();
            (await client.PutAsJsonAsync($"api/QrCodeResourceController/UpdateQrcodestring?id={id}", new { _id = id, UserCompanyID = company, TargetID = id })).EnsureSuccessStatusCode();
            return id;
        }

        /// <summary>A category of the company with its sub-categories' ids, through the category routes.</summary>
        private async Task<(string category, string[] subCategories)> Category(HttpClient client, string company, string name, params string[] subCategories)
        {
            // The category is created with its sub-category names in one call, but the answer
            // gives only the category's id, so the sub-categories' ids are read back by a second
            // request.
            var created = await (await client.PostAsJsonAsync("api/Category/CreateCategory", new { Name = name, UserCompanyID = company, SubCategoryList = subCategories })).Content.ReadFromJsonAsync<JsonElement>();
            string id = created.GetProperty("_id").GetString();
            var subs = await client.GetFromJsonAsync<JsonElement>($"api/Category/SubCategory?categoryID={id}");
            // Maps each requested name to its id in the order given, so subs[0] is the first name
            // passed; First throws if a name is missing from the answer, and two equal names would
            // both map to the first match.
            return (id, subCategories.Select(s => subs.EnumerateArray().First(e => e.GetProperty("name").GetString() == s).GetProperty("_id").GetString()).ToArray());
        }

        /// <summary>A scan from the public scan page (no sign-in), as it records today's.</summary>
        private async Task<bool> Scan(string id, string productType, string city, string country) =>
            await factory.CreateClient().GetFromJsonAsync<bool>($"{Scans}/updateTotalScans?id={id}&rendername=details&ProductType={productType}&city={city}&Country={country}&ZipCode=10115");

        /// <summary>A scan recorded whole, on a given day at noon.</summary>
        private async Task<JsonElement> ScanOn(HttpClient client, string qrCodeId, DateTime day, string city, string country, bool saved = false, string os = null) =>
            await (await client.PostAsJsonAsync($"{Scans}/CreateQrCodeScanHistory", new
            {
                QrCodeID = qrCodeId, ScanDate = DateTime.SpecifyKind(day.Date.AddHours(12), DateTimeKind.Utc), City = city, Country = country,
                IsSavedToIXVATO = saved, DeviceOS = os,
            })).Content.ReadFromJsonAsync<JsonElement>();

        /// <summary>
        /// Formats the range as the report screens send it, dates only; e.g. Range(6 May 2024, 7
        /// May 2024) gives StartDate=2024-05-06&amp;EndDate=2024-05-07&amp;PageCount=10, and the
        /// third argument lowers PageCount to test the cap on ranked rows.
        /// </summary>
        private static string Range(DateTime start, DateTime end, int pageCount = 10) => $"StartDate={start:yyyy-MM-dd}&EndDate={end:yyyy-MM-dd}&PageCount={pageCount}";

        /// <summary>
        /// Picks the one row whose field equals the value and returns its count field; Single
        /// throws when no row or more than one row matches, so each call also asserts that the
        /// value appears exactly once, e.g. that two spellings of a city were merged into one row.
        /// </summary>
        private static int Count(JsonElement list, string field, string value, string countField = "totalScanCount") =>
            list.EnumerateArray().Single(e => e.GetProperty(field).GetString() == value).GetProperty(countField).GetInt32();

        /// <summary>
        /// Covers both ways a scan is recorded: the public page route, which stamps today's date
        /// and raises the code's counter, and the whole-record route, which keeps the given date;
        /// the later part shows how article, variant and product pages name their target.
        /// </summary>
        [Fact]
        public async Task ScansAreRecordedFromTheScanPageAndWhole()
        {
            var (company, client) = await Company();
            string door = await PersonalCode(client, company, "Shop door");
            string menu = await PersonalCode(client, company, "Menu");

            // Three page scans, two of the door and one of the menu, each answered true once
            // recorded.
            Assert.True(await Scan(door, "personal", "Berlin", "Germany"));
            Assert.True(await Scan(door, "personal", "Paris", "France"));
            Assert.True(await Scan(menu, "personal", "Rome", "Italy"));
            // Recorded whole on 10 March; the answer names the company that owns the scanned code,
            // although the body sent does not include it.
            var whole = await ScanOn(client, menu, new DateTime(2024, 3, 10), "Rome", "Italy", os: "Android");
            Assert.Equal(company, whole.GetProperty("productUserCompanyID").GetString());

            // An unknown code, or a scan page that names no type, records nothing.
            Assert.False(await Scan(NewId(), "personal", "Berlin", "Germany"));
            Assert.False(await Scan(door, "", "Berlin", "Germany"));
            // For a code that does not exist the whole-record route answers a record whose _id is
            // null.
            Assert.Null((await ScanOn(client, NewId(), new DateTime(2024, 3, 10), "Rome", "Italy")).GetProperty("_id").GetString());

            // Only the two accepted page scans of the door were stored; the rejected one with an
            // empty type left no document.
            var doorScans = StoredScans(door);
            Assert.Equal(new[] { "Berlin", "Paris" }, doorScans.Select(s => s["City"].AsString).OrderBy(c => c));
            BsonDocument berlin = doorScans.Single(s => s["City"] == "Berlin");
            Assert.Equal(company, berlin["ProductUserCompanyID"].AsString);
            Assert.Equal(door, berlin["TargetID"].AsString);
            Assert.Equal("PersonalQrCode", berlin["TargetType"].AsString);
            Assert.Equal("Germany", berlin["Country"].AsString);
            // Scans from the public page are stored as not coming from the mobile app.
            Assert.False(berlin["IsMobileAPP"].AsBoolean);
            // The page route sends no date and the stored date is the moment of the call, so its
            // day is today in UTC.
            Assert.Equal(DateTime.UtcNow.Date, berlin["ScanDate"].ToUniversalTime().Date);
            // The whole-record scan keeps the noon UTC time ScanOn sends, so the stored date is
            // exactly 2024-03-10 12:00 UTC.
            Assert.Equal(new DateTime(2024, 3, 10, 12, 0, 0, DateTimeKind.Utc), StoredScans(menu).Single(s => s["DeviceOS"] == "Android")["ScanDate"].ToUniversalTime());

            // Both routes raise the code's counter: the door had two page scans, and the menu one
            // page scan plus one whole scan, giving 2 each; the rejected door scan added nothing.
            Assert.Equal(2, TotalScans("QrCodeResource", door));
            Assert.Equal(2, TotalScans("QrCodeResource", menu));

            // An article's page names the article or its variant; a product's page names its code.
            var catalog = await Catalog(client, company, isProduct: false);
            // The article page passes the article's id (Table) or the variant's id (Red) in place
            // of a code's id; the route finds the code behind it and records the scan against that
            // code.
            Assert.True(await Scan(catalog.Table, "article", "Berlin", "Germany"));
            Assert.True(await Scan(catalog.Red, "article", "Berlin", "Germany"));
            Assert.True(await Scan(catalog.Red, "article", "Munich", "Germany"));
            var products = await Catalog(client, company, isProduct: true);
            // The product page passes the code's id instead, and the stored scan's TargetID is the
            // product behind that code.
            Assert.True(await Scan(products.TableCode, "product", "Lyon", "France"));
            Assert.Equal(products.Table, StoredScans(products.TableCode).Single(s => s["City"] == "Lyon")["TargetID"].AsString);
            // Red's two scans are stored under Red's code with TargetType articleqrcodeattributes,
            // the type Catalog gives variant codes of articles.
            Assert.Equal(2, StoredScans(catalog.RedCode).Count(s => s["TargetID"] == catalog.Red && s["TargetType"] == "articleqrcodeattributes"));
            // Counters land on the scanned target: Table 1, Red 2 in the variant collection, Chair
            // untouched at 0, and the product Table 1 from its one product-page scan.
            Assert.Equal(1, TotalScans("ArticleProduct", catalog.Table));
            Assert.Equal(2, TotalScans("AttributeValueMapping", catalog.Red));
            Assert.Equal(0, TotalScans("ArticleProduct", catalog.Chair));
            Assert.Equal(1, TotalScans("ArticleProduct", products.Table));
        }

        /// <summary>
        /// A company's catalogue through its routes: labels Acme and Other, articles (or products)
        /// Table and Chair (Acme) and Lamp (Other), Table's variant Red, vendors Nordwood (Table,
        /// Red, Chair) and Southwood (Lamp), and a QR code for each of Table, Red, Chair and Lamp.
        /// </summary>
        private async Task<CatalogIds> Catalog(HttpClient client, string company, bool isProduct)
        {
            // Posts a body and returns the _id of the created record; every label, vendor, item
            // and variant of the catalogue is made through it.
            async Task<string> Post(string route, object body) =>
                (await (await client.PostAsJsonAsync(route, body)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("_id").GetString();
            string acme = await Post("api/Label/Create", new { Name = "Acme", UserCompanyID = company });
            string other = await Post("api/Label/Create", new { Name = "Other", UserCompanyID = company });
            string nordwood = await Post("api/Vendor/Create", new { Name = "Nordwood", UserCompanyID = company });
            string southwood = await Post("api/Vendor/Create", new { Name = "Southwood", UserCompanyID = company });
            // A random six-hex-digit suffix gives each catalogue its own article numbers (T, C and
            // L followed by it), since ProductReports builds two catalogues for one company.
            string number = Guid.NewGuid().ToString("N").Substring(0, 6);
            string table = await Post("api/ArticleProduct/Create", new { UserCompanyID = company, ArticleName = "Table", ArticleNumber = "T" + number, LabelID = acme, IsProduct = isProduct });
            string chair = await Post("api/ArticleProduct/Create", new { UserCompanyID = company, ArticleName = "Chair", ArticleNumber = "C" + number, LabelID = acme, IsProduct = isProduct });
            string lamp = await Post("api/ArticleProduct/Create", new { UserCompanyID = company, ArticleName = "Lamp", ArticleNumber = "L" + number, LabelID = other, IsProduct = isProduct });
            // Red is a variant of Table carrying only its first attribute value; the reports name
            // it Red from that value.
            string red = await Post("api/AttributeValueMap/Create", new { UserCompanyID = company, ArticleID = table, AttributeValue1 = "Red" });
            // The codes as the web makes them for an article or a product (and for a variant).
            Task<string> Code(string target, string vendor, string article = null) => Post(isProduct ? "api/QrCodeResourceController/CreateQrcodestringproduct" : "api/QrCodeResourceController/CreateQrcodestring", new
            {
                UserCompanyID = company, TargetType = (isProduct ? "productqrcode" : "articleqrcode") + (article == null ? "" : "attributes"), TargetID = target,
                MainTargetID = article ?? target, CombinationId = article == null ? null : target, VendorId = vendor,
            });
            // Arguments are evaluated left to right, so the codes are made one after another:
            // Table, Red, Chair, Lamp. For Red, Code sends TargetType articleqrcodeattributes (or
            // productqrcodeattributes), TargetID and CombinationId Red, and MainTargetID Table,
            // which is how the reports tie a variant's scans to its article.
            return new CatalogIds(acme, other, nordwood, southwood, table, chair, lamp, red,
                await Code(table, nordwood), await Code(red, nordwood, table), await Code(chair, nordwood), await Code(lamp, southwood));
        }

        /// <summary>
        /// Ids of one catalogue, passed from Catalog to ScanCatalog and the assertions; the members
        /// ending in Code are QR code ids, the others ids of labels, vendors, articles or products
        /// and the variant.
        /// </summary>
        private record CatalogIds(string Acme, string Other, string Nordwood, string Southwood, string Table, string Chair, string Lamp, string Red,
            string TableCode, string RedCode, string ChairCode, string LampCode);

        /// <summary>
        /// Scans of the catalogue's codes over 6 and 7 May 2024: Table 3 (Berlin 2, Paris), Red 2
        /// (Berlin, Munich), Chair 3 (Berlin), Lamp 1 (Hamburg); and one of Table at noon the day before.
        /// </summary>
        private async Task ScanCatalog(HttpClient client, CatalogIds c)
        {
            // The range reports use 6 and 7 May, so the in-range totals are Table 3, Red 2, Chair
            // 3 and Lamp 1, i.e. 9 scans.
            DateTime day1 = new DateTime(2024, 5, 6), day2 = day1.AddDays(1);
            // The only scan saved to the wallet and the only ones with a device OS (Android here,
            // iOS next); the wallet and OS figures in the reports come from these two.
            await ScanOn(client, c.TableCode, day1, "Berlin", "Germany", saved: true, os: "Android");
            await ScanOn(client, c.TableCode, day1, "Berlin", "Germany", os: "iOS");
            await ScanOn(client, c.TableCode, day2, "Paris", "France");
            await ScanOn(client, c.RedCode, day1, "Berlin", "Germany");
            await ScanOn(client, c.RedCode, day2, "Munich", "Germany");
            for (int i = 0; i < 3; i++) await ScanOn(client, c.ChairCode, day2, "Berlin", "Germany");
            await ScanOn(client, c.LampCode, day1, "Hamburg", "Germany");
            // Falls on 5 May, outside CatalogRange, so the start date must exclude it; this is why
            // Table's in-range total is 3 and not 4.
            await ScanOn(client, c.TableCode, day1.AddDays(-1), "Berlin", "Germany");
        }

        /// <summary>
        /// Shared by the article, product and dashboard tests; evaluates to
        /// StartDate=2024-05-06&amp;EndDate=2024-05-07&amp;PageCount=10.
        /// </summary>
        private static readonly string CatalogRange = Range(new DateTime(2024, 5, 6), new DateTime(2024, 5, 7));

        /// <summary>
        /// Article reports over the catalogue scans: an article's figures include its variant's
        /// scans, a variant's figures only its own, and ranked rows are kept per article or
        /// variant.
        /// </summary>
        [Fact]
        public async Task ArticleReports()
        {
            var (company, client) = await Company();
            var c = await Catalog(client, company, isProduct: false);
            await ScanCatalog(client, c);
            string report = $"{Scans}/ArticleScanningAnalyticReport?{CatalogRange}";

            var table = await client.GetFromJsonAsync<JsonElement>($"{report}&ArticleId={c.Table}");
            // Table's 5 are its own 3 scans in range plus Red's 2, because Red is Table's variant;
            // the 5 May scan is left out.
            Assert.Equal(5, table.GetProperty("totalScanCount").GetInt32());
            Assert.Equal(1, table.GetProperty("totalIXVATOWalletSavedCount").GetInt32());
            // Germany 4 is Table's two Berlin scans plus Red's Berlin and Munich ones; Table's
            // Paris scan is the fifth.
            Assert.Equal(4, Count(table.GetProperty("articleCountryWiseScanList"), "name", "Germany"));
            Assert.Equal(1, Count(table.GetProperty("articleOSWiseScanList"), "name", "iOS"));
            // All five of Table's scans fall under its label Acme.
            Assert.Equal(5, Count(table.GetProperty("articlePerformLabelWiseList"), "labelName", "Acme", "totalLabelScanCount"));
            Assert.Equal("Red", table.GetProperty("articleVariantCombinationList")[0].GetProperty("attributeValue1").GetString());
            var red = await client.GetFromJsonAsync<JsonElement>($"{report}&ArticleId={c.Table}&ArticleVariantId={c.Red}");
            // Naming the variant narrows the report to Red's own 2 scans.
            Assert.Equal(2, red.GetProperty("totalScanCount").GetInt32());
            var all = await client.GetFromJsonAsync<JsonElement>(report);
            // With no article the report covers every article of the company, 3 + 2 + 3 + 1 = 9;
            // Acme takes Table, Red and Chair (8) and Other takes Lamp (1).
            Assert.Equal(9, all.GetProperty("totalScanCount").GetInt32());
            Assert.Equal(8, Count(all.GetProperty("articlePerformLabelWiseList"), "labelName", "Acme", "totalLabelScanCount"));
            Assert.Equal(1, Count(all.GetProperty("articlePerformLabelWiseList"), "labelName", "Other", "totalLabelScanCount"));

            // One row per article or variant with its own scans: Table 3 and Red 2 appear
            // separately rather than summed into Table.
            var ranking = await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleTimeWiseScanningAnalyticReport?{CatalogRange}");
            Assert.Equal(new[] { ("Chair", 3), ("Lamp", 1), ("Red", 2), ("Table", 3) },
                ranking.EnumerateArray().Select(e => (e.GetProperty("articleName").GetString(), e.GetProperty("totalScanCount").GetInt32())).OrderBy(r => r.Item1));
            // Filtered to Table, the ranking keeps Table and its variant Red, hence two rows.
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleTimeWiseScanningAnalyticReport?{CatalogRange}&ArticleId={c.Table}")).GetArrayLength());

            var cities = await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleLocationsCountryWiseReportScansDetails?{CatalogRange}&CountryName=Germany&ArticleId={c.Table}");
            // Berlin 3 for Table is Table's two Berlin scans plus Red's one.
            Assert.Equal(3, Count(cities, "cityName", "Berlin"));
            Assert.Equal(1, Count(cities, "cityName", "Munich"));
            // The country sent in lower case still matches Germany; without an article the Berlin
            // row counts Table 2, Red 1 and Chair 3, i.e. 6.
            Assert.Equal(6, Count(await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleLocationsCountryWiseReportScansDetails?{CatalogRange}&CountryName=germany"), "cityName", "Berlin"));
            var redCities = await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleLocationsCountryWiseReportScansDetails?{CatalogRange}&CountryName=Germany&ArticleId={c.Table}&ArticleVariantId={c.Red}");
            Assert.Equal(1, Count(redCities, "cityName", "Berlin"));
            var berlin = await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleLocationsCityWiseReportScansDetails?{CatalogRange}&CountryName=Germany&CityName=Berlin&ArticleId={c.Table}");
            // The city report keeps one row per code name, so Table's 2 and Red's 1 in Berlin stay
            // apart.
            Assert.Equal(2, Count(berlin, "productName", "Table"));
            Assert.Equal(1, Count(berlin, "productName", "Red"));

            // A label's figure counts only the chosen article's (or variant's) codes.
            string labels = $"{Scans}/ArticleLabelWiseReportScansDetails?{CatalogRange}&LabelID={c.Acme}";
            // Acme with Table is Table 3 + Red 2 = 5; with the variant only Red's 2; with no
            // article all of Acme's 8.
            Assert.Equal(5, (await client.GetFromJsonAsync<JsonElement>($"{labels}&ArticleId={c.Table}"))[0].GetProperty("totalScanCount").GetInt32());
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>($"{labels}&ArticleId={c.Table}&ArticleVariantId={c.Red}"))[0].GetProperty("totalScanCount").GetInt32());
            Assert.Equal(8, (await client.GetFromJsonAsync<JsonElement>(labels))[0].GetProperty("totalScanCount").GetInt32());
            // Table is not under the Other label, so asking for both gives no row.
            Assert.Empty((await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleLabelWiseReportScansDetails?{CatalogRange}&LabelID={c.Other}&ArticleId={c.Table}")).EnumerateArray());
            // Busier codes of other labels take no place in the cap.
            Assert.Equal(1, (await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleLabelWiseReportScansDetails?{Range(new DateTime(2024, 5, 6), new DateTime(2024, 5, 7), 1)}&LabelID={c.Other}"))[0].GetProperty("totalScanCount").GetInt32());

            // A second code of Table adds its scans to Table's one row.
            string second = (await (await client.PostAsJsonAsync("api/QrCodeResourceController/CreateQrcodestring", new { UserCompanyID = company, TargetType = "articleqrcode", TargetID = c.Table, MainTargetID = c.Table, VendorId = c.Southwood })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("_id").GetString();
            // Scanned on 7 May in Paris, inside CatalogRange.
            await ScanOn(client, second, new DateTime(2024, 5, 7), "Paris", "France");
            var merged = await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleTimeWiseScanningAnalyticReport?{CatalogRange}");
            // Table's row grows from 3 to 4, so the ranking groups by article and not by code,
            // even though the new code has a different vendor.
            Assert.Equal(4, Count(merged, "articleName", "Table"));
        }

        /// <summary>
        /// Product reports mirror the article ones on a product catalogue, and also check the
        /// vendor views, the product picture, that article and product ids stay apart, and how
        /// variants with gaps are named.
        /// </summary>
        [Fact]
        public async Task ProductReports()
        {
            var (company, client) = await Company();
            var c = await Catalog(client, company, isProduct: true);
            await ScanCatalog(client, c);
            string report = $"{Scans}/ProductScanningAnalyticReport?{CatalogRange}";

            var table = await client.GetFromJsonAsync<JsonElement>($"{report}&ProductId={c.Table}");
            Assert.Equal(5, table.GetProperty("totalScanCount").GetInt32());
            // Share of saved scans in percent: 1 of Table's 5 gives 20.
            Assert.Equal(20, table.GetProperty("totalIXVATOWalletSavedPercent").GetInt32());
            Assert.Equal(1, Count(table.GetProperty("productCountryWiseScanList"), "name", "France"));
            // Each of Table's and Red's scans comes through a Nordwood code, giving 5.
            Assert.Equal(5, Count(table.GetProperty("productPerformVendorWiseList"), "vendorName", "Nordwood", "totalVendorScanCount"));
            var red = await client.GetFromJsonAsync<JsonElement>($"{report}&ProductId={c.Table}&ProductVariantId={c.Red}");
            Assert.Equal(2, red.GetProperty("totalScanCount").GetInt32());
            // Red's two scans, Berlin and Munich, are both in Germany.
            Assert.Equal(2, Count(red.GetProperty("productCountryWiseScanList"), "name", "Germany"));
            var all = await client.GetFromJsonAsync<JsonElement>(report);
            Assert.Equal(9, all.GetProperty("totalScanCount").GetInt32());
            // Lamp's single scan is Southwood's only one.
            Assert.Equal(1, Count(all.GetProperty("productPerformVendorWiseList"), "vendorName", "Southwood", "totalVendorScanCount"));

            string ranking = $"{Scans}/ProductTimeWiseScanningAnalyticReport?{CatalogRange}";
            // Filtered to Table, the ranking has Table 3 and Red 2; with the variant just Red's
            // row; unfiltered, one row for each of the four codes.
            Assert.Equal(new[] { ("Red", 2), ("Table", 3) },
                (await client.GetFromJsonAsync<JsonElement>($"{ranking}&ProductId={c.Table}")).EnumerateArray().Select(e => (e.GetProperty("productName").GetString(), e.GetProperty("totalScanCount").GetInt32())).OrderBy(r => r.Item1));
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>($"{ranking}&ProductId={c.Table}&ProductVariantId={c.Red}")).EnumerateArray().Single().GetProperty("totalScanCount").GetInt32());
            Assert.Equal(4, (await client.GetFromJsonAsync<JsonElement>(ranking)).GetArrayLength());

            string vendors = $"{Scans}/ProductVendorReportScansDetails?{CatalogRange}&VendorID={c.Nordwood}";
            var nordwood = await client.GetFromJsonAsync<JsonElement>(vendors);
            // Nordwood carries Table, Red and Chair; Chair's 3 and Red's 2 are checked here.
            Assert.Equal(3, Count(nordwood, "productName", "Chair"));
            Assert.Equal(2, Count(nordwood, "productName", "Red"));
            // With Table chosen, only Table and Red remain of Nordwood's three rows.
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>($"{vendors}&ProductId={c.Table}")).GetArrayLength());
            // With a variant, the product's own codes count too; only Table has a picture.
            var form = new MultipartFormDataContent { { new StringContent(c.Table), "targetId" }, { new StringContent("articleimage"), "fileType" }, { new ByteArrayContent(new byte[] { 1 }), "files", "table.png" } };
            // The upload answers a list of files; the first one's stored path is what the vendor
            // report should give as Table's picture.
            string picture = (await (await client.PostAsync("api/FileUpload/Create", form)).Content.ReadFromJsonAsync<JsonElement>())[0].GetProperty("filePath").GetString();
            var withVariant = (await client.GetFromJsonAsync<JsonElement>($"{vendors}&ProductId={c.Table}&ProductVariantId={c.Red}")).EnumerateArray()
                .Select(e => (e.GetProperty("productName").GetString(), e.GetProperty("totalScanCount").GetInt32(), e.GetProperty("productImagepath").GetString()));
            // Assert.Equal compares in order, so Table's row must come before Red's; Red shows an
            // empty picture path because nothing was uploaded for it.
            Assert.Equal(new[] { ("Table", 3, picture), ("Red", 2, "") }, withVariant);
            // Busier codes of other vendors take no place in the cap.
            Assert.Equal(1, Count(await client.GetFromJsonAsync<JsonElement>($"{Scans}/ProductVendorReportScansDetails?{Range(new DateTime(2024, 5, 6), new DateTime(2024, 5, 7), 1)}&VendorID={c.Southwood}"), "productName", "Lamp"));

            string countries = $"{Scans}/ProductLocationsCountryWiseReportScansDetails?{CatalogRange}&CountryName=Germany";
            // Table's Berlin 3 in the country report counts Table's two scans and Red's one; with
            // the variant chosen only Red's rows remain, among them Munich 1.
            Assert.Equal(3, Count(await client.GetFromJsonAsync<JsonElement>($"{countries}&ProductId={c.Table}"), "cityName", "Berlin"));
            var redCities = await client.GetFromJsonAsync<JsonElement>($"{countries}&ProductId={c.Table}&ProductVariantId={c.Red}");
            Assert.Equal(1, Count(redCities, "cityName", "Munich"));
            string cities = $"{Scans}/ProductLocationsCityWiseReportScansDetails?{CatalogRange}&CountryName=Germany&CityName=Berlin";
            // In the Berlin city report Chair has 3, and with Table and its variant chosen, Red
            // has 1.
            Assert.Equal(3, Count(await client.GetFromJsonAsync<JsonElement>(cities), "productName", "Chair"));
            Assert.Equal(1, Count(await client.GetFromJsonAsync<JsonElement>($"{cities}&ProductId={c.Table}&ProductVariantId={c.Red}"), "productName", "Red"));

            // An article is not a product: its id gives an empty product report.
            var article = await Catalog(client, company, isProduct: false);
            // The answer is still a report, with productId as an empty string rather than the id
            // given.
            Assert.Equal("", (await client.GetFromJsonAsync<JsonElement>($"{report}&ProductId={article.Table}")).GetProperty("productId").GetString());
            // A product's variant is not an article's: with an article scanned too, the article label report leaves it out.
            await ScanOn(client, article.TableCode, new DateTime(2024, 5, 6), "Berlin", "Germany");
            Assert.Empty((await client.GetFromJsonAsync<JsonElement>($"{Scans}/ArticleLabelWiseReportScansDetails?{CatalogRange}&LabelID={c.Acme}")).EnumerateArray());

            // Variants with a gap among their values keep a row each, named by the values set.
            foreach (var (first, third) in new[] { ("Oak", "Large"), ("Pine", "Small") })
            {
                // Each variant sets its first and third values but leaves the second unset.
                string variant = (await (await client.PostAsJsonAsync("api/AttributeValueMap/Create", new { UserCompanyID = company, ArticleID = c.Table, AttributeValue1 = first, AttributeValue3 = third })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("_id").GetString();
                // The variant's code is made directly so it carries Nordwood as vendor and Table
                // as main target.
                string code = (await (await client.PostAsJsonAsync("api/QrCodeResourceController/CreateQrcodestringproduct", new { UserCompanyID = company, TargetType = "productqrcodeattributes", TargetID = variant, MainTargetID = c.Table, CombinationId = variant, VendorId = c.Nordwood })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("_id").GetString();
                await ScanOn(client, code, new DateTime(2024, 5, 6), "Berlin", "Germany");
            }
            var gaps = await client.GetFromJsonAsync<JsonElement>($"{Scans}/VendorWiseScansDetails?{CatalogRange}&VendorID={c.Nordwood}");
            // The names join only the values set, Oak/Large rather than a name with an empty
            // middle part, and the two variants of Table keep separate rows with one scan each.
            Assert.Equal((1, 1), (Count(gaps, "productName", "Oak/Large"), Count(gaps, "productName", "Pine/Small")));
        }

        /// <summary>
        /// The company dashboard mixes the product catalogue's scans with scans of personal codes
        /// in a category, and checks the totals, the category, location, label and vendor
        /// drill-downs, the PageCount cap and bad input.
        /// </summary>
        [Fact]
        public async Task CompanyDashboard()
        {
            var (company, client) = await Company();
            var (shops, subs) = await Category(client, company, "Shops", "Bakery", "Butcher");
            string bread = await PersonalCode(client, company, "Bread", shops, subs[0]);
            string meat = await PersonalCode(client, company, "Meat", shops, subs[1]);
            var c = await Catalog(client, company, isProduct: true);
            await ScanCatalog(client, c);
            DateTime day1 = new DateTime(2024, 5, 6);
            // Personal code scans: Bread twice on 6 May (one saved), Meat once on 7 May, all in
            // Germany.
            await ScanOn(client, bread, day1, "Berlin", "Germany", saved: true);
            await ScanOn(client, bread, day1, "Hamburg", "Germany");
            await ScanOn(client, meat, day1.AddDays(1), "Berlin", "Germany");

            var dashboard = await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalytics?{CatalogRange}");
            // 12 = 9 catalogue scans in range + 3 personal ones; the wallet's 2 are Table's saved
            // scan and Bread's.
            Assert.Equal(12, dashboard.GetProperty("totalScanCount").GetInt32());
            Assert.Equal(2, dashboard.GetProperty("totalWalletSavedCout").GetInt32());
            // Germany 11 is every in-range scan except Table's Paris one.
            Assert.Equal(11, Count(dashboard.GetProperty("countryWiseScanList"), "name", "Germany"));
            Assert.Equal(2, Count(dashboard.GetProperty("bestScanWiseList"), "productName", "Bread", "totalBestScanCount"));
            // Shops 3 = Bread 2 + Meat 1.
            Assert.Equal(3, Count(dashboard.GetProperty("categoryWiseList"), "categoryName", "Shops", "totalBestScanCount"));
            // Acme and Nordwood each cover Table 3, Red 2 and Chair 3, i.e. 8.
            Assert.Equal(8, Count(dashboard.GetProperty("bestPerformLabelWiseList"), "labelName", "Acme", "totalVendorScanCount"));
            Assert.Equal(8, Count(dashboard.GetProperty("bestPerformVendorWiseList"), "vendorName", "Nordwood", "totalVendorScanCount"));
            // The time chart answers two entries, each carrying its own list of values.
            Assert.Equal(2, dashboard.GetProperty("timeWiseScanList").GetArrayLength());
            // One day: Table and Bread twice each are 4 returning scans, in the day's point and in the extra one.
            var oneDay = await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalytics?{Range(day1, day1)}");
            // On 6 May alone the in-range scans are Table 2, Red 1, Lamp 1 and Bread 2; the second
            // entry holds two points, both 4.
            Assert.Equal(new[] { 4, 4 }, oneDay.GetProperty("timeWiseScanList")[1].GetProperty("values").EnumerateArray().Select(v => v.GetProperty("y").GetInt32()));

            var byCategory = await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalyticsCategoryWiseScanning?{CatalogRange}&CategoryID={shops}");
            // Bakery 2 comes from Bread, Butcher 1 from Meat.
            Assert.Equal(2, Count(byCategory, "subCategoryName", "Bakery"));
            Assert.Equal(1, Count(byCategory, "subCategoryName", "Butcher"));
            var bySub = await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalyticsSubCategoryWiseScanning?{CatalogRange}&CategoryID={shops}&subCategoryID={subs[1]}");
            Assert.Equal(1, Count(bySub, "productName", "Meat"));

            var cities = await client.GetFromJsonAsync<JsonElement>($"{Scans}/LocationsCountryWiseScansDetails?{CatalogRange}&CountryName=Germany");
            // Berlin 8 = Table 2 + Red 1 + Chair 3 + Bread 1 + Meat 1; Hamburg 2 = Lamp + Bread.
            Assert.Equal(8, Count(cities, "cityName", "Berlin"));
            Assert.Equal(2, Count(cities, "cityName", "Hamburg"));
            var berlin = await client.GetFromJsonAsync<JsonElement>($"{Scans}/LocationsCityWiseScansDetails?{CatalogRange}&CountryName=Germany&cityName=Berlin");
            // Rows are per code name: Chair's three Berlin scans, and Meat's one.
            Assert.Equal(3, Count(berlin, "productName", "Chair"));
            Assert.Equal(1, Count(berlin, "productName", "Meat"));

            Assert.Equal(8, (await client.GetFromJsonAsync<JsonElement>($"{Scans}/LabelWiseScansDetails?{CatalogRange}&LabelID={c.Acme}"))[0].GetProperty("totalScanCount").GetInt32());
            var nordwood = await client.GetFromJsonAsync<JsonElement>($"{Scans}/VendorWiseScansDetails?{CatalogRange}&VendorID={c.Nordwood}");
            // Nordwood's rows include Table 3 and Red 2.
            Assert.Equal(3, Count(nordwood, "productName", "Table"));
            Assert.Equal(2, Count(nordwood, "productName", "Red"));

            // PageCount as the screen sends it caps the codes ranked; a missing category or an
            // unparsable date gives an empty answer.
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalytics?{Range(day1, day1.AddDays(1), 2)}")).GetProperty("bestScanWiseList").GetArrayLength());
            Assert.Empty((await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalyticsCategoryWiseScanning?{CatalogRange}&CategoryID=")).EnumerateArray());
            // StartDate=someday cannot be parsed; GetFromJsonAsync would throw on an error status,
            // so the route answers success with a total of 0.
            Assert.Equal(0, (await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalytics?StartDate=someday&EndDate=2024-05-07&PageCount=10")).GetProperty("totalScanCount").GetInt32());
            // The cap counts the rows listed, so busier codes elsewhere take no place; a day's
            // visitors count every code of the day.
            string top = Range(day1, day1.AddDays(1), 1);
            // With the cap at 1, Chair's and Table's three scans elsewhere do not push Bakery's 2
            // out of the Shops answer.
            Assert.Equal(2, Count(await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalyticsCategoryWiseScanning?{top}&CategoryID={shops}"), "subCategoryName", "Bakery"));
            Assert.Equal(1, Count(await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalyticsSubCategoryWiseScanning?{top}&CategoryID={shops}&subCategoryID={subs[1]}"), "productName", "Meat"));
            Assert.Equal(1, Count(await client.GetFromJsonAsync<JsonElement>($"{Scans}/VendorWiseScansDetails?{top}&VendorID={c.Southwood}"), "productName", "Lamp"));
            // Without a start date the vendor's figures run from the first scan.
            Assert.Equal(1, Count(await client.GetFromJsonAsync<JsonElement>($"{Scans}/VendorWiseScansDetails?EndDate=2024-05-07&PageCount=10&VendorID={c.Southwood}"), "productName", "Lamp"));
            // Capped at 1, the Other label still shows Lamp's 1.
            Assert.Equal(1, (await client.GetFromJsonAsync<JsonElement>($"{Scans}/LabelWiseScansDetails?{top}&LabelID={c.Other}"))[0].GetProperty("totalScanCount").GetInt32());
            // The cap of 1 leaves the visitor series at 4 and 4, the same as uncapped.
            Assert.Equal(new[] { 4, 4 }, (await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalytics?{Range(day1, day1, 1)}")).GetProperty("timeWiseScanList")[1].GetProperty("values").EnumerateArray().Select(v => v.GetProperty("y").GetInt32()));
            // Personal codes of the category keep a row each, also without a sub-category.
            string jam = await PersonalCode(client, company, "Jam", shops), honey = await PersonalCode(client, company, "Honey", shops);
            await ScanOn(client, jam, day1, "Berlin", "Germany");
            await ScanOn(client, honey, day1, "Berlin", "Germany");
            var shopRows = await client.GetFromJsonAsync<JsonElement>($"{Scans}/DashboardAnalyticsCategoryWiseScanning?{CatalogRange}&CategoryID={shops}");
            // Both scans are on 6 May, inside CatalogRange, so each row shows 1.
            Assert.Equal((1, 1), (Count(shopRows, "productName", "Jam"), Count(shopRows, "productName", "Honey")));
        }

        /// <summary>
        /// The landing page's branding lookup, for a personal code and for a sub-user's article,
        /// before and after the account buys a plan with white labelling, and for codes with no
        /// live owner.
        /// </summary>
        [Fact]
        public async Task LandingPageBranding()
        {
            // The account with its logo, labelling name and publish flags, and a sub-user of it; at
            // first it has its trial package, which gives neither white labelling nor branding.
            string email = Email("anna");
            var (owner, ownerClient) = await Company(email);
            // The profile update sets the logo path the page later returns.
            await Profile(ownerClient, owner, new { Email = email, Name = "Anna", LogoPath = "https://logo/anna.png" });
            // The labelling name is URL-escaped because of its apostrophe and space; branding is
            // published and the tag line is not.
            Assert.True(await ownerClient.GetFromJsonAsync<bool>($"api/UserCompany/UpdateWhiteLabelling?id={owner}&WhiteLabellingName={Uri.EscapeDataString("Anna's Shop")}&IsPublishedBarding=true&IsPublishedTagLine=false"));
            var request = new HttpRequestMessage(HttpMethod.Post, "api/UserCompany/CreateSubLogInUser") { Content = JsonContent.Create(new { Email = Email("ben"), Name = "Ben", Password = "Secret-1", ParentID = owner, IsWeb = true }) };
            // Besides the owner's client, this route takes an accesstoken header from the factory.
            request.Headers.Add("accesstoken", await factory.Token());
            var created = await (await ownerClient.SendAsync(request)).Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal("Success", Outcome(created));
            // The sub-user's id serves as a company id below, so its catalogue belongs to the
            // sub-user.
            string subUser = created.GetProperty("_id").GetString();
            string door = await PersonalCode(ownerClient, owner, "Door");
            // The sub-user's own client and id build this catalogue.
            var catalog = await Catalog(await factory.Client(subUser), subUser, isProduct: false);
            // A code whose owner's account has since been deleted.
            var (stranger, strangerClient) = await Company();
            string strangerCode = await PersonalCode(strangerClient, stranger, "Gate");
            // The delete answers true; the code it owned is looked up after its owner is gone.
            Assert.True(await strangerClient.DeleteFromJsonAsync<bool>($"api/UserCompany/Delete?id={stranger}"));

            // A client from CreateClient, not from the factory's Client helper, stands for the
            // public page.
            HttpClient page = factory.CreateClient();
            foreach (var (id, type) in new[] { (door, "personal"), (catalog.Table, "article") })
            {
                // For the sub-user's article too the answer names the owner, so branding comes
                // from the parent account.
                var branding = await page.GetFromJsonAsync<JsonElement>($"{Scans}/GetBrandingLogoandWhiteLabelling?id={id}&rendername=details&ProductType={type}");
                Assert.Equal(owner, branding.GetProperty("userid").GetString());
                Assert.Equal("Anna's Shop", branding.GetProperty("labellingName").GetString());
                Assert.Equal("https://logo/anna.png", branding.GetProperty("brandingLogo").GetString());
                Assert.True(branding.GetProperty("isPublishedBarding").GetBoolean());
                Assert.False(branding.GetProperty("isPublishedTagLine").GetBoolean());
                Assert.False(branding.GetProperty("isWhiteLabelling").GetBoolean());
                Assert.False(branding.GetProperty("isYourBranding").GetBoolean());
            }
            // Once the account buys a plan with white labelling and branding, the page shows them.
            await BuyPlan(owner, "Branded", 29.90m, whiteLabelling: true);
            // The plan was bought with whiteLabelling true, which BuyPlan sends as both
            // IsWhiteLabelling and IsYourBranding, and both flags now come back true.
            var branded = await page.GetFromJsonAsync<JsonElement>($"{Scans}/GetBrandingLogoandWhiteLabelling?id={catalog.Table}&rendername=details&ProductType=article");
            Assert.True(branded.GetProperty("isWhiteLabelling").GetBoolean());
            Assert.True(branded.GetProperty("isYourBranding").GetBoolean());
            // A code whose owner's account is deleted, or an id the page got wrong, has no branding.
            foreach (var url in new[] { $"id={strangerCode}&ProductType=personal", $"id={NewId()}&ProductType=personal" })
                Assert.Null((await page.GetFromJsonAsync<JsonElement>($"{Scans}/GetBrandingLogoandWhiteLabelling?rendername=details&{url}")).GetProperty("userid").GetString());
        }

        /// <summary>
        /// A plan made through the package catalogue and bought for cash by the company, the way
        /// the package routes sell one (the purchase replaces its trial package). Answers the plan's id.
        /// </summary>
        private async Task<string> BuyPlan(string company, string name, decimal price, bool whiteLabelling)
        {
            // A client with no company id serves for the package catalogue; the company's own
            // client makes the purchase.
            HttpClient admin = await factory.Client(), client = await factory.Client(company);
            // The EUR currency record is read straight from the GenericListing collection because
            // the price list needs its id; First throws if it is absent.
            string eur = Collection("GenericListing").Find(new BsonDocument { { "Category", "Currency" }, { "Name", "EUR" } }).First()["_id"].AsObjectId.ToString();
            var plan = await (await admin.PostAsJsonAsync("api/SystemPackage/CreateNewPackage", new
            {
                CategoryId = "plans", PackageName = name, IsWeb = true, IsMonthly = true, IsCustom = false, IsWhiteLabelling = whiteLabelling, IsYourBranding = whiteLabelling,
                DynamicQrCodeCount = 100, StaticQrCodeCount = 100, MonthlyScanCount = 1000, CreatedBy = "admin", PackagePriceList = new[] { new { CurrencyID = eur, Price = price } },
            })).Content.ReadFromJsonAsync<JsonElement>();
            string planId = plan.GetProperty("_id").GetString();
            // The price id is read back from the package's currency list; with one price given,
            // entry 0 is the EUR one.
            string priceId = (await admin.GetFromJsonAsync<JsonElement>($"api/SystemPackage/GetPackageDetailWithCurrencyList?systemPackageId={planId}")).GetProperty("currencyList")[0].GetProperty("value").GetString();
            var bought = await (await client.PostAsJsonAsync("api/UserPackage/CreateCashPayment", new { UserCompanyID = company, SystemPackageId = planId, SystemPackagePriceId = priceId, IsWeb = true, IsCash = true })).Content.ReadFromJsonAsync<JsonElement>();
            // A purchase that does not answer Success stops the calling test here.
            Assert.Equal("Success", Outcome(bought));
            return planId;
        }

        /// <summary>
        /// Without a body the call is a GET on the route, with one a POST of the body as JSON;
        /// either way the JSON answer is returned.
        /// </summary>
        private async Task<JsonElement> App(HttpClient app, string route, object body = null) =>
            body == null
                ? await app.GetFromJsonAsync<JsonElement>($"{Scans}/{route}")
                : await (await app.PostAsJsonAsync($"{Scans}/{route}", body)).Content.ReadFromJsonAsync<JsonElement>();

        /// <summary>
        /// The API's outcome field; the tests compare it with Success or Error.
        /// </summary>
        private static string Outcome(JsonElement response) => response.GetProperty("responseType").GetString();

        /// <summary>
        /// The app's scan history: saving scans for a user or a guest, the day-grouped list,
        /// reading and changing entries, the owner's wallet figure, isolation between users and
        /// deletion.
        /// </summary>
        [Fact]
        public async Task AppScanHistoryAndWallet()
        {
            var (owner, ownerClient) = await Company();
            string menu = await PersonalCode(ownerClient, owner, "Menu");
            string user = await AppUser();
            HttpClient app = await factory.Client(user);
            // 10:00 UTC on 1 June and on 3 June.
            DateTime june1 = new DateTime(2024, 6, 1, 10, 0, 0, DateTimeKind.Utc), june3 = june1.AddDays(2);
            string first = (await App(app, "AppCreateQrCodeScanHistory", new { UserCompanyID = user, QrCodeID = menu, HistoryName = "Lunch", ScanDate = june1, City = "Berlin", Country = "Germany", DeviceOS = "Android" })).GetProperty("_id").GetString();
            string second = (await App(app, "AppCreateQrCodeScanHistory", new { UserCompanyID = user, QrCodeID = menu, HistoryName = "Dinner", ScanDate = june3, City = "Bonn", Country = "Germany" })).GetProperty("_id").GetString();
            // A third scan two hours after the second, with no name, city or OS, so 3 June holds
            // two entries.
            await App(app, "AppCreateQrCodeScanHistory", new { UserCompanyID = user, QrCodeID = menu, ScanDate = june3.AddHours(2) });
            // Without the app user nothing is saved to a history; a guest's scan is saved without one.
            Assert.Equal("Error", Outcome(await App(app, "AppCreateQrCodeScanHistory", new { QrCodeID = menu })));
            // The guest route answers Success, and the document it stores has BSON null as
            // UserCompanyID.
            var guest = await App(app, "AppCreateQrCodeScanHistoryWithOutUserCompanyId", new { QrCodeID = menu, City = "Kiel" });
            Assert.Equal("Success", Outcome(guest));
            Assert.Equal(BsonNull.Value, Collection("QRCodeScanHistory").Find(new BsonDocument("_id", ObjectId.Parse(guest.GetProperty("_id").GetString()))).First()["UserCompanyID"]);

            var history = await App(app, "AppGetAllScanHistoryList");
            // The list groups the user's scans by day, newest first: 3 June with 2 and 1 June with
            // 1; the guest scan is not among them.
            Assert.Equal(new[] { (new DateTime(2024, 6, 3), 2), (new DateTime(2024, 6, 1), 1) },
                history.EnumerateArray().Select(d => (d.GetProperty("currentDate").GetDateTime().Date, d.GetProperty("qrCodeScanHistoryList").GetArrayLength())));
            var read = await App(app, $"AppbyID?id={first}");
            Assert.Equal("Lunch", read.GetProperty("historyName").GetString());
            // The entry carries the owner of the scanned code and the code's target type.
            Assert.Equal(owner, read.GetProperty("productUserCompanyID").GetString());
            Assert.Equal("PersonalQrCode", read.GetProperty("targetType").GetString());

            // These three updates take their values on the query string and go through App as
            // GETs.
            Assert.Equal("Success", Outcome(await App(app, $"AppUpdateQrCodeScanHistoryName?id={first}&historyName=Brunch")));
            Assert.Equal("Success", Outcome(await App(app, $"AppUpdateQrCodeScanHistoryIsWishList?id={first}&isMywishlist=true")));
            Assert.Equal("Success", Outcome(await App(app, $"AppUpdateQrCodeScanHistoryIsSavedToIXVATOWallet?id={first}&isSavedToIXVATOWallet=true")));
            read = await App(app, $"AppbyID?id={first}");
            Assert.Equal("Brunch", read.GetProperty("historyName").GetString());
            Assert.True(read.GetProperty("isMywishlist").GetBoolean());
            // The owner's report counts the scan saved to the IXVATO wallet.
            var report = await ownerClient.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalQrCodeScanningAnalyticReport?{Range(june1, june1)}&PersonalQrCodeId={menu}");
            // Range(june1, june1) covers 1 June only, where the Lunch entry, now marked saved, is
            // the one scan.
            Assert.Equal(1, report.GetProperty("totalIXVATOWalletSavedCount").GetInt32());

            // A PUT that changes several fields at once and answers the updated record with the
            // same id.
            var update = await (await app.PutAsJsonAsync($"{Scans}/AppUpdateQrCodeScanHistory?id={second}", new { UserCompanyID = user, HistoryName = "Late dinner", City = "Hamburg", Country = "Germany", IsMywishlist = true })).Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal(second, update.GetProperty("_id").GetString());
            Assert.Equal("Hamburg", (await App(app, $"AppbyID?id={second}")).GetProperty("city").GetString());

            // Another user can neither read, change nor delete this user's history.
            HttpClient other = await factory.Client(await AppUser());
            // Another user's read answers a record with a null _id instead of this user's entry.
            Assert.Null((await App(other, $"AppbyID?id={first}")).GetProperty("_id").GetString());
            Assert.Equal("Error", Outcome(await App(other, $"AppUpdateQrCodeScanHistoryIsWishList?id={first}&isMywishlist=false")));
            Assert.Equal("Error", Outcome(await App(other, $"AppDelete?id={first}")));

            Assert.Equal("Success", Outcome(await App(app, $"AppDelete?id={second}")));
            // After Dinner is deleted, the list holds the renamed Lunch entry and the nameless 3
            // June scan: 2.
            Assert.Equal(2, (await App(app, "AppGetAllScanHistoryList")).EnumerateArray().Sum(d => d.GetProperty("qrCodeScanHistoryList").GetArrayLength()));
            var gone = await (await app.PutAsJsonAsync($"{Scans}/AppUpdateQrCodeScanHistory?id={second}", new { UserCompanyID = user, HistoryName = "x" })).Content.ReadFromJsonAsync<JsonElement>();
            // Updating the deleted entry answers the not-found message.
            Assert.Equal("Data is Not Found.", gone.GetProperty("message").GetString());
        }

        /// <summary>
        /// Maintenance routes over the whole scan collection: clearing the wallet flag on every
        /// scan, then deleting every scan, both answering Error once nothing is left.
        /// </summary>
        [Fact]
        public async Task Upkeep()
        {
            var (company, client) = await Company();
            string code = await PersonalCode(client, company, "Poster");
            DateTime day = new DateTime(2024, 7, 1);
            // Two saved scans and one unsaved, all on 1 July.
            await ScanOn(client, code, day, "Berlin", "Germany", saved: true);
            await ScanOn(client, code, day, "Berlin", "Germany", saved: true);
            await ScanOn(client, code, day, "Bonn", "Germany");
            string report = $"{Scans}/PersonalQrCodeScanningAnalyticReport?{Range(day, day)}&PersonalQrCodeId={code}";
            Assert.Equal(2, (await client.GetFromJsonAsync<JsonElement>(report)).GetProperty("totalIXVATOWalletSavedCount").GetInt32());

            // The route takes no company or code, and afterwards no live scan in the collection is
            // marked saved, not only this company's.
            Assert.Equal("Success", Outcome(await client.GetFromJsonAsync<JsonElement>($"{Scans}/QrCodeScanUpdateIsSavedToIXVATO")));
            Assert.Equal(0, Collection("QRCodeScanHistory").CountDocuments(new BsonDocument { { "IsSavedToIXVATO", true }, { "IsDeleted", false } }));
            var after = await client.GetFromJsonAsync<JsonElement>(report);
            // The scans stay (3) and only the saved count drops to 0.
            Assert.Equal((3, 0), (after.GetProperty("totalScanCount").GetInt32(), after.GetProperty("totalIXVATOWalletSavedCount").GetInt32()));

            Assert.Equal("Success", Outcome(await (await client.DeleteAsync($"{Scans}/DeleteAllQrCodeScanHistoryDetail")).Content.ReadFromJsonAsync<JsonElement>()));
            // Afterwards no document with IsDeleted false remains, so this company's report falls
            // to 0.
            Assert.Equal(0, Collection("QRCodeScanHistory").CountDocuments(new BsonDocument("IsDeleted", false)));
            Assert.Equal(0, (await client.GetFromJsonAsync<JsonElement>(report)).GetProperty("totalScanCount").GetInt32());
            // With nothing left, both say so.
            Assert.Equal("Error", Outcome(await (await client.DeleteAsync($"{Scans}/DeleteAllQrCodeScanHistoryDetail")).Content.ReadFromJsonAsync<JsonElement>()));
            Assert.Equal("Error", Outcome(await client.GetFromJsonAsync<JsonElement>($"{Scans}/QrCodeScanUpdateIsSavedToIXVATO")));
        }

        /// <summary>
        /// Super-admin reports across companies: scan, wallet and code totals by range and by
        /// country, then plan sales by country and buyer.
        /// </summary>
        [Fact]
        public async Task PlatformReports()
        {
            // Companies that signed up and gave Germany and the United Kingdom as their country, and a super admin.
            string Country(string name) => Collection("GenericListing").Find(new BsonDocument { { "Category", "Country" }, { "Name", name } }).First()["_id"].AsObjectId.ToString();
            string germanEmail = Email("de"), britishEmail = Email("uk");
            var (german, germanClient) = await Company(germanEmail);
            var (british, britishClient) = await Company(britishEmail);
            // Each profile stores its country as the GenericListing id, which the country-wise
            // code and sales reports group by.
            await Profile(germanClient, german, new { Email = germanEmail, Name = "Germany", Country = Country("Germany") });
            await Profile(britishClient, british, new { Email = britishEmail, Name = "United Kingdom", Country = Country("United Kingdom") });
            // The superadmin role's id is read from the Role collection and given to a new account
            // made through the client with no company id; that account's client runs the reports.
            string superAdminRole = Collection("Role").Find(new BsonDocument("RoleName", "superadmin")).First()["_id"].ToString();
            var root = await (await factory.Client()).PostAsJsonAsync("api/UserCompany/Create", new { Email = Email("root"), Name = "Root", RoleId = superAdminRole, IsActive = true });
            HttpClient admin = await factory.Client((await root.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("_id").GetString());
            // The screen sends the local midnight of each day as UTC (here one hour ahead).
            static string Day(DateTime d) => d.AddHours(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            // Day moves a date to one hour before its midnight, e.g. 10 Feb 2021 gives
            // 2021-02-09T23:00:00.000Z.
            DateTime today = DateTime.UtcNow.Date;
            string todayRange = $"StartDate={Day(today)}&EndDate={Day(today)}";
            // Code totals are read before the new codes are made so the later check compares by
            // difference; the figure uses today's range as the screen does.
            long codesBefore = (await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminQrCodeAndScanIxvatoWallet?{todayRange}")).GetProperty("totalQrcode").GetInt64();
            // A company that is not a super admin gets no report.
            Assert.Empty(await (await germanClient.GetAsync($"api/SuperAdmin/SuperAdminQrCodeAndScanIxvatoWallet?{todayRange}")).Content.ReadAsStringAsync());

            string a = await PersonalCode(germanClient, german, "A"), b = await PersonalCode(germanClient, german, "B");
            string c = await PersonalCode(britishClient, british, "C");
            DateTime feb10 = new DateTime(2021, 2, 10), feb11 = feb10.AddDays(1);
            // In range (10 and 11 Feb): A twice in Berlin (one saved), B in London (saved), C in
            // Paris; C's saved scan on 12 Feb falls outside.
            await ScanOn(germanClient, a, feb10, "Berlin", "Germany", saved: true);
            await ScanOn(germanClient, a, feb10, "Berlin", "Germany");
            await ScanOn(germanClient, b, feb11, "London", "United Kingdom", saved: true);
            await ScanOn(britishClient, c, feb11, "Paris", "France");
            await ScanOn(britishClient, c, feb11.AddDays(1), "Paris", "France", saved: true);
            string range = $"StartDate={Day(feb10)}&EndDate={Day(feb11)}";

            var totals = await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminQrCodeAndScanIxvatoWallet?{range}");
            // 4 scans and 2 wallet saves in range.
            Assert.Equal((4L, 2L), (totals.GetProperty("totalScans").GetInt64(), totals.GetProperty("totalIXVATOWallet").GetInt64()));
            // The three new codes raise today's code count by 3, whatever their scans' dates.
            Assert.Equal(codesBefore + 3, (await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminQrCodeAndScanIxvatoWallet?{todayRange}")).GetProperty("totalQrcode").GetInt64());
            var scans = await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminCountryWiseScanDetail?{range}");
            // Scans group by the country given on each scan: Germany 2 from A, France 1 from C.
            Assert.Equal(2, Count(scans, "scansCountryName", "Germany", "totalScans"));
            Assert.Equal(1, Count(scans, "scansCountryName", "France", "totalScans"));
            var saved = await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminCountryWiseScanSavedDetail?{range}");
            // B belongs to the German company but was saved in London and counts under United
            // Kingdom, so saves also group by the scan's country.
            Assert.Equal(new[] { ("Germany", 1L), ("United Kingdom", 1L) }, saved.EnumerateArray().Select(e => (e.GetProperty("walletCountry").GetString(), e.GetProperty("totalwallet").GetInt64())).OrderBy(e => e.Item1));
            var codes = await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminQrCodeCountryWiseDetail?{todayRange}");
            // Codes group by the owning company's country: A and B under Germany, C under United
            // Kingdom.
            Assert.Equal(2, Count(codes, "qrCodesCountryName", "Germany", "totalQrCodes"));
            Assert.Equal(1, Count(codes, "qrCodesCountryName", "United Kingdom", "totalQrCodes"));
            // Without dates the totals cover all scans, at least this test's five.
            Assert.True((await admin.GetFromJsonAsync<JsonElement>("api/SuperAdmin/SuperAdminQrCodeAndScanIxvatoWallet")).GetProperty("totalScans").GetInt64() >= 5);

            // Sales: the German company buys a plan for cash; the reports count plans that run over
            // the whole range, so the range is the next days.
            string soon = $"StartDate={Day(today.AddDays(1))}&EndDate={Day(today.AddDays(3))}";
            // Sales are read before the purchase, so the check compares by difference over the
            // coming days.
            decimal salesBefore = (await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminSalesDetail?{soon}")).GetProperty("totalSale").GetDecimal();
            string plan = await BuyPlan(german, "Gold", 50m, whiteLabelling: false);
            var sales = await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminSalesDetail?{soon}");
            Assert.Equal(salesBefore + 50m, sales.GetProperty("totalSale").GetDecimal());
            // VAT is a tenth of the total sale; e.g. 50 gives 5.
            Assert.Equal(sales.GetProperty("totalSale").GetDecimal() / 10, sales.GetProperty("totalIncludedVAT").GetDecimal());
            var users = await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminDashboardUserDetails?{soon}");
            // The plan's row counts the German company as its one active user.
            Assert.Equal(1, Count(users.GetProperty("superAdminPackageslist"), "packagesID", plan, "activeTotalUser"));
            // Without dates every plan is listed, monthly ones marked as such.
            var allTime = await admin.GetFromJsonAsync<JsonElement>("api/SuperAdmin/SuperAdminDashboardUserDetails");
            Assert.True(allTime.GetProperty("superAdminPackageslist").EnumerateArray().Single(p => p.GetProperty("packagesID").GetString() == plan).GetProperty("isMonthly").GetBoolean());
            var byCountry = await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminPackageIDByCountryDetailAndUser?PackageID={plan}&{soon}");
            // The first country row for the plan: Germany, 1 buyer, 50 in total.
            Assert.Equal(("Germany", 1, 50m), (byCountry[0].GetProperty("packageCountryName").GetString(), byCountry[0].GetProperty("totalUser").GetInt32(), byCountry[0].GetProperty("totalPriceValue").GetDecimal()));
            var buyers = await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/GetUserDetailbyCountryIdAndPackageId?PackageId={plan}&CountryId={Country("Germany")}&{soon}");
            Assert.Equal(german, buyers.EnumerateArray().Single().GetProperty("userCompanyId").GetString());
            Assert.Contains((await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/GetCountryWiseSalesDetail?{soon}")).EnumerateArray(), e => e.GetProperty("countryName").GetString() == "Germany");
            // Nothing was bought in 2021.
            Assert.Equal(0m, (await admin.GetFromJsonAsync<JsonElement>($"api/SuperAdmin/SuperAdminSalesDetail?{range}")).GetProperty("totalSale").GetDecimal());
            // Without the userCompanyID header the reports answer nothing.
            Assert.Equal("", await (await factory.Client()).GetStringAsync($"api/SuperAdmin/SuperAdminCountryWiseScanDetail?{range}"));
        }

        /// <summary>
        /// Personal-code reports: per-code and company totals, visitor labels, location and
        /// category drill-downs, case-insensitive places, company isolation and the PageCount cap
        /// on countries.
        /// </summary>
        [Fact]
        public async Task PersonalCodeReports()
        {
            var (company, client) = await Company();
            var (shops, subs) = await Category(client, company, "Shops", "Bakery", "Butcher");
            string bread = await PersonalCode(client, company, "Bread", shops, subs[0]);
            string cake = await PersonalCode(client, company, "Cake", shops, subs[0]);
            string meat = await PersonalCode(client, company, "Meat", shops, subs[1]);
            DateTime day1 = new DateTime(2024, 5, 6), day2 = day1.AddDays(1), before = day1.AddDays(-1);
            // In range (6 and 7 May): Bread 4 (Berlin 2, Munich, Paris; one saved; Android 2, iOS
            // 1), Cake 1 in Berlin with its country spelt germany, Meat 1 in Hamburg; Bread's 5
            // May scan falls outside.
            await ScanOn(client, bread, day1, "Berlin", "Germany", saved: true, os: "Android");
            await ScanOn(client, bread, day1, "Berlin", "Germany", os: "iOS");
            await ScanOn(client, bread, day2, "Munich", "Germany", os: "Android");
            await ScanOn(client, bread, day2, "Paris", "France");
            await ScanOn(client, cake, day2, "Berlin", "germany");
            await ScanOn(client, meat, day1, "Hamburg", "Germany");
            await ScanOn(client, bread, before, "Berlin", "Germany");
            string range = Range(day1, day2);

            var one = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalQrCodeScanningAnalyticReport?{range}&PersonalQrCodeId={bread}");
            // 4 of Bread's 5 scans are in range, and 1 saved of 4 gives 25 percent.
            Assert.Equal(4, one.GetProperty("totalScanCount").GetInt32());
            Assert.Equal(1, one.GetProperty("totalIXVATOWalletSavedCount").GetInt32());
            Assert.Equal(25, one.GetProperty("totalIXVATOWalletSavedPercent").GetInt32());
            Assert.Equal("Bakery", one.GetProperty("subCategoryName").GetString());
            // Germany 3 = Berlin 2 + Munich.
            Assert.Equal(3, Count(one.GetProperty("personalQrCodeCountryWiseScanList"), "name", "Germany"));
            Assert.Equal(2, Count(one.GetProperty("personalOSWiseScanList"), "name", "Android"));
            var all = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalQrCodeScanningAnalyticReport?{range}");
            // 6 = Bread 4 + Cake 1 + Meat 1, all in Shops.
            Assert.Equal(6, all.GetProperty("totalScanCount").GetInt32());
            Assert.Equal(6, Count(all.GetProperty("personalQrCodeCategoryWiseScanList"), "categoryID", shops, "totalBestScanCount"));

            var ranking = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalTimeWiseScanningAnalyticReport?{range}");
            // The test orders by count, then name; Bread with 4 scans is labelled returning
            // visitors and the codes with one scan new visitors.
            Assert.Equal(new[] { ("Bread", 4, "Returning visitors"), ("Cake", 1, "New visitors"), ("Meat", 1, "New visitors") },
                ranking.EnumerateArray().Select(e => (e.GetProperty("personalName").GetString(), e.GetProperty("totalScanCount").GetInt32(), e.GetProperty("visitorName").GetString())).OrderByDescending(r => r.Item2).ThenBy(r => r.Item1));
            Assert.Equal(4, (await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalTimeWiseScanningAnalyticReport?{range}&PersonalQrCodeId={bread}"))[0].GetProperty("totalScanCount").GetInt32());

            var cities = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalLocationsCountryWiseReportScansDetails?{range}&CountryName=Germany");
            // Berlin 3 includes Cake's scan, whose country was sent as germany, so the country
            // match ignores case.
            Assert.Equal(3, Count(cities, "cityName", "Berlin"));
            Assert.Equal(1, Count(cities, "cityName", "Hamburg"));
            var breadCities = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalLocationsCountryWiseReportScansDetails?{range}&CountryName=Germany&PersonalQrCodeId={bread}");
            Assert.Equal(2, Count(breadCities, "cityName", "Berlin"));
            var berlin = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalLocationsCityWiseReportScansDetails?{range}&CountryName=Germany&CityName=Berlin");
            Assert.Equal(2, Count(berlin, "productName", "Bread"));
            Assert.Equal(1, Count(berlin, "productName", "Cake"));

            var bySub = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalQrCodeCategoryWiseReportScansDetails?{range}&CategoryID={shops}");
            // Bakery 5 = Bread 4 + Cake 1; Butcher 1 = Meat.
            Assert.Equal(5, Count(bySub, "subCategoryName", "Bakery"));
            Assert.Equal(1, Count(bySub, "subCategoryName", "Butcher"));
            var bakery = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalQrCodeSubCategoryWiseReportScansDetails?{range}&CategoryID={shops}&SubCategoryID={subs[0]}");
            Assert.Equal(5, bakery.EnumerateArray().Sum(e => e.GetProperty("totalScanCount").GetInt32()));

            // A city spelt in another case shares its row, and scans with no city have one of their own.
            await ScanOn(client, meat, day2, "berlin", "Germany");
            await ScanOn(client, meat, day2, "", "Germany");
            var mixed = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalLocationsCountryWiseReportScansDetails?{range}&CountryName=Germany");
            Assert.Equal(new[] { ("", 1), ("Berlin", 4), ("Hamburg", 1), ("Munich", 1) },
                mixed.EnumerateArray().Select(e => (e.GetProperty("cityName").GetString() ?? "", e.GetProperty("totalScanCount").GetInt32())).OrderBy(r => r.Item1));

            // Another company sees none of these scans; a report without its country or category is empty.
            var other = await (await Company()).client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalQrCodeScanningAnalyticReport?{range}");
            // A fresh company has none of these scans, so its total is 0.
            Assert.Equal(0, other.GetProperty("totalScanCount").GetInt32());
            Assert.Empty((await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalLocationsCountryWiseReportScansDetails?{range}&CountryName=")).EnumerateArray());
            Assert.Empty((await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalQrCodeCategoryWiseReportScansDetails?{range}&CategoryID=")).EnumerateArray());

            // The countries kept are the busiest, not the first seen.
            for (int i = 0; i < 3; i++) await ScanOn(client, bread, day2, "Lyon", "France");
            // With PageCount 1 only one country is kept: France 4 (Paris + 3 Lyon) beats Germany
            // 3.
            var busiest = await client.GetFromJsonAsync<JsonElement>($"{Scans}/PersonalQrCodeScanningAnalyticReport?{Range(day1, day2, 1)}&PersonalQrCodeId={bread}");
            Assert.Equal(4, Count(busiest.GetProperty("personalQrCodeCountryWiseScanList"), "name", "France"));
        }
    }
}
