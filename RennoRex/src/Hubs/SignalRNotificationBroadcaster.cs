/*
 * Pushes client messages through the three hub contexts to the groups those hubs join on connect.
 * "refresh" goes to one school, to all schools, to the platform console or to parents of given
 * students. The active-user count goes to the console, and an SMS balance goes to one school.
 * Group names come from the hubs' own helpers and constants, so the sender and the joining code
 * cannot drift apart.
 */
using RalleTo.Application.Common;

using Microsoft.AspNetCore.SignalR;

namespace RennoRex.Hubs;

public class SignalRNotificationBroadcaster : INotificationBroadcaster
{
    private const string RefreshMethod = "refresh";
    private const string ActiveUsersMethod = "activeUsers";
    private const string SmsBalanceMethod = "smsBalanceUpdated";

    private readonly IHubContext<SchoolHub> _schoolHub;
    private readonly IHubContext<PlatformHub> _platformHub;
    private readonly IHubContext<ParentHub> _parentHub;

    public SignalRNotificationBroadcaster(
        IHubContext<SchoolHub> schoolHub,
        IHubContext<PlatformHub> platformHub,
        IHubContext<ParentHub> parentHub)
    {
        _schoolHub = schoolHub;
        _platformHub = platformHub;
        _parentHub = parentHub;
    }

    /// <summary>
    /// Reaches only desk connections whose "school_id" claim parsed when SchoolHub joined them to
    /// that group.
    /// </summary>
    public Task NotifySchoolAsync(Guid schoolId, CancellationToken cancellationToken = default) =>
        _schoolHub.Clients.Group(SchoolHub.SchoolGroup(schoolId)).SendAsync(RefreshMethod, cancellationToken);

    public Task NotifyAllSchoolsAsync(CancellationToken cancellationToken = default) =>
        _schoolHub.Clients.Group(SchoolHub.AllSchoolsGroup).SendAsync(RefreshMethod, cancellationToken);

    public Task NotifyPlatformAsync(CancellationToken cancellationToken = default) =>
        _platformHub.Clients.Group(PlatformHub.Group).SendAsync(RefreshMethod, cancellationToken);

    /// <summary>
    /// Each id maps to a ParentHub.StudentGroup name. ParentHub adds a connection to such a group
    /// only after ParentAccessGuard confirms the link, so only linked parents receive the refresh.
    /// </summary>
    public Task NotifyStudentsAsync(IEnumerable<Guid> studentIds, CancellationToken cancellationToken = default)
    {
        // With no students there is nobody to reach, so skip the dispatch.
        var groups = studentIds.Select(ParentHub.StudentGroup).ToList();
        return groups.Count == 0
            ? Task.CompletedTask
            : _parentHub.Clients.Groups(groups).SendAsync(RefreshMethod, cancellationToken);
    }

    /// <summary>
    /// The hubs call this on every connect with the tracker's current count, and only console
    /// connections receive it.
    /// </summary>
    public Task NotifyActiveUsersAsync(int count, CancellationToken cancellationToken = default) =>
        _platformHub.Clients.Group(PlatformHub.Group).SendAsync(ActiveUsersMethod, count, cancellationToken);

    public Task NotifySmsBalanceAsync(Guid schoolId, int balance, CancellationToken cancellationToken = default) =>
        _schoolHub.Clients.Group(SchoolHub.SchoolGroup(schoolId)).SendAsync(SmsBalanceMethod, balance, cancellationToken);
}
