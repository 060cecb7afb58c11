using RalleTo.Application.Common;
using RalleTo.Application.ParentApp;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace RennoRex.Hubs;

/// <summary>
/// Live refresh for the parent portal. Parents connect with the
/// <c>renvovex.portal</c> JWTs and join a per-student group so a school changing a
/// score pushes to that family. Connections that can't be tied to a valid
/// parent/student link get no group membership and simply receive nothing.
/// </summary>
[Authorize(AuthenticationSchemes = "renvovex.portal")]
public class ParentHub : Hub
{
    private readonly IApplicationDbContext _db;
    private readonly IPresenceTracker _presence;
    private readonly INotificationBroadcaster _broadcaster;

    public ParentHub(IApplicationDbContext db, IPresenceTracker presence, INotificationBroadcaster broadcaster)
    {
        _db = db;
        _presence = presence;
        _broadcaster = broadcaster;
    }

    public static string StudentGroup(Guid studentId) => $"student:{studentId}";

    /// <summary>
    /// Group membership is granted only when both the parent claim and the studentId query value
    /// parse as GUIDs and the link check passes; otherwise the connection stays connected but joins
    /// no group.
    /// </summary>
    public override async Task OnConnectedAsync()
    {
        var parentIdClaim = Context.User?.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
        var studentIdParam = Context.GetHttpContext()?.Request.Query["studentId"].ToString();

        if (Guid.TryParse(parentIdClaim, out var parentId) &&
            Guid.TryParse(studentIdParam, out var studentId))
        {
            // Only subscribe to a student the parent is actually linked to.
            var linked = await ParentAccessGuard.AuthorizeAsync(_db, parentId, studentId, Context.ConnectionAborted);
            if (linked is not null)
                await Groups.AddToGroupAsync(Context.ConnectionId, StudentGroup(studentId));
        }

        // Presence is recorded and the active-user count broadcast regardless of whether a student
        // group was joined.
        await _presence.TouchAsync("renvovex.portal", PresenceUserId);
        await _broadcaster.NotifyActiveUsersAsync(await _presence.CountAsync());
        await base.OnConnectedAsync();
    }

    /// <summary>
    /// Clients call this periodically to keep their presence entry fresh between connects.
    /// </summary>
    public Task Heartbeat() => _presence.TouchAsync("renvovex.portal", PresenceUserId);

    /// <summary>
    /// Falls back to the connection id when no user identifier exists, so such users are counted
    /// per connection rather than per person.
    /// </summary>
    private string PresenceUserId => Context.UserIdentifier ?? Context.ConnectionId;
}
