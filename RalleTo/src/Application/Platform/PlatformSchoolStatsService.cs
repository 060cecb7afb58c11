/*
 * Gathers one school's statistics for a platform support view. It first confirms the school
 * exists, then fixes a single UTC instant and date. Next it runs a series of EF Core counts, sums,
 * min/max lookups and narrow projections, each filtered by the school id and awaited one after
 * another on the same context. Money is summed as long minor units and converted to major units
 * only when the DTO is filled. Rows dated inside an eight-week window are pulled into memory and
 * bucketed into zero-filled Monday weeks, so the chart has exactly WeeksShown entries even for an
 * idle school.
 */
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Entities;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Platform;

/// <summary>
/// Builds the support package's per-school statistics (<see cref="PlatformSchoolStatsDto"/>).
///
/// Everything here is one SchoolId-scoped query set, read across tenants for the platform view.
/// All times are computed as DateTimeOffset/DateOnly constants in C# — never DB NOW()/CURRENT_DATE.
/// </summary>
public class PlatformSchoolStatsService : IPlatformSchoolStatsService
{
    /// <summary>
    /// Sets the number of weekly chart buckets, and so how far back the window's first Monday lies.
    /// </summary>
    private const int WeeksShown = 8;
    private readonly IApplicationDbContext _db;

    public PlatformSchoolStatsService(IApplicationDbContext db) => _db = db;

    public async Task<PlatformSchoolStatsDto?> GetAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        // An unknown id returns null instead of a DTO of zeros, so callers can tell a missing
        // school from an empty one.
        if (!await _db.Schools.AsNoTracking().AnyAsync(s => s.Id == schoolId, cancellationToken))
            return null;

        // Captured once so GeneratedAt and every relative window are measured from the same
        // moment.
        var now = DateTimeOffset.UtcNow;
        // The calendar date is taken from the UTC time, so date-based windows follow UTC days.
        var today = DateOnly.FromDateTime(now.UtcDateTime);

        var sevenDaysAgo = now.AddDays(-7);
        var thirtyDaysAgo = now.AddDays(-30);
        // PaymentDate and attendance Date are compared as calendar dates against this UTC date.
        // CreatedAt, SentAt and the other instants use thirtyDaysAgo.
        var thirtyDaysAgoDate = today.AddDays(-30);
        // The chart window: the Monday-anchored week containing today, back (WeeksShown - 1) weeks.
        var firstWeek = StartOfWeek(today).AddDays(-7 * (WeeksShown - 1));
        // Midnight UTC of firstWeek, the instant form used to filter CreatedAt columns. Example:
        // on a Wednesday, StartOfWeek steps back 2 days to Monday, then 49 more days, so the
        // window opens 51 days before today.
        var weeksFrom = new DateTimeOffset(firstWeek.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);

        // ---------------- Students + signup activity (absolute dates; activity = record creation)
        var students = _db.Students.AsNoTracking().Where(s => s.SchoolId == schoolId);
        // Each CountAsync, MinAsync or MaxAsync on the composed students query is a separate
        // database round trip.
        var totalStudents = await students.CountAsync(cancellationToken);
        var activeStudents = await students.CountAsync(s => s.Status == StudentStatus.Active, cancellationToken);
        var addedLast7 = await students.CountAsync(s => s.CreatedAt >= sevenDaysAgo, cancellationToken);
        var addedLast30 = await students.CountAsync(s => s.CreatedAt >= thirtyDaysAgo, cancellationToken);
        // The cast to a nullable type makes Min/Max over a school with no students return null
        // rather than fail.
        var firstStudentAt = await students.MinAsync(s => (DateTimeOffset?)s.CreatedAt, cancellationToken);
        var lastStudentAt = await students.MaxAsync(s => (DateTimeOffset?)s.CreatedAt, cancellationToken);
        // Only the timestamps are fetched; the weekly loop below buckets them in memory.
        var studentDates = await students
            .Where(s => s.CreatedAt >= weeksFrom)
            .Select(s => s.CreatedAt).ToListAsync(cancellationToken);

        // ---------------- Structure
        var activeStaff = await _db.Staff.CountAsync(
            s => s.SchoolId == schoolId && s.Status == StaffStatus.Active, cancellationToken);
        var classes = await _db.ClassRooms.CountAsync(c => c.SchoolId == schoolId, cancellationToken);
        // Scoped through a correlated Students subquery, then distinct on ParentId, so a parent
        // linked to two children counts once.
        var parentsLinked = await _db.ParentStudents.AsNoTracking()
            .Where(ps => _db.Students.Any(s => s.Id == ps.StudentId && s.SchoolId == schoolId))
            .Select(ps => ps.ParentId).Distinct().CountAsync(cancellationToken);
        var templates = await _db.FeeTemplates.CountAsync(t => t.SchoolId == schoolId, cancellationToken);

