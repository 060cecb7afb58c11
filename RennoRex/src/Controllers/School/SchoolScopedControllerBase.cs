/*
 * Base class for the school API host's controllers. The attributes make every endpoint in a
 * derived controller require an authenticated user and pass the subscription, setup and two-factor
 * filters. Its helpers compare the token's school_id claim with a requested school and give a
 * label for the current user.
 */
using System.Security.Claims;
using RennoRex.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.Controllers.School;

/// <summary>
/// HTTP endpoints inside the <strong>school API host</strong> that use tenant from JWT.
/// </summary>
[ApiController]
[Authorize]
[ServiceFilter(typeof(SchoolSubscriptionFilter))]
[ServiceFilter(typeof(SchoolSetupFilter))]
[ServiceFilter(typeof(MandatoryTwoFactorFilter))]
public abstract class SchoolScopedControllerBase : ControllerBase
{
    /// <summary>
    /// Returns null when access is allowed, so a caller can return any non-null result directly; a
    /// missing or non-GUID claim is forbidden the same way as a claim naming a different school.
    /// </summary>
    protected IActionResult? CheckSchoolAccess(Guid schoolId)
    {
        var userSchoolIdStr = User.FindFirst("school_id")?.Value;
        if (userSchoolIdStr is null || !Guid.TryParse(userSchoolIdStr, out var uid))
            return Forbid();
        return uid != schoolId ? Forbid() : null;
    }

    /// <summary>
    /// Falls back from the email claim to the identity name and then to the literal "Unknown", so
    /// it is never null, unlike CurrentActorName.
    /// </summary>
    protected string CurrentActor =>
        User.FindFirstValue(ClaimTypes.Email) ?? User.Identity?.Name ?? "Unknown";

    protected string? CurrentActorName =>
        User.FindFirstValue(ClaimTypes.Name);
}
