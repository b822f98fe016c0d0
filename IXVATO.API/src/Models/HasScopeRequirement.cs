using Microsoft.AspNetCore.Authorization;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Policy requirement that the token carries a scope from a given issuer.
    /// </summary>
    public class HasScopeRequirement : IAuthorizationRequirement
    {
        public string Issuer { get; set; }
        public string Scope { get; set; }

        public HasScopeRequirement(string scope, string issuer)
        {
            Scope = scope;
            Issuer = issuer;
        }
    }
}
