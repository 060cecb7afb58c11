/*
 * Serves the platform console's HTTP endpoints under platform/auth: bootstrapping the first admin,
 * self-registration, cookie sign-in with an optional two-factor challenge, sign-out, the caller's
 * own profile, sessions and password, and managing other admins. Most actions take the caller's id
 * from the NameIdentifier claim, hand off to the admin service, and map its Succeeded and Errors
 * result to a status code. The admin-management actions add checks on top of their attribute:
 * owner claim, PlatformAdmin role or users.manage permission, and a guard on owner targets.
 * Deleting an admin and resetting a password are for owners only. Presence and broadcasting are
 * only touched when a session is signed out.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Filters;
using RennoRex.RateLimiting;
using RalleTo.Application.Accounts;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformAdmins;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.Platform;

[ApiController]
[Route("platform/auth")]
public class PlatformController : ControllerBase
{
    private readonly IPlatformAdminService _platformAdmins;
    /// <summary>
    /// Used only by ClearPresenceAsync, together with the broadcaster below, to take the caller off
    /// the presence list and publish the new count.
    /// </summary>
    private readonly RalleTo.Application.Common.IPresenceTracker _presence;
    private readonly RalleTo.Application.Common.INotificationBroadcaster _broadcaster;
    private readonly ITwoFactorService _twoFactor;
    /// <summary>
    /// Sends the notices posted after a successful two-factor reset, deletion or password reset.
    /// </summary>
    private readonly IPlatformNotifier _notifier;

    public PlatformController(IPlatformAdminService platformAdmins, RalleTo.Application.Common.IPresenceTracker presence, RalleTo.Application.Common.INotificationBroadcaster broadcaster, ITwoFactorService twoFactor, IPlatformNotifier notifier)
    {
        _platformAdmins = platformAdmins;
        _presence = presence;
        _broadcaster = broadcaster;
        _twoFactor = twoFactor;
        _notifier = notifier;
    }

    /// <summary>
    /// Removes the caller's presence entry, then recounts and broadcasts the total, so the count it
    /// sends already leaves this admin out. Without a NameIdentifier claim it returns at once, and
    /// no broadcast is sent.
    /// </summary>
    private async Task ClearPresenceAsync(CancellationToken cancellationToken)
    {
        var adminId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrEmpty(adminId))
            return;

        await _presence.RemoveAsync("renvovex.console", adminId, cancellationToken);
        var activeCount = await _presence.CountAsync(cancellationToken);
        await _broadcaster.NotifyActiveUsersAsync(activeCount, cancellationToken);
    }

    [HttpPost("bootstrap")]
    [AllowAnonymous]
    public async Task<IActionResult> Bootstrap(CreatePlatformAdminRequest request, CancellationToken cancellationToken)
    {
        // The endpoint is anonymous, so it works only while the admin count is zero. Once any
        // admin exists it returns 409 and points the caller to sign in instead.
        if (await _platformAdmins.CountAdminsAsync(cancellationToken) > 0)
            return Conflict(new { errors = new[] { "A platform admin already exists. Sign in to create more." } });

        var result = await _platformAdmins.CreateAsync(request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // GetAdmins takes no id, so the Location header points to the admin list rather than the
        // new record.
        return CreatedAtAction(nameof(GetAdmins), null, result.Data);
    }

    [HttpPost("register")]
    [AllowAnonymous]
    public async Task<IActionResult> Register(RegisterPlatformAdminRequest request, CancellationToken cancellationToken)
    {
        // No sign-in takes place here. The message tells the caller to wait for activation, and
        // Login's IsActive check below is what holds the account back.
        var result = await _platformAdmins.RegisterAsync(request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(new { message = "Registration received. An existing platform admin must activate your account before you can sign in." });
    }

    [HttpPost("login")]
    [AllowAnonymous]
    [LoginRateLimit]
    [VerifyTurnstile]
    public async Task<IActionResult> Login(LoginRequest request, CancellationToken cancellationToken)
    {
        // A null result gives one generic 401 message, which does not say whether the email or the
        // password was the wrong part.
        var admin = await _platformAdmins.ValidateCredentialsAsync(request.Email, request.Password, cancellationToken);
        if (admin is null)
            return Unauthorized(new { errors = new[] { "Invalid email or password." } });

        // Credentials are checked first, so the pending-activation 403 is only seen by someone who
        // supplied a valid password.
        if (!admin.IsActive)
            return StatusCode(StatusCodes.Status403Forbidden, new { errors = new[] { "Your account is pending activation by a platform admin." } });

        // The admin's TwoFactorRequired flag is passed in, and the returned credential decides the
        // branch below. Its Enabled and Required values are also copied into the response DTO at
        // the end.
        var credential = await _twoFactor.EnsureCredentialRowAsync(
            "renvovex.console",
            admin.Id,
            admin.TwoFactorRequired,
            cancellationToken);

        // With two-factor enabled, no cookie is issued here. The client gets only a challenge
        // token, and RememberMe goes to the challenge instead of to a sign-in.
        if (credential.Enabled)
        {
            var challengeToken = await _twoFactor.IssueLoginChallengeAsync(
                "renvovex.console",
                admin.Id,
                request.RememberMe,
                cancellationToken);

            return Ok(new PlatformLoginResultDto { RequiresTwoFactor = true, ChallengeToken = challengeToken });
        }

        // The same string serves as the scheme for SignInAsync and SignOutAsync, as the cookie
        // name GetSessions reads, and as the scope for presence and two-factor calls. These uses
        // must stay in step.
        var principal = RalleTo.Application.Identity.PlatformPrincipalFactory.Create(admin, "renvovex.console");
        // RememberMe sets IsPersistent, so the cookie outlives the browser session only when the
        // caller asked for it.
        await HttpContext.SignInAsync(
            "renvovex.console",
            principal,
            new AuthenticationProperties
            {
                IsPersistent = request.RememberMe,
            });

        // The login notice is sent only on this path, after the cookie is issued. The two-factor
        // branch above returns before reaching it.
        await _platformAdmins.SendLoginNotificationAsync(admin.Id, cancellationToken);

        // The DTO is built from the validated admin record, with Permissions copied into a list
        // and two-factor flags taken from the credential, not the admin.
        return Ok(new PlatformLoginResultDto
        {
            Admin = new PlatformAdminDto
            {
                Id = admin.Id,
                Email = admin.Email,
                Name = admin.Name,
                Role = admin.Role.ToString(),
                IsActive = admin.IsActive,
                IsOwner = admin.IsOwner,
                Permissions = admin.Permissions.ToList(),
                PasswordChangeRequired = admin.PasswordChangeRequired,
                TwoFactorEnabled = credential.Enabled,
                TwoFactorRequired = credential.Required,
            },
        });
    }

    [AuthorizePlatform]
    [HttpPost("logout")]
    public async Task<IActionResult> Logout(CancellationToken cancellationToken)
    {
        // Presence is cleared before the auth cookie is removed, and the action answers 204 with
        // no body.
        await ClearPresenceAsync(cancellationToken);
        await HttpContext.SignOutAsync("renvovex.console");
        return NoContent();
    }

    [AuthorizePlatform]
    [HttpGet("me")]
    public async Task<IActionResult> Me(CancellationToken cancellationToken)
    {
        // An unparsable id claim and an admin who can no longer be found both give 401. A cookie
        // still held by a removed admin is therefore refused here.
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var adminId))
            return Unauthorized();

        var admin = await _platformAdmins.GetByIdAsync(adminId, cancellationToken);
        if (admin is null)
            return Unauthorized();

        var twoFactor = await _twoFactor.GetStatusAsync("renvovex.console", adminId, cancellationToken);
        // The with expression returns a copy of the admin record whose two-factor flags come from
        // the current GetStatusAsync result, not from the stored record.
        return Ok(admin with { TwoFactorEnabled = twoFactor.Enabled, TwoFactorRequired = twoFactor.Required });
    }

    [AuthorizePlatform]
    [HttpGet("sessions")]
    public async Task<IActionResult> GetSessions(CancellationToken cancellationToken)
    {
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var adminId))
            return Unauthorized();

        // The current session is identified by hashing the raw cookie value with SHA-256 and
        // writing it as uppercase hex, which is 64 characters. A missing or empty cookie passes
        // null instead.
        var currentHash = Request.Cookies.TryGetValue("renvovex.console", out var cookieValue) && !string.IsNullOrEmpty(cookieValue)
            ? Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(cookieValue)))
            : null;
        var sessions = await _platformAdmins.GetSessionsAsync(adminId, currentHash, cancellationToken);
        return Ok(sessions);
    }

    [AuthorizePlatform]
    [HttpDelete("sessions/{sessionId:guid}")]
    public async Task<IActionResult> RevokeSession(Guid sessionId, CancellationToken cancellationToken)
    {
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var adminId))
            return Unauthorized();

        // Revocation is scoped to both the caller's id and the session id, and any failure is
        // reported as 404 with the service's errors.
        var result = await _platformAdmins.RevokeSessionAsync(adminId, sessionId, cancellationToken);
        return result.Succeeded ? NoContent() : NotFound(new { errors = result.Errors });
    }

    [AuthorizePlatform]
    [HttpPost("logout-all")]
    public async Task<IActionResult> LogoutAll(CancellationToken cancellationToken)
    {
        // All sessions are revoked only when the id claim parses. Either way the caller's presence
        // is cleared and the cookie removed, as in Logout.
        if (Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var adminId))
            await _platformAdmins.RevokeAllSessionsAsync(adminId, cancellationToken);

        await ClearPresenceAsync(cancellationToken);
        await HttpContext.SignOutAsync("renvovex.console");
        return NoContent();
    }

    [AuthorizePlatformAdmin]
    [HttpGet("admins")]
    public async Task<IActionResult> GetAdmins([FromQuery] int page = 1, [FromQuery] int pageSize = 20, [FromQuery] string? search = null, CancellationToken cancellationToken = default)
    {
        // Page, page size and search go to the service as received, with defaults of 1 and 20 when
        // omitted.
        var result = await _platformAdmins.GetAllAsync(page, pageSize, search, cancellationToken);
        return Ok(result);
    }

    [AuthorizePlatformAdmin]
    [HttpPost("admins")]
    public async Task<IActionResult> CreateAdmin(RegisterPlatformAdminRequest request, CancellationToken cancellationToken)
    {
        // Calls the same RegisterAsync as the anonymous Register endpoint. Here, though, the
        // caller must pass AuthorizePlatformAdmin, and success returns 201 instead of a
        // pending-activation message.
        var result = await _platformAdmins.RegisterAsync(request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return CreatedAtAction(nameof(GetAdmins), null, result.Data);
    }

    [AuthorizePlatformAdmin]
    [HttpPost("admins/invite")]
    public async Task<IActionResult> Invite(InvitePlatformAdminRequest request, CancellationToken cancellationToken)
    {
        // The inviter's display name comes from the Name claim, with a generic phrase when that
        // claim is absent.
        var invitedByName = User.FindFirstValue(ClaimTypes.Name) ?? "A platform admin";
        var result = await _platformAdmins.InviteAsync(request, invitedByName, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return CreatedAtAction(nameof(GetAdmins), null, result.Data);
    }

    [AuthorizePlatformAdmin]
    [HttpPatch("admins/{id:guid}/activate")]
    public async Task<IActionResult> Activate(Guid id, CancellationToken cancellationToken)
    {
        // The caller may act if it is the owner, holds the PlatformAdmin role, or has the
        // users.manage permission claim. The owner flag is a string claim compared
        // case-insensitively, so "True" and "true" both count.
        var meIsOwner = string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase);
        var meIsSuperAdmin = User.IsInRole(PlatformAdminRole.PlatformAdmin.ToString());
        if (!(meIsOwner || meIsSuperAdmin || User.HasClaim("platform_permission", "users.manage")))
            return Forbid();

        var target = await _platformAdmins.GetByIdAsync(id, cancellationToken);
        // A null target is let through so the service call below reports the missing admin; only
        // an owner may change another owner, even with users.manage or the PlatformAdmin role.
        if (target is not null && target.IsOwner && !meIsOwner)
            return Forbid();

        // A failure here, including a target that does not exist, comes back as 400 with the
        // service's errors rather than 404.
        var result = await _platformAdmins.ActivateAsync(id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [AuthorizePlatformAdmin]
    [HttpPatch("admins/{id:guid}/deactivate")]
    public async Task<IActionResult> Deactivate(Guid id, CancellationToken cancellationToken)
    {
        // Same three-way check as Activate. For example, a non-owner caller holding users.manage
        // gets 403 when the target is an owner.
        var meIsOwner = string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase);
        var meIsSuperAdmin = User.IsInRole(PlatformAdminRole.PlatformAdmin.ToString());
        if (!(meIsOwner || meIsSuperAdmin || User.HasClaim("platform_permission", "users.manage")))
            return Forbid();

        var target = await _platformAdmins.GetByIdAsync(id, cancellationToken);
        if (target is not null && target.IsOwner && !meIsOwner)
            return Forbid();

        var result = await _platformAdmins.DeactivateAsync(id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [AuthorizePlatformAdmin]
    [HttpPatch("admins/{id:guid}/activate-as-member")]
    public async Task<IActionResult> ActivateAsMember(Guid id, UpdatePlatformAdminPermissionsRequest request, CancellationToken cancellationToken)
    {
        // Same caller and owner-target checks as Activate. The permissions from the request are
        // passed along with the activation.
        var meIsOwner = string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase);
        var meIsSuperAdmin = User.IsInRole(PlatformAdminRole.PlatformAdmin.ToString());
        if (!(meIsOwner || meIsSuperAdmin || User.HasClaim("platform_permission", "users.manage")))
            return Forbid();

        var target = await _platformAdmins.GetByIdAsync(id, cancellationToken);
        if (target is not null && target.IsOwner && !meIsOwner)
            return Forbid();

        var result = await _platformAdmins.ActivateAsMemberAsync(id, request.Permissions, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [AuthorizePlatformAdmin]
    [HttpPut("admins/{id:guid}/permissions")]
    public async Task<IActionResult> UpdatePermissions(Guid id, UpdatePlatformAdminPermissionsRequest request, CancellationToken cancellationToken)
    {
        // Same caller and owner-target checks as Activate, so only an owner can change another
        // owner's permissions.
        var meIsOwner = string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase);
        var meIsSuperAdmin = User.IsInRole(PlatformAdminRole.PlatformAdmin.ToString());
        if (!(meIsOwner || meIsSuperAdmin || User.HasClaim("platform_permission", "users.manage")))
            return Forbid();

        var target = await _platformAdmins.GetByIdAsync(id, cancellationToken);
        if (target is not null && target.IsOwner && !meIsOwner)
            return Forbid();

        var result = await _platformAdmins.UpdatePermissionsAsync(id, request.Permissions, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [AuthorizePlatformAdmin]
    [HttpGet("available-permissions")]
    public IActionResult GetAvailablePermissions() =>
        Ok(PlatformPermissionCatalog.Groups);

    [AuthorizePlatformAdmin]
    [HttpPost("admins/{id:guid}/2fa/reset")]
    public async Task<IActionResult> ResetTwoFactor(Guid id, CancellationToken cancellationToken)
    {
        // Same caller check as Activate. Here, though, a missing target returns 404 before the
        // owner guard, because its name and email are needed for the notice.
        var meIsOwner = string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase);
        var meIsSuperAdmin = User.IsInRole(PlatformAdminRole.PlatformAdmin.ToString());
        if (!(meIsOwner || meIsSuperAdmin || User.HasClaim("platform_permission", "users.manage")))
            return Forbid();

        var target = await _platformAdmins.GetByIdAsync(id, cancellationToken);
        if (target is null)
            return NotFound(new { errors = new[] { "Platform admin not found." } });

        if (target.IsOwner && !meIsOwner)
            return Forbid();

        // The notice below is sent only after this reset call has returned.
        await _twoFactor.ResetAsync("renvovex.console", id, cancellationToken);

        // The actor's name comes from the Name claim, with a generic phrase when that claim is
        // absent. The notice carries the target's id as its related entity.
        var actorName = User.FindFirstValue(ClaimTypes.Name) ?? "A platform admin";
        await _notifier.NotifyAsync(
            "2fa.reset",
            $"{actorName} reset {target.Name}'s two-factor authentication",
            $"{target.Name} ({target.Email}) will need to set up two-factor authentication again on next login.",
            relatedEntityId: target.Id,
            cancellationToken: cancellationToken);

        return NoContent();
    }

    [AuthorizePlatformAdmin]
    [HttpDelete("admins/{id:guid}")]
    public async Task<IActionResult> DeleteAdmin(Guid id, CancellationToken cancellationToken)
    {
        // Only the owner claim allows a deletion, with no fallback to the role or the users.manage
        // permission.
        if (!string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase))
            return Forbid();

        // Self-deletion is refused with 400, but only when the caller's id claim parses and equals
        // the target id.
        if (Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var callerId) && callerId == id)
            return BadRequest(new { errors = new[] { "You cannot delete your own account." } });

        // The target is loaded before deletion so its name and email are still available for the
        // notice after the record is removed.
        var target = await _platformAdmins.GetByIdAsync(id, cancellationToken);
        if (target is null)
            return NotFound(new { errors = new[] { "Platform admin not found." } });

        var result = await _platformAdmins.DeleteAsync(id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        var actorName = User.FindFirstValue(ClaimTypes.Name) ?? "A platform admin";
        // Unlike the two-factor and password notices, this notice passes no relatedEntityId.
        await _notifier.NotifyAsync(
            "admin.deleted",
            $"{actorName} deleted {target.Name}",
            $"{target.Name} ({target.Email}) was removed from the platform console.",
            cancellationToken: cancellationToken);

        return NoContent();
    }

    [AuthorizePlatformAdmin]
    [HttpPost("admins/{id:guid}/password-reset")]
    public async Task<IActionResult> ResetPassword(Guid id, CancellationToken cancellationToken)
    {
        // Owner-only, like DeleteAdmin. An owner aiming at their own account gets 400 and is sent
        // to the password change form.
        if (!string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase))
            return Forbid();

        if (Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var callerId) && callerId == id)
            return BadRequest(new { errors = new[] { "Use the password change form to update your own password." } });

        var target = await _platformAdmins.GetByIdAsync(id, cancellationToken);
        if (target is null)
            return NotFound(new { errors = new[] { "Platform admin not found." } });

        // The target's existence is checked first, so a missing admin gives 404. Failures from the
        // service itself give 400.
        var result = await _platformAdmins.ResetPasswordAsync(id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        var actorName = User.FindFirstValue(ClaimTypes.Name) ?? "A platform admin";
        await _notifier.NotifyAsync(
            "admin.password-reset",
            $"{actorName} reset {target.Name}'s password",
            $"{target.Name} ({target.Email}) was issued a new password by email.",
            relatedEntityId: target.Id,
            cancellationToken: cancellationToken);

        return NoContent();
    }

    [AuthorizePlatform]
    [HttpPut("password-change")]
    public async Task<IActionResult> ChangePassword(ChangePlatformAdminPasswordRequest request, CancellationToken cancellationToken)
    {
        // Any signed-in platform user may use this action, but only on their own account, since
        // the id comes from the caller's claim and not from the route.
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var adminId))
            return Unauthorized();

        var result = await _platformAdmins.ChangePasswordAsync(adminId, request, cancellationToken);
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }
}
