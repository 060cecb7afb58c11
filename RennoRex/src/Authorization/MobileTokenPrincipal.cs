using System.Security.Claims;

namespace RennoRex.Authorization;

/// <summary>
/// A validated mobile token: the principal it carries, its session id and the user and school epochs
/// it was minted under.
/// </summary>
public sealed record MobileTokenPrincipal(ClaimsPrincipal Principal, Guid SessionId, long UserEpoch, long SchoolEpoch);
