namespace RalleTo.Application.Common;

/// <summary>
/// Per-key cooldown for OTP resend endpoints.
/// </summary>
public interface IOtpResendThrottleService
{
    /// <summary>
    /// Check-and-mark. Returns <c>null</c> when the caller may proceed (and has been
    /// stamped). Returns the seconds the caller must wait before retrying when a marker for
    /// this key already exists.
    /// </summary>
    Task<int?> CheckAndMarkAsync(string key, TimeSpan window, CancellationToken cancellationToken = default);
}
