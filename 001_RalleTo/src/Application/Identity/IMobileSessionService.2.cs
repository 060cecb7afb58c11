namespace RalleTo.Application.Identity;

/// <summary>
/// Lifecycle of the durable mobile refresh-token session.
/// <para>
/// Refresh material is an opaque value. The cookie analog for the mobile client
/// — a JWT cannot be refreshed, so a mobile session needs its own durable
/// table or it cannot be revoked or survive an API restart.
/// </para>
/// <para>
/// This is the <b>shared</b> half of mobile session handling: the column
/// value, the reuse-detection grace, the bounded chain walk, and the
/// idle/lifetime arithmetic live here so the RalleTo mobile API and Assess's
/// student login issue and rotate these rows identically. Any change to the
/// refresh contract has exactly one place to land. Only the access-token
/// issuance that differs between the two stays in each API.
/// </para>
/// </summary>
public interface IMobileSessionService
{
    /// <summary>
    /// Exchange a refresh token for a new access/refresh pair.
    /// The previous token is marked superseded, not deleted, so the window in
    /// which a client retries its single in-flight refresh can be accepted
    /// while any other replay revokes the whole chain. A reused token is not
    /// attributed to a guessed user: the chain is revoked and the caller is
    /// signed out rather than silently persisted.
    /// </summary>
    Task<Result<RefreshedSession, RefreshFailure>> RotateAsync(
        string refreshToken,
        string scheme,
        TimeSpan accessDuration,
        TimeSpan rememberMeAccessDuration,
        TimeSpan refreshDuration,
        TimeSpan grace,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Why a refresh exchange was refused.
/// </summary>
public enum RefreshFailure
{
    /// <summary>
    /// The token is not recognised or cannot be used.
    /// </summary>
    Invalid,
    /// <summary>
    /// A superseded token presented again outside the grace window; the whole chain is revoked.
    /// </summary>
    Reused,
    /// <summary>The owning account can no longer authenticate (deactivated,
    /// suspended, dissociated). Its standing refresh material is revoked.</summary>
    NotRefreshable
}
