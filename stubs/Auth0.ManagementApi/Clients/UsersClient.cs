// Stands in for the unavailable Auth0.ManagementApi NuGet package: the users part of the
// Management API v2 (POST users, PATCH users/{id}, DELETE users/{id}), sent over HTTP as JSON.
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Auth0.ManagementApi.Models;

namespace Auth0.ManagementApi.Clients
{
    public class UsersClient
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        private readonly HttpClient _http;

        internal UsersClient(HttpClient http) => _http = http;

        /// <summary>POST users; answers the created user. Throws HttpRequestException on a non-success status.</summary>
        public Task<User> CreateAsync(UserCreateRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            return SendAsync<User>(HttpMethod.Post, "users", request);
        }

        /// <summary>PATCH users/{id} with the fields that are set; answers the updated user.</summary>
        public Task<User> UpdateAsync(string id, UserUpdateRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            return SendAsync<User>(new HttpMethod("PATCH"), UserPath(id), request);
        }

        /// <summary>DELETE users/{id}.</summary>
        public Task DeleteAsync(string id) => SendAsync<object>(HttpMethod.Delete, UserPath(id), null);

        private static string UserPath(string id)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("A user id is required.", nameof(id));
            return "users/" + Uri.EscapeDataString(id);
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body) where T : class
        {
            using var message = new HttpRequestMessage(method, path);
            if (body != null)
            {
                var text = JsonSerializer.Serialize(body, body.GetType(), Json);
                message.Content = new StringContent(text, Encoding.UTF8, "application/json");
            }
            using var response = await _http.SendAsync(message).ConfigureAwait(false);
            var answer = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(
                    $"Auth0 Management API {method} {path} failed with {(int)response.StatusCode} {response.StatusCode}: {answer}",
                    null, response.StatusCode);
            }
            if (typeof(T) == typeof(object) || string.IsNullOrWhiteSpace(answer)) return null;
            return JsonSerializer.Deserialize<T>(answer, Json);
        }
    }
}
