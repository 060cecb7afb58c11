/*
 * Builds authorization policies at request time from four name prefixes, "perm:", "permany:",
 * "feature:" and "platform-perm:", each yielding a policy that requires an authenticated user plus
 * one requirement built from the text after the prefix. Any other name, along with the default and
 * fallback policies, is handed to the framework's default provider, which resolves policies
 * registered in AuthorizationOptions. Prefixes are matched case-sensitively with ordinal
 * comparison, and a new policy object is built on every call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace RennoRex.Authorization;

/// <summary>
/// Resolves policies of the form <c>perm:&lt;slug&gt;</c> on the fly, so the API does not
/// need a policy per permission. School admins satisfy any permission
/// via <see cref="PermissionAuthorizationHandler"/>.
/// </summary>
public class PermissionPolicyProvider : IAuthorizationPolicyProvider
{
    private const string Prefix = "perm:";
    private const string FeaturePrefix = "feature:";
    private const string PlatformPermissionPrefix = "platform-perm:";
    private readonly DefaultAuthorizationPolicyProvider _fallback;

    public PermissionPolicyProvider(IOptions<AuthorizationOptions> options)
    {
        _fallback = new DefaultAuthorizationPolicyProvider(options);
    }

    public Task<AuthorizationPolicy> GetDefaultPolicyAsync() => _fallback.GetDefaultPolicyAsync();

    public Task<AuthorizationPolicy?> GetFallbackPolicyAsync() => _fallback.GetFallbackPolicyAsync();

    public Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
    {
        if (policyName.StartsWith(Prefix, StringComparison.Ordinal))
        {
            // Everything after the prefix is the slug, so "perm:x.y" requires permission "x.y".
            var permission = policyName[Prefix.Length..];
            var policy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddRequirements(new PermissionRequirement(permission))
                .Build();
            return Task.FromResult<AuthorizationPolicy?>(policy);
        }

        // "permany:" cannot be caught by the "perm:" check above, since its fifth character is
        // "a", not a colon.
        if (policyName.StartsWith("permany:", StringComparison.Ordinal))
        {
            // Split on commas with no trimming, so spaces after commas stay in the slugs; an empty
            // list after the prefix gives one empty slug.
            var perms = policyName["permany:".Length..].Split(',');
            var policy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddRequirements(new AnyPermissionRequirement(perms))
                .Build();
            return Task.FromResult<AuthorizationPolicy?>(policy);
        }

        if (policyName.StartsWith(FeaturePrefix, StringComparison.Ordinal))
        {
            // The feature name is the rest of the policy name, checked by FeatureRequirement.
            var feature = policyName[FeaturePrefix.Length..];
            var policy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddRequirements(new FeatureRequirement(feature))
                .Build();
            return Task.FromResult<AuthorizationPolicy?>(policy);
        }

        if (policyName.StartsWith(PlatformPermissionPrefix, StringComparison.Ordinal))
        {
            var permission = policyName[PlatformPermissionPrefix.Length..];
            // Restricted to the console app: a school-scoped (staff) token never reaches a
            // platform-permission endpoint, even one whose user happens to hold the permission.
            var policy = new AuthorizationPolicyBuilder("renvovex.console")
                .RequireAuthenticatedUser()
                .AddRequirements(new PlatformPermissionRequirement(permission))
                .Build();
            return Task.FromResult<AuthorizationPolicy?>(policy);
        }

        // Names without a known prefix are looked up among the registered policies.
        return _fallback.GetPolicyAsync(policyName);
    }
}

/// <summary>
/// Carries the slug from a "platform-perm:" policy; PlatformPermissionAuthorizationHandler decides
/// it.
/// </summary>
public class PlatformPermissionRequirement : IAuthorizationRequirement
{
    public PlatformPermissionRequirement(string permission) => Permission = permission;

    public string Permission { get; }
}
