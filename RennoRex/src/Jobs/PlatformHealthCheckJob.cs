using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Application.PlatformNotifications;
using RalleTo.Domain.Entities;

namespace RennoRex.Jobs;

// Platform Admin heads-up scanners. Scans for:
//   - a lapsed subscription (SubscriptionEndsAt has passed);
//   - an onboarding request stuck unpaid for more than 24h;
//   - a background job whose last run failed.
//
// Each alert carries a dedup key built from the school's/request's own Guid so distinct schools
// stay distinct instead of sharing one notice per notice type.
public class PlatformHealthCheckJob
{
    private static readonly TimeSpan StaleOnboardingAge = TimeSpan.FromHours(24);

    private readonly IApplicationDbContext _db;
    private readonly IPlatformNotifier _notifier;
    private readonly ILogger<PlatformHealthCheckJob> _logger;

    public PlatformHealthCheckJob(IApplicationDbContext db, IPlatformNotifier notifier, ILogger<PlatformHealthCheckJob> logger)
    {
        _db = db;
        _notifier = notifier;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Scans run in sequence and stop at the first exception, so a failing subscription
            // scan also skips the onboarding and worker scans for this run.
            await ScanLapsedSubscriptionsAsync(cancellationToken);
            await ScanStaleOnboardingRequestsAsync(cancellationToken);
            await ScanUnhealthyWorkersAsync(cancellationToken);
            await WorkerHealthRecorder.RecordAsync(_db, "PlatformHealthCheck", true, null, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Platform health check job run failed.");
            // The failure is recorded before rethrowing, so the next run's worker scan can raise a
            // notice about this job itself.
            await WorkerHealthRecorder.RecordAsync(_db, "PlatformHealthCheck", false, ex.Message, cancellationToken);
            // Rethrowing lets the scheduler see the run as failed, unlike the deletion reminder
            // job, which swallows its exception.
            throw;
        }
    }

    private async Task ScanLapsedSubscriptionsAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        var lapsed = await _db.Schools
            .Where(s => s.SubscriptionEndsAt != null && s.SubscriptionEndsAt < now)
            .Select(s => new { s.Id, s.Name, s.SubscriptionEndsAt })
            .ToListAsync(cancellationToken);

        foreach (var school in lapsed)
        {
            await _notifier.NotifyAsync(
                "subscription.lapsed",
                $"{school.Name}'s subscription lapsed",
                $"{school.Name}'s subscription ended on {school.SubscriptionEndsAt:dd MMM yyyy} and hasn't been renewed.",
                relatedEntityId: school.Id,
                dedupeKey: $"sub-lapsed:{school.Id}:{school.SubscriptionEndsAt:O}",
                cancellationToken);
        }
    }

    private async Task ScanStaleOnboardingRequestsAsync(CancellationToken cancellationToken)
    {
        // With a 24h age, a request created at 09:00 Monday becomes stale from 09:00 Tuesday
        // onward.
        var cutoff = DateTimeOffset.UtcNow - StaleOnboardingAge;
        var stale = await _db.SchoolOnboardingRequests
            .Where(r => r.CreatedAt < cutoff && r.CompletedAt == null)
            .Select(r => new { r.Id, r.Name, r.AdminEmail })
            .ToListAsync(cancellationToken);

        foreach (var request in stale)
        {
            await _notifier.NotifyAsync(
                "onboarding.stale",
                $"Onboarding stalled: {request.Name}",
                $"{request.Name} ({request.AdminEmail}) still hasn't paid their onboarding invoice after 24 hours.",
                relatedEntityId: request.Id,
                dedupeKey: $"onboarding-stale:{request.Id}",
                cancellationToken);
        }
    }

    private async Task ScanUnhealthyWorkersAsync(CancellationToken cancellationToken)
    {
        // One notice per still-broken worker type (not one per tenant school, unlike the two scans above).
        // Including the last failure's own timestamp in the dedup key makes a fresh failure distinct
        // from an older one for the same worker type.
        var unhealthy = await _db.WorkerRuns
            .Where(w => !w.LastRunSucceeded)
            .Select(w => new { w.WorkerName, w.LastRunAt, w.LastError })
            .ToListAsync(cancellationToken);

        foreach (var worker in unhealthy)
        {
            await _notifier.NotifyAsync(
                "worker.unhealthy",
                $"Background job failing: {worker.WorkerName}",
                worker.LastError ?? $"{worker.WorkerName} failed its last run at {worker.LastRunAt:dd MMM yyyy HH:mm}.",
                relatedEntityId: null,
                dedupeKey: $"worker-unhealthy:{worker.WorkerName}:{worker.LastRunAt:O}",
                cancellationToken);
        }
    }
}
