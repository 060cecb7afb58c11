/*
 * Lets a signed-in parent, authenticated through the portal scheme, set a password, change it or
 * disable password login. Each action takes the parent id from the NameIdentifier claim and calls
 * the account service. It answers 204 on success or 400 with the service's errors.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Parents;
using System.Security.Claims;

namespace RennoRex.Controllers.Public;

/// <summary>
/// Parent-authenticated credential management endpoints.
/// </summary>
[ApiController]
[Route("parent/account")]
[Authorize(AuthenticationSchemes = "renvovex.portal")]
public class ParentAccountController : ControllerBase
{
    private readonly IParentAccountService _account;

    public ParentAccountController(IParentAccountService account)
    {
        _account = account;
    }

    /// <summary>
    /// Assumes the claim is present and is a valid GUID; otherwise Guid.Parse throws instead of the
    /// action returning 400.
    /// </summary>
    private Guid CurrentParentId =>
        Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);

    [HttpPost("password/set")]
    public async Task<IActionResult> SetPassword(
        [FromBody] ParentSetPasswordRequest request,
        CancellationToken cancellationToken)
    {
        // Setting takes only the new password, while changing also passes the current one.
        var result = await _account.SetPasswordAsync(
            CurrentParentId, request.NewPassword, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { result.Errors });
    }

    [HttpPost("password/change")]
    public async Task<IActionResult> ChangePassword(
        [FromBody] ParentChangePasswordRequest request,
        CancellationToken cancellationToken)
    {
        var result = await _account.ChangePasswordAsync(
            CurrentParentId, request.CurrentPassword, request.NewPassword, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { result.Errors });
    }

    [HttpPost("password/disable")]
    public async Task<IActionResult> DisablePasswordLogin(CancellationToken cancellationToken)
    {
        var result = await _account.DisablePasswordLoginAsync(
            CurrentParentId, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { result.Errors });
    }
}
