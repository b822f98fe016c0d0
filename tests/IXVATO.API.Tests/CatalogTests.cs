/*
 * Integration tests that drive the API's catalog routes over HTTP through the shared ApiFactory
 * fixture. They check results in the JSON answers and, where the answer alone can't prove it,
 * directly in the MongoDB collections and the blob container the API writes to. Each test starts
 * with Company(), which registers a fresh company under a random name, so tests share no rows and
 * owner names can be asserted exactly. Small helpers wrap every call: Read fails on any
 * non-success status and parses the body, Id and Str pull fields, and Blob polls storage until a
 * written file appears. Steps within a test run in order because later steps use ids and paths
 * returned by earlier ones.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using MongoDB.Bson;
using MongoDB.Driver;

namespace IXVATO.API.Tests
{
    /// <summary>
    /// Categories (web and wallet), certificates, labels, vendors, lookup lists, app settings, web
    /// links, files in blob storage (the Azurite stand-in), attributes and variants.
    /// </summary>
    public class CatalogTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// xUnit builds one fixture for all tests of this class, so the API host, database and
        /// configuration are shared; each test isolates itself by registering its own company
        /// rather than by resetting state.
        /// </summary>
        private readonly ApiFactory factory;
        public CatalogTests(ApiFactory factory) => this.factory = factory;

        /// <summary>
        /// A new company of the web sign-up (its Stripe customer, free trial package and first app
        /// settings), a client signed in for it, and its name (the email's local part).
        /// </summary>
        private async Task<(string company, HttpClient client, string name)> Company()
        {
            // The name is "shop-" plus the first 12 of the 32 hex digits in a new GUID's "N" form
            // (no dashes), so each test gets a distinct company and owner name. Tests later assert
            // this name back as ownerName and in the owner column of CSV exports.
            string name = "shop-" + Guid.NewGuid().ToString("N")[..12];
            // The address is the name plus a fixed domain; the returned company id is what every
            // request body below passes as UserCompanyID.
            string company = await factory.RegisterCompany(name + "@catalog.test");
            // The client is requested for the company id just registered. Lists read later without
            // any company parameter, such as api/Category, are asserted to hold exactly this
            // company's rows, which rests on the client being tied to this company.
            return (company, await factory.Client(company), name);
        }

        /// <summary>An article of the company, made through api/ArticleProduct/Create; answers its id.</summary>
        private static async Task<string> Article(HttpClient c, string company, string name) =>
            Id(await Post(c, "api/ArticleProduct/Create", new { ArticleName = name, ArticleNumber = name.ToUpperInvariant(), UserCompanyID = company }));

        /// <summary>
        /// Every JSON helper funnels through here. A non-success status throws from
        /// EnsureSuccessStatusCode and fails the test before any body is parsed, and a success body
        /// is read as a JsonElement so tests can pick fields without typed models.
        /// </summary>
        private static async Task<JsonElement> Read(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }
        /// <summary>
        /// Each wrapper awaits the request and hands the response to Read, so a test fails at the
        /// line of the call that went wrong.
        /// </summary>
        private static async Task<JsonElement> Get(HttpClient c, string url) => await Read(await c.GetAsync(url));
        private static async Task<JsonElement> Post(HttpClient c, string url, object body) => await Read(await c.PostAsJsonAsync(url, body));
        private static async Task<JsonElement> Put(HttpClient c, string url, object body) => await Read(await c.PutAsJsonAsync(url, body));
        /// <summary>
        /// Used for multipart uploads and for DELETE with a body, which HttpClient has no shorthand
        /// for. When content is null, the request goes out without a body.
        /// </summary>
        private static async Task<JsonElement> Send(HttpClient c, HttpMethod method, string url, HttpContent content) =>
            await Read(await c.SendAsync(new HttpRequestMessage(method, url) { Content = content }));
        /// <summary>
        /// A DELETE carries a JSON body only when one is given, as the MultipleDelete routes take
        /// an array of ids; otherwise the id travels in the query string.
        /// </summary>
        private static async Task<JsonElement> Delete(HttpClient c, string url, object body = null) =>
            await Send(c, HttpMethod.Delete, url, body == null ? null : JsonContent.Create(body));
        /// <summary>
        /// Unlike Read, Text and PutText don't check the status and return the raw body. They serve
        /// routes that answer CSV or a bare id string, so an error response shows up as a failed
        /// equality on its text rather than as an exception.
        /// </summary>
        private static async Task<string> Text(HttpClient c, string url, object body) =>
            await (await c.PostAsJsonAsync(url, body)).Content.ReadAsStringAsync();
        private static async Task<string> PutText(HttpClient c, string url, object body) =>
            await (await c.PutAsJsonAsync(url, body)).Content.ReadAsStringAsync();

        /// <summary>
        /// Ids come back in the "_id" property as strings; GetString throws if the property is
        /// missing or isn't a string, which fails the test where the id is used.
        /// </summary>
        private static string Id(JsonElement e) => e.GetProperty("_id").GetString();
        private static string Str(JsonElement e, string name) => e.GetProperty(name).GetString();
        /// <summary>
        /// Maps a JSON array to one string field per element, keeping the API's order, so
        /// Assert.Equal on the result checks both membership and ordering. The field defaults to
        /// name, but dropdown lists expose text or label instead.
        /// </summary>
        private static string[] Names(JsonElement list, string field = "name") => list.EnumerateArray().Select(e => e.GetProperty(field).GetString()).ToArray();
        private static string[] Lines(string csv) => csv.TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(l => l != "").ToArray();

        /// <summary>A form with fields and files (field name, file name, content).</summary>
        private static MultipartFormDataContent Form(IEnumerable<(string, string)> fields, params (string field, string file, string content)[] files)
        {
            var form = new MultipartFormDataContent();
            // Plain fields become string parts named by the tuple's first item; this is how the
            // upload routes get targetId and fileType and the attribute form gets its indexed
            // keys.
            foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
            // Each file is the UTF-8 bytes of its content under the given field and file name, and
            // several files may share the field name. The content is short marker text, so reading
            // a blob back shows which upload landed where.
            foreach (var f in files) form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(f.content)), f.field, f.file);
            return form;
        }

        /// <summary>
        /// Builds a client from the same connection string and container name the API reads from
        /// configuration, so the test sees exactly what the API wrote without going through its
        /// routes.
        /// </summary>
        private CloudBlobContainer Container() => CloudStorageAccount.Parse(factory.Configuration["BlobStorage:StorageConnectionString"])
            .CreateCloudBlobClient().GetContainerReference(factory.Configuration["BlobStorage:StorageContainerName"]);

        /// <summary>What the blob stand-in holds under a name, or null.</summary>
        private async Task<string> Blob(string name)
        {
            // Getting a reference makes no storage call; existence is only checked inside the
            // loop.
            CloudBlockBlob blob = Container().GetBlockBlobReference(name);
            // Polls up to 20 times with 50 ms pauses, about one second in all, so a write that
            // completes just after the API answers is still seen. An absent blob therefore takes
            // about a second before null comes back.
            for (int i = 0; i < 20; i++)
            {
                if (await blob.ExistsAsync()) return await blob.DownloadTextAsync();
                await Task.Delay(50);
            }
            // Null means the blob was absent on every attempt; tests use it to prove a file was
            // deleted or never written.
            return null;
        }

        /// <summary>
        /// Reads a raw document straight from MongoDB by its ObjectId, bypassing the API, to check
        /// stored fields the routes don't echo back, such as CategoryID after a move or IsDeleted.
        /// ObjectId.Parse throws on an id that isn't 24 hex digits, and FirstOrDefault gives null
        /// when nothing matches.
        /// </summary>
        private BsonDocument Stored(string collection, string id) =>
            factory.Database.GetCollection<BsonDocument>(collection).Find(new BsonDocument("_id", ObjectId.Parse(id))).FirstOrDefault();

        // ---- Web categories -----------------------------------------------------------------

        [Fact]
        public async Task WebCategories()
        {
            // The third item is the owner name, used below for the owner searches and the owner
            // column of the export.
            var (company, client, shop) = await Company();
            // CreateCategory takes sub-category names in the same call, while Create makes a bare
            // category; both end up in the same lists below.
            var shoes = await Post(client, "api/Category/CreateCategory", new { Name = "Shoes", UserCompanyID = company, SubCategoryList = new[] { "Boots", "Sneakers" } });
            var shirts = await Post(client, "api/Category/Create", new { Name = "Shirts", UserCompanyID = company });

            // A taken name is reported whatever its case, but not against the category itself.
            Assert.True((await Get(client, "api/Category/CheckCategory?categoryName=SHOES")).GetBoolean());
            // Passing the category's own id excludes it from the check, so saving an unchanged
            // name isn't reported as a clash; the upper-case SHOES above still matched Shoes.
            Assert.False((await Get(client, $"api/Category/CheckCategory?id={Id(shoes)}&categoryName=Shoes")).GetBoolean());

            // Both lists come back in creation order, Shoes then Shirts; the dropdown carries the
            // name under text.
            Assert.Equal(new[] { "Shoes", "Shirts" }, Names(await Get(client, "api/Category")));
            Assert.Equal(new[] { "Shoes", "Shirts" }, Names(await Get(client, "api/Category/CategoryDrodownList"), "text"));
            // IRT matches only Shirts, so the name search is a case-insensitive substring match;
            // the paged search reports the same single hit under totalcount.
            Assert.Equal(new[] { "Shirts" }, Names(await Get(client, "api/Category/Search?categoryName=IRT")));
            Assert.Equal(1, (await Get(client, "api/Category/SearchPagination?pageNo=1&pageSize=10&categoryName=IRT")).GetProperty("totalcount").GetInt32());
            // The owner search is by the owner's name.
            Assert.Equal(new[] { "Shoes", "Boots", "Sneakers", "Shirts" }, Names(await Get(client, $"api/Category/Search?ownerName={shop.ToUpper()}")));
            // The flat owner search above lists each sub-category right after its parent, four
            // names in all, and matched the upper-cased owner name. The paged search by owner
            // counts only the two top-level categories.
            Assert.Equal(2, (await Get(client, $"api/Category/SearchPagination?pageNo=1&pageSize=10&owner={shop}")).GetProperty("totalcount").GetInt32());

            // Sorting by main category ascending puts Shirts before Shoes, so page 2 of size 1
            // holds Shoes; totalcount still counts both categories, not the rows of the page.
            var page = await Get(client, "api/Category/SearchPagination?sortingColumnName=maincategory&ascDesc=asc&pageNo=2&pageSize=1");
            Assert.Equal(2, page.GetProperty("totalcount").GetInt32());
            var second = page.GetProperty("categoryList").EnumerateArray().Single();
            Assert.Equal("Shoes", Str(second, "name"));
            // sr is the row's position across all pages, 2 here, not its index within the page.
            Assert.Equal(2, second.GetProperty("sr").GetInt32());
            Assert.Equal(shop, Str(second, "ownerName"));
            Assert.Equal(new[] { "Boots", "Sneakers" }, Names(second.GetProperty("subCategoryModelList")));

            // Renaming keeps a sub-category by id, adds a new one and drops the one left out.
            string boots = Id((await Get(client, $"api/Category/SubCategory?categoryID={Id(shoes)}"))[0]);
            // The id goes both in the query and as _id in the body. After the call the category is
            // named Footwear and its sub-categories follow the body's order: Winter boots, then
            // Sandals.
            await Put(client, $"api/Category/UpdateCategory?id={Id(shoes)}", new
            {
                _id = Id(shoes), Name = "Footwear", UserCompanyID = company,
                subCategoryModelList = new object[] { new { _id = boots, Name = "Winter boots" }, new { Name = "Sandals" } },
            });
            Assert.Equal(new[] { "Winter boots", "Sandals" }, Names(await Get(client, $"api/Category/SubCategoryDrodownList?categoryID={Id(shoes)}"), "text"));
            // Update, unlike UpdateCategory, answers a status object whose responseType is
            // Success.
            Assert.Equal("Success", Str(await Put(client, $"api/Category/Update?id={Id(shirts)}", new { _id = Id(shirts), Name = "T-Shirts", UserCompanyID = company }), "responseType"));
            Assert.Equal("T-Shirts", Str(await Get(client, $"api/Category/ById?id={Id(shirts)}"), "name"));
            // The tree keeps creation order after both renames and nests each category's current
            // sub-categories.
            var tree = await Get(client, "api/Category/CategoryListwithsubcategory");
            Assert.Equal(new[] { "Footwear", "T-Shirts" }, Names(tree));
            Assert.Equal(new[] { "Winter boots", "Sandals" }, Names(tree[0].GetProperty("subCategoryModelList")));

            // Export takes the ids to write as a JSON array in the POST body and answers CSV text,
            // read raw through Text.
            string[] csv = Lines(await Text(client, "api/Category/Export", new[] { Id(shoes), Id(shirts) }));
            // The header is compared verbatim, including the spaces after some commas.
            Assert.Equal("Sr,Category Name, Sub Category Name, Created Date,Owner Name", csv[0]);
            // A category's first row carries its number, name, first sub-category, date and owner.
            // The owner cell ends in a space, so the suffix ",{shop} " is checked while the date
            // in between is left alone.
            Assert.StartsWith("1,Footwear,Winter boots,", csv[1]);
            Assert.EndsWith($",{shop} ", csv[1]);
            // Each further sub-category gets its own row with the category cells empty. That puts
            // Sandals on the second line and leaves T-Shirts, which has no sub-categories,
            // numbered 2 on the fourth.
            Assert.Equal(",,Sandals,", csv[2]);
            Assert.StartsWith("2,T-Shirts,,", csv[3]);

            // MultipleDelete takes the ids as a JSON body on DELETE and answers true; afterwards
            // both the category list and the deleted category's sub-categories are empty.
            Assert.True((await Delete(client, "api/Category/MultipleDelete", new[] { Id(shoes), Id(shirts) })).GetBoolean());
            Assert.Empty((await Get(client, "api/Category")).EnumerateArray());
            Assert.Empty((await Get(client, $"api/Category/SubCategory?categoryID={Id(shoes)}")).EnumerateArray());
        }

        [Fact]
        public async Task DeletingACategoryMovesItsArticlesAndQrCodesToTheDefaultCategory()
        {
            var (company, client, _) = await Company();
            // A QR code without a category gives the company its default "UnCategorised".
            await Post(client, "api/QrCodeResourceController/Create", new { QrCodeType = "Url", Name = "loose", Website = "http://a.test", UserCompanyID = company });
            // This category is made after the loose QR code, so the company's default category
            // already exists when Hats is deleted.
            var hats = await Post(client, "api/Category/CreateCategory", new { Name = "Hats", UserCompanyID = company, SubCategoryList = new[] { "Caps" } });
            // Caps is the only sub-category of Hats, so index 0 picks it.
            string caps = Id((await Get(client, $"api/Category/SubCategory?categoryID={Id(hats)}"))[0]);
            var qr = await Post(client, "api/QrCodeResourceController/Create", new { QrCodeType = "Url", Name = "cap code", Website = "http://c.test", UserCompanyID = company, CategoryID = Id(hats), SubCategoryID = caps });
            var article = await Post(client, "api/ArticleProduct/Create", new { ArticleName = "Cap", ArticleNumber = "C-1", UserCompanyID = company, CategoryID = Id(hats), SubCategoryID = caps });
            // Read from the database because the QR code answer is not checked for its category.
            Assert.Equal(Id(hats), Stored("QrCodeResource", Id(qr))["CategoryID"].ToString());

            // Delete answers true. Afterwards the only category listed is the default one from the
            // loose QR code, so Single() also proves Hats is gone.
            Assert.True((await Delete(client, $"api/Category/Delete?id={Id(hats)}")).GetBoolean());
            var fallback = (await Get(client, "api/Category")).EnumerateArray().Single();
            Assert.Equal("UnCategorised", Str(fallback, "name"));
            // The default category's first sub-category is where moved rows go; the QR code and
            // the article must both point to that pair, not only to the category.
            string fallbackSub = Id((await Get(client, $"api/Category/SubCategory?categoryID={Id(fallback)}"))[0]);
            foreach (var stored in new[] { Stored("QrCodeResource", Id(qr)), Stored("ArticleProduct", Id(article)) })
            {
                Assert.Equal(Id(fallback), stored["CategoryID"].ToString());
                Assert.Equal(fallbackSub, stored["SubCategoryID"].ToString());
            }
            // The deleted category's sub-categories are removed along with it.
            Assert.Empty((await Get(client, $"api/Category/SubCategory?categoryID={Id(hats)}")).EnumerateArray());

            // Neither a deleted category nor the default one can be deleted.
            Assert.False((await Delete(client, $"api/Category/Delete?id={Id(hats)}")).GetBoolean());
            // Deleting the default also answers false, so the rows just moved there keep their
            // category.
            Assert.False((await Delete(client, $"api/Category/Delete?id={Id(fallback)}")).GetBoolean());
        }

        // ---- App wallet categories ----------------------------------------------------------

        [Fact]
        public async Task AppWalletCategories()
        {
            var (company, client, _) = await Company();
            // AppCreateCategory is the wallet route for making a category and also takes
            // sub-category names; Id() reads the new category's _id.
            string receipts = Id(await Post(client, "api/Category/AppCreateCategory", new { Name = "Receipts", UserCompanyID = company, SubCategoryList = new[] { "Groceries", "Fuel" } }));
            string warranties = Id(await Post(client, "api/Category/AppCreateCategory", new { Name = "Warranties", UserCompanyID = company }));

            // Wallet categories stay apart from the web ones.
            Assert.Empty((await Get(client, "api/Category")).EnumerateArray());
            // REC matches Receipts with case ignored; this search gives sub-categories as a plain
            // string array in creation order.
            var found = (await Get(client, "api/Category/AppCategoryList?searchString=REC")).EnumerateArray().Single();
            Assert.Equal(new[] { "Groceries", "Fuel" }, found.GetProperty("subCategoryList").EnumerateArray().Select(s => s.GetString()));
            var all = await Get(client, "api/Category/AppCategoryListwithsubcategory");
            Assert.Equal(new[] { "Receipts", "Warranties" }, Names(all));
            // This listing orders sub-categories by name, Fuel before Groceries, unlike the
            // creation order above; that is why index 1 below is Groceries.
            Assert.Equal(new[] { "Fuel", "Groceries" }, Names(all[0].GetProperty("subCategoryModelList")));
            string groceries = Id(all[0].GetProperty("subCategoryModelList")[1]);

            // The query id and the body's _id differ, so the route answers a message instead of
            // updating. The HTTP status is still a success, since otherwise Put would throw in
            // Read.
            var mismatch = await Put(client, $"api/Category/AppUpdateCategory?id={warranties}", new { _id = receipts, Name = "Bills", UserCompanyID = company });
            Assert.Equal("Please Insert All Data.", Str(mismatch, "message"));
            Assert.Equal("Success", Str(await Put(client, $"api/Category/AppUpdateCategory?id={receipts}", new
            {
                _id = receipts, Name = "Bills", UserCompanyID = company,
                subCategoryModelList = new object[] { new { _id = groceries, Name = "Food" }, new { Name = "Rent" } },
            }), "responseType"));
            // Bills is the renamed Receipts; it keeps its id and position, so index 0 still picks
            // it.
            var bills = (await Get(client, "api/Category/AppCategoryListwithsubcategory"))[0];
            // Groceries was renamed to Food through its id and Rent was added, while Fuel, left
            // out of the body, no longer appears.
            Assert.Equal(new[] { "Food", "Rent" }, Names(bills.GetProperty("subCategoryModelList")));
            string rent = Id(bills.GetProperty("subCategoryModelList")[1]);
            // Deleting one sub-category by its own id answers a status object rather than a
            // boolean.
            Assert.Equal("Success", Str(await Delete(client, $"api/Category/AppDeleteSubCategoryBySubCategoryId?subCategoryID={rent}"), "responseType"));

            // The article is filed under the renamed category and the id first made for Groceries,
            // now Food; AppCreate is given no article number.
            var milk = await Post(client, "api/ArticleProduct/AppCreate", new { ArticleName = "Milk receipt", UserCompanyID = company, CategoryID = receipts, SubCategoryID = groceries, ArticleServerDateTime = "2026-01-01T10:00:00Z" });
            // categoryProductTotalCount is 1 for the single article. With Rent deleted, Food is
            // the only sub-category, listed with that article.
            var detail = await Get(client, $"api/Category/AppCategorySubCategoryProductList?CategoryId={receipts}");
            Assert.Equal(1, detail.GetProperty("categoryProductTotalCount").GetInt32());
            var food = detail.GetProperty("subCategoriesList").EnumerateArray().Single();
            Assert.Equal("Food", Str(food, "name"));
            Assert.Equal(new[] { "Milk receipt" }, Names(food.GetProperty("articleProductList")));
            // The dropdown flattens the category's articles and names each one under
            // articleProductName.
            Assert.Equal(new[] { "Milk receipt" }, Names(await Get(client, $"api/Category/AppCategoryProductDropDownList?CategoryId={receipts}"), "articleProductName"));

            // AppDelete removes a whole wallet category by its id, leaving only Bills.
            Assert.Equal("Success", Str(await Delete(client, $"api/Category/AppDelete?id={warranties}"), "responseType"));
            Assert.Equal(new[] { "Bills" }, Names(await Get(client, "api/Category/AppCategoryListwithsubcategory")));

            // Clearing the wallet leaves only its default category, holding the wallet's articles.
            Assert.Equal("Success", Str(await Delete(client, $"api/Category/AppCategoryDeleteByUserCompanyId?userCompanyID={company}"), "responseType"));
            // After the wallet is cleared, the only category listed is the default one, flagged
            // isDefault, with a single sub-category.
            var fallback = (await Get(client, "api/Category/AppCategoryListwithsubcategory")).EnumerateArray().Single();
            Assert.Equal("UnCategorised", Str(fallback, "name"));
            Assert.True(fallback.GetProperty("isDefault").GetBoolean());
            var fallbackSub = fallback.GetProperty("subCategoryModelList").EnumerateArray().Single();
            // The article created under Bills/Food must now point at the default category and its
            // only sub-category; the stored pair is compared as one tuple.
            var stored = Stored("ArticleProduct", Id(milk));
            Assert.Equal((Id(fallback), Id(fallbackSub)), (stored["CategoryID"].ToString(), stored["SubCategoryID"].ToString()));
            // The web list is still empty, so the wallet's default category is not one of the web
            // categories.
            Assert.Empty((await Get(client, "api/Category")).EnumerateArray());
        }

        // ---- Certificates -------------------------------------------------------------------

        [Fact]
        public async Task Certificates()
        {
            var (company, client, shop) = await Company();
            var iso = await Post(client, "api/Certificate/Create", new { Name = "ISO 9001", Website = "http://iso.test", UserCompanyID = company });
            var fair = await Post(client, "api/Certificate/Create", new { Name = "Fair Trade", Website = "http://ft.test", UserCompanyID = company });
            // The lower-case name still finds ISO 9001, and the next check with the certificate's
            // own id reports no clash.
            Assert.True((await Get(client, "api/Certificate/CheckCertificate?certificateName=iso 9001")).GetBoolean());
            Assert.False((await Get(client, $"api/Certificate/CheckCertificate?id={Id(iso)}&certificateName=ISO 9001")).GetBoolean());

            // All uploads go through one multipart route. targetId ties the file to the
            // certificate, and fileType tells a logo (certificatelogo) from the document
            // (certificate). The answer is an array with one entry per file, whose filePath is the
            // blob name.
            string logo = Str((await Send(client, HttpMethod.Post, "api/FileUpload/Create", Form(new[] { ("targetId", Id(iso)), ("fileType", "certificatelogo") }, ("files", "logo.png", "logo")))) [0], "filePath");
            string document = Str((await Send(client, HttpMethod.Post, "api/FileUpload/Create", Form(new[] { ("targetId", Id(iso)), ("fileType", "certificate") }, ("files", "iso.pdf", "pdf")))) [0], "filePath");
            // Each blob holds exactly the bytes sent, so each path maps back to its own upload.
            Assert.Equal(("logo", "pdf"), (await Blob(logo), await Blob(document)));

            // The certificate list carries the logo's blob path under _LogoPath.
            Assert.Equal(logo, Str((await Get(client, "api/Certificate"))[0], "_LogoPath"));
            // Sort and search in one call: iso matches only ISO 9001, so totalcount is 1 and the
            // single row is numbered 1.
            var page = await Get(client, "api/Certificate/SearchPagination?sortingColumnName=name&ascDesc=desc&pageNo=1&pageSize=10&certificateName=iso");
            Assert.Equal(1, page.GetProperty("totalcount").GetInt32());
            var hit = page.GetProperty("certificateList").EnumerateArray().Single();
            // documentPath is the blob name of the certificate-type upload, separate from the logo
            // path.
            Assert.Equal((document, shop, 1), (Str(hit, "documentPath"), Str(hit, "ownerName"), hit.GetProperty("sr").GetInt32()));

            // An article's chosen certificates are marked in the web list.
            string article = await Article(client, company, "jacket");
            // UpdateArticleCertificate records which certificates the article has chosen; only
            // Fair Trade is chosen here.
            await Post(client, "api/FileUpload/UpdateArticleCertificate", new { articleId = article, fileType = "ArticleProductCertificate", certificateId = new[] { Id(fair) }, userCompanyID = company });
            var marked = await Get(client, $"api/Certificate/GetAllCertificateweb?ArticaleID={article}");
            // The web list returns the company's certificates in creation order, ISO 9001 then
            // Fair Trade, each flagged by whether the given article chose it, hence false then
            // true.
            Assert.Equal(new[] { false, true }, marked.EnumerateArray().Select(c => c.GetProperty("isCertificateselect").GetBoolean()));

            await Put(client, $"api/Certificate/Update?id={Id(iso)}", new { _id = Id(iso), Name = "ISO 9001:2015", Website = "http://iso.test", UserCompanyID = company });
            Assert.Equal("ISO 9001:2015", Str(await Get(client, $"api/Certificate/ById?id={Id(iso)}"), "name"));
            // DeleteDocument removes only the certificate's document file. Its blob is gone
            // afterwards, and a second call finds nothing and answers false.
            Assert.True((await Delete(client, $"api/Certificate/DeleteDocument?certificateId={Id(iso)}")).GetBoolean());
            Assert.Null(await Blob(document));
            Assert.False((await Delete(client, $"api/Certificate/DeleteDocument?certificateId={Id(iso)}")).GetBoolean());

            // Unlike the category export, the owner cell here is quoted and ends in a space, so
            // the suffix check includes the quotes.
            string[] csv = Lines(await Text(client, "api/Certificate/Export", new[] { Id(iso), Id(fair) }));
            Assert.Equal("Sr,CertificateName,CertificateWebsite,Created_Date,Owner_Name", csv[0]);
            Assert.StartsWith("1,ISO 9001:2015,http://iso.test,", csv[1]);
            Assert.EndsWith($",\"{shop} \"", csv[1]);
            Assert.StartsWith("2,Fair Trade,http://ft.test,", csv[2]);

            // AppGenerateCertificate makes a certificate from just a name, and createdBy is set to
            // the company id given in the body.
            var generated = await Post(client, "api/Certificate/AppGenerateCertificate", new { Name = "Scanned", UserCompanyID = company });
            Assert.Equal(company, Str(generated, "createdBy"));

            // Deleting a certificate takes its files with it.
            Assert.True((await Delete(client, $"api/Certificate/Delete?id={Id(iso)}")).GetBoolean());
            // The logo blob goes with the certificate, and no certificatelogo row is listed for
            // its id any more.
            Assert.Null(await Blob(logo));
            Assert.Empty((await Get(client, $"api/FileUpload?targetID={Id(iso)}&FileType=certificatelogo")).EnumerateArray());
            // MultipleDelete takes both the web-made and the app-made certificate, leaving the
            // list empty.
            Assert.True((await Delete(client, "api/Certificate/MultipleDelete", new[] { Id(fair), Id(generated) })).GetBoolean());
            Assert.Empty((await Get(client, "api/Certificate")).EnumerateArray());
        }

        // ---- Labels -------------------------------------------------------------------------

        [Fact]
        public async Task Labels()
        {
            var (company, client, shop) = await Company();
            var organic = await Post(client, "api/Label/Create", new { Name = "Organic", Description = "bio", UserCompanyID = company });
            var vegan = await Post(client, "api/Label/Create", new { Name = "Vegan", Description = "plants", UserCompanyID = company });
            // Label name checks follow the same rule as categories and certificates: case is
            // ignored, and the label's own id is excluded.
            Assert.True((await Get(client, "api/Label/CheckLabel?labelName=ORGANIC")).GetBoolean());
            Assert.False((await Get(client, $"api/Label/CheckLabel?id={Id(organic)}&labelName=organic")).GetBoolean());
            // The dropdown lists labels in creation order under text.
            Assert.Equal(new[] { "Organic", "Vegan" }, Names(await Get(client, "api/Label/DropdownList"), "text"));

            // fileType label marks the upload as the label's logo; the paged list returns its
            // filePath as logoPath.
            string logo = Str((await Send(client, HttpMethod.Post, "api/FileUpload/Create", Form(new[] { ("targetId", Id(organic)), ("fileType", "label") }, ("files", "bio.png", "bio")))) [0], "filePath");
            var page = await Get(client, "api/Label/SearchPagination?sortingColumnName=name&ascDesc=desc&pageNo=1&pageSize=10");
            // Descending by name puts Vegan first, so Organic, which has the logo, is at index 1.
            Assert.Equal(new[] { "Vegan", "Organic" }, Names(page.GetProperty("labelList")));
            Assert.Equal((logo, shop), (Str(page.GetProperty("labelList")[1], "logoPath"), Str(page.GetProperty("labelList")[1], "ownerName")));
            // A search with no hit answers a zero count and an empty list rather than an error.
            // This page spells the count totalCount, where the category and certificate pages use
            // totalcount.
            var none = await Get(client, "api/Label/SearchPagination?pageNo=1&pageSize=10&labelName=zzz");
            Assert.Equal(0, none.GetProperty("totalCount").GetInt32());
            Assert.Empty(none.GetProperty("labelList").EnumerateArray());

            // The name stays Vegan; only the description changes.
            await Put(client, $"api/Label/Update?id={Id(vegan)}", new { _id = Id(vegan), Name = "Vegan", Description = "no animals", UserCompanyID = company });
            Assert.Equal("no animals", Str(await Get(client, $"api/Label/ById?id={Id(vegan)}"), "description"));
            string[] csv = Lines(await Text(client, "api/Label/Export", new[] { Id(organic), Id(vegan) }));
            Assert.Equal("Sr,Label_Name,LabelDescription,Created_Date,Owner_Name", csv[0]);
            // Row 2 is Vegan, the second id sent; its owner cell is quoted with a trailing space,
            // as in the certificate export.
            Assert.StartsWith("2,Vegan,no animals,", csv[2]);
            Assert.EndsWith($",\"{shop} \"", csv[2]);

            // Delete by id and MultipleDelete by a body array both answer true, and afterwards the
            // label list is empty.
            Assert.True((await Delete(client, $"api/Label/Delete?id={Id(organic)}")).GetBoolean());
            Assert.True((await Delete(client, "api/Label/MultipleDelete", new[] { Id(vegan) })).GetBoolean());
            Assert.Empty((await Get(client, "api/Label")).EnumerateArray());
        }

        // ---- Vendors ------------------------------------------------------------------------

        [Fact]
        public async Task Vendors()
        {
            var (company, client, shop) = await Company();
            const string germany = "65c100000000000000000016"; // shipped in seed/GenericListing.json
            // Acme gets a full address and the country id, Bolt only a name and email; the
            // export's address cell below is built from Acme's fields.
            var acme = await Post(client, "api/Vendor/Create", new { Name = "Acme", Email = "a@acme.test", Country = germany, City = "Berlin", Street = "Main", HouseNumber = "1", PostCode = "10115", UserCompanyID = company });
            var bolt = await Post(client, "api/Vendor/Create", new { Name = "Bolt", Email = "b@bolt.test", UserCompanyID = company });
            // The create answer already resolves the country id to its name under countryDetail.
            Assert.Equal("Germany", Str(acme.GetProperty("countryDetail"), "name"));
            Assert.Equal(new[] { "Acme", "Bolt" }, Names(await Get(client, "api/Vendor/DropdownList"), "text"));

            // The vendor fileType makes the upload the vendor's logo; its blob path shows up as
            // logoPath on the vendor's list row.
            string logo = Str((await Send(client, HttpMethod.Post, "api/FileUpload/Create", Form(new[] { ("targetId", Id(acme)), ("fileType", "vendor") }, ("files", "acme.png", "acme")))) [0], "filePath");
            var page = await Get(client, "api/Vendor/SearchPagination?sortingColumnName=email&ascDesc=desc&pageNo=1&pageSize=10");
            Assert.Equal(new[] { "Bolt", "Acme" }, Names(page.GetProperty("vendorList")));
            Assert.Equal(logo, Str(page.GetProperty("vendorList")[1], "logoPath"));
            // BO matches only Bolt, with case ignored.
            var bo = await Get(client, "api/Vendor/SearchPagination?pageNo=1&pageSize=10&vendorName=BO");
            Assert.Equal(new[] { "Bolt" }, Names(bo.GetProperty("vendorList")));
            Assert.Equal(1, bo.GetProperty("totalCount").GetInt32());

            // Bolt gets the country id only on update, and ById then resolves it to Germany as for
            // Acme.
            await Put(client, $"api/Vendor/Update?id={Id(bolt)}", new { _id = Id(bolt), Name = "Bolt GmbH", Email = "b@bolt.test", Country = germany, UserCompanyID = company });
            var updated = await Get(client, $"api/Vendor/ById?id={Id(bolt)}");
            Assert.Equal(("Bolt GmbH", "Germany"), (Str(updated, "name"), Str(updated.GetProperty("countryDetail"), "name")));
            string[] csv = Lines(await Text(client, "api/Vendor/Export", new[] { Id(acme), Id(bolt) }));
            Assert.Equal("Sr,Vendor_Name,Vendor_Email,Vendor_Website,Contact_Number,Vendor_Address,Vendor_Description,Added_Date,Created_Date,Owner_Name", csv[0]);
            // The address cell joins house number, street, city, post code and country name into
            // one quoted value, "1, Main, Berlin - 10115, Germany". Acme's empty website and
            // contact number leave two empty cells before it.
            Assert.StartsWith("1,Acme,a@acme.test,,,\"1, Main, Berlin - 10115, Germany\",", csv[1]);
            Assert.EndsWith($",\"{shop} \"", csv[1]);

            // A vendor goes with its logo; a company the program does not know (no sign-up) deletes nothing.
            string stranger = ObjectId.GenerateNewId().ToString();
            // A client for a random ObjectId that never went through RegisterCompany. Creating a
            // vendor works for it, but its delete answers false.
            HttpClient strangerClient = await factory.Client(stranger);
            var other = await Post(strangerClient, "api/Vendor/Create", new { Name = "Other", UserCompanyID = stranger });
            Assert.False((await Delete(strangerClient, $"api/Vendor/Delete?id={Id(other)}")).GetBoolean());
            // The sign-up company's delete succeeds and also removes the vendor's logo blob.
            Assert.True((await Delete(client, $"api/Vendor/Delete?id={Id(acme)}")).GetBoolean());
            Assert.Null(await Blob(logo));
            // MultipleDelete removes the last vendor, leaving the list empty.
            Assert.True((await Delete(client, "api/Vendor/MultipleDelete", new[] { Id(bolt) })).GetBoolean());
            Assert.Empty((await Get(client, "api/Vendor")).EnumerateArray());
        }

        // ---- Lookup lists -------------------------------------------------------------------

        [Fact]
        public async Task LookupLists()
        {
            var (company, client, shop) = await Company();
            // The shipped lists that other jobs look up by category or name.
            Assert.Equal(new[] { "EUR", "GBP", "USD" }, Names(await Get(client, "api/GenericListing/GetAdminAllCurrencyList"), "label"));
            // The package currency list gives the symbol under otherName, in the same order as the
            // admin list's labels.
            Assert.Equal(new[] { "€", "£", "$" }, Names(await Get(client, "api/GenericListing/GetPackageCurrencyList"), "otherName"));
            // Repeat options are looked up with a lower-case categoryName and come back in this
            // fixed order, shortest interval first.
            Assert.Equal(new[] { "Daily", "Weekly", "Monthly", "Quarterly", "Half Yearly", "Yearly" }, Names(await Get(client, "api/GenericListing/GetAllRepeatOptionType?categoryName=repeatoption")));
            // Assert.Contains is used because these lists hold more entries than the test needs.
            Assert.Contains("Url", Names(await Get(client, "api/GenericListing/DropdownList?categoryName=QrCodeType"), "text"));
            Assert.Contains("Germany", Names(await Get(client, "api/GenericListing/DropdownList?categoryName=Country"), "text"));

            // A company's first currency becomes its default, the next does not.
            var chf = await Post(client, "api/GenericListing/Create", new { Category = "Currency", Name = "CHF", OtherName = "Fr", UserCompanyID = company });
            var jpy = await Post(client, "api/GenericListing/Create", new { Category = "Currency", Name = "JPY", OtherName = "¥", UserCompanyID = company });
            // isDefault is set at creation: true for the company's first currency, false for the
            // next.
            Assert.Equal((true, false), (chf.GetProperty("isDefault").GetBoolean(), jpy.GetProperty("isDefault").GetBoolean()));
            // categoryName matches regardless of case, and this list holds only the company's two
            // currencies, not the shipped ones.
            Assert.Equal(new[] { "CHF", "JPY" }, Names(await Get(client, "api/GenericListing?categoryName=CURRENCY")));
            // The dropdown puts the shipped currencies first and then the company's, all under
            // label.
            Assert.Equal(new[] { "EUR", "GBP", "USD", "CHF", "JPY" }, Names(await Get(client, "api/GenericListing/GetAllCurrencyDropDownList"), "label"));
            Assert.Contains("CHF", Names(await Get(client, "api/GenericListing/GetAllCurrencyList?categoryName=currency")));
            // ch matches only CHF, with case ignored.
            var page = await Get(client, "api/GenericListing/SearchPagination?pageNo=1&pageSize=10&genericName=ch");
            Assert.Equal(new[] { "CHF" }, Names(page.GetProperty("genericListingList")));
            Assert.Equal(1, page.GetProperty("totalCount").GetInt32());
            // The owner search by the sign-up name counts both of the company's currencies.
            Assert.Equal(2, (await Get(client, $"api/GenericListing/SearchPagination?pageNo=1&pageSize=10&owner={shop}")).GetProperty("totalCount").GetInt32());

            // Update answers the bare id as text, so the PutText result is compared with Id(jpy)
            // directly.
            Assert.Equal(Id(jpy), await PutText(client, $"api/GenericListing/Update?id={Id(jpy)}", new { _id = Id(jpy), Category = "Currency", Name = "JPY", OtherName = "yen", UserCompanyID = company }));
            Assert.Equal("yen", Str(await Get(client, $"api/GenericListing/ById?id={Id(jpy)}"), "otherName"));
            // After JPY is deleted, only CHF is left in the company's currency list.
            Assert.True((await Delete(client, $"api/GenericListing/Delete?id={Id(jpy)}")).GetBoolean());
            Assert.Equal(new[] { "CHF" }, Names(await Get(client, "api/GenericListing?categoryName=currency")));
        }

        // ---- App settings -------------------------------------------------------------------

        [Fact]
        public async Task CustomerSettings()
        {
            var (company, client, _) = await Company();
            // The sign-up gives the company its first settings; once they are deleted there is nothing to change.
            var signUp = await Get(client, "api/CustomerSetting/ByUserCompanyId");
            // The settings made at sign-up open on touchtoscan and use mute on scan.
            Assert.Equal(("touchtoscan", "mute"), (Str(signUp, "openingAPPNextPage"), Str(signUp, "qrCodeScanAction")));
            // Once the settings are deleted, both update routes below find nothing for the company
            // and answer Error rather than creating a new row.
            Assert.True((await Delete(client, $"api/CustomerSetting/Delete?id={Id(signUp)}")).GetBoolean());
            Assert.Equal("Error", Str(await Get(client, $"api/CustomerSetting/UpdateUponScan?userCompanyID={company}&typeName=Mute"), "responseType"));
            Assert.Equal("Error", Str(await Get(client, $"api/CustomerSetting/UpdateUponFirstPage?userCompanyID={company}&typeName=Wallet"), "responseType"));

            // Push notifications and opening scanned links start switched on.
            var setting = await Post(client, "api/CustomerSetting/Create", new { Email = "u@x.test", OpeningAPPNextPage = "wallet", QrCodeScanAction = "vibrate", IsAllowPushNotification = false, UserCompanyID = company });
            // Both flags come back true although IsAllowPushNotification was sent as false, so
            // Create sets them itself.
            Assert.True(setting.GetProperty("isAllowPushNotification").GetBoolean() && setting.GetProperty("isScanUrlOpen").GetBoolean());

            // Each route takes its value plus userCompanyID in the query and answers the updated
            // settings, whose _id must be the row just created.
            foreach (string url in new[] { "UpdateIsPushNotification?isPushNotification=false", "UpdateIsScanURL?isScanUrl=false", "UpdateUponFirstPage?typeName=Touch To Scan", "UpdateUponScan?typeName=Mute" })
                Assert.Equal(Id(setting), Str(await Get(client, $"api/CustomerSetting/{url}&userCompanyID={company}"), "_id"));
            var mine = await Get(client, "api/CustomerSetting/ByUserCompanyId");
            // The type names are stored in a reduced form: "Touch To Scan" becomes touchtoscan and
            // "Mute" becomes mute.
            Assert.Equal((false, false, "touchtoscan", "mute"), (mine.GetProperty("isAllowPushNotification").GetBoolean(), mine.GetProperty("isScanUrlOpen").GetBoolean(), Str(mine, "openingAPPNextPage"), Str(mine, "qrCodeScanAction")));

            // The full update changes the email and scan action and turns push notifications back
            // on; the body has no scan-URL field.
            await Put(client, $"api/CustomerSetting/Update?id={Id(setting)}", new { _id = Id(setting), Email = "new@x.test", OpeningAPPNextPage = "wallet", QrCodeScanAction = "sound", IsAllowPushNotification = true, UserCompanyID = company });
            var read = await Get(client, $"api/CustomerSetting/ById?id={Id(setting)}");
            // isScanUrlOpen stays false from the earlier switch, so a full update without that
            // field leaves it as it was.
            Assert.Equal(("new@x.test", "sound", true, false), (Str(read, "email"), Str(read, "qrCodeScanAction"), read.GetProperty("isAllowPushNotification").GetBoolean(), read.GetProperty("isScanUrlOpen").GetBoolean()));
            // Exactly one settings row exists for the company, the one created above.
            Assert.Single((await Get(client, "api/CustomerSetting")).EnumerateArray());
            Assert.True((await Delete(client, $"api/CustomerSetting/Delete?id={Id(setting)}")).GetBoolean());
            Assert.Empty((await Get(client, "api/CustomerSetting")).EnumerateArray());
        }

        // ---- Web links ----------------------------------------------------------------------

        [Fact]
        public async Task ExternalLinks()
        {
            var (company, client, _) = await Company();
            string article = await Article(client, company, "kettle");
            // Links hang off article segments, so two segments are made on the same article, one
            // per link.
            string segment = Id(await Post(client, "api/ArticleProductSegment/Create", new { ArticleID = article, Title = "Manual" }));
            string other = Id(await Post(client, "api/ArticleProductSegment/Create", new { ArticleID = article, Title = "Shop" }));
            var manual = await Post(client, "api/ExternalLink/Create", new { Name = "Manual", LinkURL = "http://m.test", ArticleSegmentID = segment, UserCompanyID = company });
            await Post(client, "api/ExternalLink/Create", new { Name = "Shop", LinkURL = "http://s.test", ArticleSegmentID = other, UserCompanyID = company });
            // ByArticleSegmentID answers a single link object, the one for the Manual segment, not
            // a list.
            Assert.Equal(Id(manual), Id(await Get(client, $"api/ExternalLink/ByArticleSegmentID?articleSegmentId={segment}")));

            // Update answers the bare id as text.
            Assert.Equal(Id(manual), await PutText(client, $"api/ExternalLink/Update?id={Id(manual)}", new { _id = Id(manual), Name = "User manual", LinkURL = "http://m.test/v2", ArticleSegmentID = segment, UserCompanyID = company }));
            var read = await Get(client, $"api/ExternalLink/ById?id={Id(manual)}");
            // createdDate is compared on its first 19 characters, the date and time to the second,
            // so the update must leave the creation time as it was; anything after the seconds is
            // ignored.
            Assert.Equal(("User manual", "http://m.test/v2", Str(manual, "createdDate")[..19]), (Str(read, "name"), Str(read, "linkURL"), Str(read, "createdDate")[..19]));
            // The list keeps creation order after the rename.
            Assert.Equal(new[] { "User manual", "Shop" }, Names(await Get(client, "api/ExternalLink")));
            Assert.True((await Delete(client, $"api/ExternalLink/Delete?id={Id(manual)}")).GetBoolean());
            // A second delete of the same id answers false.
            Assert.False((await Delete(client, $"api/ExternalLink/Delete?id={Id(manual)}")).GetBoolean());
            Assert.Equal(new[] { "Shop" }, Names(await Get(client, "api/ExternalLink")));
        }

        // ---- Files --------------------------------------------------------------------------

        [Fact]
        public async Task FilesInBlobStorage()
        {
            var (company, client, _) = await Company();
            string target = await Article(client, company, "boot");
            // Two files in one request share the form field files. The answer lists them in the
            // order sent, so paths[0] is front and paths[1] is back.
            var created = await Send(client, HttpMethod.Post, "api/FileUpload/Create",
                Form(new[] { ("targetId", target), ("fileType", "ArticleImage"), ("displayOrder", "2"), ("alt", "front") }, ("files", "front.png", "front"), ("files", "back.png", "back")));
            string[] paths = Names(created, "filePath");
            Assert.Equal(("front", "back"), (await Blob(paths[0]), await Blob(paths[1])));
            var front = Stored("FileUpload", Id(created[0]));
            // FileSize is the byte count of the content: "front" is 5 UTF-8 bytes, hence 5L.
            // OriginalFileName keeps the name sent in the form, and Alt holds the form's alt
            // field.
            Assert.Equal((company, "front.png", 5L, "front"), (front["UserCompanyID"].AsString, front["OriginalFileName"].AsString, front["FileSize"].ToInt64(), front["Alt"].AsString));

            // Display order decides the list order.
            Assert.Equal("Success", Str(await Put(client, "api/FileUpload/UpdateDisplayOrder", new[] { new { _id = Id(created[0]), DisplayOrder = 5, UserCompanyID = company }, new { _id = Id(created[1]), DisplayOrder = 1, UserCompanyID = company } }), "responseType"));
            // With orders 5 and 1, back comes first. The FileType query is in lower case, so it is
            // matched regardless of case.
            Assert.Equal(new[] { paths[1], paths[0] }, Names(await Get(client, $"api/FileUpload?targetID={target}&FileType=articleimage"), "filePath"));

            // Update puts a new blob in place of the file named, not the first of that target and type.
            var updated = await Send(client, HttpMethod.Put, "api/FileUpload/Update?id=" + Id(created[1]), Form(new[] { ("targetId", target), ("fileType", "ArticleImage") }, ("files", "new.png", "new")));
            Assert.Equal(Id(created[1]), Id(updated));
            // The new content is readable under the answer's filePath, the old back blob now reads
            // as null, and front's blob still holds its content.
            Assert.Equal(("new", null, "front"), (await Blob(Str(updated, "filePath")), await Blob(paths[1]), await Blob(paths[0])));
            // The row takes the original name of the new file.
            Assert.Equal("new.png", Str(await Get(client, $"api/FileUpload/ById?id={Id(updated)}"), "originalFileName"));

            // Delete removes the blob but keeps the row, flagging it IsDeleted in the database.
            Assert.True((await Delete(client, $"api/FileUpload/Delete?id={Id(created[0])}")).GetBoolean());
            Assert.Null(await Blob(paths[0]));
            Assert.True(Stored("FileUpload", Id(created[0]))["IsDeleted"].AsBoolean);
            // AppDelete answers a status object and also removes the blob of the updated file.
            Assert.Equal("Success", Str(await Delete(client, $"api/FileUpload/AppDelete?id={Id(updated)}"), "responseType"));
            Assert.Null(await Blob(Str(updated, "filePath")));

            // Two SizeTable files are added to the same article. DeleteSizeTable takes the article
            // id and the type, not a file id.
            var sizes = await Send(client, HttpMethod.Post, "api/FileUpload/Create", Form(new[] { ("targetId", target), ("fileType", "SizeTable") }, ("files", "s.png", "s"), ("files", "m.png", "m")));
            // Both size table blobs read null afterwards, and a repeat call finds nothing and
            // answers false.
            Assert.True((await Delete(client, $"api/FileUpload/DeleteSizeTable?id={target}&fileType=SizeTable")).GetBoolean());
            Assert.Equal(new string[] { null, null }, new[] { await Blob(Str(sizes[0], "filePath")), await Blob(Str(sizes[1], "filePath")) });
            Assert.False((await Delete(client, $"api/FileUpload/DeleteSizeTable?id={target}&fileType=SizeTable")).GetBoolean());

            // An empty file is stored and answered like any other.
            var empty = await Send(client, HttpMethod.Post, "api/FileUpload/Create", Form(new[] { ("targetId", target), ("fileType", "ArticleDocument") }, ("files", "empty.txt", "")));
            // An empty content gives a FileSize of 0.
            Assert.Equal(0L, Stored("FileUpload", Id(empty[0]))["FileSize"].ToInt64());

            // createBackgroundImage needs no fields and answers the blob name under responseUrl.
            var background = await Send(client, HttpMethod.Post, "api/FileUpload/createBackgroundImage", Form(new (string, string)[0], ("files", "bg.jpg", "sky")));
            Assert.Equal("sky", await Blob(Str(background, "responseUrl")));

            // YouTube links are stored as rows without a blob; an empty list is turned away.
            Assert.Equal("Please Insert Youtube Link.", Str(await Post(client, "api/FileUpload/SaveYouTubeLink", new { TargetID = target, FileType = "ArticleVideo", YouTubeLinkList = new string[0] }), "message"));
            // Each link in the list becomes its own row, listed in the order sent with the link
            // under youTubeLink.
            Assert.Equal("Success", Str(await Post(client, "api/FileUpload/SaveYouTubeLink", new { TargetID = target, FileType = "ArticleVideo", YouTubeLinkList = new[] { "https://youtu.be/a", "https://youtu.be/b" } }), "responseType"));
            var videos = await Get(client, $"api/FileUpload?targetID={target}&FileType=ArticleVideo");
            Assert.Equal(new[] { "https://youtu.be/a", "https://youtu.be/b" }, Names(videos, "youTubeLink"));
            // Such a row is removed through the same Delete route as file rows.
            Assert.True((await Delete(client, $"api/FileUpload/Delete?id={Id(videos[0])}")).GetBoolean());
        }

        [Fact]
        public async Task BlobRoutes()
        {
            // Only the client is needed; these routes take no company or target.
            var (_, client, _) = await Company();
            // The answer is the new blob name as plain text, keeping the uploaded file's
            // extension.
            var added = await client.PostAsync("api/FileUpload/AddAllBlobFileAsync", Form(new (string, string)[0], ("files", "a.txt", "alpha")));
            string name = await added.Content.ReadAsStringAsync();
            Assert.EndsWith(".txt", name);
            Assert.Equal("alpha", await Blob(name));

            // The copy route takes the name in the query and a null body, and answers a different
            // blob name holding the same content.
            string copy = await (await client.PostAsync($"api/FileUpload/BlobFileAsynccpoypaste?fileName={name}", null)).Content.ReadAsStringAsync();
            Assert.NotEqual(name, copy);
            Assert.Equal("alpha", await Blob(copy));

            // Removing the original answers the text true and leaves the copy readable, so the
            // copy doesn't depend on the original.
            Assert.Equal("true", await client.GetStringAsync($"api/FileUpload/RemovedBlobFileAsync?fileName={name}"));
            Assert.Null(await Blob(name));
            Assert.Equal("alpha", await Blob(copy));

            // The app route takes the file as a base64 string in the body, sent by Text as a JSON
            // string, and the extension in the query; it answers the blob name.
            string fromApp = await Text(client, "api/FileUpload/AppAddAllBlobFileAsync?extension=.txt", Convert.ToBase64String(Encoding.UTF8.GetBytes("beta")));
            Assert.Equal("beta", await Blob(fromApp));
            // Without an extension nothing is stored.
            Assert.Equal("", await Text(client, "api/FileUpload/AppAddAllBlobFileAsync?extension=", Convert.ToBase64String(Encoding.UTF8.GetBytes("gamma"))));
        }

        [Fact]
        public async Task StorageUsedIsCountedAgainstThePackage()
        {
            var (company, client, _) = await Company();
            string target = await Article(client, company, "camera");
            // Builds an app upload body with one file whose data is the base64 of "photo" (5
            // bytes) and whose size is declared separately from the data.
            object Upload(string path, long size) => new { TargetID = target, TargerType = "ArticleImage", FileList = new[] { new { data = Convert.ToBase64String(Encoding.UTF8.GetBytes("photo")), path, size } } };
            // Rows are counted straight from the collection at the end, to show that refused
            // uploads added none.
            var rows = factory.Database.GetCollection<BsonDocument>("FileUpload");

            // On the sign-up's trial package every stored byte counts, up to the plan's limit.
            long Used() => factory.Database.GetCollection<BsonDocument>("UserPackageFeature").Find(new BsonDocument("UserCompanyId", company)).Single()["DataStorageCountUsed"].ToInt64();
            var web = await Send(client, HttpMethod.Post, "api/FileUpload/Create", Form(new[] { ("targetId", target), ("fileType", "ArticleImage") }, ("files", "web.png", "web-picture")));
            // The web upload is counted by its real size: "web-picture" is 11 bytes.
            Assert.Equal(11, Used());
            // This upload adds 5 to the count.
            Assert.Equal("Success", Str(await Post(client, "api/FileUpload/AppCreate", Upload("/phone/a.jpg", 5)), "responseType"));
            // Here the size is taken from the bytes themselves.
            Assert.Equal("Success", Str(await Post(client, "api/FileUpload/AppCreateWithOutFileSize", Upload("/phone/b.jpg", 0)), "responseType"));
            // 11 + 5 + 5 = 21: the second app upload declared size 0 but was counted by its 5 data
            // bytes.
            Assert.Equal(21, Used());
            // A refused upload leaves no blob behind.
            string refused = Guid.NewGuid().ToString("N");
            // A declared size of 200,000,000 bytes is refused with Storage Error. The data is a
            // fresh GUID's 32 hex digits, text that no other blob would hold.
            Assert.Equal("Storage Error", Str(await Post(client, "api/FileUpload/AppCreate", new { TargetID = target, TargerType = "ArticleImage", FileList = new[] { new { data = Convert.ToBase64String(Encoding.UTF8.GetBytes(refused)), path = "/phone/c.jpg", size = 200_000_000L } } }), "responseType"));
            // Scans the whole container page by page, downloading only blobs whose length equals
            // the 32 bytes of that text, and checks that none holds it.
            var blobs = new List<string>();
            BlobContinuationToken token = null;
            do
            {
                var segment = await Container().ListBlobsSegmentedAsync(token);
                blobs.AddRange(await Task.WhenAll(segment.Results.OfType<CloudBlockBlob>().Where(b => b.Properties.Length == refused.Length).Select(b => b.DownloadTextAsync())));
                // A null continuation token means the last page has been read.
                token = segment.ContinuationToken;
            } while (token != null);
            Assert.DoesNotContain(refused, blobs);

            var stored = await Get(client, $"api/FileUpload?targetID={target}&FileType=ArticleImage");
            // The refused upload made no row. Only the three accepted files are listed, in upload
            // order, with the app files named by the last segment of their paths.
            Assert.Equal(new[] { "web.png", "a.jpg", "b.jpg" }, Names(stored, "originalFileName"));
            // Each blob holds what was uploaded; Blob runs for all the paths at once.
            Assert.Equal(new[] { "web-picture", "photo", "photo" }, await Task.WhenAll(Names(stored, "filePath").Select(Blob)));
            Assert.Equal("Success", Str(await Delete(client, $"api/FileUpload/AppDelete?id={Id(web[0])}"), "responseType"));
            // Deleting the 11-byte web file brings the count from 21 down to 10.
            Assert.Equal(10, Used());

            // Without a usable package (the trial cancelled through api/UserPackage) the app's uploads are refused and nothing is stored.
            Assert.True((await Get(client, $"api/UserPackage/UserPackageCancel?UserCompanyId={company}")).GetBoolean());
            // Both app upload routes are refused once the package is cancelled.
            foreach (string route in new[] { "AppCreate", "AppCreateWithOutFileSize" })
                Assert.Equal("Storage Error", Str(await Post(client, $"api/FileUpload/{route}", Upload("/phone/p.jpg", 5)), "responseType"));
            // The article still has 3 rows, so neither refused upload added one.
            Assert.Equal(3, rows.CountDocuments(new BsonDocument("TargetID", target)));
        }

        // ---- Attributes, values and variants -----------------------------------------------

        [Fact]
        public async Task Variants()
        {
            var (company, client, shop) = await Company();
            // The combinations are the cross product of the value lists with the first attribute
            // varying slowest: 3 colours by 2 sizes give 6 rows, Red/S through Green/M, with the
            // values under attributeValue1 and attributeValue2.
            var combos = await Post(client, "api/Attribute/GenerateAttributeCombination", new[] { new { name = "Color", otherList = new[] { "Red", "Blue", "Green" } }, new { name = "Size", otherList = new[] { "S", "M" } } });
            Assert.Equal(new[] { "Red/S", "Red/M", "Blue/S", "Blue/M", "Green/S", "Green/M" },
                combos.GetProperty("attributeCombinationList").EnumerateArray().Select(c => Str(c, "attributeValue1") + "/" + Str(c, "attributeValue2")));
            // No attributes give an empty combination list rather than an error.
            Assert.Empty((await Post(client, "api/Attribute/GenerateAttributeCombination", new object[0])).GetProperty("attributeCombinationList").EnumerateArray());

            string article = Id(await Post(client, "api/ArticleProduct/Create", new { ArticleName = "Sneaker", ArticleNumber = "SN-1", UserCompanyID = company }));
            // The form uses indexed keys. combinationCount and selectedAttributeCount give how
            // many rows and attributes follow, and the attribute comes as _name0 and _other0 with
            // comma-separated values. Each combination field ends in its row index, so
            // attributeValue10 is value 1 of row 0, and profileImage0 is the picture of row 0.
            var saved = await Send(client, HttpMethod.Post, "api/Attribute/SaveAttributeCombination1", Form(new[]
            {
                ("ArticleID", article), ("ArticleTypeID", ""), ("combinationCount", "2"), ("selectedAttributeCount", "1"),
                ("AttributeMapping_name0", "Color"), ("AttributeMapping_other0", "Red,Green"),
                ("AttributeCombinationList_attributeValue10", "Red"), ("AttributeCombinationList_price0", "5.00"), ("AttributeCombinationList_sku0", "R"),
                ("AttributeCombinationList_attributeValue11", "Green"), ("AttributeCombinationList_price1", "6.00"), ("AttributeCombinationList_sku1", "G"),
            }, ("profileImage0", "red.png", "red")));
            // Id2 reads the id of combination i in the order sent: Red, then Green.
            string red = Id2(saved, 0), green = Id2(saved, 1);
            var list = await Get(client, $"api/Attribute/ArticleAttributeList?ArticleID={article}");
            // The stored attribute keeps its values in the order sent, split at the comma.
            Assert.Equal(new[] { "Red", "Green" }, list.GetProperty("attributeMappingList")[0].GetProperty("otherList").EnumerateArray().Select(v => v.GetString()));
            var redRow = list.GetProperty("attributeCombinationList")[0];
            // The row 0 picture is stored as a blob, and its path is set on the Red row.
            string redImage = Str(redRow, "attributeImagePath");
            Assert.Equal(("5.00", "red"), (Str(redRow, "price"), await Blob(redImage)));
            // The value map route without a user id gives the same image path for Red's id.
            Assert.Equal(redImage, Str(await Get(client, $"api/AttributeValueMap/ByIdwithoutUserid?id={red}"), "attributeImagePath"));

            // Changing a variant replaces its picture.
            await Send(client, HttpMethod.Post, "api/Attribute/UpdateAttributeValueMapp", Form(new[]
            {
                ("ArticleID", article), ("combinationCount", "1"), ("selectedAttributeCount", "0"),
                ("AttributeCombinationList_id0", red), ("AttributeCombinationList_attributeValue10", "Red"), ("AttributeCombinationList_price0", "7.50"), ("AttributeCombinationList_sku0", "R2"),
            }, ("profileImage0", "red2.png", "crimson")));
            // The update found the row by AttributeCombinationList_id0 and changed its price and
            // SKU.
            var changed = await Get(client, $"api/AttributeValueMap/ById?id={red}");
            Assert.Equal(("7.50", "R2"), (Str(changed, "price"), Str(changed, "sku")));
            // The old picture's blob is removed; the new one is listed as an
            // AttributeValueMappImage file of Red's id and holds the new content.
            Assert.Null(await Blob(redImage));
            var newImage = (await Get(client, $"api/FileUpload?targetID={red}&FileType=AttributeValueMappImage")).EnumerateArray().Single();
            Assert.Equal("crimson", await Blob(Str(newImage, "filePath")));

            // Export takes value map ids and writes one row per variant, and the attribute name
            // Color becomes a header column.
            string[] csv = Lines(await Text(client, "api/AttributeValueMap/Export", new[] { red, green }));
            // Cells here are separated by a comma and a space, unlike the other exports.
            Assert.Equal("Sr, Product Name, Article Number, Category Name, Sub Category Name, Owner Name, Color, Total scans, Created Date", csv[0]);
            Assert.StartsWith("1, Sneaker, SN-1, ", csv[1]);
            // The owner name has a trailing space and is followed by the variant's value and a
            // scan count of 0.
            Assert.Contains($", {shop} , Red, 0, ", csv[1]);
            Assert.Contains(", Green, 0, ", csv[2]);

            // Saving the set again replaces the article's attributes, values and variants.
            var again = await Post(client, "api/Attribute/SaveAttributeCombination", new
            {
                UserCompanyID = company, ArticleID = article,
                AttributeMappingList = new[] { new { name = "Size", otherList = new[] { "S", "M" } } },
                AttributeCombinationList = new[] { new { AttributeValue1 = "S", Price = "9.99", SKU = "S", QTY = 3 }, new { AttributeValue1 = "M", Price = "9.99", SKU = "M", QTY = 1 } },
            });
            // After the reload, Size is the only attribute; the earlier Color attribute has been
            // replaced.
            var reloaded = await Get(client, $"api/Attribute/ArticleAttributeList?ArticleID={article}");
            Assert.Equal(new[] { "Size" }, Names(reloaded.GetProperty("attributeMappingList")));
            // The listed combination ids are exactly those the second save answered, in order, so
            // the Red and Green rows are gone.
            Assert.Equal(new[] { Id2(again, 0), Id2(again, 1) }, Names(reloaded.GetProperty("attributeCombinationList"), "id"));
            // Quantities sent as QTY are listed in save order, 3 then 1.
            Assert.Equal(new[] { 3, 1 }, (await Get(client, $"api/AttributeValueMap?articleProductID={article}")).EnumerateArray().Select(m => m.GetProperty("qty").GetInt32()));
        }

        /// <summary>
        /// Reads the id of combination i from a model answer; used after both the form-based and
        /// the JSON saves.
        /// </summary>
        private static string Id2(JsonElement model, int i) => Str(model.GetProperty("attributeCombinationList")[i], "id");

        [Fact]
        public async Task AttributesValuesAndValueMaps()
        {
            var (company, client, _) = await Company();
            string article = await Article(client, company, "scarf");
            // An attribute belongs to one article, given by ArticleID.
            var material = await Post(client, "api/Attribute/Create", new { AttributeName = "Material", ArticleID = article, UserCompanyID = company });
            // Update answers the bare id as text.
            Assert.Equal(Id(material), await PutText(client, $"api/Attribute/Update?id={Id(material)}", new { _id = Id(material), AttributeName = "Fabric", ArticleID = article, UserCompanyID = company }));
            Assert.Equal("Fabric", Str(await Get(client, $"api/Attribute/ById?id={Id(material)}"), "attributeName"));
            Assert.Equal(new[] { "Fabric" }, Names(await Get(client, $"api/Attribute?articleProductID={article}"), "attributeName"));
            // The app route lists the same attributes by article id.
            Assert.Equal(new[] { "Fabric" }, Names(await Get(client, $"api/Attribute/AppByIdArticleProductID?articleProductID={article}"), "attributeName"));

            // A value carries a copy of its attribute.
            var wool = await Post(client, "api/AttributeValue/Create", new { AttributeID = Id(material), Value = "Wool", ArticleID = article, UserCompanyID = company });
            // The value answer nests its attribute under articleProductAttribute, already showing
            // the new name Fabric.
            Assert.Equal("Fabric", Str(wool.GetProperty("articleProductAttribute"), "attributeName"));
            await Post(client, "api/AttributeValue/Create", new { AttributeID = Id(material), Value = "Cotton", ArticleID = article, UserCompanyID = company });
            await Put(client, $"api/AttributeValue/Update?id={Id(wool)}", new { _id = Id(wool), AttributeID = Id(material), Value = "Merino", ArticleID = article, UserCompanyID = company });
            // ById needs both the value id and its attribute id.
            Assert.Equal("Merino", Str(await Get(client, $"api/AttributeValue/ById?id={Id(wool)}&attributeID={Id(material)}"), "value"));
            Assert.True((await Delete(client, $"api/AttributeValue/Delete?id={Id(wool)}")).GetBoolean());
            // After the Merino value is deleted, only Cotton is listed, by both the app and web
            // routes.
            Assert.Equal(new[] { "Cotton" }, Names(await Get(client, $"api/AttributeValue/AppByAttributeID?attributeID={Id(material)}"), "value"));
            Assert.Equal(new[] { "Cotton" }, Names(await Get(client, $"api/AttributeValue?attributeID={Id(material)}"), "value"));

            // A value map holds the variant's value as text in AttributeValue1, not as a value id.
            var map = await Post(client, "api/AttributeValueMap/Create", new { ArticleID = article, UserCompanyID = company, AttributeValue1 = "Cotton", Price = "1.00", SKU = "C1", Qty = 2, IsPublished = true });
            await Put(client, $"api/AttributeValueMap/Update?id={Id(map)}", new { _id = Id(map), ArticleID = article, UserCompanyID = company, AttributeValue1 = "Cotton", Price = "1.50", SKU = "C1", Qty = 2, IsPublished = true });
            // The body leaves AttributeValue1 out, yet the answer still holds Cotton, so that
            // field is kept while price, SKU and quantity change.
            var valueMapp = await Put(client, $"api/AttributeValueMap/UpdateValueMapp?id={Id(map)}", new { _id = Id(map), ArticleID = article, UserCompanyID = company, Price = "2.00", SKU = "C2", Qty = 7 });
            Assert.Equal(("Cotton", "2.00", 7), (Str(valueMapp, "attributeValue1"), Str(valueMapp, "price"), valueMapp.GetProperty("qty").GetInt32()));
            // UpdateIsPublish is a GET that answers true, and the read below shows isPublished now
            // false.
            Assert.True((await Get(client, $"api/AttributeValueMap/UpdateIsPublish?id={Id(map)}&isPublish=false")).GetBoolean());
            Assert.False((await Get(client, $"api/AttributeValueMap/AppByIdWithOutUserID?id={Id(map)}")).GetProperty("isPublished").GetBoolean());
            // The article's value map list shows the SKU from the last update.
            Assert.Equal("C2", Str((await Get(client, $"api/AttributeValueMap?articleProductID={article}"))[0], "sku"));
            Assert.True((await Delete(client, $"api/AttributeValueMap/Delete?id={Id(map)}")).GetBoolean());
            Assert.Empty((await Get(client, $"api/AttributeValueMap?articleProductID={article}")).EnumerateArray());

            // Deleting the attribute empties the article's attribute list.
            Assert.True((await Delete(client, $"api/Attribute/Delete?id={Id(material)}")).GetBoolean());
            Assert.Empty((await Get(client, $"api/Attribute?articleProductID={article}")).EnumerateArray());
        }
    }
}
