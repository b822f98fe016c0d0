using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;

namespace IXVATO.API.Models
{
    public class HasScopeHandler : AuthorizationHandler<HasScopeRequirement>
    {
        /// <summary>
        /// Grants the requirement only when the token's scope claim comes from the expected issuer
        /// and lists the required scope.
        /// </summary>
        protected override Task HandleRequirementAsync(
            AuthorizationHandlerContext context,
            HasScopeRequirement requirement)
        {
            // If user does not have the scope claim, get out of here
            if (!context.User.HasClaim(c => c.Type == "scope" &&
                                       c.Issuer == requirement.Issuer))
                return Task.CompletedTask;

            // Split the scopes string into an array

            var scopes = context.User.FindFirst(c => c.Type == "scope" && c.Issuer == requirement.Issuer).Value.Split(' ');

            // Succeed if the scope array contains the required scope
            if (scopes.Any(s => s == requirement.Scope))
                context.Succeed(requirement);

            return Task.CompletedTask;
        }
    }
}
