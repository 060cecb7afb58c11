/*
 * Each action runs the wizard's four steps under one school, and every action is tagged
 * [SkipSetupCheck]. Each action first calls CheckSchoolAccess and returns its result if it is not
 * null, then hands off to ISchoolSetupService. The POST actions for steps two to four also ask the
 * service for the school's current step and refuse with 410 Gone when that step is lower than
 * their own. Step one's POST and every GET skip that step check, so they always reach the service.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using RalleTo.Application.Setup;

namespace RennoRex.Controllers.School;

/// <summary>
/// Endpoints for walking through the school-setup wizard.
/// Each later step requires the previous one to be completed:
///
///   POST/GET /setup/one/subjects
///   POST/GET /setup/two/grading
///   POST/GET /setup/three/academic-year
///   POST     /setup/four/terms
/// </summary>
[Route("school/{schoolId:guid}/setup")]
public class SchoolSetupController : SchoolScopedControllerBase
{
    /// <summary>
    /// Injected service that holds all wizard state; this controller stores nothing between
    /// requests.
    /// </summary>
    private readonly ISchoolSetupService _setup;

    public SchoolSetupController(ISchoolSetupService setup)
    {
        _setup = setup;
    }

    // -------- Item 1: choose subjects --------

    [HttpPost("one/subjects")]
    [SkipSetupCheck]
    public async Task<IActionResult> SetupSubjects(
        Guid schoolId,
        [FromBody] SetupSubjectsRequest request,
        CancellationToken cancellationToken)
    {
        // Access guard runs before any service call, so a refused school never reaches the setup
        // service.
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        var result = await _setup.SetupSubjectsAsync(schoolId, request, cancellationToken);
        // Only the first error is returned as message; if Errors is empty, FirstOrDefault yields
        // null and the body is { message: null }.
        if (!result.Succeeded) return BadRequest(new { message = result.Errors.FirstOrDefault() });
        return Ok(result.Data);
    }

    [HttpGet("one/subjects")]
    [SkipSetupCheck]
    public async Task<IActionResult> GetSubjectsSelection(
        Guid schoolId,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;
        // Returns whatever selection the service reports, even before step one has been submitted.
        var ids = await _setup.GetCurrentSubjectSelectionAsync(schoolId, cancellationToken);
        return Ok(ids);
    }

    // -------- Item 2: choose grading system --------

    [HttpPost("two/grading")]
    [SkipSetupCheck]
    public async Task<IActionResult> SetupGrading(
        Guid schoolId,
        [FromBody] SetupGradingRequest request,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        // The step number is read fresh on every request, so the check reflects the latest
        // completed step.
        var currentStep = await _setup.GetCurrentSetupStepAsync(schoolId, cancellationToken);
        // The check is "less than", so later steps may resubmit earlier ones: with currentStep 3,
        // grading (2) passes, but with currentStep 1 it returns 410 and { currentStep: 1 } so the
        // client can go back.
        if (currentStep < 2)
            return StatusCode(StatusCodes.Status410Gone,
                new { currentStep });

        var result = await _setup.SetupGradingAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { message = result.Errors.FirstOrDefault() });
        return Ok(result.Data);
    }

    [HttpGet("two/grading")]
    [SkipSetupCheck]
    public async Task<IActionResult> GetGradingSelection(
        Guid schoolId,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;
        // Wrapped as { gradingId } so the JSON body is an object even when the id itself is null
        // or a bare value.
        var gradingId = await _setup.GetCurrentGradingSelectionAsync(schoolId, cancellationToken);
        return Ok(new { gradingId });
    }

    // -------- Item 3: academic year --------

    [HttpPost("three/academic-year")]
    [SkipSetupCheck]
    public async Task<IActionResult> SetupAcademicYear(
        Guid schoolId,
        [FromBody] SetupAcademicYearRequest request,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        var currentStep = await _setup.GetCurrentSetupStepAsync(schoolId, cancellationToken);
        // Example: currentStep 2 gives 410 { currentStep: 2 }; currentStep 3 or 4 lets the
        // academic year be set or replaced.
        if (currentStep < 3)
            return StatusCode(StatusCodes.Status410Gone,
                new { currentStep });

        var result = await _setup.SetupAcademicYearAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { message = result.Errors.FirstOrDefault() });
        return Ok(result.Data);
    }

    [HttpGet("three/academic-year")]
    [SkipSetupCheck]
    public async Task<IActionResult> GetAcademicYearSelection(
        Guid schoolId,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;
        // Unlike the grading GET, the service result is returned unwrapped.
        var info = await _setup.GetCurrentAcademicYearAsync(schoolId, cancellationToken);
        return Ok(info);
    }

    // -------- Item 4: terms --------

    [HttpPost("four/terms")]
    [SkipSetupCheck]
    public async Task<IActionResult> SetupTerms(
        Guid schoolId,
        [FromBody] SetupTermsRequest request,
        CancellationToken cancellationToken)
    {
        var guard = CheckSchoolAccess(schoolId);
        if (guard is not null) return guard;

        var currentStep = await _setup.GetCurrentSetupStepAsync(schoolId, cancellationToken);
        // Terms need step 4; any lower step returns 410 with the step the client should resume
        // from.
        if (currentStep < 4)
            return StatusCode(StatusCodes.Status410Gone,
                new { currentStep });

        // Failures here use the same first-error-only message shape as the other POSTs.
        var result = await _setup.SetupTermsAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { message = result.Errors.FirstOrDefault() });
        return Ok(result.Data);
    }
}
