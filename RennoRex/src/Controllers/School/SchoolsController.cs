/*
 * Platform-console endpoints under platform/schools that manage schools across tenants:
 * onboarding, plans, subscriptions, domains, admin contacts, bans and deletion. Each action is
 * gated by a platform permission attribute, calls one application service and maps the result's
 * Succeeded flag to Ok, NotFound or BadRequest. Ban, approve-purge and delete first check a
 * verification note, then require the owner claim plus a fresh password and 2FA code. Unban,
 * cancel and retry-purge check only the owner claim. Retry-purge and delete enqueue Hangfire jobs
 * only after the service call succeeds.
 */
using System.Security.Claims;
using Hangfire;
using RalleTo.Application.Accounts;
using RalleTo.Application.Common;
using RalleTo.Application.Platform;
using RalleTo.Application.PlatformAdmins;
using RalleTo.Application.Schools;
using RalleTo.Application.TwoFactor;
using RalleTo.Domain.Enums;
using RennoRex.Authorization;
using RennoRex.Jobs;
using Microsoft.AspNetCore.Mvc;

namespace RennoRex.Controllers.School;

[ApiController]
[Route("platform/schools")]
public class SchoolsController : ControllerBase
{
    private readonly ISchoolUserService _schoolUsers;
    private readonly ISchoolOnboardingService _schoolOnboarding;
    private readonly IPlatformSchoolService _platformSchools;
    private readonly ITwoFactorService _twoFactor;
    private readonly IPlatformAdminService _platformAdmins;
    /// <summary>
    /// Hangfire client that queues the maintenance and hard-delete jobs once the matching service
    /// call has succeeded.
    /// </summary>
    private readonly IBackgroundJobClient _backgroundJobs;
    /// <summary>
    /// Handles forced admin-contact changes and the identity-verification code flow.
    /// </summary>
    private readonly ISchoolAdminContactService _adminContact;

    public SchoolsController(ISchoolUserService schoolUsers, ISchoolOnboardingService schoolOnboarding, IPlatformSchoolService platformSchools, ITwoFactorService twoFactor, IPlatformAdminService platformAdmins, IBackgroundJobClient backgroundJobs, ISchoolAdminContactService adminContact)
    {
        _schoolUsers = schoolUsers;
        _schoolOnboarding = schoolOnboarding;
        _platformSchools = platformSchools;
        _twoFactor = twoFactor;
        _platformAdmins = platformAdmins;
        _backgroundJobs = backgroundJobs;
        _adminContact = adminContact;
    }

