using Microsoft.AspNetCore.Authorization;

namespace RennoRex.Authorization;

/// <summary>
/// Authorize-attribute / policy-builder for single-permission endpoints. It emits a policy named
/// <c>perm:{code}</c>.
/// </summary>
public class HasPermissionAttribute : AuthorizeAttribute
{
    public const string PolicyPrefix = "perm:";

    /// <summary>
    /// The policy name is the prefix plus the raw code, so code casing and spelling must match what
    /// the policy provider parses.
    /// </summary>
    public HasPermissionAttribute(string permission) => Policy = PolicyPrefix + permission;
}

/// <summary>
/// Authorize-attribute / policy-builder for endpoints any one of several permissions may open.
/// Emits the policy <c>permany:{code},{code}...</c>; <see cref="AnyPermissionAuthorizationHandler"/>
/// satisfies it when the caller carries <em>any one</em> of the listed codes.
/// </summary>
public class HasAnyPermissionAttribute : AuthorizeAttribute
{
    public const string PolicyPrefix = "permany:";

    /// <summary>
    /// Codes are joined with commas, so a code that itself contains a comma would be split apart
    /// when the name is parsed.
    /// </summary>
    public HasAnyPermissionAttribute(params string[] permissions) =>
        Policy = PolicyPrefix + string.Join(',', permissions);
}

/// <summary>
/// Authorize-attribute / policy-builder for platform-permission endpoints on the console scheme.
/// Emits the policy <c>platform-perm:{code}</c>.
/// </summary>
public class HasPlatformPermissionAttribute : AuthorizeAttribute
{
    public const string PolicyPrefix = "platform-perm:";

    public HasPlatformPermissionAttribute(string permission)
    {
        // Only the console scheme authenticates these endpoints, so tokens from other schemes are
        // not considered.
        AuthenticationSchemes = "renvovex.console";
        Policy = PolicyPrefix + permission;
    }
}

/// <summary>
/// Requirement satisfied when the caller holds any one of <see cref="Permissions"/>.
/// </summary>
public class AnyPermissionRequirement : IAuthorizationRequirement
{
    public AnyPermissionRequirement(IReadOnlyCollection<string> permissions)
    {
        Permissions = permissions;
    }

    public IReadOnlyCollection<string> Permissions { get; }
}

/// <summary>
/// Satisfies a <see cref="HasAnyPermissionAttribute"/> policy. A School Admin is an implicit holder
/// of every permission, so the role check precedes the claim check.
/// </summary>
public class AnyPermissionAuthorizationHandler : AuthorizationHandler<AnyPermissionRequirement>
{
    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        AnyPermissionRequirement requirement)
    {
        // A SchoolAdmin passes every any-permission policy, whatever codes are listed.
        if (context.User.IsInRole("SchoolAdmin"))
        {
            context.Succeed(requirement);
            return Task.CompletedTask;
        }

        // A claim must match one listed code exactly, and an empty list never succeeds for a
        // caller who is not an admin.
        if (requirement.Permissions.Any(p => context.User.HasClaim("permission", p)))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
