/*
 * Handles two-factor enrollment, disabling, recovery-code regeneration and login verification for
 * platform admins, passing the fixed scheme "renvovex.console" to each two-factor service call
 * that takes a scheme. The authenticated actions read the admin id through TryGetAdminId and
 * answer 401 when it cannot be read. Enrollment takes two calls in order: begin returns whatever
 * the service produces, and confirm sends back the pending token with a code, then emails an
 * alert. Disable and regenerate first re-check the admin's password against the email claim.
 * Verify is anonymous and rate limited: it redeems a login challenge, rebuilds the admin's
 * principal and signs it in under the console scheme.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Identity;
using RalleTo.Application.PlatformAdmins;
using RalleTo.Application.TwoFactor;
using RennoRex.RateLimiting;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// Two-factor enrollment, management and login verification for platform admins, always under the
/// "renvovex.console" scheme.
/// </summary>
[ApiController]
[Route("platform/auth/2fa")]
public class PlatformTwoFactorController : ControllerBase
{
    private readonly ITwoFactorService _twoFactor;
    private readonly IPlatformAdminService _platformAdmins;
    private readonly IEmailSender _email;

    public PlatformTwoFactorController(ITwoFactorService twoFactor, IPlatformAdminService platformAdmins, IEmailSender email)
    {
        _twoFactor = twoFactor;
        _platformAdmins = platformAdmins;
        _email = email;
    }

    /// <summary>
    /// Returns false when the NameIdentifier claim is absent or does not parse as a GUID, so each
    /// caller can short-circuit to 401.
    /// </summary>
    private bool TryGetAdminId(out Guid adminId) =>
        Guid.TryParse(User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier), out adminId);

    [HttpPost("begin")]
    [AuthorizePlatform]
    public async Task<IActionResult> Begin(CancellationToken cancellationToken)
    {
        if (!TryGetAdminId(out var adminId)) return Unauthorized();
        // A missing email claim becomes an empty string rather than blocking enrollment.
        var email = User.FindFirstValue(System.Security.Claims.ClaimTypes.Email) ?? "";

        var result = await _twoFactor.BeginEnrollmentAsync(
            "renvovex.console", adminId, email, cancellationToken);
        return Ok(result);
    }

    [HttpPost("confirm")]
    [AuthorizePlatform]
    public async Task<IActionResult> Confirm([FromBody] ConfirmEnrollmentRequest request, CancellationToken cancellationToken)
    {
        if (!TryGetAdminId(out var adminId)) return Unauthorized();

        var result = await _twoFactor.ConfirmEnrollmentAsync(
            "renvovex.console", adminId, request.PendingToken, request.Code, cancellationToken);
        // On failure the service's errors go back as 400 and no alert email is sent.
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });

        // Activation alert to the account's email inbox.
        var name = User.FindFirstValue(System.Security.Claims.ClaimTypes.Name);
        var accountEmail = User.FindFirstValue(System.Security.Claims.ClaimTypes.Email);
        // The alert is skipped when the account has no usable email claim; the greeting falls back
        // to the email when the name claim is missing.
        if (!string.IsNullOrWhiteSpace(accountEmail))
        {
            var body = PlatformEmails.TwoFactorEnabledAlertHtml(name ?? accountEmail, DateTimeOffset.UtcNow);
            await _email.SendAsync(accountEmail, name, "Two-factor authentication was enabled", body, cancellationToken);
        }

        return Ok(result.Data);
    }

    [HttpPost("disable")]
    [AuthorizePlatform]
    public async Task<IActionResult> Disable(
        [FromBody] TwoFactorReauthRequest request,
        CancellationToken cancellationToken)
    {
        if (!TryGetAdminId(out var adminId)) return Unauthorized();

        // Step-up re-authentication: password verification happens in the API layer.
        var email = User.FindFirstValue(System.Security.Claims.ClaimTypes.Email);
        // A missing email claim and a wrong password give the same message, and the code is only
        // passed to DisableAsync after the password check passes.
        if (email is null || await _platformAdmins.ValidateCredentialsAsync(email, request.Password, cancellationToken) is null)
            return BadRequest(new { errors = new[] { "Incorrect password." } });

        var result = await _twoFactor.DisableAsync("renvovex.console", adminId, request.Code, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        return NoContent();
    }

    [HttpPost("recovery-codes/regenerate")]
    [AuthorizePlatform]
    public async Task<IActionResult> RegenerateRecoveryCodes(
        [FromBody] TwoFactorReauthRequest request,
        CancellationToken cancellationToken)
    {
        if (!TryGetAdminId(out var adminId)) return Unauthorized();

        var email = User.FindFirstValue(System.Security.Claims.ClaimTypes.Email);
        // Same step-up password check as Disable, done before the code reaches the two-factor
        // service.
        if (email is null || await _platformAdmins.ValidateCredentialsAsync(email, request.Password, cancellationToken) is null)
            return BadRequest(new { errors = new[] { "Incorrect password." } });

        var result = await _twoFactor.RegenerateRecoveryCodesAsync(
            "renvovex.console", adminId, request.Code, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { errors = result.Errors });
        // The new codes are wrapped as { recoveryCodes = ... } rather than returned bare.
        return Ok(new { recoveryCodes = result.Data });
    }

    [AllowAnonymous]
    [HttpPost("verify")]
    [TwoFactorRateLimit]
    public async Task<IActionResult> Verify([FromBody] VerifyChallengeRequest request, CancellationToken cancellationToken)
    {
        // No admin id is read here, because the caller is not signed in yet; the owner comes from
        // the redeemed challenge instead.
        var result = await _twoFactor.VerifyLoginChallengeAsync(request.ChallengeToken, request.Code, cancellationToken);
        if (!result.Succeeded)
            return Unauthorized(new { errors = result.Errors });

        var challenge = result.Data!;
        // Challenges issued under any other scheme are refused, so only console challenges can
        // create a console session.
        if (challenge.Scheme != "renvovex.console") return Unauthorized();

        var admin = await _platformAdmins.GetByIdAsync(challenge.OwnerId, cancellationToken);
        if (admin is null) return Unauthorized();

        // Enum.Parse throws if admin.Role is not a PlatformAdminRole member name; the permissions
        // are copied into an array for the principal.
        var principal = RalleTo.Application.Identity.PlatformPrincipalFactory.Create(
            admin.Id,
            admin.Email,
            admin.Name,
            Enum.Parse<PlatformAdminRole>(admin.Role),
            admin.IsOwner,
            admin.Permissions.ToArray(),
            "renvovex.console");

        // Persistence of the sign-in follows the RememberMe flag carried on the challenge, not
        // anything in this request.
        await HttpContext.SignInAsync(
            "renvovex.console",
            principal,
            new AuthenticationProperties { IsPersistent = challenge.RememberMe });

        // The login notification goes out only after sign-in has been issued.
        await _platformAdmins.SendLoginNotificationAsync(admin.Id, cancellationToken);

        var twoFaStatus = await _twoFactor.GetStatusAsync("renvovex.console", admin.Id, cancellationToken);
        // The with expression returns a copy of the admin record with both two-factor flags
        // replaced by the current status; admin itself is left unchanged.
        return Ok(admin with { TwoFactorEnabled = twoFaStatus.Enabled, TwoFactorRequired = twoFaStatus.Required });
    }
}
