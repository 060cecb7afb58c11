using System.Collections;
using Microsoft.Extensions.Logging;
using RalleTo.Application.Identity;
using StackExchange.Redis;

namespace RennoRex.Authorization;

/// <summary>
/// The shared Redis epoch board - see <see cref="IAuthEpochService"/> for what these
/// counters mean.
/// </summary>
/// <remarks>
/// Reads fail open when Redis is unreachable: a transport blip must not force-logout
/// every user. Bumps and revocations are logged and swallowed on failure, so tokens
/// then stay valid until they expire.
/// </remarks>
public sealed class RedisAuthEpochService(IConnectionMultiplexer redis, ILogger<RedisAuthEpochService> logger) : IAuthEpochService
{
    // How long a revoked session stays on the denylist.
    private static readonly TimeSpan RevocationRetention = TimeSpan.FromDays(45);

    /// <summary>
    /// The scheme is part of the key, so the same user id under two schemes keeps two separate
    /// counters.
    /// </summary>
    private static RedisKey UserKey(string scheme, Guid userId)
        => $"auth:ep:u:{scheme}:{userId}";

    private static RedisKey SchoolKey(Guid schoolId)
        => $"auth:ep:s:{schoolId}";

    private static RedisKey RevokedKey(Guid sessionId)
        => $"auth:rev:{sessionId}";

    /// <inheritdoc />
    public async Task<AuthEpochSnapshot> GetAsync(string scheme, Guid userId, Guid? schoolId, Guid sessionId)
    {
        try
        {
            // user, (school), session - the index reads below depend on this order.
            RedisKey[] keys = schoolId is { } sid
                ? [UserKey(scheme, userId), SchoolKey(sid), RevokedKey(sessionId)]
                : [UserKey(scheme, userId), RevokedKey(sessionId)];

            // One multi-key read; a missing key still takes its slot as a value without HasValue,
            // so the result has as many entries as keys.
            RedisValue[] values = await redis.GetDatabase().StringGetAsync(keys);

            // Without a school the revocation flag sits at index 1, with a school at index 2. The
            // school epoch is 0 when no school is given.
            return schoolId is null
                ? new AuthEpochSnapshot(ToEpoch(values[0]), 0, values[1].HasValue, Available: true)
                : new AuthEpochSnapshot(ToEpoch(values[0]), ToEpoch(values[1]), values[2].HasValue, Available: true);
        }
        catch (Exception exception)
        {
            // Logged so a flapping Redis is obvious.
            logger.LogWarning(exception, "Reading auth epochs for {Scheme}:{UserId} failed (fail-open).", scheme, userId);
            // Any failure, including a timeout, ends here instead of reaching the caller.
            return AuthEpochSnapshot.Unavailable;
        }
    }

    /// <inheritdoc />
    public async Task<(long UserEpoch, long SchoolEpoch)> GetForIssueAsync(string scheme, Guid userId, Guid? schoolId)
    {
        // Only the counters the claims carry; the revocation key is not read here.
        try
        {
            RedisKey[] keys = schoolId is { } sid
                ? [UserKey(scheme, userId), SchoolKey(sid)]
                : [UserKey(scheme, userId)];

            RedisValue[] values = await redis.GetDatabase().StringGetAsync(keys);
            // Index 1 exists only when the school key was requested. With no school the epoch is
            // 0, the same value GetAsync reports.
            return (ToEpoch(values[0]), schoolId is null ? 0 : ToEpoch(values[1]));
        }
        catch (Exception exception)
        {
            // Falls back to the baseline epochs so a Redis outage does not block issuance.
            logger.LogWarning(exception, "Reading auth epochs to issue a token for {Scheme}:{UserId} failed.", scheme, userId);
            // Same values a never-bumped key yields through ToEpoch.
            return (0, 0);
        }
    }

    /// <inheritdoc />
    public Task BumpUserAsync(string scheme, Guid userId)
        => BumpAsync(UserKey(scheme, userId));

    /// <inheritdoc />
    public Task BumpSchoolAsync(Guid schoolId)
        => BumpAsync(SchoolKey(schoolId));

    /// <inheritdoc />
    public Task RevokeSessionAsync(Guid sessionId)
        => RevokeSessionsAsync([sessionId]);

