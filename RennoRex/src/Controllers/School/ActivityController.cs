using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using RennoRex.Filters;
using RalleTo.Application.Activity;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/activity")]
public class ActivityController : SchoolScopedControllerBase
{
    private readonly IActivityFeedService _activity;

    public ActivityController(IActivityFeedService activity)
    {
        _activity = activity;
    }

    // Staff read-only feed of school_activity rows. SchoolAdmin and
    // school.manage holders see the whole school; everyone else sees only
    // their own rows. Every authenticated user can view their own
    // notifications, so there is no HasPermission gate here and
    // SchoolSetupFilter is skipped so the panel works mid-setup.
    [HttpGet]
    [SkipSetupCheck]
    public async Task<IActionResult> GetFeed(
        Guid schoolId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        CancellationToken cancellationToken = default)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        // A token without a guid NameIdentifier gets 403, because the feed is scoped per user.
        if (!TryGetUserId(out var userId))
            return Forbid();

        // The feed scope comes only from CanViewAllActivity; the service gets the flag, not the
        // role or claim.
        var result = await _activity.GetFeedAsync(
            schoolId, userId, CanViewAllActivity, page, pageSize, cancellationToken);
        return Ok(result);
    }

    // Summary (counts + Needs Action cards) for the Overview alerts banner.
    [HttpGet("summary")]
    [SkipSetupCheck]
    public async Task<IActionResult> GetSummary(Guid schoolId, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        if (!TryGetUserId(out var userId))
            return Forbid();

        var result = await _activity.GetSummaryAsync(schoolId, userId, CanViewAllActivity, cancellationToken);
        return Ok(result);
    }

    // Watermark write — marks every notification visible to the caller
    // (unread notifications plus needs_action cards) as read.
    [HttpPost("mark-read")]
    [SkipSetupCheck]
    public async Task<IActionResult> MarkRead(Guid schoolId, CancellationToken cancellationToken)
    {
        var access = CheckSchoolAccess(schoolId);
        if (access != null) return access;

        if (!TryGetUserId(out var userId))
            return Forbid();

        // Only the user id is passed, with no schoolId, so the scope of the read watermark is
        // whatever the service ties to the user.
        await _activity.MarkAllReadAsync(userId, cancellationToken);
        return NoContent();
    }

    private bool TryGetUserId(out Guid userId)
    {
        return Guid.TryParse(
            User.FindFirstValue(ClaimTypes.NameIdentifier),
            out userId);
    }

    /// <summary>
    /// Either the SchoolAdmin role or an exact permission claim of school.manage grants the
    /// school-wide view; a single match is enough.
    /// </summary>
    private bool CanViewAllActivity =>
        User.IsInRole("SchoolAdmin") || User.HasClaim("permission", "school.manage");
}
