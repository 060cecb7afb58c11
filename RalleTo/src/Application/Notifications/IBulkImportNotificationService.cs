using RalleTo.Application.Common;

namespace RalleTo.Application.Notifications;

/// <summary>Alerts school admins when a bulk student or staff upload has rejected rows.</summary>
public interface IBulkImportNotificationService
{
    /// <summary>
    /// Emails school admins about a finished import that had rejected data rows, with
    /// the annotated spreadsheet attached.
    /// </summary>
    /// <param name="schoolId">The school running the import.</param>
    /// <param name="actorSchoolUserId">The admin who uploaded.</param>
    /// <param name="importKind">"students" or "staff".</param>
    /// <param name="fileName">The uploaded file's name.</param>
    Task SendImportFailedAsync(Guid schoolId, Guid actorSchoolUserId, string importKind, string fileName,
        BulkImportResultDto result, byte[]? annotatedFile, string? annotatedFileName,
        CancellationToken cancellationToken = default);
}
