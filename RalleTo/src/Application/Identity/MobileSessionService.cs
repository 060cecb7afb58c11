/*
 * Rotates a mobile session's refresh token by matching the hash of the presented token against
 * stored hashes, never the token itself. A token matching only the previous hash is accepted
 * inside its grace window; after it, the replay deletes every session the user holds under that
 * scheme and advances the user's epoch. A successful rotation shifts the current hash into the
 * previous slot, extends the expiries and saves the same row.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Constants;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Identity;

public class MobileSessionService : IMobileSessionService
{
    private readonly IApplicationDbContext _db;
    private readonly IAuthEpochService _epochs;

    public MobileSessionService(IApplicationDbContext db, IAuthEpochService epochs)
    {
        _db = db;
        _epochs = epochs;
    }

    public async Task<Result<RefreshedSession, RefreshFailure>> RotateAsync(
        string refreshToken, string scheme,
        TimeSpan accessDuration, TimeSpan rememberMeAccessDuration, TimeSpan refreshDuration,
        TimeSpan grace, CancellationToken cancellationToken = default)
    {
        var hash = SessionTokens.Hash(refreshToken);
        var now = DateTimeOffset.UtcNow;

        var session = await _db.AuthSessions.FirstOrDefaultAsync(
            s => s.RefreshTokenHash == hash && s.Scheme == scheme, cancellationToken);

        if (session is null)
        {
            // Presenting the previous token within grace rotates again, which overwrites the
            // previous hash with the current one, so the presented token stops matching
            // afterwards.
            var current = await _db.AuthSessions.FirstOrDefaultAsync(
                s => s.PreviousRefreshTokenHash == hash && s.Scheme == scheme, cancellationToken);
            if (current is null) return Result<RefreshedSession, RefreshFailure>.Failure(RefreshFailure.Invalid);
            // A missing grace deadline counts as expired, so the replay is treated as reuse.
            if (current.PreviousRefreshValidUntil is null || current.PreviousRefreshValidUntil < now)
            {
                await RevokeAllForAsync(current.UserId, scheme, cancellationToken);
                return Result<RefreshedSession, RefreshFailure>.Failure(RefreshFailure.Reused);
            }
            session = current;
        }

        // Impersonated sessions are refused before the expiry check, even when still valid.
        if (session.ImpersonatedByPlatformAdminId is not null)
            return Result<RefreshedSession, RefreshFailure>.Failure(RefreshFailure.NotRefreshable);
        if (session.RefreshExpiresAt is null || session.RefreshExpiresAt < now)
            return Result<RefreshedSession, RefreshFailure>.Failure(RefreshFailure.Invalid);

        var rotated = SessionTokens.Create();
        session.PreviousRefreshTokenHash = session.RefreshTokenHash;
        session.PreviousRefreshValidUntil = now.Add(grace);
        session.RefreshTokenHash = SessionTokens.Hash(rotated);
        session.RefreshExpiresAt = now.Add(refreshDuration);
        // Persistent sessions get the longer access duration, e.g. a remember-me session gets
        // rememberMeAccessDuration instead of accessDuration.
        session.ExpiresAt = now.Add(session.IsPersistent ? rememberMeAccessDuration : accessDuration);
        session.UpdatedAt = now;
        await _db.SaveChangesAsync(cancellationToken);

        return Result<RefreshedSession, RefreshFailure>.Success(new RefreshedSession(session, rotated));
    }

    private async Task RevokeAllForAsync(Guid userId, string scheme, CancellationToken cancellationToken)
    {
        // Ids are read before the bulk delete, since the rows are gone afterwards and are still
        // needed for the epoch revocation.
        var ids = await _db.AuthSessions.Where(s => s.UserId == userId && s.Scheme == scheme)
            .Select(s => s.Id).ToListAsync(cancellationToken);
        await _db.AuthSessions.Where(s => s.UserId == userId && s.Scheme == scheme)
            .ExecuteDeleteAsync(cancellationToken);
        await _epochs.RevokeSessionsAsync(ids);
        await _epochs.BumpUserAsync(scheme, userId);
    }
}