    /// <inheritdoc />
    public async Task RevokeSessionsAsync(IEnumerable<Guid> sessionIds)
    {
        // Materialized once so Count and the writes below enumerate the same ids a single time.
        IReadOnlyCollection<Guid> ids = sessionIds as IReadOnlyCollection<Guid> ?? [.. sessionIds];
        if (ids.Count == 0)
        {
            // An empty list makes no Redis call at all.
            return;
        }

        try
        {
            // All writes are issued together and awaited as one batch.
            IDatabase db = redis.GetDatabase();
            // The stored 1 is only a presence marker, since GetAsync checks HasValue alone.
            // Revoking again resets the retention to the full period.
            await Task.WhenAll(ids.Select(id => db.StringSetAsync(RevokedKey(id), 1, RevocationRetention)));
        }
        catch (Exception exception)
        {
            // Fail open: a Redis blip must not make the calling operation fail.
            logger.LogWarning(exception, "Revoking {Count} session(s) in Redis failed (fail-open).", ids.Count);
        }
    }

    private async Task BumpAsync(RedisKey key)
    {
        try
        {
            // INCR, not SET: an increment that races another one still leaves the
            // counter moved.
            await redis.GetDatabase().StringIncrementAsync(key);
        }
        catch (Exception exception)
        {
            // The failure is not passed to the caller, which cannot tell a missed bump from a
            // successful one.
            logger.LogWarning(exception, "Bumping auth epoch {Key} failed - tokens stay valid until they expire.", key);
        }
    }

    // A missing key (no bump has ever happened) is the baseline 0; an unparseable one
    // is treated the same way.
    private static long ToEpoch(RedisValue value)
        => value.TryParse(out long epoch) ? epoch : 0;
}

/// <summary>
/// What is kept of a school-selection challenge between the two responses that redeem it:
/// the email, the candidate accounts the user may pick from, and whether the session
/// should be remembered.
/// </summary>
/// <remarks>
/// This type is server-only; the client only ever holds the opaque token that keys it in
/// Redis.
/// </remarks>
public sealed record SchoolSelectionChallenge(
    string Email,
    List<Guid> CandidateUserIds,
    bool RememberMe);

/// <summary>
/// Holds school-selection challenges in Redis, so any replica can redeem a token, with a
/// short TTL so an abandoned login cannot be resumed later.
/// </summary>
/// <remarks>
/// <b>Fail closed</b>: a read that fails redeems nothing, and the sign-in simply has to be
/// started again. A challenge is deleted once it has been read.
/// </remarks>
public sealed class SchoolSelectionChallengeService(IConnectionMultiplexer redis, ILogger<SchoolSelectionChallengeService> logger) : ISchoolSelectionChallengeService
{
    /// <summary>
    /// Also bounds how long an unredeemed challenge occupies Redis.
    /// </summary>
    private static readonly TimeSpan ChallengeTtl = TimeSpan.FromMinutes(5);

    private static RedisKey ChallengeKey(string token)
        => "school-selection:" + token;

    // 256 bits, base64url: a cookie value with no padding.
    private static string NewToken()
        => Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32))
            .Replace('+', '-').Replace('/', '_').TrimEnd('=');

    /// <inheritdoc />
    public async Task<string> IssueAsync(string email, List<Guid> candidateUserIds, bool rememberMe, CancellationToken cancellationToken = default)
    {
        // A fresh random token on every call, so a second issue for the same email never
        // overwrites the first challenge.
        var token = NewToken();
        var challenge = new SchoolSelectionChallenge(email, candidateUserIds, rememberMe);
        // Stored as JSON; ConsumeAsync reads it back into the same record through its constructor
        // parameters.
        var json = System.Text.Json.JsonSerializer.Serialize(challenge);

        // If Redis is down this throws and issuance fails.
        await redis.GetDatabase().StringSetAsync(ChallengeKey(token), json, ChallengeTtl);
        return token;
    }

    /// <inheritdoc />
    public async Task<SchoolSelectionChallenge?> ConsumeAsync(string token, CancellationToken cancellationToken = default)
    {
        try
        {
            var database = redis.GetDatabase();
            var key = ChallengeKey(token);

            var raw = await database.StringGetAsync(key);
            if (!raw.HasValue)
            {
                return null;
            }

            // Deleted before parsing, so a token is spent even when its payload then fails to
            // deserialize and null is returned.
            await database.KeyDeleteAsync(key);
            // A stored JSON null would also come back as null here.
            return System.Text.Json.JsonSerializer.Deserialize<SchoolSelectionChallenge>((string)raw!);
        }
        catch (Exception exception)
        {
            // Fail closed: a transport error must not redeem.
            logger.LogWarning(exception, "Reading a school-selection challenge failed.");
            return null;
        }
    }
}
