/*
 * Drives the content and admin controllers over HTTP through one shared ApiFactory, so all tests
 * here share its cached token and its database. Most tests hand a route, a body and a field to
 * CrudJob, which creates a record, finds it in the list (and, for per-company routes, not in
 * another company's list), changes the field and reads it back, then deletes it and checks the
 * list again. CmsPages and Roles run CrudJob first and then add a lookup by system name and
 * name-clash checks. The last two tests compare a call without a token against one with the
 * factory's token.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace IXVATO.API.Tests
{
    /// <summary>FAQs, CMS pages, languages, locale strings, configuration, logs, roles.</summary>
    public class ContentAndAdminTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory factory;
        public ContentAndAdminTests(ApiFactory factory) => this.factory = factory;

        /// <summary>
        /// Create, list, read, update and delete through one controller; a deleted record leaves the
        /// list (the audit trail lists it as deleted), and a company sees only its own records.
        /// </summary>
        private async Task<string> CrudJob(string route, Dictionary<string, object> body, string field, bool perCompany = true, bool listsDeleted = false)
        {
            // A fresh company id per run keeps this record apart from every other test's records;
            // null means Client sends no userCompanyID header.
            string company = perCompany ? "company-" + Guid.NewGuid().ToString("N") : null;
            HttpClient client = await factory.Client(company);

            // The body's UserCompanyID matches the header, so the record is stored under the
            // company the header names.
            if (perCompany) body["UserCompanyID"] = company;
            // The create status is not asserted here; the id pattern check below is what catches a
            // create that did not answer with an id.
            string created = await (await client.PostAsJsonAsync($"{route}/Create", body)).Content.ReadAsStringAsync();
            // Some controllers answer with the record or a response model, others with the bare id.
            string id = created.StartsWith("{") ? JsonDocument.Parse(created).RootElement.GetProperty("_id").GetString() : created;
            // Twenty-four lowercase hex characters is the text form of a MongoDB ObjectId.
            Assert.Matches("^[0-9a-f]{24}$", id);
            // The update body carries the record's _id as well as the id in the query string.
            body["_id"] = id;

            var list = await client.GetFromJsonAsync<JsonElement>(route);
            Assert.Contains(list.EnumerateArray(), e => e.GetProperty("_id").GetString() == id);
            if (perCompany)
            {
                // The same route read as a fixed other company must not show the record.
                var other = await (await factory.Client("another-company")).GetFromJsonAsync<JsonElement>(route);
                Assert.DoesNotContain(other.EnumerateArray(), e => e.GetProperty("_id").GetString() == id);
            }

            // A record with only audit fields (field null) is updated as it is.
            if (field != null) body[field] = "changed";
            // For Faqs, Answer becomes "changed" here and is read back below as "answer", since
            // the responses use camel-cased names.
            Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"{route}/Update?id={id}", body)).StatusCode);
            var read = await client.GetFromJsonAsync<JsonElement>($"{route}/ById?id={id}");
            // With field null only the id can be compared, which shows the record is still
            // readable after the update.
            Assert.Equal(field == null ? id : "changed", read.GetProperty(field == null ? "_id" : Camel(field)).GetString());
            // The body has no CreatedDate: the stored one is kept.
            Assert.NotEqual(1, read.GetProperty("createdDate").GetDateTime().Year);

            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"{route}/Delete?id={id}")).StatusCode);
            list = await client.GetFromJsonAsync<JsonElement>(route);
            // Only AuditTrials passes listsDeleted, so only there does the record stay listed,
            // marked isDeleted.
            if (listsDeleted)
                Assert.True(list.EnumerateArray().Single(e => e.GetProperty("_id").GetString() == id).GetProperty("isDeleted").GetBoolean());
            else
                Assert.DoesNotContain(list.EnumerateArray(), e => e.GetProperty("_id").GetString() == id);
            return id;
        }

        /// <summary>
        /// Lowercases just the first character, e.g. "ResourceValue" gives "resourceValue"; CrudJob
        /// calls it only when field is not null.
        /// </summary>
        private static string Camel(string name) => char.ToLowerInvariant(name[0]) + name.Substring(1);

        /// <summary>
        /// The dictionary is mutable because CrudJob adds UserCompanyID and _id and overwrites the
        /// changed field; a repeated name makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, object> Body(params (string, object)[] fields) => fields.ToDictionary(f => f.Item1, f => f.Item2);

        [Fact]
        public Task Faqs() => CrudJob("api/Faq", Body(("Question", "How do I scan?"), ("Answer", "With the app.")), "Answer", perCompany: false);

        [Fact]
        public async Task CmsPages()
        {
            await CrudJob("api/CmsPage", Body(("SystemName", "about"), ("Title", "About"), ("Heading", "About us")), "Title", perCompany: false);

            HttpClient client = await factory.Client();
            // This page is created without UserCompanyID and its create status is unchecked; the
            // lookup below is what proves it was stored.
            await client.PostAsJsonAsync("api/CmsPage/Create", Body(("SystemName", "terms"), ("Title", "Terms")));
            var page = await client.GetFromJsonAsync<JsonElement>("api/CmsPage/BySystemName?systemName=terms");
            Assert.Equal("Terms", page.GetProperty("title").GetString());
        }

        [Fact]
        public Task Languages() => CrudJob("api/Language", Body(("Name", "English")), "Name");

        [Fact]
        public Task LocaleStrings() => CrudJob("api/LocaleStringResource", Body(("ResourceName", "welcome"), ("ResourceValue", "Welcome")), "ResourceValue");

        [Fact]
        public Task Configurations() => CrudJob("api/Configuration", Body(("Name", "theme"), ("Value", "dark")), "Value");

        /// <summary>
        /// With field null only the audit fields are sent, and the record must survive deletion in
        /// the list.
        /// </summary>
        [Fact]
        public Task AuditTrials() => CrudJob("api/AuditTrial", Body(("CreatedBy", "tester")), null, listsDeleted: true);

        [Fact]
        public Task ErrorLogs() => CrudJob("api/ErrorLog", Body(("ErrorSection", "Import"), ("ShortDescription", "bad row")), "ShortDescription");

        [Fact]
        public Task LoginHistories() => CrudJob("api/LoginHistory", Body(("CreatedBy", "tester")), null, perCompany: false);

        [Fact]
        public async Task Roles()
        {
            // CrudJob renames this role to "changed" and deletes it, so the generated name is held
            // by no role afterwards.
            string name = "role-" + Guid.NewGuid().ToString("N");
            await CrudJob("api/Role", Body(("RoleName", name)), "RoleName", perCompany: false);

            // The shipped roles are there, a taken name is reported, and a role keeps its own name.
            HttpClient client = await factory.Client();
            var roles = await client.GetFromJsonAsync<JsonElement>("api/Role");
            Assert.Contains(roles.EnumerateArray(), r => r.GetProperty("roleName").GetString() == "admin");
            // "ADMIN" is expected to clash with the shipped "admin", so the check is expected to
            // ignore case.
            Assert.Equal("true", await client.GetStringAsync("api/Role/CheckRole?id=&roleName=ADMIN"));
            Assert.Equal("false", await client.GetStringAsync($"api/Role/CheckRole?id=&roleName={name}"));
            string adminId = roles.EnumerateArray().First(r => r.GetProperty("roleName").GetString() == "admin").GetProperty("_id").GetString();
            // Passing the admin role's own id keeps its own name from counting as taken.
            Assert.Equal("false", await client.GetStringAsync($"api/Role/CheckRole?id={adminId}&roleName=admin"));
        }

        [Fact]
        public async Task WeatherForecastIsOpen()
        {
            // A client without a token still gets the five forecast entries.
            var forecast = await factory.CreateClient().GetFromJsonAsync<JsonElement>("WeatherForecast");
            Assert.Equal(5, forecast.GetArrayLength());
        }

        [Fact]
        public async Task AuthorizeNeedsAToken()
        {
            // Without an Authorization header the route answers 401; with the factory's bearer
            // token it answers 200.
            Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().GetAsync("api/Faq")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await (await factory.Client()).GetAsync("api/Faq")).StatusCode);
        }
    }
}
