// Stands in for the unavailable Auth0.ManagementApi NuGet package: a user as the Management API answers it.
using System.Text.Json.Serialization;

namespace Auth0.ManagementApi.Models
{
    public class User
    {
        [JsonPropertyName("user_id")]
        public string UserId { get; set; }

        [JsonPropertyName("email")]
        public string Email { get; set; }
    }
}
