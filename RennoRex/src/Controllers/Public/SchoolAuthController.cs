/*
 * Serves the sign-in surface for school staff: branding lookups by slug or hostname, self-serve
 * school signup, password login with lockout, a school picker for emails that match several
 * schools, second-factor redemption, logout, password reset, session management and account
 * changes. Login, SelectSchool, SwitchSchool and VerifyTwoFactor all end in CompleteSignInAsync or
 * SignInSchoolUserAsync, so this controller creates "renvovex.desk" sessions in one place. A login
 * drops locked accounts, checks passwords, clears failure counters for the matches, applies the
 * approval and active-school gate, and then returns a session, a selection token or a
 * second-factor challenge. Most work is done by injected services, and the controller maps their
 * results to status codes.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RennoRex.Authorization;
using RennoRex.Filters;
using RennoRex.RateLimiting;
using Microsoft.Extensions.Options;
using RalleTo.Application.Accounts;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.Schools;
using RalleTo.Application.PushNotifications;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Entities;
using RalleTo.Application.SchoolSignup;
using EvvoRix.Turnstile;

namespace RennoRex.Controllers.Public;

[ApiController]
[Route("public/{slug}/auth")]
public partial class SchoolAuthController : ControllerBase
{
    private readonly ISchoolService _schools;
    private readonly IAccountService _accounts;
    private readonly IApplicationDbContext _db;
    private readonly ILoginLockoutService _lockout;
    private readonly IPortalResolverService _portalResolver;
    private readonly RalleTo.Application.Activity.IActivityLogger _activityLogger;
    private readonly RalleTo.Application.Common.IPresenceTracker _presence;
    private readonly RalleTo.Application.Common.INotificationBroadcaster _broadcaster;
    private readonly RalleTo.Application.PushNotifications.IPushDeviceService _pushDevices;
    private readonly ITurnstileVerificationService _turnstile;
    private readonly IMobileSessionService _mobileSessions;
    private readonly IMobileTokenService _tokens;
    private readonly IOptions<JwtSettings> _jwt;
    private readonly ITwoFactorService _twoFactor;
    /// <summary>
    /// Issues the selection token at login and consumes it in SelectSchool, which binds the
    /// candidate user ids and the remember-me choice.
    /// </summary>
    private readonly ISchoolSelectionChallengeService _schoolSelection;
    private readonly ISchoolSignupService _signup;

    public SchoolAuthController(
        ISchoolService schools,
        IAccountService accounts,
        IApplicationDbContext db,
        ILoginLockoutService lockout,
        IPortalResolverService portalResolver,
        RalleTo.Application.Activity.IActivityLogger activityLogger,
        RalleTo.Application.Common.IPresenceTracker presence,
        RalleTo.Application.Common.INotificationBroadcaster broadcaster,
        RalleTo.Application.PushNotifications.IPushDeviceService pushDevices,
        ITurnstileVerificationService turnstile,
        IMobileSessionService mobileSessions,
        IMobileTokenService tokens,
        IOptions<JwtSettings> jwt,
        ITwoFactorService twoFactor,
        ISchoolSelectionChallengeService schoolSelection,
        ISchoolSignupService signup)
    {
        _schools = schools;
        _accounts = accounts;
        _db = db;
        _lockout = lockout;
        _portalResolver = portalResolver;
        _activityLogger = activityLogger;
        _presence = presence;
        _broadcaster = broadcaster;
        _pushDevices = pushDevices;
        _turnstile = turnstile;
        _mobileSessions = mobileSessions;
        _tokens = tokens;
        _jwt = jwt;
        _twoFactor = twoFactor;
        _schoolSelection = schoolSelection;
        _signup = signup;
    }

    /// <summary>
    /// Removes the caller from the presence set kept under "renvovex.desk" and broadcasts the new
    /// active-user count. A principal without a name-identifier claim leaves presence untouched.
    /// Both logout actions call this before signing out.
    /// </summary>
    private async Task ClearPresenceAsync(CancellationToken cancellationToken)
    {
        var userIdClaim = User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrEmpty(userIdClaim))
            return;

        await _presence.RemoveAsync("renvovex.desk", userIdClaim, cancellationToken);
        // The count is read after the removal, so the broadcast already leaves out the departing
        // user.
        await _broadcaster.NotifyActiveUsersAsync(
            await _presence.CountAsync(cancellationToken), cancellationToken);
    }

    /// <summary>Branding for a school's login / lock screens, looked up by slug.</summary>
    [HttpGet("brand")]
    [AllowAnonymous]
    public async Task<IActionResult> GetBranding(
        string slug,
        CancellationToken cancellationToken)
    {
        var branding = await _schools.GetBrandingBySlugAsync(slug, cancellationToken);
        // A null result from the branding service becomes 404, and the body is the branding object
        // otherwise.
        return branding is null ? NotFound() : Ok(branding);
    }

    /// <summary>Branding for a full school hostname.</summary>
    [HttpGet("/public/by-domain/{domain}/brand")]
    [AllowAnonymous]
    public async Task<IActionResult> GetBrandingByDomain(
        string domain,
        CancellationToken cancellationToken)
    {
        var branding = await _schools.GetBrandingByDomainAsync(domain, cancellationToken);
        // Same contract as the slug lookup, but keyed on a full hostname on a route outside the
        // slug prefix.
        return branding is null ? NotFound() : Ok(branding);
    }

    // ─── School self-serve signup (public) ──────────────────────────────────

    /// <summary>Self-selectable subscription plans for the signup page.</summary>
    [HttpGet("/auth/school-signup/plans")]
    [AllowAnonymous]
    public async Task<IActionResult> GetSignupPlans(CancellationToken cancellationToken)
    {
        var plans = await _signup.GetSelectablePlansAsync(cancellationToken);
        return Ok(plans);
    }

    /// <summary>
    /// Only the start step carries Turnstile verification and the start-specific rate limit. Verify
    /// and complete share the general signup limit. A failed service result comes back as 400 with
    /// the service's error list.
    /// </summary>
    [HttpPost("/auth/school-signup/start")]
    [AllowAnonymous]
    [SchoolSignupStartRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> StartSchoolSignup(
        StartSchoolSignupRequest request, CancellationToken cancellationToken)
    {
        var result = await _signup.StartAsync(request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPost("/auth/school-signup/verify")]
    [AllowAnonymous]
    [SchoolSignupRateLimit]
    public async Task<IActionResult> VerifySchoolSignup(
        RalleTo.Application.Schools.VerifySchoolCodeRequest request, CancellationToken cancellationToken)
    {
        // Checks the code sent at the start step. Success returns 204 with no body.
        var result = await _signup.VerifyAsync(request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    [HttpPost("/auth/school-signup/complete")]
    [AllowAnonymous]
    [SchoolSignupRateLimit]
    public async Task<IActionResult> CompleteSchoolSignup(
        CompleteSchoolSignupRequest request, CancellationToken cancellationToken)
    {
        var result = await _signup.CompleteAsync(request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    [HttpPost("/auth/school-signup/enterprise-inquiry")]
    [AllowAnonymous]
    [SchoolSignupRateLimit]
    public async Task<IActionResult> SubmitEnterpriseInquiry(
        EnterpriseInquiryRequest request, CancellationToken cancellationToken)
    {
        // Returns 204 without looking at any result, because the service call here yields a plain
        // Task.
        await _signup.SubmitEnterpriseInquiryAsync(request, cancellationToken);
        return NoContent();
    }

    [HttpPost("/auth/login")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> Login(
        LoginRequest request, CancellationToken cancellationToken)
    {
        // One email can match several SchoolUser rows, one for each school where that address has
        // an account.
        var schoolUsers = await _accounts.FindSchoolUsersByEmailAsync(request.Email, cancellationToken);

        // An unknown email gets the same message as a wrong password, so the response does not
        // show whether the address exists.
        if (schoolUsers.Count == 0)
            return Unauthorized(new { errors = new[] { "Invalid email or password." } });

        // Locked accounts are set aside before any password is checked.
        var unlocked = new List<SchoolUser>();
        foreach (var u in schoolUsers)
        {
            // Lockout is keyed on "school" plus the user id, so each school's account keeps its
            // own failure counter.
            var status = await _lockout.CheckAsync("school", u.Id);
            if (!status.IsLocked) unlocked.Add(u);
        }

        if (unlocked.Count == 0)
        {
            // When every match is locked, the minutes shown come from the first match in the list
            // only. With two locked accounts at 5 and 12 minutes left, the caller sees whichever
            // account comes first.
            var probe = await _lockout.CheckAsync("school", schoolUsers[0].Id);
            return StatusCode(403, new { errors = new[] { $"Account locked. Try again in {probe.MinutesRemaining} minutes or reset your password." } });
        }

        // The password is checked against each unlocked account separately, so it may match only
        // some of them.
        var validSchoolUsers = unlocked.Where(u => _accounts.VerifyPassword(u, request.Password)).ToList();

        // No valid match anywhere: one generic failure that hits every unlocked
        // matching school's failure counter.
        if (validSchoolUsers.Count == 0)
        {
            string? genericError = null;
            // Registers a failure on every unlocked account. A lock message replaces any earlier
            // attempts-left message, and an attempts-left message is only taken while none is set.
            // Take account A with 2 attempts left and account B that locks now: A sets "2 attempts
            // left", then B replaces it with the lock text. With no qualifying result, the plain
            // message is used.
            foreach (var u in unlocked)
            {
                var failure = await _lockout.RegisterFailureAsync("school", u.Id);
                // The failure result is nullable, so each pattern also checks that it has a value
                // before Value is read.
                if (failure is { IsLocked: true })
                    genericError = $"Account locked. Try again in {failure.Value.LockMinutes} minutes or reset your password.";
                else if (genericError is null && failure is { AttemptsLeft: > 0 })
                    genericError = $"Invalid email or password. {failure.Value.AttemptsLeft} attempts left.";
            }

            return Unauthorized(new { errors = new[] { genericError ?? "Invalid email or password." } });
        }

        var candidates = validSchoolUsers;
        // Counters are cleared for every account whose password matched, including those the gate
        // then rejects.
        foreach (var candidate in candidates)
            await _lockout.ClearAsync("school", candidate.Id);

        var eligible = new List<SchoolUser>();
        string? gateError = null;
        foreach (var candidate in candidates)
        {
            // The first non-success outcome supplies the error text, and any outcome other than
            // PendingApproval maps to the inactive-school text.
            var outcome = await _accounts.GetLoginGateAsync(candidate, cancellationToken);
            if (outcome == LoginOutcome.Success)
                eligible.Add(candidate);
            else
                gateError ??= outcome == LoginOutcome.PendingApproval
                    ? "Your account is pending approval by an administrator."
                    : "This school is currently inactive. Contact your administrator.";
        }

        if (eligible.Count == 0)
            return StatusCode(403, new { errors = new[] { gateError! } });

        // A single eligible account signs in directly, though CompleteSignInAsync may still turn
        // this into a second-factor challenge.
        if (eligible.Count == 1)
            return await CompleteSignInAsync(eligible[0], request.RememberMe, cancellationToken);

        // Several eligible accounts need a picker, so only display fields of their schools are
        // loaded. The query sets no order.
        var schoolIds = eligible.Select(u => u.SchoolId).ToList();
        var schools = await _db.Schools
            .Where(s => schoolIds.Contains(s.Id))
            .Select(s => new SchoolSelectionOptionDto
            {
                SchoolId = s.Id,
                Name = s.Name,
                LogoUrl = s.LogoUrl,
                Slug = s.Slug
            })
            .ToListAsync(cancellationToken);

        // Consumed via /auth/select-school, which only accepts the candidate ids bound here.
        var selectionToken = await _schoolSelection.IssueAsync(
            request.Email.Trim(), eligible.Select(u => u.Id).ToList(), request.RememberMe, cancellationToken);

        // No session exists yet. The client sends the token and a chosen school id to
        // /auth/select-school, and the remember-me choice travels inside the token.
        return Ok(new SchoolSelectionRequiredDto
        {
            SelectionToken = selectionToken,
            Schools = schools
        });
    }

    [HttpPost("/auth/select-school")]
    [AllowAnonymous]
    [LoginRateLimit]
    public async Task<IActionResult> SelectSchool(
        SelectSchoolRequest request, CancellationToken cancellationToken)
    {
        // A null challenge ends the request with the same expiry message that an unmatched school
        // gets.
        var challenge = await _schoolSelection.ConsumeAsync(request.SelectionToken, cancellationToken);
        if (challenge is null)
            return Unauthorized(new { errors = new[] { "Your session expired. Please sign in again." } });

        // The account must be one of the candidate ids bound to the token and must also belong to
        // the requested school, so a client cannot pick a school outside the set offered at login.
        var user = await _db.SchoolUsers.FirstOrDefaultAsync(
            u => challenge.CandidateUserIds.Contains(u.Id) && u.SchoolId == request.SchoolId,
            cancellationToken);

        if (user is null)
            return Unauthorized(new { errors = new[] { "Your session expired. Please sign in again." } });

        // Remember-me comes from the challenge, not from this request. The approval and
        // active-school gate was already applied at login, before the candidates were bound.
        return await CompleteSignInAsync(user, challenge.RememberMe, cancellationToken);
    }

    /// <summary>Switch the current account to its matching account at another school (same email).</summary>
    [HttpPost("/auth/switch-school")]
    [Authorize]
    public async Task<IActionResult> SwitchSchool(
        SwitchSchoolRequest request, CancellationToken cancellationToken)
    {
        // Uses the current session instead of a password. The target account is found by this
        // profile's email at the requested school.
        var me = await _accounts.GetMeAsync(User);
        if (me is null)
            return Unauthorized();

        var user = await _accounts.FindSchoolUserAsync(request.SchoolId, me.Email, cancellationToken);
        if (user is null)
            return NotFound(new { errors = new[] { "You don't have an account at that school." } });

        // Only PendingApproval and SchoolInactive are refused. Any other outcome goes on to
        // sign-in.
        var outcome = await _accounts.GetLoginGateAsync(user, cancellationToken);
        if (outcome == LoginOutcome.PendingApproval)
            return StatusCode(403, new { errors = new[] { "Your account is pending approval by an administrator." } });
        if (outcome == LoginOutcome.SchoolInactive)
            return StatusCode(403, new { errors = new[] { "This school is currently inactive. Contact your administrator." } });

        // The new session is always persistent. Going through CompleteSignInAsync means a target
        // account with a second factor gets a challenge, not a session.
        return await CompleteSignInAsync(user, rememberMe: true, cancellationToken);
    }

    [HttpGet("/auth/me")]
    [Authorize]
    public async Task<IActionResult> Me()
    {
        var me = await _accounts.GetMeAsync(User);
        return me is not null ? Ok(me) : Unauthorized();
    }

    [HttpPost("/auth/logout")]
    [Authorize]
    public async Task<IActionResult> Logout([FromBody] LogoutRequest? request, CancellationToken cancellationToken)
    {
        // The body is optional, so a missing request passes a null token on to device
        // deactivation. That step only runs when the claim parses as a Guid. Presence clearing and
        // sign-out run either way.
        var userIdClaim = User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (Guid.TryParse(userIdClaim, out var userId))
            await _pushDevices.DeactivateByTokenForSchoolUserAsync(userId, request?.FcmToken, cancellationToken);

        await ClearPresenceAsync(cancellationToken);
        // Presence is cleared before the scheme sign-out, while the principal's claims are still
        // read by ClearPresenceAsync.
        await Microsoft.AspNetCore.Authentication.AuthenticationHttpContextExtensions.SignOutAsync(HttpContext, "renvovex.desk");
        return NoContent();
    }

    [HttpPost("/auth/logout-all")]
    [Authorize]
    public async Task<IActionResult> LogoutAll(CancellationToken cancellationToken)
    {
        var userIdClaim = User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (Guid.TryParse(userIdClaim, out var userId))
        {
            // Revokes all stored sessions first and then deactivates every push device for the
            // user. Presence and sign-out below apply to this request regardless.
            await _accounts.RevokeAllSessionsAsync(userId, cancellationToken);
            // A logout-everywhere intent should stop pushes to every prior
            // install too.
            await _pushDevices.DeactivateAllForSchoolUserAsync(userId, cancellationToken);
        }

        await ClearPresenceAsync(cancellationToken);
        await Microsoft.AspNetCore.Authentication.AuthenticationHttpContextExtensions.SignOutAsync(HttpContext, "renvovex.desk");
        return NoContent();
    }

    [HttpPost("/auth/forgot-password")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> ForgotPassword(ForgotPasswordRequest request, CancellationToken cancellationToken)
    {
        // Always 204 regardless of whether the email matched a school user — the
        // caller learns nothing about whether anything was sent.
        await _accounts.RequestPasswordResetAsync(request, cancellationToken);
        // The response is 204 whatever the service did with the request.
        return NoContent();
    }

    [HttpPost("/auth/reset-password")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> ResetPassword(ResetPasswordRequest request, CancellationToken cancellationToken)
    {
        // The remote address can be null, and it is passed on as null in that case.
        var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString();
        var result = await _accounts.ResetPasswordAsync(request, ipAddress, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    [HttpGet("/auth/sessions")]
    [Authorize]
    public async Task<IActionResult> GetSessions(CancellationToken cancellationToken)
    {
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var userId))
            return Unauthorized();

        // The "sid" claim is optional and is passed as null when it is absent or not a Guid.
        Guid? currentSessionId = Guid.TryParse(User.FindFirstValue("sid"), out var sid) ? sid : null;
        var sessions = await _accounts.GetSessionsAsync(userId, currentSessionId, cancellationToken);
        return Ok(sessions);
    }

    [HttpDelete("/auth/sessions/{sessionId:guid}")]
    [Authorize]
    public async Task<IActionResult> RevokeSession(Guid sessionId, CancellationToken cancellationToken)
    {
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var userId))
            return Unauthorized();

        var result = await _accounts.RevokeSessionAsync(userId, sessionId, cancellationToken);
        // Any failed revocation maps to 404 with the service's errors.
        return !result.Succeeded ? NotFound(new { errors = result.Errors }) : NoContent();
    }

    [HttpPost("/auth/onboarding-tours/{tourId}/seen")]
    [Authorize]
    public async Task<IActionResult> MarkOnboardingTourSeen(string tourId, CancellationToken cancellationToken)
    {
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var userId)) return Unauthorized();
        // The route's tourId string goes to the service without checks here.
        await _accounts.MarkOnboardingTourSeenAsync(userId, tourId, cancellationToken);
        return NoContent();
    }

    [HttpPut("/school/{schoolId:guid}/auth/password-change")]
    [Authorize]
    public async Task<IActionResult> ChangePassword(Guid schoolId, ChangePasswordRequest request, CancellationToken cancellationToken)
    {
        var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString();
        // The route schoolId and the caller's principal go to the service together. The controller
        // only maps a failure to 400.
        var result = await _accounts.ChangePasswordAsync(User, schoolId, request, ipAddress, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    [HttpPost("/school/{schoolId:guid}/auth/email-change")]
    [Authorize]
    [EmailChangeRateLimit]
    public async Task<IActionResult> RequestEmailChange(
        Guid schoolId, RequestEmailChangeRequest request, CancellationToken cancellationToken)
    {
        // Shares the email-change rate limit with the confirm step. Failures become 400 with the
        // service's errors.
        var result = await _accounts.RequestEmailChangeAsync(User, schoolId, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    [HttpPost("/school/{schoolId:guid}/auth/email-change/confirm")]
    [Authorize]
    [EmailChangeRateLimit]
    public async Task<IActionResult> ConfirmEmailChange(
        Guid schoolId, ConfirmEmailChangeRequest request, CancellationToken cancellationToken)
    {
        var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString();
        // Like the password change, the caller's remote address is passed along with the
        // confirmation.
        var result = await _accounts.ConfirmEmailChangeAsync(User, schoolId, request, ipAddress, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    /// <summary>Redeems a desk login challenge, then signs the user in as a login without a second factor would.</summary>
    [HttpPost("/auth/2fa/verify")]
    [AllowAnonymous]
    [TwoFactorRateLimit]
    public async Task<IActionResult> VerifyTwoFactor(VerifyChallengeRequest request, CancellationToken cancellationToken)
    {
        // Checks the challenge token and code in one call. A failure returns 401 with the
        // service's errors.
        var result = await _twoFactor.VerifyLoginChallengeAsync(request.ChallengeToken, request.Code, cancellationToken);
        if (!result.Succeeded)
            return Unauthorized(new { errors = result.Errors });

        // A challenge issued for another scheme cannot open a desk session.
        var challenge = result.Data!;
        if (challenge.Scheme != "renvovex.desk")
            return Unauthorized();

        // The challenge owner is looked up by id alone. A missing row ends with a 401 that has no
        // body.
        var user = await _db.SchoolUsers.FirstOrDefaultAsync(u => u.Id == challenge.OwnerId, cancellationToken);
        if (user is null)
            return Unauthorized();

        // twoFactorSetupRequired is false because the user has just proved a second factor.
        return await SignInSchoolUserAsync(user, challenge.RememberMe, twoFactorSetupRequired: false, cancellationToken);
    }

    /// <summary>
    /// The end of every desk sign-in: an enrolled second factor turns it into a challenge (redeemed at
    /// /auth/2fa/verify), otherwise the session is created at once.
    /// </summary>
    private async Task<IActionResult> CompleteSignInAsync(SchoolUser user, bool rememberMe, CancellationToken cancellationToken)
    {
        // Second-factor status is read for this user under the desk scheme.
        var twoFactor = await _twoFactor.GetStatusAsync("renvovex.desk", user.Id, cancellationToken);
        if (twoFactor.Enabled)
        {
            var challengeToken = await _twoFactor.IssueLoginChallengeAsync("renvovex.desk", user.Id, rememberMe, cancellationToken);
            return Ok(new SchoolLoginChallengeDto { ChallengeToken = challengeToken });
        }

        // With no enrolled factor, the Required flag goes into the principal so the session can
        // carry that setup is still owed.
        return await SignInSchoolUserAsync(user, rememberMe, twoFactor.Required, cancellationToken);
    }

    /// <summary>
    /// Creates the desk session (tokens instead of a cookie for a mobile client), records the
    /// sign-in and answers with the user's profile.
    /// </summary>
    private async Task<IActionResult> SignInSchoolUserAsync(SchoolUser user, bool rememberMe, bool twoFactorSetupRequired, CancellationToken cancellationToken)
    {
        // PlanRef is eager-loaded with the school. FirstAsync throws rather than returning null if
        // the user's school row is missing.
        var school = await _db.Schools.Include(s => s.PlanRef).FirstAsync(s => s.Id == user.SchoolId, cancellationToken);
        // The principal carries the effective limits, the subscription end, whether setup is
        // complete and the second-factor setup flag, alongside the user.
        var principal = SchoolPrincipalFactory.Create(
            user, school.GetEffectiveLimits(), "renvovex.desk", school.SubscriptionEndsAt,
            school.SetupCompletedAt is not null, twoFactorSetupRequired);

        // Remember-me decides whether the session is persistent.
        var props = new Microsoft.AspNetCore.Authentication.AuthenticationProperties { IsPersistent = rememberMe };
        // Mobile requests get a marker item in the properties, which the session handler reads
        // under its MobileClientItemKey.
        if (MobileClients.IsMobile(Request, _turnstile))
            props.Items[SessionAuthenticationHandler.MobileClientItemKey] = "1";
        await Microsoft.AspNetCore.Authentication.AuthenticationHttpContextExtensions.SignInAsync(HttpContext, "renvovex.desk", principal, props);

        // The sign-in is logged against the user's school only after SignInAsync has completed.
        await _activityLogger.LogAsync(user.SchoolId, user.Email, RalleTo.Domain.Constants.ActivityActions.AuthLogin,
            $"{user.Name} signed in.", cancellationToken: cancellationToken);

        var me = await _accounts.BuildMeAsync(user, school);
        // The profile is returned through WithIssuedTokens. The lambda copies the record with its
        // Tokens set to whatever the helper supplies.
        return Ok(MobileClients.WithIssuedTokens(HttpContext, me, (m, t) => m with { Tokens = t }));
    }
}
