namespace ZenbeZo.Core.Auth;

/// <summary>
/// What signing in returns: a token to present with later calls, who it is for, when it was created
/// and when it was last seen.
/// </summary>
public sealed record LiteSession(string Token, Guid UserId, DateTimeOffset CreatedAt, DateTimeOffset LastSeen);
