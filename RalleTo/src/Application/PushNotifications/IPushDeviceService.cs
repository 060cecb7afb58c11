using RalleTo.Application.Common;

namespace RalleTo.Application.PushNotifications;

/// <summary>
/// Registration and lookup of the devices a school can send a push notification to.
/// Registration is keyed by a globally unique token, so a token
/// already registered to a different principal is blocked rather than silently
/// transferred; re-registering the same principal+token reactivates it and refreshes
/// platform/device metadata in place rather than duplicating the row. The
/// audience-resolution methods cover recipient resolution
/// — a feature job (announcements, finance alerts, and so on) picks the matching
/// method and passes the result straight to <c>IPushSender.SendAsync</c>.
/// </summary>
public interface IPushDeviceService
{
    /// <param name="request">The device's FCM token and meta; must be verified for this school.</param>
    Task<PushDeviceDto> RegisterForSchoolUserAsync(Guid schoolUserId, RegisterPushDeviceRequest request, CancellationToken cancellationToken = default);
    /// <param name="request">The device's FCM token and meta; must be verified for this school.</param>
    Task<PushDeviceDto> RegisterForParentAsync(Guid parentId, RegisterPushDeviceRequest request, CancellationToken cancellationToken = default);

    /// <returns><see cref="AppErrorCode.NotFound"/> if the device doesn't exist (or is already
    /// inactive); <see cref="AppErrorCode.Forbidden"/> if it belongs to a different user.</returns>
    Task<Result> DeactivateForSchoolUserAsync(Guid schoolUserId, Guid deviceId, CancellationToken cancellationToken = default);
    /// <inheritdoc cref="DeactivateForSchoolUserAsync"/>
    Task<Result> DeactivateForParentAsync(Guid parentId, Guid deviceId, CancellationToken cancellationToken = default);

    /// <summary>Idempotent; a no-op if no matching active row exists.</summary>
    Task DeactivateByTokenForSchoolUserAsync(Guid schoolUserId, string fcmToken, CancellationToken cancellationToken = default);
    /// <inheritdoc cref="DeactivateByTokenForSchoolUserAsync"/>
    Task DeactivateByTokenForParentAsync(Guid parentId, string fcmToken, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk-deactivates every active device belonging to <paramref name="schoolUserId"/>,
    /// of either platform. Used on sign-out to retire a session's push registrations.
    /// </summary>
    Task DeactivateAllForSchoolUserAsync(Guid schoolUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tokens of every <c>SchoolUser</c> in <paramref name="schoolId"/> currently granted
    /// <paramref name="permission"/>, for either platform. Touches <c>LastSeenOn</c> on the
    /// returned rows, same as every other token-listing method here.
    /// </summary>
    Task<IReadOnlyList<string>> GetActiveTokensForSchoolAsync(Guid schoolId, string permission, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tokens of one specific <c>SchoolUser</c>'s own active devices, regardless of what
    /// permissions that user currently holds. Used for notifications about that user's
    /// own account/security events (e.g. <c>SubscriptionEmails</c>'s ongoing expiry
    /// reminders, where the recipient may no longer carry any subscription-related
    /// grant) rather than for fan-out to every grant-holder (which is
    /// <see cref="GetActiveTokensForSchoolAsync"/>) or everyone in a school regardless of
    /// grants. Touches <c>LastSeenOn</c> on the returned rows, same as every other
    /// token-listing method here.
    /// </summary>
    Task<IReadOnlyList<string>> GetActiveTokensForSchoolUserAsync(Guid schoolUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tokens of every currently-active school admin (<c>SchoolUser</c>, either platform)
    /// across <b>every</b> school in the platform. Unlike
    /// <see cref="GetActiveTokensForSchoolAsync"/>, which is scoped to one school's own
    /// grant table, this is for fan-out notifications that need to reach admins of every
    /// school at once (e.g. platform-admin broadcast announcements) rather than one
    /// specific school's audience. <paramref name="permission"/> optionally narrows
    /// recipients to admins carrying a specific grant (e.g. <c>schools:verification_code</c>);
    /// when null, every admin-profile <c>SchoolUser</c> regardless of specific grants is
    /// included (the default). Touches
    /// <c>LastSeenOn</c> on the returned rows, same as every other token-listing method
    /// here.
    /// </summary>
    Task<IReadOnlyList<string>> GetActiveTokensForAllSchoolsAsync(string? permission = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tokens of every active device belonging to the parent of any student in the given
    /// set (e.g. a stream's roster, or one specific student), school-agnostic — a parent
    /// may have children across multiple schools — deduplicated so a parent is only
    /// reached once regardless of how many of the given students they're linked to.
    /// Only students with a <c>ParentId</c> set contribute; unlinked students are skipped.
    /// <paramref name="studentIds"/> must already be scoped to wherever the announcement is
    /// targeted — this method doesn't enforce that on its own.
    /// </summary>
    Task<IReadOnlyList<string>> GetActiveTokensForParentsOfStudentsAsync(IEnumerable<Guid> studentIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tokens of every Active parent account, across every school. Used for broadcasts
    /// with no specific audience resolution (e.g. platform-wide announcements).
    /// </summary>
    Task<IReadOnlyList<string>> GetActiveTokensForAllParentsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Retires every active device whose <c>FcmToken</c> is in <paramref name="tokens"/>,
    /// regardless of owner or platform. Used for tokens FCM rejects as
    /// unregistered/malformed.
    /// </summary>
    Task DeactivateTokensAsync(IReadOnlyCollection<string> tokens, CancellationToken cancellationToken = default);
}
