/*
 * Exposes school-scoped HTTP endpoints for enrolling a student, bulk promoting, graduating and
 * withdrawing students, moving them between classes, and listing enrollments. Each action first
 * passes the route's schoolId to CheckSchoolAccess from the base class and returns that result
 * unchanged when it is non-null. Only when that result is null does the action call
 * IEnrollmentService and map what the service returns to an HTTP response. Write actions turn a
 * failed result into 400 with an errors array.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Enrollments;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

/// <summary>
/// The {schoolId:guid} constraint means a request whose school segment is not a GUID matches none
/// of these actions.
/// </summary>
[Route("school/{schoolId:guid}/enrollments")]
public class EnrollmentsController : SchoolScopedControllerBase
{
    private readonly IEnrollmentService _enrollments;

    public EnrollmentsController(IEnrollmentService enrollments) => _enrollments = enrollments;

    [HttpPost]
    [HasPermission("enrollments.manage")]
    public async Task<IActionResult> Enroll(Guid schoolId, EnrollStudentRequest request, CancellationToken cancellationToken)
    {
        // The `is { }` pattern matches any non-null value, so a non-null access result ends the
        // request before the service is called.
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _enrollments.EnrollAsync(schoolId, request, cancellationToken);
        if (!result.Succeeded)
            return BadRequest(new { errors = result.Errors });

        // Answers 201 with the enrolled data as the body, but the Location header is built from
        // GetAll's route with only schoolId, so it points at the school's enrollment list and not
        // at the new record.
        return CreatedAtAction(nameof(GetAll), new { schoolId }, result.Data);
    }

    [HttpPost("promote")]
    [HasPermission("enrollments.manage")]
    public async Task<IActionResult> BulkPromote(Guid schoolId, BulkPromoteRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _enrollments.BulkPromoteAsync(schoolId, request, cancellationToken);
        // Bulk operations send an empty 200 on success, unlike ChangeClass, which returns
        // result.Data.
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("graduate")]
    [HasPermission("enrollments.manage")]
    public async Task<IActionResult> BulkGraduate(Guid schoolId, BulkGraduateRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _enrollments.BulkGraduateAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("withdraw")]
    [HasPermission("enrollments.manage")]
    public async Task<IActionResult> BulkWithdraw(Guid schoolId, BulkWithdrawRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        var result = await _enrollments.BulkWithdrawAsync(schoolId, request, cancellationToken);
        return result.Succeeded ? Ok() : BadRequest(new { errors = result.Errors });
    }

    [HttpPost("change-class")]
    [HasPermission("enrollments.manage")]
    public async Task<IActionResult> ChangeClass(Guid schoolId, ChangeClassRequest request, CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        // ChangeClass is the only action in this controller that passes CurrentActor to the
        // service.
        var result = await _enrollments.ChangeClassAsync(schoolId, request, CurrentActor, cancellationToken);
        return result.Succeeded ? Ok(result.Data) : BadRequest(new { errors = result.Errors });
    }

    [HttpGet]
    [HasPermission("enrollments.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] StudentSearchCategory? searchCategory = null,
        [FromQuery] string? searchTerm = null,
        [FromQuery] Guid? academicYear = null,
        [FromQuery] Guid? classRoom = null,
        [FromQuery] EnrollmentStatus? status = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } forbidden) return forbidden;

        // Query values are forwarded as bound, with page defaulting to 1 and pageSize to 20; the
        // controller does no range checks and sends the service's return as 200 without a success
        // test.
        var result = await _enrollments.GetAllAsync(
            schoolId, page, pageSize, searchCategory, searchTerm, academicYear, classRoom, status, cancellationToken);
        return Ok(result);
    }
}
