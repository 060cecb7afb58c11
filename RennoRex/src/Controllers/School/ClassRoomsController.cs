/*
 * Serves class endpoints for a school and starts or polls bulk report-card jobs for one class.
 * Every action returns the CheckSchoolAccess result when it is non-null, before touching any
 * service. The select list of classes is cached per school under the "classes" key. GetSelect
 * reads through that cache, and Create and Update clear the entry after a successful write so the
 * next read refetches.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RennoRex.Caching;
using RalleTo.Application.ClassRooms;
using RalleTo.Application.Students;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/classes")]
public class ClassRoomsController : SchoolScopedControllerBase
{
    private readonly IClassRoomService _classRooms;
    /// <summary>
    /// The cache is addressed by a key name plus school id, so writes must invalidate the same
    /// "classes" key that GetSelect reads.
    /// </summary>
    private readonly ISchoolSelectListCache _selectCache;
    private readonly IClassReportCardBulkJobService _reportCardJobs;

    public ClassRoomsController(
        IClassRoomService classRooms,
        ISchoolSelectListCache selectCache,
        IClassReportCardBulkJobService reportCardJobs)
    {
        _classRooms = classRooms;
        _selectCache = selectCache;
        _reportCardJobs = reportCardJobs;
    }

    [HttpPost]
    [HasPermission("classes.manage")]
    public async Task<IActionResult> Create(Guid schoolId, CreateClassRoomRequest request, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;

        var result = await _classRooms.CreateAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { result.Errors });

        // Invalidation runs only after success, so a failed create leaves the cached list as it
        // was. CreatedAtAction points at GetAll, so the Location header names the school's class
        // list, not the new class.
        await _selectCache.InvalidateAsync("classes", schoolId, cancellationToken);
        return CreatedAtAction(nameof(GetAll), new { schoolId }, result.Data);
    }

    /// <summary>
    /// No permission attribute is applied, so any caller who passes the school access check can
    /// fetch this list.
    /// </summary>
    [HttpGet("select")]
    public async Task<IActionResult> GetSelect(Guid schoolId, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;

        // A cache hit returns at once; on a miss the service list is fetched and stored for the
        // school. An empty list is not null, so once stored it still counts as a hit.
        var cached = await _selectCache.GetAsync<List<ClassRoomSelectDto>>("classes", schoolId, cancellationToken);
        if (cached is not null)
            return Ok(cached);

        var result = await _classRooms.GetSelectAsync(schoolId, cancellationToken);
        await _selectCache.SetAsync("classes", schoolId, result, cancellationToken);
        return Ok(result);
    }

    [HttpGet]
    [HasPermission("classes.view")]
    public async Task<IActionResult> GetAll(Guid schoolId, [FromQuery] int page = 1, [FromQuery] int pageSize = 20, CancellationToken cancellationToken = default)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;

        var result = await _classRooms.GetAllAsync(schoolId, page, pageSize, cancellationToken);
        // The paged result is returned as is, with no success check.
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasPermission("classes.view")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;

        var result = await _classRooms.GetByIdAsync(schoolId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }

    [HttpPut("{id:guid}")]
    [HasPermission("classes.manage")]
    public async Task<IActionResult> Update(Guid schoolId, Guid id, UpdateClassRoomRequest request, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;

        var result = await _classRooms.UpdateAsync(schoolId, id, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { result.Errors });

        // Clearing the entry here stops GetSelect from serving the pre-update list.
        await _selectCache.InvalidateAsync("classes", schoolId, cancellationToken);
        return Ok(result.Data);
    }

    [HttpPost("{id:guid}/report-cards/jobs")]
    [HasPermission("assessments.view")]
    public async Task<IActionResult> EnqueueClassReportCards(
        Guid schoolId,
        Guid id,
        [FromQuery] Guid academicYearId,
        [FromQuery] Guid termId,
        CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;

        // Expects the NameIdentifier claim to hold a GUID; Guid.Parse throws if it is absent or
        // malformed. The actor name falls back to "Admin" when the Name claim is missing.
        var requestedBy = Guid.Parse(User.FindFirstValue(ClaimTypes.NameIdentifier)!);
        var actor = User.FindFirstValue(ClaimTypes.Name) ?? "Admin";

        var result = await _reportCardJobs.EnqueueAsync(schoolId, id, academicYearId, termId, requestedBy, actor, cancellationToken);
        // Success returns 202 Accepted with the job data, and the client can then poll
        // GetClassReportCardJob with the job id. Failure maps to 404.
        return result.Succeeded
            ? Accepted(result.Data)
            : NotFound(new { result.Errors });
    }

    [HttpGet("{id:guid}/report-cards/jobs/{jobId:guid}")]
    [HasPermission("assessments.view")]
    public async Task<IActionResult> GetClassReportCardJob(Guid schoolId, Guid id, Guid jobId, CancellationToken cancellationToken)
    {
        var r = CheckSchoolAccess(schoolId);
        if (r is not null) return r;

        // The status is looked up by school id and job id.
        var result = await _reportCardJobs.GetStatusAsync(schoolId, jobId, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : NotFound(new { result.Errors });
    }
}
