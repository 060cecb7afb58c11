namespace RalleTo.Domain.Enums;

/// <summary>
/// Lifecycle of an admission application. New enquiries start as
/// <see cref="Submitted"/>; the other states are set by admin staff.
/// </summary>
public enum AdmissionApplicationStatus
{
    /// <summary>
    /// Numeric order is the persisted value if stored as an integer, so new states go at the end.
    /// </summary>
    Submitted,
    UnderReview,
    Accepted,
    Rejected,
}
