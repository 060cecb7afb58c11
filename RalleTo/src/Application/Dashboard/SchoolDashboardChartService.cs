/*
 * Every chart method works the same way: one query filtered by school and a period fetches only
 * the needed columns, then LINQ in memory counts, sums or averages per bucket and sorts the points
 * by their key. Money totals stay in minor units until Money.ToMajor converts each bucket's sum.
 * The grading method has to run three queries in order, because the term list depends on the
 * scored term ids and on whether the year is current.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using RalleTo.Application.Common;
using RalleTo.Domain.Enums;

namespace RalleTo.Application.Dashboard;

/// <summary>
/// Builds the chart series for the school dashboard — attendance, gender mix, money (fees/expenses)
/// and grading coverage. Every grouping is done client-side, after the rows are loaded.
/// </summary>
public class SchoolDashboardChartService(IApplicationDbContext db) : ISchoolDashboardChartService
{
    /// <summary>
    /// Yields one point per date with at least one record, so dates without records are missing
    /// from the series rather than zero; a record whose status is none of the three checked adds to
    /// no count.
    /// </summary>
    public async Task<List<AttendanceChartPointDto>> GetAttendanceAsync(Guid schoolId, Guid termId, CancellationToken cancellationToken = default)
    {
        var rows = await db.AttendanceRecords
            .Where(a => a.SchoolId == schoolId && a.TermId == termId)
            .Select(a => new { a.Date, a.Status })
            .ToListAsync(cancellationToken);

        return rows.GroupBy(a => a.Date)
            .Select(g => new AttendanceChartPointDto(
                g.Key,
                g.Count(x => x.Status == AttendanceStatus.Present),
                g.Count(x => x.Status == AttendanceStatus.Absent),
                g.Count(x => x.Status == AttendanceStatus.Excused)))
            .OrderBy(p => p.Date)
            .ToList();
    }

    public async Task<List<GenderRatioPointDto>> GetGenderRatioAsync(Guid schoolId, CancellationToken cancellationToken = default)
    {
        var rows = await db.Students
            .Where(s => s.SchoolId == schoolId && !s.IsArchived)
            .Select(s => new { ClassName = s.CurrentClass!.ClassName, s.Gender })
            .ToListAsync(cancellationToken);

        // Gender is matched as an exact, case-sensitive string after loading, so a value such as
        // "male" is counted in the third column, not the first.
        return rows.GroupBy(s => s.ClassName)
            .Select(g => new GenderRatioPointDto(
                g.Key,
                g.Count(x => x.Gender == "Male"),
                g.Count(x => x.Gender == "Female"),
                g.Count(x => x.Gender != "Male" && x.Gender != "Female")))
            .OrderBy(p => p.ClassName)
            .ToList();
    }

    /// <summary>
    /// Payments are not limited by date; the academic year is reached by joining each payment to
    /// its bill and the bill to its enrollment.
    /// </summary>
    public async Task<List<MoneyChartPointDto>> GetFeesWeeklyAsync(Guid schoolId, Guid academicYearId, CancellationToken cancellationToken = default)
    {
        var payments = await db.FeePayments
            .Where(p => p.SchoolId == schoolId)
            .Join(db.StudentBills, p => p.StudentBillId, b => b.Id, (p, b) => new { p.PaymentDate, p.AmountPaid, b.EnrollmentId })
            .Join(db.Enrollments, x => x.EnrollmentId, e => e.Id, (x, e) => new { x.PaymentDate, x.AmountPaid, e.AcademicYearId })
            .Where(x => x.AcademicYearId == academicYearId)
            .Select(x => new { x.PaymentDate, x.AmountPaid })
            .ToListAsync(cancellationToken);

        return payments.GroupBy(p => WeekStart(p.PaymentDate))
            .Select(g => new MoneyChartPointDto(g.Key, Money.ToMajor(g.Sum(p => p.AmountPaid))))
            .OrderBy(p => p.Bucket)
            .ToList();
    }

    public async Task<List<TermGradeAverageDto>> GetGradingByTermAsync(Guid schoolId, Guid academicYearId, CancellationToken cancellationToken = default)
    {
        var scored = await db.StudentAssessments
            .Where(a => a.SchoolId == schoolId
                        && a.Enrollment!.AcademicYearId == academicYearId
                        && (a.Status == ApprovalStatus.Approved || a.Status == ApprovalStatus.Closed)
                        && a.TotalScore != null)
            .Select(a => new { a.TermId, Score = a.TotalScore!.Value })
            .ToListAsync(cancellationToken);

        // Terms with scored assessments appear on the dashboard, plus the active term when this is the current year.
        var usedTermIds = scored.Select(s => s.TermId).Distinct().ToList();

        // False when the year belongs to another school, so that school's active term is never
        // added.
        var isCurrentYear = await db.AcademicYears.AnyAsync(y => y.Id == academicYearId && y.SchoolId == schoolId && y.IsCurrent, cancellationToken);

        // Terms are filtered by school only, not by year; the active term is included only when
        // the year is current, even without scores.
        var terms = await db.Terms
            .Where(t => t.SchoolId == schoolId && (usedTermIds.Contains(t.Id) || (isCurrentYear && t.IsActive)))
            .OrderBy(t => t.Order)
            .Select(t => new { t.Id, t.Name, t.Order })
            .ToListAsync(cancellationToken);

        var averagesByTerm = scored.GroupBy(s => s.TermId)
            .ToDictionary(g => g.Key, g => (Average: g.Average(x => x.Score), Count: g.Count()));

        // Terms without scores still appear, with average 0 and count 0; scores 70, 75 and 72
        // average 72.333…, which is rounded to 72.3.
        return terms
            .Select(t => averagesByTerm.TryGetValue(t.Id, out var stats)
                ? new TermGradeAverageDto(t.Id, t.Name, t.Order, Math.Round(stats.Average, 1), stats.Count)
                : new TermGradeAverageDto(t.Id, t.Name, t.Order, 0, 0))
            .ToList();
    }

    /// <summary>
    /// Both ends of the range are inclusive, so expenses dated on from or to are counted.
    /// </summary>
    public async Task<List<MoneyChartPointDto>> GetExpensesMonthlyAsync(Guid schoolId, DateOnly from, DateOnly to, CancellationToken cancellationToken = default)
    {
        var expenses = await db.Expenses
            .Where(e => e.SchoolId == schoolId && e.ExpenseDate >= from && e.ExpenseDate <= to)
            .Select(e => new { e.ExpenseDate, e.AmountMinor })
            .ToListAsync(cancellationToken);

        // Each expense is keyed to the 1st of its month, so expenses on the 3rd and the 28th share
        // one bucket.
        return expenses.GroupBy(e => new DateOnly(e.ExpenseDate.Year, e.ExpenseDate.Month, 1))
            .Select(g => new MoneyChartPointDto(g.Key, Money.ToMajor(g.Sum(e => e.AmountMinor))))
            .OrderBy(p => p.Bucket)
            .ToList();
    }

    /// <summary>
    /// DayOfWeek counts Sunday as 0, so weeks start on Sunday: a Wednesday (3) moves back three
    /// days, and a Sunday stays put.
    /// </summary>
    private static DateOnly WeekStart(DateOnly date) => date.AddDays(-(int)date.DayOfWeek);
}
