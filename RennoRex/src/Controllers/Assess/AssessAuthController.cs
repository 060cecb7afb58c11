using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Assess;
using RalleTo.Application.Common;
using RalleTo.Application.Identity;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Entities;
using RennoRex.Filters;
using RennoRex.RateLimiting;

namespace RennoRex.Controllers.Assess;

[ApiController]
[Route("assess/auth")]
public class AssessAuthController(
    IAssessAuthService auth,
    ILoginLockoutService lockout,
    IApplicationDbContext db,
    IAssessPasswordResetService passwordReset,
    IAssessCodeLoginService codeLogin,
    ITwoFactorService twoFactor) : ControllerBase
{
    /// <summary>Lockout bucket name. Kept separate from the SMS portal so the two never affect each other.</summary>
    private const string LockoutScope = "assess";

    [HttpPost("login")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> Login(AssessLoginRequest request, CancellationToken cancellationToken)
    {
        // One shared 401 body is used for unknown emails, wrong passwords and accounts with no
        // organisation, so these cases can't be told apart.
        var invalid = Unauthorized(new { errors = new[] { "Invalid email or password." } });

        var account = await auth.FindAccountAsync(request.Email, cancellationToken);
        if (account is null)
        {
            // Unknown email. No lockout count — there is no account to lock — but the attempt is audited.
            await AuditAsync("auth.login_failed", "Sign-in failed: no account for this email.", email: request.Email, outcome: "Failed", cancellationToken: cancellationToken);
            return invalid;
        }

        var lockedNow = await lockout.CheckAsync(LockoutScope, account.Id);
        if (lockedNow.IsLocked)
        {
            await AuditAsync("auth.login_locked", "Sign-in refused: the account is locked after too many wrong passwords.", email: account.Email, outcome: "Failed", cancellationToken: cancellationToken);
            return TooManyAttempts(lockedNow.MinutesRemaining);
        }

        if (!auth.VerifyPassword(account, request.Password))
        {
            // A wrong password counts toward the lockout only after the locked check above passes.
            // Once locked, further attempts are refused without adding to the count, until the
            // lock lapses.
            var failure = await lockout.RegisterFailureAsync(LockoutScope, account.Id);
            await AuditAsync("auth.login_failed", "Sign-in failed: wrong password.", email: account.Email, outcome: "Failed", cancellationToken: cancellationToken);
            // Only the failure that trips the lock answers 429, with the full lock length. Earlier
            // failures get the same 401 as an unknown email.
            return failure is { IsLocked: true } ? TooManyAttempts(failure.Value.LockMinutes) : invalid;
        }

        // The count is cleared once the password is proven, before 2FA. A later wrong
        // second-factor code is limited by the 2FA rate limit, not this lockout.
        await lockout.ClearAsync(LockoutScope, account.Id);
        return await ContinueSignInAsync(account, request.RememberMe, invalid, cancellationToken);
    }

    /// <summary>
    /// Ask for a sign-in code to be emailed. Always answers 204, so an unknown email gives nothing away.
    /// </summary>
    [HttpPost("code/request")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> RequestCode(AssessCodeRequest request, CancellationToken cancellationToken)
    {
        await codeLogin.RequestAsync(request.Email, cancellationToken);
        return NoContent();
    }

    /// <summary>
    /// Sign in with the emailed code. A wrong code counts toward the same lockout as a wrong password.
    /// </summary>
    [HttpPost("code/verify")]
    [AllowAnonymous]
    [LoginRateLimit]
    public async Task<IActionResult> VerifyCode(AssessCodeLoginRequest request, CancellationToken cancellationToken)
    {
        var invalid = Unauthorized(new { errors = new[] { "That code did not work. Ask for a new one." } });

        var account = await auth.FindAccountAsync(request.Email, cancellationToken);
        // An account with code sign-in turned off gets the same reply as an unknown email. Neither
        // case adds to a lockout count.
        if (account is null || !account.CodeLoginEnabled)
        {
            await AuditAsync("auth.code_login_failed", "Code sign-in failed: no account with code sign-in for this email.", email: request.Email, outcome: "Failed", cancellationToken: cancellationToken);
            return invalid;
        }

        var lockedNow = await lockout.CheckAsync(LockoutScope, account.Id);
        if (lockedNow.IsLocked)
        {
            await AuditAsync("auth.login_locked", "Sign-in refused: the account is locked after too many wrong attempts.", email: account.Email, outcome: "Failed", cancellationToken: cancellationToken);
            return TooManyAttempts(lockedNow.MinutesRemaining);
        }

        // The code is checked against the email as sent, not against the account found above. The
        // account returned is the one that continues the sign-in.
        var signedIn = await codeLogin.VerifyAsync(request.Email, request.Code, cancellationToken);
        if (signedIn is null)
        {
            // Shares LockoutScope and account id with password sign-in. For example, wrong
            // passwords and wrong codes add up in the one counter toward the same lock.
            var failure = await lockout.RegisterFailureAsync(LockoutScope, account.Id);
            await AuditAsync("auth.code_login_failed", "Code sign-in failed: wrong or expired code.", email: account.Email, outcome: "Failed", cancellationToken: cancellationToken);
            return failure is { IsLocked: true } ? TooManyAttempts(failure.Value.LockMinutes) : invalid;
        }

        await lockout.ClearAsync(LockoutScope, account.Id);
        // auditCode records one "auth.code_login" event here. SignInAsync is then told not to
        // record a second "auth.login" for the same sign-in.
        return await ContinueSignInAsync(signedIn, request.RememberMe, invalid, cancellationToken, auditCode: true);
    }

    [HttpPost("select-organisation")]
    [AllowAnonymous]
    [LoginRateLimit]
    public async Task<IActionResult> SelectOrganisation(AssessSelectOrganisationRequest request, CancellationToken cancellationToken)
    {
        var (local, rememberMe) = await auth.ExchangeSelectionAsync(request.SelectionToken, request.OrganisationId, cancellationToken);
        if (local is null)
            return Unauthorized(new { errors = new[] { "This sign-in has expired. Please sign in again." } });

        return await SignInAsync(local, rememberMe, cancellationToken);
    }

    /// <summary>Every organisation this signed-in account can open.</summary>
    [HttpGet("organisations")]
    [Authorize(AuthenticationSchemes = "renvovex.assess")]
    public async Task<IActionResult> Organisations(CancellationToken cancellationToken)
    {
        var choices = await auth.ListOrganisationsAsync(CurrentUserId, cancellationToken);
        return Ok(choices);
    }

    [HttpPost("switch")]
    [Authorize(AuthenticationSchemes = "renvovex.assess")]
    public async Task<IActionResult> Switch(AssessSwitchOrganisationRequest request, CancellationToken cancellationToken)
    {
        // A switch carries no "stay signed in" choice of its own — it keeps the one the current session
        // was opened with.
        var persistent = await IsPersistentSessionAsync(cancellationToken);

        var local = await auth.FindSwitchTargetAsync(CurrentUserId, request.OrganisationId, cancellationToken);
        if (local is null)
            return BadRequest(new { errors = new[] { "You cannot switch to that organisation." } });

        return await SignInAsync(local, persistent, cancellationToken, switching: true);
    }

    /// <summary>
    /// Trade a one-time launch code — opened from the SMS dashboard — for a session in this portal. Anonymous
    /// on purpose. The code is the whole credential, so it gets the tighter handoff-only rate limit.
    /// </summary>
    [HttpPost("handoff")]
    [AllowAnonymous]
    [AssessHandoffRateLimit]
    public async Task<IActionResult> ExchangeHandoff(AssessHandoffExchangeRequest request, CancellationToken cancellationToken)
    {
        // The code alone decides the identity, so a null result is the only refusal path before a
        // session is issued.
        var local = await auth.ExchangeHandoffAsync(request.Code, cancellationToken);
        if (local is null)
            return Unauthorized(new { errors = new[] { "This link has expired. Open Renvovex Assess from your school desk again." } });

        // A launch link never opens a persistent session, whatever the source dashboard's session
        // was.
        return await SignInAsync(local, persistent: false, cancellationToken);
    }

    [HttpPost("logout")]
    [Authorize(AuthenticationSchemes = "renvovex.assess")]
    public async Task<IActionResult> Logout()
    {
        // Only the cookie for this scheme is cleared. The other portal's session stays signed in.
        await HttpContext.SignOutAsync("renvovex.assess");
        return NoContent();
    }

    [HttpGet("me")]
    [Authorize(AuthenticationSchemes = "renvovex.assess")]
    public async Task<IActionResult> Me(CancellationToken cancellationToken)
    {
        var session = await auth.GetSessionAsync(CurrentUserId, cancellationToken);
        // The cookie can outlive access to the portal. A session that no longer resolves answers
        // 401.
        return session is not null ? Ok(session) : Unauthorized();
    }

    /// <summary>
    /// Always 204, whether or not the account exists — the reason never leaves the server.
    /// </summary>
    [HttpPost("forgot-password")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> ForgotPassword(AssessForgotPasswordRequest request, CancellationToken cancellationToken)
    {
        await passwordReset.RequestAsync(request.Email, cancellationToken);
        return NoContent();
    }

    /// <summary>
    /// Exchange the emailed token for a new password. Does not sign in.
    /// </summary>
    [HttpPost("reset-password")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> ResetPassword(AssessResetPasswordRequest request, CancellationToken cancellationToken)
    {
        var result = await passwordReset.ResetAsync(request.Token, request.NewPassword, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    /// <summary>
    /// Change the signed-in account's own password. Rate-limited like sign-in because it checks the current
    /// password, and every other device signed in to this account is signed out on success.
    /// </summary>
    [HttpPost("change-password")]
    [Authorize(AuthenticationSchemes = "renvovex.assess")]
    [LoginRateLimit]
    public async Task<IActionResult> ChangePassword(AssessChangePasswordRequest request, CancellationToken cancellationToken)
    {
        var result = await auth.ChangePasswordAsync(CurrentUserId, request.CurrentPassword, request.NewPassword, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // A missing or unparseable organisation claim records the audit entry without an
        // organisation rather than failing the request.
        Guid? organizationId = Guid.TryParse(User.FindFirstValue("assess_organization_id"), out var parsedOrganizationId) ? parsedOrganizationId : null;
        await AssessAudit.RecordAndSaveAsync(db, "auth.password_changed", "Changed their password.",
            organizationId: organizationId, actorName: User.FindFirstValue(ClaimTypes.Name),
            actorEmail: User.FindFirstValue(ClaimTypes.Email), outcome: "Success", ipAddress: Ip,
            cancellationToken: cancellationToken);

        // Sign OUT the other devices — every Assess session on every membership of this account except the
        // one making the request, which stays signed in. `sid` is that session.
        Guid? currentSessionId = Guid.TryParse(User.FindFirstValue("sid"), out var parsedSessionId) ? parsedSessionId : null;
        // Takes the account from the current membership, then revokes sessions on every membership
        // of that account. That covers sessions opened in other organisations, not only this one.
        var accountId = await db.AssessOrgUsers.Where(u => u.Id == CurrentUserId).Select(u => u.AccountId).FirstOrDefaultAsync(cancellationToken);
        var memberIds = db.AssessOrgUsers.Where(u => u.AccountId == accountId).Select(u => u.Id);
        // When the request carries no parseable `sid`, currentSessionId is null and `s.Id != null`
        // matches every row. Every Assess session of the account is then deleted, the caller's
        // included.
        await db.AuthSessions
            .Where(s => s.Scheme == "renvovex.assess" && memberIds.Contains(s.UserId) && s.Id != currentSessionId)
            .ExecuteDeleteAsync(cancellationToken);

        return NoContent();
    }

    /// <summary>
    /// Second step of a sign-in that was challenged for a code — the same challenge the SMS portal uses.
    /// </summary>
    [HttpPost("2fa/verify")]
    [AllowAnonymous]
    [TwoFactorRateLimit]
    public async Task<IActionResult> VerifyTwoFactor(AssessVerifyTwoFactorRequest request, CancellationToken cancellationToken)
    {
        var verified = await twoFactor.VerifyLoginChallengeAsync(request.ChallengeToken, request.Code, cancellationToken);
        if (!verified.Succeeded)
            return Unauthorized(new { errors = verified.Errors });

        var challenge = verified.Data!;

        var expired = Unauthorized(new { errors = new[] { "This sign-in has expired. Please sign in again." } });

        // A challenge raised by the SMS portal is not for Assess to honour.
        if (challenge.Scheme != "renvovex.assess")
            return Unauthorized();

        var account = await auth.FindAccountByIdAsync(challenge.OwnerId, cancellationToken);
        if (account is null)
            return expired;

        // 2FA just answered is the sign-in in progress, so this goes through the same resolver as login:
        // one organisation signs in, several pick one. No code sign-in is audited here.
        return await CompleteAccountSignInAsync(account, challenge.RememberMe, expired, cancellationToken);
    }

    /// <summary>
    /// After a password or code has been accepted: challenge for a code if 2FA is on, else answer with
    /// either a session-selection prompt (several organisations) or a sign-in (one organisation).
    /// </summary>
    private async Task<IActionResult> ContinueSignInAsync(
        AssessAccount account, bool rememberMe, IActionResult invalid, CancellationToken cancellationToken, bool auditCode = false)
    {
        // Makes sure a credential row exists before reading Enabled. An account that never set up
        // 2FA then reads as not enabled.
        var credential = await twoFactor.EnsureCredentialRowAsync("renvovex.assess", account.Id, false, cancellationToken);
        if (credential.Enabled)
        {
            // No session is issued yet. VerifyTwoFactor finishes the sign-in once the code is
            // answered, carrying rememberMe in the challenge.
            var challengeToken = await twoFactor.IssueLoginChallengeAsync("renvovex.assess", account.Id, rememberMe, cancellationToken);
            return Ok(new AssessTwoFactorChallengeDto { ChallengeToken = challengeToken });
        }

        return await CompleteAccountSignInAsync(account, rememberMe, invalid, cancellationToken, auditCode);
    }

    /// <summary>
    /// Resolve the organisations a proven account can open and do the right thing with them.
    /// </summary>
    private async Task<IActionResult> CompleteAccountSignInAsync(AssessAccount account, bool rememberMe, IActionResult invalid, CancellationToken cancellationToken, bool auditCode = false)
    {
        var memberships = await auth.ListSignInMembershipsAsync(account.Id, cancellationToken);
        // Reached only after the credential was accepted. It still answers with the caller's
        // generic invalid reply, so the response does not show that the password was right.
        if (memberships.Count == 0)
        {
            // Nothing to choose and nowhere to go — never leak that after the real password was right.
            await AuditAsync("auth.login_failed", "Sign-in refused: the account has no organisation it can open.",
                email: account.Email, outcome: "Failed", cancellationToken: cancellationToken);
            return invalid;
        }

        if (auditCode)
        {
            // The organisation is attached only when exactly one membership exists. With several,
            // the choice comes later through select-organisation, which records its own
            // "auth.login".
            await AuditAsync("auth.code_login", "Signed in with an emailed code.",
                memberships.Count == 1 ? memberships[0] : null, email: account.Email, outcome: "Success",
                cancellationToken: cancellationToken);
        }

        if (memberships.Count == 1)
            return await SignInAsync(memberships[0], rememberMe, cancellationToken, audit: !auditCode);

        // The selection token carries rememberMe. SelectOrganisation gets the choice back from
        // ExchangeSelectionAsync, because that request does not resend it.
        var selectionToken = await auth.CreateSelectionAsync(account.Id, rememberMe, cancellationToken);
        return Ok(new AssessOrganisationSelectionDto
        {
            SelectionToken = selectionToken,
            Organisations = memberships
                .Select(m => new AssessOrganisationChoiceDto
                {
                    OrganisationId = m.OrganizationId,
                    Name = m.Organization.Name,
                    Slug = m.Organization.Slug,
                    Role = m.Role.ToString(),
                })
                .ToList(),
        });
    }

    /// <summary>
    /// True only when the current Assess session is persistent. A switch must preserve "remember me".
    /// </summary>
    private async Task<bool> IsPersistentSessionAsync(CancellationToken cancellationToken)
    {
        if (!Guid.TryParse(User.FindFirstValue("sid"), out var sessionId))
            return false;

        // A missing session row gives false through FirstOrDefault, so a switch from an unknown
        // session opens a non-persistent one.
        return await db.AuthSessions.AsNoTracking()
            .Where(s => s.Id == sessionId)
            .Select(s => s.IsPersistent)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Issue a session cookie for one organisation's local identity, and shape the reply.
    /// </summary>
    /// <param name="switching">When true this <em>replaces</em> the current session — the old one is revoked.</param>
    private async Task<IActionResult> SignInAsync(AssessOrgUser user, bool persistent, CancellationToken cancellationToken, bool audit = true, bool switching = false)
    {
        // Checked before anything changes. If this identity has no session data, the old session,
        // cookie and last-login stamp are all left as they were.
        var session = await auth.GetSessionAsync(user.Id, cancellationToken);
        if (session is null)
            return Unauthorized(new { errors = new[] { "You do not have access to Renvovex Assess. Please contact your school admin." } });

        // A switch is a sign-in into another identity, so the old session must NOT survive alongside the new
        // one — otherwise the browser holds a live Assess session in the organisation it just left.
        if (switching && Guid.TryParse(User.FindFirstValue("sid"), out var oldSessionId))
        {
            // The old row is deleted before the new cookie is written. Both sessions are never
            // live at once, even if the sign-in below fails.
            await db.AuthSessions.Where(s => s.Id == oldSessionId && s.Scheme == "renvovex.assess")
                .ExecuteDeleteAsync(cancellationToken);
        }

        // The last argument is false on every path through this method.
        var principal = AssessPrincipalFactory.Create(user.Id, user.OrganizationId, user.Email, user.Name, user.Role, Array.Empty<string>(), "renvovex.assess", false);

        await HttpContext.SignInAsync("renvovex.assess", principal, new AuthenticationProperties
        {
            IsPersistent = persistent,
        });

        // Before we stamp this sign-in, so a brand-new reviewer is distinguishable from one signing in again.
        var firstSignIn = user.LastLoginAt is null;

        await auth.MarkSignedInAsync(user.Id, cancellationToken);
        if (audit)
            await AuditAsync("auth.login", switching ? "Switched organisation." : "Signed in.", user, outcome: "Success", cancellationToken: cancellationToken);

        // FirstSignIn is set on a copy of the session record; the record GetSessionAsync returned
        // is not changed.
        return Ok(session with { FirstSignIn = firstSignIn });
    }

    /// <summary>Best-effort client address from the connection.</summary>
    private string? Ip
        => HttpContext.Connection.RemoteIpAddress?.ToString();

    /// <summary>
    /// Record an authentication event into the same ledger the rest of Assess audits into.
    /// <para>Pass <paramref name="user"/> once a membership resolved — it carries the organisation id the
    /// event belongs to. An attempt that never resolved to a membership passes <paramref name="email"/>
    /// instead.</para>
    /// </summary>
    private async Task AuditAsync(
        string evt,
        string summary,
        AssessOrgUser? user = null,
        string? email = null,
        string outcome = "Success",
        CancellationToken cancellationToken = default)
    {
        // Only a resolved membership has an organisation whose country is recorded.
        var organisationCountry = user is null
            ? null
            : await db.AssessOrganizations.AsNoTracking()
                .Where(o => o.Id == user.OrganizationId)
                .Select(o => o.Country)
                .FirstOrDefaultAsync(cancellationToken);

        await AssessAudit.RecordAndSaveAsync(db, evt, summary,
            organizationId: user?.OrganizationId, actorEmail: user?.Email ?? email, actorName: user?.Name,
            outcome: outcome, subjectCountry: organisationCountry, ipAddress: Ip,
            cancellationToken: cancellationToken);
    }

    private Guid CurrentUserId
        => Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);

    /// <summary>The uniform "too many attempts" reply. The body shape matches every other lockout reply.</summary>
    private ObjectResult TooManyAttempts(int minutes)
        => StatusCode(StatusCodes.Status429TooManyRequests, new
        {
            errors = new[] { $"Too many failed attempts. Try again in {minutes} minute{(minutes == 1 ? "" : "s")}." },
        });
}
