using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Identity;

/// <summary>
/// The mobile session lifecycle: a session's refresh token is stored hashed, rotated
/// with a reuse grace window, and revoked in bulk when a stale token is replayed.
/// </summary>
public interface IMobileSessionService
{
    /// <summary>
    /// Rotates the refresh token of the session <paramref name="scheme"/> owns.
    /// </summary>
    Task<Result<RefreshedSession, RefreshFailure>> RotateAsync(
        string refreshToken, string scheme,
        TimeSpan accessDuration, TimeSpan rememberMeAccessDuration, TimeSpan refreshDuration,
        TimeSpan grace, CancellationToken cancellationToken = default);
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

public record RefreshTokenRequest
{
    public string RefreshToken { get; init; } = string.Empty;
}
