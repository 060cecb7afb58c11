/*
 * Serves create, list, lookup, update and delete endpoints for one school's academic years, plus a
 * class-subject backfill trigger, and hands all the work to IAcademicYearService. Each action
 * first runs CheckSchoolAccess on the route's schoolId and returns any non-null result at once, so
 * the service is called only after that check passes. Service results carry Succeeded, Errors and
 * Data. Failures become 400 with the errors, except GetById, which answers 404.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.AcademicYears;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/academic-years")]
public class AcademicYearsController : SchoolScopedControllerBase
{
    private readonly IAcademicYearService _academicYears;

    public AcademicYearsController(IAcademicYearService academicYears)
    {
        _academicYears = academicYears;
    }

    [HttpPost]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> Create(Guid schoolId, CreateAcademicYearRequest request, CancellationToken cancellationToken)
    {
        // A null result means the caller may go on; anything else is returned unchanged.
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _academicYears.CreateAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // Answers 201 with a location built from GetById's two route values, schoolId and the new
        // id. Data is assumed non-null once Succeeded is true.
        return CreatedAtAction(nameof(GetById), new { schoolId, id = result.Data!.Id }, result.Data);
    }

    // Open to any authenticated user — the minimal projection is needed by
    // non academics.manage users on year-picker pages (and the student dashboard).
    [HttpGet("select")]
    public async Task<IActionResult> GetSelect(Guid schoolId, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        // The same access check applies here, but without the permission attribute that guards the
        // other actions.
        var result = await _academicYears.GetSelectAsync(schoolId, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// With no query values, page is 1 and pageSize is 4. Both go to the service unchanged, because
    /// this action does no clamping.
    /// </summary>
    [HttpGet]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 4,
        CancellationToken cancellationToken = default)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _academicYears.GetAllAsync(schoolId, page, pageSize, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _academicYears.GetByIdAsync(schoolId, id, cancellationToken);
        // A failed lookup maps to 404, unlike the other actions, which map failures to 400.
        if (!result.Succeeded)
            return NotFound(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> Update(Guid schoolId, Guid id, UpdateAcademicYearRequest request, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        var result = await _academicYears.UpdateAsync(schoolId, id, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }

    [HttpDelete("{id:guid}")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> Delete(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        // Success gives 204 with no body; failure gives 400 with the service's errors.
        var result = await _academicYears.DeleteAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return NoContent();
    }

    /// <summary>
    /// Seeds missing ClassSubject rows for every (year class × subject of arm)
    /// pair in this year, from an existing mapping within the same year.
    /// Idempotent — safe to re-run; never overwrites or deletes. Admin UX,
    /// explicit trigger only.
    /// </summary>
    [HttpPost("{id:guid}/backfill-class-subjects")]
    [HasPermission("academics.manage")]
    public async Task<IActionResult> BackfillClassSubjects(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        // Success returns the service's Data as the 200 body.
        var result = await _academicYears.BackfillClassSubjectsAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        return Ok(result.Data);
    }
}