    /// <summary>Owner-only sensitive actions (ban/purge) always require a fresh password + 2FA code.</summary>
    private async Task<IActionResult?> RequireOwnerReauthAsync(TwoFactorReauthRequest request, CancellationToken cancellationToken)
    {
        // The owner check runs before any credential check, so a non-owner gets 403 without their
        // password being validated.
        if (!string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase))
            return Forbid();
        // The admin id is needed to look up the 2FA secret; a missing or non-GUID NameIdentifier
        // claim is treated as forbidden.
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var adminId))
            return Forbid();
        var adminEmail = User.FindFirstValue(ClaimTypes.Email);
        // A missing email claim produces the same 400 "Incorrect password." as a failed credential
        // check, so the caller cannot tell the two apart.
        if (adminEmail is null || await _platformAdmins.ValidateCredentialsAsync(adminEmail, request.Password, cancellationToken) is null)
            return BadRequest(new { errors = new[] { "Incorrect password." } });

        // The code is verified under the "renvovex.console" purpose for this admin; it must match
        // the purpose the console's codes are issued under.
        var reauth = await _twoFactor.VerifyCurrentCodeAsync("renvovex.console", adminId, request.Code, cancellationToken);
        // Null means both factors passed; otherwise the 2FA service's own errors are returned
        // unchanged as a 400.
        return reauth.Succeeded ? null : BadRequest(new { errors = reauth.Errors });
    }

    /// <summary>
    /// Yields Guid.Empty when the claim is absent or unparsable, and services receive that value as
    /// the acting admin without further checks here.
    /// </summary>
    private Guid CurrentAdminId => Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : Guid.Empty;

    /// <summary>
    /// The trimmed note must be at least 10 characters: "checked id" (10) passes, while "  phone
    /// " trims to "phone" (5) and is rejected, as are null, empty and whitespace-only notes.
    /// </summary>
    private IActionResult? ValidateVerificationNote(string? verificationNote) =>
        string.IsNullOrWhiteSpace(verificationNote) || verificationNote.Trim().Length < 10
            ? BadRequest(new { errors = new[] { "Describe how you verified this school's identity before using this (e.g. the callback channel used)." } })
            : null;

    /// <summary>
    /// The comparison is case-insensitive, so "True" also passes; unlike RequireOwnerReauthAsync it
    /// asks for no password or code.
    /// </summary>
    private IActionResult? RequireOwner() =>
        string.Equals(User.FindFirstValue("platform_is_owner"), "true", StringComparison.OrdinalIgnoreCase) ? null : Forbid();

    [HttpPost("{id:guid}/ban")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Ban(Guid id, SchoolLifecycleActionRequest request, CancellationToken cancellationToken)
    {
        // The note is checked before reauthentication, so a missing note returns 400 without any
        // password or 2FA verification.
        if (ValidateVerificationNote(request.VerificationNote) is { } noteError)
            return noteError;
        // Copies the password and code from the lifecycle request into the shape the reauth helper
        // expects.
        var reauthCheck = await RequireOwnerReauthAsync(new TwoFactorReauthRequest { Password = request.Password, Code = request.Code }, cancellationToken);
        if (reauthCheck is not null)
            return reauthCheck;
        // A ban is a deactivation that carries the verification note; every service failure is
        // reported as 404.
        var result = await _platformSchools.SetActiveAsync(id, false, cancellationToken, request.VerificationNote);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}/admin-contact")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> ForceSetAdminContact(Guid id, ForceSetAdminContactRequest request, CancellationToken cancellationToken)
    {
        // Needs owner reauthentication, but the controller does not check the verification note;
        // it is passed to the service as given.
        var reauthCheck = await RequireOwnerReauthAsync(new TwoFactorReauthRequest { Password = request.Password, Code = request.Code }, cancellationToken);
        if (reauthCheck is not null)
            return reauthCheck;
        // Records CurrentAdminId as the actor, and returns an empty 200 on success.
        var result = await _adminContact.ForceSetAsync(id, request.NewEmail, request.NewPhone, request.VerificationNote, CurrentAdminId, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/verify-identity/request-code")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> RequestIdentityVerificationCode(Guid id, CancellationToken cancellationToken)
    {
        // Only the schools.manage permission applies here; there is no owner or reauth check.
        var result = await _adminContact.RequestIdentityVerificationCodeAsync(id, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/verify-identity/verify-code")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> VerifyIdentityVerificationCode(Guid id, VerifyIdentityCodeRequest request, CancellationToken cancellationToken)
    {
        // The admin's reason and id are passed along with the code, so a successful verification
        // is tied to the admin who entered it.
        var result = await _adminContact.VerifyIdentityVerificationCodeAsync(id, request.Code, request.Reason, CurrentAdminId, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/approve-purge")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> ApprovePurge(Guid id, SchoolLifecycleActionRequest request, CancellationToken cancellationToken)
    {
        if (ValidateVerificationNote(request.VerificationNote) is { } noteError)
            return noteError;
        var reauthCheck = await RequireOwnerReauthAsync(new TwoFactorReauthRequest { Password = request.Password, Code = request.Code }, cancellationToken);
        if (reauthCheck is not null)
            return reauthCheck;
        // Approval is recorded against the acting admin and the note; failures map to 404.
        var result = await _platformSchools.ApprovePurgeAsync(id, CurrentAdminId, cancellationToken, request.VerificationNote);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/unban")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Unban(Guid id, CancellationToken cancellationToken)
    {
        if (RequireOwner() is { } ownerCheck)
            return ownerCheck;
        // Reversing a ban needs only the owner claim, not a note or reauthentication.
        var result = await _platformSchools.UnbanAsync(id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/deletion-requests/cancel")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> CancelDeletionRequest(Guid id, CancellationToken cancellationToken)
    {
        if (RequireOwner() is { } ownerCheck)
            return ownerCheck;
        // Failures here map to 400, not 404.
        var result = await _platformSchools.CancelDeletionRequestAsync(id, CurrentAdminId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/deletion-requests/retry-purge")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> RetryPurge(Guid id, CancellationToken cancellationToken)
    {
        if (RequireOwner() is { } ownerCheck)
            return ownerCheck;
        // The purge state is reset first; if that fails, nothing is queued.
        var result = await _platformSchools.RetryPurgeAsync(id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // The job gets CancellationToken.None because it runs in Hangfire after this request has
        // ended, when the request token no longer applies.
        _backgroundJobs.Enqueue<SchoolNightlyMaintenanceJob>(j => j.RunAsync(true, CancellationToken.None));
        return Ok(result.Data);
    }

    [HttpPost("{id:guid}/delete")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Delete(Guid id, SchoolLifecycleActionRequest request, CancellationToken cancellationToken)
    {
        if (ValidateVerificationNote(request.VerificationNote) is { } noteError)
            return noteError;
        var reauthCheck = await RequireOwnerReauthAsync(new TwoFactorReauthRequest { Password = request.Password, Code = request.Code }, cancellationToken);
        if (reauthCheck is not null)
            return reauthCheck;
        // The deletion request is recorded before the job is queued, so a failed request leaves no
        // job behind.
        var result = await _platformSchools.RequestHardDeleteAsync(id, CurrentAdminId, cancellationToken, request.VerificationNote);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // Returns 204 at once; the hard delete runs in the background and its outcome is not
        // reported to this caller.
        _backgroundJobs.Enqueue<SchoolHardDeleteJob>(j => j.RunAsync(id, CancellationToken.None));
        return NoContent();
    }

    [HttpGet("deletion-requests")]
    [HasPlatformPermission("schools.view")]
    public async Task<IActionResult> GetDeletionRequests([FromQuery] int page = 1, [FromQuery] int pageSize = 20, CancellationToken cancellationToken = default)
    {
        // Defaults to page 1 and 20 items per page, and the values are passed on without range
        // checks.
        var result = await _platformSchools.GetDeletionRequestsAsync(page, pageSize, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}/deletion-requests/current")]
    [HasPlatformPermission("schools.view")]
    public async Task<IActionResult> GetCurrentDeletionRequest(Guid id, CancellationToken cancellationToken)
    {
        var result = await _platformSchools.GetCurrentDeletionRequestAsync(id, cancellationToken);
        return Ok(result);
    }

    [HttpPost("maintenance-job/run")]
    [HasPlatformPermission("schools.manage")]
    public IActionResult RunMaintenanceJobNow()
    {
        // Queues the same job and arguments as retry-purge, and returns 202 without waiting for it
        // to run.
        _backgroundJobs.Enqueue<SchoolNightlyMaintenanceJob>(j => j.RunAsync(true, CancellationToken.None));
        return Accepted();
    }

    [HttpPost]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Create([FromBody] CreateSchoolRequest request, CancellationToken cancellationToken)
    {
        // First step of onboarding; the school is created only when VerifyAsync later accepts the
        // code.
        var result = await _schoolOnboarding.RequestAsync(request, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("verify")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> Verify(VerifySchoolCodeRequest request, CancellationToken cancellationToken)
    {
        var result = await _schoolOnboarding.VerifyAsync(request, cancellationToken);

        // On success this returns 201, with a Location that points at the GetAll listing without
        // route values rather than at the new school.
        return result.Succeeded ? CreatedAtAction(nameof(GetAll), null, result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("pending")]
    [HasPlatformPermission("schools.view")]
    public async Task<IActionResult> GetPending([FromQuery] int page = 1, [FromQuery] int pageSize = 20, CancellationToken cancellationToken = default)
    {
        var result = await _schoolOnboarding.GetPendingAsync(page, pageSize, cancellationToken);

        return Ok(result);
    }

    [HttpPost("pending/{id:guid}/mark-paid")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> MarkPending(Guid id, CancellationToken cancellationToken)
    {
        // Despite the action's name, this marks the pending onboarding as paid.
        var result = await _schoolOnboarding.MarkPaidAsync(id, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("pending/{id:guid}")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> DeletePending(Guid id, CancellationToken cancellationToken)
    {
        // Every failure is reported as 404, including failures that may not be about a missing
        // record.
        var result = await _schoolOnboarding.DeleteAsync(id, cancellationToken);

        return result.Succeeded ? NoContent() : NotFound(new { errors = result.Errors });
    }

    [HttpGet]
    [HasPlatformPermission("schools.view")]
    public async Task<IActionResult> GetAll([FromQuery] int page = 1, [FromQuery] int pageSize = 20, [FromQuery] SchoolSearchField? searchField = null, [FromQuery] string? search = null, [FromQuery] Guid? planId = null, CancellationToken cancellationToken = default)
    {
        // All filters are optional, and null values are passed straight to the service.
        var result = await _platformSchools.GetAllAsync(page, pageSize, searchField, search, planId, cancellationToken);

        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPlatformPermission("schools.view")]
    public async Task<IActionResult> GetById(Guid id, CancellationToken cancellationToken)
    {
        var result = await _platformSchools.GetByIdAsync(id, cancellationToken);

        // A null lookup becomes an empty 404 with no error body.
        return result is not null ? Ok(result) : NotFound();
    }

    [HttpGet("{id:guid}/stats")]
    [HasPlatformPermission("schools.view")]
    public async Task<IActionResult> GetStats(Guid id, [FromServices] IPlatformSchoolStatsService stats, CancellationToken cancellationToken)
    {
        // The stats service is injected per call through FromServices rather than held as a field;
        // a null result means 404.
        var dto = await stats.GetAsync(id, cancellationToken);

        return dto is not null ? Ok(dto) : NotFound();
    }

    [HttpPut("{id:guid}/plan")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> UpdatePlan(Guid id, UpdateSchoolPlanRequest request, CancellationToken cancellationToken)
    {
        // Failures map to 404, like the other status and subscription updates.
        var result = await _platformSchools.UpdatePlanAsync(id, request, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}/status")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> SetStatus(Guid id, UpdateSchoolStatusRequest request, CancellationToken cancellationToken)
    {
        // Uses the same SetActiveAsync as Ban, but with no note, no owner check and no
        // reauthentication, and it can also reactivate a school.
        var result = await _platformSchools.SetActiveAsync(id, request.IsActive, cancellationToken, null);

        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}/subscription")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> UpdateSubscription(Guid id, UpdateSchoolSubscriptionRequest request, CancellationToken cancellationToken)
    {
        // Returns the service's data on success and 404 with errors otherwise.
        var result = await _platformSchools.UpdateSubscriptionAsync(id, request, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}/domain")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> SetDomain(Guid id, SetSchoolDomainRequest request, CancellationToken cancellationToken)
    {
        // Domain changes report failures as 400, unlike the plan and status updates.
        var result = await _platformSchools.SetDomainAsync(id, request, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("{id:guid}/domain")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> RemoveDomain(Guid id, CancellationToken cancellationToken)
    {
        // Removal needs no request body; only the route id identifies the school.
        var result = await _platformSchools.RemoveDomainAsync(id, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}/parent-domain")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> SetParentDomain(Guid id, SetSchoolParentDomainRequest request, CancellationToken cancellationToken)
    {
        // Works like SetDomain but for the parent domain, with failures mapped to 400.
        var result = await _platformSchools.SetParentDomainAsync(id, request, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("{id:guid}/parent-domain")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> RemoveParentDomain(Guid id, CancellationToken cancellationToken)
    {
        // Clears the parent domain; failures map to 400.
        var result = await _platformSchools.RemoveParentDomainAsync(id, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{schoolId:guid}/admins")]
    [HasPlatformPermission("schools.manage")]
    public async Task<IActionResult> CreateSchoolAdmin(Guid schoolId, CreateSchoolAdminRequest request, CancellationToken cancellationToken)
    {
        // The school id comes from the route, not from the request body.
        var result = await _schoolUsers.CreateSchoolAdminAsync(schoolId, request, cancellationToken);

        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
