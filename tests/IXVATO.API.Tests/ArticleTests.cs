/*
 * Integration tests that drive the article, product, section and wallet HTTP routes of the API
 * hosted by ApiFactory, then check the results in the JSON responses and directly in the MongoDB
 * collections and blob storage. Each test builds its own signed-in caller through Company or
 * AppUser, which registers a new account under a unique email, so tests stay apart even though
 * they share one database. A second account is made on purpose wherever a test checks that data
 * stays with its owner. All requests go through Get, Post, Put and Delete, which end in Read, so
 * any non-success status fails the test at once. Steps that need a package follow a fixed order:
 * EndTrial removes the sign-up package, the refused call is checked, then BuyPackage restores a
 * paid package and the same call is expected to succeed.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using MongoDB.Bson;
using MongoDB.Driver;
using OfficeOpenXml;

namespace IXVATO.API.Tests
{
    /// <summary>
    /// Articles and products, their sections, the Excel import and CSV export, products made from
    /// articles, and the mobile wallet with its warranty reminders.
    /// </summary>
    public class ArticleTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// Route prefixes joined with action names, so A + "Create" gives
        /// "api/ArticleProduct/Create" and S + "?articleProductID=x" calls the section controller's
        /// root GET with a query.
        /// </summary>
        private const string A = "api/ArticleProduct/";
        private const string S = "api/ArticleProductSegment/";
        // Shipped lookup entries (seed/GenericListing.json) and the default web and app packages with a price.
        private const string Eur = "65c100000000000000000001", Gbp = "65c100000000000000000002", Germany = "65c100000000000000000016";
        /// <summary>
        /// Passed as ArticleTypeID; a test also passes Eur as a type to show that an id which is
        /// not an article type clears the field.
        /// </summary>
        private const string ProductType = "65c100000000000000000004", ServiceType = "65c100000000000000000005";
        /// <summary>
        /// Each package id goes with its own price id in BuyPackage: the web pair is sent to
        /// CreateCashPayment, the app pair to AppCreateCashPayment.
        /// </summary>
        private const string WebPackage = "65c900000000000000000001", WebPackagePrice = "65c900000000000000000101";
        private const string AppPackage = "65c900000000000000000002", AppPackagePrice = "65c900000000000000000104";

        /// <summary>
        /// IClassFixture gives every test in this class the same factory, and with it the same
        /// database and blob container, which is why every account is new.
        /// </summary>
        private readonly ApiFactory factory;
        public ArticleTests(ApiFactory factory) => this.factory = factory;

        /// <summary>
        /// A new ObjectId string that matches no stored document; tests use it to reach the
        /// not-found branches of the routes.
        /// </summary>
        private static string NewId() => ObjectId.GenerateNewId().ToString();
        private static string NewEmail(string name) => $"{name.ToLowerInvariant()}-{Guid.NewGuid():N}@article.test";

        /// <summary>
        /// A signed-in client for a company of the web sign-up (its Stripe customer and trial
        /// package; no sub-companies), its profile then filled in through api/UserCompany/Update.
        /// </summary>
        private async Task<(HttpClient client, string company)> Company(string name = "Ada")
        {
            // RegisterCompany returns the new company id, and the client is then signed in as that
            // id.
            string email = NewEmail(name), id = await factory.RegisterCompany(email);
            HttpClient client = await factory.Client(id);
            // Added to DefaultRequestHeaders, so every later request from this client carries the
            // header without each call setting it.
            client.DefaultRequestHeaders.Add("subUserCompanyID", "[]");
            // Name and LastName set here come back joined by a space as the owner name in
            // Pagination and Export, and the country shows up on the public article page.
            Assert.Equal("Success", Str(await Put(client, $"api/UserCompany/Update?id={id}", new { Email = email, Name = name, LastName = "Lovelace", Country = Germany }), "responseType"));
            return (client, id);
        }

        /// <summary>A signed-in client for a mobile user of the app sign-up (api/UserCompany/APPAuthCreateUserCompany), on its app trial.</summary>
        private async Task<(HttpClient client, string user)> AppUser(string name = "Mo")
        {
            string email = NewEmail(name);
            // The app sign-up is called from a client with no user, and its reply's _id is the new
            // user id; the Auth0ID and FCM token come from the email and name, so they are new for
            // each user too.
            string id = Str(await Post(await factory.Client(), "api/UserCompany/APPAuthCreateUserCompany", new { Email = email, Name = name, Auth0ID = "auth0|" + email, FCMToken = "fcm-" + name }), "_id");
            // Only after the sign-up returns can a client be signed in as the new user.
            HttpClient client = await factory.Client(id);
            client.DefaultRequestHeaders.Add("subUserCompanyID", "[]");
            return (client, id);
        }

        /// <summary>
        /// Leaves a company without a usable package: its sign-up trial cancelled
        /// (api/UserPackage/[App]UserPackageCancel: no storage left), then removed
        /// (api/UserPackage/Delete), since a cancelled package still counts as paid for deletes.
        /// </summary>
        private static async Task EndTrial(HttpClient client, string company, bool app = false)
        {
            // Switches every route below between its App-prefixed form and the web form.
            string prefix = app ? "App" : "";
            // The id of the current package is read before the cancel, because the Delete call
            // that follows needs it.
            string trial = Id((await Get(client, $"api/UserCompany/{prefix}GetUserCompanyDetailWithSystemPackageDetail")).GetProperty("userPackageDetail"));
            // The cancel route answers with a bare JSON boolean, not a response object.
            Assert.True((await Get(client, $"api/UserPackage/{prefix}UserPackageCancel?UserCompanyId={company}")).GetBoolean());
            Assert.Equal("Success", Str(await Delete(client, $"api/UserPackage/Delete?id={trial}"), "responseType"));
        }

        /// <summary>
        /// The default web or app package bought for cash in the web or the app: the program's own
        /// purchase path.
        /// </summary>
        private static async Task BuyPackage(HttpClient client, string company, bool app = false) =>
            Assert.Equal("Success", Str(await Post(client, app ? "api/UserPackage/AppCreateCashPayment" : "api/UserPackage/CreateCashPayment",
                new { UserCompanyID = company, SystemPackageId = app ? AppPackage : WebPackage, SystemPackagePriceId = app ? AppPackagePrice : WebPackagePrice, IsWeb = !app, IsCash = true }), "responseType"));

        /// <summary>
        /// Fails with the status code and request URI when the call does not succeed. An empty body
        /// gives a default JsonElement whose ValueKind is Undefined, and the import test relies on
        /// that for a rejected sheet.
        /// </summary>
        private static async Task<JsonElement> Read(HttpResponseMessage response)
        {
            Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} from {response.RequestMessage.RequestUri}");
            string text = await response.Content.ReadAsStringAsync();
            return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
        }
        /// <summary>
        /// Read takes the response, so a failed GET fails the test here rather than in the caller.
        /// </summary>
        private static async Task<JsonElement> Get(HttpClient c, string url) => await Read(await c.GetAsync(url));
        private static async Task<JsonElement> Post(HttpClient c, string url, object body) => await Read(await c.PostAsJsonAsync(url, body));
        /// <summary>
        /// Called with no body for UpdateTotalScans and UpdateAllProductServerDateTime, whose only
        /// input is in the route.
        /// </summary>
        private static async Task<JsonElement> Put(HttpClient c, string url, object body = null) => await Read(await c.PutAsJsonAsync(url, body));
        /// <summary>
        /// HttpClient has no DELETE helper that takes a JSON body, so the request message is built
        /// by hand; MultipleDelete takes its id list in the body, and a null body sends no content.
        /// </summary>
        private static async Task<JsonElement> Delete(HttpClient c, string url, object body = null) =>
            await Read(await c.SendAsync(new HttpRequestMessage(HttpMethod.Delete, url) { Content = body == null ? null : JsonContent.Create(body) }));

        /// <summary>
        /// GetString gives null for a JSON null, so the routes that answer a refused read with an
        /// empty object can be checked with Assert.Null(Id(...)).
        /// </summary>
        private static string Id(JsonElement e) => e.GetProperty("_id").GetString();
        /// <summary>
        /// GetProperty throws when the field is missing, so a reply of the wrong shape fails the
        /// test instead of giving null.
        /// </summary>
        private static string Str(JsonElement e, string name) => e.GetProperty(name).GetString();
        /// <summary>
        /// Takes one string field from each array element, by default articleName; null values are
        /// kept, so a hidden section description shows up as null in the list.
        /// </summary>
        private static string[] Names(JsonElement list, string field = "articleName") => list.EnumerateArray().Select(e => e.GetProperty(field).GetString()).ToArray();

        /// <summary>
        /// Reads the database directly, outside the API, to check stored fields and soft deletes
        /// that no route returns.
        /// </summary>
        private IMongoCollection<BsonDocument> Collection(string name) => factory.Database.GetCollection<BsonDocument>(name);
        /// <summary>
        /// Single throws on no match or on several, and ObjectId.Parse throws on a malformed id, so
        /// each lookup also checks that the document exists exactly once.
        /// </summary>
        private BsonDocument Doc(string collection, string id) => Collection(collection).Find(new BsonDocument("_id", ObjectId.Parse(id))).Single();
        /// <summary>
        /// Deletes are soft: the document stays and only its IsDeleted flag is set, so a removed
        /// record is still found here.
        /// </summary>
        private bool Deleted(string collection, string id) => Doc(collection, id)["IsDeleted"].AsBoolean;
        /// <summary>
        /// TargetID is matched as a string, not as an ObjectId, and records already flagged deleted
        /// are left out, so an empty list means every file of the target was removed.
        /// </summary>
        private List<BsonDocument> Files(string target) => Collection("FileUpload").Find(new BsonDocument { { "TargetID", target }, { "IsDeleted", false } }).ToList();

        /// <summary>
        /// When fields is given it replaces the whole body and number and name are ignored, which
        /// is why callers with more fields pass null for both.
        /// </summary>
        private static Task<JsonElement> Article(HttpClient c, string number, string name, object fields = null) =>
            Post(c, A + "Create", fields ?? new { ArticleNumber = number, ArticleName = name });

        /// <summary>Uploads one file for a target through the file routes; gives its name in blob storage.</summary>
        private static async Task<string> Upload(HttpClient c, string target, string fileType, string content)
        {
            // The target id and the file type go in as plain form fields next to the file; the
            // file type decides where the API files the upload, such as article image or size
            // table.
            var form = new MultipartFormDataContent { { new StringContent(target), "targetId" }, { new StringContent(fileType), "fileType" } };
            // The content is short text under a .png name; the tests compare only the stored text,
            // never an image.
            form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(content)), "file", fileType + ".png");
            // The reply is an array with one entry per uploaded file; the first entry's filePath
            // is the blob name that Blob reads.
            return Str((await Read(await c.PostAsync("api/FileUpload/Create", form)))[0], "filePath");
        }

        /// <summary>What the blob stand-in holds under a name, or null.</summary>
        private async Task<string> Blob(string name)
        {
            // Uses the same connection string and container name from configuration as the API, so
            // it reads the blobs the API wrote.
            CloudBlockBlob blob = CloudStorageAccount.Parse(factory.Configuration["BlobStorage:StorageConnectionString"]).CreateCloudBlobClient()
                .GetContainerReference(factory.Configuration["BlobStorage:StorageContainerName"]).GetBlockBlobReference(name);
            // Polls up to 20 times, 50 ms apart, because copies may land after the HTTP reply. A
            // blob that is absent makes this loop run to the end, so each null result costs about
            // one second.
            for (int i = 0; i < 20; i++)
            {
                if (await blob.ExistsAsync()) return await blob.DownloadTextAsync();
                await Task.Delay(50);
            }
            return null;
        }

        private static Task<JsonElement> Link(HttpClient c, string company, string segment, string name) =>
            Post(c, "api/ExternalLink/Create", new { ArticleSegmentID = segment, UserCompanyID = company, Name = name, LinkURL = "https://example.test/" + name });

        // ---- browse and search --------------------------------------------------------------

        [Fact]
        public async Task BrowseAndSearch()
        {
            // A new company, so the lists below hold only the three items made here.
            var (client, company) = await Company();
            // The shoe's id is kept for the QR code that ties it to a supplier further down.
            string shoe = Id(await Article(client, null, null, new { ArticleNumber = "SH-1", ArticleName = "Red Shoe", ArticleTypeID = ProductType }));
            await Article(client, null, null, new { ArticleNumber = "HT-2", ArticleName = "Blue Hat", ArticleTypeID = ServiceType });
            // Marked as a product, so it shows in the Products lists and not in the article list.
            await Article(client, null, null, new { ArticleNumber = "BG-3", ArticleName = "Bag", IsProduct = true });

            // The plain list holds articles only, in the order they were created, without the bag.
            Assert.Equal(new[] { "Red Shoe", "Blue Hat" }, Names(await Get(client, "api/ArticleProduct")));
            Assert.Equal(new[] { "Bag" }, Names(await Get(client, A + "Products")));
            // A second company sees an empty list, so the lists hold only the caller's own items.
            Assert.Empty(Names(await Get((await Company()).client, "api/ArticleProduct")));

            // The owner and the type are passed by name: a type the article lacks finds nothing.
            Assert.Equal(new[] { "Red Shoe" }, Names(await Get(client, A + $"Search?articleName=E&articleTypeId={ProductType}&userId={company}")));
            // "shoe" in lower case would match "Red Shoe" by name, so the empty result comes from
            // the type filter alone.
            Assert.Empty(Names(await Get(client, A + $"Search?articleName=shoe&articleTypeId={ServiceType}&userId={company}")));
            // "BAG" matches "Bag" whatever its case, and ProductSearch looks only at products.
            Assert.Equal(new[] { "Bag" }, Names(await Get(client, A + $"ProductSearch?articleName=BAG&userId={company}")));
            // A supplier keeps what one of its QR codes points at.
            string vendor = Id(await Post(client, "api/Vendor/Create", new { Name = "Acme", UserCompanyID = company }));
            // The QR code targets the shoe with the vendor attached; the target type is written in
            // lower case here.
            await Post(client, "api/QrCodeResourceController/CreateQrcodestring", new { UserCompanyID = company, TargetType = "articleqrcode", TargetID = shoe, MainTargetID = shoe, VendorId = vendor });
            // The supplier filter finds the shoe through the QR code, while ProductSearch finds
            // nothing because the shoe is not a product.
            Assert.Equal(new[] { "Red Shoe" }, Names(await Get(client, A + $"Search?supplierId={vendor}&userId={company}")));
            Assert.Empty(Names(await Get(client, A + $"ProductSearch?supplierId={vendor}&userId={company}")));

            // Sorted by name ascending the articles are "Blue Hat" then "Red Shoe", so page 2 of
            // size 1 holds the shoe; totalCount counts the two articles and leaves out the bag.
            var page = await Get(client, A + "Pagination?sortingColumnName=name&ascDesc=asc&pageNo=2&pageSize=1");
            Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
            var row = page.GetProperty("articleProductList").EnumerateArray().Single();
            // sr numbers the row across all pages, (pageNo - 1) * pageSize + 1 = (2 - 1) * 1 + 1 =
            // 2, and ownerName is the profile's name and last name.
            Assert.Equal(("Red Shoe", 2, "Ada Lovelace"), (Str(row, "articleName"), row.GetProperty("sr").GetInt32(), Str(row, "ownerName")));
            // ProductPagination takes PageNo and PageSize in capitals and returns only the bag.
            Assert.Equal(new[] { "Bag" }, Names((await Get(client, A + "ProductPagination?PageNo=1&PageSize=10")).GetProperty("articleProductList")));

            // "H" occurs in both SH-1 and HT-2, so both numbers come back in creation order.
            Assert.Equal(new[] { "SH-1", "HT-2" }, Names(await Get(client, A + "GetAllArticlesNumberPagination?SearchQuery=H"), "articleNumber"));
            // "ht" matches HT-2 whatever its case, but not SH-1, which has an H but no "HT".
            Assert.Equal(new[] { "HT-2" }, Names(await Get(client, A + "ArticleNumberSearch?articleNumber=ht"), "articleNumber"));
            // The number check ignores case: "sh-1" finds the stored "SH-1".
            Assert.True((await Get(client, A + "CheckArticleNumber?articleNumber=sh-1")).GetBoolean());
            Assert.False((await Get(client, A + "CheckArticleNumber?articleNumber=XX-9")).GetBoolean());

            // One call returns all the dropdown lists; the category list includes the default
            // UnCategorised entry even though no category was created.
            var lists = await Get(client, A + "AllDropdwon");
            Assert.Contains("UnCategorised", Names(lists.GetProperty("categorydetail"), "text"));
            // The types are sorted first because the reply's order is not part of the check.
            Assert.Equal(new[] { "Product", "Service" }, Names(lists.GetProperty("articletype"), "text").OrderBy(n => n));
        }

        // ---- create, edit, publish ----------------------------------------------------------

        [Fact]
        public async Task CreateEditAndPublish()
        {
            var (client, company) = await Company();
            string label = Id(await Post(client, "api/Label/Create", new { Name = "Eco", UserCompanyID = company }));
            string certificate = Id(await Post(client, "api/Certificate/Create", new { Name = "CE", UserCompanyID = company }));
            // The create reply already holds the resolved detail objects: a default category and
            // sub-category when none is given, plus the currency and label looked up from their
            // ids.
            var created = await Article(client, null, null, new { ArticleNumber = "L-1", ArticleName = "Lamp", CurrencyID = Eur, LabelID = label, ArticleSKU = "L-SKU" });
            string id = Id(created);
            Assert.Equal(("UnCategorised", "UnSubCategorised", "EUR", "Eco"),
                (Str(created.GetProperty("categorydetail"), "name"), Str(created.GetProperty("subCategoryDetail"), "name"), Str(created.GetProperty("currencyDetail"), "name"), Str(created.GetProperty("labelDetail"), "name")));

            // Each partial update sends _id and UserCompanyID along with the one field it changes.
            await Put(client, A + $"UpdatePrice?id={id}", new { _id = id, UserCompanyID = company, CurrencyID = Gbp, RegularPrice = 30, SellPrice = 25, IsPriceDisplay = true });
            await Put(client, A + $"UpdateSKU?id={id}", new { _id = id, UserCompanyID = company, ArticleSKU = "L-9", IsSKUDisplay = true });
            // The size table update is a POST, unlike the other partial updates.
            await Post(client, A + $"UpdateSizeTable?id={id}", new { _id = id, UserCompanyID = company, SizeTabel = "S,M", IsSizeTabelDisplay = true });
            await Put(client, A + $"UpdateDistance?id={id}", new { _id = id, UserCompanyID = company, IsTravelDistanceEnable = true });
            await Put(client, A + $"UpdateType?id={id}", new { _id = id, UserCompanyID = company, ArticleTypeID = ServiceType });
            await Put(client, A + $"UpdateShortDescription?id={id}", new { _id = id, UserCompanyID = company, ShortDescription = "Warm light" });
            await Put(client, A + $"UpdateCatrgory?id={id}", new { _id = id, UserCompanyID = company, ArticleName = "Desk Lamp", IsNameAndCatDisplay = true });
            // One real certificate and one unknown id are sent; only the real one is stored, as
            // the check of CertificateDetail shows.
            Assert.True((await Post(client, A + $"UpdateCertificate?id={id}", new[] { certificate, NewId() })).GetBoolean());
            // type=SKU switches IsSKUDisplay, so the true set by UpdateSKU ends up false in the
            // stored document.
            Assert.True((await Get(client, A + $"UpdatePublish?id={id}&type=SKU&isPublish=false")).GetBoolean());
            // Sets IsPublished, which the stored document shows as true.
            Assert.True((await Get(client, A + $"UpdateArticlePublish?id={id}&isPublish=true")).GetBoolean());
            // Each call adds one scan, so two calls from zero give totalScans 2.
            await Put(client, A + $"UpdateTotalScans?id={id}");
            Assert.Equal(2, (await Put(client, A + $"UpdateTotalScans?id={id}")).GetProperty("totalScans").GetInt32());

            var stored = Doc("ArticleProduct", id);
            // The stored document keeps the name from UpdateCatrgory, the currency and type
            // resolved to detail objects, and the SKU, size table and description as sent.
            Assert.Equal(("Desk Lamp", "GBP", "L-9", "S,M", "Service", "Warm light"),
                (stored["ArticleName"].AsString, stored["CurrencyDetail"]["Name"].AsString, stored["ArticleSKU"].AsString, stored["SizeTabel"].AsString, stored["ArticleType"]["Name"].AsString, stored["ShortDescription"].AsString));
            Assert.Equal((true, false, true, true), (stored["IsTravelDistanceEnable"].AsBoolean, stored["IsSKUDisplay"].AsBoolean, stored["IsPublished"].AsBoolean, stored["IsNameAndCatDisplay"].AsBoolean));
            Assert.Equal(new[] { "CE" }, stored["CertificateDetail"].AsBsonArray.Select(c => c["Name"].AsString));
            // ById returns the sell price set by UpdatePrice, 25, not the regular price of 30.
            Assert.Equal(25m, (await Get(client, A + $"ById?id={id}")).GetProperty("sellPrice").GetDecimal());

            // A label or type that is not the company's own clears it; the SKU can be removed alone.
            await Put(client, A + $"UpdateLabel?id={id}", new { _id = id, UserCompanyID = company, LabelID = NewId() });
            // Eur is a currency listing, not an article type, so the type is cleared, just as the
            // unknown label id above clears the label.
            await Put(client, A + $"UpdateType?id={id}", new { _id = id, UserCompanyID = company, ArticleTypeID = Eur });
            Assert.True((await Get(client, A + $"DeleteArticleProductSKU?Id={id}")).GetBoolean());
            stored = Doc("ArticleProduct", id);
            // Label and type become BSON null, while the removed SKU is kept as an empty string.
            Assert.Equal((BsonNull.Value, BsonNull.Value, ""), (stored["LabelID"], stored["ArticleTypeID"], stored["ArticleSKU"].AsString));

            // A whole update needs the id in the route and the body to agree.
            Assert.Equal("Data is Not Found.", Str(await Put(client, A + $"Update?id={NewId()}", new { _id = id, UserCompanyID = company, ArticleName = "Other" }), "message"));
            await Put(client, A + $"Update?id={id}", new { _id = id, UserCompanyID = company, ArticleNumber = "L-1", ArticleName = "Floor Lamp" });
            // stored was read before the full update, so the equal CreatedDate shows that a whole
            // update keeps the creation date.
            Assert.Equal(("Floor Lamp", stored["CreatedDate"]), (Doc("ArticleProduct", id)["ArticleName"].AsString, Doc("ArticleProduct", id)["CreatedDate"]));
        }

        // ---- deletes, behind the paid package -----------------------------------------------

        [Fact]
        public async Task DeletesNeedAPaidPackageAndClearEverything()
        {
            var (client, company) = await Company();
            // Three articles: one for the single delete and its cascade, and two for
            // MultipleDelete.
            string lamp = Id(await Article(client, "D-1", "Lamp"));
            string chair = Id(await Article(client, "D-2", "Chair"));
            string stool = Id(await Article(client, "D-3", "Stool"));
            // The section, files, link, attribute, variant, QR code, scan and short URL give the
            // lamp every kind of dependent record, so one delete can be checked against all of
            // them.
            string segment = Id(await Post(client, S + "Create", new { ArticleID = lamp, Title = "Care" }));
            string image = await Upload(client, lamp, "articleimage", "lamp image");
            string sizes = await Upload(client, lamp, "sizetable", "lamp sizes");
            string segmentImage = await Upload(client, segment, "articlesegmentimage", "care image");
            string link = Id(await Link(client, company, segment, "manual"));
            string attribute = Id(await Post(client, "api/Attribute/Create", new { ArticleID = lamp, UserCompanyID = company, AttributeName = "Colour" }));
            string variant = Id(await Post(client, "api/AttributeValueMap/Create", new { ArticleID = lamp, UserCompanyID = company, AttributeValue1 = "Red", SKU = "L-R" }));
            var code = await Post(client, "api/QrCodeResourceController/CreateQrcodestring", new { UserCompanyID = company, TargetType = "ArticleQrCode", TargetID = lamp, MainTargetID = lamp });
            // The scan is logged through the route that needs no company id, as a public scan
            // would be.
            string scan = Id(await Post(client, "api/QRCodeScanHistory/AppCreateQrCodeScanHistoryWithOutUserCompanyId", new { QrCodeID = Id(code), City = "Kiel" }));
            // The QR code's codeString is the Shortguid of its short URL entry, which is how that
            // entry is found.
            string shortLink = Collection("ShortUrl").Find(new BsonDocument("Shortguid", Str(code, "codeString"))).Single()["_id"].ToString();

            // Without a usable package nothing is deleted.
            await EndTrial(client, company);
            // A refused delete answers with false rather than an error status.
            Assert.False((await Delete(client, A + $"Delete?id={lamp}")).GetBoolean());
            Assert.False((await Delete(client, A + "MultipleDelete", new[] { chair, stool })).GetBoolean());
            Assert.False((await Delete(client, S + $"Delete?id={segment}")).GetBoolean());
            // Every record is still live, including the lamp's first file record.
            Assert.Equal((false, false, false, false), (Deleted("ArticleProduct", lamp), Deleted("ArticleProduct", chair), Deleted("ArticleProductSegment", segment), Deleted("FileUpload", Files(lamp)[0]["_id"].ToString())));

            await BuyPackage(client, company);
            // A second company, still on its own trial, cannot delete the lamp, which belongs to
            // another company.
            Assert.False((await Delete((await Company()).client, A + $"Delete?id={lamp}")).GetBoolean());
            Assert.True((await Delete(client, A + $"Delete?id={lamp}")).GetBoolean());
            Assert.True(Deleted("ArticleProduct", lamp));
            // One delete of the lamp soft-deletes its section, link, attribute, variant, QR code,
            // scan history and short URL.
            Assert.Equal((true, true, true, true, true, true, true), (Deleted("ArticleProductSegment", segment), Deleted("ExternalLink", link), Deleted("ArticleProductAttribute", attribute),
                Deleted("AttributeValueMapping", variant), Deleted("QrCodeResource", Id(code)), Deleted("QRCodeScanHistory", scan), Deleted("ShortUrl", shortLink)));
            Assert.Empty(Files(lamp));
            Assert.Empty(Files(segment));
            // All three blobs, the section image among them, are gone from storage too; each null
            // takes about a second of polling.
            Assert.Equal(new string[] { null, null, null }, new[] { await Blob(image), await Blob(sizes), await Blob(segmentImage) });

            Assert.True((await Delete(client, A + "MultipleDelete", new[] { chair, stool })).GetBoolean());
            Assert.Equal((true, true), (Deleted("ArticleProduct", chair), Deleted("ArticleProduct", stool)));
            // With the lamp, chair and stool gone the company's list is empty.
            Assert.Empty(Names(await Get(client, "api/ArticleProduct")));
        }

        // ---- article detail and variants ----------------------------------------------------

        [Fact]
        public async Task ArticleDetailAndVariants()
        {
            var (client, company) = await Company("Grace");
            string boot = Id(await Article(client, "B-1", "Boot"));
            string sock = Id(await Article(client, "S-1", "Sock"));
            // Both articles are published; the public page lists the sock as related to the boot.
            foreach (string id in new[] { boot, sock }) await Get(client, A + $"UpdateArticlePublish?id={id}&isPublish=true");
            // Care shows its description, and Notes does not set
            // IsArticleSegmentDescriptionDisplay, so only Care's text reaches the public page.
            await Post(client, S + "Create", new { ArticleID = boot, Title = "Care", Description = "Wash cold", IsArticleSegmentDisplay = true, IsArticleSegmentDescriptionDisplay = true });
            await Post(client, S + "Create", new { ArticleID = boot, Title = "Notes", Description = "Internal", IsArticleSegmentDisplay = true });
            string image = await Upload(client, boot, "articleimage", "boot image");
            string sizes = await Upload(client, boot, "sizetable", "boot sizes");
            foreach (string colour in new[] { "Red", "Blue" })
                await Post(client, "api/AttributeValueMap/Create", new { ArticleID = boot, UserCompanyID = company, AttributeValue1 = colour, SKU = "B-" + colour });

            var detail = await Get(client, A + $"GetArticleAllInformation?id={boot}");
            // sizeTabel holds the blob name of the size table upload, not a text, and isshow is
            // true.
            Assert.Equal((boot, true, sizes), (Id(detail), detail.GetProperty("isshow").GetBoolean(), Str(detail, "sizeTabel")));
            // The field is spelled aarticleProductSegment in the reply; both sections come back in
            // creation order.
            Assert.Equal(new[] { "Care", "Notes" }, Names(detail.GetProperty("aarticleProductSegment"), "title"));
            Assert.Equal(new[] { image }, Names(detail.GetProperty("articleImage"), "filePath"));
            // Variants come back in creation order: Red, then Blue.
            Assert.Equal(new[] { "Red", "Blue" }, Names(detail.GetProperty("attributeValueMappingList"), "attributeValue1"));
            // For another company the detail route returns an object with a null _id rather than
            // an error status.
            Assert.Null(Id(await Get((await Company()).client, A + $"GetArticleAllInformation?id={boot}")));

            // The public page of a scanned article: its owner, the other articles of its category,
            // and only the section texts set to show.
            var page = await Get(factory.CreateClient(), A + $"GetArticleAllInformationWithOutUserCompanyId?id={boot}");
            // The owner block brings the name, role and country of the account that made the
            // article.
            var owner = page.GetProperty("userDetail");
            Assert.Equal(("Grace", "admin", "Germany"), (Str(owner, "name"), Str(owner.GetProperty("roleDetail"), "roleName"), Str(owner.GetProperty("countryDetail"), "name")));
            // Related products are the owner's other articles of the same category, here the sock;
            // the boot itself is not listed.
            Assert.Equal(new[] { "Sock" }, Names(page.GetProperty("relatedproduct"), "relatedproductName"));
            // The hidden description comes back as null, not as "Internal".
            Assert.Equal(new[] { "Wash cold", null }, Names(page.GetProperty("aarticleProductSegment"), "description"));

            // With TargetType ArticleChat the article and its images come back.
            Assert.Equal(new[] { image }, Names((await Get(client, A + $"GetArticlebychat?id={boot}&TargetType=ArticleChat")).GetProperty("articleImage"), "filePath"));
            // With QrCodeChat the same article id finds nothing, so the _id is null.
            Assert.Null(Id(await Get(client, A + $"GetArticlebychat?id={boot}&TargetType=QrCodeChat")));

            var variants = await Get(client, A + $"GetArticleAllvariation?id={boot}");
            // totalCount counts the two variants, productImage is the article image, and the
            // category detail comes with them.
            Assert.Equal((2, image, "UnCategorised"), (variants.GetProperty("totalCount").GetInt32(), Str(variants, "productImage"), Str(variants.GetProperty("categorydetail"), "name")));
            // sr numbers the variants from 1 in creation order.
            Assert.Equal(new[] { (1, "Red"), (2, "Blue") }, variants.GetProperty("attributeValueMappingList").EnumerateArray().Select(v => (v.GetProperty("sr").GetInt32(), Str(v, "attributeValue1"))));
            // The product variant route answers 404 for an article; the product test gets values
            // from it for a product.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(A + $"GetProductAllvariation?id={boot}")).StatusCode);
        }

        // ---- import from Excel --------------------------------------------------------------

        private static readonly string[] Columns = { "Article_Number", "Article_Name", "Category_Name", "Sub_Category_Name", "Currency_Name", "Regular_Price", "Sell_Price", "Label_Name", "Size_Tabel", "Article_SKU", "Article_Type_Name" };

        /// <summary>
        /// EPPlus cells are 1-based, so row r, column c of the arrays goes to cell (r + 1, c + 1),
        /// and the first array becomes the header row.
        /// </summary>
        private static async Task<JsonElement> Import(HttpClient client, params string[][] rows)
        {
            // The package is disposed when the method ends, after its bytes have been taken for
            // the form.
            using var package = new ExcelPackage();
            var sheet = package.Workbook.Worksheets.Add("Articles");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) sheet.Cells[r + 1, c + 1].Value = rows[r][c];
            // The workbook travels as the single form field "file".
            var form = new MultipartFormDataContent { { new ByteArrayContent(package.GetAsByteArray()), "file", "articles.xlsx" } };
            return await Read(await client.PostAsync(A + "Import", form));
        }

        [Fact]
        public async Task ImportFromExcel()
        {
            var (client, company) = await Company();
            await Article(client, "IM-1", "Existing");
            // Four data rows below the header: two valid ones, one with no number, and one whose
            // number repeats an existing one.
            var result = await Import(client, Columns,
                new[] { "IM-2", "Lamp", "Home", "Lights", "EUR", "30", "25", "Eco", "S", "L-1", "Product" },
                new[] { "IM-3", "Chair", "Home", "Seats", "CHF", "80", "70", "Nordic", "M", "C-1", "Furniture" },
                new[] { "", "Nameless", "Home", "Seats", "EUR", "1", "1", "Eco", "S", "N-1", "Product" },
                new[] { "im-1", "Twice", "Home", "Seats", "EUR", "1", "1", "Eco", "S", "T-1", "Product" });
            // 4 rows read, 2 inserted (IM-2, IM-3) and 2 skipped: the empty number, and "im-1",
            // which matches the existing IM-1 whatever its case.
            Assert.Equal((4, 2, 2), (result.GetProperty("totalRecords").GetInt32(), result.GetProperty("insertedRecords").GetInt32(), result.GetProperty("skipRecords").GetInt32()));
            // The reasons are sorted because the order of the error list is not part of the check.
            Assert.Equal(new[] { "Article Number is Already Exist.", "Article Number is empty." }, Names(result.GetProperty("errorList"), "reason").OrderBy(r => r));
            // Only checks that one error is reported at row 4, without tying it to a reason.
            Assert.Contains(result.GetProperty("errorList").EnumerateArray(), e => e.GetProperty("rowNumber").GetInt32() == 4);

            // Finds an imported article by its number within this company.
            BsonDocument Imported(string number) => Collection("ArticleProduct").Find(new BsonDocument { { "ArticleNumber", number }, { "UserCompanyID", company } }).Single();
            var lamp = Imported("IM-2");
            // Category and sub-category are matched or made by name, EUR resolves to the Eur
            // listing, and "Product" to the ProductType listing.
            Assert.Equal(("Home", "Lights", Eur, "Eco", ProductType), (lamp["Categorydetail"]["Name"].AsString, lamp["SubCategoryDetail"]["Name"].AsString, lamp["CurrencyID"].AsString, lamp["LabelDetail"]["Name"].AsString, lamp["ArticleTypeID"].AsString));
            var chair = Imported("IM-3");
            // Both rows name the category Home, so they share one CategoryID rather than each
            // making its own.
            Assert.Equal(lamp["CategoryID"], chair["CategoryID"]);
            // The CHF row's currency resolves to a GenericListing entry named CHF in the Currency
            // category.
            Assert.Equal(("CHF", "Currency"), (Doc("GenericListing", chair["CurrencyID"].AsString)["Name"].AsString, Doc("GenericListing", chair["CurrencyID"].AsString)["Category"].AsString));
            // The type name Furniture resolves to a listing entry of that name.
            Assert.Equal("Furniture", Doc("GenericListing", chair["ArticleTypeID"].AsString)["Name"].AsString);
            // The labels of the two inserted rows, Eco and Nordic, exist once each after the
            // import.
            Assert.Equal(new[] { "Eco", "Nordic" }, Names(await Get(client, "api/Label"), "name").OrderBy(n => n));

            // A sheet with other columns is turned away whole.
            var wrong = await Import(client, new[] { "Article_Number", "Article_Name" }, new[] { "IM-9", "Stray" });
            // A sheet whose header differs from the expected columns gives an empty body, which
            // Read turns into an Undefined element.
            Assert.Equal(JsonValueKind.Undefined, wrong.ValueKind);
            // No row of the rejected sheet is stored.
            Assert.Equal(0, Collection("ArticleProduct").CountDocuments(new BsonDocument("ArticleNumber", "IM-9")));
        }

        // ---- export as CSV ------------------------------------------------------------------

        [Fact]
        public async Task ExportAsCsv()
        {
            var (client, company) = await Company();
            string lamp = Id(await Article(client, null, null, new { ArticleNumber = "E-1", ArticleName = "Lamp", CurrencyID = Eur, RegularPrice = 30, SellPrice = 25, ArticleSKU = "L-1", ArticleTypeID = ProductType, SizeTabel = "S" }));
            string desk = Id(await Article(client, "E-2", "Desk"));
            // The unknown id in the middle is skipped; the other two are numbered 1 and 2 in the
            // order they were sent.
            var response = await client.PostAsJsonAsync(A + "Export", new[] { lamp, NewId(), desk });
            // The leading byte order mark is removed and lines are split on either line ending,
            // with empty lines dropped.
            string[] lines = (await response.Content.ReadAsStringAsync()).TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Created_Date is compared with today's date in dd/MM/yyyy, taken from the local clock
            // of the machine running the test.
            string today = DateTime.Now.ToString("dd/MM/yyyy");
            // The desk has no currency, type, size table or SKU, so those columns are empty and
            // its prices are 0; neither row has a label.
            Assert.Equal(new[]
            {
                "Sr,Article_Number,Article_Name,Category_Name,Sub_Category_Name,Currency_Name,Regular_Price,Sell_Price,Label_Name,Size_Tabel,Article_SKU,Article_Type_Name,Total_Scans,Created_Date,Owner_Name",
                $"1,E-1,Lamp,UnCategorised,UnSubCategorised,EUR,30,25,,S,L-1,Product,0,{today},Ada Lovelace",
                $"2,E-2,Desk,UnCategorised,UnSubCategorised,,0,0,,,,,0,{today},Ada Lovelace",
            }, lines);
        }

        // ---- a product made from an article -------------------------------------------------

        [Fact]
        public async Task ProductFromArticleCopiesItsFilesInBlobStorage()
        {
            var (client, company) = await Company();
            string kettle = Id(await Article(client, "K-1", "Kettle"));
            // The kettle gets a section with a link, both kinds of article file, a section image,
            // an attribute and a variant, so the copy into a product can be checked part by part.
            string segment = Id(await Post(client, S + "Create", new { ArticleID = kettle, Title = "Care", Description = "Descale" }));
            await Link(client, company, segment, "manual");
            string image = await Upload(client, kettle, "articleimage", "kettle image");
            await Upload(client, kettle, "sizetable", "kettle sizes");
            await Upload(client, segment, "articlesegmentimage", "care image");
            await Post(client, "api/Attribute/Create", new { ArticleID = kettle, UserCompanyID = company, AttributeName = "Colour" });
            await Post(client, "api/AttributeValueMap/Create", new { ArticleID = kettle, UserCompanyID = company, AttributeValue1 = "Steel", SKU = "K-S" });

            // Without a usable package the product and its sections are made, but no file: storage is checked first.
            await EndTrial(client, company);
            // Without a package the product is still made, but no file is copied into it.
            string first = Id(await Get(client, A + $"GenerateProductFromArticle?id={kettle}"));
            // The first product has no live file records.
            Assert.Empty(Files(first));

            // With a paid package the second call copies the files too.
            await BuyPackage(client, company);
            var made = await Get(client, A + $"GenerateProductFromArticle?id={kettle}");
            string product = Id(made);
            // The new product keeps the article's name and is marked as a product, while the
            // source article stays an article.
            Assert.Equal(("Kettle", true, false), (Str(made, "articleName"), made.GetProperty("isProduct").GetBoolean(), Doc("ArticleProduct", kettle)["IsProduct"].AsBoolean));
            // ToDictionary would throw on a repeated file type, so this also checks that exactly
            // one file of each type was copied.
            var files = Files(product).ToDictionary(f => f["FileType"].AsString, f => f["FilePath"].AsString);
            Assert.Equal(new[] { "articleimage", "sizetable" }, files.Keys.OrderBy(k => k));
            // The copy lives under a new blob name with the same content, and the source blob is
            // left in place.
            Assert.NotEqual(image, files["articleimage"]);
            Assert.Equal(("kettle image", "kettle sizes", "kettle image"), (await Blob(files["articleimage"]), await Blob(files["sizetable"]), await Blob(image)));
            // A blob is copied to a new name, for a signed-in caller only.
            string copy = await (await client.PostAsync(A + $"BlobFileAsynccpoypaste?fileName={image}", null)).Content.ReadAsStringAsync();
            // The copy holds the same text, and a caller who is not signed in gets 401.
            Assert.Equal(("kettle image", HttpStatusCode.Unauthorized), (await Blob(copy), (await factory.CreateClient().PostAsync(A + $"BlobFileAsynccpoypaste?fileName={image}", null)).StatusCode));

            // The section is copied to the product with its title and description.
            var copiedSegment = (await Get(client, S + $"?articleProductID={product}")).EnumerateArray().Single();
            Assert.Equal(("Care", "Descale"), (Str(copiedSegment, "title"), Str(copiedSegment, "description")));
            // The section's image and its external link come along with the copied section.
            var segmentFiles = await Get(client, S + $"SegmentFileById?segmentid={Id(copiedSegment)}");
            Assert.Equal("care image", await Blob(Str(segmentFiles.GetProperty("articleSegmentImage")[0], "filePath")));
            Assert.Equal(new[] { "manual" }, Names(segmentFiles.GetProperty("articleExternalLinkList"), "name"));
            // The product's variants include the copied "Steel" one.
            Assert.Equal(new[] { "Steel" }, Names((await Get(client, A + $"GetProductAllvariation?id={product}")).GetProperty("attributeValueMappingList"), "attributeValue1"));

            // Only an article makes a product.
            Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync(A + $"GenerateProductFromArticle?id={product}")).StatusCode);
            // Two products exist: the one made without a package and the one made after buying it.
            Assert.Equal(2, Names(await Get(client, A + "Products")).Length);
        }

        // ---- the mobile wallet --------------------------------------------------------------

        private static Task<JsonElement> Wallet(HttpClient c, string company, string name, object fields = null) =>
            Post(c, A + "AppCreate", fields ?? new { UserCompanyID = company, ArticleName = name });

        /// <summary>
        /// Wallet items are made through AppCreate for an app user, who starts on the app trial.
        /// </summary>
        [Fact]
        public async Task MobileWallet()
        {
            var (app, user) = await AppUser("Mo");
            // With no category, currency or type given, the item gets the default UnCategorised
            // category marked for the mobile app, EUR and the Product type.
            var kettle = await Wallet(app, user, null, new { UserCompanyID = user, ArticleName = "Kettle", IsMyWishList = true, Remarks = "kitchen" });
            // The category id is kept for the category-based routes below.
            string kettleId = Id(kettle), category = Str(kettle, "categoryID");
            Assert.Equal((true, "UnCategorised", true, "EUR", "Product"), (kettle.GetProperty("isCustomerWallet").GetBoolean(), Str(kettle.GetProperty("categorydetail"), "name"),
                kettle.GetProperty("categorydetail").GetProperty("isMobileAPP").GetBoolean(), Str(kettle.GetProperty("currencyDetail"), "name"), Str(kettle.GetProperty("articleType"), "name")));
            string toaster = Id(await Wallet(app, user, "Toaster"));

            Assert.Equal(new[] { "Kettle", "Toaster" }, Names(await Get(app, A + "AppArticleProduct")));
            // Only the kettle was made with IsMyWishList.
            Assert.Equal(new[] { "Kettle" }, Names(await Get(app, A + "AppGetAllWishList")));
            Assert.Equal(new[] { "Kettle", "Toaster" }, Names(await Get(app, A + $"AppByCategoryId?categoryId={category}")));
            Assert.Equal("kitchen", Str(await Get(app, A + $"AppById?id={kettleId}"), "remarks"));
            // A web company gets a null _id from AppById for another user's item.
            Assert.Null(Id(await Get((await Company()).client, A + $"AppById?id={kettleId}")));
            // AppGetByIdWithOutUserId returns the item to any signed-in caller.
            Assert.Equal("Kettle", Str(await Get((await Company()).client, A + $"AppGetByIdWithOutUserId?id={kettleId}"), "articleName"));
            // The item tree groups items by category, with each category's sub-categories and
            // items below it.
            var tree = (await Get(app, A + "AppGetArticleProductListByCategoryList")).EnumerateArray().Single();
            Assert.Equal("UnCategorised", Str(tree, "name"));
            Assert.Equal(new[] { "UnSubCategorised" }, Names(tree.GetProperty("subCategoryModelList"), "name"));
            Assert.Equal(new[] { "Kettle", "Toaster" }, Names(tree.GetProperty("articleProductList")).OrderBy(n => n));
            // The search ignores case; the empty array sent as the body applies no further filter.
            Assert.Equal(new[] { "Kettle" }, Names(await Post(app, A + "AppMyStuffSearchAndFilter?searchString=KETT", new string[0])));
            Assert.Empty(Names(await Post(app, A + "AppMyStuffSearchAndFilter?searchString=fridge", new string[0])));
            // The wallet search looks only in the given category and matches "toa" to Toaster.
            Assert.Equal(new[] { "Toaster" }, Names((await Post(app, A + $"AppWalletSearch?categoryId={category}&searchString=toa", new string[0])).GetProperty("articleProductList")));

            // An update without a sub-category files the item under the default one of its category.
            var updated = await Put(app, A + $"AppUpdate?id={kettleId}", new { _id = kettleId, UserCompanyID = user, ArticleName = "Kettle Pro", IsMyWishList = true });
            // The default sub-category's parentID is the item's category.
            Assert.Equal(("Kettle Pro", "UnSubCategorised", category), (Str(updated, "articleName"), Str(updated.GetProperty("subCategoryDetail"), "name"), Str(updated.GetProperty("subCategoryDetail"), "parentID")));
            Assert.Equal("Success", Str(await Put(app, A + $"AppUpdateIsWishList?id={kettleId}", new { _id = kettleId, UserCompanyID = user, IsMyWishList = false }), "responseType"));
            string missing = NewId();
            // An unknown id gives responseType Error in a successful reply, not an error status.
            Assert.Equal("Error", Str(await Put(app, A + $"AppUpdateIsWishList?id={missing}", new { _id = missing, UserCompanyID = user, IsMyWishList = true }), "responseType"));
            // After the flag is cleared the wish list is empty.
            Assert.Empty(Names(await Get(app, A + "AppGetAllWishList")));

            // Removing items needs a paid package.
            await EndTrial(app, user, app: true);
            Assert.Equal("Error", Str(await Delete(app, A + $"AppDelete?id={kettleId}"), "responseType"));
            Assert.Equal("Error", Str(await Delete(app, A + $"AppWalletDeleteByCategoryId?categoryId={category}"), "responseType"));
            await BuyPackage(app, user, app: true);
            Assert.Equal("Success", Str(await Delete(app, A + $"AppDelete?id={kettleId}"), "responseType"));
            Assert.Equal(new[] { "Toaster" }, Names(await Get(app, A + "AppArticleProduct")));
            // Deleting by category removes every item still in it, here the toaster.
            Assert.Equal("Success", Str(await Delete(app, A + $"AppWalletDeleteByCategoryId?categoryId={category}"), "responseType"));
            Assert.True(Deleted("ArticleProduct", toaster));
            // The list route answers 404 once no item is left.
            Assert.Equal(HttpStatusCode.NotFound, (await app.GetAsync(A + "AppArticleProduct")).StatusCode);
        }

        // ---- warranty reminders -------------------------------------------------------------

        [Fact]
        public async Task WarrantyRemindersAreReplaced()
        {
            var (app, user) = await AppUser();
            // Three days ahead at 10:00 UTC: if today is D, the expiry is D+3 10:00.
            DateTime expiry = DateTime.UtcNow.Date.AddDays(3).AddHours(10);
            // The item is made with daily reminders switched on.
            string drill = Id(await Wallet(app, user, null, new { UserCompanyID = user, ArticleName = "Drill", ArticleServerDateTime = expiry, WarrantyExpiryType = "daily", IsNotificationFire = true, IsOn = true }));
            DateTime[] Reminders()
            {
                // Only reminders not yet sent and not deleted count, so replaced ones drop out.
                var unsent = Collection("Notification").Find(new BsonDocument { { "TargetID", drill }, { "IsSent", false }, { "IsDeleted", false } }).ToList();
                Assert.All(unsent, n => Assert.Equal((user, "PRODUCT_WARRANTY"), (n["UserCompanyID"].AsString, n["TargetType"].AsString)));
                // The dates are compared in UTC and sorted, since the query's order is not part of
                // the check.
                return unsent.Select(n => n["NotificationDate"].ToUniversalTime()).OrderBy(d => d).ToArray();
            }
            // Daily gives one reminder at midnight on each of the last three days up to the
            // expiry: D+1, D+2 and D+3.
            Assert.Equal(new[] { expiry.Date.AddDays(-2), expiry.Date.AddDays(-1), expiry.Date }, Reminders());

            // The app sends only the reminder settings; each change replaces the unsent reminders.
            Task<JsonElement> Fire(string type, bool on = true) => Put(app, A + $"AppNotificationFireUpdate?id={drill}", new { WarrantyExpiryType = type, IsNotificationFire = on });
            // With the expiry three days away, weekly leaves one reminder, on the expiry day.
            Assert.Equal("weekly", Str(await Fire("weekly"), "warrantyExpiryType"));
            Assert.Equal(new[] { expiry.Date }, Reminders());
            await Fire("daily");
            // Switching back to daily gives three again, not four, so the weekly one was replaced
            // rather than kept.
            Assert.Equal(3, Reminders().Length);
            await Fire("monthly");
            Assert.Equal(new[] { expiry.Date }, Reminders());

            // Custom dates: the future ones, and the expiry itself.
            DateTime later = expiry.AddDays(2);
            await Put(app, A + $"AppUpdate?id={drill}", new { _id = drill, UserCompanyID = user, ArticleName = "Drill", ArticleServerDateTime = later, WarrantyExpiryType = "custom",
                WarrantyExpiryDateList = new[] { DateTime.UtcNow.Date.AddDays(1).AddHours(9), DateTime.UtcNow.Date.AddDays(-1) }, IsNotificationFire = true, IsOn = true });
            // Yesterday is dropped, tomorrow is kept at midnight, and the new expiry is kept with
            // its 10:00 time.
            Assert.Equal(new[] { DateTime.UtcNow.Date.AddDays(1), later }, Reminders());

            // Switched off, none are left.
            await Fire("daily", on: false);
            // Turning notifications off leaves no unsent reminder.
            Assert.Empty(Reminders());
        }

        // ---- copy a wallet item into my wallet ----------------------------------------------

        [Fact]
        public async Task CopyAWalletItemIntoMyWallet()
        {
            var (owner, ownerId) = await AppUser("Owner");
            var (me, myId) = await AppUser("Me");
            // The owner's item carries remarks and a price, which the copy must bring over.
            string item = Id(await Wallet(owner, ownerId, null, new { UserCompanyID = ownerId, ArticleName = "Espresso Maker", Remarks = "a gift", RegularPrice = 120 }));
            string segment = Id(await Post(owner, S + "Create", new { ArticleID = item, Title = "Manual" }));
            await Link(owner, ownerId, segment, "guide");
            await Upload(owner, item, "articleimage", "espresso image");
            // Two attributes, Colour with Red and Blue and Size with S, and two combinations that
            // become variants.
            await Post(owner, "api/Attribute/SaveAttributeCombination", new
            {
                UserCompanyID = ownerId, ArticleID = item,
                AttributeMappingList = new[] { new { name = "Colour", otherList = new[] { "Red", "Blue" } }, new { name = "Size", otherList = new[] { "S" } } },
                AttributeCombinationList = new[] { new { AttributeValue1 = "Red", AttributeValue2 = "S" }, new { AttributeValue1 = "Blue", AttributeValue2 = "S" } },
            });

            // Another user copies the owner's item into their own wallet by its id.
            var copied = await Get(me, A + $"AppGenerateArticleProductByID?articleProductID={item}");
            Assert.Equal("Success", Str(copied, "responseType"));
            string mine = Id(copied);
            var copy = await Get(me, A + $"AppById?id={mine}");
            // The copy keeps the name, remarks and price but belongs to the copying user.
            Assert.Equal(("Espresso Maker", "a gift", 120m, myId), (Str(copy, "articleName"), Str(copy, "remarks"), copy.GetProperty("regularPrice").GetDecimal(), Str(copy, "userCompanyID")));
            // The owner's item keeps its owner and name.
            Assert.Equal((ownerId, "Espresso Maker"), (Doc("ArticleProduct", item)["UserCompanyID"].AsString, Doc("ArticleProduct", item)["ArticleName"].AsString));

            var mySegment = (await Get(me, S + $"?articleProductID={mine}")).EnumerateArray().Single();
            Assert.Equal("Manual", Str(mySegment, "title"));
            // The section's link is copied and belongs to the copying user.
            Assert.Equal(new[] { ("guide", myId) }, Collection("ExternalLink").Find(new BsonDocument("ArticleSegmentID", Id(mySegment))).ToList().Select(l => (l["Name"].AsString, l["UserCompanyID"].AsString)));
            Assert.Equal(new[] { ("articleimage", myId) }, Files(mine).Select(f => (f["FileType"].AsString, f["UserCompanyID"].AsString)));
            // The copied file record belongs to the copying user, and its blob has the same
            // content as the original.
            Assert.Equal("espresso image", await Blob(Files(mine).Single()["FilePath"].AsString));
            // Each copied attribute keeps its own values; the variants are copied once.
            var values = Collection("AttributeValue").Find(new BsonDocument("ArticleID", mine)).ToList();
            var attributes = Collection("ArticleProductAttribute").Find(new BsonDocument("ArticleID", mine)).ToList().ToDictionary(a => a["_id"].ToString(), a => a["AttributeName"].AsString);
            // Each value is labelled with its attribute's name through AttributeID: Colour keeps
            // Red and Blue and Size keeps S, with no value under the wrong attribute.
            Assert.Equal(new[] { "Colour:Blue", "Colour:Red", "Size:S" }, values.Select(v => attributes[v["AttributeID"].AsString] + ":" + v["Value"].AsString).OrderBy(v => v));
            // The two combinations give two variants for the copy, not more.
            Assert.Equal(2, Collection("AttributeValueMapping").CountDocuments(new BsonDocument("ArticleID", mine)));

            // An unknown source id gives this message rather than an error status.
            Assert.Equal("Sorry! Old article Product Detail is Not Found.", Str(await Get(me, A + $"AppGenerateArticleProductByID?articleProductID={NewId()}"), "message"));
        }

        // ---- maintenance -------------------------------------------------------------------

        [Fact]
        public async Task OldScanLinksBecomeShortCodes()
        {
            var (app, user) = await AppUser();
            string mapId = NewId();
            // One item's mapId gets a short URL below, and the other's never does.
            string scanned = Id(await Wallet(app, user, null, new { UserCompanyID = user, ArticleName = "Radio", OldScanURL = $"https://scan.example/p/scan?mapId={mapId}" }));
            string unknown = Id(await Wallet(app, user, null, new { UserCompanyID = user, ArticleName = "Clock", OldScanURL = $"https://scan.example/p/scan?mapId={NewId()}" }));
            // Only the part from "scan?mapId=" onward of the old scan URL is stored.
            Assert.Equal($"scan?mapId={mapId}", Doc("ArticleProduct", scanned)["OldScanURL"].AsString);
            // Creates a short URL for the first mapId and reads its code from shortguid.
            string code = Str(await Post(app, "api/ShortUrl/create/shorturl", new { MapId = mapId, Maptarget = "product", LongUrl = $"https://scan.example/p/scan?mapId={mapId}" }), "shortguid");

            // The maintenance route replaces an OldScanURL with the short code when a short URL
            // exists for its mapId.
            Assert.Equal("Success", Str(await Put(app, A + "UpdateAllProductServerDateTime"), "responseType"));
            Assert.Equal(code, Doc("ArticleProduct", scanned)["OldScanURL"].AsString);
            // The item whose mapId has no short URL keeps its scan form.
            Assert.StartsWith("scan?mapId=", Doc("ArticleProduct", unknown)["OldScanURL"].AsString);
            // A second run right after reports Error.
            Assert.Equal("Error", Str(await Put(app, A + "UpdateAllProductServerDateTime"), "responseType"));
            // Neither runs for a caller who is not signed in.
            HttpClient anonymous = factory.CreateClient();
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PutAsync(A + "UpdateAllProductServerDateTime", null)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsJsonAsync("api/ShortUrl/create/shorturl", new { MapId = mapId })).StatusCode);
        }

        // ---- sections ----------------------------------------------------------------------

        [Fact]
        public async Task Sections()
        {
            var (client, company) = await Company();
            string article = Id(await Article(client, "SE-1", "Jacket"));
            // The section is created without a company id; the reply holds the caller's company.
            var care = await Post(client, S + "Create", new { ArticleID = article, Title = "Care", Description = "Wash cold", IsArticleSegmentDisplay = true });
            string id = Id(care);
            Assert.Equal(company, Str(care, "userCompanyID"));
            // GenerateDefault makes one hidden section per title.
            var hidden = await Post(client, S + $"GenerateDefault?articleId={article}", new[] { "Draft" });
            // WebGenerateDefault makes shown sections, with their images set to show too.
            var shown = await Post(client, S + $"WebGenerateDefault?articleId={article}", new[] { "Materials", "Origin" });
            Assert.Equal((false, true, true), (hidden[0].GetProperty("isArticleSegmentDisplay").GetBoolean(), shown[0].GetProperty("isArticleSegmentDisplay").GetBoolean(), shown[1].GetProperty("isArticleSegmentImageDisplay").GetBoolean()));
            // Sections come back in creation order.
            Assert.Equal(new[] { "Care", "Draft", "Materials", "Origin" }, Names(await Get(client, S + $"?articleProductID={article}"), "title"));

            // A name already used in the article, or in the company when no article is named, is
            // reported, whatever its case.
            Assert.True((await Get(client, S + $"CheckSegment?id={article}&segmentName=CARE")).GetBoolean());
            Assert.False((await Get(client, S + $"CheckSegment?id={article}&segmentName=Warranty")).GetBoolean());
            // An empty id checks the name across the company's sections.
            Assert.True((await Get(client, S + "CheckSegment?id=&segmentName=care")).GetBoolean());

            await Put(client, S + $"UpdateName?id={id}", new { _id = id, UserCompanyID = company, Title = "Care guide" });
            await Post(client, S + "UpdateDescription", new { _id = id, UserCompanyID = company, Description = "Hand wash", IsArticleSegmentDescriptionDisplay = true });
            // type=SegmentImage switches IsArticleSegmentImageDisplay.
            Assert.True((await Get(client, S + $"UpdatePublish?id={id}&type=SegmentImage&isPublish=true")).GetBoolean());
            // Another company can neither switch nor delete the section.
            HttpClient stranger = (await Company()).client;
            // A refusal is a false reply rather than an error status.
            Assert.False((await Get(stranger, S + $"UpdatePublish?id={id}&type=Segment&isPublish=false")).GetBoolean());
            Assert.False((await Delete(stranger, S + $"Delete?id={id}")).GetBoolean());
            // Read before the full update, so its CreatedDate can be compared afterwards.
            var stored = Doc("ArticleProductSegment", id);
            Assert.Equal(("Care guide", "Hand wash", true, true), (stored["Title"].AsString, stored["Description"].AsString, stored["IsArticleSegmentDescriptionDisplay"].AsBoolean, stored["IsArticleSegmentImageDisplay"].AsBoolean));
            // The route id and the body's _id differ, so nothing is changed.
            Assert.Equal("Data is Not Found.", Str(await Put(client, S + $"Update?id={NewId()}", new { _id = id, Title = "Other" }), "message"));
            await Put(client, S + $"Update?id={id}", new { _id = id, UserCompanyID = company, ArticleID = article, Title = "Care guide", Description = "Dry clean", IsArticleSegmentDisplay = true });
            // The whole update replaces the description and keeps the creation date.
            Assert.Equal(("Dry clean", stored["CreatedDate"]), (Doc("ArticleProductSegment", id)["Description"].AsString, Doc("ArticleProductSegment", id)["CreatedDate"]));
            Assert.Equal("Dry clean", Str(await Get(client, S + $"ById?id={id}"), "description"));

            string image = await Upload(client, id, "articlesegmentimage", "care image");
            string link = Id(await Link(client, company, id, "label"));
            var files = await Get(client, S + $"SegmentFileById?segmentid={id}");
            // The section's files and links come back together in one reply.
            Assert.Equal((image, "label"), (Str(files.GetProperty("articleSegmentImage")[0], "filePath"), Str(files.GetProperty("articleExternalLinkList")[0], "name")));

            await EndTrial(client, company);
            // Without a package the section cannot be deleted.
            Assert.False((await Delete(client, S + $"Delete?id={id}")).GetBoolean());
            await BuyPackage(client, company);
            Assert.True((await Delete(client, S + $"Delete?id={id}")).GetBoolean());
            // Only the deleted section is gone; the generated ones stay.
            Assert.Equal(new[] { "Draft", "Materials", "Origin" }, Names(await Get(client, S + $"?articleProductID={article}"), "title"));
            // Deleting the section soft-deletes its link and removes its image blob.
            Assert.Equal((true, null), (Deleted("ExternalLink", link), await Blob(image)));
            // No live file record remains for the section.
            Assert.Empty(Files(id));
        }
    }
}
