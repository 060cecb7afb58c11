/*
 * Holds the permission slug that PermissionAuthorizationHandler checks.
 * PlatformPermissionAuthorizationHandler grants platform requirements to the PlatformAdmin role,
 * or to users with a matching "platform_permission" claim, which is a claim type separate from
 * school "permission" claims.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;

namespace RennoRex.Authorization;

public class PermissionRequirement : IAuthorizationRequirement
{
    public PermissionRequirement(string permission) => Permission = permission;

    public string Permission { get; }
}

public class PlatformPermissionAuthorizationHandler : AuthorizationHandler<PlatformPermissionRequirement>
{
    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        PlatformPermissionRequirement requirement)
    {
        // PlatformAdmin passes any platform permission without a claim check.
        if (context.User.IsInRole("PlatformAdmin"))
        {
            context.Succeed(requirement);
            return Task.CompletedTask;
        }

        if (context.User.HasClaim("platform_permission", requirement.Permission))
            context.Succeed(requirement);

        return Task.CompletedTask;
    }
}
