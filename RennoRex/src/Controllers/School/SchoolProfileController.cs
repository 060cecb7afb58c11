using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Schools;
using RennoRex.Authorization;

namespace RennoRex.Controllers.School;

/// <summary>
/// School-scoped profile endpoints: basic info (name, logo, receipt
/// signature) plus the four settings tabs (colors, fee settings,
/// notifications, report card).
///
/// GetProfile and GetColors are deliberately NOT permission-gated —
/// every signed-in member of a school needs to at least read the basic
/// info (the sidebar logo, report card lookup, etc.), not just the
/// owner or another admin. Every other action here, reads and writes
/// alike, still stays gated.
/// </summary>
[Route("school/{schoolId:guid}")]
public class SchoolProfileController : SchoolScopedControllerBase
{
    private readonly ISchoolService _schools;

    public SchoolProfileController(ISchoolService schools)
    {
        _schools = schools;
    }

    // GET /school/{schoolId}/profile
    [HttpGet("profile")]
    public async Task<IActionResult> GetProfile(Guid schoolId, CancellationToken cancellationToken)
    {
        // No HasPermission here by design, but the school access check still applies, so only
        // members of this school can read the profile.
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Returns 404 when the school id passes the access check but no school is found.
        var dto = await _schools.GetByIdAsync(schoolId, cancellationToken);
        return dto != null ? Ok(dto) : NotFound();
    }

    // PUT /school/{schoolId}/profile
    [HttpPut("profile")]
    [Consumes("multipart/form-data")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> UpdateProfile(
        Guid schoolId, [FromForm] UpdateSchoolProfileRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // The profile update is multipart so the logo and signature images can come with the text
        // fields; it is gated by academics.manage, not a separate school permission.
        var result = await _schools.UpdateProfileAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/fee-settings
    // Distinct from GET .../profile above — that one is allowed for any
    // member (it carries things like the school logo and receipt
    // signature, which everyone needs), this one has a real money
    // impact (a partial payment lets a learner be promoted) and is
    // gated to fee managers only, same as the write below.
    [HttpGet("fee-settings")]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> GetFeeSettings(Guid schoolId, CancellationToken cancellationToken)
    {
        // The read is gated by fees.manage even though it changes nothing, because the settings
        // decide whether a partial payment allows promotion.
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var dto = await _schools.GetFeeSettingsAsync(schoolId, cancellationToken);
        return dto != null ? Ok(dto) : NotFound();
    }

    // PUT /school/{schoolId}/fee-settings
    [HttpPut("fee-settings")]
    [RequireFeature(RalleTo.Domain.Enums.SchoolFeature.FeeManagement)]
    [HasPermission("fees.manage")]
    public async Task<IActionResult> UpdateFeeSettings(
        Guid schoolId, UpdateFeeSettingsRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var result = await _schools.UpdateFeeSettingsAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/settings   (colors — school-side, not a global setting)
    // No academic-year dependency — colors are school-wide, not per-year.
    [HttpGet("settings")]
    public async Task<IActionResult> GetColors(Guid schoolId, CancellationToken cancellationToken)
    {
        // Like GetProfile, colors are readable by any member who passes the access check, since
        // every screen needs them.
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        var dto = await _schools.GetColorsAsync(schoolId, cancellationToken);
        return dto != null ? Ok(dto) : NotFound();
    }

    // PUT /school/{schoolId}/settings
    [HttpPut("settings")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> UpdateColors(
        Guid schoolId, UpdateSchoolColorsRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Writing colors needs academics.manage even though reading them is open to every member.
        var result = await _schools.UpdateColorsAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/notification-settings
    // Notification config (SMS sender ID, WhatsApp provider choice) is
    // not something teachers or other school staff should be able to
    // read or change.
    [HttpGet("notification-settings")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> GetNotificationSettings(Guid schoolId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // The read is gated because it exposes the SMS sender ID and WhatsApp provider choice.
        var dto = await _schools.GetNotificationSettingsAsync(schoolId, cancellationToken);
        return dto != null ? Ok(dto) : NotFound();
    }

    // PUT /school/{schoolId}/notification-settings
    [HttpPut("notification-settings")]
    [Authorize(Roles = "SchoolAdmin")]
    public async Task<IActionResult> UpdateNotificationSettings(
        Guid schoolId, UpdateNotificationSettingsRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // This write is gated by the SchoolAdmin role instead of a HasPermission check, so it
        // follows a different rule from the read above; CurrentActor is passed so the change is
        // recorded against the caller.
        var result = await _schools.UpdateNotificationSettingsAsync(
            schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/report-card-settings
    // Like colors/logo, the report card layout is school-wide — not per-year.
    [HttpGet("report-card-settings")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> GetReportCardSettings(Guid schoolId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // The layout is stored once per school, so no academic-year parameter is taken.
        var dto = await _schools.GetReportCardSettingsAsync(schoolId, cancellationToken);
        return dto != null ? Ok(dto) : NotFound();
    }

    // PUT /school/{schoolId}/report-card-settings
    [HttpPut("report-card-settings")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> UpdateReportCardSettings(
        Guid schoolId, UpdateReportCardSettingsRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // CurrentActor is passed so the service can record who changed the layout.
        var result = await _schools.UpdateReportCardSettingsAsync(
            schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }
}