        // ---------------- Billing / collection (Money: ints only)
        var bills = _db.StudentBills.AsNoTracking().Where(b => b.SchoolId == schoolId && b.Status != BillStatus.Cancelled);
        var billCount = await bills.CountAsync(cancellationToken);
        // Counts distinct students, so several bills for one student count once.
        var studentsWithBills = await bills.Select(b => b.StudentId).Distinct().CountAsync(cancellationToken);
        // Each bill contributes OriginalAmount minus ExclusionAmount. The long? cast widens the
        // sum and makes an empty set yield null, which is coalesced to 0.
        var billedTotal = await bills.SumAsync(b => (long?)(b.OriginalAmount - b.ExclusionAmount), cancellationToken) ?? 0L;
        // Summed over the same non-cancelled bills as billedTotal.
        var outstanding = await bills.SumAsync(b => (long?)b.AmountDue, cancellationToken) ?? 0L;

        // The same Void-excluded set restricted to bills raised inside the window → billed-per-week bars.
        var billDates = await bills
            .Where(b => b.CreatedAt >= weeksFrom)
            .Select(b => b.CreatedAt).ToListAsync(cancellationToken);

        // Every payment row for the school is included, with no filter on whether its bill was
        // cancelled.
        var paymentsQ = _db.FeePayments.AsNoTracking().Where(p => p.SchoolId == schoolId);
        var payments = await paymentsQ.CountAsync(cancellationToken);
        var collected = await paymentsQ.SumAsync(p => (long?)p.AmountPaid, cancellationToken) ?? 0L;

        // Online payments, split by provider.
        var onlineQ = paymentsQ.Where(p => p.Method == PaymentMethod.Online);
        var onlinePayments = await onlineQ.CountAsync(cancellationToken);
        var onlineTotal = await onlineQ.SumAsync(p => (long?)p.AmountPaid, cancellationToken) ?? 0L;
        // Only the Paystack and Hubtel providers are split out, so online payments from any other
        // provider appear in onlineTotal but in neither split.
        var paystackTotal = await onlineQ.Where(p => p.Provider == PaymentProvider.Paystack)
            .SumAsync(p => (long?)p.AmountPaid, cancellationToken) ?? 0L;
        var hubtelTotal = await onlineQ.Where(p => p.Provider == PaymentProvider.Hubtel)
            .SumAsync(p => (long?)p.AmountPaid, cancellationToken) ?? 0L;

        // A DateOnly comparison, so payments dated exactly 30 days before today are included.
        var collectedLast30 = await paymentsQ.Where(p => p.PaymentDate >= thirtyDaysAgoDate)
            .SumAsync(p => (long?)p.AmountPaid, cancellationToken) ?? 0L;
        var onlineLast30 = await onlineQ.Where(p => p.PaymentDate >= thirtyDaysAgoDate)
            .SumAsync(p => (long?)p.AmountPaid, cancellationToken) ?? 0L;
        // Null when the school has no payments.
        var lastPaymentDate = await paymentsQ.MaxAsync(p => (DateOnly?)p.PaymentDate, cancellationToken);

        // Payments inside the window, projected flat (client-eval-free week bucketing below).
        var paymentRows = await paymentsQ
            .Where(p => p.PaymentDate >= firstWeek)
            .Select(p => new { p.PaymentDate, p.AmountPaid, p.Method })
            .ToListAsync(cancellationToken);

        // ---------------- Activity (last-seen heartbeat + behavioural proxies)
        var schoolUsers = await _db.SchoolUsers.CountAsync(u => u.SchoolId == schoolId, cancellationToken);
        // The most recent last-seen heartbeat across the school's users.
        var lastStaffActivityAt = await _db.SchoolUsers.Where(u => u.SchoolId == schoolId)
            .MaxAsync(u => u.LastSeenActivityAt, cancellationToken);
        // Distinct dates, so several submissions on one day count as a single recorded day.
        var attendanceDays = await _db.AttendanceSubmissions
            .Where(a => a.SchoolId == schoolId && a.Date >= thirtyDaysAgoDate)
            .Select(a => a.Date).Distinct().CountAsync(cancellationToken);
        var announcements = await _db.Announcements
            .CountAsync(a => a.SchoolId == schoolId && a.CreatedAt >= thirtyDaysAgo, cancellationToken);
        var smsSent = await _db.SmsLogs
            .CountAsync(l => l.SchoolId == schoolId && l.SentAt >= thirtyDaysAgo, cancellationToken);

