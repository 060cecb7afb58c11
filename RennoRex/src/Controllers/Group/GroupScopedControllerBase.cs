/*
 * Base class for group-owner controllers. It requires the Group scheme and parses the owner id and
 * school group id claims into Guids for the actions that derive from it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace RennoRex.Controllers.Group;

[Authorize(AuthenticationSchemes = RennoRex.Authorization.AuthSchemes.Group)]
[ApiController]
public abstract class GroupScopedControllerBase : ControllerBase
{
    protected Guid CurrentGroupOwnerId => Guid.Parse(User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier)!);

    /// <summary>
    /// Both properties are parsed on every access and throw if the claim is absent or malformed.
    /// </summary>
    protected Guid CurrentSchoolGroupId => Guid.Parse(User.FindFirstValue(RalleTo.Domain.Constants.AppClaimTypes.SchoolGroupId)!);
}
