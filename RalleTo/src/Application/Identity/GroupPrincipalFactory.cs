using System.Security.Claims;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Identity;

/// <summary>
/// Builds the claims principal for a school-group owner, tagged with the given authentication
/// scheme.
/// </summary>
public static class GroupPrincipalFactory
{
    /// <summary>
    /// The owner's group travels as the <c>school_group_id</c> claim, which every group endpoint
    /// scopes its data by.
    /// </summary>
    public static ClaimsPrincipal Create(GroupOwner owner, string authenticationScheme)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, owner.Id.ToString()),
            new(ClaimTypes.Email, owner.Email),
            new(ClaimTypes.Name, owner.Name),
            new(AppClaimTypes.SchoolGroupId, owner.SchoolGroupId.ToString()),
        };

        return new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationScheme));
    }
}
