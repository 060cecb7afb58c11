/*
 * Handles sign-in, sign-out and profile lookup for group owners under the Group authentication
 * scheme. Login checks the credentials, builds a principal with GroupPrincipalFactory, signs it
 * in, and returns the owner's profile. Me reads the owner id back from the signed-in principal's
 * name-identifier claim and loads the same profile.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.GroupOwners;
using RalleTo.Application.Identity;
using RennoRex.Authorization;
using RennoRex.Filters;
using RennoRex.RateLimiting;

namespace RennoRex.Controllers.Group;

[ApiController]
[Route("group/auth")]
public class GroupAuthController(IGroupOwnerService groupOwners) : ControllerBase
{
    [HttpPost("login")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> Login(GroupLoginRequest request, CancellationToken cancellationToken)
    {
        // A null owner covers any credential mismatch, so the same generic message is returned
        // whichever field was wrong.
        var owner = await groupOwners.ValidateCredentialsAsync(request.Email, request.Password, cancellationToken);
        if (owner is null)
            return Unauthorized(new { errors = new[] { "Invalid email or password." } });

        var principal = GroupPrincipalFactory.Create(owner, AuthSchemes.Group);
        // RememberMe sets IsPersistent, which decides whether the sign-in survives closing the
        // browser.
        await HttpContext.SignInAsync(AuthSchemes.Group, principal, new AuthenticationProperties
        {
            IsPersistent = request.RememberMe
        });

        // The profile is loaded by the id just validated, so the response has the same shape Me
        // returns.
        var profileResult = await groupOwners.GetProfileAsync(owner.Id, cancellationToken);
        return Ok(profileResult.Data);
    }

    [HttpPost("logout")]
    [Authorize(AuthenticationSchemes = AuthSchemes.Group)]
    public async Task<IActionResult> Logout()
    {
        await HttpContext.SignOutAsync(AuthSchemes.Group);
        return NoContent();
    }

    [HttpGet("me")]
    [Authorize(AuthenticationSchemes = AuthSchemes.Group)]
    public async Task<IActionResult> Me(CancellationToken cancellationToken)
    {
        // This URI is the value of ClaimTypes.NameIdentifier, the same claim
        // GroupScopedControllerBase reads. A missing claim or a non-GUID value throws instead of
        // producing a 401.
        var ownerId = Guid.Parse(User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")!.Value);
        var result = await groupOwners.GetProfileAsync(ownerId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : Unauthorized(new { errors = result.Errors });
    }
}
