/*
 * Serves a student's announcement feed to a parent. Every action first calls
 * ParentAccessGuard.AuthorizeAsync with the database context, the current parent and the route's
 * student. A null result ends the request with 404 "Student not found." before the announcement
 * service is touched. Otherwise the returned school id is passed on with the student and parent
 * ids. The read actions return the service output directly, and both mark actions return 204.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Announcements;
using RalleTo.Application.Common;
using RalleTo.Application.ParentApp;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.ParentApp;

[Route("parentapp/{studentId:guid}/announcements")]
public class ParentAnnouncementsController(
    IApplicationDbContext db,
    IAnnouncementService announcements) : ParentScopedControllerBase
{
    /// <summary>
    /// The database context is used only to hand to the access guard; announcement reads and writes
    /// go through the announcement service.
    /// </summary>
    private readonly IApplicationDbContext _db = db;
    private readonly IAnnouncementService _announcements = announcements;

    [HttpGet]
    public async Task<IActionResult> GetAll(Guid studentId, CancellationToken cancellationToken)
    {
        // The guard must run first because the service calls need the school id it returns;
        // without it there is no school to scope the query to.
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null)
            return NotFound(new { errors = new[] { "Student not found." } });

        var items = await _announcements.GetForStudentAsync(schoolId.Value, studentId, CurrentParentId, cancellationToken);
        return Ok(items);
    }

    [HttpGet("page")]
    public async Task<IActionResult> GetPage(
        Guid studentId,
        [FromQuery] int page,
        [FromQuery] int pageSize,
        [FromQuery] AnnouncementCategory? category,
        CancellationToken cancellationToken)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null)
            return NotFound(new { errors = new[] { "Student not found." } });

        // Missing query values bind as 0, so zeros are replaced with page 1 and a size of 20; for
        // example, ?page=3 alone asks for page 3 of 20 items, while negative values pass through
        // as given.
        var result = await _announcements.GetForStudentPagedAsync(
            schoolId.Value,
            studentId,
            CurrentParentId,
            page == 0 ? 1 : page,
            pageSize == 0 ? 20 : pageSize,
            category,
            cancellationToken);
        return Ok(result);
    }

    [HttpGet("unread-count")]
    public async Task<IActionResult> GetUnreadCount(Guid studentId, CancellationToken cancellationToken)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null)
            return NotFound(new { errors = new[] { "Student not found." } });

        // The count is wrapped as an object with a count property instead of being returned as a
        // bare number.
        var count = await _announcements.GetUnreadCountForStudentAsync(schoolId.Value, studentId, CurrentParentId, cancellationToken);
        return Ok(new { count });
    }

    [HttpPost("mark-read")]
    public async Task<IActionResult> MarkRead(
        Guid studentId,
        MarkAnnouncementsReadRequest request,
        CancellationToken cancellationToken)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null)
            return NotFound(new { errors = new[] { "Student not found." } });

        // The ids from the request body go to the service as given; the request is not validated
        // here.
        await _announcements.MarkAnnouncementsReadAsync(
            schoolId.Value,
            studentId,
            CurrentParentId,
            request.AnnouncementIds,
            cancellationToken);

        // 204 is returned once the call completes, with no report of how many announcements were
        // changed.
        return NoContent();
    }

    [HttpPost("mark-all-read")]
    public async Task<IActionResult> MarkAllRead(Guid studentId, CancellationToken cancellationToken)
    {
        var schoolId = await ParentAccessGuard.AuthorizeAsync(_db, CurrentParentId, studentId, cancellationToken);
        if (schoolId is null)
            return NotFound(new { errors = new[] { "Student not found." } });

        // Unlike MarkRead, no id list is sent; the service decides which announcements count as
        // all for this student and parent.
        await _announcements.MarkAllAnnouncementsReadAsync(schoolId.Value, studentId, CurrentParentId, cancellationToken);
        return NoContent();
    }
}
