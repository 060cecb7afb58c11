using System.Security.Claims;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Identity;

/// <summary>
/// Builds the claims principal for a platform (console) admin, tagged with the given
/// authentication scheme.
/// </summary>
public static class PlatformPrincipalFactory
{
    /// <inheritdoc cref="Create(Guid, string, string, PlatformAdminRole, bool, string[], string)"/>
    public static ClaimsPrincipal Create(PlatformAdmin admin, string authenticationScheme)
        => Create(admin.Id, admin.Email, admin.Name, admin.Role, admin.IsOwner, admin.Permissions, authenticationScheme);

    /// <summary>
    /// The role claim carries the admin's role; each granted permission becomes one
    /// <c>platform_permission</c> claim, and an owner also gets <c>platform_is_owner</c>.
    /// </summary>
    public static ClaimsPrincipal Create(
        Guid id, string email, string name, PlatformAdminRole role, bool isOwner,
        string[] permissions, string authenticationScheme)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, id.ToString()),
            new(ClaimTypes.Email, email),
            new(ClaimTypes.Name, name),
            new(ClaimTypes.Role, role.ToString()),
            new(AppClaimTypes.PlatformIsOwner, isOwner ? "true" : "false")
        };

        foreach (var p in permissions)
            claims.Add(new Claim(AppClaimTypes.PlatformPermission, p));

        return new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationScheme));
    }
}
