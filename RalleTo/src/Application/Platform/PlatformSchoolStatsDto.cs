/*
 * Carries one school's platform statistics as an immutable record: every property is init-only, so
 * values are fixed once the object is built, and record equality compares them member by member.
 * Unset counts and amounts default to zero, and nullable dates and the rate stay null.
 * ActivationStage starts as "NoStudents", and Weekly starts as an empty array rather than null.
 */
namespace RalleTo.Application.Platform;

using System;
using System.Collections.Generic;

/// <summary>
/// Platform-wide stats slice for a single school, covering what the
/// per-school Overview page renders.
/// </summary>
public record PlatformSchoolStatsDto
{
    public Guid SchoolId { get; init; }
    public DateTimeOffset GeneratedAt { get; init; }

    // Hero / at-a-glance
    public string ActivationStage { get; init; } = "NoStudents";
    public int ActiveStudents { get; init; }
    public int TotalStudents { get; init; }
    public int StudentsAddedLast7Days { get; init; }
    public int StudentsAddedLast30Days { get; init; }
    /// <summary>
    /// Nullable, so a school with no recorded student additions can leave both timestamps null
    /// instead of carrying a default date.
    /// </summary>
    public DateTimeOffset? FirstStudentAddedAt { get; init; }
    public DateTimeOffset? LastStudentAddedAt { get; init; }
    public int ActiveStaff { get; init; }
    public int Classes { get; init; }
    public int ParentsLinked { get; init; }

    // Money — kept in major currency
    public int FeeTemplates { get; init; }
    public int Bills { get; init; }
    public int StudentsWithBills { get; init; }
    public decimal BilledMajor { get; init; }
    public decimal CollectedMajor { get; init; }
    public decimal OutstandingMajor { get; init; }
    /// <summary>
    /// Nullable integer, so callers must handle null, and the int type holds no fraction of a
    /// percent.
    /// </summary>
    public int? CollectionRatePercent { get; init; }

    public int Payments { get; init; }
    public int OnlinePayments { get; init; }
    public decimal OnlineMajor { get; init; }
    public decimal OnlinePaystackMajor { get; init; }
    public decimal OnlineHubtelMajor { get; init; }
    public decimal ManualMajor { get; init; }
    public decimal CollectedLast30DaysMajor { get; init; }
    public decimal OnlineLast30DaysMajor { get; init; }
    /// <summary>
    /// Holds a calendar date only, with no time of day or offset, unlike the DateTimeOffset
    /// timestamps above.
    /// </summary>
    public DateOnly? LastPaymentDate { get; init; }

    // Activity counters — last 30 days where it makes sense
    public int SchoolUsers { get; init; }
    public DateTimeOffset? LastStaffActivityAt { get; init; }
    public int AttendanceDaysRecordedLast30Days { get; init; }
    public int AnnouncementsLast30Days { get; init; }
    public int SmsSentLast30Days { get; init; }
    public int AdmissionApplications { get; init; }
    public int AdmissionApplicationsAccepted { get; init; }

    // Sparkline & weekly cards
    public IReadOnlyList<SchoolWeekStatsDto> Weekly { get; init; } = Array.Empty<SchoolWeekStatsDto>();
}
