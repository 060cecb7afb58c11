/*
 * Handles two-factor setup and upkeep for signed-in school users, whose id comes from the
 * NameIdentifier claim. Begin starts enrollment; Confirm finishes it with the pending token and
 * code, then emails the user an alert; Disable and RegenerateRecoveryCodes first check the account
 * password against the stored user and then need a valid code. Every call to the two-factor
 * service passes the "renvovex.desk" scheme name with the user id.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Accounts;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Entities;
using EvvoRix.Email;
using EvvoRix.Turnstile;

namespace RennoRex.Controllers.School;

[ApiController]
[Route("auth/2fa")]
public class SchoolTwoFactorController : ControllerBase
{
    private readonly ITwoFactorService _twoFactor;
    private readonly IAccountService _accounts;
    private readonly IApplicationDbContext _db;
    private readonly IActivityLogger _activityLogger;
    private readonly ITurnstileVerificationService _turnstile;
    private readonly IEmailSender _email;

    public SchoolTwoFactorController(
        ITwoFactorService twoFactor,
        IAccountService accounts,
        IApplicationDbContext db,
        IActivityLogger activityLogger,
        ITurnstileVerificationService turnstile,
        IEmailSender email)
    {
        _twoFactor = twoFactor;
        _accounts = accounts;
        _db = db;
        _activityLogger = activityLogger;
        _turnstile = turnstile;
        _email = email;
    }

    /// <summary>
    /// Returns false when the claim is missing or is not a Guid, and each action then answers 401
    /// before doing any other work.
    /// </summary>
    private bool TryGetUserId(out Guid userId) =>
        Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out userId);

    /// <summary>
    /// Begin enrolling two-factor authentication for the signed-in user.
    /// </summary>
    [HttpPost("begin")]
    [Authorize]
    public async Task<IActionResult> Begin(CancellationToken cancellationToken)
    {
        if (!TryGetUserId(out var userId)) return Unauthorized();
        // A missing email claim becomes an empty string rather than stopping enrollment.
        var email = User.FindFirstValue(ClaimTypes.Email) ?? "";
        var result = await _twoFactor.BeginEnrollmentAsync("renvovex.desk", userId, email, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Confirm enrolment with a code and e-mail an alert that 2FA was enabled.
    /// </summary>
    [HttpPost("confirm")]
    [Authorize]
    public async Task<IActionResult> Confirm(ConfirmEnrollmentRequest request, CancellationToken cancellationToken)
    {
        if (!TryGetUserId(out var userId)) return Unauthorized();
        var result = await _twoFactor.ConfirmEnrollmentAsync("renvovex.desk", userId, request.PendingToken, request.Code, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // The alert is sent only after enrollment has succeeded; the user and then that user's
        // school are loaded for their names, and if either row is missing the email is skipped but
        // the success result is still returned.
        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        var school = user == null ? null : await _db.Schools.FirstOrDefaultAsync(s => s.Id == user.SchoolId, cancellationToken);
        if (user != null && school != null)
        {
            // The alert carries the current UTC time, taken when the email body is built.
            var html = SchoolEmails.TwoFactorEnabledAlertHtml(user.Name, school.Name, DateTimeOffset.UtcNow);
            await _email.SendAsync(
                user.Email,
                user.Name,
                "Two-factor authentication was enabled",
                html,
                cancellationToken);
        }

        return Ok(result.Data);
    }

    /// <summary>
    /// Disable 2FA after confirming password and a code.
    /// </summary>
    [HttpPost("disable")]
    [Authorize]
    public async Task<IActionResult> Disable(TwoFactorReauthRequest request, CancellationToken cancellationToken)
    {
        if (!TryGetUserId(out var userId)) return Unauthorized();
        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        // A missing user row and a wrong password give the same error message, so the response
        // does not reveal which check failed.
        if (user == null || !_accounts.VerifyPassword(user, request.Password))
            return BadRequest(new { errors = new[] { "Incorrect password." } });

        // The password is checked before the code, so a wrong password never reaches the
        // two-factor service.
        var result = await _twoFactor.DisableAsync("renvovex.desk", userId, request.Code, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    /// <summary>
    /// Replace recovery codes after password and code verification.
    /// </summary>
    [HttpPost("recovery-codes/regenerate")]
    [Authorize]
    public async Task<IActionResult> RegenerateRecoveryCodes(TwoFactorReauthRequest request, CancellationToken cancellationToken)
    {
        if (!TryGetUserId(out var userId)) return Unauthorized();
        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        // Same password gate as Disable: no user row or a wrong password stops the request before
        // any codes are replaced.
        if (user == null || !_accounts.VerifyPassword(user, request.Password))
            return BadRequest(new { errors = new[] { "Incorrect password." } });

        var result = await _twoFactor.RegenerateRecoveryCodesAsync("renvovex.desk", userId, request.Code, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // The new codes are wrapped under a codes property in the response body.
        return Ok(new { codes = result.Data });
    }
}
