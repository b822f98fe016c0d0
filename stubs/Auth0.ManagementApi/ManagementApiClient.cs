// Stands in for the unavailable Auth0.ManagementApi NuGet package: the client for the Auth0
// Management API v2, reduced to what the IXVATO API calls (Users create / update / delete).
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Auth0.ManagementApi.Clients;

namespace Auth0.ManagementApi
{
    /// <summary>Talks to the Management API v2 at <c>baseUri</c> (e.g. http://127.0.0.1:8081/api/v2/)
    /// with the given bearer token.</summary>
    public class ManagementApiClient : IDisposable
    {
        private readonly HttpClient _http;

        public ManagementApiClient(string token, Uri baseUri)
        {
            if (baseUri == null) throw new ArgumentNullException(nameof(baseUri));
            // Relative paths ("users/...") must resolve under the base path, so it needs a trailing slash.
            var text = baseUri.AbsoluteUri;
            _http = new HttpClient { BaseAddress = new Uri(text.EndsWith("/") ? text : text + "/") };
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            _http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            Users = new UsersClient(_http);
        }

        public UsersClient Users { get; }

        public void Dispose()
        {
            _http.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
