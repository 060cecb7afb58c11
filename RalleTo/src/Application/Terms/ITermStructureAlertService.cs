namespace RalleTo.Application.Terms;

/// <summary>
/// Notification sent after an academic year's term structure changes.
/// </summary>
public interface ITermStructureAlertService
{
    /// <summary>
    /// Emails the school's notification recipient (falling back to its contact email)
    /// confirming its academic year was structured. Best-effort: skips quietly when
    /// SMTP isn't configured and logs failures instead of throwing.
    /// </summary>
    Task SendStructureChangedAlertAsync(Guid schoolId, string academicYearName, IReadOnlyList<string> termNames, CancellationToken cancellationToken = default);
}
