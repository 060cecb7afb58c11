using Microsoft.AspNetCore.Authorization;

namespace RennoRex.Authorization;

/// <summary>
/// Requirement for a feature-gated endpoint; <see cref="FeatureAuthorizationHandler"/> satisfies it
/// when the caller's JWT carries a <c>feature</c> claim with that exact code.
/// </summary>
public class FeatureRequirement : IAuthorizationRequirement
{
    public FeatureRequirement(string feature)
    {
        Feature = feature;
    }

    public string Feature { get; }
}

/// <summary>
/// Satisfies a feature requirement purely by checking the JWT's <c>feature</c> claim, with no
/// per-request database lookup.
/// </summary>
public class FeatureAuthorizationHandler : AuthorizationHandler<FeatureRequirement>
{
    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        FeatureRequirement requirement)
    {
        // Features are read only from the token, so a feature change reaches a caller only once a
        // new token is issued.
        if (context.User.HasClaim("feature", requirement.Feature))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
