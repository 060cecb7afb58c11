/*
 * Exposes admissions administration for one school, whose id is in the route. It lists and fetches
 * applications, reports a pending count, lists payments, accepts or rejects an application, and
 * reads or replaces admission settings. Every action first calls CheckSchoolAccess for the route's
 * school and returns that result unchanged when it is non-null, so IAdmissionAdminService is
 * reached only after the check lets the request through. Service results are mapped to HTTP
 * responses: success gives 200 with Data, and failure gives 404 or 400 with the service's Errors.
 */
using System.Security.Claims;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Admissions;
using RalleTo.Application.Announcements;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

// ---------------------------------------------------------------------------
// SCHOOL SCOPE - admissions admin (manage/review applications & settings)

[Route("school/{schoolId:guid}/admissions")]
public class AdmissionsController : SchoolScopedControllerBase
{
    /// <summary>
    /// Set once by the constructor, and each action uses it only after the school access check.
    /// </summary>
    private readonly IAdmissionAdminService _admissions;
    public AdmissionsController(IAdmissionAdminService admissions) => _admissions = admissions;

    /// <summary>
    /// page and pageSize default to 1 and 20 and are forwarded as given, with no clamping here.
    /// status and search are null when absent from the query string. The service's return value
    /// becomes the 200 body directly, with no Succeeded check, unlike the single-item actions
    /// below.
    /// </summary>
    [HttpGet]
    [HasPermission("admissions.view")]
    public async Task<IActionResult> GetAll(Guid schoolId, [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20, [FromQuery] AdmissionApplicationStatus? status = null,
        [FromQuery] string? search = null, CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        return Ok(await _admissions.GetAllAsync(schoolId, page, pageSize, status, search, cancellationToken));
    }

    [HttpGet("{id:guid}")]
    [HasPermission("admissions.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var result = await _admissions.GetByIdAsync(schoolId, id, cancellationToken);
        // A failed lookup is reported as 404 rather than 400, with the errors wrapped in an
        // anonymous object so the body is an object with an Errors property, not a bare list.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    [HttpGet("pending-count")]
    [HasPermission("admissions.view")]
    public async Task<IActionResult> GetPendingCount(Guid schoolId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var count = await _admissions.GetPendingCountAsync(schoolId, cancellationToken);
        // Wrapped in an object so the response is a JSON object with a single count field rather
        // than a bare number.
        return Ok(new { count });
    }

    [HttpGet("payments")]
    [HasPermission("admissions.view")]
    public async Task<IActionResult> GetPayments(Guid schoolId, [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20, [FromQuery] string? search = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        return Ok(await _admissions.GetPaymentsAsync(schoolId, page, pageSize, search, cancellationToken));
    }

    [HttpPost("{id:guid}/accept")]
    [HasPermission("admissions.manage")]
    public async Task<IActionResult> Accept(Guid schoolId, Guid id,
        ReviewAdmissionApplicationRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // The reviewer passed to the service is the caller's Name claim, and a principal without
        // that claim is passed as the literal "Admin".
        var reviewer = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";
        var result = await _admissions.AcceptAsync(schoolId, id, request, reviewer, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    [HttpPost("{id:guid}/reject")]
    [HasPermission("admissions.manage")]
    public async Task<IActionResult> Reject(Guid schoolId, Guid id,
        ReviewAdmissionApplicationRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // Reviewer resolution is the same as in Accept, so both review actions hand the service a
        // name derived the same way.
        var reviewer = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";
        var result = await _admissions.RejectAsync(schoolId, id, request, reviewer, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }

    /// <summary>
    /// Settings are read under the school.manage permission rather than admissions.view, so users
    /// who can view applications cannot necessarily read settings.
    /// </summary>
    [HttpGet("settings")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> GetSettings(Guid schoolId, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        var settings = await _admissions.GetSettingsAsync(schoolId, cancellationToken);
        // A null from the service becomes a bare 404 with no error body, unlike GetById, which
        // includes Errors.
        return settings is null ? NotFound() : Ok(settings);
    }

    [HttpPut("settings")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> UpdateSettings(Guid schoolId, UpdateAdmissionSettingsRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;
        // PUT replaces the settings through the service, and a failed update returns 400 with the
        // service's errors.
        var result = await _admissions.UpdateSettingsAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { result.Errors });
    }
}
