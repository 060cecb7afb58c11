using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace ZenbeZo.Core.Auth;

/// <summary>
/// The signed-in sessions, held in memory: a restart signs everyone out. A session left idle
/// longer than the idle timeout ends.
/// </summary>
public sealed class LiteSessionStore(TimeSpan idleTimeout)
{
    private readonly ConcurrentDictionary<string, LiteSession> _sessions = new(StringComparer.Ordinal);

    public LiteSession Start(Guid userId, DateTimeOffset now)
    {
        var session = new LiteSession(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), userId, now, now);
        _sessions[session.Token] = session;
        return session;
    }

    /// <summary>The live session for the token, marked as seen now; null when there is none or it has gone idle.</summary>
    public LiteSession? Touch(string? token, DateTimeOffset now)
    {
        if (string.IsNullOrEmpty(token) || !_sessions.TryGetValue(token, out var session))
        {
            return null;
        }

        if (now - session.LastSeen > idleTimeout)
        {
            _sessions.TryRemove(token, out _);
            return null;
        }

        var seen = session with { LastSeen = now };
        _sessions[token] = seen;
        return seen;
    }

    public void End(string? token)
    {
        if (!string.IsNullOrEmpty(token))
        {
            _sessions.TryRemove(token, out _);
        }
    }

    public void EndAllFor(Guid userId)
    {
        foreach (var session in _sessions.Values.Where(s => s.UserId == userId))
        {
            _sessions.TryRemove(session.Token, out _);
        }
    }

    public void Clear() => _sessions.Clear();
}
