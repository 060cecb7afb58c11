using Microsoft.Extensions.Logging;
using RalleTo.Application.Attendance;
using RalleTo.Application.Common;
using RalleTo.Application.Files;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Students;

public class ClassReportCardGenerationService : IClassReportCardGenerationService
{
    /// <summary>
    /// Expiry for the download link handed out once the PDF is built.
    /// </summary>
    private static readonly TimeSpan DownloadLinkLifetime = TimeSpan.FromMinutes(20);

    private readonly IApplicationDbContext _db;
    private readonly IFileProxyService _files;
    private readonly IAttendanceService _attendance;
    private readonly INotificationBroadcaster _notifications;
    private readonly ILogger<ClassReportCardGenerationService> _logger;

    public ClassReportCardGenerationService(
        IApplicationDbContext db,
        IFileProxyService files,
        IAttendanceService attendance,
        INotificationBroadcaster notifications,
        ILogger<ClassReportCardGenerationService> logger)
    {
        _db = db;
        _files = files;
        _attendance = attendance;
        _notifications = notifications;
        _logger = logger;
    }

    /// <summary>
    /// Marks the job terminal and saves before notifying, so a status read prompted by the
    /// notification already sees Failed and the reason.
    /// </summary>
    private async Task FailAsync(ClassReportCardBulkJob job, string reason, CancellationToken cancellationToken)
    {
        job.Status = ClassReportCardJobStatus.Failed;
        job.FailureReason = reason;
        job.CompletedAt = DateTimeOffset.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        await _notifications.NotifySchoolAsync(job.SchoolId, cancellationToken);
    }

    /// <summary>
    /// Whole years in UTC, less one if this year's birthday is still ahead; born 2010-09-01,
    /// checked 2025-06-01, gives 15 - 1 = 14.
    /// </summary>
    private static int CalculateAge(DateTime dateOfBirth)
    {
        var now = DateTime.UtcNow;
        var age = now.Year - dateOfBirth.Year;
        if (dateOfBirth.Date > now.AddYears(-age)) age--;
        return age;
    }

    /// <summary>
    /// Null or blank parts are dropped, so a missing middle name leaves no double space: "Ann",
    /// null, "Lee" gives "Ann Lee".
    /// </summary>
    private static string BuildFullName(string firstName, string? otherNames, string lastName) =>
        string.Join(" ", new[] { firstName, otherNames, lastName }.Where(s => !string.IsNullOrWhiteSpace(s)));
}
