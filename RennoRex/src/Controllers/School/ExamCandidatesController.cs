/*
 * Serves a school's exam candidate records: filtered paged history, single lookups, bulk marking,
 * editing subjects and index numbers, confirmation, removal and downloads. Every action checks
 * school access first and returns the base class's non-null result directly before calling
 * IExamCandidateService. Read actions list five alternative permissions and write actions list
 * three, and every write passes CurrentActor to the service. Failed results become 400 with an
 * errors array, except in GetById, which returns 404. The class-list and bulk-download routes send
 * the returned bytes as a PDF file.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.ExamCandidates;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/exam-candidates")]
public class ExamCandidatesController : SchoolScopedControllerBase
{
    private readonly IExamCandidateService _examCandidates;

    public ExamCandidatesController(IExamCandidateService examCandidates) => _examCandidates = examCandidates;

    /// <summary>
    /// Read endpoints list enrollment and academics permissions alongside examcandidates.view, so
    /// the permission set is broader than the exam-candidate ones alone.
    /// </summary>
    [HttpGet]
    [HasAnyPermission("examcandidates.view", "examcandidates.manage", "enrollments.view", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> GetHistory(
        Guid schoolId,
        [FromQuery] Guid? academicYearId,
        [FromQuery] Guid? classRoomId,
        [FromQuery] string? status,
        [FromQuery] string? search,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        // Status arrives as a string and is parsed case-insensitively. A null, empty or
        // unrecognised value yields null rather than a 400. Enum.TryParse also accepts numeric
        // text, so a value such as "3" becomes that enum number even when no member has it.
        ExamCandidateRegistrationStatus? registrationStatus = Enum.TryParse<ExamCandidateRegistrationStatus>(status, true, out var parsed)
            ? parsed
            : null;

        // The separate query-string values are folded into one ExamCandidateQuery; page and
        // pageSize keep their defaults of 1 and 20 when omitted and are passed on unchecked.
        var query = new ExamCandidateQuery
        {
            AcademicYearId = academicYearId,
            ClassRoomId = classRoomId,
            Status = registrationStatus,
            Search = search,
            Page = page,
            PageSize = pageSize
        };

        var result = await _examCandidates.GetHistoryAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [HasAnyPermission("examcandidates.view", "examcandidates.manage", "enrollments.view", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> GetById(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _examCandidates.GetByIdAsync(schoolId, id, cancellationToken);
        // A failed lookup is reported as 404, unlike the 400 the other actions use.
        return result.Succeeded ? Ok(result.Data) : NotFound(new { errors = result.Errors });
    }

    /// <summary>
    /// Write endpoints drop the two view permissions and keep the three manage permissions.
    /// </summary>
    [HttpPost("bulk-mark")]
    [HasAnyPermission("examcandidates.manage", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> BulkMark(Guid schoolId, BulkMarkCandidatesRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _examCandidates.BulkMarkAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}/subjects")]
    [HasAnyPermission("examcandidates.manage", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> UpdateSubjects(Guid schoolId, Guid id, UpdateSubjectsRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _examCandidates.UpdateSubjectsAsync(schoolId, id, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPut("{id:guid}/index-number")]
    [HasAnyPermission("examcandidates.manage", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> SetIndexNumber(Guid schoolId, Guid id, SetIndexNumberRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _examCandidates.SetIndexNumberAsync(schoolId, id, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("{id:guid}/confirm")]
    [HasAnyPermission("examcandidates.manage", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> Confirm(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _examCandidates.ConfirmAsync(schoolId, id, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpDelete("{id:guid}")]
    [HasAnyPermission("examcandidates.manage", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> Remove(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _examCandidates.RemoveAsync(schoolId, id, CurrentActor, cancellationToken);
        // A successful removal returns 204 with no body.
        return result.Succeeded ? NoContent() : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("{id:guid}/download")]
    [HasAnyPermission("examcandidates.view", "examcandidates.manage", "enrollments.view", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> Download(Guid schoolId, Guid id, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        // Unlike ClassList and BulkDownload, this returns the service's data as an ordinary 200
        // response body, not as file bytes.
        var result = await _examCandidates.GetDownloadUrlAsync(schoolId, id, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet("class-list")]
    [HasAnyPermission("examcandidates.view", "examcandidates.manage", "enrollments.view", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> ClassList(
        Guid schoolId,
        [FromQuery] Guid classRoomId,
        [FromQuery] Guid academicYearId,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _examCandidates.GetClassListAsync(schoolId, classRoomId, academicYearId, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // The null-forgiving operator assumes Data is set whenever Succeeded is true; otherwise
        // reading file.Content throws.
        var file = result.Data!;
        // Passing FileName makes ASP.NET Core send a Content-Disposition attachment header, so the
        // client saves the PDF under that name.
        return File(file.Content, "application/pdf", file.FileName);
    }

    [HttpGet("bulk-download")]
    [HasAnyPermission("examcandidates.view", "examcandidates.manage", "enrollments.view", "enrollments.manage", "academics.manage")]
    public async Task<IActionResult> BulkDownload(
        Guid schoolId,
        [FromQuery] List<Guid> ids,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        // ids is bound from repeated ids keys in the query string and forwarded as-is; the service
        // builds the single PDF returned below.
        var result = await _examCandidates.GetBulkDownloadAsync(schoolId, ids, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        var file = result.Data!;
        // Uses the same download handling as ClassList: a success is assumed to carry Data, which
        // is sent as a PDF attachment.
        return File(file.Content, "application/pdf", file.FileName);
    }
}
