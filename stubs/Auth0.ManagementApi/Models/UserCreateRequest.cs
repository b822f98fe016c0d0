// Stands in for the unavailable Auth0.ManagementApi NuGet package: the body of POST users.
using System.Text.Json.Serialization;

namespace Auth0.ManagementApi.Models
{
    public class UserCreateRequest
    {
        [JsonPropertyName("email")]
        public string Email { get; set; }

        [JsonPropertyName("password")]
        public string Password { get; set; }

        [JsonPropertyName("connection")]
        public string Connection { get; set; }

        /// <summary>Any object (e.g. a Dictionary&lt;string, string&gt;); sent as the app_metadata JSON object.</summary>
        [JsonPropertyName("app_metadata")]
        public dynamic AppMetadata { get; set; }
    }
}
