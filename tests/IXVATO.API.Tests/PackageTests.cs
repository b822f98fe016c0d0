/*
 * Drives the package and billing routes of the API over HTTP and checks each outcome in three
 * places: the MongoDB collections through the fixture's database, the objects held by the Stripe
 * server configured under Stripe:ApiBase, and the mails the SMTP server received. The helpers
 * build state in layers. Package creates a catalogue entry and reads back its price rows, Company
 * signs a web or app company up with its trial, and BuyForCash, Card and Cash drive purchases.
 * CouponPayment chains a checkout, a subscription opened directly at Stripe and a signed webhook
 * call. All tests in the class share one ApiFactory instance, so names are made unique and
 * assertions look up the ids each test created itself.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MongoDB.Bson;
using MongoDB.Driver;

namespace IXVATO.API.Tests
{
    /// <summary>
    /// Packages, purchases and billing: the package catalogue, Stripe Checkout, buying by card and
    /// for cash (web and app), custom packages, cancelling, the free package and its renewal,
    /// package status, invoices, plan limits and in-app payment records. What Stripe was asked for
    /// is read back from the Stripe stand-in, mail from the maildev stand-in.
    /// </summary>
    public class PackageTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// One instance is handed to every test of this class by xUnit's class fixture, so its
        /// database and configuration are shared state between tests.
        /// </summary>
        private readonly ApiFactory factory;
        public PackageTests(ApiFactory factory) => this.factory = factory;

        // Shipped data: the currencies (GenericListing) and the default web and app packages.
        private const string EUR = "65c100000000000000000001", GBP = "65c100000000000000000002", USD = "65c100000000000000000003";
        private const string FreeWeb = "65c900000000000000000001", FreeApp = "65c900000000000000000002";

        /// <summary>
        /// Shared static client for the Stripe server and the mail server, which are reached by
        /// absolute URLs rather than through the API's own clients.
        /// </summary>
        private static readonly HttpClient standIns = new HttpClient();
        /// <summary>
        /// Appends the first 8 hex characters of a new Guid, for example "Gold 1a2b3c4d", so
        /// packages made by different tests on the shared database don't collide by name. The tests
        /// that use fixed names such as "Starter" and "Premium" do so because routes pick those
        /// packages by name.
        /// </summary>
        private static string Unique(string name) => $"{name} {Guid.NewGuid().ToString("N")[..8]}";
        /// <summary>
        /// Maps a JSON null to a C# null so assertions can test for missing ids. GetProperty throws
        /// if the property is absent, and GetString throws if the value is neither a string nor
        /// null.
        /// </summary>
        private static string S(JsonElement e, string name) => e.GetProperty(name).ValueKind == JsonValueKind.Null ? null : e.GetProperty(name).GetString();

        /// <summary>
        /// Raw BsonDocument access, so tests read stored field names such as "IsActive" directly
        /// instead of going through the API's models.
        /// </summary>
        private IMongoCollection<BsonDocument> Db(string name) => factory.Database.GetCollection<BsonDocument>(name);
        /// <summary>
        /// Looks a row up by its ObjectId. ObjectId.Parse throws on an id string that isn't 24 hex
        /// digits, and FirstOrDefault gives null when nothing matches.
        /// </summary>
        private BsonDocument Row(string collection, string id) => Db(collection).Find(new BsonDocument("_id", ObjectId.Parse(id))).FirstOrDefault();
        private List<BsonDocument> Rows(string collection, BsonDocument filter) => Db(collection).Find(filter).ToList();

        /// <summary>
        /// Every route call goes through here. A non-2xx status fails the test with the status code
        /// and the body in the message, so a helper that returns implies the route succeeded at the
        /// HTTP level. Refusals that the API reports in its body still have to be checked with
        /// Error or a null id.
        /// </summary>
        private static async Task<JsonElement> Json(HttpResponseMessage response)
        {
            string text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode}: {text}");
            // Clone detaches the element from the parsed JsonDocument, so the returned value stays
            // usable after this method has returned.
            return JsonDocument.Parse(text).RootElement.Clone();
        }
        private static async Task<JsonElement> Get(HttpClient client, string route) => await Json(await client.GetAsync(route));
        private static async Task<JsonElement> Post(HttpClient client, string route, object body) => await Json(await client.PostAsJsonAsync(route, body));
        /// <summary>
        /// Compares without case because the routes answer "Success" or "success". Where the exact
        /// casing matters, the tests compare the string themselves.
        /// </summary>
        private static void Success(JsonElement response) => Assert.Equal("Success", S(response, "responseType"), ignoreCase: true);
        private static void Error(JsonElement response) => Assert.Equal("Error", S(response, "responseType"), ignoreCase: true);

        /// <summary>An object as the Stripe stand-in holds it (what the API asked Stripe for).</summary>
        private async Task<JsonElement> Stripe(string path, HttpMethod method = null, Dictionary<string, string> form = null)
        {
            // Builds an absolute URL from Stripe:ApiBase and the Stripe path, for example
            // "/v1/prices/{id}". The default is a GET read of what the API created.
            var request = new HttpRequestMessage(method ?? HttpMethod.Get, factory.Configuration["Stripe:ApiBase"] + path);
            // Authenticates with the same secret key the API is configured with, so these reads
            // see the API's own Stripe objects.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", factory.Configuration["Stripe:Secretkey"]);
            // Stripe takes form-encoded bodies, which is why writes pass a dictionary with
            // bracketed keys such as "items[0][price]".
            if (form != null) request.Content = new FormUrlEncodedContent(form);
            return await Json(await standIns.SendAsync(request));
        }

        /// <summary>The mails with this subject that reached the SMTP stand-in for this address, waiting a little for them.</summary>
        private static async Task<List<JsonElement>> Mails(string to, string subject, int expected = 1)
        {
            List<JsonElement> found = new();
            // Polls at most 25 times with 200 ms between attempts, so it waits up to about 4.8
            // seconds. It stops as soon as at least `expected` mails match, so it can return more
            // than expected, or fewer once time runs out. Callers assert the count themselves.
            for (int i = 0; i < 25 && found.Count < expected; i++)
            {
                if (i > 0) await Task.Delay(200);
                // Fetches every mail the server holds on each pass and filters on the client side,
                // because the server is shared by all tests.
                var all = await standIns.GetFromJsonAsync<JsonElement>("http://127.0.0.1:1080/api/email");
                // A mail matches when its subject is exactly equal and any of its "to" entries has
                // this address. Because each test company has a Guid-based address, this keeps
                // mails from other tests out.
                found = all.EnumerateArray().Where(m => S(m, "subject") == subject && m.GetProperty("to").EnumerateArray().Any(t => S(t, "address") == to)).ToList();
            }
            return found;
        }

        /// <summary>
        /// A company as sign-up makes it: on the web (api/UserCompany/AuthCreateUserCompany) or in the
        /// app (APPAuthCreateUserCompany), each with its Stripe customer and its free trial package.
        /// </summary>
        private async Task<(string id, string email, HttpClient client)> Company(bool isWeb = true)
        {
            // The Guid keeps each company's mail address unique, and that uniqueness is what lets
            // Mails attribute mails to one test.
            string email = $"ada-{Guid.NewGuid():N}@example.test";
            // The web path goes through the fixture's RegisterCompany. The app path posts the app
            // sign-up route with a client built without a company id, and takes the new company's
            // id from "_id".
            string id = isWeb ? await factory.RegisterCompany(email)
                : S(await Post(await factory.Client(), "api/UserCompany/APPAuthCreateUserCompany", new { Email = email, Name = "Ada", Auth0ID = "auth0|" + email, FCMToken = "fcm-" + email }), "_id");
            // The returned client comes from factory.Client with the company id. The tests use it
            // for calls made as that company.
            return (id, email, await factory.Client(id));
        }

        /// <summary>A web company left without a usable package: its trial cancelled through UserPackageCancel.</summary>
        private async Task<(string id, string email, HttpClient client)> Cancelled()
        {
            var company = await Company();
            // UserPackageCancel answers true only when there was something to cancel. Here that is
            // the sign-up trial, so the company ends up with no active package.
            Assert.True((await Get(company.client, $"api/UserPackage/UserPackageCancel?UserCompanyId={company.id}")).GetBoolean());
            return company;
        }

        /// <summary>A sub-user of the company through the sub-login route (its Auth0 user and Stripe customer).</summary>
        private async Task<string> SubUser(string parent)
        {
            // Posts the sub-login route with this company as ParentID. The tests use the result to
            // check that limits and activity are read from the parent.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/UserCompany/CreateSubLogInUser") { Content = JsonContent.Create(new { Email = $"sub-{Guid.NewGuid():N}@example.test", Name = "Sub", Password = "Secret-1", ParentID = parent, IsWeb = true }) };
            // The route also expects an accesstoken header, which is taken from factory.Token.
            request.Headers.Add("accesstoken", await factory.Token());
            // The request is sent with the parent's client, as a sub-user is made by its parent
            // company.
            var created = await Json(await (await factory.Client(parent)).SendAsync(request));
            Success(created);
            return S(created, "_id");
        }

        /// <summary>A package made through the catalogue route; answers its id and its price row id per currency.</summary>
        private async Task<(string id, Dictionary<string, string> prices)> Package(string name, bool isWeb = true, bool isMonthly = true, bool isCustom = false, params (string currency, decimal price)[] prices)
        {
            HttpClient admin = await factory.Client();
            // Every limit is fixed at the same values for all packages made here. CustomPackages
            // and PlanLimits depend on them, for example DataStorageCount 1073741824 and
            // APDynamicQrCodeCount 50.
            var created = await Post(admin, "api/SystemPackage/CreateNewPackage", new
            {
                CategoryId = "plans", PackageName = name, IsWeb = isWeb, IsMonthly = isMonthly, IsCustom = isCustom, IsAdsAllow = false,
                APDynamicQrCodeCount = 50, DynamicQrCodeCount = 100, StaticQrCodeCount = 200, BulkQrCodeCount = 10, DataStorageCount = 1073741824L,
                MonthlyScanCount = 10000, SubAccountCount = 3, IsChatEnabled = true, NoOfChatUser = 2, IsExportQrCode = true, CreatedBy = "admin",
                PackagePriceList = prices.Select(p => new { CurrencyID = p.currency, Price = p.price }).ToList(),
            });
            // The catalogue route answers the new package, and its "_id" is the SystemPackage row
            // id.
            string id = S(created, "_id");
            var detail = await Get(admin, $"api/SystemPackage/GetPackageDetailWithCurrencyList?systemPackageId={id}");
            // Keys the result by currency id and maps each key to the SystemPackagePrice row id,
            // not to the amount. A currency the catalogue rejected doesn't appear, and a repeated
            // currency in the detail would make ToDictionary throw.
            return (id, detail.GetProperty("currencyList").EnumerateArray().ToDictionary(c => S(c, "currencyID"), c => S(c, "value")));
        }

        /// <summary>
        /// Request body for a card purchase. The default number is Stripe's standard test Visa, and
        /// the expiry year is set three years ahead of today so the card never counts as expired.
        /// </summary>
        private static object Card(string company, string package, string price, bool isWeb = true, string number = "4242424242424242") => new
        {
            UserCompanyID = company, SystemPackageId = package, SystemPackagePriceId = price, type = "card", cardnumber = number,
            cardexp_month = 12, cardexp_year = DateTime.Now.Year + 3, cardcvc = "123", Isautorenewal = true, IsWeb = isWeb, IsCash = false,
        };
        /// <summary>
        /// Request body for a cash purchase. UserPackagePaymentID is only set when paying a
        /// custom-package order that already has its payment record.
        /// </summary>
        private static object Cash(string company, string package, string price, bool isWeb = true, string paymentId = null) => new
        {
            UserCompanyID = company, SystemPackageId = package, SystemPackagePriceId = price, UserPackagePaymentID = paymentId, IsWeb = isWeb, IsCash = true,
        };

        /// <summary>A package bought for cash (web or app route); the purchase ends the running package. Answers the new package's id.</summary>
        private async Task<string> BuyForCash(string company, HttpClient client, string package, string price, bool isWeb = true)
        {
            // The app route is chosen whenever isWeb is false, and IsWeb in the body is set to
            // match the route.
            var cash = await Post(client, isWeb ? "api/UserPackage/CreateCashPayment" : "api/UserPackage/AppCreateCashPayment", Cash(company, package, price, isWeb));
            Success(cash);
            return S(cash, "_id");
        }

        /// <summary>
        /// A payment record with a Stripe coupon, made the program's way: a company with paid time left
        /// opens Checkout for the package (the coupon is what is left); Stripe, played here because the
        /// stand-in takes no payment, opens the subscription with the session's coupon and the metadata the
        /// program gave the session, and posts its first invoice, paid and signed, to the webhook.
        /// </summary>
        private async Task<string> CouponPayment(string package, string price)
        {
            // Uses a fresh company and buys the package for cash first. That paid time is what
            // makes Checkout attach a coupon worth what is left.
            var (company, _, client) = await Company();
            await BuyForCash(company, client, package, price);
            // Opens a Checkout session through the API, then reads it back from Stripe with its
            // line items expanded so the Stripe price id can be reused below.
            var session = await Stripe($"/v1/checkout/sessions/{S(await Post(client, "api/create-checkout-session/Create", new { UserID = company, PackageID = package, PackagePriceID = price, Isautorenewal = true }), "_id")}?expand[0]=line_items");
            string coupon = S(session.GetProperty("discounts")[0], "coupon");
            // Creates the subscription directly at Stripe on the session's customer and price,
            // using the session's coupon. The metadata keys are the ones the webhook handler
            // reads, with Isautorenewal as the string "True".
            var subscription = await Stripe("/v1/subscriptions", HttpMethod.Post, new()
            {
                { "customer", S(session, "customer") }, { "items[0][price]", S(session.GetProperty("line_items").GetProperty("data")[0].GetProperty("price"), "id") }, { "discounts[0][coupon]", coupon },
                { "metadata[PackageID]", package }, { "metadata[PackagePriceID]", price }, { "metadata[Isautorenewal]", "True" }, { "metadata[COUPON_ID]", coupon }, { "metadata[UserID]", company },
            });
            // Turns the subscription's first invoice into a mutable JsonNode so its status can be
            // forced to "paid" before it is sent as an event.
            var invoice = JsonNode.Parse((await Stripe($"/v1/invoices/{S(subscription, "latest_invoice")}")).GetRawText());
            invoice["status"] = "paid";
            // Builds an "invoice.payment_succeeded" event with a fresh id, the current Unix time
            // and the Stripe.net library's API version, so the API's event parsing accepts it.
            string payload = new JsonObject
            {
                ["id"] = "evt_" + Guid.NewGuid().ToString("N"), ["object"] = "event", ["api_version"] = global::Stripe.StripeConfiguration.ApiVersion, ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["data"] = new JsonObject { ["object"] = invoice }, ["livemode"] = false, ["pending_webhooks"] = 1, ["request"] = new JsonObject { ["id"] = null, ["idempotency_key"] = null }, ["type"] = "invoice.payment_succeeded",
            }.ToJsonString();
            // Asks the Stripe server to sign the exact payload text with the webhook endpoint
            // secret. The payload must not be re-serialised after this, or the signature would no
            // longer match.
            var signed = await Json(await standIns.PostAsJsonAsync(factory.Configuration["Stripe:ApiBase"] + "/_stand-in/sign", new { payload, secret = factory.Configuration["Stripe:endpointSecretKey"] }));
            // The payload is sent as a raw string rather than through PostAsJsonAsync, so the
            // bytes the API receives are the ones that were signed.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/UserCompany/RPWebhookCustomerSubscription") { Content = new StringContent(payload, Encoding.UTF8, "application/json") };
            request.Headers.Add("Stripe-Signature", S(signed, "header"));
            // The webhook answers 200 even though nothing else in its reply is checked. The effect
            // is checked through the database below.
            Assert.Equal(HttpStatusCode.OK, (await (await factory.Client()).SendAsync(request)).StatusCode);
            // Single fails the test unless the webhook wrote exactly one payment record for this
            // subscription.
            var payment = Rows("UserPackagePayment", new BsonDocument("SubscriptionsID", S(subscription, "id"))).Single();
            Assert.Equal(coupon, payment["StripeCouponID"].AsString);
            return payment["_id"].ToString();
        }

        /// <summary>
        /// IsDeleted false is always part of the filter. A null active or status leaves that field
        /// unfiltered, so Packages(company) lists every live package of the company, active or not.
        /// </summary>
        private List<BsonDocument> Packages(string company, bool? active = null, string status = null)
        {
            var filter = new BsonDocument { { "UserCompanyID", company }, { "IsDeleted", false } };
            if (active != null) filter["IsActive"] = active.Value;
            if (status != null) filter["PaymentStatus"] = status;
            return Rows("UserPackage", filter);
        }
        /// <summary>
        /// Single fails unless exactly one feature row belongs to the user package. That holds for
        /// the packages bought in these tests.
        /// </summary>
        private BsonDocument Feature(string userPackage) => Rows("UserPackageFeature", new BsonDocument("UserPackageId", userPackage)).Single();

        // ---- The package catalogue ---------------------------------------------------------------

        [Fact]
        public async Task PackageCatalogue()
        {
            HttpClient admin = await factory.Client();
            // Unique name, because the Stripe product name is compared against it below.
            string name = Unique("Gold");
            // A price in a currency that is not in the listing is left out.
            var (id, prices) = await Package(name, true, true, false, (EUR, 19.99m), (GBP, 18.32m), ("65c1000000000000000000ff", 5m));
            // The keys are ordered before comparing, and EUR sorts before GBP, so the unknown
            // currency's absence shows as exactly these two keys.
            Assert.Equal(new[] { EUR, GBP }, prices.Keys.OrderBy(k => k));

            // The package carries its Stripe product; each price row a Stripe price in its currency.
            var package = Row("SystemPackage", id);
            var product = await Stripe($"/v1/products/{package["StripeProductID"].AsString}");
            Assert.Equal(name, S(product, "name"));
            var eurPrice = await Stripe($"/v1/prices/{Row("SystemPackagePrice", prices[EUR])["PriceID"].AsString}");
            // Stripe amounts are in minor units: 19.99 becomes unit_amount 1999, and the price
            // points at the package's product with a monthly interval.
            Assert.Equal(("eur", 1999, "month", S(product, "id")), (S(eurPrice, "currency"), eurPrice.GetProperty("unit_amount").GetInt32(), S(eurPrice.GetProperty("recurring"), "interval"), S(eurPrice, "product")));
            Assert.Equal(1832, (await Stripe($"/v1/prices/{Row("SystemPackagePrice", prices[GBP])["PriceID"].AsString}")).GetProperty("unit_amount").GetInt32());

            // A yearly package bills yearly; the one-day variant daily.
            var (yearly, yearlyPrices) = await Package(Unique("Gold yearly"), true, false, false, (USD, 200m));
            // IsMonthly false creates a yearly recurring price, for example 200 USD gives interval
            // "year".
            Assert.Equal("year", S((await Stripe($"/v1/prices/{Row("SystemPackagePrice", yearlyPrices[USD])["PriceID"].AsString}")).GetProperty("recurring"), "interval"));
            var daily = await Post(admin, "api/SystemPackage/CreateNewPackage1Days", new { CategoryId = "plans", PackageName = Unique("Day pass"), IsWeb = true, IsMonthly = true, PackagePriceList = new[] { new { CurrencyID = EUR, Price = 1.5m } } });
            var dailyPrice = await Stripe($"/v1/prices/{Rows("SystemPackagePrice", new BsonDocument("SystemPackageID", S(daily, "_id"))).Single()["PriceID"].AsString}");
            // The one-day route turns 1.5 EUR into a daily price with unit_amount 150.
            Assert.Equal(("day", 150), (S(dailyPrice.GetProperty("recurring"), "interval"), dailyPrice.GetProperty("unit_amount").GetInt32()));

            // A package without a category is refused before anything reaches Stripe.
            Assert.Null(S(await Post(admin, "api/SystemPackage/CreateNewPackage", new { PackageName = "No category", PackagePriceList = new[] { new { CurrencyID = EUR, Price = 1m } } }), "_id"));
            // Checks the catalogue itself, so a refusal that still wrote a row would fail here.
            Assert.Empty(Rows("SystemPackage", new BsonDocument("PackageName", "No category")));

            // Update renames; the id in the route and the body must agree.
            Assert.Null(S(await Json(await admin.PutAsJsonAsync($"api/SystemPackage/Update?id={yearly}", new { _id = id, PackageName = "x" })), "_id"));
            Assert.Equal(name + " II", S(await Json(await admin.PutAsJsonAsync($"api/SystemPackage/Update?id={id}", new { _id = id, PackageName = name + " II" })), "packageName"));
            Assert.Equal(name + " II", Row("SystemPackage", id)["PackageName"].AsString);

            // Delete takes the package out of the catalogue; the default packages cannot be deleted.
            Assert.True((await Json(await admin.DeleteAsync($"api/SystemPackage/Delete?id={yearly}"))).GetBoolean());
            Assert.True(Row("SystemPackage", yearly)["IsDeleted"].AsBoolean);
            Assert.DoesNotContain((await Get(admin, "api/SystemPackage")).EnumerateArray(), p => S(p, "_id") == yearly);
            // The route answers false for the default web package rather than an error status.
            Assert.False((await Json(await admin.DeleteAsync($"api/SystemPackage/Delete?id={FreeWeb}"))).GetBoolean());

            // prieadd gives the monthly "Premium" package its three fixed prices.
            var (premium, _) = await Package("Premium", true, true, false, (EUR, 25m));
            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/SystemPackage/prieadd")).StatusCode);
            // Keeps every non-euro price row plus the euro rows at 19.99. That drops the 25 EUR
            // row made at creation, so what is left are the three rows prieadd added.
            var added = Rows("SystemPackagePrice", new BsonDocument("SystemPackageID", premium)).Where(p => p["CurrencyName"] != "eur" || p["Price"].ToDecimal() == 19.99m).ToList();
            var amounts = new List<(string, int)>();
            // Each stored price row points at a Stripe price, and the amounts are checked at
            // Stripe rather than in the database.
            foreach (var p in added) { var sp = await Stripe($"/v1/prices/{p["PriceID"].AsString}"); amounts.Add((S(sp, "currency"), sp.GetProperty("unit_amount").GetInt32())); }
            // Ordered by currency code. 19.99 EUR, 18.32 GBP and 21.65 USD become 1999, 1832 and
            // 2165 in minor units.
            Assert.Equal(new[] { ("eur", 1999), ("gbp", 1832), ("usd", 2165) }, amounts.OrderBy(a => a.Item1));
        }

        // ---- Browsing packages and prices ---------------------------------------------------------

        [Fact]
        public async Task BrowsePackages()
        {
            HttpClient admin = await factory.Client();
            // "Starter" is an exact name because the one-page price list below only shows packages
            // named "Starter" or "Premium".
            var (starter, starterPrices) = await Package("Starter", true, true, false, (EUR, 9.99m), (GBP, 8.99m));
            var (yearly, _) = await Package(Unique("Web yearly"), true, false, false, (EUR, 99m));
            var (app, appPrices) = await Package(Unique("App monthly"), false, true, false, (EUR, 2.99m));
            var (custom, _) = await Package(Unique("Custom"), true, true, true, (EUR, 50m));
            // Local helper that reduces a package list to its ids, so the lists can be compared by
            // membership.
            static List<string> Ids(JsonElement list) => list.EnumerateArray().Select(p => S(p, "_id")).ToList();

            var all = Ids(await Get(admin, "api/SystemPackage"));
            Assert.Contains(FreeWeb, all); Assert.Contains(custom, all);
            var predefinedWeb = Ids(await Get(admin, "api/SystemPackage/GetPreDefinedPackageListByIsWeb?IsWeb=true"));
            // The predefined web list leaves out app packages, custom packages and the default
            // free web package.
            Assert.Contains(starter, predefinedWeb); Assert.DoesNotContain(app, predefinedWeb); Assert.DoesNotContain(custom, predefinedWeb); Assert.DoesNotContain(FreeWeb, predefinedWeb);
            var withoutCustom = Ids(await Get(admin, "api/SystemPackage/GetWithOutCustomPackageList"));
            Assert.Contains(app, withoutCustom); Assert.DoesNotContain(custom, withoutCustom);
            var withoutDefault = Ids(await Get(admin, "api/SystemPackage/GetAllPackageListWithOutDefault"));
            Assert.Contains(custom, withoutDefault); Assert.DoesNotContain(FreeApp, withoutDefault);
            Assert.Equal(starter, S(await Get(admin, $"api/SystemPackage/ById?id={starter}"), "_id"));

            // By currency and period: the web packages with a price in euro, monthly.
            var byCurrency = Ids(await Get(admin, $"api/SystemPackage/GetAllPackageListByCurrencyIdAndIsMonthly?CurrencyId={EUR}&IsMonthly=true"));
            // The list holds monthly web packages with a euro price, so the default free web
            // package is in it while the yearly and app packages are not.
            Assert.Contains(starter, byCurrency); Assert.Contains(FreeWeb, byCurrency); Assert.DoesNotContain(yearly, byCurrency); Assert.DoesNotContain(app, byCurrency);
            var detail = await Get(admin, $"api/SystemPackage/GetPackageDetailWithCurrencyList?systemPackageId={starter}");
            // Each currency entry carries its lower-case code as "label" and the amount as a
            // string, for example ("gbp", "8.99").
            Assert.Equal(new[] { ("eur", "9.99"), ("gbp", "8.99") }, detail.GetProperty("currencyList").EnumerateArray().Select(c => (S(c, "label"), S(c, "priceValue"))).OrderBy(c => c.Item1));
            var yearlyList = (await Get(admin, "api/SystemPackage/GetYearlyAndMonthlyPackageListWithCurrencyList?IsMonthly=false&IsWeb=true&IsCustom=false")).EnumerateArray().ToList();
            // The yearly package carries just the one EUR price it was made with.
            Assert.Contains(yearlyList, p => S(p, "_id") == yearly && p.GetProperty("currencyList").GetArrayLength() == 1);
            Assert.DoesNotContain(yearlyList, p => S(p, "_id") == starter);
            var withPrices = (await Get(admin, "api/SystemPackage/GetPackageListWithCurrencyList")).EnumerateArray().ToList();
            // The default free web package is shipped with prices in all three currencies.
            Assert.Equal(3, withPrices.Single(p => S(p, "_id") == FreeWeb).GetProperty("currencyList").GetArrayLength());

            // The one-page price list shows "Starter" and "Premium" only, each with its price in the currency.
            var single = (await Get(admin, $"api/SystemPackage/GetPackageListByCurrencyIdAndIsMonthly?CurrencyId={GBP}&IsMonthly=true")).EnumerateArray().ToList();
            // The price and priceId are those of the requested currency. For Starter in GBP that
            // is 8.99 and the GBP price row id from the Package helper.
            Assert.Contains(single, p => S(p, "_id") == starter && p.GetProperty("price").GetDecimal() == 8.99m && S(p, "priceId") == starterPrices[GBP]);
            // Every entry of this list must be one of the two names. Other tests also create
            // "Starter" and "Premium", which is why names and not ids are checked.
            Assert.All(single, p => Assert.Contains(S(p, "packageName"), new[] { "Starter", "Premium" }));
            var appSingle = Ids(await Get(admin, $"api/SystemPackage/GetPackageListByCurrencyIdAndIsMonthlyAndISWeb?CurrencyId={EUR}&IsMonthly=true&isweb=false"));
            Assert.Contains(app, appSingle); Assert.DoesNotContain(starter, appSingle);

            // App lists.
            Assert.Contains(app, Ids(await Get(admin, "api/SystemPackage/AppGetAllPackageList")));
            Assert.DoesNotContain(FreeApp, Ids(await Get(admin, "api/SystemPackage/AppGetAllPackageListWithOutDefault")));

            // With the company's active package marked: none on its sign-up trial (the default package is not listed), Starter after it buys.
            var (company, _, client) = await Company();
            // On its sign-up trial the company has no listed package marked active, because the
            // default package is left out of this list.
            Assert.All((await Get(client, "api/SystemPackage/GetAllPackageListWithActivePackage?IsMonthly=true")).EnumerateArray(), p => Assert.False(p.GetProperty("isActive").GetBoolean()));
            await BuyForCash(company, client, starter, starterPrices[EUR]);
            var marked = (await Get(client, "api/SystemPackage/GetAllPackageListWithActivePackage?IsMonthly=true")).EnumerateArray().ToList();
            Assert.True(marked.Single(p => S(p, "_id") == starter).GetProperty("isActive").GetBoolean());
            // The marked entry still carries both of Starter's currencies, not just the one that
            // was paid.
            Assert.Equal(2, marked.Single(p => S(p, "_id") == starter).GetProperty("currencyList").GetArrayLength());
            // A client made without a company id has no active package to mark, and the list comes
            // back empty.
            Assert.Empty((await Get(admin, "api/SystemPackage/GetAllPackageListWithActivePackage?IsMonthly=true")).EnumerateArray());

            var (appCompany, _, appClient) = await Company(isWeb: false);
            await BuyForCash(appCompany, appClient, app, appPrices[EUR], isWeb: false);
            // The app variant marks the package bought through the app cash route.
            Assert.True((await Get(appClient, "api/SystemPackage/AppGetAllPackageListWithActivePackage?IsMonthly=true")).EnumerateArray().Single(p => S(p, "_id") == app).GetProperty("isActive").GetBoolean());
        }

        // ---- Stripe Checkout ----------------------------------------------------------------------

        [Fact]
        public async Task CheckoutSessionsAndIntents()
        {
            var (pro, proPrices) = await Package(Unique("Pro"), true, true, false, (EUR, 29.99m), (GBP, 25m));
            var (basic, basicPrices) = await Package(Unique("Basic"), true, true, false, (EUR, 19.99m));
            var (company, _, client) = await Company();
            string customer = Row("UserCompany", company)["StripeCustomerID"].AsString;
            // Buying Basic for cash first gives the company paid time left, which the Checkout
            // session below turns into a coupon.
            await BuyForCash(company, client, basic, basicPrices[EUR]);

            // The session is for the package's Stripe price, with what is left of the paid package
            // taken off once; it stays open and unpaid, and no package is bought by opening it.
            var created = await Post(client, "api/create-checkout-session/Create", new { UserID = company, PackageID = pro, PackagePriceID = proPrices[EUR], Isautorenewal = true });
            // Checked with exact casing, since this route answers in lower case.
            Assert.Equal("success", S(created, "responseType"));
            var session = await Stripe($"/v1/checkout/sessions/{S(created, "_id")}?expand[0]=line_items");
            // The API hands back the Stripe session's own hosted URL as responseUrl.
            Assert.Equal(S(session, "url"), S(created, "responseUrl"));
            Assert.Equal(("open", "unpaid", "subscription", customer), (S(session, "status"), S(session, "payment_status"), S(session, "mode"), S(session, "customer")));
            Assert.Equal(Row("SystemPackagePrice", proPrices[EUR])["PriceID"].AsString, S(session.GetProperty("line_items").GetProperty("data")[0].GetProperty("price"), "id"));
            var coupon = await Stripe($"/v1/coupons/{S(session.GetProperty("discounts")[0], "coupon")}");
            // The coupon is in the session's currency and applies once, so only the first invoice
            // is discounted.
            Assert.Equal(("eur", "once"), (S(coupon, "currency"), S(coupon, "duration")));
            // The coupon is what is left of Basic's 19.99. The range accepts anything from 19.90
            // up to the full 19.99 for that remainder.
            Assert.InRange(coupon.GetProperty("amount_off").GetInt32(), 1990, 1999);
            // The total is Pro's 29.99 minus the coupon. For example, a coupon of 1995 leaves an
            // amount_total of 1004.
            Assert.Equal(2999 - coupon.GetProperty("amount_off").GetInt32(), session.GetProperty("amount_total").GetInt32());
            // Opening a session buys nothing, so Pro doesn't count as the company's package yet.
            Assert.False((await Get(client, $"api/UserPackage/IsCheckUserPackageUpgradeOrNot?systemPackageId={pro}&userCompanyID={company}&systemPackagePriceID={proPrices[EUR]}")).GetBoolean());
            Assert.Single(Packages(company, active: true));

            // When more is left than the new price, the coupon is the whole price.
            var (mini, miniPrices) = await Package(Unique("Mini"), true, true, false, (EUR, 4.99m));
            var cheaper = await Stripe($"/v1/checkout/sessions/{S(await Post(client, "api/create-checkout-session/Create", new { UserID = company, PackageID = mini, PackagePriceID = miniPrices[EUR] }), "_id")}");
            // What is left of Basic (about 19.99) exceeds Mini's 4.99, so the coupon is capped at
            // the price, 499, and the total comes to 0.
            Assert.Equal(499, (await Stripe($"/v1/coupons/{S(cheaper.GetProperty("discounts")[0], "coupon")}")).GetProperty("amount_off").GetInt32());
            Assert.Equal(0, cheaper.GetProperty("amount_total").GetInt32());

            // A company with nothing paid (on its free trial) gets no coupon.
            var (fresh, _, freshClient) = await Company();
            var plain = await Stripe($"/v1/checkout/sessions/{S(await Post(freshClient, "api/create-checkout-session/Create", new { UserID = fresh, PackageID = pro, PackagePriceID = proPrices[GBP] }), "_id")}");
            // A company on its free trial has no paid time left, so there is no discount and the
            // full 25 GBP is charged, amount_total 2500.
            Assert.Equal((0, 2500, "gbp"), (plain.GetProperty("discounts").GetArrayLength(), plain.GetProperty("amount_total").GetInt32(), S(plain, "currency")));

            // An unknown price or user is reported and makes no session.
            Assert.Equal("price not found", S(await Post(client, "api/create-checkout-session/Create", new { UserID = company, PackageID = pro, PackagePriceID = ObjectId.GenerateNewId().ToString() }), "message"));
            Assert.Equal("User not found", S(await Post(client, "api/create-checkout-session/Create", new { UserID = ObjectId.GenerateNewId().ToString(), PackageID = pro, PackagePriceID = proPrices[EUR] }), "message"));

            // A coupon on its own.
            Assert.Equal(500, (await Stripe($"/v1/coupons/{(await client.GetStringAsync("api/create-checkout-session?amount_off=5&currency=eur&duration=once"))}")).GetProperty("amount_off").GetInt32());

            // A subscription left incomplete: the client secret is that of its first invoice's payment intent.
            var subscribed = await Get(client, $"api/create-checkout-session/StripeSubscriptioncreate?UserID={company}&PackageID={pro}&PackagePriceID={proPrices[EUR]}&Isautorenewal=false");
            Assert.Equal("success", S(subscribed, "responseType"));
            // A Stripe client secret has the form "<intent id>_secret_<suffix>", so splitting on
            // "_secret_" gives the payment intent id.
            var intent = await Stripe($"/v1/payment_intents/{S(subscribed, "message").Split("_secret_")[0]}");
            // The intent belongs to the subscription's first invoice. It still awaits a payment
            // method and is for Pro's full 2999, with no coupon applied.
            Assert.Equal((S(subscribed, "message"), "requires_payment_method", 2999, customer), (S(intent, "client_secret"), S(intent, "status"), intent.GetProperty("amount").GetInt32(), S(intent, "customer")));
            // An incomplete subscription doesn't change which package is active.
            Assert.Single(Packages(company, active: true));

            // A payment intent for the company's Stripe customer, at the price chosen.
            var intentCreated = await Get(client, $"api/create-checkout-session/StripeIntentCreate?UserID={company}&PackageID={pro}&PackagePriceID={proPrices[EUR]}&Isautorenewal=true");
            var intent2 = await Stripe($"/v1/payment_intents/{S(intentCreated, "message").Split("_secret_")[0]}");
            Assert.Equal((customer, company, pro), (S(intent2, "customer"), S(intent2.GetProperty("metadata"), "UserID"), S(intent2.GetProperty("metadata"), "PackageID")));
            // This intent carries no COUPON_ID in its metadata, even though the company still has
            // paid time left.
            Assert.Equal((2999, "eur", false), (intent2.GetProperty("amount").GetInt32(), S(intent2, "currency"), intent2.GetProperty("metadata").TryGetProperty("COUPON_ID", out _)));
        }

        // ---- Buying with a card and for cash -------------------------------------------------------

        [Fact]
        public async Task BuyForCashThenByCard()
        {
            var (gold, goldPrices) = await Package(Unique("Gold"), true, true, false, (EUR, 19.99m));
            var (platinum, platinumPrices) = await Package(Unique("Platinum"), true, true, false, (EUR, 39.99m));
            var (company, email, client) = await Company();
            // Single asserts that the sign-up made exactly one package, the trial.
            var trial = Packages(company).Single();
            string customer = Row("UserCompany", company)["StripeCustomerID"].AsString;

            // For cash: the sign-up trial ends (at Stripe too); a paid package with its payment record and the package's limits.
            string cash = await BuyForCash(company, client, gold, goldPrices[EUR]);
            // The trial is ended in the database and its Stripe subscription is cancelled.
            Assert.Equal((false, "canceled"), (Row("UserPackage", trial["_id"].ToString())["IsActive"].AsBoolean, S(await Stripe($"/v1/subscriptions/{trial["StripeSubscriptionId"].AsString}"), "status")));
            var cashPackage = Row("UserPackage", cash);
            Assert.Equal((gold, goldPrices[EUR], true, "Paid", true, 19.99m), (cashPackage["SystemPackageId"].AsString, cashPackage["SystemPackagePriceId"].AsString, cashPackage["IsActive"].AsBoolean, cashPackage["PaymentStatus"].AsString, cashPackage["IsCash"].AsBoolean, cashPackage["Price"].ToDecimal()));
            Assert.True(Row("UserPackagePayment", cashPackage["UserPackagePaymentID"].AsString)["IsCash"].AsBoolean);
            // The feature row copies the limits the Package helper gave every catalogue package.
            Assert.Equal((1073741824L, 50), (Feature(cash)["DataStorageCount"].ToInt64(), Feature(cash)["APDynamicQrCodeCount"].ToInt32()));
            Assert.Single(await Mails(email, "Your package has been changed"));
            Assert.Equal(gold, S(await Get(client, $"api/SystemPackage/ByUserCompanyId?UserCompanyId={company}"), "_id"));

            // A mistyped card number is refused by Stripe; nothing changes.
            Error(await Post(client, "api/UserPackage/Create", Card(company, platinum, platinumPrices[EUR], number: "4242424242424241")));
            // After the refusal the cash package is still the only active one.
            Assert.Equal(new[] { cash }, Packages(company, active: true).Select(p => p["_id"].ToString()));
            // So is an unknown price.
            Error(await Post(client, "api/UserPackage/Create", Card(company, platinum, ObjectId.GenerateNewId().ToString())));

            // By card: the cash package ends, the new one is paid through a Stripe subscription on
            // the company's Stripe customer from sign-up, with the card as its default; 35 months are set up ahead.
            var bought = await Post(client, "api/UserPackage/Create", Card(company, platinum, platinumPrices[EUR]));
            Success(bought);
            string card = S(bought, "_id");
            Assert.False(Row("UserPackage", cash)["IsActive"].AsBoolean);
            Assert.Equal(new[] { card }, Packages(company, active: true).Select(p => p["_id"].ToString()));
            var payment = Row("UserPackagePayment", Row("UserPackage", card)["UserPackagePaymentID"].AsString);
            // The company keeps the Stripe customer made at sign-up, and no new customer is
            // created for the purchase.
            Assert.Equal(customer, Row("UserCompany", company)["StripeCustomerID"].AsString);
            var subscription = await Stripe($"/v1/subscriptions/{payment["SubscriptionsID"].AsString}");
            // The subscription is left incomplete because nothing confirms the first payment, and
            // it uses Platinum's Stripe price.
            Assert.Equal((customer, "incomplete", Row("SystemPackagePrice", platinumPrices[EUR])["PriceID"].AsString), (S(subscription, "customer"), S(subscription, "status"), S(subscription.GetProperty("items").GetProperty("data")[0].GetProperty("price"), "id")));
            Assert.Equal((card, company, platinum), (S(subscription.GetProperty("metadata"), "UserPackageID"), S(subscription.GetProperty("metadata"), "UserCompanyID"), S(subscription.GetProperty("metadata"), "SystemPackageID")));
            // The first invoice stays open for the same reason.
            Assert.Equal("open", S(await Stripe($"/v1/invoices/{payment["SubscriptionsLatestInvoiceId"].AsString}"), "status"));
            var method = await Stripe($"/v1/payment_methods/{payment["StripePaymentMethodsID"].AsString}");
            Assert.Equal((customer, "4242"), (S(method, "customer"), S(method.GetProperty("card"), "last4")));
            // The card used is saved as the customer's default payment method for invoices.
            Assert.Equal(S(method, "id"), S((await Stripe($"/v1/customers/{customer}")).GetProperty("invoice_settings"), "default_payment_method"));
            // The card purchase also writes 35 inactive future packages with status "Not OverDue".
            Assert.Equal(35, Packages(company, active: false, status: "Not OverDue").Count);
            // One mail for the cash purchase and one for the card purchase.
            Assert.Equal(2, (await Mails(email, "Your package has been changed", 2)).Count);
        }

        // ---- Custom packages ------------------------------------------------------------------------

        [Fact]
        public async Task CustomPackages()
        {
            HttpClient admin = await factory.Client();
            var (gold, goldPrices) = await Package(Unique("Gold"), true, true, false, (EUR, 19.99m));
            var (company, email, client) = await Company();
            // The company is first moved off its trial, so the custom order below starts from a
            // paid package.
            await BuyForCash(company, client, gold, goldPrices[EUR]);
            // Each call makes a fresh custom order for this company at 99.5 EUR. Only the cash
            // flag differs between orders.
            object Order(bool isCash) => new
            {
                CategoryId = "custom", PackageName = Unique("Custom"), IsCustom = true, IsWeb = true, IsMonthly = true, IsCash = isCash, UserID = company,
                CreatedBy = "admin", UpdatedBy = "admin", APDynamicQrCodeCount = 500, DataStorageCount = 5368709120L, PackagePriceList = new[] { new { CurrencyID = EUR, Price = 99.5m } },
            };

            // The order: a custom package, an unpaid payment record (its id comes back in CreatedBy)
            // and the mail with the payment link.
            var order = await Post(admin, "api/SystemPackage/CreateUserCustomPackageNew", Order(false));
            // The order route reuses CreatedBy in its answer to return the new payment record's
            // id.
            string package = S(order, "_id"), paymentId = S(order, "createdBy");
            string price = Rows("SystemPackagePrice", new BsonDocument("SystemPackageID", package)).Single()["_id"].ToString();
            // The trailing quote shows that the first mail's link carries no CustomPID.
            Assert.Contains($"customPackagepayment?CustomMapID={paymentId}\"", S((await Mails(email, "Your custom package")).Single(), "html"));
            var unpaid = await Get(admin, $"api/UserPackagePayment/GetCustomPaymentById?ID={paymentId}");
            Assert.Equal((package, company, false), (S(unpaid, "systemPackageID"), S(unpaid, "userID"), unpaid.GetProperty("isPaymentDone").GetBoolean()));

            // The link again, now naming the price.
            Assert.True((await Get(admin, $"api/SystemPackage/CustomPackagelinksend?UserID={company}&PackagePaymentID={paymentId}&PackagePriceID={price}")).GetBoolean());
            // The resent link carries the price id as CustomPID after the payment id.
            Assert.Contains(await Mails(email, "Your custom package", 2), m => S(m, "html").Contains($"CustomMapID={paymentId}&CustomPID={price}"));
            // A payment id that doesn't exist is answered with false.
            Assert.False((await Get(admin, $"api/SystemPackage/CustomPackagelinksend?UserID={company}&PackagePaymentID={ObjectId.GenerateNewId()}")).GetBoolean());

            // Paying it by card completes the payment record with the Stripe subscription.
            object Pay() => new { UserCompanyID = company, SystemPackageId = package, SystemPackagePriceId = price, UserPackagePaymentID = paymentId, type = "card", cardnumber = "5555555555554444", cardexp_month = 1, cardexp_year = DateTime.Now.Year + 2, cardcvc = "321", Isautorenewal = true };
            var paid = await Post(client, "api/UserPackage/CreateCustomPackagePayment", Pay());
            Success(paid);
            Assert.Equal((package, 99.5m, true), (Row("UserPackage", S(paid, "_id"))["SystemPackageId"].AsString, Row("UserPackage", S(paid, "_id"))["Price"].ToDecimal(), Row("UserPackage", S(paid, "_id"))["IsActive"].AsBoolean));
            var payment = Row("UserPackagePayment", paymentId);
            Assert.True(payment["IsPaymentDone"].AsBoolean);
            Assert.Equal("incomplete", S(await Stripe($"/v1/subscriptions/{payment["SubscriptionsID"].AsString}"), "status"));
            // Once paid, the record is no longer returned by this lookup and the answer has a null
            // "_id".
            Assert.Null(S(await Get(admin, $"api/UserPackagePayment/GetCustomPaymentById?ID={paymentId}"), "_id"));
            // The link cannot be paid twice.
            Error(await Post(client, "api/UserPackage/CreateCustomPackagePayment", Pay()));

            // For cash: the order is marked cash and paid without Stripe.
            var cashOrder = await Post(admin, "api/SystemPackage/CreateUserCustomPackageCashNew", Order(true));
            // As with the card order, the payment record's id comes back in createdBy, and the
            // single price row is found by the package id.
            string cashPayment = S(cashOrder, "createdBy"), cashPrice = Rows("SystemPackagePrice", new BsonDocument("SystemPackageID", S(cashOrder, "_id"))).Single()["_id"].ToString();
            Assert.True(Row("UserPackagePayment", cashPayment)["IsCash"].AsBoolean);
            var cashPaid = await Post(client, "api/UserPackage/CreateCustomPackagePaymentCash", Cash(company, S(cashOrder, "_id"), cashPrice, paymentId: cashPayment));
            Success(cashPaid);
            Assert.True(Row("UserPackagePayment", cashPayment)["IsPaymentDone"].AsBoolean);
            Assert.Equal("Paid", Row("UserPackage", S(cashPaid, "_id"))["PaymentStatus"].AsString);

            // An order withdrawn: its payment record and its custom package go.
            var dropped = await Post(admin, "api/SystemPackage/CreateUserCustomPackageCashNew", Order(true));
            // Called with the company's own client. A second delete of the same record is answered
            // with an error, shown two lines below.
            Success(await Json(await client.DeleteAsync($"api/UserPackagePayment/Delete?userPackagePaymentID={S(dropped, "createdBy")}")));
            Assert.True(Row("UserPackagePayment", S(dropped, "createdBy"))["IsDeleted"].AsBoolean);
            Assert.True(Row("SystemPackage", S(dropped, "_id"))["IsDeleted"].AsBoolean);
            Error(await Json(await client.DeleteAsync($"api/UserPackagePayment/Delete?userPackagePaymentID={S(dropped, "createdBy")}")));

            // The maintenance pass clears coupon ids on the payment records.
            string couponPayment = await CouponPayment(gold, goldPrices[EUR]);
            Success(await Json(await admin.PutAsync("api/UserPackagePayment/UpdateAllUserPackagePaymentIsCash", null)));
            // The coupon field is set to an empty string rather than removed, so AsString still
            // reads it.
            Assert.Equal("", Row("UserPackagePayment", couponPayment)["StripeCouponID"].AsString);
        }

        // ---- Mobile purchase and cancel -------------------------------------------------------------

        [Fact]
        public async Task MobilePurchaseAndCancel()
        {
            var (app, appPrices) = await Package(Unique("App Plus"), false, true, false, (EUR, 4.99m));
            var (web, webPrices) = await Package(Unique("Web only"), true, true, false, (EUR, 9.99m));
            // An app sign-up, so the trial is an app package, which the app cash route ends.
            var (company, email, client) = await Company(isWeb: false);
            var trial = Packages(company).Single();

            // For cash in the app: the running app package (the sign-up trial) ends, at Stripe too; the new one is paid.
            var cash = await Post(client, "api/UserPackage/AppCreateCashPayment", Cash(company, app, appPrices[EUR], isWeb: false));
            Success(cash);
            Assert.Equal((false, "canceled"), (Row("UserPackage", trial["_id"].ToString())["IsActive"].AsBoolean, S(await Stripe($"/v1/subscriptions/{trial["StripeSubscriptionId"].AsString}"), "status")));
            // The new package is stored as an app package, with IsWeb false.
            Assert.Equal((true, "Paid", false), (Row("UserPackage", S(cash, "_id"))["IsActive"].AsBoolean, Row("UserPackage", S(cash, "_id"))["PaymentStatus"].AsString, Row("UserPackage", S(cash, "_id"))["IsWeb"].AsBoolean));

            // A web package cannot be bought in the app.
            Error(await Post(client, "api/UserPackage/AppCreate", Card(company, web, webPrices[EUR], isWeb: false)));

            // By card in the app: a Stripe subscription, the cash package ends.
            var card = await Post(client, "api/UserPackage/AppCreate", Card(company, app, appPrices[EUR], isWeb: false));
            Success(card);
            Assert.Equal(new[] { S(card, "_id") }, Packages(company, active: true).Select(p => p["_id"].ToString()));
            string subscription = Row("UserPackagePayment", Row("UserPackage", S(card, "_id"))["UserPackagePaymentID"].AsString)["SubscriptionsID"].AsString;
            Assert.Equal(Row("UserCompany", company)["StripeCustomerID"].AsString, S(await Stripe($"/v1/subscriptions/{subscription}"), "customer"));
            // One mail for the cash purchase and one for the card purchase.
            Assert.Equal(2, (await Mails(email, "Your package has been changed", 2)).Count);

            // Cancel: the app package, its features and its Stripe subscription end; the mail goes out.
            Assert.True((await Get(client, $"api/UserPackage/AppUserPackageCancel?UserCompanyId={company}")).GetBoolean());
            Assert.False(Row("UserPackage", S(card, "_id"))["IsActive"].AsBoolean);
            Assert.False(Feature(S(card, "_id"))["IsActive"].AsBoolean);
            // Cancelling also marks the company itself inactive.
            Assert.False(Row("UserCompany", company)["IsActive"].AsBoolean);
            Assert.Equal("canceled", S(await Stripe($"/v1/subscriptions/{subscription}"), "status"));
            Assert.Single(await Mails(email, "Your subscription has been cancelled"));
            // Nothing is left to cancel.
            Assert.False((await Get(client, $"api/UserPackage/AppUserPackageCancel?UserCompanyId={company}")).GetBoolean());
        }

        // ---- Cancelling a subscription --------------------------------------------------------------

        [Fact]
        public async Task CancelSubscription()
        {
            var (gold, goldPrices) = await Package(Unique("Gold"), true, true, false, (EUR, 19.99m));
            var (company, email, client) = await Company();
            await BuyForCash(company, client, gold, goldPrices[EUR]);
            // Replaces the cash package with a card package that has a Stripe subscription, so the
            // cancel below has a subscription to end.
            string card = S(await Post(client, "api/UserPackage/Create", Card(company, gold, goldPrices[EUR])), "_id");
            string subscription = Row("UserPackagePayment", Row("UserPackage", card)["UserPackagePaymentID"].AsString)["SubscriptionsID"].AsString;

            Assert.True((await Get(client, $"api/UserPackage/UserPackageCancel?UserCompanyId={company}")).GetBoolean());
            Assert.Empty(Packages(company, active: true));
            Assert.False(Feature(card)["IsActive"].AsBoolean);
            // As in the app flow, the company row itself becomes inactive.
            Assert.False(Row("UserCompany", company)["IsActive"].AsBoolean);
            var canceled = await Stripe($"/v1/subscriptions/{subscription}");
            Assert.Equal("canceled", S(canceled, "status"));
            Assert.Single(await Mails(email, "Your subscription has been cancelled"));

            // With nothing active there is nothing to cancel, and no mail.
            Assert.False((await Get(client, $"api/UserPackage/UserPackageCancel?UserCompanyId={company}")).GetBoolean());
            // Mails returns as soon as one match is found, so the pause gives a wrongly sent
            // second mail time to arrive before the count is checked.
            await Task.Delay(500);
            Assert.Single(await Mails(email, "Your subscription has been cancelled"));
        }

        // ---- The free package and renewal -----------------------------------------------------------

        [Fact]
        public async Task FreePackageAndRenewal()
        {
            // The 14-day free package, for a company left without one (its sign-up trial cancelled).
            var (company, _, client) = await Cancelled();
            // The trial was cancelled in Cancelled, which is why a free package can be made here
            // at all.
            var free = await Get(client, $"api/UserPackage/CreateFreeUserPackage?UserCompanyId={company}");
            Success(free);
            var package = Row("UserPackage", S(free, "_id"));
            // The free package is the default web package at price 0, stored as paid.
            Assert.Equal((FreeWeb, true, "Paid", 0m), (package["SystemPackageId"].AsString, package["IsActive"].AsBoolean, package["PaymentStatus"].AsString, package["Price"].ToDecimal()));
            // Checks the period to 3 decimal places of a day, so it has to be 14 days almost
            // exactly.
            Assert.Equal(14, (package["EndDate"].ToUniversalTime() - package["StartDate"].ToUniversalTime()).TotalDays, 3);
            // The free limits differ from catalogue packages, for example 104857600 bytes of
            // storage and 5 article savings.
            Assert.Equal((5, 104857600L, true), (Feature(S(free, "_id"))["ArticalSavingCount"].ToInt32(), Feature(S(free, "_id"))["DataStorageCount"].ToInt64(), Feature(S(free, "_id"))["IsActive"].AsBoolean));

            // One free package at a time; a company id is needed.
            Error(await Get(client, $"api/UserPackage/CreateFreeUserPackage?UserCompanyId={company}"));
            // An empty company id is refused.
            Error(await Get(client, "api/UserPackage/CreateFreeUserPackage?UserCompanyId="));

            // Renewal ends the running package and its features and starts a new period.
            var renewed = await Get(client, "api/UserPackage/AutoRenewalUserPackage");
            Success(renewed);
            Assert.False(Row("UserPackage", S(free, "_id"))["IsActive"].AsBoolean);
            Assert.False(Feature(S(free, "_id"))["IsActive"].AsBoolean);
            var next = Row("UserPackage", S(renewed, "_id"));
            Assert.Equal((FreeWeb, true), (next["SystemPackageId"].AsString, next["IsActive"].AsBoolean));
            // A monthly period, allowed anywhere between 27 and 30 days.
            Assert.InRange((next["EndDate"].ToUniversalTime() - next["StartDate"].ToUniversalTime()).TotalDays, 27, 30);
            Assert.True(Feature(S(renewed, "_id"))["IsActive"].AsBoolean);
            // The new period is the same web package at the same price, so a second free package is still refused.
            Assert.Equal((true, package["SystemPackagePriceId"]), (next["IsWeb"].AsBoolean, next["SystemPackagePriceId"]));
            Error(await Get(client, $"api/UserPackage/CreateFreeUserPackage?UserCompanyId={company}"));

            // Renewal needs the company header and something to renew.
            Error(await Get(await factory.Client(), "api/UserPackage/AutoRenewalUserPackage"));
            // A company with its trial cancelled and no free package has nothing to renew either.
            Error(await Get((await Cancelled()).client, "api/UserPackage/AutoRenewalUserPackage"));
        }

        // ---- Package status ------------------------------------------------------------------------

        [Fact]
        public async Task PackageStatus()
        {
            var (gold, goldPrices) = await Package(Unique("Gold"), true, true, false, (EUR, 19.99m), (GBP, 17.99m));
            var (company, _, client) = await Company();
            // The trial id is taken before the purchase, since it is the first entry of the list
            // checked below.
            string trial = Packages(company).Single()["_id"].ToString();
            string cash = await BuyForCash(company, client, gold, goldPrices[EUR]);
            // A second company with no active package. It is used both for reads across companies
            // and as the inactive case.
            var (other, _, otherClient) = await Cancelled();
            // The sub-user is made under the first company, so its checks go by that company's
            // package.
            HttpClient subClient = await factory.Client(await SubUser(company));

            // The list has the inactive trial first and the cash package second.
            Assert.Equal(new[] { trial, cash }, (await Get(client, "api/UserPackage")).EnumerateArray().Select(p => S(p, "_id")));
            Assert.Equal(cash, S(await Get(client, $"api/UserPackage/GetActiveUserPackageById?id={cash}"), "_id"));
            // Another company gets an empty answer, with a null "_id", for this package.
            Assert.Null(S(await Get(otherClient, $"api/UserPackage/GetActiveUserPackageById?id={cash}"), "_id"));
            var active = await Get(client, $"api/UserPackage/GetActivePackageByUserId?id={company}");
            // The active package comes with its catalogue name and the currency of the price it
            // was bought at.
            Assert.Equal((cash, Row("SystemPackage", gold)["PackageName"].AsString, EUR), (S(active, "_id"), S(active, "systemPackageName"), S(active, "currencyID")));

            // Active or not: a sub-account goes by its parent's package.
            Assert.True((await Get(client, "api/UserPackage/IsCheckUserPackageIsActiveOrNot")).GetBoolean());
            Assert.True((await Get(subClient, "api/UserPackage/IsCheckUserPackageIsActiveOrNot")).GetBoolean());
            Assert.False((await Get(otherClient, "api/UserPackage/IsCheckUserPackageIsActiveOrNot")).GetBoolean());

            // Bought or not: the package (and the price, when given) of the company's active package.
            string Upgrade(string package, string price) => $"api/UserPackage/IsCheckUserPackageUpgradeOrNot?systemPackageId={package}&userCompanyID={company}&systemPackagePriceID={price}";
            Assert.True((await Get(client, Upgrade(gold, goldPrices[EUR]))).GetBoolean());
            // An empty price id matches on the package alone.
            Assert.True((await Get(client, Upgrade(gold, ""))).GetBoolean());
            // Same package, but a price row the company didn't buy, so the answer is false.
            Assert.False((await Get(client, Upgrade(gold, goldPrices[GBP]))).GetBoolean());
            // The default free package isn't the company's active package after the purchase.
            Assert.False((await Get(client, Upgrade(FreeWeb, ""))).GetBoolean());

            // Update: the ids must agree; a locked package no longer counts as active.
            var stored = Row("UserPackage", cash);
            // Builds an update body from the stored dates with the end pushed 10 days later. The
            // lock flag and the body's id vary per call.
            object Edit(string id, bool locked) => new { _id = id, UserCompanyID = company, SystemPackageId = gold, StartDate = stored["StartDate"].ToUniversalTime(), EndDate = stored["EndDate"].ToUniversalTime().AddDays(10), IsActive = true, IsLocked = locked, IsMonthly = true, Price = 19.99m, PaymentStatus = "Paid" };
            // The body's _id is a random id that doesn't match the route id, so the update is
            // refused.
            Error(await Json(await client.PutAsJsonAsync($"api/UserPackage/Update?id={cash}", Edit(ObjectId.GenerateNewId().ToString(), true))));
            Success(await Json(await client.PutAsJsonAsync($"api/UserPackage/Update?id={cash}", Edit(cash, true))));
            // The stored end date moved by exactly the 10 days sent.
            Assert.Equal(stored["EndDate"].ToUniversalTime().AddDays(10), Row("UserPackage", cash)["EndDate"].ToUniversalTime());
            // A locked package no longer counts as active, and there is no other active package.
            Assert.False((await Get(client, "api/UserPackage/IsCheckUserPackageIsActiveOrNot")).GetBoolean());

            // Delete: only the company's own package, and it leaves the list.
            Error(await Json(await otherClient.DeleteAsync($"api/UserPackage/Delete?id={cash}")));
            Success(await Json(await client.DeleteAsync($"api/UserPackage/Delete?id={cash}")));
            Assert.DoesNotContain((await Get(client, "api/UserPackage")).EnumerateArray(), p => S(p, "_id") == cash);

            // The maintenance pass clears coupon ids on the payment records.
            string payment = await CouponPayment(gold, goldPrices[EUR]);
            // A second maintenance route, which also clears StripeCouponID on payment records.
            Success(await Json(await client.PutAsync("api/UserPackage/UpdateAllUserPackageSystemPackagePriceId", null)));
            Assert.Equal("", Row("UserPackagePayment", payment)["StripeCouponID"].AsString);
        }

        // ---- Invoices ------------------------------------------------------------------------------

        [Fact]
        public async Task Invoices()
        {
            string name = Unique("Gold");
            var (gold, goldPrices) = await Package(name, true, true, false, (EUR, 19.99m));
            var (company, email, client) = await Company();
            // Stores name and address details on the company, since the PDF below is expected to
            // show them.
            Success(await Json(await client.PutAsJsonAsync($"api/UserCompany/Update?id={company}", new { Email = email, Name = "Ada", LastName = "Lovelace", Street = "Main Street 1", City = "Berlin", State = "BE" })));
            string cash = await BuyForCash(company, client, gold, goldPrices[EUR]);

            // The paid package is invoiced; the free trial is not.
            var invoice = (await Get(client, "api/UserPackage/GetUserInvoices")).EnumerateArray().Single();
            // sr is the invoice's serial number in the list, 1 for the only paid package. The
            // currency is given both as its code and as its symbol.
            Assert.Equal((cash, name, 19.99m, "eur", "€", true, 1), (S(invoice, "userPackageID"), S(invoice, "packageName"), invoice.GetProperty("amount").GetDecimal(), S(invoice, "currencyName"), S(invoice, "currencyOtherName"), invoice.GetProperty("isCash").GetBoolean(), invoice.GetProperty("sr").GetInt32()));

            // The invoice as a PDF, from the Invoicepdf template.
            var response = await client.GetAsync($"api/UserPackage/ExportInvoices?userPackageID={cash}");
            Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
            byte[] pdf = await response.Content.ReadAsByteArrayAsync();
            // Reads the raw content stream of page 1 as Latin-1, so plain strings in it can be
            // searched for.
            string text = Encoding.Latin1.GetString(new iTextSharp.text.pdf.PdfReader(pdf).GetPageContent(1));
            // Every one of these strings must appear on page 1, including the payment kind and the
            // period and channel text.
            foreach (string expected in new[] { name, "19.99", "Ada", "Main Street 1", "Cash", "Monthly, Web" }) Assert.Contains(expected, text);

            // Not for another company's package.
            Assert.Equal(HttpStatusCode.NoContent, (await (await Company()).client.GetAsync($"api/UserPackage/ExportInvoices?userPackageID={cash}")).StatusCode);
            // A fresh company on its trial has no invoices, because trials aren't invoiced.
            Assert.Empty((await Get((await Company()).client, "api/UserPackage/GetUserInvoices")).EnumerateArray());
        }

        // ---- Plan limits and usage -----------------------------------------------------------------

        [Fact]
        public async Task PlanLimits()
        {
            var (company, _, client) = await Company();
            string free = Packages(company).Single()["_id"].ToString();   // the sign-up's free trial
            var features = (await Get(client, "api/UserPackageFeature")).EnumerateArray().ToList();
            // The trial's single feature row starts with 104857600 bytes of storage and none used.
            Assert.Equal((free, 104857600L, 0L), (S(features.Single(), "userPackageId"), features.Single().GetProperty("dataStorageCount").GetInt64(), features.Single().GetProperty("dataStorageCountUsed").GetInt64()));
            // Local helper for the feature routes, which all answer a bare boolean. It uses the
            // company's client unless another is given.
            async Task<bool> Check(string route, HttpClient c = null) => (await Get(c ?? client, $"api/UserPackageFeature/{route}")).GetBoolean();
            string q = $"UserCompanyId={company}";

            // Storage: a file fits into what is left; 0 bytes or more than is left do not.
            Assert.True(await Check($"CheckStorageLimit?{q}&UserFileSize=104857600"));
            Assert.False(await Check($"CheckStorageLimit?{q}&UserFileSize=104857601"));
            Assert.False(await Check($"CheckStorageLimit?{q}&UserFileSize=0"));
            Assert.True(await Check($"AddDataStorageCountUsed?{q}&UserAddFileSize=100000000"));
            // After 100000000 bytes have been added, 4857600 are left, so a 5000000-byte file no
            // longer fits.
            Assert.False(await Check($"CheckStorageLimit?{q}&UserFileSize=5000000"));
            Assert.False(await Check($"AppCheckStorageLimit?{q}&UserFileSize=5000000"));
            // Giving back 50000000 bytes leaves 50000000 used and 54857600 free, so the
            // 5000000-byte file fits again.
            Assert.True(await Check($"ReduseDataStorageCountUsed?{q}&UserReduseFileSize=50000000"));
            Assert.Equal(50000000L, Feature(free)["DataStorageCountUsed"].ToInt64());
            Assert.True(await Check($"CheckStorageLimit?{q}&UserFileSize=5000000"));

            // Counts of the free package: 5 AP dynamic, 5 dynamic, 10 static codes, 1000 scans; no
            // bulk codes, sub-accounts or chat users.
            foreach (var (route, expected) in new[] { ("CheckAPDynamicQrCodeCount", true), ("CheckDynamicQRCodeCount", true), ("CheckStaticQRCodeCount", true), ("CheckMonthlyScansCount", true),
                                                      ("CheckBulkQrCodeCount", false), ("CheckSubAccountCount", false), ("CheckNumberOfChatUserCount", false), ("AppCheckArticleProductSavingCount", true) })
                Assert.True(expected == await Check($"{route}?{q}"), route);
            Assert.True(await Check($"AddBulkQrCodeCountUsed?{q}&BulkQrCodeCount=2"));
            // Adding a count of 0 is refused, and the stored count stays at the 2 added just
            // before.
            Assert.False(await Check($"AddBulkQrCodeCountUsed?{q}&BulkQrCodeCount=0"));
            Assert.Equal(2, Feature(free)["BulkQrCodeCountUsed"].ToInt32());

            // Switches of the free package: wallet and mail support only; no ads on the web.
            foreach (var (route, expected) in new[] { ("CheckSavingToIXVATOSmartWalletEnabled", true), ("CheckEmailSupportEnabled", true), ("CheckArticleProductChatEnabled", false),
                                                      ("CheckSSLSecurityCertificateEnabled", false), ("CheckAdvanceQRCodeSearchEnabled", false), ("CheckQRCodeCategoriesManagementEnabled", false),
                                                      ("CheckExportQRCodeDataEnabled", false), ("CheckIndividualSupportEnabled", false), ("CheckIndividualPhoneSupportEnabled", false),
                                                      ("CheckWhiteLabellingEnabled", false), ("CheckYourBrandingEnabled", false), ("AppCheckAddEnabled", false) })
                Assert.True(expected == await Check($"{route}?{q}"), route);

            // A sub-account draws on its parent's storage, articles and ads, not on counts of its own.
            string sub = await SubUser(company);
            // The sub-user has no feature row of its own. The storage and article checks draw on
            // the parent's row.
            Assert.True(await Check($"CheckStorageLimit?UserCompanyId={sub}&UserFileSize=1000"));
            Assert.True(await Check($"AppCheckArticleProductSavingCount?UserCompanyId={sub}"));
            // Count checks don't draw on the parent and are refused for the sub-user.
            Assert.False(await Check($"CheckAPDynamicQrCodeCount?UserCompanyId={sub}"));

            // A feature row made for another package copies that package's limits; made inactive it grants
            // nothing (to a company whose trial was cancelled, so no other row grants anything).
            var (other, _, otherClient) = await Cancelled();
            // The user package id is random, and the limits are copied from the default app
            // package.
            var made = await Post(otherClient, "api/UserPackageFeature/Create", new { UserPackageId = ObjectId.GenerateNewId().ToString(), SystemPackageId = FreeApp, UserCompanyId = other, IsActive = false });
            Success(made);
            // IsAdsAllow comes from the default app package, and the usage counter starts at 0.
            Assert.Equal((true, 0), (Row("UserPackageFeature", S(made, "_id"))["IsAdsAllow"].AsBoolean, Row("UserPackageFeature", S(made, "_id"))["DataStorageCountUsed"].ToInt32()));
            // The row copied an ads allowance, but it is inactive, and the cancelled trial grants
            // nothing, so the check is false.
            Assert.False(await Check($"AppCheckAddEnabled?UserCompanyId={other}", otherClient));
            // "x" isn't a valid id and there is no package to copy from, so the request is
            // refused.
            Error(await Post(otherClient, "api/UserPackageFeature/Create", new { UserPackageId = "x", UserCompanyId = other }));
        }

        // ---- In-app payment records and saved methods ----------------------------------------------

        [Fact]
        public async Task InAppPaymentsAndMethods()
        {
            var (company, email, client) = await Company(isWeb: false);
            var (other, _, otherClient) = await Company(isWeb: false);
            // Saved methods are written by the app's payment flow, which no route of this API offers.
            string Method(string owner) { var d = new BsonDocument { { "_id", ObjectId.GenerateNewId() }, { "UserCompanyID", owner }, { "IsDefault", false }, { "IsDeleted", false }, { "CreatedDate", DateTime.UtcNow } }; Db("UserPaymentMethod").InsertOne(d); return d["_id"].ToString(); }
            string method = Method(company), foreign = Method(other);

            // A payment keeps copies of the company and, if it is the company's own, the method.
            var created = await Post(client, "api/UserPayment/AppCreate", new { UserCompanyID = company, UserPaymentMethodID = method, Amount = 12.5m, TransactionID = "tx-1", IsAPP = true });
            Success(created);
            string id = S(created, "_id");
            var stored = Row("UserPayment", id);
            Assert.Equal((email, method, 12.5m), (stored["UserDetail"]["Email"].AsString, stored["UserPaymentMethodDetail"]["_id"].ToString(), stored["Amount"].ToDecimal()));
            var second = await Post(client, "api/UserPayment/AppCreate", new { UserCompanyID = company, UserPaymentMethodID = foreign, Amount = 1m, TransactionID = "tx-2" });
            // A method owned by another company isn't linked, and its id is stored as null.
            Assert.True(Row("UserPayment", S(second, "_id"))["UserPaymentMethodID"].IsBsonNull);
            // A company id that doesn't exist is refused.
            Error(await Post(client, "api/UserPayment/AppCreate", new { UserCompanyID = ObjectId.GenerateNewId().ToString(), Amount = 1m }));

            // Listed in creation order, and only this company's payments.
            Assert.Equal(new[] { id, S(second, "_id") }, (await Get(client, "api/UserPayment/AppGetUserPaymentList")).EnumerateArray().Select(p => S(p, "_id")));
            Assert.Equal("tx-1", S(await Get(client, $"api/UserPayment/AppByID?id={id}"), "transactionID"));
            // Another company reading the payment gets a null "_id".
            Assert.Null(S(await Get(otherClient, $"api/UserPayment/AppByID?id={id}"), "_id"));
            // Changes the amount and the transaction id of an existing payment.
            Success(await Json(await client.PutAsJsonAsync($"api/UserPayment/AppUpdate?id={id}", new { UserCompanyID = company, Amount = 15m, TransactionID = "tx-1b", IsAPP = true })));
            Assert.Equal((15m, "tx-1b"), (Row("UserPayment", id)["Amount"].ToDecimal(), Row("UserPayment", id)["TransactionID"].AsString));
            // Another company may not delete this payment. The owner can, and the list then keeps
            // just the second payment.
            Error(await Json(await otherClient.DeleteAsync($"api/UserPayment/AppDelete?id={id}")));
            Success(await Json(await client.DeleteAsync($"api/UserPayment/AppDelete?id={id}")));
            Assert.Equal(new[] { S(second, "_id") }, (await Get(client, "api/UserPayment/AppGetUserPaymentList")).EnumerateArray().Select(p => S(p, "_id")));

            // Saved methods: listed, read by their company, made default, deleted.
            Assert.Equal(new[] { method }, (await Get(client, "api/UserPaymentMethod")).EnumerateArray().Select(m => S(m, "_id")));
            Assert.Equal(company, S(await Get(client, $"api/UserPaymentMethod/AppByID?id={method}"), "userCompanyID"));
            // A method owned by another company isn't readable by this one.
            Assert.Null(S(await Get(client, $"api/UserPaymentMethod/AppByID?id={foreign}"), "_id"));
            // This route changes data through a GET and answers a body with a responseType.
            Success(await Get(client, $"api/UserPaymentMethod/AppUpdateIsDefault?id={method}&isDefault=true"));
            Assert.True(Row("UserPaymentMethod", method)["IsDefault"].AsBoolean);
            // The default flag can't be set on another company's method.
            Error(await Get(client, $"api/UserPaymentMethod/AppUpdateIsDefault?id={foreign}&isDefault=true"));
            Success(await Json(await client.DeleteAsync($"api/UserPaymentMethod/AppDelete?id={method}")));
            Assert.DoesNotContain((await Get(client, "api/UserPaymentMethod")).EnumerateArray(), m => S(m, "_id") == method);
            // Deleting a method that is already gone, and owned by another company, is answered
            // with an error.
            Error(await Json(await otherClient.DeleteAsync($"api/UserPaymentMethod/AppDelete?id={method}")));
        }
    }
}