        // The admissions funnel — simple counts.
        var admissionApps = await _db.AdmissionApplications
            .CountAsync(a => a.SchoolId == schoolId, cancellationToken);
        // A subset of admissionApps, so it is never larger than that count.
        var admissionAccepted = await _db.AdmissionApplications
            .CountAsync(a => a.SchoolId == schoolId && a.Status == AdmissionApplicationStatus.Accepted, cancellationToken);

        // ---------------- Chart (zero-filled; client-side week bucketing)
        var weekly = Enumerable.Range(0, WeeksShown).Select(i =>
        {
            // Payments are bucketed by DateOnly bounds and students and bills by instant bounds,
            // because their columns have different types.
            var start = firstWeek.AddDays(7 * i);
            var end = start.AddDays(7);
            var startAt = new DateTimeOffset(start.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
            var endAt = startAt.AddDays(7);
            // The interval is half-open, [start, end), so a row dated on the next Monday falls
            // only into the following bucket.
            var weekPayments = paymentRows.Where(p => p.PaymentDate >= start && p.PaymentDate < end).ToList();
            return new SchoolWeekStatsDto(
                start,
                studentDates.Count(d => d >= startAt && d < endAt),
                billDates.Count(d => d >= startAt && d < endAt),
                Money.ToMajor(weekPayments.Sum(p => p.AmountPaid)),
                Money.ToMajor(weekPayments.Where(p => p.Method == PaymentMethod.Online).Sum(p => p.AmountPaid)));
        }).ToList();

        // CollectionRatePercent is null when nothing is billed, which avoids division by zero. It
        // is capped at 100 because collected is not limited to non-cancelled bills. Example:
        // collected 12,345 against billed 50,000 gives 24.69, which rounds to 25. ManualMajor
        // counts every non-online method as collected minus onlineTotal.
        return new PlatformSchoolStatsDto
        {
            SchoolId = schoolId,
            GeneratedAt = now,
            ActivationStage = SchoolActivationStage.From(totalStudents, billCount, collected, onlineTotal),

            ActiveStudents = activeStudents,
            TotalStudents = totalStudents,
            StudentsAddedLast7Days = addedLast7,
            StudentsAddedLast30Days = addedLast30,
            FirstStudentAddedAt = firstStudentAt,
            LastStudentAddedAt = lastStudentAt,
            ActiveStaff = activeStaff,
            Classes = classes,
            ParentsLinked = parentsLinked,
            FeeTemplates = templates,

            Bills = billCount,
            StudentsWithBills = studentsWithBills,
            BilledMajor = Money.ToMajor(billedTotal),
            CollectedMajor = Money.ToMajor(collected),
            OutstandingMajor = Money.ToMajor(outstanding),
            CollectionRatePercent = billedTotal <= 0L
                ? null
                : (int)Math.Min(100, Math.Round((decimal)collected * 100m / billedTotal, MidpointRounding.AwayFromZero)),

            Payments = payments,
            OnlinePayments = onlinePayments,
            OnlineMajor = Money.ToMajor(onlineTotal),
            OnlinePaystackMajor = Money.ToMajor(paystackTotal),
            OnlineHubtelMajor = Money.ToMajor(hubtelTotal),
            ManualMajor = Money.ToMajor(collected - onlineTotal),
            CollectedLast30DaysMajor = Money.ToMajor(collectedLast30),
            OnlineLast30DaysMajor = Money.ToMajor(onlineLast30),
            LastPaymentDate = lastPaymentDate,

            SchoolUsers = schoolUsers,
            LastStaffActivityAt = lastStaffActivityAt,
            AttendanceDaysRecordedLast30Days = attendanceDays,
            AnnouncementsLast30Days = announcements,
            SmsSentLast30Days = smsSent,
            AdmissionApplications = admissionApps,
            AdmissionApplicationsAccepted = admissionAccepted,

            Weekly = weekly,
        };
    }

    /// <summary>Monday of the ISO week containing <paramref name="d"/>.</summary>
    internal static DateOnly StartOfWeek(DateOnly d) => d.AddDays(-(((int)d.DayOfWeek + 6) % 7));
}
