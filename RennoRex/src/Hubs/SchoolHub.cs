using RalleTo.Application.Common;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace RennoRex.Hubs;

/// <summary>
/// Connections from authenticated school users (desk). Each connection joins
/// its school's group, so a data change pushes an instant refresh instead of
/// the client polling. Every connection also joins "schools:all" to hear about
/// changes that concern all schools.
/// </summary>
[Authorize(AuthenticationSchemes = "renvovex.desk")]
public class SchoolHub : Hub
{
    public const string AllSchoolsGroup = "schools:all";

    private readonly IPresenceTracker _presence;
    private readonly INotificationBroadcaster _broadcaster;

    public SchoolHub(IPresenceTracker presence, INotificationBroadcaster broadcaster)
    {
        _presence = presence;
        _broadcaster = broadcaster;
    }

    public static string SchoolGroup(Guid schoolId) => $"school:{schoolId}";

    public override async Task OnConnectedAsync()
    {
        var schoolClaim = Context.User?.FindFirst("school_id")?.Value;
        // A missing or non-GUID school_id claim only skips the school group; the connection still
        // joins the all-schools group below.
        if (Guid.TryParse(schoolClaim, out var schoolId))
            await Groups.AddToGroupAsync(Context.ConnectionId, SchoolGroup(schoolId));

        await Groups.AddToGroupAsync(Context.ConnectionId, AllSchoolsGroup);

        // Presence is keyed by the "renvovex.desk" scheme name, matching the label the other hubs
        // use for their own schemes.
        await _presence.TouchAsync("renvovex.desk", PresenceUserId);
        await _broadcaster.NotifyActiveUsersAsync(await _presence.CountAsync());
        await base.OnConnectedAsync();
    }

    public Task Heartbeat() => _presence.TouchAsync("renvovex.desk", PresenceUserId);

    /// <summary>
    /// Falls back to the connection id, so anonymous-identifier connections are tracked per
    /// connection.
    /// </summary>
    private string PresenceUserId => Context.UserIdentifier ?? Context.ConnectionId;
}
