using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RennoRex.Jobs;

/// <summary>
/// Worker job that moves a school's subscription
/// <c>Status</c> through its lifecycle as the plan's
/// <c>SubscriptionEndsAt</c> date rolls by:
///
/// <code>
///   any (not trial) →  active      (endsAt not yet passed — restores normal access)
///   any             →  grace       (endsAt passed, but within 7 days)
///   any             →  restricted  (endsAt passed more than 7 days ago)
/// </code>
///
/// During the grace window the school keeps full access, giving the
/// customer warning before any restriction.
/// </summary>
public class SubscriptionStatusEnforcerJob
{
    private readonly IApplicationDbContext _db;
    private readonly ILogger<SubscriptionStatusEnforcerJob> _logger;

    public SubscriptionStatusEnforcerJob(
        IApplicationDbContext db,
        ILogger<SubscriptionStatusEnforcerJob> logger)
    {
        _db = db;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        // One timestamp for the whole run, so every school is judged against the same instant and
        // a run that crosses midnight treats all schools alike.
        var now = DateTimeOffset.UtcNow;

        // Schools with no end date are never loaded, so their status is never changed by this job.
        var schools = await _db.Schools
            .Where(s => s.SubscriptionEndsAt != null)
            .ToListAsync(cancellationToken);

        foreach (var school in schools)
        {
            var endsAt = school.SubscriptionEndsAt!.Value;
            // A school whose end date equals now still counts as paid up.
            if (endsAt >= now)
            {
                // Active or renewed — clear any prior grace state, but keep trials as they are.
                school.SubscriptionStatus = school.SubscriptionStatus == SubscriptionStatus.Trial
                    ? SubscriptionStatus.Trial
                    : SubscriptionStatus.Active;
                continue;
            }

            // Fractional days, so 7.5 days overdue is past the grace window and becomes
            // restricted, while exactly 7.0 stays in grace.
            var daysOverdue = (now - endsAt).TotalDays;
            if (daysOverdue <= 7)
            {
                school.SubscriptionStatus = SubscriptionStatus.GracePeriod;
            }
            else
            {
                school.SubscriptionStatus = SubscriptionStatus.Ended;
            }
        }

        // One save for all schools, after the loop, so a cancelled run changes nothing.
        await _db.SaveChangesAsync(cancellationToken);
        // Health is recorded only after the save succeeds, since an exception skips this line.
        await WorkerHealthRecorder.RecordAsync(_db, nameof(SubscriptionStatusEnforcerJob), true, cancellationToken: cancellationToken);
    }
}
