/*
 * Permanently removes one school after its data purge. It re-reads the school's newest deletion
 * request, then captures the school name and the requesting admin before deleting. It then deletes
 * the school row with a single set-based delete. Slug retirement and the owner emails plus
 * notification follow in separate try blocks, so a failure in either is logged without undoing the
 * deletion. A failed or zero-row delete ends the run before either follow-up step.
 */
using RalleTo.Application.Activity;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Application.Slugs;
using RalleTo.Domain.Enums;
using EvvoRix.Email;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace RennoRex.Jobs;

/// <summary>
/// Executes an approved hard delete of a school whose data has already been
/// purged: drops the school's own record, retires its slug, then emails every
/// platform Owner and raises a platform notification. Its data cannot return,
/// so nothing downstream may assume a school, its slug, or its subdomain still
/// exists once this job runs.
/// </summary>
public class SchoolHardDeleteJob
{
    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IPlatformNotifier _notifier;
    private readonly ILogger<SchoolHardDeleteJob> _logger;
    private readonly ISlugService _slugs;

    public SchoolHardDeleteJob(
        IApplicationDbContext db,
        IEmailSender email,
        IPlatformNotifier notifier,
        ILogger<SchoolHardDeleteJob> logger,
        ISlugService slugs)
    {
        _db = db;
        _email = email;
        _notifier = notifier;
        _logger = logger;
        _slugs = slugs;
    }

    public async Task RunAsync(Guid schoolId, CancellationToken cancellationToken)
    {
        // Only the newest request by CreatedAt counts, so an older purged request cannot authorize
        // deletion once a newer one exists.
        var deletion = await _db.SchoolDeletionRequests
            .Where(d => d.SchoolId == schoolId)
            .OrderByDescending(d => d.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        // Only a school whose latest deletion request is already purged and has a
        // hard delete requested is acted on; the job re-checks rather than
        // trusting the enqueue alone.
        if (deletion is null
            || deletion.Status != DeletionRequestStatus.Purged
            || deletion.HardDeleteRequestedAt is null)
        {
            _logger.LogWarning(
                "Hard delete job for school {SchoolId} skipped: not in a purged, requested state.",
                schoolId);
            return;
        }

        var school = await _db.Schools
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == schoolId, cancellationToken);
        // A missing school means there is nothing to delete; the job returns without logging
        // anything.
        if (school is null)
        {
            return;
        }

        // The name is copied before the delete because the record is gone afterward, and every
        // later log, email and notification needs it.
        var schoolName = school.Name;

        // Looked up before the delete. A null admin id or an unmatched admin leaves this null, and
        // the email then credits "a platform Owner".
        var requestedByAdmin = deletion.HardDeleteRequestedByAdminId is { } adminId
            ? await _db.PlatformAdmins
                .AsNoTracking()
                .FirstOrDefaultAsync(a => a.Id == adminId, cancellationToken)
            : null;

        try
        {
            // ExecuteDeleteAsync sends the DELETE straight to the database without the change
            // tracker and returns the affected row count.
            var deleted = await _db.Schools
                .Where(s => s.Id == schoolId)
                .ExecuteDeleteAsync(cancellationToken);
            // Zero rows means no row matched at delete time, so no slug retirement or emails
            // follow.
            if (deleted == 0)
            {
                return;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Permanent deletion failed for school {SchoolId} ({SchoolName}).",
                schoolId, schoolName);
            return;
        }

        _logger.LogInformation(
            "Permanently deleted school {SchoolId} ({SchoolName}).", schoolId, schoolName);

        try
        {
            // A failure here is logged but does not stop the owner emails below.
            await _slugs.RetireAsync(TenantSlugKind.School, schoolId, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "School {SchoolId} was deleted but its slug could not be retired.", schoolId);
        }

        try
        {
            var owners = await _db.PlatformAdmins
                .AsNoTracking()
                .Where(a => a.IsOwner)
                .ToListAsync(cancellationToken);
            // The HTML body is built once and reused for each Owner. With no Owners the loop sends
            // nothing, but the notification still fires.
            var ownerHtml = PlatformEmails.SchoolHardDeletedHtml(
                schoolName, requestedByAdmin?.Name ?? "a platform Owner");
            foreach (var owner in owners)
            {
                // Sends are awaited one at a time. An exception partway leaves later Owners
                // unemailed and skips the notification, since both share this try block.
                await _email.SendAsync(
                    owner.Email, owner.Name,
                    $"{schoolName} has been permanently deleted",
                    ownerHtml, cancellationToken);
            }

            await _notifier.NotifyAsync(
                kind: "school.hard_deleted",
                title: schoolName + ": permanently deleted",
                message: schoolName +
                         " was permanently deleted from Renvovex. All remaining records have been removed.",
                relatedEntityId: schoolId,
                cancellationToken: cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "School {SchoolId} ({SchoolName}) was deleted but the completion email failed to send.",
                schoolId, schoolName);
        }
    }
}
