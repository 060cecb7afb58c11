using RalleTo.Application.Common;
using RalleTo.Domain.Constants;

namespace RalleTo.Application.Identity;

/// <summary>The two current epochs, as read off the database rather than out of a token.</summary>
/// <param name="UserEpoch">The user's current epoch.</param>
/// <param name="SchoolEpoch">The school's current epoch.</param>
/// <param name="SessionRevoked">True when the session has been revoked.</param>
/// <param name="Available">
/// False when the epochs could not be read and <see cref="AuthEpochSnapshot.Unavailable"/>
/// stood in. An unavailable snapshot is never reported as stale.
/// </param>
public sealed record AuthEpochSnapshot(
    long UserEpoch,
    long SchoolEpoch,
    bool SessionRevoked,
    bool Available)
{
    /// <summary>
    /// True when the snapshot is available and either the session is revoked or one of
    /// the token's epochs differs from the current one.
    /// </summary>
    public bool IsStale(long tokenUserEpoch, long tokenSchoolEpoch) =>
        Available && (SessionRevoked || UserEpoch != tokenUserEpoch || SchoolEpoch != tokenSchoolEpoch);

    /// <summary>Used when the epochs cannot be read, so that the staleness check fails open.</summary>
    public static readonly AuthEpochSnapshot Unavailable = new(0, 0, SessionRevoked: false, Available: false);
}
