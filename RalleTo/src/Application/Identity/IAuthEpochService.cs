namespace RalleTo.Application.Identity;

/// <summary>
/// Reads the live revocation counters: a per-session <b>jti</b> token
/// store (logout, refresh revocation) and the per-user/per-school
/// coarse epoch (logout-all, credential change, school suspension).
/// A cookie or access token that is outside either mechanism resolves to
/// <c>Invalid</c> and can no longer make authorized requests.
/// </summary>
public interface IAuthEpochService
{
    /// <summary>
    /// Reads both counters for one session; schoolId is null for principals outside a school.
    /// </summary>
    Task<AuthEpochSnapshot> GetAsync(string scheme, Guid userId, Guid? schoolId, Guid sessionId);

    /// <summary>
    /// The counter value to freeze into a newly minted cookie/token.
    /// First observation seeds a row, so the returned value is already
    /// present in the durable store and equal to what a subsequent
    /// <see cref="GetAsync"/> reads back.
    /// </summary>
    Task<(long UserEpoch, long SchoolEpoch)> GetForIssueAsync(string scheme, Guid userId, Guid? schoolId);

    /// <summary>
    /// Revoke every cookie/token this user holds. Used when credentials
    /// change, when the principal is deactivated, or on logout-all.
    /// </summary>
    Task BumpUserAsync(string scheme, Guid userId);

    /// <summary>
    /// Revoke every cookie/token for anyone in a school. Used on suspension.
    /// </summary>
    Task BumpSchoolAsync(Guid schoolId);

    /// <summary>
    /// Revoke one session's access cookie/token (logout, refresh revocation).
    /// Refresh material is revoked separately on the mobile session row.
    /// </summary>
    Task RevokeSessionAsync(Guid sessionId);

    /// <summary>Bulk form of <see cref="RevokeSessionAsync"/>.</summary>
    Task RevokeSessionsAsync(IEnumerable<Guid> sessionIds);
}
