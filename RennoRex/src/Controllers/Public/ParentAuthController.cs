/*
 * Handles parent authentication for the portal: code requests, password, code and student-claim
 * logins, mobile token refresh, the current-parent lookup and logout. The password and code logins
 * validate the phone, look up the parent, check the per-account lockout, verify the secret and
 * then clear the lockout. The claim login hands that lookup and verification to the claim service
 * instead. All three logins then apply a school guard based on the request host, sign in on the
 * "renvovex.portal" cookie scheme and return the parent profile through
 * MobileClients.WithIssuedTokens. Refresh signs no cookie: it rotates the refresh token, reloads
 * the parent and issues new tokens.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using RennoRex.Authorization;
using RennoRex.Filters;
using RennoRex.RateLimiting;
using RalleTo.Application.Accounts;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.Parents;
using RalleTo.Application.PushNotifications;
using RalleTo.Application.Schools;
using RalleTo.Domain.Enums;
using EvvoRix.Turnstile;

namespace RennoRex.Controllers.Public;

// Parent sign-in through the portal cookie scheme.
[ApiController]
[Route("parent/auth")]
public class ParentAuthController : ControllerBase
{
    private readonly IParentAuthService _parentAuth;
    private readonly IParentClaimService _parentClaim;
    private readonly ILoginLockoutService _lockout;
    private readonly IPortalResolverService _portalResolver;
    /// <summary>
    /// Presence entries are keyed by the "renvovex.portal" set name plus the parent id; see
    /// ClearPresenceAsync.
    /// </summary>
    private readonly IPresenceTracker _presence;
    private readonly INotificationBroadcaster _broadcaster;
    private readonly IPushDeviceService _pushDevices;
    private readonly ITurnstileVerificationService _turnstile;
    /// <summary>
    /// The session, token, database and JWT settings fields are used only by Refresh.
    /// </summary>
    private readonly IMobileSessionService _mobileSessions;
    private readonly IMobileTokenService _tokens;
    private readonly IApplicationDbContext _db;
    private readonly IOptions<JwtSettings> _jwt;

    public ParentAuthController(
        IParentAuthService parentAuth,
        IParentClaimService parentClaim,
        ILoginLockoutService lockout,
        IPortalResolverService portalResolver,
        IPresenceTracker presence,
        INotificationBroadcaster broadcaster,
        IPushDeviceService pushDevices,
        ITurnstileVerificationService turnstile,
        IMobileSessionService mobileSessions,
        IMobileTokenService tokens,
        IApplicationDbContext db,
        IOptions<JwtSettings> jwt)
    {
        _parentAuth = parentAuth;
        _parentClaim = parentClaim;
        _lockout = lockout;
        _portalResolver = portalResolver;
        _presence = presence;
        _broadcaster = broadcaster;
        _pushDevices = pushDevices;
        _turnstile = turnstile;
        _mobileSessions = mobileSessions;
        _tokens = tokens;
        _db = db;
        _jwt = jwt;
    }

    /// <summary>
    /// IsPersistent follows the caller's remember-me choice. When MobileClients classifies the
    /// request as mobile, a "client_mobile" item set to "1" is added to the sign-in properties.
    /// </summary>
    private AuthenticationProperties SignInProperties(bool rememberMe)
    {
        var props = new AuthenticationProperties { IsPersistent = rememberMe };
        if (MobileClients.IsMobile(Request, _turnstile))
            props.Items["client_mobile"] = "1";
        return props;
    }

    // Removes the caller from the portal presence set and broadcasts the new
    // active-user count.
    private async Task ClearPresenceAsync(CancellationToken cancellationToken)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // Without a NameIdentifier claim nothing is removed and no count is broadcast.
        if (string.IsNullOrEmpty(userId)) return;
        await _presence.RemoveAsync("renvovex.portal", userId, cancellationToken);
        // The count is read after the removal, so the broadcast already excludes this parent.
        await _broadcaster.NotifyActiveUsersAsync(
            await _presence.CountAsync(cancellationToken), cancellationToken);
    }

    [HttpPost("request-otp")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> RequestOtp(
        RequestParentOtpRequest request, CancellationToken cancellationToken)
    {
        // Phone validation runs before any service call, so a malformed number never reaches the
        // lookup.
        var invalid = ValidatePhone(request.PhoneNumber);
        if (invalid is not null)
            return invalid;

        var result = await _parentAuth.RequestOtpAsync(request, cancellationToken);
        // Any outcome other than NotFound, Inactive or TooSoon is treated as success and returns
        // the service result unchanged.
        return result.Outcome switch
        {
            ParentLoginRequestOutcome.NotFound =>
                NotFound(new { errors = new[] { "No parent account found with this phone number." } }),
            ParentLoginRequestOutcome.Inactive =>
                StatusCode(StatusCodes.Status403Forbidden, new { errors = new[] { "Your account is inactive. Please contact your school administrator." } }),
            ParentLoginRequestOutcome.TooSoon =>
                StatusCode(StatusCodes.Status429TooManyRequests, new { errors = new[] { $"Please wait {result.RetryAfterSeconds}s before requesting another code." }, retryAfterSeconds = result.RetryAfterSeconds }),
            _ => Ok(result),
        };
    }

    [HttpPost("login-start")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> LoginStart(
        RequestParentOtpRequest request, CancellationToken cancellationToken)
    {
        var invalid = ValidatePhone(request.PhoneNumber);
        if (invalid is not null)
            return invalid;

        // Same outcome mapping as RequestOtp, but over ParentLoginStartOutcome.
        var result = await _parentAuth.StartLoginAsync(request, cancellationToken);
        return result.Outcome switch
        {
            ParentLoginStartOutcome.NotFound =>
                NotFound(new { errors = new[] { "No parent account found with this phone number." } }),
            ParentLoginStartOutcome.Inactive =>
                StatusCode(StatusCodes.Status403Forbidden, new { errors = new[] { "Your account is inactive. Please contact your school administrator." } }),
            ParentLoginStartOutcome.TooSoon =>
                StatusCode(StatusCodes.Status429TooManyRequests, new { errors = new[] { $"Please wait {result.RetryAfterSeconds}s before requesting another code." }, retryAfterSeconds = result.RetryAfterSeconds }),
            _ => Ok(result),
        };
    }

    [HttpPost("password-login")]
    [AllowAnonymous]
    [LoginRateLimit]
    public async Task<IActionResult> PasswordLogin(
        ParentPasswordLoginRequest request, CancellationToken cancellationToken)
    {
        var invalid = ValidatePhone(request.PhoneNumber);
        if (invalid is not null)
            return invalid;

        if (string.IsNullOrWhiteSpace(request.Password))
            return BadRequest(new { errors = new[] { "Password is required." } });

        var parent = await _parentAuth.FindByPhoneAsync(request.PhoneNumber, cancellationToken);
        // Unknown, inactive and password-disabled accounts all get the same 401 as a wrong
        // password. No lockout failure is registered for them.
        if (parent == null || !parent.IsActive || !parent.IsPasswordEnabled)
            return Unauthorized(new { errors = new[] { "Invalid phone number or password." } });

        // Per-account lockout: a locked account is rejected even when the
        // password is correct.
        var lockout = await _lockout.CheckAsync("parent", parent.Id);
        if (lockout.IsLocked)
            return StatusCode(StatusCodes.Status403Forbidden, new { errors = new[] { $"Too many attempts. Try again in {lockout.MinutesRemaining} minutes." } });

        // The lockout message depends on the failure result. If it reports locked, the lock
        // minutes are shown. If it reports, say, AttemptsLeft 2, the caller sees "... 2 attempts
        // left.". If it is null or has 0 attempts left, the plain message is used.
        if (!_parentAuth.VerifyPassword(parent, request.Password))
        {
            var failure = await _lockout.RegisterFailureAsync("parent", parent.Id);
            var message = failure is { IsLocked: true }
                ? $"Too many attempts. Try again in {failure.Value.LockMinutes} minutes."
                : failure is { AttemptsLeft: > 0 }
                    ? $"Invalid phone number or password. {failure.Value.AttemptsLeft} attempts left."
                    : "Invalid phone number or password.";
            return Unauthorized(new { errors = new[] { message } });
        }

        // The counter is reset as soon as the password is correct, before the school guard runs. A
        // parent then rejected by that guard still has a cleared counter.
        await _lockout.ClearAsync("parent", parent.Id);

        // A parent without a student at this portal's school gets the same
        // response as a wrong password.
        var portalSchool = await ResolvePortalSchoolAsync(cancellationToken);
        // When the host resolves to no school, the guard is skipped and GetMeAsync receives a null
        // school id.
        if (portalSchool is not null && !await _parentAuth.HasStudentAtSchoolAsync(
                parent.Id, portalSchool.Id, cancellationToken))
            return Unauthorized(new { errors = new[] { "Invalid phone number or password." } });

        var principal = ParentPrincipalFactory.Create(parent, "renvovex.portal");
        // The principal is built from the parent entity and signed in on the same scheme name used
        // by Authorize on Me and Logout.
        await HttpContext.SignInAsync("renvovex.portal", principal, SignInProperties(request.RememberMe));

        var me = await _parentAuth.GetMeAsync(parent.Id, portalSchool?.Id, cancellationToken);
        // The lambda copies the profile record with its Tokens property set to whatever tokens
        // WithIssuedTokens supplies.
        return Ok(MobileClients.WithIssuedTokens(HttpContext, me!, (m, t) => m with { Tokens = t }));
    }

    [HttpPost("verify-otp")]
    [AllowAnonymous]
    [LoginRateLimit]
    public async Task<IActionResult> VerifyOtp(
        VerifyParentOtpRequest request, CancellationToken cancellationToken)
    {
        var invalid = ValidatePhone(request.PhoneNumber);
        if (invalid is not null)
            return invalid;
        if (string.IsNullOrWhiteSpace(request.Code))
            return BadRequest(new { errors = new[] { "Code is required." } });

        var parent = await _parentAuth.FindByPhoneAsync(request.PhoneNumber, cancellationToken);
        // An unknown phone gets the generic code error, while an inactive account gets a distinct
        // 403. This differs from the password path, which reports inactivity as a bad password.
        if (parent == null)
            return Unauthorized(new { errors = new[] { "Invalid or expired code." } });
        if (!parent.IsActive)
            return StatusCode(StatusCodes.Status403Forbidden, new { errors = new[] { "Your account is inactive. Please contact your school administrator." } });

        // The same per-account lockout as the password path.
        var lockout = await _lockout.CheckAsync("parent", parent.Id);
        if (lockout.IsLocked)
            return StatusCode(StatusCodes.Status403Forbidden, new { errors = new[] { $"Too many attempts. Try again in {lockout.MinutesRemaining} minutes." } });

        var result = await _parentAuth.VerifyCodeAsync(parent, request.Code, cancellationToken);
        if (!result.Succeeded)
        {
            // The code path uses the same "parent" lockout key as the password path, so failures
            // from both add to one counter.
            var failure = await _lockout.RegisterFailureAsync("parent", parent.Id);
            var message = failure is { IsLocked: true }
                ? $"Too many attempts. Try again in {failure.Value.LockMinutes} minutes."
                : failure is { AttemptsLeft: > 0 }
                    ? $"Invalid or expired code. {failure.Value.AttemptsLeft} attempts left."
                    : "Invalid or expired code.";
            return Unauthorized(new { errors = new[] { message } });
        }

        await _lockout.ClearAsync("parent", parent.Id);

        // Same school guard as password login.
        var portalSchool = await ResolvePortalSchoolAsync(cancellationToken);
        if (portalSchool is not null && !await _parentAuth.HasStudentAtSchoolAsync(
                parent.Id, portalSchool.Id, cancellationToken))
            return Unauthorized(new { errors = new[] { "Invalid or expired code." } });

        var principal = ParentPrincipalFactory.Create(parent, "renvovex.portal");
        await HttpContext.SignInAsync("renvovex.portal", principal, SignInProperties(request.RememberMe));

        var me = await _parentAuth.GetMeAsync(parent.Id, portalSchool?.Id, cancellationToken);
        return Ok(MobileClients.WithIssuedTokens(HttpContext, me!, (m, t) => m with { Tokens = t }));
    }

    [HttpPost("claim/request-otp")]
    [AllowAnonymous]
    [ClaimOtpRateLimit]
    public async Task<IActionResult> RequestClaimOtp(
        ClaimStudentOtpRequest request, CancellationToken cancellationToken)
    {
        // The admission number is checked before the phone, so a request missing both reports the
        // admission number.
        if (string.IsNullOrWhiteSpace(request.AdmissionNumber))
            return BadRequest(new { errors = new[] { "Admission number is required." } });

        var invalid = ValidatePhone(request.PhoneNumber);
        if (invalid is not null)
            return invalid;

        // The result is returned as-is unless RetryAfterSeconds has a value. In that case it
        // becomes a 429 that also carries retryAfterSeconds for the client.
        var result = await _parentClaim.RequestOtpAsync(request, cancellationToken);

        // A retry delay means the request hit the cooldown.
        return result.RetryAfterSeconds is { } retryAfter
            ? StatusCode(StatusCodes.Status429TooManyRequests, new { errors = new[] { $"Please wait {retryAfter}s before requesting another code." }, retryAfterSeconds = retryAfter })
            : Ok(result);
    }

    [HttpPost("claim/verify-otp")]
    [AllowAnonymous]
    [ClaimRateLimit]
    public async Task<IActionResult> VerifyClaimOtp(
        VerifyClaimOtpRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.AdmissionNumber))
            return BadRequest(new { errors = new[] { "Admission number is required." } });

        var invalid = ValidatePhone(request.PhoneNumber);
        if (invalid is not null)
            return invalid;

        if (string.IsNullOrWhiteSpace(request.Code))
            return BadRequest(new { errors = new[] { "Code is required." } });

        var result = await _parentClaim.VerifyOtpAsync(request, cancellationToken);
        // Claim failures return the service errors under a "message" key rather than the "errors"
        // key used elsewhere. This method performs no lockout check.
        if (!result.Succeeded)
            return Unauthorized(new { message = result.Errors });

        // On success, the claim service's Data is the parent to sign in.
        var parent = result.Data!;

        // Same school guard as password login.
        var portalSchool = await ResolvePortalSchoolAsync(cancellationToken);
        if (portalSchool is not null && !await _parentAuth.HasStudentAtSchoolAsync(
                parent.Id, portalSchool.Id, cancellationToken))
            return Unauthorized(new { errors = new[] { "Invalid or expired code." } });

        var principal = ParentPrincipalFactory.Create(parent, "renvovex.portal");
        await HttpContext.SignInAsync("renvovex.portal", principal, SignInProperties(request.RememberMe));

        var me = await _parentAuth.GetMeAsync(parent.Id, portalSchool?.Id, cancellationToken);
        return Ok(MobileClients.WithIssuedTokens(HttpContext, me!, (m, t) => m with { Tokens = t }));
    }

    [HttpPost("refresh")]
    [AllowAnonymous]   // the refresh token IS the credential
    [LoginRateLimit]
    public async Task<IActionResult> Refresh(RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        // The four durations come from JwtSettings and are passed to the session service along
        // with the presented refresh token and the portal scheme name.
        var result = await _mobileSessions.RotateAsync(
            request.RefreshToken, "renvovex.portal",
            _jwt.Value.AccessTokenDuration, _jwt.Value.RememberMeAccessTokenDuration,
            _jwt.Value.RefreshTokenDuration, _jwt.Value.RefreshTokenGrace, cancellationToken);
        if (!result.Succeeded)
            return MobileClients.RefreshFailed(result.Error);

        var session = result.Value!.Session;
        // The parent is reloaded on every refresh, so one deactivated since the last login fails
        // with RefreshFailure.Invalid even though the rotation succeeded.
        var parent = await _db.Parents.FirstOrDefaultAsync(p => p.Id == session.UserId, cancellationToken);
        if (parent == null || !parent.IsActive)
            return MobileClients.RefreshFailed(RefreshFailure.Invalid);

        var principal = ParentPrincipalFactory.Create(parent, "renvovex.portal");
        // New tokens are bound to the rotated session and the refresh token returned by
        // RotateAsync.
        var issued = await _tokens.IssueAsync(principal, "renvovex.portal", session, result.Value.RefreshToken);
        return Ok(issued);
    }

    [HttpGet("me")]
    [Authorize(AuthenticationSchemes = "renvovex.portal")]
    public async Task<IActionResult> Me(CancellationToken cancellationToken)
    {
        var idClaim = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // A missing or non-GUID NameIdentifier claim yields 401 rather than an exception.
        if (!Guid.TryParse(idClaim, out var parentId))
            return Unauthorized();

        var portalSchool = await ResolvePortalSchoolAsync(cancellationToken);
        var me = await _parentAuth.GetMeAsync(parentId, portalSchool?.Id, cancellationToken);
        // A null profile, for example for a parent id with no matching record, is answered with
        // 401.
        return me is not null ? Ok(me) : Unauthorized();
    }

    [HttpPost("logout")]
    [Authorize(AuthenticationSchemes = "renvovex.portal")]
    public async Task<IActionResult> Logout([FromBody] LogoutRequest? request, CancellationToken cancellationToken)
    {
        // Drop this parent's FCM device too.
        var idClaim = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // The body is optional, so a null request passes a null FCM token to the push service.
        if (Guid.TryParse(idClaim, out var parentId))
            await _pushDevices.DeactivateByTokenForParentAsync(parentId, request?.FcmToken, cancellationToken);

        // Mark the connection offline before signing the parent out.
        await ClearPresenceAsync(cancellationToken);
        await HttpContext.SignOutAsync("renvovex.portal");
        return NoContent();
    }

    /// Returns a 400 when the phone number is missing or invalid, else null.
    private IActionResult? ValidatePhone(string? phoneNumber)
    {
        // The trimmed value is used only for these checks. Callers pass request.PhoneNumber on as
        // received.
        var normalized = phoneNumber?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(normalized))
            return BadRequest(new { errors = new[] { "Phone number is required." } });

        if (!PhoneNumbers.IsValid(normalized))
            return BadRequest(new { errors = new[] { "Phone number must be exactly 10 digits." } });

        return null;
    }

    // Resolve the school backing this portal host (as applied by the
    // forwarded-headers middleware for known proxies).
    private Task<RalleTo.Domain.Entities.School?> ResolvePortalSchoolAsync(CancellationToken cancellationToken)
    {
        // Host.Host is the host name without the port, so the same school resolves regardless of
        // port.
        var host = Request.Host.Host;
        return _portalResolver.ResolvePortalSchoolAsync(host, cancellationToken);
    }
}
