using System.Security.Claims;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Identity;

/// <summary>
/// Builds the claims principal for a member of an Assess organisation, tagged with the given
/// authentication scheme.
/// </summary>
public static class AssessPrincipalFactory
{
    /// <summary>
    /// The organisation travels as the <c>assess_organization_id</c> claim; each permission becomes
    /// one <c>permission</c> claim, and <paramref name="twoFactorSetupRequired"/> adds the
    /// <c>two_factor_setup_required</c> claim.
    /// </summary>
    public static ClaimsPrincipal Create(
        Guid userId, Guid organizationId, string email, string name, AssessOrgRole role,
        string[] permissions, string authenticationScheme, bool twoFactorSetupRequired)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, userId.ToString()),
            new(ClaimTypes.Email, email),
            new(ClaimTypes.Name, name),
            new(ClaimTypes.Role, role.ToString()),
            new(AppClaimTypes.AssessOrganizationId, organizationId.ToString()),
        };

        foreach (var p in permissions)
            claims.Add(new Claim(AppClaimTypes.Permission, p));
        if (twoFactorSetupRequired)
            claims.Add(new Claim(AppClaimTypes.TwoFactorSetupRequired, "true"));

        return new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationScheme));
    }
}
