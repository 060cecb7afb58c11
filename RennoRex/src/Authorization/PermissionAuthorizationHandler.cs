/*
 * Grants a PermissionRequirement when the user is in the SchoolAdmin role or holds a "permission"
 * claim equal to the required slug; otherwise the requirement is simply left unmet, not failed, so
 * other handlers may still succeed.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;

namespace RennoRex.Authorization;

public class PermissionAuthorizationHandler : AuthorizationHandler<PermissionRequirement>
{
    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        PermissionRequirement requirement)
    {
        if (context.User.IsInRole("SchoolAdmin") ||
            context.User.HasClaim("permission", requirement.Permission))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
