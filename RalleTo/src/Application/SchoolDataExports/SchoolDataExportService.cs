/*
 * Creates and lists data export requests for one school. RequestAsync works in a fixed order: it
 * rejects an empty category set, rejects a second export while one is Queued or Processing, loads
 * the school, and then saves the new request. After the save it writes an activity log entry and,
 * if the school has a notification address, sends an email. Both RequestAsync and
 * GetForSchoolAsync return DTOs built by the shared Map.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RalleTo.Application.SchoolDataExports;

public class SchoolDataExportService : ISchoolDataExportService
{
    private readonly IApplicationDbContext _db;
    private readonly IActivityLogger _activity;
    private readonly IEmailSender _email;

    public SchoolDataExportService(IApplicationDbContext db, IActivityLogger activity, IEmailSender email)
    {
        _db = db;
        _activity = activity;
        _email = email;
    }

    public async Task<Result<SchoolDataExportRequestDto>> RequestAsync(
        Guid schoolId, Guid userId, string userName, string userEmail, CreateExportRequest request, CancellationToken cancellationToken = default)
    {
        // None means no category flag was chosen; the request is rejected before any database
        // query runs.
        if (request.Categories == ExportCategory.None)
            return Result<SchoolDataExportRequestDto>.Failure("Select at least one category to export.");

        // Only requests in the Queued or Processing states count as in flight, so a finished or
        // failed export does not block a new request.
        var inFlight = await _db.SchoolDataExportRequests.AnyAsync(
            e => e.SchoolId == schoolId && (e.Status == ExportRequestStatus.Queued || e.Status == ExportRequestStatus.Processing),
            cancellationToken);
        if (inFlight)
            return Result<SchoolDataExportRequestDto>.Failure("An export is already in progress for this school. Wait for it to finish before requesting another.");

        // If the school is missing, the method returns without adding anything, because no row has
        // been added yet.
        var school = await _db.Schools.FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        if (school is null) return Result<SchoolDataExportRequestDto>.Failure("School not found.");

        // Id, Status and CreatedAt are not set here, so Map reads whatever values the entity holds
        // after it is saved.
        var export = new SchoolDataExportRequest
        {
            SchoolId = schoolId,
            RequestedByUserId = userId,
            RequestedByName = userName,
            RequestedByEmail = userEmail,
            Categories = request.Categories
        };
        _db.SchoolDataExportRequests.Add(export);
        // The request is saved before logging and emailing, so if either later call throws, the
        // export row is already stored.
        await _db.SaveChangesAsync(cancellationToken);

        // The category names are computed once and reused in the activity message and the email
        // body.
        var categoryNames = ExportCategoryNames.Describe(request.Categories);
        await _activity.LogAsync(schoolId, userEmail, "data_export.requested",
            $"requested a data export ({string.Join(", ", categoryNames)})", cancellationToken: cancellationToken);

        // The email is skipped when the notification address is null, empty or whitespace.
        if (!string.IsNullOrWhiteSpace(school.NotificationEmail))
        {
            await _email.SendAsync(school.NotificationEmail, null,
                subject: $"Data export requested for {school.Name}",
                htmlBody: SchoolEmails.DataExportRequestedHtml(school.Name, userName, categoryNames),
                cancellationToken: cancellationToken);
        }

        return Result<SchoolDataExportRequestDto>.Success(Map(export));
    }

    public async Task<List<SchoolDataExportRequestDto>> GetForSchoolAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // Rows are filtered to the school, ordered newest first, and limited to 50 before loading,
        // so older requests are not returned.
        var entries = await _db.SchoolDataExportRequests
            .Where(e => e.SchoolId == schoolId)
            .OrderByDescending(e => e.CreatedAt)
            .Take(50)
            .ToListAsync(cancellationToken);
        return entries.Select(Map).ToList();
    }

    /// <summary>
    /// Shared projection; it copies only these fields and leaves out the requester's name and
    /// email.
    /// </summary>
    private static SchoolDataExportRequestDto Map(SchoolDataExportRequest e) => new()
    {
        Id = e.Id,
        Categories = e.Categories,
        Status = e.Status,
        FileProxyUrl = e.FileProxyUrl,
        CompletedAt = e.CompletedAt,
        FailureReason = e.FailureReason,
        CreatedAt = e.CreatedAt
    };
}
