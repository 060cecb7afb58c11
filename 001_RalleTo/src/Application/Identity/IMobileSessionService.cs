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
