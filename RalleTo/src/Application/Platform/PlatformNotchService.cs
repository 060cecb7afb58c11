/*
 * Builds the platform admin's summary of items needing attention by running four independent
 * queries against the application database, one after another, and packing the results into a
 * single DTO. All time comparisons share one UTC instant taken at the start of the call, and
 * nothing is kept between calls.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

public record PlatformNotchSummaryDto
{
    // Count of open onboarding invitations awaiting School-side signup.
    public int PendingOnboardingCount { get; init; }
    // Count of testimonials awaiting moderation.
    public int PendingTestimonialsCount { get; init; }
    // Schools whose subscription lapsed since the start of today (UTC).
    public int SubscriptionsLapsedTodayCount { get; init; }
    // Worker names whose most recent run failed.
    public IReadOnlyList<string> UnhealthyWorkers { get; init; } = Array.Empty<string>();
}

public class PlatformNotchService : IPlatformNotchService
{
    private readonly IApplicationDbContext _db;

    public PlatformNotchService(IApplicationDbContext db)
    {
        _db = db;
    }

    public async Task<PlatformNotchSummaryDto> GetSummaryAsync(CancellationToken cancellationToken = default)
    {
        // Captured once so every query below compares against the same instant.
        var now = DateTimeOffset.UtcNow;
        // Midnight UTC of the current day; at 14:30 UTC this gives 00:00 of the same day.
        var todayStart = new DateTimeOffset(now.Date, TimeSpan.Zero);

        // Counts requests whose expiry is still in the future; one expiring exactly now is
        // excluded.
        var pendingOnboardingCount = await _db.SchoolOnboardingRequests
            .CountAsync(r => r.ExpiresAt > now, cancellationToken);

        var pendingTestimonialsCount = await _db.Testimonials
            .CountAsync(t => t.Status == TestimonialStatus.Pending, cancellationToken);

        // Half-open window from midnight to now: at 14:30, an end time of 09:00 counts, but 18:00
        // later today does not yet.
        var subscriptionsLapsedTodayCount = await _db.Schools
            .CountAsync(s => s.SubscriptionEndsAt >= todayStart && s.SubscriptionEndsAt < now, cancellationToken);

        // Names are sorted alphabetically so the list order is stable between calls.
        var unhealthyWorkers = await _db.WorkerRuns
            .Where(w => !w.LastRunSucceeded)
            .OrderBy(w => w.WorkerName)
            .Select(w => w.WorkerName)
            .ToListAsync(cancellationToken);

        return new PlatformNotchSummaryDto
        {
            PendingOnboardingCount = pendingOnboardingCount,
            PendingTestimonialsCount = pendingTestimonialsCount,
            SubscriptionsLapsedTodayCount = subscriptionsLapsedTodayCount,
            UnhealthyWorkers = unhealthyWorkers,
        };
    }
}
