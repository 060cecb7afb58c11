/*
 * Lets a signed-in platform admin page through their own notification feed, read a summary and
 * mark everything read. Each action first resolves the admin's id from the NameIdentifier claim
 * through TryGetAdminId and returns 403 if the claim is missing or not a GUID. The service is
 * therefore only called with an id taken from the token, never from the request.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformNotifications;

namespace RennoRex.Controllers.Platform;

/// <summary>
/// The platform-side notification feed. Every signed-in
/// platform admin can read and mark their own feed.
/// </summary>
[ApiController]
[Route("platform/notifications")]
[RennoRex.Authorization.AuthorizePlatform]
public class PlatformNotificationsController : ControllerBase
{
    private readonly IPlatformNotificationFeedService _notifications;
    public PlatformNotificationsController(IPlatformNotificationFeedService notifications)
    {
        _notifications = notifications;
    }

    [HttpGet]
    public async Task<IActionResult> GetFeed(
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 20,
        [FromQuery] string[]? kinds = null,
        CancellationToken cancellationToken = default)
    {
        if (!TryGetAdminId(out var adminId))
            return Forbid();

        // The optional kinds filter is passed last, after the token, and binds from repeated query
        // keys such as kinds=a&kinds=b.
        var result = await _notifications.GetFeedAsync(adminId, page, pageSize, cancellationToken, kinds);
        return Ok(result);
    }

    [HttpGet("summary")]
    public async Task<IActionResult> GetSummary(CancellationToken cancellationToken)
    {
        if (!TryGetAdminId(out var adminId))
            return Forbid();

        var summary = await _notifications.GetSummaryAsync(adminId, cancellationToken);
        return Ok(summary);
    }

    [HttpPost("mark-read")]
    public async Task<IActionResult> MarkRead(CancellationToken cancellationToken)
    {
        if (!TryGetAdminId(out var adminId))
            return Forbid();

        // Marks the whole feed read, with no way to pick single items, and returns 204 with no
        // body.
        await _notifications.MarkAllReadAsync(adminId, cancellationToken);
        return NoContent();
    }

    private bool TryGetAdminId(out Guid adminId)
        => Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out adminId);
}
