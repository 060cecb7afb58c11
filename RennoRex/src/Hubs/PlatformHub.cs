using RalleTo.Application.Common;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace RennoRex.Hubs;

/// <summary>
/// Platform-console connections. Sub-admins connect with their own JWT and join
/// the "platform" group, so anything that changes console data pushes an
/// instant refresh.
/// </summary>
[Authorize(AuthenticationSchemes = "renvovex.console")]
public class PlatformHub : Hub
{
    public const string Group = "platform";

    private readonly IPresenceTracker _presence;
    private readonly INotificationBroadcaster _broadcaster;

    public PlatformHub(IPresenceTracker presence, INotificationBroadcaster broadcaster)
    {
        _presence = presence;
        _broadcaster = broadcaster;
    }

    public override async Task OnConnectedAsync()
    {
        // Joining happens before presence is touched, so this connection also receives the
        // active-user count it triggers.
        await Groups.AddToGroupAsync(Context.ConnectionId, Group);
        await TouchPresenceAndBroadcastAsync();
        await base.OnConnectedAsync();
    }

    /// <summary>
    /// Called by clients to refresh presence; unlike connecting, it does not rebroadcast the count.
    /// </summary>
    public Task Heartbeat() => _presence.TouchAsync("renvovex.console", PresenceUserId);

    /// <summary>
    /// Without a user identifier, each connection counts as a separate presence entry.
    /// </summary>
    private string PresenceUserId => Context.UserIdentifier ?? Context.ConnectionId;

    private async Task TouchPresenceAndBroadcastAsync()
    {
        await _presence.TouchAsync("renvovex.console", PresenceUserId);
        await _broadcaster.NotifyActiveUsersAsync(await _presence.CountAsync());
    }
}
