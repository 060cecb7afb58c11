using System.Security.Claims;
using RalleTo.Domain.Entities;

namespace RalleTo.Application.Identity;

/// <summary>
/// Builds the claims principal for a parent (portal) account, tagged with the given authentication
/// scheme.
/// </summary>
public static class ParentPrincipalFactory
{
    /// <summary>
    /// The parent's id is the name identifier; the e-mail claim is added only when the parent has
    /// one on file.
    /// </summary>
    public static ClaimsPrincipal Create(Parent parent, string authenticationScheme)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, parent.Id.ToString()),
            new(ClaimTypes.Name, parent.Name),
            new(ClaimTypes.MobilePhone, parent.PhoneNumber),
        };
        if (!string.IsNullOrWhiteSpace(parent.Email))
            claims.Add(new Claim(ClaimTypes.Email, parent.Email));

        return new ClaimsPrincipal(new ClaimsIdentity(claims, authenticationScheme));
    }
}
