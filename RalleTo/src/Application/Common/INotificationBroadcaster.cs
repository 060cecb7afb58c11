namespace RalleTo.Application.Common;

public interface INotificationBroadcaster
{
    /// <summary>Send SchoolChanged event to all connected users of the given school.</summary>
    Task NotifySchoolAsync(Guid schoolId, CancellationToken cancellationToken = default);

    /// <summary>Send SchoolChanged event to users of all school-scoped accounts (lists every school).</summary>
    Task NotifyAllSchoolsAsync(CancellationToken cancellationToken = default);

    /// <summary>Send SchoolChanged event to all platform users.</summary>
    Task NotifyPlatformAsync(CancellationToken cancellationToken = default);

    /// <summary>Send NoticeChanged event to parents linked to the learners.</summary>
    Task NotifyStudentsAsync(IEnumerable<Guid> studentIds, CancellationToken cancellationToken = default);

    /// <summary>Tell platform admins the current number of users online.</summary>
    Task NotifyActiveUsersAsync(int count, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tell a school's admins their SMS balance just changed (credit or debit). Carries the new
    /// balance in the event payload.
    /// </summary>
    Task NotifySmsBalanceAsync(Guid schoolId, int balance, CancellationToken cancellationToken = default);
}
