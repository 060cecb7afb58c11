namespace RalleTo.Domain.Enums;

/// <summary>
/// First step's outcome for a parent-portal login's email-or-phone lookup.
/// </summary>
public enum ParentLoginStartOutcome
{
    /// <summary>No parent matches this input.</summary>
    NotFound,

    /// <summary>Every matching link is inactive.</summary>
    Inactive,

    /// <summary>OTP re-send throttled.</summary>
    TooSoon,

    /// <summary>A fresh OTP was generated and sent to the matching parent.</summary>
    OtpSent,

    /// <summary>The matching parent has already set a portal password — the UI
    /// prompts for one instead of sending an OTP.</summary>
    PasswordRequired,
}
