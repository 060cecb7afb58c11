/*
 * Serves a school's announcements: a paged listing that can be narrowed by category, creation, AI
 * drafting, a recipient-count preview, and status changes. Each action runs CheckSchoolAccess
 * first and returns its non-null result unchanged before IAnnouncementService is called. Write
 * actions pass CurrentActor from the base controller to the service, and failed results become 400
 * with the service's Errors while successes return Data.
 */
using Microsoft.AspNetCore.Mvc;
using RennoRex.Authorization;
using RalleTo.Application.Announcements;
using RalleTo.Domain.Enums;

namespace RennoRex.Controllers.School;

// ---------------------------------------------------------------------------
// SCHOOL SCOPE - announcements (manage)

[Route("school/{schoolId:guid}/announcements")]
public class AnnouncementsController : SchoolScopedControllerBase
{
    private readonly IAnnouncementService _announcements;

    public AnnouncementsController(IAnnouncementService announcements)
    {
        _announcements = announcements;
    }

    [HttpGet]
    [HasPermission("announcements.view")]
    public async Task<IActionResult> GetAll(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] AnnouncementCategory? category = null,
        CancellationToken cancellationToken = default)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        // Query-string values are packed into an AnnouncementQuery as given: page 1 and size 20
        // apply when they are omitted, and a missing category is passed on as null.
        var query = new AnnouncementQuery { Page = page, PageSize = pageSize, Category = category };
        var result = await _announcements.GetAllAsync(schoolId, query, cancellationToken);
        // Returned without a success check, so whatever the service produces is the response body.
        return Ok(result);
    }

    [HttpPost]
    [HasPermission("announcements.manage")]
    public async Task<IActionResult> Create(
        Guid schoolId,
        CreateAnnouncementRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        // CurrentActor goes to the service with the request, and Succeeded is checked before Data
        // is read.
        var result = await _announcements.CreateAsync(schoolId, request, CurrentActor, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { result.Errors });

        return Ok(result.Data);
    }

    // AI-drafted announcement; requires the AI drafting feature.
    [HttpPost("draft")]
    [HasPermission("announcements.manage")]
    [RequireFeature(RalleTo.Domain.Enums.SchoolFeature.AiDrafting)]
    public async Task<IActionResult> Draft(
        Guid schoolId,
        DraftAnnouncementRequest request,
        CancellationToken cancellationToken)
    {
        // Same access-then-delegate pattern as Create, and a drafting failure is reported as a 400
        // like any other rejected request.
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var result = await _announcements.DraftAsync(schoolId, request, CurrentActor, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { result.Errors });

        return Ok(result.Data);
    }

    /// <summary>
    /// The query type is bound with [FromQuery], so each of its properties is read from the
    /// query-string key of the same name. Although this is a read, it needs announcements.manage
    /// rather than announcements.view.
    /// </summary>
    [HttpGet("recipient-count")]
    [HasPermission("announcements.manage")]
    public async Task<IActionResult> GetRecipientCount(
        Guid schoolId,
        [FromQuery] AnnouncementRecipientCountQuery query,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        var result = await _announcements.GetRecipientCountAsync(schoolId, query, cancellationToken);
        return Ok(result);
    }

    [HttpPatch("{announcementId:guid}/status")]
    [HasPermission("announcements.manage")]
    public async Task<IActionResult> SetStatus(
        Guid schoolId,
        Guid announcementId,
        SetAnnouncementStatusRequest request,
        CancellationToken cancellationToken)
    {
        if (CheckSchoolAccess(schoolId) is { } denied) return denied;

        // The school id and the announcement id both come from the route, and the body supplies
        // only the requested status change.
        var result = await _announcements.SetStatusAsync(schoolId, announcementId, request, CurrentActor, cancellationToken);
        if (!result.Succeeded) return BadRequest(new { result.Errors });

        return Ok(result.Data);
    }
}
