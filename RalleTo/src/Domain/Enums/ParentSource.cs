namespace RalleTo.Domain.Enums;

/// <summary>
/// Where a school-scoped parent row came from — created by desk staff
/// (<see cref="Admin"/>) or by the system, e.g. from an enquiry form submission.
/// </summary>
public enum ParentSource
{
    /// <summary>
    /// Admin is the zero value.
    /// </summary>
    Admin,
    System,
}
