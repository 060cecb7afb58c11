namespace RennoRex.RateLimiting;

/// <summary>
/// The result of counting another failed login attempt. `IsLocked` is true once the failure budget is
/// used up. `AttemptsLeft` is meaningful only while `IsLocked` is false (it is 0 once locked);
/// `LockMinutes` is meaningful only once `IsLocked` is true (it is 0 before that).
/// </summary>
public readonly record struct LoginFailureResult(bool IsLocked, int AttemptsLeft, int LockMinutes);
