namespace ZenbeZo.Desktop.Infrastructure;

/// What the app shows about the licence.
public sealed record LicenceInfo(string State, bool CanWrite, string Message, int? DaysLeft, string? SchoolName,
    DateTimeOffset? ValidUntil, bool CheckInDue, Guid InstallationId, int TrialDays);
