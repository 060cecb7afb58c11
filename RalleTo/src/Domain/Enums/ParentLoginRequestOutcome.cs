namespace RalleTo.Domain.Enums;

/// <summary>
/// Why a parent-login "resend" request did or didn't produce a fresh OTP.
/// </summary>
public enum ParentLoginRequestOutcome
{
    /// <summary>
    /// Sent is the zero value; the rest explain why nothing was sent.
    /// </summary>
    Sent,
    NotFound,
    Inactive,
    TooSoon,
}
