using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.SchoolDataExports;
using RennoRex.Authorization;
using RennoRex.Filters;
using System.Security.Claims;

namespace RennoRex.Controllers.School;

/// <summary>
/// School-scoped data export requests. Starting an export builds a
/// zipped file of the school's data in the background; the requester
/// gets a one-time download link by email when it's ready. Mirrors
/// <see cref="SchoolDeletionRequestsController"/> in shape — the only
/// difference is the work itself runs to completion on its own instead
/// of pausing until a confirmation code is typed.
///
/// All four endpoints are marked <see cref="SkipSetupCheckAttribute"/> —
/// see <see cref="SchoolDeletionRequestsController"/>'s class doc for
/// the reasoning (this is a retrieval/data-safety action that shouldn't
/// be blocked on setup completion, unlike most other actions).
/// </summary>
[Route("school/{schoolId:guid}/data-exports")]
public class SchoolDataExportsController : SchoolScopedControllerBase
{
    private readonly ISchoolDataExportService _exports;
    private readonly ICensusSupplementService _censusSupplement;
    private readonly ILogger<SchoolDataExportsController> _logger;

    public SchoolDataExportsController(
        ISchoolDataExportService exports,
        ICensusSupplementService censusSupplement,
        ILogger<SchoolDataExportsController> logger)
    {
        _exports = exports;
        _censusSupplement = censusSupplement;
        _logger = logger;
    }

    // GET /school/{schoolId}/data-exports
    [HttpGet]
    [SkipSetupCheck]
    [HasPermission("school.manage")]
    public async Task<IActionResult> GetAll(Guid schoolId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // The catch only logs with the school id and rethrows, so the client sees the same failure
        // as if the exception were not caught.
        try
        {
            var dtos = await _exports.GetForSchoolAsync(schoolId, cancellationToken);
            return Ok(dtos);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GET data-exports failed for school {SchoolId}.", schoolId);
            throw;
        }
    }

    // POST /school/{schoolId}/data-exports
    [HttpPost]
    [SkipSetupCheck]
    [HasPermission("school.manage")]
    public async Task<IActionResult> Create(
        Guid schoolId, CreateExportRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // The export is tied to the caller's profile id, so a token whose NameIdentifier is
        // missing or not a Guid gets Forbid rather than a request with no owner.
        if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var profileId)) return Forbid();

        // Name and email fall back to CurrentActor when the claims are absent, so the service
        // always gets non-null values for the requester.
        var name = User.FindFirstValue(ClaimTypes.Name) ?? CurrentActor;
        // This email is the address passed to the service along with the request; a token without
        // an email claim passes CurrentActor in its place.
        var email = User.FindFirstValue(ClaimTypes.Email) ?? CurrentActor;

        var result = await _exports.RequestAsync(
            schoolId, profileId, name, email, request, cancellationToken);
        // A failed request returns the service's error list under "errors", with 400 rather than
        // 404 or 409.
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    // GET /school/{schoolId}/data-exports/census-supplement
    [HttpGet("census-supplement")]
    [SkipSetupCheck]
    [HasPermission("school.manage")]
    public async Task<IActionResult> GetCensusSupplement(Guid schoolId, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // Census extras live under the export route and share its permission and setup-check
        // rules, so they stay editable while setup is unfinished.
        var result = await _censusSupplement.GetAsync(schoolId, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }

    // PUT /school/{schoolId}/data-exports/census-supplement
    [HttpPut("census-supplement")]
    [SkipSetupCheck]
    [HasPermission("school.manage")]
    public async Task<IActionResult> UpdateCensusSupplement(
        Guid schoolId, UpdateCensusSupplementRequest request, CancellationToken cancellationToken)
    {
        var denied = CheckSchoolAccess(schoolId);
        if (denied != null) return denied;

        // CurrentActor is passed so the service can record who made the change.
        var result = await _censusSupplement.UpdateAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded
            ? Ok(result.Data)
            : BadRequest(new { errors = result.Errors });
    }
}
