using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using System.Security.Claims;

namespace RennoRex.Controllers.Assess;

/// <summary>
/// Base for every RenvovexAssess controller — inside the assess authentication scheme, and inside
/// the gates: the subscription filter and the 2-step-verification mandate
/// (with the Settings escape — <c>[AllowWhenLocked]</c>).
/// </summary>
[ApiController]
[Authorize(AuthenticationSchemes = "renvovex.assess")]
[ServiceFilter<AssessSubscriptionFilter>]
[ServiceFilter<MandatoryTwoFactorFilter>]
public abstract class AssessScopedControllerBase : ControllerBase
{
    /// <summary>
    /// Parse throws if the claim is missing or malformed; the scheme-level Authorize means only
    /// authenticated principals reach here, which must carry this claim.
    /// </summary>
    protected Guid CurrentUserId =>
        Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);

    /// <summary>
    /// Every controller scopes its data by this claim, so tokens issued for this scheme must always
    /// include it.
    /// </summary>
    protected Guid CurrentOrganizationId =>
        Guid.Parse(User.FindFirstValue("assess_organization_id")!);
}
