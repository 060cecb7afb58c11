/*
 * Builds the Assess home-page snapshot for one organisation. GetAsync first finalizes whatever is
 * due on every sitting that still has unsubmitted attempts, then gathers per-sitting counts, the
 * newest submissions, seat and paper figures and events, and folds them into one
 * AssessDashboardDto. The finalizing step comes first so the later queries see what it settles.
 * Sitting state comes from AssessSittingService.EffectiveStatus. An event counts as live from its
 * start until its end, or an assumed end from EndsAtOrDefault, plus a twelve-hour grace.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Assess;

/// <summary>
/// Everything the Assess home page shows for an organisation. Sittings,
/// papers and seats are counted in the database rather than streamed into
/// memory.
/// </summary>
public class AssessDashboardService : IAssessDashboardService
{
    private readonly IApplicationDbContext _db;

    public AssessDashboardService(IApplicationDbContext db) => _db = db;

    /// <summary>
    /// All queries run one after another on the same context. The entitlement limits are only
    /// copied into the result and are not checked against the counts here.
    /// </summary>
    public async Task<AssessDashboardDto> GetAsync(Guid organizationId,
        CancellationToken cancellationToken = default)
    {
        // Supplies the plan limits and the events flag. It is used only when the result is built
        // at the end.
        var e = await AssessEntitlements.ForAsync(_db, organizationId, cancellationToken);
        var now = DateTimeOffset.UtcNow;
        // Midnight UTC on the first of the current month: any moment on the 17th gives the 1st at
        // 00:00 UTC. Submissions and registrations are counted from this point.
        var monthStart = new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero);

        // Sittings with unfinished attempts settle whatever is due before
        // the home page counts them.
        var ended = await _db.AssessAttempts.AsNoTracking()
            .Where(a => a.Sitting.OrganizationId == organizationId)
            .Where(a => a.SubmittedAt == null && !a.IsVoided)
            .Select(a => a.SittingId)
            .Distinct()
            .ToListAsync(cancellationToken);
        // One instance serves every sitting id. Each FinalizeDueAsync call is awaited before the
        // next, because they all share one context.
        var sitting = new AssessSitService(_db, null, null, null, null);
        foreach (var id in ended) await sitting.FinalizeDueAsync(id, cancellationToken);

        // ---- sittings ------------------------------------------------------
        var sittings = await _db.AssessSittings.AsNoTracking()
            .Where(s => s.OrganizationId == organizationId && s.DeletedAt == null)
            .Select(s => new SittingFacts
            {
                Id = s.Id,
                Title = s.Title,
                Status = s.Status,
                OpensAt = s.OpensAt,
                ClosesAt = s.ClosesAt,
                CreatedAt = s.CreatedAt,
                Candidates = s.Candidates.Count,
                InProgress = s.Attempts.Count(a => !a.IsVoided && a.SubmittedAt == null),
                Submitted = s.Attempts.Count(a => !a.IsVoided && a.SubmittedAt != null),
                ToMark = s.Attempts.Count(a =>
                    !a.IsVoided && a.SubmittedAt != null && a.PendingMarking > 0),
            }).ToListAsync(cancellationToken);

        // The page reads state with the same logic as the sitting service,
        // so a sitting can never say "in progress" here and "closed" over
        // there.
        var rows = sittings
            .Select(s => (S: s, State: AssessSittingService.EffectiveStatus(
                s.Status, s.OpensAt, s.ClosesAt, now)))
            .ToList();

        // Only published sittings whose effective state is Open or Scheduled count as live, so
        // drafts and closed sittings drop out. live.Count feeds UpcomingSittings, so that figure
        // includes sittings that are already open.
        var live = rows.Where(x => x.S.Status == AssessSittingStatus.Published
                                && (x.State == "Open" || x.State == "Scheduled")).ToList();
        // The sittings open right now, which become LiveSittings.
        var liveOrg = live.Where(x => x.State == "Open").ToList();
        var liveNow = liveOrg.Select(x => ToSittingDto(x)).ToList();
        // Sorted by OpensAt, so a scheduled sitting with no OpensAt sorts ahead of dated ones.
        // Only the earliest five are kept.
        var nextSittings = live.Where(x => x.State == "Scheduled")
            .OrderBy(x => x.S.OpensAt).Take(5).Select(x => ToSittingDto(x)).ToList();

        // ---- submissions ---------------------------------------------------
        var submissions = await _db.AssessAttempts.AsNoTracking()
            .Where(a => a.Sitting.OrganizationId == organizationId
                     && !a.IsVoided && a.SubmittedAt != null)
            .OrderByDescending(a => a.SubmittedAt)
            .Select(a => new
            {
                a.Id,
                a.SittingId,
                SittingTitle = a.Sitting.Title,
                a.Name,
                a.Score,
                a.MaxScore,
                a.PendingMarking,
                a.SubmittedAt,
            })
            .Take(400)
            .ToListAsync(cancellationToken);

        // The average score uses only attempts from the last 90 days that are fully marked and
        // have a positive maximum. submissions holds at most the newest 400, so the average, the
        // activity strip and SubmissionsThisMonth all work within that cap.
        var ninetyDaysAgo = now.AddDays(-90);
        var marked = submissions.Where(a => a.PendingMarking == 0 && a.MaxScore > 0
                                         && a.SubmittedAt >= ninetyDaysAgo).ToList();

        // Activity strip — the last 14 days filled, empty ones visible.
        var today = DateOnly.FromDateTime(now.UtcDateTime);
        // i runs from 0 to 13, giving today minus 13 for i = 0 and today for i = 13, oldest first.
        // Each day counts submissions by their UTC date, and days with none keep a count of zero.
        var activity = Enumerable.Range(0, 14)
            .Select(i => today.AddDays(i - 13))
            .Select(day => new AssessDashboardDayDto
            {
                Date = day,
                Count = submissions.Count(a =>
                    DateOnly.FromDateTime(a.SubmittedAt!.Value.UtcDateTime) == day),
            })
            .ToList();

        // ---- people and paper ----------------------------------------------
        var seatsUsed = await AssessCandidateService.SeatsUsedThisMonthAsync(
            _db, organizationId, cancellationToken);
        // Counted in the database. Unlike the sitting and event queries, no DeletedAt filter is
        // applied.
        var papers = await _db.AssessPapers.CountAsync(
            p => p.OrganizationId == organizationId, cancellationToken);

        // ---- events --------------------------------------------------------
        var events = await _db.AssessEvents.AsNoTracking()
            .Where(x => x.OrganizationId == organizationId && x.DeletedAt == null)
            .Select(x => new
            {
                x.Id,
                x.Title,
                x.Status,
                x.StartsAt,
                x.EndsAt,
                x.IsOnline,
                x.VenueName,
                x.Capacity,
                Registered = x.Registrations.Where(r => r.Status == AssessRegistrationStatus.Going).Sum(r => 1 + r.Guests),
                Arrived = x.Registrations.Where(r => r.Status == AssessRegistrationStatus.Going).Sum(r => r.AdmittedCount),
            })
            .ToListAsync(cancellationToken);

        // Running events stay live for a grace period after they end.
        var doorGrace = TimeSpan.FromHours(12);
        // Only published events feed the live, next and upcoming figures. The Events total and
        // HasEvent use every non-deleted event, whatever its status.
        var eventFacts = events.Where(e => e.Status == AssessEventStatus.Published).ToList();
        // Live means started and not yet past its end plus the grace. An event starting at 18:00
        // with no end is given 21:00, so it stays live until 09:00 the next day.
        var liveEvents = eventFacts
            .Where(e => e.StartsAt <= now
                && now < AssessDashboardService.EndsAtOrDefault(e.StartsAt, e.EndsAt) + doorGrace)
            .OrderBy(e => e.StartsAt)
            .Select(e => new AssessDashboardEventDto
            {
                Id = e.Id, Title = e.Title, StartsAt = e.StartsAt, EndsAt = e.EndsAt,
                IsOnline = e.IsOnline, VenueName = e.VenueName,
                Registered = e.Registered, Capacity = e.Capacity, Arrived = e.Arrived,
                Status = "Live",
            }).ToList();
        // Only events with a start strictly after now, earliest first, at most five. An event
        // starting exactly now is in neither list.
        var nextEvents = eventFacts
            .Where(e => e.StartsAt > now)
            .OrderBy(e => e.StartsAt)
            .Take(5)
            .Select(e => new AssessDashboardEventDto
            {
                Id = e.Id, Title = e.Title, StartsAt = e.StartsAt, EndsAt = e.EndsAt,
                IsOnline = e.IsOnline, VenueName = e.VenueName,
                Registered = e.Registered, Capacity = e.Capacity, Arrived = e.Arrived,
                Status = "Scheduled",
            }).ToList();
        // Counts published events not yet past their end plus the grace, so live events are
        // included along with future ones.
        var upcomingEvents = eventFacts.Count(e => now < AssessDashboardService.EndsAtOrDefault(e.StartsAt, e.EndsAt) + doorGrace);
        // Each non-cancelled registration created since monthStart counts once, whatever its guest
        // count. The per-event Registered figure instead adds 1 + Guests for each Going
        // registration.
        var regsThisMonth = await _db.AssessEventRegistrations.AsNoTracking()
            .CountAsync(r => r.Event.OrganizationId == organizationId
                          && r.Event.DeletedAt == null
                          && r.Status != AssessRegistrationStatus.Cancelled
                          && r.CreatedAt >= monthStart, cancellationToken);

        // Each percentage is Score / MaxScore * 100, rounded to one decimal. Marks of 9/10 and 1/2
        // give 90 and 50, so the average is 70.0. RecentResults are the four newest submissions,
        // with a null percent while marking is pending or MaxScore is not positive. MarkingQueue
        // lists up to four sittings with the most attempts awaiting marking. HasResponse is also
        // true when only in-progress attempts exist.
        return new AssessDashboardDto
        {
            Papers = papers,
            Sittings = sittings.Count,
            UpcomingSittings = live.Count,
            Candidates = sittings.Sum(s => s.Candidates),
            InProgress = sittings.Sum(s => s.InProgress),
            SubmissionsThisMonth = submissions.Count(a => a.SubmittedAt >= monthStart),
            AverageScorePercent = marked.Count == 0 ? null
                : Math.Round(marked.Average(a => (double)(a.Score / a.MaxScore * 100)), 1),
            SeatsUsed = seatsUsed,
            SeatsIncluded = e.IncludedSeatsPerMonth,
            PackSeatsLeft = await AssessSeatPackLedger.SeatsLeftAsync(_db, organizationId, cancellationToken),
            MaxPapers = e.MaxPapers,
            MaxSittings = e.MaxSittings,
            NeedsMarking = sittings.Sum(s => s.ToMark),
            LiveSittings = liveNow,
            NextSittings = nextSittings,
            MarkingQueue = sittings.OrderByDescending(s => s.ToMark).Where(s => s.ToMark > 0)
                .Take(4).Select(s => new AssessDashboardMarkingDto
                {
                    SittingId = s.Id,
                    Title = s.Title,
                    Papers = s.ToMark,
                }).ToList(),
            RecentResults = submissions.Take(4).Select(a => new AssessDashboardResultDto
            {
                Id = a.Id,
                SittingId = a.SittingId,
                SittingTitle = a.SittingTitle,
                CandidateName = string.IsNullOrWhiteSpace(a.Name) ? "No name" : a.Name,
                ScorePercent = a.PendingMarking > 0 || a.MaxScore <= 0
                    ? null
                    : Math.Round((double)(a.Score / a.MaxScore * 100), 1),
                SubmittedAt = a.SubmittedAt!.Value,
            }).ToList(),
            Activity = activity,
            HasPaper = papers > 0,
            HasSitting = sittings.Count > 0,
            HasPublishedSitting = sittings.Any(s => s.Status != AssessSittingStatus.Draft),
            HasResponse = submissions.Count > 0 || sittings.Sum(s => s.InProgress) > 0,
            Events = events.Count,
            UpcomingEvents = upcomingEvents,
            RegistrationsThisMonth = regsThisMonth,
            MaxEvents = e.MaxEvents,
            EventsEnabled = e.Events,
            LiveEvents = liveEvents,
            NextEvents = nextEvents,
            HasEvent = events.Count > 0,
        };
    }

    /// <summary>
    /// Projection target for the sittings query, so Entity Framework computes the candidate and
    /// attempt counts in SQL instead of loading rows.
    /// </summary>
    private sealed class SittingFacts
    {
        public Guid Id { get; init; }
        public string Title { get; init; } = string.Empty;
        public AssessSittingStatus Status { get; init; }
        /// <summary>
        /// Either bound may be missing. EffectiveStatus decides what a missing bound means.
        /// </summary>
        public DateTimeOffset? OpensAt { get; init; }
        public DateTimeOffset? ClosesAt { get; init; }
        public DateTimeOffset CreatedAt { get; init; }
        public int Candidates { get; init; }
        public int InProgress { get; init; }
        public int Submitted { get; init; }
        /// <summary>
        /// Counts submitted, non-voided attempts with any PendingMarking above zero: one per
        /// attempt, however many answers are pending.
        /// </summary>
        public int ToMark { get; init; }
    }

    /// <summary>
    /// Pairs the facts with the effective state worked out in GetAsync. That state string is what
    /// the page shows as Status, not the stored status.
    /// </summary>
    private static AssessDashboardSittingDto ToSittingDto(
        (SittingFacts S, string State) x) => new()
        {
            Id = x.S.Id,
            Title = x.S.Title,
            // A sitting with no opening time starts when it was created.
            StartsAt = x.S.OpensAt ?? x.S.CreatedAt,
            ClosesAt = x.S.ClosesAt,
            Candidates = x.S.Candidates,
            InProgress = x.S.InProgress,
            Submitted = x.S.Submitted,
            Status = x.State,
        };

    /// <summary>An event with no end is taken to run three hours.</summary>
    internal static DateTimeOffset EndsAtOrDefault(DateTimeOffset starts, DateTimeOffset? ends) =>
        ends ?? starts.AddHours(3);
}
