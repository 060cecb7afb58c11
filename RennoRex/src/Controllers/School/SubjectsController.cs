/*
 * Serves one school's subject endpoints under school/{schoolId}/subjects and keeps a per-school
 * cached copy of the unfiltered subject select list. GetSelect reads that cache under the
 * "subjects" key and fills it from the service on a miss. Create, Update and Deactivate each clear
 * the same entry only after the service reports success, so the next unfiltered select reloads
 * current data. Select requests filtered by academic year and class always go to the service and
 * never touch the cache.
 */
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Subjects;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/subjects")]
public class SubjectsController : SchoolScopedControllerBase
{
    private readonly ISubjectService _subjects;
    /// <summary>
    /// Holds select lists keyed by list name and school id; here only the "subjects" entry is read,
    /// written and cleared.
    /// </summary>
    private readonly RennoRex.Caching.ISchoolSelectListCache _selectCache;

    public SubjectsController(ISubjectService subjects, RennoRex.Caching.ISchoolSelectListCache selectCache)
    {
        _subjects = subjects;
        _selectCache = selectCache;
    }

    [HttpPost]
    [Authorization.HasPermission("subjects.manage")]
    public async Task<IActionResult> Create(Guid schoolId, CreateSubjectRequest request, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _subjects.CreateAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { result.Errors });

        // Invalidation follows a successful create only; a failed create returns early and leaves
        // the cached list unchanged.
        await _selectCache.InvalidateAsync("subjects", schoolId, cancellationToken);
        return CreatedAtAction(nameof(GetAll), new { schoolId }, result.Data);
    }

    /// <summary>
    /// No permission attribute is applied here, unlike the other actions, so access rests on
    /// CheckSchoolAccess alone.
    /// </summary>
    [HttpGet("select")]
    public async Task<IActionResult> GetSelect(
        Guid schoolId,
        [FromQuery] Guid? academicYearId,
        [FromQuery] Guid? classRoomId,
        CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        // The two filters must come as a pair: for example, academicYearId given without
        // classRoomId makes true != false, and the request is answered with 400.
        if (academicYearId.HasValue != classRoomId.HasValue)
        {
            return BadRequest(new { errors = new[] { "Academic year and class must be provided together." } });
        }

        // Filtered lists vary by year and class, so they are fetched fresh each time and never
        // stored under the single per-school cache key.
        if (academicYearId.HasValue && classRoomId.HasValue)
        {
            var filtered = await _subjects.GetSelectAsync(schoolId, academicYearId, classRoomId, cancellationToken);
            return Ok(filtered);
        }

        // The cache type argument must match the List<SubjectSelectDto> stored by SetAsync below,
        // or the read cannot return the stored list.
        var cached = await _selectCache.GetAsync<List<SubjectSelectDto>>("subjects", schoolId, cancellationToken);
        if (cached != null)
        {
            return Ok(cached);
        }

        // On a cache miss the unfiltered list is loaded, stored, and then returned.
        var result = await _subjects.GetSelectAsync(schoolId, null, null, cancellationToken);
        await _selectCache.SetAsync("subjects", schoolId, result, cancellationToken);
        return Ok(result);
    }

    [HttpGet]
    [Authorization.HasPermission("subjects.manage")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] string? search = null,
        [FromQuery] bool activeOnly = false,
        CancellationToken cancellationToken = default)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _subjects.GetAllAsync(schoolId, page, pageSize, search, activeOnly, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [Authorization.HasPermission("subjects.manage")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _subjects.GetByIdAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
            return NotFound(new { result.Errors });

        return Ok(result.Data);
    }

    [HttpPut("{id:guid}")]
    [Authorization.HasPermission("subjects.manage")]
    public async Task<IActionResult> Update(Guid schoolId, Guid id, UpdateSubjectRequest request, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _subjects.UpdateAsync(schoolId, id, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { result.Errors });

        // Clearing the cache only after a successful update keeps a renamed or changed subject
        // from being served from the stale list.
        await _selectCache.InvalidateAsync("subjects", schoolId, cancellationToken);
        return Ok(result.Data);
    }

    [HttpPost("{id:guid}/deactivate")]
    [Authorization.HasPermission("subjects.manage")]
    public async Task<IActionResult> Deactivate(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var schoolCheck = CheckSchoolAccess(schoolId);
        if (schoolCheck != null) return schoolCheck;

        var result = await _subjects.DeactivateAsync(schoolId, id, cancellationToken);
        if (!result.Succeeded)
            return NotFound(new { result.Errors });

        // Deactivation also clears the cache, so the subject drops out of the next unfiltered
        // select list if the service lists only active subjects; a failed deactivate returns 404
        // and leaves the cache untouched.
        await _selectCache.InvalidateAsync("subjects", schoolId, cancellationToken);

        return Ok(result.Data);
    }
}
