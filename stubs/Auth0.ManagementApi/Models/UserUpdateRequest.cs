// Stands in for the unavailable Auth0.ManagementApi NuGet package: the body of PATCH users/{id};
// fields left null are not sent.
using System.Text.Json.Serialization;

namespace Auth0.ManagementApi.Models
{
    public class UserUpdateRequest
    {
        [JsonPropertyName("password")]
        public string Password { get; set; }

        [JsonPropertyName("email")]
        public string Email { get; set; }
    }
}
