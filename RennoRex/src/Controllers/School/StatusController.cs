/*
 * Exposes one school's public status view and lets a user read, create or remove their own
 * status-page subscription, with all work done by the injected status page service. Each action
 * first runs the base class school access check and returns its result unchanged when it is
 * non-null. The subscription actions then read the caller's id through TryGetUserId and answer
 * Forbid when it cannot be read. Subscriptions are keyed by user id alone, and the two write
 * actions echo the expected new state.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using RalleTo.Application.StatusPage;
using RennoRex.Authorization;

namespace RennoRex.Controllers.School;

[Route("school/{schoolId:guid}/status")]
public class StatusController : SchoolScopedControllerBase
{
    private readonly IStatusPageService _statusPage;

    public StatusController(IStatusPageService statusPage)
    {
        _statusPage = statusPage;
    }

    // GET /school/{schoolId}/status
    [HttpGet]
    public async Task<IActionResult> Get(Guid schoolId, CancellationToken cancellationToken)
    {
        // Runs before the service call, so a caller without access to this school gets the base
        // class's response and no status is fetched.
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // Only the cancellation token is passed, so the result does not vary with schoolId.
        var result = await _statusPage.GetPublicStatusAsync(cancellationToken);
        return Ok(result);
    }

    // GET /school/{schoolId}/status/subscription
    [HttpGet("subscription")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> GetSubscription(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        // A missing or malformed NameIdentifier claim produces 403, not 400 or 401.
        if (!TryGetUserId(out var userId)) return Forbid();

        var isSubscribed = await _statusPage.IsSubscribedAsync(userId, cancellationToken);
        return Ok(new StatusSubscriptionDto(isSubscribed));
    }

    // POST /school/{schoolId}/status/subscription
    [HttpPost("subscription")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> Subscribe(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        if (!TryGetUserId(out var userId)) return Forbid();

        await _statusPage.SubscribeAsync(userId, cancellationToken);
        // Reports true without reading the subscription back, so the body reflects the request
        // rather than a confirmed state.
        return Ok(new StatusSubscriptionDto(true));
    }

    // DELETE /school/{schoolId}/status/subscription
    [HttpDelete("subscription")]
    [HasPermission("school.manage")]
    public async Task<IActionResult> Unsubscribe(Guid schoolId, CancellationToken cancellationToken)
    {
        var accessCheck = CheckSchoolAccess(schoolId);
        if (accessCheck is not null) return accessCheck;

        if (!TryGetUserId(out var userId)) return Forbid();

        await _statusPage.UnsubscribeAsync(userId, cancellationToken);
        return Ok(new StatusSubscriptionDto(false));
    }

    /// <summary>
    /// Returns false when the claim is absent or is not a Guid; userId is then Guid.Empty and must
    /// not be used.
    /// </summary>
    private bool TryGetUserId(out Guid userId) =>
        Guid.TryParse(
            User.FindFirstValue(ClaimTypes.NameIdentifier),
            out userId);
}
