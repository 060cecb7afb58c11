/*
 * Base class for parent-app controllers. It requires the portal scheme, runs
 * ParentSubscriptionFilter around each action, and exposes the parent id parsed from the
 * name-identifier claim.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using System.Security.Claims;

namespace RennoRex.Controllers.ParentApp;

[Authorize(AuthenticationSchemes = "renvovex.portal")]
[ServiceFilter(typeof(ParentSubscriptionFilter))]
[ApiController]
public abstract class ParentScopedControllerBase : ControllerBase
{
    /// <summary>
    /// Throws if the claim is missing or is not a Guid.
    /// </summary>
    protected Guid CurrentParentId => Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);
}
