/*
 * Integration tests that drive the QR code API over HTTP through the shared ApiFactory fixture,
 * then check each outcome in the JSON response and directly in the MongoDB collections the API
 * writes to. Most tests begin by signing up a fresh company through Company(), so their data stays
 * apart even though the database is shared. Post, Put and Get all pass through Read, which asserts
 * a success status and parses the body, or returns null when the body is empty. Used reads the
 * counters of the company's active package, so tests can check how creating, uploading and
 * deleting move those counts. Sheet builds Excel workbooks in memory for the import tests, and
 * CodePattern builds the expected short-link code format from configuration.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.WindowsAzure.Storage;
using MongoDB.Bson;
using MongoDB.Driver;
using OfficeOpenXml;

namespace IXVATO.API.Tests
{
    /// <summary>QR codes (personal, article/product, app), short links, batch numbers and themes.</summary>
    public class QrCodeTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// Route prefix of the QR code controller. The trailing slash lets actions be appended
        /// directly, and R.TrimEnd('/') gives the controller's base route, which returns the plain
        /// list.
        /// </summary>
        private const string R = "api/QrCodeResourceController/";
        /// <summary>
        /// One fixture instance is shared by every test in the class through IClassFixture. It
        /// supplies the clients, the configuration and the database handle.
        /// </summary>
        private readonly ApiFactory factory;
        public QrCodeTests(ApiFactory factory) => this.factory = factory;

        /// <summary>
        /// A new ObjectId string. Tests use it as an id that matches no stored document.
        /// </summary>
        private static string NewId() => ObjectId.GenerateNewId().ToString();

        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits without hyphens, so each call gives a
        /// unique address and therefore a separate company registration.
        /// </summary>
        private static string NewEmail() => $"ada-{Guid.NewGuid():N}@qr.test";

        /// <summary>
        /// A company signed up on the web (its free trial package with its features), its owner's
        /// name filled in on its profile (api/UserCompany/Update), and a client acting for it.
        /// </summary>
        private async Task<(HttpClient client, string company)> Company()
        {
            // RegisterCompany returns the new company's id, and Client(id) builds an HttpClient
            // that acts for that company.
            string email = NewEmail(), id = await factory.RegisterCompany(email);
            HttpClient client = await factory.Client(id);
            // The first and last name set here are joined into the owner name that
            // SearchPagination and Export report later.
            Assert.Equal("Success", Str(await Put(client, $"api/UserCompany/Update?id={id}", new { Email = email, Name = "Ada", LastName = "Lovelace" }), "responseType"));
            return (client, id);
        }

        /// <summary>An article, or a product, of the company, made through api/ArticleProduct.</summary>
        private static async Task<string> Article(HttpClient client, string name, bool isProduct = true) =>
            Id(await Post(client, "api/ArticleProduct/Create", new { ArticleNumber = name.ToUpperInvariant(), ArticleName = name, IsProduct = isProduct }));

        /// <summary>The usage counts of the company's active package.</summary>
        private (int, int, int, int, long) Used(string company)
        {
            // Single throws unless exactly one feature document of the company is active. The
            // package tests depend on cancellation and purchase leaving exactly one active.
            var f = Docs("UserPackageFeature", "UserCompanyId", company).Single(d => d["IsActive"].AsBoolean);
            // Tuple order is static, dynamic, article/product dynamic, bulk, then data storage.
            // ToInt64 accepts the storage value whether it is stored as a 32-bit or a 64-bit
            // integer. For example, after a 3-byte upload on one static code the tuple reads (1,
            // 0, 0, 0, 3).
            return (f["StaticQrCodeCountUsed"].AsInt32, f["DynamicQrCodeCountUsed"].AsInt32, f["APDynamicQrCodeCountUsed"].AsInt32, f["BulkQrCodeCountUsed"].AsInt32, f["DataStorageCountUsed"].ToInt64());
        }

        /// <summary>
        /// When the filter field is _id, the string is turned into an ObjectId to match the stored
        /// key type. Every other field is matched as a plain string, which is how reference fields
        /// such as UserCompanyID are compared.
        /// </summary>
        private List<BsonDocument> Docs(string collection, string field, string value) =>
            factory.Database.GetCollection<BsonDocument>(collection).Find(new BsonDocument(field, field == "_id" ? new ObjectId(value) : value)).ToList();

        /// <summary>
        /// Single throws if the id finds no document, so this doubles as an existence check.
        /// </summary>
        private BsonDocument Doc(string collection, string id) => Docs(collection, "_id", id).Single();

        private static async Task<JsonElement?> Read(HttpResponseMessage response)
        {
            // The failure message carries the status code and the request URI, so a failing call
            // can be identified from the test output.
            Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} from {response.RequestMessage.RequestUri}");
            string text = await response.Content.ReadAsStringAsync();
            // An empty body becomes null instead of a parse error. Several endpoints answer "not
            // found" this way, for example an unknown short link or a filter with no match.
            return text.Length == 0 ? null : JsonDocument.Parse(text).RootElement;
        }

        /// <summary>
        /// Post and Put unwrap the nullable result, so an empty body makes them throw. Callers that
        /// expect "nothing found" use Get or Read directly.
        /// </summary>
        private static async Task<JsonElement> Post(HttpClient client, string route, object body) => (await Read(await client.PostAsJsonAsync(route, body))).Value;
        private static async Task<JsonElement> Put(HttpClient client, string route, object body) => (await Read(await client.PutAsJsonAsync(route, body))).Value;
        private static async Task<JsonElement?> Get(HttpClient client, string route) => await Read(await client.GetAsync(route));

        /// <summary>
        /// GetString returns null when "_id" is JSON null, which is how "nothing created" responses
        /// show up.
        /// </summary>
        private static string Id(JsonElement e) => e.GetProperty("_id").GetString();
        private static string Str(JsonElement e, string name) => e.GetProperty(name).GetString();

        /// <summary>
        /// The field names, including Desctiption, are sent as the API binds them. isStatic sets
        /// IsCategoryStatic, which decides whether the static or the dynamic counter is charged. A
        /// null links argument sends ExternalLink as null.
        /// </summary>
        private static Task<JsonElement> CreatePersonal(HttpClient client, string company, string type, string name, bool isStatic = false, bool published = true, object links = null) =>
            Post(client, R + "Create", new { UserCompanyID = company, QrCodeType = type, TargetType = "PersonalQrCode", Name = name, Website = "http://shop.test", Desctiption = "about " + name, IsCategoryStatic = isStatic, IsPublished = published, ExternalLink = links });

        /// <summary>
        /// Resolves a short code to its stored link. The unwrap throws for unknown codes, so tests
        /// that expect a missing link call Get directly.
        /// </summary>
        private async Task<JsonElement> ShortLink(HttpClient client, string code) => (await Get(client, $"api/ShortUrl/get/shorturl/{code}")).Value;

        private string CodePattern()
        {
            // For example, a configured length of 8 gives a group count of 4, so a code is four
            // letter-then-digit pairs. Integer division means an odd length drops the last
            // character from the pattern.
            int length = int.Parse(factory.Configuration["ShortUrl:length"]);
            // The doubled braces in the interpolated string produce literal regex braces around
            // the repeat count. Letters and digits are taken from configuration as character-class
            // contents.
            return $"^([{factory.Configuration["ShortUrl:letters"]}][{factory.Configuration["ShortUrl:digits"]}]){{{length / 2}}}$";
        }

        private static HttpClient WithSubUser(HttpClient client)
        {
            // This changes the client's default headers, so every later request from the same
            // client carries the header, not just the next one. SearchPagination answers 404
            // without it.
            client.DefaultRequestHeaders.Add("subUserCompanyID", "sub-user");
            return client;
        }

        // ---- personal QR codes (web) -----------------------------------------------------

        [Fact]
        public async Task PersonalQrCodeFromCreateToDelete()
        {
            // Each test signs up its own company, so its counters start at zero.
            var (client, company) = await Company();
            // One external link is attached at creation so the later edit can be shown to replace
            // it.
            var created = await CreatePersonal(client, company, "url", "Shop", links: new[] { new { Name = "Menu", LinkURL = "http://shop.test/menu" } });
            string id = Id(created);

            // Type, owner and the company's default category and sub-category are resolved.
            Assert.Equal("Url", Str(created.GetProperty("qrCodeTypeDetail"), "name"));
            Assert.Equal(company, Str(created, "userCompanyID"));
            var categories = Docs("Category", "UserCompanyID", company);
            var category = categories.Single(c => c["Name"] == "UnCategorised");
            var sub = categories.Single(c => c["Name"] == "UnSubCategorised");
            Assert.Equal(category["_id"].ToString(), sub["ParentID"].AsString);
            Assert.Equal(category["_id"].ToString(), Str(created, "categoryID"));
            Assert.Equal(sub["_id"].ToString(), Str(created, "subCategoryID"));
            // A new code that is not static charges only the dynamic counter.
            Assert.Equal((0, 1, 0, 0, 0L), Used(company));

            // A dynamic code gets a short link to its details page, the same one on a second call.
            var withCode = await Put(client, R + $"UpdateQrcodestring?id={id}", new { _id = id, TargetID = id, UserCompanyID = company });
            string code = Str(withCode, "codeString");
            Assert.Matches(CodePattern(), code);
            // The long URL is the configured front-end base followed by the personal details path,
            // with mapId set to the code's own id.
            Assert.Equal($"{factory.Configuration["ForntUrl:IXVATOUrl"]}PersonalQrCodedetails?mapId={id}&render=details&maptarget=personal", Str(await ShortLink(client, code), "longUrl"));
            // A repeat call, this time without UserCompanyID, returns the existing code instead of
            // issuing a new one.
            Assert.Equal(code, Str(await Put(client, R + $"UpdateQrcodestring?id={id}", new { _id = id, TargetID = id }), "codeString"));
            Assert.Equal(code, Doc("QrCodeResource", id)["CodeString"].AsString);

            // Listed, found by id with its link, and readable without the company.
            Assert.Contains((await Get(client, R.TrimEnd('/'))).Value.EnumerateArray(), e => Id(e) == id);
            // The paged search needs the subUserCompanyID header, which WithSubUser adds.
            var page = (await Get(WithSubUser(client), R + "SearchPagination?pageNo=1&pageSize=10")).Value;
            // ownerName joins the Name and LastName that Company() stored on the profile.
            Assert.Equal("Ada Lovelace", Str(page.GetProperty("qrCodeListResource").EnumerateArray().Single(e => Id(e) == id), "ownerName"));
            Assert.Equal("Menu", Str((await Get(client, R + $"ById?id={id}")).Value.GetProperty("externalLink")[0], "name"));
            // This route reads the code by id alone, without the company.
            Assert.Equal("Shop", Str((await Get(client, R + $"WebByIdWithOutUserID?id={id}")).Value, "name"));

            // Paused, then edited: renamed, its link replaced.
            Assert.True((await Get(client, R + $"UpdatePublish?id={id}&isPublish=false")).Value.GetBoolean());
            // UpdatePublish is a GET. isPublish=false clears the stored flag, which the export
            // later reports as "Paused".
            Assert.False(Doc("QrCodeResource", id)["IsPublished"].AsBoolean);
            // The update sends the category ids back along with a new link list, and the list
            // replaces the old links rather than adding to them.
            await Put(client, R + $"UpdatePersonalQrcode?id={id}", new { _id = id, UserCompanyID = company, QrCodeType = "Url", Name = "Shop 2", Website = "http://shop.test", CategoryID = Str(created, "categoryID"), SubCategoryID = Str(created, "subCategoryID"), ExternalLink = new[] { new { Name = "Map", LinkURL = "http://shop.test/map" } } });
            var read = (await Get(client, R + $"ById?id={id}")).Value;
            Assert.Equal("Shop 2", Str(read, "name"));
            Assert.Equal(new[] { "Map" }, read.GetProperty("externalLink").EnumerateArray().Select(l => Str(l, "name")));

            // Deleted with its links, its short link and its scans; the count comes back down.
            Assert.Equal(id, Str(await Post(client, "api/QRCodeScanHistory/CreateQrCodeScanHistory", new { QrCodeID = id, City = "Berlin" }), "qrCodeID"));
            // A scan was recorded just before this call, so the delete can be shown to cascade to
            // scan history.
            Assert.True((await Read(await client.DeleteAsync(R + $"Delete?id={id}"))).Value.GetBoolean());
            // Deletion is soft: the document stays and is flagged.
            Assert.True(Doc("QrCodeResource", id)["IsDeleted"].AsBoolean);
            // Two link documents exist, so the edit kept the replaced link's document. Delete
            // flags both of them.
            Assert.Equal(new[] { true, true }, Docs("QrCodeExternalLink", "QrCodeID", id).Select(l => l["IsDeleted"].AsBoolean));
            // After the delete, looking up the short link gives an empty body.
            Assert.Null(await Get(client, $"api/ShortUrl/get/shorturl/{code}"));
            Assert.True(Docs("QRCodeScanHistory", "QrCodeID", id).Single()["IsDeleted"].AsBoolean);
            // All counters are back to zero, so the dynamic count was released.
            Assert.Equal((0, 0, 0, 0, 0L), Used(company));
            Assert.DoesNotContain((await Get(client, R.TrimEnd('/'))).Value.EnumerateArray(), e => Id(e) == id);
        }

        /// <summary>
        /// Covers rejection of an unknown type, case-insensitive type names, reuse of the default
        /// category pair, and how static codes are handled.
        /// </summary>
        [Fact]
        public async Task CreateNeedsAKnownTypeAndReusesTheDefaultCategories()
        {
            var (client, company) = await Company();
            // An unknown type still returns a success status, but with a null _id, and nothing is
            // stored.
            var unknown = await CreatePersonal(client, company, "Barcode", "Nope");
            Assert.Equal(JsonValueKind.Null, unknown.GetProperty("_id").ValueKind);
            Assert.Empty(Docs("QrCodeResource", "UserCompanyID", company));

            var first = await CreatePersonal(client, company, "Text", "One");
            // The lower-case "text" resolves to the same type as "Text", so type names match
            // without regard to case.
            var second = await CreatePersonal(client, company, "text", "Two", isStatic: true);
            // Only the two default categories exist after two creations, so they are made once per
            // company and then reused.
            Assert.Equal(2, Docs("Category", "UserCompanyID", company).Count);
            Assert.Equal(Str(first, "categoryID"), Str(second, "categoryID"));
            Assert.Equal(Str(first, "subCategoryID"), Str(second, "subCategoryID"));

            // A given category keeps its own default sub-category.
            var third = await Post(client, R + "Create", new { UserCompanyID = company, QrCodeType = "Phone", TargetType = "PersonalQrCode", Name = "Three", CategoryID = Str(first, "categoryID") });
            // A code given only a category is placed under that category's existing default
            // sub-category.
            Assert.Equal(Str(first, "subCategoryID"), Str(third, "subCategoryID"));

            // The plain list holds the dynamic codes only; a static one keeps the string it was given.
            Assert.Equal(new[] { "One", "Three" }, (await Get(client, R.TrimEnd('/'))).Value.EnumerateArray().Select(e => Str(e, "name")).OrderBy(n => n));
            // The second code was created static, so the plain list left it out.
            string staticId = Id(second);
            // For a static code, the caller's CodeString is stored unchanged, and no short link is
            // made for it (checked next).
            Assert.Equal("TEXT:Two", Str(await Put(client, R + $"UpdateQrcodestring?id={staticId}", new { _id = staticId, TargetID = staticId, CodeString = "TEXT:Two" }), "codeString"));
            Assert.Empty(Docs("ShortUrl", "MapId", staticId));
        }

        /// <summary>
        /// Covers sorting, totals, filters and paging of SearchPagination, and that it is limited
        /// to the caller's company.
        /// </summary>
        [Fact]
        public async Task SearchPaginationSortsFiltersAndPages()
        {
            var (client, company) = await Company();
            await CreatePersonal(client, company, "Url", "Alpha");
            // The only static and unpublished code, used by the publish filter and the published
            // total.
            await CreatePersonal(client, company, "Url", "beta", isStatic: true, published: false);
            await CreatePersonal(client, company, "Url", "Gamma");

            // No header has been added yet, so the route answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(R + "SearchPagination?pageNo=1&pageSize=10")).StatusCode);
            // From here on, every request from this client, including those in Names, carries the
            // header.
            WithSubUser(client);
            // Sorted by name in descending order, the names take up positions 1 to 3, and "Alpha"
            // is last. Page 2 of size 2 therefore holds only it, and its sr of 3 numbers it across
            // pages: (2 - 1) * 2 + 1.
            var page = (await Get(client, R + "SearchPagination?sortingColumnName=name&ascDesc=desc&pageNo=2&pageSize=2")).Value;
            // totalCount counts every match, not just the page. totalPublishedCount counts the 2
            // published codes.
            Assert.Equal(3, page.GetProperty("totalCount").GetInt32());
            Assert.Equal(2, page.GetProperty("totalPublishedCount").GetInt32());
            var only = page.GetProperty("qrCodeListResource").EnumerateArray().Single();
            Assert.Equal(("Alpha", 3), (Str(only, "name"), only.GetProperty("sr").GetInt32()));

            async Task<string[]> Names(string query) =>
                (await Get(client, R + "SearchPagination?pageNo=1&pageSize=10&" + query)).Value.GetProperty("qrCodeListResource").EnumerateArray().Select(e => Str(e, "name")).ToArray();
            Assert.Equal(new[] { "beta" }, await Names("isPublished=false"));
            // The name filter matches a substring regardless of case: "AMM" finds "Gamma".
            Assert.Equal(new[] { "Gamma" }, await Names("qrCodeName=AMM"));
            // A category id that does not exist matches nothing.
            Assert.Empty(await Names("categoryId=" + NewId()));

            // A second company, with the same header, sees none of the first company's codes.
            var other = WithSubUser((await Company()).client);
            Assert.Empty((await Get(other, R + "SearchPagination?pageNo=1&pageSize=10")).Value.GetProperty("qrCodeListResource").EnumerateArray());
        }

        /// <summary>
        /// Deletes are limited to the owning company, and repeated deletes fail.
        /// </summary>
        [Fact]
        public async Task MultipleDeleteTakesOnlyTheCompanysOwnCodes()
        {
            var (client, company) = await Company();
            string a = Id(await CreatePersonal(client, company, "Url", "A"));
            string b = Id(await CreatePersonal(client, company, "Url", "B", isStatic: true));
            // One dynamic code and one static code charge one of each counter.
            Assert.Equal((1, 1, 0, 0, 0L), Used(company));

            var stranger = (await Company()).client;
            // Another company's delete of this code returns false and leaves it unflagged.
            Assert.False((await Read(await stranger.DeleteAsync(R + $"Delete?id={a}"))).Value.GetBoolean());
            Assert.False(Doc("QrCodeResource", a)["IsDeleted"].AsBoolean);

            async Task<bool> MultipleDelete(params string[] ids) =>
                (await Read(await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, R + "MultipleDelete") { Content = JsonContent.Create(ids) }))).Value.GetBoolean();
            Assert.True(await MultipleDelete(a, b));
            Assert.True(Doc("QrCodeResource", a)["IsDeleted"].AsBoolean && Doc("QrCodeResource", b)["IsDeleted"].AsBoolean);
            // Both counters are released by the multiple delete.
            Assert.Equal((0, 0, 0, 0, 0L), Used(company));
            // An id that is already deleted makes the whole call return false.
            Assert.False(await MultipleDelete(b));
        }

        /// <summary>
        /// An uploaded image is linked to its code, charged to storage, and removed from blob
        /// storage when the code is deleted.
        /// </summary>
        [Fact]
        public async Task DeletingAMyQrCodeRemovesItsImageFromBlobStorage()
        {
            var (client, company) = await Company();
            // A static MyQR code, which is the target of the image upload.
            string id = Id(await CreatePersonal(client, company, "MyQR", "Card", isStatic: true));
            // Multipart form with the target code id, the file type and a file whose content is
            // the 3 bytes of "png".
            var form = new MultipartFormDataContent { { new StringContent(id), "targetId" }, { new StringContent("MyQrCodeImage"), "fileType" }, { new ByteArrayContent(Encoding.UTF8.GetBytes("png")), "file", "card.png" } };
            // The upload response is an array, and its first entry describes the stored file.
            var upload = (await Read(await client.PostAsync("api/FileUpload/Create", form))).Value[0];
            // Opens the same container the API writes to, using the configured connection string
            // and container name, so the blob can be checked directly.
            var container = CloudStorageAccount.Parse(factory.Configuration["BlobStorage:StorageConnectionString"]).CreateCloudBlobClient().GetContainerReference(factory.Configuration["BlobStorage:StorageContainerName"]);
            var blob = container.GetBlobReference(Str(upload, "filePath"));
            Assert.True(await blob.ExistsAsync());
            // Storage used is 3, the uploaded file's byte count, alongside the one static code.
            Assert.Equal((1, 0, 0, 0, 3L), Used(company));
            // The code's imagePath is the uploaded file's path, so the upload was tied to the
            // code.
            Assert.Equal(Str(upload, "filePath"), Str((await Get(client, R + $"ById?id={id}")).Value, "imagePath"));

            Assert.True((await Read(await client.DeleteAsync(R + $"Delete?id={id}"))).Value.GetBoolean());
            // Deleting the code removes the blob and soft-deletes the upload record.
            Assert.False(await blob.ExistsAsync());
            Assert.True(Doc("FileUpload", Id(upload))["IsDeleted"].AsBoolean);
            // Both the static count and the storage count are released.
            Assert.Equal((0, 0, 0, 0, 0L), Used(company));
        }

        // ---- codes of articles and products ----------------------------------------------

        [Fact]
        public async Task ArticleAndProductCodesWithShortLinks()
        {
            var (client, company) = await Company();
            string product = await Article(client, "Shoe");
            string front = factory.Configuration["ForntUrl:IXVATOUrl"];

            // An article code created through CreateQrcodestring. Its link maps to the product id
            // with maptarget=article.
            var article = await Post(client, R + "CreateQrcodestring", new { UserCompanyID = company, TargetType = "ArticleQrCode", TargetID = product, MainTargetID = product });
            Assert.Equal($"{front}productdetails?mapId={product}&render=details&maptarget=article", Str(await ShortLink(client, Str(article, "codeString")), "longUrl"));

            Task<JsonElement> ProductCode(object batch) => Post(client, R + "CreateQrcodestringproduct", batch);
            // Product codes carry a batch number and either a manufacture date or an expiry date,
            // which the filter route searches on.
            var made = await ProductCode(new { UserCompanyID = company, TargetType = "ProductQrCode", TargetID = product, MainTargetID = product, Batchnumber = "B-1", Manufacturedate = "2024-03-10" });
            var expiring = await ProductCode(new { UserCompanyID = company, TargetType = "ProductQrCode", TargetID = product, MainTargetID = product, Batchnumber = "B-2", Expirydate = "2025-05-01" });
            var stored = Doc("QrCodeResource", Id(made));
            // TargetType is stored in lower case even though it was sent as "ProductQrCode", and
            // the code is published from the start.
            Assert.Equal(("productqrcode", true), (stored["TargetType"].AsString, stored["IsPublished"].AsBoolean));
            Assert.Matches(CodePattern(), stored["CodeString"].AsString);
            // Unlike the article link, a product link's mapId is the code's own id, with
            // maptarget=product.
            Assert.Equal($"{front}productdetails?mapId={Id(made)}&render=details&maptarget=product", Str(await ShortLink(client, stored["CodeString"].AsString), "longUrl"));

            // The article code and both product codes charge the article/product counter, which
            // reaches 3, and leave the dynamic counter at zero.
            Assert.Equal((0, 0, 3, 0, 0L), Used(company));

            // Looking up by targetId returns the article code rather than either product code.
            Assert.Equal(Id(article), Id((await Get(client, R + $"GetQrcodestring?targetId={product}")).Value));
            // An empty body means no match, which is returned as null.
            async Task<string> Filter(string query) { var e = await Get(client, R + $"GetQrcodestringfilter?productID={product}&{query}"); return e == null ? null : Id(e.Value); }
            // A matching batch and manufacture date find the first product code, while a date one
            // day off finds nothing.
            Assert.Equal(Id(made), await Filter("BatchNumber=B-1&ManufactureDate=2024-03-10"));
            Assert.Null(await Filter("BatchNumber=B-1&ManufactureDate=2024-03-11"));
            // Batch plus expiry date finds the second product code, and with no filters the
            // article code is returned.
            Assert.Equal(Id(expiring), await Filter("BatchNumber=B-2&Expirydate=2025-05-01"));
            Assert.Equal(Id(article), await Filter(""));
            // A mix of filters that no search covers finds nothing.
            Assert.Null(await Get(client, R + $"GetQrcodestringfilter?productID={product}&targetId={product}&BatchNumber=B-1&ManufactureDate=2024-03-10"));

            // The list is newest first, the reverse of creation order, and sr numbers its entries
            // from 1.
            var all = (await Get(client, R + $"GetAllQrcodeList?ProductID={product}")).Value.EnumerateArray().ToList();
            Assert.Equal(new[] { Id(expiring), Id(made), Id(article) }, all.Select(Id));
            Assert.Equal(new[] { 1, 2, 3 }, all.Select(e => e.GetProperty("sr").GetInt32()));
            // Shown as the caller's own only to the company that owns them.
            Assert.All(all, e => Assert.True(e.GetProperty("isshow").GetBoolean()));
            // The same list fetched by another company flags every entry with isshow false.
            Assert.All((await Get((await Company()).client, R + $"GetAllQrcodeList?ProductID={product}")).Value.EnumerateArray(), e => Assert.False(e.GetProperty("isshow").GetBoolean()));
            // Only the product codes' batch numbers are listed.
            Assert.Equal(new[] { "B-1", "B-2" }, (await Get(client, R + $"GetallQrcodeBatchnumber?ProductID={product}")).Value.EnumerateArray().Select(e => Str(e, "batchnumber")).OrderBy(b => b));
        }

        /// <summary>
        /// Setting a bulk quantity needs a known company and a package with bulk codes left, and
        /// the quantity is charged to the bulk counter.
        /// </summary>
        [Fact]
        public async Task BulkQuantityCountsAgainstTheCompanysPackage()
        {
            var (client, company) = await Company();
            string id = Id(await Post(client, R + "CreateQrcodestringproduct", new { UserCompanyID = company, TargetType = "ProductQrCode", TargetID = await Article(client, "Soap") }));
            // This GET both sets the code's bulk quantity to 5 and returns a message naming the
            // outcome.
            async Task<string> Bulk(string owner) => Str((await Get(client, R + $"UpdateQrCodeResourceBulkQrCodeQuantity?id={id}&bulkQrCodeQuantity=5&userCompanyID={owner}")).Value, "message");
            async Task<bool> BulkLeft() => (await Get(client, $"api/UserPackageFeature/CheckBulkQrCodeCount?UserCompanyId={company}")).Value.GetBoolean();
            // A company id that does not exist is reported before any package check.
            Assert.Equal("User company detail is not found.", await Bulk(NewId()));
            Assert.False(await BulkLeft()); // the trial package gives no bulk codes

            // Without a usable package: the trial cancelled through the program's own route.
            Assert.True((await Get(client, $"api/UserPackage/UserPackageCancel?UserCompanyId={company}")).Value.GetBoolean());
            // With the trial cancelled there is no package feature to charge, and the stored
            // quantity stays at 0.
            Assert.Equal("User package feature detail is not found.", await Bulk(company));
            Assert.Equal(0, Doc("QrCodeResource", id)["BulkQrCodeQuantity"].AsInt32);

            // A plan with bulk codes from the catalogue, bought for cash.
            HttpClient admin = await factory.Client();
            // A client acting for no company creates a plan in the catalogue that grants 10 bulk
            // codes and one price.
            string plan = Id(await Post(admin, "api/SystemPackage/CreateNewPackage", new
            {
                CategoryId = "plans", PackageName = "Bulk " + NewId(), IsWeb = true, IsMonthly = true, IsCustom = false, StaticQrCodeCount = 10, DynamicQrCodeCount = 10,
                APDynamicQrCodeCount = 10, BulkQrCodeCount = 10, DataStorageCount = 1048576L, MonthlyScanCount = 100, CreatedBy = "admin",
                PackagePriceList = new[] { new { CurrencyID = "65c100000000000000000001", Price = 9.99m } }, // EUR (seed/GenericListing.json)
            }));
            // The id of the plan's price is read from the first entry of its currency list.
            string price = Str((await Get(admin, $"api/SystemPackage/GetPackageDetailWithCurrencyList?systemPackageId={plan}")).Value.GetProperty("currencyList")[0], "value");
            // A cash payment for the plan gives the company a package again, this time with bulk
            // codes.
            Assert.Equal("Success", Str(await Post(client, "api/UserPackage/CreateCashPayment", new { UserCompanyID = company, SystemPackageId = plan, SystemPackagePriceId = price, IsWeb = true, IsCash = true }), "responseType"));
            Assert.True(await BulkLeft());
            Assert.Equal("Qrcode resource bulk qrcode quantity is updated successfully.", await Bulk(company));
            // The quantity is stored on the code, and Item4, the bulk counter, rises by the same
            // 5.
            Assert.Equal(5, Doc("QrCodeResource", id)["BulkQrCodeQuantity"].AsInt32);
            Assert.Equal(5, Used(company).Item4);
        }

        // ---- import and export -----------------------------------------------------------

        private static byte[] Sheet(params string[] rows)
        {
            // The package is disposed when the method returns, after its bytes have been taken.
            using var package = new ExcelPackage();
            var sheet = package.Workbook.Worksheets.Add("QrCodes");
            // Each string is one row with cells separated by '|', and the first string is the
            // header row.
            for (int r = 0; r < rows.Length; r++)
            {
                string[] cells = rows[r].Split('|');
                // EPPlus counts rows and columns from 1. Empty cells are skipped and stay blank,
                // so "|x" leaves column 1 empty.
                for (int c = 0; c < cells.Length; c++) if (cells[c].Length > 0) sheet.Cells[r + 1, c + 1].Value = cells[c];
            }
            return package.GetAsByteArray();
        }

        /// <summary>
        /// The sheet's type goes in the QrCode_Type form field. A sheet that is refused whole comes
        /// back as an empty body, and this returns null.
        /// </summary>
        private static async Task<JsonElement?> Import(HttpClient client, string type, byte[] sheet) =>
            await Read(await client.PostAsync(R + "Import", new MultipartFormDataContent { { new StringContent(type), "QrCode_Type" }, { new ByteArrayContent(sheet), "file", "codes.xlsx" } }));

        /// <summary>
        /// The column set of each type is read into stored codes with errors reported per row, and
        /// Export writes the chosen codes as CSV.
        /// </summary>
        [Fact]
        public async Task ImportReadsEachTypesColumnsAndExportWritesCsv()
        {
            var (client, company) = await Company();
            // The second row has no name, so it should be skipped.
            var url = (await Import(client, "url", Sheet("QrCode_Name|QrCode_Website|Category_Name|Sub_Category_Name|Is_Category_Static|Total_Scan",
                "Shop|http://shop.test|Retail|Stores|static|3", "|http://noname.test|Retail|Stores|dynamic|1"))).Value;
            // One row inserted and one skipped.
            Assert.Equal((1, 1), (url.GetProperty("insertedRecords").GetInt32(), url.GetProperty("skipRecords").GetInt32()));
            // Counting the header as row 1, the unnamed row is row 3.
            Assert.Equal((3, "QrCode Name is empty."), (url.GetProperty("errorList")[0].GetProperty("rowNumber").GetInt32(), Str(url.GetProperty("errorList")[0], "reason")));
            // Matches by name within this company only, because other tests share the database.
            var shop = Docs("QrCodeResource", "Name", "Shop").Single(d => d["UserCompanyID"] == company);
            // The category and sub-category are created from their sheet names, and "static" sets
            // IsCategoryStatic to true.
            Assert.Equal(("Url", "Retail", "Stores", true), (shop["QrCodeTypeDetail"]["Name"].AsString, shop["CategoryDetail"]["Name"].AsString, shop["SubCategoryDetail"]["Name"].AsString, shop["IsCategoryStatic"].AsBoolean));
            // The imported sub-category is linked under the imported category.
            Assert.Equal(shop["CategoryID"].AsString, shop["SubCategoryDetail"]["ParentID"].AsString);
            Assert.Equal("PersonalQrCode", shop["TargetType"].AsString);

            // A calendar sheet's codes get the shipped Calendar type.
            await Import(client, "calender", Sheet("QrCode_Name|QrCode_Event_Name|Start_Date|End_Date|Location|QrCode_Desctiption|Is_All_Day_Event|Category_Name|Sub_Category_Name|Is_Category_Static|Total_Scan",
                "Fair|Spring fair|2025-03-01|2025-03-02|Berlin|stands|true|Events|Fairs|static|0"));
            // The "calender" sheet type produces codes of the type named "Calendar".
            Assert.Equal("Calendar", Docs("QrCodeResource", "Name", "Fair").Single(d => d["UserCompanyID"] == company)["QrCodeTypeDetail"]["Name"].AsString);

            // The second row leaves Total_Scan empty, which rejects that row.
            var text = (await Import(client, "text", Sheet("QrCode_Name|QrCode_Desctiption|Category_Name|Sub_Category_Name|Is_Category_Static|Total_Scan",
                "Memo|hello world|Notes|Misc|dynamic|2", "Blank|no scans|Notes|Misc|dynamic|"))).Value;
            // The reason is trimmed before comparing, since the API's text may carry extra
            // whitespace.
            Assert.Equal((1, "Qrcode totalScan is empty."), (text.GetProperty("insertedRecords").GetInt32(), Str(text.GetProperty("errorList")[0], "reason").Trim()));
            // The description column is stored under the field name Desctiption.
            Assert.Equal("hello world", Docs("QrCodeResource", "Name", "Memo").Single(d => d["UserCompanyID"] == company)["Desctiption"].AsString);

            var myqr = (await Import(client, "myqr", Sheet("QrCode_Name|Name|Street|House_Number|PostCode|City|Country|Organization|Email|Office_Number|Phone_Number|Web_Link_Name|Web_Link_URL|Notes|Category_Name|Sub_Category_Name|Is_Category_Static",
                "Card|Ada Lovelace|Main St|1|12345|London|Germany|ACME|ada@example.test|111|222|Home|http://ada.test|note|People|Friends|static"))).Value;
            Assert.Equal(1, myqr.GetProperty("insertedRecords").GetInt32());
            var card = Docs("QrCodeResource", "Name", "Card").Single(d => d["UserCompanyID"] == company);
            // The Name column is stored as Subject, and the Country name is resolved into a
            // country detail.
            Assert.Equal(("Ada Lovelace", "Main St", "Germany"), (card["Subject"].AsString, card["Street"].AsString, card["CountryDetail"]["Name"].AsString));

            // A sheet with another type's columns is turned away whole.
            Assert.Null(await Import(client, "myqr", Sheet("QrCode_Name|QrCode_Desctiption|Category_Name|Sub_Category_Name|Is_Category_Static|Total_Scan", "Wrong|sheet|A|B|static|1")));
            // The refused sheet stored nothing.
            Assert.Empty(Docs("QrCodeResource", "Name", "Wrong"));

            string a = Id(await CreatePersonal(client, company, "Url", "Export me", isStatic: true));
            string b = Id(await CreatePersonal(client, company, "Phone", "Call me", published: false));
            // The third id matches no code, and it produces no row.
            var export = await client.PostAsJsonAsync(R + "Export", new[] { a, b, NewId() });
            // Removes a byte order mark and trailing newlines, then splits on '\n' and strips any
            // '\r', so both line-ending styles parse.
            var lines = (await export.Content.ReadAsStringAsync()).TrimStart('\uFEFF').TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            Assert.Equal("QrCodeList.csv", export.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("Sr,QrCode_Name,QrCode_Type,Category_SubCategory_Name,Total_Scan,Dynamic_Static,Created_Date,Owner_Name,Action", lines[0]);
            // Created dates are written as dd/MM/yyyy in local time.
            string today = DateTime.Now.ToString("dd/MM/yyyy");
            // Rows follow request order with sr from 1. Static or Dynamic comes from
            // IsCategoryStatic, and Play or Paused from IsPublished.
            Assert.Equal(new[] { $"1,Export me,Url,UnCategorised/UnSubCategorised,0,Static,{today},Ada Lovelace,Play", $"2,Call me,Phone,UnCategorised/UnSubCategorised,0,Dynamic,{today},Ada Lovelace,Paused" }, lines.Skip(1));
        }

        // ---- the public view and the password --------------------------------------------

        [Fact]
        public async Task PublicViewAndPassword()
        {
            var (client, company) = await Company();
            // An article that is not a product, used as the target of the code.
            string article = await Article(client, "Lamp", isProduct: false);
            string id = Id(await Post(client, R + "CreateQrcodestring", new { UserCompanyID = company, TargetType = "ArticleQrCode", TargetID = article }));
            // A client from CreateClient, which acts for no company.
            HttpClient visitor = factory.CreateClient();
            // The code can be read by id without a company.
            Assert.Equal(article, Str((await Get(visitor, R + $"GetQrcodeQrCodeResourceWithOutUserCompanyId?id={id}")).Value, "targetID"));

            // Returns the code's id when a password is set for the given map target, and null when
            // the response's _id is JSON null.
            async Task<string> SetFor(string mapId, string mapTarget) => Str((await Get(visitor, R + $"CheckIsQrCodePasswordSet?mapId={mapId}&mapTarget={mapTarget}")).Value, "_id");
            async Task<bool> Check(string password) => (await Get(visitor, R + $"CheckQrCodePassword?id={id}&QrCodePassword={password}")).Value.GetBoolean();
            // The route id is fixed to the test code, and the body's QRCodeID chooses which code
            // is changed.
            async Task<string> SetPassword(string qrCodeId, bool on, string password) =>
                Str(await Put(client, R + $"UpdateQrCodePassword?id={id}", new { QRCodeID = qrCodeId, IsQrCodePasswordSet = on, QrCodePassword = password }), "message");

            Assert.Null(await SetFor(id, "personal"));
            // A QRCodeID that matches no code is refused with a message, not an error status.
            Assert.Equal("Please insert valid data.", await SetPassword(NewId(), true, "s3cret"));
            Assert.Equal("QrCode password is updated successfully.", await SetPassword(id, true, "s3cret"));
            // The stored value differs from the plain text password.
            Assert.NotEqual("s3cret", Doc("QrCodeResource", id)["QrCodePassword"].AsString);
            Assert.Equal(id, await SetFor(id, "personal"));
            // The lookup finds the code both by its own id with "personal" and by its target
            // article id with "article".
            Assert.Equal(id, await SetFor(article, "article"));
            Assert.True(await Check("s3cret"));
            Assert.False(await Check("wrong"));

            // Turning the password off with an empty value.
            await SetPassword(id, false, "");
            Assert.Null(await SetFor(id, "personal"));
            // Once turned off, even the old correct password fails the check.
            Assert.False(await Check("s3cret"));
        }

        // ---- mobile-app codes ------------------------------------------------------------

        [Fact]
        public async Task AppQrCodes()
        {
            // A mobile user, signed up from the app (its free app package).
            string email = NewEmail();
            // App sign-up goes through a client that acts for no company, and the new company's id
            // is read from the response.
            string company = Str(await Post(await factory.Client(), "api/UserCompany/APPAuthCreateUserCompany", new { Email = email, Name = "Ada", Auth0ID = "auth0|" + email, FCMToken = "fcm-ada" }), "_id");
            HttpClient client = await factory.Client(company);
            // AppCreate takes the type as a stored type id, where the web route takes a type name.
            Task<JsonElement> AppCreate(string typeId, string name) =>
                Post(client, R + "AppCreate", new { UserCompanyID = company, QrCodeType = typeId, TargetType = "PersonalQrCode", Name = name, IsMobileApp = true });
            var one = await AppCreate("65c10000000000000000000c", "App one");
            await AppCreate("65c10000000000000000000d", "App two");
            await CreatePersonal(client, company, "Url", "Web one");
            // The response resolves the type id to its type details, here "Url".
            Assert.Equal("Url", Str(one.GetProperty("qrCodeTypeDetail"), "name"));

            var page = (await Get(client, R + "APPSearchPagination?sortingColumnName=name&ascDesc=desc&pageNo=1&pageSize=10")).Value;
            // Only the two app-created codes are listed, not the web one, in descending name
            // order.
            Assert.Equal(new[] { "App two", "App one" }, page.GetProperty("qrCodeListResource").EnumerateArray().Select(e => Str(e, "name")));

            string id = Id(one);
            await Put(client, R + $"UpdateQrCodePassword?id={id}", new { QRCodeID = id, IsQrCodePasswordSet = true, QrCodePassword = "s3cret" });
            // The update body carries no CreatedDate.
            var updated = await Put(client, R + $"AppUpdate?id={id}", new { _id = id, UserCompanyID = company, QrCodeType = "65c10000000000000000000c", TargetType = "PersonalQrCode", Name = "App one renamed", IsMobileApp = true });
            // The created date is kept through the update. The 1 ms tolerance allows for MongoDB
            // storing dates to the millisecond.
            Assert.Equal(Doc("QrCodeResource", id)["CreatedDate"].ToUniversalTime(), DateTime.Parse(Str(one, "createdDate")).ToUniversalTime(), TimeSpan.FromMilliseconds(1));
            Assert.Equal("App one renamed", Str((await Get(client, R + $"AppByIdWithOutUserID?id={id}")).Value, "name"));
            // The password set before the update still checks after it.
            Assert.True((await Get(client, R + $"CheckQrCodePassword?id={id}&QrCodePassword=s3cret")).Value.GetBoolean());
            // The update response includes the owner's user details.
            Assert.Equal("Ada", Str(updated.GetProperty("userDetail"), "name"));

            // Another company's AppDelete returns false.
            Assert.False((await Read(await (await Company()).client.DeleteAsync(R + $"AppDelete?id={id}"))).Value.GetBoolean());
            // The owner's first AppDelete succeeds, and a second call on the same code returns
            // false.
            Assert.True((await Read(await client.DeleteAsync(R + $"AppDelete?id={id}"))).Value.GetBoolean());
            Assert.False((await Read(await client.DeleteAsync(R + $"AppDelete?id={id}"))).Value.GetBoolean());
            // App deletion is also soft: the document stays and is flagged.
            Assert.True(Doc("QrCodeResource", id)["IsDeleted"].AsBoolean);
        }

        // ---- batch numbers ---------------------------------------------------------------

        [Fact]
        public async Task BatchNumbersOfAProduct()
        {
            var (client, company) = await Company();
            string product = await Article(client, "Tea");
            // The duplicate "LOT-9" is accepted and echoed back like the others.
            foreach (string batch in new[] { "LOT-9", "LOT-1", "LOT-9" })
                Assert.Equal(batch, Str(await Post(client, "api/QrcodeBatchNumber/Create", new { ProductID = product, BatchNumber = batch, CreatedBy = company }), "batchNumber"));
            // All three entries are stored, duplicate included.
            Assert.Equal(3, Docs("QrcodeBatchNumber", "ProductID", product).Count);
            // The listing gives each batch number once.
            Assert.Equal(new[] { "LOT-1", "LOT-9" }, (await Get(client, $"api/QrcodeBatchNumber/GetallQrcodeBatchnumber?ProductID={product}")).Value.EnumerateArray().Select(e => Str(e, "batchNumber")).OrderBy(b => b));

            // A client that acts for no company.
            HttpClient anonymousCompany = await factory.Client();
            // Without a company, creating a batch number answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await anonymousCompany.PostAsJsonAsync("api/QrcodeBatchNumber/Create", new { ProductID = product, BatchNumber = "LOT-5" })).StatusCode);
            // The same product's batch numbers list empty for this client.
            Assert.Empty((await Get(anonymousCompany, $"api/QrcodeBatchNumber/GetallQrcodeBatchnumber?ProductID={product}")).Value.EnumerateArray());
        }

        // ---- short links -----------------------------------------------------------------

        [Fact]
        public async Task ShortLinksAndTheirUpkeep()
        {
            var (client, company) = await Company();
            // A short link made directly with a map id, a long URL and a domain.
            var link = await Post(client, "api/ShortUrl/create/shorturl", new { MapId = "page-1", LongUrl = "http://127.0.0.1:5000/page?id=1", DomainName = "http://127.0.0.1:5000/" });
            Assert.Matches(CodePattern(), Str(link, "shortguid"));
            Assert.Equal("http://127.0.0.1:5000/page?id=1", Str(await ShortLink(client, Str(link, "shortguid")), "longUrl"));
            // A code that is not stored gives an empty body.
            Assert.Null(await Get(client, "api/ShortUrl/get/shorturl/zz99zz99"));
            // A client with no company sending only MapId is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await (await factory.Client()).PostAsJsonAsync("api/ShortUrl/create/shorturl", new { MapId = "page-2" })).StatusCode);

            // The upkeep gives every dynamic code a fresh short link and leaves static ones alone.
            string dynamicId = Id(await CreatePersonal(client, company, "Url", "Dynamic"));
            // The dynamic code's short code before the upkeep runs.
            string before = Str(await Put(client, R + $"UpdateQrcodestring?id={dynamicId}", new { _id = dynamicId, TargetID = dynamicId }), "codeString");
            string staticId = Id(await CreatePersonal(client, company, "Text", "Static", isStatic: true));
            await Put(client, R + $"UpdateQrcodestring?id={staticId}", new { _id = staticId, TargetID = staticId, CodeString = "TEXT:Static" });
            // A product code, which gets its short code when it is created.
            string productCode = Id(await Post(client, R + "CreateQrcodestringproduct", new { UserCompanyID = company, TargetType = "ProductQrCode", TargetID = await Article(client, "Soap") }));
            // The upkeep route is a GET that returns true.
            Assert.True((await Get(client, "api/ShortUrl/get/databaseupdate")).Value.GetBoolean());
            // A product's code keeps pointing at the code itself, as when it was made.
            var productLink = await ShortLink(client, Doc("QrCodeResource", productCode)["CodeString"].AsString);
            // The product's link keeps mapId equal to the code id, and its long URL still contains
            // it.
            Assert.Equal((productCode, true), (Str(productLink, "mapId"), Str(productLink, "longUrl").Contains($"mapId={productCode}&")));
            string after = Doc("QrCodeResource", dynamicId)["CodeString"].AsString;
            // The dynamic code got a new short code, and that code resolves back to the same code
            // id.
            Assert.NotEqual(before, after);
            Assert.Equal(dynamicId, Str(await ShortLink(client, after), "mapId"));
            // The static code's own string is left untouched.
            Assert.Equal("TEXT:Static", Doc("QrCodeResource", staticId)["CodeString"].AsString);

            // With no product holding an old scan link there is nothing to convert.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/ShortUrl/get/databaseupdatearticleProduct")).StatusCode);
        }

        // ---- themes ----------------------------------------------------------------------

        [Fact]
        public async Task DefaultAndProductThemes()
        {
            var (client, company) = await Company();
            // A unique theme name, so Single can pick this theme out of the full list.
            string name = "Ocean " + NewId();
            // Posting without _id creates a theme.
            Assert.True((await Post(client, "api/defaultTheme/CreateOrUpdateDefaultTheme", new { ThemeName = name, Color1 = "#003", TitleFontSize = "20" })).GetBoolean());
            string theme = Id((await Get(client, "api/defaultTheme/GetAllDefaultQrcodeTheme")).Value.EnumerateArray().Single(t => Str(t, "themeName") == name));
            // Posting with an existing _id updates that theme.
            Assert.True((await Post(client, "api/defaultTheme/CreateOrUpdateDefaultTheme", new { _id = theme, ThemeName = name, Color1 = "#fff" })).GetBoolean());
            var read = (await Get(client, $"api/defaultTheme/GetDefaultQrcodeTheme?_id={theme}")).Value;
            // updatedBy records the id of the acting company.
            Assert.Equal(("#fff", company), (Str(read, "color1"), Str(read, "updatedBy")));
            // An _id that matches no theme returns false instead of creating one.
            Assert.False((await Post(client, "api/defaultTheme/CreateOrUpdateDefaultTheme", new { _id = NewId(), ThemeName = "ghost" })).GetBoolean());
            // A client that acts for no company is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await (await factory.Client()).PostAsJsonAsync("api/defaultTheme/CreateOrUpdateDefaultTheme", new { ThemeName = "x" })).StatusCode);

            string product = await Article(client, "Mug");
            // The product theme records which default theme it starts from.
            Assert.True((await Post(client, "api/productQrcodeTheme/CreateOrUpdateProductQrcodeTheme", new { ArticleProductId = product, DefaultThemeId = theme, Color1 = "#003" })).GetBoolean());
            HttpClient visitor = factory.CreateClient();
            // A client without a company can read a product's theme, and the id read here is used
            // to update it.
            var productTheme = (await Get(visitor, $"api/productQrcodeTheme/GetProductQrcodeThemeByArticleProductId?ArticleProductId={product}")).Value;
            Assert.True((await Post(client, "api/productQrcodeTheme/CreateOrUpdateProductQrcodeTheme", new { _id = Id(productTheme), DefaultThemeId = theme, Color1 = "#0a0" })).GetBoolean());
            productTheme = (await Get(visitor, $"api/productQrcodeTheme/GetProductQrcodeThemeByArticleProductId?ArticleProductId={product}")).Value;
            // The update changed the color and kept the link to the default theme.
            Assert.Equal(("#0a0", theme), (Str(productTheme, "color1"), Str(productTheme, "defaultThemeId")));
            // An unknown product gives an object whose _id is null, not an empty body.
            Assert.Equal(JsonValueKind.Null, (await Get(visitor, $"api/productQrcodeTheme/GetProductQrcodeThemeByArticleProductId?ArticleProductId={NewId()}")).Value.GetProperty("_id").ValueKind);
        }
    }
}
