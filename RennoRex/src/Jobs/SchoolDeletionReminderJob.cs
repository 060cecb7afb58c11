/*
 * Reminds the admins of a school that its pending self-serve deletion request will go ahead.
 * Pending school-originated requests are loaded once; each one whose whole days elapsed since
 * creation is 15, 25 or 29 gets its school and SchoolAdmin users fetched and emailed a reminder
 * with the days remaining and a cancel link. Each run ends by writing a success or failure record
 * through WorkerHealthRecorder, and exceptions are logged but not rethrown.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;
using EvvoRix.Email;

namespace RennoRex.Jobs;

// Background job that reminds a school's admins, on fixed days, that a pending self-serve
// deletion request is going to be carried out.
public class SchoolDeletionReminderJob
{
    // Days elapsed since the request was placed on which a reminder goes out.
    private static readonly int[] ReminderDays = [15, 25, 29];

    private readonly IApplicationDbContext _db;
    private readonly IEmailSender _email;
    private readonly IConfiguration _configuration;
    private readonly IAppInformationService _appInfo;
    private readonly ILogger<SchoolDeletionReminderJob> _logger;

    public SchoolDeletionReminderJob(
        IApplicationDbContext db,
        IEmailSender email,
        IConfiguration configuration,
        IAppInformationService appInfo,
        ILogger<SchoolDeletionReminderJob> logger)
    {
        _db = db;
        _email = email;
        _configuration = configuration;
        _appInfo = appInfo;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            var pending = await _db.SchoolDeletionRequests
                .Where(d => d.Status == DeletionRequestStatus.Pending
                    && d.Origin == DeletionRequestOrigin.School)
                .ToListAsync(cancellationToken);

            var sent = 0;
            foreach (var deletion in pending)
            {
                // TimeSpan.Days truncates, so a request placed 15 days 23 hours ago counts as day
                // 15. A job that skips a day misses that reminder, and two runs on the same day
                // send it twice.
                var daysElapsed = (DateTimeOffset.UtcNow - deletion.CreatedAt).Days;
                if (!ReminderDays.Contains(daysElapsed)) continue;

                var school = await _db.Schools.AsNoTracking().FirstOrDefaultAsync(s => s.Id == deletion.SchoolId, cancellationToken);
                // A request whose school no longer exists is skipped and not counted.
                if (school is null) continue;

                // Truncated and clamped at zero, so a deletion 14.5 days away shows 14 and an
                // overdue one shows 0 rather than a negative number.
                var daysRemaining = Math.Max(0, (deletion.ScheduledDeletionAt - DateTimeOffset.UtcNow).Days);
                var admins = await _db.SchoolUsers.AsNoTracking()
                    .Where(u => u.SchoolId == school.Id && u.Role == SchoolUserRole.SchoolAdmin)
                    .ToListAsync(cancellationToken);

                // The cancel link points at the school's admin desk (/deletion-cancel/{slug}).
                var attachmentsBaseUrl = await SchoolUrlBuilder.BuildAdminDeskOriginAsync(school, _configuration, _appInfo, cancellationToken);
                var cancelUrl = $"{attachmentsBaseUrl}/deletion-cancel/{school.Slug}";
                var html = SchoolEmails.SchoolDeletionReminderHtml(school.Name, daysRemaining, deletion.ScheduledDeletionAt, cancelUrl);

                foreach (var admin in admins)
                {
                    await _email.SendAsync(admin.Email, admin.Name, $"{daysRemaining} days left before {school.Name} deletion", html, cancellationToken);
                }
                // This counts requests, not emails, so a school with no admins still adds one.
                sent++;
            }
            _logger.LogInformation("Deletion reminder job sent reminders for {Count} request(s).", sent);
            await WorkerHealthRecorder.RecordAsync(_db, nameof(SchoolDeletionReminderJob), true, null, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Deletion reminder job failed.");
            // The error is swallowed after recording, so the caller sees the run as finished.
            await WorkerHealthRecorder.RecordAsync(_db, nameof(SchoolDeletionReminderJob), false, ex.Message, cancellationToken);
        }
    }
}
