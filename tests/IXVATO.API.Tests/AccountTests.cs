/*
 * Integration tests for the api/UserCompany routes, plus a few SystemPackage and checkout routes.
 * Each test calls the API through HttpClients from the shared ApiFactory fixture. It then checks
 * the outcome in three places: the MongoDB collections read directly through factory.Database, the
 * Stripe API at the configured base, and the mails listed by the HTTP mail API on port 1080. The
 * Get, Post and Put helpers assert a success status and hand back the parsed JSON root, which
 * Success and Error then inspect. Every test builds fresh addresses with NewEmail, so its accounts
 * never collide with another test's. The mail list and Webhookslog are shared, so those checks
 * filter by content or compare counts taken before and after. Deliver builds and signs Stripe
 * events locally, so webhook handling runs without Stripe sending anything.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MongoDB.Bson;
using MongoDB.Driver;

namespace IXVATO.API.Tests
{
    /// <summary>
    /// User accounts: web and app sign-up, accounts, forgotten passwords, sub-users, branding,
    /// package overviews, abuse reports, uploads, cancelling, upkeep; and Stripe's webhook events.
    /// </summary>
    public class AccountTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// One fixture instance, given by IClassFixture, serves every test in this class; it
        /// supplies API clients (with or without a company id), tokens, configuration, the database
        /// and RegisterCompany.
        /// </summary>
        private readonly ApiFactory factory;
        public AccountTests(ApiFactory factory) => this.factory = factory;

        /// <summary>
        /// Prefix that Get, Post, Put and Deliver add to every relative route; routes of other
        /// controllers (api/SystemPackage, api/create-checkout-session) are called on a raw client
        /// instead.
        /// </summary>
        private const string Route = "api/UserCompany";
        /// <summary>
        /// Stored RoleId values the tests compare account rows against; they are used only as
        /// opaque ids.
        /// </summary>
        private const string AdminRole = "65a000000000000000000001", SubUserRole = "65a000000000000000000002", MobileRole = "65a000000000000000000003", SuperAdminRole = "65a000000000000000000004";
        /// <summary>
        /// System package ids for the free web and app plans, and the id of the free web plan's
        /// price in EUR, as expected on new UserPackage rows.
        /// </summary>
        private const string FreeWeb = "65c900000000000000000001", FreeApp = "65c900000000000000000002", FreeWebEur = "65c900000000000000000101";
        /// <summary>
        /// Currency and country ids sent in requests; Accounts checks that the Germany id is stored
        /// with a CountryDetail named "Germany".
        /// </summary>
        private const string EUR = "65c100000000000000000001", Germany = "65c100000000000000000016";

        /// <summary>
        /// A single static client for everything outside the API under test (Stripe, Auth0, mail
        /// list, blob downloads), so no API headers ride along on those calls.
        /// </summary>
        private static readonly HttpClient standIns = new HttpClient();
        private static string NewEmail(string name) => $"{name}-{Guid.NewGuid():N}@acct.test";
        /// <summary>
        /// Returns null for a JSON null, but GetProperty throws when the property is absent, so a
        /// missing field fails the test instead of passing as null; a number or object also throws
        /// in GetString.
        /// </summary>
        private static string S(JsonElement e, string name) => e.GetProperty(name).ValueKind == JsonValueKind.Null ? null : e.GetProperty(name).GetString();

        /// <summary>
        /// Untyped BsonDocument collections let the tests read fields exactly as stored, with names
        /// like RoleId and IsDeleted.
        /// </summary>
        private IMongoCollection<BsonDocument> Db(string name) => factory.Database.GetCollection<BsonDocument>(name);
        /// <summary>
        /// Matches _id as an ObjectId parsed from the string, so a malformed id throws; when no row
        /// matches, FirstOrDefault yields null and the following indexer fails.
        /// </summary>
        private BsonDocument Row(string collection, string id) => Db(collection).Find(new BsonDocument("_id", ObjectId.Parse(id))).FirstOrDefault();
        private List<BsonDocument> Rows(string collection, BsonDocument filter) => Db(collection).Find(filter).ToList();
        /// <summary>
        /// Single fails when no account or more than one account has exactly this email; the match
        /// here is case-sensitive, unlike some API lookups tested below.
        /// </summary>
        private BsonDocument Account(string email) => Rows("UserCompany", new BsonDocument("Email", email)).Single();
        /// <summary>
        /// UserCompanyID is filtered as a string, so package rows hold the company id as text
        /// rather than as an ObjectId; Feature likewise expects exactly one feature row per
        /// package.
        /// </summary>
        private List<BsonDocument> Packages(string company) => Rows("UserPackage", new BsonDocument("UserCompanyID", company));
        private BsonDocument Feature(string userPackage) => Rows("UserPackageFeature", new BsonDocument("UserPackageId", userPackage)).Single();

        private static async Task<JsonElement> Json(HttpResponseMessage response)
        {
            // Failing here reports the URI and numeric status, e.g. ".../Login: 404"; tests that
            // expect a non-success status therefore call the client directly rather than through
            // these helpers.
            Assert.True(response.IsSuccessStatusCode, $"{response.RequestMessage.RequestUri}: {(int)response.StatusCode}");
            // The JsonDocument is not disposed, so the returned root element stays readable for as
            // long as the test holds it.
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }
        /// <summary>
        /// All three helpers prepend Route and run the response through Json; the JSON extensions
        /// serialize the anonymous bodies with web defaults, so Email is sent as email.
        /// </summary>
        private static async Task<JsonElement> Get(HttpClient client, string route) => await Json(await client.GetAsync($"{Route}/{route}"));
        private static async Task<JsonElement> Post(HttpClient client, string route, object body) => await Json(await client.PostAsJsonAsync($"{Route}/{route}", body));
        private static async Task<JsonElement> Put(HttpClient client, string route, object body) => await Json(await client.PutAsJsonAsync($"{Route}/{route}", body));
        /// <summary>
        /// The API reports outcome in the body: responseType is "Success" or "Error", with an
        /// optional message.
        /// </summary>
        private static void Success(JsonElement response) => Assert.Equal("Success", S(response, "responseType"));
        /// <summary>
        /// Comparing one tuple reports both type and message in a single failure when either
        /// differs.
        /// </summary>
        private static void Error(JsonElement response, string message) => Assert.Equal(("Error", message), (S(response, "responseType"), S(response, "message")));

        /// <summary>An object as the Stripe stand-in holds it.</summary>
        private async Task<JsonNode> Stripe(string path)
        {
            // Fetches a Stripe object by path with the secret key from configuration; the result
            // is a mutable JsonNode, so StripeEvents can edit it and replay it as webhook data.
            var request = new HttpRequestMessage(HttpMethod.Get, factory.Configuration["Stripe:ApiBase"] + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", factory.Configuration["Stripe:Secretkey"]);
            // The status code is not checked; an error body is parsed the same way, and the
            // failure shows up later as a missing or wrong field.
            return JsonNode.Parse(await (await standIns.SendAsync(request)).Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The mails with this subject (and text) that reached the SMTP stand-in for this address,
        /// waiting a little for the expected number.
        /// </summary>
        private static async Task<List<JsonElement>> Mails(string to, string subject, int expected = 1, string contains = null)
        {
            // Polls up to 25 times with 200 ms between tries, so the wait is at most about 4.8 s
            // (24 delays); each try refetches the whole list and replaces found.
            List<JsonElement> found = new();
            // The loop stops as soon as enough mails match; with expected 0 the condition is false
            // at once, no request is made and an empty list returns.
            for (int i = 0; i < 25 && found.Count < expected; i++)
            {
                if (i > 0) await Task.Delay(200);
                var all = await standIns.GetFromJsonAsync<JsonElement>("http://127.0.0.1:1080/api/email");
                // A mail matches on exact subject, an optional substring of its html, and any
                // recipient address equal to the given one; a mail with null html would throw when
                // contains is set.
                found = all.EnumerateArray().Where(m => S(m, "subject") == subject && (contains == null || S(m, "html").Contains(contains)) && m.GetProperty("to").EnumerateArray().Any(t => S(t, "address") == to)).ToList();
            }
            // May hold fewer mails than expected after the last try; callers assert the count
            // themselves.
            return found;
        }

        /// <summary>Signs in at the Auth0 stand-in with an email and password, as the web app does.</summary>
        private async Task<HttpStatusCode> SignIn(string email, string password) => (await standIns.PostAsync(factory.Configuration["Auth0:BaseAddress"] + "oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "grant_type", "password" }, { "username", email }, { "password", password }, { "audience", factory.Configuration["Auth0:ApiIdentifier"] },
        }))).StatusCode;

        /// <summary>
        /// Posts a Stripe event to a webhook route, signed as Stripe signs it (HMAC-SHA256 of
        /// "timestamp.payload" with the endpoint secret) and in the API version of the Stripe.net in use.
        /// </summary>
        private async Task<HttpResponseMessage> Deliver(string type, JsonNode data, string route = "RPWebhookCustomerSubscription", string secret = null, string apiVersion = null)
        {
            // The event envelope follows Stripe's shape; api_version defaults to the one the
            // linked Stripe.net expects, so the API's version check passes unless a test overrides
            // it. data is deep-cloned because a JsonNode can have only one parent: without the
            // clone, delivering the same invoice twice would throw, and later edits by the caller
            // would alter the sent event.
            string payload = new JsonObject
            {
                ["id"] = "evt_" + Guid.NewGuid().ToString("N"), ["object"] = "event", ["api_version"] = apiVersion ?? global::Stripe.StripeConfiguration.ApiVersion,
                ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["data"] = new JsonObject { ["object"] = data.DeepClone() }, ["livemode"] = false,
                ["pending_webhooks"] = 1, ["request"] = new JsonObject { ["id"] = null, ["idempotency_key"] = null }, ["type"] = type,
            }.ToJsonString();
            // A fresh timestamp keeps the signature inside the receiver's tolerance window.
            long time = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The HMAC is taken over the exact payload string that is sent, so re-serializing the
            // JSON after this point would invalidate the signature; a different secret yields a
            // signature the API rejects with 400.
            byte[] hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret ?? factory.Configuration["Stripe:endpointSecretKey"]), Encoding.UTF8.GetBytes($"{time}.{payload}"));
            var request = new HttpRequestMessage(HttpMethod.Post, $"{Route}/{route}") { Content = new StringContent(payload, Encoding.UTF8, "application/json") };
            // The header reads "t=<seconds>,v1=<64 hex>"; Convert.ToHexString emits upper case, so
            // it is lowered to match Stripe's format.
            request.Headers.Add("Stripe-Signature", $"t={time},v1={Convert.ToHexString(hash).ToLowerInvariant()}");
            // Sent through an API client to the webhook route; the raw response is returned so
            // tests can assert 200 or 400.
            return await (await factory.Client()).SendAsync(request);
        }
        /// <summary>
        /// Reads every Webhookslog row from every test, so callers compare Error counts before and
        /// after, or use Contains, rather than exact lists.
        /// </summary>
        private List<string> Webhooks() => Db("Webhookslog").Find(FilterDefinition<BsonDocument>.Empty).ToList().Select(w => w["type"].AsString).ToList();

        // ---- Web sign-in and first registration ----------------------------------------------------

        [Fact]
        public async Task WebSignUp()
        {
            HttpClient client = await factory.Client();
            string email = NewEmail("web");
            // A first web sign-in with a currency: the answer shows the admin role, a parentID
            // equal to the account's own id, and an active package.
            var user = await Post(client, "AuthCreateUserCompany", new { Email = email, Name = "Ada", Auth0ID = "auth0|ada", currencyID = EUR });
            string id = S(user, "id");
            Assert.Equal((email, "admin", id, true), (S(user, "email"), S(user, "roleName"), S(user, "parentID"), user.GetProperty("isPackageActive").GetBoolean()));

            // An admin user with a Stripe customer of its own.
            var account = Row("UserCompany", id);
            // RoleId, IsWeb and the Auth0 id are read from the stored row, not from the response.
            Assert.Equal((AdminRole, true, "auth0|ada"), (account["RoleId"].AsString, account["IsWeb"].AsBoolean, account["Auth0ID"].AsString));
            // The row's StripeCustomerID must name a real customer carrying the same email and
            // UserType metadata "admin".
            var customer = await Stripe($"/v1/customers/{account["StripeCustomerID"].AsString}");
            Assert.Equal((email, "admin"), ((string)customer["email"], (string)customer["metadata"]["UserType"]));

            // The free web package in the chosen currency, on a Stripe trial, with its plan's limits.
            var package = Packages(id).Single();
            // The single package is the free web plan at its EUR price, active and marked Paid,
            // even though Stripe only holds a trial.
            Assert.Equal((FreeWeb, FreeWebEur, true, "Paid"), (package["SystemPackageId"].AsString, package["SystemPackagePriceId"].AsString, package["IsActive"].AsBoolean, package["PaymentStatus"].AsString));
            var trial = await Stripe($"/v1/subscriptions/{package["StripeSubscriptionId"].AsString}");
            // The trial subscription belongs to the very customer created for this account.
            Assert.Equal(("trialing", (string)customer["id"]), ((string)trial["status"], (string)trial["customer"]));
            // Plan limits are copied into the package's feature row: 10 static codes and 1000
            // monthly scans, active.
            Assert.Equal((10, 1000, true), (Feature(package["_id"].ToString())["StaticQrCodeCount"].ToInt32(), Feature(package["_id"].ToString())["MonthlyScanCount"].ToInt32(), Feature(package["_id"].ToString())["IsActive"].AsBoolean));
            // Single fails if the welcome mail is missing or was sent twice; the web variant
            // mentions the web.
            Assert.Contains("for the web", S((await Mails(email, "Welcome to IXVATO")).Single(), "html"));
            Assert.Single(Rows("CustomerSetting", new BsonDocument("UserCompanyID", id)));

            // Signing in again with the registered email answers the same account; nothing is made twice.
            var again = await Post(client, "AuthCreateUserCompany", new { Email = email, Name = "Ada", Auth0ID = "auth0|ada" });
            Assert.Equal((id, "admin", true), (S(again, "id"), S(again, "roleName"), again.GetProperty("isPackageActive").GetBoolean()));
            // Account, package and welcome mail counts stay at one after the repeat sign-in.
            Assert.Single(Rows("UserCompany", new BsonDocument("Email", email)));
            Assert.Single(Packages(id));
            Assert.Single(await Mails(email, "Welcome to IXVATO"));
        }

        // ---- Mobile sign-in and registration -------------------------------------------------------

        [Fact]
        public async Task AppSignUp()
        {
            HttpClient client = await factory.Client();
            string email = NewEmail("app");
            // The app route takes an FCMToken and answers with both _id and id, which the next
            // line requires to be equal.
            var user = await Post(client, "APPAuthCreateUserCompany", new { Email = email, Name = "Bob", Auth0ID = "auth0|bob", FCMToken = "fcm-1" });
            string id = S(user, "_id");
            Assert.Equal((id, "mobileuser", "fcm-1", false), (S(user, "id"), S(user.GetProperty("roleDetail"), "roleName"), S(user, "fcmToken"), user.GetProperty("isWeb").GetBoolean()));
            // The mobile role and the token are stored on the account row.
            Assert.Equal((MobileRole, "fcm-1"), (Row("UserCompany", id)["RoleId"].AsString, Row("UserCompany", id)["FCMToken"].AsString));
            var package = Packages(id).Single();
            // App sign-up gets the free app plan, not the web one, with IsWeb false on the
            // package.
            Assert.Equal((FreeApp, false, true), (package["SystemPackageId"].AsString, package["IsWeb"].AsBoolean, package["IsActive"].AsBoolean));
            Assert.Equal("trialing", (string)(await Stripe($"/v1/subscriptions/{package["StripeSubscriptionId"].AsString}"))["status"]);
            // The free app plan's feature row allows ads.
            Assert.True(Feature(package["_id"].ToString())["IsAdsAllow"].AsBoolean);
            Assert.Contains("for the app", S((await Mails(email, "Welcome to IXVATO")).Single(), "html"));

            // The next sign-in from another device keeps the account and its new FCM token.
            var again = await Post(client, "APPAuthCreateUserCompany", new { Email = email, Name = "Bob", Auth0ID = "auth0|bob", FCMToken = "fcm-2" });
            Assert.Equal((id, "fcm-2"), (S(again, "_id"), S(again, "fcmToken")));
            Assert.Equal("fcm-2", Account(email)["FCMToken"].AsString);
            Assert.Single(Packages(id));
        }

        // ---- Accounts -------------------------------------------------------------------------------

        [Fact]
        public async Task Accounts()
        {
            HttpClient client = await factory.Client();
            string email = NewEmail("acc");
            // Create takes a role id and a country id; the stored row gets CountryDetail and
            // RoleDetail embedded with their names.
            var created = await Post(client, "Create", new { Email = email, Name = "Cleo", Password = "pw-1", RoleId = AdminRole, Country = Germany, IsActive = true });
            string id = S(created, "_id");
            Assert.Equal(("Germany", "admin"), (Row("UserCompany", id)["CountryDetail"]["Name"].AsString, Row("UserCompany", id)["RoleDetail"]["RoleName"].AsString));
            // The same address in upper case is refused, so the duplicate check ignores case.
            Error(await Post(client, "Create", new { Email = email.ToUpperInvariant(), Name = "Copy" }), "This email address is already exists");

            // A GET on the bare route lists all accounts; Json is called directly because Get
            // would add a sub-route.
            Assert.Contains((await Json(await client.GetAsync(Route))).EnumerateArray(), u => S(u, "_id") == id);
            // The lower-case name "cleo" finds "Cleo", and exactly one row comes back, with
            // totalCount 1.
            var page = await Get(client, "SearchPagination?sortingColumnName=name&ascDesc=asc&pageNo=1&pageSize=50&userCompanyName=cleo");
            Assert.Equal(new[] { id }, page.GetProperty("userCompanyList").EnumerateArray().Select(u => S(u, "_id")));
            Assert.Equal(1, page.GetProperty("totalCount").GetInt32());

            // Update needs Email in the body; without it, the next call is answered with an error
            // and nothing is changed.
            Success(await Put(client, $"Update?id={id}", new { Email = email, Name = "Cleo Changed", City = "Berlin" }));
            Assert.Equal(("Cleo Changed", "Berlin"), (S(await Get(client, $"ById?id={id}"), "name"), Row("UserCompany", id)["City"].AsString));
            Error(await Put(client, $"Update?id={id}", new { Name = "No email" }), "Please! Insert Email.");

            // A new password, then signing in with it; the old one and a mismatched id are refused.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"{Route}/UpdatePassword?id={id}", new { _id = ObjectId.GenerateNewId().ToString(), Email = email, Password = "pw-x" })).StatusCode);
            // With matching ids, the password is replaced; Login accepts the new one and returns
            // 404 for the old.
            await Put(client, $"UpdatePassword?id={id}", new { _id = id, Email = email, Password = "pw-2" });
            var login = await Post(client, "Login", new { Email = email, Password = "pw-2" });
            Assert.Equal((id, "admin", "Cleo Changed"), (S(login, "id"), S(login, "roleName"), S(login, "name")));
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync($"{Route}/Login", new { Email = email, Password = "pw-1" })).StatusCode);

            // Delete answers true and only sets IsDeleted; the row remains but drops out of the
            // list and can no longer log in.
            Assert.True((await Json(await client.DeleteAsync($"{Route}/Delete?id={id}"))).GetBoolean());
            Assert.True(Row("UserCompany", id)["IsDeleted"].AsBoolean);
            Assert.DoesNotContain((await Json(await client.GetAsync(Route))).EnumerateArray(), u => S(u, "_id") == id);
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync($"{Route}/Login", new { Email = email, Password = "pw-2" })).StatusCode);
        }

        [Fact]
        public async Task AppAccounts()
        {
            HttpClient client = await factory.Client();
            string email = NewEmail("mob");
            // AppCreate takes no RoleId and still stores the mobile role; it also makes one
            // CustomerSetting row.
            var created = await Post(client, "AppCreate", new { Email = email, Name = "Dan", Password = "m-1", Country = Germany });
            Success(created);
            string id = S(created, "_id");
            Assert.Equal((MobileRole, "Germany"), (Row("UserCompany", id)["RoleId"].AsString, Row("UserCompany", id)["CountryDetail"]["Name"].AsString));
            Assert.Single(Rows("CustomerSetting", new BsonDocument("UserCompanyID", id)));
            Error(await Post(client, "AppCreate", new { Email = email, Name = "Copy" }), "This email address is already exists");

            Success(await Put(client, $"AppUpdate?id={id}", new { Email = email, Name = "Dan Changed", ContactNo = "0301234" }));
            // AppUpdatePassword answers Success, and the row's Password field then holds exactly
            // the string sent.
            Success(await Put(client, $"AppUpdatePassword?id={id}", new { Password = "m-2" }));
            // An unknown id is answered with an error message rather than a failing status.
            Error(await Put(client, $"AppUpdatePassword?id={ObjectId.GenerateNewId()}", new { Password = "m-3" }), "User Detail is not found.");
            Assert.Equal(("Dan Changed", "0301234", "m-2"), (Row("UserCompany", id)["Name"].AsString, Row("UserCompany", id)["ContactNo"].AsString, Row("UserCompany", id)["Password"].AsString));

            Assert.Equal(("Dan Changed", "mobileuser"), (S(await Get(client, $"AppById?id={id}"), "name"), S((await Get(client, $"AppById?id={id}")).GetProperty("roleDetail"), "roleName")));
            // The full detail is given only to the client built for this account's id.
            var full = await Get(await factory.Client(id), $"AppGetFullUserDetailByID?id={id}");
            Assert.Equal((id, "Germany"), (S(full, "id"), S(full.GetProperty("countryDetail"), "name")));
            Assert.Null(S(await Get(client, $"AppGetFullUserDetailByID?id={id}"), "_id"));   // without the userCompanyID header
            // The upper-cased address still finds the account, so this lookup ignores case.
            var byEmail = await Get(client, $"GetFullUserDetailByEmailAddress?email={email.ToUpperInvariant()}");
            Assert.Equal((id, "mobileuser"), (S(byEmail, "_id"), S(byEmail.GetProperty("roleDetail"), "roleName")));
            Assert.Equal("0301234", S(await Get(client, $"GetFullMobileUserDetailByEmailAddress?email={email}"), "contactNo"));

            // checkUserbyEmail answers true only when the IsWeb flag matches the account: this one
            // is mobile.
            Assert.Equal((true, false), ((await Get(client, $"checkUserbyEmail?email={email}&IsWeb=false")).GetBoolean(), (await Get(client, $"checkUserbyEmail?email={email}&IsWeb=true")).GetBoolean()));
            // For a freshly created account this route answers true; Upkeep shows it answering
            // false once IsLock is set.
            Assert.True((await Get(client, $"checkUserIslock?UserID={id}")).GetBoolean());
            // GetDominUrl echoes the ForntUrl:DomainName setting.
            Assert.Equal(factory.Configuration["ForntUrl:DomainName"], S(await Get(client, "GetDominUrl"), "domainName"));
        }

        // ---- Forgotten password ---------------------------------------------------------------------

        [Fact]
        public async Task ForgottenPassword()
        {
            HttpClient client = await factory.Client();
            string email = NewEmail("forgot");
            Success(await Post(client, "AppCreate", new { Email = email, Name = "Eve", Password = "old" }));

            // The code is returned in "other" as six digits and the same digits appear in the
            // mail; an unknown address is answered with an error.
            var sent = await Get(client, $"SendOTPByEmail?email={email}");
            Success(sent);
            Assert.Matches("^[0-9]{6}$", S(sent, "other"));
            Assert.Contains(S(sent, "other"), S((await Mails(email, "Your one-time code")).Single(), "html"));
            Error(await Get(client, $"SendOTPByEmail?email={NewEmail("nobody")}"), "Please Enter Valid Email Address..");

            // ResetPasswordByEmail needs only the email and new password; the row then holds
            // "new".
            Success(await Post(client, "ResetPasswordByEmail", new { Email = email, Password = "new" }));
            Assert.Equal("new", Account(email)["Password"].AsString);
            Error(await Post(client, "ResetPasswordByEmail", new { Email = NewEmail("nobody"), Password = "new" }), "Please Enter Valid Email Address..");

            // SendMail takes its html, address and subject from the query, so the html is escaped;
            // it answers true, and the mail arrives under the given subject.
            Assert.True((await Get(client, $"SendMail?Html={Uri.EscapeDataString("<p>Hello</p>")}&email={email}&SUBJECT=Direct")).GetBoolean());
            Assert.Contains("Hello", S((await Mails(email, "Direct")).Single(), "html"));
        }

        // ---- Sub-users ------------------------------------------------------------------------------

        private async Task<JsonElement> CreateSubUser(HttpClient client, string parent, string email, string password)
        {
            // The name is "Sub " plus the email's first six characters, e.g. "Sub sub2-1";
            // addresses from NewEmail are long enough for the slice.
            var request = new HttpRequestMessage(HttpMethod.Post, $"{Route}/CreateSubLogInUser") { Content = JsonContent.Create(new { Email = email, Name = "Sub " + email[..6], Password = password, ParentID = parent, IsWeb = true }) };
            // This route also reads an accesstoken header, which the shared client does not carry,
            // so the request is built by hand.
            request.Headers.Add("accesstoken", await factory.Token());
            return await Json(await client.SendAsync(request));
        }

        [Fact]
        public async Task SubUsers()
        {
            // The parent's single package has one feature row, whose SubAccountCountUsed tracks
            // the live sub-users.
            string parent = await factory.RegisterCompany(NewEmail("parent"));
            HttpClient client = await factory.Client(parent);
            string parentFeature = Feature(Packages(parent).Single()["_id"].ToString())["_id"].ToString();
            string email = NewEmail("sub");

            // A sign-in user at Auth0, a Stripe customer, and one more sub-account used by the parent.
            var created = await CreateSubUser(client, parent, email, "Secret-1");
            Success(created);
            string id = S(created, "_id");
            var sub = Row("UserCompany", id);
            Assert.Equal((SubUserRole, parent), (sub["RoleId"].AsString, sub["ParentID"].AsString));
            // The sub-user exists at Auth0 as well: a password sign-in succeeds.
            Assert.Equal(HttpStatusCode.OK, await SignIn(email, "Secret-1"));
            Assert.Equal("SubUser", (string)(await Stripe($"/v1/customers/{sub["StripeCustomerID"].AsString}"))["metadata"]["UserType"]);
            // Creating one sub-user raises the parent's used count to 1.
            Assert.Equal(1, Row("UserPackageFeature", parentFeature)["SubAccountCountUsed"].ToInt32());
            Error(await CreateSubUser(client, parent, email, "Secret-1"), "This email address is already exists");

            // Both list routes return exactly the one sub-user, with the company coming from the
            // client or from the query.
            Assert.Equal(new[] { id }, (await Get(client, "GetAllSubLogInUser")).EnumerateArray().Select(u => S(u, "_id")));
            Assert.Equal(new[] { id }, (await Get(client, $"SuperAdminGetAllSubLogInUser?userCompanyID={parent}")).EnumerateArray().Select(u => S(u, "_id")));
            Assert.Equal(email, S(await Get(client, $"GetSubLogInDetailBySubLogInId?subLogInID={id}"), "email"));
            // A client for another company id gets an empty detail, with _id null.
            Assert.Null(S(await Get(await factory.Client(ObjectId.GenerateNewId().ToString()), $"GetSubLogInDetailBySubLogInId?subLogInID={id}"), "_id"));
            // With isadmin=true the list holds the parent first, then the sub-user, as value
            // entries; Assert.Equal checks the order.
            Assert.Equal(new[] { parent, id }, (await Get(client, "GetadminaandAllsubuser?isadmin=true")).EnumerateArray().Select(u => S(u, "value")));
            Assert.Equal(new[] { id }, (await Get(client, "GetadminaandAllsubuser?isadmin=false")).EnumerateArray().Select(u => S(u, "value")));

            Success(await Put(client, $"UpdateSubLogInUserDetail?id={id}", new { Email = email, Name = "Sub Changed", ParentID = parent, IsWeb = true }));
            Assert.Equal("Sub Changed", Row("UserCompany", id)["Name"].AsString);

            // Switched off, it is counted and listed as such.
            Assert.True((await Get(client, $"UpdatesublogindisableOrActive?id={id}&isPublish=false")).GetBoolean());
            var inactive = await Get(client, "GetAllSubLogInUserSearchPagination?SortingColumnName=name&AscDesc=asc&PageNo=1&PageSize=10&activeandanactive=false");
            Assert.Equal((1, 0, id), (inactive.GetProperty("totalCount").GetInt32(), inactive.GetProperty("totalPublishedCount").GetInt32(), S(inactive.GetProperty("subloginList")[0], "_id")));
            Assert.Equal(0, (await Get(client, "GetAllSubLogInUserSearchPagination?PageNo=1&PageSize=10&activeandanactive=true")).GetProperty("totalCount").GetInt32());

            // A new password at Auth0 and in the account, with the PasswordUpdate mail.
            await Put(client, $"Updateuserpassword?id={id}", new { Password = "Secret-2", Auth0ID = sub["Auth0ID"].AsString });
            Assert.Equal((HttpStatusCode.OK, HttpStatusCode.Forbidden), (await SignIn(email, "Secret-2"), await SignIn(email, "Secret-1")));
            Assert.Equal("Secret-2", Row("UserCompany", id)["Password"].AsString);
            Assert.Single(await Mails(email, "Your password has been changed"));

            // Deleted by another company: nothing happens; by its own: gone from Auth0 and the count.
            Error(await Json(await (await factory.Client(ObjectId.GenerateNewId().ToString())).DeleteAsync($"{Route}/DeleteSubLogInUserBySubLogInId?subLogInID={id}")), "Sub LogIn User Detail is not Deleted.");
            Success(await Json(await client.DeleteAsync($"{Route}/DeleteSubLogInUserBySubLogInId?subLogInID={id}")));
            // The owner's delete sets IsDeleted, removes the Auth0 sign-in and lowers the used
            // count back to 0.
            Assert.Equal((true, HttpStatusCode.Forbidden, 0), (Row("UserCompany", id)["IsDeleted"].AsBoolean, await SignIn(email, "Secret-2"), Row("UserPackageFeature", parentFeature)["SubAccountCountUsed"].ToInt32()));

            // Several at once.
            string[] more = { NewEmail("sub2"), NewEmail("sub3") };
            var ids = new List<string>();
            foreach (string m in more) ids.Add(S(await CreateSubUser(client, parent, m, "Secret-3"), "_id"));
            // The count is 2, not 3, since the deleted sub-user was already subtracted.
            Assert.Equal(2, Row("UserPackageFeature", parentFeature)["SubAccountCountUsed"].ToInt32());
            // MultipleDeletesublogin takes the id list as a DELETE body and answers true;
            // afterwards none are listed and their sign-ins fail.
            Assert.True((await Json(await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"{Route}/MultipleDeletesublogin") { Content = JsonContent.Create(ids) }))).GetBoolean());
            Assert.Empty((await Get(client, "GetAllSubLogInUser")).EnumerateArray());
            Assert.Equal(HttpStatusCode.Forbidden, await SignIn(more[0], "Secret-3"));
        }

        // ---- Branding flags -------------------------------------------------------------------------

        [Fact]
        public async Task Branding()
        {
            string company = await factory.RegisterCompany(NewEmail("brand"));
            HttpClient client = await factory.Client(company);
            // The route sets the name and both publish flags in one call; the next call switches
            // only the branding flag off.
            Assert.True((await Get(client, $"UpdateWhiteLabelling?id={company}&WhiteLabellingName=Acme&IsPublishedBarding=true&IsPublishedTagLine=true")).GetBoolean());
            Assert.True((await Get(client, $"UpdateIsPublishedBarding?id={company}&ISPublished=false")).GetBoolean());
            var account = Row("UserCompany", company);
            Assert.Equal(("Acme", false, true), (account["WhiteLabellingName"].AsString, account["IsPublishedBarding"].AsBoolean, account["IsPublishedTagLine"].AsBoolean));
            // The tagline flag is switched separately; the row shows it false.
            Assert.True((await Get(client, $"UpdateIsPublishedTagLine?id={company}&ISPublished=false")).GetBoolean());
            Assert.False(Row("UserCompany", company)["IsPublishedTagLine"].AsBoolean);

            // Without the company header, or for an unknown account, nothing is changed.
            Assert.False((await Get(await factory.Client(), $"UpdateIsPublishedTagLine?id={company}&ISPublished=true")).GetBoolean());
            // An unknown account id is also answered false.
            Assert.False((await Get(client, $"UpdateIsPublishedBarding?id={ObjectId.GenerateNewId()}&ISPublished=true")).GetBoolean());
            Assert.False(Row("UserCompany", company)["IsPublishedTagLine"].AsBoolean);
        }

        // ---- Profile and package overviews ----------------------------------------------------------

        [Fact]
        public async Task PackageOverviews()
        {
            string email = NewEmail("overview");
            string company = await factory.RegisterCompany(email);
            HttpClient client = await factory.Client(company);
            // The package id and its feature id are what the overview routes must report.
            string package = Packages(company).Single()["_id"].ToString(), feature = Feature(package)["_id"].ToString();

            var detail = await Get(client, "GetUserCompanyDetailWithSystemPackageDetail");
            // The overview joins account, plan, package, feature and price; currencyName comes
            // back in lower case, as "eur".
            Assert.Equal((email, "Free", package, feature, "eur"), (S(detail, "email"), S(detail.GetProperty("systemPackageDetail"), "packageName"), S(detail.GetProperty("userPackageDetail"), "_id"), S(detail.GetProperty("userPackageFeatureDetail"), "_id"), S(detail.GetProperty("systemPackagePriceDetail"), "currencyName")));
            var app = await Get(client, "AppGetUserCompanyDetailWithSystemPackageDetail");
            Assert.Equal((package, "Free"), (S(app.GetProperty("userPackageDetail"), "_id"), S(app.GetProperty("systemPackageDetail"), "packageName")));
            // The package-list route returns the single feature row; the all-packages route shows
            // it as active, with no previous packages.
            Assert.Equal(new[] { feature }, (await Get(client, $"GetUserDetailWithSystemPackageDetailList?UserID={company}")).GetProperty("userSystemPackageFeatureList").EnumerateArray().Select(f => S(f, "_id")));
            var all = await Get(client, $"GetUserDetailWithAllPackageDetailList?UserID={company}");
            Assert.Equal((feature, 0), (S(all.GetProperty("userActivePackageList")[0], "_id"), all.GetProperty("userPreviousPackageList").GetArrayLength()));
            var byId = await Get(client, $"GetUserPackageFeatureDetailByID?packageFeatureId={feature}");
            Assert.Equal(("Free", 10), (S(byId, "packageName"), byId.GetProperty("staticQrCodeCount").GetInt32()));
            // Without a company id this overview is answered 404, so the raw client is used.
            Assert.Equal(HttpStatusCode.NotFound, (await (await factory.Client()).GetAsync($"{Route}/GetUserCompanyDetailWithSystemPackageDetail")).StatusCode);

            Assert.Contains((await Get(client, "GetAllUserCompanyWithSystemPackageDetail")).EnumerateArray(), u => S(u, "_id") == company && S(u, "packageName") == "Free");
            // Filtering by email, web flag and plan finds only this company; the same email with
            // IsWeb=false finds none.
            var filtered = await Get(client, $"GetAllUserCompanyWithSystemPackageDetailNew?Email={email}&IsWeb=true&SystemPackageId={FreeWeb}");
            Assert.Equal(new[] { company }, filtered.EnumerateArray().Select(u => S(u, "_id")));
            Assert.Empty((await Get(client, $"GetAllUserCompanyWithSystemPackageDetailNew?Email={email}&IsWeb=false")).EnumerateArray());

            // Only a super admin may switch an account off.
            string super = S(await Post(client, "Create", new { Email = NewEmail("super"), Name = "Root", RoleId = SuperAdminRole, IsActive = true }), "_id");
            // The company client, acting as a non-super-admin, is refused, and the super admin
            // stays active.
            Error(await Get(client, $"UpdateUserActiveAndDeActiveByUserID?id={super}&isActive=false"), "User Role is not Super admin.");
            Assert.True(Row("UserCompany", super)["IsActive"].AsBoolean);
            // The super admin's own client may switch the company off.
            Success(await Get(await factory.Client(super), $"UpdateUserActiveAndDeActiveByUserID?id={company}&isActive=false"));
            Assert.False(Row("UserCompany", company)["IsActive"].AsBoolean);
        }

        // ---- Report abuse ---------------------------------------------------------------------------

        [Fact]
        public async Task AbuseReport()
        {
            HttpClient client = await factory.Client();
            // Every report goes to the same address with the same subject, so a unique link is the
            // only way Mails can pick out this report.
            string link = $"http://127.0.0.1:5000/p/{Guid.NewGuid():N}";
            var sent = await client.PostAsJsonAsync($"{Route}/SendMailOfAbusereport", new { AbusereportTypes = "Fake product", productlink = link, Country = "Germany", City = "Berlin" });
            Assert.True((await Json(sent)).GetBoolean());
            // The recipient is taken from ReportMailReceive:ReportEmail; the body shows "Country /
            // City" and the report type.
            string html = S((await Mails(factory.Configuration["ReportMailReceive:ReportEmail"], "Abuse report", contains: link)).Single(), "html");
            Assert.Contains("Germany / Berlin", html);
            Assert.Contains("Fake product", html);

            // With the city only, the country is shown as not given.
            string link2 = $"http://127.0.0.1:5000/p/{Guid.NewGuid():N}";
            // With no country given, the body reads "N/A / Paris".
            await client.PostAsJsonAsync($"{Route}/SendMailOfAbusereport", new { AbusereportTypes = "Spam", productlink = link2, City = "Paris" });
            Assert.Contains("N/A / Paris", S((await Mails(factory.Configuration["ReportMailReceive:ReportEmail"], "Abuse report", contains: link2)).Single(), "html"));
        }

        // ---- Upload an image ------------------------------------------------------------------------

        [Fact]
        public async Task UploadImage()
        {
            HttpClient client = await factory.Client();
            // The bytes are random ASCII labelled image/png; the test compares the stored bytes
            // with them, so they need not be a real image.
            byte[] image = Encoding.ASCII.GetBytes("PNG-" + Guid.NewGuid());
            var form = new MultipartFormDataContent { { new ByteArrayContent(image) { Headers = { ContentType = new MediaTypeHeaderValue("image/png") } }, "file", "logo.png" } };
            // This route answers with PascalCase Success and ImageUrl, and is parsed directly.
            var answer = JsonDocument.Parse(await (await client.PostAsync($"{Route}/upload", form)).Content.ReadAsStringAsync()).RootElement;
            Assert.True(answer.GetProperty("Success").GetBoolean());
            string url = S(answer, "ImageUrl");
            Assert.StartsWith("http://127.0.0.1:10000/devstoreaccount1/" + factory.Configuration["BlobStorage:StorageContainerName"] + "/", url);
            // The stored name ends in "_" plus the uploaded file name, so some prefix keeps names
            // distinct.
            Assert.EndsWith("_logo.png", url);
            // Downloading the URL returns the uploaded bytes unchanged.
            Assert.Equal(image, await standIns.GetByteArrayAsync(url));

            // A form without a file stores nothing and answers empty.
            var empty = await client.PostAsync($"{Route}/upload", new MultipartFormDataContent { { new StringContent("x"), "note" } });
            // A form with no file field is answered 200 with an empty body.
            Assert.Equal((HttpStatusCode.OK, ""), (empty.StatusCode, await empty.Content.ReadAsStringAsync()));
        }

        // ---- Cancel the account --------------------------------------------------------------------

        [Fact]
        public async Task CancelAccount()
        {
            string company = await factory.RegisterCompany(NewEmail("cancel"));
            HttpClient client = await factory.Client(company);
            // The registered company's trial subscription is the one cancelling must end at
            // Stripe.
            string subscription = Packages(company).Single()["StripeSubscriptionId"].AsString;

            // Cancelling answers true, sets the Stripe subscription to canceled, marks the row as
            // cancelled and blanks FCMToken, but leaves IsDeleted false.
            Assert.True((await Get(client, $"UserCancelAccount?id={company}")).GetBoolean());
            Assert.Equal("canceled", (string)(await Stripe($"/v1/subscriptions/{subscription}"))["status"]);
            var account = Row("UserCompany", company);
            Assert.Equal((true, "", false), (account["IsCancelAccount"].AsBoolean, account["FCMToken"].AsString, account["IsDeleted"].AsBoolean));
            // An unknown id is answered false.
            Assert.False((await Get(client, $"UserCancelAccount?id={ObjectId.GenerateNewId()}")).GetBoolean());
        }

        // ---- Upkeep --------------------------------------------------------------------------------

        [Fact]
        public async Task Upkeep()
        {
            HttpClient client = await factory.Client();
            string company = await factory.RegisterCompany(NewEmail("upkeep"));
            // Cancelling works through a client without a company id.
            Assert.True((await Get(client, $"UserCancelAccount?id={company}")).GetBoolean());
            // UpdateAllUserIsWeb, sent with an empty body, clears the account's IsCancelAccount
            // flag again.
            Success(await Put(client, "UpdateAllUserIsWeb", new { }));
            Assert.False(Row("UserCompany", company)["IsCancelAccount"].AsBoolean);

            // IsLock is set directly in the database, bypassing the API, to give UpdateAllUser
            // something to reset.
            Db("UserCompany").UpdateOne(new BsonDocument("_id", ObjectId.Parse(company)), new BsonDocument("$set", new BsonDocument("IsLock", true)));
            // With IsLock set, the route answers false; after UpdateAllUser it answers true again.
            Assert.False((await Get(client, $"checkUserIslock?UserID={company}")).GetBoolean());
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{Route}/UpdateAllUser")).StatusCode);
            Assert.True((await Get(client, $"checkUserIslock?UserID={company}")).GetBoolean());

            int before = (await Mails("test.user@mail.example", "Test123", 0)).Count;
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{Route}/TestTempMil")).StatusCode);
            Assert.True((await Mails("test.user@mail.example", "Test123", before + 1)).Count > before);

            // Any Stripe event signed with the endpoint secret is taken; a wrong signature is refused.
            var customer = new JsonObject { ["id"] = "cus_" + Guid.NewGuid().ToString("N"), ["object"] = "customer" };
            Assert.Equal(HttpStatusCode.OK, (await Deliver("customer.created", customer, "WebhookAll")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Deliver("customer.created", customer, "WebhookAll", secret: "whsec_other")).StatusCode);
        }

        // ---- Stripe's events --------------------------------

        [Fact]
        public async Task StripeEvents()
        {
            string email = NewEmail("billing");
            string company = await factory.RegisterCompany(email);
            HttpClient client = await factory.Client(company);
            // The trial from registration, which the first paid invoice must cancel.
            string trial = Packages(company).Single()["StripeSubscriptionId"].AsString;

            // A package from the catalogue, and the subscription the program opens at Stripe for it.
            var created = await (await factory.Client()).PostAsJsonAsync("api/SystemPackage/CreateNewPackage", new
            {
                CategoryId = "plans", PackageName = "Gold " + Guid.NewGuid().ToString("N")[..6], IsWeb = true, IsMonthly = true, IsCustom = false,
                StaticQrCodeCount = 200, DynamicQrCodeCount = 100, MonthlyScanCount = 10000, SubAccountCount = 3, DataStorageCount = 1073741824L,
                CreatedBy = "admin", PackagePriceList = new[] { new { CurrencyID = EUR, Price = 19.99m } },
            });
            string gold = S(await Json(created), "_id");
            // The price id is the value of the plan's first currency entry.
            string price = S((await Json(await client.GetAsync($"api/SystemPackage/GetPackageDetailWithCurrencyList?systemPackageId={gold}"))).GetProperty("currencyList")[0], "value");
            // The checkout route answers lower-case "success", so the Success helper, which
            // expects "Success", is not used here.
            Assert.Equal("success", S(await Json(await client.GetAsync($"api/create-checkout-session/StripeSubscriptioncreate?UserID={company}&PackageID={gold}&PackagePriceID={price}&Isautorenewal=true")), "responseType"));
            // The stand-in lists no subscriptions; the program logs the one it opened.
            string customer = Row("UserCompany", company)["StripeCustomerID"].AsString;
            // The subscription id is not returned; the API writes the opened subscription as JSON
            // into an ErrorLog row with section "success". Single picks the row that mentions this
            // customer and fails on zero or several.
            var opened = JsonNode.Parse(Rows("ErrorLog", new BsonDocument("ErrorSection", "success")).Select(l => l["FullDescription"].AsString).Single(d => d.Contains(customer)));
            string subscription = (string)opened["id"];
            // The subscription's latest invoice becomes the payload for the payment events.
            var invoice = await Stripe($"/v1/invoices/{(string)opened["latest_invoice"]}");

            // First payment: the package, its payment and its limits; the trial is cancelled at Stripe.
            invoice["status"] = "paid";
            invoice["amount_paid"] = invoice["amount_due"].GetValue<long>();
            // Sent to the default route RPWebhookCustomerSubscription.
            Assert.Equal(HttpStatusCode.OK, (await Deliver("invoice.payment_succeeded", invoice)).StatusCode);
            var bought = Packages(company).Single(p => p["SystemPackageId"].AsString == gold);
            // The new package is active and Paid, tied to the opened subscription, at the plan
            // price of 19.99.
            Assert.Equal((true, "Paid", subscription, 19.99m), (bought["IsActive"].AsBoolean, bought["PaymentStatus"].AsString, bought["StripeSubscriptionId"].AsString, bought["Price"].ToDecimal()));
            var payment = Row("UserPackagePayment", bought["UserPackagePaymentID"].AsString);
            // The payment row records both the subscription and the invoice id.
            Assert.Equal((subscription, (string)invoice["id"]), (payment["SubscriptionsID"].AsString, payment["SubscriptionsLatestInvoiceId"].AsString));
            // The feature row carries the plan's limits: 200 static codes and 3 sub-accounts.
            Assert.Equal((200, 3, true), (Feature(bought["_id"].ToString())["StaticQrCodeCount"].ToInt32(), Feature(bought["_id"].ToString())["SubAccountCount"].ToInt32(), Feature(bought["_id"].ToString())["IsActive"].AsBoolean));
            Assert.Equal("canceled", (string)(await Stripe($"/v1/subscriptions/{trial}"))["status"]);
            Assert.Single(await Mails(email, "Your package has been changed"));
            // The same event delivered twice makes nothing twice.
            Assert.Equal(HttpStatusCode.OK, (await Deliver("invoice.payment_succeeded", invoice)).StatusCode);
            // After a repeated delivery there is still exactly one package for the plan.
            Assert.Single(Packages(company), p => p["SystemPackageId"].AsString == gold);

            // Renewal: Stripe drafts the next invoice (the company is held locked), then its payment
            // ends the old period and opens the new one with fresh limits.
            var renewal = invoice.DeepClone();
            renewal["id"] = "in_" + Guid.NewGuid().ToString("N");
            renewal["status"] = "draft";
            renewal["billing_reason"] = "subscription_cycle";
            Assert.Equal(HttpStatusCode.OK, (await Deliver("invoice.created", renewal)).StatusCode);
            // The draft invoice adds one package row with PaymentStatus "draft" and sends a second
            // change mail, hence expected: 2.
            var draft = Packages(company).Single(p => p["PaymentStatus"].AsString == "draft");
            Assert.Equal(2, (await Mails(email, "Your package has been changed", expected: 2)).Count);
            // While the renewal is only drafted, the route answers false.
            Assert.False((await Get(client, $"checkUserIslock?UserID={company}")).GetBoolean());
            renewal["status"] = "paid";
            // Paying the renewal makes the draft package Paid and active, switches off the first
            // package and its feature, and the route answers true again.
            Assert.Equal(HttpStatusCode.OK, (await Deliver("invoice.payment_succeeded", renewal)).StatusCode);
            Assert.Equal(("Paid", true, false), (Row("UserPackage", draft["_id"].ToString())["PaymentStatus"].AsString, Row("UserPackage", draft["_id"].ToString())["IsActive"].AsBoolean, Row("UserPackage", bought["_id"].ToString())["IsActive"].AsBoolean));
            Assert.Equal((true, false), (Feature(draft["_id"].ToString())["IsActive"].AsBoolean, Feature(bought["_id"].ToString())["IsActive"].AsBoolean));
            Assert.True((await Get(client, $"checkUserIslock?UserID={company}")).GetBoolean());

            // End: Stripe deletes the subscription after the renewal; the package, its limits and
            // the company are switched off.
            var ended = await Stripe($"/v1/subscriptions/{subscription}");
            ended["status"] = "canceled";
            ended["latest_invoice"] = (string)renewal["id"];
            ended["cancellation_details"] = new JsonObject { ["reason"] = "payment_failed", ["comment"] = null, ["feedback"] = null };
            Assert.Equal(HttpStatusCode.OK, (await Deliver("customer.subscription.deleted", ended)).StatusCode);
            // Deletion switches off the renewal package, its feature row and the company itself.
            Assert.Equal((false, false, false), (Row("UserPackage", draft["_id"].ToString())["IsActive"].AsBoolean, Feature(draft["_id"].ToString())["IsActive"].AsBoolean, Row("UserCompany", company)["IsActive"].AsBoolean));

            var failed = new JsonObject { ["id"] = "ch_" + Guid.NewGuid().ToString("N"), ["object"] = "charge", ["customer"] = customer, ["status"] = "failed", ["failure_message"] = "Your card was declined." };
            // A failed charge for the customer is accepted with 200.
            Assert.Equal(HttpStatusCode.OK, (await Deliver("charge.failed", failed)).StatusCode);

            // Each event is logged; a wrong signature or another API version is refused and logged as an error.
            int errors = Webhooks().Count(t => t == "Error");
            // A wrong secret and an older API version are each refused with 400 and each add one
            // Error row.
            Assert.Equal(HttpStatusCode.BadRequest, (await Deliver("invoice.created", renewal, secret: "whsec_other")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Deliver("invoice.created", renewal, apiVersion: "2020-08-27")).StatusCode);
            Assert.Equal(errors + 2, Webhooks().Count(t => t == "Error"));
            // customer.created is accepted with 200 on this route as well.
            Assert.Equal(HttpStatusCode.OK, (await Deliver("customer.created", new JsonObject { ["id"] = customer, ["object"] = "customer" })).StatusCode);
            // The handler logs types it does not process with the suffix shown, two spaces
            // included, so the exact string is required.
            foreach (string type in new[] { "invoice.payment_succeeded", "invoice.created", "customer.subscription.deleted", "charge.failed", "customer.created  Unhandled event type" })
                Assert.Contains(type, Webhooks());
        }
    }
}
