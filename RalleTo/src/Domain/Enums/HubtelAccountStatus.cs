namespace RalleTo.Domain.Enums;

/// <summary>
/// Verification state of a school's Hubtel account credentials.
/// </summary>
public enum HubtelAccountStatus
{
    /// <summary>
    /// Pending is the zero value for new credentials.
    /// </summary>
    Pending,
    Verified,
    Rejected,
}
