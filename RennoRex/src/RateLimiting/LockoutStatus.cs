namespace RennoRex.RateLimiting;

/// <summary>
/// The result of checking the lockout counter before letting someone attempt a login. `IsLocked` is true
/// once they've used up the failure budget; `MinutesRemaining` is how long until the lockout ends.
/// </summary>
public readonly record struct LockoutStatus(bool IsLocked, int MinutesRemaining);
