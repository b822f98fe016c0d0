using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace IXVATO.API.Tests
{
    /// <summary>
    /// The API as its start builds it, against the stand-ins of stubs/start, on a database of the
    /// test run's own into which the shipped seed data is imported.
    /// </summary>
    public class ApiFactory : WebApplicationFactory<Program>
    {
        public string DatabaseName { get; } = "IXVATO_Test_" + Guid.NewGuid().ToString("N");
        private string token;

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseSetting("IXVATODetailDatabaseSettings:DatabaseName", DatabaseName);
        }

        public IConfiguration Configuration => Services.GetRequiredService<IConfiguration>();

        public IMongoDatabase Database => new MongoClient(Configuration["IXVATODetailDatabaseSettings:ConnectionString"]).GetDatabase(DatabaseName);

        protected override void ConfigureClient(HttpClient client)
        {
            base.ConfigureClient(client);
            ImportSeed();
        }

        private bool seeded;
        private void ImportSeed()
        {
            if (seeded) return;
            seeded = true;
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "IXVATO.API", "seed"))) dir = Path.GetDirectoryName(dir);
            foreach (string file in Directory.GetFiles(Path.Combine(dir, "IXVATO.API", "seed"), "*.json"))
            {
                var documents = BsonSerializer.Deserialize<BsonArray>(File.ReadAllText(file)).Select(d => d.AsBsonDocument);
                Database.GetCollection<BsonDocument>(Path.GetFileNameWithoutExtension(file)).InsertMany(documents);
            }
        }

        /// <summary>A client-credentials token from the sign-in stand-in, as the web app gets one.</summary>
        public async Task<string> Token()
        {
            if (token != null) return token;
            using var http = new HttpClient { BaseAddress = new Uri(Configuration["Auth0:BaseAddress"]) };
            var response = await http.PostAsync("oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", Configuration["Auth0:client_id"] },
                { "client_secret", Configuration["Auth0:client_secret"] },
                { "audience", Configuration["Auth0:ApiIdentifier"] },
            }));
            response.EnsureSuccessStatusCode();
            token = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString();
            return token;
        }

        /// <summary>
        /// Registers a web company through the sign-up the web app calls after an Auth0 sign-in
        /// (POST api/UserCompany/AuthCreateUserCompany): its Stripe customer, admin user, free trial
        /// package with its features and welcome mail. Answers the company's _id.
        /// </summary>
        public async Task<string> RegisterCompany(string email)
        {
            HttpClient client = await Client();
            var response = await client.PostAsJsonAsync("api/UserCompany/AuthCreateUserCompany", new { Email = email, Name = email.Split('@')[0], Auth0ID = "auth0|" + email });
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString();
        }

        /// <summary>A client signed in, acting for the company in the userCompanyID header.</summary>
        public async Task<HttpClient> Client(string userCompanyID = null)
        {
            HttpClient client = CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await Token());
            if (userCompanyID != null) client.DefaultRequestHeaders.Add("userCompanyID", userCompanyID);
            return client;
        }
    }
}
