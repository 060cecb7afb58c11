/*
 * Builds the data for platform dashboard charts from the application database and a presence
 * tracker. Growth charts pass a query of creation timestamps to BuildCumulativeGrowthAsync, which
 * turns them into running totals at bucket end dates made by BuildBucketEnds. The payments chart
 * sums amounts per bucket through BucketEndFor, which uses the same Sunday and month-end
 * anchoring, so the x-axis dates match across charts. Breakdown charts group and count in SQL,
 * then label the groups in memory and sort them by count, largest first. Bucket ends are worked
 * out from the current UTC date on every call, so the service keeps no state of its own.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

public class PlatformDashboardChartService : IPlatformDashboardChartService
{
    /// <summary>
    /// Number of points in every cumulative growth chart.
    /// </summary>
    private const int BucketCount = 12;
    /// <summary>
    /// Number of points in the payments chart.
    /// </summary>
    private const int PaymentBucketCount = 6;

    private readonly IApplicationDbContext _db;
    private readonly IPresenceTracker _presence;

    public PlatformDashboardChartService(IApplicationDbContext db, IPresenceTracker presence)
    {
        _db = db;
        _presence = presence;
    }

    /// <summary>
    /// Counts every student row with no status filter, unlike the Assess growth charts below.
    /// </summary>
    public async Task<List<ChartPointDto>> GetStudentsGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default) =>
        await BuildCumulativeGrowthAsync(_db.Students.Select(s => s.CreatedAt), bucket, cancellationToken);

    public async Task<List<ChartPointDto>> GetStaffGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default) =>
        await BuildCumulativeGrowthAsync(_db.Staff.Select(s => s.CreatedAt), bucket, cancellationToken);

    public async Task<List<PlanDistributionPointDto>> GetPlanDistributionAsync(CancellationToken cancellationToken = default)
    {
        // Aggregate the (potentially large) side in SQL, then only resolve the
        // handful of distinct plan ids the grouping returned.
        var counts = await _db.Schools
            .GroupBy(s => s.PlanId)
            .Select(g => new { PlanId = g.Key, SchoolCount = g.Count() })
            .ToListAsync(cancellationToken);

        // Only non-null keys are looked up; the group of schools with no plan keeps its count and
        // is labelled in the projection below.
        var planIds = counts.Where(c => c.PlanId.HasValue).Select(c => c.PlanId!.Value).ToList();
        var plans = await _db.Plans.Where(p => planIds.Contains(p.Id))
                                   .Select(p => new { p.Id, p.Name, p.Code })
                                   .ToDictionaryAsync(p => p.Id, cancellationToken);

        return counts
            .Select(c =>
            {
                // A grouped plan id that is missing from Plans also falls back to "No
                // Plan"/"none", so it shares that label with the unassigned group.
                var plan = c.PlanId.HasValue && plans.TryGetValue(c.PlanId.Value, out var found) ? found : null;
                return new PlanDistributionPointDto(plan?.Name ?? "No Plan", plan?.Code ?? "none", c.SchoolCount);
            })
            .OrderByDescending(p => p.SchoolCount)
            .ToList();
    }

    // -------- Assess --------

    public async Task<List<ChartPointDto>> GetAssessOrganisationsGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default) =>
        await BuildCumulativeGrowthAsync(_db.AssessOrganizations.Where(o => o.Status == AssessOrganizationStatus.Approved).Select(o => o.CreatedAt), bucket, cancellationToken);

    /// <summary>
    /// Only published events count, but each one is placed on the line by its CreatedAt, not by
    /// when it was published.
    /// </summary>
    public async Task<List<ChartPointDto>> GetAssessEventsGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default) =>
        await BuildCumulativeGrowthAsync(_db.AssessEvents.Where(e => e.Status == AssessEventStatus.Published).Select(e => e.CreatedAt), bucket, cancellationToken);

    public async Task<List<ChartPointDto>> GetAssessCandidatesGrowthAsync(ChartBucket bucket, CancellationToken cancellationToken = default) =>
        // Revoked candidates are left out of the chart.
        await BuildCumulativeGrowthAsync(_db.AssessCandidates.Where(c => !c.IsRevoked).Select(c => c.CreatedAt), bucket, cancellationToken);

    public async Task<List<AssessBreakdownPointDto>> GetAssessOrganisationPlansAsync(CancellationToken cancellationToken = default)
    {
        // Same aggregate-then-resolve-ids shape as GetPlanDistributionAsync.
        var counts = await _db.AssessOrganizations
            .Where(o => o.Status == AssessOrganizationStatus.Approved)
            .GroupBy(o => o.AssessPlanId)
            .Select(g => new { PlanId = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // Unassigned organisations are counted too and fall back to the "No plan" label below.
        var planIds = counts.Where(c => c.PlanId.HasValue).Select(c => c.PlanId!.Value).ToList();
        var plans = await _db.AssessPlans.Where(p => planIds.Contains(p.Id))
                                  .Select(p => new { p.Id, p.Name, p.Code })
                                  .ToDictionaryAsync(p => p.Id, cancellationToken);

        return counts
            .Select(c =>
            {
                var plan = c.PlanId.HasValue && plans.TryGetValue(c.PlanId.Value, out var found) ? found : null;
                return new AssessBreakdownPointDto(plan?.Name ?? "No plan", plan?.Code ?? "none", c.Count);
            })
            .OrderByDescending(p => p.Count)
            .ToList();
    }

    public async Task<List<AssessBreakdownPointDto>> GetAssessFormKindsAsync(CancellationToken cancellationToken = default)
    {
        // FormKind lives on AssessPaper (the form), not the event — count papers.
        var counts = await _db.AssessPapers
            .Where(p => !p.IsArchived)
            .GroupBy(p => p.Kind)
            .Select(g => new { Kind = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // Every kind other than Quiz is labelled as Surveys.
        return counts
            .Select(c => c.Kind == AssessFormKind.Quiz
                ? new AssessBreakdownPointDto("Quizzes", "quiz", c.Count)
                : new AssessBreakdownPointDto("Surveys", "survey", c.Count))
            .OrderByDescending(p => p.Count)
            .ToList();
    }

    public async Task<List<AssessBreakdownPointDto>> GetAssessSittingStatusesAsync(CancellationToken cancellationToken = default)
    {
        // Soft-deleted sittings are excluded.
        var counts = await _db.AssessSittings
            .Where(s => s.DeletedAt == null)
            .GroupBy(s => s.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // The label is the enum member's name, and the code is the same name in lower case.
        return counts
            .Select(c => new AssessBreakdownPointDto(c.Status.ToString(), c.Status.ToString().ToLowerInvariant(), c.Count))
            .OrderByDescending(p => p.Count)
            .ToList();
    }

    public async Task<ActiveUsersChartDto> GetActiveUsersAsync(CancellationToken cancellationToken = default)
    {
        // The count and the history are read in two separate calls, so the current count and the
        // latest history sample may come from different moments.
        var current = await _presence.CountAsync(cancellationToken);
        var history = await _presence.GetHistoryAsync(cancellationToken);

        return new ActiveUsersChartDto
        {
            CurrentCount = current,
            History = history.Select(s => new ActiveUsersSampleDto(s.Timestamp, s.Count)).ToList()
        };
    }

    public async Task<List<MoneyChartPointDto>> GetPaymentsReceivedAsync(ChartBucket bucket, CancellationToken cancellationToken = default)
    {
        // Buckets the payment dates in memory, with zero-filled buckets so the
        // chart has a continuous line even in empty periods.
        var bucketEnds = BuildBucketEnds(bucket, PaymentBucketCount);
        // A weekly bucket runs from the Monday six days before its Sunday end. A monthly bucket
        // starts on the first of its month, so with six monthly buckets the query starts on the
        // first day of the month five months back.
        var earliestStart = bucket == ChartBucket.Week
            ? bucketEnds[0].AddDays(-6)
            : new DateOnly(bucketEnds[0].Year, bucketEnds[0].Month, 1);

        // Only a lower bound is applied. Rows dated after the last bucket end are still loaded,
        // but they are never read at the lookup below.
        var payments = await _db.FeePayments
            .Where(p => p.PaymentDate >= earliestStart)
            .Select(p => new { p.PaymentDate, p.AmountPaid })
            .ToListAsync(cancellationToken);

        // Each key is produced by BucketEndFor, so every key that falls in range equals one of the
        // bucketEnds entries.
        var sumsByBucketEnd = payments
            .GroupBy(p => BucketEndFor(p.PaymentDate, bucket))
            .ToDictionary(g => g.Key, g => g.Sum(p => p.AmountPaid));

        // A bucket with no payments gets the default sum of zero, which keeps the line continuous.
        return bucketEnds.Select(end => new MoneyChartPointDto(end, Money.ToMajor(sumsByBucketEnd.GetValueOrDefault(end)))).ToList();
    }

    /// <summary>
    /// For Month, the bucket end is the last day of the date's own month.
    /// </summary>
    private static DateOnly BucketEndFor(DateOnly date, ChartBucket bucket) => bucket switch
    {
        // Sunday-anchored week — matches BuildBucketEnds so every line on this
        // page shares identical x-axis tick dates.
        ChartBucket.Week => date.AddDays((7 - (int)date.DayOfWeek) % 7),
        _ => new DateOnly(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month))
    };

    // One DB round-trip (pulls just the createdAt column, no need to materialise
    // full entities), then walks the sorted timeline once across all buckets —
    // cheaper than N separate COUNT queries for modest entity counts.
    private static async Task<List<ChartPointDto>> BuildCumulativeGrowthAsync(IQueryable<DateTimeOffset> createdAtQuery, ChartBucket bucket, CancellationToken cancellationToken)
    {
        // Only the timestamp column is loaded, and it is sorted in SQL so the loop below can count
        // with a single forward pass.
        var timeline = await createdAtQuery.OrderBy(t => t).ToListAsync(cancellationToken);
        var bucketEnds = BuildBucketEnds(bucket, BucketCount);

        var result = new List<ChartPointDto>(bucketEnds.Count);
        var index = 0;
        foreach (var end in bucketEnds)
        {
            // The cutoff is the last tick of the end date at UTC. DateTimeOffset compares
            // instants, so timestamps stored with other offsets are converted before the
            // comparison.
            var cutoff = new DateTimeOffset(end.ToDateTime(TimeOnly.MaxValue), TimeSpan.Zero);
            while (index < timeline.Count && timeline[index] <= cutoff) index++;
            // The index never resets, so each point is a running total that includes every row
            // before the first bucket. For example, with timestamps at three, two and one weeks
            // ago and weekly buckets, the three newest points could read 1, 2, 3, while all
            // earlier points read 0.
            result.Add(new ChartPointDto(end, index));
        }

        return result;
    }

    private static List<DateOnly> BuildBucketEnds(ChartBucket bucket, int count)
    {
        // The date comes from the UTC clock, so close to local midnight "today" can differ from
        // the user's date.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        var ends = new List<DateOnly>(count);

        if (bucket == ChartBucket.Week)
        {
            // Anchor each bucket on the upcoming Sunday. Walking back from there
            // makes every weekly chart on this page share identical x-axis tick
            // dates, so lines align and crosshairs match.
            var thisSaturday = today.AddDays((7 - (int)today.DayOfWeek) % 7);
            // Counting i down from count - 1 adds the ends oldest first, so the newest bucket ends
            // the list.
            for (var i = count - 1; i >= 0; i--) ends.Add(thisSaturday.AddDays(-7 * i));
        }
        else
        {
            for (var i = count - 1; i >= 0; i--)
            {
                // AddMonths may move the day back at a month's end, but only the year and month
                // are used, so the chosen month is still exact.
                var monthStart = today.AddMonths(-i);
                ends.Add(new DateOnly(monthStart.Year, monthStart.Month, DateTime.DaysInMonth(monthStart.Year, monthStart.Month)));
            }
        }

        return ends;
    }
}
